// SyncLibrary's conversion of iOS media for an Android phone (its callers name it
// CalrivioPodLib.Converter.ConvertTools.iTunesConvertToAndroid): files the phone does not play as
// they are (.m4a, .m4v, .mov, .avi ...) are converted with ffmpeg (FFmpegPath, "ffmpeg.static.exe"
// beside the program, a host program that is started, not rebuilt) to .mp3 or .mp4 in the
// program's temp folder, through MediaConverter.RunFfmpeg.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SyncLibrary.Converter.ConvertTools
{
    public class iTunesConvertToAndroid
    {
        public delegate void ConvertFileNameHandle(string fileName);
        public delegate void ConvertProgressHandle(double progress);
        public delegate void ConvertAllCompleteHandle(List<string> newFilePathList);

        /// <summary>The name of the file whose conversion starts.</summary>
        public event ConvertFileNameHandle ConvertFileNameEvent;
        /// <summary>The percent done of the file being converted.</summary>
        public event ConvertProgressHandle ConvertProgressEvent;
        public event ConvertAllCompleteHandle ConvertAllCompleteEvent;

        public string FFmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");

        /// <summary>The files to hand to the phone; ConvertFile puts each converted file in place of its source.</summary>
        public List<string> needConvertFileList = new List<string>();

        private static readonly string[] PlayedAudio = { ".mp3", ".aac", ".wav", ".ogg", ".flac", ".amr", ".mid", ".midi", ".opus" };
        private static readonly string[] PlayedVideo = { ".mp4", ".3gp", ".webm", ".mkv" };
        private static readonly string[] VideoExtensions = { ".mov", ".m4v", ".avi", ".rmvb", ".wmv", ".flv", ".mpg", ".mpeg" };

        private static iTunesConvertToAndroid instance;
        private readonly List<string> tempFiles = new List<string>();

        /// <summary>The shared converter; with isNewTask the temp files of the last task are deleted first.</summary>
        public static iTunesConvertToAndroid GetInstance(bool isNewTask)
        {
            if (instance == null)
            {
                instance = new iTunesConvertToAndroid();
            }
            else if (isNewTask)
            {
                instance.DeleteTempFile();
            }
            return instance;
        }

        /// <summary>
        /// Converts the listed files the phone does not play as they are. Returns the files to hand on:
        /// each converted file, and each file that needs no conversion or could not be converted as it is.
        /// </summary>
        public List<string> ConvertFile()
        {
            List<string> outPaths = new List<string>();
            for (int i = 0; i < needConvertFileList.Count; i++)
            {
                string source = needConvertFileList[i];
                string extension = (Path.GetExtension(source) ?? "").ToLowerInvariant();
                if (PlayedAudio.Contains(extension) || PlayedVideo.Contains(extension))
                {
                    outPaths.Add(source);
                    continue;
                }
                bool isVideo = VideoExtensions.Contains(extension);
                string target = Path.Combine(CommonTools.GetProgramTempPath("ConvertToAndroid"),
                    Path.GetFileNameWithoutExtension(source) + (isVideo ? ".mp4" : ".mp3"));
                ConvertFileNameEvent?.Invoke(Path.GetFileName(source));
                if (MediaConverter.RunFfmpeg(FFmpegPath, source, target, isVideo ? "-c:v libx264 -pix_fmt yuv420p -c:a aac" : "-vn -b:a 192k",
                    percent => ConvertProgressEvent?.Invoke(percent), new StringBuilder()))
                {
                    tempFiles.Add(target);
                    needConvertFileList[i] = target;
                    outPaths.Add(target);
                }
                else
                {
                    LogMessager.WriteInfo("Convert to android failed:" + source);
                    outPaths.Add(source);
                }
            }
            ConvertAllCompleteEvent?.Invoke(outPaths);
            return outPaths;
        }

        /// <summary>Deletes the files converted so far.</summary>
        public void DeleteTempFile()
        {
            foreach (string file in tempFiles.Where(File.Exists))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException ex)
                {
                    LogMessager.WriteInfo("Delete convert temp file exception:" + ex.Message);
                }
            }
            tempFiles.Clear();
        }
    }
}
