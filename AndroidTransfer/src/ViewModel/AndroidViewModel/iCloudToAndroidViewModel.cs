/*
 * Runs the transfer of a set of iCloud data categories to one Android device and builds the
 * completion screen afterwards. StartTransferData works through the per-category view models on a
 * background task. For each one it subscribes to its events, calls ExportToAndroid (which blocks
 * until that category is done), then unsubscribes and adds its counts to the running totals. While
 * a category runs, its progress events are turned into an overall 0–360 ring value. Pause, resume
 * and stop set flags on this object and on the category currently exporting, and unplugging the
 * target device triggers a stop. Once the loop ends, the UI thread builds the result text and
 * buttons, updates the free-item allowance, clears the data and raises TransferCompletedEvent.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.MergeClone;
using CommonModelLibrary.Model;
using ralviTo.ViewModel.iCloudViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    /// <summary>
    /// View model for one iCloud-to-Android transfer run; the transfer state and display properties
    /// it sets come from ImportViewModelBase.
    /// </summary>
    public class iCloudToAndroidViewModel : ImportViewModelBase
    {
        private ARDeviceInfo targetDevice;
        /// <summary>
        /// One view model per data category, exported in dictionary enumeration order;
        /// TransferComplete clears it, so the same data cannot be transferred twice by this
        /// instance.
        /// </summary>
        private Dictionary<MenuItemCategory, CloudBaseViewModel> toAndroidData;
        private MenuItemCategory currentTransferItemType;
        /// <summary>
        /// Must be assigned before StartTransferData is called, because that method calls
        /// StartWaitAnimation on it without a null check.
        /// </summary>
        public TransferingControl transferControl;

        private string currentImgPath;
        public string CurrentImgPath
        {
            get { return currentImgPath; }
            set
            {
                currentImgPath = value;
                this.OnPropertyChanged("CurrentImgPath");
            }
        }

        private string targetImgPath;
        public string TargetImgPath
        {
            get { return targetImgPath; }
            set
            {
                targetImgPath = value;
                this.OnPropertyChanged("TargetImgPath");
            }
        }
        /// <summary>
        /// Number of categories in this run; the divisor in the progress formula.
        /// </summary>
        private int transferMenuItemCount = 0;
        /// <summary>
        /// Categories already finished; incremented after each ExportToAndroid call returns.
        /// </summary>
        private int currentTransferMenuCount = 0;
        /// <summary>
        /// Category that is exporting now, or the last one that ran; pause, resume and stop are
        /// forwarded to it.
        /// </summary>
        private CloudBaseViewModel currentTransferViewModel;

        public iCloudToAndroidViewModel(ARDeviceInfo device, Dictionary<MenuItemCategory, CloudBaseViewModel> data)
        {
            this.targetDevice = device;
            this.toAndroidData = data;
            SetTransferImage();
            // Subscribes to the global connect/disconnect notification so that removing the target
            // device ends the transfer.
            RadioNotification.getInstence().ConnectAllDeviceEvent += ITunesToAndroidViewModel_ConnectAllDeviceEvent;
        }

        /// <summary>
        /// 设备Device插拔回调
        /// </summary>
        /// <param name="connectedType"></param>
        /// <param name="seriaNumber"></param>
        private void ITunesToAndroidViewModel_ConnectAllDeviceEvent(Model.MenuTabEnum connectedType, string seriaNumber)
        {
            // Only Android-device events that carry a serial number are considered; if
            // targetDevice is null, the ?. yields null, which never equals a non-empty serial.
            if (connectedType == MenuTabEnum.AndroidDevice && !string.IsNullOrEmpty(seriaNumber))
            {
                if (seriaNumber == this.targetDevice?.SerialNumber)
                {
                    StopThread();
                }
            }
        }


        public void SetTargetDevice(ARDeviceInfo device)
        {
            this.targetDevice = device;
        }

        /// <summary>
        /// Pausing needs the flag on both objects: this one's loop only checks IsSkip, so the
        /// category's own flag is what actually pauses its export.
        /// </summary>
        public void SuspendThread()
        {
            IsSuspend = true;
            if (currentTransferViewModel != null)
            {
                currentTransferViewModel.IsSuspend = true;
            }
        }

        /// <summary>
        /// Clears both pause flags and calls ResetThread so the paused category continues its
        /// export.
        /// </summary>
        public void BeginSetThread()
        {
            IsSuspend = false;
            if (currentTransferViewModel != null)
            {
                currentTransferViewModel.IsSuspend = false;
                currentTransferViewModel.ResetThread();
            }
        }

        public void StopThread()
        {
            // IsSkip makes the loop break before starting the next category, and the category's
            // own IsSkip ends the current one; IsSuspend is cleared so a paused export can notice
            // the stop.
            IsSkip = true;
            IsSuspend = false;
            if (currentTransferViewModel != null)
            {
                currentTransferViewModel.IsSkip = true;
                currentTransferViewModel.IsSuspend = false;
                currentTransferViewModel.StopThread();
            }
        }

        /// <summary>
        /// 开始传输数据（iCloud to android）
        /// </summary>
        public void StartTransferData()
        {
            // The wait animation runs until the first progress event arrives from a category.
            this.transferControl.StartWaitAnimation();

            // Clears earlier result data and blocks its release until the loop has finished
            // (re-enabled after the loop).
            ResultDataManager.getInstence().ReleaseResultData();
            ResultDataManager.getInstence().isCanReleaseData = false;
            IsTransferComplete = false;
            // The device-name title is inserted into a second format string to build the full
            // heading.
            string transferTitle = string.Format(LanguageResManager.GetResourceValue("ToTransfer_Title_TODevice"), targetDevice.DeviceName);
            TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_Transfer_Title"), transferTitle);
            WarnTips = LanguageResManager.GetResourceValue("TransferDevice_Message_Caution");
            // Every export runs on a worker task, so the UI stays responsive while ExportToAndroid
            // blocks.
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                SuccessCount = 0;
                TotalCount = 0;
                transferMenuItemCount = toAndroidData.Count;
                foreach (var itemDataModel in toAndroidData)
                {
                    // Clears any skip left on a category from an earlier stop before it may run
                    // again.
                    itemDataModel.Value.IsSkip = false;
                    TransferMsg = string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), itemDataModel.Value.icloudDataItem.MenuItemName);
                    CurrTranferFile = string.Format(LanguageResManager.GetResourceValue("Android_MSG_COM_Prepare"), itemDataModel.Value.icloudDataItem.MenuItemName);

                    // Checked after the captions are updated, so after a stop the UI shows the
                    // category that was about to start; completion still runs with the counts
                    // gathered so far.
                    if (IsSkip)
                    {
                        break;
                    }

                    currentTransferViewModel = itemDataModel.Value;
                    LogMessager.WriteInfo("iCloud data to android, current transfer type:" + itemDataModel.Key);

                    // Handlers are attached only while this category exports, so only the active
                    // category drives the messages, file name and progress.
                    itemDataModel.Value.TransferMessageEvent += Value_TransferMessageEvent;
                    itemDataModel.Value.TransferFileInfoEvent += Value_TransferFileInfoEvent;
                    itemDataModel.Value.TransferProgressEvent += Value_TransferProgressEvent;
                    itemDataModel.Value.TransferCountEvent += Value_TransferCountEvent;
                    if (itemDataModel.Value.CloudClient != null)
                    {
                        // Clears a cancel request left on the cloud client, if there is one, so
                        // the export is not cancelled at once.
                        itemDataModel.Value.CloudClient.IsCancel = false;
                    }
                    itemDataModel.Value.ExportToAndroid(this.targetDevice);
                    itemDataModel.Value.TransferMessageEvent -= Value_TransferMessageEvent;
                    itemDataModel.Value.TransferFileInfoEvent -= Value_TransferFileInfoEvent;
                    itemDataModel.Value.TransferProgressEvent -= Value_TransferProgressEvent;
                    itemDataModel.Value.TransferCountEvent -= Value_TransferCountEvent;
                    currentTransferMenuCount++;
                    // Running totals across categories; they feed the completion text and the
                    // free-item deduction.
                    this.SuccessCount = this.SuccessCount + itemDataModel.Value.SuccessCount;
                    this.TotalCount = this.TotalCount + itemDataModel.Value.TotalCount;
                }
                IsTransferComplete = true;
                // Categories are finished, so result data may be released again.
                ResultDataManager.getInstence().isCanReleaseData = true;
                //显示界面
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    // Runs on the main thread because it creates WPF TextBlock and Run objects,
                    // which must be built on the UI thread.
                    OnTransferCountEvent(SuccessCount, TotalCount);
                    TransferComplete();
                });
            });
        }

        private void Value_TransferCountEvent(int success, int transferCount)
        {
        }

        /// <summary>
        /// Fires for every progress report; the StopWaitAnimation call only has a visible effect
        /// the first time.
        /// </summary>
        private void Value_TransferProgressEvent(double Progress)
        {
            //Android转移的第一次调用，停掉waitingctrl
            FunctionInvoke.InvokeByMainThread(() =>
            {
                this.transferControl.StopWaitAnimation();
            });

            // Progress is taken as a percentage within the current category. Example: 3
            // categories, 1 finished, Progress 50 gives (1 + 0.5) / 3 * 360 = 180, half of the
            // ring.
            this.TransferProgress = ((this.currentTransferMenuCount + Progress / 100) / this.transferMenuItemCount) * 360;
        }

        /// <summary>
        /// 开始传输文件时，实时记录正在传输的文件名
        /// </summary>
        /// <param name="FileName"></param>
        private void Value_TransferFileInfoEvent(string FileName)
        {
            this.CurrTranferFile = FileName;
        }

        /// <summary>
        /// 传输过程中的消息回调
        /// </summary>
        /// <param name="Message"></param>
        private void Value_TransferMessageEvent(string Message)
        {
            this.TransferMsg = Message;
        }

        private void SetTransferImage()
        {
            // Both image paths start empty and are not changed anywhere else in this class.
            CurrentImgPath = "";
            TargetImgPath = "";
        }

        /// <summary>
        /// 界面传输的提示，主要是传输过程中解析到的item个数
        /// </summary>
        /// <param name="success"></param>
        /// <param name="transferCount"></param>
        private void OnTransferCountEvent(int success, int transferCount)
        {
            // Keeps the count in range. Example: success 7 with transferCount 5 becomes 5;
            // transferCount 0 forces success to 0.
            if (success < 0)
            {
                success = 0;
            }
            if (success > transferCount)
            {
                success = transferCount;
            }
            if (transferCount == 0)
            {
                success = 0;
            }
            // For unregistered copies, subtracts the successful items from the remaining free
            // allowance and records the new value.
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                int fTransNum = ProgramValidTools.getInstance().FreeItems;
                int sLeftNum = success;
                int fLeftNumAfterTransfer = fTransNum - sLeftNum;
                ProgramValidTools.getInstance().RecordTransFreeCount(fLeftNumAfterTransfer);
            }

            var CompleteTipsText = "";
            // The plural text is used only for more than one item; 0 and 1 use the singular text.
            if (success > 1)
            {
                CompleteTipsText = LanguageResManager.GetResourceValue("Transfer_text_complete_tips");
            }
            else
            {
                CompleteTipsText = LanguageResManager.GetResourceValue("Transfer_text_complete_tip");
            }
            // Splits the text at the placeholder XXXX. RemoveEmptyEntries drops the empty piece
            // when the placeholder is at the start or end, so a single piece means the count run
            // goes first; an empty text leaves CompleteTextBlock as it was.
            var strs = CompleteTipsText.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            if (strs != null && strs.Length != 0)
            {
                CompleteTextBlock = new TextBlock();
                CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                CompleteTextBlock.FontSize = 13;

                if (strs.Length == 1)
                {
                    //success / transferCount 个项目
                    Run runTranferCount = new Run();
                    runTranferCount.Text = success + " / " + transferCount;
                    CompleteTextBlock.Inlines.Add(runTranferCount);

                    Run runCompleteString = new Run();
                    runCompleteString.Text = strs[0];
                    CompleteTextBlock.Inlines.Add(runCompleteString);
                }
                else
                {
                    Run runCompleteString = new Run();
                    runCompleteString.Text = strs[0];
                    CompleteTextBlock.Inlines.Add(runCompleteString);

                    Run runTranferCount = new Run();
                    runTranferCount.Text = success + " / " + transferCount;
                    CompleteTextBlock.Inlines.Add(runTranferCount);

                    Run runCompleteString2 = new Run();
                    runCompleteString2.Text = strs[1];
                    CompleteTextBlock.Inlines.Add(runCompleteString2);
                }
            }
        }

        /// <summary>
        /// Final step on the UI thread: logs the totals, fills the progress ring and switches the
        /// view from the in-progress state to the completed state.
        /// </summary>
        private void TransferComplete()
        {
            LogMessager.WriteInfo(string.Format("iCloud to Android: Success Count:{0},Total Count:{1}", SuccessCount, TotalCount));
            IsTransferComplete = true;
            TransferProgress = 360;

            // Deducts SuccessCount from the free allowance again, using the value FreeItems
            // returns at this point.
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                int fLeftNumAfterTransfer = ProgramValidTools.getInstance().FreeItems - SuccessCount;
                ProgramValidTools.getInstance().RecordTransFreeCount(fLeftNumAfterTransfer);
            }

            TransferCompleteVisual = Visibility.Visible;
            TransferInfoVisual = Visibility.Collapsed;
            TransferCompleteImgVisual = Visibility.Visible;
            TransferImgVisual = Visibility.Hidden;

            // Builds the follow-up links before the animation stops and the completion event is
            // raised.
            CreateExportViewFiles();
            StopTransferAnimation();
            ProgramCaches.getInstence().IsAirSyncing = false;

            // Releases the category view models; the ?. allows for a null dictionary.
            toAndroidData?.Clear();
            TransferCompletedEvent?.Invoke(SuccessCount, TotalCount);
            // Forces a garbage collection after the category data is released.
            GC.Collect();
        }

        /// <summary>
        /// Builds one of two layouts: links to review skipped or failed items, or a short done
        /// message with a view button.
        /// </summary>
        private void CreateExportViewFiles()
        {
            ViewFileTextBlock = new TextBlock();
            ViewFileTextBlock.FontSize = 13;

            ResultDataManager resManager = ResultDataManager.getInstence();
            // Any skipped or failed item in the shared result manager selects the review layout.
            if (resManager.SkipCount > 0 || resManager.FailedCount > 0)
            {
                //ViewFile
                FontButtonControl viewFileBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                viewFileBtn.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                viewFileBtn.Margin = new Thickness(0, 0, 0, -3);
                viewFileBtn.Command = new RelayCommand(parms =>
                {
                    OnBackViewCommand();
                });
                ViewFileTextBlock.Inlines.Add(viewFileBtn);

                //"|"
                FontButtonControl orgFileBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                // Acts only as a visual divider between the two links; it has no command.
                orgFileBtn.ButtonText = "|";
                orgFileBtn.Margin = new Thickness(10, 0, 10, -3);
                ViewFileTextBlock.Inlines.Add(orgFileBtn);

                //"View Details"
                FontButtonControl transFileBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                transFileBtn.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                transFileBtn.Margin = new Thickness(0, 0, 0, -3);
                transFileBtn.Command = new RelayCommand(parms =>
                {
                    OnResultWindowCommand();
                });

                ViewFileTextBlock.Inlines.Add(transFileBtn);
            }
            else
            {
                //简单转移完成页面
                var strViewFile = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                // With no resource text the method returns, leaving the empty TextBlock created
                // above.
                if (string.IsNullOrEmpty(strViewFile))
                {
                    return;
                }

                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;

                // Because StringSplitOptions.None is used, strViews[0] always exists; only the
                // text before the first XXXX is shown.
                var strViews = strViewFile.Split(new string[] { "XXXX" }, StringSplitOptions.None);

                Run orgStrFileRun = new Run();
                orgStrFileRun.Text = strViews[0];
                orgStrFileRun.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                ViewFileTextBlock.Inlines.Add(orgStrFileRun);

                // View file
                FontButtonControl viewFileBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                viewFileBtn.Margin = new Thickness(0, 0, 0, -3);
                viewFileBtn.Command = new RelayCommand(parms =>
                {
                    OnBackViewCommand();
                });

                ViewFileTextBlock.Inlines.Add(viewFileBtn);
            }
        }

        /// <summary>
        /// Closes the transfer view without its two optional actions, shows the search control
        /// again and disables the language menu.
        /// </summary>
        public void OnBackViewCommand()
        {
            ProgramCaches.getInstence().MainWindowObject?.CloseTransferControlView(false, false);
            ProgramCaches programCaches = ProgramCaches.getInstence();
            programCaches.MainWindowVM.SetSearchControlVisibility(true);
            programCaches.MainWindowVM.LanguageMenuEnabled = false;
        }

        private void OnResultWindowCommand()
        {
            // Opens the detailed result window from the review link.
            ToolsHelperView.OpenResultWindow();
        }

        private void StopTransferAnimation()
        {
            // Uses ?. because transferControl may not be set when the transfer finishes.
            transferControl?.StopWaitAnimation();
        }

        #region Event
        #region TransferCompletedEvent
        /// <summary>
        /// Receives the final success and total counts summed over all categories.
        /// </summary>
        public delegate void TransferCompletedHandle(int successCount, int totalCount);

        public event TransferCompletedHandle TransferCompletedEvent;
        #endregion
        #endregion
    }
}
