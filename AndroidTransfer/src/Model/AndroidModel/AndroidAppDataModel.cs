/*
 * Wraps an HttpAppModel record that describes one Android app so a view can bind to it. Most
 * getters read straight from the wrapped record, while their setters only store a private field
 * and call OnPropertyChanged. AppBytes instead writes through to the record, and IsSystemAPP is
 * worked out from the record's flage value each time it is read. Only AppBytes and IsSystemAPP
 * check the record for null; the other getters dereference it directly.
 */
using System;
using AdHttpCommLibrary.Model;
using System.Windows.Media.Imaging;
namespace AndroidTransfer.Model.AndroidModel
{
    public class AndroidAppDataModel : AndroidBaseDataModel
    {
        HttpAppModel apptrack;

        public HttpAppModel Apptrack
        {
            get { return apptrack; }
            set { apptrack = value; }
        }
        string _appname;
        string _pname;

        string _versionName;
        string _scrPath;
        long _size;
        int _versionCod;
        byte[] _appBytes;
        BitmapSource _appIcon;
        bool _isSystemAPP;
        /// <summary>
        /// Starts true and changes only through its setter, which raises no change notification.
        /// </summary>
        bool _isDefaultAPPImage = true;

        /// <summary>
        /// Style resource key for the row's action button, "ViewBtnStyle" until replaced; replacing
        /// it calls OnPropertyChanged.
        /// </summary>
        string _operationButtonStyle = "ViewBtnStyle";

        public AndroidAppDataModel(HttpAppModel adtrack)
        {
            this.Apptrack = adtrack;
        }
        public string AppName
        {
            get
            {
                // A null name is replaced with an empty string on the wrapped record itself, so
                // anything else reading that record afterwards also sees an empty string instead
                // of null.
                if (Apptrack.appname == null)
                    Apptrack.appname = "";
                return Apptrack.appname;
            }
            set
            {
                _appname = value;
                this.OnPropertyChanged("Appname");
            }
        }
        public string PackName
        {
            get { return Apptrack.pname; }
            set
            {
                _pname = value;
                this.OnPropertyChanged("PackName");
            }
        }
       
        public string VersionName
        {
            get { return Apptrack.versionName; }
            set
            {
                _versionName = value;
                this.OnPropertyChanged("VersionName");
            }
        }
        public string ScrPath
        {
            get { return Apptrack.scrPath; }
            set
            {
                _scrPath = value;
                this.OnPropertyChanged("ScrPath");
            }
        }
        public long Size
        {
            get { return Apptrack.size; }
            set
            {
                _size = value;
                this.OnPropertyChanged("Size");
            }
        }
        public int VersionCod
        {
            get { return Apptrack.versionCod; }
            set
            {
                _versionCod = value;
                this.OnPropertyChanged("VersionCod");
            }
        }
        public byte[] AppBytes
        {
            get
            {
                return _appBytes;
            }
            // Copies the array reference into the record's bytes as well as the local field, so
            // both point to the same data; with no record set, only the local copy is kept.
            set
            {
                _appBytes = value;
                if (Apptrack != null)
                    Apptrack.bytes = _appBytes;
            }
        }

        public BitmapSource AppIcon
        {
            get { return _appIcon; }
            set
            {
                _appIcon = value;
                this.OnPropertyChanged("AppIcon");
            }
        }

        public Boolean IsSystemAPP {
            get {
                if (Apptrack != null) {
                    // Recomputed on each read: a flage of exactly 1 means a system app, and any
                    // other value such as 0 or 2 means not. With no record, the last computed
                    // value is returned, which starts as false.
                    _isSystemAPP = Apptrack.flage == 1;
                }
                return _isSystemAPP;
            }
        }

        public bool IsDefaultAPPImage
        {
            get { return _isDefaultAPPImage; }
            set { _isDefaultAPPImage = value; }
        }

        public string OperationButtonStyle
        {
            get { return _operationButtonStyle; }
            set {
                _operationButtonStyle = value;
                this.OnPropertyChanged("OperationButtonStyle");
            }
        }
    }
}
