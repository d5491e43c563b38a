/*
 * Loads an iOS device's call history from a local backup and converts it into call-log records for
 * sending to an Android device. Construction looks up the device, starts a backup if none is
 * running and waits for the backup-complete event. That handler creates the database accessor and
 * calls GetDatas, which reads on a worker thread while each parsed record is appended to
 * CacheCallHistorys on the UI thread. GetToDeviceContent later maps that cache, record by record,
 * into HTTP call-log models, choosing the date conversion and a type code for each. The empty
 * overrides and fixed return values mean this view offers no export, import, search or selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncLibrary.CPod;
using SqliteDAO.Model;
using AndroidTransfer.Utilities;
using System.IO;
using System.Windows;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class CallHistoryViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Null until the backup-complete handler assigns it, and GetDatas dereferences it.
        /// </summary>
        SqliteDAO.DeviceData.CallHistoryDataDAL _callHistoryDAL;

        public SqliteDAO.DeviceData.CallHistoryDataDAL CallHistoryDAL
        {
            get { return _callHistoryDAL; }
            set { _callHistoryDAL = value; }
        }

        private bool isEncryted; //备份文件是否加密
        /// <summary>
        /// Filled only by the analysis-progress handler during a query. GetOperationItems hands out
        /// this list itself rather than a copy.
        /// </summary>
        List<Model.CallHistoryItemModel> CacheCallHistorys = new List<Model.CallHistoryItemModel>();
        private string currentDeviceBackupPath = "";
        public CallHistoryViewModel(Model.MenuItemModel menuItem)
            : base(menuItem)
        {
            _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItem.SerialNo);
            // Without a device the view stays empty: no backup is started and no backup-complete
            // handler is attached.
            if (_ipod == null) return;
            string uuid = _ipod.DeviceInfo.SerialNumberForHashing;
            currentDeviceBackupPath = ToolsHelperView.GetDeviceBackupPath(uuid);
            //备份,关联备份完成事件
            BackupIOSDeviceManager bManager = BackupIOSDeviceManager.getInstence();
            // Subscribing before the backup starts ensures this handler is attached when the
            // completion notice is raised. When a backup is already running, no new one is started
            // and this view waits for the running one's notice.
            bManager.BackupCompleteNoticeEvent += new BackupIOSDeviceManager.BackupCompleteNoticeHandler(BackupManager_BackupCompleteNoticeEvent);
            if (!bManager.isBackupDevice)
            {
                bManager.BackupDeviceData(_ipod);
            }
            if (System.Windows.Application.Current == null) return;
            // The encrypted-backup helper is reached through the UI dispatcher, so its request
            // handler is attached on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BackupEncrytedWindowHelper.GetInstance(_ipod.DeviceInfo.DeviceName, _ipod.DeviceInfo.DeviceType.ToString()).BackupEncrytedRequestEvent += new View.WindowView.BackupEncrytedWindow.BackupEncrytedRequestHandle(BackupEncrytedWindow_BackupEncrytedRequestEvent);
            }), null);
        }

        /// <summary>
        /// 数据是否加密
        /// </summary>
        /// <param name="filePath">底层数据库文件</param>
        /// <returns></returns>
        private bool IsEncryted(string filePath)
        {
            // Returns false unless the info dictionary at currentDeviceBackupPath holds a non-null
            // IsEncrypted entry; the filePath argument is not consulted.
            bool isEncry = false;
            Dictionary<string, object> dicPListInfo = ToolsHelperView.GetInfoDic(currentDeviceBackupPath);
            if (dicPListInfo != null && dicPListInfo.Count > 0 && dicPListInfo.ContainsKey("IsEncrypted") && dicPListInfo["IsEncrypted"] != null)
            {
                isEncry = Convert.ToBoolean(dicPListInfo["IsEncrypted"]);
            }
            return isEncry;
        }
        private void WaitMainWindowEncrytedTips()
        {
            // Polls once a second, blocking the calling thread, until the main window object
            // exists. If the application has shut down, it stops polling and still goes on to open
            // the error window.
            while (true)
            {
                bool isWait=true;
                if(Application.Current==null)
                    break;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ProgramCaches.getInstence().MainWindowObject != null)
                    {
                        isWait = false;
                    }
                }),null);
                if (!isWait)
                    break;
                System.Threading.Thread.Sleep(1000);
            }
            ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("ReadDBError"), menuItemModel.MenuItemName), ButtonType.Ok, false, "", ImageType.Alert);
        }
        #region 实现接口
        public void GetDatas()
        {
            // All loading runs on a named background thread so the query and parsing do not block
            // the UI. The flags and buttons set here are restored after the try block, whether or
            // not the query throws.
            System.Threading.Thread cacthRequestThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                if (_ipod == null) return;
                if (Application.Current == null) return;
                IsDataLoading = Visibility.Visible;
                SetDetailToolsBtnEnable(false);
                UpdateLoadDataProgress();
                menuItemModel.IcloudVisibiliy = Visibility.Collapsed;
                try
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query callHistory from backup");
                    bool initRes = false;
                    // The constructor may have left the path empty, so it is resolved again from
                    // the device's hashing serial. If the path is still empty, no database is
                    // opened.
                    if (string.IsNullOrEmpty(currentDeviceBackupPath))
                    {
                        currentDeviceBackupPath = ToolsHelperView.GetDeviceBackupPath(_ipod.DeviceInfo.SerialNumberForHashing);
                    }
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Current Backup Path:" + currentDeviceBackupPath);
                    if (!string.IsNullOrEmpty(currentDeviceBackupPath))
                    {
                        initRes = CallHistoryDAL.InitNormalDataBase(currentDeviceBackupPath);
                    }
                    if (initRes == true)
                    {
                        // The progress handler is attached only around QueryDataBaseData. Records
                        // therefore reach CacheCallHistorys during this query alone, and the
                        // handler is not left on the accessor.
                        CallHistoryDAL.AnalysisProgressEvent += new SqliteDAO.DeviceData.CallHistoryDataDAL.AnalysisProgressHanlder(SMSDAL_AnalysisProgressEvent);
                        initRes = CallHistoryDAL.QueryDataBaseData();
                        CallHistoryDAL.AnalysisProgressEvent -= new SqliteDAO.DeviceData.CallHistoryDataDAL.AnalysisProgressHanlder(SMSDAL_AnalysisProgressEvent);
                    }
                    if ((CacheCallHistorys != null))
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Query call from backup end.count:" + CacheCallHistorys.Count);
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device call Is Error. Exception:" + ex.Message);
                }
                menuItemModel.IsBtnEnabled = true;
                StatisticalData();
                IsDataLoading = Visibility.Collapsed;
                SetDetailToolsBtnEnable(true);
                LoadComplete();
                // Runs last so the menu icon reflects the encryption flag after loading ends,
                // whether or not any rows were read.
                BackupEncrytedWindow_BackupEncrytedRequestEvent();
            }));
            cacthRequestThread.Name = "CallRefreshThread";
            cacthRequestThread.Start();
        }

        void SMSDAL_AnalysisProgressEvent(SqliteDAO.Model.CallHistoryModel smsItem)
        {
            if (System.Windows.Application.Current == null) return;
            Model.CallHistoryItemModel callItemVM = new Model.CallHistoryItemModel(smsItem);
            if (System.Windows.Application.Current != null)
            {
                // Invoke is synchronous, so the query thread waits until each record is added on
                // the UI thread, and the list is only changed there.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CacheCallHistorys.Add(callItemVM);
                }), null);
            }
        }

        private void StatisticalData()
        {
            int totalCount = CacheCallHistorys.Count;
            // Reports the cache size as the total count, with zero as the second count.
            StatisticalDatas(totalCount, 0);
        }

        public List<AdHttpCommLibrary.Model.HttpCallLogModel> GetToDeviceContent(bool isAllItem)
        {
            List<Model.CallHistoryItemModel> operationItems = GetOperationItems(isAllItem);
            // Returns null, not an empty list, to signal that there is nothing to send.
            if (operationItems == null || operationItems.Count == 0)
            {
                return null;
            }
            List<AdHttpCommLibrary.Model.HttpCallLogModel> httpCalls = new List<AdHttpCommLibrary.Model.HttpCallLogModel>();
            foreach (Model.CallHistoryItemModel callModel in operationItems)
            {
                AdHttpCommLibrary.Model.HttpCallLogModel apkCall = this.CreateAPKCallModel(callModel._callHistoryModel);
                if (apkCall != null)
                {
                    httpCalls.Add(apkCall);
                }
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Get ios to android {0} data to device,data count:{1}", menuItemModel.MenuItemName, httpCalls.Count));
            return httpCalls;
        }
        /// <summary>
        /// 底层数据库通话记录模型转设备中间层通话记录模型
        /// </summary>
        /// <param name="dalCallModel">底层数据库通话记录模型</param>
        /// <returns>设备传输中间层使用的通话记录模型</returns>
        private AdHttpCommLibrary.Model.HttpCallLogModel CreateAPKCallModel(CallHistoryModel dalCallModel )
        {
            AdHttpCommLibrary.Model.HttpCallLogModel apkCallModel = new AdHttpCommLibrary.Model.HttpCallLogModel();
            apkCallModel.number = dalCallModel.Address;
            apkCallModel.duration = dalCallModel.Duration.ToString();
            // Major iOS versions above 7 go through GetMiliFromTimeStamp2001To1970 and older ones
            // through GetMiliTimeFromStamp1970. For a version string "8.1" the major is 8 and the
            // first path is taken, while "7.1" takes the second.
            if (ToolsHelper.Tool.CommonTools.ConverStringToVersion(_ipod.DeviceInfo.Version).Major > 7)
            {
                apkCallModel.Date = SqliteDAO.Utility.CommonTool.GetMiliFromTimeStamp2001To1970(dalCallModel.Date).ToString();
            }
            else
            {
                apkCallModel.Date = SqliteDAO.Utility.CommonTool.GetMiliTimeFromStamp1970(dalCallModel.Date).ToString();
            }
            // The initial "1" is always replaced below. Missed, rejected and cancelled calls,
            // including outgoing cancels, map to "5", and received calls to "1". Unanswered
            // outgoing calls map to "2", the NoAudioInCome and NoCarrierRing flags to "4", and
            // every other flag to "10".
            apkCallModel.type = "1";
            if ((dalCallModel.CallingType == CallingFlags.InCCMissCall) || (dalCallModel.CallingType == CallingFlags.InCCReject)
                || (dalCallModel.CallingType == CallingFlags.InCCCancel)
                || (dalCallModel.CallingType == CallingFlags.OutCCCancel))
            {
                apkCallModel.type = "5";
            }
            else if (dalCallModel.CallingType == CallingFlags.InCCReceived)
            {
                apkCallModel.type = "1";
            }
            else if (dalCallModel.CallingType == CallingFlags.OutCCNoAnswer)
            {
                apkCallModel.type = "2";
            }
            else if ((dalCallModel.CallingType == CallingFlags.NoAudioInCome) || (dalCallModel.CallingType == CallingFlags.NoCarrierRing))
            {//语音信箱
                apkCallModel.type = "4";
            }
            else
            {
                apkCallModel.type = "10";
            }
            return apkCallModel;
        }

        private List<Model.CallHistoryItemModel> GetOperationItems(bool isAllItem )
        {

            List<Model.CallHistoryItemModel> operationItems = null;
            // Both values of isAllItem select the whole cache. The count of what is returned is
            // stored in totalCount and logged.
            if (isAllItem)
            {
                operationItems = CacheCallHistorys;
            }
            else
            {
                operationItems = CacheCallHistorys;
            }
            if (operationItems != null && operationItems.Count() > 0)
            {
                this.totalCount = operationItems.Count();
                ToolsHelper.SysLog.LogMessager.WriteInfo("CallHistory Total Count:" + this.totalCount);
                return operationItems;
            }
            // An empty cache also yields null, so GetToDeviceContent returns null in that case.
            return null;
        }


        /// <summary>
        /// 备份完成通知,读取通话记录
        /// </summary>
        void BackupManager_BackupCompleteNoticeEvent()
        {
            // Unsubscribing first makes the handler run once per view, so a later backup does not
            // create another accessor and reload.
            BackupIOSDeviceManager.getInstence().BackupCompleteNoticeEvent -= new BackupIOSDeviceManager.BackupCompleteNoticeHandler(BackupManager_BackupCompleteNoticeEvent);
            // The accessor is built from the device's iOS version, parsed from its version string.
            // GetDatas then starts the background load.
            CallHistoryDAL = new SqliteDAO.DeviceData.CallHistoryDataDAL(ToolsHelper.Tool.CommonTools.ConverStringToVersion(_ipod.DeviceInfo.Version));
            if (CallHistoryDAL != null)
            {
                GetDatas();
            }
        }
        /// <summary>
        /// 获取是否加密并改变菜单状态
        /// </summary>
        /// <returns></returns>
        private bool BackupEncrytedWindow_BackupEncrytedRequestEvent()
        {
            // Reads the shared flag set by the encrypted-backup helper and switches the menu icon
            // between the locked image and callhistory.png under the menu dictionary path.
            isEncryted = BackupEncrytedWindowHelper.isBuckupEncryted;
            if (isEncryted)
            {
                menuItemModel.ImagePath = LanguageResManager.GetResourceValue("iOSToAndroidMenuLocked");
            }
            else
            {
                menuItemModel.ImagePath = LanguageResManager.GetResourceValue("DeviceViewMenuDictPath") + "callhistory.png";
            }
            return isEncryted;
        }
        #endregion
        #region 实现基类方法

        /// <summary>
        /// Deleting is not offered: nothing is removed and false is returned. Refresh does nothing.
        /// </summary>
        public bool Delete()
        {
            return false;
        }

        public void Refresh()
        {
        }

        #endregion

        #region 实现抽象方法
        public override void AddData()
        {
        }

        public override void AddToiTunes(bool isAllExport)
        {
        }

        public override void ExportToPC(bool isAllExport)
        {
        }

        public override void ImportToDevice()
        {
        }

        /// <summary>
        /// No selection or search exists here; these methods report zero selected items and no
        /// match.
        /// </summary>
        public override int GetSelectCount()
        {
            return 0;
        }

        public override bool SearchData(string searchContent)
        {
            return false;
        }

        public override void PreViewData()
        {
        }
        #endregion
        public override void MoveToIOSDevice(bool isAll)
        {
        }
    }
}
