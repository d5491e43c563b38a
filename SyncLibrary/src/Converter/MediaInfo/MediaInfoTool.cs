// SyncLibrary's media information helper (its callers name the namespace
// CalrivioPodLib.Converter.MediaInfo); the file facts themselves come from
// ConvertEncoder.GetMediaInfo.
using System.IO;
using SyncLibrary.Converter.FFMPEGEncoderAsync;
using SyncLibrary.Converter.MediaEntity;

namespace SyncLibrary.Converter.MediaInfo
{
    public class MediaInfoTool
    {
        private static MediaInfoTool _instence;

        public static MediaInfoTool getInstence()
        {
            if (_instence == null)
            {
                _instence = new MediaInfoTool();
            }
            return _instence;
        }

        /// <summary>A downloaded file's size, its length in seconds (ConvertLength) and its video resolution ("1280x720", empty for audio).</summary>
        public MediaFile GetDownLoadMediaInfo(string path)
        {
            MediaFile media = new MediaFile(path);
            new ConvertEncoder().GetMediaInfo(media);
            media.FileLength = new FileInfo(path).Length;
            media.ConvertLength = media.Duration.TotalSeconds;
            media.VideoResolution = media.Width > 0 && media.Height > 0 ? media.Width + "x" + media.Height : "";
            return media;
        }
    }
}
