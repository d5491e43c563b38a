/*
 * Builds a standalone HTML page for one recovered note and copies its attachment files into an
 * export folder. CreateDataContent is the entry point: it sets the title, file name and time
 * fields, then adds the head, the body header, the note text with its attachments, and the closing
 * tags to one list of HTML fragments. The head must be built before the body, because
 * GenerateHeadHtml may replace an empty title that the body banner then shows. Attachment markup
 * is added to the same shared list, so that list has to exist before any attachment is written.
 */
using System;
using System.Collections.Generic;

using DeviceRecoverDLL;
using DeviceRecoverDLL.Utility;

using SqliteDAO;
using System.IO;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.RecoveryDevice.Notes
{
    /// <summary>
    /// Notes HTML generater.
    /// </summary>
    class NoteHTMLRecovery : DetailBaseRecovery, DeviceRecoverDLL.Interface.IRecoveryHTML
    {
        /// <summary>
        /// Shared output buffer; CreateDataContent creates it fresh for each note, and
        /// CreateAttachemntHtml appends to it.
        /// </summary>
        List<string> noteList; // Note export string context list.
        string pageTitle = "";
        string noteName = "";
        string noteTime = "";

        /// <summary>
        /// Constructed function.
        /// </summary>
        public NoteHTMLRecovery()
        { 
        }

        #region Interface Implementation
        /// <summary>
        /// Generate head code of website.
        /// </summary>
        /// <returns></returns>
        public List<string> GenerateHeadHtml()
        {
            List<string> noteExportList = new List<string>() { "<!DOCTYPE html><html><head>", @"<meta charset=""utf-8"" />" };
            // This writes the fallback back into the field, so the top banner in GenerateBodyHtml
            // shows the same fallback text.
            if (string.IsNullOrEmpty(pageTitle)) { pageTitle = "Unkown" ;}
            noteExportList.Add(string.Format("<title>{0}</title>", pageTitle));

            noteExportList.Add(@"<style type=""text/css"">");
            noteExportList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            noteExportList.Add("body{ background: #eee}");
            noteExportList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            noteExportList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            noteExportList.Add(".cont{ background: #fff; padding: 18px;min-height:500px;}");
            noteExportList.Add(".cont h1{ height: 32px; font-size:20px; color: #000;}");
            noteExportList.Add(".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}");
            noteExportList.Add(".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}");
            noteExportList.Add("</style></head>");

            return noteExportList;
        }

        /// <summary>
        /// Generate body code of website.
        /// </summary>
        /// <returns></returns>
        public List<string> GenerateBodyHtml()
        {
            List<string> bodyHtmlList = new List<string>() { 
                "<body>",
                @"<div class=""wrap"">",
                string.Format("<div class=\"top\">{0}</div>", pageTitle),
                @"<div class=""cont"">"};
            string headStr = "";
            // Heading text is cleaned again here and cut to 26 characters plus an ellipsis; a
            // 30-character name shows as its first 26 characters followed by "...".
            noteName = ToolsHelper.Tool.Tools.CorrectFileName(noteName);
            if (!string.IsNullOrEmpty(noteName))
            {
                if (noteName.Length > 26)
                {
                    headStr = noteName.Substring(0, 26) + "...";
                }
                else
                {
                    headStr = noteName;
                }
            }
            else
            {
                headStr = "Note Title";
            }
            bodyHtmlList.Add(@"<div style=""height: 32px; border-bottom: 1px solid #e5e5e5;"">");
            bodyHtmlList.Add(string.Format(@"<h1 style=""float: left;"">{0}</h1>",headStr));
            // The right-hand span shows the field noteTime, which holds the note's modify-date
            // text and not the creation date written later.
            bodyHtmlList.Add(string.Format(@"<span style=""float: right; margin: 10px 0 0 0;"">{0}</span></div>", noteTime));

            return bodyHtmlList;
        }

        /// <summary>
        /// Generate end code of website.
        /// </summary>
        /// <returns></returns>
        public List<string> GenerateEndHtml()
        {
            return new List<string>() { "</div></div></body></html>" };
        }
        #endregion site content generater

        /// <summary>
        /// Create html export context.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // The cast throws if the model is not a NoteModel.
            NoteModel noteItem = (NoteModel)model;
            pageTitle = noteItem.Title;
            // Called before the body is built, because GenerateBodyHtml reads noteName for the
            // heading.
            noteName = GetFileName(model);
            noteTime = noteItem.ModifyDateText;

            noteList = new List<string>();

            // Head part
            noteList.AddRange(GenerateHeadHtml());
            // Body part
            noteList.AddRange(GenerateBodyHtml());

            // Content
            noteList.Add("<br/>");
            // A zero creation date means no date paragraph is written at all.
            if (noteItem.CreatDate != 0) // Displa time
            {
                // This local shadows the noteTime field; it holds only the converted creation
                // date.
                Nullable<DateTime> noteTime = null;
                try
                {
                    noteTime = CommonTool.GetDateTimeFromTimeStamp2001(noteItem.CreatDate);
                }
                catch (Exception ex) { noteTime = null; }
                
                // If the conversion throws, the value stays null and string.Format renders it as
                // empty, so an empty date paragraph is still written.
                noteList.Add(string.Format(@"<p class=""date"">{0}</p>", noteTime));
                
            }

            string textElement, attcAndTextStr;
            string[] splitChar = null;
            textElement = noteItem.Content;
            // The content is split only when it contains the marker character; otherwise splitChar
            // stays null and the else branch handles the note.
            if (textElement != null && textElement.Contains("￼"))
            {
                splitChar = textElement.Split(new string[] { "￼" }, StringSplitOptions.None);
            }
            if (splitChar != null)
            {
                // Text segment i is followed by attachment i. For example, content "A￼B" with
                // three attachments gives A, attachment 0, B, attachment 1, then attachment 2 from
                // the trailing loop.
                for (int i = 0; i < splitChar.Length; i++)
                {
                    attcAndTextStr = splitChar[i];
                    // Empty segments, such as those produced by a marker at the start or end,
                    // write no div but still take part in attachment pairing.
                    if (!string.IsNullOrEmpty(attcAndTextStr))
                    {
                        noteList.Add(string.Format(@"<div>{0}</div>", 
                            attcAndTextStr?.Replace("\n", "\n<br/>")));
                        noteList.Add("<br/>");
                    }

                    if (i < noteItem.AttachmentList.Count)
                    {
                        NoteAttachment attElem = noteItem.AttachmentList[i];
                        CreateAttachemntHtml(attElem);
                    }
                    // On the last segment, any attachments beyond the segment count are appended
                    // so that none are dropped.
                    if (i == splitChar.Length - 1)
                    {
                        // Attachment more than text
                        for (int j = i + 1; j < noteItem.AttachmentList.Count; j++)
                        {
                            NoteAttachment attElem = noteItem.AttachmentList[j];
                            CreateAttachemntHtml(attElem);
                        }
                    }
                }
            }
            else
            {
                // When there is no marker, all attachments come first, followed by the whole
                // content as one block.
                if (noteItem.AttachmentList != null && noteItem.AttachmentList.Count > 0)
                {
                    foreach(NoteAttachment attItem in noteItem.AttachmentList)
                    {
                        CreateAttachemntHtml(attItem);
                    }
                }
                noteList.Add(string.Format(@"<div>{0}</div>", noteItem.Content?.Replace("\n", "\n<br/>")));
            }

            noteList.AddRange(GenerateEndHtml());

            return noteList;
        }
        
        /// <summary>
        /// Create Attachment Html export string.
        /// </summary>
        /// <param name="attItem"></param>
        private void CreateAttachemntHtml(NoteAttachment attItem)
        {
            // Attachments without a backup path produce no markup at all.
            if (string.IsNullOrEmpty(attItem.BackupPath)) { return;}
            // If the copy fails, externPath is empty, but the block is still written with an empty
            // link and source.
            string externPath = CopyAttachmentToExportFolder(attItem);
            noteList.Add("<div class=\"block_table\">");
            noteList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            noteList.Add(string.Format("<table width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">"));
            // MP4 attachments get a video element; every other type is shown as an image, with the
            // same fixed 300x400 size for both.
            if (attItem.AttachmentType == NoteAttachmentType.MP4)
            {
                noteList.Add(string.Format(@"<tr><td><a href=""{0}"" target=""_blank""><video src=""{1}"" width=""300"" height=""400"" /></a></td></tr></table>", externPath, externPath));
            }
            else
            {
                noteList.Add(string.Format(@"<tr><td><a href=""{0}"" target=""_blank""><img src=""{1}"" width=""300"" height=""400"" /></a></td></tr></table>", externPath, externPath));
            }
            noteList.Add("</div></div></div>");
            
        }

        /// <summary>
        /// Copy Attachment to Export folder
        /// </summary>
        /// <param name="attItem"></param>
        /// <returns></returns>
        private string CopyAttachmentToExportFolder(NoteAttachment attItem)
        {
            string backupPath = attItem.BackupPath;
            // A missing source file returns an empty path, and nothing is copied or logged.
            if (string.IsNullOrEmpty(backupPath) || !File.Exists(backupPath))
            {
                return "";
            }

            string toPath = "";
            // All attachments go into one Attachment subfolder under the recovery save path, which
            // is created when it does not exist.
            string attExportPath = Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
            if (!Directory.Exists(attExportPath))
            {
                Directory.CreateDirectory(attExportPath);
            }
            try
            {
                // Path.GetFileName strips any directory parts from the stored name, so only the
                // last name segment is used.
                toPath = Path.Combine(attExportPath, Path.GetFileName(attItem.FileName));
                string exportRoot = Path.GetFullPath(attExportPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The resolved full path must start with the export folder plus a separator;
                // otherwise the copy is refused through the same catch path.
                if (!Path.GetFullPath(toPath).StartsWith(exportRoot, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Attachment file name is invalid: " + attItem.FileName);
                }
                // File.Copy does not overwrite here, so a second attachment with the same name
                // throws and falls into the catch.
                File.Copy(backupPath, toPath);
            }
            catch (Exception ex)
            {
                // On any failure the caller gets an empty path, and the message is logged at info
                // level.
                toPath = "";
                LogMessager.WriteInfo("Copy Notes Attachment is error, message: " + ex.Message);
            }


            // The returned absolute path is used directly as the link and media source in the
            // page.
            return toPath;
        }

        /// <summary>
        /// Retrun file name.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override string GetFileName(DataBaseModel model)
        {
            string fileName = "";
            NoteModel note = (NoteModel)model;
            string title = note.Title;
            string con = note.Content;
            // Uses the title when there is one; otherwise it uses the first 20 characters of the
            // content, or the whole content if that is 20 characters or shorter.
            if (string.IsNullOrEmpty(title))
            {
                if (!string.IsNullOrEmpty(con) && con.Length > 20)
                {
                    fileName = con.Substring(0, 20);
                }
                else
                {
                    fileName = con;
                }
            }
            else
            {
                fileName = title;
            }
            fileName = ToolsHelper.Tool.Tools.CorrectFileName(fileName);
            // If cleaning leaves nothing, a timestamp of the form yyyyMMddHHmmss is used, which is
            // 14 characters.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            // The result is capped at 26 characters, so a 40-character title becomes its first 26
            // characters.
            if (fileName.Length > 26)
            {
                fileName = fileName.Substring(0, 26);
            }
            return fileName;
        }

        /// <summary>
        /// Get recovery item name.
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            // Always returns an empty string.
            return string.Empty;
        }
    }
}
