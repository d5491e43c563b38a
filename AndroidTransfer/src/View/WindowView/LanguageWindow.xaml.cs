/*
 * Code-behind for a draggable language picker. Save asks the LanguageViewModel bound as
 * DataContext to apply the chosen language, tells the main window through RadioNotification,
 * records the culture in the shared software info, then closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.Utilities;
using System.Windows.Controls.Primitives;
using ToolsHelper.GoogleTracing;


namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// LanguageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LanguageWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        private System.Windows.Media.Effects.DropShadowEffect shadowEffect;

        public LanguageWindow()
        {
            InitializeComponent();
        }

  
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {

            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not a LanguageViewModel, saving does nothing and the window stays
            // open.
            LanguageViewModel viewModel = this.DataContext as LanguageViewModel;

            if (viewModel != null)
            {
                viewModel.UpdateSoftWareLang();

                //通知主界面
                RadioNotification.getInstence().OnUpdateLanguageNotification();

                // Culture is read only after UpdateSoftWareLang and the notification have run, so
                // whatever that call set is what gets stored.
                ToolsHelper.RegisterInfo.SoftwareInfo.CurrentLang = LanguageResManager.Culture;


                this.Close();
            }

        }
    }
}
