/*
 * Bindable state for one toolbar button whose displayed name follows the current language. The
 * constructor subscribes each instance to the program-wide language event. On each change the
 * handler reads ToolBtnName again from the resources using ToolBtnNameKey, and leaves the name as
 * it is when the key is null or empty. StyleName, ToolButtonCommand, IsBtnEnabled and ToolBtnName
 * notify bindings when set, while ToolBtnType and ToolBtnControlObj are plain storage.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class ToolButtonModel : ViewModelBase
    {
        public ToolButtonModel()
        {
            RadioNotification.getInstence().UpdateLanguageEvent += ToolButtonModel_UpdateLanguageEvent;
        }

        private void ToolButtonModel_UpdateLanguageEvent()
        {
            if (!string.IsNullOrEmpty(ToolBtnNameKey))
            {
                // The new text goes through the ToolBtnName setter, so bound labels are notified
                // of the change.
                ToolBtnName = LanguageResManager.GetResourceValue(ToolBtnNameKey);
            }
        }

        private string _styleName = "";
        private System.Windows.Input.ICommand _toolButtonCommand;
        private bool _IsBtnEnabled;


        private string _toolBtnName = "";
        private ToolButtonType _toolBtnType;
        private ToolBtnControl _toolBtnControlObj;

        /// <summary>
        /// Resource key used to refresh ToolBtnName on a language change. Setting ToolBtnName
        /// directly does not store a key, so a name set that way is not refreshed.
        /// </summary>
        public string ToolBtnNameKey;

        #region 属性变更时通知


        public string StyleName
        {
            get { return _styleName; }
            set
            {
                _styleName = value;
                this.OnPropertyChanged("StyleName");
            }
        }

        public System.Windows.Input.ICommand ToolButtonCommand
        {
            get { return _toolButtonCommand; }
            set
            {
                _toolButtonCommand = value;
                this.OnPropertyChanged("ToolButtonCommand");
            }
        }
        public bool IsBtnEnabled
        {
            get { return _IsBtnEnabled; }
            set
            {
                _IsBtnEnabled = value;
                this.OnPropertyChanged("IsBtnEnabled");
            }
        }

        public string ToolBtnName
        {
            get { return _toolBtnName; }
            set
            {
                _toolBtnName = value;
                this.OnPropertyChanged("ToolBtnName");
            }
        }

        public ToolButtonType ToolBtnType
        {
            get { return _toolBtnType; }
            set
            {
                _toolBtnType = value;
            }
        }

        public ToolBtnControl ToolBtnControlObj
        {
            get { return _toolBtnControlObj; }
            set
            {
                _toolBtnControlObj = value;
            }
        }
        #endregion 属性变更时通知
    }
}
