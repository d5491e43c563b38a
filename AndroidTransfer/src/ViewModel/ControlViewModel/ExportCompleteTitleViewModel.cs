/*
 * Builds the heading, summary line and button visibility shown after a transfer or export
 * finishes. Callers pass success and total counts to one of the two CreateNewTransferCompleteTitle
 * overloads, which clamp the counts, store them in shared result singletons and choose a success
 * or all-failed title. They then build the CompleteTextBlock summary from resource text, placing
 * highlighted counts where an "XXXX" marker stands. Next, the open-folder button is shown or
 * hidden by the kind of operation, and the contact-us flag is cleared unless that button is
 * visible. Unregistered copies also get a free-count line, and on total failure the parent view
 * model's target image is swapped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using AndroidTransfer.AnyDroid.Share;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.TransferReStart;
using SyncLibrary;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using static AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM.ExportCompletedViewModel;
using AllExportTypeEnum = AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM.AllExportTypeEnum;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    public class ExportCompleteTitleViewModel : ViewModelBase
    {
        /// <summary>
        /// Parent is used only by SetAllFailedImg, which knows two parent view model types and
        /// ignores any other.
        /// </summary>
        public ExportCompleteTitleViewModel(object parent)
        {
            Parent = parent;
        }
        public object Parent { get; set; }
        private TextBlock _completeTextBlock;
        public TextBlock CompleteTextBlock
        {
            get
            {
                return _completeTextBlock;
            }
            set
            {
                _completeTextBlock = value;
                base.OnPropertyChanged("CompleteTextBlock");
            }
        }
        private TextBlock _viewFileTextBlock;

        public TextBlock ViewFileTextBlock
        {
            get
            {
                return _viewFileTextBlock;
            }
            set
            {
                _viewFileTextBlock = value;
                base.OnPropertyChanged("ViewFileTextBlock");
            }
        }
        /// <summary>
        /// Starts true. CreateNewTransferControl sets it from the failed count, and
        /// SetBtnContactUsVisible may clear it afterwards.
        /// </summary>
        private bool _isShowContactUS = true;
        public bool IsShowContactUS
        {
            get
            {
                return _isShowContactUS;
            }
            set
            {
                _isShowContactUS = value;
                OnPropertyChanged("IsShowContactUS");
            }
        }
        /// <summary>
        /// Cleared by CreateNewTransferControl whenever contact-us is offered; nothing in this
        /// class sets it back to true.
        /// </summary>
        public bool _isHarassment = true;
        private bool _isAllFailed = false;
        public bool IsAllFailed
        {
            get
            {
                return _isAllFailed;
            }
            set
            {
                _isAllFailed = value;
                OnPropertyChanged("IsAllFailed");
            }
        }
        /// <summary>
        /// These backing fields are public, so writing them directly skips the change notification
        /// their properties raise.
        /// </summary>
        public Visibility _isOpenFolderVisibility = Visibility.Collapsed;
        public Visibility _isBtnContactUsVisibility = Visibility.Collapsed;

        /// <summary>
        /// Read from the language resources once, when the object is created, and kept until
        /// CreateNewTransferControl sets a new title.
        /// </summary>
        string _transferResultTitle = LanguageResManager.GetResourceValue("Transfer_text_id_4");
        public string TransferResultTitle
        {
            get
            {
                return _transferResultTitle;
            }
            set
            {
                _transferResultTitle = value;
                OnPropertyChanged("TransferResultTitle");
            }
        }
        /// <summary>
        /// Set to collapsed on total failure; otherwise this class leaves it as it was.
        /// </summary>
        private Visibility _transferFailedVisibility;
        public Visibility TransferFailedVisibility
        {
            get
            {
                return _transferFailedVisibility;
            }
            set
            {
                _transferFailedVisibility = value;
                base.OnPropertyChanged("TransferFailedVisibility");
            }
        }

        /// <summary>
        /// Becomes true only when CreateFreeCountCompletTitle sees a partial success, and nothing
        /// here sets it back to false.
        /// </summary>
        private bool _isShowFreeCount = false;
        public bool IsShowFreeCount
        {
            get
            {
                return _isShowFreeCount;
            }
            set
            {
                _isShowFreeCount = value;
                OnPropertyChanged("IsShowFreeCount");
            }
        }
        private TextBlock _freeResultTextBlock;
        public TextBlock FreeResultTextBlock
        {
            get
            {
                return _freeResultTextBlock;
            }
            set
            {
                _freeResultTextBlock = value;
                OnPropertyChanged("FreeResultTextBlock");
            }
        }

        private void CreateFreeCountCompletTitle(int success, int transferCount)
        {
            // Only unregistered copies with at least one success get this line. The text block is
            // built in every such case but is made visible only when some items did not succeed,
            // e.g. 8 of 10.
            if (!SoftwareInfo.IsRegister)
            {
                int curFreeCount = ProgramValidTools.getInstance().FreeItems;
                if (success > 0)
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            FreeResultTextBlock = new TextBlock();
                            FreeResultTextBlock.FontSize = 14;
                            FreeResultTextBlock.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Des_FG");

                            // The resource must contain the "XXXX" marker, because the text after
                            // it is read as the second part. The remaining free count is placed
                            // between the two parts in the highlight brush.
                            string[] tipText = LanguageResManager.GetResourceValue("DM_Transfer_Complete_FreeCount").Split(new string[] { "XXXX" }, StringSplitOptions.None);
                            Run run1 = new Run();
                            run1.Text = tipText[0];
                            FreeResultTextBlock.Inlines.Add(run1);

                            Run run2 = new Run();
                            run2.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                            run2.Text = curFreeCount.ToString();
                            FreeResultTextBlock.Inlines.Add(run2);

                            Run run3 = new Run();
                            run3.Text = tipText[1];
                            FreeResultTextBlock.Inlines.Add(run3);
                            if (success < transferCount)
                            {
                                IsShowFreeCount = true;
                            }
                        }));
                    }
                }
            }
        }

        public Visibility _isBackupHistoryVisibility = Visibility.Collapsed;
        public Visibility IsBackupHistoryVisibility
        {
            get
            {
                return _isBackupHistoryVisibility;
            }
            set
            {
                _isBackupHistoryVisibility = value;
                base.OnPropertyChanged("IsBackupHistoryVisibility");
            }
        }

        System.Windows.Controls.UserControl _exportControl;
        public UserControl ExportControl
        {
            get
            {
                return _exportControl;
            }
            set
            {
                _exportControl = value;
            }
        }

        /// <summary>
        /// Replaced by the transfer-other text when every item failed.
        /// </summary>
        string _transferMoreTitle = LanguageResManager.GetResourceValue("Transfer_text_new_transfermore");
        public string TransferMoreTitle
        {
            get
            {
                return _transferMoreTitle;
            }
            set
            {
                _transferMoreTitle = value;
                base.OnPropertyChanged("TransferMoreTitle");
            }
        }

        public bool IsHarassment
        {
            get
            {
                return _isHarassment;
            }
            set
            {
                _isHarassment = value;
                base.OnPropertyChanged("IsHarassment");
            }
        }

        public Visibility IsOpenFolderVisibility
        {
            get
            {
                return _isOpenFolderVisibility;
            }
            set
            {
                _isOpenFolderVisibility = value;
                base.OnPropertyChanged("IsOpenFolderVisibility");
            }
        }
        public Visibility IsBtnContactUsVisibility
        {
            get
            {
                return _isBtnContactUsVisibility;
            }
            set
            {
                _isBtnContactUsVisibility = value;
                base.OnPropertyChanged("IsBtnContactUsVisibility");
            }
        }

        /// <summary>
        /// 新版修改界面创建传输完成时
        /// </summary>
        public void CreateNewTransferCompleteTitle(int successCount, int totalCount, CommandType commandOperation)
        {
            // Unregistered copies are charged for the successes before anything is built, e.g. 20
            // free items and 5 successes record 15. The raw successCount is used here, before any
            // clamping.
            if (!SoftwareInfo.IsRegister)
            {
                int curFreeCount = ProgramValidTools.getInstance().FreeItems;

                int success = successCount;

                int currentCount = curFreeCount - success;

                ProgramValidTools.getInstance().RecordTransFreeCount(currentCount);
            }
            // The order matters, because SetBtnContactUsVisible checks the open-folder visibility
            // that SetFindBtnVisible has just set.
            CreateNewTransferControl(successCount, totalCount);
            SetFindBtnVisible(successCount, commandOperation);
            SetBtnContactUsVisible();
        }
        /// <summary>
        /// 新版修改界面创建传输完成时
        /// </summary>
        public void CreateNewTransferCompleteTitle(int successCount, int totalCount, ViewModel.ViewControlViewModel.ContentToPCVM.AllExportTypeEnum exportEnum)
        {
            // Works like the CommandType overload but is keyed by export type, and it charges no
            // free items.
            CreateNewTransferControl(successCount, totalCount);
            SetFindBtnVisible(successCount, exportEnum);
            SetBtnContactUsVisible();


        }
        /// <summary>
        /// 新版修改界面创建传输完成时
        /// </summary>
        public void CreateNewTransferControl(int successCount, int totalCount)
        {
            // The shared helper receives the counts as passed, before clamping, while
            // ResultDataManager below gets the clamped success count.
            ShareHelper.GetInstence().SuccessCount = successCount;
            ShareHelper.GetInstence().TotalCount = totalCount;
            // Clamps success into the range 0 to total, e.g. -3 becomes 0 and 12 of 10 becomes 10.
            if (successCount < 0)
            {
                successCount = 0;
            }
            if (successCount > totalCount)
            {
                successCount = totalCount;
            }
            if (successCount == 0)
            {
                successCount = 0;
            }
            ResultDataManager.getInstence().SuccessCount = successCount;
            // Runs with the clamped counts, so a free-count line is shown only for a partial
            // success.
            CreateFreeCountCompletTitle(successCount, totalCount);
            successCount = successCount > totalCount ? totalCount : successCount;
            successCount = successCount > 0 ? successCount : 0;
            int failedCount = ResultDataManager.getInstence().FailedCount;
            int skipCount = ResultDataManager.getInstence().SkipCount;

            if (TransferRestartManager.GetInstance().stopStep > 0)
            {
                failedCount = TransferRestartManager.GetInstance().GetFailedDataCount();
            }
            // The failed count shown is total minus success, or 0 when every item succeeded, e.g.
            // 10 total and 7 successes give 3.
            if (totalCount - successCount > 0)
            {
                failedCount = totalCount - successCount;
            }
            else
            {
                failedCount = 0;
            }
            // Contact-us is offered when anything failed, and the title and image switch to
            // failure when nothing succeeded.
            IsShowContactUS = failedCount > 0;
            IsAllFailed = successCount == 0;
            if (IsAllFailed)
            {
                TransferFailedVisibility = Visibility.Collapsed;
                TransferResultTitle = LanguageResManager.GetResourceValue("Transfer_text_new_failed_title");
            }
            else
            {
                TransferResultTitle = LanguageResManager.GetResourceValue("Transfer_text_id_4");
            }
            isCreateFolderSuccess = true;
            string completeText = "";
            if (IsAllFailed)
            {
                SetAllFailedImg();
                TransferMoreTitle = LanguageResManager.GetResourceValue("Transfer_text_new_transferother");
                // Total failure forces contact-us on even when nothing was counted as failed, e.g.
                // a transfer with total 0 and success 0.
                IsShowContactUS = true;
            }
            if (IsShowContactUS)
            {
                // Whenever contact-us is offered, the harassment flag is cleared.
                IsHarassment = false;
            }
            if (successCount > 0)
            {
                // With zero successes, the failure tips replace the summary and the method returns
                // before the summary steps below.
                completeText = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_successed1_1");
            }
            else
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        CompleteTextBlock = new TextBlock();
                        CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Des_FG");
                        CompleteTextBlock.FontSize = 14;
                        CompleteTextBlock.Width = 584;
                        CompleteTextBlock.TextWrapping = TextWrapping.Wrap;
                        CompleteTextBlock.TextAlignment = TextAlignment.Center;
                        CompleteTextBlock.Text = LanguageResManager.GetResourceValue("Transfer_text_new_failed_Tips");
                    }));
                }
                return;
            }
            // Empty pieces are dropped, so a marker at the very start leaves one piece, and that
            // case puts the count first and the piece after it. With two or more pieces, the count
            // goes between the first two and any further pieces are not shown.
            string[] arrayText = completeText.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrayText != null && arrayText.Length > 0)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Des_FG");
                    CompleteTextBlock.FontSize = 14;

                    if (arrayText.Length == 1)
                    {
                        Run run = new Run();
                        run.Text = successCount.ToString();
                        CompleteTextBlock.Inlines.Add(run);

                        Run run2 = new Run();
                        run2.Text = arrayText[0];
                        CompleteTextBlock.Inlines.Add(run2);
                    }
                    else
                    {
                        Run run1 = new Run();
                        run1.Text = arrayText[0];
                        CompleteTextBlock.Inlines.Add(run1);

                        Run run = new Run();
                        run.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                        run.Text = successCount.ToString();
                        CompleteTextBlock.Inlines.Add(run);

                        Run run2 = new Run();
                        run2.Text = arrayText[1];
                        CompleteTextBlock.Inlines.Add(run2);
                    }

                    if (failedCount > 0)
                    {
                        // Chinese and Japanese cultures get a full-width comma; the others get a
                        // comma and a space.
                        string cultureName = LanguageResManager.GetCultureDomainName();
                        Run runComma = new Run();
                        if (cultureName == "zh" || cultureName == "jp")
                        {
                            runComma.Text = "，";
                        }
                        else
                        {
                            runComma.Text = ", ";
                        }
                        CompleteTextBlock.Inlines.Add(runComma);

                        // The singular resource is picked when exactly one item failed. After
                        // formatting with an empty argument, it is split at "XXXX" and must give
                        // two parts, because the second part is read.
                        string[] tipFailedText = string.Format(LanguageResManager.GetResourceValue((failedCount == 1) ? "androidmover_complete_subtitle_failed1_2" : "androidmover_complete_subtitle_failed1_1"), "").Split(new string[] { "XXXX" }, StringSplitOptions.None);

                        Run run3 = new Run();
                        run3.Text = tipFailedText[0];
                        CompleteTextBlock.Inlines.Add(run3);

                        // The failure clause reads: text before the marker, the failed word, the
                        // highlighted count with a leading space, then the text after the marker.
                        // For example, 3 failures give the run " 3".
                        Run runSkip = new Run();
                        runSkip.Text = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_failed");
                        CompleteTextBlock.Inlines.Add(runSkip);

                        Run run4 = new Run();
                        run4.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                        run4.Text = " " + failedCount;
                        CompleteTextBlock.Inlines.Add(run4);

                        Run run5 = new Run();
                        run5.Text = tipFailedText[1];
                        CompleteTextBlock.Inlines.Add(run5);
                    }
                    else
                    {
                        // With no failures, the sentence ends with a period; both culture branches
                        // use the same character.
                        Run run4 = new Run();
                        string cultureName = LanguageResManager.GetCultureDomainName();
                        if (cultureName == "zh" || cultureName == "jp")
                        {
                            run4.Text = ".";
                        }
                        else
                        {
                            run4.Text = ".";
                        }
                        CompleteTextBlock.Inlines.Add(run4);
                    }
                }));
            }
        }

        private void SetFindBtnVisible(int success, AllExportTypeEnum exportEnum)
        {
            // Only export to PC and iTunes change the open-folder button, showing it when
            // something succeeded. Other export types leave it as it was.
            switch (exportEnum)
            {
                case AllExportTypeEnum.ExportToPC:
                case AllExportTypeEnum.iTunes:
                    SetIsOpenFolderVisibility(success > 0);
                    break;
            }
        }

        private void SetIsOpenFolderVisibility(bool isDis)
        {
            if (isDis)
            {
                IsOpenFolderVisibility = Visibility.Visible;
            }
            else
            {
                IsOpenFolderVisibility = Visibility.Collapsed;
            }
        }

        public void SetFindBtnVisible(int success, CommandType commandOperation)
        {
            // Only ContentToPC, FileManager and AddToPC change the open-folder button, showing it
            // when something succeeded. Other command types leave it unchanged.
            switch (commandOperation)
            {
                case CommandType.ContentToPC:
                case CommandType.FileManager:
                case CommandType.AddToPC:
                    SetIsOpenFolderVisibility(success > 0);
                    break;
            }
        }

        public void SetBtnContactUsVisible()
        {
            // Contact-us stays on only when the open-folder button is visible. For example, a
            // failed transfer of a kind that keeps the folder button collapsed ends with
            // IsShowContactUS false.
            if (IsShowContactUS || IsAllFailed)
            {
                if (IsOpenFolderVisibility == Visibility.Collapsed)
                {
                    IsShowContactUS = false;
                }
            }
        }

        private void SetAllFailedImg()
        {
            // Both known parent types get the same failed image, built from the resource URI; any
            // other parent is left alone.
            if (Parent == null)
            {
                return;
            }
            if (Parent is ViewModel.ViewControlViewModel.ContentToPCVM.ExportCompletedViewModel)
            {
                (Parent as ViewModel.ViewControlViewModel.ContentToPCVM.ExportCompletedViewModel).TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("Transfer_Failed_Img_Str_2")));
            }
            else if (Parent is AndroidExportViewModel)
            {
                (Parent as AndroidExportViewModel).TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("Transfer_Failed_Img_Str_2")));

            }
        }
    }
}
