using AdHttpCommLibrary.Model;
using System.Windows.Media;

namespace AndroidTransfer.Model.AndroidModel
{
    /// <summary>
    /// One photo of an album on the phone. The PM fields are read from the wrapped HttpPhotoModel;
    /// the thumbnail is loaded later (ImageData, PhotoThumbnailImage).
    /// </summary>
    public class AndroidPhotoDataModel : AndroidBaseDataModel
    {
        public HttpPhotoModel _photoModel;

        private byte[] _imageData;
        private ImageSource _photoThumbnailImage;
        private string _tipsContent;
        private bool _isDownloadSuccess;
        private string _photoDataLocalPath;

        public AndroidPhotoDataModel(HttpPhotoModel photoModel)
        {
            _photoModel = photoModel;
            IsNeedAdd = photoModel != null;
        }

        public string IdPM
        {
            get { return _photoModel?.id; }
        }

        public string NamePM
        {
            get { return _photoModel?.name; }
        }

        /// <summary>The photo's address on the phone.</summary>
        public string ImageurlPM
        {
            get { return _photoModel?.url; }
        }

        /// <summary>A separate thumbnail address; the companion app has none, GetThumbnailData uses the photo's.</summary>
        public string ThmburlPM
        {
            get { return null; }
        }

        public long Imagesize
        {
            get { return _photoModel != null ? _photoModel.size : 0; }
        }

        /// <summary>The size in bytes of the photo's local copy, as the export and the free-space check count it.</summary>
        public long MapPhotoLength { get; set; }

        public byte[] ImageData
        {
            get { return _imageData; }
            set { _imageData = value; }
        }

        public ImageSource PhotoThumbnailImage
        {
            get { return _photoThumbnailImage; }
            set { _photoThumbnailImage = value; OnPropertyChanged("PhotoThumbnailImage"); }
        }

        public string TipsContent
        {
            get { return _tipsContent; }
            set { _tipsContent = value; OnPropertyChanged("TipsContent"); }
        }

        public bool IsDownloadSuccess
        {
            get { return _isDownloadSuccess; }
            set { _isDownloadSuccess = value; OnPropertyChanged("IsDownloadSuccess"); }
        }

        /// <summary>Where the photo was saved on the PC (preview, drag out).</summary>
        public string PhotoDataLocalPath
        {
            get { return _photoDataLocalPath; }
            set { _photoDataLocalPath = value; OnPropertyChanged("PhotoDataLocalPath"); }
        }
    }
}
