/*
 * Turns one note record into a single CSV row of title, modify date and HTML-stripped content, and
 * picks an export file name for it. The name comes from the title if present, else from the start
 * of the content, else the current time, and is then capped in length. The header and item name
 * are fixed strings whose column order matches the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using SqliteDAO.Utility;
using SqliteDAO.Model;
using ToolsHelper.Tool;
using DeviceRecoverDLL.Utility;
using System.Collections.Concurrent;

namespace DeviceRecoverDLL.RecoveryDevice.Notes
{
    class NoteCVSRecovery : DetailBaseRecovery, DeviceRecoverDLL.Interface.IRecoveryCSV
    {
        public NoteCVSRecovery()
        {

        }

        /// <summary>
        /// 获取CSV行数据
        /// </summary>
        /// <returns></returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // The cast throws InvalidCastException when the model is not a NoteModel.
            NoteModel note = (NoteModel)model;


            List<string> dataList = new List<string>();
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(note.Title))
                sb.Append(CovertSpecialChar(note.Title));
            // Both separators are appended whether or not a field is empty, so every row has three
            // columns; an empty note yields ",,".
            sb.Append(",");
            if (!string.IsNullOrEmpty(note.ModifyDateText))
                sb.Append(CovertSpecialChar(note.ModifyDateText));
            sb.Append(",");
            var noteText = SqliteDAO.Utility.FilterHTML.FilterHTMLText(note.Content);
            if (!string.IsNullOrEmpty(noteText))
                sb.Append(CovertSpecialChar(noteText));
            dataList.Add(sb.ToString());

            return dataList;
        }

        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override string GetFileName(DataBaseModel model)
        {
            string fileName = "";

            NoteModel note = (NoteModel)model;
            var title = note.Title;
            var content = note.Content;
            if (string.IsNullOrEmpty(title))
            {
                // This uses the raw Content, not the HTML-filtered text used for the row. For
                // example, 35 characters of content give its first 20 characters as the name.
                if (!string.IsNullOrEmpty(content) && content.Length > 20)
                {
                    fileName = content.Substring(0, 20);
                }
                else
                {
                    fileName = content;
                }
            }
            else
            {
                fileName = title;
            }
            // With an empty title and null content, fileName is null here, so CorrectFileName must
            // handle null as well.
            fileName = fileName.CorrectFileName();
            if (string.IsNullOrEmpty(fileName))
                fileName = DateTime.Now.ToString("yyyyMMddHHmmss");

            // The 26-character cap applies after correction. The 14-character timestamp fallback
            // is never trimmed.
            if (fileName.Length > 26)
            {
                fileName = fileName.Substring(0, 26);
            }
            return fileName;
        }

        /// <summary>
        /// 设置表头，
        /// </summary>
        /// <returns></returns>
        public string CreateCSVFileHeadData()
        {
            return "Title,Date,Content";
        }

        /// <summary>
        /// 备忘录 。
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            return "Note";
        }

    }
}
