/*
 * Builds one HTML page per SMS or iMessage conversation and returns it as a list of string
 * fragments. CreateDataContent resets the shared fragment list and page fields, then writes the
 * head and the opening of the body. It walks the messages in date order and sends each one, by the
 * shape of its text, to CreateMsgTextHtml for a text bubble or to CreateAttachemntHtml for an
 * attachment block, then closes the page. CreateAttachemntHtml first calls CopyAttach, which
 * copies the cached file into a MessageAttach folder and rewrites AttSavePath, then picks the link
 * target and the image to show. Every helper appends to the list that CreateDataContent creates.
 */
namespace DeviceRecoverDLL.RecoveryDevice.Message
{
    using System = global::System;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Net;
    using DeviceRecoverDLL.Interface;
    using DeviceRecoverDLL.Utility;
    using SqliteDAO.Model;
    using ToolsHelper.SysLog;

    /// <summary>
    /// Messages Export to Html
    /// </summary>
    internal class MessageHTMLRecovery : DetailBaseRecovery
    {
        /// <summary>
        /// save html text
        /// </summary>
        private List<string> _smsbuilderList;

        /// <summary>
        /// html page title
        /// </summary>
        private string pageTitle = "";

        /// <summary>
        /// html name
        /// </summary>
        private string smsName = "";

        /// <summary>
        /// last msg time
        /// </summary>
        private string smsTime = "";

        /// <summary>
        /// attachment export path
        /// </summary>
        private string smsAttachPath = "";

        /// <summary>
        /// Converts a file path
        /// </summary>
        public event Func<string, string> ConvertFileEvent;

        /// <summary>
        /// Gets the file name for the messages
        /// </summary>
        /// <param name="model">SMS Chat Model</param>
        /// <returns>File name</returns>
        public override string GetFileName(DataBaseModel model)
        {
            // The model is cast to SMSChatModel, so any other model type throws
            // InvalidCastException; the contact name, passed through CorrectFileName, becomes both
            // the file name and the page heading.
            return ToolsHelper.Tool.Tools.CorrectFileName(((SMSChatModel)model).ContactName);
        }

        /// <summary>
        /// Create message data content
        /// </summary>
        /// <param name="model">SMS Chat Model</param>
        /// <returns>SMS Chat data</returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // A null model skips all generation and returns whatever _smsbuilderList already
            // holds: the previous call's fragments, or null before any call.
            if (model != null)
            {
                SMSChatModel data = (SMSChatModel)model;
                // pageTitle and smsName must be set before the head and body helpers run, because
                // those helpers read them; a fresh list per call keeps earlier conversations out
                // of this page.
                this.pageTitle = "Messages";
                this.smsName = this.GetFileName(model);
                this.smsTime = data.LastMsgDate.ToString();
                this._smsbuilderList = new List<string>();
                this.GenerateMessageHeadHtml();
                this.GenerateMessageBodyHtml();
                string smsservice = string.Empty;
                bool isimessage = false;
                // The conversation-level label is case-insensitive on the first letter: "iMessage"
                // or "imsg" gives "iMessage", while null, empty or "SMS" gives "Text Message".
                if (!string.IsNullOrEmpty(data.HandleService) && data.HandleService.ToLower().StartsWith("i"))
                {
                    isimessage = true;
                    smsservice = "iMessage";
                }
                else
                {
                    isimessage = false;
                    smsservice = "Text Message";
                }

                var modellist = data.MsgModelList;
                // Returning here drops the head and body fragments already built, and the caller
                // gets null instead of a page.
                if (modellist == null)
                {
                    return null;
                }

                // Messages are sorted ascending by MsgDate so the page reads chronologically;
                // OrderBy is stable, so messages with equal dates keep their source order.
                modellist = modellist.OrderBy(p => p.MsgDate).ToList();
                // The service label is written once, under the heading and before any message,
                // from HandleService rather than from the per-message Service.
                this._smsbuilderList.Add(string.Format("<p class=\"imessage\">{0}</p>", smsservice));

                // Any exception while rendering ends the message loop and is only logged, but the
                // closing tags below are still appended, so the page keeps the messages written
                // before the failure.
                try
                {
                    foreach (var msgModel in modellist)
                    {
                        // The sender number appears only in group chats; null makes both helpers
                        // skip the number line above the bubble.
                        string phoneNumber = data.IsGroupMsg == true ? msgModel.PhoneNumber : null;
                        if (!(string.IsNullOrEmpty(msgModel.MsgText.Replace("\ufffc", "")) && (msgModel.AttachmentList == null || msgModel.AttachmentList.Count == 0)))
                        {
                            // When a group date string is present, a centred, encoded date line
                            // precedes the message.
                            if (!(msgModel.GroupMsgDateString == null))
                            {
                                this._smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", WebUtility.HtmlEncode(msgModel.GroupMsgDateString)));
                            }

                            // The per-message service is compared exactly with "iMessage",
                            // case-sensitive, and decides the outgoing bubble colour in
                            // CreateMsgTextHtml.
                            isimessage = msgModel.Service == "iMessage" ? true : false;
                            bool isread = false;
                            // IsFromMe equal to 0 marks an incoming message, drawn on the left in
                            // grey; any other value is outgoing and drawn on the right.
                            isread = (msgModel.IsFromMe == 0) ? true : false;
                            // The branch order matters: exactly one placeholder, then only
                            // placeholders, then text mixed with placeholders, then Maps and Music
                            // links, then the heart flag, and finally plain text. A single
                            // placeholder renders the details of the first attachment only.
                            if (msgModel.MsgText.Equals("\ufffc"))
                            {
                                if (msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0)
                                {
                                    var attmenu = msgModel.AttachmentList[0];
                                    if (attmenu != null && attmenu.AttachDetailList.Count > 0)
                                    {
                                        foreach (var detailItem in attmenu.AttachDetailList)
                                        {
                                            this.CreateAttachemntHtml(detailItem, isread, phoneNumber);
                                        }
                                    }
                                }
                            }
                            else if (string.IsNullOrEmpty(msgModel.MsgText.Replace("\ufffc", "")))
                            {
                                List<AttachmentModel> arrattachemnt = null;
                                if (msgModel.IsAttachments)
                                {
                                    if (msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0)
                                    {
                                        arrattachemnt = msgModel.AttachmentList;
                                    }
                                }

                                if (arrattachemnt != null)
                                {
                                    foreach (var attachmentDetailModel in arrattachemnt)
                                    {
                                        if (attachmentDetailModel != null && attachmentDetailModel.AttachDetailList.Count > 0)
                                        {
                                            foreach (var detailItem in attachmentDetailModel.AttachDetailList)
                                            {
                                                this.CreateAttachemntHtml(detailItem, isread, phoneNumber);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (msgModel.MsgText.Contains("\ufffc"))
                            {
                                List<AttachmentModel> arrattachemnt = null;
                                if (msgModel.IsAttachments)
                                {
                                    if (msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0)
                                    {
                                        arrattachemnt = msgModel.AttachmentList;
                                    }
                                }

                                string[] moretext = msgModel.MsgText.Split('\ufffc');
                                int indexatt = 0;
                                if (moretext != null && moretext.Count() > 0)
                                {
                                    for (int i = 0; i < moretext.Length; i++)
                                    {
                                        if (string.IsNullOrEmpty(moretext[i]))
                                        {
                                            if (arrattachemnt != null)
                                            {
                                                // Placeholders beyond the attachment count produce
                                                // nothing, and indexatt stops advancing once the
                                                // list is used up.
                                                if (indexatt <= arrattachemnt.Count - 1)
                                                {
                                                    var attachmentDetailModel = arrattachemnt[indexatt];
                                                    if (attachmentDetailModel != null && attachmentDetailModel.AttachDetailList.Count > 0)
                                                    {
                                                        foreach (var detailItem in attachmentDetailModel.AttachDetailList)
                                                        {
                                                            this.CreateAttachemntHtml(detailItem, isread, phoneNumber);
                                                        }
                                                    }

                                                    // The index advances even when the entry is null or
                                                    // has no details, so later placeholders stay paired
                                                    // with their own attachments.
                                                    ++indexatt;
                                                }
                                            }

                                            continue;
                                        }

                                        if (!string.IsNullOrEmpty(moretext[i]))
                                        {
                                            this.CreateMsgTextHtml(moretext[i], isimessage, isread, phoneNumber);
                                        }

                                        // After a non-empty text run the next attachment is
                                        // emitted unless the only segment left is empty, which
                                        // emits it itself.
                                        if (arrattachemnt == null || indexatt >= arrattachemnt.Count || i + 1 >= moretext.Length || (i + 2 == moretext.Length && string.IsNullOrEmpty(moretext[i + 1])))
                                        {
                                            continue;
                                        }

                                        var attmenu = arrattachemnt[indexatt++];
                                        if (attmenu != null && attmenu.AttachDetailList.Count > 0)
                                        {
                                            foreach (var detailItem in attmenu.AttachDetailList)
                                            {
                                                this.CreateAttachemntHtml(detailItem, isread, phoneNumber);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (msgModel.MsgText.Contains("https://maps.apple.com/"))
                            {
                                // For an Apple Maps link, the first detail of the first attachment
                                // is forced to vcf, which changes the shared model, and the
                                // message text is passed as url so the block links to the map.
                                if (msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0)
                                {
                                    var attmenu = msgModel.AttachmentList[0];
                                    if (attmenu != null && attmenu.AttachDetailList.Count > 0)
                                    {
                                        var AttachItem = attmenu.AttachDetailList[0];
                                        AttachItem.AttachmentMenu = AttachmentType.vcf;
                                        this.CreateAttachemntHtml(AttachItem, isread, phoneNumber, msgModel.MsgText);
                                    }
                                }
                            }
                            else if (msgModel.MsgText.Contains("https://music.apple.com/"))
                            {
                                // Apple Music links get a detail built in memory. BackUpFilePath
                                // is set so the empty check in CreateAttachemntHtml passes.
                                // FileName holds only an extension, which MatchDefaultIMGPath
                                // turns into the music or station icon; station and playlist links
                                // use ".station" and others ".music", and the icon then links to
                                // the url.
                                AttachDetailModel AttachItem = new AttachDetailModel();
                                AttachItem.BackUpFilePath = msgModel.MsgText;
                                AttachItem.AttachmentMenu = AttachmentType.other;
                                AttachItem.AttSavePath = msgModel.MsgText;
                                if (msgModel.MsgText.Contains("station") || msgModel.MsgText.Contains("playlist"))
                                {
                                    AttachItem.FileName = ".station";
                                }
                                else {
                                    AttachItem.FileName = ".music";
                                }
                                
                                this.CreateAttachemntHtml(AttachItem, isread, phoneNumber, msgModel.MsgText);
                            }
                            else if (msgModel.IsHeartImg)
                            {
                                // The heart flag renders the message text as a path-only item.
                                // When the text equals com.apple.DigitalTouchBalloonProvider,
                                // CreateAttachemntHtml shows img\def_touch.png; otherwise FileName
                                // is null and the image source comes out empty.
                                AttachDetailModel AttachItem = new AttachDetailModel();
                                AttachItem.BackUpFilePath = msgModel.MsgText;
                                AttachItem.AttachmentMenu = AttachmentType.other;
                                AttachItem.AttSavePath = msgModel.MsgText;
                                this.CreateAttachemntHtml(AttachItem, isread, phoneNumber);
                            }
                            else
                            {
                                // Plain text gives a bubble. The first detail of the first
                                // attachment is then forced to Picture, so it shows the copied
                                // file itself; for pictures the url argument is never read.
                                if (!string.IsNullOrEmpty(msgModel.MsgText))
                                {
                                    this.CreateMsgTextHtml(msgModel.MsgText, isimessage, isread, phoneNumber);
                                }

                                if (msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0)
                                {
                                    var attmenu = msgModel.AttachmentList[0];
                                    if (attmenu != null && attmenu.AttachDetailList.Count > 0)
                                    {
                                        var AttachItem = attmenu.AttachDetailList[0];
                                        AttachItem.AttachmentMenu = AttachmentType.Picture;
                                        this.CreateAttachemntHtml(AttachItem, isread, phoneNumber, msgModel.MsgText);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged at info level with its message only; the remaining
                    // messages of this conversation are lost.
                    LogMessager.WriteInfo("Create message text to html exception:" + ex.Message);
                }

                // The closing tags are appended on both the normal and the exception path, so the
                // divs opened by GenerateMessageBodyHtml are closed.
                this.GenerateMessageEndHtml();
            }

            // The fragments are returned in document order, from the doctype through the closing
            // html tag.
            return this._smsbuilderList;
        }

        /// <summary>
        /// Appends one block for an attachment: a floated div, an optional sender number, and a
        /// one-cell table holding a link (imagepath) around an img or video (imgreadpath); "left"
        /// or "right" in the class names follows isread.
        /// </summary>
        private void CreateAttachemntHtml(AttachDetailModel attItem, bool isread, string phoneNumber, string url = "")
        {
            // With no BackUpFilePath the attachment is neither copied nor rendered.
            if (string.IsNullOrEmpty(attItem.BackUpFilePath))
            {
                return;
            }

            string readstr = string.Empty;
            if (isread)
            {
                readstr = "left";
            }
            else
            {
                readstr = "right";
            }

            // The copy must come before AttSavePath is read below, because a successful copy
            // replaces AttSavePath with the exported file's path.
            this.CopyAttach(attItem);
            this._smsbuilderList.Add("<div class=\"block_table\">");
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                // phoneNumber is known to be non-empty inside this block, so the encoded number is
                // what gets written.
                this._smsbuilderList.Add(string.Format("<p class=\"{0}_number\">{1}</p>", readstr, string.IsNullOrEmpty(phoneNumber) ? "me" : WebUtility.HtmlEncode(phoneNumber)));
            }

            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", readstr));
            string imagepath = "file:///" + (attItem.AttSavePath ?? string.Empty).Replace("\\", "/").Replace(":", "|");
            string imgreadpath = imagepath;
            // Pictures default to 180 px width with 16px rounded corners; all other types switch
            // to auto width and square corners unless a branch below restores them.
            string maxwidth = "180";
            string br = "16px";
            if (attItem.AttachmentMenu != AttachmentType.Picture)
            {
                maxwidth = "auto";
                br = "0px";
                // Non-pictures show a type icon instead of the file, for example "clip.MOV" gives
                // img\movie.png, while the link still points at the file URL unless it is a music
                // or station item.
                imgreadpath = this.MatchDefaultIMGPath(attItem.FileName);
                if (imgreadpath.Contains("music") || imgreadpath.Contains("station"))
                {
                    imagepath = url;
                }

                // The generic voice icon is swapped for a side-specific one, such as
                // img\voice_left.png for an incoming memo.
                if (imgreadpath == "img\\voice.png")
                {
                    imgreadpath = string.Format("img\\voice_{0}.png", readstr);
                }

                if (attItem.AttSavePath == "com.apple.DigitalTouchBalloonProvider")
                {
                    imgreadpath = "img\\def_touch.png";
                }

                // For location cards, the last line of AttachFilePath that contains
                // "URL;type=pref:" supplies the link target, namely the text after that marker. A
                // missing file or null path throws out of this method into the catch in
                // CreateDataContent.
                if (!string.IsNullOrEmpty(attItem.FileName) && attItem.FileName.Contains(".loc.vcf"))
                {
                    string[] locations = File.ReadLines(attItem?.AttachFilePath).ToList<string>().ToArray();
                    foreach (string str in locations)
                    {
                        if (str.Contains("URL;type=pref:"))
                        {
                            imagepath = str.Split(new string[] { "URL;type=pref:" }, StringSplitOptions.None)[1];
                        }
                    }
                    imgreadpath = string.Format("img\\current_position_{0}.png", readstr);
                }
            }

            // This runs after the icon choice above and overrides the image for vcf and Picture
            // items. Without a save path, a Picture gets "\" and a vcf gets img\map.png, linked to
            // url at 180 px with rounded corners.
            if (attItem.AttachmentMenu == AttachmentType.vcf || attItem.AttachmentMenu == AttachmentType.Picture)
            {
                if (string.IsNullOrEmpty(attItem.AttSavePath))
                {
                    LogMessager.WriteInfo("SMS attachment export to pc attsavepath is null.");
                    imgreadpath = "\\";
                    if (attItem.AttachmentMenu == AttachmentType.vcf)
                    {
                        imgreadpath = "img\\map.png";
                        imagepath = url;
                        maxwidth = "180";
                        br = "16px";
                    }
                }
                else
                {
                    // The image source becomes a relative "folder\file" path:
                    // "D:\Out\MessageAttach\x.jpg" gives "MessageAttach\x.jpg". A vcf additionally
                    // links to url at the picture size.
                    string dirname = System.IO.Directory.GetParent(attItem.AttSavePath).Name;
                    string filename = System.IO.Path.GetFileName(attItem.AttSavePath);
                    imgreadpath = string.Format("{0}\\{1}", dirname, filename);
                    if (attItem.AttachmentMenu != AttachmentType.Picture)
                    {
                        imagepath = url;
                        maxwidth = "180";
                        br = "16px";
                    }
                }
            }

            // Movies become a muted, looping, autoplaying video, and both the link and the video
            // source use imagepath; imgreadpath is not used here.
            if (attItem.AttachmentMenu == AttachmentType.movie)
            {
                _smsbuilderList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><video style=\"border-radius: 16px\"  muted=\"muted\" autoplay=\"autoplay\" loop src=\"{0}\"  width=\"180\" ></video></a></td></tr></table>", WebUtility.HtmlEncode(imagepath)));
            }
            else
            {
                // Both paths are HTML-encoded before being placed in attributes; width and corner
                // radius come only from the constants set above.
                _smsbuilderList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" style=\"border-radius: {3}\" width=\"{2}\"/></a></td></tr></table>", WebUtility.HtmlEncode(imagepath), WebUtility.HtmlEncode(imgreadpath), maxwidth, br));
            }

            _smsbuilderList.Add("</div>");
        }

        /// <summary>
        /// Maps a file extension, case-insensitively, to a bundled icon path: ".HEIC" gives
        /// img\heic.png and an unknown ".pdf" gives img\file.png. A null name or a name with no
        /// extension gives an empty string.
        /// </summary>
        private string MatchDefaultIMGPath(string filename)
        {
            string imgfilepath = string.Empty;
            string fileextension = Path.GetExtension(filename);
            if (!string.IsNullOrEmpty(fileextension))
            {
                // Each extension that is looked up is also written to the console.
                System.Console.WriteLine("Match suffix: " + fileextension);

                switch (fileextension.ToLower())
                {
                    // Movies
                    case ".mp4":
                    case ".mov":
                        imgfilepath = "img\\movie.png";
                        break;

                    case ".vcf":
                        imgfilepath = "img\\contact.png";
                        break;

                    case ".caf":
                    case ".amr":
                        imgfilepath = "img\\voice.png";
                        break;

                    case ".heic":
                        imgfilepath = "img\\heic.png";
                        break;

                    case ".music":
                        imgfilepath = "img\\music.png";
                        break;

                    case ".station":
                        imgfilepath = "img\\station.png";
                        break;

                    default:
                        imgfilepath = "img\\file.png";
                        break;
                }
            }

            return imgfilepath;
        }

        /// <summary>
        /// Draws a text bubble as a three-by-three table whose corner and edge cells take
        /// background images from CSS classes. The colour suffix picks the variant: "2" (grey) for
        /// incoming, "" (blue) for outgoing iMessage and "3" (green) for other outgoing messages.
        /// </summary>
        private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread, string phoneNumber)
        {
            string readstr = string.Empty;
            string color = string.Empty;
            if (isread)
            {
                readstr = "left";
                color = "2";
            }
            else
            {
                if (isimessage)
                {
                    color = string.Empty;
                }
                else
                {
                    color = "3";
                }

                readstr = "right";
            }

            this._smsbuilderList.Add("<div class=\"block_table\">");
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                this._smsbuilderList.Add(string.Format("<p class=\"{0}_number\">{1}</p>", readstr, WebUtility.HtmlEncode(phoneNumber)));
            }

            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", readstr));
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", color));
            this._smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", color));
            this._smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", color));
            if (msgText.StartsWith("http"))
            {
                string showurl = msgText;
                showurl = msgText.Replace("https://", "").Replace("http://", "").Replace("www.", "");
                if (showurl.LastIndexOf('/') != -1)
                {
                    showurl = showurl.Substring(0, showurl.LastIndexOf('/'));
                }

                msgText = string.Format("<a href=\"{0}\" class=\"bg_color{1}\" target=\"_blank\">{2}</a>", WebUtility.HtmlEncode(msgText), color, WebUtility.HtmlEncode(showurl));
            }
            else
            {
                // All other text is HTML-encoded, so angle brackets and ampersands in a message
                // show up as literal text.
                msgText = WebUtility.HtmlEncode(msgText);
            }

            // The middle row is mirrored: incoming bubbles put the right_mid edge cell before the
            // text and a plain spacer after it, while outgoing bubbles do the reverse.
            if (isread)
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", color));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", color, msgText));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", color));
            }
            else
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", color));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", color, msgText));
                this._smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", color));
            }

            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", color));
            this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", color));
            this._smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", color));
            this._smsbuilderList.Add("</div>");
        }

        private void GenerateMessageHeadHtml()
        {
            this._smsbuilderList.Add("<!DOCTYPE html><html>");
            this._smsbuilderList.Add("<head><meta charset=\"utf-8\" />");
            this._smsbuilderList.Add(string.Format("<title>{0}</title>", this.pageTitle));
            this._smsbuilderList.Add("<style type=\"text/css\">");
            this._smsbuilderList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            this._smsbuilderList.Add("body{ background: #eee}");
            this._smsbuilderList.Add("img{border: none;max-width:320px;}");
            this._smsbuilderList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            this._smsbuilderList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            this._smsbuilderList.Add(".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            this._smsbuilderList.Add(".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            this._smsbuilderList.Add(".date{ font-size: 14px; color: #919191; margin: 20px 0; text-align:center}");
            this._smsbuilderList.Add(".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
            this._smsbuilderList.Add(".right_number{font-size: 14px;color: #919191;text-align: right;margin: 0px 0 -10px 0;}");
            this._smsbuilderList.Add(".left_number{font-size: 14px;color: #919191;text-align: left;margin: 0;}");
            this._smsbuilderList.Add(".right{ float: right;}");
            this._smsbuilderList.Add(".left{ float: left;}");
            this._smsbuilderList.Add(".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            this._smsbuilderList.Add(".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            this._smsbuilderList.Add(".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            this._smsbuilderList.Add(".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            this._smsbuilderList.Add(".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");
            this._smsbuilderList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0;}");
            this._smsbuilderList.Add(".block_table tr td{ max-width: 302px;}");
            this._smsbuilderList.Add(".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            this._smsbuilderList.Add(".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            this._smsbuilderList.Add(".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            this._smsbuilderList.Add(".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            this._smsbuilderList.Add(".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");
            this._smsbuilderList.Add(".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            this._smsbuilderList.Add(".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            this._smsbuilderList.Add(".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            this._smsbuilderList.Add(".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            this._smsbuilderList.Add(".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");
            // bg_color, bg_color2 and bg_color3 pair with the colour suffixes chosen in
            // CreateMsgTextHtml: "" is blue with white text, "2" is light grey and "3" is green
            // with white text.
            this._smsbuilderList.Add(".bg_color{ background: #007AFF; color: #fff; word-break: break-word;}");
            this._smsbuilderList.Add(".bg_color2{ background: #E9E9EB; word-break: break-word;}");
            this._smsbuilderList.Add(".bg_color3{ background: #34C85A; color: #fff; word-break: break-word;}");
            this._smsbuilderList.Add("</style></head>");
        }

        /// <summary>
        /// Opens the wrap and cont divs, which GenerateMessageEndHtml closes, and writes the
        /// encoded smsName as the heading.
        /// </summary>
        private void GenerateMessageBodyHtml()
        {
            this._smsbuilderList.Add("<body>");
            this._smsbuilderList.Add("<div class=\"wrap\">");
            this._smsbuilderList.Add(string.Format("<div class=\"top\">{0}</div>", this.pageTitle));
            this._smsbuilderList.Add("<div class=\"cont\">");
            this._smsbuilderList.Add(string.Format("<h1>{0}</h1>", WebUtility.HtmlEncode(this.smsName)));
        }

        /// <summary>
        /// Closes cont, then wrap, then body and html, in the reverse of the order in which
        /// GenerateMessageBodyHtml opened them.
        /// </summary>
        private void GenerateMessageEndHtml()
        {
            this._smsbuilderList.Add("</div>");
            this._smsbuilderList.Add("</div>");
            this._smsbuilderList.Add("</body></html>");
        }

        /// <summary>
        /// Copies the attachment's cached file into the export folder and points AttSavePath at the
        /// copy; on any failure AttSavePath keeps its earlier value.
        /// </summary>
        private void CopyAttach(AttachDetailModel attItem)
        {
            // The folder is resolved once per instance from RecoveryCaches.SaveRecoveryPath plus
            // "MessageAttach", then reused by later calls.
            if (string.IsNullOrEmpty(this.smsAttachPath))
            {
                RecoveryCaches cache = RecoveryCaches.CreateInstence();
                this.smsAttachPath = Path.Combine(cache.SaveRecoveryPath, "MessageAttach");
            }

            try
            {
                if (!Directory.Exists(this.smsAttachPath))
                {
                    Directory.CreateDirectory(this.smsAttachPath);
                }

                // When no cached file exists, including a null AttCachePath, nothing is copied and
                // AttSavePath is left unchanged.
                if (File.Exists(attItem.AttCachePath))
                {
                    string saveath = Path.Combine(this.smsAttachPath, Path.GetFileName(attItem.AttCachePath));
                    // IsMatch is unanchored, so any name containing a lowercase letter or digit
                    // qualifies. When FileName is also set, the copy gets a new 32-character hex
                    // GUID name with FileName's extension, so "IMG_1.HEIC" becomes something like
                    // "<guid>.HEIC" and two attachments with the same cached name get distinct
                    // files.
                    if (System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(saveath), "[0-9a-z]{1,}") && !string.IsNullOrEmpty(attItem.FileName))
                    {
                        saveath = Path.Combine(this.smsAttachPath, Guid.NewGuid().ToString("N") + Path.GetExtension(attItem.FileName));
                    }

                    // File.Copy without overwrite throws if the target already exists; the catch
                    // logs a warning and AttSavePath is not updated.
                    File.Copy(attItem.AttCachePath, saveath);
                    attItem.AttSavePath = saveath;
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteWarn("copy message attachment ex: " + ex.Message);
                return;
            }
        }
    }
}
