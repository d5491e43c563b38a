/*
 * View model behind the device screen. It tracks the connected device, picks the device image and
 * name text, and swaps one content control (backup, analysis, model select, IPSW download or
 * enter-DFU view) into the region laid over the device picture. A scan or a Normal choice in
 * NextCommand runs BackupData, which shows a BackupView. When that backup raises its completion
 * event, an Info.plist is created in the device's backup folder and an AnalysisView, set up from
 * recoverFormType, replaces the backup view. When analysis completes, the main window's operation
 * list is shown. State is shared through the MainWindowManager singleton: its main window view
 * model takes button and visibility changes and raises the connect and disconnect events this
 * class subscribes to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IPhoneConnector;
using ElsaRo.Utilities;
using System.Windows;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Threading;
using ToolsHelper;
using ToolsHelper.Model;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using ElsaRo.Common;
using SyncLibrary.Parsers.Backup;
using System.IO;
using ElsaRo.View.ContentViews;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using ElsaRo.View.DFUView;
using ElsaRo.ViewModel.ContentViewModel;
using ElsaRo.ViewModel.DFUViewViewModel;

namespace ElsaRo.ViewModel.ContentViewsViewModel
{
    /// <summary>
    /// DeviceView
    /// </summary>
    public class DeviceViewViewModel : ViewModelBase
    {
        #region
        /// <summary>
        /// Chooses the analysis type that backupVM_BackUpCompleteEvent sets up after a backup.
        /// ScanCommand sets it to RecoverBackup, and the field is public so other code can set it
        /// before a backup starts.
        /// </summary>
        public RecoverFromTypeEnum recoverFormType = RecoverFromTypeEnum.None;
        /// <summary>
        /// The device currently shown; null means no device. Constructors take it from
        /// MainWindowVM.idevice, a Normal connect fills it only when it is empty, and a matching
        /// Normal disconnect clears it. SwitchDeviceImage and SetConnectedTxt read it.
        /// </summary>
        private IPhone iphone = null;
        private BitmapImage _deviceImage;
        private string _connectText;
        private Visibility _deviceViewContentVisibility = Visibility.Collapsed;
        private UserControl _deviceViewContentControl;
        private Visibility _deviceViewVisibility;
        private string backupUUID;
        private BackupViewModel _backupVM = null;
        /// <summary>
        /// Folder handed to AnalysisViewModel.RecoveryData. It is set to the device's backup folder
        /// when a backup completes and is replaced by a non-empty selectPath in Recovery.
        /// </summary>
        private string _backupPath;
        private MobileBackupService _createInfoPlist;
        /// <summary>
        /// Passed to RecoveryData. ScanCommand resets it to 0, and Recovery overwrites it only when
        /// given a value other than -1.
        /// </summary>
        private int _fromType;
        /// <summary>
        /// Holds a view to return to. NextCommand stores the model select view under the
        /// AnalysisModelSelectView key and Back restores and removes it. Dictionary.Add needs that
        /// key to be absent, so the entry has to be removed before NextCommand caches again.
        /// </summary>
        private Dictionary<ViewTypeEnum, UserControl> _cacheView = new Dictionary<ViewTypeEnum, UserControl>();
        private Visibility _recoveryButtonVisibility = Visibility.Collapsed;
        private ICommand _recoveryExitCommand;
        private BitmapImage _recoveryImage;
        /// <summary>
        /// Visible when no device is shown. Hidden when a Normal or Recovery-mode device is
        /// connected.
        /// </summary>
        private Visibility _noConnectVisual;

        public BackupViewModel BackupVM
        {
            get
            {
                return _backupVM;
            }
            set
            {
                _backupVM = value;
            }
        }

        /// <summary>
        /// Copied from DownloadIPSWViewModel.ExtractIPSWPath in the DFU branch of NextCommand. It
        /// is given to each new download view model built when a DFU device connects.
        /// </summary>
        public string IPSWExtractPath
        {
            get;
            set;
        }
        public BitmapImage DeviceImage
        {
            get
            {
                return _deviceImage;
            }
            set
            {
                _deviceImage = value;
                this.OnPropertyChanged("DeviceImage");
            }
        }

        public string ConnectText
        {
            get
            {
                return _connectText;
            }
            set
            {
                _connectText = value;
                this.OnPropertyChanged("ConnectText");
            }
        }

        /// <summary>
        /// The setter keeps the two visibilities opposite. A non-null control shows the content
        /// region and hides the device picture, and null does the reverse. Assigning null is how
        /// the other methods return to the device picture.
        /// </summary>
        public UserControl DeviceViewContentControl
        {
            get
            {
                return _deviceViewContentControl;
            }
            set
            {
                _deviceViewContentControl = value;
                if (_deviceViewContentControl != null)
                {
                    DeviceViewContentVisibility = Visibility.Visible;
                    DeviceViewVisibility = Visibility.Collapsed;
                }
                else
                {
                    DeviceViewVisibility = Visibility.Visible;
                    DeviceViewContentVisibility = Visibility.Collapsed;
                }
                this.OnPropertyChanged("DeviceViewContentControl");
            }
        }

        public Visibility DeviceViewVisibility
        {
            get
            {
                return _deviceViewVisibility;
            }
            set
            {
                _deviceViewVisibility = value;
                this.OnPropertyChanged("DeviceViewVisibility");
            }
        }

        public Visibility DeviceViewContentVisibility
        {
            get
            {
                return _deviceViewContentVisibility;
            }
            set
            {
                _deviceViewContentVisibility = value;
                this.OnPropertyChanged("DeviceViewContentVisibility");
            }
        }

        public string BackupPath
        {
            get;
            internal set;
        }

        public Visibility RecoveryButtonVisibility
        {
            get
            {
                return _recoveryButtonVisibility;
            }
            set
            {
                _recoveryButtonVisibility = value;
                this.OnPropertyChanged("RecoveryButtonVisibility");
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand that calls OnRecoveryExitCommand.
        /// </summary>
        public ICommand RecoveryExitCommand
        {
            get
            {
                return new RelayCommand(p => OnRecoveryExitCommand());
            }
            set
            {
                _recoveryExitCommand = value;
                this.OnPropertyChanged("RecoveryExitCommand");
            }
        }

        public BitmapImage RecoveryImage
        {
            get
            {
                return _recoveryImage;
            }
            set
            {
                _recoveryImage = value;
                this.OnPropertyChanged("RecoveryImage");
            }
        }

        public Visibility NoConnectVisual
        {
            get
            {
                return _noConnectVisual;
            }
            set
            {
                _noConnectVisual = value;
                this.OnPropertyChanged("NoConnectVisual");
            }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// The device comes from MainWindowVM.idevice. When MainWindowVM is null, no events are
        /// subscribed and iphone stays null, so the no-connect image and empty text are shown.
        /// </summary>
        public DeviceViewViewModel(IPhone _iphone)
        {
            // Registering this instance on the singleton comes before the event subscriptions, so
            // the manager refers to the newest device view model.
            MainWindowManager windowManager = MainWindowManager.getInstence();
            windowManager.DeviceViewViewModel = this;
            if (windowManager.MainWindowVM != null)
            {

                windowManager.MainWindowVM.DeviceConnectedEvent += new MainWindowViewModel.DeviceConnectedHandle(MainWindowVM_DeviceConnectedEvent);
                windowManager.MainWindowVM.DeviceDisconnectedEvent += new MainWindowViewModel.DeviceDisconnectedHandle(MainWindowVM_DeviceDisconnectedEvent);
                windowManager.MainWindowVM.CurrView = ViewTypeEnum.DeviceView;
                this.iphone = windowManager.MainWindowVM.idevice;
            }
            SwitchDeviceImage();
            SetConnectedTxt();
        }

        /// <summary>
        /// 是否是比对BackupView
        /// </summary>
        /// <param name="_iphone"></param>
        /// <param name="IsCompare"></param>
        public DeviceViewViewModel(IPhone _iphone, bool IsCompare)
        {
            MainWindowManager windowManager = MainWindowManager.getInstence();
            windowManager.DeviceViewViewModel = this;
            if (windowManager.MainWindowVM != null)
            {
                // With IsCompare true, this instance is not subscribed and does not react to
                // devices being plugged in or removed.
                if (!IsCompare)
                {
                    windowManager.MainWindowVM.DeviceConnectedEvent += new MainWindowViewModel.DeviceConnectedHandle(MainWindowVM_DeviceConnectedEvent);
                    windowManager.MainWindowVM.DeviceDisconnectedEvent += new MainWindowViewModel.DeviceDisconnectedHandle(MainWindowVM_DeviceDisconnectedEvent);
                }

                windowManager.MainWindowVM.CurrView = ViewTypeEnum.DeviceView;
                this.iphone = windowManager.MainWindowVM.idevice;
            }
            SwitchDeviceImage();
            SetConnectedTxt();
        }

        public DeviceViewViewModel()
        {

        }
        #endregion

        /*设备扫描操作*/
        public void ScanCommand()
        {
            // Resetting here means a later Recovery call without a fromType uses 0.
            _fromType = 0;
            // With no device, only an Ok confirmation is shown; button state and content stay as
            // they were.
            if (iphone == null)
            {
                CommonTool.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_NavDevice_ConnectTips1"), ButtonType.Ok);
                return;
            }
            //更改Mainview上按钮的状态
            this.ChangeMainButtonState(MainButtonStateEnum.Stop);
            if (iphone != null && iphone.DeviceInfo != null)
            {
                ParseUpdateConfig updateConfig = ParseUpdateConfig.getInstence();
            }

            // RecoverBackup makes the completion handler point analysis at the backup folder just
            // written.
            recoverFormType = RecoverFromTypeEnum.RecoverBackup;
            BackupData();
        }

        public void NextCommand()
        {
            // Acts only while the shown content's DataContext is a DeviceModelSelectViewModel.
            if (DeviceViewContentControl != null &&
                DeviceViewContentControl.DataContext is DeviceModelSelectViewModel)
            {
                DeviceModelSelectViewModel viewModel = DeviceViewContentControl.DataContext as DeviceModelSelectViewModel;
                if (viewModel != null && viewModel.DeviceModelList != null && viewModel.DeviceModelList.Count > 0)
                {
                    // Every checked item triggers its mode's action, so several checked items
                    // would each run theirs in list order.
                    for (int i = 0; i < viewModel.DeviceModelList.Count; i++)
                    {
                        if (viewModel.DeviceModelList[i].IsChecked)
                        {
                            if (viewModel.DeviceModelList[i].DeviceModel == ModelEnum.Normal)
                            {
                                BackupData();
                            }
                            else if (viewModel.DeviceModelList[i].DeviceModel == ModelEnum.DFU)
                            {
                                // The DFU choice shows a download control built with false, whose
                                // view model gets the device and the selection view model.
                                DownloadIPSWControl view = new DownloadIPSWControl(false);
                                DownloadIPSWViewModel downloadViewModel =new DownloadIPSWViewModel(iphone, DeviceViewContentControl.DataContext as DeviceModelSelectViewModel);
                                downloadViewModel.InitDFUInfo();
                                // The path is read after InitDFUInfo and kept for later DFU
                                // connections, which build download view models without this
                                // selection.
                                IPSWExtractPath = downloadViewModel.ExtractIPSWPath;
                                view.DataContext = downloadViewModel;
                                // The selection view is cached before it is replaced so Back can
                                // put it back.
                                _cacheView.Add(ViewTypeEnum.AnalysisModelSelectView, DeviceViewContentControl);//缓存DeviceModelSelectView
                                DeviceViewContentControl = view;
                            }
                        }
                    }


                }
            }

        }

        public void StopCommand()
        {
            // Stopping a backup needs a Yes from the user. Declining leaves the backup running and
            // nothing changed.
            if (DeviceViewContentControl is BackupView)
            {
                if (CommonTool.OpenConfirmWindow("Are you sure you want to stop the backup process?", ButtonType.YesNO))
                {
                    if (_backupVM != null)
                    {
                        _backupVM.StopBackup();
                    }
                    // Clearing the content brings back the device picture before the main button
                    // is reset to Scan.
                    DeviceViewContentControl = null;
                    SetMainButtonEnable(true);
                    //改变mainview中按钮的状态
                    ChangeMainButtonState(MainButtonStateEnum.Scan);
                    MainWindowManager windowManager = MainWindowManager.getInstence();
                    //改变左侧导航栏按钮状态
                    if (App.Current == null) return;
                    // The navigation buttons are re-enabled and the main window's top area and
                    // line are hidden, with the button text set to the Next resource.
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (windowManager.MainWindowObject != null)
                        {
                            windowManager.MainWindowObject.SetRadioButtonIsEnable(true);
                        }
                        MainWindowViewModel mainWindowViewModel = MainWindowManager.getInstence().MainWindowVM;
                        if (mainWindowViewModel != null)
                        {
                            mainWindowViewModel.MainWindowTopVisibility = Visibility.Collapsed;

                            mainWindowViewModel.IsMainButtonEnabled = true;
                            mainWindowViewModel.LineOfBoomVisibility = Visibility.Collapsed;
                            mainWindowViewModel.MainButtonText = LanguageResManager.GetResourceValue("MainButtonText_Next");
                            mainWindowViewModel.MainButtonVisibility = Visibility.Visible;
                        }
                    }), new object[] { });
                }
            }
            else if (DeviceViewContentControl is AnalysisView)
            {
                // The analysis view's DataContext is expected to be an AnalysisViewModel, which is
                // told to skip the rest of the analysis.
                AnalysisView analysisView = DeviceViewContentControl as AnalysisView;
                AnalysisViewModel viewModel = analysisView.DataContext as AnalysisViewModel;
                viewModel.OnSkipAnalysisRecoveryData();
            }
        }




        #region 备份设备
        /// <summary>
        /// 备份设备
        /// </summary>
        public void BackupData()
        {
            // The navigation radio buttons stay disabled for the backup. They are enabled again by
            // the completion handler, the error handler or StopCommand.
            this.ChangeMainButtonState(MainButtonStateEnum.Stop);
            MainWindowManager windowManager = MainWindowManager.getInstence();
            if (windowManager.MainWindowObject != null)
            {
                windowManager.MainWindowObject.SetRadioButtonIsEnable(false);
            }
            LogMessager.WriteInfo("Start backup devcie.");

            //清空数据库的值
            InfoHelpSingle.CreateInstence();
            BackupView backView = new BackupView();
            // Each call creates a new BackupViewModel and subscribes both handlers to it, then
            // shows it in a fresh BackupView.
            _backupVM = new BackupViewModel(iphone);
            // iphone must be non-null here. NextCommand's Normal branch reaches this without the
            // null check that ScanCommand makes.
            backupUUID = iphone.DeviceId;
            _backupVM.ProgressErrorMessageEvent += new BackupViewModel.ProgressErrorMessageHandler(backupVM_ProgressErrorMessageEvent);
            _backupVM.BackUpCompleteEvent += new BackupViewModel.BackUpCompeleteHandler(backupVM_BackUpCompleteEvent);
            backView.DataContext = _backupVM;
            DeviceViewContentControl = backView;
        }

        /// <summary>
        /// 备份完成
        /// </summary>
        private void backupVM_BackUpCompleteEvent(bool complete)
        {
            // Navigation is re-enabled even when _backupVM is null and nothing else happens.
            SetLeftSwitchRadioBtn(true);
            if (_backupVM != null)
            {
                // A new delegate built from the same target and method compares equal, so this
                // removes the earlier subscription.
                _backupVM.BackUpCompleteEvent -= new BackupViewModel.BackUpCompeleteHandler(backupVM_BackUpCompleteEvent);
                // 备份成功之后表示当前选中的设备备份过了  
                string UUID = iphone.DeviceId;

                LogMessager.WriteInfo(string.Format("Backup {0} Completed.", UUID));
                //获取Info.plist
                SettingTools recoverySingle = SettingTools.GetInstance();
                // The folder is the settings backup path joined with the device id. For a
                // BackupPath of C:\B and id abc, the Info.plist is created at C:\B\abc\Info.plist.
                string savePath = Path.Combine(recoverySingle.BackupPath, UUID);
                _createInfoPlist = new MobileBackupService(iphone);
                _backupPath = savePath;
                _createInfoPlist.CreateInfoPlist(Path.Combine(savePath, "Info.plist"), BackupTypeEnum.Full, true);
                // Without an Application this returns before the analysis view is built and before
                // the main button is enabled.
                if (App.Current == null) return;
                // The analysis view is created inside the dispatcher call, since WPF controls
                // belong to the thread that creates them.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AnalysisView analysisView = new AnalysisView();
                    AnalysisViewModel analysisViewVM = new AnalysisViewModel();
                    analysisViewVM.AnalysisCompleteEvent += new AnalysisViewModel.AnalysisCompleteHanlder(analysisViewVM_AnalysisCompleteEvent);
                    // RecoveriOS maps to Device, and RecoverBackup and RecoveriCloud map to
                    // BackupAnalysis. Only RecoverBackup also publishes savePath as
                    // AnalysisBackupPath. Both compare types map to CompareAnalysis, while FixiOS
                    // and None set up nothing and still go on to CreateAnalysisItem.
                    switch (recoverFormType)
                    {
                        case RecoverFromTypeEnum.RecoveriOS:
                            analysisViewVM.InitAnalysisItemData(AnalysisTypeEnum.Device);
                            break;
                        case RecoverFromTypeEnum.RecoverBackup:
                            MainWindowManager.getInstence().AnalysisBackupPath = savePath;
                            analysisViewVM.InitAnalysisItemData(AnalysisTypeEnum.BackupAnalysis);
                            break;
                        case RecoverFromTypeEnum.RecoverCompareBackup:
                            analysisViewVM.InitAnalysisItemData(AnalysisTypeEnum.CompareAnalysis);
                            break;
                        case RecoverFromTypeEnum.RecoveriCloud:
                            analysisViewVM.InitAnalysisItemData(AnalysisTypeEnum.BackupAnalysis);
                            break;
                        case RecoverFromTypeEnum.RecoverCompareiCloudBackup:
                            analysisViewVM.InitAnalysisItemData(AnalysisTypeEnum.CompareAnalysis);
                            break;
                        case RecoverFromTypeEnum.FixiOS:
                            break;
                        case RecoverFromTypeEnum.None:
                            break;
                        default:
                            break;
                    }

                    analysisViewVM.CreateAnalysisItem();
                    analysisView.DataContext = analysisViewVM;
                    DeviceViewContentControl = analysisView;
                }), new object[] { });
                SetMainButtonEnable(true);


            }
        }

        private void analysisViewVM_AnalysisCompleteEvent()
        {
            // Nothing happens when the main window view model is null. Otherwise the bottom
            // operation area is shown and its method list is built on the UI thread.
            MainWindowViewModel mainWindows = MainWindowManager.getInstence().MainWindowVM;
            if (mainWindows != null)
            {
                if (App.Current == null) return;
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    mainWindows.OperateBottomVisibility = Visibility.Visible;
                    mainWindows.CreateOperateMethodList();
                }), new object[] { });
            }
        }
        #endregion

        #region 返回开始
        public void Back()
        {
            // Going back from analysis happens only when analysis is not running; during analysis
            // the call changes nothing but still ends with a collection.
            if (DeviceViewContentControl is AnalysisView)
            {
                AnalysisView analysisView = DeviceViewContentControl as AnalysisView;
                AnalysisViewModel viewModel = analysisView.DataContext as AnalysisViewModel;
                if (viewModel != null && !viewModel.IsAnalysing)
                {
                    // The main window is reset to the start state: Scan button state, Next text,
                    // and the top area, bottom area and line hidden.
                    DeviceViewContentControl = null;
                    MainWindowViewModel mainWindow = MainWindowManager.getInstence().MainWindowVM;
                    if (mainWindow != null)
                    {
                        mainWindow.CurrView = ViewTypeEnum.DeviceView;
                        mainWindow.IsMainButtonEnabled = true;
                        mainWindow.MainWindowTopVisibility = Visibility.Collapsed;
                        mainWindow.MainButtonState = MainButtonStateEnum.Scan;
                        mainWindow.OperateBottomVisibility = Visibility.Collapsed;
                        //DFU下拉框影藏
                        mainWindow.LineOfBoomVisibility = Visibility.Collapsed;
                        mainWindow.MainButtonVisibility = Visibility.Visible;
                        mainWindow.MainButtonText = LanguageResManager.GetResourceValue("MainButtonText_Next");
                    }
                }
            }
            else if (DeviceViewContentControl is DeviceModelSelectView)
            {
                // Going back from model selection resets the main window the same way the analysis
                // case does.
                DeviceViewContentControl = null;
                MainWindowViewModel mainWindow = MainWindowManager.getInstence().MainWindowVM;
                if (mainWindow != null)
                {
                    mainWindow.CurrView = ViewTypeEnum.DeviceView;
                    mainWindow.IsMainButtonEnabled = true;
                    mainWindow.MainWindowTopVisibility = Visibility.Collapsed;
                    mainWindow.MainButtonState = MainButtonStateEnum.Scan;
                    mainWindow.OperateBottomVisibility = Visibility.Collapsed;
                    //DFU下拉框影藏
                    mainWindow.LineOfBoomVisibility = Visibility.Collapsed;
                    mainWindow.MainButtonVisibility = Visibility.Visible;
                    mainWindow.MainButtonText = LanguageResManager.GetResourceValue("MainButtonText_Next");
                }
            }
            else if (DeviceViewContentControl is EnterDFUView)
            {
                
                // Going back from the enter-DFU view works only when a selection view was cached
                // by NextCommand. Otherwise it does nothing.
                if (_cacheView != null && _cacheView.ContainsKey(ViewTypeEnum.AnalysisModelSelectView))
                {
                    // The cached control is restored and removed from the cache, so NextCommand
                    // can cache again. A cached control of another type gives null, which shows
                    // the device picture.
                    DeviceViewContentControl = _cacheView[ViewTypeEnum.AnalysisModelSelectView] as DeviceModelSelectView;
                    _cacheView.Remove(ViewTypeEnum.AnalysisModelSelectView);

                    MainWindowViewModel mainWindow = MainWindowManager.getInstence().MainWindowVM;
                    if (mainWindow != null)
                    {
                        mainWindow.CurrView = ViewTypeEnum.AnalysisModelSelectView;
                        mainWindow.IsMainButtonEnabled = true;
                        mainWindow.MainWindowTopVisibility = Visibility.Visible;
                        //设置mainButton文字显示
                        mainWindow.MainButtonText = "DFUModelSelect";
                        mainWindow.MainButtonState = MainButtonStateEnum.Next;
                        mainWindow.OperateBottomVisibility = Visibility.Collapsed;
                        mainWindow.MainButtonVisibility = Visibility.Visible;
                        mainWindow.LineOfBoomVisibility = Visibility.Collapsed;
                        // This second assignment wins, so the text ends up as the Next resource
                        // value.
                        mainWindow.MainButtonText = LanguageResManager.GetResourceValue("MainButtonText_Next");
                    }
                }
            }

            // Runs on every call, including when no branch matched.
            GC.Collect();
        }
        #endregion

        #region 设置状态
        private void backupVM_ProgressErrorMessageEvent(string messID, object[] parms)
        {
            // After a backup error the main button and navigation are enabled again; the message
            // id and parameters are not read here.
            SetMainButtonEnable(true);
            SetLeftSwitchRadioBtn(true);
        }

        /// <summary>
        /// 设置左侧导航栏按钮状态
        /// </summary>
        /// <param name="isEnable"></param>
        private void SetLeftSwitchRadioBtn(bool isEnable)
        {
            if (App.Current == null) return;
            // The change runs through the dispatcher because the main window's controls belong to
            // the UI thread.
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                //恢复左侧菜单栏为可用状态
                MainWindowManager windowManager = MainWindowManager.getInstence();
                if (windowManager.MainWindowObject != null)
                {
                    windowManager.MainWindowObject.SetRadioButtonIsEnable(true);
                }
            }), new object[] { });
        }

        /// <summary>        
        /// 改变主界面按钮上的状态
        /// </summary>
        /// <param name="BtnState"></param>
        private void ChangeMainButtonState(MainButtonStateEnum BtnState)
        {
            //mainButton开始执行动画
            MainWindowViewModel mainViewModel = MainWindowManager.getInstence().MainWindowVM;
            // Does nothing when the main window view model is missing; SetMainButtonEnable does
            // the same.
            if (mainViewModel != null)
            {
                mainViewModel.MainButtonState = BtnState;
            }
        }

        private void SetMainButtonEnable(bool isEnabled)
        {
            MainWindowViewModel mainViewModel = MainWindowManager.getInstence().MainWindowVM;
            if (mainViewModel != null)
            {
                mainViewModel.IsMainButtonEnabled = isEnabled;
            }

        }
        #endregion

        private void OnRecoveryExitCommand()
        {
            MainWindowViewModel mainViewModel = MainWindowManager.getInstence().MainWindowVM;
            // Acts only when DeviceSender holds a boxed IntPtr, which is passed as the device
            // handle to ExitRecovery.
            if (mainViewModel != null && mainViewModel.DeviceSender != null && mainViewModel.DeviceSender is IntPtr)
            {
                IPhoneConnectionListener.ExitRecovery((IntPtr)mainViewModel.DeviceSender);
            }
        }


        #region 设备变化事件
        /// <summary>
        /// 设备移除事件
        /// </summary>
        /// <param name="_iphone"></param>
        private void MainWindowVM_DeviceDisconnectedEvent(object _iphone, DeviceConnectEnum ConnectType)
        {
            MainWindowViewModel main = MainWindowManager.getInstence().MainWindowVM;
            if (main == null) return;

            // The recovery button is hidden for every disconnect type before the type is checked.
            RecoveryButtonVisibility = Visibility.Collapsed;
            switch (ConnectType)
            {
                case DeviceConnectEnum.Normal:
                    {
                        // A Normal disconnect is handled only when a device is held and its serial
                        // number matches the removed one. The sender is expected to be an IPhone.
                        IPhone phone = _iphone as IPhone;
                        if (iphone != null)
                        {
                            if (phone.DeviceInfo.SerialNumber == iphone.DeviceInfo.SerialNumber)
                            {
                                // Without an Application this returns before iphone is cleared, so
                                // the old device stays shown.
                                if (App.Current == null) return;
                                App.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    MainWindowViewModel mainWindodow = MainWindowManager.getInstence().MainWindowVM;
                                    if (mainWindodow != null)
                                    {
                                        //如果在ModeOne界面拔线，那么设置样式没有创建完整，空指针就出现了
                                        mainWindodow.BackHomeViewSetStatus(true);
                                        if (mainWindodow.MainWindow != null && mainWindodow.MainWindow.IsLoaded)
                                        {
                                            mainWindodow.MainWindow.SetRadioButtonIsEnable(true);
                                        }
                                    }
                                }), new object[] { });
                                // Clearing the device before refreshing makes the image and text
                                // show the no-connect state.
                                iphone = null;
                                SwitchDeviceImage();
                                SetConnectedTxt();
                                main.CurrConnectEnum = DeviceConnectEnum.None;
                            }
                        }
                    }
                    break;
                case DeviceConnectEnum.Recovery:
                    // Leaving recovery mode restores the no-connect indicator and image.
                    NoConnectVisual = Visibility.Visible;
                    RecoveryButtonVisibility = Visibility.Collapsed;
                    if (App.Current != null)
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            DeviceImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/DeviceViewImage/device_noconnect.png"));
                        }), new object[] { });
                    }
                    break;
                // DFU and Ramdisk removals change nothing beyond the hidden recovery button.
                case DeviceConnectEnum.DFU:
                case DeviceConnectEnum.Ramdisk:
                    break;
            }
        }

        /// <summary>
        /// 设备添加事件
        /// </summary>
        /// <param name="device"></param>
        private void MainWindowVM_DeviceConnectedEvent(object device, DeviceConnectEnum ConnectType)
        {
            MainWindowViewModel main = MainWindowManager.getInstence().MainWindowVM;
            if (main == null) return;
            switch (ConnectType)
            {
                case DeviceConnectEnum.Normal:
                    // A Normal connect is taken only when no device is held. A null sender leaves
                    // iphone null, so the refresh still shows the no-connect state.
                    if (iphone == null)
                    {
                        //如果设备连接之前就已经存在则不执行此方法
                        if (device != null)
                        {
                            iphone = device as IPhone;
                        }

                        SwitchDeviceImage();
                        SetConnectedTxt();
                    }
                    break;

                case DeviceConnectEnum.DFU:
                    // On the DFU guide view a DFU connect opens the download control built with
                    // true, using the stored extract path, the same as DFUConnect.
                    if (main.CurrView == ViewTypeEnum.DFUGuideView)
                    {
                        DownloadIPSWControl view = new DownloadIPSWControl(true);
                        DownloadIPSWViewModel viewModel = new DownloadIPSWViewModel();
                        viewModel.ExtractIPSWPath = IPSWExtractPath;
                        view.DataContext = viewModel;
                        DeviceViewContentControl = view;
                    }
                    else
                    {
                        // Elsewhere a DFU device disables the main button and shows fixed text,
                        // the DFU images and the recovery button.
                        main.IsMainButtonEnabled = false;
                        if (App.Current != null)
                        {
                            App.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ConnectText = "MyiPhone";
                                DeviceImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/DeviceViewImage/device_connectiPod.png"));
                                RecoveryImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/DeviceViewImage/device_DFU.png"));

                            }), new object[] { });
                        }
                        RecoveryButtonVisibility = Visibility.Visible;
                    }
                    break;
                case DeviceConnectEnum.Recovery:
                    // A Recovery-mode device hides the no-connect indicator, shows the recovery
                    // button and swaps in the recovery image.
                    NoConnectVisual = Visibility.Hidden;
                    RecoveryButtonVisibility = Visibility.Visible;
                    if (App.Current != null)
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            DeviceImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/DeviceViewImage/mode2.png"));
                        }), new object[] { });
                    }
                    break;
                case DeviceConnectEnum.Ramdisk:
                    break;
            }
        }

        private void SetConnectedTxt()
        {
            // With a device, its name is shown and the no-connect indicator and recovery button
            // are hidden. Without one, the text is emptied and the indicator shown.
            if (iphone != null)
            {
                ConnectText = iphone.DeviceInfo.DeviceName;
                NoConnectVisual = Visibility.Hidden;
                if (RecoveryButtonVisibility == Visibility.Visible)
                {
                    RecoveryButtonVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                ConnectText = "";
                NoConnectVisual = Visibility.Visible;
            }
        }

        private void SwitchDeviceImage()
        {
            if (App.Current != null)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (iphone == null)
                    {
                        DeviceImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/DeviceViewImage/device_noconnect.png"));
                    }
                    else
                    {
                        // The family text is lowercased and tested as a substring in the order
                        // ipad, iphone, ipod. For example, a family of iPad becomes ipad and picks
                        // the iPad image, and an unmatched family falls back to the iPhone image.
                        string family = iphone.DeviceInfo.Family.ToString().ToLower();
                        if (family.Contains("ipad"))
                        {
                            DeviceImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/DeviceViewImage/device_connectiPad.png"));
                        }
                        else if (family.Contains("iphone"))
                        {
                            DeviceImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/DeviceViewImage/device_connectiPhone.png"));
                        }
                        else if (family.Contains("ipod"))
                        {
                            DeviceImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/DeviceViewImage/device_connectiPod.png"));
                        }
                        else
                        {
                            DeviceImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/DeviceViewImage/device_connectiPhone.png"));
                        }
                    }

                }), new object[] { });
            }
        }

        public void StartDFUGuid()
        {
            // Forwards the start request only when the enter-DFU view is the current content.
            if (DeviceViewContentControl != null && DeviceViewContentControl is EnterDFUView)
            {
                (DeviceViewContentControl as EnterDFUView).StartEnterDFU();
            }
        }

        public void DFUConnect(IntPtr _devicePtr)
        {
            // Builds the same download view as the DFU connect handler does on the guide view,
            // using the stored IPSWExtractPath.
            DownloadIPSWControl control = new DownloadIPSWControl(true);
            DownloadIPSWViewModel viewModel = new DownloadIPSWViewModel();
            viewModel.ExtractIPSWPath = IPSWExtractPath;
            control.DataContext = viewModel;
            DeviceViewContentControl = control;
        }

        public void EnterDFUGudieView()
        {
            // Does nothing without an Application. Otherwise the enter-DFU view is created on the
            // UI thread with a view model that holds this instance.
            if (App.Current == null) return;
            App.Current.Dispatcher.Invoke(new Action(() =>
            {

                EnterDFUView view = new EnterDFUView();
                EnterDFUViewModel viewModel = new EnterDFUViewModel(this);
                view.DataContext = viewModel;
                DeviceViewContentControl = view;
            }), new object[] { });
        }
        #endregion

        public void Recovery(bool isToPC, int fromType = -1, string selectPath = "")
        {
            // A fromType of -1 and an empty selectPath keep the earlier values. For example,
            // Recovery(true) after a scan and backup uses 0 and the device backup folder, while
            // Recovery(false, 2, "X") uses 2 and "X" and keeps them for later calls.
            if (fromType != -1)
            {
                _fromType = fromType;
            }
            if (!string.IsNullOrEmpty(selectPath))
            {
                _backupPath = selectPath;
            }
            // Recovery runs only while an analysis view with an AnalysisViewModel is shown. isToPC
            // picks Computer, and false picks CTDevice.
            if (DeviceViewContentControl is AnalysisView)
            {
                AnalysisView view = DeviceViewContentControl as AnalysisView;
                AnalysisViewModel viewModel = view.DataContext as AnalysisViewModel;
                if (viewModel != null)
                {
                    if (isToPC)
                    {
                        viewModel.RecoveryData(RecoveryToMenu.Computer, _fromType, _backupPath);
                    }
                    else
                    {
                        viewModel.RecoveryData(RecoveryToMenu.CTDevice, _fromType, _backupPath);
                    }
                }
            }
        }

        public void OnSwitchView()
        {
            // The DataContext is detached before clearing so the view no longer holds its view
            // model. Content of other types is left in place.
            if (DeviceViewContentControl is ShareResultView)
            {
                (DeviceViewContentControl as ShareResultView).DataContext = null;
                DeviceViewContentControl = null;
            }
            else if (DeviceViewContentControl is AnalysisView)
            {
                (DeviceViewContentControl as AnalysisView).DataContext = null;
                DeviceViewContentControl = null;
            }
            else if (DeviceViewContentControl is BackupView)
            {
                BackupView backView = DeviceViewContentControl as BackupView;
                // A backup view is cleared only when its DataContext is a BackupViewModel, whose
                // backup is stopped first.
                if (backView.DataContext is BackupViewModel)
                {
                    (backView.DataContext as BackupViewModel).StopBackup();
                    backView = null;
                    DeviceViewContentControl = null;
                }
            }
        }
    }
}
