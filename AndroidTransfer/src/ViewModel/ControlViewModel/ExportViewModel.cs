/*
 * Drives one export run, from a detail manager's data to the PC or to iTunes, on a worker thread
 * and turns the manager's events into bindable progress, message and completion state. A
 * constructor sets ProgramCaches.TransferType from the manager's concrete type and menu category.
 * StartExportFiles or StartToiTunesFiles then starts a thread that disables parts of the main
 * window, subscribes to the manager's transfer events and blocks in ExportToPC or AddToiTunes.
 * When that call returns, it unsubscribes and runs TransferComplete, which fills the bar and
 * builds the result TextBlocks through the dispatcher. The button methods change the same manager
 * while it runs, and OnBackViewCommand raises CloseExportViewEvent and then drops the manager.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.iTunesUtiliti;
using AndroidTransfer.Utilities.TransferReStart;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ToolsHelper.ResultData;
using ToolsHelper.RegisterInfo;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    /// <summary>
    /// 数据导出视图逻辑实现类
    /// </summary>
    public class ExportViewModel : ViewModelBase
    {
        #region 私用变量定义

        //结果进度计算比例
        private double _probarWidth = 360.0;

        //平均单个数据项的长度
        private double _averageWidth = 0.0;

        //缓存长度
        private double _cacheWidth = 0.0;

        //导出命令类型
        public CommandType commandOperation = CommandType.AddToPC;

        //传输提示控件
        public TransferExportControl ExprotControl = null;

        //转换进度信息
        private string _transferMsg = "";

        //是否设置了传输速度
        private bool _isSetSpeed = false;

        //当前传输文件
        private string _currTranferFile = "";

        //是否从资源窗口拖动过来导出的
        public bool isDragExport = false;

        //传输进度
        private double _transferProgress;

        //传输进度信息视图
        private Visibility _transferInfoVisual;

        //传输完成提示
        private Visibility _transferCompleteVisual = Visibility.Collapsed;

        //传输进度提示
        private Visibility _transferImgVisual;

        //传输完成闪动提示
        private Visibility _transferCompleteImgVisual = Visibility.Hidden;

        //完成提示信息
        private TextBlock _completeTextBlock;

        //查看文件信息
        private TextBlock _viewFileTextBlock;

        //是否同时打开了双限
        private bool _isLimitWinOcurd;

        //传输任务是否完成
        private bool _isTransferComplete;

        //查看文件命令
        private ICommand commandViewFile;

        //返回传输命令
        private ICommand commandTransferMore;

        //数据项详细管理者
        private DetailManagerBase _detailManagerVM;

        //数据项详细对象列表
        public List<DetailManagerBase> _detailVMList;

        //查看文件的可见性
        private Visibility visibilityViewFile = Visibility.Collapsed;

        /// <summary>
        /// Assigned only in CreateNewTransferCompleteTitle, where it becomes true when the failed
        /// plus skipped count is above zero.
        /// </summary>
        private bool isShowContactUS = true;

        #endregion

        #region 视图属性定义

        public string TransferMsg
        {
            get { return _transferMsg; }
            set
            {
                _transferMsg = value;
                this.OnPropertyChanged("TransferMsg");
            }
        }

        public string CurrTranferFile
        {
            get { return _currTranferFile; }
            set
            {
                _currTranferFile = value;
                this.OnPropertyChanged("CurrTranferFile");
            }
        }

        /// <summary>
        /// Measured in bar units, not as a fraction: 0 is empty and _probarWidth (360) is full.
        /// Each progress handler clamps to that top value and ignores updates once it is reached.
        /// </summary>
        public double TransferProgress
        {
            get { return _transferProgress; }
            set
            {
                _transferProgress = value;
                this.OnPropertyChanged("TransferProgress");
            }
        }

        public Visibility TransferInfoVisual
        {
            get { return _transferInfoVisual; }
            set 
            { 
                _transferInfoVisual = value;
                this.OnPropertyChanged("TransferInfoVisual"); 
            }
        }

        public Visibility TransferCompleteVisual
        {
            get { return _transferCompleteVisual; }
            set
            {
                _transferCompleteVisual = value;
                this.OnPropertyChanged("TransferCompleteVisual");
            }
        }

        public Visibility TransferImgVisual
        {
            get { return _transferImgVisual; }
            set
            {
                _transferImgVisual = value;
                this.OnPropertyChanged("TransferImgVisual");
            }
        }

        public Visibility TransferCompleteImgVisual
        {
            get { return _transferCompleteImgVisual; }
            set
            {
                _transferCompleteImgVisual = value;
                this.OnPropertyChanged("TransferCompleteImgVisual");
            }
        }

        public TextBlock CompleteTextBlock
        {
            get { return _completeTextBlock; }
            set
            {
                _completeTextBlock = value;
                this.OnPropertyChanged("CompleteTextBlock");
            }
        }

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
        /// Plain auto-style setter with no change notification, so bindings are not refreshed when
        /// it changes. CleanCaches resets it to false.
        /// </summary>
        public bool IsLimitWinOcurd
        {
            get { return _isLimitWinOcurd; }
            set { _isLimitWinOcurd = value; }
        }

        /// <summary>
        /// Set to true at the start of TransferComplete and back to false in CleanCaches. It raises
        /// no PropertyChanged, so it is read by code rather than bound.
        /// </summary>
        public bool IsTransferComplete
        {
            get { return _isTransferComplete; }
            set { _isTransferComplete = value; }
        }

        //查看文件件的可见性
        public Visibility VisibilityViewFile
        {
            get { return visibilityViewFile; }
            set
            {
                visibilityViewFile = value;
                OnPropertyChanged("VisibilityViewFile");
            }
        }

        //查看导出的文件信息 
        public ICommand CommandViewFile
        {
            get { return commandViewFile; }
            set
            {
                commandViewFile = value;
                OnPropertyChanged("CommandViewFile");
            }
        }

        //返回传输页面
        public ICommand CommandTransferMore
        {
            get { return commandTransferMore; }
            set
            {
                commandTransferMore = value;
                OnPropertyChanged("CommandTransferMore");
            }
        }

        public bool IsShowContactUS
        {
            get { return isShowContactUS; }
            set
            {
                isShowContactUS = value;
                OnPropertyChanged("IsShowContactUS");
            }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public ExportViewModel()
        {
            // Starts in the "in progress" layout: info shown, completion hidden, bar empty.
            TransferCompleteVisual = Visibility.Collapsed;
            TransferInfoVisual = Visibility.Visible;
            TransferProgress = 0;
            // _detailManagerVM is still null in this constructor, so CheckExportTypes always takes
            // its outer else branch here and sets TransferType to 1.
            CheckExportTypes();
            // Called before any transfer starts, so the skip, failed and success counts read at
            // completion come from this run.
            ResultDataManager.getInstence().ReleaseResultData();
            // The "transfer more" command takes the same path as the back link built in the
            // completion text.
            CommandTransferMore = new RelayCommand((p) =>
            {
                OnBackViewCommand();
            });
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="detailManagerVM">数据项详细管理者</param>
        public ExportViewModel(DetailManagerBase detailManagerVM)
        {
            // The manager has to be stored before CheckExportTypes runs, because that method picks
            // the transfer type from it. With the two lines swapped, every run would get type 1.
            _detailManagerVM = detailManagerVM;
            TransferCompleteVisual = Visibility.Collapsed;
            TransferInfoVisual = Visibility.Visible;
            TransferProgress = 0;
            CheckExportTypes();
            ResultDataManager.getInstence().ReleaseResultData();
            CommandTransferMore = new RelayCommand((p) =>
            {
                OnBackViewCommand();
            });
        }
        #endregion

        #region 导出视图接口逻辑实现

        /// <summary>
        /// 开始启动传输文件
        /// </summary>
        public void StartExportFiles()
        {
            // Only the PC path goes through here. The iTunes path is started directly with
            // StartToiTunesFiles.
            ExportSingleItemContent();
        }

        /// <summary>
        /// Sets the shared ProgramCaches.TransferType. Music-like media categories and the ring
        /// tone, playlist and voice memo managers give 2, photo managers give 3, video-like
        /// categories give 4, and anything else, including no manager, gives 1. For example, a
        /// MediaViewModel whose menu item is Movies gives 4.
        /// </summary>
        private void CheckExportTypes()
        {
            var pcache = ProgramCaches.getInstence();
            if (_detailManagerVM != null)
            {
                if (_detailManagerVM is MediaViewModel)
                {
                    var tempVM = _detailManagerVM as MediaViewModel;
                    // A MediaViewModel with no menu item cannot be sorted by category, so it falls
                    // back to 1.
                    if (tempVM.menuItemModel == null)
                    {
                        pcache.TransferType = 1;
                    }
                    else
                    {
                        // The category tests are checked in order. A category in neither list, for
                        // example Photos under a MediaViewModel, reaches the final else and gives
                        // 1.
                        if (tempVM.menuItemModel.ItemCategory == MenuItemCategory.Music ||
                            tempVM.menuItemModel.ItemCategory == MenuItemCategory.RingTones ||
                            tempVM.menuItemModel.ItemCategory == MenuItemCategory.AudioBooks ||
                            tempVM.menuItemModel.ItemCategory == MenuItemCategory.Playlists ||
                            tempVM.menuItemModel.ItemCategory == MenuItemCategory.VoiceMemos)
                        {
                            pcache.TransferType = 2;
                        }
                        else if (tempVM.menuItemModel.ItemCategory == MenuItemCategory.Videos ||
                                 tempVM.menuItemModel.ItemCategory == MenuItemCategory.MusicVideos ||
                                 tempVM.menuItemModel.ItemCategory == MenuItemCategory.Movies ||
                                 tempVM.menuItemModel.ItemCategory == MenuItemCategory.HomeVideo ||
                                 tempVM.menuItemModel.ItemCategory == MenuItemCategory.TVShows ||
                                 tempVM.menuItemModel.ItemCategory == MenuItemCategory.PhotoVideo ||
                                 tempVM.menuItemModel.ItemCategory == MenuItemCategory.PhotoTimeLapse ||
                                 tempVM.menuItemModel.ItemCategory == MenuItemCategory.SlowMovie)
                        {
                            pcache.TransferType = 4;
                        }
                        else
                        {
                            pcache.TransferType = 1;
                        }
                    }
                }
                else if (_detailManagerVM is RingTonesViewModel ||
                    _detailManagerVM is PlaylistViewModel || _detailManagerVM is VoiceMemosViewModel)
                {
                    // These managers give 2 whatever their menu category is.
                    pcache.TransferType = 2;
                }
                else if (_detailManagerVM is PhotosViewModel)
                {
                    var tempVM = _detailManagerVM as PhotosViewModel;
                    // Within the photo manager, only the three video-like photo categories give 4.
                    // Plain photo categories give 3.
                    if (tempVM.menuItemModel .ItemCategory == MenuItemCategory.PhotoVideo ||
                            tempVM.menuItemModel.ItemCategory == MenuItemCategory.PhotoTimeLapse || 
                            tempVM.menuItemModel.ItemCategory == MenuItemCategory.SlowMovie)
                    {
                        pcache.TransferType = 4;
                    }
                    else
                    {
                        pcache.TransferType = 3;
                    }
                }
                else if (_detailManagerVM is PhotoAlbumViewModel)
                {
                    // Albums always give 3 and never check for video categories.
                    pcache.TransferType = 3;
                }
                else
                {
                    // Any other manager type, including ApplicationViewModel, gives 1.
                    pcache.TransferType = 1;
                }
            }
            else
            {
                pcache.TransferType = 1;
            }
        }
        #endregion
        
        #region 传输实现

        /// <summary>
        /// 传输单项内容
        /// </summary>
        private void ExportSingleItemContent()
        {
            // With no manager, nothing starts, no thread is created, and TransferComplete never
            // runs, so the view stays in its initial in-progress layout.
            if (_detailManagerVM != null)
            {
                // The whole export runs on this new thread. ExportToPC blocks it until the manager
                // is done, and the event handlers below are called while it runs.
                Thread thread = new Thread(() =>
                {
                    var pcache = ProgramCaches.getInstence();
                    // Page buttons, skin menu, search box and language menu are turned off for the
                    // whole run. OnBackViewCommand turns search back on.
                    pcache.MainWindowVM.IsPageBtnEnable = false;
                    pcache.MainWindowVM.IsSkinMenuEnabled = false;
                    pcache.MainWindowVM.SetSearchControlVisibility(false);
                    pcache.MainWindowVM.LanguageMenuEnabled = false;
                    // Resets the bar when the same instance is started again. _isSetSpeed is not
                    // reset in this class, so the slow-down animation fires at most once per
                    // instance.
                    TransferProgress = 0;
                    _detailManagerVM.TransferFileInfoEvent += OnTransferFileInfoEvent;
                    _detailManagerVM.TransferMessageEvent += OnTransferMessageEvent;
                    // Application exports report their progress per package through the
                    // three-argument event. Every other manager uses the single-fraction event.
                    // Only one of the two handlers is attached.
                    if (_detailManagerVM is ApplicationViewModel)
                    {
                        _detailManagerVM.TransferAppProgressEvent += OnAppTransferProgressEvent;
                    }
                    else
                    {
                        _detailManagerVM.TransferProgressEvent += OnTransferProgressEvent;
                    }
                    _detailManagerVM.TransferCountEvent += OnTransferCountEvent;
                    // Blocks here until the manager finishes or is told to stop. Pause, skip and
                    // start come in on other threads through the button methods below.
                    _detailManagerVM.ExportToPC(false);
                    // The field is read again because CleanCaches may have set it to null during
                    // the export. In that case this unsubscribe block is skipped and
                    // TransferComplete still runs.
                    if (_detailManagerVM != null)
                    {
                        _detailManagerVM.TransferCountEvent -= OnTransferCountEvent;
                        _detailManagerVM.TransferFileInfoEvent -= OnTransferFileInfoEvent;
                        _detailManagerVM.TransferMessageEvent -= OnTransferMessageEvent;
                        _detailManagerVM.TransferProgressEvent -= OnTransferProgressEvent;
                        _detailManagerVM.TransferAppProgressEvent -= OnAppTransferProgressEvent;
                    }
                    // Runs on this worker thread, whatever the outcome. It fills the bar, sleeps,
                    // and posts the result UI through the dispatcher.
                    TransferComplete();
                });
                // The PC and iTunes paths give their threads the same name.
                thread.Name = "ExportThread";
                thread.Start();
            }
        }

        /// <summary>
        /// 传输单项内容
        /// </summary>
        public void StartToiTunesFiles()
        {
            // Returns at once if there is no manager, so the flag and the window controls below
            // are left unchanged.
            if (_detailManagerVM == null) return;
            Thread thread = new Thread(() =>
            {
                // Set before the transfer starts. TransferComplete clears it only on its non-drag
                // branch, and only when isCreateFolderSuccess is true.
                CommoniTunes.getInstence().IsToiTunes = true;
                var pcache = ProgramCaches.getInstence();
                pcache.MainWindowVM.IsSkinMenuEnabled = false;
                pcache.MainWindowVM.IsPageBtnEnable = false;
                pcache.MainWindowVM.LanguageMenuEnabled = false;
                pcache.MainWindowVM.SetSearchControlVisibility(false);
                TransferProgress = 0;
                _detailManagerVM.TransferFileInfoEvent += OnTransferFileInfoEvent;
                _detailManagerVM.TransferMessageEvent += OnTransferMessageEvent;
                _detailManagerVM.TransferProgressEvent += OnTransferProgressEvent;
                _detailManagerVM.TransferCountEvent += OnTransferCountEvent;
                // Uses only the single-fraction progress event, even for application managers,
                // unlike the PC export path.
                _detailManagerVM.AddToiTunes(false);
                // Reads the field again for the same reason as the PC path: CleanCaches may have
                // set it to null.
                if (_detailManagerVM != null)
                {
                    _detailManagerVM.TransferCountEvent -= OnTransferCountEvent;
                    _detailManagerVM.TransferFileInfoEvent -= OnTransferFileInfoEvent;
                    _detailManagerVM.TransferMessageEvent -= OnTransferMessageEvent;
                    _detailManagerVM.TransferProgressEvent -= OnTransferProgressEvent;
                }
                TransferComplete();
            });
            thread.Name = "ExportThread";
            thread.Start();
        }

        /// <summary>
        /// 本次导出的数据文件目录信息
        /// </summary>
        /// <param name="fileInfo">目录信息</param>
        private void OnTransferFileInfoEvent(string fileInfo)
        {
            CurrTranferFile = fileInfo;
        }

        /// <summary>
        /// 翻译导出的静态文字消息
        /// </summary>
        /// <param name="message">静态文字</param>
        private void OnTransferMessageEvent(string message)
        {
            TransferMsg = message;
        }

        /// <summary>
        /// 单条数据传输进度情况
        /// </summary>
        /// <param name="progress">导出进度值</param>
        private void OnTransferProgressEvent(double progress)
        {
            // Converts a 0–1 fraction into bar units and rounds to three decimals. For example,
            // progress 0.5 gives 180.0, and progress 1.2 gives 432, which the branch below clamps
            // to 360.
            double tempValue = Math.Round(_probarWidth * progress, 3);
            // Once the bar is full, later reports, including the forced call from
            // TransferComplete, change nothing and skip the speed check below.
            if (TransferProgress == _probarWidth) return;
            if (tempValue >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = tempValue;
            }
            // One-shot: the first report above 0.8 (288 units) starts the slow-down animation, and
            // _isSetSpeed stops it from being started again.
            if (progress > 0.8 && !_isSetSpeed)
            {
                _isSetSpeed = true;
                SpeedReductionAnimation();
            }
        }

        /// <summary>
        /// APP数据传输进度情况
        /// </summary>
        /// <param name="progress">导出进度值</param>
        private void OnAppTransferProgressEvent(double progress, int currentPro, int totalPro)
        {
            // Splits the bar into totalPro equal slots, where currentPro counts from 1. For
            // example, totalPro 4 gives 90 units per slot.
            double AverageWidth = _probarWidth / totalPro;
            // The fraction of the bar used by packages already finished. With currentPro 3 and
            // totalPro 4 it is 2/4 = 0.5, which is 180 units.
            double CacheWidth = ((double)(currentPro - 1)) / ((double)totalPro);
            // Adds the current package's share to the finished ones. With progress 0.5 that is 45
            // + 180 = 225 units.
            double tempValue = Math.Round(AverageWidth * progress, 3) + _probarWidth * CacheWidth;
            if (TransferProgress == _probarWidth) return;
            if (tempValue >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = tempValue;
            }
            // Tests the per-package fraction, not the overall one, so the slow-down can start
            // while an early package is above 80% even though the bar is far from full.
            if (progress > 0.8 && !_isSetSpeed)
            {
                _isSetSpeed = true;
                SpeedReductionAnimation();
            }
        }

        /// <summary>
        /// 所有数据项传输进度情况
        /// </summary>
        /// <param name="progressAll">导出进度值</param>
        private void OnTransferAllProgressEvent(double progressAll)
        {
            // Scales the overall fraction by the per-item width. The full check below uses the
            // previous TransferProgress, and the offset is added only after it.
            double tempValue = Math.Round(_averageWidth * progressAll, 3);
            if (TransferProgress == _probarWidth) return;
            // Adds the width already used before this item. For example, _averageWidth 120,
            // _cacheWidth 240 and progressAll 0.5 give 60 + 240 = 300 units.
            tempValue = _cacheWidth + tempValue;
            if (tempValue >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = tempValue;
            }
        }

        /// <summary>
        /// 进度减速动画
        /// </summary>
        private void SpeedReductionAnimation()
        {
            // Application.Current is null once the application has shut down. The animation is
            // then skipped rather than dispatched.
            if (Application.Current != null)
            {
                // Dispatcher.Invoke is synchronous, so the calling transfer thread waits until the
                // UI thread has run the animation call.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (ExprotControl != null)
                    {
                        ExprotControl.SpeedReductionAnimation();
                    }
                }));
            }
        }

        /// <summary>
        /// 单条数据文件导出成功的数量
        /// </summary>
        /// <param name="success">成功条数</param>
        /// <param name="transferCount">总条数</param>
        private void OnTransferCountEvent(int success, int transferCount)
        {
            // Sets the shared flag that TransferComplete reads to decide whether to build the
            // "view files" text. Only the (-1, -1) report clears it.
            isCreateFolderSuccess = true;
            // The pair (-1, -1) is the manager's signal that the target folder could not be
            // created. The handler shows an error with a link that opens settings and skips all
            // counting.
            if (success == -1 && transferCount == -1)
            {
                isCreateFolderSuccess = false;
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.FontSize = 14;
                    Run run1 = new Run();
                    run1.Text = LanguageResManager.GetResourceValue("CreateFileError_1") + " ";
                    CompleteTextBlock.Inlines.Add(run1);
                    var CompleteLink = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    CompleteLink.Margin = new Thickness(0, 0, 0, -3);
                    CompleteLink.ButtonText = LanguageResManager.GetResourceValue("CreateFileError_1_1");
                    CompleteLink.Command = new RelayCommand((parms) =>
                    {
                        OnOpenSettingCommand();
                    });
                    CompleteTextBlock.Inlines.Add(CompleteLink);
                }));
                return;
            }
            // Clamps the success count to 0..transferCount. For example, (-3, 10) becomes 0, (12,
            // 10) becomes 10, and any success with total 0 becomes 0.
            if (success < 0) success = 0;
            if (success > transferCount) success = transferCount;
            if (transferCount == 0) success = 0;
            // Stored in the shared result data before the free-item check, so any later reader
            // sees the clamped value.
            ResultDataManager.getInstence().SuccessCount = success;
            // Unregistered copies use up free items: with 20 free and 5 successes, 15 is recorded.
            // No lower bound is applied to leftItems here.
            if (!SoftwareInfo.IsRegister)
            {
                int freeItem = ProgramValidTools.getInstance().FreeItems;
                int sonsItem = success;
                int leftItems = freeItem - sonsItem;
                ProgramValidTools.getInstance().RecordTransFreeCount(leftItems);
            }
            string tempValue = "";
            // 0 and 1 both take the singular resource. Only more than one success takes the
            // plural.
            if (success > 1)
            {
                tempValue = LanguageResManager.GetResourceValue("Transfer_text_complete_tips");
            }
            else
            {
                tempValue = LanguageResManager.GetResourceValue("Transfer_text_complete_tip");
            }
            // The resource text carries an "XXXX" marker where the count goes. Empty pieces are
            // dropped, so a marker at either end leaves one piece.
            string[] arrayText = tempValue.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            // With an empty resource string, Split returns no pieces and no completion text is
            // built.
            if (arrayText == null || arrayText.Length == 0) return;
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                CompleteTextBlock = new TextBlock();
                CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                CompleteTextBlock.FontSize = 13;
                // One piece means the marker sat at one end of the template, so the "success /
                // total" text, for example "3 / 5", goes first. Two pieces put it between them.
                // Any pieces after the second are not shown.
                if (arrayText.Length == 1)
                {
                    Run rund1 = new Run();
                    rund1.Text = success + " / " + transferCount;
                    CompleteTextBlock.Inlines.Add(rund1);
                    Run rund2 = new Run();
                    rund2.Text = arrayText[0];
                    CompleteTextBlock.Inlines.Add(rund2);
                }
                else
                {
                    Run rund1 = new Run();
                    rund1.Text = arrayText[0];
                    CompleteTextBlock.Inlines.Add(rund1);
                    Run rund2 = new Run();
                    rund2.Text = success + " / " + transferCount;
                    CompleteTextBlock.Inlines.Add(rund2);
                    Run rund3 = new Run();
                    rund3.Text = arrayText[1];
                    CompleteTextBlock.Inlines.Add(rund3);
                }
            }));
        }

        /// <summary>
        /// 单条数据文件导出成功的数量
        /// </summary>
        /// <param name="success">成功条数</param>
        /// <param name="transferCount">总条数</param>
        private void OnTransferiCloudCountEvent(int success, int transferCount)
        {
            // Same clamping and text layout as OnTransferCountEvent. This variant does not record
            // SuccessCount or free items, and on the folder error it also makes the "view file"
            // command available.
            isCreateFolderSuccess = true;
            if (success == -1 && transferCount == -1)
            {
                isCreateFolderSuccess = false;
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.FontSize = 14;
                    Run run1 = new Run();
                    run1.Text = LanguageResManager.GetResourceValue("CreateFileError_1") + " ";
                    CompleteTextBlock.Inlines.Add(run1);
                    var CompleteLink = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    CompleteLink.Margin = new Thickness(0, 0, 0, -3);
                    CompleteLink.ButtonText = LanguageResManager.GetResourceValue("CreateFileError_1_1");
                    CompleteLink.Command = new RelayCommand((parms) =>
                    {
                        OnOpenSettingCommand();
                    });
                    CompleteTextBlock.Inlines.Add(CompleteLink);
                    // Only this variant shows the view-file control on a folder-creation failure.
                    // It runs on the UI thread inside the same dispatcher call.
                    VisibilityViewFile = Visibility.Visible;
                    //查看导出的文件信息 
                    CommandViewFile = new RelayCommand((parms) =>
                    {
                        OnViewFileCommand();
                    });
                }));
                return;
            }
            // Clamps the success count to 0..transferCount, with the same rules and examples as in
            // OnTransferCountEvent.
            if (success < 0) success = 0;
            if (success > transferCount) success = transferCount;
            if (transferCount == 0) success = 0;
            string tempValue = "";
            if (success > 1)
            {
                tempValue = LanguageResManager.GetResourceValue("Transfer_text_complete_tips");
            }
            else
            {
                tempValue = LanguageResManager.GetResourceValue("Transfer_text_complete_tip");
            }
            string[] arrayText = tempValue.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrayText == null || arrayText.Length == 0) return;
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                CompleteTextBlock = new TextBlock();
                CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                CompleteTextBlock.FontSize = 13;
                if (arrayText.Length == 1)
                {
                    Run rund1 = new Run();
                    rund1.Text = success + " / " + transferCount;
                    CompleteTextBlock.Inlines.Add(rund1);
                    Run rund2 = new Run();
                    rund2.Text = arrayText[0];
                    CompleteTextBlock.Inlines.Add(rund2);
                }
                else
                {
                    Run rund1 = new Run();
                    rund1.Text = arrayText[0];
                    CompleteTextBlock.Inlines.Add(rund1);
                    Run rund2 = new Run();
                    rund2.Text = success + " / " + transferCount;
                    CompleteTextBlock.Inlines.Add(rund2);
                    Run rund3 = new Run();
                    rund3.Text = arrayText[1];
                    CompleteTextBlock.Inlines.Add(rund3);
                }
            }));
        }

        /// <summary>
        /// 打开设置
        /// </summary>
        private void OnOpenSettingCommand()
        {
            // Opens the settings window and then reloads the recovery configuration, so any change
            // made there is read in again after the call returns.
            ProgramCaches.getInstence().OpenSettingWindow(null);
            RecoverySingle.CreateInstence().InitRecoveryConfig();
        }
        #endregion

        #region 导出完成方法

        /// <summary>
        /// 数据项导出完成动作
        /// </summary>
        private void TransferComplete()
        {
            // Runs on the export thread after the manager's call has returned.
            IsTransferComplete = true;
            // Forces the bar to 360 when a progress report was short of full. If the bar never
            // passed 0.8, this call also starts the slow-down animation.
            OnTransferProgressEvent(1);
            // Holds the full bar for 200 ms before the completion layout replaces the progress
            // layout.
            Thread.Sleep(200);
            TransferCompleteVisual = Visibility.Visible;
            TransferInfoVisual = Visibility.Collapsed;
            TransferCompleteImgVisual = Visibility.Visible;
            TransferImgVisual = Visibility.Hidden;
            // Clears the shared "same turn" state so the next transfer does not reuse this run's
            // path.
            SingleTransfer singleObj = SingleTransfer.GetInstance();
            singleObj.IsSameTurn = false;
            singleObj.SameTurnPath = "";
            // When OnTransferCountEvent saw (-1, -1), the folder error text stays, no view-file
            // text is built, and the IsToiTunes flag is not cleared.
            if (isCreateFolderSuccess)
            {
                // Exports dragged from the resource window get a variant without the "view file"
                // link. The other variant opens Explorer on the export folder.
                if (isDragExport)
                {
                    CreateDragExportView();
                }
                else
                {
                    CreateExportViewFiles();
                    CommoniTunes.getInstence().IsToiTunes = false;
                }
            }
            // Stops the transfer animation after the completion text is built, on the success path
            // and on the folder-error path.
            StopTransferAnimation();
            GC.Collect();
        }

        /// <summary>
        /// 停止播放图片动画
        /// </summary>
        private void StopTransferAnimation()
        {
            // Like the other dispatcher helpers, it skips the work once the application has shut
            // down and waits on the UI thread otherwise.
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (ExprotControl != null)
                {
                    ExprotControl.StopAnimationContorl();
                }
            }));
        }

        /// <summary>
        /// 完成后显示查看信息文案
        /// </summary>
        private void CreateExportViewFiles()
        {
            // Builds ViewFileTextBlock on the UI thread, because the inline controls it holds have
            // to be created there.
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                VisibilityViewFile = Visibility.Visible;
                CommandViewFile = new RelayCommand((p) =>
                {
                    OnViewFileCommand();
                });
                var resultInfo = ResultDataManager.getInstence();
                // When anything was skipped or failed, it shows a row of links: view file | back |
                // reason, where the reason link opens the result window. Otherwise it shows a
                // sentence with the view-file link set into it.
                if (resultInfo.SkipCount > 0 || resultInfo.FailedCount > 0)
                {
                    var viewFileLink = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    viewFileLink.Margin = new Thickness(0, 0, 0, -3);
                    viewFileLink.Command = new RelayCommand((parms) =>
                    {
                        OnViewFileCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(viewFileLink);

                    // Separators are created as styled buttons with "|" as their text, not as
                    // plain runs, so they line up with the link buttons around them.
                    var sperLabel = UITools.CreateReviewBtn("BackViewBtnStyle");
                    sperLabel.ButtonText = "|";
                    sperLabel.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(sperLabel);

                    var backViewLink = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backViewLink.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    backViewLink.Margin = new Thickness(0, 0, 0, -3);
                    backViewLink.Command = new RelayCommand((parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backViewLink);

                    var sperLabel1 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    sperLabel1.ButtonText = "|";
                    sperLabel1.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(sperLabel1);

                    var ReasonLink = UITools.CreateReviewBtn("BackViewBtnStyle");
                    ReasonLink.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    ReasonLink.Margin = new Thickness(0, 0, 0, -3);
                    ReasonLink.Command = new RelayCommand((parms) =>
                    {
                        OnResultWindowCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(ReasonLink);
                }
                else
                {
                    // A missing or empty resource leaves ViewFileTextBlock empty, but
                    // VisibilityViewFile and CommandViewFile are already set above.
                    string resultApple = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                    if (string.IsNullOrEmpty(resultApple)) return;
                    // None keeps empty pieces, so a marker at either end still gives two entries.
                    // arrayString[1] needs the template to contain the marker at least once.
                    string[] arrayString = resultApple.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                    Run run1 = new Run();
                    run1.Text = arrayString[0];
                    run1.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(run1);
                    var viewFileLink = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    viewFileLink.Margin = new Thickness(0, 0, 0, -3);
                    viewFileLink.Command = new RelayCommand((parms) =>
                    {
                        OnViewFileCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(viewFileLink);
                    Run run2 = new Run();
                    // The text after the marker follows the view-file link, which sits where the
                    // marker was.
                    run2.Text = arrayString[1];
                    run2.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(run2);

                    // This back link gets no ButtonText here, so its content comes from its style
                    // alone.
                    var backViewLink = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backViewLink.Margin = new Thickness(0, 0, 0, -3);
                    backViewLink.Command = new RelayCommand((parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backViewLink);
                }
            }));
        }

        /// <summary>
        /// 打开结果窗口
        /// </summary>
        private void OnResultWindowCommand()
        {
            // Opens the window listing skipped and failed items. It is reached from the "reason"
            // links.
            ToolsHelperView.OpenResultWindow();
        }

        /// <summary>
        /// 这是从资源浏览窗口传输的,传输完成显示的文字消息
        /// </summary>
        private void CreateDragExportView()
        {
            // The drag variant has no view-file link and never sets VisibilityViewFile or
            // CommandViewFile. The only ways out are back and, when items were skipped or failed,
            // the result window.
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                var resultInfo = ResultDataManager.getInstence();
                // Same skip or failed test as CreateExportViewFiles, with the same counts from the
                // shared result data.
                if (resultInfo.SkipCount > 0 || resultInfo.FailedCount > 0)
                {
                    var backViewLink = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backViewLink.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    backViewLink.Margin = new Thickness(0, 0, 0, -3);
                    backViewLink.Command = new RelayCommand((parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backViewLink);

                    var sperLabel1 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    sperLabel1.ButtonText = "|";
                    sperLabel1.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(sperLabel1);

                    var ReasonLink = UITools.CreateReviewBtn("BackViewBtnStyle");
                    ReasonLink.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    ReasonLink.Margin = new Thickness(0, 0, 0, -3);
                    ReasonLink.Command = new RelayCommand((parms) =>
                    {
                        OnResultWindowCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(ReasonLink);
                }
                else
                {
                    string resultApple = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                    if (string.IsNullOrEmpty(resultApple)) return;
                    // Only the first piece is shown here, so the template's text after the marker
                    // is left out of the drag variant.
                    string[] arrayString = resultApple.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                    Run run1 = new Run();
                    run1.Text = arrayString[0];
                    run1.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(run1);

                    var backViewLink = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backViewLink.Margin = new Thickness(0, 0, 0, -3);
                    backViewLink.Command = new RelayCommand((parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backViewLink);
                }
            }));
        }

        #endregion

        #region 动画方法

        /// <summary>
        /// 表示等待的动画效果
        /// </summary>
        /// <param name="isOpen"></param>
        private void SetWaitAnimationStatus(bool isOpen)
        {
            // Does nothing after shutdown or while no ExprotControl is set, so TransferMsg and the
            // bar are then left as they were.
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (ExprotControl != null)
                {
                    // Opening shows the waiting message with a full bar. Closing clears the
                    // message and empties the bar.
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

        #region 处理传输后文件

        /// <summary>
        /// 创建带连接的传输结果窗口
        /// </summary>
        /// <param name="successCount">成功条数</param>
        /// <param name="totalCount">总条数</param>
        private void CreateNewTransferCompleteTitle(int successCount, int totalCount)
        {
            // Clamps the success count to 0..totalCount. For example, 7 of 5 becomes 5, and -2
            // becomes 0.
            successCount = successCount > totalCount ? totalCount : successCount;
            successCount = successCount > 0 ? successCount : 0;
            // The failed figure shown counts skipped items as well. For example, 2 failed and 3
            // skipped give 5.
            int failedCount = ResultDataManager.getInstence().FailedCount;
            int skipCount = ResultDataManager.getInstence().SkipCount;
            if (skipCount > 0) failedCount += skipCount; 
            // After a restarted transfer, the restart manager's own failed count replaces the
            // figure above completely.
            if (TransferRestartManager.GetInstance().stopStep > 0)
            {
                failedCount = TransferRestartManager.GetInstance().GetFailedDataCount();
            }
            // The contact link is shown exactly when the failed figure is above zero.
            IsShowContactUS = failedCount > 0;
            isCreateFolderSuccess = true;
            string tempValue = "";
            // More than one success takes the plural resource. 0 and 1 take the singular one.
            if (successCount > 1)
            {
                tempValue = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_successed1_1");
            }
            else
            {
                tempValue = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_successed1_2");
            }
            // Same marker handling as the count handlers, but only the bare success count is
            // placed, with no "/ total".
            string[] arrayText = tempValue.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrayText == null || arrayText.Length == 0) return;
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                ViewFileTextBlock.FontSize = 12;
                // One piece puts the count first. Two pieces put it between them.
                if (arrayText.Length == 1)
                {
                    Run run1 = new Run();
                    run1.Text = successCount.ToString();
                    ViewFileTextBlock.Inlines.Add(run1);
                    Run run2 = new Run();
                    run2.Text = arrayText[0];
                    ViewFileTextBlock.Inlines.Add(run2);
                }
                else
                {
                    Run run1 = new Run();
                    run1.Text = arrayText[0];
                    ViewFileTextBlock.Inlines.Add(run1);
                    Run run2 = new Run();
                    run2.Text = successCount.ToString();
                    ViewFileTextBlock.Inlines.Add(run2);
                    Run run3 = new Run();
                    run3.Text = arrayText[1];
                    ViewFileTextBlock.Inlines.Add(run3);
                }
                // With failures, it appends a separator, then the failure template with the count
                // filled in, then a fixed "failed" run where the marker was. Without failures, it
                // ends with a full stop.
                if (failedCount > 0)
                {
                    string culture = LanguageResManager.GetCultureDomainName();
                    Run run = new Run();
                    // Chinese and Japanese use a full-width comma with no space. Other cultures
                    // use ", ".
                    if ("zh" == culture || "jp" == culture)
                    {
                        run.Text = "，";
                    }
                    else
                    {
                        run.Text = ", ";
                    }
                    ViewFileTextBlock.Inlines.Add(run);
                    // {0} is replaced with failedCount before the split, so the count stays in the
                    // text and "XXXX" marks where the "failed" run goes. strList[1] needs the
                    // marker in the template. Exactly 1 picks the singular resource.
                    var strList = string.Format(LanguageResManager.GetResourceValue(failedCount == 1 ? "androidmover_complete_subtitle_failed1_2" : "androidmover_complete_subtitle_failed1_1"), failedCount).Split(new string[] { "XXXX" }, StringSplitOptions.None);
                    run = new Run();
                    run.Text = strList[0];
                    ViewFileTextBlock.Inlines.Add(run);
                    run = new Run();
                    run.Text = LanguageResManager.GetResourceValue("androidmover_complete_subtitle_failed");
                    ViewFileTextBlock.Inlines.Add(run);
                    Run run2 = new Run();
                    run2.Text = strList[1];
                    ViewFileTextBlock.Inlines.Add(run2);
                }
                else
                {
                    // Both culture branches give the same "." ending.
                    Run end = new Run();
                    string culture = LanguageResManager.GetCultureDomainName();
                    if ("zh" == culture || "jp" == culture)
                    {
                        end.Text = ".";
                    }
                    else
                    {
                        end.Text = ".";
                    }
                    ViewFileTextBlock.Inlines.Add(end);
                }
            }));
        }

        /// <summary>
        /// 查看文件
        /// </summary>
        private void OnViewFileCommand()
        {
            // Any error from starting Explorer is caught and dropped, so the command does nothing
            // visible.
            try
            {
                SingleTransfer singleObj = SingleTransfer.GetInstance();
                // The folder depends on commandOperation: AddToPC selects the PC export folder and
                // AddToiTunes selects the iTunes one. Other command types open nothing.
                if (commandOperation == CommandType.AddToPC)
                {
                    // "/select,<path>" opens Explorer in the folder that holds the path, with the
                    // path selected.
                    Process.Start("Explorer", string.Format("/select,{0}", singleObj.ExportFolder));
                }
                else if (commandOperation == CommandType.AddToiTunes)
                {
                    Process.Start("Explorer", string.Format("/select,{0}", singleObj.ExportToiTunesFolder));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 返回传输主页面命令
        /// </summary>
        public void OnBackViewCommand()
        {
            // The close event is raised before the caches are cleared, so subscribers still see
            // this instance with its manager set.
            if (CloseExportViewEvent != null)
            {
                CloseExportViewEvent.Invoke(this);
            }
            // Once the manager is dropped, Pause, Skip and Start do nothing, and a running export
            // thread skips its unsubscribe step.
            CleanCaches();
            var cache = ProgramCaches.getInstence();
            cache.MainWindowVM.SetSearchControlVisibility(true);
            cache.MainWindowVM.LanguageMenuEnabled = false;
        }

        /// <summary>
        /// 释放缓存
        /// </summary>
        public void CleanCaches()
        {
            // Only the reference is dropped here. The manager's own state and any running transfer
            // are left as they are.
            _detailManagerVM = null;
            IsTransferComplete = false;
            IsLimitWinOcurd = false;
            System.GC.Collect();
        }
        #endregion
        #region 按钮操作

        /// <summary>
        /// 暂停传输事件
        /// </summary>
        public void PauseCommand()
        {
            // Sets the flag first and then calls Suspend, so the manager already sees IsSuspend as
            // true inside Suspend.
            if (_detailManagerVM != null)
            {
                _detailManagerVM.IsSuspend = true;
                _detailManagerVM.Suspend();
            }
        }

        /// <summary>
        /// 跳过传输事件
        /// </summary>
        public void SkipCommand()
        {
            if (_detailManagerVM != null)
            {
                // Clears the suspended state and resets the thread before IsSkip and BeginSet, so
                // skipping also resumes a paused transfer.
                _detailManagerVM.IsSuspend = false;
                _detailManagerVM.ResetThread();
                _detailManagerVM.IsSkip = true;
                _detailManagerVM.BeginSet();
                // The skip flag is also copied to exportDatas when it exists, so both the manager
                // and its export data see the skip.
                if (_detailManagerVM.exportDatas != null)
                {
                    _detailManagerVM.exportDatas.IsSkip = true;
                }
            }
        }

        /// <summary>
        /// 启动传输事件
        /// </summary>
        public void StartCommand()
        {
            // Resumes a paused transfer: it clears the suspend flag, resets the thread and calls
            // BeginSet, without setting IsSkip.
            if (_detailManagerVM != null)
            {
                _detailManagerVM.IsSuspend = false;
                _detailManagerVM.ResetThread();
                _detailManagerVM.BeginSet();
            }
        }
        #endregion

        #region 事件定义

        /// <summary>
        /// 关闭导出视图事件
        /// </summary>
        /// <param name="exportVM"></param>
        public delegate void CloseExportViewHandler(ExportViewModel exportVM);

        /// <summary>
        /// 关闭导出视图事件
        /// </summary>
        public event CloseExportViewHandler CloseExportViewEvent;
        #endregion
    }
}
