/*
 * Holds media and file records as the phone app returns them. The Http* communicators copy id,
 * name, url and size from these into ItemInfo in their GetItemInfo overrides. Sizes are long
 * everywhere except HttpRingtoneModel.size, which is an int.
 */
using System.Collections.Generic;

namespace AdHttpCommLibrary.Model
{
    public class HttpPhotoAlbumModel
    {
        public string albumId { get; set; }
        public string name { get; set; }
        public int count { get; set; }
    }

    public class HttpPhotoModel
    {
        public string id { get; set; }
        public string albumId { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        /// <summary>
        /// HttpPhoto copies url into ItemInfo.Path and id into ItemInfo.Id.
        /// </summary>
        public string url { get; set; }
        /// <summary>修改时间, 1970年起的毫秒数</summary>
        public long time { get; set; }
    }

    public class HttpPhotoRoot
    {
        public int start { get; set; }
        public List<HttpPhotoModel> list { get; set; }
    }

    public class HttpAudioModel
    {
        public string id { get; set; }
        public string albumId { get; set; }
        public string album { get; set; }
        public string title { get; set; }
        public string singer { get; set; }
        public string displayName { get; set; }
        public string extension { get; set; }
        public string mimetype { get; set; }
        public long size { get; set; }
        public long time { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// Unlike photos, videos carry an albumName instead of an album id and no time, so HttpVideo
    /// sets no ItemInfo.Time.
    /// </summary>
    public class HttpVideoModel
    {
        public string id { get; set; }
        public string albumName { get; set; }
        public string name { get; set; }
        public string extension { get; set; }
        public long duration { get; set; }
        public long size { get; set; }
        public string url { get; set; }
    }

    public class HttpRingtoneModel
    {
        public string displayName { get; set; }
        public string album { get; set; }
        public string artist { get; set; }
        public int size { get; set; }
        /// <summary>
        /// HttpRingtone uses this one value as both Id and Path.
        /// </summary>
        public string data { get; set; }
    }

    public class HttpDocumentModel
    {
        public string displayName { get; set; }
        public string filePath { get; set; }
        public string parentName { get; set; }
        public string extension { get; set; }
        public string mimeType { get; set; }
        public long fileSize { get; set; }
        public long time { get; set; }
        public bool isFile { get; set; }
        public bool folder { get; set; }
        public string packageName { get; set; }
        public string version { get; set; }
        public string downloadUrl { get; set; }
        public string thumbnailUrl { get; set; }
    }

    /// <summary>
    /// The names versionCod, scrPath and flage are spelled as the phone app sends them, so a rename
    /// would break the match.
    /// </summary>
    public class HttpAppModel
    {
        public string appname { get; set; }
        public string pname { get; set; }
        public string versionName { get; set; }
        public int versionCod { get; set; }
        public long size { get; set; }
        public string scrPath { get; set; }
        public int flage { get; set; }
        public byte[] bytes { get; set; }
    }
}
