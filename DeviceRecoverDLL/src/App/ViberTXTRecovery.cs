/*
 * Builds the plain-text lines for one Viber conversation and copies its attachments into an
 * Attachment folder under the recovery save path. CreateWDataContent writes a contact line, the
 * rule line from CreateTxtFileHeadData and a column header, then one tab-separated line per
 * message. Each message and each copied attachment counts in SuccessCount, which is reset per
 * call. When the software isn't registered, the count per call is capped by
 * RecoveryCaches.FreeItem. The base-class GetFileName and CreateDataContent overrides return null,
 * so ViberRecovery calls GetViberFileName and CreateWDataContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System.IO;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using DeviceRecoverDLL.Interface;
using DeviceRecoverDLL.RecoveryDevice.Message;
using DeviceRecoverDLL.Utility;
using SqliteDAO.Model.AppDataModel;
using Newtonsoft.Json;
using ToolsHelper.RegisterInfo;

namespace DeviceRecoverDLL.RecoveryDevice.App
{
    public class ViberTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        /// <summary>
        /// 获取项目名称：短信
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            // Every culture, the default included, maps to "Message".
            var itmeName = "";

            switch (this.Culture)
            {
                case "en-US":
                    itmeName = "Message";
                    break;
                case "de-DE":
                    itmeName = "Message";
                    break;
                case "ja-JP":
                    itmeName = "Message";
                    break;
                case "fr-FR":
                    itmeName = "Message";
                    break;
                case "sp-SP":
                    itmeName = "Message";
                    break;
                default:
                    itmeName = "Message";
                    break;
            }

            return itmeName;
        }

        public List<string> CreateTxtFileHeadData()
        {
            // Returns two lines: a dashed rule, and a Title, Date, Content header that is the same
            // for every culture. CreateWDataContent uses only the rule line.
            var resultList = new List<String>();
            resultList.Add("-------------------------------------------------------------------------------------------------------------------");
            switch (this.Culture)
            {
                case "en-US":
                    resultList.Add("Title\tDate\tContent");
                    break;
                case "de-DE":
                    resultList.Add("Title\tDate\tContent");
                    break;
                case "ja-JP":
                    resultList.Add("Title\tDate\tContent");
                    break;
                case "fr-FR":
                    resultList.Add("Title\tDate\tContent");
                    break;
                case "sp-SP":
                    resultList.Add("Title\tDate\tContent");
                    break;
                default:
                    resultList.Add("Title\tDate\tContent");
                    break;
            }
            return resultList;
        }

        public string GetViberFileName(ViberChatModel model)
        {
            // ContactName is passed through CorrectFileName; ViberRecovery falls back to "Unknown"
            // when the result is empty.
            return Tools.CorrectFileName(model.ContactName);
        }

        public List<string> CreateWDataContent(ViberChatModel model)
        {
            List<ViberMessageModel> chatList = model.MsgModelList;
            if (null == model || null == chatList)
            {
                LogMessager.WriteInfo("Create Line Content is Null!");
                return null;
            }

            var resultList = new List<String>();

            // The first line shows the contact name twice, as name:[name].
            string adResultStr = model.ContactName + ":[" + model.ContactName + "]";

            resultList.Add(adResultStr);
            resultList.Add(this.CreateTxtFileHeadData()[0]);

            // Column header for the Date, Type and Message rows added in the loop below.
            string tempStr = string.Format("{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");

            resultList.Add(tempStr);

            // FreeItem is copied into a local counter at the start of each call. In unregistered
            // mode each counted message or attachment takes one from it.
            int freeItemCount = RecoveryCaches.CreateInstence().FreeItem;
            SuccessCount = 0;
            foreach (var message in chatList)
            {
                var dateInfo = message.MsgDateText;

                bool isIn = false;
                // A PhoneNumberIndex of -1 labels the message "Read"; any other value labels it
                // "Sent".
                if (message.PhoneNumberIndex == -1)
                {
                    isIn = true;
                }

                string strType = isIn ? "Read" : "Sent";

                string content = message.MsgText;
                // For "formatted" messages the text is split on commas, then each piece on colons.
                // The value after the contact_number or contact_name key is taken with quotes,
                // braces and backslashes removed: the piece "contact_name":"X" splits into
                // "contact_name" and "X" and gives X. The row then shows name and number joined by
                // a space.
                if (message.MesageSystemType == "formatted")
                {
                    string contactName = "";
                    string contactCode = "";

                    var fields = message.MsgText.Split(',');
                    if (fields != null)
                    {
                        foreach (var item in fields)
                        {
                            if (item.Contains("contact_number"))
                            {
                                var number = item.Split(':');
                                // IndexOf on the first part containing the key gives the key's
                                // position. The value is the next part, read only if that part
                                // exists.
                                var index = number.ToList().IndexOf(number.ToList().Find(p => p.Contains("contact_number")));
                                if (number != null && number.Length > index + 1)
                                {
                                    contactCode = number[index + 1].Replace("\"", "").Replace("}", "").Replace("\\", "");
                                }
                            }
                            else if (item.Contains("contact_name"))
                            {
                                var name = item.Split(':');
                                var index = name.ToList().IndexOf(name.ToList().Find(p => p.Contains("contact_name")));
                                if (name != null && name.Length > index + 1)
                                {
                                    contactName = name[index + 1].Replace("\"", "").Replace("}", "").Replace("\\", "");
                                }
                            }
                            // Stops scanning once both name and number are found. If either stays
                            // empty, the content is the other value with a space beside it.
                            if (!string.IsNullOrEmpty(contactName) && !string.IsNullOrEmpty(contactCode)) break;
                        }
                    }

                    content = contactName + " " + contactCode;
                }
                else if (message.AttachmentList != null && message.AttachmentList.Count > 0 && message.AttachmentList[0].MimeType == "sticker")
                {
                    content = ("☺");
                }


                var tempInfo = String.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", dateInfo, strType, content);
                resultList.Add(tempInfo);
                if (message.AttachmentList != null)
                {
                    foreach (var attachitem in message.AttachmentList)
                    {
                        // An attachment counts only when it has a cache path and the copy returns
                        // a non-empty target path.
                        if (!string.IsNullOrEmpty(attachitem.AttCachePath) && !string.IsNullOrEmpty(this.CopyAttachmentToExportFolder(attachitem.AttCachePath, attachitem.AttachTitle)))
                        {
                            SuccessCount += 1;
                            if (!SoftwareInfo.IsRegister)
                            {
                                freeItemCount--;
                                if (freeItemCount <= 0)
                                {
                                    // This breaks only the attachment loop. The message check
                                    // below then takes one more from the counter, which is already
                                    // zero or less, and so ends the chat.
                                    break;
                                }
                            }
                        }
                    }
                }
                // Each message line counts once, after its attachments. With FreeItem 3 and a
                // first message carrying two copied attachments, the counter goes 2, 1, 0,
                // SuccessCount ends at 3 and no further messages are written.
                SuccessCount += 1;
                if (!SoftwareInfo.IsRegister)
                {
                    freeItemCount--;
                    if (freeItemCount <= 0)
                    {
                        break;
                    }
                }
            }
            return resultList;
        }

        private string CopyAttachmentToExportFolder(string sourcePath, string attTitle)
        {
            var desPath = "";
            string attPath = Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
            // The Attachment folder is created even when the source file turns out to be missing.
            if (!Directory.Exists(attPath))
            {
                Directory.CreateDirectory(attPath);
            }
            try
            {
                if (!File.Exists(sourcePath))
                {
                    return "";
                }
                string fileName = Path.GetFileName(sourcePath);
                desPath = Path.Combine(attPath, fileName);
                // File.Copy without overwrite throws if a file of the same name is already there.
                // The catch then logs and returns an empty path, so that attachment isn't counted.
                File.Copy(sourcePath, desPath);
            }
            catch
            {
                desPath = "";
                LogMessager.WriteInfo("Copy WhatsApp or Line Attachment is error.");
            }
            return desPath;
        }

        /// <summary>
        /// Turns a numeric timestamp into text to the hour, choosing by its digit count. More than
        /// 13 digits is scaled down by a power of ten; 11 to 13 digits goes to the 1970-based
        /// converter as is; 10 or fewer uses the 1970 converter if it starts with 1, else the 2001
        /// converter. A zero date gives the current time, and any exception gives an empty string.
        /// </summary>
        private string FormatDate(double date)
        {
            string strDate = "";

            try
            {
                DateTime dt = DateTime.Now;

                if (date != 0)
                {
                    if (Math.Abs(date).ToString().Length > 13)
                    {
                        // For a 16-digit value difLength is 3, so radion becomes "1000" and the
                        // date is divided by 1000.
                        int difLength = date.ToString().Length - 13;

                        string radion = "1";
                        for (int i = 0; i < difLength; i++)
                        {
                            radion += "0";
                        }

                        dt = CommonTool.GetDateTimeFromTimeStamp1970(date / Convert.ToInt32(radion));
                    }
                    else if (Math.Abs(date).ToString().Length <= 13 && Math.Abs(date).ToString().Length > 10)
                    {
                        dt = CommonTool.GetDateTimeFromTimeStamp1970(date);
                    }
                    else
                    {
                        if (Math.Abs(date).ToString().StartsWith("1"))
                        {
                            dt = CommonTool.GetDateTimeFromTimeStamp1970(date);
                        }
                        else
                        {
                            dt = CommonTool.GetDateTimeFromTimeStamp2001(date);
                        }
                    }
                }
                strDate = dt.ToString("yyyy-MM-dd HH");
            }
            catch (Exception) { }

            return strDate;
        }


        /// <summary>
        /// Returns null; ViberRecovery names files through GetViberFileName.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            return null;
        }

        /// <summary>
        /// Returns null; content is built by the CreateWDataContent overload that takes a
        /// ViberChatModel.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            return null;
        }
    }
}
