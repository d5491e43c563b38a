/*
 * Loading this WPF control adjusts the shared main-window view model for the iCloud screen. It
 * hides the top area, the separator line and the bottom operation area, shows the main button in
 * Scan state with localized text, and records this view as current.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ElsaRo.ViewModel;
using ElsaRo.Common;
using ElsaRo.Utilities;

namespace ElsaRo.View.ContentViews
{
    /// <summary>
    /// iCloudView.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudView : UserControl
    {
        public iCloudView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If no main-window view model exists yet, loading changes nothing and the shell keeps
            // its previous layout.
            if(MainWindowManager.getInstence().MainWindowVM != null)
            {
                MainWindowManager.getInstence().MainWindowVM.MainWindowTopVisibility = Visibility.Collapsed;
                MainWindowManager.getInstence().MainWindowVM.MainButtonState = MainButtonStateEnum.Scan;
                MainWindowManager.getInstence().MainWindowVM.LineOfBoomVisibility = Visibility.Collapsed;
                MainWindowManager.getInstence().MainWindowVM.CurrView = ViewTypeEnum.iCloudView;
                // The label is read from the language resources under the key MainButtonText_Next
                // each time the control loads.
                MainWindowManager.getInstence().MainWindowVM.MainButtonText = LanguageResManager.GetResourceValue("MainButtonText_Next");
                MainWindowManager.getInstence().MainWindowVM.OperateBottomVisibility = Visibility.Collapsed;
                MainWindowManager.getInstence().MainWindowVM.MainButtonVisibility = Visibility.Visible;
            }
        }
    }
}
