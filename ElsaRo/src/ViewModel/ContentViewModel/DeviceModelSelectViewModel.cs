/*
 * Two selectable scan models, normal and DFU, bound to a list in the view. Each item raises
 * PropertyChanged when its IsChecked changes.
 */
using System.Collections.ObjectModel;
using ElsaRo.Common;

namespace ElsaRo.ViewModel.ContentViewModel
{
    public class DeviceModelItem : ViewModelBase
    {
        private bool _isChecked;

        public ModelEnum DeviceModel { get; set; }

        public string Text { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; this.OnPropertyChanged("IsChecked"); }
        }
    }

    /// <summary>
    /// Choice between a normal scan and the DFU firmware path.
    /// </summary>
    public class DeviceModelSelectViewModel : ViewModelBase
    {
        public ObservableCollection<DeviceModelItem> DeviceModelList { get; set; }

        public DeviceModelSelectViewModel()
        {
            // Normal starts checked, so a choice is selected before the user picks one. Nothing
            // here keeps the two IsChecked values exclusive.
            DeviceModelList = new ObservableCollection<DeviceModelItem>
            {
                new DeviceModelItem { DeviceModel = ModelEnum.Normal, Text = "Normal", IsChecked = true },
                new DeviceModelItem { DeviceModel = ModelEnum.DFU, Text = "DFU" }
            };
        }
    }
}
