/*
 * Builds the content of the screen shown when a transfer finishes: the target-device image, a
 * summary line with the success and total counts, and a row of inline link buttons for viewing the
 * export folder, going back or opening the result window. The export-type constructor hands title
 * building to an ExportCompleteTitleViewModel. The iPod constructor goes through
 * CreateCommonCompletedInfo, which writes the count message and picks an image from the device
 * type. CreateExportViewFiles reads the isCreateFolderSuccess and isAddContent flags and the
 * shared ResultDataManager skip and failure counts, so the steps that set them must run before it.
 * Rich TextBlocks are built inside Application.Current.Dispatcher.Invoke so that UI elements are
 * created on the UI thread, and each of these steps is skipped when there is no current
 * Application. Both constructors finish by resetting the SingleTransfer singleton's same-turn flag
 * and path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AndroidTransfer.Utilities;
using SyncLibrary;
using DeviceTypeEnum = SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum;
using System.Threading;

using System.Windows.Media.Imaging;
using AndroidTransfer.Utilities.iTunesUtiliti;
using CommonModelLibrary;
using ToolsHelper.RegisterInfo;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities.TransferReStart;
using ToolsHelper;
using AndroidTransfer.AnyDroid.Share;
using System.Windows.Input;
using AndroidTransfer.Controls;
using ToolsHelper.ResultData;

using System.Diagnostics;
using AndroidTransfer.ViewModel.ControlViewModel;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.
ContentToPCVM
{
	/// <summary>
	/// 导出完成ViewModel
	/// </summary>
	public class ExportCompletedViewModel : ViewModelBase
	{
        #region Property(属性)
        /// <summary>
        /// 是否添加内容
        /// </summary>
        private bool isAddContent = false;

		/// <summary>
		/// Each builder replaces this TextBlock with a new one instead of editing its inlines, and
		/// the setter raises a change so the view picks up the new element.
		/// </summary>
		private TextBlock _completeTextBlock;
		/// <summary>
		/// 完成信息
		/// </summary>
		public TextBlock CompleteTextBlock
		{
			get { return _completeTextBlock; }
			set
			{
				_completeTextBlock = value;
				this.OnPropertyChanged("CompleteTextBlock");
			}
		}

		/// <summary>
		/// Rebuilt by CreateExportViewFiles, with inline link buttons and text runs mixed together.
		/// </summary>
		private TextBlock _viewFileTextBlock;
		/// <summary>
		/// 文件位置提示信息
		/// </summary>
		public TextBlock ViewFileTextBlock
		{
			get { return _viewFileTextBlock; }
			set
			{
				_viewFileTextBlock = value;
				this.OnPropertyChanged("ViewFileTextBlock");
			}
		}
        /// <summary>
        /// Starts collapsed and is made visible only in CreateExportViewFiles, and only when the
        /// target is not an add-content transfer.
        /// </summary>
        private Visibility visibilityViewFile = Visibility.Collapsed;
		/// <summary>
		/// 查看文件按钮可视状态
		/// </summary>
		public Visibility VisibilityViewFile
		{
			get { return visibilityViewFile; }
			set
			{
				visibilityViewFile = value;
				this.OnPropertyChanged("VisibilityViewFile");
			}
		}

		/// <summary>
		/// Built from a URI string held in the language resources. It is replaced by the failure
		/// image when nothing succeeded.
		/// </summary>
		private BitmapImage _targetImage;
		/// <summary>
		/// 目标设备图片
		/// </summary>
		public BitmapImage TargetImage
		{
			get
			{
				return _targetImage;
			}
			set
			{
				_targetImage = value;
				this.OnPropertyChanged("TargetImage");
			}
		}

		/// <summary>
		/// Stays null until CreateExportViewFiles assigns it, and that method returns early in
		/// several cases.
		/// </summary>
		private ICommand commandViewFile;
		/// <summary>
		/// 查看文件按钮命令
		/// </summary>
		public ICommand CommandViewFile
		{
			get { return commandViewFile; }
			set
			{
				commandViewFile = value;
				this.OnPropertyChanged("CommandViewFile");
			}
		}

		/// <summary>
		/// Assigned more than once along the build path. Every assignment routes to
		/// OnBackViewCommand.
		/// </summary>
		private ICommand commandTransferMore;

		/// <summary>
		/// 再次传输
		/// </summary>
		public ICommand CommandTransferMore
		{
			get { return commandTransferMore; }
			set
			{
				commandTransferMore = value;
				this.OnPropertyChanged("CommandTransferMore");
			}
		}

        /// <summary>
        /// CreateNewTransferCompleteTitle sets this to whether any failure or skip exists, then
        /// forces it true when nothing succeeded.
        /// </summary>
        private bool _isShowContactUS = true;
        public bool IsShowContactUS
        {
            get { return _isShowContactUS; }
            set
            {
                _isShowContactUS = value;
                this.OnPropertyChanged("IsShowContactUS");
            }
        }
        /// <summary>
        /// True when the success count is zero after it has been clamped into the range 0 to total.
        /// </summary>
        private bool _isAllFailed = false;
        public bool IsAllFailed
        {
            get { return _isAllFailed; }
            set
            {
                _isAllFailed = value;
                this.OnPropertyChanged("IsAllFailed");
            }
        }
        /// <summary>
        /// Default title resource. It is also restored when at least one item succeeded.
        /// </summary>
        private string _transferResultTitle = LanguageResManager.GetResourceValue("Transfer_text_id_4");
        /// <summary>
        /// 传输结果标题
        /// </summary>
        public string TransferResultTitle
        {
            get { return _transferResultTitle; }
            set
            {
                _transferResultTitle = value;
                this.OnPropertyChanged("TransferResultTitle");
            }
        }
        /// <summary>
        /// Every branch of the export-type constructor sets this to the same completion description
        /// resource.
        /// </summary>
        private string _transferCompleteTitleDescript = "";
        public string TransferCompleteTitleDescript
        {
            get
            {
                return _transferCompleteTitleDescript;
            }
            set
            {
                _transferCompleteTitleDescript = value;
                this.OnPropertyChanged("TransferCompleteTitleDescript");
            }
        }
        /// <summary>
        /// Turned on only by CreateFreeCountCompletTitle, for an unregistered copy where some items
        /// but not all succeeded.
        /// </summary>
        private bool _isShowFreeCount = false;

        public bool IsShowFreeCount
        {
            get { return _isShowFreeCount; }
            set
            {
                _isShowFreeCount = value;
                this.OnPropertyChanged("IsShowFreeCount");
            }
        }
        /// <summary>
        /// Built only for unregistered copies with at least one success. It shows the free
        /// transfers left after this run.
        /// </summary>
        private TextBlock _freeResultTextBlock;
        /// <summary>
        /// 完成后剩余免费传输书
        /// </summary>
        public TextBlock FreeResultTextBlock
        {
            get { return _freeResultTextBlock; }
            set
            {
                _freeResultTextBlock = value;
                this.OnPropertyChanged("FreeResultTextBlock");
            }
        }

        /// <summary>
        /// Visible by default and collapsed when every item failed.
        /// </summary>
        private Visibility _transferFailedVisibility = Visibility.Visible;
        public Visibility TransferFailedVisibility
        {
            get
            {
                return _transferFailedVisibility;
            }
            set
            {
                _transferFailedVisibility = value;
                this.OnPropertyChanged("TransferFailedVisibility");
            }

        }
        /// <summary>
        /// Set by SetScreenTransferComplete and shown only for an export to Mac with at least one
        /// success.
        /// </summary>
        private Visibility _btnFindVisibility = Visibility.Collapsed;
        public Visibility BtnFindVisibility
        {
            get { return _btnFindVisibility; }
            set
            {
                _btnFindVisibility = value;
                this.OnPropertyChanged("BtnFindVisibility");
            }
        }
        /// <summary>
        /// Constructed with this view model as its owner so the title logic can write back into
        /// these properties.
        /// </summary>
        private ExportCompleteTitleViewModel _completeTitleControl;

        public ExportCompleteTitleViewModel CompleteTitleControl
        {
            get { return _completeTitleControl; }
            set
            {
                _completeTitleControl = value;
                this.OnPropertyChanged("CompleteTitleControl");
            }
        }
        #endregion

        #region Methods(方法)
        /// <summary>
        /// The export type picks the target image. AddContent also marks isAddContent, which later
        /// hides the view-file button and link because the data went to a device rather than to a
        /// folder.
        /// </summary>
        public ExportCompletedViewModel(int successCount, int totalCount, AllExportTypeEnum exportEnum)
        {
            CommandTransferMore = new RelayCommand((p) =>
            {
                this.OnBackViewCommand();
            });
            _completeTitleControl = new ExportCompleteTitleViewModel(this);
            // ExportToMac uses the laptop image, AddContent the Android image, and every other
            // type the iTunes image.
            if (exportEnum == AllExportTypeEnum.ExportToMac)
            {
                TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MacbookImg")));
                TransferCompleteTitleDescript = LanguageResManager.GetResourceValue("Transfer_text_transferDescription_complete");
            }
            else if (exportEnum == AllExportTypeEnum.AddContent)
            {
                isAddContent = true;
                TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("Transfer_Complete_Android")));
                TransferCompleteTitleDescript = LanguageResManager.GetResourceValue("Transfer_text_transferDescription_complete");
            }
            else
            {
                TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("Transfer_Complete_ITunes")));
                TransferCompleteTitleDescript = LanguageResManager.GetResourceValue("Transfer_text_transferDescription_complete");
            }
            // The title and counts come from the child view model, and after that
            // CreateExportViewFiles builds the row of links under the message.
            CompleteTitleControl.CreateNewTransferCompleteTitle(successCount, totalCount, exportEnum);
            this.CreateExportViewFiles();

            // Resets the singleton's same-turn state to false and an empty path once the result
            // screen exists.
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            singleTransfer.IsSameTurn = false;
            singleTransfer.SameTurnPath = "";
        }
        /// <summary>
        /// 完成后信息显示
        /// </summary>
        public ExportCompletedViewModel(int successCount, int totalCount, IPod ipod)
        {
            // Publishes the raw counts to the shared ShareHelper singleton before any other step,
            // including the -1 values that mark a failed folder creation.
            ShareHelper.GetInstence().SuccessCount = successCount;
            ShareHelper.GetInstence().TotalCount = totalCount;
            CommandTransferMore = new RelayCommand((p) =>
            {
                this.OnBackViewCommand();
            });
            _completeTitleControl = new ExportCompleteTitleViewModel(this);
            // This path writes the count message itself and does not use the child view model's
            // title builder.
            this.CreateCommonCompletedInfo(successCount, totalCount, ipod);

            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            singleTransfer.IsSameTurn = false;
            singleTransfer.SameTurnPath = "";
        }

        /// <summary>
        /// A success and total of -1 and -1 means the export folder could not be created. That case
        /// shows an error sentence with a settings link and sets no image and no link row.
        /// Otherwise it writes the count message, chooses an image from the device type, or the
        /// laptop image when ipod is null, and then builds the link row.
        /// </summary>
        public void CreateCommonCompletedInfo(int successCount, int totalCount, IPod ipod)
        {
            if (successCount == -1 && totalCount == -1)
            {
                this.isCreateFolderSuccess = false;
                if (Application.Current == null)
                {
                    return;
                }
                // The TextBlock and its inline button are created on the UI thread because they
                // are WPF elements.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.FontSize = 14;
                    Run commonRun = new Run();
                    commonRun.Text = LanguageResManager.GetResourceValue("CreateFileError_1") + " ";
                    CompleteTextBlock.Inlines.Add(commonRun);
                    FontButtonControl reviewedBtn = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    reviewedBtn.Margin = new Thickness(0, 0, 0, -3);
                    reviewedBtn.ButtonText = LanguageResManager.GetResourceValue("CreateFileError_1_1");
                    // The inline link opens the settings window, where the output location can be
                    // changed.
                    reviewedBtn.Command = new RelayCommand((parms) =>
                    {
                        OnOpenSettingCommand();
                    });
                    CompleteTextBlock.Inlines.Add(reviewedBtn);
                });

                // Returns before the image and the link row are set, so only the error sentence is
                // shown.
                return;
            }


            this.isCreateFolderSuccess = true;
            // Sets the folder flag first because CreateExportViewFiles at the end of this method
            // returns early when it is false.
            this.CreateCompleteMessage(successCount, totalCount);

            if (ipod != null)
            {
                // A device target counts as adding content, which hides the view-file controls.
                isAddContent = true;
                DeviceTypeEnum deviceType = ipod.DeviceInfo.DeviceType;

                if (DeviceTypeEnum.iPad == deviceType)
                {
                    TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPadImg")));
                }
                else if (deviceType == DeviceTypeEnum.iPhone)
                {
                    // Any family code in this listed set chooses the IPHonexImg resource, and
                    // other iPhone families use IPHoneImg.
                    if ((int)ipod.DeviceInfo.Family == 2021
                        || (int)ipod.DeviceInfo.Family == 2023
                        || (int)ipod.DeviceInfo.Family == 2024
                        || (int)ipod.DeviceInfo.Family == 2022
                        || (int)ipod.DeviceInfo.Family == 2025
                         || (int)ipod.DeviceInfo.Family == 2026
                        || (int)ipod.DeviceInfo.Family == 2027
                        )
                    {
                        TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHonexImg")));
                    }
                    else
                    {
                        TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                    }
                }
                else if (deviceType == DeviceTypeEnum.iPod)
                {
                    // An iPod target reuses the iPad image. Device types not matched above fall
                    // back to the iPhone image.
                    TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPadImg")));
                }
                else
                {
                    TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                }

            }
            else
            {
                // With no device, the target is treated as a computer folder.
                TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MacbookImg")));
            }
            this.CreateExportViewFiles();
        }
        #region Private Methods(私有方法)

        /// <summary>
        /// Chooses the plural resource only when more than one item succeeded, so 0 and 1 both take
        /// the singular text. The text is split on the XXXX marker and "success / total" is placed
        /// in the gap. For example, "Done XXXX items" splits into "Done " and " items", which gives
        /// "Done 3 / 5 items".
        /// </summary>
        private void CreateCompleteMessage(int successCount, int totalCount)
        {
            //设置创建文件夹失败
            if (successCount == -1 && totalCount == -1)
            {
                this.isCreateFolderSuccess = false;
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.FontSize = 14;
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    Run commonRun = new Run();
                    commonRun.Text = LanguageResManager.GetResourceValue("CreateFileError_1") + " ";
                    CompleteTextBlock.Inlines.Add(commonRun);
                    FontButtonControl reviewedBtn = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    reviewedBtn.Margin = new Thickness(0, 0, 0, -3);
                    reviewedBtn.ButtonText = LanguageResManager.GetResourceValue("CreateFileError_1_1");
                    reviewedBtn.Command = new RelayCommand((parms) =>
                    {
                        OnOpenSettingCommand();
                    });
                    CompleteTextBlock.Inlines.Add(reviewedBtn);
                }
                );

                return;
            }

            // Records the success count in the shared ResultDataManager. The -1 case returns
            // above, so the sentinel is never recorded.
            ResultDataManager.getInstence().SuccessCount = successCount;

            CommandTransferMore = new RelayCommand((p) =>
            {
                this.OnBackViewCommand();
            });

            this.isCreateFolderSuccess = true;
            string completeInfo = "";
            if (successCount > 1)
            {
                completeInfo = LanguageResManager.GetResourceValue("Transfer_text_complete_tips");
            }
            else
            {
                completeInfo = LanguageResManager.GetResourceValue("Transfer_text_complete_tip");
            }
            // RemoveEmptyEntries drops an empty piece, so a resource that begins or ends with the
            // marker yields a single piece and takes the count-first branch below.
            string[] arrayText = completeInfo.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrayText != null && arrayText.Length > 0)
            {
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.FontSize = 13;
                    // With one piece the count comes first and the text follows. With two pieces
                    // the count goes between them.
                    if (arrayText.Length == 1)
                    {
                        Run idRun = new Run();

                        idRun.Text = successCount + " / " + totalCount;
                        CompleteTextBlock.Inlines.Add(idRun);

                        Run headRun = new Run();
                        headRun.Text = arrayText[0];
                        CompleteTextBlock.Inlines.Add(headRun);
                    }
                    else
                    {
                        Run headRun = new Run();
                        headRun.Text = arrayText[0];
                        CompleteTextBlock.Inlines.Add(headRun);
                        Run idRun = new Run();
                        idRun.Text = successCount + " / " + totalCount;
                        CompleteTextBlock.Inlines.Add(idRun);
                        Run runRun = new Run();
                        runRun.Text = arrayText[1];
                        CompleteTextBlock.Inlines.Add(runRun);
                    }


                });
            }

        }


        /// <summary>
        /// Opens the settings window with no argument and then re-initialises the recovery
        /// configuration singleton.
        /// </summary>
        private void OnOpenSettingCommand()
        {
            ProgramCaches.getInstence().OpenSettingWindow(null);
            RecoverySingle.CreateInstence().InitRecoveryConfig();
        }

        /// <summary>
        /// Builds the line under the summary. If any item was skipped or failed, it shows [view
        /// file |] back | results. Otherwise it shows a sentence with an embedded view-file button,
        /// followed by a back link. The parts in brackets are left out for add-content transfers.
        /// </summary>
        private void CreateExportViewFiles()
        {
            // The iTunes flag is used once. It is cleared here, and no link row is built for that
            // run.
            if (CommoniTunes.getInstence().IsToiTunes == true)
            {
                CommoniTunes.getInstence().IsToiTunes = false;
                return;
            }
            // No links are shown when the folder could not be created, because there is nothing to
            // open.
            if (!this.isCreateFolderSuccess)
            {
                return;
            }
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                // The standalone view-file button stays hidden for device targets, but the command
                // is still assigned below.
                if (!this.isAddContent)
                    this.VisibilityViewFile = Visibility.Visible;

                this.CommandViewFile = new RelayCommand((p) =>
                {
                    this.OnViewFileCommand();
                });

                // Reads the skip and failure counts from the shared singleton, so they must be
                // filled before this view model is built.
                ResultDataManager resultManager = ResultDataManager.getInstence();
                if (resultManager.SkipCount > 0 || resultManager.FailedCount > 0)
                {
                    if (!this.isAddContent)
                    {
                        FontButtonControl reviewedBtn = UITools.CreateReviewBtn("ViewFileBtnStyle");
                        reviewedBtn.Margin = new Thickness(0, 0, 0, -3);
                        reviewedBtn.Command = new RelayCommand((parms) =>
                        {
                            this.OnViewFileCommand();
                        });
                        ViewFileTextBlock.Inlines.Add(reviewedBtn);
                        // The separator is a styled button whose text is "|", so it lines up with
                        // the link buttons on either side.
                        FontButtonControl SplitBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                        SplitBtn.ButtonText = "|";
                        SplitBtn.Margin = new Thickness(10, 0, 10, -3);
                        ViewFileTextBlock.Inlines.Add(SplitBtn);
                    }
                    FontButtonControl backWBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backWBtn.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    backWBtn.Margin = new Thickness(0, 0, 0, -3);
                    backWBtn.Command = new RelayCommand((parms) =>
                    {
                        this.OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backWBtn);

                    FontButtonControl SplitMis = UITools.CreateReviewBtn("BackViewBtnStyle");
                    SplitMis.ButtonText = "|";
                    SplitMis.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(SplitMis);

                    FontButtonControl ResultBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                    ResultBtn.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    ResultBtn.Margin = new Thickness(0, 0, 0, -3);
                    ResultBtn.Command = new RelayCommand((parms) =>
                        {
                            this.OnResultWindowCommand();

                        });
                    ViewFileTextBlock.Inlines.Add(ResultBtn);

                }
                else
                {
                    // An empty or null resource leaves the new TextBlock blank and returns from
                    // the dispatched action.
                    string completeInfo = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");

                    if (string.IsNullOrEmpty(completeInfo))
                    {
                        return;
                    }
                    // None keeps empty pieces, so arrayText[0] is always the text before the
                    // marker and arrayText[1] the text after it, even when the marker is at either
                    // end. Index 1 is read only when the target is not add-content.
                    string[] arrayText = completeInfo.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                    Run headRun = new Run();
                    headRun.Text = arrayText[0];
                    headRun.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(headRun);
                    if (!this.isAddContent)
                    {
                        FontButtonControl reviewedBtn = UITools.CreateReviewBtn("ViewFileBtnStyle");
                        reviewedBtn.Margin = new Thickness(0, 0, 0, -3);
                        reviewedBtn.Command = new RelayCommand((parms) =>
                        {
                            this.OnViewFileCommand();
                        }
                        );
                        ViewFileTextBlock.Inlines.Add(reviewedBtn);
                        Run runRun = new Run();
                        runRun.Text = arrayText[1];
                        runRun.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                        ViewFileTextBlock.Inlines.Add(runRun);
                    }
                    FontButtonControl backWBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backWBtn.Margin = new Thickness(0, 0, 0, -3);
                    backWBtn.Command = new RelayCommand((parms) =>
                    {
                        this.OnBackViewCommand();
                    }
                    );
                    ViewFileTextBlock.Inlines.Add(backWBtn);

                }
            }
              );
        }
        /// <summary>
        /// Clamps the success count into 0 to total before any use. For example, -1 with a total of
        /// 5 becomes 0, and 7 with a total of 5 becomes 5. It then records the count, updates the
        /// free-count line, sets the Find button, and builds the success or failure message.
        /// </summary>
        private void CreateNewTransferCompleteTitle(int successCount, int totalCount, AllExportTypeEnum exportEnum)
        {
            if (successCount < 0)
            {
                successCount = 0;
            }
            if (successCount > totalCount)
            {
                successCount = totalCount;
            }
            ResultDataManager.getInstence().SuccessCount = successCount;
            CreateFreeCountCompletTitle(successCount, totalCount);
            SetScreenTransferComplete(successCount, totalCount, exportEnum);
            CommandTransferMore = new RelayCommand((p) =>
            {
                this.OnBackViewCommand();
            });
            successCount = successCount > totalCount ? totalCount : successCount;
            successCount = successCount > 0 ? successCount : 0;

            // Skips are added to the failures, so 2 failed plus 1 skipped gives 3. When the
            // restart manager has a stopStep above 0, its own failed-data count replaces this
            // total instead of being added to it.
            int failedCount = ResultDataManager.getInstence().FailedCount;
            int skipCount = ResultDataManager.getInstence().SkipCount;
            if (skipCount > 0)
            {
                failedCount = failedCount + skipCount;
            }
            if (TransferRestartManager.GetInstance().stopStep > 0)
            {
                failedCount = TransferRestartManager.GetInstance().GetFailedDataCount();
            }
            // Nothing succeeded means a failure screen: contact-us is shown, the failed-row area
            // is hidden, and the title and image switch to their failure resources.
            IsShowContactUS = failedCount > 0;
            IsAllFailed = successCount == 0;
            if (IsAllFailed)
            {
                IsShowContactUS = true;
                TransferFailedVisibility = Visibility.Collapsed;
                TransferResultTitle = LanguageResManager.GetResourceValue("Transfer_text_new_failed_title");
                TargetImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("Transfer_Failed_Img_Str_2")));
            }
            else
                TransferResultTitle = LanguageResManager.GetResourceValue("Transfer_text_id_4");

            this.isCreateFolderSuccess = true;
            string completeInfo = "";
            // With no success, a centred, wrapped failure tip replaces the count sentence and the
            // method returns.
            if (successCount > 0)
            {
                completeInfo = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_successed1_1");
            }
            else
            {
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.FontSize = 12;
                    CompleteTextBlock.Width = 550;
                    CompleteTextBlock.LineHeight = 20;
                    CompleteTextBlock.Width = 584;
                    CompleteTextBlock.TextWrapping = TextWrapping.Wrap;
                    CompleteTextBlock.TextAlignment = TextAlignment.Center;
                    CompleteTextBlock.Text = LanguageResManager.GetResourceValue("Transfer_text_new_failed_Tips");
                });
                return;
            }

            // Split the same way as in CreateCompleteMessage, but only the success count, coloured
            // with the count brush, fills the gap.
            string[] arrayText = completeInfo.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrayText != null && arrayText.Length > 0)
            {
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.FontSize = 12;
                    if (arrayText.Length == 1)
                    {
                        Run idRun = new Run();
                        idRun.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                        idRun.Text = successCount.ToString();
                        CompleteTextBlock.Inlines.Add(idRun);
                        Run headRun = new Run();
                        headRun.Text = arrayText[0];
                        CompleteTextBlock.Inlines.Add(headRun);
                    }
                    else
                    {
                        Run headRun = new Run();
                        headRun.Text = arrayText[0];
                        CompleteTextBlock.Inlines.Add(headRun);
                        Run idRun = new Run();
                        idRun.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                        idRun.Text = successCount.ToString();
                        CompleteTextBlock.Inlines.Add(idRun);
                        Run runRun = new Run();
                        runRun.Text = arrayText[1];
                        CompleteTextBlock.Inlines.Add(runRun);
                    }
                    // Appends a failure clause. Chinese and Japanese cultures take a full-width
                    // comma, and other cultures take a comma and a space.
                    if (failedCount > 0)
                    {
                        string cultureName = LanguageResManager.GetCultureDomainName();
                        Run dotRun = new Run();
                        if (cultureName == "zh" || cultureName == "jp")
                            dotRun.Text = "，";
                        else
                            dotRun.Text = ", ";
                        CompleteTextBlock.Inlines.Add(dotRun);
                        // Uses the singular key only when exactly one item failed. The text is
                        // split on XXXX into a head and a tail, and the failed label and the count
                        // are placed between them, so the resource is expected to contain the
                        // marker.
                        string[] failedInfo = string.Format(LanguageResManager.GetResourceValue(failedCount == 1 ? "androidmover_complete_subtitle_failed1_2" : "androidmover_complete_subtitle_failed1_1"), "").Split(new string[] { "XXXX" }, StringSplitOptions.None);
                        Run headRun = new Run();
                        headRun.Text = failedInfo[0];
                        CompleteTextBlock.Inlines.Add(headRun);
                        Run headRun1 = new Run();
                        headRun1.Text = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_failed");
                        CompleteTextBlock.Inlines.Add(headRun1);
                        Run idRun = new Run();
                        idRun.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                        // Two leading spaces separate the failed count from the label before it.
                        idRun.Text = "  " + failedCount.ToString();
                        CompleteTextBlock.Inlines.Add(idRun);
                        Run runRun = new Run();
                        runRun.Text = failedInfo[1];
                        CompleteTextBlock.Inlines.Add(runRun);
                    }
                    else
                    {
                        // With no failures, the sentence ends with a period.
                        Run dotRun = new Run();
                        string cultureName = LanguageResManager.GetCultureDomainName();
                        if (cultureName == "zh" || cultureName == "jp")
                            dotRun.Text = ".";
                        else
                            dotRun.Text = ".";
                        CompleteTextBlock.Inlines.Add(dotRun);
                    }
                });
            }
        }

        /// <summary>
        /// The Find button appears only when at least one item was exported to a Mac folder.
        /// </summary>
        private void SetScreenTransferComplete(int successCount, int totalCount, AllExportTypeEnum exportEnum)
        {
            if (successCount > 0 && exportEnum == AllExportTypeEnum.ExportToMac)
                BtnFindVisibility = Visibility.Visible;
            else
                BtnFindVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs only when the software is not registered. It subtracts the successes from the
        /// stored free-item count and records the result. For example, 10 free items with 4
        /// successes records and shows 6. The line is built only when something succeeded, and it
        /// is marked for display only when some items did not transfer.
        /// </summary>
        public void CreateFreeCountCompletTitle(int success, int transferCount)
        {
            if (!SoftwareInfo.IsRegister)  //如果没有激活
            {
                int oldFreeCount = ProgramValidTools.getInstance().FreeItems;
                int transfers = success;
                int newFreeCount = oldFreeCount - transfers;
                ProgramValidTools.getInstance().RecordTransFreeCount(newFreeCount);
                if (success > 0)
                {
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            FreeResultTextBlock = new TextBlock();
                            FreeResultTextBlock.FontSize = 12;
                            FreeResultTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                            // The free-count resource is split on XXXX, and the remaining count
                            // fills the gap between index 0 and index 1.
                            string[] arrayText = LanguageResManager.GetResourceValue("DM_Transfer_Complete_FreeCount").Split(new string[] { "XXXX" }, StringSplitOptions.None);
                            Run headRun = new Run();
                            headRun.Text = arrayText[0];
                            FreeResultTextBlock.Inlines.Add(headRun);
                            Run idRun = new Run();
                            idRun.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                            idRun.Text = newFreeCount.ToString();
                            FreeResultTextBlock.Inlines.Add(idRun);
                            Run runRun = new Run();
                            runRun.Text = arrayText[1];
                            FreeResultTextBlock.Inlines.Add(runRun);
                            if (success < transferCount)
                            {
                                IsShowFreeCount = true;
                            }
                        });
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Opens the detailed result window that lists the skipped and failed items.
        /// </summary>
        private void OnResultWindowCommand()
        {
            ToolsHelperView.OpenResultWindow();
        }
        /// <summary>
        /// Starts a named background thread that runs Explorer with /select on the export folder,
        /// which opens its parent folder with the export folder highlighted. Any exception is
        /// caught inside the thread, because an unhandled exception on a thread would end the
        /// process.
        /// </summary>
        private void OnViewFileCommand()
        {
            //提供给Mac查看文件的
            Thread timer1 = new Thread(() =>
            {
                try
                {
                    SingleTransfer singleTransfer = SingleTransfer.GetInstance();
                    Process.Start("Explorer", string.Format("/select,\"{0}\"", singleTransfer.ExportFolder));
                }
                catch
                {
                }
            });
            timer1.Name = "OpenExplorerThread";
            timer1.Start();
        }

        /// <summary>
        /// Runs the share check, marks the transfer complete on the static cache flag, and then
        /// asks the main window to close the transfer view with both flags false. If there is no
        /// main window, only the flag is set.
        /// </summary>
        public void OnBackViewCommand()
        {
            ShareHelper.GetInstence().CheckIsShare();
            ProgramCaches programCaches = ProgramCaches.getInstence();
            ProgramCaches.isTransferComplete = true;
            MainWindow mainWindow = programCaches.MainWindowObject;
            if (mainWindow != null)
                mainWindow.CloseTransferControlView(false, false);
        }
        #endregion
    }
}
