using System.Net;
using System.Text.RegularExpressions;

namespace SqliteDAO.Utility
{
    /// <summary>
    /// Turns the HTML body of a note into plain text.
    /// </summary>
    public class FilterHTML
    {
        /// <summary>
        /// Drops scripts, styles and tags, ends a line at each break, paragraph or block end, and
        /// decodes entities. Null gives "".
        /// </summary>
        public static string FilterHTMLText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }
            string text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>|</li>|</h[1-6]>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
