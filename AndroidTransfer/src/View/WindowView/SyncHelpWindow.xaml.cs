/*
 * Draggable help window with close and OK buttons that only close it. It caps the title width by
 * UI culture on load. Its height follows the content panel.
 */
using System.Windows;
using System.Windows.Input;
using AndroidTransfer.Utilities;
using CloudModernUI.Windows.Controls;

namespace AndroidTransfer.View.WindowView
{
    public partial class SyncHelpWindow : ModernWindow
    {
        public SyncHelpWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string culture = LanguageResManager.GetCultureDomainName();
            if (culture == "fr" || culture == "de")
            {
                txtTitle.MaxWidth = 420;
                return;
            }
            if (culture == "es")
            {
                txtTitle.MaxWidth = 400;
                return;
            }
            txtTitle.MaxWidth = 460;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Height = e.NewSize.Height + 25;
        }
    }
}
