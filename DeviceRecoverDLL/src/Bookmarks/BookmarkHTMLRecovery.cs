/*
 * Builds an HTML page that lists bookmark or Safari history records as links. The caller takes
 * lines from GenerateHeadHtml, then GenerateBodyHtml, then CreateDataContent once per record, then
 * GenerateEndHtml. The head call stores the page title that the body banner reuses, and the body
 * shows the creation time and the base class's DataCount. Each record becomes one list item: its
 * link text is the title cut to 85 characters, its href is "#" for empty or javascript: URLs, and
 * all three values are HTML-encoded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using DeviceRecoverDLL.Interface;
using SqliteDAO.Model;

namespace DeviceRecoverDLL.RecoveryDevice.Bookmarks
{
    // 生成HTML格式的收藏夹
    internal class BookmarkHTMLRecovery : DetailBaseRecovery, IRecoveryHTML
    {
        /// <summary>
        /// True reads records as BookmarkModel and titles the page "Bookmark"; false reads
        /// SafariHistoryModel and titles it "SafariHistory". The parameterless constructor sets it
        /// to true.
        /// </summary>
        bool _isBookmark;
        /// <summary>
        /// Set by GenerateHeadHtml and read by GenerateBodyHtml; it stays empty if the body lines
        /// are built before the head lines.
        /// </summary>
        private string pageTitle = "";
        public BookmarkHTMLRecovery()
            : base()
        {
            this._isBookmark = true;
        }

        public BookmarkHTMLRecovery(bool isBookmark)
            : this()
        {
            this._isBookmark = isBookmark;
        }

        public List<string> GenerateHeadHtml()
        {
            // Storing the name here is what lets the body banner show the same title as the head's
            // title element.
            this.pageTitle = GetRecoveryItemName();
            var headLinesHtml = new List<string>()
            {
                @"<!DOCTYPE html><html>",
                string.Format("<head><meta charset=\"utf-8\" /><title>{0}</title>", pageTitle),
                "<style type=\"text/css\">",
                "*{margin: 0;padding: 0; font:normal 12px \"Lucida Sans Unicode\", \"Lucida Grande\", \"Arial\";color:#333;}",
                "body{ background: #eee}",
                ".wrap{ width: 700px; margin: 0 auto;}",
                ".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}",
                ".cont{ background: #fff;}",
                ".cont_block{padding:10px  0;}",
                ".date{width: 640px; height: 32px; color: #3dc79c; font-size: 12px; font-weight: 12px; line-height: 32px; background: #f6f6f6; padding: 0 18px;}",
                ".cont_block ul{ padding:  0 18px; list-style: none;}",              
                ".cont_block  li{ border-bottom: 1px solid #f4f4f4; padding: 10px 0;}",
                ".cont_block  li span{ display: block;   color: #000;}",
                ".cont_block  li a{color: #a3a3a3; text-decoration: none;}",
                ".cont_block  li a:hover{ color: #3dc79c;}",
                "</style></head>"
            };

            return headLinesHtml;
        }
        public List<string> GenerateBodyHtml()
        {
            // Total Count shows DataCount, which the caller sets beforehand. The timestamp is the
            // local time at which these lines are built.
            var bodyLinesHtml = new List<string>()
            {
                "<body>",
                "<div class=\"wrap\">",
                string.Format("<div class=\"top\">{0}</div>",pageTitle),
                "<div class=\"cont\">",
                "<div class=\"cont_block\">",
                 string.Format("<p class=\"date\">Create Time:{0}&nbsp;&nbsp;&nbsp;Total Count:{1}</p>",
                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), //快速获取系统时间
                            DataCount),
                "<ul>"
            };

            return bodyLinesHtml;
        }

        public List<string> GenerateEndHtml()
        {
            // Closes the list opened by GenerateBodyHtml and the div containers around it.
            var endLinesHtml = new List<string>()
            {
                "</ul>",
                "</div>",
                "</div>",
                "</div>",
                "</div>"
            };

            return endLinesHtml;
        }

        public override string GetFileName(DataBaseModel model)
        {
            return "";
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            string Title = "";
            string Url = "";

            // The model must match the flag: a BookmarkModel when the flag is true, otherwise a
            // SafariHistoryModel. A mismatch makes the as-cast yield null and the property read
            // throw. History records link to RedirectDistinationUrl.
            if (this._isBookmark)
            {
                BookmarkModel bookmark = model as BookmarkModel;
                Title = bookmark.Title;
                Url = bookmark.Url;
            }
            else
            {
                SafariHistoryModel bookmark = model as SafariHistoryModel;
                Title = bookmark.Title;
                Url = bookmark.RedirectDistinationUrl;
            }

            var htmlData = new List<string>();
            htmlData.Add("<li>");
            // Empty URLs, and URLs that start with "javascript:" once control and space characters
            // are removed, get "#" as href. The full URL is still shown, encoded, in the title
            // tooltip.
            string hrefLink = string.IsNullOrEmpty(Url) || IsScriptUrl(Url) ? "#" : Url;
            // Encoding all three values keeps quotes and angle brackets in titles or URLs from
            // breaking the markup. Example: a 100-character title is shown as its first 85
            // characters plus "...".
            htmlData.Add(string.Format("<a href=\"{0}\" target=\"_blank\" title=\"{1}\" >{2}</a>",
                                    WebUtility.HtmlEncode(hrefLink),
                                    WebUtility.HtmlEncode(Url),
                                    WebUtility.HtmlEncode(this.CharacterEllipsisText(Title, 85))));
            htmlData.Add("</li>");
            return htmlData;
        }

        /// <summary>
        /// 获取恢复文件的名字
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            string FileName = "";
            // Every culture branch gives the same name, so only _isBookmark decides it.
            switch (this.Culture)
            {
                case "en-US":
                    FileName = this._isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "de-DE":
                    FileName = this._isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "ja-JP":
                    FileName = this._isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "fr-FR":
                    FileName = this._isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "es-MX":
                    FileName = this._isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                default:
                    FileName = this._isBookmark ? "Bookmark" : "SafariHistory";
                    break;
            }
            return FileName;
        }

        private static bool IsScriptUrl(string url)
        {
            // Drops every character at or below the space, such as tabs, newlines and spaces,
            // before the case-insensitive prefix check. So " JavaScript:" and "java script:" both
            // match.
            StringBuilder sb = new StringBuilder();
            foreach (char c in url)
            {
                if (c > ' ')
                    sb.Append(c);
            }
            return sb.ToString().StartsWith("javascript:", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 裁剪文本到一定的长度
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        protected string CharacterEllipsisText(string text, int length)
        {
            // Null, or text of at most length characters, is returned unchanged. Longer text keeps
            // its first length characters and gains "...", so the result can be length + 3
            // characters long.
            if (text != null && text.Length > length)
            {
                return text.Substring(0, length) + "...";
            }
            else
            {
                return text;
            }
        }
    }
}
