using System;
using System.Collections.Generic;
using System.IO;
using SqliteDAO.Model;
using DeviceRecoverDLL.Utility;

namespace DeviceRecoverDLL.RecoveryDevice
{
    /// <summary>
    /// Class DetailBaseRecovery.
    /// </summary>
    public abstract class DetailBaseRecovery
    {
        /// <summary>
        /// Gets or sets the success count.
        /// </summary>
        /// <value>The success count.</value>
        public int SuccessCount { get; set; }
        /// <summary>
        /// Gets or sets the data count.
        /// </summary>
        /// <value>The data count.</value>
        public int DataCount { get; set; }
        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        /// <value>The culture.</value>
        public string Culture { get; set; }

        /// <summary>
        /// Gets the save root path.
        /// </summary>
        /// <value>The save root path.</value>
        protected string SaveRootPath
        {
            get
            {
                return RecoveryCaches.CreateInstence().SaveRecoveryPath;
            }
        }
        /// <summary>
        /// Gets the save attachment path.
        /// </summary>
        /// <value>The save attachment path.</value>
        protected string SaveAttachmentPath
        {
            get
            {
                // Throws ArgumentNullException when the root is unset, since Path.Combine rejects
                // null; reading this creates the folder.
                string path = Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>System.String.</returns>
        /// 获取文件的名字
        public abstract string GetFileName(DataBaseModel model);

        /// <summary>
        /// covert the special char in the string, replace "," with "&iac;".
        /// </summary>
        /// <param name="str">source string content not null and empty</param>
        /// <returns>string</returns>
        public string CovertSpecialChar(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                // Commas are escaped so a field can sit in comma-separated output without
                // splitting it.
                return str.Replace(",", "&iac;");
            }
            else
            {
                return "";
            }
        }

        public string CovertSpecialTimeChar(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                // Commas in time text become dots, so the change cannot be undone the way "&iac;"
                // can.
                return str.Replace(",", ".");
            }
            else
            {
                return "";
            }
        }

        public string ConvertContent(string content)
        {
            if (String.IsNullOrEmpty(content))
            {
                // Empty content is written as the literal "Null".
                return "Null";
            }

            return content;
        }

        /// <summary>
        /// 按行创建数据内容
        /// </summary>
        /// <param name="model">数据model</param>
        /// <returns>数据内容</returns>
        public abstract List<string> CreateDataContent(DataBaseModel model);
    }
}
