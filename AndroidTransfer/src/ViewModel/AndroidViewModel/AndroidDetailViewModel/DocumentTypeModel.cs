/*
 * Holds one document category for display: a name, an icon, the documents in that category and
 * their count. DataCount follows ChildList through its CollectionChanged event. TypeName is
 * reloaded from the language resources whenever the shared notifier reports a language change.
 */
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    public class DocumentTypeModel : ViewModelBase
    {
        /// <summary>
        /// Resource key used to reload TypeName on a language change; while it is empty, TypeName
        /// keeps whatever was assigned directly.
        /// </summary>
        public string keyTypeName = "";

        private string _typeName = "";
        public string TypeName
        {
            get { return _typeName; }
            set
            {
                _typeName = value;
                OnPropertyChanged("TypeName");
            }
        }
        private BitmapSource _typeIcon;
        public BitmapSource TypeIcon
        {
            get { return _typeIcon; }
            set
            {
                _typeIcon = value;
                OnPropertyChanged("TypeIcon");
            }
        }
        private ObservableCollection<AndroidDocumentDataModel> _childList = new ObservableCollection<AndroidDocumentDataModel>();
        public ObservableCollection<AndroidDocumentDataModel> ChildList
        {
            get { return _childList; }
            set { _childList = value; }
        }

        private DocumentTypeEnum _detailType;
        public DocumentTypeEnum DetailType
        {
            get { return _detailType; }
            set { _detailType = value; }
        }

        private int _dataCount;

        /// <summary>
        /// Each add or remove on ChildList raises a separate notification, so adding three items to
        /// an empty list reports 1, 2, then 3.
        /// </summary>
        public int DataCount
        {
            get { return _dataCount; }
            set { _dataCount = value;
                OnPropertyChanged("DataCount");
            }
        }
        public DocumentTypeModel()
        {
            // The singleton's event holds a reference to this handler, which keeps each instance
            // reachable for as long as the notifier lives.
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(DocumentTypeModel_UpdateLanguageEvent);
            this.ChildList.CollectionChanged += ChildList_CollectionChanged;
        }

        private void ChildList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            DataCount = this.ChildList.Count;
        }

        private void DocumentTypeModel_UpdateLanguageEvent()
        {
            // Without a key there is nothing to look up, so the current name stays.
            if (!string.IsNullOrEmpty(keyTypeName))
            {
                TypeName = LanguageResManager.GetResourceValue(keyTypeName);
            }
        }
    }
}
