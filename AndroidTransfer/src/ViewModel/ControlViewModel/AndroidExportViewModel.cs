/*
 * Drives the export progress and completion screen for copying Android data to the PC or to
 * iTunes. The source is either a category view (a DetailManagerBase) or the file manager (an
 * AndroidFileManageViewModel), chosen by which constructor is used. A start method runs the
 * source's blocking export on a new thread. It subscribes to the source's file, message, progress
 * and count events for the duration and unsubscribes afterwards. Progress reports become a bar
 * width out of 360, and counts are clamped and handed to the completion title. TransferComplete
 * then switches the visuals and builds link rows on the UI dispatcher, while pause, skip and
 * resume calls are forwarded to whichever source is held.
 */
using AndroidTransfer.AnyDroid.Share;
using AndroidTransfer.Controls;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.iTunesUtiliti;
using AndroidTransfer.Utilities.TransferReStart;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using CommonModelLibrary.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ToolsHelper.ResultData;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    public partial class AndroidExportViewModel : ViewModelBase
    {
        /// <summary>
        /// Full bar width. TransferProgress holds a width on this scale, not a percentage, so a
        /// full bar means TransferProgress equals 360, and the progress handlers stop updating once
        /// it gets there.
        /// </summary>
        private double _probarWidth = 360;//进度条长度
        /// <summary>
        /// Width of one equal slice when the bar is split into parts; OnTransferAllProgressEvent
        /// multiplies it by the current part's progress.
        /// </summary>
        private double _averageWidth = 0;//单类文件的进度条长度
        /// <summary>
        /// Width already filled by earlier parts, added by OnTransferAllProgressEvent as the offset
        /// for the current one; with both widths at their starting 0, that handler yields 0.
        /// </summary>
        private double _cacheWidth = 0;//上一类文件的进度长度

        /// <summary>
        /// The view that owns the animations, assigned from outside; the dispatcher helpers below
        /// check it for null before calling into it.
        /// </summary>
        public AndroidTransferExportControl ExprotControl;

        /// <summary>
        /// Once set, it keeps SpeedReductionAnimation from being started again by later progress
        /// reports of this instance.
        /// </summary>
        private bool _isSetSpeed = false;//是否实现减速动画，当进度达到80%后
        /// <summary>
        /// When true, TransferComplete builds the drag completion row, which has no view-files
        /// button, instead of the normal one.
        /// </summary>
        public bool isDragExport = false;//是否是拖出去导出
        /// <summary>
        /// Decides which folder OnViewFileCommand opens and is passed to the completion title; the
        /// file-manager constructor switches it to FileManager.
        /// </summary>
        public CommandType commandOperation = CommandType.AddToPC;
        /// <summary>
        /// 进度信息
        /// </summary>
        private string _transferMsg = "";
        /// <summary>
        /// Status line shown during the transfer, filled from the source's message events or the
        /// file manager's title events.
        /// </summary>
        public string TransferMsg
        {
            get { return _transferMsg; }
            set { _transferMsg = value; this.OnPropertyChanged("TransferMsg"); }
        }

        /// <summary>
        /// 传输的文件
        /// </summary>
        private string _currTranferFile = "";
        /// <summary>
        /// Name of the item currently being moved, from the source's file-info events or the file
        /// manager's file-name events.
        /// </summary>
        public string CurrTranferFile
        {
            get { return _currTranferFile; }
            set { _currTranferFile = value; this.OnPropertyChanged("CurrTranferFile"); }
        }

        /// <summary>
        /// 传输进度
        /// </summary>
        private double _transferProgress;
        /// <summary>
        /// Bound bar width from 0 to _probarWidth; every handler clamps values above the full width
        /// down to it.
        /// </summary>
        public double TransferProgress
        {
            get { return _transferProgress; }
            set { _transferProgress = value; this.OnPropertyChanged("TransferProgress"); }
        }

        /// <summary>
        /// 控制传输时信息显示状态
        /// </summary>
        private Visibility _transferInfoVisual = Visibility.Visible;
        /// <summary>
        /// Progress panel; TransferComplete collapses it only for registered copies.
        /// </summary>
        public Visibility TransferInfoVisual
        {
            get { return _transferInfoVisual; }
            set { _transferInfoVisual = value; this.OnPropertyChanged("TransferInfoVisual"); }
        }

        /// <summary>
        /// 控制传输完成信息显示状态
        /// </summary>
        private Visibility _transferCompleteVisual = Visibility.Collapsed;
        /// <summary>
        /// Completion panel, collapsed at start and shown by TransferComplete only for registered
        /// copies.
        /// </summary>
        public Visibility TransferCompleteVisual
        {
            get { return _transferCompleteVisual; }
            set { _transferCompleteVisual = value; this.OnPropertyChanged("TransferCompleteVisual"); }
        }

        /// <summary>
        /// 控制传输动画可见性
        /// </summary>
        private Visibility _transferImgVisual = Visibility.Visible;
        /// <summary>
        /// Running animation image, hidden by TransferComplete at the end of every export.
        /// </summary>
        public Visibility TransferImgVisual
        {
            get { return _transferImgVisual; }
            set { _transferImgVisual = value; this.OnPropertyChanged("TransferImgVisual"); }
        }

        /// <summary>
        /// 控制传输完成后完成标志可见性
        /// </summary>
        private Visibility _transferCompleteImgVisual = Visibility.Hidden;
        /// <summary>
        /// Completion icon. It starts Hidden rather than Collapsed, so it keeps its layout space
        /// until it is shown.
        /// </summary>
        public Visibility TransferCompleteImgVisual
        {
            get { return _transferCompleteImgVisual; }
            set { _transferCompleteImgVisual = value; this.OnPropertyChanged("TransferCompleteImgVisual"); }
        }

        /// <summary>
        /// 传输完成的提示
        /// </summary>
        private TextBlock _completeTextBlock;
        /// <summary>
        /// Completion message, replaced by a newly built TextBlock from the count handler and the
        /// title builder; the view binds to the element itself.
        /// </summary>
        public TextBlock CompleteTextBlock
        {
            get { return _completeTextBlock; }
            set { _completeTextBlock = value; this.OnPropertyChanged("CompleteTextBlock"); }
        }

        /// <summary>
        /// 查看文件的提示
        /// </summary>
        private TextBlock _viewFileTextBlock;
        /// <summary>
        /// Row of follow-up links built after completion by CreateExportViewFiles or
        /// CreateDragExportView.
        /// </summary>
        public TextBlock ViewFileTextBlock
        {
            get { return _viewFileTextBlock; }
            set { _viewFileTextBlock = value; this.OnPropertyChanged("ViewFileTextBlock"); }
        }

        /// <summary>
        /// 是否弹出限制窗口
        /// </summary>
        private bool _isLimitWinOcurd = false;
        /// <summary>
        /// Unlike most properties here, this setter raises no change notification, so a bound view
        /// would not see updates; CleanCaches resets it to false.
        /// </summary>
        public bool IsLimitWinOcurd
        {
            get { return _isLimitWinOcurd; }
            set { _isLimitWinOcurd = value; }
        }

        /// <summary>
        /// 是否传输完成
        /// </summary>
        private bool _isTransferComplete = false;
        /// <summary>
        /// Set true by TransferComplete and back to false by CleanCaches; no change notification is
        /// raised, so a bound view would not see the change.
        /// </summary>
        public bool IsTransferComplete
        {
            get
            {
                return _isTransferComplete;
            }
            set
            {
                _isTransferComplete = value;
            }
        }

        /// <summary>
        /// 查看文件的可见性
        /// </summary>
        private Visibility visibilityViewFile = Visibility.Collapsed;
        /// <summary>
        /// Made visible whenever a completion link row is built.
        /// </summary>
        public Visibility VisibilityViewFile
        {
            get { return visibilityViewFile; }
            set { visibilityViewFile = value; OnPropertyChanged("VisibilityViewFile"); }
        }

        /// <summary>
        /// Whether the contact link is shown: CreateNewTransferCompleteTitle turns it on when any
        /// item failed or was skipped, and forces it on when nothing succeeded.
        /// </summary>
        private bool _isShowContactUS = true;
        public bool IsShowContactUS
        {
            get { return _isShowContactUS; }
            set { _isShowContactUS = value; OnPropertyChanged("IsShowContactUS"); }
        }

        /// <summary>
        /// True when no item succeeded; it switches the result title to the failure text and
        /// collapses the failed-count area.
        /// </summary>
        private bool _isAllFailed = false;
        public bool IsAllFailed
        {
            get { return _isAllFailed; }
            set { _isAllFailed = value; OnPropertyChanged("IsAllFailed"); }
        }

        /// <summary>
        /// Read from resources when the object is created, so the success title shows until a
        /// completion run with no successes replaces it.
        /// </summary>
        private string _transferResultTitle = LanguageResManager.GetResourceValue("Transfer_text_id_4");
        public string TransferResultTitle
        {
            get { return _transferResultTitle; }
            set { _transferResultTitle = value; OnPropertyChanged("TransferResultTitle"); }
        }

        /// <summary>
        /// Collapsed by CreateNewTransferCompleteTitle when nothing succeeded.
        /// </summary>
        private Visibility _transferFailedVisibility = Visibility.Visible;

        public Visibility TransferFailedVisibility
        {
            get { return _transferFailedVisibility; }
            set { _transferFailedVisibility = value; this.OnPropertyChanged("TransferFailedVisibility"); }
        }

        /// <summary>
        /// Turned on only for unregistered copies, and only when some items were not transferred,
        /// by CreateFreeCountCompletTitle.
        /// </summary>
        private bool _isShowFreeCount = false;
        public bool IsShowFreeCount
        {
            get { return _isShowFreeCount; }
            set { _isShowFreeCount = value; OnPropertyChanged("IsShowFreeCount"); }
        }

        /// <summary>
        /// Starts as an empty TextBlock so a binding has an element before the free-count text
        /// exists; it is later replaced, not edited, on the UI thread.
        /// </summary>
        private TextBlock _freeResultTextBlock = new TextBlock();
        public TextBlock FreeResultTextBlock
        {
            get { return _freeResultTextBlock; }
            set { _freeResultTextBlock = value; OnPropertyChanged("FreeResultTextBlock"); }
        }

        /// <summary>
        /// 显示动态图片
        /// </summary>
        private BitmapImage _targetImage;
        public BitmapImage TargetImage
        {
            get { return _targetImage; }
            set { _targetImage = value; this.OnPropertyChanged("TargetImage"); }
        }

        /// <summary>
        /// 完成界面title
        /// </summary>
        private ExportCompleteTitleViewModel _completeTitleControl;
        /// <summary>
        /// Builds the completion heading. Both constructors create it with this view model, and
        /// OnTransferCountEvent hands it the clamped counts.
        /// </summary>
        public ExportCompleteTitleViewModel CompleteTitleControl
        {
            get { return _completeTitleControl; }
            set { _completeTitleControl = value; this.OnPropertyChanged("CompleteTitleControl"); }
        }

        private ICommand commandViewFile;
        public ICommand CommandViewFile
        {
            get { return commandViewFile; }
            set { commandViewFile = value; OnPropertyChanged("CommandViewFile"); }
        }

        private ICommand commandTransferMore;
        /// <summary>
        /// Bound to the back button; both constructors wire it to OnBackViewCommand.
        /// </summary>
        public ICommand CommandTransferMore
        {
            get { return commandTransferMore; }
            set { commandTransferMore = value; OnPropertyChanged("CommandTransferMore"); }
        }

        /// <summary>
        /// 关闭导出窗口
        /// </summary>
        /// <param name="exportVM"></param>
        public delegate void CloseExportViewHandler(AndroidExportViewModel exportVM);
        /// <summary>
        /// Raised by OnBackViewCommand with this instance, before the caches are cleared, so the
        /// host can close the export view.
        /// </summary>
        public event CloseExportViewHandler CloseExportViewEvent;
        /// <summary>
        /// Source of a category export. It is null in the file-manager case and after CleanCaches,
        /// which makes the start, pause, skip and resume paths skip it.
        /// </summary>
        public DetailManagerBase _detailManagerVM;
        public List<DetailManagerBase> _detailVMList = null;

        /// <summary>
        /// Source of a file-manager export; only the second constructor sets it.
        /// </summary>
        private AndroidFileManageViewModel fileManageViewModel = null;

        /// <summary>
        /// Last success count after clamping, stored by OnTransferCountEvent.
        /// CreateFreeCountCompletTitle compares it with the total, so the count event must run
        /// before it.
        /// </summary>
        private int successCount = 0;

        /// <summary>
        /// Prepares a category export. The title helper is built first, the completion panel is
        /// hidden and the bar emptied, and the shared transfer type is set from the source's kind.
        /// The shared same-folder flag and path are then cleared and the shared result data
        /// released, all before any transfer is started.
        /// </summary>
        public AndroidExportViewModel(DetailManagerBase detailManagerVM)
        {
            _completeTitleControl = new ExportCompleteTitleViewModel(this);
            this._detailManagerVM = detailManagerVM;
            this.TransferCompleteVisual = Visibility.Collapsed;
            this.TransferInfoVisual = Visibility.Visible;
            this.TransferProgress = 0;
            // Must run after _detailManagerVM is assigned, since it branches on that field's
            // runtime type.
            CheckExportTypes();
            SingleTransfer insTrans = SingleTransfer.GetInstance();
            insTrans.IsSameTurn = false;
            insTrans.SameTurnPath = "";

            ResultDataManager.getInstence().ReleaseResultData();

            //返回按钮命令
            this.CommandTransferMore = new RelayCommand(p =>
            {
                OnBackViewCommand();
            });
        }

        /// <summary>
        /// Prepares a file-manager export. It mirrors the category constructor but leaves
        /// _detailManagerVM null, so CheckExportTypes falls through to 1, and StartExportFiles and
        /// StartToiTunesFiles return at once.
        /// </summary>
        public AndroidExportViewModel(AndroidFileManageViewModel fileManagerViewModel)
        {
            _completeTitleControl = new ExportCompleteTitleViewModel(this);
            commandOperation = CommandType.FileManager;
            this.fileManageViewModel = fileManagerViewModel;
            this.TransferCompleteVisual = Visibility.Collapsed;
            this.TransferInfoVisual = Visibility.Visible;
            this.TransferProgress = 0;
            CheckExportTypes();
            SingleTransfer insTrans = SingleTransfer.GetInstance();
            insTrans.IsSameTurn = false;
            insTrans.SameTurnPath = "";

            ResultDataManager.getInstence().ReleaseResultData();
            //返回按钮命令
            this.CommandTransferMore = new RelayCommand(p =>
            {
                OnBackViewCommand();
            });
        }

        /// <summary>
        /// Entry point for a category export to the PC; the work runs on its own thread, so this
        /// returns immediately.
        /// </summary>
        public void StartExportFiles()
        {
            ExportSingleItemContent();
        }

        /// <summary>
        /// Writes a code into the shared ProgramCaches.TransferType from the kind of source,
        /// returning at the first match. Media sources are split by menu category: Music,
        /// RingTones, AudioBooks, Playlists and VoiceMemos give 2; the eight categories from Videos
        /// to SlowMovie give 4; anything else gives 1. RingTones, Playlist and VoiceMemos views
        /// give 2, PhotoAlbum views give 3, and a null source or any other type gives 1.
        /// </summary>
        private void CheckExportTypes()
        {
            ProgramCaches softwareAdvert = ProgramCaches.getInstence();
            if (this._detailManagerVM != null)
            {
                if (this._detailManagerVM is MediaViewModel)
                {
                    MediaViewModel menuItemType = this._detailManagerVM as MediaViewModel;
                    // A media source without a menu item falls back to 1 here, before any category
                    // is read.
                    if (menuItemType.menuItemModel == null)
                    {
                        softwareAdvert.TransferType = 1;
                        return;
                    }
                    if (menuItemType.menuItemModel.ItemCategory == MenuItemCategory.Music ||
                       menuItemType.menuItemModel.ItemCategory == MenuItemCategory.RingTones
                       || menuItemType.menuItemModel.ItemCategory == MenuItemCategory.AudioBooks ||
                       menuItemType.menuItemModel.ItemCategory == MenuItemCategory.Playlists ||
                       menuItemType.menuItemModel.ItemCategory == MenuItemCategory.VoiceMemos)
                    {
                        softwareAdvert.TransferType = 2;
                        return;
                    }
                    else if (menuItemType.menuItemModel.ItemCategory == MenuItemCategory.Videos ||
                            menuItemType.menuItemModel.ItemCategory == MenuItemCategory.MusicVideos ||
                            menuItemType.menuItemModel.ItemCategory == MenuItemCategory.Movies ||
                            menuItemType.menuItemModel.ItemCategory == MenuItemCategory.HomeVideo ||

                            menuItemType.menuItemModel.ItemCategory == MenuItemCategory.TVShows ||
                            menuItemType.menuItemModel.ItemCategory == MenuItemCategory.PhotoVideo ||
                            menuItemType.menuItemModel.ItemCategory == MenuItemCategory.PhotoTimeLapse ||
                            menuItemType.menuItemModel.ItemCategory == MenuItemCategory.SlowMovie)
                    {
                        softwareAdvert.TransferType = 4;
                        return;
                    }
                    else
                    {
                        softwareAdvert.TransferType = 1;
                        return;
                    }
                }

                else if (this._detailManagerVM is RingTonesViewModel
                    || this._detailManagerVM is PlaylistViewModel
                    || this._detailManagerVM is VoiceMemosViewModel)
                {
                    softwareAdvert.TransferType = 2;
                    return;
                }
                else if (this._detailManagerVM is PhotosViewModel)
                {
                    PhotosViewModel item = this._detailManagerVM as PhotosViewModel;
                    // Reads menuItemModel with no null check, so it must be set. PhotoVideo,
                    // PhotoTimeLapse and SlowMovie give 4, and every other photo category gives 3.
                    if (item.menuItemModel.ItemCategory == MenuItemCategory.PhotoVideo ||
                        item.menuItemModel.ItemCategory == MenuItemCategory.PhotoTimeLapse ||
                        item.menuItemModel.ItemCategory == MenuItemCategory.SlowMovie)
                    {

                        softwareAdvert.TransferType = 4;
                        return;
                    }
                    else
                    {
                        softwareAdvert.TransferType = 3;
                        return;
                    }

                }
                else if (this._detailManagerVM is PhotoAlbumViewModel)
                {
                    softwareAdvert.TransferType = 3;
                    return;
                }
                else
                {
                    softwareAdvert.TransferType = 1;
                    return;
                }
            }
            else
            {
                softwareAdvert.TransferType = 1;
                return;
            }
        }

        //导出Single Item的数据
        private void ExportSingleItemContent()
        {
            // Does nothing without a category source, so the file-manager path never reaches the
            // thread below.
            if (_detailManagerVM == null)
            {
                return;
            }
            // Runs the whole export on the worker. It locks the main window's page buttons, skin
            // and language menus and hides search, then resets the bar and message. Next it
            // subscribes to the source's events and calls ExportToPC, which does not return until
            // the export ends. Only after that are the handlers removed and TransferComplete
            // called.
            ThreadStart threadStart = () =>
            {
                var caches = ProgramCaches.getInstence();
                caches.IsTransferComplete = false;
                caches.MainWindowVM.IsPageBtnEnable = false;
                caches.MainWindowVM.IsSkinMenuEnabled = false;
                caches.MainWindowVM.SetSearchControlVisibility(false);
                caches.MainWindowVM.LanguageMenuEnabled = false;

                TransferProgress = 0;
                TransferMsg = LanguageResManager.GetResourceValue("Transfer_text_id_1");

                // For a USB-connected device, the serial number is passed to CheckDeviceIsRunAPK
                // before the export starts; other connection types and an unknown device skip that
                // call.
                if (caches.MainWindowVM.MenuTabControlVM != null)
                {
                    ARDeviceInfo devInfo = caches.MainWindowVM.MenuTabControlVM.GetAndroidDeviceObject(_detailManagerVM.menuItemModel.SerialNo);
                    if (devInfo != null
                        && devInfo.ConnectType == DeviceConnectEnum.USB)
                    {
                        ARDeviceManager.getInstence().CheckDeviceIsRunAPK(_detailManagerVM.menuItemModel.SerialNo);
                    }
                }
                _detailManagerVM.TransferFileInfoEvent += new DetailManagerBase.TransferFileInfoHandler(OnTransferFileInfoEvent);
                _detailManagerVM.TransferMessageEvent += new DetailManagerBase.TransferMessageHandler(OnTransferMessageEvent);
                // Application sources report per-app progress with a current index and total, so
                // they get the app handler; all others report a single value.
                if (_detailManagerVM is ApplicationViewModel)
                {
                    _detailManagerVM.TransferAppProgressEvent += new DetailManagerBase.TransferAppProgressHandler(OnAppTransferProgressEvent);
                }
                else
                {
                    _detailManagerVM.TransferProgressEvent += new DetailManagerBase.TransferProgressHandler(OnTransferProgressEvent);
                }
                _detailManagerVM.TransferCountEvent += new DetailManagerBase.TransferCountHandler(OnTransferCountEvent);
                _detailManagerVM.ExportToPC(false);

                // Rechecked because CleanCaches, reachable from the back command, can null the
                // field while ExportToPC runs. Removal uses new delegate instances, which works
                // because delegate equality compares target and method. Removing the progress
                // handler that was never added is a no-op.
                if (_detailManagerVM != null)
                {
                    _detailManagerVM.TransferCountEvent -= new DetailManagerBase.TransferCountHandler(OnTransferCountEvent);
                    _detailManagerVM.TransferFileInfoEvent -= new DetailManagerBase.TransferFileInfoHandler(OnTransferFileInfoEvent);
                    _detailManagerVM.TransferMessageEvent -= new DetailManagerBase.TransferMessageHandler(OnTransferMessageEvent);
                    _detailManagerVM.TransferProgressEvent -= new DetailManagerBase.TransferProgressHandler(OnTransferProgressEvent);
                    _detailManagerVM.TransferAppProgressEvent -= new DetailManagerBase.TransferAppProgressHandler(OnAppTransferProgressEvent);
                }
                TransferComplete();
            };
            // A foreground thread by default, unlike the file-manager one, so the process keeps
            // running until the export returns.
            new Thread(threadStart) { Name = "ExportThread" }.Start();
        }

        #region 导出到iTunes

        /// <summary>
        /// Same flow as the PC export, but it calls AddToiTunes and always uses the single-value
        /// progress handler. It first sets the shared IsToiTunes flag, which TransferComplete reads
        /// to skip the view-files row and then clears.
        /// </summary>
        public void StartToiTunesFiles()
        {
            if (_detailManagerVM == null)
            {
                return;
            }
            ThreadStart threadStart = () =>
            {
                CommoniTunes.getInstence().IsToiTunes = true;

                var caches = ProgramCaches.getInstence();
                caches.MainWindowVM.IsSkinMenuEnabled = false;
                caches.MainWindowVM.IsPageBtnEnable = false;
                caches.MainWindowVM.LanguageMenuEnabled = false;
                caches.MainWindowVM.SetSearchControlVisibility(false);

                TransferProgress = 0;
                _detailManagerVM.TransferFileInfoEvent += new DetailManagerBase.TransferFileInfoHandler(OnTransferFileInfoEvent);
                _detailManagerVM.TransferMessageEvent += new DetailManagerBase.TransferMessageHandler(OnTransferMessageEvent);
                _detailManagerVM.TransferProgressEvent += new DetailManagerBase.TransferProgressHandler(OnTransferProgressEvent);
                _detailManagerVM.TransferCountEvent += new DetailManagerBase.TransferCountHandler(OnTransferCountEvent);
                _detailManagerVM.AddToiTunes(false);

                // Same null recheck as the PC path, since CleanCaches can clear the field while
                // AddToiTunes runs.
                if (_detailManagerVM != null)
                {
                    _detailManagerVM.TransferCountEvent -= new DetailManagerBase.TransferCountHandler(OnTransferCountEvent);
                    _detailManagerVM.TransferFileInfoEvent -= new DetailManagerBase.TransferFileInfoHandler(OnTransferFileInfoEvent);
                    _detailManagerVM.TransferMessageEvent -= new DetailManagerBase.TransferMessageHandler(OnTransferMessageEvent);
                    _detailManagerVM.TransferProgressEvent -= new DetailManagerBase.TransferProgressHandler(OnTransferProgressEvent);
                }
                TransferComplete();

            };
            new Thread(threadStart) { Name = "ExportThread" }.Start();
        }
        #endregion

        #region 进度事件
        /// <summary>
        /// 进度信息返回
        /// </summary>
        private void OnTransferFileInfoEvent(string fileInfo)
        {
            CurrTranferFile = fileInfo;
        }

        /// <summary>
        /// 进度信息返回
        /// </summary>
        private void OnTransferMessageEvent(string message)
        {
            TransferMsg = message;
        }

        /// <summary>
        /// 进度引导
        /// </summary>
        private void OnTransferProgressEvent(double progress)
        {
            // Maps a 0 to 100 percentage to a bar width, rounded to three decimals; for example,
            // 50 gives 360 × 50 / 100 = 180.
            var getProgress = Math.Round((_probarWidth * progress) / 100, 3);
            // A bar that is already full stays full. Later reports, including the one from
            // TransferComplete, return here before the slowdown check.
            if (TransferProgress == _probarWidth)
            {
                return;
            }
            if (getProgress >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = getProgress;
            }
            // Compares the raw argument, not the width, with 0.8. The first report above that
            // starts the slowdown animation, and the flag keeps it from starting again.
            if (progress > 0.8 && !_isSetSpeed)
            {
                _isSetSpeed = true;
                SpeedReductionAnimation();
            }
        }

        /// <summary>
        /// 应用进度引导
        /// </summary>
        private void OnAppTransferProgressEvent(double progress, int currentPro, int totalPro)
        {
            // Gives each app an equal slice of the bar and places the current one after the
            // finished ones, with currentPro counting from 1. Here progress multiplies the slice
            // directly. With totalPro 4, currentPro 2 and progress 0.5, the slice is 90 and the
            // offset 360 × 0.25 = 90, so the result is 45 + 90 = 135.
            var appAverageWidth = _probarWidth / totalPro;
            var cacheWidth = (double)(currentPro - 1) / totalPro;
            var getProgress = Math.Round((appAverageWidth * progress), 3) + (_probarWidth * cacheWidth);

            if (TransferProgress == _probarWidth)
            {
                return;
            }
            if (getProgress >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = getProgress;
            }
            if (progress > 0.8 && !_isSetSpeed)
            {
                _isSetSpeed = true;
                SpeedReductionAnimation();
            }
        }

        /// <summary>
        /// 小类全部文件进度
        /// </summary>
        /// <param name="progress"></param>
        private void OnTransferAllProgressEvent(double progress)
        {
            // Scales the current part's progress by the slice width and adds the width of earlier
            // parts; with _averageWidth 120, _cacheWidth 120 and progress 0.5, the result is 120 +
            // 60 = 180.
            var getProgress = Math.Round(_averageWidth * progress, 3);

            if (TransferProgress == _probarWidth)
            {
                return;
            }

            getProgress = _cacheWidth + getProgress;
            if (getProgress >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = getProgress;
            }
        }

        /// <summary>
        /// 导出动画开始减速
        /// </summary>
        private void SpeedReductionAnimation()
        {
            // Dispatcher.Invoke blocks the calling worker until the UI thread has run the call;
            // with no Application object, nothing happens.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ExprotControl != null)
                    {
                        ExprotControl.SpeedReductionAnimation();
                    }
                }));
            }
        }

        /// <summary>
        /// Takes the final counts. The pair (-1, -1) marks a failed folder creation: it clears
        /// isCreateFolderSuccess, which makes TransferComplete skip the completion rows, and it
        /// shows an error message with a button that opens settings.
        /// </summary>
        private void OnTransferCountEvent(int success, int transferCount)
        {
            // Reset on each call, so only the latest report decides whether the completion rows
            // are built.
            isCreateFolderSuccess = true;
            if (success == -1 && transferCount == -1)
            {
                isCreateFolderSuccess = false;
                if (Application.Current == null)
                {
                    return;
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    this.CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    this.CompleteTextBlock.FontSize = 12;
                    Run run1 = new Run();
                    run1.Text = LanguageResManager.GetResourceValue("CreateFileError_1") + " ";
                    this.CompleteTextBlock.Inlines.Add(run1);
                    FontButtonControl reviewBtn = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    reviewBtn.Margin = new Thickness(0, 0, 0, -3);
                    reviewBtn.ButtonText = LanguageResManager.GetResourceValue("CreateFileError_1_1");
                    reviewBtn.Command = new RelayCommand(parms =>
                    {
                        OnOpenSettingCommand();
                    });
                    this.CompleteTextBlock.Inlines.Add(reviewBtn);
                }));
                return;
            }
            // A negative success count is raised to 0 before being stored in ResultDataManager.
            // The cap at the total comes after storing, so 7 of 5 stores 7 but shows 5.
            if (success < 0)
            {
                success = 0;
            }
            ResultDataManager.getInstence().SuccessCount = success;
            //如果成功数大于总数，显示总数
            if (success > transferCount)
            {
                success = transferCount;
            }
            // A total of 0 forces the shown success count to 0, whatever was reported.
            if (transferCount == 0)
            {
                success = 0;
            }
            successCount = success;
            // Hands the clamped counts and the command type to the title helper, which builds the
            // heading for this run.
            CompleteTitleControl.CreateNewTransferCompleteTitle(success, transferCount, commandOperation);
        }

        /// <summary>
        /// Runs only for unregistered copies. It subtracts this run's successes from the free
        /// allowance and records the remainder, so 10 free and 3 successes record 7. The result is
        /// not clamped: 2 free and 5 successes record -3.
        /// </summary>
        public void CreateFreeCountCompletTitle(int success, int transferCount)
        {
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                int freeConut = ProgramValidTools.getInstance().FreeItems;//可免费传输总数

                int response = success;
                int currentFreCount = freeConut - response;//剩余免费导出次数

                ProgramValidTools.getInstance().RecordTransFreeCount(currentFreCount);

                if (success > 0 && System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        FreeResultTextBlock = new TextBlock();
                        FreeResultTextBlock.FontSize = 12;
                        FreeResultTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                        // The resource text must contain the XXXX marker, since both pieces around
                        // it are read; the remaining count is placed between them in the count
                        // colour.
                        string[] freeStr = LanguageResManager.GetResourceValue("DM_Transfer_Complete_FreeCount").Split(new string[] { "XXXX" }, StringSplitOptions.None);
                        Run run1 = new Run();
                        run1.Text = freeStr[0];
                        this.FreeResultTextBlock.Inlines.Add(run1);
                        Run run2 = new Run();
                        run2.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                        run2.Text = currentFreCount.ToString();
                        this.FreeResultTextBlock.Inlines.Add(run2);
                        Run run3 = new Run();
                        run3.Text = freeStr[1];
                        this.FreeResultTextBlock.Inlines.Add(run3);
                        // Reads the successCount field, not the argument, so the free-count line
                        // appears only when the last clamped count is below the total.
                        if (successCount < transferCount)
                        {
                            IsShowFreeCount = true;
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Builds the completion message text. Free-count accounting runs first with the unclamped
        /// success count, and then the count is clamped to the range 0 to total. Failures are
        /// FailedCount plus SkipCount from ResultDataManager. If TransferRestartManager has a
        /// stopStep above 0, its failed-data count replaces that sum.
        /// </summary>
        private void CreateNewTransferCompleteTitle(int successCount, int totalCount)
        {
            CreateFreeCountCompletTitle(successCount, totalCount);//消费者版试用
            successCount = successCount > totalCount ? totalCount : successCount;
            successCount = successCount > 0 ? successCount : 0;

            int failedCount = ResultDataManager.getInstence().FailedCount;
            int SkipCount = ResultDataManager.getInstence().SkipCount;
            if (SkipCount > 0)
                failedCount = failedCount + SkipCount;
            if (TransferRestartManager.GetInstance().stopStep > 0)
            {
                failedCount = TransferRestartManager.GetInstance().GetFailedDataCount();
            }

            // A single failed or skipped item is enough to show the contact link.
            IsShowContactUS = failedCount > 0;
            IsAllFailed = (successCount == 0);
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
            string tipsStr = "";
            if (Application.Current != null)
            {
                // ExprotControl._isCreateNewComplete ends true only when nothing failed or was
                // skipped and something succeeded. When nothing succeeded, the contact link is
                // forced on and the find button collapsed.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ExprotControl != null)
                    {
                        ExprotControl._isCreateNewComplete = true;
                        if (IsShowContactUS)
                        {
                            ExprotControl._isCreateNewComplete = false;
                        }
                        if (IsAllFailed)
                        {
                            ExprotControl._isCreateNewComplete = false;
                            IsShowContactUS = true;
                            ExprotControl.btn_Find.Visibility = Visibility.Collapsed;
                        }
                    }
                }));
            }

            // With no successes, the message is a fixed failure tip wrapped at width 584, and the
            // method returns before any success text is built.
            if (successCount > 0)
            {
                tipsStr = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_successed1_1");
            }
            else
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CompleteTextBlock = new TextBlock();
                        this.CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                        this.CompleteTextBlock.FontSize = 12;
                        this.CompleteTextBlock.Width = 584;
                        this.CompleteTextBlock.TextWrapping = TextWrapping.Wrap;
                        this.CompleteTextBlock.TextAlignment = TextAlignment.Center;
                        this.CompleteTextBlock.Text = LanguageResManager.GetResourceValue("Transfer_text_new_failed_Tips");
                    }));
                }
                return;
            }

            // Empty pieces are dropped, so a marker at the start leaves one piece: the count is
            // written first and the text after it. Two pieces put the count, in the highlight
            // colour, between them, padded by one space on each side.
            string[] arrayText = tipsStr.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrayText != null && arrayText.Length > 0)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    this.CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    this.CompleteTextBlock.FontSize = 12;
                    if (arrayText.Length == 1)
                    {
                        Run run1 = new Run();
                        run1.Text = successCount.ToString();
                        this.CompleteTextBlock.Inlines.Add(run1);

                        Run run3 = new Run();
                        run3.Text = arrayText[0];
                        this.CompleteTextBlock.Inlines.Add(run3);
                    }
                    else
                    {
                        Run run1 = new Run();
                        run1.Text = arrayText[0] + " ";
                        this.CompleteTextBlock.Inlines.Add(run1);

                        Run run2 = new Run();
                        run2.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                        run2.Text = successCount.ToString();
                        this.CompleteTextBlock.Inlines.Add(run2);

                        Run run3 = new Run();
                        run3.Text = " " + arrayText[1];
                        this.CompleteTextBlock.Inlines.Add(run3);
                    }
                    // Failures add a separator: a full-width comma for zh and jp, ", " otherwise.
                    // Next comes the singular or plural failed text, in which string.Format fills
                    // {0} with an empty string. That text must contain XXXX, because the failed
                    // label and the count, with two leading spaces, go between its two pieces.
                    if (failedCount > 0)
                    {
                        string getLanguage = LanguageResManager.GetCultureDomainName();
                        Run run1 = new Run();
                        if (getLanguage == "zh" || getLanguage == "jp")
                        {
                            run1.Text = "，";
                        }
                        else
                        {
                            run1.Text = ", ";
                        }
                        this.CompleteTextBlock.Inlines.Add(run1);
                        string getString = string.Format(LanguageResManager.GetResourceValue(failedCount == 1 ? "androidmover_complete_subtitle_failed1_2" : "androidmover_complete_subtitle_failed1_1"), "");//失败
                        string[] arryText = getString.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                        run1 = new Run();
                        run1.Text = arryText[0] + " ";
                        this.CompleteTextBlock.Inlines.Add(run1);

                        run1 = new Run();
                        run1.Text = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_failed");
                        this.CompleteTextBlock.Inlines.Add(run1);

                        Run run12 = new Run();
                        run12.Foreground = LanguageResManager.GetBrushValue("Common_Transfer_Count_FG");
                        run12.Text = "  " + failedCount.ToString();
                        this.CompleteTextBlock.Inlines.Add(run12);

                        Run run4 = new Run();
                        run4.Text = arryText[1];
                        this.CompleteTextBlock.Inlines.Add(run4);
                    }
                    else
                    {
                        // Without failures the sentence simply ends with a period; both language
                        // branches write the same character.
                        Run run1 = new Run();
                        string getLanguage = LanguageResManager.GetCultureDomainName();
                        if (getLanguage == "zh" || getLanguage == "jp")
                        {
                            run1.Text = ".";
                        }
                        else
                        {
                            run1.Text = ".";
                        }
                        this.CompleteTextBlock.Inlines.Add(run1);
                    }
                }));
            }
        }

        /// <summary>
        /// Bound to the button in the folder-creation error; opens the settings window with no
        /// argument, then reloads the recovery configuration.
        /// </summary>
        private void OnOpenSettingCommand()
        {
            ProgramCaches.getInstence().OpenSettingWindow(null);
            RecoverySingle.CreateInstence().InitRecoveryConfig();
        }

        /// <summary>
        /// Runs on the worker thread once the source's export has returned. It fills the bar
        /// through the progress handler, pauses 200 ms, sets the global complete flag and clears
        /// the same-folder state. If the folder was created, a drag export gets the drag row, a
        /// non-iTunes export gets the view-files row, and an iTunes export only clears IsToiTunes.
        /// The animation is stopped in every case.
        /// </summary>
        private void TransferComplete()
        {
            IsTransferComplete = true;
            // 100 maps to the full 360 width; it also starts the slowdown animation if no earlier
            // report did.
            OnTransferProgressEvent(100);
            System.Threading.Thread.Sleep(200);
            ProgramCaches.getInstence().IsTransferComplete = true;
            //重置同文件夹属性
            SingleTransfer insTrans = SingleTransfer.GetInstance();
            insTrans.IsSameTurn = false;
            insTrans.SameTurnPath = "";

            //进度动画
            TransferImgVisual = Visibility.Hidden;
            // Only registered copies swap the progress panel for the completion panel and icon;
            // otherwise the progress panel stays visible.
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                //免费转换取消导出信息
                TransferInfoVisual = Visibility.Collapsed;
                TransferCompleteVisual = Visibility.Visible;
                //完成动画
                TransferCompleteImgVisual = Visibility.Visible;
            }

            //导出完成
            if (isCreateFolderSuccess)
            {
                if (isDragExport)//拖出导出不显示完成界面
                {
                    CreateDragExportView();
                }
                else
                {
                    if (CommoniTunes.getInstence().IsToiTunes == false)
                    {
                        CreateExportViewFiles();
                    }
                    else
                    {
                        CommoniTunes.getInstence().IsToiTunes = false;
                    }
                }
            }
            StopTransferAnimation();

            GC.Collect();
        }

        //停止转换动画
        private void StopTransferAnimation()
        {
            // Asks the control to stop its transfer animation on the UI thread; with no
            // Application or no control, nothing happens.
            if (Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ExprotControl != null)
                {
                    ExprotControl.StopAnimationContorl();
                }
            }));

        }

        private void CreateExportViewFiles()
        {
            // WPF elements must be created and changed on the thread that owns them, so the whole
            // row is built inside Dispatcher.Invoke from the worker.
            if (Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ViewFileTextBlock = new TextBlock();
                this.ViewFileTextBlock.FontSize = 13;
                this.VisibilityViewFile = Visibility.Visible;
                this.CommandViewFile = new RelayCommand(parms =>
                {
                    OnViewFileCommand();
                });

                ResultDataManager insData = ResultDataManager.getInstence();
                // When anything was skipped or failed, the row is three links divided by "|"
                // separators: view files, back, and open the result window.
                if (insData.SkipCount > 0 || insData.FailedCount > 0)
                {
                    FontButtonControl reviewBtn = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    reviewBtn.Margin = new Thickness(0, 0, 0, -3);
                    reviewBtn.Command = new RelayCommand(parms =>
                    {
                        OnViewFileCommand();
                    });
                    this.ViewFileTextBlock.Inlines.Add(reviewBtn);

                    FontButtonControl reviewBtnLine = UITools.CreateReviewBtn("BackViewBtnStyle");
                    reviewBtnLine.ButtonText = "|";
                    reviewBtnLine.Margin = new Thickness(10, 0, 10, -3);
                    this.ViewFileTextBlock.Inlines.Add(reviewBtnLine);

                    FontButtonControl backSafeBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backSafeBtn.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    backSafeBtn.Margin = new Thickness(0, 0, 0, -3);
                    backSafeBtn.Command = new RelayCommand(parms =>
                    {
                        OnBackViewCommand();
                    });
                    this.ViewFileTextBlock.Inlines.Add(backSafeBtn);

                    FontButtonControl reviewBtnLine2 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    reviewBtnLine2.ButtonText = "|";
                    reviewBtnLine2.Margin = new Thickness(10, 0, 10, -3);
                    this.ViewFileTextBlock.Inlines.Add(reviewBtnLine2);

                    FontButtonControl reviewBtn2 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    reviewBtn2.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    reviewBtn2.Margin = new Thickness(0, 0, 0, -3);
                    reviewBtn2.Command = new RelayCommand(parms =>
                    {
                        OnResultWindowCommand();
                    });
                    this.ViewFileTextBlock.Inlines.Add(reviewBtn2);
                }
                else
                {
                    string viewFileText = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                    // A missing resource leaves the new TextBlock empty, even though the row was
                    // already made visible above.
                    if (string.IsNullOrEmpty(viewFileText))
                    {
                        return;
                    }
                    // The text must contain XXXX: the view-files button goes after the first
                    // piece, and the second piece is followed by the back button.
                    string[] arryStr = viewFileText.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                    Run run1 = new Run();
                    run1.Text = arryStr[0];
                    run1.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    this.ViewFileTextBlock.Inlines.Add(run1);

                    FontButtonControl reviewBtn = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    reviewBtn.Margin = new Thickness(0, 0, 0, -3);
                    reviewBtn.Command = new RelayCommand(parms =>
                    {
                        OnViewFileCommand();
                    });
                    this.ViewFileTextBlock.Inlines.Add(reviewBtn);

                    Run run2 = new Run();
                    run2.Text = arryStr[1];
                    run2.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    this.ViewFileTextBlock.Inlines.Add(run2);

                    FontButtonControl backSafeBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backSafeBtn.Margin = new Thickness(0, 0, 0, -3);
                    backSafeBtn.Command = new RelayCommand(parms =>
                    {
                        OnBackViewCommand();
                    });
                    this.ViewFileTextBlock.Inlines.Add(backSafeBtn);
                }
            }));

        }

        private void OnResultWindowCommand()
        {
            ToolsHelperView.OpenResultWindow();
        }

        /// <summary>
        /// 创建拖出导出的完成界面
        /// </summary>
        private void CreateDragExportView()
        {
            // Builds the row for drag exports. It matches CreateExportViewFiles except that no
            // view-files button is added, though CommandViewFile is still set.
            if (Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ViewFileTextBlock = new TextBlock();
                this.ViewFileTextBlock.FontSize = 13;
                this.VisibilityViewFile = Visibility.Visible;
                this.CommandViewFile = new RelayCommand(parms =>
                {
                    OnViewFileCommand();
                });
                ResultDataManager insData = ResultDataManager.getInstence();
                if (insData.SkipCount > 0 || insData.FailedCount > 0)
                {
                    FontButtonControl backSafeBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backSafeBtn.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    backSafeBtn.Margin = new Thickness(0, 0, 0, -3);
                    backSafeBtn.Command = new RelayCommand(parms =>
                    {
                        OnBackViewCommand();
                    });
                    this.ViewFileTextBlock.Inlines.Add(backSafeBtn);

                    FontButtonControl reviewBtnLine2 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    reviewBtnLine2.ButtonText = "|";
                    reviewBtnLine2.Margin = new Thickness(10, 0, 10, -3);
                    this.ViewFileTextBlock.Inlines.Add(reviewBtnLine2);

                    FontButtonControl reviewBtn2 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    reviewBtn2.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    reviewBtn2.Margin = new Thickness(0, 0, 0, -3);
                    reviewBtn2.Command = new RelayCommand(parms =>
                    {
                        OnResultWindowCommand();
                    });
                    this.ViewFileTextBlock.Inlines.Add(reviewBtn2);
                }
                else
                {
                    string viewFileText = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                    if (string.IsNullOrEmpty(viewFileText))
                    {
                        return;
                    }
                    // Only the first piece is used here, followed by the back button.
                    string[] arryStr = viewFileText.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                    Run run1 = new Run();
                    run1.Text = arryStr[0];
                    run1.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    this.ViewFileTextBlock.Inlines.Add(run1);

                    FontButtonControl backSafeBtn = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backSafeBtn.Margin = new Thickness(0, 0, 0, -3);
                    backSafeBtn.Command = new RelayCommand(parms =>
                    {
                        OnBackViewCommand();
                    });
                    this.ViewFileTextBlock.Inlines.Add(backSafeBtn);
                }
            }));
        }

        //设置等待动画状态
        private void SetWaitAnimationStatus(bool isOpen)
        {
            // Opening shows the start message over a full bar and starts the wait animation;
            // closing clears both and stops it. Nothing changes when the control is not set.
            if (Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ExprotControl != null)
                {
                    if (isOpen)
                    {
                        TransferMsg = LanguageResManager.GetResourceValue("Transfer_text_id_1");
                        TransferProgress = _probarWidth;
                        ExprotControl.StartWaitAnimation();
                    }
                    else
                    {
                        TransferMsg = "";
                        TransferProgress = 0;
                        ExprotControl.StopWaitAnimation();
                    }
                }
            }));

        }

        #endregion

        #region 点击命令事件

        /// <summary>
        /// 查看文件命令
        /// </summary>
        private void OnViewFileCommand()
        {
            // Opens Explorer with /select so the export folder is highlighted in its parent. PC
            // and file-manager exports use ExportFolder, iTunes exports use ExportToiTunesFolder,
            // and other command types open nothing. Any exception from starting Explorer is
            // swallowed, so the click then has no effect.
            try
            {
                var insTrans = SingleTransfer.GetInstance();
                if (commandOperation == CommandType.AddToPC)
                {
                    System.Diagnostics.Process.Start("Explorer", string.Format("/select,\"{0}\"", insTrans.ExportFolder));
                }
                else if (commandOperation == CommandType.FileManager)
                {
                    System.Diagnostics.Process.Start("Explorer", string.Format("/select,\"{0}\"", insTrans.ExportFolder));
                }
                else if (commandOperation == CommandType.AddToiTunes)
                {
                    System.Diagnostics.Process.Start("Explorer", string.Format("/select,\"{0}\"", insTrans.ExportToiTunesFolder));
                }
            }
            catch
            {

            }

        }


        /// <summary>
        /// 返回界面命令
        /// </summary>
        public void OnBackViewCommand()
        {
            // Order matters here: the host's close handler runs before CleanCaches drops the
            // source, and the search box is restored afterwards. The language menu stays disabled.
            ShareHelper.GetInstence().CheckIsShare();
            if (CloseExportViewEvent != null)
            {
                CloseExportViewEvent(this);
            }
            CleanCaches();
            var caches = ProgramCaches.getInstence();
            caches.MainWindowVM.SetSearchControlVisibility(true);
            caches.MainWindowVM.LanguageMenuEnabled = false;
        }

        /// <summary>
        /// 清理缓存
        /// </summary>
        public void CleanCaches()
        {
            // 释放对象
            _detailManagerVM = null;
            // With the source cleared, later pause, skip and resume calls and any export start
            // return without touching it.
            IsTransferComplete = false;
            IsLimitWinOcurd = false;
            GC.Collect();
        }

        /// <summary>
        /// 暂停传输
        /// </summary>
        public void PauseCommand()
        {
            // Sets the suspend flag before calling Suspend and then PauseCommand on the source;
            // the file-manager source only gets its flag.
            if (_detailManagerVM != null)
            {
                _detailManagerVM.IsSuspend = true;
                _detailManagerVM.Suspend();
                _detailManagerVM.PauseCommand();
            }
            if (fileManageViewModel != null)
            {
                fileManageViewModel.IsSuspend = true;
            }
        }

        /// <summary>
        /// 跳过传输
        /// </summary>
        public void SkipCommand()
        {
            // Clears suspend and marks both the export data, when present, and the source as
            // skipping before ResetThread and BeginSet run. It then asks the source to skip, while
            // the file-manager source handles skipping through its own SkipCommand.
            if (_detailManagerVM != null)
            {
                _detailManagerVM.IsSuspend = false;
                if (_detailManagerVM.exportDatas != null)
                {
                    _detailManagerVM.exportDatas.IsSkip = true;
                }
                _detailManagerVM.IsSkip = true;
                _detailManagerVM.ResetThread();
                _detailManagerVM.BeginSet();
                _detailManagerVM.SkipCommand();
            }
            if (fileManageViewModel != null)
            {
                fileManageViewModel.SkipCommand();
            }
        }

        /// <summary>
        /// 继续传输
        /// </summary>
        public void StartCommand()
        {
            // Mirrors pause: the flag is cleared before ResetThread and BeginSet, then the source
            // restarts. The file manager only gets the flag and ResetThread.
            if (_detailManagerVM != null)
            {
                _detailManagerVM.IsSuspend = false;
                _detailManagerVM.ResetThread();
                _detailManagerVM.BeginSet();
                _detailManagerVM.ReStartCommand();
            }
            if (fileManageViewModel != null)
            {
                fileManageViewModel.IsSuspend = false;
                fileManageViewModel.ResetThread();
            }
        }

        #endregion

        #region 文件管理器文件导出
        public void StartExportSystemFileToPC()
        {
            // Runs the file manager's blocking ExportToPC on a background thread, which does not
            // keep the process alive. Completion arrives through TransferCompleteEvent, so this
            // body does not call TransferComplete itself. All four handlers are removed after
            // ExportToPC returns.
            if (fileManageViewModel != null)
            {
                new System.Threading.Thread(() =>
                {
                    fileManageViewModel.TransferTitleChangedEvent += new AndroidFileManageViewModel.TransferTitleChangedHandle(FileManageViewModel_TransferTitleChangedEvent);
                    fileManageViewModel.TransferFileNameEvent += new AndroidFileManageViewModel.TransferFileNameHandle(FileManageViewModel_TransferFileNameEvent);
                    fileManageViewModel.TransferProgressEvent += new AndroidFileManageViewModel.TransferProgressHandle(FileManageViewModel_TransferProgressEvent);
                    fileManageViewModel.TransferCompleteEvent += new AndroidFileManageViewModel.TransferCompleteHandle(FileManageViewModel_TransferCompleteEvent);
                    fileManageViewModel.ExportToPC();
                    fileManageViewModel.TransferTitleChangedEvent -= new AndroidFileManageViewModel.TransferTitleChangedHandle(FileManageViewModel_TransferTitleChangedEvent);
                    fileManageViewModel.TransferFileNameEvent -= new AndroidFileManageViewModel.TransferFileNameHandle(FileManageViewModel_TransferFileNameEvent);
                    fileManageViewModel.TransferProgressEvent -= new AndroidFileManageViewModel.TransferProgressHandle(FileManageViewModel_TransferProgressEvent);
                    fileManageViewModel.TransferCompleteEvent -= new AndroidFileManageViewModel.TransferCompleteHandle(FileManageViewModel_TransferCompleteEvent);
                }) { Name = "ExportSystemFileThread", IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Counts arrive as doubles and are truncated by the casts, so 4.9 becomes 4. The count
        /// handler runs before TransferComplete so that the folder flag and successCount are set in
        /// time. ExprotControl._isCreateNewComplete is then set to true last, on this worker
        /// thread.
        /// </summary>
        void FileManageViewModel_TransferCompleteEvent(double successCount, double totalCount)
        {
            OnTransferCountEvent((int)successCount, (int)totalCount);
            TransferComplete();
            ExprotControl._isCreateNewComplete = true;
        }

        void FileManageViewModel_TransferProgressEvent(double progress)
        {
            // Forwards the file manager's percentage to the same bar mapping used by category
            // exports.
            OnTransferProgressEvent(progress);
        }

        void FileManageViewModel_TransferFileNameEvent(string fileName)
        {
            CurrTranferFile = fileName;

        }

        void FileManageViewModel_TransferTitleChangedEvent(string title)
        {
            TransferMsg = title;

        }
        #endregion
    }
}
