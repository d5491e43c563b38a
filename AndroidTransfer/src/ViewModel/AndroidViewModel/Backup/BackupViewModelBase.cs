using AndroidTransfer.Model;
using System.Collections.Generic;
using System.Threading;
using ToolsHelper.Tool;
using System.Windows;

namespace AndroidTransfer.ViewModel.AndroidViewModel.Backup
{
    /// <summary>
    /// 数据备份的基类
    /// </summary>
    public abstract class BackupViewModelBase : ViewModelBase
    {
        #region 数据项参数
        /// <summary>
        /// 数据备份项
        /// </summary>
        public MenuItemModel menuItem;

        #endregion

        #region 线程控制参数
        /// <summary>
        /// 阻塞线程的方式
        /// </summary>
        private AutoResetEvent autoReset;

        /// <summary>
        /// Set only by ThreadPause and cleared by ThreadContinue and ThreadStop.
        /// </summary>
        private bool isThreadPause;

        /// <summary>
        /// 跳过标识
        /// </summary>
        public bool isSkip = false;

       #endregion

      

        /// <summary>
        /// 开始数据解析
        /// </summary>
        public abstract void StartAnalysis();

        /// <summary>
        /// 停止数据解析
        /// </summary>
        public abstract void StopAnalysis();
      
        /// <summary>
        /// 读取数据并复制到临时目录
        /// </summary>
        /// <returns></returns>
        public abstract List<object> GetTransferData();

        public BackupViewModelBase(MenuItemModel itemModel)
        {
            menuItem = itemModel;
        }
        #region 线程控制方法
        /// <summary>
        /// 控制线程初始化
        /// </summary>
        public void ThreadPause()
        {
            // Each pause creates a fresh, unsignaled event. Continue and stop signal it and then
            // drop it, so a later pause must call ThreadPause again.
            autoReset = new AutoResetEvent(false);
            isThreadPause = true;
        }
        /// <summary>
        /// 通知线程继续执行
        /// </summary>
        public void ThreadContinue()
        {
            isThreadPause = false;
            autoReset?.Set();
            autoReset = null;
        }

        /// <summary>
        /// 通知线程结束
        /// </summary>
        public void ThreadStop()
        {
            isThreadPause = false;
            // isSkip stays true after a stop; nothing here resets it.
            isSkip = true;
            autoReset?.Set();
            autoReset = null;
        }
        /// <summary>
        /// 检查线程状态
        /// </summary>
        public void CheckThreadState()
        {
            // Blocks while paused until continue or stop signals the event.
            if (isThreadPause)
            {
                autoReset?.WaitOne();
            }

        }
        #endregion
    }
}
