/*
 * Provides two helpers for saving recovered data. One turns any string into a usable file name by
 * stripping path-invalid and control characters. The other writes a list of text lines to a new
 * file and reports the outcome as an integer code. The code is 0 on success, -1 for a null or
 * empty list, -39 for an IO failure whose HResultPublic is 112, and -10 for any other failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using ToolsHelper.Tool;

namespace DeviceRecoverDLL.Utility
{
    public static class RecoveryHelp
    {
        /// <summary>
        /// Returns empty for null or empty input. It can also return empty when every character is
        /// stripped, which CreatFilePath handles by falling back to "Unknown".
        /// </summary>
        public static string CorrectFileName(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                return "";
            }

            // Removes backslash, question mark, slash, asterisk, pipe, angle brackets, colon,
            // double quote and the listed control escapes, so "a:b?.txt" becomes "ab.txt".
            string name = System.Text.RegularExpressions.Regex.Replace(fileName, @"[\\\\\\?\\/\\*\\|<>:\""\a\b\f\n\r\t\v\0]", "");

            StringBuilder txtBuilder = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                // A second pass keeps codes of 32 and above plus tab (9), which drops control
                // characters the pattern does not list, such as code 1.
                int number = (int)name[i];
                if (number > 31 || number == 9)
                {
                    txtBuilder.Append(name[i]);
                }
            }

            return txtBuilder.ToString();
        }
        /// <summary>
        /// Commons the save data to file.
        /// </summary>
        /// <param name="savePath">The save path.</param>
        /// <param name="DataList">The data list.</param>
        /// <returns>System.Int32.</returns>
        public static int CommonSaveDataToFile(string savePath, List<string> DataList)
        {
            // With no encoding flag, the file is written as UTF-8.
            return SaveDatatoFile(savePath, DataList, true);
        }
        public static int CommonSaveDataToFile(string savePath, List<string> DataList, bool isUTF8)
        {
            return SaveDatatoFile(savePath, DataList, isUTF8);
        }

        /// <summary>
        /// Saves the datato file.
        /// </summary>
        /// <param name="savePath">The save path.</param>
        /// <param name="DataList">The data list.</param>
        /// <param name="isUTF8">if set to <c>true</c> [is utf8].</param>
        /// <returns>System.Int32.</returns>
        static int SaveDatatoFile(string savePath, List<string> DataList, bool isUTF8)
        {
            // With nothing to write, no file is created.
            if (DataList == null || DataList.Count == 0)
            {
                return -1;
            }
            int iResult = 0;
            FileStream fileStream = null;
            try
            {
                // CreateNew makes the open throw an IOException when the file already exists, so
                // an existing file is never overwritten and that case lands in the catch below.
                fileStream = new FileStream(savePath, FileMode.CreateNew, FileAccess.ReadWrite);
            }
            catch (IOException ioex)
            {
                if (ioex.HResultPublic() == 112)
                {
                    iResult = -39;
                }
                else
                {
                    iResult = -10;
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo(
                    "Recovery IoException:" + ioex.Message +
                    "\r\nStackTrace:" + ioex.StackTrace);

            }
            catch (Exception ex)
            {
                fileStream = null;
                iResult = -10;
                ToolsHelper.SysLog.LogMessager.WriteInfo(
                    "Recovery Exception:" + ex.Message +
                    "\r\nStackTrace:" + ex.StackTrace);
            }
            // If the open failed, the code is returned before any writer exists, and the caller's
            // list is left untouched.
            if (iResult != 0)
            {
                return iResult;
            }

            StreamWriter sw_txt = null;
            try
            {
                if (isUTF8)
                {
                    sw_txt = new StreamWriter(fileStream, Encoding.UTF8);
                }
                else
                {
                    sw_txt = new StreamWriter(fileStream, Encoding.Default);
                }

                foreach (string stringText in DataList)
                {
                    sw_txt.WriteLine(stringText);
                }
                // Closing the writer flushes the buffered lines, so a flush failure is caught and
                // mapped the same way as an open failure.
                if (sw_txt != null)
                {
                    sw_txt.Close();
                }
                iResult = 0;
            }
            catch (IOException ex)
            {
                if (ex.HResultPublic() == 112)
                {
                    iResult = -39;
                }
                else
                {
                    iResult = -10;
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo(
                    "Recovery Writer IOException:" + ex.Message +
                    "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                iResult = -10;
                ToolsHelper.SysLog.LogMessager.WriteInfo(
                    "Recovery Writer Exception:" + ex.Message +
                    "\r\nStackTrace:" + ex.StackTrace);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            // After any attempt that got past the open, the caller's list is emptied, because it
            // is the same object. Setting the parameter to null affects only this method.
            DataList.Clear();
            DataList = null;
            return iResult;
        }

    }
}
