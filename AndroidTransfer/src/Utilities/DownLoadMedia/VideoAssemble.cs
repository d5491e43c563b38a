using System;
using System.IO;
using System.Linq;
using System.Text;
using SyncLibrary.Converter.ConvertTools;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.DownLoadMedia
{
    /// <summary>
    /// Joins a video downloaded as separate streams (the picture and its sound, each a file in the
    /// download folder) into one file with ffmpeg, without re-encoding.
    /// </summary>
    public class VideoAssemble
    {
        /// <summary>
        /// videoPath is the picture stream; the other files in folder are the streams joined to it.
        /// Returns 1 when outputPath was written (the streams are then deleted), else 0.
        /// </summary>
        public int Assemble(string ffmpegPath, string folder, string videoPath, string outputPath)
        {
            string[] others = Directory.GetFiles(folder).Where(f => !string.Equals(f, videoPath, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(f, outputPath, StringComparison.OrdinalIgnoreCase)).ToArray();
            string parameters = string.Join(" ", others.Select(f => "-i \"" + f + "\"")
                .Concat(Enumerable.Range(0, others.Length + 1).Select(i => "-map " + i))) + " -c copy";
            StringBuilder log = new StringBuilder();
            if (!MediaConverter.RunFfmpeg(ffmpegPath, videoPath, outputPath, parameters, p => { }, log))
            {
                LogMessager.WriteInfo("Video assemble failed: " + log);
                return 0;
            }
            try
            {
                foreach (string file in others.Concat(new[] { videoPath }))
                {
                    File.Delete(file);
                }
                return 1;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Video assemble failed: " + ex.Message);
                return 0;
            }
        }
    }
}
