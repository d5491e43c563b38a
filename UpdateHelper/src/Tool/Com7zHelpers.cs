/*
 * Unpacks a layered archive with the 7z.exe beside the program, collecting error text in a
 * StringBuilder passed by the caller. DeCompress clears and recreates a temporary folder named
 * after the archive inside the target, ends leftover 7z processes, and runs RunProcess once per
 * layer. Inner passes extract into the temporary folder and continue with the file named by
 * dropping one extension; the final pass extracts into the target and checks that something new
 * appeared there. The temporary folder is then removed, ignoring errors. Outcomes reach the caller
 * through the return value and the builder.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace UpdateHelper.Tool
{
    /// <summary>
    /// 7z辅助类
    /// </summary>
    public class Com7zHelpers
    {
        /// <summary>
        /// Archive type switches for the 7z command line.
        /// </summary>
        public const string Format_7Z = "-t7z";
        public const string Format_GZIP = "-tgzip";
        public const string Format_ZIP = "-tzip";
        public const string Format_BZIP2 = "-tbzip2 ";
        public const string Format_TAR = "-ttar";
        public const string Format_ISO = "-tiso";
        public const string Format_UDF = "-tudf";

        // 7zip格式的文件压缩工具类
        private static Com7zHelpers _instence;
        /// <summary>
        /// The private constructor leaves getInstence as the only way to get an instance.
        /// </summary>
        private Com7zHelpers()
        { }
        public static Com7zHelpers getInstence()
        {
            if (_instence == null)
            {
                _instence = new Com7zHelpers();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="filePath">AA.tar.7z</param>
        /// <param name="tagDirPath">目标路径</param>
        /// <param name="time">.7z剥开层数</param>
        /// <returns></returns>
        public bool DeCompress(string filePath, string tagDirPath, int time, ref StringBuilder builder)
        {
            bool status = false;//解压完成默认为false
            // "AA.tar.7z" extracted into T uses the temporary folder "T\AA.tar".
            string tempDirPath = Path.Combine(tagDirPath, Path.GetFileNameWithoutExtension(filePath));


            WinProcessHelper.KillProc("7z");//结束掉已经挂掉的相关进程
            if (Directory.Exists(tempDirPath))
            {
                // A folder left by an earlier run is removed first; this delete is outside any
                // try, so a locked file throws out of DeCompress.
                Directory.Delete(tempDirPath, true);
            }

            Directory.CreateDirectory(tempDirPath);//创建新的临时文件路径
            KillProcess();//结束掉已经挂掉的相关进程
            for (int i = 0; i < time; i++)//解压按指定次数分布解压
            {
                if (i != time - 1)//这里是先解压需要剥出来的.7z内的文件
                {
                    // x keeps the archive's folder structure and -r recurses into it.
                    string source = string.Format(" x \"{0}\" -o\"{1}\" -r", filePath, tempDirPath);
                    if (!RunProcess(source, ref builder))//解压出错，返回
                    {
                        status = false;
                        break;
                    }
                    // Continuing the example, the next input is "T\AA.tar\AA.tar", the tar this
                    // pass produced.
                    filePath = Path.Combine(tempDirPath, Path.GetFileNameWithoutExtension(filePath));//解压之后的tar路径
                    Thread.Sleep(500);

                }
                else//这里是解压最终需要的文件
                {
                    // With time 1 this is the original archive; otherwise it is the file the
                    // previous pass left.
                    if (File.Exists(filePath))
                    {
                        KillProcess();//结束掉已经挂掉的相关进程
                        string source = string.Format(" x \"{0}\" -o\"{1}\" -r", filePath, tagDirPath);
                        if (!RunProcess(source, ref builder))//解压出错，返回
                        {
                            status = false;
                            break;
                        }
                        Thread.Sleep(500);
                        var directoryInfo = new DirectoryInfo(tagDirPath);
                        // Entries named like the archive file or the temporary folder are not
                        // counted; a target holding only "AA.tar.7z" and the "AA.tar" folder
                        // counts 0 and fails.
                        if (directoryInfo.GetFiles().Count(f => f.Name != Path.GetFileName(filePath)) + directoryInfo.GetDirectories().Count(d => d.Name != Path.GetFileName(tempDirPath)) == 0)//解压完成
                        {
                            builder.Append("DeCompress File Failed.");
                            builder.AppendLine();
                            Program.OutputMessgae(OperationEnum.Log, "DeCompress File Failed.");
                            status = false;
                        }
                        else
                        {
                            status = true;
                        }
                    }
                    else
                    {
                        builder.Append("DeCompress File Not Exsit.");
                        builder.AppendLine();
                        Program.OutputMessgae(OperationEnum.Log, "DeCompress File Not Exsit.");
                        status = false;
                    }
                }
            }
            // Cleanup runs after success and failure alike, and a failed delete is ignored.
            try
            {
                //解压完成后删除临时文件
                if (Directory.Exists(tempDirPath))
                {
                    Directory.Delete(tempDirPath, true);
                }
            }
            catch (Exception)
            {
            }
            // A time of 0 runs no pass, so the result stays false.
            return status;
        }


        private bool RunProcess(string arguments, ref StringBuilder builder)
        {

            bool status = false;
            string fileName = "7z.exe";
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            // 7z.exe must sit in the program's base folder; without it the pass fails and the path
            // is recorded in the builder.
            if (!File.Exists(exePath))
            {
                builder.Append("7z.exe is not exists: " + exePath);
                builder.Append("\r\n");
                return status;
            }

            ProcessStartInfo pInfo = new ProcessStartInfo();
            pInfo.FileName = exePath;
            pInfo.Arguments = arguments;
            pInfo.UseShellExecute = false;
            pInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pInfo.CreateNoWindow = true;
            try
            {
                Process p = Process.Start(pInfo);
                p.WaitForExit();
                // Codes above 1 fail and are recorded with their number.
                status = p.ExitCode < 2;//1 is a warning, files are still extracted
                if (!status)
                {
                    builder.Append("Run process failed, exit code: " + p.ExitCode);
                    builder.Append("\r\n");
                }
            }
            catch (Exception ex)
            {
                builder.Append("Run process failed: " + ex.Message);
                builder.Append("\r\n");
                status = false;
            }
            return status;
        }

        private void KillProcess()
        {
            // Errors while listing or ending processes are ignored, so this step never stops
            // decompression.
            try
            {
                Process[] processes = Process.GetProcessesByName("7z.exe");
                if (processes != null && processes.Count() > 0)
                {
                    for (int i = 0; i < processes.Length; i++)
                    {
                        processes[i].Kill();
                    }
                }
            }
            catch
            { }
        }
    }
}
