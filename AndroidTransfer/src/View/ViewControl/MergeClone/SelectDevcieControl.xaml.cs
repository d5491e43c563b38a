/*
 * Code-behind for a device picker: clicking the device-name check box toggles popupMenu, and
 * picking an entry in the device list copies that device's name into the bound
 * SelectDeviceViewModel and then closes the popup. The transfer type given to the second
 * constructor is kept in trnsferType.
 */
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
using AndroidTransfer.ViewModel.WindowViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.View.ViewControl.MergeClone
{
    /// <summary>
    /// SelectDevcieControl.xaml 的交互逻辑
    /// </summary>
    public partial class SelectDevcieControl : UserControl
    {
        AllExportTypeEnum trnsferType;
        public SelectDevcieControl()
        {


            InitializeComponent();
        }

        public SelectDevcieControl(AllExportTypeEnum transferType)
        {
            InitializeComponent();
            trnsferType = transferType;
        }

        private void deviceNameCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (popupMenu.IsOpen)
            {
                popupMenu.IsOpen = false;
            }
            else
            {
                popupMenu.IsOpen = true;
            }
        }

        private void DeviceListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectDeviceViewModel vm = this.DataContext as SelectDeviceViewModel;

            if (vm != null)
            {
                // Copies the list and takes the first device with IsSelected set; if no device is
                // selected, TargetDeviceName keeps its previous value.
                var device = vm.DeviceList.ToList().Find(d => d.IsSelected);
                if (device != null)
                {
                    vm.TargetDeviceName = device.DeviceName;
                }
            }

            // Runs even when the DataContext is not a SelectDeviceViewModel, so any selection
            // change dismisses the popup.
            popupMenu.IsOpen = false;
        }
    }
}
