/*
 * Works out which backup reminders have no reminder of equal Summary on the phone and queues them
 * in the device DAL's AddReminderItemList. AnalysisRepeatData first takes both DALs from the base
 * class. It then loads the phone reminders, compares each reminder the backup DAL reports through
 * AnalysisProgressEvent during its two queries, and raises CompareProgressEvent for each queued
 * reminder. BackupAnalysisCompareRepeatData compares the backup DAL's already loaded live and
 * deleted lists and records the count in CompareDataCount. Only Summary is compared, and a Summary
 * that is already queued is not queued again.
 */
using System.Collections.Generic;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// reminder data compare
    /// </summary>
    public class ReminderMediator : AbstractMediator
    {
        public delegate void CompareProgressHanlder(CalendarModel calendarItem);
        /// <summary>
        /// Raised once per queued reminder, in list order, after comparing ends.
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        ReminderDataDAL _backupReminderDal = null;
        /// <summary>
        /// Set in the constructor and set again from the base class at the start of
        /// AnalysisRepeatData; BackupAnalysisCompareRepeatData uses whatever they hold when it
        /// runs.
        /// </summary>
        ReminderDataDAL _deviceReminderDal = null;

        public ReminderMediator(ReminderDataDAL backupCalendarDal, ReminderDataDAL deviceCalendarDal)
            : base(backupCalendarDal, deviceCalendarDal)
        {
            _backupReminderDal = backupCalendarDal;
            _deviceReminderDal = deviceCalendarDal;
        }

        //get device all old data  second add new data
        List<CalendarModel> deviceReminderList = new List<CalendarModel>();
        /// <summary>
        /// deviceReminderList is the phone match set; backupReminderList gathers the backup live
        /// and deleted reminders. Both are appended to on every call and are never cleared here.
        /// </summary>
        List<CalendarModel> backupReminderList = new List<CalendarModel>();

        /// <summary>
        /// analysis replace data
        /// check the device's data that is changed or not.
        /// then，execute the delegate.then，handle the changed data of device
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // The casts throw InvalidCastException if the base class holds a DAL of another type;
            // the rest of the method then works on the base class's objects.
            _backupReminderDal = (ReminderDataDAL)BackupAbstractData;
            _deviceReminderDal = (ReminderDataDAL)DeviceAbstractData;

            // A failed phone query only leaves deviceReminderList empty, so backup reminders are
            // then checked against the queued ones alone.
            if (_deviceReminderDal.QueryDataBaseData() && _deviceReminderDal.ReminderItemList != null && _deviceReminderDal.ReminderItemList.Count > 0)
            {
                deviceReminderList.AddRange(_deviceReminderDal.ReminderItemList);
            }

            if (_deviceReminderDal.AddReminderItemList == null)
            {
                _deviceReminderDal.AddReminderItemList = new List<CalendarModel>();
            }

            // The handler is attached only around the two backup queries, so only reminders
            // reported during them reach AddToDeviceCompareList.
            _backupReminderDal.AnalysisProgressEvent += new ReminderDataDAL.AnalysisProgressHanlder(backupCalendarDal_AnalysisProgressEvent);

            if (!_backupReminderDal.QueryDataBaseData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare reminder data, query backup data error.");
            }

            if (!_backupReminderDal.QueryDataBaseDelData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare reminder data, query backup delete data error.");
            }

            _backupReminderDal.AnalysisProgressEvent -= new ReminderDataDAL.AnalysisProgressHanlder(backupCalendarDal_AnalysisProgressEvent);
            if (_deviceReminderDal.AddReminderItemList != null && _deviceReminderDal.AddReminderItemList.Count > 0)
            {
                foreach (CalendarModel item in _deviceReminderDal.AddReminderItemList)
                {
                    if (CompareProgressEvent != null)
                    {
                        CompareProgressEvent(item);
                    }
                }
            }

            // Always true, so a failure of either the phone query or a backup query is not
            // reported to the caller, only logged.
            return true;
        }

        private void backupCalendarDal_AnalysisProgressEvent(CalendarModel model)
        {
            AddToDeviceCompareList(model);
        }

        /// <summary>
        /// add device compare list
        /// </summary>
        /// <param name="model"></param>
        private void AddToDeviceCompareList(CalendarModel model)
        {
            // With no phone reminders, the add list is the only guard against duplicates. Example:
            // two backup reminders with Summary "Call" queue only the first.
            if (deviceReminderList.Count == 0)
            {
                CalendarModel CalendarModel = _deviceReminderDal.AddReminderItemList.Find(delegate(CalendarModel d)
                {
                    return d.Summary == model.Summary;
                });

                if (CalendarModel == null)
                {
                    _deviceReminderDal.AddReminderItemList.Add(model);
                }

            }
            else
            {
                // No field other than Summary is compared, so two reminders with the same Summary
                // count as one whatever else differs.
                CalendarModel deviceReminderModel = deviceReminderList.Find(delegate(CalendarModel d)
                {
                    return d.Summary == model.Summary;
                });

                CalendarModel addReminderModel = _deviceReminderDal.AddReminderItemList.Find(delegate(CalendarModel d)
                {
                    return d.Summary == model.Summary;
                });

                // The reminder is queued only if neither the phone nor an earlier queued reminder
                // has this Summary.
                if (deviceReminderModel == null && addReminderModel == null)
                {
                    _deviceReminderDal.AddReminderItemList.Add(model);
                }
            }
        }

        /// <summary>
        /// For compare reminder, query and analyze the infomation for the backup and device.
        /// backup to the phone, there will be a problem that the repetition of reminder
        /// So there does the comparation
        /// </summary>
        /// <returns>successful or not</returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            if (_backupReminderDal.ReminderItemList != null && _backupReminderDal.ReminderItemList.Count > 0)
            {
                // The backup lists are read as already loaded; nothing here queries the backup, so
                // they must be filled beforehand or no reminders are compared.
                backupReminderList.AddRange(_backupReminderDal.ReminderItemList);
            }

            if (_backupReminderDal.ReminderDelItemList != null && _backupReminderDal.ReminderDelItemList.Count > 0)
            {
                backupReminderList.AddRange(_backupReminderDal.ReminderDelItemList);
            }

            // A failed phone query is ignored, and the method still returns true.
            if (_deviceReminderDal.QueryDataBaseData() && _deviceReminderDal.ReminderItemList != null && _deviceReminderDal.ReminderItemList.Count > 0)
            {
                deviceReminderList.AddRange(_deviceReminderDal.ReminderItemList);
            }

            if (_deviceReminderDal.AddReminderItemList == null)
            {
                _deviceReminderDal.AddReminderItemList = new List<CalendarModel>();
            }

            // Live backup reminders are compared before deleted ones, so a deleted reminder with
            // the Summary of a live one is skipped.
            BackupAnalysisAdd();

            // CompareDataCount is the size of the whole add list, including any reminders already
            // in it before this call.
            CompareDataCount = _deviceReminderDal.AddReminderItemList == null ? 0 : _deviceReminderDal.AddReminderItemList.Count;

            return true;
        }

        private void BackupAnalysisAdd()
        {
            if (backupReminderList.Count > 0)
            {
                foreach (CalendarModel item in backupReminderList)
                {
                    AddToDeviceCompareList(item);
                }
            }
        }
    }
}
