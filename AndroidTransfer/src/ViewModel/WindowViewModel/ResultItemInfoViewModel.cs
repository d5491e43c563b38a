/*
 * Defines two bindable models for the transfer result window. ResultItemInfoViewModel describes
 * one failed or skipped file by its name and a localized status text. ResultDetailViewModel
 * carries the counts of transferred, failed and skipped items. ResultViewModel in the same
 * document builds both from the transfer results.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using ToolsHelper.Model;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    public class ResultItemInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        private string _itemName;
        public string ItemName
        {
            get
            {
                return _itemName;
            }
            set
            {
                _itemName = value;
                this.OnPropertyChanged("ItemName");
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        private string _status;
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                this.OnPropertyChanged("Status");
            }
        }

        private string _fileForeGround = "#000000";

        /// <summary>
        /// The getter returns the localized RoutineStrFontColor resource on every read, so the
        /// colour follows the active language resources.
        /// </summary>
        public string FileForeGround
        {
            get
            {
                return LanguageResManager.GetResourceValue("RoutineStrFontColor");
            }
            set
            {
                _fileForeGround = value; OnPropertyChanged("FileForeGround");
            }
        }




    }

    public class ResultDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// ResultViewModel sets this to the total count minus skipped and failed items, or to 0
        /// when the total is 0.
        /// </summary>
        private int _transferedCount = 0;
        public int TransferedCount
        {
            get
            {
                return _transferedCount;
            }
            set
            {
                _transferedCount = value;
                this.OnPropertyChanged("TransferedCount");
            }
        }

        private int _transferFailedCount = 0;
        public int TransferFailedCount
        {
            get
            {
                return _transferFailedCount;
            }
            set
            {
                _transferFailedCount = value;
                this.OnPropertyChanged("TransferFailedCount");
            }
        }

        /// <summary>
        /// ResultViewModel stores skipped plus failed items here, so failures are counted as skips.
        /// </summary>
        private int _transferSkipedCount = 0;
        public int TransferSkipedCount
        {
            get
            {
                return _transferSkipedCount;
            }
            set
            {
                _transferSkipedCount = value;
                this.OnPropertyChanged("TransferSkipedCount");
            }
        }

        private System.Windows.Input.ICommand _skipsCommand;
        /// <summary>
        /// No change notification is raised, so it must be assigned before a view binds to it.
        /// </summary>
        public System.Windows.Input.ICommand SkipsCommand
        {
            get { return _skipsCommand; }
            set { _skipsCommand = value; }
        }
    }
}
