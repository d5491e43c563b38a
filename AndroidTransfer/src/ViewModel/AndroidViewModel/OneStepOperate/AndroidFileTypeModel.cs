/*
 * Holds one file-category group: its display name, image path, category, child folder items and
 * loading flags, with most properties raising a change notification when set. On creation it
 * subscribes to the shared language-change notification, so the display name can be looked up
 * again from a stored resource key whenever the language switches.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using System.Windows;

namespace AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate{
    public class AndroidFileTypeModel : ViewModelBase{
        private string _fileGroupName;

        public string FileGroupName {
            get {
                return _fileGroupName;
            }
            set {
                _fileGroupName = value;
                OnPropertyChanged("FileGroupName");
            }
        }

        private string _fileGroupImage;

        public string FileGroupImage {
            get {
                return _fileGroupImage;
            }
            set {
                _fileGroupImage = value;
                OnPropertyChanged("FileGroupImage");
            }
        }

        /// <summary>
        /// Starts as an empty list, so readers see null only if a caller assigns null. Replacing
        /// the list through the setter raises no change notification.
        /// </summary>
        private List<FolderItemViewModel> _fileChildList = new System.Collections.Generic.List<FolderItemViewModel>();

        public System.Collections.Generic.List<FolderItemViewModel> FileChildList {
            get {
                return _fileChildList;
            }
            set {
                _fileChildList = value;
            }
        }

        private AndroidTransfer.Utilities.MenuItemCategory _fileGroupType;

        public AndroidTransfer.Utilities.MenuItemCategory FileGroupType {
            get {
                return _fileGroupType;
            }
            set {
                _fileGroupType = value;
                OnPropertyChanged("FileGroupType");
            }
        }

        public string MenuItemType { get; set; }

        public bool isLoadingData = false;

        private bool _isAlreadyLoaded;

        public bool IsAlreadyLoaded {
            get {
                return _isAlreadyLoaded;
            }
            set {
                _isAlreadyLoaded = value;
                OnPropertyChanged("IsAlreadyLoaded");
            }
        }

        /// <summary>
        /// Resource key for the group name. When it is null or empty, the name is left unchanged on
        /// a language switch.
        /// </summary>
        public string keyFileTypeName = null;
        public string keyFileTypeImage = null;

        public AndroidFileTypeModel() {
            // The singleton's event keeps a reference to this instance for as long as this
            // subscription stands.
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(AndroidFileTypeModel_UpdateLanguageEvent);
        }

        void AndroidFileTypeModel_UpdateLanguageEvent() {
            if (!string.IsNullOrEmpty(keyFileTypeName)) {
                this.FileGroupName = LanguageResManager.GetResourceValue(keyFileTypeName);
            }
        }
    }
}
