// SyncLibrary's ffmpeg jobs on single files (its callers name the namespace
// CalrivioPodLib.Converter.FFMPEGEncoderAsync): a video's thumbnail and a short GIF of a video.
// ffmpeg is a host program (FFmpegPath, "ffmpeg.static.exe" beside the program): it is started,
// not rebuilt.
using System.Globalization;
using System.IO;

namespace SyncLibrary.Converter.FFMPEGEncoderAsync
{
    public partial class ConvertEncoder
    {
        public string FFmpegPath { get; set; } = "ffmpeg.static.exe";

        /// <summary>Saves the frame at one second (or the first frame of a shorter video) as an image; true when the image was written.</summary>
        public bool GetVideoThumbnail(string videoPath, string imagePath)
        {
            return Run(string.Format("-y -ss 1 -i \"{0}\" -frames:v 1 \"{1}\"", videoPath, imagePath), imagePath)
                || Run(string.Format("-y -i \"{0}\" -frames:v 1 \"{1}\"", videoPath, imagePath), imagePath);
        }

        /// <summary>Makes a GIF of the video from startSecond, at most durationSeconds long; true when it was written.</summary>
        public bool ConvertVideoToGif(string videoPath, string gifPath, double startSecond, double durationSeconds)
        {
            return Run(string.Format(CultureInfo.InvariantCulture, "-y -ss {0} -t {1} -i \"{2}\" -vf \"fps=10,scale=320:-1\" \"{3}\"",
                startSecond, durationSeconds, videoPath, gifPath), gifPath);
        }

        private bool Run(string arguments, string outputPath)
        {
            int exitCode;
            RunForOutput(arguments, out exitCode);
            return exitCode == 0 && File.Exists(outputPath) && new FileInfo(outputPath).Length > 0;
        }
    }
}
