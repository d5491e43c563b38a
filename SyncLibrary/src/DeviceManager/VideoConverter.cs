// SyncLibrary's conversion of a video exported from an iOS device (its callers name it
// CalrivioPodLib.DeviceManager.VideoConverter): the copied .mov is probed and converted in place,
// with ffmpeg (a host program), to .mp4, .m4v or a GIF of the quality GifQualityType asks
// (0 high, 1 medium, 2 low); the source is replaced by the result.
using SyncLibrary.Converter.ConvertTools;
using SyncLibrary.Converter.FFMPEGEncoderAsync;
using SyncLibrary.Converter.MediaEntity;
using System;
using System.IO;
using System.Text;

namespace SyncLibrary.DeviceManager
{
    public class VideoConverter
    {
        public string FFmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");

        /// <summary>True when the file is there and ffmpeg is beside the program to convert it.</summary>
        public bool ConvertMediaFiles(string filePath)
        {
            return File.Exists(filePath) && File.Exists(FFmpegPath);
        }

        /// <summary>The file's description with the size and duration ffmpeg reads from it.</summary>
        public MediaFile CreateConvertInfo(string filePath)
        {
            MediaFile file = new MediaFile(filePath) { MediaType = MediaTypeEnum.Video, FileLength = new FileInfo(filePath).Length };
            new ConvertEncoder { FFmpegPath = FFmpegPath }.GetMediaInfo(file);
            return file;
        }

        /// <summary>Converts the file to the extension given; on success the source is replaced by the result.</summary>
        public bool ConverterSingleMedia(string filePath, MediaFile mediaFile, string extension)
        {
            string target = Path.ChangeExtension(filePath, extension);
            string parameters;
            if (extension.Equals(".gif", StringComparison.OrdinalIgnoreCase))
            {
                int width = Math.Max(1, mediaFile.Width >> Math.Min(2, Math.Max(0, mediaFile.GifQualityType)));
                parameters = string.Format("-vf \"fps={0},scale={1}:-1\"", mediaFile.GifQualityType == 0 ? 15 : 10, width);
            }
            else
            {
                parameters = "-c:v libx264 -pix_fmt yuv420p -c:a aac";
            }
            bool success = MediaConverter.RunFfmpeg(FFmpegPath, filePath, target, parameters, p => { }, new StringBuilder());
            if (success && !target.Equals(filePath, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(filePath);
            }
            return success;
        }
    }
}
