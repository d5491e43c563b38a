/*
 * Turns one WhatsApp chat session into the lines of a text export and copies message attachments
 * into an Attachment folder under the save path. CreateWDataContent writes a session title, a
 * separator and a tab-separated header, then one line per checked message, and counts successes in
 * SuccessCount. For unregistered software it also spends a free-item quota from RecoveryCaches, so
 * the export can stop partway through a session. The file-name and header helpers return the same
 * English text for every culture, and the generic DataBaseModel overrides throw because only chat
 * sessions are supported.
 */
using DeviceRecoverDLL.Interface;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DeviceRecoverDLL.RecoveryDevice.App
{
    /// <summary>
    /// The caller reads SuccessCount right after each CreateWDataContent call, since every call
    /// resets it.
    /// </summary>
    class WhatsAppTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        /// <summary>
        /// Every culture case, including the default, returns the same label.
        /// </summary>
        public string GetRecoveryItemName()
        {
            string _chatSource = "";
            switch (this.Culture)
            {
                case "en-US":
                    _chatSource = "Message";
                    break;
                case "de-DE":
                    _chatSource = "Message";
                    break;
                case "ja-JP":
                    _chatSource = "Message";
                    break;
                case "fr-FR":
                    _chatSource = "Message";
                    break;
                case "sp-SP":
                    _chatSource = "Message";
                    break;
                default:
                    _chatSource = "Message";
                    break;
            }

            return _chatSource;
        }

        /// <summary>
        /// Returns a separator line followed by a Title, Date, Content header that is identical for
        /// every culture.
        /// </summary>
        public List<string> CreateTxtFileHeadData()
        {
            List<string> recoveryData = new List<string>();

            recoveryData.Add("-------------------------------------------------------------------------------------------------------------------");

            switch (this.Culture)
            {
                case "en-US":
                    recoveryData.Add("Title" + "\t" + "Date" + "\t" + "Content");
                    break;
                case "de-DE":
                    recoveryData.Add("Title" + "\t" + "Date" + "\t" + "Content");
                    break;
                case "ja-JP":
                    recoveryData.Add("Title" + "\t" + "Date" + "\t" + "Content");
                    break;
                case "fr-FR":
                    recoveryData.Add("Title" + "\t" + "Date" + "\t" + "Content");
                    break;
                case "sp-SP":
                    recoveryData.Add("Title" + "\t" + "Date" + "\t" + "Content");
                    break;
                default:
                    recoveryData.Add("Title" + "\t" + "Date" + "\t" + "Content");
                    break;
            }

            return recoveryData;
        }

        /// <summary>
        /// The chat name is cleaned so it can be used as a file name; the caller replaces an empty
        /// result with its own default.
        /// </summary>
        public string GetWFileName(ChatSessionModel model)
        {
            return ToolsHelper.Tool.Tools.CorrectFileName(model.ChatName);
        }

        /// <summary>
        /// Returns null when the session has no message list; otherwise the list always starts with
        /// a title line, a separator and a column header, even if no message is selected.
        /// </summary>
        public List<string> CreateWDataContent(ChatSessionModel model)
        {
            List<WAMessageModel> messageModelList = model.MsgModelList;
            if (model == null || messageModelList == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create WhatsApp Content is Null!");
                return null;
            }
            List<string> recoveryData = new List<string>();
            StringBuilder sb = new StringBuilder();

            recoveryData.Add(model.ChatName + ":[" + model.ContactNames + "]");
            recoveryData.Add("-------------------------------------------------------------------------------------------------------------------");

            string head = string.Format("{0}\t\t\t{1}\t\t\t{2}\t\t\t\t\t\t",
                "Date", "Type", "Message");
            recoveryData.Add(head);

            // Free-item quota: with FreeItem 3 and no attachments, an unregistered run writes
            // three messages and stops after the third, when the quota reaches 0.
            int num = DeviceRecoverDLL.Utility.RecoveryCaches.CreateInstence().FreeItem;
            this.SuccessCount = 0;
            foreach (WAMessageModel _msgModel in messageModelList)
            {
                // Only messages the user ticked are exported; skipped ones use none of the quota
                // and add nothing to the count.
                if (_msgModel.IsRevoverChecked == false)
                {
                    continue;
                }

                string date = ConvertContent(FormatDate(_msgModel.MsgSentDate));
                // A message from the account owner is labelled Sent, and any other message Read.
                string type = _msgModel.IsFromMe == 1? "Sent": "Read";
                string content = _msgModel.MsgText;

                string eachMsg = string.Format("{0} \t\t\t{1}\t\t\t{2}\t\t\t\t\t\t", date, type, content);
                recoveryData.Add(eachMsg);

                // A copied attachment counts as one extra success and uses one quota item even
                // when the software is registered; the accessor is called up to three times here.
                if (_msgModel.GetMsgAttachmentItem() != null
                    && !string.IsNullOrEmpty(_msgModel.GetMsgAttachmentItem().AttachLocalPath)
                    && !string.IsNullOrEmpty(CopyAttachmentToExportFolder(_msgModel.GetMsgAttachmentItem())))
                {
                    num--;
                    this.SuccessCount++;
                }

                // Each written message counts once, whether or not its attachment copied.
                this.SuccessCount++;

                // The quota applies only to unregistered software; with an attachment, one message
                // can use two items and end the loop sooner.
                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister == false)
                {
                    num--;

                    if (num <= 0)
                    {
                        break;
                    }
                }
            }
            return recoveryData;
        }

        /// <summary>
        /// Converts a seconds-since-2001 timestamp to text precise only to the hour; zero, or any
        /// conversion error, yields an empty string.
        /// </summary>
        private string FormatDate(decimal date)
        {
            string ret = "";
            try
            {
                if (date != 0)
                {
                    ret = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001((uint)date).ToString("yyyy-MM-dd HH");
                }
            }
            catch (Exception)
            {

            }

            return ret;
        }

        /// <summary>
        /// copy the file to the export folder
        /// </summary>
        /// <param name="wAmessageAttachModel"></param>
        /// <returns></returns>
        private string CopyAttachmentToExportFolder(WAmessageAttachModel wAmessageAttachModel)
        {
            // An empty return value tells the caller that no copy was made.
            if (string.IsNullOrEmpty(wAmessageAttachModel.AttachLocalPath))
            {
                return "";
            }

            string desPath = "";

            //gets the export folder
            string folderPath = Path.Combine((DeviceRecoverDLL.Utility.RecoveryCaches.CreateInstence()).SaveRecoveryPath, "Attachment");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            try
            {
                if (!File.Exists(wAmessageAttachModel.AttachLocalPath))
                {
                    return "";
                }

                // Taking only the file name strips any folder parts from AttName; a null name
                // becomes empty.
                string fileName = Path.GetFileName(wAmessageAttachModel.AttName ?? "");
                desPath = Path.Combine(folderPath, fileName);

                // The trailing separator stops a sibling folder that starts with the same name
                // from passing the prefix check.
                string folderFullPath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // An empty AttName makes the destination the folder itself, which has no trailing
                // separator and so fails this check and returns empty.
                if (!Path.GetFullPath(desPath).StartsWith(folderFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    return "";
                }

                //copy attachment to the export folder
                File.Copy(wAmessageAttachModel.AttachLocalPath, desPath);
            }
            catch
            {
                // File.Copy without overwrite throws when the destination already exists, so a
                // second attachment with the same name ends up here and is not counted.
                desPath = "";
                ToolsHelper.SysLog.LogMessager.WriteInfo("Copy WhatsApp or Skype Attachment is error.");
            }

            return desPath;
        }

        /// <summary>
        /// Only chat sessions are exported; the generic model path throws.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            throw new NotSupportedException();
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            throw new NotSupportedException();
        }
    }
}
