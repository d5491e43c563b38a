/*
 * Runs a multi-category export of the selected menu items, either to the PC or to iTunes, on a
 * background thread and publishes progress, messages and final counts to the bound view.
 * InitExportContent reads the main window view model on the UI dispatcher to get an iOS or an
 * Android detail view model, depending on the type of the base control's DataContext. It then asks
 * that view model for one DetailManagerBase per selected menu and passes the list to
 * ExportMultiItemContent. That method runs the items one after another while subscribed to their
 * events, and the handlers add up counts and map each item's progress onto a fixed-width bar.
 * Pause, skip and start commands come from the UI and act on this object's flags and on the item
 * currently running, held in _detailManagerVM.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.ViewModel.WindowViewModel;
using ToolsHelper.SysLog;
using ToolsHelper.GoogleTracing;
using System.Threading;
using CommonModelLibrary.Model;
using ToolsHelper.RegisterInfo;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.View.ViewControl.AllToiTunesPC;
using AndroidTransfer.ViewModel.AndroidViewModel;
using ToolsHelper.ResultData;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM
{
    /// <summary>
    /// Holds the state of one export run: counters, the progress bar geometry, and the pause and
    /// skip flags shared between the UI thread and the worker thread.
    /// </summary>
    public class AllExportingViewModel : ViewModelBase
    {
        #region private property

        /// <summary>
        /// Each item's share of the bar is _probarWidth divided by the item count, e.g. 360 / 4
        /// items = 90.
        /// </summary>
        private double _averageWidth = 0;//进度条每一个Item的宽度
        /// <summary>
        /// Bar width already reached when the previous item finished. The next item's progress is
        /// added on top of it.
        /// </summary>
        private double _cacheWidth = 0;//进度条缓存的宽度
        /// <summary>
        /// 界面进度条宽度
        /// </summary>
        private double _probarWidth = 360;//进度条总宽度

        //传输的项目数组
        private List<MenuItemModel> _selectMenus;

        //传输的类型参数
        private AllExportTypeEnum _allExportEnum;

        //传输时的界面
        public AllExportingControl ExportingControl;

        /// <summary>
        /// Set just before each item starts and left set after the loop, so pause, skip and start
        /// always reach the most recent item.
        /// </summary>
        private DetailManagerBase _detailManagerVM;//传输时的ViewModel

        //记录写入数据时数据项的个数和成功的个数
        private int _exportCount = 0;
        /// <summary>
        /// _totalCount adds transferCount from count events plus the CountNumber of skipped items,
        /// while _exportCount adds only successes.
        /// </summary>
        private int _totalCount = 0;

        //是否跳过和暂停的标识
        private bool _isSkip;
        /// <summary>
        /// Nothing in this class clears IsSkip once SkipCommand sets it, so every item after the
        /// running one goes down the skip branch.
        /// </summary>
        private bool _isSuspend;

        private double _transferProgress = 0;

        #endregion

        #region public property

        public AllExportTypeEnum AllExportEnum
        {
            get { return _allExportEnum; }
            set { _allExportEnum = value; }
        }

        public bool IsSkip
        {
            get
            {
                return _isSkip;
            }
            set
            {
                _isSkip = value;
            }
        }
        public bool IsSuspend
        {
            get { return _isSuspend; }
            set { _isSuspend = value; }
        }

        //传输结束时，输出的参数，分别为成功的项目数和总共的项目数
        public delegate void ExportCompletedHandler(int exportCount, int totalCount);
        /// <summary>
        /// Raised on the MultiExportThread worker, not on the UI thread, so subscribers must
        /// marshal any UI work themselves.
        /// </summary>
        public event ExportCompletedHandler ExportCompletedEvent;

        //当暂停时利用Thread.suspend()来实现，有个问题是当重新开始传送时，因为这个设计是为每一个Item开一个线程，当数据较大时，先让第一个item把剩余的数据传送完，剩余的时间才去响应暂停请求。
        //所以小的时间差控制通过AutoResetEvent来实现
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// 重置线程信号，让线程继续执行
        /// </summary>
        public void ResetThread()
        {
            // An AutoResetEvent releases one waiting thread and then resets itself, so each Set
            // wakes the worker only once.
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }
        /// <summary>
        /// 检查线程是否被挂起，如果挂起则继续挂起
        /// </summary>
        public void CheckSuspendThread()
        {
            // Runs on the worker between items. IsSuspend is checked again after each wake, so a
            // Set that leaves IsSuspend true makes the worker block again.
            while (IsSuspend)
            {
                if (autoReset != null)
                {
                    autoReset.WaitOne();
                }
            }
        }

        /// <summary>
        /// 传输项目标题
        /// </summary>
        private string _transferingTitle = "";
        public string TransferingTitle
        {
            get
            {
                return _transferingTitle;
            }
            set
            {
                _transferingTitle = value;
                OnPropertyChanged("TransferingTitle");
            }
        }

        /// <summary>
        /// 传输时的提示语
        /// </summary>
        private string _transferMsg = "";
        public string TransferMsg
        {
            get
            {
                return _transferMsg;
            }
            set
            {
                _transferMsg = value;
                OnPropertyChanged("TransferMsg");
            }
        }
        /// <summary>
        /// 正在传输的文件
        /// </summary>
        private string _currTranferFile = "";
        public string CurrTranferFile
        {
            get
            {
                return _currTranferFile;
            }
            set
            {
                _currTranferFile = value;
                OnPropertyChanged("CurrTranferFile");
            }
        }
        /// <summary>
        /// 进度条加载进度
        /// </summary>
        public double TransferProgress
        {
            get
            {
                return _transferProgress;
            }
            set
            {
                _transferProgress = value;
                OnPropertyChanged("TransferProgress");
            }
        }

        /// <summary>
        /// 传输时的警告语
        /// </summary>
        private string _warnTips = "";
        public string WarnTips
        {
            get
            {
                return _warnTips;
            }
            set
            {
                _warnTips = value;
                OnPropertyChanged("WarnTips");
            }
        }
        #endregion

        #region construct function

        /// <summary>
        /// 传入需要传输的项目，以及传输的类型。
        /// </summary>
        /// <param name="detailVMList">需要传输的数组</param>
        /// <param name="allExportEnum">传输的类型</param>
        public AllExportingViewModel(List<MenuItemModel> detailVMList, AllExportTypeEnum allExportEnum)
        {
            this._selectMenus = detailVMList;
            this._allExportEnum = allExportEnum;
            // The constructor also resets the shared SingleTransfer same-turn fields and releases
            // the ResultDataManager data before any export starts.
            this.TransferProgress = 0;
            SingleTransfer packTransferSing = SingleTransfer.GetInstance();
            packTransferSing.IsSameTurn = false;
            packTransferSing.SameTurnPath = "";

            ResultDataManager.getInstence().ReleaseResultData();
        }

        #endregion

        #region public method
        /// <summary>
        /// 发起传输，通过_selectMenus与_allExportEnum的值判断发起怎样的传输。
        /// </summary>
        public void InitExportContent()
        {
            // Each call starts a new thread, and the counters are reset inside it, so running this
            // twice at once would make both threads share the same fields.
            Thread thread = new Thread(() =>
            {
                //每次传输都会开启新线程进行传输，重新记录统计
                _exportCount = 0;
                _totalCount = 0;

                string typeName = "";
                // Only ExportToPC uses the PC title word, and every other type uses the iTunes
                // word in the same format string.
                if (_allExportEnum == AllExportTypeEnum.ExportToPC)
                {
                    typeName = LanguageResManager.GetResourceValue("ToTransfer_Title_TOPC");
                    TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_Transfer_Title"), typeName);
                }
                else
                {
                    typeName = LanguageResManager.GetResourceValue("ToTransfer_Title_TOiTunes");
                    TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_Transfer_Title"), typeName);
                }
                // ExportToPC and iTunes get the transfer caution, and any other enum value gets
                // the merge caution.
                if (_allExportEnum == AllExportTypeEnum.ExportToPC || _allExportEnum == AllExportTypeEnum.iTunes)
                {
                    WarnTips = LanguageResManager.GetResourceValue("TransferDevice_Message_Caution");
                }
                else
                {
                    WarnTips = LanguageResManager.GetResourceValue("MergeDevice_Message_Caution");
                }

                ProgramCaches programCaches = ProgramCaches.getInstence();
                ViewModel.WindowViewModel.HomeMainViewModel mainVM = programCaches.MainWindowVM;
                // If there is no main window view model or no Application, the thread returns
                // without raising ExportCompletedEvent.
                if (mainVM == null)
                {
                    return;
                }
                if (Application.Current == null)
                {
                    return;
                }
                DetailControlViewModel detailControlVM = null;
                // Dispatcher.Invoke blocks the worker until the UI thread has read
                // BaseControl.DataContext, so detailControlVM is set before the next check.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (mainVM.BaseControl != null
                        && mainVM.BaseControl.DataContext is DeviceViewModel)
                    {
                        DeviceViewModel deviceVM = mainVM.BaseControl.DataContext as DeviceViewModel;

                        if (deviceVM.detailManagerVM != null)
                        {
                            detailControlVM = deviceVM.detailManagerVM;
                        }
                    }
                }));


                //传输iOS设备
                if (detailControlVM != null)
                {
                    // Returns one DetailManagerBase for each selected menu, and the export runs
                    // only if the list is non-empty.
                    List<DetailManagerBase> iOSDetailBases = detailControlVM.GetMenuItemDetailVM(this._selectMenus);

                    if (iOSDetailBases != null && iOSDetailBases.Count > 0)
                    {
                        ExportMultiItemContent(iOSDetailBases);
                    }
                }


                //传输安卓设备
                ARDetailBaseControlViewModel androidDetailControlVM = null;
                // Android detection also runs on the UI thread, and the view model is looked up by
                // the serial number of the first selected menu.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (mainVM.BaseControl.DataContext is MoveToiOSViewModel)
                        {
                            androidDetailControlVM = mainVM.GetAndroidDetailManageViewModel(_selectMenus[0].SerialNo);
                        }
                    }));


                if (androidDetailControlVM != null)
                {
                    // _selectMenus[0] is read here and above, so the selected list must contain at
                    // least one item.
                    if (this._selectMenus[0].SerialNo != null
                            && mainVM.MenuTabControlVM != null)
                    {
                        ARDeviceInfo device = mainVM.MenuTabControlVM.GetAndroidDeviceObject(this._selectMenus[0].SerialNo);


                        // Only WiFi-connected Android devices get the check that the device-side
                        // apk is running before the export.
                        if (device != null && device.ConnectType == DeviceConnectEnum.WiFi)
                        {
                            LogMessager.WriteInfo("Check android apk is running for all to itunes.");
                            ARDeviceManager.getInstence().CheckDeviceIsRunAPK(this._selectMenus[0].SerialNo);
                        }
                    }

                    LogMessager.WriteInfo("=======================Start transfer data to itunes:");

                    List<DetailManagerBase> androidDetailBases = androidDetailControlVM.GetMenuItemDetailVM(this._selectMenus);

                    if (androidDetailBases != null && androidDetailBases.Count > 0)
                    {

                        ExportMultiItemContent(androidDetailBases);
                    }
                }


                //保证ExportCompletedHandler的_exportCount不超过_totalCount
                if (_exportCount > _totalCount)
                {
                    _exportCount = _totalCount;
                }

                if (ExportCompletedEvent != null)
                {
                    ExportCompletedEvent(_exportCount, _totalCount);
                }


            });

            // The thread is started as a foreground thread, because IsBackground is left at its
            // default.
            thread.Name = "MultiExportThread";
            thread.Start();
        }

        /// <summary>
        /// 传入需要传输的数据。
        /// </summary>
        /// <param name="ExportDetailBases">传输需要的数据</param>
        private void ExportMultiItemContent(List<DetailManagerBase> ExportDetailBases)
        {
            // The bar restarts from zero for each list. With an iOS list and an Android list in
            // one run, the bar would fill twice.
            _cacheWidth = 0;

            // Callers only pass non-empty lists. For example, 3 items give each one 360 / 3 = 120
            // of the bar.
            _averageWidth = _probarWidth / ExportDetailBases.Count;//铺满大的进度条
            this.TransferProgress = 0;
            //当用于传输需要进行跳过当前传输的项目时，会通过这个进行跳过
            foreach (var item in ExportDetailBases)
            {
                // A skipped item writes its skip record and adds its CountNumber to the total but
                // nothing to the successes. No handlers are attached to it, and its analytics
                // entry is "Stop".
                if (this.IsSkip)
                {
                    //跳过时写入跳过的项目
                    item.WriteSkipItem();

                    TracingUserAction.getInstence().CreateActionToAnayticsLibraryOneClick(
                    CategoryEnum.MultiToIPodItemInfo,
                    "Stop");

                    //加上跳过项目的数量
                    _totalCount += item.menuItemModel.CountNumber;

                    continue;
                }


                if (item.menuItemModel != null)
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibraryOneClick(
                    CategoryEnum.MultiToIPodItemInfo,
                    item.menuItemModel.ItemCategory.ToString());
                }

                // Pausing takes effect here only before an item starts. A pause during an item is
                // handled by that item through its own PauseCommand.
                CheckSuspendThread();


                _detailManagerVM = item; //用于传递暂停请求执行的函数

                //事件绑定 
                item.TransferFileInfoEvent += new DetailManagerBase.TransferFileInfoHandler(OnTransferFileInfoEvent);

                item.TransferMessageEvent += new DetailManagerBase.TransferMessageHandler(OnTransferMessageEvent);

                //应用的进度需要根据重新计算大小
                if (_detailManagerVM is ApplicationViewModel)
                {
                    item.TransferAppProgressEvent += new DetailManagerBase.TransferAppProgressHandler(OnAllAppTransferProgressEvent);
                }
                else
                {
                    item.TransferProgressEvent += new DetailManagerBase.TransferProgressHandler(OnTransferAllProgressEvent);
                }

                item.TransferCountEvent += new DetailManagerBase.TransferCountHandler(OnTransferCountEvent);

                // Handlers are detached right after ExportToPC or AddToiTunes returns, so events
                // raised after that return don't reach this object.
                if (_allExportEnum == AllExportTypeEnum.ExportToPC)
                {
                    //传输到电脑
                    item.ExportToPC(true);
                    // If the item can't create its folder, the whole loop ends. The remaining
                    // items are neither exported nor counted, and _cacheWidth and
                    // RecoveryInitStatus are not updated for this item.
                    if (!item.isCreateFloderSuccess)
                    {
                        item.TransferCountEvent -= new DetailManagerBase.TransferCountHandler(OnTransferCountEvent);
                        item.TransferFileInfoEvent -= new DetailManagerBase.TransferFileInfoHandler(OnTransferFileInfoEvent);
                        item.TransferMessageEvent -= new DetailManagerBase.TransferMessageHandler(OnTransferMessageEvent);
                        item.TransferProgressEvent -= new DetailManagerBase.TransferProgressHandler(OnTransferAllProgressEvent);
                        item.TransferAppProgressEvent -= new DetailManagerBase.TransferAppProgressHandler(OnAllAppTransferProgressEvent);
                        break;
                    }

                }
                else
                {
                    //传输到iTunes
                    item.AddToiTunes(true);
                }


                // Removing with a new delegate instance works because delegates compare equal when
                // their target and method match.
                item.TransferCountEvent -= new DetailManagerBase.TransferCountHandler(OnTransferCountEvent);
                item.TransferFileInfoEvent -= new DetailManagerBase.TransferFileInfoHandler(OnTransferFileInfoEvent);
                item.TransferMessageEvent -= new DetailManagerBase.TransferMessageHandler(OnTransferMessageEvent);
                item.TransferProgressEvent -= new DetailManagerBase.TransferProgressHandler(OnTransferAllProgressEvent);
                item.TransferAppProgressEvent -= new DetailManagerBase.TransferAppProgressHandler(OnAllAppTransferProgressEvent);
                // The bar position at the end of this item becomes the base for the next item's
                // progress.
                _cacheWidth = this.TransferProgress;

                _detailManagerVM.RecoveryInitStatus();
            }

            // The bar is forced to full width at the end, whether items were skipped or the loop
            // broke early.
            this.TransferProgress = _probarWidth;
        }

        #endregion

        #region ExportMultiItem event

        private void OnTransferFileInfoEvent(string fileInfo)
        {
            CurrTranferFile = fileInfo;
        }

        private void OnTransferMessageEvent(string message)
        {
            TransferMsg = message;
        }

        private void OnTransferCountEvent(int success, int transferCount)
        {
            // For unregistered copies, the successes in this event are subtracted from the
            // remaining free items. For example, 20 free items and 5 successes record 15.
            if (!SoftwareInfo.IsRegister)
            {
                int freeCount = ProgramValidTools.getInstance().FreeItems;

                int transCount = success;

                int result = freeCount - transCount; //新的次数

                ProgramValidTools.getInstance().RecordTransFreeCount(result);//剩下的次数
            }

            _totalCount += transferCount;
            _exportCount += success;
        }

        /// <summary>
        /// 进度条处理
        /// </summary>
        /// <param name="progress"></param>
        private void OnTransferAllProgressEvent(double progress)
        {
            // Progress is a 0–100 percentage of one item's share, rounded to three decimals. For
            // example, with a share of 90 and progress 50 this gives 45, and with _cacheWidth 90
            // the bar goes to 135.
            double progressOneCount = System.Math.Round(_averageWidth * progress / 100, 3);

            // With a single item at 100%, the share alone equals 360. This returns without
            // updating, and the bar reaches full only when the loop sets it at the end.
            if (progressOneCount >= _probarWidth)
            {
                return;
            }
            progressOneCount = _cacheWidth + progressOneCount;

            //_averageWidth 和 _cacheWidth 出现小数点误差	TransferProgress大于_averageWidth

            if (progressOneCount >= _probarWidth)
            {
                TransferProgress = _probarWidth;
                return;
            }
            TransferProgress = progressOneCount;
        }

        //应用的进度条需要特殊处理，应用与其他不一样，进度是多个
        private void OnAllAppTransferProgressEvent(double progress, int currentPro, int totalPro)
        {
            //重新计算应用平均值
            double appOneWidth = _probarWidth / totalPro;
            //当前的进度，如果应用平均值是300的话，当前应用的进度就是300*progress

            //这里传出的进度数值  1 2 3 4，需要减1
            double cacheAppWidth = (double)(currentPro - 1) / totalPro;

            // Here progress is a fraction, not a percentage, and the app share is computed over
            // the whole bar, ignoring _cacheWidth. For example, with 4 apps, app 2 and progress
            // 0.5: 90 × 0.5 + 360 × 0.25 = 135.
            double currentPerWidth = System.Math.Round(appOneWidth * progress, 3) + _probarWidth * cacheAppWidth;

            // Once the bar is full, later app updates are ignored, and the check below lets the
            // bar only move forward.
            if (this.TransferProgress == _probarWidth)
            {
                return;
            }

            if (currentPerWidth >= _probarWidth)
            {
                TransferProgress = _probarWidth;
                return;
            }

            if (currentPerWidth > this.TransferProgress)
            {
                TransferProgress = currentPerWidth;
            }
        }
        #endregion

        #region OperatePage
        /// <summary>
        /// Sets this object's flag so the worker waits at the next item boundary, then asks the
        /// running item to pause and suspend its own work.
        /// </summary>
        public void PauseCommand()
        {
            IsSuspend = true;

            if (_detailManagerVM != null)
            {
                _detailManagerVM.PauseCommand();
                _detailManagerVM.IsSuspend = true;

                //通知线程被挂起
                _detailManagerVM.Suspend();
            }
        }

        /// <summary>
        /// Clears the pause and wakes the worker so a paused loop continues into the skip branch.
        /// It then tells the running item to skip, unblocks it and marks its export data as
        /// skipped.
        /// </summary>
        public void SkipCommand()
        {
            this.IsSkip = true;

            IsSuspend = false;
            ResetThread(); //重置线程，保证挂起的线程可以继续执行


            if (_detailManagerVM != null)
            {
                _detailManagerVM.SkipCommand();

                _detailManagerVM.IsSuspend = false;

                _detailManagerVM.ResetThread();   //重置线程，保证挂起的线程可以继续执行
                _detailManagerVM.IsSkip = true;

                //置信号灯为true，不阻塞当前线程
                _detailManagerVM.BeginSet();
                if (_detailManagerVM.exportDatas != null)
                {
                    _detailManagerVM.exportDatas.IsSkip = true;
                }
            }
        }

        /// <summary>
        /// Resumes both the worker loop and the running item by clearing their pause flags and
        /// signalling their waits.
        /// </summary>
        public void StartCommand()
        {
            IsSuspend = false;
            ResetThread();
            if (_detailManagerVM != null)
            {
                _detailManagerVM.ReStartCommand();
                _detailManagerVM.IsSuspend = false;

                _detailManagerVM.ResetThread();
                //置信号灯为true，不阻塞当前线程
                _detailManagerVM.BeginSet();
            }
        }
        #endregion


    }
}
