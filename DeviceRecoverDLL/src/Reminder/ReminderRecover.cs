/*
 * Restores calendar data into a device backup by merge or clone, both handed to
 * ReminderRecoverDetail built over the data access object kept by RecoverBase. The constructor
 * stores the RecoveryFormat, and StartRecoveryData reads it on each call to pick the detail
 * routine. Any other format only writes the start and end log lines. A private helper gathers
 * selected non-reminder items from a calendar data access object and trims them to the
 * unregistered limit.
 */
using System.Collections.Generic;
using FormatHelpers.Calendar;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using DeviceRecoverDLL.Utility;
using DeviceRecoverDLL.RecoveryDevice;

namespace DeviceRecoverDLL.RecoveryDevice.Reminder
{
    public class ReminderRecover : RecoverBase
    {
        #region Variable

        /// <summary>
        /// recovery data format HTML/CSV
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        /// <summary>
        /// ics datas
        /// </summary>
        public List<IcsDataModel> icsDatas;

        #endregion

        #region construction method

        /// <summary>
        /// construction method.
        /// </summary>
        /// <param name="abstractData">reminder data access object.</param>
        /// <param name="recoveryFormat">recovery data format.</param>
        public ReminderRecover(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }
        #endregion

        #region Public Method

        /// <summary>
        /// start to extract data.
        /// </summary>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery calendar--------");
            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo(
                    "StartMergeData method=> Merge calendar.");
                // RecoverDataDal is cast to ReminderDataDAL, so a non-null object of another type
                // passed to the constructor makes this cast throw.
                ReminderRecoverDetail mergeService = new ReminderRecoverDetail((ReminderDataDAL)RecoverDataDal);
                mergeService.StartMergeData();
            }
            else if (_recoveryFormat == RecoveryFormat.Clone)
            {
                LogMessager.WriteInfo(
                    "StartMergeData method=> Clone calendar.");
                ReminderRecoverDetail cloneService = new ReminderRecoverDetail((ReminderDataDAL)RecoverDataDal);
                cloneService.StartCloneData();
            }
            LogMessager.WriteInfo("-------Recovery Calendar End--------");

            // True is returned on every path, whatever the merge or clone routine returns.
            return true;
        }

        /// <summary>
        /// get recovery data.
        /// </summary>
        private List<CalendarModel> GetRecoverCalendarData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo(
                    "CalendarDataDal is null.");
                return null;
            }
            List<CalendarModel> insertData = new List<CalendarModel>();//the recovery data.
            CalendarDataDAL dataDal = (CalendarDataDAL)RecoverDataDal;

            if (dataDal.CalendarItemList != null)
            {
                // Keeps only items marked IsSelected that are not flagged IsReminder; FindAll
                // returns an empty list, not null, when nothing matches.
                List<CalendarModel> list = dataDal.CalendarItemList.FindAll(n => n.IsSelected && !n.IsReminder);

                //判断为免费版本，且免费版数据大于RecoveryCaches.FreeItem，则返回结果集的前FreeItem个。
                RecoveryCaches instence = RecoveryCaches.CreateInstence();
                if (!IsiCloudBackup && !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && list.Count > instence.FreeItem)
                {
                    // Example: with 30 matching items and a FreeItem of 20, GetRange(0, 20) keeps
                    // the first 20 in list order; iCloud backups and registered copies keep all
                    // 30.
                    list = list.GetRange(0, instence.FreeItem);
                }
                if (list != null && list.Count > 0)
                {
                    insertData.AddRange(list);
                }

            }
            // An empty list comes back when the calendar list is null or nothing matches; null
            // comes back only when no data access object was given.
            return insertData;
        }

        /// <summary>
        /// clean caches data.
        /// </summary>
        public override void CleanCachesData()
        {
        }

        #endregion
    }
}
