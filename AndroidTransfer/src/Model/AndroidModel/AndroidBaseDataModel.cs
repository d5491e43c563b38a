/*
 * Holds the selection, scan and inclusion flags shared by the Android list item models, on top of
 * ViewModelBase change notification. Only IsChecked raises a change notification; ItemCount,
 * IsScanning and IsNeedAdd are plain stored values. IsNeedAdd starts true, and derived models set
 * it false when they are built from null data, which lets their collectors drop them.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.ViewModel;

namespace AndroidTransfer.Model.AndroidModel
{
    public abstract class AndroidBaseDataModel : ViewModelBase
    {
        private bool isChecked;

        private int itemCount;

        private bool isScanning;

        private RelayCommand _itemCheckBoxClickCommand;

        private bool _isNeedAdd = true;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public int ItemCount
        {
            get
            {
                return itemCount;
            }

            set
            {
                itemCount = value;
            }
        }

        public bool IsScanning
        {
            get
            {
                return isScanning;
            }

            set
            {
                isScanning = value;
            }
        }

        public bool IsNeedAdd
        {
            get { return _isNeedAdd; }
            set { _isNeedAdd = value; }
        }

        public RelayCommand ItemCheckBoxClickCommand
        {
            // Each read builds a new RelayCommand bound to OnItemCheckBoxClickCommand, so two
            // reads never return the same instance.
            get { return new RelayCommand(p => OnItemCheckBoxClickCommand(p)); }
            set
            {
                _itemCheckBoxClickCommand = value;
                OnPropertyChanged("ItemCheckBoxClickCommand");
            }
        }
        private void OnItemCheckBoxClickCommand(object _obj)
        {
        }
    }
}
