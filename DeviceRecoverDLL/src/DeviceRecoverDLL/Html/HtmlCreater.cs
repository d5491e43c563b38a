/*
 * Turns converted chats into export files. Create runs the convertor against the export folder,
 * then writes each chat as a styled HTML page or as a PDF built with iTextSharp, and stores the
 * written path back on the chat. The HTML path picks markup per message type and uses shared
 * helpers that encode text and turn attachment paths into links. The PDF path lays out the same
 * messages as paragraphs and embeds images found under the export folder. A chat that fails to
 * write is logged and the rest are still written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using DeviceRecoverDLL.Utility;
using iTextSharp.text;
using iTextSharp.text.pdf;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.Html
{
    /// <summary>
    /// What HtmlCreater writes: an HTML page (messages or WhatsApp chats) or a PDF document.
    /// </summary>
    public enum HtmlSourceType
    {
        HTML,
        WhatsApp,
        PDF
    }

    /// <summary>
    /// Writes each chat of a HtmlChatConvertor into the export folder, one file per chat named
    /// after it, and records the file in the chat's exportPath. Attachment paths in the chats are
    /// relative to that folder.
    /// </summary>
    public class HtmlCreater
    {
        /// <summary>
        /// Only PDF is tested; HTML and WhatsApp both produce the HTML page.
        /// </summary>
        private HtmlSourceType _sourceType;

        public HtmlCreater(HtmlSourceType sourceType)
        {
            _sourceType = sourceType;
        }

        public void Create(HtmlChatConvertor convertor, string savePath)
        {
            // Convert is called with the same folder before ChatModels is read, so the loop sees
            // the chats as Convert leaves them.
            convertor.Convert(savePath);
            foreach (WhatsAppChatModel chat in convertor.ChatModels)
            {
                // Chat names are adjusted by CorrectFileName for use as file names, and a name
                // that ends up empty becomes Unknown.
                string name = Tools.CorrectFileName(chat.chat_name);
                if (string.IsNullOrEmpty(name))
                {
                    name = "Unknown";
                }
                // exportPath is set before writing, so it is filled in even when the write below
                // fails.
                chat.exportPath = RecoveryCaches.CreateInstence().CreatFilePath(savePath, name, _sourceType == HtmlSourceType.PDF ? ".pdf" : ".html", true);
                // Catching per chat keeps one failing chat from stopping the others; the failure
                // is only logged.
                try
                {
                    if (_sourceType == HtmlSourceType.PDF)
                    {
                        CreatePdf(chat, savePath);
                    }
                    else
                    {
                        File.WriteAllLines(chat.exportPath, CreateHtml(chat));
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Create chat file failed. Message:" + ex.Message);
                }
            }
        }

        private List<string> CreateHtml(WhatsAppChatModel chat)
        {
            List<string> lines = new List<string>()
            {
                "<!DOCTYPE html><html>",
                string.Format("<head><meta charset=\"utf-8\" /><title>{0}</title>", Encode(chat.chat_name)),
                "<style type=\"text/css\">",
                "body{ background: #eee; font: 13px Arial, sans-serif; color: #333;}",
                ".wrap{ width: 700px; margin: 0 auto; background: #fff;}",
                ".top{ height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; line-height: 42px;}",
                ".system{ text-align: center; color: #999; margin: 10px 0;}",
                ".msg{ clear: both; max-width: 70%; margin: 6px 12px; padding: 8px; border-radius: 8px; word-wrap: break-word;}",
                ".me{ float: right; background: #dcf8c6;} .other{ float: left; background: #f1f0f0;}",
                ".time{ display: block; font-size: 11px; color: #999;}",
                "img,video{ max-width: 300px;}",
                ".end{ clear: both;}",
                "</style></head>",
                "<body><div class=\"wrap\">",
                string.Format("<div class=\"top\">{0}</div>", Encode(chat.chat_name))
            };
            // System messages become centred lines. Other messages become bubbles headed by their
            // time, floated right when sent by the owner and left otherwise.
            foreach (WhatsAppMessageModel message in chat.chat_list)
            {
                if (message.type == WhatsAppMessageType.system)
                {
                    // The end class clears earlier floats so the system line sits below the
                    // bubbles.
                    lines.Add(string.Format("<p class=\"system end\">{0}</p>", Encode(message.text)));
                    continue;
                }
                lines.Add(string.Format("<div class=\"msg {0}\"><span class=\"time\">{1}</span>{2}</div>",
                    message.fromMe ? "me" : "other", Encode(message.time), CreateMessageHtml(message)));
            }
            // The final empty div clears the floats so the white wrap extends past the last
            // bubble.
            lines.Add("<div class=\"end\"></div></div></body></html>");
            return lines;
        }

        private static string CreateMessageHtml(WhatsAppMessageModel message)
        {
            // Every attachment URL goes through Link, so backslash relative paths become
            // forward-slash links, e.g. Media\a.jpg becomes Media/a.jpg.
            string url = Link(message.url);
            switch (message.type)
            {
                case WhatsAppMessageType.image:
                    // The shown image is the thumbnail when one exists, otherwise the file itself;
                    // clicking it opens the file.
                    return string.Format("<a href=\"{0}\"><img src=\"{1}\" /></a>{2}", url, Link(message.videoThumbnailPath ?? message.url), Text(message.text));
                case WhatsAppMessageType.video:
                case WhatsAppMessageType.circle_video:
                    return string.Format("<video controls src=\"{0}\" poster=\"{1}\"></video>{2}", url, Link(message.videoThumbnailPath), Text(message.text));
                case WhatsAppMessageType.audio:
                case WhatsAppMessageType.apple_vcf:
                    // Audio and apple_vcf messages share an audio player followed by vcf_time.
                    return string.Format("<audio controls src=\"{0}\"></audio> {1}", url, Encode(message.vcf_time));
                case WhatsAppMessageType.doc:
                    return string.Format("<a href=\"{0}\">{1}</a> ({2})", url, Encode(message.docName), Encode(message.docSize));
                case WhatsAppMessageType.contact:
                    return string.Format("<a href=\"{0}\">{1}</a> {2}", url, Encode(message.contactName), Encode(message.contactNumber));
                case WhatsAppMessageType.location:
                    // Coordinates use the invariant culture so the decimal separator is always a
                    // dot, e.g. 48.85 rather than 48,85 in a comma-decimal culture. Without text,
                    // the link shows the coordinates.
                    return string.Format("<a href=\"https://maps.google.com/?q={0},{1}\" target=\"_blank\">{2}</a>",
                        message.latitude.ToString(CultureInfo.InvariantCulture), message.longtitude.ToString(CultureInfo.InvariantCulture),
                        string.IsNullOrEmpty(message.text) ? message.latitude.ToString(CultureInfo.InvariantCulture) + ", " + message.longtitude.ToString(CultureInfo.InvariantCulture) : Text(message.text));
                case WhatsAppMessageType.link:
                case WhatsAppMessageType.apple_music:
                    return string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", url, string.IsNullOrEmpty(message.text) ? url : Text(message.text));
                default:
                    // Any other type shows only its text.
                    return Text(message.text);
            }
        }

        /// <summary>
        /// The PDF holds the chat's text and its images that exist in the export folder.
        /// </summary>
        private void CreatePdf(WhatsAppChatModel chat, string savePath)
        {
            // A4 pages with 36-point margins on every side.
            Document document = new Document(PageSize.A4, 36, 36, 36, 36);
            using (FileStream stream = new FileStream(chat.exportPath, FileMode.Create))
            {
                // The writer is attached before Open so that everything added afterwards goes to
                // the stream.
                PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph(chat.chat_name ?? "", FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16)) { Alignment = Element.ALIGN_CENTER, SpacingAfter = 12 });
                foreach (WhatsAppMessageModel message in chat.chat_list)
                {
                    if (message.type == WhatsAppMessageType.system)
                    {
                        document.Add(new Paragraph(message.text ?? "", FontFactory.GetFont(FontFactory.HELVETICA, 9)) { Alignment = Element.ALIGN_CENTER });
                        continue;
                    }
                    // Alignment mirrors the HTML layout: own messages right, others left.
                    int alignment = message.fromMe ? Element.ALIGN_RIGHT : Element.ALIGN_LEFT;
                    document.Add(new Paragraph(message.time ?? "", FontFactory.GetFont(FontFactory.HELVETICA, 8)) { Alignment = alignment });
                    // Only image messages with a url are embedded. The url is taken as relative to
                    // the export folder, with backslashes turned into the platform separator.
                    string imagePath = message.type == WhatsAppMessageType.image && !string.IsNullOrEmpty(message.url) ? Path.Combine(savePath, message.url.Replace('\\', Path.DirectorySeparatorChar)) : null;
                    if (imagePath != null && File.Exists(imagePath))
                    {
                        try
                        {
                            // ScaleToFit keeps the aspect ratio inside a 200 by 200 point box; an
                            // image that cannot be loaded is replaced by its file name.
                            Image image = Image.GetInstance(File.ReadAllBytes(imagePath));
                            image.ScaleToFit(200, 200);
                            image.Alignment = alignment;
                            document.Add(image);
                        }
                        catch (Exception)
                        {
                            document.Add(new Paragraph(Path.GetFileName(imagePath)) { Alignment = alignment });
                        }
                    }
                    // Docs show their name and contacts show name and number instead of the
                    // message text; empty text adds no paragraph.
                    string text = message.text;
                    if (message.type == WhatsAppMessageType.doc)
                        text = message.docName;
                    else if (message.type == WhatsAppMessageType.contact)
                        text = message.contactName + " " + message.contactNumber;
                    if (!string.IsNullOrEmpty(text))
                    {
                        document.Add(new Paragraph(text, FontFactory.GetFont(FontFactory.HELVETICA, 11)) { Alignment = alignment, SpacingAfter = 6 });
                    }
                }
                // Close finishes the PDF before the using block disposes the stream.
                document.Close();
            }
        }

        private static string Encode(string text)
        {
            // Null becomes an empty string, so optional fields can be passed straight in.
            return WebUtility.HtmlEncode(text ?? "");
        }

        private static string Text(string text)
        {
            // Encoding runs before the newline replacement so the inserted br tags are not
            // escaped.
            return Encode(text).Replace("\r\n", "<br/>").Replace("\n", "<br/>");
        }

        private static string Link(string path)
        {
            return Encode((path ?? "").Replace('\\', '/'));
        }
    }
}
