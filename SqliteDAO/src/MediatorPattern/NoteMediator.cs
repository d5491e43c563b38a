/*
 * Works out which backup notes have no note of equal Content on the phone and queues them in the
 * device DAL's AddNoteItemList. AnalysisRepeatData loads the phone notes, compares each note the
 * backup DAL reports through AnalysisProgressEvent during its two queries, and then raises
 * CompareProgressEvent for each queued note. BackupAnalysisCompareRepeatData compares the backup
 * DAL's already loaded live and deleted lists and records the count in CompareDataCount. A note is
 * matched whole by Content, and a Content that is already queued is not queued again.
 */
using System.Collections.Generic;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// note data compare
    /// </summary>
    public class NoteMediator : AbstractMediator
    {
        public delegate void CompareProgressHanlder(NoteModel noteItem);
        /// <summary>
        /// Raised once per queued note after comparing ends, even when the phone query failed.
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        NoteDataDAL _backupNoteDal = null;
        NoteDataDAL _deviceNoteDal = null;

        public NoteMediator(NoteDataDAL backupNoteDal, NoteDataDAL deviceNoteDal)
            : base(backupNoteDal, deviceNoteDal)
        {
            _backupNoteDal = backupNoteDal;
            _deviceNoteDal = deviceNoteDal;
        }

        //get device all old data  second add new data
        List<NoteModel> deviceNoteList = new List<NoteModel>();
        /// <summary>
        /// deviceNoteList is the phone match set; backupNoteList gathers the backup live and
        /// deleted notes. Both are appended to on every call and are never cleared here.
        /// </summary>
        List<NoteModel> backupNoteList = new List<NoteModel>();

        /// <summary>
        /// analysis replace data
        /// check the device's data that is changed or not.
        /// then，execute the delegate.then，handle the changed data of device
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // A failed phone query does not stop the compare. deviceNoteList stays empty, so every
            // backup note with a new Content is queued, and the false result is returned at the
            // end.
            bool result = _deviceNoteDal.QueryDataBaseData();

            if (result && _deviceNoteDal.NoteItemList != null && _deviceNoteDal.NoteItemList.Count > 0)
            {
                deviceNoteList.AddRange(_deviceNoteDal.NoteItemList);
            }

            if (_deviceNoteDal.AddNoteItemList == null)
            {
                _deviceNoteDal.AddNoteItemList = new List<NoteModel>();
            }

            // The handler is attached only around the two backup queries, so only notes reported
            // during them reach AddToDeviceCompareList.
            _backupNoteDal.AnalysisProgressEvent += new NoteDataDAL.AnalysisProgressHanlder(backupNoteDal_AnalysisProgressEvent);

            if (!_backupNoteDal.QueryDataBaseData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare note data, query backup data error.");
            }

            if (!_backupNoteDal.QueryDataBaseDelData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare note data, query backup delete data error.");
            }

            _backupNoteDal.AnalysisProgressEvent -= new NoteDataDAL.AnalysisProgressHanlder(backupNoteDal_AnalysisProgressEvent);

            if (_deviceNoteDal.AddNoteItemList != null && _deviceNoteDal.AddNoteItemList.Count > 0)
            {
                foreach (NoteModel item in _deviceNoteDal.AddNoteItemList)
                {
                    if (CompareProgressEvent != null)
                    {
                        CompareProgressEvent(item);
                    }
                }
            }

            // False only when the phone query failed; backup query failures are just logged.
            return result;
        }

        private void backupNoteDal_AnalysisProgressEvent(NoteModel model)
        {
            AddToDeviceCompareList(model);
        }

        /// <summary>
        /// add device compare list
        /// </summary>
        /// <param name="model"></param>
        private void AddToDeviceCompareList(NoteModel model)
        {
            // With no phone notes, the add list itself is the only guard against duplicates.
            // Example: backup notes "a", "a", "b" queue "a" and "b" once each.
            if (deviceNoteList.Count == 0)
            {
                NoteModel noteModel = _deviceNoteDal.AddNoteItemList.Find(delegate(NoteModel d)
                {
                    return d.Content == model.Content;
                });

                if (noteModel == null)
                {
                    _deviceNoteDal.AddNoteItemList.Add(model);
                }

            }
            else
            {
                // Content must be equal in full, so a note that differs by a single character
                // counts as new.
                NoteModel deviceNoteModel = deviceNoteList.Find(delegate(NoteModel d)
                {
                    return d.Content == model.Content;
                });

                NoteModel addNoteModel = _deviceNoteDal.AddNoteItemList.Find(delegate(NoteModel d)
                {
                    return d.Content == model.Content;
                });

                // The note is queued only if neither the phone nor an earlier queued note has this
                // Content.
                if (deviceNoteModel == null && addNoteModel == null)
                {
                    _deviceNoteDal.AddNoteItemList.Add(model);
                }
            }
        }

        /// <summary>
        /// For compare note, query and analyze the infomation for the backup and device.
        /// backup to the phone, there will be a problem that the repetition of note
        /// So there does the comparation
        /// </summary>
        /// <returns>successful or not</returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //note add Claculated item
            if (_backupNoteDal.NoteItemList != null  && _backupNoteDal.NoteItemList.Count > 0)
            {
                // The backup lists are read as already loaded; nothing here queries the backup, so
                // they must be filled beforehand or no notes are compared.
                backupNoteList.AddRange(_backupNoteDal.NoteItemList);
            }

            //note add deleted item
            if (_backupNoteDal.NoteDelItemList!=null && _backupNoteDal.NoteDelItemList.Count>0)
            {
                backupNoteList.AddRange(_backupNoteDal.NoteDelItemList);
            }

            if (_deviceNoteDal.QueryDataBaseData() && _deviceNoteDal.NoteItemList != null && _deviceNoteDal.NoteItemList.Count > 0)
            {
                // Only phone notes whose IsDeleteData is false are matched here, so a backup note
                // equal to a phone note marked deleted is still queued; AnalysisRepeatData keeps
                // all phone notes. A failed query is ignored, and the method still returns true.
                List<NoteModel> items = _deviceNoteDal.NoteItemList.FindAll(delegate(NoteModel n) { return !n.IsDeleteData; });

                deviceNoteList.AddRange(items);
            }

            if (_deviceNoteDal.AddNoteItemList == null)
            {
                _deviceNoteDal.AddNoteItemList = new List<NoteModel>();
            }

            // Live backup notes are compared before deleted ones, so a deleted note whose Content
            // matches a live one is skipped.
            BackupAnalysisAdd();

            // CompareDataCount is the size of the whole add list, including any notes already in
            // it before this call.
            CompareDataCount = _deviceNoteDal.AddNoteItemList == null ? 0:_deviceNoteDal.AddNoteItemList.Count;

            return true;
        }

        private void BackupAnalysisAdd()
        {
            if (backupNoteList.Count>0)
            {
                foreach (NoteModel item in backupNoteList)
                {
                    AddToDeviceCompareList(item);
                }
            }
        }
    }
}
