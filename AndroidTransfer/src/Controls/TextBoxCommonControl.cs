using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Password input of the account pop-ups; Password is what the user typed.
    /// </summary>
    public class TextBoxCommonControl : UserControl
    {
        private readonly PasswordBox _passwordBox = new PasswordBox();

        public TextBoxCommonControl()
        {
            this.Content = this._passwordBox;
        }

        public string Password
        {
            get { return this._passwordBox.Password; }
            set { this._passwordBox.Password = value; }
        }
    }
}
