/*
 * Runs a transfer of several data categories to one Android device. Each category's view model
 * runs in turn on a background task, and its messages, file names and progress are passed into the
 * bound properties of the base class. Pause, resume and stop set flags here and pass them on to
 * whichever category is running. Stop also fires when a device-connection notification carries the
 * target's serial number. When the loop ends, the count text, free-quota records, completion
 * visuals and follow-up links are built on the main thread. Then the category dictionary is
 * cleared and the completion event is raised.
 */
using ralviTo.ViewModel.iCloudViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    /// <summary>
    /// iCloud data to android.
    /// </summary>
    public class iTunesToAndroidViewModel : ImportViewModelBase
    {
        /// <summary>
        /// The transfer completed event.
        /// </summary>
        public event TransferCompletedHandle TransferCompletedEvent;
        /// <summary>
        /// 目标设备.
        /// </summary>
        private CommonModelLibrary.Model.ARDeviceInfo targetDevice = null;

        #region 传输data数组
        /// <summary>
        ///  传输类型及对应的 传输类ViewModel;
        /// </summary>
        private Dictionary<Utilities.MenuItemCategory, CloudBaseViewModel> toAndroidData = null;
        /// <summary>
        ///  当前的传输类型
        /// </summary>
        private Utilities.MenuItemCategory currentTransferItemType;
        #endregion

        #region 传输控件
        /// <summary>
        ///  传输控件
        /// </summary>
        public View.ViewControl.MergeClone.TransferingControl transferControl;
        /// <summary>
        ///  总传输功能菜单数量
        /// </summary>
        int transferMenuItemCount = 0;

        /// <summary>
        ///  已传输的功能菜单项（不包括当前传输）
        /// </summary>
        int currentTransferMenuCount = 0;

        /// <summary>
        /// 当前传输功能ViewModel
        /// </summary>
        CloudBaseViewModel currentTransferViewModel = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:AndroidTransfer.ViewModel.AndroidViewModel.iTunesToAndroidViewModel"/> class.
        /// </summary>
        /// <param name="device">Device.</param>
        /// <param name="data">Data Value.</param>
        public iTunesToAndroidViewModel(CommonModelLibrary.Model.ARDeviceInfo device, Dictionary<Utilities.MenuItemCategory, CloudBaseViewModel> data)
        {
            targetDevice = device;
            toAndroidData = data;
            // Subscribes to the shared notification singleton so that a connection event for the
            // target device can stop the transfer.
            Utilities.RadioNotification.getInstence().ConnectAllDeviceEvent += ITunesToAndroidViewModel_ConnectAllDeviceEvent;
        }

        /// <summary>
        /// ITs the tunes to android view model connect all device event.
        /// </summary>
        /// <param name="connectedType">Connected type.</param>
        /// <param name="seriaNumber">Seria number.</param>
        void ITunesToAndroidViewModel_ConnectAllDeviceEvent(Model.MenuTabEnum connectedType, string seriaNumber)
        {
            // Only Android events with a non-empty serial are considered. Because of the
            // null-conditional access, a null target never matches.
            if (connectedType == Model.MenuTabEnum.AndroidDevice && !string.IsNullOrEmpty(seriaNumber))
            {
                if (seriaNumber == targetDevice?.SerialNumber)
                {
                    StopThread();
                }
            }
        }

        /// <summary>
        ///  暂停传输
        /// </summary>
        public void SuspendThread()
        {
            // The flag is set on this view model and on the running category, and the category is
            // then asked to check its own flag.
            IsSuspend = true;

            if (currentTransferViewModel != null)
            {
                currentTransferViewModel.IsSuspend = true;
                currentTransferViewModel.CheckSuspendThread();
            }
        }

        /// <summary>
        ///  继续传输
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

        /// <summary>
        ///  停止传输
        /// </summary>
        public void StopThread()
        {
            // IsSkip ends the category loop before the next category starts. The running category
            // gets its own skip flag below.
            IsSkip = true;

            IsSuspend = false;

            if (currentTransferViewModel != null)
            {
                currentTransferViewModel.IsSkip = true;
                currentTransferViewModel.IsSuspend = false;
                // Suspend is cleared before the same ResetThread call that BeginSetThread uses, so
                // a category paused by SuspendThread gets the same release as on resume, with skip
                // now set.
                currentTransferViewModel.ResetThread();
            }
        }

        /// <summary>
        /// 开始传输
        /// </summary>
        public void StartTransferData()
        {
            ToolsHelper.ResultData.ResultDataManager.getInstence().ReleaseResultData();
            ToolsHelper.ResultData.ResultDataManager.getInstence().isCanReleaseData = false;

            IsTransferComplete = false;

            TransferingTitle = Utilities.LanguageResManager.GetResourceValue("Transfer_ToAndroid_Title_FromiCloud");
            WarnTips = Utilities.LanguageResManager.GetResourceValue("TransferDevice_Message_Caution");

            Utilities.FunctionInvoke.InvokeByTaskFactory(() =>
            {
                SuccessCount = 0;
                TotalCount = 0;
                // This count is the denominator of the progress formula in
                // Value_TransferProgressEvent.
                transferMenuItemCount = toAndroidData.Count;//记录的当前每一次功能菜单的总数量

                foreach (var item in toAndroidData)
                {
                    item.Value.IsSkip = false;

                    TransferMsg = string.Format(Utilities.LanguageResManager.GetResourceValue("Transfer_Item_Title"), item.Value.icloudDataItem.MenuItemName);
                    CurrTranferFile = string.Format(Utilities.LanguageResManager.GetResourceValue("Android_MSG_COM_Prepare"), item.Value.icloudDataItem.MenuItemName);
                    // A stop is checked only between categories. The title and prepare text above
                    // are already set for this category, even when the loop breaks here.
                    if (IsSkip)
                    {
                        break;
                    }
                    // Stored so that SuspendThread, BeginSetThread and StopThread reach the
                    // category now running. The field is not cleared after the loop.
                    currentTransferViewModel = item.Value;

                    ToolsHelper.SysLog.LogMessager.WriteInfo("iCloud data to android, current transfer type:" + item.Key);

                    //添加功能传输对应的事件
                    item.Value.TransferMessageEvent += Value_TransferMessageEvent;
                    // Handlers are attached only around ExportToAndroid and removed right after
                    // it. This way only the running category updates this view, and the loop goes
                    // on only once that call returns.
                    item.Value.TransferFileInfoEvent += Value_TransferFileInfoEvent;
                    item.Value.TransferProgressEvent += Value_TransferProgressEvent;
                    item.Value.TransferCountEvent += Value_TransferCountEvent;
                    item.Value.ExportToAndroid(targetDevice);

                    //移除功能传输对应的事件
                    item.Value.TransferMessageEvent -= Value_TransferMessageEvent;
                    item.Value.TransferFileInfoEvent -= Value_TransferFileInfoEvent;
                    item.Value.TransferProgressEvent -= Value_TransferProgressEvent;
                    item.Value.TransferCountEvent -= Value_TransferCountEvent;

                    // Incremented after the handlers are removed, so the next category's progress
                    // starts from the whole categories already done.
                    currentTransferMenuCount++;
                }

                IsTransferComplete = true;

                ToolsHelper.ResultData.ResultDataManager.getInstence().isCanReleaseData = true;

                Utilities.FunctionInvoke.InvokeByMainThread(() =>
                {
                    // SuccessCount and TotalCount are zeroed at the start and not updated anywhere
                    // in this file. The count event handler here is empty.
                    OnTransferCountEvent(SuccessCount, TotalCount);
                    TransferComplete();
                });
            });
        }

        /// <summary>
        /// Value_s the transfer count event.
        /// </summary>
        /// <param name="success">Success.</param>
        /// <param name="transferCount">Transfer count.</param>
        void Value_TransferCountEvent(int success, int transferCount)
        {
        }

        /// <summary>
        /// Value_s the transfer progress event.
        /// </summary>
        /// <param name="Progress">Progress.</param>
        void Value_TransferProgressEvent(double Progress)
        {
            // Scales progress across all categories: finished categories plus the current one's
            // share, over the category count, times 360. With 4 categories, 1 finished
            // and the current one at 50, this gives (1 + 0.5) / 4 * 360 = 135. With no
            // categories the loop never subscribes, so this never divides by zero.
            TransferProgress = (currentTransferMenuCount + (Progress / 100.0)) / transferMenuItemCount * 360.0;
        }

        /// <summary>
        ///  Value_s the transfer file info event.
        /// </summary>
        /// <param name="FileName">File name.</param>
        void Value_TransferFileInfoEvent(string FileName)
        {
            // The file name reported by the running category replaces the prepare text set in the
            // loop.
            CurrTranferFile = FileName;
        }

        /// <summary>
        ///  Value_s the transfer message event.
        /// </summary>
        /// <param name="Message">Message.</param>
        void Value_TransferMessageEvent(string Message)
        {
            TransferMsg = Message;
        }

        /// <summary>
        /// Clamps the counts before building the summary. For example, -2 of 5 becomes 0, 7 of 5
        /// becomes 5, and any success with a total of 0 becomes 0.
        /// </summary>
        void OnTransferCountEvent(int success, int transferCount)
        {
            if (success < 0) success = 0;
            if (success > transferCount)
                success = transferCount;

            if (transferCount == 0)
                success = 0;
            // On an unregistered copy, the remaining free quota is recorded as FreeItems minus the
            // clamped success count. For example, 10 free items and 3 successes record 7.
            // TransferComplete, called right after, records it again using the unclamped
            // SuccessCount.
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                int totalfreecount = Utilities.ProgramValidTools.getInstance().FreeItems;
                int areadytransfer = success;
                int cansurportfreecount = totalfreecount - areadytransfer;
                Utilities.ProgramValidTools.getInstance().RecordTransFreeCount(cansurportfreecount);
            }
            {
                string strlabeltip = "";

                // The plural resource is used only for more than one success, so 0 and 1 both use
                // the singular text.
                if (success > 1)
                {
                    strlabeltip = Utilities.LanguageResManager.GetResourceValue("Transfer_text_complete_tips");
                }
                else
                {
                    strlabeltip = Utilities.LanguageResManager.GetResourceValue("Transfer_text_complete_tip");
                }

                // XXXX marks where the count goes. Because empty pieces are removed, "Copied XXXX
                // items" splits into "Copied " and " items" and shows "Copied 3 / 5 items".
                var strLiens = strlabeltip.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);

                if (strLiens != null)
                {
                    // An empty template, or one made only of XXXX, produces no pieces. In that
                    // case no new TextBlock is built and the earlier CompleteTextBlock stays.
                    if (strLiens.Length == 0)
                    {

                    }
                    else
                    {
                        CompleteTextBlock = new TextBlock();
                        CompleteTextBlock.Foreground = Utilities.LanguageResManager.GetBrushValue("ExplainFontColor");
                        CompleteTextBlock.FontSize = 13;

                        // With one piece, the count always comes first, wherever the placeholder
                        // was. "doneXXXX" shows "3 / 5done".
                        if (strLiens.Length == 1)
                        {
                            Run drTransferCount = new Run();
                            drTransferCount.Text = success + " / " + transferCount;
                            CompleteTextBlock.Inlines.Add(drTransferCount);

                            Run drtips = new Run();
                            drtips.Text = strLiens[0];
                            CompleteTextBlock.Inlines.Add(drtips);
                        }
                        else
                        {
                            // With two or more pieces, the count goes between the first and second
                            // piece. Any further pieces are dropped.
                            Run drtips = new Run();
                            drtips.Text = strLiens[0];
                            CompleteTextBlock.Inlines.Add(drtips);

                            Run drTransferCount = new Run();
                            drTransferCount.Text = success + " / " + transferCount;
                            CompleteTextBlock.Inlines.Add(drTransferCount);

                            Run drdescription = new Run();
                            drdescription.Text = strLiens[1];
                            CompleteTextBlock.Inlines.Add(drdescription);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the main thread right after OnTransferCountEvent, so CompleteTextBlock is
        /// already built when the completion visuals appear.
        /// </summary>
        private void TransferComplete()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("iCloud to Android: Success Count:{0},Total Count:{1}", SuccessCount, TotalCount));

            IsTransferComplete = true;
            // 360 is the end of the same scale that Value_TransferProgressEvent uses.
            TransferProgress = 360;
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                int cansurportfreecount = Utilities.ProgramValidTools.getInstance().FreeItems - SuccessCount;
                Utilities.ProgramValidTools.getInstance().RecordTransFreeCount(cansurportfreecount);
            }

            TransferCompleteVisual = Visibility.Visible;
            TransferInfoVisual = Visibility.Collapsed;

            TransferCompleteImgVisual = Visibility.Visible;
            TransferImgVisual = Visibility.Hidden;

            // Builds the follow-up links from the skip and fail counts in the shared result
            // manager.
            CreateExportViewFiles();

            StopTransferAnimation();
            // Clears the shared syncing flag held in the program cache.
            Utilities.ProgramCaches.getInstence().IsAirSyncing = false;

            // The categories are cleared before subscribers are notified. A later
            // StartTransferData on this instance finds an empty dictionary.
            toAndroidData?.Clear();
            TransferCompletedEvent?.Invoke();
            GC.Collect();
        }

        /// <summary>
        /// Builds one of two link rows. With skips or failures, it shows a back button, a "|"
        /// separator and a details link. Otherwise it shows the first piece of a template, followed
        /// by a back button.
        /// </summary>
        private void CreateExportViewFiles()
        {
            ViewFileTextBlock = new TextBlock();
            ViewFileTextBlock.FontSize = 13;

            ToolsHelper.ResultData.ResultDataManager resulttool = ToolsHelper.ResultData.ResultDataManager.getInstence();
            if (resulttool.SkipCount > 0 || resulttool.FailedCount > 0)
            {
                var btnback_down = Utilities.UITools.CreateReviewBtn("BackViewBtnStyle");
                btnback_down.ButtonText = Utilities.LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");//Back to main interface to view the backup file
                btnback_down.Margin = new Thickness(0, 0, 0, -3);
                btnback_down.Command = new RelayCommand((parms) =>
                {
                    OnBackViewCommand();
                });
                ViewFileTextBlock.Inlines.Add(btnback_down);

                var btn = Utilities.UITools.CreateReviewBtn("BackViewBtnStyle");
                btn.ButtonText = "|";
                btn.Margin = new Thickness(10, 0, 10, -3);
                ViewFileTextBlock.Inlines.Add(btn);

                var linkbtn = Utilities.UITools.CreateReviewBtn("BackViewBtnStyle");
                linkbtn.ButtonText = Utilities.LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");//see the detail;
                linkbtn.Margin = new Thickness(0, 0, 0, -3);
                linkbtn.Command = new RelayCommand((parms) =>
                {
                    OnResultWindowCommand();
                });
                ViewFileTextBlock.Inlines.Add(linkbtn);
            }
            else
            {
                string strlabeltip = Utilities.LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                // With an empty resource, the method returns and leaves the empty TextBlock
                // created at the top.
                if (string.IsNullOrEmpty(strlabeltip))
                {
                    return;
                }
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                // Split with None keeps empty pieces. Only the first piece, the text before XXXX,
                // is shown. The button after it has no ButtonText set here.
                var strLiens = strlabeltip.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                Run drtips = new Run();
                drtips.Text = strLiens[0];
                drtips.Foreground = Utilities.LanguageResManager.GetBrushValue("ExplainFontColor");
                ViewFileTextBlock.Inlines.Add(drtips);

                var btn = Utilities.UITools.CreateReviewBtn("BackViewBtnStyle");
                btn.Margin = new Thickness(0, 0, 0, -3);
                btn.Command = new RelayCommand((parms) =>
                {
                    OnBackViewCommand();
                });
                ViewFileTextBlock.Inlines.Add(btn);
            }
        }

        public void OnBackViewCommand()
        {
            // Closes the transfer view through the cached main window, if one exists. The main
            // window view model on the next lines is used without a null check.
            Utilities.ProgramCaches.getInstence().MainWindowObject?.CloseTransferControlView(false, false);
            var cacheTool = Utilities.ProgramCaches.getInstence();
            cacheTool.MainWindowVM.SetSearchControlVisibility(true);
            cacheTool.MainWindowVM.LanguageMenuEnabled = false;
        }

        private void OnResultWindowCommand()
        {
            // Opens the detailed result window for the skipped and failed items counted by the
            // result manager.
            Utilities.ToolsHelperView.OpenResultWindow();
        }

        void StopTransferAnimation()
        {
            // transferControl is a public field set from outside this class. If it was never set,
            // stopping the animation is skipped.
            transferControl?.StopWaitAnimation();
        }

        /// <summary>
        /// The transfer completed handle.
        /// </summary>
        public delegate void TransferCompletedHandle();
        #endregion
    }
}
