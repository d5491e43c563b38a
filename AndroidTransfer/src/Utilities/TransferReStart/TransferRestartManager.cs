/*
 * Collects the items that failed during a transfer to an Android device, grouped by
 * MenuItemCategory, and drives a retry of that transfer. Failures arrive through AddFailedData,
 * either with a numeric CategoryDataType or with a category directly. Before RestartTransfer is
 * called, callers set backupToAndroidVM. RestartTransfer then checks that the target device is
 * connected and that its data has loaded, and only then asks the view model's transfer control to
 * retry. If the device is not connected, it subscribes to ConnectAllDeviceEvent and opens a
 * connect window, and the handler polls in the background until loading ends. IsShowReTryButton
 * derives button visibility from stopStep and the remaining failures, and ClearData returns every
 * field to its initial state.
 */
using AndroidTransfer.Model;
using AndroidTransfer.View;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AndroidMover;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Utility;
using CommonModelLibrary.WindowModel;
using System;
using System.Collections.Generic;

namespace AndroidTransfer.Utilities.TransferReStart
{
    /// <summary>
    /// 重试传输管理类
    /// </summary>
    public class TransferRestartManager
    {
        #region 字段


        /// <summary>
        /// Created lazily by GetInstance under lockObj.
        /// </summary>
        private static TransferRestartManager restartManager;


        private static object lockObj = new object();

        /// <summary>
        /// FailedData.Count counts categories, not items. GetFailedDataCount sums the items. Each
        /// list keeps its items in the order they were added.
        /// </summary>
        private Dictionary<MenuItemCategory, List<object>> FailedData = new Dictionary<MenuItemCategory, List<object>>();

        /// <summary>
        /// 配置备份数据VM
        /// </summary>
        public BackupToAndroidViewModel backupToAndroidVM;

        /// <summary>
        /// Android详细数据VM
        /// </summary>
        public ToAndroidDetailViewModel toAndroidDetailVM;

        /// <summary>
        /// 停止含缘，用来表示重新开始传输时，从哪个步骤开始
        /// </summary>
        public int stopStep = -1;


        private bool isShowReTryButton;

        /// <summary>
        /// 是否显示ReTry按钮
        /// </summary>
        public bool IsShowReTryButton {
            // The getter also writes the backing field. It resets it to false when stopStep is not
            // positive, or when stopStep is PusgAppSuccessData and no failures are recorded. Once
            // reset, it stays false until the setter is used again.
            get {
                if (stopStep > 0)
                {
                    //如何手机端传输成功，则取消显示按钮，IOS由于会清除成功数据，不做此判断
                    if (isShowReTryButton && stopStep == (int)TransferStep.PusgAppSuccessData && FailedData.Count == 0)
                    {
                        isShowReTryButton = false;
                    }
                }
                else
                {
                    isShowReTryButton = false;
                }
                return isShowReTryButton;
            }
            set
            {
                isShowReTryButton = value;
            }
        }


        /// <summary>
        /// Gates the polling loop in the connect handler. RestartTransfer sets it to true and
        /// ClearData sets it to false, so a reset during the wait makes the loop exit without
        /// retrying.
        /// </summary>
        private bool isRegisterLoadData = true;

        #endregion


        /// <summary>
        /// 获取单例对象实例
        /// </summary>
        /// <returns></returns>
        public static TransferRestartManager GetInstance()
        {
          
            lock (lockObj)
            {
                if (restartManager == null)
                {
                    restartManager = new TransferRestartManager();
                }
                return restartManager;
            }
        }

        /// <summary>
        /// 添加元素
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="data"></param>
        public void AddFailedData(int dataType, Object data)
        {
            // Types with no case below keep None and are dropped without being recorded.
            var itemType = MenuItemCategory.None;
            switch (dataType)
            {
                case (int)CategoryDataType.App:
                    itemType = MenuItemCategory.Apk;
                    break;
                case (int)CategoryDataType.Music:
                    itemType = MenuItemCategory.Music;
                    break;
                case (int)CategoryDataType.Calendar:
                    itemType = MenuItemCategory.Calendar;
                    break;
                case (int)CategoryDataType.CallHistory:
                    itemType = MenuItemCategory.CallHistory;
                    break;
                case (int)CategoryDataType.Contact:
                    itemType = MenuItemCategory.Contacts;
                    break;
                case (int)CategoryDataType.Documents:
                    itemType = MenuItemCategory.Document;
                    break;
                case (int)CategoryDataType.iBooks:
                    itemType = MenuItemCategory.iBooks;
                    break;
                case (int)CategoryDataType.Photo:
                    itemType = MenuItemCategory.PhotoLibrary;
                    break;
                case (int)CategoryDataType.Ringtones:
                    itemType = MenuItemCategory.RingTones;
                    break;
                case (int)CategoryDataType.SMS:
                    itemType = MenuItemCategory.Message;
                    break;
                case (int)CategoryDataType.VideoPhoto:
                    itemType = MenuItemCategory.Movies;
                    break;
                default:
                    break;
            }
            if (itemType != MenuItemCategory.None)
            {
                AddFailedData(itemType, data);
            }
        }

        public void AddFailedData(MenuItemCategory itemType, Object data)
        {
            // A category's list is created on its first failure; later failures are appended to
            // it.
            if (FailedData.ContainsKey(itemType))
            {
                FailedData[itemType].Add(data);
            }
            else
            {
                var dataList = new List<object>();
                dataList.Add(data);
                FailedData.Add(itemType, dataList);
            }
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers alter the manager's state.
        /// </summary>
        public Dictionary<MenuItemCategory, List<object>> GetFailedData()
        {
            return FailedData;
        }
        /// <summary>
        /// Example: 3 failed Music items and 2 failed Contacts give 5, while FailedData.Count is 2.
        /// </summary>
        public int GetFailedDataCount()
        {
            int count = 0;
            foreach (KeyValuePair<MenuItemCategory, List<object>> kv in FailedData)
            {
                count += kv.Value.Count;
            }
            return count;
        }


        /// <summary>
        /// 执行重试传输。由于加载手机数据需要时间，所以对连接设备时候需要增加监听。连接成功后再执行
        /// </summary>
        public void RestartTransfer()
        {
            // Nothing is retried without a view model, or when the stop step was
            // PusgAppSuccessData and no failures are recorded; the step and category count are
            // logged instead.
            if (backupToAndroidVM == null || (stopStep == (int)TransferStep.PusgAppSuccessData && FailedData.Count == 0))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo($"Backup to android: retry: step:{ stopStep} count:{FailedData.Count}");
                return;
            }
            var ss = GetFailedDataCount(); 
            //判断设备是否连接
            if (!DeviceManager.getInstence().IsConnectedDevice(backupToAndroidVM.targetDevice.IPAddressPort))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Retry Transfer: device is not connect.");
                // Removing before adding keeps a single subscription however often RestartTransfer
                // runs while disconnected.
                RadioNotification.getInstence().ConnectAllDeviceEvent -= TransferRestartManager_ConnectAllDeviceEvent;
                RadioNotification.getInstence().ConnectAllDeviceEvent += TransferRestartManager_ConnectAllDeviceEvent;
                isRegisterLoadData = true;
                // The retry then continues from the connect handler once the target device
                // connects.
                ToolsHelperView.OpenTipsWindow(new ConnectView(true), "wificonnect");
                return;
            }
            // IsLoadDeviceData returns true while the device data is still loading. In that case
            // the user gets a message and no retry starts.
            if (!IsLoadDeviceData())
            {
                // The same two calls, in the same order, are made by the connect handler after
                // loading finishes.
                backupToAndroidVM.transferControl.AnimationComplete(null, false);
                backupToAndroidVM.transferControl.RetryTransfer();
                GC.Collect();
            }
            else
            {

                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_TargetDevice_Loading_devicedata"), backupToAndroidVM.targetDevice.DeviceName), ButtonType.Ok, false, "", ImageType.Alert);
            }
        }


        /// <summary>
        /// 连接设备回调
        /// </summary>
        /// <param name="connectedType"></param>
        /// <param name="seriaNumber"></param>
        private void TransferRestartManager_ConnectAllDeviceEvent(MenuTabEnum connectedType, string seriaNumber)
        {
            // Reacts only to an Android connection whose non-empty serial number matches the
            // target device.
            if (connectedType == MenuTabEnum.AndroidDevice && !string.IsNullOrEmpty(seriaNumber) && backupToAndroidVM?.targetDevice != null &&
                backupToAndroidVM.targetDevice.SerialNumber == seriaNumber)
            {
                // Unsubscribed first, so one RestartTransfer call leads to at most one polling
                // loop.
                RadioNotification.getInstence().ConnectAllDeviceEvent -= TransferRestartManager_ConnectAllDeviceEvent;
                // The loop runs through FunctionInvoke.InvokeByTaskFactory, sleeping 2 s before
                // each check. Example: if loading ends 5 s after connecting, the checks at 2 s and
                // 4 s continue, and the check at 6 s retries. If ClearData has run in the
                // meantime, the loop ends without retrying.
                FunctionInvoke.InvokeByTaskFactory(() =>
                {
                    while (true)
                    {
                        System.Threading.Thread.Sleep(2000);
                        if (isRegisterLoadData)
                        {
                            if (IsLoadDeviceData())
                            {
                                continue;
                            }
                            backupToAndroidVM.transferControl.AnimationComplete(null, false);
                            backupToAndroidVM.transferControl.RetryTransfer();
                        }
                        break;
                    }
                }, 0);
            }
        }


        /// <summary>
        /// Returns true only when a detail view model exists for the target serial number and has
        /// not completed initialisation. A missing main or detail view model counts as loaded.
        /// Requires backupToAndroidVM to be set.
        /// </summary>
        private bool IsLoadDeviceData()
        {
            bool isLoading = false;
            HomeMainViewModel hm = ProgramCaches.getInstence().MainWindowVM;
            if (hm != null)
            {
                var vm = hm.GetAndroidDetailManageViewModel(backupToAndroidVM.targetDevice.SerialNumber);

                if (vm != null)
                {
                    isLoading = !vm.IsInitComplete;
                }
            }
            return isLoading;
        }

        /// <summary>
        /// 重置参数
        /// </summary>
        /// <param name="isDeleteFolder">true：删除临时文件夹，false:不做任何操作</param>
        public  void ClearData(bool isDeleteFolder = false)
        {
            // The folder is deleted only when the selected backup is explicitly not an iTunes
            // backup and has a path. A null selection skips deletion, and any exception is
            // swallowed so the reset continues.
            if (isDeleteFolder)
            {
                string backupFolder = "";
                try
                {
                    if (backupToAndroidVM?.selectBackup?.IsiTunes == false)
                    {
                        backupFolder = backupToAndroidVM?.selectBackup?.FolderPath;
                        if (!string.IsNullOrEmpty(backupFolder))
                        {
                            System.IO.Directory.Delete(backupFolder, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            // Unsubscribed so that a device connecting later no longer starts a retry.
            RadioNotification.getInstence().ConnectAllDeviceEvent -= TransferRestartManager_ConnectAllDeviceEvent;

            FailedData.Clear();
            toAndroidDetailVM = null;
            stopStep = -1;
            backupToAndroidVM = null;
            // Because stopStep is now -1, the next read of IsShowReTryButton still returns false
            // and resets the field, until stopStep is set to a positive step.
            IsShowReTryButton = true;
            isRegisterLoadData = false;
        }
    }
}
