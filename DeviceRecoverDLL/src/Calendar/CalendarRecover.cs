/*
 * Drives calendar recovery in one chosen output format. StartRecoveryData hands Merge and Clone to
 * CalendarRecoverDetail, which writes into the backup database. For file exports it first creates
 * the calendar export folder, then writes ICS files from the icsDatas list, or one TXT or CSV file
 * from the selected non-reminder items held by the data layer. The export methods share progress
 * counters from the base class, check IsSkip and CheckSuspendThread between items, and report
 * skipped or failed items by summary to ResultDataManager. Unregistered use is limited by the
 * shared RecoveryCaches FreeItem count.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using FormatHelpers.Calendar;
using DeviceRecoverDLL.RecoveryDevice.Calendar;
using DeviceRecoverDLL.Utility;
using System.Linq;
using ToolsHelper.Tool;
using ToolsHelper.ResultData;

namespace DeviceRecoverDLL.RecoveryDevice.Calendar
{
    public class CalendarRecover : RecoverBase
    {
        /// <summary>
        /// Fixed at construction; it picks the branch taken in StartRecoveryData.
        /// </summary>
        private RecoveryFormat _recoveryFormat;
        /// <summary>
        /// The caller must fill this before an ICS export. CreateICSMethod clears and nulls it when
        /// it finishes, so it has to be set again for another run.
        /// </summary>
        public List<IcsDataModel> icsDatas;

        public CalendarRecover(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        public override bool StartRecoveryData()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("-------Start Recovery calendar--------");
            
            // Merge and Clone write into the backup rather than exporting files, so they need no
            // export folder.
            if (_recoveryFormat == RecoveryFormat.Merge)//Merge
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("StartMergeData method=> Merge calendar.");
                var CalendarRecoverDetial = new CalendarRecoverDetail(this.RecoverDataDal as CalendarDataDAL);
                CalendarRecoverDetial.StartMergeData();
            }
            else if (_recoveryFormat == RecoveryFormat.Clone)//Clone
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("StartMergeData method=> Clone calendar.");
                var CalendarRecoverDetial = new CalendarRecoverDetail(this.RecoverDataDal as CalendarDataDAL);
                CalendarRecoverDetial.StartCloneData();
            }
            else
            {
                // The export folder must exist before any format writes files; if it cannot be
                // created, the run ends with false.
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Calendar))
                    return false;

                if (_recoveryFormat == RecoveryFormat.ICS)
                {
                    CreateICSMethod();
                }
                else
                {
                    // For TEXT and CSV, a null or empty selection counts as failure; ICS relies on
                    // icsDatas instead.
                    var calendarList = this.GetRecoverCalendarData();
                    if (calendarList == null || calendarList.Count == 0)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Recovery calendar data is null.");
                        return false;
                    }
                    this.TotalCount = calendarList.Count;
                    switch (_recoveryFormat)
                    {
                        case RecoveryFormat.TEXT:
                            // Both calls pass true, so the exported file is named "Calendar"
                            // rather than "Reminder".
                            CreateTxtMethod(calendarList, true);
                            break;
                        case RecoveryFormat.CSV:
                            CreateCsvMethod(calendarList, true);
                            break;
                        default:
                            break;
                    }
                }
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("-------Recovery Calendar End--------");

            return true;
        }

        private List<CalendarModel> GetRecoverCalendarData()
        {
            // Returns null when there is no data layer. Otherwise it returns a list that may be
            // empty, which StartRecoveryData also treats as failure.
            if (this.RecoverDataDal == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("CalendarDataDal is null.");
                return null;
            }
            List<CalendarModel> recoverList = new List<CalendarModel>();
            var calendarDataArray = this.RecoverDataDal as CalendarDataDAL;
            if (calendarDataArray.CalendarItemList != null)
            {
                // Only items that are marked selected and are not reminders are exported.
                var deletedData = calendarDataArray.CalendarItemList.FindAll((CalendarModel n) => n.IsSelected == true && n.IsReminder == false);
                RecoveryCaches cache = RecoveryCaches.CreateInstence();

                // Unregistered builds, except for iCloud backups, keep only the first FreeItem
                // items. Example: with 30 selected items and FreeItem 10, items 0 to 9 are
                // exported. This method does not reduce FreeItem.
                if (!this.IsiCloudBackup && !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && deletedData.Count > cache.FreeItem)
                    deletedData = deletedData.GetRange(0, cache.FreeItem);
                if (deletedData != null && deletedData.Count > 0)
                    recoverList.AddRange(deletedData);
            }

            return recoverList;
        }

        public bool CreateTxtMethod(List<CalendarModel> calendarList, bool isCalendar)
        {
            CalendarTXTRecovery txtFile = new CalendarTXTRecovery(isCalendar)
            {
                DataCount = calendarList.Count
            };
            this.CurrCount = 0;
            this.TotalCount = calendarList.Count;

            string filePath = RecoveryCaches.CreateInstence().CommonSaveFilePath(txtFile.GetRecoveryItemName(), ".txt", true);
            if (string.IsNullOrEmpty(filePath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> dataList = new List<string>();


            // Each record adds a name line from GetFileName, then its content block. Everything is
            // buffered in memory and written in a single save after the loop.
            foreach (var item in calendarList)
            {
                if (IsSkip)
                    break;
                // CheckSuspendThread runs before each item, so a pause takes effect between
                // records.
                this.CheckSuspendThread();

                dataList.Add(txtFile.GetFileName(item));
                dataList.AddRange(txtFile.CreateDataContent(item));
                this.CurrCount++;
                this.OnRecoveryCountProgress();
                this.SuccessCount++;
            }
            if (IsSkip) // 在循环结束时,添加跳过的资料
            {
                // On a skip nothing is saved, and every item in the list is recorded as skipped,
                // including those already processed. FailureCount is left unchanged on this path.
                foreach (var item in calendarList)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(item.Summary);
                }
            }
            else
            {
                // Failures are worked out after the save; a save failure resets SuccessCount so
                // that every item counts as failed.
                int result = RecoveryHelp.CommonSaveDataToFile(filePath, dataList);
                if (result != 0)
                {
                    this.SuccessCount = 0;
                    // A result of -39 also raises OnDiskSpaceException before the items are
                    // recorded as failed.
                    if (result == -39)
                    {
                        this.OnDiskSpaceException();
                    }

                    foreach (var item in calendarList)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(item.Summary);
                    }
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("save {0} file failed.", this._recoveryFormat.ToString()));
                }
                // Example, starting from SuccessCount 0: a successful save of 12 items gives
                // FailureCount 0, and a failed save resets SuccessCount, giving 12.
                this.FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }
            dataList.Clear();
            dataList = null;

            return true;
        }
        /// <summary>
        /// Same flow as the text export, except that a skip also resets SuccessCount to 0 so that
        /// every item counts as failed.
        /// </summary>
        public bool CreateCsvMethod(List<CalendarModel> calendarList, bool isCalendar)
        {
            // The header row is written first, then one row per record, all buffered and saved in
            // one call.
            CalendarCSVRecovery csvFile = new CalendarCSVRecovery(isCalendar)
            {
                DataCount = calendarList.Count
            };
            this.CurrCount = 0;
            this.TotalCount = calendarList.Count;

            string filePath = RecoveryCaches.CreateInstence().CommonSaveFilePath(csvFile.GetRecoveryItemName(), ".csv", true);
            if (string.IsNullOrEmpty(filePath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> dataList = new List<string>();
            dataList.Add(csvFile.CreateCSVFileHeadData());

            foreach (var item in calendarList)
            {
                if (IsSkip)
                    break;
                this.CheckSuspendThread();

                dataList.AddRange(csvFile.CreateDataContent(item));
                this.CurrCount++;
                this.OnRecoveryCountProgress();
                this.SuccessCount++;
            }
            if (IsSkip) // 在循环结束时,添加跳过的资料
            {
                this.SuccessCount = 0;
                foreach (var item in calendarList)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(item.Summary);
                }
            }
            else
            {
                int result = RecoveryHelp.CommonSaveDataToFile(filePath, dataList);
                if (result != 0)
                {
                    this.SuccessCount = 0;
                    if (result == -39)
                    {
                        this.OnDiskSpaceException();
                    }

                    foreach (var item in calendarList)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(item.Summary);
                    }
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("save {0} file failed.", this._recoveryFormat.ToString()));
                }
            }
            // Computed on every path. After a skip SuccessCount is 0, so FailureCount equals
            // TotalCount.
            this.FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            dataList.Clear();
            dataList = null;

            return true;
        }
        public bool CreateICSMethod()
        {
            // Without ICS data, nothing is written and false is returned.
            if (this.icsDatas == null)
                return false;
            this.CurrCount = 0;
            this.TotalCount = icsDatas.Count;

            ICSHelper icsHelper = new ICSHelper();
            RecoveryCaches cache = RecoveryCaches.CreateInstence();
            // Writes one .ics file per ParentKeyID group, named after the group's first
            // ParentKeyName, or "Calendar" when that is empty. ICSHelper's head and end lines wrap
            // each file's events.
            foreach (var groupItem in icsDatas.GroupBy(p => p.ParentKeyID))
            {
                // Counts only the events written for this group, so SuccessCount grows only when
                // this group's file saves.
                var CurrCounter = 0;
                if (IsSkip)
                    break;
                // Unregistered builds stop before a group once FreeItem is used up.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && cache.FreeItem <= 0)
                    break;

                this.CheckSuspendThread();

                string sParentKeyName = groupItem.First().ParentKeyName;
                if (string.IsNullOrEmpty(sParentKeyName))
                {
                    sParentKeyName = "Calendar";
                }

                string filePath = RecoveryCaches.CreateInstence().CommonSaveFilePath(sParentKeyName, ".ics", true);
                if (string.IsNullOrEmpty(filePath))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                    // A path failure ends the whole export with false, leaving later groups
                    // unwritten and icsDatas not cleared.
                    return false;
                }

                List<string> dataList = new List<string>();
                dataList.AddRange(icsHelper.CreateICSHead(sParentKeyName));
                foreach (var item in groupItem)
                {
                    // Once skipping starts, the rest of the group's items are recorded as skipped,
                    // but the events already added are still saved below.
                    if (IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(item.Summary);
                    }
                    else
                    {
                        dataList.AddRange(icsHelper.CreateICSEvent(item));
                        this.CurrCount++;
                        CurrCounter++;
                        OnRecoveryCountProgress();
                        // FreeItem is spent for every event, registered or not, but only
                        // unregistered builds stop on it. Example: unregistered, FreeItem 3, a
                        // five-event group. Three events are written and saved, SuccessCount rises
                        // by 3, and the next group's check ends the loop.
                        cache.FreeItem--;
                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && cache.FreeItem <= 0)
                            break;
                    }
                }
                dataList.AddRange(icsHelper.CreateICSEnd());

                int result = RecoveryHelp.CommonSaveDataToFile(filePath, dataList);
                // If the save fails, every item in the group is recorded as failed, including ones
                // never written, and the group adds nothing to SuccessCount. A result of -39
                // attaches the "Ex_Op_NoDiskSpaceSkip_ToPCiTunes" key.
                if (result != 0)
                {
                    if (result == -39)
                    {
                        foreach (var item in groupItem)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(item.Summary, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        continue;
                    }
                    else
                    {
                        foreach (var item in groupItem)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(item.Summary);
                        }
                        continue;
                    }
                }
                SuccessCount += CurrCounter;
            }
            // Clearing and nulling the list makes a later call return false until icsDatas is set
            // again.
            icsDatas.Clear();
            icsDatas = null;
            return true;
        }

        public override void CleanCachesData()
        {
        }
    }
}
