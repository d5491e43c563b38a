/*
 * Runs the progress screen for a transfer onto an Android device. The screen picks its animation
 * and starts the work once, on first load, according to the type of view model in its DataContext.
 * It hands itself to that view model, which can then call back into SwitchAnimationControl,
 * StartWaitAnimation, StopWaitAnimation, AnimationComplete and RetryTransfer. The cancel button
 * uses the same type dispatch: if the transfer is finished it leaves, otherwise it pauses, asks
 * for confirmation, and then stops or resumes. For a backup-to-Android transfer, RetryTransfer
 * resumes on a worker thread from the stage stored in TransferRestartManager.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;
using AndroidTransfer.Utilities.TransferReStart;
using AndroidTransfer.View.CustomControl.Animation;
using AndroidTransfer.View.CustomControl.ProgressControl;
using AndroidTransfer.View.CustomControl.WaterMark;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.ControlViewModel;
using SyncLibrary.IPodDevice.FileSystems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ToolsHelper.SysLog;

namespace AndroidTransfer.View.ViewControl.MergeClone
{
    public partial class TransferingControl : UserControl
    {
        /// <summary>
        /// 是否得到动画停止后操作
        /// </summary>
        public bool IsAnimation
        {
            // Wraps _isAnimation; in this control it is only ever set, to true, by
            // StartWaitAnimation.
            get { return _isAnimation; }
            set { _isAnimation = value; }
        }

        #region 属性变量
        private bool _isAnimation = false;
        private Storyboard _moveStoryboard = null;

        /// <summary>
        /// 克隆时进度条动画
        /// </summary>
        CloneProcessAnimationControl cloneProcessControl;
        /// <summary>
        /// Only the two-argument constructor sets _sourceType, and only that one and the
        /// one-argument device constructor set _targetType; every other constructor keeps the
        /// iPhone defaults.
        /// </summary>
        DeviceTypeEnum _sourceType = DeviceTypeEnum.iPhone;//源设备
        DeviceTypeEnum _targetType = DeviceTypeEnum.iPhone;//目标设备

        /// <summary>
        /// 是否iTunes备份
        /// </summary>
        private bool isiTunesBakcup = false;
        /// <summary>
        /// 是否加载
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// 是否打开
        /// </summary>
        private bool isCompleteOpened = false;
        #endregion

        #region 构造函数
        /// <summary>
        /// Keeps both device types at iPhone; the transfer itself is started later from
        /// UserControl_Loaded, not here.
        /// </summary>
        public TransferingControl()
        {
            // InitializeComponent must run before InitSkinProgress, because ProgressControl is a
            // XAML-named element that is null until the markup is loaded.
            this.InitializeComponent();
            InitSkinProgress();
        }

        /// <summary>
        /// The device types are stored before the markup loads; they are read only when
        /// UserControl_Loaded builds the clone animation.
        /// </summary>
        public TransferingControl(DeviceTypeEnum sourceType, DeviceTypeEnum targetType)
        {
            _sourceType = sourceType;
            _targetType = targetType;
            this.InitializeComponent();
            InitSkinProgress();
        }

        public TransferingControl(DeviceTypeEnum targetType)
        {
            _targetType = targetType;
            this.InitializeComponent();
            InitSkinProgress();
        }

        /// <summary>
        /// Only the iTunes flag is set here; both device types stay at the iPhone default.
        /// </summary>
        public TransferingControl(bool isiTunes)
        {
            this.isiTunesBakcup = isiTunes;
            this.InitializeComponent();
            InitSkinProgress();
        }

        /// <summary>
        /// 初始化进度条
        /// </summary>
        private void InitSkinProgress()
        {
            // StartWaitAnimation and StopWaitAnimation later find this CommonProgress instance by
            // reflection, so whatever is placed here must expose those public method names.
            this.ProgressControl.Content = new CommonProgress();
        }
        #endregion

        #region Event
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded again each time the control is re-attached to the visual tree, so
            // this flag keeps the transfer from being started twice.
            if (!isLoaded)
            {
                isLoaded = true;
                LogMessager.WriteInfo("Start Transfer bewteen device.");
                // The iOS-to-Android and Android-to-Android branches fall through to the end,
                // where the clone animation is shown; every other branch sets up its own animation
                // and returns early, skipping that last assignment.
                if (this.DataContext is IOSToAndroidTransferViewModel)
                {
                    // The clone animation is created before StartProgress so that
                    // SwitchAnimationControl has a target as soon as the view model begins calling
                    // back.
                    cloneProcessControl = new CloneProcessAnimationControl(_sourceType, _targetType, true);
                    IOSToAndroidTransferViewModel model = this.DataContext as IOSToAndroidTransferViewModel;
                    model.ExprotControl = this;
                    // StartProgress is called directly on the UI thread here, while the import
                    // branch below starts its work on a separate thread.
                    model.StartProgress();
                }
                else if (this.DataContext is AndroidToAndroidDeviceViewModel)
                {
                    cloneProcessControl = new CloneProcessAnimationControl(_sourceType, _targetType, true);
                    AndroidToAndroidDeviceViewModel model = this.DataContext as AndroidToAndroidDeviceViewModel;
                    model.ExprotControl = this;
                    model.StartProgress();
                }
                else if (this.DataContext is iCloudToAndroidViewModel)
                {
                    // A different AllToPCAnimationControl configuration is chosen for each source
                    // type; the same class is also used by the import and backup paths with other
                    // first arguments.
                    AnimationControl.Content = new AllToPCAnimationControl(4, 5, true);
                    iCloudToAndroidViewModel model = this.DataContext as iCloudToAndroidViewModel;
                    model.transferControl = this;
                    model.StartTransferData();
                    return;
                }
                else if (this.DataContext is AndroidImportViewModel)
                {
                    AnimationControl.Content = new AllToPCAnimationControl(2, 5, true);
                    AndroidImportViewModel importViewModel = this.DataContext as AndroidImportViewModel;
                    importViewModel.iTunesToAndroidControl = this;
                    // The import starts on a thread named "ThreadiTunesToAndroid", so the Loaded
                    // handler returns immediately instead of blocking the UI during the transfer.
                    FunctionInvoke.InvokeByThread(() =>
                    {
                        importViewModel.StartProgress();
                    }, "ThreadiTunesToAndroid");
                    return;
                }
                else if (this.DataContext is BackupToAndroidViewModel)
                {
                    // A backup-to-Android transfer is started through the same path as a retry:
                    // RetryTransfer chooses the animation and starts at the step stored in
                    // TransferRestartManager.
                    RetryTransfer();
                    return;
                }
                // If the DataContext matched none of the types above, cloneProcessControl is still
                // null, so the animation area is left empty.
                AnimationControl.Content = cloneProcessControl;
            }
        }

        /// <summary>
        /// 切换动画
        /// </summary>
        /// <param name="typeControl"></param>
        public void SwitchAnimationControl(int typeControl)
        {
            // The clone animation exists only for the iOS-to-Android and Android-to-Android paths;
            // for every other path this call does nothing.
            if (cloneProcessControl == null)
            {
                return;
            }
            // A value of 1 selects the font transition; any other value, including 0 or a negative
            // number, selects the restore transition.
            if (typeControl == 1)
            {
                cloneProcessControl.TransitionToFontAnimation();
            }
            else
            {
                cloneProcessControl.TransitionToRestoreAnimation();
            }
        }

        /// <summary>
        /// 开始等待动画
        /// </summary>
        public void StartWaitAnimation()
        {
            // The progress content is reached only through reflection. It must have a public
            // parameterless StartWaitAnimation, otherwise GetMethod returns null and the Invoke
            // call fails.
            object progressContent = this.ProgressControl.Content;
            if (progressContent != null)
            {
                // IsAnimation is raised before the call, so it is already true even if the invoked
                // animation throws.
                IsAnimation = true;
                MethodInfo mi = progressContent.GetType().GetMethod("StartWaitAnimation");
                mi.Invoke(progressContent, null);
            }
        }

        /// <summary>
        /// 停止等待动画
        /// </summary>
        public void StopWaitAnimation()
        {
            object progressContent = this.ProgressControl.Content;
            if (progressContent != null)
            {
                // Uses the same reflection rule as StartWaitAnimation, but IsAnimation is left
                // unchanged here.
                MethodInfo mi = progressContent.GetType().GetMethod("StopWaitAnimation");
                mi.Invoke(progressContent, null);
            }
        }
        #endregion

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //记录点击弹出取消还原按钮（广告）
            BrowserManager.SubmitUserBehiver("", "Click to close ad annoy AnyTrans for Android", "", "");

            //通知按钮事件
            if (this.DataContext is IOSToAndroidTransferViewModel)
            {
                // Every branch follows the same pattern. A finished transfer navigates back; an
                // unfinished one is paused first, so no work runs while the modal confirm dialog
                // is open. Yes ends the transfer, and No resumes it.
                IOSToAndroidTransferViewModel viewModel = this.DataContext as IOSToAndroidTransferViewModel;
                if (viewModel.IsTransferComplete)
                {
                    viewModel.OnBackViewCommand();
                }
                else
                {
                    // Pausing must come before OpenConfirmWindow, because the dialog blocks until
                    // the user answers.
                    viewModel.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        viewModel.SkipCommand();
                    }
                    else
                    {
                        viewModel.StartCommand();
                    }
                }
                return;
            }

            if (this.DataContext is AndroidToAndroidDeviceViewModel)
            {
                // The Android-to-Android path uses the same command methods and the same order as
                // the iOS path above.
                AndroidToAndroidDeviceViewModel viewModel = this.DataContext as AndroidToAndroidDeviceViewModel;
                if (viewModel.IsTransferComplete)
                {
                    viewModel.OnBackViewCommand();
                }
                else
                {
                    viewModel.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        viewModel.SkipCommand();
                    }
                    else
                    {
                        viewModel.StartCommand();
                    }
                }
                return;
            }

            if (this.DataContext is iCloudToAndroidViewModel)
            {
                // The iCloud view model controls its worker thread directly (suspend, stop, begin)
                // instead of through commands, but the order is the same.
                iCloudToAndroidViewModel viewModel = this.DataContext as iCloudToAndroidViewModel;
                if (viewModel.IsTransferComplete)
                {
                    viewModel.OnBackViewCommand();
                }
                else
                {
                    viewModel.SuspendThread();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        viewModel.StopThread();
                    }
                    else
                    {
                        viewModel.BeginSetThread();
                    }
                }
                return;
            }

            if (this.DataContext is AndroidImportViewModel)
            {
                // The import path ends the transfer with SkipCommand after the user confirms, the
                // same as the device-to-device paths.
                AndroidImportViewModel viewModel = this.DataContext as AndroidImportViewModel;
                if (viewModel.IsTransferComplete)
                {
                    viewModel.OnBackViewCommand();
                }
                else
                {
                    viewModel.PauseCommand();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        viewModel.SkipCommand();
                    }
                    else
                    {
                        viewModel.StartCommand();
                    }
                }
                return;
            }

            if (this.DataContext is BackupToAndroidViewModel)
            {
                BackupToAndroidViewModel viewModel = this.DataContext as BackupToAndroidViewModel;
                if (viewModel.IsTransferComplete)
                {
                    // Before leaving a finished backup transfer, the restart manager's saved data
                    // is cleared with true, unlike the ClearData(false) calls that RetryTransfer
                    // makes before resuming.
                    TransferRestartManager.GetInstance().ClearData(true);
                    viewModel.OnBackViewCommand();
                }
                else
                {
                    // The backup path pauses, stops and continues its own thread with the Thread*
                    // methods, in the same order as the other branches.
                    viewModel.ThreadPause();
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        viewModel.ThreadStop();
                    }
                    else
                    {
                        viewModel.ThreadContinue();
                    }
                }
                return;
            }

            // When no known view model is bound, cancel simply closes the transfer view through
            // the cached main window; if no main window is cached, nothing happens.
            MainWindow Owner = ProgramCaches.getInstence().MainWindowObject;
            if (Owner != null)
            {
                Owner.CloseTransferControlView(false, false);
            }
            return;
        }

        /// <summary>
        /// 转场完成动画
        /// </summary>
        /// <param name="control"></param>
        /// <param name="isOpen"></param>
        public void AnimationComplete(UserControl control, bool isOpen)
        {
            // Calls that repeat the current state are ignored. Because isCompleteOpened starts as
            // false, a close request made before any open does nothing.
            if (isCompleteOpened == isOpen)
            {
                return;
            }
            isCompleteOpened = isOpen;
            // On open, the completion panel is made visible and filled before the storyboard
            // starts so that it can animate in. The cancel button is re-enabled here after
            // RetryTransfer disabled it.
            if (isOpen)
            {
                P_TransferCompletePanel.Visibility = Visibility.Visible;
                btnCancel.IsEnabled = true;
                this.P_CompletePanel.Content = control;
            }
            // Timing of the storyboard: when opening, the main panel slides from 0 to -40 and
            // fades out between 0 and 300 ms, and the completion panel slides from 40 to 0 and
            // fades in between 200 and 500 ms. Closing runs the same steps in reverse order.
            double duration = 300;
            Storyboard storyboard = new Storyboard();
            DoubleAnimation dAnimation = new DoubleAnimation();
            dAnimation.From = isOpen ? 0 : -40;
            dAnimation.To = isOpen ? -40 : 0;
            dAnimation.Duration = TimeSpan.FromMilliseconds(duration);
            dAnimation.BeginTime = TimeSpan.FromMilliseconds((isOpen ? 0 : 200));
            dAnimation.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(dAnimation, P_MainPanel);
            // "RenderTransform.X" only resolves if P_MainPanel's RenderTransform has an X
            // property, such as a TranslateTransform; otherwise Begin fails to resolve the
            // property path.
            Storyboard.SetTargetProperty(dAnimation, new PropertyPath("RenderTransform.X"));
            storyboard.Children.Add(dAnimation);

            DoubleAnimation dAnimation1 = new DoubleAnimation();
            dAnimation1.From = isOpen ? 1 : 0;
            dAnimation1.To = isOpen ? 0 : 1;
            dAnimation1.Duration = TimeSpan.FromMilliseconds(duration);
            dAnimation1.BeginTime = TimeSpan.FromMilliseconds((isOpen ? 0 : 200));
            dAnimation1.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(dAnimation1, P_MainPanel);
            Storyboard.SetTargetProperty(dAnimation1, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(dAnimation1);

            DoubleAnimation dAnimation2 = new DoubleAnimation();
            dAnimation2.From = isOpen ? 40 : 0;
            dAnimation2.To = isOpen ? 0 : 40;
            dAnimation2.Duration = TimeSpan.FromMilliseconds(duration);
            dAnimation2.BeginTime = TimeSpan.FromMilliseconds((isOpen ? 200 : 0));
            dAnimation2.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };
            // The completion panel needs the same kind of RenderTransform with an X property as
            // the main panel.
            Storyboard.SetTarget(dAnimation2, P_TransferCompletePanel);
            Storyboard.SetTargetProperty(dAnimation2, new PropertyPath("RenderTransform.X"));
            storyboard.Children.Add(dAnimation2);

            DoubleAnimation dAnimation3 = new DoubleAnimation();
            dAnimation3.From = isOpen ? 0 : 1;
            dAnimation3.To = isOpen ? 1 : 0;
            dAnimation3.Duration = TimeSpan.FromMilliseconds(duration);
            dAnimation3.BeginTime = TimeSpan.FromMilliseconds((isOpen ? 200 : 0));
            dAnimation3.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(dAnimation3, P_TransferCompletePanel);
            Storyboard.SetTargetProperty(dAnimation3, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(dAnimation3);

            // On close, the panel is collapsed and emptied only after the storyboard finishes, so
            // it stays visible while it slides and fades out.
            if (!isOpen)
            {
                storyboard.Completed += (a, b) =>
                    {
                        P_TransferCompletePanel.Visibility = Visibility.Collapsed;
                        this.P_CompletePanel.Content = null;
                    };
            }
            storyboard.Begin();
        }

        /// <summary>
        /// 重新开始当前数据传输
        /// </summary>
        public void RetryTransfer()
        {
            // Only a backup-to-Android view model is handled here; for any other DataContext this
            // call does nothing.
            if (this.DataContext is BackupToAndroidViewModel)
            {
                BackupToAndroidViewModel model = this.DataContext as BackupToAndroidViewModel;
                // Cancel stays disabled during the retry until AnimationComplete opens the
                // completion panel and enables it again.
                btnCancel.IsEnabled = false;
                // The animation configuration depends on whether the selected backup is an iTunes
                // backup; every other backup uses the other configuration.
                if (model.selectBackup.IsiTunes)
                {
                    AnimationControl.Content = new AllToPCAnimationControl(5, 5, true);
                }
                else
                {
                    AnimationControl.Content = new AllToPCAnimationControl(6, 5, true);
                }
                // An existing back-reference from the view model is kept, and this control is set
                // only when none is present.
                if (model.transferControl == null)
                {
                    model.transferControl = this;
                }

                // The progress, success count and completion flag are reset before the worker
                // thread starts, so the UI does not show figures from the stopped run.
                model.IsTransferComplete = false;
                model.TransferProgress = 0;
                model.SuccessCount = 0;
                // The resume logic runs on a thread named "ThreadRetry" so the UI stays responsive
                // while the backup is read.
                FunctionInvoke.InvokeByThread(() =>
                {
                    // stopStep selects where to resume. Steps 1 to 3 clear the saved data,
                    // register the model and restart at a stage; step 4 retries only the failed
                    // items; any other value starts the whole backup without clearing anything or
                    // registering the model.
                    int stopStep = TransferRestartManager.GetInstance().stopStep;
                    switch (stopStep)
                    {
                        case 1:
                            TransferRestartManager.GetInstance().ClearData(false);
                            TransferRestartManager.GetInstance().backupToAndroidVM = model;
                            model.StartBackupToAndroid();
                            break;
                        case 2:
                            TransferRestartManager.GetInstance().ClearData(false);
                            TransferRestartManager.GetInstance().backupToAndroidVM = model;
                            // Step 2 resumes at the analysis of the iCloud backup data rather than
                            // restarting the whole backup.
                            model.AnalysisiCloudBackupData(2);
                            break;
                        case 3:
                            TransferRestartManager.GetInstance().ClearData(false);
                            TransferRestartManager.GetInstance().backupToAndroidVM = model;
                            // Step 3 skips the earlier stages and goes directly to collecting the
                            // data to transfer.
                            model.GetTransferData(1);
                            break;
                        case 4:
                            // Step 4 rebuilds one work entry per failed category from
                            // GetFailedData, while counting the items so that TotalCount matches
                            // what will be retried.
                            List<ImportAndroidTempData> tempList = new List<ImportAndroidTempData>();//待恢复的数据
                            int count = 0;
                            foreach (var item in TransferRestartManager.GetInstance().GetFailedData())
                            {
                                // A category entry is looked up before a new one is created. A new
                                // entry is marked as iCloud data and starts with an empty
                                // ImportDatas list.
                                ImportAndroidTempData data = tempList.FirstOrDefault(p => p.ItemCategory == item.Key);
                                if (data == null)
                                {
                                    data = new ImportAndroidTempData();
                                    data.ItemCategory = item.Key;
                                    data.IsiCloudData = true;
                                    data.ImportDatas = new List<string>();
                                }
                                // How items are counted depends on the category. Contacts,
                                // calendar and call history count 1 per record. Messages count
                                // each SMS in a thread: for example, threads of 3 and 4 messages
                                // add 7. Movies and photos count 1 per file path. Any other
                                // category adds an entry with no data and no count.
                                switch (item.Key)
                                {
                                    case MenuItemCategory.Contacts:
                                    case MenuItemCategory.Calendar:
                                    case MenuItemCategory.CallHistory:
                                        foreach (var q in item.Value)
                                        {
                                            count++;
                                            data.TransferData.Add(q);
                                        }
                                        break;
                                    case MenuItemCategory.Message:
                                        foreach (var m in item.Value)
                                        {
                                            AdHttpCommLibrary.Model.HttpThreadsEntity t = m as AdHttpCommLibrary.Model.HttpThreadsEntity;
                                            if (t.smsList != null)
                                            {
                                                // The thread object itself is queued as a single
                                                // item, but the count grows by its number of SMS; a
                                                // thread with a null smsList adds nothing to the
                                                // count.
                                                count += t.smsList.Count;
                                            }
                                            data.TransferData.Add(m);
                                        }
                                        break;
                                    case MenuItemCategory.Movies:
                                    case MenuItemCategory.PhotoLibrary:
                                        foreach (var w in item.Value)
                                        {
                                            count++;
                                            // Media items are stored as path strings in
                                            // ImportDatas, not in TransferData.
                                            data.ImportDatas.Add(w as string);
                                        }
                                        break;
                                }
                                tempList.Add(data);
                            }
                            // ClearData is called only after GetFailedData has been fully copied
                            // into tempList.
                            TransferRestartManager.GetInstance().ClearData(false);
                            TransferRestartManager.GetInstance().backupToAndroidVM = model;
                            // TotalCount is set to the number of retried items, not the original
                            // total, so that progress is measured against what remains.
                            model.TotalCount = count;
                            model.TransferData(tempList, 1);
                            break;
                        default:
                            // For an unknown step, the backup starts over without calling
                            // ClearData and without registering the model with the restart
                            // manager.
                            model.StartBackupToAndroid();
                            break;
                    };
                }, "ThreadRetry");
            }

        }
    }
}
