/*
 * Bindable state for one switch button: its template name, the command it runs, whether it is
 * checked and whether it is enabled. Each of these raises a change notification by property name
 * when set. It also holds the RadioButton that displays it, and setting that raises no
 * notification.
 */
using AndroidTransfer.Utilities;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class SwitchButtonModel : ViewModelBase
    {
        private string _templateName = "";
        private System.Windows.Input.ICommand _switchBtnCommand;
        private System.Windows.Controls.RadioButton _toolBtnControlObj;
        private bool _isSwitchBtnChecked;
        private bool _IsBtnEnabled;

        public string TemplateName
        {
            get { return _templateName; }
            set
            {
                _templateName = value;
                this.OnPropertyChanged("TemplateName");
            }
        }

        public System.Windows.Input.ICommand SwitchBtnCommand
        {
            get { return _switchBtnCommand; }
            set
            {
                _switchBtnCommand = value;
                this.OnPropertyChanged("SwitchBtnCommand");
            }
        }
        public System.Windows.Controls.RadioButton ToolBtnControlObj
        {
            get { return _toolBtnControlObj; }
            set
            {
                _toolBtnControlObj = value;
            }
        }
        /// <summary>
        /// The setter notifies on every assignment without comparing against the old value.
        /// </summary>
        public bool IsSwitchBtnChecked
        {
            get { return _isSwitchBtnChecked; }
            set
            {
                _isSwitchBtnChecked = value;
                this.OnPropertyChanged("IsSwitchBtnChecked");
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
    }
}
