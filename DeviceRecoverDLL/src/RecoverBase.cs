using System;
using System.Threading;

using SqliteDAO.DeviceData;

namespace DeviceRecoverDLL.RecoveryDevice
{
    /// <summary>
    /// 恢复类基类
    /// 包含所有恢复功能的属性和方法
    /// </summary>
    public abstract class RecoverBase
    {
        public RecoverBase(AbstractData abstractData)
        {
            RecoverDataDal = abstractData;
        }

        protected AbstractData RecoverDataDal;

        #region Abstract Function
        /// <summary>
        /// 开始恢复数据
        /// </summary>
        public abstract bool StartRecoveryData();
        /// <summary>
        /// 清除当前数据源中的所有缓存数据
        /// </summary>
        public abstract void CleanCachesData();
        #endregion

        #region 事件

        /// <summary>
        /// Delegate RecoveryProgressHandler
        /// </summary>
        /// <param name="progress">The progress.</param>
        public delegate void RecoveryProgressHandler(double progress);
        /// <summary>
        /// Delegate GetFilePathHandler
        /// </summary>
        /// <param name="path">The path.</param>
        public delegate void GetFilePathHandler(string path);
        /// <summary>
        /// Delegate IODiskExceptionHandler
        /// </summary>
        public delegate void IODiskExceptionHandler();

        /// <summary>
        /// Occurs when [recovery progress event].
        /// </summary>
        public event RecoveryProgressHandler RecoveryProgressEvent;
        public event IODiskExceptionHandler IODiskExceptionEvent;
        public event GetFilePathHandler GetFilePathEvent;
        public event Action<string> TransferingFileNameEvent;
        /// <summary>
        /// Occurs when [event file export path].
        /// </summary>
        public event Action<string> EventFileExportPath;

        /// <summary>
        /// Called when [recovery count progress].
        /// </summary>
        public void OnRecoveryCountProgress()
        {
            // Both operands are double, so there is no integer truncation; a TotalCount of 0
            // yields NaN or Infinity instead of throwing.
            double progress = Math.Round(CurrCount / TotalCount, 2);
                             
            if (RecoveryProgressEvent != null)
            {
                RecoveryProgressEvent(progress);
            }
        }

        /// <summary>
        /// Called when [recovery size progress].
        /// </summary>
        public void OnRecoverySizeProgress()
        {
            // The cast avoids integer division; a TotalSize of 0 gives NaN or Infinity here as
            // well.
            double progress = (double)CurrSize / TotalSize;
            progress = Math.Round(progress, 2);
            if (RecoveryProgressEvent != null)
            {
                RecoveryProgressEvent(progress);
            }
        }

        /// <summary>
        /// Occurs when [disk space exception].
        /// </summary>
        public void OnDiskSpaceException()
        {
            if (IODiskExceptionEvent != null)
            {
                IODiskExceptionEvent();
            }
        }
        public void OnGetFilePathEvent(string path)
        {
            GetFilePathEvent?.Invoke(path);
        }

        public void OnTransferingFileNameEvent(string name)
        {
            TransferingFileNameEvent?.Invoke(name);
        }

        /// <summary>
        /// Called when [event file export path].
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void OnEventFileExportPath(string filePath)
        {
            EventFileExportPath?.Invoke(filePath);
        }
        #endregion

        #region 全局属性

        /// <summary>
        /// Auto-reset, so each Set releases a single waiting thread, and a Set with no waiter lets
        /// the next wait pass straight through.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// 备份数据的来源路径，eg:设备备份    shareit 一代备份;
        /// </summary>
        public string SourceBackupPath { get; set; }
        /// <summary>
        /// 当前操作的备份路径
        /// </summary>
        public string CurrentBackupPath { get; set; }
        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        /// <value>The culture.</value>
        public string Culture { get; set; }

        #region 数据计量

        /// <summary>
        /// 成功数
        /// </summary>
        public int SuccessCount { get; set; }

        /// <summary>
        /// 失败数
        /// </summary>
        public int FailureCount { get; set; }

        public double TotalCount;
        protected double CurrCount;

        protected long TotalSize;
        protected long CurrSize;

        #endregion

        #region 一些开关
        private bool _isiCloudBackup = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is icloud backup.
        /// </summary>
        /// <value><c>true</c> if this instance is icloud backup; otherwise, <c>false</c>.</value>
        public bool IsiCloudBackup
        {
            get { return _isiCloudBackup; }
            set { _isiCloudBackup = value; }
        }
        private bool _isSkip = false;
        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }
        private bool _isSuspend = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is pasue.
        /// </summary>
        /// <value><c>true</c> if this instance is pause; otherwise, <c>false</c>.</value>
        public bool IsSuspend
        {
            get { return _isSuspend; }
            set { _isSuspend = value; }
        }
        /// <summary>
        /// The flag is cleared before Set so the worker does not wait again after it is released.
        /// </summary>
        public void ResetThread()
        {
            IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }
        /// <summary>
        /// Called by the worker between items; it blocks here until ResetThread is called.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend && autoReset != null)
            {
                autoReset.WaitOne();
            }
        }
        #endregion

        #endregion
    }
}
