using System.Windows.Media;
using VideoDownload.Model;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    /// <summary>
    /// One result of an online video search (or a pasted address): its page, title and thumbnail.
    /// The thumbnail is fetched later into ThumbnailLocalPath.
    /// </summary>
    public class VideoEntity : ViewModelBase
    {
        public VideoEntity()
        {
        }

        public VideoEntity(VideoInfo info)
        {
            Title = info.title;
            Description = info.description;
            PublishedAt = info.publishedAt;
            DownloadURl = info.webUrl;
            Thumbnail = info.thumbnailsurl;
        }

        /// <summary>Tells this result's analysis answers from others.</summary>
        public string Guid { get; set; }

        /// <summary>The video's page, which the analysis is given.</summary>
        public string DownloadURl { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string PublishedAt { get; set; }

        private string _thumbnail;
        /// <summary>The thumbnail's address, and once fetched its file.</summary>
        public string Thumbnail
        {
            get { return _thumbnail; }
            set { _thumbnail = value; OnPropertyChanged("Thumbnail"); }
        }

        public string ThumbnailLocalPath { get; set; }

        private ImageSource _mediaIcon;
        public ImageSource MediaIcon
        {
            get { return _mediaIcon; }
            set { _mediaIcon = value; OnPropertyChanged("MediaIcon"); }
        }

        private bool _isDefaultImage = true;
        public bool IsDefaultImage
        {
            get { return _isDefaultImage; }
            set { _isDefaultImage = value; OnPropertyChanged("IsDefaultImage"); }
        }

        public bool IsLoadingThumbnail { get; set; }

        public bool IsThumbnailLoaded { get; set; }
    }
}
