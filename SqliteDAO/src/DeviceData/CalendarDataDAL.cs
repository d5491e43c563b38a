/*
 * Reads and writes the calendar items of a backup's calendar database. QueryCalendarItems selects
 * CalendarItem rows of EntityType, joined to their Calendar and Location, converts their
 * timestamps into dates and texts, appends each model and raises AnalysisProgressEvent per row.
 * QueryDataBaseData uses it only for items whose calendar still exists. InsertRecovertDeletedData
 * writes a list into the database at dbPath inside one transaction and places every item in a
 * single calendar chosen from that database. EntityType is virtual, so a subclass can reuse both
 * the query and the insert path for another item type.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Calendar events of a backup (HomeDomain Library/Calendar/Calendar.sqlitedb, CalendarItem rows
    /// of entity_type 2, with their calendar and location).
    /// </summary>
    public class CalendarDataDAL : BackupDataDAL
    {
        public delegate void AnalysisProgressHanlder(CalendarModel calendarItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public List<CalendarModel> CalendarItemList { get; set; }

        /// <summary>
        /// CalendarItem.entity_type of the rows this class reads.
        /// </summary>
        protected virtual int EntityType { get { return 2; } }

        public CalendarDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public CalendarDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.Calendar; } }

        /// <summary>
        /// Returns one fixed key name, whatever the version or backup path.
        /// </summary>
        protected override string GetDBKeyName(Version version, string backupPath)
        {
            return "2041457d5fe04d39d0ab481178355df6781e6858";
        }

        protected override Dictionary<string, string> TransferTables
        {
            // A new dictionary on every get, pairing CalendarItem with its UUID column.
            get { return new Dictionary<string, string>() { { "CalendarItem", "UUID" } }; }
        }

        /// <summary>
        /// Reads the items of EntityType; deleted ones are those whose calendar is gone.
        /// </summary>
        protected bool QueryCalendarItems(List<CalendarModel> list, bool isDeleted)
        {
            // The LEFT JOINs keep items whose calendar or location row is missing. c.ROWID IS NULL
            // therefore selects exactly the items with no calendar row, and IS NOT NULL selects
            // the rest. For example, isDeleted false ends the SQL with "WHERE
            // i.entity_type=@entity_type AND c.ROWID IS NOT NULL ORDER BY i.start_date".
            string sql = "SELECT i.ROWID,i.summary,i.description,i.start_date,i.end_date,i.all_day,i.calendar_id,i.url,i.last_modified,i.creation_date,i.UUID,i.entity_type,i.completion_date,c.title AS calendar_title,l.title AS location " +
                "FROM CalendarItem i LEFT JOIN Calendar c ON c.ROWID=i.calendar_id LEFT JOIN Location l ON l.ROWID=i.location_id " +
                "WHERE i.entity_type=@entity_type" + (isDeleted ? " AND c.ROWID IS NULL" : " AND c.ROWID IS NOT NULL") + " ORDER BY i.start_date";
            return QueryRows("CalendarItem", sql, reader =>
            {
                CalendarModel model = new CalendarModel();
                // Deleted or not is set by the branch of the query that found the row, not by any
                // column.
                model.IsDeleteData = isDeleted;
                model.RowID = (int)GetLong(reader, "ROWID");
                model.Summary = GetString(reader, "summary");
                model.Description = GetString(reader, "description");
                // StartTime keeps the raw stored double; StartDateTime and StartTimeText are both
                // derived from it, and the end time is handled the same way.
                model.StartTime = GetDouble(reader, "start_date");
                model.StartDateTime = CommonTool.GetDateTimeFromTimeStamp2001(model.StartTime);
                model.StartTimeText = CommonTool.ConvertDecimalDateTimeToString(model.StartTime);
                model.EndTime = GetDouble(reader, "end_date");
                model.EndDateTime = CommonTool.GetDateTimeFromTimeStamp2001(model.EndTime);
                model.EndTimeText = CommonTool.ConvertDecimalDateTimeToString(model.EndTime);
                model.AllDay = (int)GetLong(reader, "all_day");
                model.CalendarId = (int)GetLong(reader, "calendar_id");
                model.Url = GetString(reader, "url");
                // LastModifyed keeps the raw value and gets no text form, unlike CreationDate.
                model.LastModifyed = GetDouble(reader, "last_modified");
                model.CreationDate = GetDouble(reader, "creation_date");
                model.CreationDateText = CommonTool.ConvertDecimalDateTimeToString(model.CreationDate);
                model.Guid = GetString(reader, "UUID");
                model.EntityType = (int)GetLong(reader, "entity_type");
                model.CompletionTime = GetDouble(reader, "completion_date");
                // The query returns only rows of EntityType, so with the default 2 this stays
                // false unless a subclass returns 3.
                model.IsReminder = model.EntityType == 3;
                // calendar_title is always null for deleted items because no Calendar row was
                // joined; location is null when the item has no location row.
                model.ParentTitle = GetString(reader, "calendar_title");
                model.Location = GetString(reader, "location");
                list.Add(model);
                // Raised per row while reading, so handlers can see an item before the rest of the
                // query has finished.
                OnAnalysisProgress(model);
            }, new SQLiteParameter("@entity_type", EntityType));
        }

        /// <summary>
        /// Protected so that subclasses building their own items can raise the same event.
        /// </summary>
        protected void OnAnalysisProgress(CalendarModel model)
        {
            if (AnalysisProgressEvent != null)
            {
                AnalysisProgressEvent(model);
            }
        }

        /// <summary>
        /// 查询日历
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Calendar Datas----------");
            // An existing list is reused and not cleared. Only live items are read here, since
            // isDeleted is passed as false.
            if (CalendarItemList == null)
            {
                CalendarItemList = new List<CalendarModel>();
            }
            return QueryCalendarItems(CalendarItemList, false);
        }

        /// <summary>
        /// 插入日历: the items go into the first calendar of the target that takes this entity type.
        /// </summary>
        public void InsertRecovertDeletedData(List<CalendarModel> dataList)
        {
            // For a null or empty list, or when the connection does not open, nothing is written
            // and SuccessCount is unchanged.
            if (dataList == null || dataList.Count == 0 || !OpenDBCon(dbPath, true))
            {
                return;
            }
            try
            {
                // All inserts share one transaction: if any step throws, Commit is never reached
                // and disposing the transaction rolls back every insert. The exception is only
                // logged.
                using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    // ClearTrigger runs before the inserts and CreateTrigger after them, both
                    // inside the same transaction.
                    this.ClearTrigger(targetCmd);
                    // The calendar is chosen in order: the calendar_id of any existing item of
                    // this type, else the lowest Calendar ROWID, else 1. For example, a target
                    // with no type-2 items and calendars 3 and 7 gets 3.
                    targetCmd.CommandText = "SELECT calendar_id FROM CalendarItem WHERE entity_type=@entity_type LIMIT 1";
                    targetCmd.Parameters.AddWithValue("@entity_type", EntityType);
                    object calendarId = targetCmd.ExecuteScalar();
                    if (calendarId == null)
                    {
                        targetCmd.CommandText = "SELECT ROWID FROM Calendar ORDER BY ROWID LIMIT 1";
                        // The leftover @entity_type parameter is still attached but unused, since
                        // this query has no parameters.
                        calendarId = targetCmd.ExecuteScalar() ?? 1;
                    }
                    foreach (CalendarModel item in dataList)
                    {
                        CheckSuspendThread();
                        // The one command is reused for every row, so the previous row's
                        // parameters must be cleared first.
                        targetCmd.Parameters.Clear();
                        // last_modified is given @creation_date too, so both columns take
                        // item.CreationDate. ROWID, location and the calendar's own id are not
                        // copied from the item.
                        targetCmd.CommandText = "INSERT INTO CalendarItem(summary,description,start_date,end_date,all_day,calendar_id,url,creation_date,last_modified,UUID,entity_type,completion_date) " +
                            "VALUES(@summary,@description,@start_date,@end_date,@all_day,@calendar_id,@url,@creation_date,@creation_date,@UUID,@entity_type,@completion_date)";
                        targetCmd.Parameters.AddWithValue("@summary", item.Summary);
                        targetCmd.Parameters.AddWithValue("@description", item.Description);
                        targetCmd.Parameters.AddWithValue("@start_date", item.StartTime);
                        targetCmd.Parameters.AddWithValue("@end_date", item.EndTime);
                        targetCmd.Parameters.AddWithValue("@all_day", item.AllDay);
                        targetCmd.Parameters.AddWithValue("@calendar_id", calendarId);
                        targetCmd.Parameters.AddWithValue("@url", item.Url);
                        targetCmd.Parameters.AddWithValue("@creation_date", item.CreationDate);
                        // An item with no Guid gets a new upper-case GUID, so every inserted row
                        // has a UUID.
                        targetCmd.Parameters.AddWithValue("@UUID", string.IsNullOrEmpty(item.Guid) ? Guid.NewGuid().ToString().ToUpper() : item.Guid);
                        targetCmd.Parameters.AddWithValue("@entity_type", EntityType);
                        // A CompletionTime of 0 or less is stored as NULL.
                        targetCmd.Parameters.AddWithValue("@completion_date", item.CompletionTime > 0 ? (object)item.CompletionTime : DBNull.Value);
                        // Each INSERT affects one row, so SuccessCount rises by one per item.
                        SuccessCount += targetCmd.ExecuteNonQuery();
                    }
                    this.CreateTrigger(targetCmd);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert calendar items failed.Message:" + ex.ToString());
            }
            finally
            {
                // Reached only after a successful open, whether the inserts committed or failed.
                CloseDBCon(true);
            }
        }
    }
}
