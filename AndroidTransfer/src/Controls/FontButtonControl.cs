using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Text button (a link-like button in the result lines); ButtonText is shown as its content.
    /// </summary>
    public class FontButtonControl : Button
    {
        public static readonly DependencyProperty ButtonTextProperty =
            DependencyProperty.Register("ButtonText", typeof(string),
                typeof(FontButtonControl), new FrameworkPropertyMetadata("", OnButtonTextChanged));

        public string ButtonText
        {
            get { return (string)this.GetValue(ButtonTextProperty); }
            set { this.SetValue(ButtonTextProperty, value); }
        }

        private static void OnButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontButtonControl)d).Content = e.NewValue;
        }
    }
}
