/*
 * Turns one SMS chat record into lines of tab-separated text for a TXT export, alongside the item
 * name and header lines that the IRecoveryTXT members supply. GetFileName takes the output file
 * name from the chat's contact name. CreateDataContent writes a contact line, a separator and a
 * column title, then one row per message in ascending date order. The Culture switches give the
 * same English text for every culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using SqliteDAO.Model;
using DeviceRecoverDLL.Interface;

namespace DeviceRecoverDLL.RecoveryDevice.Message
{
    class MessageTXTRecovery : DetailBaseRecovery , IRecoveryTXT      
    {
        #region 实现IRecoveryTXT的方法
        public string GetRecoveryItemName()
        {
            string Notes = "";
            // Every branch, default included, sets "Message", so the returned name never depends
            // on Culture.
            switch (Culture)
            {
                case "en-US":
                    Notes = "Message";
                    break;
                case "de-DE":
                    Notes = "Message";
                    break;
                case "ja-JP":
                    Notes = "Message";
                    break;
                case "fr-FR":
                    Notes = "Message";
                    break;
                case "es-MX":
                    Notes = "Message";
                    break;
                default:
                    Notes = "Message";
                    break;
            }

            return Notes;
        }


        //给TXT文件添加Head数据
        public List<string> CreateTxtFileHeadData()
        {
            List<string> txtListContacts = new List<string>();
            // The separator line comes before the column title row in the returned list.
            txtListContacts.Add("-------------------------------------------------------------------------------------------------------------------");
            string TitleData = "";

            switch (Culture)
            {
                case "en-US":
                    TitleData = "Title\tDate\tContent";
                    break;
                case "de-DE":
                    TitleData = "Title\tDate\tContent";
                    break;
                case "ja-JP":
                    TitleData = "Title\tDate\tContent";
                    break;
                case "fr-FR":
                    TitleData = "Title\tDate\tContent";
                    break;
                case "es-MX":
                    TitleData = "Title\tDate\tContent";
                    break;
                default:
                    TitleData = "Title\tDate\tContent";
                    break;
            }


            txtListContacts.Add(TitleData);
            return txtListContacts;
        }


        public override string GetFileName(DataBaseModel model)
        {
            // The cast throws InvalidCastException for any model that is not an SMSChatModel. The
            // contact name goes through Tools.CorrectFileName before use as a file name.
            return Tools.CorrectFileName(((SMSChatModel)model).ContactName);
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            SMSChatModel chatModel = (SMSChatModel)model;
            List<MessageModel> smsList = chatModel == null ? null : chatModel.MsgModelList;
            // A null model or a null message list is logged and returns null rather than an empty
            // list, so callers must check for null.
            if (chatModel == null || smsList == null)
            {
                LogMessager.WriteInfo("Create SMS Content is Null!");
                return null;
            }

            // OrderBy is a stable ascending sort, so messages with equal MsgDate keep their
            // original relative order.
            smsList = smsList.OrderBy(p => { return p.MsgDate; }).ToList();

            List<string> txtListContacts = new List<string>();

            string name = chatModel.ContactName;
            // For example, ContactName "Home" with ChatIdentifier "555" gives the line
            // "Home:[555]".
            txtListContacts.Add(name + ":[" + chatModel.ChatIdentifier + "]");

            txtListContacts.Add("-------------------------------------------------------------------------------------------------------------------");

            string title = string.Format("{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");
            txtListContacts.Add(title);

            foreach (MessageModel sms in smsList)
            {
                // An IsFromMe of 0 is labelled "Read", and any other value is labelled "Sent".
                string messageType = sms.IsFromMe == 0 ? "Read" : "Sent";
                string date = ConvertContent(sms.MsgDateText);
                string message = sms.MsgText;
                // The tab runs follow the title row layout, and MsgText is written as it is.
                txtListContacts.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", date, messageType, message));
            }
            return txtListContacts;
        }
        #endregion
    }
}
