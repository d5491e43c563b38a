/*
 * Runs a Wi-Fi backup of one device in two stages and reports progress, errors and completion
 * through events. BackupDevice takes the shared WiFiDaemoDeviceManager slot, copies the previous
 * backup into backupTemp and starts DeviceBackUp there. Its completion handler writes Info.plist
 * and calls BackupMedia, which adds media on a background thread, removes the previous backup,
 * copies the result to a timestamped folder and frees the slot. Failures go through
 * BackupDeviceError. StopCurrentBackup sets IsSkip, which both stages check between steps.
 */
using System;
using System.Threading;
using System.IO;
using IPhoneConnector;
using SyncLibrary.Parsers.Backup;
using AirBackupManager.Manager;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using ToolsHelper.Backup;
using System.Runtime;
using System.Runtime.ExceptionServices;

namespace AirBackupManager.Utility
{
    using ToolsHelper.Model;
    using ToolsHelper.Plist;
    using SysLog = ToolsHelper.SysLog;

    using AirBackupManager.Model;

    public class WifiBackupHelper
    {
        /// <summary>
        /// First-stage tool. Its three events are attached in BackupDevice and detached in
        /// BackupDeviceComplete or BackupDeviceError, so a finished run raises nothing further
        /// here.
        /// </summary>
        private DeviceBackUp deviceBackupTool;
        public delegate void ProgressErrorMessageHandler(string errcode, string errDescription);
        public event ProgressErrorMessageHandler ProgressErrorMessageEvent;

        public delegate void ProgressValueHandler(double provalue);
        public event ProgressValueHandler ProgressValueEvent;

        public delegate void BackUpCompeleteHandler(bool complete);
        public event BackUpCompeleteHandler BackUpCompleteEvent;

        /// <summary>
        /// Media-stage tool, created for each BackupMedia run; it is kept as a field so
        /// StopCurrentBackup can set its IsSkip.
        /// </summary>
        private DeviceBackupDataTool _backupDataTool;

        public WifiDeviceModel backupPod;

        /// <summary>
        /// Stop flag read between steps. StopCurrentBackup sets it, and only BackupDevice clears
        /// it, at its start.
        /// </summary>
        bool _isSkip;

        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }

        /// <summary>
        /// Source folder of the previous backup that GetLastBackupPath copied into the temp area;
        /// BackupMedia deletes it once the media stage has finished.
        /// </summary>
        string _lastBackupPath = "";
        public WifiBackupHelper(WifiDeviceModel ipod)
        {
            backupPod = ipod;
        }

        /// <summary>
        /// Starts the first stage. Results arrive later through BackupDeviceComplete or
        /// BackupDeviceError, not through this method's return.
        /// </summary>
        public void BackupDevice(bool isRetry = false)
        {
            try
            {
                SysLog.LogMessager.WriteInfo("performing a backup");
                // Clearing IsSkip here discards a stop requested before this call.
                IsSkip = false;

                string backupDir = SettingTools.GetInstance().BackupPath;
                SysLog.LogMessager.WriteInfo("backup path: " + backupDir);
                if (string.IsNullOrEmpty(backupDir))
                {   
                    ProgressErrorMessageEvent?.Invoke("-1001", "BackupPath is null");
                    return;
                }
                if (!Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                }
                string tempDir = Path.Combine(backupDir, "backupTemp");
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                // Only a stop arriving from another thread after the reset above is seen here.
                if (IsSkip)
                {
                    SysLog.LogMessager.WriteInfo("skip backup");
                    BackupDeviceError("-1007", new object[] { "BackupDevice Backup Skip 1!" });
                    return;
                }

                // The shared lock and _currentBackupDevice let only one device back up at a time;
                // a request while any device, this one or another, holds the slot reports
                // not-complete and returns without taking it.
                lock (WiFiDaemoDeviceManager._lockBackuping)
                {
                    if (!string.IsNullOrEmpty(WiFiDaemoDeviceManager._currentBackupDevice))
                    {
                        SysLog.LogMessager.WriteInfo("airbackup is backuping data, in-" + WiFiDaemoDeviceManager._currentBackupDevice + ", wait-" + backupPod.SerialNumber);
                        BackUpCompleteEvent?.Invoke(false);
                        return;
                    }
                    WiFiDaemoDeviceManager._currentBackupDevice = backupPod.SerialNumber;
                    //获取最后一次备份路径
                    _lastBackupPath = BakcupTools.GetLastBackupPath(backupPod, tempDir);
                    // The previous backup now sits in tempDir\<hashing serial>, so the device
                    // backup below writes on top of it in the folder BackupDeviceComplete checks.
                    // If that copy throws, the outer catch reports -1003 and BackupDeviceError
                    // frees the slot.
                    try
                    {
                        SysLog.LogMessager.WriteInfo("Wifi backup Start SerialNumber:" + backupPod.SerialNumber);
                        SysLog.LogMessager.WriteInfo("Wifi backup Start Temp path:" + tempDir);
                        deviceBackupTool = new DeviceBackUp(backupPod.SerialNumberForHashing, ToolsHelper.Backup.PipeType.LAN);
                        deviceBackupTool.BackupPath = tempDir;
                        // The handlers are attached before PrepareBackUp, so events the tool
                        // raises from that call on reach this helper.
                        deviceBackupTool.ProgressValueEvent += BackupDeviceProgress;
                        deviceBackupTool.ProgressErrorEvent += BackupDeviceError;
                        deviceBackupTool.ProgressCompleteEvent += BackupDeviceComplete;
                        deviceBackupTool.PrepareBackUp();
                    }
                    catch (System.Exception ex)
                    {
                        WiFiDaemoDeviceManager._currentBackupDevice = "";
                        BackupDeviceError("-1002", new object[] { "DeviceBackUp is Exception" });
                        SysLog.LogMessager.WriteInfo("Wifi backup device failed:" + ex.StackTrace.ToString() + ex.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                BackupDeviceError("-1003", new object[] { "BackupDevice is Exception" });
                SysLog.LogMessager.WriteInfo("BackupDevice data to IOS,create path failed.Message:" + ex.Message);
            }
            finally
            {
                SysLog.LogMessager.WriteInfo("backup completed!!!");
            }
        }


        /// <summary>
        /// Lets this method catch corrupted-state exceptions, such as access violations, under .NET
        /// Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        void BackupDeviceComplete()
        {
            // The slot stays taken through the media stage; BackupMedia or BackupDeviceError frees it.
            SysLog.LogMessager.WriteInfo("Wifi Backup complete.");

            // Detaching first keeps a late event from the tool from re-entering this helper while
            // the media stage runs.
            if (deviceBackupTool != null)
            {
                deviceBackupTool.ProgressValueEvent -= BackupDeviceProgress;
                deviceBackupTool.ProgressErrorEvent -= BackupDeviceError;
                deviceBackupTool.ProgressCompleteEvent -= BackupDeviceComplete;
            }

            if (IsSkip)
            {
                BackupDeviceError("-1007", new object[] { "BackupDeviceComplete Backup Skip 0!" });
                return;
            }

            // The same folder that GetLastBackupPath copied into and DeviceBackUp wrote to:
            // <BackupPath>\backupTemp\<hashing serial>.
            string devbackupdir = Path.Combine(SettingTools.GetInstance().BackupPath,
                "backupTemp", backupPod.SerialNumberForHashing);
            if (Directory.Exists(devbackupdir))
            {
                if (backupPod._phone != null)
                {
                    MobileBackupService mobileBackupService = CreateMobileBackup(backupPod._phone);
                    string infoPath = Path.Combine(devbackupdir, "Info.plist");

                    SysLog.LogMessager.WriteInfo("AirBackup Start Write Info Pists");
                    bool infoflag = false;
                    try
                    {
                        // Info.plist is written as a full backup. An exception is logged and
                        // treated like a false result, ending in -1004.
                        infoflag = mobileBackupService.CreateInfoPlist(infoPath, BackupTypeEnum.Full, true);
                    }
                    catch (System.Exception ex)
                    {
                        SysLog.LogMessager.Write(string.Format("CreateInfoPlist Exception:{0}",ex.ToString()), SysLog.LogMessager.LogMessageType.Error);
                    }
                    
                    if (infoflag)
                    {
                        SysLog.LogMessager.WriteInfo("AirBackup Write Info Pists Success");
                        BackupMedia();
                    }
                    else
                    {
                        BackupDeviceError("-1004", new object[] { "CreateInfoPlist is failed !" });
                    }
                }
                else
                {
                    BackupDeviceError("-1005", new object[] { "Device is null!" });
                }
            }
            else
            {
                BackupDeviceError("-1006", new object[] { "devbackupdir is not exist!" });
            }
        }

        /// <summary>
        /// Common end of every failed or skipped run, and also the tool's ProgressErrorEvent
        /// handler. It frees the shared slot, detaches the tool's handlers, then either restarts or
        /// clears backupTemp and raises ProgressErrorMessageEvent.
        /// </summary>
        void BackupDeviceError(string messID, params object[] parms)
        {
            WiFiDaemoDeviceManager._currentBackupDevice = "";

            //解绑事件
            if (deviceBackupTool != null)
            {
                deviceBackupTool.ProgressValueEvent -= BackupDeviceProgress;
                deviceBackupTool.ProgressErrorEvent -= BackupDeviceError;
                deviceBackupTool.ProgressCompleteEvent -= BackupDeviceComplete;
            }

            // errcode is parms[0]. For the calls made in this class that is the text, such as
            // "Device is null!", while messID carries the -10xx code, and both reach the event in
            // that order.
            string errcode = parms != null ? parms[0].ToString() : "";
            SysLog.LogMessager.WriteInfo(string.Format("Wifi Backup Device Data Eorror:{0},errocode:{1}", messID, errcode));

            // For -35 and -30 the tool's backup process is ended and BackupDevice starts over. The
            // slot was freed above, so the new attempt can take it; each such code starts one more
            // attempt.
            if (errcode == "-35")
            {
                deviceBackupTool.KilliMobieBackUp();

                BackupDevice(true);
                return;
            }
            else if (errcode == "-30")
            {
                deviceBackupTool.KilliMobieBackUp();

                BackupDevice(true);
                return;
            }

            // This removes all of backupTemp, including the copied previous backup, while its
            // source in _lastBackupPath stays.
            DeleteTempBackup();
            ProgressErrorMessageEvent?.Invoke(errcode, messID);
        }

        void BackupDeviceProgress(int provalue)
        {
            // The first stage fills 0 to 75: a tool value of 40 reports 30.
            var progressResult = Math.Round((provalue * 0.75),2);
            ProgressValueEvent?.Invoke(progressResult);
            System.Console.WriteLine("backup:" + provalue);
        }

        /// <summary>
        /// Sets both skip flags so each stage stops at its next check, then ends the two external
        /// backup processes by image name with TASKKILL /F. Failures are only logged.
        /// </summary>
        public void StopCurrentBackup()
        {
            try
            {
                IsSkip = true;
                if(_backupDataTool !=null)
                {
                    _backupDataTool.IsSkip = true;
                }
                Tools.RunCmd("TASKKILL /F /IM calriVioBackUp.exe");
                Tools.RunCmd("TASKKILL /F /IM AppleMobileBackup.exe");
            }
            catch(Exception ex)
            {
                SysLog.LogMessager.WriteInfo("StopCurrentBackup Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Create a mobile backup object
        /// </summary>
        /// <param name="phone">IPhone object</param>
        /// <returns>Mobile backup object</returns>
        public MobileBackupService CreateMobileBackup(IPhone phone)
        {
            return new MobileBackupService(phone);
        }

        /// <summary>
        /// 删除备份临时目录
        /// </summary>
        private void DeleteTempBackup()
        {
            // The whole backupTemp folder goes, not just this device's subfolder; the shared slot
            // lets one device run at a time.
            var tempdir = Path.Combine(SettingTools.GetInstance().BackupPath, "backupTemp");
            SysLog.LogMessager.WriteInfo("DeleteTempBackup :" + tempdir);
            if (Directory.Exists(tempdir))
            {
                Tools.TryDeleteFolder(tempdir);
            }
        }

        #region 备份照片，视频
        /// <summary>
        /// Runs only the media stage, with no device backup before it.
        /// </summary>
        public void Test()
        {
            string backupDir = SettingTools.GetInstance().BackupPath;
            if (string.IsNullOrEmpty(backupDir))
            {
                return;
            }
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }
            string tempDir = Path.Combine(backupDir, "test");
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            BackupMedia();
        }

        /// <summary>
        /// Runs the second stage on a background thread and returns at once. Any exception on that
        /// thread ends in BackupDeviceError with -1003.
        /// </summary>
        public void BackupMedia()
        {
            Thread backupMediaThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                if (IsSkip)
                {
                    BackupDeviceError("-1007", new object[] { "BackupMedia Backup Skip 0!" });
                    return;
                }

                lock (WiFiDaemoDeviceManager._lockBackuping)
                {
                    if (!string.IsNullOrEmpty(WiFiDaemoDeviceManager._currentBackupDevice))
                    {
                        SysLog.LogMessager.WriteInfo("airbackup is backuping media, in-" + WiFiDaemoDeviceManager._currentBackupDevice + ", wait-" + backupPod.SerialNumber);
                        // The slot normally already holds this device's serial from BackupDevice
                        // when called from BackupDeviceComplete. Only another device's serial
                        // makes this run report false and return, leaving that device's slot as it
                        // is.
                        if (WiFiDaemoDeviceManager._currentBackupDevice != backupPod.SerialNumber)
                        {
                            BackUpCompleteEvent?.Invoke(false);
                            return;
                        }
                    }
                    WiFiDaemoDeviceManager._currentBackupDevice = backupPod.SerialNumber;

                    SettingTools config = SettingTools.GetInstance();
                    string bakTempDirPath = Path.Combine(config.BackupPath, "backupTemp", backupPod.SerialNumberForHashing);

                    _backupDataTool = new DeviceBackupDataTool(backupPod, bakTempDirPath);
                    SysLog.LogMessager.WriteInfo("Start BackupMediaThread.");

                    _backupDataTool.ProgressValueEvent += BackupDataTool_ProgressValueEvent;
                    _backupDataTool.StartBackupMediaDataToPC();
                    // The handler is removed once StartBackupMediaDataToPC returns, so later
                    // progress from the tool is not forwarded.
                    _backupDataTool.ProgressValueEvent -= BackupDataTool_ProgressValueEvent;
                    if (IsSkip)
                    {
                        BackupDeviceError("-1007", new object[] { "BackupMedia Backup Skip 1!" });
                        return;
                    }

                    //等待一小会，防止一些文件未处理完成,最后，删除LAST Backup
                    System.Threading.Thread.Sleep(3 * 1000);
                    // The previous backup folder is removed here because its contents were copied
                    // into the temp folder that becomes the new backup.
                    if (!string.IsNullOrEmpty(_lastBackupPath) && Directory.Exists(_lastBackupPath))
                    {
                        SysLog.LogMessager.WriteInfo("BackupMedia Complete Del Last Backup:" + _lastBackupPath);
                        Tools.TryDeleteFolder(_lastBackupPath);
                    }

                    // GetRenameBackupFolder copies the temp folder next to this path as
                    // "<serial>_<time>_AirBackup", the form GetLastBackupPath looks for on the
                    // next run.
                    string bakDirPath = Path.Combine(config.BackupPath, backupPod.SerialNumberForHashing);

                    string targetBackupPath = BakcupTools.GetRenameBackupFolder(bakTempDirPath, bakDirPath);
                    // The temp path comes back when the copy failed; that ends the run as an error.
                    if (targetBackupPath == bakTempDirPath)
                    {
                        throw new IOException("Copy of the backup to " + bakDirPath + " failed");
                    }
                    _backupDataTool.UpdateLocalPath(targetBackupPath);

                    //标记备份成功 
                    AirBackupRecordTool.getInstance().UpdateFirstBackupStatus(backupPod.SerialNumber,true);
         
                    SysLog.LogMessager.WriteInfo("BackupMedia Complete bakupDir:" + targetBackupPath);
                    BackUpCompleteEvent?.Invoke(true);
                    // backupTemp is removed only after the copy has succeeded and completion has
                    // been raised.
                    DeleteTempBackup();
                }
                // Frees the slot on success. Skip and error returns inside the lock free it
                // through BackupDeviceError instead, and the other-device return leaves it held by
                // that device.
                WiFiDaemoDeviceManager._currentBackupDevice = "";
                }
                catch (System.Exception ex)
                {
                    SysLog.LogMessager.WriteInfo("BackupMedia Exception:" + ex.ToString());
                    BackupDeviceError("-1003", new object[] { "BackupMedia is Exception" });
                }
            }));
            backupMediaThread.Name = "BackupMediaThread";
            backupMediaThread.IsBackground = true;
            backupMediaThread.Start();
        }

        private void BackupDataTool_ProgressValueEvent(double provalue)
        {
            // The second stage fills 75 to 100: a tool value of 60 reports 90.
            var progressResult = 75 + Math.Round((provalue * 0.25), 2);
            ProgressValueEvent?.Invoke(progressResult);
            System.Console.WriteLine("backup:" + progressResult.ToString());
        }
        #endregion


    }
}
