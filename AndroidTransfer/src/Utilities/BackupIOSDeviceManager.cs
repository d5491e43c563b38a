/*
 * Runs one iOS device backup through ToolsHelper's DeviceBackUp and reports when it ends.
 * BackupDeviceData marks a backup as running, prepares the target folder, subscribes to the tool's
 * progress, error and completion events, and calls PrepareBackUp. Every path that ends the run
 * goes through CompleteBackup, which unsubscribes, re-enables the skin menu on the UI thread,
 * clears the running flag and raises BackupCompleteNoticeEvent.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using SyncLibrary;
using ToolsHelper.Backup;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities
{
    public class BackupIOSDeviceManager
    {
        /// <summary>
        /// Created on the first getInstence call and reused afterwards.
        /// </summary>
        private static BackupIOSDeviceManager _instence;
        /// <summary>
        /// Tool for the current run. It is replaced on each BackupDeviceData call and not cleared
        /// afterwards, so CompleteBackup can still unsubscribe from it.
        /// </summary>
        private DeviceBackUp deviceBackupTool;


        public delegate void BackupCompleteNoticeHandler();
        public event BackupCompleteNoticeHandler BackupCompleteNoticeEvent;

        public static BackupIOSDeviceManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new BackupIOSDeviceManager();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// True from the start of BackupDeviceData until CompleteBackup reaches its end.
        /// </summary>
        public bool isBackupDevice = false;

        #region 备份设备数据

        public void BackupDeviceData(IPod _ipod)
        {
            isBackupDevice = true;
            LogMessager.WriteInfo("backup device data. ");
            // The target folder comes from RecoverySingle. An empty path ends the run at once
            // through CompleteBackup, so the usual completion steps still run.
            string localDevicePath = RecoverySingle.CreateInstence().BackupPath;
            if (String.IsNullOrEmpty(localDevicePath))
            {
                LogMessager.WriteInfo("Bckup save path is null.");
                CompleteBackup();
                return;
            }
            if (!System.IO.Directory.Exists(localDevicePath))
            {
                System.IO.Directory.CreateDirectory(localDevicePath);
            }
            // The device is identified by its SerialNumberForHashing; the tool is created with
            // PipeType.Win.
            deviceBackupTool = new DeviceBackUp((_ipod.DeviceInfo.SerialNumberForHashing), ToolsHelper.Backup.PipeType.Win);
            deviceBackupTool.BackupPath = localDevicePath;
            deviceBackupTool.ProgressValueEvent += new DeviceBackUp.ProgressValueHandler(sourceDeviceBackupTool_ProgressValueEvent);
            deviceBackupTool.ProgressErrorEvent += new DeviceBackUp.ProgressErrorHandler(sourceDeviceBackupTool_ProgressErrorEvent);
            deviceBackupTool.ProgressCompleteEvent += new DeviceBackUp.ProgressCompleteHandler(sourceDeviceBackupTool_ProgressCompleteEvent);


            try
            {
                // Returning normally here doesn't end the run. Only the completion or error
                // handler, or an exception from PrepareBackUp, calls CompleteBackup.
                deviceBackupTool.PrepareBackUp(); //Just Using For One Device.
            }
            catch(Exception ex)
            {
                LogMessager.WriteInfo("----error----: Backup device unknow error:" + ex.StackTrace.ToString() + ex.Message);
                CompleteBackup();
                return;
            }
        }

        void sourceDeviceBackupTool_ProgressValueEvent(int provalue)
        {
        }

        void sourceDeviceBackupTool_ProgressCompleteEvent()
        {
            CompleteBackup();
        }

        /// <summary>
        /// Takes the first extra parameter as the error code, or "-2" when none is passed. Codes -1
        /// and 1 use backup_error_text_1; every other code is formatted into backup_error_text_2.
        /// messID is logged and the run finishes.
        /// </summary>
        void sourceDeviceBackupTool_ProgressErrorEvent(string messID, params object[] parms)
        {
            LogMessager.WriteInfo("backup error:" + messID);
            string keyReturn = "";
            if (parms != null && parms.Count() > 0)
            {
                keyReturn = parms[0].ToString();
            }
            else
            {
                keyReturn = "-2";
            }

            if (keyReturn == "-1" || keyReturn == "1")
            {
                string showMess = LanguageResManager.GetResourceValue("backup_error_text_1");
            }
            else if (keyReturn == "-36" || keyReturn == "36")
            {
                string showMess = string.Format(LanguageResManager.GetResourceValue("backup_error_text_2"), keyReturn);
            }
            else
            {
                string showMess = string.Format(LanguageResManager.GetResourceValue("backup_error_text_2"), keyReturn);
            }
            CompleteBackup();
        }

        
        /// <summary>
        /// Removing handlers with new delegate instances works because delegates compare equal by
        /// target and method. Without a WPF application it returns right after that, leaving
        /// isBackupDevice true and raising no event. Otherwise it re-enables the skin menu on the
        /// UI thread, forces a garbage collection, clears the flag and notifies listeners.
        /// </summary>
        private void CompleteBackup()
        {
            LogMessager.WriteInfo("----backup end----: Backup completed.");
            if (deviceBackupTool != null)
            {
                deviceBackupTool.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(sourceDeviceBackupTool_ProgressValueEvent);
                deviceBackupTool.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(sourceDeviceBackupTool_ProgressErrorEvent);
                deviceBackupTool.ProgressCompleteEvent -= new DeviceBackUp.ProgressCompleteHandler(sourceDeviceBackupTool_ProgressCompleteEvent);
            }
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgramCaches.getInstence().MainWindowVM.IsSkinMenuEnabled = true;
            });
            
            System.GC.Collect();

            isBackupDevice = false;
            if (BackupCompleteNoticeEvent != null)
            {
                BackupCompleteNoticeEvent();
            }
        }
        #endregion
    }
}
