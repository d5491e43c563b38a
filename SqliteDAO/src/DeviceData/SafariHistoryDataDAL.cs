/*
 * Reads Safari browsing history from the backup's history database into SafariHistoryModel lists,
 * using one query for live items and one for deleted ones. Both query methods pass SQL and a
 * per-row callback to QueryRows from BackupDataDAL and return its result; the callback turns each
 * reader row into a model. QueryDataBaseData fills SafariHistoryList and raises
 * AnalysisProgressEvent for each item, while QueryDataBaseDelData fills SafariHistoryDelItemList
 * and raises no events. Each list is created on first use and never cleared, so calling a method
 * twice appends every row again.
 */
using System;
using System.Collections.Generic;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Safari history of a backup (HomeDomain Library/Safari/History.db): history_items with their
    /// last visit; deleted entries come from history_tombstones.
    /// </summary>
    public class SafariHistoryDataDAL : BackupDataDAL
    {
        /// <summary>
        /// Raised once per live history item, after it has been added to SafariHistoryList; deleted
        /// items never raise it.
        /// </summary>
        public delegate void AnalysisProgressHanlder(SafariHistoryModel safariHistoryItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public List<SafariHistoryModel> SafariHistoryList { get; set; }

        public List<SafariHistoryModel> SafariHistoryDelItemList { get; set; }

        public List<SafariHistoryModel> AddSafariHistoryItem { get; set; }

        public SafariHistoryDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public SafariHistoryDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.SafariHistory; } }

        protected override string GetDBKeyName(Version version, string backupPath)
        {
            // The same key name is returned whatever version or backupPath is given.
            return "1a0e7afc19d307da602ccdcece51af33afe92c53";
        }

        protected override Dictionary<string, string> TransferTables
        {
            // A new dictionary is built on each read, pairing the history_items table with its url
            // column for the base class.
            get { return new Dictionary<string, string>() { { "history_items", "url" } }; }
        }

        /// <summary>
        /// 查询Safari历史记录
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Safari History Datas----------");
            if (SafariHistoryList == null)
            {
                SafariHistoryList = new List<SafariHistoryModel>();
            }
            // The correlated subquery picks, for each item, the id of its visit with the greatest
            // visit_time, so each item yields one row joined with its latest visit. LEFT JOIN
            // keeps items that have no visit, and rows come newest first. For example, visits at
            // 100 and 250 for one item give the row of the visit at 250.
            return QueryRows("history_items", "SELECT i.id,i.url,i.domain_expansion,i.visit_count,i.daily_visit_counts,v.title,v.visit_time,v.redirect_source,v.redirect_destination " +
                "FROM history_items i LEFT JOIN history_visits v ON v.id=(SELECT id FROM history_visits WHERE history_item=i.id ORDER BY visit_time DESC LIMIT 1) ORDER BY v.visit_time DESC", reader =>
            {
                SafariHistoryModel model = new SafariHistoryModel();
                model.RowId = (int)GetLong(reader, "id");
                // The item's url goes into RedirectDistinationUrl; the redirect columns are kept
                // only as ids.
                model.RedirectDistinationUrl = GetString(reader, "url");
                model.DomainExpansion = GetString(reader, "domain_expansion");
                model.VisitCount = (int)GetLong(reader, "visit_count");
                model.DailiyVisitCount = reader["daily_visit_counts"] as byte[];
                string title = GetString(reader, "title");
                // An empty or missing title falls back to the url, so the title is non-empty
                // whenever the url is.
                model.Title = string.IsNullOrEmpty(title) ? model.RedirectDistinationUrl : title;
                model.LastVisitDate = GetDouble(reader, "visit_time");
                model.RedirectSourceId = (int)GetLong(reader, "redirect_source");
                model.RedirectDestinationId = (int)GetLong(reader, "redirect_destination");
                // DataGuid is the url, so rows with equal urls share one DataGuid.
                model.DataGuid = model.RedirectDistinationUrl;
                SafariHistoryList.Add(model);
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(model);
                }
            });
        }

        /// <summary>
        /// 查询已删除历史记录: the tombstones Safari keeps of cleared entries.
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            if (SafariHistoryDelItemList == null)
            {
                SafariHistoryDelItemList = new List<SafariHistoryModel>();
            }
            return QueryRows("history_tombstones", "SELECT id,url,end_time FROM history_tombstones", reader =>
            {
                SafariHistoryModel model = new SafariHistoryModel();
                // Tombstones carry no title or visit data, so the url is used as the title and
                // end_time as the last visit date.
                model.IsDeleteData = true;
                model.RowId = (int)GetLong(reader, "id");
                model.RedirectDistinationUrl = GetString(reader, "url");
                model.Title = model.RedirectDistinationUrl;
                model.LastVisitDate = GetDouble(reader, "end_time");
                model.DataGuid = model.RedirectDistinationUrl;
                SafariHistoryDelItemList.Add(model);
            });
        }
    }
}
