/*
 * Code-behind for a draggable dialog where the user picks a browser. On load it hands itself to
 * the ChooseBrowserViewModel in DataContext and asks it to load browser info. A radio-button click
 * goes to that view model's open method. The top close button logs a user-behavior event through
 * BrowserManager before closing; the other button closes without logging.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;
using AndroidTransfer.ViewModel.WindowViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// ChooseBrowserWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChooseBrowserWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        private DropShadowEffect shadowEffect;

        public ChooseBrowserWindow()
        {
            InitializeComponent();
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // The close click is logged before Close so the record is sent while the window still
            // exists.
            BrowserManager.SubmitUserBehiver("", "click to close choose browser","","");
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model needs its back-reference to the window before LoadBrowseInfo runs;
            // with any other DataContext type nothing is loaded.
            if (this.DataContext is ChooseBrowserViewModel)
            {
                ChooseBrowserViewModel model = this.DataContext as ChooseBrowserViewModel;
                model.chooseBrowseWindow = this;
                    model.LoadBrowseInfo();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Rbtn_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ChooseBrowserViewModel).OpenBrowseCommandMethod1();
        }
    }
}
