using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper.SysLog;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// Moves voicemail records from the backup DAL into the device DAL's AddVoiceMailItems list and
    /// raises CompareProgressEvent for each record so listeners can update the device data model.
    /// </summary>
    public class VoiceMailMediator : AbstractMediator
    {
        #region Delegate

        /// <summary>
        /// Progress event handler,callback synchronize voicemail data to device data model 
        /// </summary>
        /// <param name="voicemailItem"></param>
        public delegate void CompareProgressHanlder(VoiceMailModel voicemailItem);
        #endregion

        #region Event

        /// <summary>
        /// Element find event handle,callback one voicemail element finded
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;
        #endregion

        #region Member

        /// <summary>
        /// save device all voicemmail data in temporarily list
        /// </summary>
        private List<VoiceMailModel> deviceVoiceMailList = new List<VoiceMailModel>();
        /// <summary>
        /// save backup all voicemail data in temporarily list
        /// </summary>
        private List<VoiceMailModel> backupVoiceMailList = new List<VoiceMailModel>();
        /// <summary>
        /// voicemail dataredord in backup,input
        /// </summary>
        private VoiceMailDataDAL _backupVoiceMailDal;
        /// <summary>
        /// voicemail data in device,output,output
        /// </summary>
        private VoiceMailDataDAL _deviceVoiceMailDal;
        #endregion

        /// <summary>
        /// Initi mediator object.
        /// </summary>
        /// <param name="backupVoiceMailDal">input one, the table of voicemail which rebuild from backup database.records voicemail information not include  deleted data.</param>
        /// <param name="deviceVoiceMailDal">outout </param>
        public VoiceMailMediator(VoiceMailDataDAL backupVoiceMailDal, VoiceMailDataDAL deviceVoiceMailDal)
            : base(backupVoiceMailDal, deviceVoiceMailDal)
        {
            // Both DALs are kept here as well as in the base so this class can use their
            // voicemail-specific members.
            _backupVoiceMailDal = backupVoiceMailDal;
            _deviceVoiceMailDal = deviceVoiceMailDal;
        }



        /// <summary>
        /// Analysis stand alone voicemail database.
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            //init variable
            if (_deviceVoiceMailDal.AddVoiceMailItems == null)
                _deviceVoiceMailDal.AddVoiceMailItems = new List<VoiceMailModel>();
            //query all valid voicemail data rorder by time order
            int existingCount = _deviceVoiceMailDal.AddVoiceMailItems.Count;
            _backupVoiceMailDal.AnalysisProgressEvent += new VoiceMailDataDAL.AnalysisProgressHanlder(backupVoiceMailDal_AnalysisProgressEvent);
            // The handler is attached just before the query because QueryDataBaseData reports each
            // record through AnalysisProgressEvent, and the handler both notifies listeners and
            // adds the record to AddVoiceMailItems. A failed query is only logged, and the method
            // still returns true.
            if (!_backupVoiceMailDal.QueryDataBaseData())
                LogMessager.WriteInfo("Compare voiceMail data, query backup data error.");
            // Detaching keeps later queries on the same backup DAL from adding records to the
            // device list again.
            _backupVoiceMailDal.AnalysisProgressEvent -= new VoiceMailDataDAL.AnalysisProgressHanlder(backupVoiceMailDal_AnalysisProgressEvent);
            //notify each collected voicemail item
            var tempList = _deviceVoiceMailDal.AddVoiceMailItems;
            // This list also holds every item the handler added during the query; those items were
            // already raised to CompareProgressEvent, so only earlier items are raised here.
            if (tempList != null && tempList.Count > 0)
            {
                foreach (VoiceMailModel item in tempList.Take(existingCount))
                {
                    if (CompareProgressEvent != null)
                        CompareProgressEvent(item);
                }
            }
            // Returns true whether or not the backup query succeeded.
            return true;
        }

        /// <summary>
        /// Find valid data event handle,callback single voicemail element
        /// </summary>
        /// <param name="model"></param>
        private void backupVoiceMailDal_AnalysisProgressEvent(VoiceMailModel model)
        {
            // Listeners are notified before the item is stored. AddVoiceMailItems must already be
            // non-null, so both public entry points create it before this handler can run.
            if (CompareProgressEvent != null)
            {
                CompareProgressEvent(model);
            }
            _deviceVoiceMailDal.AddVoiceMailItems.Add(model);
        }

        #region Dual compare

        /// <summary>
        /// Dual analysis database,compare two database datas,keep new voicemail which not exists in current device database.
        /// </summary>
        /// <returns>true:success,false:fail</returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //init backup voicemail data
            if (_backupVoiceMailDal.VoiceMailList != null && _backupVoiceMailDal.VoiceMailList.Count > 0)
                backupVoiceMailList.AddRange(_backupVoiceMailDal.VoiceMailList);
            //init device voicemail data; a phone whose voicemail cannot be read counts as empty
            if (_deviceVoiceMailDal.QueryDataBaseData() && _deviceVoiceMailDal.VoiceMailList != null)
                deviceVoiceMailList.AddRange(_deviceVoiceMailDal.VoiceMailList);
            //init compare data list
            if (_deviceVoiceMailDal.AddVoiceMailItems == null)
                _deviceVoiceMailDal.AddVoiceMailItems = new List<VoiceMailModel>();
            // AddVoiceMailItems must be created before this call, because each item is appended to
            // it through the progress handler.
            BackupAnalysisAdd();
            var tempList = _deviceVoiceMailDal.AddVoiceMailItems;
            // The count covers everything in AddVoiceMailItems, including items that were in the
            // list before this call.
            CompareDataCount = tempList != null ? tempList.Count : 0;
            return true;
        }


        /// <summary>
        /// search two set,find new and add into current database.
        /// </summary>
        private void BackupAnalysisAdd()
        {
            // backupVoiceMailList is a field that is filled with AddRange on every call, so
            // repeated calls replay earlier backup items as well.
            if (backupVoiceMailList.Count > 0)
            {
                foreach (VoiceMailModel item in backupVoiceMailList)
                {
                    // remote_uid tells one voicemail from another, as in the table merge.
                    if (!deviceVoiceMailList.Exists(d => d.RemoteUid == item.RemoteUid))
                        backupVoiceMailDal_AnalysisProgressEvent(item);
                }
            }
        }
        #endregion
    }
}
