/*
 * Wraps one album record for a WPF list, holding its display name, item count, icons, query
 * settings and the photo items under it. The constructor keeps the record and subscribes to theme
 * and language events. On each event, the stored resource keys are looked up again so the icons
 * and name follow the current theme and language. Only AlbumName, AlbumCount, the two image
 * sources and IsListItemEnable raise property-change notifications. The other properties change
 * silently, so a bound view sees new values only when it reads them again.
 */
using static AndroidTransfer.iCloud.Model.iCloudPhotoAlbumRecords.BatchRecords;
using AndroidTransfer.ViewModel;
using AndroidTransfer.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace ralviTo.ViewModel.iCloudViewModel
{
    public class AlbumPhotoViewModel : ViewModelBase
    {
        public AlbumRecordModel AlbumRecordItem;
        /// <summary>
        /// Resource keys set by callers; an empty key means the matching icon or name is left as it
        /// is when a theme or language event arrives.
        /// </summary>
        public string _albumImgSourceKey = string.Empty;
        public string _albumSelImgSourceKey = string.Empty;
        public string _albumNameKey = string.Empty;
        private bool _isAddEnable = false;
        private int _sortType = 0;
        private int _albumCount = 0;
        private string _albumName = string.Empty;
        private string _queryName = string.Empty;
        private BitmapSource _albumImgSource;
        private BitmapSource _albumSelImgSource;
        private bool _isListItemEnable = false;
        private string _keyName = string.Empty;
        private string _queryType = string.Empty;
        private bool _isCustomAlbum = false;
        /// <summary>
        /// Null until a caller assigns it through ChildItem.
        /// </summary>
        List<iCloudPhotoItemModel> childItem;
        public AlbumPhotoViewModel(AlbumRecordModel albumRecordModel)
        {
            this.AlbumRecordItem = albumRecordModel;
            // Weak subscriptions: the event source does not keep a replaced album alive, and
            // drops the handlers once it has been collected.
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.AlbumPhotoViewModel_SwitchThemeEvent());
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.AlbumPhotoViewModel_UpdateLanguageEvent());
        }

        /// <summary>
        /// Resolves _albumNameKey for the current language and assigns it through AlbumName, so the
        /// binding is notified. The work runs synchronously on the UI dispatcher because bound
        /// properties are changed there. With no running Application the event is ignored, and an
        /// empty key keeps whatever name was set directly.
        /// </summary>
        private void AlbumPhotoViewModel_UpdateLanguageEvent()
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
                {
                    if (!string.IsNullOrEmpty(_albumNameKey))
                    {
                        this.AlbumName = LanguageResManager.GetResourceValue(_albumNameKey);
                    }
                }));
            }
        }

        /// <summary>
        /// Unlike the language handler, this runs on the thread that raised the event, with no
        /// dispatcher call. Each resolved resource value is passed to the Uri(string) constructor,
        /// which throws on a relative path, so the value must be an absolute URI. A fresh
        /// BitmapImage is built on every event, replacing the previous one.
        /// </summary>
        private void AlbumPhotoViewModel_SwitchThemeEvent()
        {
            if (!string.IsNullOrEmpty(this._albumImgSourceKey))
            {
                this.AlbumImgSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue(_albumImgSourceKey)));
            }
            if (!string.IsNullOrEmpty(this._albumSelImgSourceKey))
            {
                this.AlbumSelImgSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue(_albumSelImgSourceKey)));
            }
        }

        /// <summary>
        /// Read-only view of the record's name; null when the constructor was given a null record.
        /// </summary>
        public string RecordName
        {
            get
            {
                if(AlbumRecordItem != null)
                {
                    return AlbumRecordItem.recordName;
                }
                return null;
            }
        }
        public string AlbumName
        {
            get
            {
                return _albumName;
            }
            set
            {
                _albumName = value;
                OnPropertyChanged("AlbumName");
            }
        }
        public string QueryName
        {
            get
            {
                return _queryName;
            }
            set
            {
                _queryName = value;
            }

        }
        public bool IsAddEnable
        {
            get
            {
                return _isAddEnable;
            }
            set
            {
                _isAddEnable = value;
            }
        }
        public string KeyName
        {
            get
            {
                return _keyName;
            }
            set
            {
                _keyName = value;
            }
        }

        public int SortType
        {
            get
            {
                return _sortType;
            }
            set
            {
                _sortType = value;
            }
        }
              
        public string QueryType
        {
            get
            {
                return _queryType;
            }
            set
            {
                _queryType = value;
            }
        }
        public int AlbumCount
        {
            get
            {
                return _albumCount;
            }
            set
            {
                _albumCount = value;
                // Raises the notification on every assignment, even when the value is unchanged.
                OnPropertyChanged("AlbumCount");
            }
        }
        public BitmapSource AlbumImgSource
        {
            get
            {
                return _albumImgSource;
            }
            set
            {
                _albumImgSource = value;
                OnPropertyChanged("AlbumImgSource");
            }
        }
        public BitmapSource AlbumSelImgSource
        {
            get
            {
                return _albumSelImgSource;
            }
            set
            {
                _albumSelImgSource = value;
                OnPropertyChanged("AlbumSelImgSource");
            }
        }
        public bool IsListItemEnable
        {
            get
            {
                return _isListItemEnable;
            }
            set
            {
                _isListItemEnable = value;
                OnPropertyChanged("IsListItemEnable");
            }
        }
        public bool IsCustomAlbum
        {
            get
            {
                return _isCustomAlbum;
            }
            set
            {
                _isCustomAlbum = value;
            }
        }
        /// <summary>
        /// Hands out the stored list itself, not a copy, so changes a caller makes to it are seen
        /// by every other holder. The setter raises no notification.
        /// </summary>
        public List<iCloudPhotoItemModel> ChildItem
        {
            get
            {
                return childItem;
            }
            set
            {
                childItem = value;
            }
        }
    }
}
