/*
 * Turns the inherited childBookmarks list into a bookmarks report, either an HTML page or a CSV
 * file, which SingleTransfer saves into ExportFolder. CreateHtmlMethod builds the page as a list
 * of lines in a fixed order: GenerateHeadHtml, then GenerateBodyHtml, then one CreateDataContent
 * block per bookmark, then GenerateEndHtml, and saves it with a single call. Both creators report
 * progress for each item and check IsSkip and CheckSuspendThread between items. They record
 * skipped or failed titles in ResultDataManager, then clear childBookmarks and leave it null.
 * Text, vCard and PDF output are not offered and return false.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.Export.GenerateFile
{
    public class ExportBookmarksGenerateFile : GenerateRecoverBase
    {
        /// <summary>
        /// 创建html
        /// </summary>
        public override bool CreateHtmlMethod()
        {
            List<string> headList = new List<string>();
            List<string> contentList = new List<string>();
            SingleTransfer singleTransTool = SingleTransfer.GetInstance();

            // DataCount is set before GenerateBodyHtml runs because that header prints it as Total
            // Count; it is the size of the list, not the number of items written.
            DataCount = childBookmarks.Count;
            //生成头部
            headList.AddRange(GenerateHeadHtml());

            //生成内容head
            headList.AddRange(GenerateBodyHtml());

            //保存路径
            string saveFilePath = singleTransTool.CommonSaveFilePath(ExportFolder, "bookmarks", ".html", true);
            // An empty path stops the method before any progress is reported; the list is left
            // intact and false is returned, which is the only way this method returns false.
            if (string.IsNullOrEmpty(saveFilePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            // Bookmarks are written in list order; SuccessCount rises by one for each generated
            // block and is reported after every increment, e.g. three items give events 1, 2, 3.
            foreach (BookmarkItemModel pv in childBookmarks)
            {
                //跳过
                if (IsSkip)
                {
                    // The break leaves the loop at once; items not yet visited are recorded
                    // together with the rest in the skip branch below.
                    break;
                }

                // Blocks here while the transfer is paused, so a pause takes effect between
                // bookmarks and never inside one.
                CheckSuspendThread();
                OnTransferFileInfoEvent(pv.TitleName);
                //写入内容信息
                List<string> htmlConList = CreateDataContent(pv);
                if (htmlConList != null)
                {
                    SuccessCount += 1;
                    OnTransferResultEvent(SuccessCount);
                    contentList.AddRange(htmlConList);
                }
            }
            // A skip throws away everything gathered: no file is saved, the count returns to zero
            // and every bookmark, including those already processed, is recorded as skipped.
            if (IsSkip)
            {
                SuccessCount = 0;
                for (int i = 0; i < childBookmarks.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(childBookmarks[i].TitleName);
                }
            }
            else
            {
                // Content lines go after the head and body-head lines so the list items sit inside
                // the ul that GenerateBodyHtml leaves open.
                headList.AddRange(contentList);
                //生成尾部
                headList.AddRange(GenerateEndHtml());
                int iResult = singleTransTool.CommonSaveDataToFile(saveFilePath, headList);
                // Any failed save sets SuccessCount back to zero; a disk-space failure records all
                // titles as skipped under a dedicated resource key, and any other code records
                // them as failed.
                if (iResult != (int)CalrivioReturn.ErrorConstants.Sucess)
                {
                    SuccessCount = 0;
                    if (iResult == (int)CalrivioReturn.ErrorConstants.NoDiskSpace)
                    {
                        for (int i = 0; i < childBookmarks.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(childBookmarks[i].TitleName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else {
                        for (int i = 0; i < childBookmarks.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(childBookmarks[i].TitleName);
                        }
                    }

                }
            }
            // The working lists and childBookmarks are emptied and released once the report is
            // done, whatever the outcome.
            contentList.Clear();
            contentList = null;

            headList.Clear();
            headList = null;

            childBookmarks.Clear();
            childBookmarks = null;

            // True is returned even after a skip or a failed save, so the result is visible only
            // through SuccessCount and ResultDataManager.
            return true;
        }

        /// <summary>
        /// 创建Csv
        /// </summary>
        public override bool CreateCsvMethod()
        {
            SingleTransfer singleTransTool = SingleTransfer.GetInstance();
            // DataCount includes folder entries, although only entries that are not folders become
            // rows.
            DataCount = childBookmarks.Count;

            //写入数据
            string saveFilePath = singleTransTool.CommonSaveFilePath(ExportFolder, "bookmarks", ".csv", true);
            if (string.IsNullOrEmpty(saveFilePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> dataList = new List<string>();

            // This is the header row; each later row is Name then Url, each passed through
            // CovertSpecialChar before they are joined with a comma.
            dataList.Add("Title,Url");//添加表头部
            foreach (BookmarkItemModel pv in childBookmarks)
            {
                //跳过
                if (IsSkip)
                {
                    break;
                }

                CheckSuspendThread();
                // Folders produce no row, no progress event and no increase in SuccessCount, e.g.
                // five items with two folders end with SuccessCount 3.
                if (!pv.IsFolder)
                {
                    OnTransferFileInfoEvent(pv.TitleName);
                    //写入内容信息
                    List<string> HtmlConList = new List<string>() { string.Format("{0},{1}", CovertSpecialChar(pv.Name), CovertSpecialChar(pv.Url)) };
                    if (HtmlConList != null)
                    {
                        SuccessCount += 1;
                        OnTransferResultEvent(SuccessCount);
                        dataList.AddRange(HtmlConList);
                    }
                }
            }
            // Skip and save-failure handling match CreateHtmlMethod: the whole export is dropped
            // and every item, folders included, is recorded by TitleName.
            if (IsSkip)
            {
                SuccessCount = 0;
                for (int i = 0; i < childBookmarks.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(childBookmarks[i].TitleName);
                }
            }
            else
            {
                int iResult = singleTransTool.CommonSaveDataToFile(saveFilePath, dataList);
                if (iResult != (int)CalrivioReturn.ErrorConstants.Sucess)
                {
                    SuccessCount = 0;
                    if (iResult == (int)CalrivioReturn.ErrorConstants.NoDiskSpace)
                    {
                        for (int i = 0; i < childBookmarks.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(childBookmarks[i].TitleName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else {
                        for (int i = 0; i < childBookmarks.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(childBookmarks[i].TitleName);
                        }
                    }
                }
            }
            dataList.Clear();
            dataList = null;

            childBookmarks.Clear();
            childBookmarks = null;
            return true;
        }

        /// <summary>
        /// Generate HTML File Content Data
        /// </summary>
        public List<string> CreateDataContent(BookmarkItemModel model)
        {
            string bookmarkTitle = "";
            string bookmarkURL = "";
            var bookmark = model;
            // The page shows Name and Url, while TitleName is used only for progress events and
            // result records.
            bookmarkTitle = bookmark.Name;
            bookmarkURL = bookmark.Url;

            // Each bookmark becomes four lines: the li opening tag, a span whose tooltip is the
            // full encoded title and whose text is the title shortened by CharacterEllipsisText
            // with limit 90, an anchor, and the li closing tag.
            List<string> pHtml = new List<string>()
            {
                "<li>",
 string.Format("<span title=\"{0}\" >{1}</span>", WebUtility.HtmlEncode(bookmarkTitle), WebUtility.HtmlEncode(CharacterEllipsisText(bookmarkTitle, 90)))
            };
            // The href comes from BookmarkHref, so a URL with a scheme not on its list gets a dead
            // # link, while the text (shortened with limit 85) and the tooltip still show the
            // original URL encoded.
            var bkURL = BookmarkHref(bookmarkURL);
            pHtml.Add(string.Format("<a href=\"{0}\" target=\"_blank\" title=\"{1}\" >{2}</a>", bkURL, WebUtility.HtmlEncode(bookmarkURL), WebUtility.HtmlEncode(CharacterEllipsisText(bookmarkURL, 85))));
            pHtml.Add("</li>");
            return pHtml;
        }

        /// <summary>
        /// Returns the HTML-encoded URL only when the trimmed text parses as an absolute URI with
        /// scheme http, https, ftp, file or mailto; null, empty or relative input and any other
        /// scheme, e.g. javascript:, give #. The untrimmed input is what gets encoded.
        /// </summary>
        private static string BookmarkHref(string url)
        {
            Uri uri;
            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp
                    || uri.Scheme == Uri.UriSchemeFile || uri.Scheme == Uri.UriSchemeMailto))
            {
                return WebUtility.HtmlEncode(url);
            }
            return "#";
        }

        /// <summary>
        /// HTML Head
        /// </summary>
        public List<string> GenerateHeadHtml()
        {
            // Sets the pageTitle field from a language resource; GenerateBodyHtml reuses it for
            // the banner, so this must run first. The title is inserted without HTML encoding.
            pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_59"); //title name
            List<string> headList = new List<string>()
            {
                "<!DOCTYPE html><html>",
string.Format("<head><meta charset=\"utf-8\" /><title>{0}</title>",pageTitle),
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
            return headList;
        }

        /// <summary>
        /// HTML Body Head
        /// </summary>
        public List<string> GenerateBodyHtml()
        {

            // Local time when the page is built, written as year-month-day and 24-hour time.
            string addTitle = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The ul left open at the end receives the bookmark items and is closed by
            // GenerateEndHtml.
            List<string> bodyList = new List<string>(){

            "<body>",
            "<div class=\"wrap\">",
string.Format("<div class=\"top\">{0}</div>",pageTitle),
            "<div class=\"cont\">",
            "<div class=\"cont_block\">",
string.Format("<p class=\"date\">Create Time:{0}&nbsp;&nbsp;&nbsp;Total Count:{1}</p>",addTitle,DataCount),
        "<ul>"
            };
            return bodyList;
        }

        /// <summary>
        /// HTML 结尾
        /// </summary>
        public List<string> GenerateEndHtml()
        {
            List<string> bodyList = new List<string>(){
            "</ul>",
            "</div>",
            "</div>",
            "</div>",
            "</div>"
            };
            return bodyList;
        }

        /// <summary>
        /// Not offered for bookmarks: returns false without touching childBookmarks, as do the
        /// vCard and PDF creators below.
        /// </summary>
        public override bool CreateTextMethod()
        {
            return false;
        }

        public override bool CreateVcfMethod()
        {
            return false;
        }

        public override bool CreatePdfMethod()
        {
            return false;
        }
    }
}
