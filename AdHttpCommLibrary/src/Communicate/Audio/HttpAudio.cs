/*
 * Connects the Audio category to the shared base and adds an album list request and artwork fetch;
 * thumbnails and exports locate a track by its url field.
 */
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.Audio
{
    /// <summary>
    /// 手机音乐: 查询、专辑列表、封面、导出、导入、删除
    /// </summary>
    public class HttpAudio : BaseHttpCommunicate
    {
        public HttpAudio(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.Audio)
        {
        }

        public T RequestAudioAlbumList<T>()
        {
            // No body is given, so the request is a POST with zero-length content.
            return Request<T>(AdHttpRequestURLManager.Albums, null);
        }

        public byte[] QueryAudioArtWork(HttpAudioModel audio)
        {
            // Anything that is not an HttpAudioModel maps to no item, so this returns null without
            // a request.
            return GetThumbnailData(audio);
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpAudioModel audio = item as HttpAudioModel;
            // Id is used for delete, url is the remote path for download and artwork, and size
            // feeds the export free-space check.
            return audio == null ? null : new ItemInfo { Id = audio.id, Name = audio.displayName, Path = audio.url, Size = audio.size };
        }
    }

    public class HttpAudioAlbumModel
    {
        public string albumId { get; set; }
        public string album { get; set; }
        public int count { get; set; }
    }
}
