/*
 * Builds an HTML page of call records for one contact. It is assembled in order from the head
 * lines with the page styles, a body opening with the contact as banner plus creation time and
 * DataCount, a table of rows from CreateCallContentHtml, and the closing tags. Every record value
 * is HTML-encoded before it goes into the markup, and GenerateEndHtml closes the two divs that
 * GenerateBodyHtml opens.
 */
using System;
using System.Collections.Generic;
using System.Net;
using SqliteDAO.Model;

namespace DeviceRecoverDLL.RecoveryDevice.CallHistory
{
    /// <summary>
    /// HTML formatter for call records: one page per contact, its calls in one table.
    /// </summary>
    class CallHistoryHTMLRecovery : DetailBaseRecovery
    {
        public string GetRecoveryItemName()
        {
            return "CallHistory";
        }

        public List<string> GenerateHeadHtml()
        {
            return new List<string>()
            {
                @"<!DOCTYPE html><html>",
                string.Format("<head><meta charset=\"utf-8\" /><title>{0}</title>", GetRecoveryItemName()),
                "<style type=\"text/css\">",
                "*{margin: 0;padding: 0; font:normal 12px \"Lucida Sans Unicode\", \"Lucida Grande\", \"Arial\";color:#333;}",
                "body{ background: #eee}",
                ".wrap{ width: 700px; margin: 0 auto;}",
                ".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}",
                ".cont{ background: #fff; padding:10px 18px;}",
                ".date{ height: 32px; color: #3dc79c; line-height: 32px; background: #f6f6f6;}",
                "table{ width: 100%; border-collapse: collapse;}",
                "th,td{ border-bottom: 1px solid #f4f4f4; padding: 8px 4px; text-align: left;}",
                "</style></head>"
            };
        }

        /// <summary>
        /// The page banner shows the contact name.
        /// </summary>
        public List<string> GenerateBodyHtml(string name)
        {
            // The creation time is the local clock at the moment of the call, and the header shows
            // whatever DataCount holds, so it must be set first.
            return new List<string>()
            {
                "<body>",
                "<div class=\"wrap\">",
                string.Format("<div class=\"top\">{0}</div>", WebUtility.HtmlEncode(name)),
                "<div class=\"cont\">",
                string.Format("<p class=\"date\">Create Time:{0}&nbsp;&nbsp;&nbsp;Total Count:{1}</p>",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DataCount)
            };
        }

        /// <summary>
        /// One table row: number, type, call time, duration.
        /// </summary>
        public string CreateCallContentHtml(CallHistoryModel model)
        {
            // CallingType is written as its enum name.
            return string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                WebUtility.HtmlEncode(model.Address),
                WebUtility.HtmlEncode(model.CallingType.ToString()),
                WebUtility.HtmlEncode(model.DateText),
                WebUtility.HtmlEncode(model.DurationText));
        }

        public List<string> GenerateHtmlTable(List<string> contentHtmlList)
        {
            // The four header columns match the four cells of each row from CreateCallContentHtml,
            // so both must change together.
            List<string> table = new List<string>() { "<table>", "<tr><th>Number</th><th>Type</th><th>Call Time</th><th>Duration</th></tr>" };
            table.AddRange(contentHtmlList);
            table.Add("</table>");
            return table;
        }

        public List<string> GenerateEndHtml()
        {
            return new List<string>() { "</div>", "</div>", "</body></html>" };
        }

        public override string GetFileName(DataBaseModel model)
        {
            CallHistoryModel dataModel = model as CallHistoryModel;
            // Expects a CallHistoryModel; the file is named after the contact name, or the number
            // when the name is empty, after CorrectFileName adjusts it.
            return ToolsHelper.Tool.Tools.CorrectFileName(string.IsNullOrEmpty(dataModel.Name) ? dataModel.Address : dataModel.Name);
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // Each record yields one table row, which GenerateHtmlTable later wraps.
            return new List<string>() { CreateCallContentHtml(model as CallHistoryModel) };
        }
    }
}
