/*
 * Works out which backup browsing history entries are missing from the phone and queues them in
 * the device DAL's AddSafariHistoryItem list. AnalysisRepeatData loads the phone history, compares
 * each entry the backup DAL reports through AnalysisProgressEvent during its two queries, and then
 * raises CompareProgressEvent for each queued entry. BackupAnalysisCompareRepeatData compares the
 * backup DAL's already loaded live and deleted lists and records the count in CompareDataCount. An
 * entry is skipped if the phone has its RedirectDistinationUrl, or if an entry with the same Title
 * and URL is already queued.
 */
using System.Collections.Generic;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// safari history data compare
    /// </summary>
    public class SafariHistoryMediator : AbstractMediator
    {
        public delegate void CompareProgressHanlder(SafariHistoryModel noteItem);
        /// <summary>
        /// Raised once per queued entry, in list order, after comparing ends, even when the phone
        /// query failed.
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        SafariHistoryDataDAL _backupSafariHistoryDal = null;
        SafariHistoryDataDAL _deviceSafariHistoryDal = null;

        public SafariHistoryMediator(SafariHistoryDataDAL backupSafariHistoryDal, SafariHistoryDataDAL deviceSafariHistoryDal)
            : base(backupSafariHistoryDal, deviceSafariHistoryDal)
        {
            _backupSafariHistoryDal = backupSafariHistoryDal;
            _deviceSafariHistoryDal = deviceSafariHistoryDal;
        }

        //get device all old data  second add new data
        List<SafariHistoryModel> deviceSafariHistoryList = new List<SafariHistoryModel>();
        /// <summary>
        /// deviceSafariHistoryList is the phone match set; backupSafariHistoryList gathers the
        /// backup live and deleted entries. Both are appended to on every call and are never
        /// cleared here.
        /// </summary>
        List<SafariHistoryModel> backupSafariHistoryList = new List<SafariHistoryModel>();

        /// <summary>
        /// analysis replace data
        /// check the device's data that is changed or not.
        /// then，execute the delegate.then，handle the changed data of device
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // A failed phone query does not stop the compare; the phone list stays empty, and the
            // false result is returned at the end.
            bool result = _deviceSafariHistoryDal.QueryDataBaseData();

            if (result && _deviceSafariHistoryDal.SafariHistoryList != null && _deviceSafariHistoryDal.SafariHistoryList.Count > 0)
            {
                deviceSafariHistoryList.AddRange(_deviceSafariHistoryDal.SafariHistoryList);
            }

            if (_deviceSafariHistoryDal.AddSafariHistoryItem == null)
            {
                _deviceSafariHistoryDal.AddSafariHistoryItem = new List<SafariHistoryModel>();
            }

            // The handler is attached only around the two backup queries, so only entries reported
            // during them reach AddToDeviceCompareList.
            _backupSafariHistoryDal.AnalysisProgressEvent += new SafariHistoryDataDAL.AnalysisProgressHanlder(backupSafariHistoryDal_AnalysisProgressEvent);

            if (!_backupSafariHistoryDal.QueryDataBaseData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare bookmark data, query backup data error.");
            }

            if (!_backupSafariHistoryDal.QueryDataBaseDelData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare bookmark data, query backup delete data error.");
            }

            _backupSafariHistoryDal.AnalysisProgressEvent -= new SafariHistoryDataDAL.AnalysisProgressHanlder(backupSafariHistoryDal_AnalysisProgressEvent);

            if (_deviceSafariHistoryDal.AddSafariHistoryItem != null && _deviceSafariHistoryDal.AddSafariHistoryItem.Count > 0)
            {
                foreach (SafariHistoryModel item in _deviceSafariHistoryDal.AddSafariHistoryItem)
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

        private void backupSafariHistoryDal_AnalysisProgressEvent(SafariHistoryModel model)
        {
            AddToDeviceCompareList(model);
        }

        /// <summary>
        /// add device compare list
        /// </summary>
        /// <param name="model"></param>
        private void AddToDeviceCompareList(SafariHistoryModel model)
        {
            // With no phone history, entries are only checked against the queued ones, on Title
            // and URL together. Example: URL U with titles T1 and T2 queues both, and a second T1
            // with U is skipped.
            if (deviceSafariHistoryList.Count == 0)
            {
                SafariHistoryModel SafariHistoryModel = _deviceSafariHistoryDal.AddSafariHistoryItem.Find(delegate(SafariHistoryModel d)
                {
                    return d.Title == model.Title && d.RedirectDistinationUrl == model.RedirectDistinationUrl;
                });

                if (SafariHistoryModel == null)
                {
                    _deviceSafariHistoryDal.AddSafariHistoryItem.Add(model);
                }

            }
            else
            {
                // The phone match uses the URL alone and ignores Title, so a backup entry is
                // skipped whenever its URL is already on the phone.
                SafariHistoryModel deviceSafariHistoryModel = deviceSafariHistoryList.Find(delegate(SafariHistoryModel d)
                {
                    return d.RedirectDistinationUrl == model.RedirectDistinationUrl;
                });

                // Queued entries are matched on Title and URL together, so entries with the same
                // URL but different titles can all be queued when that URL is not on the phone.
                SafariHistoryModel addSafariHistoryModel = _deviceSafariHistoryDal.AddSafariHistoryItem.Find(delegate(SafariHistoryModel d)
                {
                    return d.Title == model.Title && d.RedirectDistinationUrl == model.RedirectDistinationUrl;
                });

                // The entry is queued only when both checks above find nothing.
                if (deviceSafariHistoryModel == null && addSafariHistoryModel == null)
                {
                    _deviceSafariHistoryDal.AddSafariHistoryItem.Add(model);
                }
            }
        }

        /// <summary>
        /// For compare safari history, query and analyze the infomation for the backup and device.
        /// backup to the phone, there will be a problem that the repetition of history
        /// So there does the comparation
        /// </summary>
        /// <returns>successful or not</returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //SafariHistoryModel add Claculated item
            if (_backupSafariHistoryDal.SafariHistoryList != null && _backupSafariHistoryDal.SafariHistoryList.Count > 0)
            {
                // The backup lists are read as already loaded; nothing here queries the backup, so
                // they must be filled beforehand or no entries are compared.
                backupSafariHistoryList.AddRange(_backupSafariHistoryDal.SafariHistoryList);
            }

            //SafariHistoryModel add deleted item
            if (_backupSafariHistoryDal.SafariHistoryDelItemList != null && _backupSafariHistoryDal.SafariHistoryDelItemList.Count > 0)
            {
                backupSafariHistoryList.AddRange(_backupSafariHistoryDal.SafariHistoryDelItemList);
            }

            // A failed phone query is ignored and leaves the phone list empty, and the method
            // still returns true.
            if (_deviceSafariHistoryDal.QueryDataBaseData() && _deviceSafariHistoryDal.SafariHistoryList != null && _deviceSafariHistoryDal.SafariHistoryList.Count > 0)
            {
                deviceSafariHistoryList.AddRange(_deviceSafariHistoryDal.SafariHistoryList);

            }

            if (_deviceSafariHistoryDal.AddSafariHistoryItem == null)
            {
                _deviceSafariHistoryDal.AddSafariHistoryItem = new List<SafariHistoryModel>();
            }

            // Live backup entries are compared before deleted ones, so a deleted entry with the
            // Title and URL of a queued live entry is skipped.
            BackupAnalysisAdd();

            // CompareDataCount is the size of the whole add list, including any entries already in
            // it before this call.
            CompareDataCount = _deviceSafariHistoryDal.AddSafariHistoryItem == null ? 0 : _deviceSafariHistoryDal.AddSafariHistoryItem.Count;

            return true;
        }

        private void BackupAnalysisAdd()
        {
            if (backupSafariHistoryList.Count > 0)
            {
                foreach (SafariHistoryModel item in backupSafariHistoryList)
                {
                    AddToDeviceCompareList(item);
                }
            }
        }
    }
}
