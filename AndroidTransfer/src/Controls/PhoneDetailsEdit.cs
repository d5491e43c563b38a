using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Editable device name: SetPhoneName shows phoneName; when the box loses focus (or Enter is
    /// pressed) with a changed name, SavePhoneNameEvent hands the new name on.
    /// </summary>
    public class PhoneDetailsEdit : UserControl
    {
        public delegate void LostFocusHandel(string phoneName);

        public event LostFocusHandel SavePhoneNameEvent;

        public string phoneName;

        private readonly TextBox _nameBox = new TextBox();

        public PhoneDetailsEdit()
        {
            this.Content = this._nameBox;
            this._nameBox.LostFocus += this.NameBox_LostFocus;
            this._nameBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    Keyboard.ClearFocus();
                    this.NameBox_LostFocus(s, e);
                }
            };
        }

        public void SetPhoneName()
        {
            this._nameBox.Text = this.phoneName;
        }

        private void NameBox_LostFocus(object sender, RoutedEventArgs e)
        {
            string newName = this._nameBox.Text;
            if (newName != this.phoneName && this.SavePhoneNameEvent != null)
            {
                this.phoneName = newName;
                this.SavePhoneNameEvent(newName);
            }
        }
    }
}
