using DeviceRecoverDLL.RecoveryDevice;
using System;
using System.IO;
using ToolsHelper.Tool;



namespace DeviceRecoverDLL.Utility
{
    /// <summary>
    /// 恢复数据的静态全局变量缓存
    /// </summary>
    public class RecoveryCaches
    {
        #region

        /// <summary>
        /// Lazily created and never reset, so every caller shares one instance and the path
        /// properties below are process-wide state.
        /// </summary>
        private static RecoveryCaches _instence;

        /// <summary>
        /// Creates the instence.
        /// </summary>
        /// <returns>RecoveryCaches.</returns>
        public static RecoveryCaches CreateInstence()
        {
            // The null check and assignment are not locked, so two threads entering at once can
            // each build an instance and one of them is lost.
            if (_instence == null)
            {
                _instence = new RecoveryCaches();
                return _instence;
            }
            return _instence;
        }
        #endregion

        /// <summary>
        /// Gets or sets the saveRecoveryPath.
        /// </summary>
        /// <value>The saveRecoveryPath.</value>
        public string SaveRecoveryPath { get; set; }
        /// <summary>
        /// Gets or sets the viewSetExportPath.
        /// </summary>
        /// <value>The viewSetExportPath.</value>
        public string ViewSetExportPath { get; set; }
        /// <summary>
        /// Gets or sets the currTransferFolder.
        /// </summary>
        /// <value>The currTransferFolder.</value>
        public string CurrTransferFolder { get; set; }

        #region

        /// <summary>
        /// Creats the file path.
        /// </summary>
        /// <param name="folderPath">The fileName.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="suffix">The suffix.</param>
        /// <param name="isFile">if set to <c>true</c> [is file].</param>
        /// <returns>System.String.</returns>
        /// 创建文件路径
        public string CreatFilePath(string folderPath, string fileName, string suffix, bool isFile)
        {
            string path = "";
            string correctedFileName = "";
            if (String.IsNullOrEmpty(folderPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Father Folder Path is Null.");
                return "";
            }

            try
            {
                // Sanitising can strip every character, which is why the empty check comes after
                // it and not before.
                correctedFileName = RecoveryHelp.CorrectFileName(fileName);
                // Caps the name at 80 characters and marks the cut; for a 100-character name the
                // first 80 are kept and "(...)" is appended, giving 85.
                if (correctedFileName.Length > 80)
                {
                    correctedFileName = correctedFileName.Substring(0, 80) + "(...)";
                }
                if (String.IsNullOrEmpty(correctedFileName))
                {
                    // fileName is overwritten too, because the numbered retries below build on
                    // fileName.
                    fileName = "Unknown";
                    correctedFileName = fileName;
                }
                fileName = correctedFileName;
                path = Path.Combine(folderPath, correctedFileName + suffix);
            }
            catch (Exception ex)
            {
                // Falls back to plain concatenation when Path.Combine throws, so a path is still
                // returned and logged instead of failing.
                path = folderPath + "\\" + correctedFileName + suffix;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create File Path is Error. Exception:" + ex.Message);
            }

            // Appends -1, -2, ... until nothing of the requested kind exists there; for "a" with
            // suffix ".txt" the tries are a.txt, a-1.txt, a-2.txt.
            int number = 1;
            while (true)
            {
                if (File.Exists(path) && isFile)
                {
                    // The retry builds on fileName, which holds the sanitised and capped name
                    // from the first try.
                    correctedFileName = fileName + "-" + number.ToString();
                    path = Path.Combine(folderPath, correctedFileName + suffix);
                    number++;
                    continue;
                }
                else if (Directory.Exists(path) && !isFile)
                {
                    correctedFileName = fileName + "-" + number.ToString();
                    path = Path.Combine(folderPath, correctedFileName + suffix);
                    number++;
                    continue;
                }
                else
                    break;
            }

            // Folders are created here so the returned name is taken; files are only named and
            // must be created by the caller.
            if (!Directory.Exists(path) && !isFile)
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Creats the folder.
        /// </summary>
        /// <param name="fatherFolderPath">The father folder path.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns>System.String.</returns>
        public string CreatFolder(string fatherFolderPath, string folderName)
        {
            // A null or empty name falls back to "Other" and skips sanitising.
            if (String.IsNullOrEmpty(folderName))
            {
                folderName = "Other";
            }
            else
            {
                folderName = Tools.CorrectFileName(folderName);
            }

            string folderNameNew = folderName;
            string FatherFolder = Path.Combine(fatherFolderPath, folderNameNew);
            int number = 1;
            while (true)
            {
                if (Directory.Exists(FatherFolder))
                {
                    // Folder clashes get "(n)" while CreatFilePath uses "-n", so "Docs" becomes
                    // "Docs(1)", then "Docs(2)".
                    folderNameNew = folderName + "(" + number.ToString() + ")";
                    FatherFolder = Path.Combine(fatherFolderPath, folderNameNew);
                    number++;
                }
                else
                    break;
            }

            try
            {
                Directory.CreateDirectory(FatherFolder);
            }
            catch
            {
                // Returns null when creation fails, so callers must check for null rather than an
                // empty string.
                FatherFolder = null;
            }

            return FatherFolder;
        }

        /// <summary>
        /// Creates the recovery export path.
        /// </summary>
        /// <param name="recoveryData">The recovery data.</param>
        /// <returns>System.Boolean.</returns>
        public bool CreateRecoverExportPath(RecoveryDataEnum recoveryData)
        {
            // Only checks that the root is set; nothing is created and the enum argument has no
            // effect.
            if (String.IsNullOrEmpty(SaveRecoveryPath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the SMS attach export path.
        /// </summary>
        /// <param name="recoveryData">The recovery data.</param>
        /// <param name="isInSMS">if set to <c>true</c> [is in SMS].</param>
        /// <returns>System.Boolean.</returns>
        public bool CreateSMSAttachExportPath(RecoveryDataEnum recoveryData, bool isInSMS)
        {
            if (isInSMS)
            {
                // Each call nests one level deeper into the shared root, so calling twice gives
                // .../MessageAttach/MessageAttach; CleanCaches or a reassigned root undoes this.
                SaveRecoveryPath = Path.Combine(SaveRecoveryPath, RecoveryDataEnum.MessageAttach.ToString());
                if (!Directory.Exists(SaveRecoveryPath))
                {
                    Directory.CreateDirectory(SaveRecoveryPath);
                }
            }
            else
            {
                // The result is ignored and true is always returned, even with no root set.
                CreateRecoverExportPath(RecoveryDataEnum.MessageAttach);
            }

            return true;
        }

        /// <summary>
        /// Creates the WhatsApp attach export path.
        /// </summary>
        /// <param name="recoveryData">The recovery data.</param>
        /// <param name="isInSMS">if set to <c>true</c> [is in SMS].</param>
        /// <returns>System.Boolean.</returns>
        public bool CreateWhatsAppAttachExportPath(RecoveryDataEnum recoveryData, bool isInSMS)
        {
            if (isInSMS)
            {
                // Changes the shared root like the SMS variant, so every later path built from
                // SaveRecoveryPath lands in this folder.
                SaveRecoveryPath = Path.Combine(SaveRecoveryPath, RecoveryDataEnum.WhatsAppAttach.ToString());
                if (!Directory.Exists(SaveRecoveryPath))
                {
                    Directory.CreateDirectory(SaveRecoveryPath);
                }
            }
            else
            {
                CreateRecoverExportPath(RecoveryDataEnum.WhatsAppAttach);
            }

            return true;
        }
        /// <summary>
        /// Creates the Line attach export path.
        /// </summary>
        /// <param name="recoveryData">The recovery data.</param>
        /// <param name="isInSMS">if set to <c>true</c> [is in SMS].</param>
        /// <returns>System.Boolean.</returns>
        public bool CreateLineAttachExportPath(RecoveryDataEnum recoveryData, bool isInSMS)
        {
            if (isInSMS)
            {
                // Changes the shared root; the same nesting applies on repeated calls.
                SaveRecoveryPath = Path.Combine(SaveRecoveryPath, RecoveryDataEnum.LineAttach.ToString());
                if (!Directory.Exists(SaveRecoveryPath))
                {
                    Directory.CreateDirectory(SaveRecoveryPath);
                }
            }
            else
            {
                CreateRecoverExportPath(RecoveryDataEnum.LineAttach);
            }

            return true;
        }

        /// <summary>
        /// Creates the note attach export path.
        /// </summary>
        /// <param name="recoveryData">The recovery data.</param>
        /// <param name="isInNote">if set to <c>true</c> [is in note].</param>
        /// <returns>System.Boolean.</returns>
        public bool CreateNoteAttachExportPath(RecoveryDataEnum recoveryData, bool isInNote)
        {
            if (isInNote)
            {
                // Changes the shared root; the same nesting applies on repeated calls.
                SaveRecoveryPath = Path.Combine(SaveRecoveryPath, RecoveryDataEnum.NoteAttach.ToString());
                if (!Directory.Exists(SaveRecoveryPath))
                {
                    Directory.CreateDirectory(SaveRecoveryPath);
                }
            }
            else
            {
                CreateRecoverExportPath(RecoveryDataEnum.NoteAttach);
            }

            return true;
        }

        /// <summary>
        /// Commons the save file path.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="fileSuffix">The file suffix.</param>
        /// <param name="isFile">if set to <c>true</c> [is file].</param>
        /// <returns>System.String.</returns>
        public string CommonSaveFilePath(string filename, string fileSuffix, bool isFile)
        {
            // Null here means the root was never set or was cleared by CleanCaches.
            if (String.IsNullOrEmpty(SaveRecoveryPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Save recovery data folder is null.");
                return null;
            }
            if (string.IsNullOrEmpty(filename))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Save File Name is Null. source Name:" + filename);
                return null;
            }
            // Directories are created inside CreatFilePath when isFile is false, so this call has
            // a side effect in that case.
            string FilePath = CreatFilePath(SaveRecoveryPath, filename, fileSuffix, isFile);
            if (String.IsNullOrEmpty(FilePath))
            {
                return null;
            }

            return FilePath;
        }

        #endregion

        /// <summary>
        /// Creates the application direct path.
        /// </summary>
        /// <param name="directName">Name of the direct.</param>
        /// <returns>System.String.</returns>
        public string CreateAppDirectPath(string directName)
        {
            if (String.IsNullOrEmpty(SaveRecoveryPath)) return null;
            if (String.IsNullOrEmpty(directName)) return null;
            // Rebases the shared root onto the subfolder and returns it; later calls nest further
            // below it.
            SaveRecoveryPath = Path.Combine(SaveRecoveryPath, directName);
            if (!Directory.Exists(SaveRecoveryPath))
            {
                Directory.CreateDirectory(SaveRecoveryPath);
            }
            return SaveRecoveryPath;
        }

        /// <summary>
        /// 清除所有的缓存中的数据
        /// </summary>
        public void CleanCaches()
        {
            // Resets only the path state; FreeItem, FreeDay and CallHistoryCount keep their
            // values.
            SaveRecoveryPath = null;
            ViewSetExportPath = null;
            CurrTransferFolder = null;
        }

        #region 属性

        /// <summary>
        /// Gets or sets the free item.
        /// </summary>
        /// <value>The free item.</value>
        public int FreeItem { get; set; }
        /// <summary>
        /// Gets or sets the free day.
        /// </summary>
        /// <value>The free day.</value>
        public int FreeDay { get; set; }

        /// <summary>
        /// Gets or sets the call history count.
        /// </summary>
        /// <value>The call history count.</value>
        public int CallHistoryCount { get; set; }
        #endregion
    }
}
