/*
 * Turns bookmark or Safari history records into CSV lines for export. A flag set at construction
 * chooses which record type CreateDataContent reads and which name GetRecoveryItemName returns.
 * The header and every data row share one two-column layout, with the title first and the URL
 * second. GetFileName adds nothing, so the export consists of one header line from
 * CreateCSVFileHeadData followed by one row per record.
 */
using System.Collections.Generic;
using DeviceRecoverDLL.Interface;
using SqliteDAO.Model;
using System.Text;

namespace DeviceRecoverDLL.RecoveryDevice.Bookmarks
{
    // CSV格式收藏夹的生成类
    internal class BookmarkCSVRecovery : DetailBaseRecovery, IRecoveryCSV
    {
        /// <summary>
        /// True reads records as BookmarkModel and names the export "Bookmark"; false reads
        /// SafariHistoryModel and names it "SafariHistory". The parameterless constructor leaves it
        /// true.
        /// </summary>
        bool _isBookmark;

        public BookmarkCSVRecovery()
            : base()
        {
            this._isBookmark = true;
        }

        public BookmarkCSVRecovery(bool isBookmark) 
             : this()
        {
            this._isBookmark = isBookmark;
        }
        
        public string CreateCSVFileHeadData()
        {
            string CsvHeadStr = "";
            // Every culture branch, including the default, gives the same "Title,Url" header, so
            // the result does not depend on Culture.
            switch (base.Culture)
            {
                case "en-US":
                    CsvHeadStr = "Title,Url";
                    break;
                case "de-DE":
                    CsvHeadStr = "Title,Url";
                    break;
                case "ja-JP":
                    CsvHeadStr = "Title,Url";
                    break;
                case "fr-FR":
                    CsvHeadStr = "Title,Url";
                    break;
                case "es-MX":
                    CsvHeadStr = "Title,Url";
                    break;
                default:
                    CsvHeadStr = "Title,Url";
                    break;
            }

            return CsvHeadStr;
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
            // SafariHistoryModel. A mismatch makes the as-cast yield null, and the property read
            // then throws. For history records the URL column takes RedirectDistinationUrl.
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

            List<string> list = new List<string>();
            StringBuilder sb = new StringBuilder();
            // A null or empty field is replaced by the "Unknown Title" or "Unknown Url"
            // placeholder rather than left blank. Non-empty values pass through the base class's
            // CovertSpecialChar first. Example: a bookmark with an empty title and a URL gives
            // "Unknown Title," followed by the converted URL.
            if (!string.IsNullOrEmpty(Title))
                sb.Append(this.CovertSpecialChar(Title));
            else
                sb.Append("Unknown Title");
            sb.Append(",");
            if (!string.IsNullOrEmpty(Url))
                sb.Append(this.CovertSpecialChar(Url));
            else
                sb.Append("Unknown Url");
            list.Add(sb.ToString());
            return list;
        }

        /// <summary>
        /// 获取恢复文件的名字
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            string FileName = "";            
            // As with the header, every culture branch gives the same name; only _isBookmark
            // changes it.
            switch (base.Culture)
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
    }
}
