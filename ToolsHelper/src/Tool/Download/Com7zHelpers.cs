/*
 * Runs the 7z.exe shipped beside the program one or more times to unpack an archive whose inner
 * layers are themselves archives. Every pass but the last extracts into a temporary folder under
 * the target, and the next pass opens the file found there by dropping the previous name's last
 * extension. The last pass extracts into the target. The temporary folder is removed whether or
 * not extraction worked, and any failure, a non-zero exit code included, returns false.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ToolsHelper.Tool.Download
{
    /// <summary>
    /// Unpacks a downloaded archive with the 7z.exe that ships beside the program.
    /// </summary>
    public class Com7zHelpers
    {
        private static Com7zHelpers _instence;

        public static Com7zHelpers getInstence()
        {
            if (_instence == null)
            {
                _instence = new Com7zHelpers();
            }
            return _instence;
        }

        /// <summary>
        /// Extracts filePath into tagDirPath; time is the number of archive layers to peel
        /// (2 for a .tar.7z), the inner layers going through a temporary folder.
        /// </summary>
        public bool DeCompress(string filePath, string tagDirPath, int time)
        {
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.exe");
            // For "pkg.tar.7z" the temporary folder is "pkg.tar_7z" inside the target folder.
            string tempDirPath = Path.Combine(tagDirPath, Path.GetFileNameWithoutExtension(filePath) + "_7z");
            bool status = false;
            try
            {
                for (int i = 0; i < time; i++)
                {
                    bool last = i == time - 1;
                    string outDir = last ? tagDirPath : tempDirPath;
                    Directory.CreateDirectory(outDir);
                    // x keeps the folder structure, -r recurses, and -y answers every prompt so
                    // the windowless process never waits for input.
                    ProcessStartInfo pInfo = new ProcessStartInfo(exePath, string.Format(" x \"{0}\" -o\"{1}\" -r -y", filePath, outDir));
                    pInfo.UseShellExecute = false;
                    pInfo.CreateNoWindow = true;
                    using (Process p = Process.Start(pInfo))
                    {
                        p.WaitForExit();
                        // Any non-zero exit code, warnings included, ends the loop and the method
                        // returns false.
                        status = p.ExitCode == 0;
                    }
                    if (!status)
                    {
                        break;
                    }
                    // For "pkg.tar.7z" the next input is "pkg.tar" in the temporary folder, the
                    // file the first pass left; a time of 0 runs no pass and returns false.
                    filePath = Path.Combine(tempDirPath, Path.GetFileNameWithoutExtension(filePath));
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("7z decompress failed:" + ex.Message);
                status = false;
            }
            if (Directory.Exists(tempDirPath))
            {
                tempDirPath.TryDeleteFolder();
            }
            return status;
        }
    }
}
