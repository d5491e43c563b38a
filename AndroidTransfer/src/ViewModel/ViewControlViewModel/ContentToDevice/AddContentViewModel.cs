/*
 * Drives the flow that adds files from the PC to the connected device. ChooseNeedToTransferFiles
 * scans ChooseFiles on a background thread: GetFilesList reads each file's size and duration
 * through MediaTypeDll, CheckImportFileType maps its extension to a ContentEnum, and ClassifyFile
 * with AddToContentItems files the row under one AddContentItemsModel per category on the UI
 * thread. While _isDetailsPage is set, row checkbox changes adjust their category's count, total
 * size and three-state check. InitMethod then gathers the checked paths, hands them to an
 * ImportViewModel shown in an AllExportingControl, and its completion event swaps in an
 * ExportCompletedControl. PauseCommand, SkipCommand and StartCommand forward to that
 * ImportViewModel and drive autoReset.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using AndroidTransfer.Utilities;
using System.Windows.Input;
using SyncLibrary;
using System.Windows;
using AndroidTransfer.View.CustomControl;
using System.Threading;
using System.Windows.Controls;

using ToolsHelper.MediaInfo;
using StreamKind = ToolsHelper.MediaInfo.StreamKind;
using ToolsHelper.Tool;
using System.IO;
using AndroidTransfer.View.ViewControl.AllToiTunesPC;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
#endregion

namespace AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice
{
    public class AddContentViewModel : ViewModelBase
    {
        /// <summary>
        /// Gate for CheckSuspendThread: an AutoResetEvent releases one waiting thread per Set and
        /// then closes again, and a Set with nobody waiting stays signalled, so the next WaitOne
        /// returns at once.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// 是否添加全部数据完成
        /// </summary>
        public bool isAddAllDataComplete = false;
        public IPod _ipod;
        /// <summary>
        /// The hosting control; while it is null, InitMethod and the completion handler still build
        /// their next views but cannot show them.
        /// </summary>
        public AddContentControl AddContentControl;
        /// <summary>
        /// Both colors start from the same resource; InitMethod switches ProcessForeGround and the
        /// import completion switches CompleteForeGround.
        /// </summary>
        private string _processForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
        private string _completeForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");

        /// <summary>
        /// Paths to import, first from the constructor, then replaced by InitMethod with only the
        /// paths still checked.
        /// </summary>
        public string[] ChooseFiles;

        private ImportViewModel transferVM;
        /// <summary>
        /// Reused buffer of checked paths, rebuilt on each InitMethod call.
        /// </summary>
        private List<string> CanTransferFile;
        public bool _isTransfering;
        private bool _isSkip = false;
        private bool _isSuspend = false;
        private bool _isLimitWinOcurd = false;
        private AddContentItemsModel _addContentItem;
        private string _fileCountText;
        private Visibility _isShowControl;
        private UserControl _loadingControl;
        private ICommand _chooseFileCancleCommand;
        private ObservableCollection<AddContentItemsModel> _addContentItems;
        /// <summary>
        /// 是否真正启动导出
        /// </summary>
        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }

        /// <summary>
        /// 是否暂停导出
        /// </summary>
        public bool IsSuspend
        {
            get { return _isSuspend; }
            set { _isSuspend = value; }
        }

        /// <summary>
        /// Releases one thread blocked in CheckSuspendThread, or leaves the event signalled for the
        /// next caller.
        /// </summary>
        public void ResetThread()
        {
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }

        /// <summary>
        /// Blocks the calling thread while IsSuspend is true until ResetThread is called; with
        /// IsSuspend false it returns at once, and calling it on the UI thread would freeze the UI.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend)
            {
                if (autoReset != null)
                {
                    autoReset.WaitOne();
                }
            }
        }

        /// <summary>
        /// 是否免费版文件数量已经超出限制。
        /// </summary>
        public bool IsLimitWinOcurd
        {
            get { return _isLimitWinOcurd; }
            set { _isLimitWinOcurd = value; }
        }

        /// <summary>
        /// 处理中字体颜色
        /// </summary>
        public string ProcessForeGround
        {
            get { return _processForeGround; }
            set
            {
                _processForeGround = value;
                OnPropertyChanged("ProcessForeGround");
            }
        }

        /// <summary>
        /// 完成字体颜色 （只有第3步颜色会改变）
        /// </summary>
        public string CompleteForeGround
        {
            get { return _completeForeGround; }
            set
            {
                _completeForeGround = value;
                OnPropertyChanged("CompleteForeGround");
            }
        }

        /// <summary>
        /// 选择文件的列表
        /// </summary>
        public ObservableCollection<AddContentItemsModel> AddContentItems
        {
            get
            {
                return _addContentItems;
            }
            set
            {
                _addContentItems = value;
                OnPropertyChanged("AddContentItems");
            }
        }

        /// <summary>
        /// 是否显示文件选择界面
        /// </summary>
        public Visibility IsShowChooseFileControl
        {
            get { return _isShowChooseFileControl; }
            set
            {
                _isShowChooseFileControl = value;
                OnPropertyChanged("IsShowChooseFileControl");
            }
        }
        /// <summary>
        /// 选择菜单title描述(一般文本）
        /// </summary>
        public string SelectMenuTitleDescript
        {
            get
            {
                return _selectMenuTitleDescript;
            }
            set
            {
                _selectMenuTitleDescript = value;
                OnPropertyChanged("SelectMenuTitleDescript");
            }
        }

        public ObservableCollection<AddContentItemsFileModel> FileList
        {
            get
            {
                return _FileList;
            }
            set
            {
                _FileList = value;
                OnPropertyChanged("FileList");
            }
        }
        /// <summary>
        /// 选择文件取消命令
        /// </summary>
        public ICommand ChooseFileCancleCommand
        {
            // Each read builds a new RelayCommand that runs OnChooseFileCancleCommand.
            get { return new RelayCommand(p => OnChooseFileCancleCommand()); }
            set { _chooseFileCancleCommand = value; OnPropertyChanged("ChooseFileCancleCommand"); }
        }

        /// <summary>
        /// 加载控件
        /// </summary>
        public UserControl LoadingCtr
        {
            get { return _loadingControl; }
            set
            {
                _loadingControl = value;
                OnPropertyChanged("LoadingCtr");
            }
        }

        private Visibility _isLoadingCotrolVisibility = Visibility.Collapsed;
        /// <summary>
        /// 是否显示加载等待控件
        /// </summary>
        public Visibility IsLoadingCotrolVisibility
        {
            get { return _isLoadingCotrolVisibility; }
            set
            {
                _isLoadingCotrolVisibility = value;
                OnPropertyChanged("IsLoadingCotrolVisibility");
            }
        }

        /// <summary>
        /// 是否显示文件界面
        /// </summary>
        public Visibility IsShowControl
        {
            get { return _isShowControl; }
            set
            {
                _isShowControl = value;
                OnPropertyChanged("IsShowControl");
            }
        }

        /// <summary>
        /// 页面总文件数
        /// </summary>
        public string FileCountText
        {
            get
            {
                return _fileCountText;
            }
            set
            {
                _fileCountText = value;
                OnPropertyChanged("FileCountText");
            }
        }

        /// <summary>
        /// 当前分类项
        /// </summary>
        public AddContentItemsModel AddContentItem
        {
            get
            {
                return _addContentItem;
            }
            set
            {
                _addContentItem = value;
                OnPropertyChanged("AddContentItem");
            }
        }

        /// <summary>
        /// 读取文件信息并加入分类列表
        /// </summary>
        /// <param name="filePath"></param>
        private void GetFilesList(string filePath)
        {
            // Builds one row for a path and passes it to ClassifyFile. The file is skipped when it
            // does not exist, when reading Duration throws, or when no extension is found even
            // from the media format.
            MediaTypeDll converter = new MediaTypeDll();
            AddContentItemsFileModel fm = null;

            string title = Tools.TryGetFileNameWithoutExtension(filePath);
            string extension = Tools.TryGetExtension(filePath);
            if (System.IO.File.Exists(filePath))
            {
                converter.Open(filePath);
            }
            else
            {
                return;
            }
            if (string.IsNullOrEmpty(extension))
            {
                // A path without an extension falls back to the container format reported by the
                // media reader, lowercased and trimmed.
                string _extension = converter.Get(StreamKind.General, 0, "Format");
                if (!string.IsNullOrEmpty(_extension))
                {
                    extension = _extension.ToLower().Trim();
                }
            }

            string duration = "";
            try
            {
                duration = converter.Get(StreamKind.General, 0, "Duration");
            }
            catch
            {
                return;
            }

            if (!string.IsNullOrEmpty(extension) && System.IO.File.Exists(filePath))
            {
                FileInfo fi = new FileInfo(filePath);
                fm = new AddContentItemsFileModel();
                fm.FileName = title;
                // Assigning FileSize here also computes the row's size text and unit.
                fm.FileSize = fi.Length;
                fm.FilePath = filePath;
                // Dots are removed and letters raised, so .mp3 shows as MP3.
                fm.Type = extension.Replace(".", "").ToUpper();
                try
                {
                    // An empty or non-numeric duration makes the conversion throw and Time falls
                    // back to 0; Time is set here, before ClassifyFile assigns FileClassify, which
                    // is the order SetTimeText needs.
                    fm.Time = (long)Convert.ToUInt64(duration);
                }
                catch (Exception)
                {
                    fm.Time = 0;
                }
            }
            if (converter != null)
            {
                converter.Close();
            }

            if (fm != null)
            {
                ClassifyFile(fm, extension);

            }

        }

        private Visibility _isShowChooseFileControl = Visibility.Collapsed;
        private ObservableCollection<AddContentItemsFileModel> _FileList = new ObservableCollection<AddContentItemsFileModel>();
        private string _selectMenuTitleDescript;
        /// <summary>
        /// Set by the scan thread after every chosen file has been processed.
        /// </summary>
        public bool IsSelectFiles = false;

        /// <summary>
        /// While false, row checkbox changes are not counted into their categories.
        /// </summary>
        public bool _isDetailsPage = false;

        /// <summary>
        /// Keeps a category's ItemsCount, ItemTotalFileSize and IsChecked in step with its rows,
        /// where IsChecked null means partly selected. In a category of three checked rows the
        /// count is 3; unchecking one gives 2 and null, and checking it again gives 3, which equals
        /// the list count, so SetIsChecked(true) is called.
        /// </summary>
        private void AddContentFileModel_IsCheckedChangedEvent(AddContentItemsFileModel model)
        {
            if (_isDetailsPage)
            {
                if (AddContentItems != null && AddContentItems.Count > 0)
                {
                    for (int k = 0; k < AddContentItems.Count; k++)
                    {
                        // A category matches only by type name and by already holding the row, so
                        // a row that AddToContentItems unchecks before adding it leaves the counts
                        // untouched.
                        if (AddContentItems[k].FilesType.ToString() == model.FileClassify && AddContentItems[k].ItemsFileList.Contains(model))
                        {
                            if (!model.IsChecked)
                            {
                                AddContentItems[k].IsChecked = null;
                                AddContentItems[k].ItemsCount--;
                                AddContentItems[k].ItemTotalFileSize -= model.FileSize;
                                // When the last checked row is cleared the category becomes fully
                                // unchecked.
                                if (AddContentItems[k].ItemsCount == 0)
                                {
                                    AddContentItems[k].SetIsChecked(false);
                                }
                            }
                            else
                            {
                                AddContentItems[k].ItemsCount++;
                                if (AddContentItems[k].ItemsCount == AddContentItems[k].ItemsFileList.Count)
                                {
                                    AddContentItems[k].SetIsChecked(true);
                                }
                                else
                                {
                                    AddContentItems[k].IsChecked = null;
                                }
                                AddContentItems[k].ItemTotalFileSize += model.FileSize;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only stores the paths and device; nothing is read until ChooseNeedToTransferFiles runs.
        /// </summary>
        public AddContentViewModel(string[] chooseFiles, IPod ipod)
        {
            _ipod = ipod;
            this.ChooseFiles = chooseFiles;
        }

        /// <summary>
        /// Starts the import step: marks the transfer as running, narrows ChooseFiles to checked
        /// rows across all categories, and shows an AllExportingControl bound to a new
        /// ImportViewModel, passing isSwitch through to CreateNextContentControlToView.
        /// </summary>
        public void InitMethod(bool isSwitch)
        {
            _isTransfering = true;

            if (CanTransferFile == null)
            {
                CanTransferFile = new List<string>();
            }
            else
            {
                CanTransferFile.Clear();
            }

            if (AddContentItems != null && AddContentItems.Count > 0)
            {
                foreach (AddContentItemsModel itemModel in AddContentItems)
                {
                    for (int index = 0; index < itemModel.ItemsFileList.Count; index++)
                    {
                        if (itemModel.ItemsFileList[index].IsChecked)
                        {
                            CanTransferFile.Add(itemModel.ItemsFileList[index].FilePath);
                        }
                    }
                }
            }

            // From here ChooseFiles holds only checked paths, in category order and then row
            // order.
            ChooseFiles = CanTransferFile.ToArray();

            ProcessForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
            //设置图片的数添加到 "图片库"
            SyncLibrary.Parsers.Photo.PhotoOperateInfo.getInstence().IsAddToDefAlbum = true;

            // For an unregistered copy, more files than FreeItems sets IsExceedLimit on the shared
            // ProgramValidTools instance; ChooseFiles itself goes on unchanged.
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                ProgramValidTools programValidTool = ProgramValidTools.getInstance();
                // 判断一下传送过来的文件个数是否超过限制
                if (ChooseFiles.Count() > programValidTool.FreeItems)
                    // 返回预导文件个数
                {
                    programValidTool.IsExceedLimit = true;
                    string[] firstChooseFiles = ChooseFiles.ToList().GetRange(0, programValidTool.FreeItems).ToArray();
                }

            }


            transferVM = new ImportViewModel(ChooseFiles, MenuItemCategory.None, _ipod, null);
            // The handler unsubscribes itself when it runs, so each ImportViewModel reports
            // completion here once.
            transferVM.ImportCompletedEvent += new ImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            var allExportingControl = new AndroidTransfer.View.ViewControl.AllToiTunesPC.AllExportingControl();
            allExportingControl.DataContext = transferVM;
            if (null != AddContentControl)
            {
                AddContentControl.CreateNextContentControlToView(allExportingControl, isSwitch);
            }
        }

        /// <summary>
        /// 选择相关视图数据
        /// </summary>
        public void ChooseNeedToTransferFiles()
        {

            // The loading control is created on the first call and reused afterwards.
            if (LoadingCtr == null)
            {
                this.LoadingCtr = new LoadingControl();
                //创建视图
            }

            // Scanning runs on a new thread so file reads do not block the UI; Next stays hidden
            // until every file is classified, and IsSelectFiles is set last.
            Thread t = new Thread(new ThreadStart(delegate
            {
                IsShowChooseFileControl = Visibility.Visible;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (AddContentControl != null)
                            AddContentControl.BtnRightNext.Visibility = System.Windows.Visibility.Collapsed;
                    }));
                }


                // Requires _ipod and its DeviceInfo to be non-null; the resource is a format
                // string that takes the device name.
                this.SelectMenuTitleDescript = String.Format(LanguageResManager.GetResourceValue("AddContentTips"), _ipod.DeviceInfo.DeviceName);

                ////读取文件大小类型，得到新的List
                if (this.ChooseFiles != null && ChooseFiles.Count() > 0)
                {
                    // Paths are read one at a time; ClassifyFile waits on the synchronous
                    // Dispatcher.Invoke, so rows appear in the order the files were chosen.
                    for (int i = 0; i < ChooseFiles.Count(); i++)
                    {
                        GetFilesList(ChooseFiles[i]);
                    }
                }

                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (AddContentControl != null)
                            AddContentControl.BtnRightNext.Visibility = System.Windows.Visibility.Visible;
                    }));
                }

                IsLoadingCotrolVisibility = Visibility.Collapsed;
                IsSelectFiles = true;
            }));
            t.Start();

        }

        /// <summary>
        /// 计算文件类型和大小
        /// </summary>
        /// <param name="addContentFileModel"></param>
        /// <param name="extension"></param>
        private void ClassifyFile(AddContentItemsFileModel addContentFileModel, string extension)
        {
            if (AddContentItems == null)
            {
                // The category list is created on the first classified file.
                AddContentItems = new ObservableCollection<AddContentItemsModel>();
            }

            ContentEnum type = CheckImportFileType(extension);

            //判断分类列表是否存在
            AddContentItemsModel addContentItemsModel = new AddContentItemsModel();
            // One AddContentItemsModel exists per ContentEnum; the model built above is added only
            // when no category of that type exists yet, and because Invoke waits, the next file's
            // lookup already sees it.
            if (AddContentItems.FirstOrDefault(p => p.FilesType == (ContentEnum)type) == null)
            {
                addContentItemsModel.FilesType = (ContentEnum)type;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        AddContentItems.Add(addContentItemsModel);
                    }));
                }

            }

            // The row is hooked before it is added, so later checkbox changes reach
            // AddContentFileModel_IsCheckedChangedEvent.
            addContentFileModel.IsCheckedChangedEvent += AddContentFileModel_IsCheckedChangedEvent;
            // When Application.Current is null none of this UI-thread work runs, so the row never
            // joins a category.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // FileClassify is assigned on the UI thread, which triggers SetTimeText with
                    // the Time set earlier.
                    addContentFileModel.FileClassify = type.ToString();
                    //追加到分类列表
                    AddToContentItems(addContentFileModel, (ContentEnum)type);
                }));
            }


        }

        /// <summary>
        /// AddContent的列表.
        /// </summary>
        /// <param name="addContentFileModel"></param>
        /// <param name="type"></param>
        private void AddToContentItems(AddContentItemsFileModel addContentFileModel, ContentEnum type)
        {
            // Appends the row to its category's list. A fully checked category adds the row to its
            // count and total size and sets its name and image keys from the type; a fully
            // unchecked one forces the row unchecked; a partly checked one (IsChecked null) takes
            // the row without touching count or total.
            for (int i = 0; i < AddContentItems.Count; i++)
            {
                if (AddContentItems[i].FilesType == type)
                {
                    if (AddContentItems[i].IsChecked != null)
                    {
                        if (AddContentItems[i].IsChecked == false)
                        {
                            addContentFileModel.IsChecked = false;
                        }
                        else
                        {
                            AddContentItems[i].ItemNameKey = "AddContenType_" + type;
                            AddContentItems[i].ItemTotalFileSize += addContentFileModel.FileSize;
                            AddContentItems[i].ItemsImageKey = "AddContenImage_" + type;
                            AddContentItems[i].ItemsCount++;
                        }

                    }

                    AddContentItems[i].ItemsFileList.Add(addContentFileModel);
                }
            }
        }

        /// <summary>
        /// 选择文件状态下的取消命令
        /// </summary>
        private void OnChooseFileCancleCommand()
        {
            // Turning _isDetailsPage off stops checkbox changes from altering category counts.
            _isDetailsPage = false;
        }
        /// <summary>
        /// Maps an extension to a category, ignoring case and dots; any unlisted extension, and an
        /// empty one, counts as Music. For example .JPG becomes jpg and maps to Photo, while flac
        /// maps to Music.
        /// </summary>
        private ContentEnum CheckImportFileType(string extension)
        {
            ContentEnum type = ContentEnum.Music;
            string ext = "";
            if (!string.IsNullOrEmpty(extension))
            {
                ext = extension.ToLower();
                ext = ext.Replace(".", "");
                switch (ext)
                {
                    case "pdf" :
                    case "epub" :
                        type = ContentEnum.Book;
                        break;
                    case "png":
                    case "jpg":
                    case "gif":
                    case "jpeg":
                    case "bmp":
                    case "tiff":
                        type = ContentEnum.Photo;
                        break;
                    case "ipa":
                    case "pxl":
                        type = ContentEnum.Application;
                        break;
                    case "mp4":
                    case "m4v":
                    case "mov":
                        type = ContentEnum.Video;
                        break;
                    case "m4a":
                        type = ContentEnum.VoiceMemo;
                        break;
                    case "m4r":
                        type = ContentEnum.RingTone;
                        break;
                    default:
                        type = ContentEnum.Music;
                        break;
                }

            }
            return type;
        }

        //导入完成
        private void transferVM_ImportCompletedEvent(int SuccessCount, int TotalCount)
        {
            // Runs on whichever thread raises the event: after unsubscribing it waits one second
            // there, then on the UI thread builds and shows the completion view with the success
            // and total counts.
            if (this.transferVM != null)
            {
                transferVM.ImportCompletedEvent -= transferVM_ImportCompletedEvent;
            }
            Thread.Sleep(1000);
            // Without a running Application the completion view is never shown and
            // isAddAllDataComplete stays false.
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //导出完成
                isAddAllDataComplete = true;
                this.CompleteForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                var exportCompletedVM = new ExportCompletedViewModel(SuccessCount, TotalCount, _ipod);
                var exportCompletedControl = new AndroidTransfer.View.ViewControl.AllToiTunesPC.ExportCompletedControl();
                exportCompletedControl.DataContext = exportCompletedVM;
                if (AddContentControl != null)
                    AddContentControl.CreateNextContentControlToView(exportCompletedControl, true);
            }));
        }
        /// <summary>
        /// 清除第二次的缓存
        /// </summary>
        public void CleanCaches()
        {
            // Resets per-transfer state so the flow can run again: drops the ImportViewModel and
            // hosting control, clears both flags and forces a garbage collection, while the
            // category list and ChooseFiles stay as they are.
            this.transferVM = null;
            this.AddContentControl = null;
            this.isAddAllDataComplete = false;
            this.IsLimitWinOcurd = false;
            //释放内存
            GC.Collect();
        }

        #region 操控导出

        /// <summary>
        /// 暂停传送
        /// </summary>
        public void PauseCommand()
        {
            // IsSuspend is set here; StartCommand and SkipCommand clear it and call ResetThread to
            // release a thread waiting in CheckSuspendThread.
            this.IsSuspend = true;
            if (this.transferVM != null)
            {
                this.transferVM.PauseCommand();
            }

        }
        /// <summary>
        /// 跳过当前传送
        /// </summary>
        public void SkipCommand()
        {
            // Skipping also ends any pause: IsSuspend is cleared and the gate released before the
            // ImportViewModel is told to skip.
            this.IsSkip = true;
            this.IsSuspend = false;

            this.ResetThread();
            if (this.transferVM != null)
            {
                this.transferVM.SkipCommand();
            }
        }

        /// <summary>
        /// 开始传送
        /// </summary>
        public void StartCommand()
        {
            // IsSuspend is cleared before ResetThread, so a released thread does not block again
            // at its next CheckSuspendThread check.
            this.IsSuspend = false;
            this.ResetThread();
            if (this.transferVM != null)
            {
                this.transferVM.StartCommand();
            }
        }

        #endregion
    }
}
