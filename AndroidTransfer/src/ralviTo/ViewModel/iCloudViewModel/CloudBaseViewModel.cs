/*
 * Abstract base for the iCloud data view models: it holds the signed-in iCloud client, bindable
 * state for a transfer panel (progress width, message, visibility switches, the link text shown at
 * the end) and events that pass transfer notices on to listeners. A transfer starts with
 * StartImportProgress, which locks the main window's menus and starts a wait animation. Progress
 * then arrives through OnTransferProgressEvent (CopySize/TotalSize) or OnUploadProgressEvent (a
 * fraction, possibly from the fake CreateShamProgess thread). OnTransferCompleteEvent fills the
 * bar and builds the result links, and OnBackViewCommand closes the panel, resets state and
 * unlocks the menus. Workers pause through IsSuspend plus CheckSuspendThread, which blocks on
 * autoReset until ResetThread signals it.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.iCloud;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.iCloudViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ralviTo.ViewModel.iCloudViewModel
{
    /// <summary>
    /// Subclasses supply data loading, editing, export and worker-thread control; this class
    /// supplies the shared progress and completion UI. Most UI changes go through
    /// Application.Current.Dispatcher.Invoke and are skipped when no WPF application exists.
    /// </summary>
    public abstract class CloudBaseViewModel : ViewModelBase
    {
        public int TotalCount { get; set; } = 0;
        public int CurrCount { get; set; } = 0;
        public int SuccessCount { get; set; } = 0;
        protected int totalCount;
        protected int successCount;
        /// <summary>
        /// Item count recorded by StatisticalDatas for the loaded category.
        /// </summary>
        public int cacheItemCount = 0;
        /// <summary>
        /// Total size recorded by StatisticalDatas alongside cacheItemCount.
        /// </summary>
        private long cacheSize = 0;
        /// <summary>
        /// When true, OnTransferCompleteEvent builds the drag-export link layout even for AddToPC;
        /// CleanCaches resets it to false.
        /// </summary>
        private bool _isDragExport = false;
        private string _dragExportFolderPath = string.Empty;
        private Visibility _isHasData = Visibility.Collapsed;
        private Visibility _isHasBorder = Visibility.Visible;
        private UserControl _loadingControl = null;
        private UserControl _loadingAlbumControl = null;
        /// <summary>
        /// Menu entry for this data category; StatisticalDatas and OnProgressWaitAnimation read it
        /// without a null check, so it must be set before either runs.
        /// </summary>
        public MenuItemModel icloudDataItem = null;
        /// <summary>
        /// Filled by the constructor only when the client's login response carries a dsInfoModel;
        /// otherwise it stays empty.
        /// </summary>
        private string _dsid = "";
        private iCloudClient _cloudClient = null;
        private bool _isLimitWinOcurd = false;
        private bool _isTransferComplete = false;
        private string _transferMsg = "";
        private string _transferingTitle = "";
        private string _currTranferFile = "";
        /// <summary>
        /// Measured in the progress bar's width units, from 0 up to _probarWidth, not as a 0–1
        /// fraction.
        /// </summary>
        private double _transferProgress = 0d;
        /// <summary>
        /// Left at the enum default, which is Visibility.Visible, so the in-progress info starts
        /// shown.
        /// </summary>
        private Visibility _transferInfoVisual;
        private Visibility _transferCompleteVisual = Visibility.Collapsed;
        /// <summary>
        /// Also starts as Visibility.Visible through the enum default.
        /// </summary>
        private Visibility _transferImgVisual;
        /// <summary>
        /// Hidden keeps the image's layout space, unlike Collapsed.
        /// </summary>
        private Visibility _transferCompleteImgVisual = Visibility.Hidden;
        private TextBlock _completeTextBlock = null;
        private TextBlock _viewFileTextBlock = null;
        /// <summary>
        /// Only a TransferExportControl instance has its wait animation started and stopped here;
        /// other control types are ignored by those steps.
        /// </summary>
        public UserControl ExprotControl = null;
        /// <summary>
        /// Chooses the completion link layout and, in OnViewFileCommand, which export folder
        /// Explorer opens.
        /// </summary>
        public CommandType commandOperation = CommandType.AddToPC;
        public iCloudDetailViewModel icloudParentDetailVM = null;
    /// <summary>
    /// Full width of the progress bar; every progress fraction is multiplied by this, e.g. 0.5
    /// gives 180.
    /// </summary>
    public double _probarWidth = 360d;
    /// <summary>
    /// Starts unsignaled; each Set releases one thread blocked in CheckSuspendThread and then
    /// resets itself.
    /// </summary>
    public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// Signatures for the transfer events below; each matching On... method raises its event
        /// only when it has subscribers.
        /// </summary>
        public delegate void TransferMessageHandler(string Message);
        public delegate void TransferFileInfoHandler(string FileName);
        public delegate void OpenTransferViewHandler(UserControl userControl);
        public delegate void TransferCountHandler(int success, int transferCount);
        public delegate void TransferAppProgressHandler(double progress, int currentPro, int totalPro);
        public delegate void CloseTransferViewHandler();
        public delegate void CurrentTransferHandler(int currentTransferCount);
        public delegate void TransferProgressHandler(double Progress);

        public event OpenTransferViewHandler OpenTransferViewEvent;
        public event CloseTransferViewHandler CloseTransferViewEvent;
        public event TransferMessageHandler TransferMessageEvent;
        public event TransferFileInfoHandler TransferFileInfoEvent;
        public event TransferProgressHandler TransferProgressEvent;
        public event TransferAppProgressHandler TransferAppProgressEvent;
        public event TransferCountHandler TransferCountEvent;
        public event CurrentTransferHandler CurrentTransferEvent;

        /// <summary>
        /// A null client throws on the LoginTwoResponse access; a missing login response or
        /// dsInfoModel leaves Dsid empty.
        /// </summary>
        public CloudBaseViewModel(iCloudClient icloudClient)
        {
            _cloudClient = icloudClient;
            if (_cloudClient.LoginTwoResponse?.dsInfoModel != null)
            {
                Dsid = _cloudClient.LoginTwoResponse.dsInfoModel.dsid;
            }
        }

        /// <summary>
        /// Plain flag with no change notification; read by OnTransferCompleteEvent to choose the
        /// link layout.
        /// </summary>
        public bool IsDragExport
        {
            get { return _isDragExport; }
            set { _isDragExport = value; }
        }

        public string DragExportFolderPath
        {
            get { return _dragExportFolderPath; }
            set { _dragExportFolderPath = value; }
        }

        /// <summary>
        /// A Visibility value rather than a bool, so views can bind it directly to an element's
        /// Visibility.
        /// </summary>
        public Visibility IsHasData
        {
            get { return _isHasData; }
            set
            {
                _isHasData = value;
                OnPropertyChanged("IsHasData");
            }
        }

        public Visibility IsHasBorder
        {
            get { return _isHasBorder; }
            set
            {
                _isHasBorder = value;
                OnPropertyChanged("IsHasBorder");
            }
        }

        public UserControl LoadingControl
        {
            get { return _loadingControl; }
            set
            {
                _loadingControl = value;
                OnPropertyChanged("LoadingControl");
            }
        }
        public UserControl LoadingAlbumControl
        {
            get { return _loadingAlbumControl; }
            set
            {
                _loadingAlbumControl = value;
                OnPropertyChanged("LoadingAlbumControl");
            }
        }

        public string Dsid
        {
            get { return _dsid; }
            set { _dsid = value; }
        }

        public iCloudClient CloudClient
        {
            get { return _cloudClient; }
            set { _cloudClient = value; }
        }

        public bool IsLimitWinOcurd
        {
            get { return _isLimitWinOcurd; }
            set { _isLimitWinOcurd = value; }
        }

        public bool IsTransferComplete
        {
            get { return _isTransferComplete; }
            set { _isTransferComplete = value; }
        }

        public string TransferMsg
        {
            get { return _transferMsg; }
            set
            {
                _transferMsg = value;
                base.OnPropertyChanged("TransferMsg");
            }
        }

        public string TransferingTitle
        {
            get { return _transferingTitle; }
            set
            {
                _transferingTitle = value;
                base.OnPropertyChanged("TransferingTitle");
            }
        }

        public string CurrTranferFile
        {
            get { return _currTranferFile; }
            set
            {
                _currTranferFile = value;
                base.OnPropertyChanged("CurrTranferFile");
            }
        }

        public double TransferProgress
        {
            get { return _transferProgress; }
            set
            {
                _transferProgress = value;
                base.OnPropertyChanged("TransferProgress");
            }
        }

        public Visibility TransferInfoVisual
        {
            get { return _transferInfoVisual; }
            set
            {
                _transferInfoVisual = value;
                base.OnPropertyChanged("TransferInfoVisual");
            }
        }

        public Visibility TransferCompleteVisual
        {
            get { return _transferCompleteVisual; }
            set
            {
                _transferCompleteVisual = value;
                base.OnPropertyChanged("TransferCompleteVisual");
            }
        }

        public Visibility TransferImgVisual
        {
            get { return _transferImgVisual; }
            set
            {
                _transferImgVisual = value;
                base.OnPropertyChanged("TransferImgVisual");
            }
        }

        public Visibility TransferCompleteImgVisual
        {
            get { return _transferCompleteImgVisual; }
            set
            {
                _transferCompleteImgVisual = value;
                base.OnPropertyChanged("TransferCompleteImgVisual");
            }
        }

        public TextBlock CompleteTextBlock
        {
            get { return _completeTextBlock; }
            set
            {
                _completeTextBlock = value;
                base.OnPropertyChanged("CompleteTextBlock");
            }
        }

        public TextBlock ViewFileTextBlock
        {
            get { return _viewFileTextBlock; }
            set
            {
                _viewFileTextBlock = value;
                base.OnPropertyChanged("ViewFileTextBlock");
            }
        }

        /// <summary>
        /// Each subclass fetches its category's data from iCloud here.
        /// </summary>
        public abstract void LoadiCloudData();

        public void OnOpenTransferViewEvent(UserControl userControl)
        {
            if (OpenTransferViewEvent!=null)
            {
                OpenTransferViewEvent(userControl);
            }
        }

        public void OnCloseTransferViewEvent()
        {
            if (CloseTransferViewEvent!=null)
            {
                CloseTransferViewEvent();
            }
        }

        /// <summary>
        /// Turns byte counts into a bar width: CopySize 50 and TotalSize 200 give 0.25, times 360
        /// is 90. With TotalSize zero the double division gives infinity (clamped to full width),
        /// or NaN when CopySize is also zero.
        /// </summary>
        public void OnTransferProgressEvent()
        {
            var ssWidth = ((double)CopySize) / ((double)TotalSize);
            var width = this._probarWidth * ssWidth;
            // Stops the wait animation once real progress is above one width unit; this runs
            // before the null check below because it makes that check itself.
            this.OnCloseProgressWaitAnimation(width);
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Clamps to the full width, so a CopySize above TotalSize never widens the bar
                // past 360.
                if (width >= this._probarWidth)
                {
                    TransferProgress = this._probarWidth;
                }
                else
                {
                    TransferProgress = width;
                }
            });
        }

        /// <summary>
        /// Takes a 0–1 fraction directly: 0.5 gives width 180. An exact 1.0 gives the full width
        /// and returns at once, leaving both the bar and the animation as they were; values above 1
        /// are clamped below.
        /// </summary>
        public void OnUploadProgressEvent(double difference)
        {

            var width = this._probarWidth * difference;
            if (width == this._probarWidth)
            {
                return;
            }
            this.OnCloseProgressWaitAnimation(width);
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (width >= this._probarWidth)
                {
                    TransferProgress = this._probarWidth;
                }
                else
                {
                    TransferProgress = width;
                }
            });
        }

        /// <summary>
        /// Finishes a transfer: clears pause and skip, fills the bar, swaps the in-progress visuals
        /// for the completion ones, resets the shared SingleTransfer same-turn state, builds the
        /// result links and stops the animation. The property setters before the dispatcher-based
        /// helpers run on the calling thread.
        /// </summary>
        public void OnTransferCompleteEvent()
        {
            IsTransferComplete = true;
            IsSuspend = false;
            IsSkip = false;

            TransferProgress = this._probarWidth;
            TransferCompleteVisual = Visibility.Visible;
            TransferInfoVisual = Visibility.Collapsed;
            TransferCompleteImgVisual = Visibility.Visible;
            TransferImgVisual = Visibility.Hidden;

            var singleTransfer = SingleTransfer.GetInstance();
            singleTransfer.IsSameTurn = false;
            singleTransfer.SameTurnPath = "";

            // Only a non-drag AddToPC export gets the layout with a view-file button; any other
            // command, or any drag export, gets the layout without it.
            if (commandOperation == CommandType.AddToPC && !IsDragExport)
            {
                CreateExportViewFiles();
            }
            else
            {
                CreateDragExportViewFiles();
            }
            StopTransferAnimation();
            GC.Collect();
        }

        /// <summary>
        /// Overload that only relays the value to TransferProgressEvent subscribers; it does not
        /// touch TransferProgress, unlike the parameterless version.
        /// </summary>
        public void OnTransferProgressEvent(double progresss)
        {
            if (TransferProgressEvent != null)
            {
                TransferProgressEvent(progresss);
            }
        }

        /// <summary>
        /// Passes the success and total counts to TransferCountEvent subscribers.
        /// </summary>
        public void OnTransferCountEvent(int success, int transferCount)
        {
            if (TransferCountEvent != null)
            {
                TransferCountEvent(success, transferCount);
            }
        }

        public void OnTransferFileInfoEvent(string fileName)
        {
            if (TransferFileInfoEvent != null)
            {
                TransferFileInfoEvent(fileName);
            }
        }

        public void OnTransferMessageEvent(string message)
        {
            if (TransferMessageEvent != null)
            {
                TransferMessageEvent(message);
            }
        }

        /// <summary>
        /// Reports the index of the item being transferred to CurrentTransferEvent subscribers.
        /// </summary>
        public void OnTransferCurrentCount(int currentCount)
        {
            if (CurrentTransferEvent != null)
            {
                CurrentTransferEvent(currentCount);
            }
        }
        /// <summary>
        /// Replaces ViewFileTextBlock with a new one on the UI thread. If the shared result manager
        /// counts any skipped or failed items it shows a back link, a "|" separator and a
        /// result-window link; otherwise it shows the first part of the completion text followed by
        /// a back link.
        /// </summary>
        private void CreateDragExportViewFiles()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(delegate
            {
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                ToolsHelper.ResultData.ResultDataManager resultDataManager = ToolsHelper.ResultData.ResultDataManager.getInstence();
                // Skip and fail counts come from the process-wide ResultDataManager, so they
                // reflect whatever that manager holds at completion time.
                if (resultDataManager.SkipCount > 0 || resultDataManager.FailedCount > 0)
                {
                    FontButtonControl backViewButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backViewButton.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    backViewButton.Margin = new Thickness(0, 0, 0, -3);
                    backViewButton.Command = new RelayCommand((object parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backViewButton);
                    FontButtonControl separatorButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                    separatorButton.ButtonText = "|";
                    separatorButton.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(separatorButton);
                    FontButtonControl resultWindowButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                    resultWindowButton.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    resultWindowButton.Margin = new Thickness(0, 0, 0, -3);
                    resultWindowButton.Command = new RelayCommand((object parms) =>
                    {
                        OnResultWindowCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(resultWindowButton);
                }
                else
                {
                    string resourceValue = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                    // When the completion text resource is empty, the TextBlock stays empty and no
                    // back link is shown.
                    if (!string.IsNullOrEmpty(resourceValue))
                    {
                        // The resource text is split on the literal XXXX marker; this layout uses
                        // only the text before the first marker.
                        string[] pieces = resourceValue.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                        Run run = new Run();
                        run.Text = pieces[0];
                        run.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                        ViewFileTextBlock.Inlines.Add(run);
                        FontButtonControl backViewButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                        backViewButton.Margin = new Thickness(0, 0, 0, -3);
                        backViewButton.Command = new RelayCommand((object parms) =>
                        {
                            OnBackViewCommand();
                        });
                        ViewFileTextBlock.Inlines.Add(backViewButton);
                    }
                }
            });
        }

        /// <summary>
        /// Opens the tool's result window, which lists the per-item outcomes.
        /// </summary>
        private void OnResultWindowCommand()
        {
            ToolsHelperView.OpenResultWindow();
        }

        /// <summary>
        /// Same structure as the drag layout, with a view-file button added: with skips or failures
        /// it is view-file | back | result window; otherwise text piece 0, view-file button, text
        /// piece 1, back button.
        /// </summary>
        private void CreateExportViewFiles()
        {
            string culture = LanguageResManager.Culture;
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(delegate
            {
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                ToolsHelper.ResultData.ResultDataManager resultDataManager = ToolsHelper.ResultData.ResultDataManager.getInstence();
                if (resultDataManager.SkipCount > 0 || resultDataManager.FailedCount > 0)
                {
                    FontButtonControl _btnExportView = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    _btnExportView.Margin = new Thickness(0, 0, 0, -3);
                    _btnExportView.Command = new RelayCommand((object parms) =>
                    {
                        OnViewFileCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(_btnExportView);
                    FontButtonControl firstSeparator = UITools.CreateReviewBtn("BackViewBtnStyle");
                    firstSeparator.ButtonText = "|";
                    firstSeparator.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(firstSeparator);
                    FontButtonControl backViewButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backViewButton.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    backViewButton.Margin = new Thickness(0, 0, 0, -3);
                    backViewButton.Command = new RelayCommand((object parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backViewButton);
                    FontButtonControl secondSeparator = UITools.CreateReviewBtn("BackViewBtnStyle");
                    secondSeparator.ButtonText = "|";
                    secondSeparator.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(secondSeparator);
                    FontButtonControl resultWindowButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                    resultWindowButton.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    resultWindowButton.Margin = new Thickness(0, 0, 0, -3);
                    resultWindowButton.Command = new RelayCommand((object parms) =>
                    {
                        OnResultWindowCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(resultWindowButton);
                }
                else
                {
                    string resourceValue = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                    if (!string.IsNullOrEmpty(resourceValue))
                    {
                        // The resource text must contain the XXXX marker at least once, because
                        // pieces[1] is read below; without it Split returns one element and that
                        // read throws IndexOutOfRangeException.
                        string[] pieces = resourceValue.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                        Run run = new Run();
                        run.Text = pieces[0];
                        run.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                        ViewFileTextBlock.Inlines.Add(run);
                        FontButtonControl _btnExportView = UITools.CreateReviewBtn("ViewFileBtnStyle");
                        _btnExportView.Margin = new Thickness(0, 0, 0, -3);
                        _btnExportView.Command = new RelayCommand((object parms) =>
                        {
                            OnViewFileCommand();
                        });
                        ViewFileTextBlock.Inlines.Add(_btnExportView);
                        Run run2 = new Run();
                        run2.Text = pieces[1];
                        run2.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                        ViewFileTextBlock.Inlines.Add(run2);
                        FontButtonControl backViewButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                        backViewButton.Margin = new Thickness(0, 0, 0, -3);
                        backViewButton.Command = new RelayCommand((object parms) =>
                        {
                            OnBackViewCommand();
                        });
                        ViewFileTextBlock.Inlines.Add(backViewButton);
                    }
                }
            });
        }

        /// <summary>
        /// Opens Explorer with /select on the export folder stored in SingleTransfer for AddToPC or
        /// AddToiTunes; other commands do nothing, and any exception from Process.Start is
        /// swallowed.
        /// </summary>
        private void OnViewFileCommand()
        {
            try
            {
                var singleTransfer = SingleTransfer.GetInstance();
                if (commandOperation == CommandType.AddToPC)
                {
                    System.Diagnostics.Process.Start("Explorer", string.Format("/select,{0}", singleTransfer.ExportFolder));
                }
                else if (commandOperation == CommandType.AddToiTunes)
                {
                    System.Diagnostics.Process.Start("Explorer", string.Format("/select,{0}", singleTransfer.ExportToiTunesFolder));
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Closes the transfer view before the caches are cleared. It re-enables page buttons,
        /// the skin menu and the language menu. The operateType argument is not
        /// read.
        /// </summary>
        public void OnBackViewCommand(int operateType = 3)
        {
            if (CloseTransferViewEvent != null)
            {
                CloseTransferViewEvent();
            }
            CleanCaches();
            TransferCompleteVisual = Visibility.Collapsed;
            TransferCompleteImgVisual = Visibility.Collapsed;
            HomeMainViewModel homeMainViewModel = ProgramCaches.getInstence().MainWindowVM;
            if (homeMainViewModel != null)
            {
                homeMainViewModel.LanguageMenuEnabled = true;
                homeMainViewModel.IsPageBtnEnable = true;
                homeMainViewModel.IsSkinMenuEnabled = true;
            }
        }

        /// <summary>
        /// Returns the transfer flags to their idle values and clears the shared SingleTransfer
        /// export folder, so a later transfer does not see this one's folder or pause and skip
        /// state. It runs on the caller's thread.
        /// </summary>
        public void CleanCaches()
        {
            IsTransferComplete = false;
            IsLimitWinOcurd = false;
            IsDragExport = false;
            DragExportFolderPath = "";
            IsSuspend = false;
            IsSkip = false;
            SingleTransfer.GetInstance().ExportFolder = string.Empty;
            GC.Collect();
        }

        /// <summary>
        /// Only a TransferExportControl is stopped; any other ExprotControl type, or null, is left
        /// alone.
        /// </summary>
        private void StopTransferAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ExprotControl is TransferExportControl)
                {
                    TransferExportControl transferExport = ExprotControl as TransferExportControl;
                    if (transferExport != null)
                    {
                        transferExport.StopAnimationContorl();
                    }
                }
            });
        }

        /// <summary>
        /// Needs ProgramCaches.MainWindowVM to be set, since it is read without a null check. It
        /// disables the skin menu, page buttons, search control and language menu for the whole
        /// transfer, and OnBackViewCommand re-enables the menus and page buttons afterwards.
        /// </summary>
        public void StartImportProgress()
        {
            var caches = ProgramCaches.getInstence();
            caches.MainWindowVM.IsSkinMenuEnabled = false;
            caches.MainWindowVM.IsPageBtnEnable = false;
            caches.MainWindowVM.SetSearchControlVisibility(false);
            caches.MainWindowVM.LanguageMenuEnabled = false;
            OnProgressWaitAnimation();
        }

        /// <summary>
        /// Switches the panel into its in-progress state and sets the title from the category;
        /// categories not listed get an empty name in the formatted title.
        /// </summary>
        private void OnProgressWaitAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                TransferCompleteVisual = Visibility.Collapsed;
                TransferInfoVisual = Visibility.Visible;
                TransferCompleteImgVisual = Visibility.Collapsed;
                TransferImgVisual = Visibility.Visible;

                string tfTitle = "";
                switch (icloudDataItem.ItemCategory)
                {
                    case MenuItemCategory.Calendar:
                        tfTitle = LanguageResManager.GetResourceValue("MenuItem_id_22");
                        break;
                    case MenuItemCategory.Contacts:
                        tfTitle = LanguageResManager.GetResourceValue("MenuItem_id_20");
                        break;
                    case MenuItemCategory.None:
                        tfTitle = LanguageResManager.GetResourceValue("MenuItem_id_60");
                        break;
                    case MenuItemCategory.Photos:
                        tfTitle = LanguageResManager.GetResourceValue("MenuItem_id_9");
                        break;
                    case MenuItemCategory.Reminder:
                        tfTitle = LanguageResManager.GetResourceValue("iCloudViewReminder");
                        break;
                    default:
                        break;
                }
                TransferMsg = string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), tfTitle);

                // The bar is set to full width while the wait animation plays; the first progress
                // update above one unit stops the animation and sets the real width.
                if (ExprotControl != null)
                {
                    TransferProgress = this._probarWidth;
                    if (ExprotControl is TransferExportControl)
                    {
                        TransferExportControl transferExport = ExprotControl as TransferExportControl;
                        if (transferExport != null)
                        {
                            transferExport.StartWaitAnimation();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The one-unit threshold keeps the animation for tiny updates: a fraction of 0.002 gives
        /// 0.72, which leaves it running, while 0.01 gives 3.6 and stops it.
        /// </summary>
        public void OnCloseProgressWaitAnimation(double width)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (width > 1)
                {
                    if (ExprotControl != null)
                    {
                        if (ExprotControl is TransferExportControl)
                        {
                            TransferExportControl transferExport = ExprotControl as TransferExportControl;
                            if (transferExport != null)
                            {
                                // The IsAnimation check lets repeated progress updates call this
                                // without stopping an animation that has already stopped.
                                if (transferExport.IsAnimation)
                                {
                                    transferExport.StopWaitAnimation();
                                }
                            }
                        }
                    }
                }
            });
        }
        public abstract void ExportToAndroid(ARDeviceInfo androidDevice);

        public abstract void RefreshData();

        public abstract void AddData();

        public abstract void DeleteData();

        public abstract void ModifyData();

        public abstract void ExportData(bool isAllExport);

        public abstract int GetSelectCount();

        /// <summary>
        /// Cleared by OnTransferCompleteEvent and CleanCaches.
        /// </summary>
        public bool IsSkip { get; set; } = false;

        /// <summary>
        /// Read by CheckSuspendThread; while true, workers that call it block until ResetThread.
        /// </summary>
        public bool IsSuspend { get; set; } = false;

        public abstract void SuspendThread();

        public abstract void BeginSetThread();

        /// <summary>
        /// Releases one worker blocked in CheckSuspendThread. If none is waiting, the signal stays
        /// set, so the next WaitOne returns at once even if IsSuspend is still true.
        /// </summary>
        public void ResetThread()
        {
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }

        /// <summary>
        /// Worker threads call this between items; it blocks only while IsSuspend is true and
        /// returns when autoReset is signaled, without checking IsSuspend again.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend)
            {
                if (autoReset != null)
                {
                    autoReset.WaitOne();
                    return;
                }
            }

        }

        public abstract void StopThread();

        /// <summary>
        /// Denominator of the progress ratio in OnTransferProgressEvent.
        /// </summary>
        public long TotalSize { get; set; }
        /// <summary>
        /// Numerator of that ratio; callers raise it as data is copied.
        /// </summary>
        public long CopySize { get; set; }
        public long TempPercentage { get; set; } = 0;

        /// <summary>
        /// Records the loaded count and size and updates the category's menu entry: with items it
        /// shows the count, enables the buttons and selects the entry; with none it shows the
        /// no-data title and disables the buttons. In both cases the entry is marked loaded and no
        /// longer display-only.
        /// </summary>
        public void StatisticalDatas(int itemCount,long totalSize)
        {
            this.cacheSize = totalSize;
            this.cacheItemCount = itemCount;
            this.icloudDataItem.IsLoadComplete = true;
            if (itemCount > 0)
            {
                this.icloudDataItem.CountNumber = itemCount;
                this.icloudDataItem.CountVisibiliy = Visibility.Visible;
                this.icloudDataItem.IsHasData = true;
                this.icloudDataItem.IsBtnEnabled = true;
                icloudDataItem.IsSelected = true;
            }
            else
            {
                this.icloudDataItem.itemMennCountTitleKey = "DM_Connect_Nodata";
                this.icloudDataItem.ItemMenuCountTitle = LanguageResManager.GetResourceValue("DM_Connect_Nodata");
                this.icloudDataItem.IsHasData = false;
                this.icloudDataItem.IsBtnEnabled = false;
            }
            this.icloudDataItem.IsOnlyForShow = false;

            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(delegate
            {
                ProgramCaches.getInstence();
            });
        }

        /// <summary>
        /// Setting this to true ends the fake progress loop at its next step.
        /// </summary>
        public bool IsStopShamProgress = false;

        /// <summary>
        /// Runs fake progress on a new thread for transfers that report no real progress. A
        /// non-positive sleep becomes 1 ms. The loop sends fractions 0.01 through 0.89, so the bar
        /// stops at 320.4 of 360 after about 89 × sleep ms, e.g. about 8.9 s for sleep 100.
        /// </summary>
        public void CreateShamProgess(int sleep)
        {
            if (sleep <= 0)
            {
                sleep = 1;
            }
            IsStopShamProgress = false;
            Thread shamThread = new Thread(new ThreadStart(() =>
            {
                // The loop stops below 90%, leaving the rest of the bar for real completion or
                // OnTransferCompleteEvent to fill.
                for (double i = 1; i < 90; i++)
                {
                    if (IsStopShamProgress)
                    {
                        break;
                    }
                    // Math.Round trims floating error from i / 100, so i = 29 gives 0.29 before it
                    // is scaled to 104.4.
                    OnUploadProgressEvent(Math.Round(i / 100, 3));
                    Thread.Sleep(sleep);
                }
            }));
            // The thread is left as a foreground thread, so the process stays alive until the loop
            // ends or IsStopShamProgress is set.
            shamThread.Name = "ShamThread";
            shamThread.Start();
        }

    }
}
