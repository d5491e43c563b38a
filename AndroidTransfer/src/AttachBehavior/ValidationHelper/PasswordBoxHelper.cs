/*
 * Syncs in both directions: a change to the bound value is written into the PasswordBox, and
 * typing is written back through SetPassword. The private IsUpdating flag marks writes that come
 * from the box itself so they are not echoed back into it. The PasswordChanged handler is attached
 * only once the Password property first changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.AttachBehavior.ValidationHelper
{
    /// <summary>
    /// Attached Password property that keeps a PasswordBox and a bound string in step both ways
    /// (PasswordBox.Password itself cannot be bound).
    /// </summary>
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordBoxHelper),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxHelper));

        public static string GetPassword(DependencyObject d)
        {
            return (string)d.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject d, string value)
        {
            d.SetValue(PasswordProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = d as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }
            // Unhooked while Password is assigned, so that assignment doesn't fire PasswordChanged
            // back into SetPassword; hooking it again afterwards also keeps it from being attached
            // twice.
            passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
            if (!(bool)passwordBox.GetValue(IsUpdatingProperty))
            {
                // A null bound value clears the box.
                passwordBox.Password = (string)e.NewValue ?? string.Empty;
            }
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox)sender;
            // Set around SetPassword so the property callback it triggers leaves the box
            // untouched, which would otherwise rewrite the text being typed.
            passwordBox.SetValue(IsUpdatingProperty, true);
            SetPassword(passwordBox, passwordBox.Password);
            passwordBox.SetValue(IsUpdatingProperty, false);
        }
    }
}
