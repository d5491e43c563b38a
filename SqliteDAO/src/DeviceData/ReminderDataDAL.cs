/*
 * Reads the reminders of a calendar backup by reusing CalendarDataDAL's item query with an entity
 * type of 3. Live reminders and those whose list is gone go into separate lists.
 */
using System;
using System.Collections.Generic;
using iOSBackup.Manifest.Model;
using SqliteDAO.Model;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Reminders of a backup: the CalendarItem rows of entity_type 3 in Calendar.sqlitedb.
    /// </summary>
    public class ReminderDataDAL : CalendarDataDAL
    {
        /// <summary>
        /// Filled by QueryDataBaseData.
        /// </summary>
        public List<CalendarModel> ReminderItemList { get; set; }

        /// <summary>
        /// Filled by QueryDataBaseDelData.
        /// </summary>
        public List<CalendarModel> ReminderDelItemList { get; set; }

        public List<CalendarModel> AddReminderItemList { get; set; }

        /// <summary>
        /// The value the base class uses to pick reminders out of calendar items.
        /// </summary>
        protected override int EntityType { get { return 3; } }

        public ReminderDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public ReminderDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        /// <summary>
        /// 查询提醒事项
        /// </summary>
        public new bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Reminder Datas----------");
            if (ReminderItemList == null)
            {
                ReminderItemList = new List<CalendarModel>();
            }
            // The false flag selects reminders that still have their list; QueryDataBaseDelData
            // passes true for the rest. Both append to an existing list.
            return QueryCalendarItems(ReminderItemList, false);
        }

        /// <summary>
        /// 查询已删除提醒事项: reminders whose list is gone.
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            if (ReminderDelItemList == null)
            {
                ReminderDelItemList = new List<CalendarModel>();
            }
            return QueryCalendarItems(ReminderDelItemList, true);
        }
    }
}
