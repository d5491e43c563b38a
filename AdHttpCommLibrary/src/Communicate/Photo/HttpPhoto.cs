/*
 * Runs photo operations against the phone's photo category. Id-based actions collect the photos'
 * id values in list order and post them. Rename reports its outcome through the base class's
 * single-transfer callback. GetItemInfo maps each HttpPhotoModel to the generic ItemInfo the base
 * class works with. Query lists albums rather than photos because QueryAction is overridden.
 */
using System.Collections.Generic;
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.Photo
{
    /// <summary>
    /// 手机照片: 相册列表(Query)、分页查询、缩略图、导出、导入到相册、删除、隐藏/显示、新建与重命名相册
    /// </summary>
    public class HttpPhoto : BaseHttpCommunicate
    {
        public HttpPhoto(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.Photo)
        {
        }

        /// <summary>
        /// Exposes the inherited keepFileTime flag under this name.
        /// </summary>
        public bool IsKeepCreateDate
        {
            get { return keepFileTime; }
            set { keepFileTime = value; }
        }

        protected override string QueryAction
        {
            get { return AdHttpRequestURLManager.Albums; }
        }

        public string Hide(List<HttpPhotoModel> photos)
        {
            // Any non-null reply is reported as Success, and only null becomes RequestFailed; Show
            // below follows the same rule.
            return DeleteIds(AdHttpRequestURLManager.Hide, GetIds(photos)) == null ? RequestFailed : Success;
        }

        public string Show(List<HttpPhotoModel> photos)
        {
            return DeleteIds(AdHttpRequestURLManager.Show, GetIds(photos)) == null ? RequestFailed : Success;
        }

        /// <summary>
        /// 删除隐藏的照片
        /// </summary>
        public string DeleteHidePhoto(List<HttpPhotoModel> photos)
        {
            // Unlike Hide and Show, the reply is returned as received.
            return DeleteIds(AdHttpRequestURLManager.DeleteHide, GetIds(photos));
        }

        public HttpCreatePhotoGroupTrack CreateAlbumGroup(string albumName)
        {
            return Request<HttpCreatePhotoGroupTrack>(AdHttpRequestURLManager.CreateAlbum, new AdHttpRequestBody { name = albumName });
        }

        public string RenameAlbumGroup(string oldPath, string newPath)
        {
            string result = PostResult(AdHttpRequestURLManager.Rename, new AdHttpRequestBody { path = oldPath, target = newPath });
            // Only a reply equal to Success counts, as one of one done; anything else reports
            // false with 0 of 1.
            OnSingleTransferSuccess(result == Success, result == Success ? 1 : 0, 1);
            return result;
        }

        private static List<string> GetIds(List<HttpPhotoModel> photos)
        {
            // A null list throws at the foreach, and an empty list yields an empty id list.
            List<string> ids = new List<string>();
            foreach (HttpPhotoModel photo in photos)
            {
                ids.Add(photo.id);
            }
            return ids;
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpPhotoModel photo = item as HttpPhotoModel;
            // Returns null for anything that isn't an HttpPhotoModel; Time carries the model's
            // milliseconds since 1970 unchanged.
            return photo == null ? null : new ItemInfo { Id = photo.id, Name = photo.name, Path = photo.url, Size = photo.size, Time = photo.time };
        }
    }

    /// <summary>
    /// 新建相册的应答: 相册与其中的照片
    /// </summary>
    public class HttpCreatePhotoGroupTrack
    {
        public HttpPhotoAlbumModel bucketData { get; set; }
        public HttpPhotoModel photoData { get; set; }
    }
}
