using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SyncLibrary.Applications;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// One app of an iPhone in the app list: the device's entry and the texts the list shows.
    /// </summary>
    public class ApplicationItemModel : ViewModelBase
    {
        public ApplicationItemModel(ApplicationEntry entry)
        {
            ApplicationEntity = entry;
        }

        public ApplicationEntry ApplicationEntity { get; private set; }

        public string AppKey { get; set; }

        private string _appName;
        public string AppName
        {
            get { return _appName; }
            set { _appName = value; OnPropertyChanged("AppName"); }
        }

        public string Version { get; set; }

        public string MinimumOSVersion { get; set; }

        /// <summary>Bytes of the app.</summary>
        public long ApplicationSize { get; set; }

        /// <summary>Bytes of the app's documents.</summary>
        public long AppDocumentSize { get; set; }

        private string _appSize;
        /// <summary>The app's size as shown (or the loading text).</summary>
        public string AppSize
        {
            get { return _appSize; }
            set { _appSize = value; OnPropertyChanged("AppSize"); }
        }

        private string _documentSize;
        /// <summary>The documents' size as shown (or the loading text).</summary>
        public string DocumentSize
        {
            get { return _documentSize; }
            set { _documentSize = value; OnPropertyChanged("DocumentSize"); }
        }

        /// <summary>The app-group containers the app shares data through.</summary>
        public List<string> AppGroupKey { get; set; }

        public byte[] IconByte { get; set; }

        private ImageSource _appIcon;
        public ImageSource AppIcon
        {
            get { return _appIcon; }
            set { _appIcon = value; OnPropertyChanged("AppIcon"); }
        }

        private Visibility _appShareFilesVisibility = Visibility.Collapsed;
        /// <summary>Visible when the app shares its documents (its documents can be browsed).</summary>
        public Visibility AppShareFilesVisibility
        {
            get { return _appShareFilesVisibility; }
            set { _appShareFilesVisibility = value; OnPropertyChanged("AppShareFilesVisibility"); }
        }

        private bool _viewBtnEnable;
        public bool ViewBtnEnable
        {
            get { return _viewBtnEnable; }
            set { _viewBtnEnable = value; OnPropertyChanged("ViewBtnEnable"); }
        }
    }
}
