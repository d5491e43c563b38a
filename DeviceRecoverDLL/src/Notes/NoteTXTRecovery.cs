namespace DeviceRecoverDLL.RecoveryDevice.Notes
{
    using global::System;
    using global::System.Collections.Generic;
    using SqliteDAO.Model;
    using DeviceRecoverDLL.Interface;
    using ToolsHelper.Tool;

    /// <summary>
    ///Notes Export to txt
    /// </summary>
    internal class NoteTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        /// <summary>
        /// Create the notes txt content
        /// </summary>
        /// <param name="model">note data</param>
        /// <returns>txt content</returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // The model must be a NoteModel; any other type throws InvalidCastException here.
            NoteModel data = (NoteModel)model;
            var contentList = new List<string>();
            // Output order is item name, separator line, column header, one tab-separated data
            // row, then a lone carriage return.
            var titleList = this.CreateTxtFileHeadData();
            contentList.Add(this.GetRecoveryItemName());
            contentList.AddRange(titleList);

            string content = data.Content;

            // Title and content are tab-joined without escaping, so a tab or newline inside a note
            // shifts or splits the row.
            contentList.Add(this.ConvertContent(data.Title) + "\t" + data.ModifyDateText + "\t" + this.ConvertContent(content));
            contentList.Add("\r");

            return ((List<string>)contentList);
        }

        /// <summary>
        /// Get Name to create file
        /// </summary>
        /// <param name="model"></param>
        /// <returns>string file name</returns>
        public override string GetFileName(DataBaseModel model)
        {
            string name = string.Empty;
            NoteModel data = (NoteModel)model;
            string title = data.Title;
            string itemContent = data.Content;
            if (string.IsNullOrEmpty(title))
            {
                // With no title the first 20 characters of the content are used, e.g. a
                // 50-character note gives a 20-character name.
                if (!string.IsNullOrEmpty(itemContent) && itemContent.Length > 20)
                {
                    name = itemContent.Substring(0, 20);
                }
                else
                {
                    // Content of 20 characters or fewer, or null, is used whole; null is handled
                    // by the empty check after cleaning.
                    name = itemContent;
                }
            }
            else
            {
                name = title;
            }

            // Cleaning can strip every character, so the empty check follows it rather than
            // preceding it.
            name = ToolsHelper.Tool.Tools.CorrectFileName(name);
            if (string.IsNullOrEmpty(name))
            {
                // A timestamp name such as "20240101123045" is 14 characters, well under the 26
                // cap; two untitled empty notes in the same second get the same name.
                name = DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            // Titles are capped at 26 characters, e.g. a 40-character title keeps only its first
            // 26.
            if (name.Length > 26)
            {
                name = name.Substring(0, 26);
            }

            return name;
        }

        /// <summary>
        /// Create txt head data
        /// </summary>
        /// <returns>head data</returns>
        public List<string> CreateTxtFileHeadData()
        {
            var list = new List<string>() {
                "-------------------------------------------------------------------------------------------------------------------",
                "Title" + "\t" + "Date" + "\t" + "Content"};
            return list;
        }

        /// <summary>
        /// If content is none, export its to null
        /// </summary>
        /// <param name="content">content data</param>
        /// <returns>content data</returns>
        private string ConvertContent(string content)
        {
            // Null and empty both print the literal word "Null" so the column never collapses to
            // nothing.
            if (string.IsNullOrEmpty(content))
            {
                return "Null";
            }

            return content;
        }

        /// <summary>
        ///  RecoveryItem name
        /// </summary>
        /// <returns> recovery item name </returns>
        public string GetRecoveryItemName()
        {
            return "Notes";
        }
    }
}
