/*
 * Gives video access through the base class. As with photos, Query lists albums through the
 * overridden QueryAction, thumbnails come from the base GetThumbnailData, and GetItemInfo maps
 * each HttpVideoModel.
 */
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.Video
{
    /// <summary>
    /// 手机视频: 相册列表(Query)、分页查询、缩略图、导出、导入、删除
    /// </summary>
    public class HttpVideo : BaseHttpCommunicate
    {
        public HttpVideo(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.Video)
        {
        }

        protected override string QueryAction
        {
            get { return AdHttpRequestURLManager.Albums; }
        }

        public byte[] QueryVideoArtWork(HttpVideoModel video)
        {
            return GetThumbnailData(video);
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpVideoModel video = item as HttpVideoModel;
            // No Time is set, and duration is not carried over.
            return video == null ? null : new ItemInfo { Id = video.id, Name = video.name, Path = video.url, Size = video.size };
        }
    }

    /// <summary>
    /// Has the same three fields as HttpPhotoAlbumModel.
    /// </summary>
    public class HttpVideoAlbumModel
    {
        public string albumId { get; set; }
        public string name { get; set; }
        public int count { get; set; }
    }
}
