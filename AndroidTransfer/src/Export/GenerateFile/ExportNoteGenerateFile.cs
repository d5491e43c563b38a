/*
 * Turns the notes in noteList into export files: one comma-separated text file, one CSV file with
 * a header row, or one HTML page per note. The text and CSV exports build one three-field row per
 * note with CreateDataContent and write everything in a single CommonSaveDataToFile call, so a
 * skip or a save error is recorded against every note. The HTML export writes each note on its
 * own, setting pageTitle, noteName and noteTime before GenerateHeadHtml and GenerateBodyHtml read
 * them. Each Create method clears noteList and sets it to null when done, so a new list must be
 * assigned before another export runs on the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AndroidTransfer.Model;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using ToolsHelper.SysLog;
using ToolsHelper.ResultData;
using ToolsHelper.Tool;


namespace AndroidTransfer.Export.GenerateFile
{
    public class ExportNoteGenerateFile : GenerateRecoverBase
    {
        /// <summary>
        /// Lines of the HTML page being built for the current note; replaced with a new list for
        /// each note so one page's lines never carry into the next.
        /// </summary>
        private List<string> dataList;

        /// <summary>
        /// Name chosen by GetFileName for the current note; GenerateBodyHtml reads it for the page
        /// heading, so it has to be set first.
        /// </summary>
        private string noteName = "";

        /// <summary>
        /// ModifyDate of the current note as text, shown at the right of the heading by
        /// GenerateBodyHtml.
        /// </summary>
        private string noteTime = "";


        /// <summary>
        /// Builds one comma-joined row per note with CreateDataContent, without the header used by
        /// CreateCsvMethod, and saves all rows as a single .txt file. Returns false only when no
        /// save path is found or no rows were collected; a skip or save error still returns true
        /// and is reported through ResultDataManager instead.
        /// </summary>
        public override bool CreateTextMethod()
        {
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            this.DataCount = noteList.Count;
            string fileExName = ".txt";
            // An empty path means no file can be written, so the method stops before touching any
            // note.
            string filePath = singleTransfer.CommonSaveFilePath(ExportFolder, "Note", fileExName, true);
            if (string.IsNullOrEmpty(filePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            List<string> textDataList = new List<string>();
            foreach (var item in noteList)
            {
                // A skip request stops collecting rows; since nothing is written, all notes are
                // reported as skipped after the loop.
                if (this.IsSkip)
                {
                    break;
                }
                this.CheckSuspendThread();
                OnTransferFileInfoEvent(item.NoteTitle);
                List<string> textResult = CreateDataContent(item);
                if (textResult != null && textResult.Count > 0)
                {
                    textDataList.AddRange(textResult);
                }
                // A note counts as a success as soon as its row is built; the count goes back to 0
                // below if the file is skipped or fails to save.
                this.SuccessCount++;
                OnTransferResultEvent(this.SuccessCount);
            }
            if (textDataList == null || textDataList.Count == 0)
            {
                return false;
            }
            // The whole file is one unit: on skip nothing is written and every note, including
            // ones already counted, is recorded as skipped.
            if (this.IsSkip)
            {
                this.SuccessCount = 0;
                for (int i = 0; i < noteList.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(noteList[i].NoteTitle);
                }
            }
            else
            {
                // One write covers all rows, so the returned code decides the outcome for every
                // note. Example: with 5 notes and a no-disk-space code, SuccessCount drops from 5
                // to 0 and all 5 titles are recorded as skipped with the
                // Ex_Op_NoDiskSpaceSkip_ToPCiTunes reason key.
                int customerROWID = singleTransfer.CommonSaveDataToFile(filePath, textDataList);
                if (customerROWID != (int)EC_AT.NO_ERROR)
                {
                    this.SuccessCount = 0;
                    if (customerROWID == (int)EC_AT.EC_ATOP_NO_DISKSPACE)
                    {
                        for (int i = 0; i < noteList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(noteList[i].NoteTitle, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else
                    {
                        // Any other non-zero code marks every note as failed rather than skipped.
                        for (int i = 0; i < noteList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(noteList[i].NoteTitle);
                        }
                    }
                }
            }
            textDataList.Clear();
            textDataList = null;
            // Once noteList is null, a further export on this instance needs a new list assigned
            // first.
            noteList.Clear();
            noteList = null;
            return true;
        }

        /// <summary>
        /// Same flow as CreateTextMethod, but the file is .csv and starts with the header from
        /// CreateCSVFileHeadData, whose column order must stay in step with the rows from
        /// CreateDataContent.
        /// </summary>
        public override bool CreateCsvMethod()
        {
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            this.DataCount = noteList.Count;
            string fileExName = ".csv";
            string filePath = singleTransfer.CommonSaveFilePath(ExportFolder, "Note", fileExName, true);
            if (string.IsNullOrEmpty(filePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            List<string> csvDataList = new List<string>();
            string csvHead = CreateCSVFileHeadData();
            csvDataList.Add(csvHead);
            foreach (var item in noteList)
            {
                if (this.IsSkip)
                {
                    break;
                }
                this.CheckSuspendThread();
                OnTransferFileInfoEvent(item.NoteTitle);
                List<string> csvResult = CreateDataContent(item);
                if (csvResult != null && csvResult.Count > 0)
                {
                    csvDataList.AddRange(csvResult);
                }

                this.SuccessCount++;
                OnTransferResultEvent(this.SuccessCount);
            }
            if (csvDataList == null || csvDataList.Count == 0)
            {
                return false;
            }
            if (this.IsSkip)
            {
                this.SuccessCount = 0;
                for (int i = 0; i < noteList.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(noteList[i].NoteTitle);
                }
            }
            else
            {
                int customerROWID = singleTransfer.CommonSaveDataToFile(filePath, csvDataList);
                if (customerROWID != (int)EC_AT.NO_ERROR)
                {
                    this.SuccessCount = 0;
                    if (customerROWID == (int)EC_AT.EC_ATOP_NO_DISKSPACE)
                    {
                        for (int i = 0; i < noteList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(noteList[i].NoteTitle, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else
                    {
                        for (int i = 0; i < noteList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(noteList[i].NoteTitle);
                        }
                    }
                }
            }
            csvDataList.Clear();
            csvDataList = null;
            noteList.Clear();
            noteList = null;
            return true;
        }

        /// <summary>
        /// Writes one .html file per note, named by GetFileName. Outcomes are per note here: a
        /// skip, a missing path or a save error affects only the notes it reaches, except a
        /// no-disk-space error, which ends the loop. Always returns true.
        /// </summary>
        public override bool CreateHtmlMethod()
        {
            var singleTransfer = SingleTransfer.GetInstance();
            this.DataCount = noteList.Count;
            for (int j = 0; j < this.noteList.Count; j++)
            {
                var noteModel = this.noteList[j];

                // After a skip request, each remaining note is recorded as skipped and the loop
                // keeps going only to record them.
                if (this.IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(noteModel.NoteTitle);
                    continue;
                }
                this.CheckSuspendThread();
                this.dataList = new List<string>();

                // GenerateHeadHtml and GenerateBodyHtml take no arguments and read pageTitle,
                // noteName and noteTime, so all three must be set before they run.
                this.pageTitle = noteModel.NoteTitle;
                this.noteName = GetFileName(noteModel);
                var path = singleTransfer.CommonSaveFilePath(ExportFolder, noteName, ".html", true);
                if (string.IsNullOrEmpty(path))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                }
                else
                {
                    OnTransferFileInfoEvent(noteModel.NoteTitle);
                    this.noteTime = noteModel.ModifyDate.ToString();
                    this.dataList.AddRange(GenerateHeadHtml());
                    this.dataList.AddRange(GenerateBodyHtml());


                    dataList.Add("<br/>");

                    // The creation date gets its own paragraph only when present; the heading
                    // shows ModifyDate through noteTime.
                    if (!string.IsNullOrEmpty(noteModel.CreateDate))
                    {
                        dataList.Add(string.Format("<p class=\"date\">{0}</p>", System.Net.WebUtility.HtmlEncode(noteModel.CreateDate)));
                    }
                    dataList.Add(string.Format("<div>{0}</div>", noteModel.NoteContent));

                    this.dataList.AddRange(GenerateEndHtml());

                    this.SuccessCount++;
                    OnTransferResultEvent(this.SuccessCount);

                    // Saved per note, so the error code applies to this page only.
                    int customerROWID = singleTransfer.CommonSaveDataToFile(path, this.dataList);
                    if (customerROWID != (int) EC_AT.NO_ERROR)
                    {
                        if (customerROWID == (int) EC_AT.EC_ATOP_NO_DISKSPACE)
                        {
                            // No disk space: this note and every later one are marked skipped with
                            // the reason key, then the loop stops. Example: an error at j = 3 of
                            // 10 notes records notes 3 to 9 as skipped.
                            for (int i = j; i < noteList.Count(); i++)
                            {
                                ResultDataManager.getInstence()
                                    .AddSkipToCollection(noteList[i].NoteTitle,
                                        "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                        else
                        {
                            // Any other error fails only this note, and the loop moves on to the
                            // next.
                            ResultDataManager.getInstence().AddFailedToCollection(noteModel.NoteTitle);
                        }
                    }
                }
            }
            // dataList is never assigned when noteList is empty or every note was skipped, so it
            // can still be null here.
            if (dataList != null)
            {
                dataList.Clear();
            }
            dataList = null;
            noteList.Clear();
            noteList = null;
            return true;
        }

        private void CreateAttachemntHtml(iCloudNoteAttachmentModel attItem)
        {
            if (string.IsNullOrEmpty(attItem.BackUpFilePath))
            {
                return;
            }

            dataList.Add("<div class=\"block_table\">");
            dataList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            dataList.Add(string.Format("<table width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">"));
            dataList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" /></a></td></tr></table>", System.Net.WebUtility.HtmlEncode(attItem.BackUpFilePath), System.Net.WebUtility.HtmlEncode(attItem.BackUpFilePath)));
            dataList.Add("</div></div></div>");
        }

        /// <summary>
        /// Builds a single row Title,ModifyDate,Content, each field passed through
        /// CovertSpecialChar and left blank when missing, so every row keeps three fields; a note
        /// with only a title gives the converted title followed by two commas. The list always
        /// holds exactly one line.
        /// </summary>
        public List<string> CreateDataContent(NoteItemViewModel noteModel)
        {
            List<string> textDataList = new List<string>();
            StringBuilder stringBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(noteModel.NoteTitle))
            {
                stringBuilder.Append(CovertSpecialChar(noteModel.NoteTitle));
            }
            stringBuilder.Append(",");
            if (!string.IsNullOrEmpty(noteModel.ModifyDate))
            {
                stringBuilder.Append(CovertSpecialChar(noteModel.ModifyDate));
            }
            stringBuilder.Append(",");
            // The row carries the text returned by FilterHTMLText, not the stored NoteContent.
            string noteTestName = SqliteDAO.Utility.FilterHTML.FilterHTMLText(noteModel.NoteContent);
            // That character is removed after filtering, so content made only of it ends up as an
            // empty third field.
            noteTestName = noteTestName.Replace("￼", "");
            if (!string.IsNullOrEmpty(noteTestName))
            {
                stringBuilder.Append(CovertSpecialChar(noteTestName));
            }

            textDataList.Add(stringBuilder.ToString());
            return textDataList;
        }

        private void CreateAttachemntHtml(NoteItemAttachmentModel attItem)
        {
            if (string.IsNullOrEmpty(attItem.BackUpFilePath))
            {
                return;
            }

            dataList.Add("<div class=\"block_table\">");
            dataList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            dataList.Add(string.Format("<table width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">"));
            dataList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" /></a></td></tr></table>", System.Net.WebUtility.HtmlEncode(attItem.BackUpFilePath), System.Net.WebUtility.HtmlEncode(attItem.BackUpFilePath)));
            dataList.Add("</div></div></div>");
        }

        /// <summary>
        /// Uses the title if present, else the first 20 characters of the unfiltered NoteContent,
        /// else the whole content. After CorrectFileName, an empty result falls back to the current
        /// time as yyyyMMddHHmmss, and anything over 26 characters is cut to 26. Example: no title
        /// and 50 characters of content give a 20-character name.
        /// </summary>
        public string GetFileName(NoteItemViewModel model)
        {
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            string name = "";
            string title = model.NoteTitle;
            string content = model.NoteContent;
            if (string.IsNullOrEmpty(title))
            {
                if (!string.IsNullOrEmpty(content) && content.Length > 20)
                {
                    name = content.Substring(0, 20);
                }
                else
                {
                    name = content;
                }
            }
            else
            {
                name = title;
            }
            name = Tools.CorrectFileName(name);
            // The timestamp fallback is 14 characters long, so the 26-character cut below never
            // shortens it.
            if (string.IsNullOrEmpty(name))
            {
                name = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            if (name.Length > 26)
            {
                name = name.Substring(0, 26);
            }
            return name;
        }

        public string CreateCSVFileHeadData()
        {
            string csvHead = "Title,Date,Content";
            return csvHead;
        }

        /// <summary>
        /// Opens the document and emits the inline stylesheet. An empty pageTitle is replaced with
        /// "Unkown" and written back to the field, so the top bar from GenerateBodyHtml shows the
        /// same text; this is why it must run before GenerateBodyHtml.
        /// </summary>
        public List<string> GenerateHeadHtml()
        {
            List<string> result = new List<string>();
            result.Add("<!DOCTYPE html><html><head>");
            result.Add("<meta charset=\"utf-8\" />");

            if (string.IsNullOrEmpty(this.pageTitle))
            {
                this.pageTitle = "Unkown";
            }
            result.Add(string.Format("<title>{0}</title>", System.Net.WebUtility.HtmlEncode(pageTitle)));
            result.Add("<style type=\"text/css\">");
            result.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            result.Add("body{ background: #eee}");
            result.Add(".wrap{ width: 640px; margin: 0 auto;}");
            result.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            result.Add(".cont{ background: #fff; padding: 18px;min-height:500px;}");

            result.Add(".cont h1{ height: 32px; font-size:20px; color: #000;}");
            result.Add(".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}");
            result.Add(".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}");
            result.Add("</style></head>");
            return result;
        }

        /// <summary>
        /// Opens the body and the wrap and cont containers, then writes a heading row with the note
        /// name on the left and noteTime on the right. The name goes through CorrectFileName again
        /// and is stored back in noteName; a name over 26 characters shows as its first 26 plus
        /// "...", and an empty one shows "Note Title".
        /// </summary>
        public List<string> GenerateBodyHtml()
        {
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            List<string> result = new List<string>();
            result.Add("<body>");
            result.Add("<div class=\"wrap\">");
            result.Add(string.Format("<div class=\"top\">{0}</div>", System.Net.WebUtility.HtmlEncode(pageTitle)));
            result.Add("<div class=\"cont\">");
            string tempName = "";
            noteName = Tools.CorrectFileName(noteName);
            if (!string.IsNullOrEmpty(noteName))
            {
                if (noteName.Length > 26)
                {
                    tempName = noteName.Substring(0, 26) + "...";
                }
                else
                {
                    tempName = noteName;
                }
            }
            else
            {
                tempName = "Note Title";
            }
            result.Add(string.Format("<div style=\"height: 32px; border-bottom: 1px solid #e5e5e5;\">"));
            result.Add(string.Format("<h1 style=\"float: left;\">{0}</h1>", System.Net.WebUtility.HtmlEncode(tempName)));
             result.Add(string.Format("<span style=\"float: right; margin: 10px 0 0 0;\">{0}</span></div>", System.Net.WebUtility.HtmlEncode(noteTime)));

            return result;
        }

        /// <summary>
        /// Closes the cont and wrap divs opened by GenerateBodyHtml, then body and html;
        /// CreateHtmlMethod appends it last.
        /// </summary>
        public List<string> GenerateEndHtml()
        {
            return new List<string>() { "</div></div></body></html>" };
        }
    }
}
