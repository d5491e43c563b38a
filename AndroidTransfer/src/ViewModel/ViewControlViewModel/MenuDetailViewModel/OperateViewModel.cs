using AndroidTransfer.Utilities;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>An entry of a choice list (sort order, reminder): its caption by language key, and its tag.</summary>
    public class OperateViewModel : ViewModelBase
    {
        private string _operateNameKey;

        public string OperateNameKey
        {
            get { return _operateNameKey; }
            set
            {
                _operateNameKey = value;
                OnPropertyChanged("OperateName");
            }
        }

        public string OperateName
        {
            get { return LanguageResManager.GetResourceValue(_operateNameKey); }
        }

        public string TagName { get; set; }
    }
}
