using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.ViewModel.WindowViewModel;

namespace AndroidTransfer.Utilities.Tools
{
    /// <summary>
    /// The main window's page buttons. Its DataContext is the HomeMainViewModel; a click switches
    /// the content to the page the button's Tag names.
    /// </summary>
    public partial class NavigationButtonControl : UserControl
    {
        public NavigationButtonControl()
        {
            InitializeComponent();
        }

        private void PageBtn_Click(object sender, RoutedEventArgs e)
        {
            HomeMainViewModel vm = this.DataContext as HomeMainViewModel;
            MenuButtonControl btn = sender as MenuButtonControl;
            if (vm != null && btn != null && btn.Tag != null)
            {
                vm.SwitchContentControlView(btn.Tag.ToString());
            }
        }
    }
}
