/*
 * Builds a standalone HTML page for one Line chat from a LineChatModel and returns it as an
 * ordered list of string fragments. CreateWDataContent starts a fresh _smsbuilderList and appends
 * the document head and style sheet, then the page header with the chat name. It then walks the
 * messages and hands each checked one to a bubble builder chosen by its ZContentType, and finally
 * closes the page. Every builder appends to the same list, so the head must come first and the end
 * last. Attachments and contact text are written into the export folder through
 * CombineWithExportFolder, and the bubbles link to those files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

using DeviceRecoverDLL.Utility;
using ToolsHelper.RegisterInfo;

namespace DeviceRecoverDLL.RecoveryDevice.App
{
    /// <summary>
    /// SuccessCount and SaveAttachmentPath, used below, are inherited from DetailBaseRecovery.
    /// </summary>
    internal class LineHTMLRecovery : DetailBaseRecovery
    {

        /// <summary>
        /// pageTitle and smsName are read by GenerateMessageBodyHtml, so CreateWDataContent assigns
        /// them before calling it.
        /// </summary>
        private string pageTitle = "";
        private string smsName = "";
        private string smsTime = "";
        /// <summary>
        /// Output buffer shared by every Create and Generate method here; CreateWDataContent
        /// replaces it for each chat, so one instance builds one page at a time.
        /// </summary>
        private List<string> _smsbuilderList;

        #region iphone
        /// <summary>
        /// Chat name after CorrectFileName; the same value is printed as the page heading through
        /// smsName.
        /// </summary>
        public  string GetWFileName(LineChatModel model)
        {
            return model.ZNAME.CorrectFileName();
        }

        /// <summary>
        /// Returns the page fragments for a chat. A null model returns whatever _smsbuilderList
        /// held from the previous call, or null if there was none. A null MsgModelList returns null
        /// after the head has already been written into the new list.
        /// </summary>
        public  List<string> CreateWDataContent(LineChatModel model)
        {
            if (model != null)
            {
                pageTitle = "Messages";
                smsName = GetWFileName(model);
                smsTime = Convert.ToString(model.ZLastMessage);

                // A new list for each chat; the head and the body opening must be in place before
                // any message bubble is added.
                _smsbuilderList = new List<string>();
                //in begin create message head html
                GenerateMessageHeadHtml();
                //in begin create message body start html
                GenerateMessageBodyHtml();

                // Passed to CreateMsgTextHtml; it stays false here, so text bubbles always take
                // the suffix "2" or "3" styles.
                bool isImessage = false;

                List<LineMessageModel> modelList = model.MsgModelList;
                if (modelList == null)
                {
                    return null;
                }
                // Empty paragraph with the imessage class, whose margins set the spacing above the
                // first bubble.
                _smsbuilderList.Add(string.Format(@"<p class=""imessage"">{0}</p>", ""));
                try
                {
                    //The unregistered version allows recovering only a limited number of records
                    var unRegiterCount = RecoveryCaches.CreateInstence().FreeItem;
                    // SuccessCount counts every message that passes the checked filter, whether or
                    // not its type produced any HTML.
                    SuccessCount = 0;
                    foreach (LineMessageModel item in modelList)
                    {
                        // Skipped messages count toward neither SuccessCount nor the quota.
                        if (!item.IsRevoverChecked) //单个剔除非选择的记录
                        {
                            continue;
                        }

                        //Write date
                        string date = "";

                        try
                        {
                            // Keeps only the time of day ("HH:mm:ss"). If the stamp conversion
                            // throws, date stays empty and the error is logged, so one bad stamp
                            // does not stop the loop.
                            date = ConvertContent(CommonTool.GetDateTimeFromunixStamp((long)item.ZTimeStamp).ToString("HH:mm:ss"));
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo("Line CreateWDataContent GetDateTimeFromunixStamp Exception:" + ex);
                        }

                        // A zero stamp writes no date line, but titleVal below still receives
                        // whatever date holds.
                        if (item.ZTimeStamp != 0)
                        {
                            _smsbuilderList.Add(string.Format(@"<p class=""date"">{0}</p>", date));
                        }

                        bool isread = false;
                        // isread selects the left-hand grey bubble (suffix "2"); otherwise the
                        // right-hand green bubble (suffix "3") is used. Example: ZSender 0 with
                        // ZSendStatus 1 gives isread false and a right-hand bubble, while ZSender
                        // 2 gives isread true whatever the status.
                        if (item.ZSender > 0 || item.ZSendStatus == 0)
                        {
                            isread = true;
                        }

                        string titleVal = "";

                        // titleVal defaults to the time string; only type 1 replaces it with the
                        // attachment title.
                        titleVal = date;

                        if (item.ZContentType == 0)//文本信息
                        {
                            CreateMsgTextHtml(item.MsgText, isImessage, isread, titleVal);
                        }
                        else //附件类型
                        {
                            LineAttachModel attModel = item.MsgAttachment;
                            // Types 4 and 12 render as text, 1 as an image bubble, 13 as a contact
                            // and the listed file-like types as an icon bubble. Any other type is
                            // only logged, yet it is still counted below.
                            switch (item.ZContentType)
                            {
                                case 4:
                                case 12:
                                    CreateMsgTextHtml(item.MsgText, isImessage, isread, titleVal);
                                    break;
                                case 1:
                                    // The attachment title becomes the name of the copy in the
                                    // export folder. With no attachment model, filePath is null
                                    // and CreateLineAttHtml returns without adding anything.
                                    titleVal = attModel?.AttachTitle;
                                    string filePath = attModel?.AttachLocalPath;
                                    CreateLineAttHtml(filePath, attModel?.AttachLocalPath, isread, titleVal);
                                    break;
                                case 13://联系人
                                    CreateLineContactHtml(isread, item, titleVal);
                                    break;
                                case 2://视频                     
                                case 3://录音
                                case 6://接电话
                                case 7://贴图
                                case 14://文件
                                case 100://Location
                                    // The content type picks the icon through GetDefaultFileImage,
                                    // and the message text becomes the caption.
                                    CreateDefaultFileHtml(isread, item, item.ZContentType, item.MsgText);
                                    break;
                                case 5:
                                case 8:
                                case 9:
                                case 10:
                                case 11:
                                default:
                                    LogMessager.WriteInfo("Line attach type:" + item.ZContentType);
                                    break;
                            }
                        }
                        // Counted even when the type branch added no HTML.
                        SuccessCount++;
                        if (!SoftwareInfo.IsRegister)
                        {
                            // Quota example: FreeItem 3 renders three checked messages and then
                            // stops. FreeItem 0 still renders one, because the check comes after
                            // the first decrement (0 to -1).
                            unRegiterCount--;
                            if (unRegiterCount <= 0)
                            {
                                break;
                            }
                        }
                    }

                }
                catch (Exception)
                {

                }

                // An exception inside the loop ends message processing early, but the page is
                // still closed here, so the returned fragments form a complete document.
                GenerateMessageEndHtml();

            }
            return _smsbuilderList;

        }

        /// <summary>
        /// Draws a bubble with a type icon and an optional caption, linking to a uniquely named
        /// copy of the attachment when a copy could be made.
        /// </summary>
        private void CreateDefaultFileHtml(bool isread, LineMessageModel item, int fileType, string message)
        {
            // The caption is HTML-encoded before it is placed in the cell, so callers pass raw
            // text.
            message = global::System.Net.WebUtility.HtmlEncode(message);
            string bgpos = "";
            string classType = "block_table";
            string fourNum = "";
            if (isread)
            {
                bgpos = "left";

                fourNum = "2";
            }
            else
            {
                fourNum = "3";
                classType = "cont_block";
                bgpos = "right";
            }

            // The prefix is a Guid in "N" format (32 hex digits), which keeps same-named
            // attachments from colliding, because File.Copy in CopyAttachmentToExportFolder does
            // not overwrite. When the source file or attachment is missing, newPath is empty and
            // the bubble gets no link.
            string newPath = CopyAttachmentToExportFolder(item.MsgAttachment?.AttachLocalPath, Guid.NewGuid().ToString("N") + Path.GetFileName(item.MsgAttachment?.AttachTitle ?? ""));
            // Same 3×3 table frame as the other bubble builders: corner and edge cells with
            // background images surround a coloured content cell, and fourNum picks the image and
            // colour set.
            _smsbuilderList.Add(string.Format(@"<div class=""{0}"">", classType));
            _smsbuilderList.Add(@"<div class=""block_table""><div class=""block_table"">");
            _smsbuilderList.Add(string.Format(@"<table class=""{0}"" width=""auto"" height=""auto"" border=""0"" cellpadding=""0"" cellspacing=""0"">", bgpos));
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_top{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td width=""auto"" class=""bg_color{0}"" height=""12""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_top{0}""></td></tr>", fourNum));

            string newChatLocalPath = string.Empty;

            if (!string.IsNullOrEmpty(newPath))
            {
                // The anchor template is spliced into the format string before formatting, so its
                // placeholder must index newPath in the arguments that follow. With a caption the
                // arguments are fourNum, icon, message and newPath, hence {3}. Without one they
                // are fourNum, icon and newPath, hence {2}.
                if (!string.IsNullOrEmpty(message))
                {
                    newChatLocalPath = @"<a href=""{3}"" target=""_blank"">";
                }
                else
                {
                    newChatLocalPath = @"<a href=""{2}"" target=""_blank"">";
                }
            }


            // The edge cell carrying right_mid imagery sits on the left for isread bubbles and on
            // the right otherwise, matching the float direction set by bgpos.
            if (isread)
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""right_mid{0}""></td>", fourNum));

                if (!string.IsNullOrEmpty(message))
                {
                    _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"">" + newChatLocalPath + @"<img src=""img/{1}.png"" /><span style=""white-space: normal; word-break: break-all; "">{2}</span></td>", fourNum, GetDefaultFileImage(fileType), message, newPath));
                }
                else
                {
                    _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"">" + newChatLocalPath + @"<img src=""img/{1}.png"" /></td>", fourNum, GetDefaultFileImage(fileType), newPath));
                }

                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"" width=""14""></td></tr>", fourNum));
            }
            else
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""bg_color{0}""></td>", fourNum));
                if (!string.IsNullOrEmpty(message))
                {
                    _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"">" + newChatLocalPath + @"<img src=""img/{1}.png"" /><span style=""white-space: normal; word-break: break-all; "">{2}</span></td>", fourNum, GetDefaultFileImage(fileType), message, newPath));
                }
                else
                {
                    _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"">" + newChatLocalPath + @"<img src=""img/{1}.png"" /></td>", fourNum, GetDefaultFileImage(fileType), newPath));
                }

                _smsbuilderList.Add(string.Format(@"<td  class=""right_mid{0}"" width=""14""></td></tr>", fourNum));
            }
            // The bottom row closes the frame, and the three closing divs match the wrappers
            // opened at the top.
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_bottom{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_bottom{0}""></td></tr></table>", fourNum));
            _smsbuilderList.Add(@"</div></div></div>");
        }

        /// <summary>
        /// Maps a content type to an icon base name under img/; for example, 6 gives
        /// img/voicecall.png. Type 14 and any unlisted type fall back to "file".
        /// </summary>
        private string GetDefaultFileImage(int type)
        {
            string defaultImage = "";
            switch (type)
            {
                case 2:
                    defaultImage = "movie";
                    break;
                case 6:
                    defaultImage = "voicecall";
                    break;
                case 3:
                    defaultImage = "voice";
                    break;
                case 7:
                    defaultImage = "emojy";
                    break;
                case 100:
                    defaultImage = "location";
                    break;
                case 14:
                    defaultImage = "file";
                    break;
                default:
                    defaultImage = "file";
                    break;

            }
            return defaultImage;
        }

        #endregion


        /// <summary>
        /// Formats a stamp through CommonTool.GetDateTimeFromTimeStamp2001 rather than the
        /// unix-stamp helper used in CreateWDataContent. Zero, or any conversion error, yields an
        /// empty string.
        /// </summary>
        private string FormatDate(long date)
        {
            string time = "";
            try
            {
                if (date != 0)
                {

                    time = CommonTool.GetDateTimeFromTimeStamp2001((uint)date).ToString("HH:mm:ss");
                }
            }
            catch (Exception)
            {
            }

            return time;
        }

        ///<summary>
        /// 转化位置、图片附件
        /// </summary> 
        private void CreateLineAttHtml(string filePath, string realPath, bool isread, string titleVal)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            string bgpos = "";
            if (isread)
            {
                bgpos = "left";
            }
            else
            {
                bgpos = "right";
            }


            // Copies under titleVal, or under the source's own name when titleVal is empty. If the
            // copy fails, for example because a file of that name already exists in the export
            // folder, the bubble falls back to the original filePath.
            string newPath = CopyAttachmentToExportFolder(realPath, titleVal);
            if (string.IsNullOrEmpty(newPath))
            {
                newPath = filePath;
            }

            string classType = "block_table";
            string fourNum = "";
            if (isread)
            {
                bgpos = "left";

                fourNum = "2";
            }
            else
            {
                fourNum = "3";
                classType = "cont_block";
                bgpos = "right";
            }

            _smsbuilderList.Add(string.Format(@"<div class=""{0}"">", classType));
            _smsbuilderList.Add(@"<div class=""block_table""><div class=""block_table"">");
            _smsbuilderList.Add(string.Format(@"<table class=""{0}"" width=""auto"" height=""auto"" border=""0"" cellpadding=""0"" cellspacing=""0"">", bgpos));
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_top{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td width=""auto"" class=""bg_color{0}"" height=""12""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_top{0}""></td></tr>", fourNum));

            // Edge-cell placement follows the same rule as the other builders: the right_mid edge
            // is on the left for isread and on the right otherwise.
            if (isread)
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""right_mid{0}""></td>", fourNum));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""><a href=""{1}"" target=""_blank""><img src=""{2}"" width=""200""/></a></td>", fourNum, newPath, newPath));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"" width=""14""></td></tr>", fourNum));
            }
            else
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""bg_color{0}""></td>", fourNum));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""><a href=""{1}"" target=""_blank""><img src=""{2}"" width=""200""/></a></td>", fourNum, newPath, newPath));
                _smsbuilderList.Add(string.Format(@"<td  class=""right_mid{0}"" width=""14""></td></tr>", fourNum));
            }
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_bottom{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_bottom{0}""></td></tr></table>", fourNum));
            _smsbuilderList.Add(@"</div></div></div>");
        }

        ///<summary>
        /// 转化联系人附件
        /// </summary> 
        private void CreateLineContactHtml(bool isread, LineMessageModel attachmentItem, string titleVal)
        {
            string bgpos = "";
            string classType = "block_table";
            string fourNum = "";
            if (isread)
            {
                bgpos = "left";

                fourNum = "2";
            }
            else
            {
                fourNum = "3";
                classType = "cont_block";
                bgpos = "right";
            }
            string displayContactName = global::System.Net.WebUtility.HtmlEncode(attachmentItem.MsgText);
            // The message text serves as both file name and file content, so only its last path
            // segment is used as the name. If that segment is empty, "." or "..", or the write
            // fails, newPath is empty and the link has an empty href.
            string newPath = CreateContactVcf(attachmentItem.MsgText, attachmentItem.MsgText);

            _smsbuilderList.Add(string.Format(@"<div class=""{0}"">", classType));
            _smsbuilderList.Add(@"<div class=""block_table""><div class=""block_table"">");
            _smsbuilderList.Add(string.Format(@"<table class=""{0}"" width=""auto"" height=""auto"" border=""0"" cellpadding=""0"" cellspacing=""0"">", bgpos));
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_top{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td width=""auto"" class=""bg_color{0}"" height=""12""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_top{0}""></td></tr>", fourNum));


            if (isread)
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""right_mid{0}""></td>", fourNum));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""><a href=""{2}"" target=""_blank""><img src=""img/contact.png"" /><span style=""white-space: normal; word-break: break-all; "">{1}</span></td>", fourNum, displayContactName, newPath));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"" width=""14""></td></tr>", fourNum));
            }
            else
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""bg_color{0}""></td>", fourNum));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""><a href=""{2}"" target=""_blank""><img src=""img/contact.png"" /><span style=""white-space: normal; word-break: break-all; "">{1}</span></td>", fourNum, displayContactName, newPath));
                _smsbuilderList.Add(string.Format(@"<td  class=""right_mid{0}"" width=""14""></td></tr>", fourNum));
            }
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_bottom{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_bottom{0}""></td></tr></table>", fourNum));
            _smsbuilderList.Add(@"</div></div></div>");
        }


        /// <summary>
        /// Writes ContactData to a file named after fileName in the export folder, deleting any
        /// existing file of that name first. Returns the full path, or an empty string for a
        /// rejected name or any I/O error.
        /// </summary>
        private string CreateContactVcf(string fileName, string ContactData)
        {
            string contactFile = "";
            try
            {
                contactFile = CombineWithExportFolder(fileName);
                if (string.IsNullOrEmpty(contactFile))
                {
                    return "";
                }
                if (File.Exists(contactFile))
                {
                    File.Delete(contactFile);
                }

                FileStream fs = new FileStream(contactFile, FileMode.Create, FileAccess.ReadWrite);
                StreamWriter sw = new StreamWriter(fs);
                // StreamWriter writes UTF-8 by default, and closing it also closes fs, so the
                // second Close has nothing left to flush.
                sw.Write(ContactData);
                sw.Close();
                fs.Close();
            }
            catch (Exception)
            {
                contactFile = "";
            }
            return contactFile;
        }

        /// <summary>
        /// Copies an attachment into the export folder and returns the new path. It returns an
        /// empty string when the source is missing, no usable name results or the copy throws, and
        /// copy failures are logged.
        /// </summary>
        private string CopyAttachmentToExportFolder(string sourcePath, string attTitle)
        {
            string newFilePath = "";
            try
            {
                // File.Exists returns false for a null or empty path, so a missing attachment path
                // ends here without throwing.
                if (!File.Exists(sourcePath))
                {
                    return "";
                }
                // Example: with attTitle null and sourcePath ending in "photo.jpg", the target
                // name is "photo.jpg".
                string targetFileName = attTitle;
                if (string.IsNullOrEmpty(targetFileName))
                {
                    targetFileName = Path.GetFileName(sourcePath);
                }
                newFilePath = CombineWithExportFolder(targetFileName);
                if (string.IsNullOrEmpty(newFilePath))
                {
                    return "";
                }

                // With no overwrite flag this throws when the target already exists, and the catch
                // turns that into an empty result.
                File.Copy(sourcePath, newFilePath);
            }
            catch
            {
                newFilePath = "";
                LogMessager.WriteInfo("Copy WhatsApp or Line Attachment is error.");
            }

            return newFilePath;
        }

        /// <summary>
        /// Keeps only the final segment of name, so "../x/a.jpg" becomes "a.jpg" and lands directly
        /// in SaveAttachmentPath. Null, empty, "." and ".." yield an empty string, which every
        /// caller treats as no file.
        /// </summary>
        private string CombineWithExportFolder(string name)
        {
            string fileName = Path.GetFileName(name ?? "");
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
            {
                return "";
            }
            return Path.Combine(SaveAttachmentPath, fileName);
        }

        ///<summary>
        /// 转化录音附件
        /// </summary> 
        private void CreateLineRecordingHtml(bool isread, string fileName, LineAttachModel attachmentItem, string titleVal)
        {
            string bgpos = "";
            string newPath = attachmentItem?.AttachLocalPath;

            string classType = "block_table";
            string fourNum = "";
            if (isread)
            {
                bgpos = "left";

                fourNum = "2";
            }
            else
            {
                fourNum = "3";
                classType = "cont_block";
                bgpos = "right";
            }
            _smsbuilderList.Add(string.Format(@"<div class=""{0}"">", classType));
            _smsbuilderList.Add(@"<div class=""block_table""><div class=""block_table"">");
            _smsbuilderList.Add(string.Format(@"<table class=""{0}"" width=""auto"" height=""auto"" border=""0"" cellpadding=""0"" cellspacing=""0"">", bgpos));
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_top{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td width=""auto"" class=""bg_color{0}"" height=""12""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_top{0}""></td></tr>", fourNum));

            if (isread)
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""right_mid{0}""></td>", fourNum));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""><img src=""img/voice.png"" /><span style=""white-space: normal; word-break: break-all; "">{1}</span></td>", fourNum, fileName));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"" width=""14""></td></tr>", fourNum));
            }
            else
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""bg_color{0}""></td>", fourNum));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""><img src=""img/voice.png"" /><span style=""white-space: normal; word-break: break-all; "">{1}</span></td>", fourNum, fileName));
                _smsbuilderList.Add(string.Format(@"<td  class=""right_mid{0}"" width=""14""></td></tr>", fourNum));
            }
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_bottom{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_bottom{0}""></td></tr></table>", fourNum));
            _smsbuilderList.Add(@"</div></div></div>");
        }

        ///<summary>
        /// 转化消息内容体部分
        /// </summary> 
        private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread, string titleVal)
        {
            // Encoding here makes markup in a message show literally; for example, "<b>" appears
            // as text rather than bold.
            msgText = global::System.Net.WebUtility.HtmlEncode(msgText);
            string bgpos = "";
            string classType = "block_table";
            string fourNum = "";
            if (isread)
            {
                bgpos = "left";

                fourNum = "2";
            }
            else
            {
                if (isimessage)
                {
                    fourNum = "";
                }
                else
                {
                    fourNum = "3";
                    classType = "cont_block";
                }

                bgpos = "right";
            }
            _smsbuilderList.Add(string.Format(@"<div class=""{0}"">", classType));
            _smsbuilderList.Add(@"<div class=""block_table""><div class=""block_table"">");
            _smsbuilderList.Add(string.Format(@"<table class=""{0}"" width=""auto"" height=""auto"" border=""0"" cellpadding=""0"" cellspacing=""0"">", bgpos));
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_top{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td width=""auto"" class=""bg_color{0}"" height=""12""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_top{0}""></td></tr>", fourNum));


            if (isread)
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""right_mid{0}""></td>", fourNum));
                // Cell width is bounded by the .block_table tr td rule in the style sheet, which
                // sets 302px.
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"" maxwidth=""330"">{1}</td>", fourNum, msgText));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"" width=""14""></td></tr>", fourNum));
            }
            else
            {
                _smsbuilderList.Add(string.Format(@"<tr><td height=""auto""  class=""bg_color{0}""></td>", fourNum));
                _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}"" maxwidth=""330"">{1}</td>", fourNum, msgText));
                _smsbuilderList.Add(string.Format(@"<td  class=""right_mid{0}"" width=""14""></td></tr>", fourNum));
            }
            _smsbuilderList.Add(string.Format(@"<tr><td class=""left_bottom{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td  class=""bg_color{0}""></td>", fourNum));
            _smsbuilderList.Add(string.Format(@"<td class=""right_bottom{0}""></td></tr></table>", fourNum));
            _smsbuilderList.Add(@"</div></div></div>");
        }


        /// <summary>
        /// Starts the document with the doctype, a UTF-8 meta tag, an empty title and the style
        /// sheet whose classes the bubble builders reference. Suffix 2 classes draw the grey
        /// left-hand bubble, suffix 3 the green right-hand one, and unsuffixed classes the blue
        /// style.
        /// </summary>
        private void GenerateMessageHeadHtml()
        {
            _smsbuilderList.Add(@"<!DOCTYPE html><html>");
            _smsbuilderList.Add(@"<head><meta charset=""utf-8"" />");
            _smsbuilderList.Add(string.Format(@"<title>{0}</title>", ""));
            _smsbuilderList.Add(@"<style type=""text/css"">");
            _smsbuilderList.Add(@"*{margin: 0;padding: 0; font:normal 12px ""Lucida Grande"", ""Lucida Sans Unicode"", ""Arial"";color:#333;}");
            _smsbuilderList.Add(@"body{ background: #eee}");
            _smsbuilderList.Add(@"img{border: none;max-width:640px;}");
            _smsbuilderList.Add(@".wrap{ width: 640px; margin: 0 auto;}");
            _smsbuilderList.Add(@".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            _smsbuilderList.Add(@".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            _smsbuilderList.Add(@".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            _smsbuilderList.Add(@".date{ font-size: 14px; color: #919191; margin: 20px 0 0 250px;}");
            _smsbuilderList.Add(@".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
            _smsbuilderList.Add(@".right{ float: right;}");
            _smsbuilderList.Add(@".left{ float: left;}");
            _smsbuilderList.Add(@".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            _smsbuilderList.Add(@".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            _smsbuilderList.Add(@".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            _smsbuilderList.Add(@".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            _smsbuilderList.Add(@".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");
            _smsbuilderList.Add(@".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            _smsbuilderList.Add(@".block_table tr td{ max-width: 302px;}");
            _smsbuilderList.Add(@".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            _smsbuilderList.Add(@".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            _smsbuilderList.Add(@".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            _smsbuilderList.Add(@".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            _smsbuilderList.Add(@".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");
            _smsbuilderList.Add(@".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            _smsbuilderList.Add(@".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            _smsbuilderList.Add(@".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            _smsbuilderList.Add(@".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            _smsbuilderList.Add(@".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");
            _smsbuilderList.Add(@".bg_color{ background: #20a8fe; color: #fff;}");
            _smsbuilderList.Add(@".bg_color2{ background: #e9e9ed;}");
            _smsbuilderList.Add(@".bg_color3{ background: #34c85a; color: #fff;}");
            _smsbuilderList.Add(@".block_table img{max-width: 200px;height: auto;vertical-align: middle;margin: 0 10px;}");
            _smsbuilderList.Add(@"</style></head>");
        }
        /// <summary>
        /// Opens the body, wrap and cont containers, then writes pageTitle in the top bar and
        /// smsName as the heading. The two divs left open are closed by GenerateMessageEndHtml.
        /// </summary>
        private void GenerateMessageBodyHtml()
        {
            _smsbuilderList.Add(@"<body>");
            _smsbuilderList.Add(@"<div class=""wrap"">");
            _smsbuilderList.Add(string.Format(@"<div class=""top"">{0}</div>", pageTitle));
            _smsbuilderList.Add(@"<div class=""cont"">");
            _smsbuilderList.Add(string.Format(@"<h1>{0}</h1>", smsName));
        }
        /// <summary>
        /// Closes cont and wrap, then body and html; it must run after the last bubble.
        /// </summary>
        private  void GenerateMessageEndHtml()
        {
            _smsbuilderList.Add(@"</div>");
            _smsbuilderList.Add(@"</div>");
            _smsbuilderList.Add(@"</body></html>");
        }

        /// <summary>
        /// The base-class entry points produce nothing here; Line chat HTML comes from GetWFileName
        /// and CreateWDataContent.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            return string.Empty;
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            return null;
        }
    }
}
