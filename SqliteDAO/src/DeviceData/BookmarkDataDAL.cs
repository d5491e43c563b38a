/*
 * Reads the Safari bookmark table of a backup into one flat list of BookmarkModel and then links
 * each folder to its children. QueryDataBaseData first appends every non-deleted row, sorted by
 * parent and then order_index. It then gives each folder the items of that same list whose Parent
 * is the folder's RowId. Only after that does it raise AnalysisProgressEvent once per item, so
 * handlers see folders whose Children are already filled. The overrides supply the database type,
 * a fixed key name and the table-to-column map that the base class works from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Safari bookmarks of a backup (HomeDomain Library/Safari/Bookmarks.db, table bookmarks): a
    /// tree of folders (type 1) and links (type 0).
    /// </summary>
    public class BookmarkDataDAL : BackupDataDAL
    {
        /// <summary>
        /// Raised once per item only after the whole list is read and linked, never while rows are
        /// still being read.
        /// </summary>
        public delegate void AnalysisProgressHanlder(BookmarkModel bookmarkItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        /// <summary>
        /// Every bookmark and folder, each folder holding its children
        /// </summary>
        public List<BookmarkModel> BookmarkItemList { get; set; }

        public BookmarkDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public BookmarkDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.Bookmark; } }

        /// <summary>
        /// Returns one fixed key name, whatever the version or backup path.
        /// </summary>
        protected override string GetDBKeyName(Version version, string backupPath)
        {
            return "d1f062e2da26192a6625d968274bfda8d07821e4";
        }

        protected override Dictionary<string, string> TransferTables
        {
            // A new dictionary on every get, pairing the bookmarks table with its external_uuid
            // column.
            get { return new Dictionary<string, string>() { { "bookmarks", "external_uuid" } }; }
        }

        /// <summary>
        /// 查询书签
        /// </summary>
        public bool QueryDataBaseData()
        {
            // An existing list is reused and not cleared, so a second call appends the rows again
            // after the first set.
            if (BookmarkItemList == null)
            {
                BookmarkItemList = new List<BookmarkModel>();
            }
            // Sorting by parent then order_index means each folder's Children, filtered from this
            // list, keep their order_index order; result is kept and returned after the linking
            // below.
            bool result = QueryRows("bookmarks", "SELECT id,type,title,url,parent,order_index,external_uuid FROM bookmarks WHERE deleted=0 ORDER BY parent,order_index", reader =>
            {
                BookmarkModel model = new BookmarkModel();
                model.RowId = (int)GetLong(reader, "id");
                model.Type = (int)GetLong(reader, "type");
                // Only type 1 counts as a folder; every other type is treated as a link.
                model.IsFolder = model.Type == 1;
                model.Title = GetString(reader, "title");
                model.Url = GetString(reader, "url");
                model.Parent = (int)GetLong(reader, "parent");
                model.Position = (int)GetLong(reader, "order_index");
                model.DataGuid = GetString(reader, "external_uuid");
                BookmarkItemList.Add(model);
            });
            foreach (BookmarkModel folder in BookmarkItemList.Where(b => b.IsFolder))
            {
                // Each folder scans the whole list, so the work grows with folders times items.
                // Children holds links and subfolders alike, and a folder with no children gets an
                // empty list and a count of 0. Items whose parent matches no folder are in no
                // Children but stay in the flat list.
                folder.Children = BookmarkItemList.Where(b => b.Parent == folder.RowId).ToList();
                folder.ChildrenCount = folder.Children.Count;
            }
            // The event is raised for links and folders alike, in the list's parent/order_index
            // order.
            foreach (BookmarkModel model in BookmarkItemList)
            {
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(model);
                }
            }
            return result;
        }
    }
}
