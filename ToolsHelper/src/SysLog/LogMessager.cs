/*
 * Appends timestamped lines to one log file per day. Init can choose the folder and writes a start
 * line; without it, LogFolder asks Tools for the default folder on first read. Every Write creates
 * the folder when needed, builds the file name from today's date and appends one line under a
 * lock. Any failure is swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;
using System.Text;
using ToolsHelper.Tool;

namespace ToolsHelper.SysLog
{
    /// <summary>
    /// The program's log: one text file a day under the application data folder's Log folder.
    /// </summary>
    public static class LogMessager
    {
        /// <summary>
        /// Names are written as-is in square brackets, so Error and ERROR appear as different tags.
        /// </summary>
        public enum LogMessageType
        {
            Info,
            Debug,
            Warn,
            Error,
            ERROR,
            Exception,
            Exclamation,
            AbnormalInfo
        }

        private static readonly object writeLock = new object();
        private static string logFolder;

        /// <summary>
        /// Folder of the log files; Init sets it, the first write falls back to the default.
        /// </summary>
        public static string LogFolder
        {
            get
            {
                // Null and "" both lead to the default folder, so assigning "" resets it on the
                // next read.
                if (string.IsNullOrEmpty(logFolder))
                {
                    logFolder = Tools.GetErrorLogPath();
                }
                return logFolder;
            }
            set
            {
                logFolder = value;
            }
        }

        public static string LogFilePath
        {
            // The name is rebuilt on every access, so a line written after midnight goes to the
            // next day's file.
            get { return Path.Combine(LogFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"); }
        }

        public static void Init(string folder = null)
        {
            // A null or empty folder falls back to the same default the getter uses.
            LogFolder = string.IsNullOrEmpty(folder) ? Tools.GetErrorLogPath() : folder;
            Write("Log start: " + AppDomain.CurrentDomain.FriendlyName, LogMessageType.Info);
        }

        public static void Write(string message, LogMessageType type = LogMessageType.Info)
        {
            try
            {
                // The lock orders appends only within this process.
                lock (writeLock)
                {
                    Directory.CreateDirectory(LogFolder);
                    // Each line reads "timestamp [Type] message"; the message is not escaped, so a
                    // multi-line message spans several lines.
                    File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, type, message, Environment.NewLine), Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the program.
            }
        }

        public static void WriteInfo(string message)
        {
            Write(message, LogMessageType.Info);
        }

        public static void WriteDebug(string message)
        {
            Write(message, LogMessageType.Debug);
        }

        public static void WriteWarn(string message)
        {
            Write(message, LogMessageType.Warn);
        }

        public static void WriteError(string message)
        {
            Write(message, LogMessageType.Error);
        }
    }
}
