using System.Collections.Generic;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// sms data compare
    /// </summary>
    public class SMSMediator : AbstractMediator
    {
        /// <summary>
        /// Handlers receive each conversation that was judged missing on the phone, after the whole
        /// backup scan has finished.
        /// </summary>
        public delegate void CompareProgressHanlder(SMSChatModel contactItem);
        public event CompareProgressHanlder CompareProgressEvent;

        SMSDataDAL _backupSMSDal = null;
        SMSDataDAL _deviceSMSDal = null;

        public SMSMediator(SMSDataDAL backupSMSDAL, SMSDataDAL deviceSMSDAL)
            : base(backupSMSDAL, deviceSMSDAL)
        {
            _backupSMSDal = backupSMSDAL;
            _deviceSMSDal = deviceSMSDAL;
        }

        //get device all old data  second add new data
        List<SMSChatModel> deviceSMSList = new List<SMSChatModel>();
        List<SMSChatModel> backupSMSList = new List<SMSChatModel>();

        /// <summary>
        /// analysis replace data
        /// check the device's data that is changed or not.
        /// then，execute the delegate.then，handle the changed data of device
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            //query device's sms data
            if (!_deviceSMSDal.QueryDataBaseData())
            {
                // Without the phone messages every backup conversation would be added whole as a
                // duplicate, so the compare stops and reports the failure.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query sms data, query backup data error.");
                return false;
            }

            //add current device's sms list
            if (_deviceSMSDal.SMSItemList != null && _deviceSMSDal.SMSItemList.Count > 0)
            {
                // Contact names are matched before the copy because conversations are later paired
                // by ContactName alone.
                _deviceSMSDal.MatchContactName();
                deviceSMSList.AddRange(_deviceSMSDal.SMSItemList);
            }

            if (_deviceSMSDal.AddSMSItemList == null)
            {
                // The per-message callbacks add to this list, so it has to exist before the backup
                // query starts raising events.
                _deviceSMSDal.AddSMSItemList = new List<SMSChatModel>();
            }

            //register backup sms analysis event
            //when analysis backup file,you will get analysis sms progress
            _backupSMSDal.AnalysisProgressEvent += new SMSDataDAL.AnalysisProgressHanlder(_backupSMSDal_AnalysisProgressEvent);

            //query backup sms data
            if (!_backupSMSDal.QueryDataBaseData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare sms data, query backup data error.");
            }

            //query backup deleted sms data
            if (!_backupSMSDal.QueryDataBaseDelData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare sms data, query backup delete data error.");
            }

            // The backup side needs the same name matching, or its ContactName values would never
            // equal the phone's.
            _backupSMSDal.MatchContactName();

            //create the backup all sms data
            _backupSMSDal.CreateSMSAllData();

            //unregister backup sms analysis event
            _backupSMSDal.AnalysisProgressEvent -= new SMSDataDAL.AnalysisProgressHanlder(_backupSMSDal_AnalysisProgressEvent);

            // Handlers are only raised after unsubscribing, so they see the final list and not a
            // partial one.
            if (_deviceSMSDal.AddSMSItemList != null && _deviceSMSDal.AddSMSItemList.Count > 0)
            {
                foreach (SMSChatModel item in _deviceSMSDal.AddSMSItemList)
                {
                    if (CompareProgressEvent != null)
                    {
                        CompareProgressEvent(item);
                    }
                }
            }

            // True once the phone messages are read; backup query failures are only logged.
            return true;
        }

        private void _backupSMSDal_AnalysisProgressEvent(SMSChatModel model)
        {
            AddToDeviceCompareList(model);
        }

        private void AddToDeviceCompareList(SMSChatModel model)
        {
            // When the phone has no messages, each backup conversation is added whole, with no
            // duplicate check inside the add list.
            if (deviceSMSList.Count == 0)
            {
                _deviceSMSDal.AddSMSItemList.Add(model);
            }
            else
            {
                SMSChatModel smsChatModel = deviceSMSList.Find(delegate(SMSChatModel d)
                {
                    // Conversations are paired by the first phone conversation with the same
                    // ContactName; later ones with that name are never looked at.
                    return d.ContactName == model.ContactName;
                });

                if (smsChatModel == null)
                {
                    _deviceSMSDal.AddSMSItemList.Add(model);
                    return;
                }

                List<MessageModel> deviceMsgModelList = smsChatModel.MsgModelList;
                List<MessageModel> backupMsgModelList = model.MsgModelList;

                // A phone conversation with no message list takes the backup conversation only
                // when the backup actually has messages.
                if (deviceMsgModelList == null)
                {
                    if (backupMsgModelList != null && backupMsgModelList.Count > 0)
                    {
                        _deviceSMSDal.AddSMSItemList.Add(model);
                    }
                }
                else
                {
                    if (backupMsgModelList != null && backupMsgModelList.Count > 0)
                    {
                        List<MessageModel> msgModelList = new List<MessageModel>();

                        foreach (MessageModel item in backupMsgModelList)
                        {

                            MessageModel msgModel = deviceMsgModelList.Find(delegate(MessageModel d)
                            {
                                // Messages match on text alone, so two messages with the same text
                                // at different times count as one.
                                return d.MsgText == item.MsgText;
                            });

                            if (msgModel == null)
                            {
                                msgModelList.Add(item);
                            }
                        }

                        if (msgModelList.Count > 0)
                        {
                            // This overwrites the backup model's own list, so afterwards it holds
                            // only the messages missing on the phone.
                            model.MsgModelList = msgModelList;

                            _deviceSMSDal.AddSMSItemList.Add(model);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For compare sms, query and analyze the infomation for the backup and device.
        /// backup to the phone, there will be a problem that the repetition of sms
        /// So there does the comparation
        /// </summary>
        /// <returns>successful or not</returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            // Reads the backup list as it stands and does not query it again, so the backup must
            // already be loaded; deleted backup messages are not included here, unlike the other
            // mediators.
            if (_backupSMSDal.SMSItemList != null && _backupSMSDal.SMSItemList.Count > 0)
            {
                backupSMSList.AddRange(_backupSMSDal.SMSItemList);
            }

            //query device's sms data
            if (!_deviceSMSDal.QueryDataBaseData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("BackupAnalysisCompare sms data, query backup data error.");
                return false;
            }

            //add current device's sms list
            if (_deviceSMSDal.SMSItemList != null && _deviceSMSDal.SMSItemList.Count > 0)
            {
                _deviceSMSDal.MatchContactName();
                deviceSMSList.AddRange(_deviceSMSDal.SMSItemList);
            }

            if (_deviceSMSDal.AddSMSItemList == null)
            {
                _deviceSMSDal.AddSMSItemList = new List<SMSChatModel>();
            }

            BackupAnalysisAdd();

            // Total number of conversations to write back; the ternary cannot hit its zero branch
            // because the list was just created.
            CompareDataCount = _deviceSMSDal.AddSMSItemList == null ? 0 : _deviceSMSDal.AddSMSItemList.Count;

            return true;
        }

        private void BackupAnalysisAdd()
        {
            if (backupSMSList.Count > 0)
            {
                foreach (SMSChatModel item in backupSMSList)
                {
                    AddToDeviceCompareList(item);
                }
            }
        }
    }
}
