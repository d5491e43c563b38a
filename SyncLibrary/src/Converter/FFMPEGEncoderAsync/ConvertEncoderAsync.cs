// SyncLibrary's ffmpeg probe and background encode (its callers name the namespace
// CalrivioPodLib.Converter.FFMPEGEncoderAsync). ffmpeg is the host program at FFmpegPath.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using SyncLibrary.Converter.MediaEntity;

namespace SyncLibrary.Converter.FFMPEGEncoderAsync
{
    public delegate void EncodeProgressEventHandler(object sender, EncodeProgressEventArgs e);
    public delegate void EncodeFinishedEventHandler(object sender, EncodeFinishedEventArgs e);

    public class EncodeProgressEventArgs : EventArgs
    {
        public double Progress { get; set; }
    }

    public class EncodedMediaInfo
    {
        public bool Success { get; set; }
        public string EncodedMediaPath { get; set; }
    }

    public class EncodeFinishedEventArgs : EventArgs
    {
        public EncodedMediaInfo EncodedMediaInfo { get; set; }
    }

    public partial class ConvertEncoder
    {
        public event EncodeProgressEventHandler OnEncodeProgress;
        public event EncodeFinishedEventHandler OnEncodeFinished;

        /// <summary>
        /// Fills the media's duration, size, frame rate and raw stream text from ffmpeg's probe.
        /// </summary>
        public void GetMediaInfo(MediaFile media)
        {
            string info = RunForOutput(string.Format("-hide_banner -i \"{0}\"", media.Path), out _);
            media.RawInfo = info;
            Match duration = Regex.Match(info, @"Duration: (\d+):(\d+):(\d+(\.\d+)?)");
            if (duration.Success)
            {
                media.Duration = new TimeSpan(0, int.Parse(duration.Groups[1].Value), int.Parse(duration.Groups[2].Value), 0)
                    + TimeSpan.FromSeconds(double.Parse(duration.Groups[3].Value, CultureInfo.InvariantCulture));
            }
            Match size = Regex.Match(info, @"Video: .*?, (\d{2,5})x(\d{2,5})");
            if (size.Success)
            {
                media.Width = int.Parse(size.Groups[1].Value);
                media.Height = int.Parse(size.Groups[2].Value);
            }
            Match fps = Regex.Match(info, @"(\d+(\.\d+)?) fps");
            if (fps.Success)
            {
                media.FrameRate = double.Parse(fps.Groups[1].Value, CultureInfo.InvariantCulture);
            }
            media.InfoGathered = true;
        }

        /// <summary>
        /// The first frame as an image at outPath; the path, or "" when none was written.
        /// </summary>
        public string GetVideoImage(string videoPath, string outPath)
        {
            return GetVideoThumbnail(videoPath, outPath) ? outPath : "";
        }

        /// <summary>
        /// Encodes the media with the given ffmpeg output options on a background thread, then
        /// raises OnEncodeFinished.
        /// </summary>
        public void EncodeVideoAsync(MediaFile media, string encodingParams, string outPath, int threads, string thumbnailSize, bool keepSource)
        {
            new Thread(() =>
            {
                RunForOutput(string.Format("-y -i \"{0}\" {1} \"{2}\"", media.Path, encodingParams, outPath), out _);
                bool success = File.Exists(outPath) && new FileInfo(outPath).Length > 0;
                OnEncodeProgress?.Invoke(this, new EncodeProgressEventArgs { Progress = 1 });
                OnEncodeFinished?.Invoke(this, new EncodeFinishedEventArgs { EncodedMediaInfo = new EncodedMediaInfo { Success = success, EncodedMediaPath = success ? outPath : "" } });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs ffmpeg and gives what it wrote to its error output (its report) and its exit code;
        /// "" and -1 when it could not be started.
        /// </summary>
        private string RunForOutput(string arguments, out int exitCode)
        {
            exitCode = -1;
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(FFmpegPath, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };
                using (Process process = Process.Start(info))
                {
                    string output = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                    return output;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    /// <summary>
    /// The ffmpeg output options of a conversion.
    /// </summary>
    public static class MediaEncoding
    {
        public static string CreateParams(string bitRate, string size, double start, double length, QualityTypeEnum quality, MediaFormatEnum format, bool noAudio, double frameRate)
        {
            string range = length > 0 ? string.Format(CultureInfo.InvariantCulture, "-ss {0} -t {1} ", start, length) : "";
            string scale = string.IsNullOrEmpty(size) ? "" : "-s " + size + " ";
            if (format == MediaFormatEnum.Gif)
            {
                return range + scale + "-r 10 -f gif";
            }
            string rate = frameRate > 0 ? string.Format(CultureInfo.InvariantCulture, "-r {0} ", frameRate) : "";
            return range + scale + rate + "-c:v libx264 -b:v " + bitRate + (noAudio ? " -an" : " -c:a aac");
        }
    }
}
