/*
 * Builds the title text, subtitle, visibility flags, image and "transfer more" command for a
 * transfer-complete view from success and total counts plus shared result counters. The first
 * constructor writes the success count into the ShareHelper and ResultDataManager singletons. It
 * then picks a title, command and failed-result controls by export type, and calls
 * CreateNewTransferCompleteTitle, which reads failure counts from ResultDataManager or
 * TransferRestartManager and builds a TextBlock of coloured runs on the UI dispatcher. The second
 * constructor uses a numeric selector and CreateCompleteTitle instead. The image setters read
 * IsAllFailed, so they must run after a constructor has set it; a second class picks a trust image
 * from the culture setting.
 */
using AndroidTransfer.AnyDroid.Share;
using AndroidTransfer.Utilities;
using ToolsHelper.ResultData;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AndroidTransfer.Utilities.TransferReStart;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// All state is set in the constructors and exposed through properties that raise change
    /// notification for the bound view.
    /// </summary>
    public class TransferCompleteViewModel : ViewModelBase
    {
        /// <summary>
        /// Order matters here: every export-type branch below calls CreateNewTransferCompleteTitle,
        /// which sets IsAllFailed and IsShowContactUS, and the subtitle block at the end reads both
        /// of those.
        /// </summary>
        public TransferCompleteViewModel(int successCount, int totalCount, AllExportTypeEnum exportEnum,
            string targetName = "")
        {
            // The counts go into shared singletons, so any other code reading those counters sees
            // this run's result.
            ShareHelper.GetInstence().SuccessCount = successCount;
            ShareHelper.GetInstence().TotalCount = totalCount;
            ResultDataManager.getInstence().SuccessCount = successCount;

            // This first value comes from ResultDataManager's failed count, but every branch below
            // calls CreateNewTransferCompleteTitle, which overwrites IsShowContactUS before the
            // subtitle block reads it.
            IsShowContactUS = ResultDataManager.getInstence().FailedCount > 0;
            // For the four to-device kinds, "transfer more" also sets
            // ProgramCaches.isTransferComplete and calls the cached main view's cancel handler
            // before closing the transfer view; every other kind only closes it. The
            // null-conditional calls do nothing when those window objects are not cached.
            if (exportEnum == AllExportTypeEnum.ContentToDevice || exportEnum == AllExportTypeEnum.iCloudToDevice
                                                                || exportEnum == AllExportTypeEnum.iTunesToDevice ||
                                                                exportEnum == AllExportTypeEnum.IOSToDevice)
            {
                CommandTransferMore = new RelayCommand((p) =>
                {
                    // CheckIsShare runs before the view is closed in both command variants.
                    ShareHelper.GetInstence().CheckIsShare();
                    ProgramCaches.isTransferComplete = true;
                    ProgramCaches.getInstence().androidMoverMainView?.btnCancel_Click(null, null);
                    ProgramCaches.getInstence().MainWindowObject?.CloseTransferControlView(false, false);
                });
            }
            else
            {
                CommandTransferMore = new RelayCommand((p) =>
                {
                    ShareHelper.GetInstence().CheckIsShare();
                    ProgramCaches.getInstence().MainWindowObject?.CloseTransferControlView(false, false);
                });
            }

            // Unknown export type: shows the new completion control with the iOS-to-Android title
            // text.
            if (exportEnum == AllExportTypeEnum.Unknown)
            {
                IsShowNewCompleteContorl = true;
                TransferCompleteTitle =
                    string.Format(LanguageResManager.GetResourceValue("iOSToAndroid_transferCompleted"));
                CreateNewTransferCompleteTitle(successCount, totalCount);
            }
            else if (exportEnum == AllExportTypeEnum.Clone)
            {
                // Clone: the failed button starts collapsed and is shown when anything failed or
                // was skipped; CheckShowFailedResult may also set it visible after building the
                // view-file sentence.
                VisibilityViewFailedButton = Visibility.Collapsed;
                var resultManager = ResultDataManager.getInstence();
                if (resultManager.FailedCount > 0 || resultManager.SkipCount > 0)
                {
                    VisibilityViewFailedButton = Visibility.Visible;
                }

                CheckShowFailedResult();
                // The title is assigned before CreateNewTransferCompleteTitle because that method
                // replaces it with the failed title when the clamped success count is zero.
                TransferCompleteTitle = LanguageResManager.GetResourceValue("Transfer_text_clone_complete");
                CreateNewTransferCompleteTitle(successCount, totalCount);
            }
            else if (exportEnum == AllExportTypeEnum.iCloudToDevice || exportEnum == AllExportTypeEnum.iTunesToDevice ||
                     exportEnum == AllExportTypeEnum.IOSToDevice)
            {
                // iOS, iCloud and iTunes to device: IOSToDevice gets the iOS-to-Android title key,
                // and the other two get the generic to-device key.
                IsShowNewCompleteContorl = true;
                TransferCompleteTitle =
                    LanguageResManager.GetResourceValue(exportEnum == AllExportTypeEnum.IOSToDevice
                        ? "iOSToAndroid_transferCompleted"
                        : "Transfer_text_Todevice_complete");
                CreateNewTransferCompleteTitle(successCount, totalCount);
            }
            else
            {
                // Remaining export types: only ContentToDevice turns on the new control and the
                // failed button rules; all of them get the to-device title.
                if (exportEnum == AllExportTypeEnum.ContentToDevice)
                {
                    IsShowNewCompleteContorl = true;
                    VisibilityViewFailedButton = Visibility.Collapsed;
                    var resultManager = ResultDataManager.getInstence();
                    if (resultManager.FailedCount > 0 || resultManager.SkipCount > 0)
                    {
                        VisibilityViewFailedButton = Visibility.Visible;
                    }
                }

                TransferCompleteTitle = LanguageResManager.GetResourceValue("Transfer_text_Todevice_complete");
                CreateNewTransferCompleteTitle(successCount, totalCount);
            }

            // When a target name is given, or nothing succeeded, the subtitle is a format resource
            // chosen by IsShowContactUS with targetName as its argument. For example, if all items
            // failed and targetName is empty, an empty string is inserted. Otherwise a fixed
            // description resource is used.
            if (!string.IsNullOrEmpty(targetName) || IsAllFailed)
            {
                TransferCompleteTitleDescript = string.Format(
                    LanguageResManager.GetResourceValue(
                        IsShowContactUS ? "androidmover_complete_subtitle2_1" : "androidmover_complete_subtitle2"),
                    targetName);
            }
            else
            {
                TransferCompleteTitleDescript =
                    LanguageResManager.GetResourceValue("Transfer_text_transferDescription_complete");
            }
        }

        private void OnCommandTryAgain()
        {
            
        }

        /// <summary>
        /// 传输失败
        /// </summary>
        private void CheckShowFailedResult()
        {
            // Builds the view-file sentence only when something failed or was skipped.
            var resultManager = ResultDataManager.getInstence();
            if (resultManager.SkipCount > 0 || resultManager.FailedCount > 0)
            {
                // The split keeps empty pieces (StringSplitOptions.None), so "AXXXXB" gives
                // ["A","B"] and a marker at either end still gives two entries. Any pieces after
                // index 1 are not shown.
                string[] tempString =
                    LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile").Split(new string[] {"XXXX"},
                        StringSplitOptions.None);
                if (tempString.Length > 1)
                {
                    // The runs are added in this order: piece 0, the link tips text, piece 1, and
                    // then the trailing view-file text, all in the explain colour.
                    ViewFileTextBlock = new TextBlock();
                    ViewFileTextBlock.FontSize = 13;
                    Run run1 = new Run();
                    run1.Text = tempString[0];
                    run1.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(run1);

                    run1 = new Run();
                    run1.Text = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    run1.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(run1);

                    run1 = new Run();
                    run1.Text = tempString[1];
                    run1.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(run1);

                    run1 = new Run();
                    run1.Text = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_3");
                    run1.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(run1);

                    // Hides the plain-text variant and shows the failed button in its place.
                    VisibilityOnlyText = Visibility.Collapsed;
                    VisibilityViewFailedButton = Visibility.Visible;
                }
            }
        }

        private void OnResultWindowCommand()
        {
            // Opens the results window through ToolsHelperView.
            ToolsHelperView.OpenResultWindow();
        }

        /// <summary>
        /// Main heading text, set by the constructors and replaced with the failed title when
        /// nothing succeeded.
        /// </summary>
        public string TransferCompleteTitle
        {
            get { return _transferCompleteTitle; }
            set { _transferCompleteTitle = value;
                OnPropertyChanged("TransferCompleteTitle");
            }
        }
        private string _transferCompleteTitle = "";


        /// <summary>
        /// Subtitle under the heading, chosen at the end of the first constructor or set directly
        /// by the second.
        /// </summary>
        public string TransferCompleteTitleDescript
        {
            get { return _transferCompleteTitleDescript; }
            set { _transferCompleteTitleDescript = value;
                OnPropertyChanged("TransferCompleteTitleDescript");
            }
        }
        private string _transferCompleteTitleDescript = "";

        /// <summary>
        /// A ready-made TextBlock of runs for the count sentence; it is replaced each time one of
        /// the title builders runs.
        /// </summary>
        public TextBlock ToiOStransferCompleteTitle
        {
            get { return _toiOStransferCompleteTitle; }
            set { _toiOStransferCompleteTitle = value;
                OnPropertyChanged("ToiOStransferCompleteTitle");
            }
        }
        private TextBlock _toiOStransferCompleteTitle;

        public Visibility VisibilityViewFailedButton
        {
            get { return _visibilityViewFailedButton; }
            set { _visibilityViewFailedButton = value;
                OnPropertyChanged("VisibilityViewFailedButton");
            }
        }
        /// <summary>
        /// Collapsed by default, so the failed button appears only where a constructor branch or
        /// CheckShowFailedResult sets it visible.
        /// </summary>
        private Visibility _visibilityViewFailedButton = Visibility.Collapsed;


        /// <summary>
        /// Holds the view-file sentence; it stays null unless CheckShowFailedResult found failures
        /// and a two-part resource.
        /// </summary>
        public TextBlock ViewFileTextBlock
        {
            get { return _viewFileTextBlock; }
            set { _viewFileTextBlock = value;
                base.OnPropertyChanged("ViewFileTextBlock");
            }
        }
        private TextBlock _viewFileTextBlock;

        public Visibility VisibilityOnlyText
        {
            get { return _visibilityOnlyText; }
            set { _visibilityOnlyText = value;
                base.OnPropertyChanged("VisibilityOnlyText");
            }
        }
        /// <summary>
        /// No initializer, so this starts as Visibility.Visible, the enum's zero value, until a
        /// failure path collapses it.
        /// </summary>
        private Visibility _visibilityOnlyText;

        public BitmapSource CurrentImgPath
        {
            get { return _currentImgPath; }
            set { _currentImgPath = value;
                base.OnPropertyChanged("CurrentImgPath");
            }
        }
        private BitmapSource _currentImgPath;

        public Visibility VisibilityViewFile
        {
            get { return visibilityViewFile; }
            set { visibilityViewFile = value;
                OnPropertyChanged("VisibilityViewFile");
            }
        }
        private Visibility visibilityViewFile = Visibility.Collapsed;

        public bool IsShowContactUS
        {
            get { return isShowContactUS; }
            set { isShowContactUS = value;
                OnPropertyChanged("IsShowContactUS");
            }
        }
        /// <summary>
        /// Starts true, but both constructor paths that build the new title overwrite it.
        /// </summary>
        private bool isShowContactUS = true;

        public Visibility VisibilityCancelBtn
        {
            get { return _visibilityCancelBtn; }
            set { _visibilityCancelBtn = value;
                OnPropertyChanged("VisibilityCancelBtn");
            }
        }
        private Visibility _visibilityCancelBtn = Visibility.Collapsed;

        /// <summary>
        /// This setter raises no change notification, so a bound view does not see later
        /// assignments.
        /// </summary>
        public UserControl CompleteControl
        {
            get { return _completeControl; }
            set { _completeControl = value; }
        }
        private UserControl _completeControl;

        #region LandingCommand...
        public ICommand CommandViewFile
        {
            get { return commandViewFile; }
            set { commandViewFile = value;
                OnPropertyChanged("CommandViewFile");
            }
        }
        private ICommand commandViewFile;

        public ICommand CommandTransferMore
        {
            get { return commandTransferMore; }
            set { commandTransferMore = value;
                OnPropertyChanged("CommandTransferMore");
            }
        }
        private ICommand commandTransferMore;

        public ICommand CommandTryAgain
        {
            get { return _commandTryAgain; }
            set { _commandTryAgain = value;
                OnPropertyChanged("CommandTryAgain");
            }
        }
        private ICommand _commandTryAgain;
        #endregion

        /// <summary>
        /// Set true for the Unknown, to-device and ContentToDevice branches; Clone and other types
        /// leave it false.
        /// </summary>
        public bool IsShowNewCompleteContorl
        {
            get { return isShowNewCompleteContorl; }
            set { isShowNewCompleteContorl = value;
                OnPropertyChanged("IsShowNewCompleteContorl");
            }
        }
        private bool isShowNewCompleteContorl;


        /// <summary>
        /// The cast truncates, so a successCount of 2.7 stores 2 in ResultDataManager while the
        /// title built below shows "2.7". This path does not touch ShareHelper counts or
        /// IsAllFailed.
        /// </summary>
        public TransferCompleteViewModel(double successCount, int number)
        {
            ResultDataManager.getInstence().SuccessCount = (int)successCount;
            CommandTransferMore = new RelayCommand((p) =>
            {
                ShareHelper.GetInstence().CheckIsShare();
                ProgramCaches.getInstence().MainWindowObject?.CloseTransferControlView(false, false);
            });
            TransferCompleteTitle = LanguageResManager.GetResourceValue("Transfer_text_Todevice_complete");
            TransferCompleteTitleDescript = LanguageResManager.GetResourceValue("Transfer_text_transferDescription_complete");
            CreateCompleteTitle(successCount, number);
        }

        /// <summary>
        /// number picks the resource family: 1 uses the ToiTunes keys, 2 uses the ToiCloud keys,
        /// and 3 and 4 share the MoveToiOS keys. Within each family, a count above 1.0 picks the
        /// plural key, exactly 1 picks the singular key, and anything else (0, negative, or 0.5)
        /// picks the fail title. Any other number leaves title empty.
        /// </summary>
        private void CreateCompleteTitle(double successCount, int number)
        {
            string title = "";
            switch (number)
            {
                case 1:
                    if (successCount > 1.0)
                    {
                        title = LanguageResManager.GetResourceValue("ToiTunes_CompleteActivity_Titles");
                    }
                    else if (successCount == 1)
                    {
                        title = LanguageResManager.GetResourceValue("ToiTunes_CompleteActivity_Title");
                    }
                    else
                    {
                        title = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_FailTitle");
                    }
                    break;
                case 2:
                    if (successCount > 1.0)
                    {
                        title = LanguageResManager.GetResourceValue("ToiCloud_CompleteActivity_Titles");
                    }
                    else if (successCount == 1)
                    {
                        title = LanguageResManager.GetResourceValue("ToiCloud_CompleteActivity_Title");
                    }
                    else
                    {
                        title = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_FailTitle");
                    }
                    break;
                case 3:
                    if (successCount > 1.0)
                    {
                        title = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_Titles");
                    }
                    else if (successCount == 1)
                    {
                        title = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_Title");
                    }
                    else
                    {
                        title = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_FailTitle");
                    }
                    break;
                case 4:
                    if (successCount > 1.0)
                    {
                        title = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_Titles");
                    }
                    else if (successCount == 1)
                    {
                        title = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_Title");
                    }
                    else
                    {
                        title = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_FailTitle");
                    }
                    break;
                default:
                    break;
            }
            // With no matching key, ToiOStransferCompleteTitle keeps its previous value.
            if (string.IsNullOrEmpty(title))
                return;

            // The split drops empty pieces and reads arrayText[1], so the resource needs text on
            // both sides of the marker. For example, "Moved XXXX items" with a count of 3 becomes
            // "Moved " + "3" + " items".
            if (title.Contains("XXXX"))
            {
                string[] arrayText = title.Split(new string[] {"XXXX"}, StringSplitOptions.RemoveEmptyEntries);
                ToiOStransferCompleteTitle = new TextBlock()
                {
                    FontSize = 13,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                };
                Run run = new Run()
                {
                    FontSize = 13,
                };
                run.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
  
                run.Text = arrayText[0];
                ToiOStransferCompleteTitle.Inlines.Add(run);

                run = new Run()
                {
                    FontSize = 13,
                };
                // The count colour is a colour string from the resources, parsed by WPF's
                // BrushConverter, and not a brush resource like the other runs.
                run.Foreground = (Brush)new BrushConverter().ConvertFromString(LanguageResManager.GetResourceValue("ExploreBtnNormalColor"));
                run.Text = successCount.ToString();
                ToiOStransferCompleteTitle.Inlines.Add(run);

                run = new Run()
                {
                    FontSize = 13,
                };
                run.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                run.Text = arrayText[1];
                ToiOStransferCompleteTitle.Inlines.Add(run);
            }
            else
            {
                // Without a marker, the whole title is shown as one plain text block in the
                // explain colour.
                ToiOStransferCompleteTitle = new TextBlock()
                {
                    FontSize = 13,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center
                };
                ToiOStransferCompleteTitle.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                ToiOStransferCompleteTitle.Text = title;
            }
        }

        private void CreateTransferCompleteTitle(int successCount, int totalCount)
        {
            // Forwards unchanged to CreateNewTransferCompleteTitle.
            CreateNewTransferCompleteTitle(successCount, totalCount);
        }

        private void CreateNewTransferCompleteTitle(int successCount, int totalCount)
        {
            // Clamps the success count into the range 0 to totalCount: 12 of 10 becomes 10, and -3
            // becomes 0.
            successCount = successCount > totalCount ? totalCount : successCount;
            successCount = successCount > 0 ? successCount : 0;
            var restartResults = ResultDataManager.getInstence();
            int tempResultsFailedCount = restartResults.FailedCount;
            int skipCount = restartResults.SkipCount;
            if (skipCount > 0)
            {
                tempResultsFailedCount += skipCount;
            }

            // Either way, the failure count used below comes from this branch. If a restart stop
            // step above zero is recorded, it is the restart manager's failed data count;
            // otherwise it is total minus clamped success, for example 10 − 7 = 3.
            if (TransferRestartManager.GetInstance().stopStep > 0)
            {
                tempResultsFailedCount = TransferRestartManager.GetInstance().GetFailedDataCount();
            }
            else
            {
                tempResultsFailedCount = totalCount - successCount;
            }

            IsShowContactUS = tempResultsFailedCount > 0;
            // Final rule for the contact flag: true when fewer items succeeded than the total, or
            // when the total is 0. For example, 0 of 0 gives true and 10 of 10 gives false.
            IsShowContactUS = successCount < totalCount || totalCount == 0;
            isCreateFolderSuccess = true;
            string template = "";
            // One or more successes uses the success template; zero successes marks everything
            // failed and replaces the heading set by the constructor with the failed title.
            if (successCount >= 1)
            {
                IsAllFailed = false;
                if (tempResultsFailedCount > 0)
                {
                    VisibilityOnlyText = Visibility.Collapsed;
                }
                template = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_successed1_1");
            }
            else
            {
                IsAllFailed = true;
                TransferCompleteTitle = LanguageResManager.GetResourceValue("Transfer_text_new_failed_title");
                template = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_successed1_2");
            }

            // Empty pieces are removed, so an empty template gives an empty array and the method
            // returns without replacing the title block.
            string[] arrayText = template.Split(new string[] {"XXXX"}, StringSplitOptions.RemoveEmptyEntries);
            if (arrayText == null || arrayText.Length <= 0)
                return;

            // With no WPF Application object there is no dispatcher to build the runs on, so
            // nothing is built.
            if (Application.Current == null)
            {
                return;
            }
            // Invoke runs the builder synchronously on the UI thread, because TextBlock and Run
            // are UI elements tied to the thread that creates them.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ToiOStransferCompleteTitle = new TextBlock();
                ToiOStransferCompleteTitle.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                ToiOStransferCompleteTitle.FontSize = 14;
                // With one piece, the count comes first, so " files moved" with a count of 5 gives
                // "5 files moved". With two pieces, the result is text, the coloured count, then
                // text, and any third piece is dropped.
                if (arrayText.Length == 1)
                {
                    Run run = new Run();
                    run.Text = $"{successCount.ToString()}";
                    ToiOStransferCompleteTitle.Inlines.Add(run);

                    Run run1 = new Run();
                    run1.Text = $"{arrayText[0]}";
                    ToiOStransferCompleteTitle.Inlines.Add(run1);
                }
                else
                {
                    Run run = new Run();
                    run.Text = arrayText[0];
                    ToiOStransferCompleteTitle.Inlines.Add(run);

                    Run run2 = new Run();
                    run2.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                    run2.Text = successCount.ToString();
                    ToiOStransferCompleteTitle.Inlines.Add(run2);

                    Run run1 = new Run();
                    run1.Text = $"{arrayText[1]}";
                    ToiOStransferCompleteTitle.Inlines.Add(run1);
                }

                // A separator first: a full-width comma when the culture domain is "zh" or "jp",
                // otherwise ", ".
                if (tempResultsFailedCount > 0)
                {
                    string framworkLanguage = LanguageResManager.GetCultureDomainName();
                    if (framworkLanguage == "zh" || framworkLanguage == "jp")
                    {
                        Run run1 = new Run();
                        run1.Text = $"，";
                        ToiOStransferCompleteTitle.Inlines.Add(run1);
                    }
                    else
                    {
                        Run run1 = new Run();
                        run1.Text = $", ";
                        ToiOStransferCompleteTitle.Inlines.Add(run1);
                    }

                    // The singular key is used when exactly one item failed. It is formatted with
                    // "" for {0} and split with empty pieces kept, and failedTexts[1] is read, so
                    // the resource must contain the marker.
                    string[] failedTexts =
                        $"{string.Format(LanguageResManager.GetResourceValue(tempResultsFailedCount == 1 ? "androidmover_complete_subtitle_failed1_2" : "androidmover_complete_subtitle_failed1_1"), "")}"
                            .Split(new string[] {"XXXX"}, StringSplitOptions.None);
                    // Output order: piece 0, the failed label, a space and the coloured count,
                    // then piece 1. For example, with 7 of 10 succeeded, this adds " 3" after the
                    // label.
                    Run run3 = new Run();
                    run3.Text = (failedTexts[0]);
                    ToiOStransferCompleteTitle.Inlines.Add(run3);

                    Run run = new Run();
                    run.Text = $"{LanguageResManager.GetResourceValue("androidmover_complete_subtitle_failed")}";
                    ToiOStransferCompleteTitle.Inlines.Add(run);

                    Run run4 = new Run();
                    run4.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                    run4.Text = $" {tempResultsFailedCount.ToString()}";
                    ToiOStransferCompleteTitle.Inlines.Add(run4);

                    Run run2 = new Run();
                    run2.Text = (failedTexts[1]);
                    ToiOStransferCompleteTitle.Inlines.Add(run2);
                }
                else
                {
                    // No failures: the sentence ends with a period in every culture.
                    Run run1 = new Run();
                    string framworkLanguage = LanguageResManager.GetCultureDomainName();
                    if (framworkLanguage == "zh" || framworkLanguage == "jp")
                    {
                        run1.Text = $".";
                    }
                    else
                    {
                        run1.Text = $".";
                    }
                    ToiOStransferCompleteTitle.Inlines.Add(run1);
                }
            });
        }

        /// <summary>
        /// Set only by CreateNewTransferCompleteTitle; it is read by the subtitle choice and by
        /// both image setters.
        /// </summary>
        public bool IsAllFailed
        {
            get { return _isAllFailed; }
            set
            {
                _isAllFailed = value;
                OnPropertyChanged("IsAllFailed");
            }
        }
        private bool _isAllFailed;

        /// <summary>
        /// The resource value must be an absolute URI string, because the Uri(string) constructor
        /// is used. When everything failed, the caller's name is replaced by the failure image key.
        /// </summary>
        public void SetCurrentImg(string resName)
        {
            if (IsAllFailed)
            {
                resName = "Transfer_Failed_Img_Str_2";
            }
            CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue(resName)));
        }

        /// <summary>
        /// The caller's image is ignored when everything failed, and the failure image resource is
        /// loaded instead.
        /// </summary>
        public void SetCurrentBitmapSourceImg(BitmapSource source)
        {
            if (IsAllFailed)
            {
                CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("Transfer_Failed_Img_Str_2")));
                return;
            }
            CurrentImgPath = source;
        }
    }

    /// <summary>
    /// Picks the localized trust image from the Culture application setting.
    /// </summary>
    public class TrustWindowViewModel : ViewModelBase
    {
        public BitmapImage DefaultImage
        {
            get { return _defaultImage; }
            set { _defaultImage = value;
                base.OnPropertyChanged("DefaultImage");
            }
        }
        private BitmapImage _defaultImage;

        public TrustWindowViewModel()
        {
            // The English image is assigned first, and the culture switch below then sets the
            // final image.
            DefaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TrustEnglishImg")));
            string culture = AndroidTransfer.Properties.Settings.Default.Culture.Trim();
            try
            {
                // An empty culture setting is treated as "en-US".
                if (string.IsNullOrEmpty(culture))
                {
                    culture = "en-US";
                }
            }
            catch (Exception ex)
            {
                culture = "en-US";
            }
            // Lower-casing lets "fr-FR" match "fr-fr". Any culture not listed, such as "it-it",
            // falls to the default English image.
            culture = culture.ToLower();
            switch (culture)
            {
                case "en-us":
                    DefaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TrustEnglishImg")));
                    break;
                case "fr-fr":
                    DefaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TrustFrenchImg")));
                    break;
                case "ja-jp":
                    DefaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TrustJapanImg")));
                    break;
                case "de-de":
                    DefaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TrustGermanImg")));
                    break;
                case "es-mx":
                    DefaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TrustSpanishImg")));
                    break;
                case "ar-ar":
                    DefaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TrustArabicImg")));
                    break;
                default:
                    DefaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TrustEnglishImg")));
                    break;
            }
        }
    }
}
