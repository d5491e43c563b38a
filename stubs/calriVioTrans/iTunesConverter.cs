// Stands in for calriVioTrans.Service.Entity of the absent calriVioTrans library: decides whether a
// media file must be converted before it goes to an Android phone, builds the ffmpeg options, and
// converts with ffmpeg ("ffmpeg.static.exe" beside the program, a host program that is started,
// not rebuilt) through SyncLibrary's MediaConverter.RunFfmpeg, which reports the progress.
using SyncLibrary.CommonEnum;
using SyncLibrary.Converter.ConvertTools;
using SyncLibrary.Converter.MediaEntity;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace calriVioTrans.Service.Entity
{
    public class iTunesCheckNeedConvert
    {
        private static readonly string[] AndroidAudio = { ".mp3", ".m4a", ".aac", ".wav", ".ogg", ".flac", ".amr", ".mid", ".midi", ".opus" };
        private static readonly string[] AndroidVideo = { ".mp4", ".3gp", ".mkv", ".webm" };
        private readonly bool checkVideo;
        private readonly bool checkAudio;

        public iTunesCheckNeedConvert(Nodes node, bool checkVideo, bool checkAudio)
        {
            this.checkVideo = checkVideo;
            this.checkAudio = checkAudio;
        }

        /// <summary>True when the file is of a kind checked here that Android does not play as it is.</summary>
        public bool NeedConvert(string filePath)
        {
            string extension = (Path.GetExtension(filePath) ?? "").ToLowerInvariant();
            bool isAudio = AndroidAudio.Contains(extension);
            bool isVideo = AndroidVideo.Contains(extension);
            if (checkAudio && checkVideo)
                return !isAudio && !isVideo;
            if (checkAudio)
                return !isAudio;
            if (checkVideo)
                return !isVideo;
            return false;
        }
    }

    public class iTunesCreateConverParameter
    {
        /// <summary>ffmpeg options between the input and the output file; a ringtone keeps its first 40 seconds.</summary>
        public string CreateConvertParms(string sourcePath, bool isRingtone, MediaTypeEnum mediaType)
        {
            if (mediaType == MediaTypeEnum.Video)
                return "-pix_fmt yuv420p -b:a 192k";
            return "-vn -b:a 192k" + (isRingtone ? " -t 40" : "");
        }
    }

    public class iTunesConverter
    {
        public delegate void iTunesConvertCompleteHandler(bool isConvertSuccess, string targetPath);
        public delegate void iTunesConvertProcessEventHandler(short process);

        public event iTunesConvertCompleteHandler iTunesConvertCompleteEvent;
        public event iTunesConvertProcessEventHandler iTunesCvProcessEvent;

        private static readonly string FFmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");

        private static iTunesConverter instence;

        public static iTunesConverter getInstence()
        {
            return instence ?? (instence = new iTunesConverter());
        }

        /// <summary>Starts the conversion on a worker thread; the result comes by iTunesConvertCompleteEvent.</summary>
        public void Convert(string sourcePath, string targetPath, string parameters)
        {
            new Thread(() => Run(sourcePath, targetPath, parameters)) { IsBackground = true, Name = "iTunesConvert" }.Start();
        }

        private void Run(string sourcePath, string targetPath, string parameters)
        {
            bool success = MediaConverter.RunFfmpeg(FFmpegPath, sourcePath, targetPath, parameters,
                percent => iTunesCvProcessEvent?.Invoke((short)percent), new StringBuilder());
            if (success)
                iTunesCvProcessEvent?.Invoke(100);
            iTunesConvertCompleteEvent?.Invoke(success, targetPath);
        }
    }
}
