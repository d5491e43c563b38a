/*
 * Entry point of the updater. It reads a one-line task file named by the first argument from a
 * folder under the temp path, deletes it, and hands the URL, folder and exe name to SetupHelper.
 * Status goes to standard output as "Operation:message" lines. When no task could be read, the
 * process exits at once with code 0.
 */
using System;
using System.IO;

namespace UpdateHelper
{
    public class Program
    {
        private static string logFolderPath;
        static void Main(string[] args)
        {
            bool success = false;
            //args[0] 是 txt的名称，
            if (args.Length > 0)
            {
                // Argument "task.txt" gives "<temp>\calriVio\Setup\task.txt".
                string configTxt = Path.Combine(Path.GetTempPath(), "calriVio", "Setup", args[0]);
                if (File.Exists(configTxt))
                {
                    OutputMessgae(OperationEnum.Log, "Start read update info.");
                    string exeName = "";
                    string folerPath = "";
                    string url = "";
                    try
                    {
                        using (StreamReader reader = new StreamReader(configTxt))
                        {
                            // Only the first line is read, and underscores turn into spaces before
                            // splitting, so no field can hold an underscore.
                            string line = reader.ReadLine().Replace("_", " ");
                            // Fields in order are url;folder;exe;logFolder: "a;b;c;d" gives url a,
                            // folder b, exe c and log folder d.
                            string[] lines = line.Split(new string[] { ";" }, StringSplitOptions.None);
                            if (lines.Length > 1)
                            {
                                exeName = lines[2];
                                folerPath = lines[1];
                                url = lines[0];
                                logFolderPath = lines[3];
                                success = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        OutputMessgae(OperationEnum.DwonloadError, ex.Message);
                    }
                    // The task file is deleted whether parsing worked or not, so each one is used
                    // at most once.
                    File.Delete(configTxt);
                    if (success)
                    {
                        OutputMessgae(OperationEnum.StartSuccess);
                        Tool.SetupHelper setupHelper = new Tool.SetupHelper(url, folerPath, exeName);
                        setupHelper.StartDownload();
                    }
                }
                else
                {
                    OutputMessgae(OperationEnum.Log, "Can not find config file, path: " + configTxt);
                }
            }
            if (!success)
            {
                // The exit code is 0 on this failure path as well.
                Environment.Exit(0);
            }
        }

        public static void OutputMessgae(OperationEnum operation, string message = "")
        {
            // OutputMessgae(OperationEnum.Log, "x") prints "Log:x".
            Console.WriteLine(operation.ToString() + ":" + message);
        }

        public static void WriteLog(string log)
        {
            if (!Directory.Exists(logFolderPath))
            {
                Directory.CreateDirectory(logFolderPath);
            }
            // Each call names a file stamped to the second; two calls in the same second append to
            // the same file.
            string logFilePath = Path.Combine(logFolderPath, "log-" + DateTime.Now.ToString("yyyyddMMHHmmss") + ".txt");
            using (StreamWriter writer = new StreamWriter(logFilePath, true))
            {
                writer.WriteLine(log);
            }
        }
    }
}
