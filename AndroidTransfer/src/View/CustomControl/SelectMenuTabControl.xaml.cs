/*
 * Forwards the device a user picks, either by selecting it in the list or by clicking a button on
 * an item, to the MenuTabControlViewModel in DataContext through OnSelectionDeviceChangedEvent.
 * Selection changes are dropped until the Loaded event sets a flag. Both handlers do nothing when
 * DataContext is not that view model or the item is not a DeviceDataViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.ViewModel.ControlViewModel;

namespace AndroidTransfer.View.CustomControl
{
    public partial class SelectMenuTabControl : UserControl
    {
        /// <summary>
        /// Starts false and is set to true once by UserControl_Loaded; nothing here resets it.
        /// </summary>
        private bool _isLoaded;
        public SelectMenuTabControl()
        {
            this.InitializeComponent();
        }

        private void ListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selection changes raised before Loaded, such as those from the list's first binding,
            // are ignored here.
            if (!_isLoaded)
            {
                return;
            }
            if (!(this.DataContext is MenuTabControlViewModel))
            {
                return;
            }

            MenuTabControlViewModel menuTabControlViewModel = this.DataContext as MenuTabControlViewModel;
            if (menuTabControlViewModel != null && this.selectMenuList.SelectedItem is DeviceDataViewModel)
            {
                DeviceDataViewModel DeviceDataViewModel = this.selectMenuList.SelectedItem as DeviceDataViewModel;
                if (DeviceDataViewModel != null)
                {
                    menuTabControlViewModel.OnSelectionDeviceChangedEvent(DeviceDataViewModel);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
        }

        private void Itemtxt_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is MenuTabControlViewModel))
            {
                return;
            }
            Button btn = sender as Button;
            MenuTabControlViewModel menuTabControlViewModel = this.DataContext as MenuTabControlViewModel;
            // The device comes from the button's own DataContext, not from the list's
            // SelectedItem. Unlike the selection handler, this one does not check the loaded flag.
            if (btn.DataContext is DeviceDataViewModel)
            {
                DeviceDataViewModel DeviceDataViewModel = btn.DataContext as DeviceDataViewModel;
                if (DeviceDataViewModel != null)
                {
                    menuTabControlViewModel.OnSelectionDeviceChangedEvent(DeviceDataViewModel);
                }
            }
        }

    }
}
