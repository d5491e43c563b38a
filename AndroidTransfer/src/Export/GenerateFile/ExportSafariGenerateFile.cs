/*
 * Exports the browsing history entries in childSafari to one file: an HTML page that lists each
 * entry's title and link, or a CSV file with Title,Url rows. Both exports work through the entries
 * in order and check for skip and suspend between entries. Each writes everything in one
 * CommonSaveDataToFile call, so a skip or save error is recorded against every entry. The HTML
 * page joins head, body opening, one item per entry and closing parts, and GenerateHeadHtml passes
 * pageTitle on to GenerateBodyHtml. Either method clears childSafari and sets it to null when it
 * finishes.
 */
using System.Collections.Generic;
using System.Linq;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using ToolsHelper.SysLog;
using ToolsHelper.ResultData;

namespace AndroidTransfer.Export.GenerateFile
{
    public class ExportSafariGenerateFile : GenerateRecoverBase
    {
        /// <summary>
        /// Returns false only when no save path is available; any other outcome returns true and is
        /// reported through ResultDataManager.
        /// </summary>
        public override bool CreateHtmlMethod()
        {
            List<string> pageHeadHtmlList = new List<string>();
            List<string> bodyHtmlList = new List<string>();
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            // DataCount must be set before GenerateBodyHtml, which prints it as the total count in
            // the page header.
            this.DataCount = childSafari.Count;
            pageHeadHtmlList.AddRange(GenerateHeadHtml());
            pageHeadHtmlList.AddRange(GenerateBodyHtml());
            // The path is requested after the header lines are built; if it is empty, those lines
            // are discarded.
            string path = singleTransfer.CommonSaveFilePath(ExportFolder, "safarihistory", ".html", true);
            if (string.IsNullOrEmpty(path))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            foreach (var item in childSafari)
            {
                if (this.IsSkip)
                {
                    break;
                }
                this.CheckSuspendThread();
                OnTransferFileInfoEvent(item.Title);
                List<string> list = CreateDataContent(item);

                // CreateDataContent always returns a list, so every processed entry is counted.
                if (list != null)
                {
                    this.SuccessCount++;
                    OnTransferResultEvent(this.SuccessCount);
                    bodyHtmlList.AddRange(list);
                }
            }
            // On skip nothing is written: SuccessCount returns to 0 and every entry, processed or
            // not, is recorded as skipped.
            if (this.IsSkip)
            {
                this.SuccessCount = 0;
                for (int i = 0; i < childSafari.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(childSafari[i].Title);
                }
            }
            else
            {
                // The final order is head, body opening, one li block per entry, then the closing
                // tags.
                pageHeadHtmlList.AddRange(bodyHtmlList);
                pageHeadHtmlList.AddRange(GenerateEndHtml());
                int customerROWID = singleTransfer.CommonSaveDataToFile(path, pageHeadHtmlList);
                if (customerROWID != (int)EC_AT.NO_ERROR)
                {
                    this.SuccessCount = 0;
                    // Example: with 200 entries and a no-disk-space code, all 200 titles are
                    // recorded as skipped with the Ex_Op_NoDiskSpaceSkip_ToPCiTunes reason key;
                    // any other error records all 200 as failed.
                    if (customerROWID == (int)EC_AT.EC_ATOP_NO_DISKSPACE)
                    {
                        for (int i = 0; i < childSafari.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(childSafari[i].Title, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else
                    {
                        for (int i = 0; i < childSafari.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(childSafari[i].Title);
                        }
                    }
                }
            }
            bodyHtmlList.Clear();
            bodyHtmlList = null;
            pageHeadHtmlList.Clear();
            pageHeadHtmlList = null;
            childSafari.Clear();
            childSafari = null;
            return true;
        }

        /// <summary>
        /// Same single-file flow as CreateHtmlMethod, with a Title,Url header and one row per
        /// entry, each field passed through CovertSpecialChar.
        /// </summary>
        public override bool CreateCsvMethod()
        {
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            this.DataCount = childSafari.Count;
            string path = singleTransfer.CommonSaveFilePath(ExportFolder, "safarihistory", ".csv", true);
            if (string.IsNullOrEmpty(path))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            List<string> dataLst = new List<string>();
            dataLst.Add("Title,Url");
            foreach (var item in childSafari)
            {
                if (this.IsSkip)
                {
                    break;
                }
                this.CheckSuspendThread();
                OnTransferFileInfoEvent(item.Title);
                List<string> list = new List<string>() { CovertSpecialChar(item.Title) + "," + CovertSpecialChar(item.Url) };
                if (list != null)
                {
                    this.SuccessCount++;
                    OnTransferResultEvent(this.SuccessCount);
                    dataLst.AddRange(list);
                }
            }
            if (this.IsSkip)
            {
                this.SuccessCount = 0;
                for (int i = 0; i < childSafari.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(childSafari[i].Title);
                }
            }
            else
            {
                int customerROWID = singleTransfer.CommonSaveDataToFile(path, dataLst);
                if (customerROWID != (int)EC_AT.NO_ERROR)
                {
                    this.SuccessCount = 0;
                    if (customerROWID == (int)EC_AT.EC_ATOP_NO_DISKSPACE)
                    {
                        for (int i = 0; i < childSafari.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(childSafari[i].Title, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else
                    {
                        for (int i = 0; i < childSafari.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(childSafari[i].Title);
                        }
                    }
                }
            }
            dataLst.Clear();
            dataLst = null;
            childSafari.Clear();
            childSafari = null;
            return true;
        }

        /// <summary>
        /// Builds one li block: the title is shown through CharacterEllipsisText with a limit of 90
        /// and kept whole as a tooltip, then comes a link whose text uses a limit of 85 and whose
        /// tooltip holds the full URL. Every value is HTML-encoded, and the href comes from
        /// GetLinkTarget, so the link target can differ from the URL shown.
        /// </summary>
        public List<string> CreateDataContent(SafariHistoryItemModel model)
        {
            string title = "";
            string url = "";
            SafariHistoryItemModel safariModel = model;
            title = safariModel.Title;
            url = safariModel.Url;
            List<string> bodyHtmlList = new List<string>();
            bodyHtmlList.Add("<li>");
            bodyHtmlList.Add(string.Format("<span title=\"{0}\" >{1}</span>", System.Net.WebUtility.HtmlEncode(title), System.Net.WebUtility.HtmlEncode(CharacterEllipsisText(title, 90))));
            string tempUrl = GetLinkTarget(url);
            bodyHtmlList.Add(string.Format("<a href=\"{0}\" target=\"_blank\" title=\"{1}\" >{2}</a>", System.Net.WebUtility.HtmlEncode(tempUrl), System.Net.WebUtility.HtmlEncode(url), System.Net.WebUtility.HtmlEncode(CharacterEllipsisText(url, 85))));
            bodyHtmlList.Add("</li>");
            return bodyHtmlList;
        }

        /// <summary>
        /// Returns the URL unchanged only when it parses as an absolute URI with an http, https or
        /// ftp scheme. Anything else, including empty input, a host name with no scheme or a file
        /// URI, becomes "#", so the link stays on the page.
        /// </summary>
        private static string GetLinkTarget(string url)
        {
            System.Uri uri;
            if (!string.IsNullOrEmpty(url)
                && System.Uri.TryCreate(url, System.UriKind.Absolute, out uri)
                && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps || uri.Scheme == System.Uri.UriSchemeFtp))
            {
                return url;
            }
            return "#";
        }

        /// <summary>
        /// Sets pageTitle from the MenuItem_id_37 resource, and GenerateBodyHtml reuses that field,
        /// so this must be called first.
        /// </summary>
        public List<string> GenerateHeadHtml()
        {
            pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_37");
            return new List<string>()
    {
        "<!DOCTYPE html><html>",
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
        }


        /// <summary>
        /// Writes the top bar with pageTitle, then a line with the current local time and
        /// DataCount, which is the number of entries given rather than the number written.
        /// </summary>
        public List<string> GenerateBodyHtml()
        {
            return new List<string>()
    {
        "<body>",
        "<div class=\"wrap\">",
        string.Format("<div class=\"top\">{0}</div>", pageTitle),
        "<div class=\"cont\">",
        "<div class=\"cont_block\">",
        string.Format("<p class=\"date\">Create Time:{0}&nbsp;&nbsp;&nbsp;Total Count:{1}</p>",System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),DataCount),
        "<ul>"
    };
        }

        /// <summary>
        /// Closes the list and the container divs, and is appended after the last entry.
        /// </summary>
        public List<string> GenerateEndHtml()
        {
            return new List<string>()
    {
        "</ul>",
        "</div>",
        "</div>",
        "</div>",
        "</div>"
    };
        }
    }
}
