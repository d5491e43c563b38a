/*
 * Downloads an update archive into a fresh temporary folder and waits for a confirming line on
 * standard input. It then unpacks the archive, kills running processes named like the unpacked
 * executables, copies the unpacked tree over the install folder and restarts the named executable.
 * StartDownload must run first, because it sets downloadFolder and downloadFileFullPath, which the
 * completion handler and UpdateFile read. Every step appends to one shared StringBuilder log. The
 * completion handler always ends the process with Environment.Exit(0).
 */
using System;
using System.IO;
using UpdateHelper.Tool.Dwonload;

namespace UpdateHelper.Tool
{
    internal class SetupHelper
    {
        private string downloadURL;
        private string startupFolderPath;
        private string startupName;
        private string downloadFolder;
        private string downloadFileFullPath;
        /// <summary>
        /// Shared log text; only UpdateFile hands it to Program.WriteLog, in its finally block.
        /// </summary>
        private System.Text.StringBuilder builder = new System.Text.StringBuilder();
        /// <summary>
        /// Stores the source URL, the install folder that receives the copy, and the executable
        /// name restarted from that folder; nothing is checked here.
        /// </summary>
        public SetupHelper(string url, string folerPath, string exeName)
        {
            downloadURL = url;
            startupFolderPath = folerPath;
            startupName = exeName;

        }

        public void StartDownload()
        {
            builder.Append("--------------------------Update Info--------------------------");
            builder.AppendLine();
            builder.Append("Update Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            builder.AppendLine();
            // A new GUID ("N" format, 32 hex digits without hyphens) makes the folder unique, so
            // the delete branch below runs only on a collision.
            downloadFolder = Path.Combine(Path.GetTempPath(), "calriVio", "Setup", Guid.NewGuid().ToString("N"));
            if (Directory.Exists(downloadFolder))
            {
                Directory.Delete(downloadFolder, true);
            }
            Directory.CreateDirectory(downloadFolder);
            // Hour-minute-second comes first, then month, day and four-digit year, e.g. 14:05:09
            // gives Setup-140509 followed by the date digits and .7z; UpdateFile later passes this
            // name to CopyFile as the file to skip.
            string fileName = "Setup-" + DateTime.Now.ToString("HHmmssMMddyyyy") + ".7z";
            downloadFileFullPath = Path.Combine(downloadFolder, fileName);
            Program.OutputMessgae(OperationEnum.Log, "Save folder: " + downloadFileFullPath);
            builder.Append("Save Path: " + downloadFileFullPath);
            builder.AppendLine();
            DownloadHelper downloadHelper = new DownloadHelper();
            // The completion handler calls Environment.Exit, so the detaching lines below run only
            // if DownloadFile returns without raising DownloadComplete.
            downloadHelper.DownloadProgress += DownloadHelper_DownloadProgress;
            downloadHelper.DownloadComplete += DownloadHelper_DownloadComplete;
            downloadHelper.DownloadFile(downloadURL, downloadFileFullPath);
            downloadHelper.DownloadProgress -= DownloadHelper_DownloadProgress;
            downloadHelper.DownloadComplete -= DownloadHelper_DownloadComplete;
        }


        private void DownloadHelper_DownloadProgress(double percent)
        {
            Program.OutputMessgae(OperationEnum.DwonloadProgress, percent.ToString());
        }

        private void DownloadHelper_DownloadComplete(bool isDownloaded)
        {
            builder.Append("Dwonload Complete: " + isDownloaded.ToString());
            builder.AppendLine();
            Program.OutputMessgae(OperationEnum.DwonloadComplete, isDownloaded.ToString());
            // Installing needs a second signal: the handler blocks on one line of standard input
            // and continues only if it is exactly "true", so "True" or a null at end of input
            // counts as refusal.
            if (isDownloaded)
            {
                //confirm install
                string confirmResult = Console.ReadLine();
                if (confirmResult == "true")
                {
                    Program.OutputMessgae(OperationEnum.InstallStart);
                    UpdateFile();
                }
            }
            // Runs on every path through this handler, including a failed download, a refusal and
            // a failed install.
            Environment.Exit(0);
        }
        private void UpdateFile()
        {
            try
            {
                System.Text.StringBuilder builderHelper = new System.Text.StringBuilder();
                // The archive is unpacked into its own folder, so the .7z sits beside the
                // extracted files; the helper's text is logged and, on failure, becomes the
                // contents of setup.ini.
                bool status = Com7zHelpers.getInstence().DeCompress(downloadFileFullPath, downloadFolder, 1, ref builderHelper);
                builder.Append(builderHelper.ToString());
                if (status)
                {
                    try
                    {
                        // If this delete fails, CopyFile still leaves the archive out by matching
                        // its name.
                        File.Delete(downloadFileFullPath);
                    }
                    catch
                    {

                    }
                    // Only top-level entries are passed, so executables in subfolders are not
                    // matched against running processes.
                    KillEXE(Directory.GetFileSystemEntries(downloadFolder));
                    builder.Append("Start Copy File: Source Folder:" + downloadFolder + ", Target Folder :" + startupFolderPath);
                    builder.AppendLine();
                    CopyFile(downloadFolder, startupFolderPath, Path.GetFileName(downloadFileFullPath));
                    // "000" marks success in setup.ini; any other content is error text.
                    WriteUpdateResult("000");
                    string exePath = Path.Combine(startupFolderPath, startupName);
                    if (File.Exists(exePath))
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(exePath);
                        }
                        catch (Exception ex)
                        {
                            builder.Append("Restart exe failed: " + ex.Message);
                            builder.AppendLine();
                        }
                    }
                }
                else
                {
                    WriteUpdateResult(builderHelper.ToString());
                }
            }
            catch (Exception ex)
            {
                // This also catches a failure rethrown by CopyFile after a partial copy, so files
                // copied before it stay in the install folder.
                WriteUpdateResult(ex.Message);
                builder.Append("Copy File Failed : " + ex.Message);
                builder.AppendLine();
                Program.OutputMessgae(OperationEnum.Log, "Update file failed, message: " + ex.Message);
            }
            finally
            {
                Program.WriteLog(builder.ToString());
            }
            try
            {
                Directory.Delete(downloadFolder, true);
            }
            catch
            { }
        }

        /// <summary>
        /// For each path ending in ".exe" (case-sensitive), the text between the last backslash and
        /// the last dot becomes the process name, e.g. C:\Temp\x\App.exe gives App. Every running
        /// process with that name (case-insensitive) is killed, except processes named like this
        /// helper. An exception stops the work for that file only; it is logged and the next file
        /// is tried.
        /// </summary>
        private void KillEXE(string[] files)
        {
            if (files != null)
            {
                string processName = "";
                string currentProccessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                foreach (string file in files)
                {
                    try
                    {
                        if (file.EndsWith(".exe"))
                        {
                            int startIndex = file.LastIndexOf("\\");
                            processName = file.Substring(startIndex + 1, file.LastIndexOf(".") - startIndex - 1);
                            builder.Append("Process Name : " + processName);
                            System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcesses();
                            foreach (System.Diagnostics.Process p in ps)
                            {
                                if (currentProccessName != p.ProcessName)
                                {
                                    if (string.Equals(p.ProcessName, processName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        builder.Append(",Kill: " + p.ProcessName);
                                        p.Kill();
                                        // Kill does not wait for the process to exit, so this
                                        // pause gives it time to end before the copy that follows.
                                        System.Threading.Thread.Sleep(100);
                                    }
                                }
                            }
                            builder.AppendLine();
                        }
                    }
                    catch (Exception ex)
                    {
                        builder.Append("Kill process Failed : " + ex.Message);
                        builder.AppendLine();
                    }
                }
            }
            else
            {
                builder.Append("Kill process file is null. ");
                builder.AppendLine();
            }
        }

        /// <summary>
        /// Recursively copies source into target, overwriting files and creating folders as needed.
        /// At every depth it leaves out skipFileName and names starting with a dot. The first copy
        /// failure is logged and rethrown, and files already copied stay in place. If source does
        /// not exist, only target is created.
        /// </summary>
        private void CopyFile(string source, string target, string skipFileName)
        {
            if (!Directory.Exists(target))
            {
                Directory.CreateDirectory(target);
            }
            if (Directory.Exists(source))
            {
                string[] files = Directory.GetFiles(source);
                foreach (string file in files)
                {
                    string fileNow = Path.GetFileName(file);
                    if (fileNow != skipFileName && !fileNow.StartsWith("."))
                    {
                        string targetFileName = Path.Combine(target, fileNow);
                        try
                        {
                            File.Copy(file, targetFileName, true);
                        }
                        catch (Exception ex)
                        {
                            builder.Append("Copy file Failed : " + ex.Message);
                            builder.AppendLine();
                            throw;
                        }
                    }
                }
                string[] subDirs = Directory.GetDirectories(source);
                foreach (string subDir in subDirs)
                {
                    CopyFile(subDir, Path.Combine(target, (new DirectoryInfo(subDir).Name)), skipFileName);
                }
            }
        }

        /// <summary>
        /// With isRetry true, a failure is logged and the copy is tried once more after one second
        /// with isRetry false, so there are at most two attempts.
        /// </summary>
        private bool CopyFile(string source, string target, bool isRetry)
        {
            bool status = false;
            try
            {
                File.Copy(source, target, true);
            }
            catch (Exception ex)
            {
                if (isRetry)
                {
                    builder.Append("Copy file Failed : " + ex.Message);
                    builder.AppendLine();
                    System.Threading.Thread.Sleep(1000);
                    status = CopyFile(source, target, false);
                }
            }
            return status;
        }

        /// <summary>
        /// The existing file is deleted first because FileMode.CreateNew throws when the file
        /// exists; if the delete fails, nothing is written and the old contents remain.
        /// </summary>
        private void WriteUpdateResult(string success)
        {
            string setupIniFilePath = Path.Combine(startupFolderPath, "setup.ini");
            bool canWrite = true;
            if (File.Exists(setupIniFilePath))
            {
                try
                {
                    File.Delete(setupIniFilePath);
                }
                catch
                {
                    canWrite = false;
                }
            }
            if (canWrite)
            {
                using (FileStream fileStream = new FileStream(setupIniFilePath, FileMode.CreateNew, FileAccess.ReadWrite))
                {
                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        writer.WriteLine(success);
                    }
                }
            }

        }
    }
}
