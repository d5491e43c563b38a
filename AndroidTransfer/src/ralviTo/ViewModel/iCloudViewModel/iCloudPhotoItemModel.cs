/*
 * Holds one photo or video record together with its file details and display state for a bound
 * list. The record is fixed at construction, and the plain details are filled in by whoever builds
 * the item. The thumbnail and tip properties raise change notification through ViewModelBase's
 * OnPropertyChanged, so a bound view refreshes when they are replaced. RecordName keys the item by
 * its download URL and falls back to the full name.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using AndroidTransfer.ViewModel;
using CalrivioLib.Parsers.Photo;

namespace ralviTo.ViewModel.iCloudViewModel
{
    /// <summary>
    /// One photo or video of a cloud album in the photo list: its record, thumbnail and the
    /// details the list and the export use.
    /// </summary>
    public class iCloudPhotoItemModel : ViewModelBase
    {
        private BitmapSource _photoThumbSource;
        private BitmapImage _tipImage;
        /// <summary>
        /// Starts collapsed, so no tip image shows until a caller makes it visible.
        /// </summary>
        private Visibility _tipImageVisibility = Visibility.Collapsed;
        private string _tipsContent;

        public iCloudPhotoItemModel(PhotoRecordModel photoRecord)
        {
            PhotoRecord = photoRecord;
        }

        public PhotoRecordModel PhotoRecord { get; private set; }

        /// <summary>The record's name, which tells one photo from another.</summary>
        public string RecordName
        {
            // Only a null URL falls through: with OriginalDownloadURL null and FullName "a.jpg"
            // the result is "a.jpg", but an empty URL string is returned as it is.
            get { return OriginalDownloadURL ?? FullName; }
        }

        /// <summary>
        /// These auto-properties raise no change notification, so a view bound to them does not
        /// update if they change after binding.
        /// </summary>
        public string FileName { get; set; }
        public string FullName { get; set; }
        public long FileSize { get; set; }
        public string CreateDate { get; set; }
        public DateTime? CreateDateTime { get; set; }
        /// <summary>The creation time, in milliseconds and then seconds since 1970.</summary>
        public long DateTimeSpan { get; set; }
        public int OrgWidth { get; set; }
        public int OrgHeigth { get; set; }
        public bool IsVideo { get; set; }
        public string OriginalDownloadURL { get; set; }
        public byte[] ImgDataByte { get; set; }

        public BitmapSource PhotoThumbSource
        {
            get { return _photoThumbSource; }
            set
            {
                _photoThumbSource = value;
                // The string must match the property name exactly, or bound controls will not
                // refresh.
                OnPropertyChanged("PhotoThumbSource");
            }
        }

        public BitmapImage TipImage
        {
            get { return _tipImage; }
            set
            {
                _tipImage = value;
                OnPropertyChanged("TipImage");
            }
        }

        public Visibility TipImageVisibility
        {
            get { return _tipImageVisibility; }
            set
            {
                _tipImageVisibility = value;
                OnPropertyChanged("TipImageVisibility");
            }
        }

        public string TipsContent
        {
            get { return _tipsContent; }
            set
            {
                _tipsContent = value;
                OnPropertyChanged("TipsContent");
            }
        }
    }
}
