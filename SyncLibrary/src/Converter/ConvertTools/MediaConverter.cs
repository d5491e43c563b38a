// SyncLibrary's conversion of media before it goes to an iOS device (its callers name it
// CalrivioPodLib.Converter.ConvertTools.MediaConverter): the files queued by CreateConvertInfo are
// converted one after another on a worker thread with ffmpeg (a host program, started, not
// rebuilt): songs to AAC in .m4a, videos to H.264/AAC in .mp4 with a thumbnail, in ConvertTempPath.
using SyncLibrary.Converter.FFMPEGEncoderAsync;
using SyncLibrary.Converter.MediaEntity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SyncLibrary.Converter.ConvertTools
{
    public class MediaConverter
    {
        public delegate void EncodeProgressHandler(string FileName, double SingleProgressValue);
        public delegate void EncodeFinishedHandler(bool Success, string EncodedMediaPath, string ThumbnailPath, string EncodingLog, MediaTypeEnum convertMediaType);
        public delegate void EncodeProgressMessageHandler(string fileName);
        public delegate void EncodePopupHandler(string messID, CommonEnum.ErrorLevelEnum errLevel, params object[] parms);
        public delegate void AllEncodeFinishedHandler(string messID, params object[] parms);

        public event EncodeProgressHandler EncodeProgressEvent;
        public event EncodeFinishedHandler EncodeFinishedEvent;
        /// <summary>The name of the file whose conversion starts.</summary>
        public event EncodeProgressMessageHandler EncodeProgressMessageEvent;
        /// <summary>Raised when a file could not be converted.</summary>
        public event EncodePopupHandler EncodePopupEvent;
        public event AllEncodeFinishedHandler AllEncodeFinishedEvent;

        /// <summary>The node the queued files are imported to.</summary>
        public CommonEnum.Nodes _nodes;
        public string FFmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");

        private static MediaConverter instence;
        private readonly List<MediaFile> queue = new List<MediaFile>();
        private static readonly Regex DurationRegex = new Regex(@"Duration:\s*(\d+):(\d+):(\d+(?:\.\d+)?)");
        private static readonly Regex TimeRegex = new Regex(@"time=\s*(\d+):(\d+):(\d+(?:\.\d+)?)");

        public static MediaConverter getInstence()
        {
            return instence ?? (instence = new MediaConverter());
        }

        public string ConvertTempPath
        {
            get { return CommonTools.GetProgramTempPath("MediaConvert"); }
        }

        /// <summary>The files waiting for ConvertMedia.</summary>
        public MediaFile[] ConvertDescrQueue
        {
            get { lock (queue) { return queue.ToArray(); } }
        }

        /// <summary>
        /// Queues a file: a song when the device converts audio (isSong), else a video when it
        /// plays and converts video. A file of a kind the device cannot take is not queued.
        /// </summary>
        public void CreateConvertInfo(string filePath, bool supportVideoConvert, bool supportAudioConvert, bool supportVideo, bool supportAudio, bool isSong)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            MediaTypeEnum type;
            if (isSong && supportAudio && supportAudioConvert)
                type = MediaTypeEnum.Audio;
            else if (!isSong && supportVideo && supportVideoConvert)
                type = MediaTypeEnum.Video;
            else
                return;
            lock (queue)
            {
                queue.Add(new MediaFile(filePath) { MediaType = type, FileLength = new FileInfo(filePath).Length });
            }
        }

        /// <summary>Deletes the thumbnails left from earlier conversions.</summary>
        public void CleanConvertThumbnail()
        {
            foreach (string file in Directory.GetFiles(ConvertTempPath, "*.jpg"))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException ex)
                {
                    LogMessager.WriteInfo("Delete convert thumbnail exception:" + ex.Message);
                }
            }
        }

        /// <summary>Converts the queued files on a worker thread; AllEncodeFinishedEvent tells when the queue is done.</summary>
        public void ConvertMedia()
        {
            MediaFile[] files;
            lock (queue)
            {
                files = queue.ToArray();
                queue.Clear();
            }
            new Thread(() =>
            {
                foreach (MediaFile file in files)
                {
                    Encode(file);
                }
                AllEncodeFinishedEvent?.Invoke(string.Empty);
            }) { IsBackground = true, Name = "MediaConvert" }.Start();
        }

        private void Encode(MediaFile file)
        {
            string name = Path.GetFileName(file.Path);
            bool isVideo = file.MediaType == MediaTypeEnum.Video;
            string target = CommonTools.GetAvailablePath(Path.Combine(ConvertTempPath, Path.GetFileNameWithoutExtension(file.Path) + (isVideo ? ".mp4" : ".m4a")));
            EncodeProgressMessageEvent?.Invoke(name);
            StringBuilder log = new StringBuilder();
            bool success = RunFfmpeg(FFmpegPath, file.Path, target, isVideo ? "-c:v libx264 -pix_fmt yuv420p -c:a aac -b:a 160k" : "-vn -c:a aac -b:a 256k",
                percent => EncodeProgressEvent?.Invoke(name, percent), log);
            string thumbnail = null;
            if (success && isVideo)
            {
                thumbnail = Path.ChangeExtension(target, ".jpg");
                if (!new ConvertEncoder { FFmpegPath = FFmpegPath }.GetVideoThumbnail(target, thumbnail))
                {
                    thumbnail = null;
                }
            }
            if (!success)
            {
                LogMessager.WriteInfo("Convert media failed:" + file.Path);
                EncodePopupEvent?.Invoke("MSG_TranResult_UnknownFailed", CommonEnum.ErrorLevelEnum.Error, name);
            }
            EncodeFinishedEvent?.Invoke(success, success ? target : file.Path, thumbnail, log.ToString(), file.MediaType);
        }

        /// <summary>
        /// Runs ffmpeg on one file, telling the percent done from its "Duration:" and "time=" output;
        /// true when the target was written. Without a target ffmpeg only describes the file into log.
        /// </summary>
        public static bool RunFfmpeg(string ffmpegPath, string source, string target, string parameters, Action<double> progress, StringBuilder log)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(ffmpegPath, string.Format("-y -i \"{0}\" {1}", source, parameters) + (target == null ? "" : " \"" + target + "\""))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };
                using (Process process = Process.Start(info))
                {
                    double duration = 0;
                    string line;
                    while ((line = process.StandardError.ReadLine()) != null)
                    {
                        log.AppendLine(line);
                        Match match = DurationRegex.Match(line);
                        if (match.Success && duration == 0)
                            duration = Seconds(match);
                        match = TimeRegex.Match(line);
                        if (match.Success && duration > 0)
                            progress(Math.Min(100, Math.Round(Seconds(match) * 100 / duration)));
                    }
                    process.WaitForExit();
                    return process.ExitCode == 0 && target != null && File.Exists(target);
                }
            }
            catch (Exception ex)
            {
                log.AppendLine(ex.Message);
                return false;
            }
        }

        private static double Seconds(Match match)
        {
            return int.Parse(match.Groups[1].Value) * 3600 + int.Parse(match.Groups[2].Value) * 60
                + double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
        }
    }
}
