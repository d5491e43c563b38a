/*
 * Collects the file paths passed in and groups them by content category, lets the user check or
 * uncheck files, then hands the checked files to an AndroidImportViewModel and shows its progress
 * view and, at the end, a completion view. The constructor only stores the paths and device.
 * ChooseNeedToTransferFiles scans the paths on a worker thread, and each file goes from
 * GetFilesList to ClassifyFile to AddToContentItems, with collection changes run on the UI
 * dispatcher. Checkbox changes come back through AddContentFileModel_IsCheckedChangedEvent, which
 * recounts the selection. InitMethod then builds one import batch per category, and Pause, Skip
 * and Start are passed on to the transfer while also driving the shared AutoResetEvent.
 */
using System;
using ToolsHelper.MediaInfo;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using AndroidTransfer.ViewModel.ControlViewModel;
using System.IO;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
using System.Windows.Input;
using AndroidTransfer.Utilities;
using AndroidTransfer.Model;
using CommonModelLibrary.Model;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.View.ViewControl;
using AndroidTransfer.View.ViewControl.AllToiTunesPC;
using AndroidTransfer.View.ViewControl.AndroidControl.OneStepOperate;
using SyncLibrary.Converter.MediaInfo;
using AndroidTransfer.View.CustomControl;
using ToolsHelper;

namespace AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate
{
    public class AddAndroidContentViewModel : ViewModelBase
    {
        /// <summary>
        /// Set true on the UI thread by the completion callback; CleanCaches sets it back to false.
        /// </summary>
        public bool isAddAllDataComplete;

        /// <summary>
        /// Starts with the ExplainStrFontColor resource; InitMethod switches it to
        /// RoutineStrFontColor when the transfer begins.
        /// </summary>
        string _processForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");

        public string ProcessForeGround
        {
            get { return _processForeGround; }
            set { _processForeGround = value; OnPropertyChanged("ProcessForeGround"); }
        }
        /// <summary>
        /// Starts with the same resource as ProcessForeGround and is switched to
        /// RoutineStrFontColor by the completion callback.
        /// </summary>
        string _completeForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");

        public string CompleteForeGround
        {
            get { return _completeForeGround; }
            set { _completeForeGround = value; OnPropertyChanged("CompleteForeGround"); }
        }

        /// <summary>
        /// Starts unsignaled. CheckSuspendThread waits on it while IsSuspend is set, and
        /// ResetThread signals it. An AutoResetEvent releases one waiter and then resets itself. A
        /// signal sent while nobody waits stays set, so the next WaitOne returns at once.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        public ARDeviceInfo _currentDevice;
        /// <summary>
        /// 外部control 调用
        /// </summary>
        public AddAndroidContentControl AddContentControl;

        /// <summary>
        /// Paths given to the constructor; ChooseNeedToTransferFiles reads them in order.
        /// </summary>
        public String[] ChooseFiles;
        /// <summary>
        /// 最终执行传输
        /// </summary>
        AndroidImportViewModel transferVM;
        /// <summary>
        /// 实际可以传输的文件项
        /// </summary>
        List<string> CanTransferFile;
        /// <summary>
        /// Set true by InitMethod when the import batches are built.
        /// </summary>
        public bool _isTransfering;
        bool _isSkip = false;

        /// <summary>
        /// Set true by SkipCommand; StartCommand does not clear it.
        /// </summary>
        public bool IsSkip
        {
            get { return _isSkip; }
            set { _isSkip = value; }
        }

        bool _isSuspend = false;

        public bool IsSuspend
        {
            get { return _isSuspend; }
            set { _isSuspend = value; }
        }

        /// <summary>
        /// Signals the event so that one thread blocked in CheckSuspendThread can go on.
        /// StartCommand and SkipCommand call this after clearing IsSuspend.
        /// </summary>
        public void ResetThread()
        {
            if (autoReset != null)
            {
                autoReset.Set();
            }

        }

        /// <summary>
        /// Meant for worker loops. While IsSuspend is true, the calling thread blocks until
        /// ResetThread signals. Calling it on the UI thread would freeze the window until then.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend && autoReset != null)
            {
                autoReset.WaitOne();
            }
        }

        /// <summary>
        /// Only cleared here, by CleanCaches.
        /// </summary>
        bool _isLimitWinOcurd = false;

        public bool IsLimitWinOcurd
        {
            get { return _isLimitWinOcurd; }
            set { _isLimitWinOcurd = value; }
        }

        private Visibility _isShowChooseFileControl = Visibility.Collapsed;
        /// <summary>
        /// Holds one AddContentItemsModel per ContentEnum, created lazily by ClassifyFile when the
        /// first file of that type arrives.
        /// </summary>
        private ObservableCollection<AddContentItemsModel> _addContentItems;

        public ObservableCollection<AddContentItemsModel> AddContentItems
        {
            get { return _addContentItems; }
            set { _addContentItems = value; base.OnPropertyChanged("AddContentItems"); }
        }

        int _selectedContentItemsCount = 0;

        /// <summary>
        /// The setter also rebuilds SelectedContentItemsCountText, using the plural resource only
        /// above 1, so both 0 and 1 use "DM_Selected_item". Every "+=" on this property reformats
        /// the text. Only the text raises a change notification.
        /// </summary>
        public int SelectedContentItemsCount
        {
            get { return _selectedContentItemsCount; }
            set
            {
                _selectedContentItemsCount = value;
                SelectedContentItemsCountText = string.Format(LanguageResManager.GetResourceValue(_selectedContentItemsCount > 1 ? "DM_Selected_items" : "DM_Selected_item"), _selectedContentItemsCount);
            }
        }

        private string _selectedContentItemsCountText = "";

        public string SelectedContentItemsCountText
        {
            get { return _selectedContentItemsCountText; }
            set { _selectedContentItemsCountText = value; base.OnPropertyChanged("SelectedContentItemsCountText"); }
        }

        private string _selectedFileItemsCountText = "";

        /// <summary>
        /// Only updated on the details page, from the checked files of AddContentItem.
        /// </summary>
        public string SelectedFileItemsCountText
        {
            get { return _selectedFileItemsCountText; }
            set { _selectedFileItemsCountText = value; base.OnPropertyChanged("SelectedFileItemsCountText"); }
        }

        public Visibility IsShowChooseFileControl
        {
            get { return _isShowChooseFileControl; }
            set { _isShowChooseFileControl = value; base.OnPropertyChanged("IsShowChooseFileControl"); }
        }

        private string _selectMenuTitleDescript;

        public string SelectMenuTitleDescript
        {
            get { return _selectMenuTitleDescript; }
            set { _selectMenuTitleDescript = value; base.OnPropertyChanged("SelectMenuTitleDescript"); }
        }


        private ObservableCollection<AddContentItemsFileModel> _FileList = new ObservableCollection<AddContentItemsFileModel>();

        public ObservableCollection<AddContentItemsFileModel> FileList
        {
            get { return _FileList; }
            set { _FileList = value; base.OnPropertyChanged("FileList"); }
        }

        /// <summary>
        /// Set true once the worker thread in ChooseNeedToTransferFiles has scanned every path.
        /// </summary>
        public bool IsSelectFiles = false;

        private ICommand _chooseFileCancleCommand;
        /// <summary>
        /// Chooses which branch of the checkbox handler runs; OnChooseFileCancleCommand sets it
        /// back to false.
        /// </summary>
        public bool _isDetailsPage = false;

        public ICommand ChooseFileCancleCommand
        {
            // Each read returns a new RelayCommand, which only calls OnChooseFileCancleCommand.
            get { return new RelayCommand(p => this.OnChooseFileCancleCommand()); }
            set { _chooseFileCancleCommand = value; base.OnPropertyChanged("ChooseFileCancleCommand"); }
        }

        /// <summary>
        /// The category shown on the details page. It must be non-null whenever _isDetailsPage is
        /// true, because the checkbox handler reads its ItemsFileList.
        /// </summary>
        private AddContentItemsModel _addContentItem;

        private UserControl _loadingControl;

        public UserControl LoadingCtr
        {
            get { return _loadingControl; }
            set { _loadingControl = value; base.OnPropertyChanged("LoadingCtr"); }
        }
        Visibility _isLoadingCotrolVisibility = Visibility.Collapsed;

        public Visibility IsLoadingCotrolVisibility
        {
            get { return _isLoadingCotrolVisibility; }
            set { _isLoadingCotrolVisibility = value; base.OnPropertyChanged("IsLoadingCotrolVisibility"); }
        }

        private Visibility _isShowControl;

        public Visibility IsShowControl
        {
            get { return _isShowControl; }
            set { _isShowControl = value; base.OnPropertyChanged("IsShowControl"); }
        }

        private string _fileCountText;

        public string FileCountText
        {
            get { return _fileCountText; }
            set { _fileCountText = value; base.OnPropertyChanged("FileCountText"); }
        }

        public AddContentItemsModel AddContentItem
        {
            get { return _addContentItem; }
            set { _addContentItem = value; base.OnPropertyChanged("AddContentItem"); }
        }

        /// <summary>
        /// Three states: true when every file is checked, null when some are, and false when none
        /// are. The checkbox handler recomputes it.
        /// </summary>
        Nullable<bool> _isSelectAll = true;

        public Nullable<bool> IsSelectAll
        {
            get { return _isSelectAll; }
            set { _isSelectAll = value; base.OnPropertyChanged("IsSelectAll"); }
        }

        /// <summary>
        /// The same three states, but only for the category open on the details page.
        /// </summary>
        Nullable<bool> _isItemSelectAll = true;

        public Nullable<bool> IsItemSelectAll
        {
            get { return _isItemSelectAll; }
            set { _isItemSelectAll = value; base.OnPropertyChanged("IsItemSelectAll"); }
        }

        /// <summary>
        /// Only stores the paths and device; nothing is scanned until ChooseNeedToTransferFiles
        /// runs.
        /// </summary>
        public AddAndroidContentViewModel(string[] chooseFiles, ARDeviceInfo ardevice)
        {
            _currentDevice = ardevice;
            ChooseFiles = chooseFiles;
        }

        /// <summary>
        /// Turns the checked files into ImportAndroidTempData batches, one per category, and starts
        /// the import view. isSwitch is passed unchanged to CreateNextContentControlToView.
        /// </summary>
        public void InitMethod(bool isSwitch)
        {
            _isTransfering = true;

            // Counts checked files across all categories and is not reset per category, so the
            // free limit applies to the total. Example with FreeItems = 10: Music has 6 checked
            // and Video has 8, so Music sends 6 and Video sends only its first 4.
            int tempNum = 0;

            if (CanTransferFile == null)
            {
                CanTransferFile = new List<string>();
            }


            List<ImportAndroidTempData> collAtdata = new List<ImportAndroidTempData>();

            //初始化 AndroidImportViewModel 参数
            if (AddContentItems != null && AddContentItems.Count > 0)
            {
                ProgramValidTools programValin = ProgramValidTools.getInstance();

                foreach (AddContentItemsModel model in AddContentItems)
                {
                    // Every category that CheckImportFileType can return (Music, Video, Photo,
                    // Application, Contact, Book) has a branch below. Any other FilesType leaves
                    // ItemCategory at its default.
                    ImportAndroidTempData atdata = new ImportAndroidTempData();

                    if (model.FilesType.Equals(ContentEnum.Music))
                    {
                        atdata.ItemCategory = MenuItemCategory.Music;
                    }
                    else if (model.FilesType.Equals(ContentEnum.Video))
                    {
                        atdata.ItemCategory = MenuItemCategory.Movies;
                    }
                    else if (model.FilesType.Equals(ContentEnum.Photo))
                    {
                        atdata.ItemCategory = MenuItemCategory.PhotoLibrary;
                    }
                    else if (model.FilesType.Equals(ContentEnum.Application))
                    {
                        atdata.ItemCategory = MenuItemCategory.Apps;
                    }
                    else if (model.FilesType.Equals(ContentEnum.Contact))
                    {
                        atdata.ItemCategory = MenuItemCategory.Contacts;
                    }
                    else if (model.FilesType.Equals(ContentEnum.Book))
                    {
                        atdata.ItemCategory = MenuItemCategory.iBooks;
                    }

                    // Unregistered software: checked files beyond FreeItems still raise tempNum
                    // but are left out of the batch without notice.
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        for (int i = 0; i < model.ItemsFileList.Count; i++)
                        {
                            if (model.ItemsFileList[i].IsChecked)
                            {
                                tempNum++;
                                if (tempNum <= programValin.FreeItems)
                                {
                                    atdata.ImportDatas.Add(model.ItemsFileList[i].FilePath);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Registered software: every checked file is sent.
                        for (int i = 0; i < model.ItemsFileList.Count; i++)
                        {
                            if (model.ItemsFileList[i].IsChecked)
                            {
                                atdata.ImportDatas.Add(model.ItemsFileList[i].FilePath);
                            }
                        }
                    }

                    // Categories with no files to send are left out, so collAtdata can be empty.
                    // The transfer view model is still created in that case.
                    if (atdata.ImportDatas.Count > 0)
                    {
                        collAtdata.Add(atdata);
                    }
                }
            }

            ProcessForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
            transferVM = new AndroidImportViewModel(collAtdata, this._currentDevice);
            // The handler removes itself when it runs, so the completion logic runs once for this
            // transfer.
            transferVM.ImportCompletedEvent += new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);

            // The progress control uses transferVM as its DataContext, and transferVM keeps a
            // reference to it through allExportControl.
            AllExportingControl control = new AllExportingControl();
            control.DataContext = transferVM;

            transferVM.allExportControl = control;
            if (AddContentControl != null)
            {
                AddContentControl.CreateNextContentControlToView(control, isSwitch);
            }
        }

        /// <summary>
        ///  选择需要传输的文件
        /// </summary>
        public void ChooseNeedToTransferFiles()
        {
            // The loading control is created once and reused on later calls.
            if (LoadingCtr == null)
            {
                LoadingCtr = new LoadingControl();
            }

            // Scanning opens every file to read media info, so it runs off the UI thread. Button
            // visibility and the collection changes further down are marshaled with
            // Dispatcher.Invoke. The Next button stays hidden until the scan ends.
            Thread thread = new Thread(new System.Threading.ThreadStart(() =>
            {

                IsShowChooseFileControl = Visibility.Visible;
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (AddContentControl != null)
                        {
                            AddContentControl.BtnRightNext.Visibility = Visibility.Hidden;
                        }
                    });
                }
                // Needs a non-null device, because DeviceName is read directly.
                SelectMenuTitleDescript = string.Format(LanguageResManager.GetResourceValue("AddContentTips"), _currentDevice.DeviceName);

                // Each path goes through GetFilesList; missing or unreadable files are skipped
                // there without stopping the loop.
                if (ChooseFiles != null && ChooseFiles.Count() > 0)
                {
                    for (int i = 0; i < ChooseFiles.Count(); i++)
                    {
                        GetFilesList(ChooseFiles[i]);
                    }
                }
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (AddContentControl != null)
                        {
                            AddContentControl.BtnRightNext.Visibility = Visibility.Visible;
                        }
                    });
                }
                IsLoadingCotrolVisibility = Visibility.Collapsed;
                IsSelectFiles = true;
            }));

            // A Thread created this way is a foreground thread, so it keeps the process alive
            // until the scan ends.
            thread.Start();
        }

        /// <summary>
        /// Reads one file's name, extension, size and media duration, builds an
        /// AddContentItemsFileModel, and passes it to ClassifyFile. It returns early, adding
        /// nothing, when the file is missing, when reading Duration throws, or when no extension
        /// can be found.
        /// </summary>
        private void GetFilesList(string filePath)
        {
            MediaTypeDll mtdll = new MediaTypeDll();
            AddContentItemsFileModel fileModel = null;
            string fileName = ToolsHelper.Tool.Tools.TryGetFileNameWithoutExtension(filePath);
            string extension = ToolsHelper.Tool.Tools.TryGetExtension(filePath);

            // A missing path returns before anything is opened, so nothing is left to close.
            if (File.Exists(filePath))
            {
                mtdll.Open(filePath);
            }
            else
            {
                return;
            }

            // Without an extension, the container format reported by the media library is used
            // instead. For example, a reported "PNG" becomes "png", and CheckImportFileType then
            // files it under Photo.
            if (string.IsNullOrEmpty(extension))
            {
                string format = mtdll.Get(StreamKind.General, 0, "Format");
                if (!string.IsNullOrEmpty(format))
                {
                    extension = format.ToLower().Trim();
                }
            }

            string duration = "";

            // An exception here drops the file from the list altogether.
            try
            {
                duration = mtdll.Get(StreamKind.General, 0, "Duration");

            }
            catch
            {
                return;
            }

            // A file with neither an extension nor a reported format is skipped.
            if (!string.IsNullOrEmpty(extension) && File.Exists(filePath))
            {
                FileInfo fi = new FileInfo(filePath);
                fileModel = new AddContentItemsFileModel();
                fileModel.FileName = fileName;
                fileModel.FileSize = fi.Length;
                fileModel.FilePath = filePath;
                // Stored without dots and in upper case, so ".mp4" becomes "MP4".
                fileModel.Type = extension.Replace(".", "").ToUpper();
                try
                {
                    // Convert.ToUInt64 throws on a value that is not a whole non-negative number,
                    // such as "12.5". In that case Time becomes 0 and the file is still listed.
                    if (!string.IsNullOrEmpty(duration))
                    {
                        fileModel.Time = (long)Convert.ToUInt64(duration);
                    }
                }
                catch (Exception)
                {

                    fileModel.Time = 0L;
                }
            }

            if (mtdll != null)
            {
                mtdll.Close();
            }

            if (fileModel != null)
            {
                // The extension may still carry its dot; CheckImportFileType removes dots before
                // matching.
                ClassifyFile(fileModel, extension);
            }
        }

        /// <summary>
        /// Runs whenever a file's checkbox changes and recomputes the counts, size labels and
        /// select-all states. On the details page it changes the affected category step by step;
        /// elsewhere it only sums the counts each category already holds.
        /// </summary>
        private void AddContentFileModel_IsCheckedChangedEvent(AddContentItemsFileModel model)
        {
            int count = 0;

            // Set to false first; the block at the end always sets the final value.
            IsSelectAll = false;
            if (_isDetailsPage)
            {
                SelectedContentItemsCount = 0;
                if (AddContentItems != null && AddContentItems.Count > 0)
                {

                    int checkedCount = 0;
                    // Counts the checked files of the open category for the details-page label.
                    List<AddContentItemsFileModel> collF = AddContentItem.ItemsFileList.ToList().FindAll(p => p.IsChecked == true);

                    if (collF != null)
                    {
                        checkedCount = collF.Count;
                    }

                    SelectedFileItemsCountText = string.Format(LanguageResManager.GetResourceValue(checkedCount > 1 ? "DM_Selected_items" : "DM_Selected_item"), checkedCount);

                    for (int i = 0; i < AddContentItems.Count(); i++)
                    {
                        // The matching category must have the file's type name and also contain
                        // this exact file model.
                        if (AddContentItems[i].FilesType.ToString() == model.FileClassify && AddContentItems[i].ItemsFileList.Contains(model))
                        {
                            // Unchecking lowers ItemsCount and ItemTotalFileSize and marks the
                            // category partial (null). Example: 3 files, all checked, ItemsCount
                            // 3. Unchecking one gives 2 and null; unchecking the other two gives
                            // 0, and SetIsChecked(false) is called.
                            if (!model.IsChecked)
                            {
                                AddContentItems[i].IsChecked = null;
                                AddContentItems[i].ItemsCount = AddContentItems[i].ItemsCount - 1;
                                AddContentItems[i].ItemTotalFileSize = AddContentItems[i].ItemTotalFileSize - model.FileSize;

                                if (AddContentItems[i].ItemsCount == 0)
                                {
                                    AddContentItems[i].SetIsChecked(false);
                                }
                            }
                            else
                            {
                                // Checking raises the count. Reaching the number of files in the
                                // list marks the category fully checked; anything less marks it
                                // partial.
                                AddContentItems[i].ItemsCount = AddContentItems[i].ItemsCount + 1;
                                if (AddContentItems[i].ItemsCount == AddContentItems[i].ItemsFileList.Count)
                                {
                                    AddContentItems[i].SetIsChecked(true);
                                }
                                else
                                {
                                    AddContentItems[i].IsChecked = null;
                                }
                                AddContentItems[i].ItemTotalFileSize = AddContentItems[i].ItemTotalFileSize + model.FileSize;
                            }

                            // totalSize is added up inside the predicate before the checked test,
                            // so it covers every file in the category. Example: files of 100 and
                            // 200 bytes with only the first checked give 300, not 100.
                            long totalSize = 0;
                            List<AddContentItemsFileModel> checkedFileModel = AddContentItems[i].ItemsFileList.ToList().FindAll(p =>
                            {
                                totalSize = totalSize + p.FileSize;
                                if (p.IsChecked == true)
                                {
                                    return true;
                                }
                                return false;
                            });

                            AddContentItems[i].FileSize = AddContentItems[i].GetFileSizeStringAndUnit(totalSize);

                            // Sets the details-page select-all state: all checked gives true, some
                            // gives null, none gives false.
                            if (checkedFileModel != null && checkedFileModel.Count > 0)
                            {
                                if (checkedFileModel.Count == AddContentItems[i].ItemsFileList.Count)
                                {
                                    IsItemSelectAll = true;
                                }
                                else
                                {
                                    IsItemSelectAll = null;
                                }
                            }
                            else
                            {
                                IsItemSelectAll = false;
                            }
                        }
                        // count is the total number of files across all categories.
                        // SelectedContentItemsCount adds up each category's checked count; the two
                        // are compared below.
                        count = count + AddContentItems[i].ItemsFileList.Count;
                        SelectedContentItemsCount += AddContentItems[i].ItemsCount;
                    }
                }
            }
            else
            {
                // Outside the details page, each category's ItemsCount is used as it stands. Its
                // size label is rebuilt from all of its files, checked or not.
                SelectedContentItemsCount=0;
                if (AddContentItems != null && AddContentItems.Count > 0)
                {
                    for (int i = 0; i < AddContentItems.Count(); i++)
                    {
                        count = count + AddContentItems[i].ItemsFileList.Count;
                        SelectedContentItemsCount += AddContentItems[i].ItemsCount;
                        long totalSize = 0;
                        foreach (var temFM in AddContentItems[i].ItemsFileList)
                        {
                            totalSize += temFM.FileSize;
                        }
                        AddContentItems[i].FileSize = AddContentItems[i].GetFileSizeStringAndUnit(totalSize);
                    }
                }
            }

            // Example: 5 files with 5 selected gives true, 3 selected gives null, and 0 gives
            // false. An empty list gives false.
            if (SelectedContentItemsCount > 0 && SelectedContentItemsCount == count)
            {
                IsSelectAll = true;
            }
            else if (SelectedContentItemsCount > 0)
            {
                IsSelectAll = null;
            }
            else
            {
                IsSelectAll = false;
            }
        }

        /// <summary>
        /// Runs on the scan thread. It maps the extension to a ContentEnum, creates the category
        /// entry the first time that type appears, and then adds the file on the UI thread. If
        /// Application.Current is null, neither the category nor the file is added.
        /// </summary>
        private void ClassifyFile(AddContentItemsFileModel addContentFileModel, string extension)
        {
            if (AddContentItems == null)
            {
                AddContentItems = new ObservableCollection<AddContentItemsModel>();
            }
            ContentEnum type = CheckImportFileType(extension);

            AddContentItemsModel addContentItem = new AddContentItemsModel();
            // A new model is built on every call but added only when no category of this type
            // exists yet.
            if (AddContentItems.FirstOrDefault(p => { return p.FilesType == type; }) == null)
            {
                addContentItem.FilesType = type;

                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        AddContentItems.Add(addContentItem);
                    });
                }
            }

            // Attached before the file joins a category, so later checkbox changes reach the
            // recount handler.
            addContentFileModel.IsCheckedChangedEvent += new AddContentItemsFileModel.IsCheckedChangedHandel(AddContentFileModel_IsCheckedChangedEvent);
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // The handler compares FileClassify with FilesType.ToString(), so both must
                    // come from the same enum value.
                    addContentFileModel.FileClassify = type.ToString();
                    AddToContentItems(addContentFileModel, type);
                });
            }
        }

        /// <summary>
        /// Runs on the UI thread. The file is added to its category's list. A category with
        /// IsChecked false makes the file unchecked. One with IsChecked true adds to its counts and
        /// size and sets its name and image keys. One with IsChecked null takes the file without
        /// changing its counts. Every category's size label is refreshed on each call.
        /// </summary>
        private void AddToContentItems(AddContentItemsFileModel addContentFileModel, ContentEnum type)
        {
            for (int i = 0; i < AddContentItems.Count; i++)
            {
                if (AddContentItems[i].FilesType == type)
                {
                    if (AddContentItems[i].IsChecked != null)
                    {
                        if (!AddContentItems[i].IsChecked.Value)
                        {
                            addContentFileModel.IsChecked = false;
                        }
                        else
                        {
                            AddContentItems[i].ItemNameKey = "DM_Connect_Category_" + GetTypeNameStr(type);
                            AddContentItems[i].ItemTotalFileSize += addContentFileModel.FileSize;
                            AddContentItems[i].ItemsImageKey = "AddContenImage_" + type;
                            // Example: a checked Music category with ItemsCount 2 gets a third
                            // file, so ItemsCount becomes 3 and SelectedContentItemsCount rises by
                            // 1.
                            AddContentItems[i].ItemsCount = AddContentItems[i].ItemsCount + 1;
                            SelectedContentItemsCount++;
                        }
                    }
                    AddContentItems[i].ItemsFileList.Add(addContentFileModel);
                }
                AddContentItems[i].FileSize = AddContentItems[i].GetFileSizeStringAndUnit(AddContentItems[i].ItemTotalFileSize);
            }
        }


        /// <summary>
        /// Gives the suffix for the category resource key. Book becomes "Document" and Application
        /// becomes "Apps"; every other value keeps its enum name, so Video gives
        /// "DM_Connect_Category_Video".
        /// </summary>
        public string GetTypeNameStr(ContentEnum type)
        {
            string nameStr = type.ToString();

            switch (type)
            {
                case ContentEnum.Book:
                    nameStr = "Document";
                    break;
                case ContentEnum.Music:
                    break;
                case ContentEnum.Photo:
                    break;
                case ContentEnum.Application:
                    nameStr = "Apps";
                    break;
                case ContentEnum.Video:
                    break;
                case ContentEnum.VoiceMemo:
                    break;
                case ContentEnum.RingTone:
                    break;
                case ContentEnum.Contact:
                    break;
                default:
                    break;
            }

            return nameStr;
        }

        /// <summary>
        /// Only leaves details mode; the selection is kept.
        /// </summary>
        private void OnChooseFileCancleCommand()
        {
            _isDetailsPage = false;
        }

        //导入文件分类
        ContentEnum CheckImportFileType(string extension)
        {
            // Music is the fallback both for an empty extension and for any extension not listed.
            // For example, ".MP3" becomes "mp3", which has no case and falls to Music, and ".JPG"
            // becomes "jpg", which maps to Photo.
            var type = ContentEnum.Music;
            string extensionName = "";

            if (!string.IsNullOrEmpty(extension))
            {
                extensionName = extension.ToLower();
                // Removes every dot, not only a leading one, before matching.
                extensionName = extensionName.Replace(".", "");
                switch (extensionName)
                {
                    case "pdf":
                    case "epub":
                    case "doc":
                    case "docx":
                    case "xlsx":
                    case "ppt":
                    case "pptx":
                    case "txt":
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
                    case "apk":
                        type = ContentEnum.Application;
                        break;
                    case "mp4":
                    case "m4v":
                    case "mov":
                    case "mkv":
                    case "flv":
                    case "avi":
                    case "wmv":
                        type = ContentEnum.Video;
                        break;
                    case "vcf":
                        type = ContentEnum.Contact;
                        break;
                    default:
                        type = ContentEnum.Music;
                        break;
                }
            }
            return type;
        }

        /// <summary>
        ///执行传输回调函数
        /// </summary>
        /// <param name="SuccessCount"></param>
        /// <param name="TotalCount"></param>
        void transferVM_ImportCompletedEvent(int SuccessCount, int TotalCount)
        {
            // The handler detaches itself first, so a later completion event does not run this
            // again.
            if (transferVM != null)
            {
                transferVM.ImportCompletedEvent -= new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            }

            // Blocks the thread that raised the event for one second before the completion view is
            // shown.
            Thread.Sleep(1000);
            // Application.Current is null when no WPF application is running; the completion view
            // is then not shown.
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                isAddAllDataComplete = true;
                CompleteForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                ExportCompletedViewModel exportCompletedViewModel = new ExportCompletedViewModel(SuccessCount, TotalCount, ViewModel.ViewControlViewModel.ContentToPCVM.AllExportTypeEnum.AddContent);

                ExportCompletedControl control = new ExportCompletedControl();

                control.SetIsDisHarassment(SuccessCount, TotalCount);
                control.DataContext = exportCompletedViewModel;
                if (AddContentControl != null)
                {
                    // ProgramCaches.isTransferComplete is set only when a hosting control is
                    // attached. The cancel button is hidden but left enabled.
                    ProgramCaches.isTransferComplete = true;
                    AddContentControl.btnCancel1.Visibility = System.Windows.Visibility.Hidden;
                    AddContentControl.btnCancel1.IsEnabled = true;

                    // Always passes true for isSwitch, unlike InitMethod, which passes its
                    // caller's value.
                    AddContentControl.CreateNextContentControlToView(control, true);
                }
            });
        }

        /// <summary>
        /// 缓存清空
        /// </summary>
        public void CleanCaches()
        {
            // Drops the transfer view model and the control reference and clears the flags. The
            // file lists, the event subscriptions and autoReset are left as they are. GC.Collect
            // then forces a full collection.
            transferVM = null;
            AddContentControl = null;
            isAddAllDataComplete = false;
            IsLimitWinOcurd = false;
            GC.Collect();
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public void PauseCommand()
        {
            // Sets IsSuspend so that any thread calling CheckSuspendThread blocks, then asks the
            // transfer to pause.
            IsSuspend = true;
            if (transferVM != null)
            {
                transferVM.PauseCommand();
            }
        }

        public void SkipCommand()
        {
            // Clears the suspension and signals the event before telling the transfer to skip, so
            // a thread blocked in CheckSuspendThread is not left waiting.
            IsSkip = true;
            IsSuspend = false;
            ResetThread();
            if (transferVM != null)
            {
                transferVM.SkipCommand();
            }
        }

        /// <summary>
        /// 开始
        /// </summary>
        public void StartCommand()
        {
            // Same order as SkipCommand: clear IsSuspend, release one waiter, then resume the
            // transfer.
            this.IsSuspend = false;
            ResetThread();
            if (transferVM != null)
            {
                transferVM.StartCommand();
            }
        }
    }
}
