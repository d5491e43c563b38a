/*
 * Builds the HTML page for one Viber chat as a list of lines that the caller writes out. It reuses
 * ViberTXTRecovery's file name helper and its SuccessCount. Each message becomes a div aligned by
 * direction, and attachments saved through the caller's delegate are linked relative to the
 * recovery folder. When the software is unregistered, output stops once the free item quota is
 * spent, but the page is always closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using DeviceRecoverDLL.Utility;
using SqliteDAO.Model.AppDataModel;
using ToolsHelper.RegisterInfo;

namespace DeviceRecoverDLL.RecoveryDevice.App
{
    /// <summary>
    /// One HTML page per Viber chat. The text of each message is taken as the TXT export reads it;
    /// attachments are saved through the caller's recovery event, which gets the message and the
    /// export folder and returns the saved file.
    /// </summary>
    public class ViberHTMLRecovery : ViberTXTRecovery
    {
        public string GetWFileName(ViberChatModel model)
        {
            return GetViberFileName(model);
        }

        public List<string> CreateWDataContent(ViberChatModel model, Func<ViberMessageModel, string, string> recoveryEvent)
        {
            // Returns null, not an empty list, so callers must check before writing.
            if (model == null || model.MsgModelList == null)
            {
                return null;
            }
            string savePath = RecoveryCaches.CreateInstence().SaveRecoveryPath;
            List<string> resultList = new List<string>()
            {
                "<!DOCTYPE html><html>",
                string.Format("<head><meta charset=\"utf-8\" /><title>{0}</title>", WebUtility.HtmlEncode(model.ContactName)),
                "<style type=\"text/css\">body{font: 13px Arial, sans-serif;} .date{color:#999;} .in{text-align:left;} .out{text-align:right;}</style></head>",
                string.Format("<body><h3>{0}</h3>", WebUtility.HtmlEncode(model.ContactName))
            };
            // The quota is read once per chat and only consumed when the software is unregistered.
            int freeItemCount = RecoveryCaches.CreateInstence().FreeItem;
            // Reset per chat, so it counts only this chat's messages.
            SuccessCount = 0;
            foreach (ViberMessageModel message in model.MsgModelList)
            {
                // An index of -1 is taken as incoming and left-aligned; any other value is treated
                // as outgoing.
                string css = message.PhoneNumberIndex == -1 ? "in" : "out";
                resultList.Add(string.Format("<div class=\"{0}\"><p class=\"date\">{1}</p><p>{2}</p>", css,
                    WebUtility.HtmlEncode(message.MsgDateText), WebUtility.HtmlEncode(message.MsgText)));
                if (message.IsHasAttachments && recoveryEvent != null)
                {
                    string attachPath = recoveryEvent(message, savePath);
                    // A link is written only when the delegate returns a path that exists on disk.
                    if (!string.IsNullOrEmpty(attachPath) && File.Exists(attachPath))
                    {
                        // With savePath "D:\Out" and attachPath "D:\Out\Viber\a.jpg", the link
                        // becomes "Viber/a.jpg"; a path outside savePath is kept whole.
                        string link = WebUtility.HtmlEncode(attachPath.StartsWith(savePath) ? attachPath.Substring(savePath.Length).TrimStart('\\', '/').Replace('\\', '/') : attachPath);
                        resultList.Add(string.Format("<p><a href=\"{0}\">{1}</a></p>", link, WebUtility.HtmlEncode(Path.GetFileName(attachPath))));
                    }
                }
                resultList.Add("</div>");
                // The count is taken before the quota check, so the message that uses up the quota
                // is still written and counted.
                SuccessCount += 1;
                if (!SoftwareInfo.IsRegister)
                {
                    freeItemCount--;
                    if (freeItemCount <= 0)
                    {
                        // With FreeItem 3, the third message brings the count to 0 and the loop
                        // stops after three messages; with 0 or less, only the first message is
                        // written.
                        break;
                    }
                }
            }
            // Added even after an early break, so a page cut short by the quota still closes its
            // tags.
            resultList.Add("</body></html>");
            return resultList;
        }
    }
}
