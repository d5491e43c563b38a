/*
 * Converts recovered chat data of three source shapes into WhatsAppChatModel entries whose
 * WhatsAppMessageModel items carry a type, text, time, url and thumbnail path. The shapes are
 * SMSChatModel, ChatSessionModel and LineChatModel, each given alone or as a list. The object
 * passed to the constructor is kept, and a Convert overload clears ChatModels and sends it down
 * one per-source path; each path wraps a single record in a list and appends one WhatsAppChatModel
 * per chat. The SMSChatModel path maps MIME types and archived plist payloads to entries and
 * converts some images in place. The other two paths copy attachment files into an "Attach" folder
 * under the save path and emit only messages whose IsRevoverChecked flag is set, with date
 * separator entries between days, counted in SuccessCount and capped by a free-item budget when
 * the software is not registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using DeviceRecoverDLL.Utility;

using ToolsHelper.Tool;
using Handy.Extensions;
using SqliteDAO.Model;
using System.IO;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;

namespace DeviceRecoverDLL.Html
{
    public class HtmlChatConvertor
    {
        /// <summary>
        /// Source object given once at construction; only the six shapes tested in Convert(string)
        /// lead anywhere, and any other type leaves ChatModels empty after a Convert call.
        /// </summary>
        object data;

        /// <summary>
        /// Output list, emptied at the start of each Convert call and then given one entry per
        /// converted chat. In the ChatSessionModel and LineChatModel paths a chat whose conversion
        /// throws gets no entry at all.
        /// </summary>
        public List<WhatsAppChatModel> ChatModels { get; set; }
        /// <summary>
        /// Reset to zero at the start of each ChatSessionModel or LineChatModel chat and raised per
        /// emitted message, so after a list is converted it holds the count for the last chat only;
        /// the SMSChatModel path never changes it.
        /// </summary>
        public int SuccessCount { get; set; }

        public HtmlChatConvertor(object data)
        {
            this.data = data;
            ChatModels = new List<WhatsAppChatModel>();
        }

        /// <summary>
        /// Handles only the SMSChatModel shapes; any other data leaves ChatModels empty because the
        /// list is cleared first. No save path is needed because this path reads and converts
        /// attachments at their existing AttSavePath locations instead of copying them.
        /// </summary>
        internal void Convert()
        {
            ChatModels.Clear();
            if (data is SMSChatModel || data is List<SMSChatModel>)
            {
                ConvertAppleMessage();
            }
        }
        /// <summary>
        /// savePath is the folder under which the ChatSessionModel and LineChatModel paths create
        /// an Attach subfolder; the SMSChatModel path does not use it.
        /// </summary>
        internal void Convert(string savePath)//savePath is for Copy the Attachs to specile path
        {
            ChatModels.Clear();
            if (data is SMSChatModel || data is List<SMSChatModel>)
            {
                ConvertAppleMessage();
            }
            else if (data is ChatSessionModel || data is List<ChatSessionModel>)
            {
                ConvertWhatsAppMessage(savePath);
            }
            else if (data is LineChatModel || data is List<LineChatModel>)
            {
                ConvertLineMessage(savePath);
            }
        }
        /// <summary>
        /// When data is a single SMSChatModel the as-cast to the list type yields null, so it is
        /// wrapped in a one-item list; each chat then becomes one WhatsAppChatModel.
        /// </summary>
        private void ConvertAppleMessage()
        {
            List<SMSChatModel> chatList = data as List<SMSChatModel>;
            if (chatList == null)
            {
                chatList = new List<SMSChatModel>();
                chatList.Add(data as SMSChatModel);
            }
            foreach (SMSChatModel chat in chatList)
            {
                CreateSignleChatItem(chat);
            }
        }

        /// <summary>
        /// Builds one WhatsAppChatModel named after the contact, walking messages in MsgDate order.
        /// One source message can yield several entries: a text entry first, then one entry per
        /// attachment detail or a single link or location entry, all appended to the same
        /// chat_list. The chat is added even when every message is skipped, giving an empty
        /// chat_list.
        /// </summary>
        private void CreateSignleChatItem(SMSChatModel chat)
        {
            WhatsAppChatModel chatModel = new WhatsAppChatModel();
            chatModel.chat_list = new List<WhatsAppMessageModel>();
            chatModel.chat_name = chat.ContactName;
            foreach (var message in chat.MsgModelList.OrderBy(j => j.MsgDate))
            {
                // A message with neither text nor attachments produces nothing. MsgText can still
                // be null past this point when attachments exist, so the text checks below test
                // for that first.
                if (message.MsgText == null && message.AttachmentList == null)
                {
                    continue;
                }
                try
                {
                    var messageModel = new WhatsAppMessageModel();
                    // IsSent equal to 1 marks the message as fromMe; any other value, including 0,
                    // is treated as received.
                    messageModel.fromMe = message.IsSent == 1;
                    messageModel.time = message.MsgDateText;
                    messageModel.MsgDate = message.MsgDate;
                    string messageText = message.MsgText;

                    // This fixed provider string marks a message shown only as the bundled touch
                    // placeholder image at 100x100; it gets no text entry, but attachments or a
                    // balloon URL still add entries below.
                    if (message.MsgText == "com.apple.DigitalTouchBalloonProvider")
                    {
                        messageModel.videoWidth = 100;
                        messageModel.videoHeight = 100;
                        messageModel.url = @"img\def_touch.png";
                        messageModel.videoThumbnailPath = @"img\def_touch.png";
                        messageModel.type = WhatsAppMessageType.image;
                        chatModel.chat_list.Add(messageModel);
                    }
                    else if (message.MsgText != null && !message.MsgText.Replace("￼", "").IsNullOrEmpty() && message.IsBalloonUrl == false)
                    {
                        // Text is emitted only when it is not null, still non-empty after the
                        // character in the Replace call is stripped, and the message is not a
                        // balloon URL, which CreateAttachModel handles instead. Example: text made
                        // only of that character produces no text entry.
                        messageModel.text = messageText.Replace("￼", "");
                        messageModel.type = WhatsAppMessageType.text;
                        chatModel.chat_list.Add(messageModel);
                    }
                    // Runs independently of the text branch, so a message with both text and
                    // attachments yields the text entry followed by the attachment entries.
                    if (message.AttachmentList != null || message.IsBalloonUrl == true)
                    {
                        List<WhatsAppMessageModel> messageList = CreateAttachModel(message);
                        chatModel.chat_list.AddRange(messageList);
                    }
                }
                catch (Exception e)
                {
                    // An exception ends work on this message only; entries already added for it
                    // stay in chat_list and the loop moves on to the next message.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Analyze MSM file error:" + e.Message);
                }
            }
            ChatModels.Add(chatModel);
        }

        /// <summary>
        /// Returns the entries for a message's non-text part. A balloon message whose text contains
        /// "http" and that has payload data becomes one entry from CreateURLBallonMessage;
        /// otherwise each attachment detail becomes an entry. When AttachmentList is null the media
        /// path returns null, the message fields are logged and an empty list comes back, so the
        /// caller adds nothing.
        /// </summary>
        private List<WhatsAppMessageModel> CreateAttachModel(MessageModel message)
        {
            List<WhatsAppMessageModel> messageList = new List<WhatsAppMessageModel>();

            WhatsAppMessageModel tempModel = new WhatsAppMessageModel();
            tempModel.fromMe = message.IsSent == 1;
            tempModel.time = message.MsgDateText;

            if (message.MsgText != null && message.MsgText.Contains("http") && message.IsBalloonUrl && message.Payload_data != null)
            {
                tempModel = CreateURLBallonMessage(message);
                messageList.Add(tempModel);
            }
            else
            {
                List<WhatsAppMessageModel> attachMessages = CreateMediaAttachMessage(message);
                if (attachMessages != null)
                {
                    messageList.AddRange(attachMessages);
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo($"BackupPath:{message.BackupPath},IsBalloonUrl,{message.IsBalloonUrl},IsAttachments,{message.IsAttachments},AttachmentList,{message.AttachmentList}");
                }
            }
            return messageList;
        }

        /// <summary>
        /// Produces one entry per AttachDetailList item across all attachments, so an attachment
        /// with two details yields two entries. The MIME and file-name tests below are separate
        /// ifs, not a chain: when several match, the later block overwrites type and url. Example:
        /// a text/vcard attachment whose FileName contains ".loc.vcf" is first set as a contact,
        /// then retyped as a location with the location icon, while contactName stays set. An item
        /// matching no test is still added with only fromMe and time filled in.
        /// </summary>
        private List<WhatsAppMessageModel> CreateMediaAttachMessage(MessageModel message)
        {
            List<WhatsAppMessageModel> messageList = new List<WhatsAppMessageModel>();
            if (message.AttachmentList == null)
            {
                return null;
            }
            foreach (var attachModel in message.AttachmentList)
            {
                foreach (var saveModel in attachModel.AttachDetailList)
                {

                    WhatsAppMessageModel tempModel = new WhatsAppMessageModel();
                    tempModel.fromMe = message.IsSent == 1;
                    tempModel.time = message.MsgDateText;

                    // Images default to a 100x100 box and a url relative to a MessageAttach
                    // folder, built from the saved file's name only.
                    if (attachModel.MimeType != null && attachModel.MimeType.Contains("image/"))
                    {
                        tempModel.type = WhatsAppMessageType.image;
                        tempModel.videoWidth = 100;
                        tempModel.videoHeight = 100;
                        tempModel.url = @"MessageAttach\" + Path.GetFileName(saveModel.AttSavePath);


                        // CheckFormat results 1 to 3 send the file through conversion to a .jpg
                        // beside the original; any other result keeps the file as it is.
                        var type = ImageConvertor.IMGConvertor.CheckFormat(saveModel.AttSavePath);
                        switch ((int)type)
                        {
                            case 1:
                            case 2:
                            case 3:
                                string newFilePath = saveModel.AttSavePath.Replace(Path.GetExtension(saveModel.AttSavePath), ".jpg");
                                if (ImageConvertor.IMGConvertor.Convert(saveModel.AttSavePath, newFilePath))
                                {
                                    // The original file is deleted after a successful conversion.
                                    // AttSavePath is then repointed at the JPEG, so later code and
                                    // the shared attachment model see the new file. url is
                                    // repointed at the new file name as well.
                                    Tools.TryDeleteFile(saveModel.AttSavePath);
                                    saveModel.AttSavePath = newFilePath;
                                    tempModel.url = @"MessageAttach\" + Path.GetFileName(newFilePath);
                                    tempModel.videoThumbnailPath = newFilePath;
                                }
                                break;
                        }
                        // videoThumbnailPath is still null when no conversion ran or it failed;
                        // HEIC images then use the bundled heic icon and other images use the
                        // saved file itself.
                        if (tempModel.videoThumbnailPath == null)
                        {
                            if (attachModel.MimeType.Contains("heic"))
                            {
                                tempModel.videoThumbnailPath = @"img\heic.png";
                            }
                            else
                            {
                                tempModel.videoThumbnailPath = saveModel.AttSavePath;
                            }
                        }
                    }
                    if (attachModel.MimeType != null && attachModel.MimeType.Contains("video/"))
                    {
                        // Videos show the bundled movie icon as their thumbnail, not a frame taken
                        // from the file.
                        tempModel.videoThumbnailPath = @"img\movie.png";
                        tempModel.type = WhatsAppMessageType.video;
                        tempModel.url = @"MessageAttach\" + System.IO.Path.GetFileName(saveModel.AttSavePath);
                    }
                    if (attachModel.MimeType != null && attachModel.MimeType.Contains("text/vcard"))
                    {
                        tempModel.type = WhatsAppMessageType.contact;
                        // TrimEnd takes a character set, so it strips every trailing '.', 'v', 'c'
                        // or 'f' from the detail's FileName; "card.vcf" becomes "card". The name
                        // comes from the detail, not from the attachment.
                        tempModel.contactName = saveModel.FileName.TrimEnd(".vcf".ToArray());
                        tempModel.url = @"MessageAttach\" + System.IO.Path.GetFileName(saveModel.AttSavePath);
                        tempModel.videoThumbnailPath = @"img\contact.png";

                    }
                    // Any application/ MIME type becomes a document; docType is picked by the
                    // first substring found in the order pdf, xls, txt, ppt, doc and stays unset
                    // when none matches. Example: application/pdf gets "pdf", application/zip gets
                    // no docType.
                    if (attachModel.MimeType != null && attachModel.MimeType.Contains("application/"))
                    {
                        tempModel.type = WhatsAppMessageType.doc;
                        tempModel.url = @"MessageAttach\" + System.IO.Path.GetFileName(saveModel.AttSavePath);
                        tempModel.docName = saveModel.FileName;
                        tempModel.docSize = saveModel.FileSize.ToString();
                        if (attachModel.MimeType.Contains("pdf"))
                        {
                            tempModel.docType = "pdf";
                        }
                        else if (attachModel.MimeType.Contains("xls"))
                        {
                            tempModel.docType = "xls";
                        }
                        else if (attachModel.MimeType.Contains("txt"))
                        {
                            tempModel.docType = "txt";
                        }
                        else if (attachModel.MimeType.Contains("ppt"))
                        {
                            tempModel.docType = "ppt";
                        }
                        else if (attachModel.MimeType.Contains("doc"))
                        {
                            tempModel.docType = "doc";
                        }
                    }
                    // Audio is recognised by the attachment FileName ending in .amr or .caf,
                    // whatever the MIME tests above chose; it gets type apple_vcf and a duration
                    // string from GetTime.
                    if (attachModel.FileName.EndsWith(".amr") || attachModel.FileName.EndsWith(".caf"))
                    {
                        tempModel.url = @"MessageAttach\" + System.IO.Path.GetFileName(saveModel.AttSavePath);
                        tempModel.type = WhatsAppMessageType.apple_vcf;
                        tempModel.vcf_time = GetTime(saveModel.AttSavePath);
                    }
                    if (attachModel.FileName.Contains(".loc.vcf"))
                    {
                        tempModel.type = WhatsAppMessageType.location;
                        tempModel.url = @"MessageAttach\" + System.IO.Path.GetFileName(saveModel.AttSavePath);
                        tempModel.videoThumbnailPath = @"img\current_position_left.png";
                    }
                    // A file with no MIME type is shown as a generic document only when FileSize
                    // is positive and the saved file exists on disk; otherwise the entry keeps
                    // whatever the earlier tests set.
                    if (string.IsNullOrEmpty(attachModel.MimeType) && attachModel.FileSize > 0 && File.Exists(saveModel.AttSavePath))
                    {
                        tempModel.type = WhatsAppMessageType.doc;
                        tempModel.docType = "doc";
                        tempModel.url = @"MessageAttach\" + System.IO.Path.GetFileName(saveModel.AttSavePath);
                        tempModel.docName = saveModel.FileName;
                        tempModel.docSize = saveModel.FileSize.ToString();
                        tempModel.videoThumbnailPath = @"img\file.png";
                    }
                    messageList.Add(tempModel);
                }
            }
            return messageList;
        }

        /// <summary>
        /// Returns a clip duration as text, or "00:00" when CreateConvertInfo returns null. The
        /// duration's string form is parsed into a DateTime and formatted by its largest non-zero
        /// part: 1 h 2 min 5 s gives "01:02:05", 75 s gives "01:15", and 9 s gives "00:09" because
        /// the zeros in "00:ss" are not format specifiers and are copied as they are.
        /// </summary>
        private string GetTime(string file)
        {
            string time = "00:00";
            VideoConverter converter = new VideoConverter();
            var info = converter.CreateConvertInfo(file);
            if (info != null)
            {
                DateTime d = DateTime.Parse(info.Duration.ToString());
                if (d.Hour > 0)
                {
                    time = d.ToString("HH:mm:ss");
                }
                else if (d.Minute > 0)
                {
                    time = d.ToString("mm:ss");
                }
                else
                {
                    time = d.ToString("00:ss");
                }
            }
            return time;
        }

        /// <summary>
        /// Converts property-list bytes to XML property-list bytes through the CoreFoundation calls
        /// exposed by AppleMobileDeviceAPI. Returns null for null or empty input and when parsing
        /// or XML conversion yields nothing. Every CF object created here is released before
        /// returning, which is why the XML bytes are first copied one by one into a managed array.
        /// If the byte pointer is zero the array keeps its length but is left all zeros.
        /// </summary>
        public byte[] FormatPlistToXMLData(byte[] databyte)
        {
            byte[] databyteR = null;
            if (databyte == null || databyte.Length == 0)
            {
                return databyteR;
            }
            IntPtr cfdata = IPhoneConnector.AppleMobileDeviceAPI.CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);
            if (cfdata != IntPtr.Zero)
            {
                char[] errorMsg = new char[1000];
                IntPtr cfplist = IPhoneConnector.AppleMobileDeviceAPI.CFPropertyListCreateWithData(IntPtr.Zero, cfdata, 0, IntPtr.Zero, errorMsg);
                IntPtr cfplistxml = cfplist != IntPtr.Zero ? IPhoneConnector.AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, cfplist) : IntPtr.Zero;
                if (cfplistxml != IntPtr.Zero)
                {
                    int len = IPhoneConnector.AppleMobileDeviceAPI.CFDataGetLength(cfplistxml);
                    IntPtr bufdata = IPhoneConnector.AppleMobileDeviceAPI.CFDataGetBytePtr(cfplistxml);
                    databyteR = new byte[len];
                    if (bufdata != IntPtr.Zero)
                    {
                        for (int i = 0; i < len; i++)
                        {
                            byte bl = System.Runtime.InteropServices.Marshal.ReadByte(bufdata, i);
                            databyteR[i] = bl;
                        }
                    }
                    // Released in reverse order of creation; cfplist is released only when
                    // non-zero, since a failed parse leaves nothing to free.
                    IPhoneConnector.AppleMobileDeviceAPI.CFRelease(cfplistxml.ToInt64());
                }
                if (cfplist != IntPtr.Zero)
                {
                    IPhoneConnector.AppleMobileDeviceAPI.CFRelease(cfplist.ToInt64());
                }
                IPhoneConnector.AppleMobileDeviceAPI.CFRelease(cfdata.ToInt64());
            }
            return databyteR;
        }
        /// <summary>
        /// Builds one entry for a rich-link balloon from the message text and its archived payload.
        /// The payload is turned into XML and read as a dictionary whose "$objects" list is
        /// scanned: inside each dictionary item, every value that is itself a dictionary is taken
        /// as a reference whose "CF$UID" entry indexes $objects. Resolved values are stored in
        /// contant under the referring key, first occurrence winning. The URL prefix of the text
        /// then picks the entry type.
        /// </summary>
        private WhatsAppMessageModel CreateURLBallonMessage(MessageModel message)
        {
            WhatsAppMessageModel tempModel = new WhatsAppMessageModel();
            tempModel.fromMe = message.IsSent == 1;
            tempModel.time = message.MsgDateText;

            var contant = new Dictionary<string, object>();
            var objects = new List<object>();
            if (message.MsgText.Contains("http") && message.IsBalloonUrl && message.Payload_data != null)
            {
                objects = (ToolsHelper.Plist.PListReadWrite.readPlist(FormatPlistToXMLData(message.Payload_data)) as Dictionary<string, object>)["$objects"] as List<object>;
                foreach (var item in objects)
                {
                    if (item is Dictionary<string, object> tempDic)
                    {
                        foreach (var keyobject in tempDic)
                        {
                            if (!(keyobject.Value is Dictionary<string, object> dic)) { continue; }
                            if (dic == null || !dic.Any()) { continue; }
                            var resultText = objects[int.Parse(dic["CF$UID"].ToString())];
                            // originalURL resolves to another dictionary, so one more hop through
                            // its NS.relative reference reaches the URL string. That string
                            // becomes the text, and is also what contant stores under originalURL,
                            // which the location and music branches use as url.
                            if (keyobject.Key == "originalURL")
                            {
                                if (resultText is Dictionary<string, object> tdic)
                                {
                                    var NSRelative = tdic["NS.relative"] as Dictionary<string, object>;
                                    resultText = objects[int.Parse(NSRelative["CF$UID"].ToString())];
                                    tempModel.text = resultText.ToString();
                                }
                            }
                            if (!contant.ContainsKey(keyobject.Key))
                            {
                                // The filter uses the runtime type name, so values whose type name
                                // contains Object, Double or String are kept, while lists and
                                // dictionaries are dropped.
                                if (resultText.GetType().Name.Contains("Object") || resultText.GetType().Name.Contains("Double") || resultText.GetType().Name.Contains("String"))
                                {
                                    contant.Add(keyobject.Key, resultText);
                                }
                            }
                        }
                    }
                }
            }
            // Map links become a location entry. Each field read below has every "$null" substring
            // removed, since Replace with a null new value deletes the match, so a stored "$null"
            // reads as an empty string. Missing latitude or longitude keys fall back to "0".
            if (message.MsgText.StartsWith("https://maps.apple.com/"))
            {
                tempModel.videoThumbnailPath = "";
                tempModel.type = WhatsAppMessageType.location;
                string country = contant.ContainsKey("_country") ? contant["_country"].ToString().Replace("$null", null) : null;
                string state = contant.ContainsKey("_state") ? contant["_state"].ToString().Replace("$null", null) : null;
                string city = contant.ContainsKey("_city") ? contant["_city"].ToString().Replace("$null", null) : null;
                string subLocality = contant.ContainsKey("_subLocality") ? contant["_subLocality"].ToString().Replace("$null", null) : null;
                string street = contant.ContainsKey("_street") ? contant["_street"].ToString().Replace("$null", null) : null;
                string iSOCountryCode = contant.ContainsKey("_ISOCountryCode") ? contant["_ISOCountryCode"].ToString().Replace("$null", null) : null;
                string name = contant.ContainsKey("name") ? contant["name"].ToString().Replace("$null", null) : null;
                string url = contant.ContainsKey("originalURL") ? contant["originalURL"].ToString().Replace("$null", null) : null;
                double latitude = double.Parse(contant.ContainsKey("locationLatitude") ? contant["locationLatitude"].ToString().Replace("$null", null) : "0");
                double longitude = double.Parse(contant.ContainsKey("locationLongitude") ? contant["locationLongitude"].ToString().Replace("$null", null) : "0");

                string resultStr = null;
                if (iSOCountryCode == "CN") {
                    resultStr = country + (string.IsNullOrEmpty(country) ? null : "\n") + state  + (string.IsNullOrEmpty(state) ? null : "\n") + city + " " + subLocality + (string.IsNullOrEmpty(subLocality) ? null : "\n") + street;
                }else if(iSOCountryCode !=null){
                    resultStr = state + (string.IsNullOrEmpty(state) ? null : "\n") + city + " " +  subLocality + (string.IsNullOrEmpty(subLocality) ? null : "\n") + street + (string.IsNullOrEmpty(street) ? null : "\n") + country;
                }
                if (!string.IsNullOrEmpty(resultStr) && (resultStr.StartsWith(" ") )) {
                    resultStr = null;
                }
                // The display text is the place name unless all five address parts are non-empty,
                // in which case they are joined with no separator; parts A, B, C, D, E give
                // "ABCDE".
                if (country.IsNullOrEmpty() || state.IsNullOrEmpty() || city.IsNullOrEmpty() || subLocality.IsNullOrEmpty() || street.IsNullOrEmpty())
                {
                    tempModel.text = name;
                }
                else
                {
                    tempModel.text = country + state + city + subLocality + street;
                }

                // The archived originalURL takes precedence over the raw message text as the link
                // target.
                if (!string.IsNullOrEmpty(url))
                {
                    tempModel.url = url;
                }
                else
                {
                    tempModel.url = message.MsgText;
                }
                tempModel.latitude = latitude;
                tempModel.longtitude = longitude;
            }
            else if (message.MsgText.StartsWith("https://music.apple.com"))
            {
                // Music links start with empty text; a title is added wrapped in a br pair and the
                // artist is appended after it, so title T and artist A give "<br>T</br>A". url is
                // set only when originalURL was found.
                tempModel.text = "";
                tempModel.type = WhatsAppMessageType.apple_music;
                string album = contant.ContainsKey("album") ? contant["album"].ToString().Replace("$null", null) : null;
                string title = contant.ContainsKey("name") ? contant["name"].ToString().Replace("$null", null) : null;
                string artist = contant.ContainsKey("artist") ? contant["artist"].ToString().Replace("$null", null) : null;
                string url = contant.ContainsKey("originalURL") ? contant["originalURL"].ToString().Replace("$null", null) : null;
                if (!title.IsNullOrEmpty())
                {
                    tempModel.text += $"<br>{title}</br>";
                }
                if (!artist.IsNullOrEmpty())
                {
                    tempModel.text += artist;
                }
                if (contant.ContainsKey("originalURL"))
                {
                    tempModel.url = contant["originalURL"].ToString();
                }
            }
            else if (message.MsgText.Contains("https://share.icloud.com"))
            {
                // Links to this share host become a 50x50 link entry, falling back to fixed
                // invitation text when the payload has no "message" value.
                tempModel.videoWidth = 50;
                tempModel.videoHeight = 50;
                tempModel.type = WhatsAppMessageType.link;
                tempModel.url = message.MsgText;
                tempModel.text = contant.ContainsKey("message") ? contant["message"].ToString() : "Shared Library Invitation";
                tempModel.videoThumbnailPath = @"img\SharedPhotoIcon.png";
            }
            else
            {
                // Any other URL is a generic link titled from the payload's "title" or "Link". Its
                // thumbnail is the first attachment detail's saved file when one exists, otherwise
                // a bundled default icon.
                tempModel.videoWidth = 50;
                tempModel.videoHeight = 50;
                tempModel.type = WhatsAppMessageType.link;
                tempModel.url = message.MsgText;
                tempModel.text = contant.ContainsKey("title") ? contant["title"].ToString() : "Link";
                if (message.AttachmentList != null && message.AttachmentList.Any() && message.AttachmentList[0].AttachDetailList.Any())
                {
                    var savePath = message.AttachmentList[0].AttachDetailList[0].AttSavePath;
                    tempModel.videoThumbnailPath = @"MessageAttach\" + System.IO.Path.GetFileName(savePath);
                }
                else
                {
                    tempModel.videoThumbnailPath = @"img\safari.png";
                }
            }
            return tempModel;
        }

        /// <summary>
        /// Same single-or-list handling as ConvertAppleMessage, passing the save path on to each
        /// chat.
        /// </summary>
        private void ConvertWhatsAppMessage(string savePath)
        {
            List<ChatSessionModel> chatList = data as List<ChatSessionModel>;
            if (chatList == null)
            {
                chatList = new List<ChatSessionModel>();
                chatList.Add(data as ChatSessionModel);
            }
            foreach (ChatSessionModel chat in chatList)
            {
                CreateSingleWhatsAppItem(chat, savePath);
            }
        }
        /// <summary>
        /// Builds one WhatsAppChatModel per ChatSessionModel by walking MsgModelList in its stored
        /// order and looking up each checked message's full record in the WAChat held in
        /// OriginalData, matched by Z_PK against ZPK. Any exception, including a missing match or a
        /// null OriginalData, lands in the catch at the end, so the whole chat is left out of
        /// ChatModels rather than partly added.
        /// </summary>
        private void CreateSingleWhatsAppItem(ChatSessionModel model, string savePath)
        {
            List<WhatsAppMessageModel> messageModel = new List<WhatsAppMessageModel>();
            List<WAMessageModel> messageList = model.MsgModelList;
            calriVio.DB.WhatsApp.Model.WAChat bshChat = model.OriginalData as calriVio.DB.WhatsApp.Model.WAChat;
            bool addDateReport = false;
            int flagDay = 0;
            try
            {
                // freeItem is read from RecoveryCaches for every chat, so the limit it sets
                // applies per chat, not across the whole conversion.
                int freeItem = RecoveryCaches.CreateInstence().FreeItem;
                bool hasRevoverData = false;
                SuccessCount = 0;
                foreach (var chat in messageList)
                {
                    hasRevoverData = true;
                    // Extended-text messages with no text are skipped before any other check, so
                    // they never trigger a date separator.
                    if (chat.MessageType == SqliteDAO.ModelPropertyMapping.MessageTypeEnum.MassegeTypeExtendTextMessage && string.IsNullOrEmpty(chat.MsgText))
                        continue;

                    if (chat.IsRevoverChecked)
                    {
                        calriVio.DB.WhatsApp.Model.WAMessage message = bshChat.Messages.FirstOrDefault(p => p.iOSData.Z_PK == chat.ZPK);
                        int recoverDay = CommonTool.GetDateTimeFromTimeStamp2001((double)chat.MsgDate).Day;
                        // A system date entry is inserted before the first checked message and
                        // whenever a checked message's day of month differs from the previous
                        // checked one; days 3, 3, 4 give separators before the first and third
                        // messages. flagDay starts at 0, which no day of month equals.
                        if (flagDay == 0 || flagDay != recoverDay)
                        {
                            flagDay = recoverDay;
                            addDateReport = true;
                        }
                        if (addDateReport)
                        {
                            WhatsAppMessageModel dateModel = new WhatsAppMessageModel()
                            {
                                type = WhatsAppMessageType.system,
                                warning = false,
                                text = CommonTool.GetDateTimeFromTimeStamp2001((double)chat.MsgDate).ToString("yyyy-MM-dd"),
                            };
                            messageModel.Add(dateModel);
                            addDateReport = false;
                        }

                        WhatsAppMessageModel tempItemModel = new WhatsAppMessageModel()
                        {
                            fromMe = chat.IsFromMe == 0 ? false : true,
                            time = CommonTool.GetDateTimeFromTimeStamp2001((double)chat.MsgDate).ToString("HH:mm"),
                        };

                        // The Attach folder is created only once a checked message exists. url
                        // starts as "Attach" combined with whatever GetWhatsAppAttchFile returns,
                        // and the switch below may replace it.
                        string attachPath = Path.Combine(savePath, "Attach");
                        if (!Directory.Exists(attachPath))
                            Directory.CreateDirectory(attachPath);
                        string media = Path.Combine("Attach", GetWhatsAppAttchFile(chat, attachPath));
                        tempItemModel.url = media;
                        switch (message.MessageType)
                        {
                            case calriVio.DB.WhatsApp.Model.MessageType.Document:
                                tempItemModel.type = WhatsAppMessageType.doc;
                                // Without a Media record the name, size and type come from the
                                // message text and the first attachment, with the type guessed
                                // from the attachment's file name; with Media they come from its
                                // name, size and MIME type.
                                if (message.Media == null)
                                {
                                    if (chat.MsgAttachList.Count > 0)
                                    {
                                        tempItemModel.docName = chat.MsgText;
                                        tempItemModel.docSize = CommonTool.GetFileSizeString(chat.MsgAttachList.FirstOrDefault().AttachFileSize, 2);

                                        tempItemModel.docType = GetWhatsAppMediaType(chat.MsgAttachList.FirstOrDefault().AttName);
                                    }
                                }
                                else
                                {
                                    tempItemModel.docName = message.Media.MediaName;
                                    tempItemModel.docSize = CommonTool.GetFileSizeString(message.Media.FileSize, 2);
                                    tempItemModel.docType = GetWhatsAppMimeType(message.Media.MimeType);
                                }
                                break;
                            case calriVio.DB.WhatsApp.Model.MessageType.Image:
                            case calriVio.DB.WhatsApp.Model.MessageType.Thumbnail_Image:
                                tempItemModel.type = WhatsAppMessageType.image;
                                // Images use the copied file itself as their thumbnail.
                                tempItemModel.videoThumbnailPath = media;
                                break;
                            case calriVio.DB.WhatsApp.Model.MessageType.Video:
                            case calriVio.DB.WhatsApp.Model.MessageType.Thumbnail_Video:
                                tempItemModel.type = WhatsAppMessageType.video;
                                // Videos use a separately copied thumbnail file rather than the
                                // video itself.
                                tempItemModel.videoThumbnailPath = Path.Combine("Attach", GetWhatsAppAttchThumbnail(chat, attachPath));
                                break;
                            case calriVio.DB.WhatsApp.Model.MessageType.CircleVideo:
                                tempItemModel.type = WhatsAppMessageType.circle_video;
                                tempItemModel.videoThumbnailPath = Path.Combine("Attach", GetWhatsAppAttchThumbnail(chat, attachPath));
                                break;
                            case calriVio.DB.WhatsApp.Model.MessageType.Contact:
                            case calriVio.DB.WhatsApp.Model.MessageType.Thumbnail_Contact:
                                tempItemModel.type = WhatsAppMessageType.contact;
                                if (message.Media != null)
                                {
                                    tempItemModel.contactName = message.Media.VCardName;
                                    if (message.Media.VCardString != null)
                                    {
                                        // The vCard is split into lines, and the value after the
                                        // last ':' of the first TEL line goes into contactNumber.
                                        string[] vlist = message.Media.VCardString.Split('\n');
                                        string telLine = vlist.FirstOrDefault(p => p.StartsWith("TEL") || p.Contains(".TEL"));
                                        if (telLine != null)
                                        {
                                            // Example: "TEL;type=CELL:12345" gives "12345"; Trim
                                            // also drops a trailing carriage return left by
                                            // splitting on '\n' alone.
                                            tempItemModel.contactNumber = telLine.Substring(telLine.LastIndexOf(':') + 1).Trim();
                                        }
                                    }
                                    else
                                    {
                                        tempItemModel.contactNumber = message.Media.VCardString;
                                    }
                                    // The vCard text is written as UTF-8 to a .vcf file named from
                                    // the contact name, or a random GUID name when that yields
                                    // nothing, and url is repointed to it only if the file then
                                    // exists.
                                    string fileName = Tools.TryGetFileNameWithoutExtension(tempItemModel.contactName, true);
                                    if (string.IsNullOrEmpty(fileName))
                                    {
                                        fileName = Guid.NewGuid().ToString("N");
                                    }
                                    fileName = fileName + ".vcf";
                                    string filePath = Tools.GetAvailableFilePath(attachPath, fileName);
                                    File.WriteAllBytes(filePath, Encoding.UTF8.GetBytes(message.Media.VCardString));
                                    if (File.Exists(filePath))
                                    {
                                        tempItemModel.url = Path.Combine("Attach", Path.GetFileName(filePath));
                                    }
                                }
                                break;
                            case calriVio.DB.WhatsApp.Model.MessageType.Audio:
                                tempItemModel.type = WhatsAppMessageType.audio;
                                break;
                            case calriVio.DB.WhatsApp.Model.MessageType.Location_Live:
                            case calriVio.DB.WhatsApp.Model.MessageType.Thumbnail_Location:
                                tempItemModel.type = WhatsAppMessageType.location;
                                // Missing Media gives coordinates 0, 0.
                                tempItemModel.latitude = message.Media?.Latitude ?? 0;
                                tempItemModel.longtitude = message.Media?.Longitude ?? 0;
                                tempItemModel.videoThumbnailPath = Path.Combine("Attach", GetWhatsAppAttchThumbnail(chat, attachPath));
                                break;
                            case calriVio.DB.WhatsApp.Model.MessageType.Text:
                                tempItemModel.type = WhatsAppMessageType.text;
                                if (message.Media != null)
                                {
                                    tempItemModel.videoThumbnailPath = message.Media.MediaUrl;
                                }
                                break;
                            case calriVio.DB.WhatsApp.Model.MessageType.System:
                                tempItemModel.type = WhatsAppMessageType.system;
                                break;
                            case calriVio.DB.WhatsApp.Model.MessageType.Link:
                                tempItemModel.type = WhatsAppMessageType.link;
                                // Links take their url from Media, replacing the copied attachment
                                // path; with no Media the url becomes null.
                                tempItemModel.url = message.Media?.MediaUrl;
                                break;
                            default:
                                break;
                        }
                        // Text always comes from the full record, falling back to the media
                        // caption, whatever message type was set above.
                        tempItemModel.text = message.Text;
                        if (string.IsNullOrEmpty(tempItemModel.text) && message.Media != null)
                        {
                            tempItemModel.text = message.Media.MediaCaption;
                        }
                        // When the software is not registered, each emitted message lowers
                        // freeItem, and the message that brings it to zero or below ends the loop
                        // before it is added. With freeItem 2, the first message is added and the
                        // loop stops at the second, leaving SuccessCount at 2.
                        if (hasRevoverData)
                        {
                            SuccessCount++;
                            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                            {
                                freeItem--;
                                if (freeItem <= 0)
                                    break;
                            }
                        }
                        messageModel.Add(tempItemModel);
                    }
                }
                // Built after the loop, so a chat whose loop completes is added even when no
                // message was checked, with an empty chat_list.
                WhatsAppChatModel tempModel = new WhatsAppChatModel()
                {
                    chat_list = messageModel,
                    chat_name = model.ChatName,
                };
                ChatModels.Add(tempModel);
            }
            catch (Exception e)
            {
                Trace.TraceInformation("Create WhatsAppChatModel error:" + e.Message);
            }
        }
        /// <summary>
        /// Copies the first attachment in MsgAttachList into attachPath, named as the local file's
        /// name plus the extension of AttName; local "ab12" with AttName "x.jpg" becomes
        /// "ab12.jpg". Only the first attachment is tried, since both outcomes break the loop. On
        /// success the bare file name is returned; if File.Copy throws, for example because the
        /// destination already exists, the full destination path is returned; with no attachments
        /// the result is an empty string.
        /// </summary>
        private string GetWhatsAppAttchFile(WAMessageModel model, string attachPath)
        {
            string fileName = "";
            if (model.MsgAttachList.Count > 0)
            {
                foreach (var attch in model.MsgAttachList)
                {
                    string extension = Path.GetExtension(attch.AttName);
                    string fileName_temp = Path.GetFileName(attch.AttachLocalPath) + extension;
                    fileName = Path.Combine(attachPath, fileName_temp);
                    try
                    {
                        File.Copy(attch.AttachLocalPath, fileName);
                        fileName = fileName_temp;
                        break;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            return fileName;
        }
        /// <summary>
        /// Uses only the first attachment's AttachThumbPath, naming the copy after it with ".png"
        /// appended. The copy happens only when the source exists and the destination does not, and
        /// copy errors are ignored, so the returned name does not depend on whether a copy was
        /// made. With no attachments it returns an empty string, making the caller's thumbnail path
        /// just "Attach".
        /// </summary>
        private string GetWhatsAppAttchThumbnail(WAMessageModel model, string attachPath)
        {
            string fileName = "";
            if (model.MsgAttachList.Count > 0)
            {
                foreach (var attch in model.MsgAttachList)
                {
                    fileName = Path.GetFileName(attch.AttachThumbPath) + ".png";
                    string destFile = Path.Combine(attachPath, fileName);
                    if (File.Exists(attch.AttachThumbPath) && !File.Exists(destFile))
                    {
                        try
                        {
                            File.Copy(attch.AttachThumbPath, destFile);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
                }
            }
            return fileName;
        }
        /// <summary>
        /// Maps a MIME type to a WhatsAppDocType constant by the first substring found, in the
        /// order pdf, excel or spread, word, text, powerpoint; application/msword matches "word"
        /// and gives doc. mimeType must not be null, since Contains is called on it directly.
        /// </summary>
        private string GetWhatsAppMimeType(string mimeType)
        {
            if (mimeType.Contains("pdf"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.pdf;
            else if (mimeType.Contains("excel") || mimeType.Contains("spread"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.xls;
            else if (mimeType.Contains("word"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.doc;
            else if (mimeType.Contains("text"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.txt;
            else if (mimeType.Contains("powerpoint"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.ppt;
            else
                return DeviceRecoverDLL.Html.WhatsAppDocType.generic;
        }
        /// <summary>
        /// Same mapping from a file name's substrings; the checks use Contains, so "report.docx"
        /// gives doc and "a.xlsx" gives xls, while null or empty names give generic.
        /// </summary>
        private string GetWhatsAppMediaType(string docName)
        {
            if (string.IsNullOrEmpty(docName))
                return DeviceRecoverDLL.Html.WhatsAppDocType.generic;
            if (docName.Contains(".pdf"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.pdf;
            else if (docName.Contains(".xls"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.xls;
            else if (docName.Contains(".doc"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.doc;
            else if (docName.Contains(".txt"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.txt;
            else if (docName.Contains(".ppt"))
                return DeviceRecoverDLL.Html.WhatsAppDocType.ppt;
            else 
                return DeviceRecoverDLL.Html.WhatsAppDocType.generic;
        }

        /// <summary>
        /// Same single-or-list handling as ConvertAppleMessage, passing the save path on to each
        /// chat.
        /// </summary>
        private void ConvertLineMessage(string savePath)
        {
            List<LineChatModel> chatList = data as List<LineChatModel>;
            if (chatList == null)
            {
                chatList = new List<LineChatModel>();
                chatList.Add(data as LineChatModel);
            }
            foreach (LineChatModel chat in chatList)
            {
                CreateSingleLineItem(chat, savePath);
            }
        }
        /// <summary>
        /// Mirrors CreateSingleWhatsAppItem for LineMessageModel items, but reads type, text and
        /// coordinates straight from each item with no lookup in a second record set. Date
        /// separators use the current culture's short date format "d" instead of yyyy-MM-dd, and
        /// any exception drops the whole chat.
        /// </summary>
        private void CreateSingleLineItem(LineChatModel model, string savePath)
        {
            List<WhatsAppMessageModel> messageModel = new List<WhatsAppMessageModel>();
            List<LineMessageModel> messageList = model.MsgModelList;
            bool addDateReport = false;
            int flagDay = 0;
            try
            {
                int freeItem = RecoveryCaches.CreateInstence().FreeItem;
                bool hasRevoverData = false;
                SuccessCount = 0;
                foreach (var chat in messageList)
                {
                    hasRevoverData = true;
                    if (chat.IsRevoverChecked)
                    {
                        int recoverDay = CommonTool.GetDateTimeFromTimeStamp2001((double)chat.ZTimeStamp).Day;
                        if (flagDay == 0 || flagDay != recoverDay)
                        {

                            flagDay = recoverDay;
                            addDateReport = true;
                        }

                        if (addDateReport)
                        {
                            WhatsAppMessageModel dateModel = new WhatsAppMessageModel()
                            {
                                type = WhatsAppMessageType.system,
                                warning = false,
                                text = CommonTool.GetDateTimeFromTimeStamp2001((double)chat.ZTimeStamp).ToString("d"),
                            };
                            messageModel.Add(dateModel);
                            addDateReport = false;
                        }

                        WhatsAppMessageModel tempItemModel = new WhatsAppMessageModel()
                        {
                            fromMe = chat.ZSender == 0 ? true : false,
                            time = CommonTool.GetDateTimeFromTimeStamp2001((double)chat.ZTimeStamp).ToString("HH:mm"),
                        };

                        string attachPath = Path.Combine(savePath, "Attach");
                        if (!Directory.Exists(attachPath))
                            Directory.CreateDirectory(attachPath);
                        // As in the other path, url starts as the copied attachment's path
                        // relative to the Attach folder.
                        string media = Path.Combine("Attach", GetLineAttchFile(chat, attachPath));
                        tempItemModel.url = media;
                        // Content type codes not listed fall to the default, which only logs a
                        // warning; the entry is still added with its type left unset by this
                        // switch and the copied attachment url.
                        switch (chat.ZContentType)
                        {
                            case 0://text
                                tempItemModel.type = WhatsAppMessageType.text;
                                break;
                            case 1://image
                            case 2:
                                tempItemModel.type = WhatsAppMessageType.image;
                                tempItemModel.videoThumbnailPath = media;
                                break;
                            case 6://video
                                tempItemModel.type = WhatsAppMessageType.video;
                                tempItemModel.videoThumbnailPath = Path.Combine("Attach", GetLineAttchThumbnail(chat, attachPath));
                                break;
                            case 3://audio
                                tempItemModel.type = WhatsAppMessageType.audio;
                                break;
                            case 13://contact
                                tempItemModel.type = WhatsAppMessageType.contact;
                                break;
                            case 100://location
                                tempItemModel.type = WhatsAppMessageType.location;
                                tempItemModel.latitude = chat.ZLatitude;
                                tempItemModel.longtitude = chat.ZLongitute;
                                tempItemModel.videoThumbnailPath = Path.Combine("Attach", GetLineAttchThumbnail(chat, attachPath));
                                break;
                            default:
                                Trace.TraceWarning(string.Format("unsupported line type: {0}", chat.ZContentType));
                                break;
                        }
                        // Text is taken from MsgText for every content type.
                        tempItemModel.text = chat.MsgText;
                        // Same per-chat free-item limit as in CreateSingleWhatsAppItem: the
                        // message that brings freeItem to zero or below ends the loop before it is
                        // added.
                        if (hasRevoverData)
                        {
                            SuccessCount++;
                            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                            {
                                freeItem--;
                                if (freeItem <= 0)
                                    break;
                            }
                        }
                        messageModel.Add(tempItemModel);
                    }
                }
                WhatsAppChatModel tempModel = new WhatsAppChatModel()
                {
                    chat_list = messageModel,
                    chat_name = model.ZNAME,
                };
                ChatModels.Add(tempModel);
            }
            catch (Exception e)
            {
                Trace.TraceInformation("Create line error:" + e.Message);
            }
        }
        /// <summary>
        /// Copies the message's single attachment into attachPath, named as the local file's name
        /// plus the extension of AttachTitle, and returns that name; no attachment or an empty
        /// local path gives an empty string.
        /// </summary>
        private string GetLineAttchFile(LineMessageModel model, string attachPath)
        {
            string fileName = "";
            if (model.MsgAttachment != null && !string.IsNullOrEmpty(model.MsgAttachment.AttachLocalPath))
            {
                LineAttachModel attch = model.MsgAttachment;
                string extension = Path.GetExtension(attch.AttachTitle);
                fileName = Path.GetFileName(attch.AttachLocalPath) + extension;
                string destFile = Path.Combine(attachPath, fileName);
                try
                {
                    File.Copy(attch.AttachLocalPath, destFile);
                }
                catch (Exception)
                {
                    fileName = destFile;
                }
            }
            return fileName;
        }
        private string GetLineAttchThumbnail(LineMessageModel model, string attachPath)
        {
            return "";
        }
    }
}
