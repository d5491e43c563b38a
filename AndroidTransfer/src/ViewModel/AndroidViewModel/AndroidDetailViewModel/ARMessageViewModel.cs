/*
 * Shows an Android phone's SMS and MMS threads in a WPF list and sends the checked ones to PC
 * files, to another Android device or to an iOS backup database. A loader thread creates the
 * HttpSMS client and queries every thread. It builds AndroidMessageDataModel items on the UI
 * thread and renders MMS parts into rich text boxes. It then starts a background thread that
 * caches the first image attachments on disk. Thread and message check boxes drive a tri-state
 * select-all box and decide what export, transfer and delete act on. Unregistered copies are
 * capped at a free item count. The shared IsRefreshData flag blocks a second refresh and makes the
 * attachment loops stop early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AdHttpCommLibrary.Communicate.SMS;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using CommonModelLibrary.Model;
using DeviceRecoverDLL.RecoveryDevice.Message;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView.Dialog;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// Uses the base class's counters (successCount, totalCount), its transfer and import events
    /// and its IsRefreshData, IsHasData and IsDataLoading flags throughout. It is reached from the
    /// UI thread, from the loader threads it starts itself and from device callbacks, so changes to
    /// bound collections go through the WPF dispatcher.
    /// </summary>
    public class ARMessageViewModel : DetailManagerBase, IRefreshAndDel
    {
        // 默认头像图片源
        private BitmapSource defaultHeadImage;
        /// <summary>
        /// Created on the loader thread in InitMessageData and also stored in base.arCommunicate.
        /// Every device query, attachment download, upload, import and delete in this class goes
        /// through this one client. It stays null until that thread reaches the constructor call.
        /// </summary>
        public HttpSMS _httpSMS;
        // 缓存的短信列表
        private List<AndroidMessageDataModel> cachesSMS;
        // 包含附件的消息列表
        public List<AndroidMessageDataModel> attachmentMessage;

        /// <summary>
        /// Bound to the list's current thread. ShowCurrentPartAtta reads it from a worker thread to
        /// decide which thread's images to fetch or to load from the cache folder.
        /// </summary>
        public AndroidMessageDataModel SelectedData
        {
            get => _selectedData;
            set
            {
                _selectedData = value;
                OnPropertyChanged("SelectedData");
            }
        }
        // 存储所有 APK 数据对象的线程列表
        public List<HttpThreadsEntity> allAPKDatas = new List<HttpThreadsEntity>();
        // 临时保存路径
        public string _tempSavePath = "";

        /// <summary>
        /// Tri-state select-all value. It is true when every listed thread is fully checked, false
        /// when none is, and null for any mix or when any thread is itself partly checked. Only
        /// ChildCheckBoxIsCheckedChangedEvent works it out from the items.
        /// </summary>
        public bool? IsAllChecked
        {
            get => _isAllChecked;
            set
            {
                _isAllChecked = value;
                OnPropertyChanged("IsAllChecked");
            }
        }

        /// <summary>
        /// Visible only when the last load produced at least one thread. LoadDetailData always sets
        /// it to the opposite of IsHasData.
        /// </summary>
        public Visibility IsShowControl
        {
            get => _isShowControl;
            set
            {
                _isShowControl = value;
                OnPropertyChanged("IsShowControl");
            }
        }

        /// <summary>
        /// Holds the threads currently shown. A search replaces its contents with matches taken
        /// from cachesSMS, so it may hold only part of the loaded list. It is bound to the view, so
        /// items are added and cleared through the dispatcher.
        /// </summary>
        public ObservableCollection<AndroidMessageDataModel> DataItems
        {
            get => _dataItems;
            set
            {
                _dataItems = value;
                OnPropertyChanged("DataItems");
            }
        }

        // 默认彩信图片源
        private BitmapSource defaultMessagePartImage;
        // 当前选中的消息数据
        private AndroidMessageDataModel _selectedData;
        // 数据项集合，初始化为空集合
        private ObservableCollection<AndroidMessageDataModel> _dataItems = new ObservableCollection<AndroidMessageDataModel>();
        // 控制整体显示的可见性
        private Visibility _isShowControl = Visibility.Collapsed;
        // 全选复选框状态
        private bool? _isAllChecked = false;
        // 标记是否正在加载附件
        private bool isLoadingAttactment = false;
        // 附件加载栈
        private Stack<AndroidMessageDataModel> attachmentStack = new Stack<AndroidMessageDataModel>();
        // 删除进度窗口
        private DeleteProgressWindow deleteWindow;
        // 待删除项（键为 Id:类型，值为数量）
        private Dictionary<string, int> deleteList;
        // 上一次生成附件目录时使用的随机下标
        private int randomIndex;
        // 群聊名称使用的随机数生成器
        private readonly Random chatRandom = new Random();

        // 构造函数，接收菜单模型并初始化
        public ARMessageViewModel(MenuItemModel menuItem) : base(menuItem)
        {
            // 创建无数据控件占位
            CreateNoDataControl(null, true, menuItem, true);
            // Loading starts on a separate thread and this call returns at once, so the
            // constructor finishes before any data has arrived.
            this.InitMessageData();

            // 注册主题切换事件
            RadioNotification.getInstence().SwitchThemeEvent
                += this.ARMessageViewModel_SwitchThemeEvent;
            // The default bitmaps are created through the UI dispatcher so that they belong to the
            // UI thread that the bound items use. Without a running Application both stay null.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // 设置默认头像和彩信图片
                    this.defaultHeadImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactHeadDefaultImg")));
                    this.defaultMessagePartImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewDefualtPhoto")));
                }));
            }
        }

        // 响应主题切换事件
        private void ARMessageViewModel_SwitchThemeEvent()
        {
            // The head image is reloaded from its resource key after a theme switch. It is swapped
            // only into items still flagged as using the default, so real contact photos are left
            // as they are.
            this.defaultHeadImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactHeadDefaultImg")));
            if (this.DataItems != null)
            {
                for (int i = 0; i < this.DataItems.Count; i++)
                {
                    if (this.DataItems[i].isDefaultHeadImage)
                    {
                        this.DataItems[i].HeadImage = this.defaultHeadImage;
                    }
                }
            }
        }

        // 初始化消息数据：启动线程通过 HttpSMS 获取数据
        private void InitMessageData()
        {
            // The whole initial load runs on this thread. The finally block hides the loading
            // indicator, re-enables the tool buttons, marks the menu item as loaded and clears
            // IsRefreshData, even when creating the client or the query throws.
            Thread thread = new Thread(new ThreadStart(delegate ()
            {
                try
                {
                    this._httpSMS = new HttpSMS(this.menuItemModel.IPAddressPort);
                    if (this._httpSMS != null)
                    {
                        base.arCommunicate = this._httpSMS;
                        this.GetDatas();
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Load Android message data exception:" + ex.Message);
                }
                finally
                {
                    this.IsDataLoading = Visibility.Collapsed;
                    base.SetDetailToolsBtnEnable(true);
                    this.menuItemModel.IsBtnEnabled = true;
                    this.menuItemModel.IsLoadComplete = true;
                    this.IsRefreshData = false;
                    // Runs last, after IsRefreshData has been cleared, because the recount returns
                    // early while that flag is set.
                    this.ChildCheckBoxIsCheckedChangedEvent();
                }
            }));
            thread.Name = "MessageThread";
            thread.Start();
        }

        // 获取数据：调用 HTTP 接口查询 SMS 数据，并处理附件
        private void GetDatas()
        {
            // Needs the WPF application for its dispatcher calls. Without one nothing is loaded
            // and the current list stays as it was.
            if (Application.Current == null)
            {
                return;
            }
            // 清空 UI 上的数据集合
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Clearing allAPKDatas and cachesSMS here makes a later search or select count
                // rebuild its cache from the fresh list, not from the previous load.
                allAPKDatas = null;
                this.cachesSMS = null;
                this.DataItems.Clear();
            }));
            
            // Shows progress and disables the tool buttons from this worker thread while the query
            // runs.
            base.UpdateLoadDataProgress();
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);

            try
            {
                // 创建按类别的临时缓存目录
                string appDataPath = CommonTools.GetAPPDATAPath();
                // The cache folder is AppData/CacheFiles/<category>/<serial number>. Each load
                // empties that device's folder, so attachment files from an earlier load are
                // removed before new ones are written. If the AppData path is empty, _tempSavePath
                // keeps its previous value.
                string cacheFilePath = "";
                if (!string.IsNullOrEmpty(appDataPath))
                {
                    cacheFilePath = Path.Combine(appDataPath, "CacheFiles");
                    if (!Directory.Exists(cacheFilePath))
                    {
                        Directory.CreateDirectory(cacheFilePath);
                    }
                    this._tempSavePath = Path.Combine(cacheFilePath, this.menuItemModel.ItemCategory.ToString());
                    if (!Directory.Exists(this._tempSavePath))
                    {
                        Directory.CreateDirectory(this._tempSavePath);
                    }
                    this._tempSavePath = Path.Combine(this._tempSavePath, this.menuItemModel.SerialNo);
                    if (Directory.Exists(this._tempSavePath))
                    {
                        // 清空临时目录
                        ToolsHelperView.DeleteFolderFiles(this._tempSavePath);
                    }
                    if (!Directory.Exists(this._tempSavePath))
                    {
                        Directory.CreateDirectory(this._tempSavePath);
                    }
                }
                LogMessager.WriteInfo("Query android sms from apk");
                // 查询所有短信线程
                this.allAPKDatas = this._httpSMS.Query<List<HttpThreadsEntity>>();
                if (this.allAPKDatas != null && this.allAPKDatas.Count > 0)
                {
                    LogMessager.WriteInfo("Query android sms from apk end.count:" +
                                          this.allAPKDatas.Count);
                }
                else
                {
                    LogMessager.WriteInfo("Query android sms from apk failed");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query Device sms Is Error. Exception:" + ex.Message);
            }
            // Runs even when the query threw, so the view always ends in either the filled list or
            // the no-data placeholder.
            this.LoadDetailData();

            // 处理包含附件的消息，限制加载数量
            List<AndroidMessageDataModel> preloadThreads = new List<AndroidMessageDataModel>();
            if (this.attachmentMessage != null &&
                this.attachmentMessage.Count > 0)
            {
                // Threads are taken in list order until their summed attachmentCount passes 10,
                // and the thread that crosses the limit is still included. With counts 4, 5, 3 and
                // 2 the totals run 4, 9, 12, so the first three threads are queued and the fourth
                // is not preloaded. attachmentMessage is appended to by LoadDetailData and is not
                // reset here.
                int attachmentTotal = 0;
                foreach (AndroidMessageDataModel conversation in this.attachmentMessage)
                {
                    attachmentTotal += conversation.attachmentCount;
                    if (attachmentTotal > 10)
                    {
                        preloadThreads.Add(conversation);
                        break;
                    }
                    preloadThreads.Add(conversation);
                }
                this.PrepareLoadAttachment(preloadThreads);
            }
            this.IsDataLoading = Visibility.Collapsed;
            // Clearing the flag ends a refresh started by Refresh. After this, a new Refresh can
            // run and the attachment loops no longer stop early.
            this.IsRefreshData = false;
            this.ChildCheckBoxIsCheckedChangedEvent();
        }

        // 加载详细数据：将查询到的 SMS 线程数据转换为本地模型并添加到 UI
        private void LoadDetailData()
        {
            // Fills DataItems from allAPKDatas, renders the MMS parts, then sets the data and
            // no-data visibility and the counts. Without a WPF application it returns before
            // touching anything.
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.DataItems.Clear();
            }));
            if (this.allAPKDatas != null && this.allAPKDatas.Count > 0)
            {
                LogMessager.WriteInfo("Start add MMS text.");
                // All items are built and added inside one main-thread call, so the bound
                // collection only changes on the UI thread. An exception while converting one
                // thread is swallowed and that thread is left out; the others still load.
                FunctionInvoke.InvokeByMainThread(new Action(() =>
                {
                    foreach (HttpThreadsEntity conversation in this.allAPKDatas)
                    {
                        try
                        {
                            AndroidMessageDataModel androidMessageDataModel =
                                new AndroidMessageDataModel();
                            // Each item starts with the shared default head image. It reports its
                            // check box changes back to this view model so the select-all box
                            // follows it.
                            androidMessageDataModel.HeadImage = this.defaultHeadImage;
                            androidMessageDataModel.AndroidMessageDataModelIsCheckedChangedEvent +=
                                this.ChildCheckBoxIsCheckedChangedEvent;
                            androidMessageDataModel.ToLocalMessageModel(conversation);
                            androidMessageDataModel.GetOrderByTime();
                            // Threads with attachments are remembered for preloading even when
                            // isNeedAdd keeps them out of the visible list.
                            if (androidMessageDataModel.IHaveAttachment)
                            {
                                if (this.attachmentMessage == null)
                                {
                                    this.attachmentMessage =
                                        new List<AndroidMessageDataModel>();
                                }
                                this.attachmentMessage.Add(androidMessageDataModel);
                            }
                            if (androidMessageDataModel.isNeedAdd)
                            {
                                this.DataItems.Add(androidMessageDataModel);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }));
                // cachesSMS is only filled when it is empty, so after a load it holds the complete
                // list that searches filter and restore from. The first thread is selected so the
                // detail pane has content.
                if (this.DataItems != null && this.DataItems.Count > 0)
                {
                    if (this.cachesSMS == null)
                    {
                        this.cachesSMS = this.DataItems.ToList<AndroidMessageDataModel>();
                    }
                    this.DataItems[0].IsSelected = true;
                }
                LogMessager.WriteInfo("Start add SMS text.");
                if (this.DataItems != null && this.DataItems.Count > 0)
                {
                    foreach (AndroidMessageDataModel item in this.DataItems)
                    {
                        // Threads marked as deleted data are skipped, so this pass does not render
                        // their parts into rich text. The thread spinner is shown while its
                        // messages are rendered.
                        if (item.SMSList != null &&
                            item.SMSList.Count > 0 &&
                            !item.IsDeletedData)
                        {
                            item.LoadingVisibility = Visibility.Visible;
                            for (int i = 0; i < item.SMSList.Count; i++)
                            {
                                if (item.SMSList[i].PartList != null &&
                                    item.SMSList[i].PartList.Count > 0)
                                {
                                    foreach (MessagePartModel partModel in item.SMSList[i].PartList)
                                    {
                                        if (Application.Current != null)
                                        {
                                            // 将附件信息加载到 UI
                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                this.MathchMMSType(partModel.AttachPartType,
                                                    partModel, item.SMSList[i]);
                                            }));
                                        }
                                    }
                                    // The per-message spinner is cleared only for messages that
                                    // had parts. The thread spinner is cleared after all of its
                                    // messages are done.
                                    item.SMSList[i].LoadingVisibility = Visibility.Collapsed;
                                }
                            }
                            item.LoadingVisibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            // A null collection is treated like an empty one: the list is hidden and the
            // placeholder shown.
            if (this.DataItems != null)
            {
                // 根据数据数量控制显示与否
                if (this.DataItems.Count == 0)
                {
                    this.IsShowControl = Visibility.Collapsed;
                    this.IsHasData = Visibility.Visible;
                }
                else
                {
                    this.IsShowControl = Visibility.Visible;
                    this.IsHasData = Visibility.Collapsed;
                }
            }
            else
            {
                this.IsShowControl = Visibility.Collapsed;
                this.IsHasData = Visibility.Visible;
            }
            // 统计数量
            this.StatisticalData();
        }

        // 子项复选框变更事件：更新全选复选框状态
        private void ChildCheckBoxIsCheckedChangedEvent()
        {
            // Returns at once while a refresh is running. The loaders call it again after they
            // clear the flag.
            if (this.IsRefreshData)
            {
                return;
            }
            if (this.DataItems != null &&
                this.DataItems.Count > 0)
            {
                int count = this.DataItems.Count;
                int checkedCount = 0;
                bool hasPartlyChecked = false;
                // Example with five threads: two checked and three unchecked gives null, none
                // checked gives false and all five checked gives true. A single thread in the
                // partial (null) state stops the scan and gives null, whatever the others hold. An
                // empty list leaves IsAllChecked unchanged.
                for (int i = 0; i < count; i++)
                {
                    bool? isChecked = this.DataItems[i].IsChecked;
                    if (isChecked == true)
                    {
                        checkedCount++;
                    }
                    else
                    {
                        isChecked = this.DataItems[i].IsChecked;
                        if (!isChecked.HasValue)
                        {
                            hasPartlyChecked = true;
                            break;
                        }
                    }
                }
                if (hasPartlyChecked)
                {
                    this.IsAllChecked = null;
                    return;
                }
                if (checkedCount == 0)
                {
                    this.IsAllChecked = false;
                    return;
                }
                if (checkedCount == count)
                {
                    this.IsAllChecked = true;
                    return;
                }
                this.IsAllChecked = null;
            }
        }

        // 批量改变所有子项的选中状态
        public void ChangeChildeItemState(bool isChecked)
        {
            // Writes the same value to every listed thread. Only DataItems is touched, so threads
            // hidden by an active search keep their state.
            if (this.DataItems != null && this.DataItems.Count > 0)
            {
                for (int i = 0; i < this.DataItems.Count; i++)
                {
                    this.DataItems[i].IsChecked = isChecked;
                }
            }
        }

        // 预加载附件：将加载任务放入栈中并启动加载线程
        public void PrepareLoadAttachment(List<AndroidMessageDataModel> loadAttachmentList)
        {
            // When no loader thread is running, the stack is filled and a new thread started.
            // Otherwise only the stack contents are replaced, and the running thread picks up the
            // new entries as it pops. LoadAttactment sets isLoadingAttactment itself and clears it
            // when its loop ends.
            if (!this.isLoadingAttactment)
            {
                this.JoinToStackList(loadAttachmentList);
                this.LoadAttactment();
                return;
            }
            this.JoinToStackList(loadAttachmentList);
        }

        // 将附件任务加入栈中
        private void JoinToStackList(List<AndroidMessageDataModel> loadAttachmentList)
        {
            // Clearing first means a new request replaces any threads still waiting instead of
            // adding to them. Because a stack is used, the last thread in the list is popped
            // first: for A, B, C the loader handles C, then B, then A.
            this.attachmentStack.Clear();
            foreach (AndroidMessageDataModel conversation in loadAttachmentList)
            {
                this.attachmentStack.Push(conversation);
            }
        }

        // 加载附件线程：从栈中取出任务，下载附件并保存到临时目录
        private void LoadAttactment()
        {
            // Set before the thread starts, so a second PrepareLoadAttachment made in the meantime
            // only swaps the stack and does not start a second loader.
            this.isLoadingAttactment = true;
            Thread thread = new Thread(new ThreadStart(delegate ()
            {
                AndroidMessageDataModel item = null;
                // Pops until the stack is empty, so threads pushed by a later
                // PrepareLoadAttachment while this loop runs are handled by this same thread.
                while (this.attachmentStack.Count > 0)
                {
                    item = this.attachmentStack.Pop();
                    // Every nesting level checks IsRefreshData, so a refresh stops the work at the
                    // next thread, message, conversation entry or part.
                    if (this.IsRefreshData)
                    {
                        break;
                    }
                    if (item != null &&
                        item.SMSList != null &&
                        item.SMSList.Count > 0)
                    {
                        for (int i = 0; i < item.SMSList.Count; i++)
                        {
                            if (this.IsRefreshData)
                            {
                                break;
                            }
                            ChildMMSModel childModel = item.SMSList[i];
                            if (childModel.IHaveAttachment &&
                                childModel.SMSChildList != null &&
                                childModel.SMSChildList.Count > 0)
                            {
                                for (int j = 0; j < childModel.SMSChildList.Count; j++)
                                {
                                    if (this.IsRefreshData)
                                    {
                                        break;
                                    }
                                    // 当前会话模型（包含 PartId / AttachmentUrl / 缩略图等信息）
                                    ConversationModel conversion = childModel.SMSChildList[j];
                                    // Only conversation entries with a PartId are matched against
                                    // the message's parts. An image part is downloaded when its
                                    // PartId equals the entry's and it is neither downloaded nor
                                    // already downloading.
                                    if (!string.IsNullOrEmpty(conversion.PartId) && childModel.PartList != null && childModel.PartList.Count > 0)
                                    {
                                        for (int k = 0; k < childModel.PartList.Count; k++)
                                        {
                                            if (this.IsRefreshData)
                                            {
                                                break;
                                            }
                                            // 针对图片类型 Part 执行下载与本地保存
                                            MessagePartModel partModel = childModel.PartList[k];
                                            if (partModel.AttachPartType == MMSPartEnum.Image &&
                                                !partModel.IsDownloadSuccess &&
                                                !partModel.isDownloading)
                                            {
                                                // isDownloading marks the part as busy, so
                                                // ShowCurrentPartAtta running at the same time does
                                                // not download it again. The flag is set before the
                                                // PartId comparison and cleared after it, so image
                                                // parts that do not match are flagged only briefly.
                                                partModel.isDownloading = true;
                                                if (conversion.PartId == partModel.PartId && partModel.AttachPartType == MMSPartEnum.Image)
                                                {
                                                    // 调用设备端 HTTP 服务读取图片附件内容
                                                    byte[] msgAttachment = this._httpSMS.GetMsgAttachment(conversion.AttachmentUrl);
                                                    if (this.IsRefreshData)
                                                    {
                                                        break;
                                                    }
                                                    // A reply of four bytes or fewer is treated as no
                                                    // data and nothing is written. The part then stays
                                                    // not downloaded and can be tried again later.
                                                    if (msgAttachment != null && msgAttachment.Count<byte>() > 4)
                                                    {
                                                        // Files are named by the current tick count. On a
                                                        // clash each suffix is appended to the name built so
                                                        // far: with a tick value of 100 the names tried are
                                                        // 100, 100(0), 100(0)(1) and so on, until a free one
                                                        // is found.
                                                        string name = DateTime.Now.Ticks.ToString();
                                                        string savePath = "";
                                                        if (!Directory.Exists(this._tempSavePath))
                                                        {
                                                            Directory.CreateDirectory(this._tempSavePath);
                                                        }
                                                        savePath = Path.Combine(this._tempSavePath, name);
                                                        if (File.Exists(savePath))
                                                        {
                                                            int suffix = 0;
                                                            while (true)
                                                            {
                                                                name = name + "(" + suffix + ")";
                                                                savePath = Path.Combine(this._tempSavePath, name);
                                                                if (!File.Exists(savePath))
                                                                {
                                                                    break;
                                                                }
                                                                suffix++;
                                                            }
                                                        }
                                                        // 将读取到的附件数据写入临时路径，然后记录到 part
                                                        try
                                                        {
                                                            // A failed write is only logged. PartImagePath is
                                                            // still set and the part still marked downloaded, so
                                                            // a later ShowCurrentPartAtta finds no file, shows
                                                            // the default image and resets IsDownloadSuccess.
                                                            File.WriteAllBytes(savePath, msgAttachment);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            LogMessager.WriteInfo("LoadAttactment method,WriteAllBytes failed.Exception:" + ex.Message);
                                                        }
                                                        partModel.PartImagePath = savePath;
                                                        if (Application.Current != null)
                                                        {
                                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                                            {
                                                                // Clearing ImageSource and Data drops the in-memory
                                                                // image, so ShowCurrentPartAtta later reads the
                                                                // picture from the cached file. These members are
                                                                // UI-bound, so they are changed on the dispatcher.
                                                                partModel.IsDownloadSuccess = true;
                                                                conversion.ImageSource = null;
                                                                partModel.Data = null;
                                                            }));
                                                        }
                                                    }
                                                }
                                                partModel.isDownloading = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Cleared only once the stack is empty or a refresh has broken the loop. After
                // that the next PrepareLoadAttachment starts a new thread.
                this.isLoadingAttactment = false;
            }));
            thread.Name = "LoadMessageAttachmentThread";
            // A background thread, so a pending download does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Start();
        }

        // 显示当前选中消息的图片附件：
        // 未下载的调用设备 GetMsgAttachment 下载并落盘后更新到 UI，已下载的从本地缓存文件读取。
        public void ShowCurrentPartAtta()
        {
            // Unlike LoadAttactment, this walks only the selected thread, and it also shows images
            // that are already cached. Each call starts a new thread.
            Thread thread = new Thread(new ThreadStart(delegate ()
            {
                if (this.SelectedData != null && this.SelectedData.SMSList != null && this.SelectedData.SMSList.Count > 0)
                {
                    for (int i = 0; i < this.SelectedData.SMSList.Count; i++)
                    {
                        ChildMMSModel childModel = this.SelectedData.SMSList[i];
                        if (childModel.IHaveAttachment &&
                            childModel.SMSChildList != null && childModel.SMSChildList.Count > 0)
                        {
                            for (int j = 0; j < childModel.SMSChildList.Count; j++)
                            {
                                if (this.IsRefreshData)
                                {
                                    break;
                                }
                                ConversationModel conversion = childModel.SMSChildList[j];
                                if (!string.IsNullOrEmpty(conversion.PartId) && childModel.PartList != null && childModel.PartList.Count > 0)
                                {
                                    for (int k = 0; k < childModel.PartList.Count; k++)
                                    {
                                        if (this.IsRefreshData)
                                        {
                                            break;
                                        }
                                        MessagePartModel partModel = childModel.PartList[k];
                                        if (partModel.AttachPartType == MMSPartEnum.Image)
                                        {
                                            // Parts that are already downloaded, or being
                                            // downloaded by the preload thread, go to the else
                                            // branch and are shown from PartImagePath.
                                            if (!partModel.IsDownloadSuccess && !partModel.isDownloading)
                                            {
                                                partModel.isDownloading = true;
                                                if (conversion.PartId == partModel.PartId && partModel.AttachPartType == MMSPartEnum.Image)
                                                {
                                                    byte[] msgAttachment = this._httpSMS.GetMsgAttachment(conversion.AttachmentUrl);
                                                    if (msgAttachment != null && msgAttachment.Count<byte>() > 4)
                                                    {
                                                        string name = DateTime.Now.Ticks.ToString();
                                                        string savePath = Path.Combine(this._tempSavePath, name);
                                                        if (File.Exists(savePath))
                                                        {
                                                            int suffix = 0;
                                                            while (true)
                                                            {
                                                                name = name + "(" + suffix + ")";
                                                                savePath = Path.Combine(this._tempSavePath, name);
                                                                if (!File.Exists(savePath))
                                                                {
                                                                    break;
                                                                }
                                                                suffix++;
                                                            }
                                                        }
                                                        // The same tick-count naming and suffix scheme as
                                                        // LoadAttactment is used, in the same cache folder.
                                                        File.WriteAllBytes(savePath, msgAttachment);
                                                        partModel.PartImagePath = savePath;
                                                        if (Application.Current != null)
                                                        {
                                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                                            {
                                                                partModel.IsDownloadSuccess = true;
                                                                conversion.ImageSource = null;
                                                                try
                                                                {
                                                                    // 下载成功后强制刷新图片源，保证后续访问使用新文件
                                                                    conversion.ImageSource = new BitmapImage(
                                                                        new Uri(
                                                                            partModel.PartImagePath))
                                                                    {
                                                                        CacheOption = BitmapCacheOption.Default,
                                                                        CreateOptions =
                                                                            BitmapCreateOptions
                                                                                .DelayCreation
                                                                    };
                                                                }
                                                                catch (Exception)
                                                                {
                                                                }
                                                                partModel.Data = null;
                                                            }));
                                                        }
                                                    }
                                                }
                                                partModel.isDownloading = false;
                                            }
                                            else if (Application.Current != null)
                                            {
                                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    if (conversion.PartId == partModel.PartId && partModel.AttachPartType == MMSPartEnum.Image)
                                                    {
                                                        // If the cached file exists, its bytes are read and
                                                        // decoded, and a null decode leaves the entry's
                                                        // current image in place. A missing path or file
                                                        // shows the default MMS image and resets
                                                        // IsDownloadSuccess, so the next call downloads the
                                                        // part again.
                                                        if (!string.IsNullOrEmpty(
                                                            partModel.PartImagePath) &&
                                                            File.Exists(partModel.PartImagePath))
                                                        {
                                                            byte[] data;
                                                            // 从本地缓存读取
                                                            ImageHelper.ReadLocalData(partModel.PartImagePath, 0L,
                                                                out data);
                                                            BitmapSource bitmapSource = ImageHelper.GetBitmapSource(data);
                                                            if (bitmapSource != null)
                                                            {
                                                                conversion.ImageSource = bitmapSource;
                                                                return;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            conversion.ImageSource = this.defaultMessagePartImage;
                                                            partModel.IsDownloadSuccess = false;
                                                        }
                                                    }
                                                }));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }));
            thread.Name = "ShowMMSThread";
            thread.Start();
        }

        // 统计数据数量：累加所有消息线程的数量，并更新 LoadDataCount
        private void StatisticalData()
        {
            // Counts individual messages, not threads. Three shown threads with 4, 0 and 7
            // messages give 11, which is passed to StatisticalDatas and stored in LoadDataCount. A
            // thread whose SMSList is null counts as zero.
            int messageCount = 0;
            foreach (AndroidMessageDataModel conversation in this.DataItems)
            {
                if (conversation.SMSList != null)
                {
                    messageCount += conversation.SMSList.Count;
                }
            }
            this.StatisticalDatas(messageCount, 0L);
            base.LoadDataCount = messageCount;
        }

        // MMS 附件分类处理：根据类型将文本或媒体内容追加到该消息线程的显示集合。
        private void MathchMMSType(MMSPartEnum type, MessagePartModel _partModel, ChildMMSModel _msgModel)
        {
            // The child list is created on the calling thread. This method is called from inside a
            // dispatcher call in LoadDetailData, so each Dispatcher.Invoke below runs straight
            // away on that same UI thread.
            if (_msgModel.SMSChildList == null)
            {
                _msgModel.SMSChildList = new ObservableCollection<ConversationModel>();
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_msgModel.MmsRichTextBok == null)
                {
                    // Each message gets one read-only RichTextBox, at most 282 by 400 units with
                    // scroll bars as needed. It collects every part of that message as paragraphs,
                    // in the order the parts are handled.
                    _msgModel.MmsRichTextBok = new RichTextBox
                    {
                        MaxWidth = 282.0,
                        MaxHeight = 400.0,
                        BorderThickness = new Thickness(0.0),
                        Padding = new Thickness(10.0),
                        IsReadOnly = true,
                        Background = null,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                    };
                }
            }));
            switch (type)
            {
                case MMSPartEnum.Text:
                    // 文本：赋值当前显示文本
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Each part also gets a ConversationModel in SMSChildList that carries its
                        // PartId and AttachmentUrl. The attachment loaders match these against
                        // PartList to know what to download.
                        ConversationModel conversationModel = new ConversationModel();
                        conversationModel.ConversationText = _partModel.Text;
                        conversationModel.IsDeletedData = _msgModel.IsDeletedData;
                        conversationModel.PartId = _partModel.PartId;
                        conversationModel.AttachmentUrl = _partModel.AttachmentUrl;
                        _msgModel.SMSChildList.Add(conversationModel);
                        Paragraph paragraph = new Paragraph
                        {
                            Background = null,
                            Foreground = LanguageResManager.GetBrushValue("RoutineFontColor")
                        };
                        paragraph.Inlines.Add(new Run(_partModel.Text));
                        _msgModel.MmsRichTextBok.Document.Blocks.Add(paragraph);
                    }));
                    return;
                case MMSPartEnum.Image:
                case MMSPartEnum.Gif:
                case MMSPartEnum.Audio:
                case MMSPartEnum.Video:
                case MMSPartEnum.Vcf:
                    {
                        // 媒体：先使用占位图表示，后续加载真实路径图片
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.CacheOption = BitmapCacheOption.Default;
                        bitmapImage.CreateOptions = BitmapCreateOptions.DelayCreation;
                        if (type == MMSPartEnum.Image)
                        {
                            bitmapImage.UriSource = new Uri(LanguageResManager.GetResourceValue("PhotoViewDefualtPhoto"));
                        }
                        else if (type == MMSPartEnum.Gif)
                        {
                            bitmapImage.UriSource = new Uri(LanguageResManager.GetResourceValue("PhotoViewDefualtPhoto"));
                        }
                        else if (type == MMSPartEnum.Audio)
                        {
                            bitmapImage.UriSource = new Uri(LanguageResManager.GetResourceValue("MessageDefVoiceImg"));
                        }
                        else if (type == MMSPartEnum.Video)
                        {
                            bitmapImage.UriSource = new Uri(LanguageResManager.GetResourceValue("DefaultVideosImg"));
                        }
                        else if (type == MMSPartEnum.Vcf)
                        {
                            // Uses contact.png from htmltemp/message/img under the startup folder
                            // when that file exists, and otherwise the path taken from a language
                            // resource. If the startup folder itself is missing, the file name is
                            // appended to the bare startup path and that path is checked the same
                            // way.
                            string startupPath = Tools.GetStartupPath();
                            if (Directory.Exists(startupPath))
                            {
                                startupPath = Path.Combine(startupPath, "htmltemp", "message", "img");
                            }
                            startupPath += "/contact.png";
                            string resourceValue = LanguageResManager.GetResourceValue("DeviceViewTransferMenuDictPath");
                            if (File.Exists(startupPath))
                            {
                                resourceValue = startupPath;
                            }
                            bitmapImage.UriSource = new Uri(resourceValue);
                        }
                        bitmapImage.EndInit();
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ConversationModel conversationModel = new ConversationModel();
                            conversationModel.ImageSource = bitmapImage;
                            conversationModel.IsDeletedData = _msgModel.IsDeletedData;
                            conversationModel.PartId = _partModel.PartId;
                            conversationModel.AttachmentUrl = _partModel.AttachmentUrl;
                            _msgModel.SMSChildList.Add(conversationModel);
                            conversationModel.SmsPartImage = new System.Windows.Controls.Image
                            {
                                MaxWidth = 282.0,
                                Source = conversationModel.ImageSource
                            };
                            // Stretch.None shows the contact icon at its natural size. Other
                            // images are scaled within the 282 maximum width.
                            if (type == MMSPartEnum.Vcf)
                            {
                                conversationModel.SmsPartImage.Stretch = Stretch.None;
                            }
                            // The Image element is added as an inline of its own paragraph, so
                            // each media part sits on its own line after the parts handled before
                            // it.
                            Paragraph paragraph = new Paragraph();
                            paragraph.Inlines.Add(conversationModel.SmsPartImage);
                            _msgModel.MmsRichTextBok.Document.Blocks.Add(paragraph);
                        }));
                        break;
                    }
            }
        }

        public override void AddData()
        {
        }

        public override void AddToiTunes(bool isAllExport)
        {
        }

        // 导出所有选中的短信：生成 HTML 或文本文件到指定目录
        public override void ExportToPC(bool isAllExport)
        {
            // The counters are reset before GetOperationItems, which works out totalCount from the
            // messages it returns. The progress handler below divides by that total.
            this.isCreateFloderSuccess = true;
            this.copySize = 0.0;
            this.totalSize = 0L;
            this.successCount = 0;
            this.totalCount = 0;
            base.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.menuItemModel.MenuItemName));
            List<AndroidMessageDataModel> operationItems = this.GetOperationItems(isAllExport, false);
            // With nothing to export, progress goes straight to 100 so the transfer view finishes.
            // A missing client or menu item returns without sending that progress.
            if (operationItems == null || operationItems.Count<AndroidMessageDataModel>() == 0)
            {
                LogMessager.WriteInfo("ExportItems is empty.");
                base.OnTransferProgressEvent(100.0);
                return;
            }
            if (this.menuItemModel == null || this._httpSMS == null)
            {
                LogMessager.WriteInfo("Export message error.");
                return;
            }
            // The analytics event records the number of threads. The one after the export records
            // the number of messages exported.
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Export,
                EventAction.TransferContentToPC, DetailOp.Android, this.menuItemModel.ItemCategory.ToString(), operationItems.Count<AndroidMessageDataModel>());
            DateTime startTime = DateTime.Now;
            // The folder comes from SingleTransfer for this category, and the format from the
            // user's recovery setting: exactly ".html" picks HTML, and any other value picks text.
            string exportPath = SingleTransfer.GetInstance().GetExportPath(this.menuItemModel.ItemCategory);
            this.exportDatas = new ExportSMSGenerateFile(this);
            // Both handlers are attached only while this export runs. Through them the generator
            // reports each file name and the running success count.
            this.exportDatas.TransferFileInfoEvent +=
                this.ExportSMS_TransferFileInfoEvent;
            this.exportDatas.TransferResultEvent +=
                this.ExportSMS_TransferResultEvent;
            string recoveryFormatText = RecoverySingle.CreateInstence().GetRecoveryFormatText(BackupDisplayNode.Message);
            this.exportDatas.ExportFolder = exportPath;
            this.exportDatas.androidMessageList = operationItems;
            if (recoveryFormatText == ".html")
            {
                // 导出选中的短信到 HTML
                this.exportDatas.CreateHtmlMethod();
            }
            else
            {
                // 导出选中的短信到的文本文件
                this.exportDatas.CreateTextMethod();
            }
            this.exportDatas.TransferFileInfoEvent -=
                this.ExportSMS_TransferFileInfoEvent;
            this.exportDatas.TransferResultEvent -=
                this.ExportSMS_TransferResultEvent;
            // After the generator returns, progress is forced to 100 however many items succeeded.
            // Then the success and total counts are reported and the base status is reset.
            base.OnTransferProgressEvent(100.0);
            DateTime endTime = DateTime.Now;
            LogMessager.WriteInfo(string.Format("Success transfed {0} Android '{1}' to pc!", this.successCount, menuItemModel.MenuItemName));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Export, EventAction.TransferSuccessCountPC, DetailOp.Android, this.menuItemModel.ItemCategory.ToString(), this.successCount);
            base.OnTransferCountEvent(this.successCount, this.totalCount);
            base.RecoveryInitStatus();
            // Duration makes the span positive whichever way the subtraction goes. A start at 10.0
            // s and an end at 12.5 s logs 2.5.
            TimeSpan startSpan = new TimeSpan(startTime.Ticks);
            TimeSpan endSpan = new TimeSpan(endTime.Ticks);
            TimeSpan timeSpan = startSpan.Subtract(endSpan).Duration();
            LogMessager.WriteInfo("Export Time:" + timeSpan.TotalSeconds);
            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc end!", this.menuItemModel.MenuItemName));
        }

        // 导出结果计数更新进度条
        private void ExportSMS_TransferResultEvent(double count)
        {
            // count is the running number of exported messages. With 30 done out of 120 the bar
            // gets 25 percent. successCount follows it, so the final log and count event report
            // the last value received.
            this.successCount = (int)count;
            double percent = count / (double)this.totalCount * 100.0;
            base.OnTransferProgressEvent(percent);
        }

        // 单个文件传输信息回调转发
        private void ExportSMS_TransferFileInfoEvent(string FileName)
        {
            base.OnTransferFileInfoEvent(FileName);
        }

        // (Unused) 单条短信传输成功统计
        private void _httpSMS_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                // Adds one for each success report, whatever the count argument holds.
                this.successCount++;
            }
        }

        // (Unused) 进度透传
        private void _httpSMS_TransferProgressEvent(double progress)
        {
            base.OnTransferProgressEvent(progress);
        }

        private void _httpSMS_SingleTransferItemEvent(string itemName)
        {
            base.OnTransferFileInfoEvent(itemName);
        }
        private void exportDatas_TransferResultEvent(double successCount)
        {
            // Forwards a fraction from 0 to 1 rather than a percentage: 30 out of 120 gives 0.25.
            double progress = successCount / (double)this.totalCount;
            base.OnTransferProgressEvent(progress);
        }

        private void exportDatas_TransferFileInfoEvent(string FileName)
        {
            base.OnTransferFileInfoEvent(FileName);
        }

        public override void ImportToDevice()
        {
        }

        // 刷新：开启线程重新拉取并渲染数据
        public void Refresh()
        {
            // A second call while a refresh is running returns at once. IsRefreshData stays set
            // until GetDatas reaches its end, and the attachment loops break out as soon as they
            // see it.
            if (this.IsRefreshData)
            {
                return;
            }
            this.IsRefreshData = true;
            Thread thread = new Thread(new ThreadStart(delegate ()
            {
                this.GetDatas();
            }));
            thread.Name = "AndroidSMSRefreshThread";
            thread.Start();
        }

        // 删除选中的短信（支持按会话删除）
        public bool Delete()
        {
            // Returns false when nothing is listed, or when nothing is checked after the hint
            // below. The hint is the no-data message when the placeholder is visible and the
            // selection tip otherwise.
            if (this.DataItems == null ||
                this.DataItems.Count == 0)
            {
                return false;
            }
            LogMessager.WriteInfo("Delete SMS Start");
            this.successCount = 0;
            this.totalCount = 0;
            // Threads whose IsChecked is true or null (partly checked) are both taken.
            List<AndroidMessageDataModel> deleteItems = (
                from p in this.DataItems
                where p.IsChecked != false
                select p).ToList<AndroidMessageDataModel>();
            string message;
            // 校验是否选中删除项
            if (deleteItems == null ||
                deleteItems.Count == 0)
            {
                if (this.IsHasData == Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(
                        string.Format(
                            LanguageResManager.GetResourceValue("MSG_COM_delete"),
                            ToolsHelperView.MatchNoDataItemName(
                                this.menuItemModel.ItemCategory)),
                        ButtonType.Ok, false, "",
                        ImageType.Alert);
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(
                        LanguageResManager.GetResourceValue(
                            "iCloudBackup_View_Selected_Tips"),
                        ButtonType.Ok, false, "",
                        ImageType.Alert);
                }
                return false;
            }
            // A fully checked thread is deleted whole under the key "<Id>:THREAD" with its child
            // count. In a partly checked thread each checked message is keyed "<Id>:SMS" for
            // SMSType 0 or "<Id>:MMS" for 1, with value 1, and other types are left out. A fully
            // checked thread with id 7 and 12 messages adds only 7:THREAD = 12, though its checked
            // messages still add to totalCount. Dictionary.Add throws on a repeated key.
            this.deleteList = new Dictionary<string, int>();
            bool isDeleteAll = true;
            foreach (AndroidMessageDataModel conversation in deleteItems)
            {
                // isDeleteAll is reset for each thread. It stays true only when the thread is not
                // deleted whole, and then its checked messages are listed one by one.
                isDeleteAll = true;
                bool? isChecked = conversation.IsChecked;
                if (isChecked == true)
                {
                    this.deleteList.Add(conversation.Id + ":THREAD",
                        conversation._childCount);
                    isDeleteAll = false;
                }
                if (conversation.SMSList != null &&
                    conversation.SMSList.Count > 0)
                {
                    foreach (ChildMMSModel childMessage in conversation.SMSList)
                    {
                        if (childMessage.IsChecked)
                        {
                            this.totalCount++;
                            if (isDeleteAll)
                            {
                                message = string.Empty;
                                if (childMessage.SMSType == 0)
                                {
                                    message = "SMS";
                                }
                                else if (childMessage.SMSType == 1)
                                {
                                    message = "MMS";
                                }
                                if (!string.IsNullOrEmpty(message))
                                {
                                    this.deleteList.Add(
                                        childMessage.Id + ":" + message, 1);
                                }
                            }
                        }
                    }
                }
            }
            // totalCount counts checked messages only. Exactly one picks the singular confirmation
            // text.
            if (this.totalCount == 1)
            {
                message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
            }
            else
            {
                message = LanguageResManager.GetResourceValue(
                    "MSG_COM_Confirm_Before_Delete");
            }
            // Returns true whether or not the user confirmed. The deletion itself starts later,
            // and only after Yes, through SetSMSAApp.
            if (ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO, false,
                "", ImageType.Alert))
            {
                // 先把设备设为默认短信应用再删除（避免系统拒绝写操作）
                this.SetSMSAApp();
            }
            return true;
        }

        // 改变短信应用默认状态
        private void SetSMSAApp()
        {
            // When no Android device object can be found, nothing more happens and the delete is
            // not carried out. Otherwise the default app check runs on a background thread and
            // calls SetSMSApp_Completed when it finishes.
            ARDeviceInfo deviceInfo = this.GetDeviceInfo();
            if (deviceInfo != null)
            {
                Thread thread = new Thread(new ThreadStart(delegate ()
                {
                    SetAndroidSMSDefaultAppManager androidSMSDefaultAppManager = new SetAndroidSMSDefaultAppManager(deviceInfo);
                    androidSMSDefaultAppManager.CheckISSetSMSDefaultAppCompleteEvent +=
                        this.SetSMSApp_Completed;
                    androidSMSDefaultAppManager.CheckIsDefaultAPK();
                }));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void SetSMSApp_Completed(SetAndroidSMSDefaultAppManager setManager)
        {
            if (Application.Current != null)
            {
                // The completion event is raised by the manager created on the worker thread.
                // Invoke blocks that thread until ExecuteDeleteAction has returned on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.ExecuteDeleteAction();
                }));
            }
        }

        // 执行删除：弹进度框，窗口加载完成后开启线程调用设备 Delete 接口
        private void ExecuteDeleteAction()
        {
            ProgramCaches programCaches = ProgramCaches.getInstence();
            this.deleteWindow = new DeleteProgressWindow();
            string message = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
            this.SetDeleteTip(message, false);
            // The handler is attached before the window is opened, so the window's load event,
            // which starts the device delete, is caught. SetSMSApp is then called on a second
            // manager for the same device.
            this.deleteWindow.LoadSucessEvent +=
                this.deleteWindow_LoadSucessEvent;
            ToolsHelperView.OpenTipsWindow(this.deleteWindow,
                this.menuItemModel?.SerialNo);
            ARDeviceInfo deviceInfo = this.GetDeviceInfo();
            if (deviceInfo != null)
            {
                SetAndroidSMSDefaultAppManager androidSMSDefaultAppManager =
                    new SetAndroidSMSDefaultAppManager(deviceInfo);
                androidSMSDefaultAppManager.SetSMSApp();
            }
        }

        private ARDeviceInfo GetDeviceInfo()
        {
            // Follows the main window view model, the tab control view model and the current
            // Android device object in turn. A null at any step gives null.
            ARDeviceInfo arDevice = null;
            ProgramCaches programCaches = ProgramCaches.getInstence();
            if (programCaches.MainWindowVM != null)
            {
                MenuTabControlViewModel menuTabControlVM =
                    programCaches.MainWindowVM.MenuTabControlVM;
                if (menuTabControlVM != null)
                {
                    DeviceDataViewModel currAndroidDeviceObject =
                        menuTabControlVM.GetCurrAndroidDeviceObject();
                    if (currAndroidDeviceObject != null)
                    {
                        arDevice = currAndroidDeviceObject._arDevice;
                    }
                }
            }
            return arDevice;
        }

        private void deleteWindow_LoadSucessEvent()
        {
            Thread thread = new Thread(new ThreadStart(delegate ()
            {
                // The success handler adds each reported count to successCount, which Delete set
                // to zero and SetDeleteTip then shows. After the call the delete list, the cached
                // list and the last search text are dropped, the search box is cleared and Refresh
                // reloads from the device.
                this._httpSMS.SingleTransferSuccessEvent +=
                    this.communicateContact_SingleTransferSuccessEvent;
                this._httpSMS.Delete(this.deleteList);
                this._httpSMS.SingleTransferSuccessEvent -=
                    this.communicateContact_SingleTransferSuccessEvent;
                string message = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                this.SetDeleteTip(message, true);
                this.deleteList = null;
                this.cachesSMS = null;
                this.lastSearchData = "";
                ProgramCaches.getInstence().ARBaseView?.btn_Search.ClearText(false);
                this.Refresh();
            }));
            thread.Name = "DeleteMessageThread";
            thread.Start();
        }

        // 删除进度回调：统计成功条数
        private void communicateContact_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                this.successCount += count;
            }
        }

        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (Application.Current == null)
            {
                return;
            }
            // BeginInvoke returns before the window text changes, so successCount is read when the
            // queued action runs. For a success tip, 0 or 1 deleted items use the singular
            // description resource and 2 or more the plural one.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.deleteWindow != null)
                {
                    this.deleteWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    this.deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        this.deleteWindow.progressBorder.Visibility = Visibility.Hidden;
                        this.deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                        if (this.successCount <= 1)
                        {
                            this.deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), this.successCount);
                            return;
                        }
                        this.deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description_ComPlex"), this.successCount);
                    }
                }
            }), new object[0]);
        }

        public override int GetSelectCount()
        {
            // Counts checked messages across cachesSMS, the full loaded list, so messages hidden
            // by a search still count. The cache is built from DataItems when missing. Threads
            // with 3 and 2 checked messages give 5.
            if (this.cachesSMS == null && this.DataItems != null)
            {
                this.cachesSMS = this.DataItems.ToList<AndroidMessageDataModel>();
            }
            int checkedCount = 0;
            if (this.cachesSMS == null || this.cachesSMS.Count == 0)
            {
                return 0;
            }
            foreach (AndroidMessageDataModel conversation in this.cachesSMS)
            {
                foreach (ChildMMSModel childMessage in conversation.SMSList)
                {
                    if (childMessage.IsChecked)
                    {
                        checkedCount++;
                    }
                }
            }
            return checkedCount;
        }

        // 获取当前可操作的消息数据（考虑注册限制）
        private List<AndroidMessageDataModel> GetOperationItems(bool isAllItem, bool isToDevice)
        {
            // Builds copies of the threads to export or transfer and sets totalCount from them.
            // num is the free quota left for unregistered use. Every message taken lowers it, and
            // the thread that would go past it is cut to the remainder and sets IsExceedLimit.
            ProgramValidTools instance = ProgramValidTools.getInstance();

            // 判断是否被注册
            bool isRegister = SoftwareInfo.IsRegister;
            int num = instance.FreeItems;

            this.totalCount = 0;
            List<AndroidMessageDataModel> list = null;
            if (isAllItem)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    // 未注册：按剩余免费条数截取
                    list = new List<AndroidMessageDataModel>();
                    // Example with FreeItems 20 and threads of 8 and 15 messages. The first is
                    // taken whole, leaving num at 12. The second is rebuilt from its server model
                    // with only its first 12 messages, num drops to 0, and the loop stops at the
                    // next thread. Threads with a null SMSList are skipped.
                    foreach (AndroidMessageDataModel current in this.DataItems)
                    {
                        if (current.SMSList != null)
                        {
                            if (num <= 0)
                            {
                                break;
                            }
                            if (current.SMSList.Count > num)
                            {
                                instance.IsExceedLimit = true;
                                HttpThreadsEntity serverModel = current.ToServerceModel();
                                AndroidMessageDataModel limitModel = new AndroidMessageDataModel();
                                limitModel.ToLocalMessageModel(serverModel);
                                limitModel.IsChecked = current.IsChecked;
                                limitModel.SMSList.Clear();
                                limitModel.SMSList = new ObservableCollection<ChildMMSModel>(current.SMSList.ToList<ChildMMSModel>().GetRange(0, num));
                                list.Add(limitModel);
                                num = 0;
                            }
                            else
                            {
                                num -= current.SMSList.Count;
                                list.Add(current);
                            }
                        }
                    }
                }
                else
                {
                    list = this.DataItems.ToList<AndroidMessageDataModel>();
                }
            }
            else
            {
                list = new List<AndroidMessageDataModel>();
                AndroidMessageDataModel operationModel = null;
                if (this.DataItems != null)
                {
                    List<HttpSMSModel> removeList = new List<HttpSMSModel>();
                    List<AndroidMessageDataModel> dataItems = this.DataItems.ToList<AndroidMessageDataModel>();
                    bool isAdd = false;
                    foreach (AndroidMessageDataModel current in dataItems)
                    {
                        if (!SoftwareInfo.IsRegister && num == 0)
                        {
                            break;
                        }
                        // Both fully and partly checked threads are considered, but threads with
                        // isNeedAdd false are skipped. The copy is rebuilt from the server model,
                        // and _isNeedChangeChild is cleared before IsChecked is copied onto it.
                        if (current.IsChecked != false)
                        {
                            isAdd = false;
                            removeList.Clear();
                            HttpThreadsEntity serverModel = current.ToServerceModel();
                            if (current.isNeedAdd)
                            {
                                operationModel = new AndroidMessageDataModel();
                                operationModel.ToLocalMessageModel(serverModel);
                                operationModel._isNeedChangeChild = false;
                                operationModel.IsChecked = current.IsChecked;
                                if (operationModel.isNeedAdd)
                                {
                                    if (!isToDevice)
                                    {
                                        // 导出到电脑：只保留选中的短信
                                        if (current.SMSList != null)
                                        {
                                            if (operationModel.SMSList != null)
                                            {
                                                operationModel.SMSList.Clear();
                                            }
                                            // For the PC the copy's SMSList is replaced by the
                                            // checked messages of the shown thread, and a
                                            // registered copy is added even when none is checked.
                                            // Unregistered, 5 checked messages with num 3 keep the
                                            // first 3 and set num to 0, while 2 checked with num 3
                                            // keep both and leave num at 1. An unregistered thread
                                            // with no checked messages is not added.
                                            if (isRegister)
                                            {
                                                isAdd = true;
                                                operationModel.SMSList = new ObservableCollection<ChildMMSModel>(current.SMSList.Where(p => p.IsChecked));
                                            }
                                            else if (num > 0)
                                            {
                                                IEnumerable<ChildMMSModel> checkedList = current.SMSList.Where(p => p.IsChecked);
                                                if (checkedList != null && checkedList.Count<ChildMMSModel>() > 0)
                                                {
                                                    if (checkedList.Count<ChildMMSModel>() > num)
                                                    {
                                                        operationModel.SMSList = new ObservableCollection<ChildMMSModel>(checkedList.ToList<ChildMMSModel>().GetRange(0, num));
                                                        instance.IsExceedLimit = true;
                                                        num = 0;
                                                    }
                                                    else
                                                    {
                                                        operationModel.SMSList = new ObservableCollection<ChildMMSModel>(checkedList);
                                                        num -= operationModel.SMSList.Count;
                                                    }
                                                    isAdd = true;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // 传输到设备：从服务端模型中移除未选中的短信
                                        if (current.SMSList != null && operationModel.SMSList != null)
                                        {
                                            // For a device the copy's server model itself is
                                            // trimmed. The _id of each unchecked message is looked
                                            // up in _messageModel.smsList and every match is
                                            // removed, so the entity keeps only checked messages.
                                            for (int i = 0; i < current.SMSList.Count; i++)
                                            {
                                                if (operationModel._messageModel == null || operationModel._messageModel.smsList == null)
                                                {
                                                    break;
                                                }
                                                if (!current.SMSList[i].IsChecked)
                                                {
                                                    foreach (HttpSMSModel smsModel in operationModel._messageModel.smsList)
                                                    {
                                                        if (smsModel._id == current.SMSList[i].Id)
                                                        {
                                                            removeList.Add(smsModel);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (removeList.Count > 0)
                                        {
                                            foreach (HttpSMSModel smsModel in removeList)
                                            {
                                                operationModel._messageModel.smsList.Remove(smsModel);
                                            }
                                        }
                                        // Unregistered device copies are cut to the first num
                                        // remaining messages and are added only while quota
                                        // remains. A registered copy is always added.
                                        if (!SoftwareInfo.IsRegister)
                                        {
                                            if (operationModel._messageModel != null && operationModel._messageModel.smsList != null && num > 0)
                                            {
                                                if (operationModel._messageModel.smsList.Count > num)
                                                {
                                                    operationModel._messageModel.smsList = operationModel._messageModel.smsList.GetRange(0, num);
                                                    num = 0;
                                                    instance.IsExceedLimit = true;
                                                }
                                                else
                                                {
                                                    num -= operationModel._messageModel.smsList.Count;
                                                }
                                                isAdd = true;
                                            }
                                        }
                                        else
                                        {
                                            isAdd = true;
                                        }
                                    }
                                }
                                if (isAdd)
                                {
                                    list.Add(operationModel);
                                }
                            }
                        }
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Android message data is null.");
                }
            }
            // totalCount is summed from smsList for device transfers and from SMSList for PC
            // export. An empty result returns null, and both callers here check for it.
            if (list != null && list.Count<AndroidMessageDataModel>() > 0)
            {
                foreach (AndroidMessageDataModel current2 in list)
                {
                    if (isToDevice)
                    {
                        if (current2._messageModel != null &&
                            current2._messageModel.smsList != null)
                        {
                            this.totalCount += current2._messageModel.smsList.Count;
                        }
                    }
                    else if (current2.SMSList != null)
                    {
                        this.totalCount += current2.SMSList.Count;
                    }
                }
                LogMessager.WriteInfo("SMS Total Count:" + this.totalCount);
                return list.ToList<AndroidMessageDataModel>();
            }
            return null;
        }

        // 获取所有选中的消息线程模型
        public List<HttpThreadsEntity> GetSelectedItems()
        {
            // Returns only fully checked threads, as their server models without any filtering, so
            // unchecked messages inside them are included. Partly checked threads are left out.
            List<HttpThreadsEntity> result = new List<HttpThreadsEntity>();
            if (this.DataItems != null &&
                this.DataItems.Count > 0)
            {
                foreach (AndroidMessageDataModel item in this.DataItems)
                {
                    bool? isChecked = item.IsChecked;
                    if (isChecked == true)
                    {
                        result.Add(item._messageModel);
                    }
                }
            }
            return result;
        }

        // Android 到 Android：导入 APK 数据（上传附件并调用设备接口导入 SMS）
        public void AndroidDataToAndroidDevice(List<HttpThreadsEntity> importData)
        {
            if (importData != null &&
                importData.Count<HttpThreadsEntity>() > 0)
            {
                // When cloning is selected, EraseDevice is called on the target before anything is
                // uploaded.
                if (ProgramCaches.getInstence().IsCloneAndroidDevice)
                {
                    this._httpSMS.EraseDevice();
                }
                LogMessager.WriteInfo(
                    string.Format(
                        "AndroidDataToAndroidDevice method,Start Import {0},Count:{1}",
                        this.menuItemModel.MenuItemName,
                        importData.Count<HttpThreadsEntity>()));
                // The three handlers forward import results and item names to the base events
                // while Import runs, and are detached afterwards.
                this._httpSMS.SingleTransferSuccessEvent +=
                    this.ad_SingleTransferSuccessEvent;
                this._httpSMS.SingleTransferItemEvent +=
                    this.ad_SingleTransferItemEvent;
                this._httpSMS.TransferProgressEvent +=
                    this.ad_TransferProgressEvent;
                try
                {
                    LogMessager.WriteInfo("Start upload sms atta.");
                    foreach (HttpThreadsEntity conversation in importData)
                    {
                        if (conversation.smsList != null)
                        {
                            // 上传每个消息中的所有附件到设备
                            foreach (HttpSMSModel sms in conversation.smsList)
                            {
                                if (sms.partList != null && sms.partList.Count > 0)
                                {
                                    // An exception inside one message's parts is logged and the
                                    // rest of that message's parts are skipped. The next message
                                    // carries on.
                                    try
                                    {
                                        foreach (HttpPartModel part in sms.partList)
                                        {
                                            // Parts with more than four bytes are uploaded from
                                            // memory, and parts without bytes but with a name are
                                            // uploaded by that name. A "0000" reply means success
                                            // and the returned name replaces part.name; any other
                                            // reply clears it. _data is then dropped so the entity
                                            // no longer holds the bytes.
                                            if (part._data != null &&
                                                part._data.Length > 4)
                                            {
                                                // 首次上传附件
                                                string uploadedName;
                                                if (this._httpSMS.UploadSMSAtta(part, out uploadedName) == "0000")
                                                {
                                                    part.name = uploadedName;
                                                }
                                                else
                                                {
                                                    part.name = "";
                                                }
                                            }
                                            else if (!string.IsNullOrEmpty(
                                                part.name))
                                            {
                                                // 按名称复传
                                                string uploadedName;
                                                if (this._httpSMS.UploadSMSAtta(part, out uploadedName) == "0000")
                                                {
                                                    part.name = uploadedName;
                                                }
                                                else
                                                {
                                                    part.name = "";
                                                }
                                            }
                                            part._data = null;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogMessager.WriteInfo(
                                            string.Format(
                                                "Message:{0},Stack:{1}",
                                                ex.Message, ex.StackTrace));
                                    }
                                }
                            }
                        }
                    }
                    LogMessager.WriteInfo("End upload sms atta.");
                }
                catch (Exception)
                {
                    LogMessager.WriteInfo("Upload SMS attach failed.");
                }
                try
                {
                    // 上传完成后再执行实际导入 SMS
                    LogMessager.WriteInfo(
                        "Start import sms to android.");
                    // Distinct runs before Import only when the user selected it. After the import
                    // the handlers are removed, the base status is reset and the device client is
                    // disposed.
                    if (ProgramCaches.getInstence().IsDistinctSelect)
                    {
                        this._httpSMS.Distinct();
                    }
                    this._httpSMS.Import(importData);
                    this._httpSMS.SingleTransferSuccessEvent -=
                        this.ad_SingleTransferSuccessEvent;
                    this._httpSMS.SingleTransferItemEvent -=
                        this.ad_SingleTransferItemEvent;
                    this._httpSMS.TransferProgressEvent -=
                        this.ad_TransferProgressEvent;
                    base.RecoveryInitStatus();
                    this._httpSMS.DisposeAndroidCommunicate();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                }
                LogMessager.WriteInfo(
                    string.Format(
                        "AndroidDataToAndroidDevice method,Start Import {0},Count:{1}",
                        this.menuItemModel.MenuItemName,
                        importData.Count<HttpThreadsEntity>()));
            }
        }

        private void ad_TransferProgressEvent(double progress)
        {
        }

        // 导入：更新当前导入的短信线程条目
        private void ad_SingleTransferItemEvent(string itemName)
        {
            base.OnTransferFileInfoEvent(itemName);
        }

        // 导入结果回调：通知导入结果和成功条数
        private void ad_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            // Passes the success flag and the count to the base import result event. The total
            // argument is not used.
            base.OnImportResultEvent(isSucess, count);
        }

        // 获取要传输到设备的会话数据（含附件数据）
        public List<HttpThreadsEntity> GetToDeviceContent(bool isAllItem)
        {
            // Uses the device form of GetOperationItems, so each HttpThreadsEntity returned holds
            // only checked messages. The client is disposed once the threads are collected.
            List<AndroidMessageDataModel> operationItems = this.GetOperationItems(isAllItem, true);
            if (operationItems == null || operationItems.Count == 0)
            {
                return null;
            }
            List<HttpThreadsEntity> threads = new List<HttpThreadsEntity>();
            foreach (AndroidMessageDataModel conversation in operationItems)
            {
                if (conversation._messageModel != null)
                {
                    foreach (HttpSMSModel sms in conversation._messageModel.smsList)
                    {
                        if (sms.partList != null &&
                            sms.partList.Count > 0)
                        {
                            // 读取每个附件的二进制数据用于打包
                            foreach (HttpPartModel part in sms.partList)
                            {
                                // Parts without bytes are downloaded now and kept in part._data.
                                // CreateDataModel and an Android upload then find the bytes
                                // already present.
                                if (part._data == null)
                                {
                                    part._data =
                                        this._httpSMS.GetMsgAttachment(
                                            part.attachmentUrl);
                                }
                            }
                        }
                    }
                    threads.Add(conversation._messageModel);
                }
            }
            base.RecoveryInitStatus();
            this._httpSMS.DisposeAndroidCommunicate();
            return threads;
        }

        // 将选中的短信写入目标 iOS 备份
        public override void MoveToIOSDevice(bool isAll)
        {
            // Each Android thread becomes one iOS chat model, and a null result from
            // CreateDataModel is dropped. The target database is opened only when there is
            // something to write, using the target iOS version and backup path from
            // InfoHelpSingle.
            List<SMSChatModel> chats = new List<SMSChatModel>();
            List<HttpThreadsEntity> toDeviceContent = GetToDeviceContent(isAll);
            if (toDeviceContent != null &&
                toDeviceContent.Count > 0)
            {
                foreach (HttpThreadsEntity conversation in toDeviceContent)
                {
                    SMSChatModel chatModel = this.CreateDataModel(conversation);
                    if (chatModel != null)
                    {
                        chats.Add(chatModel);
                    }
                }
            }
            InfoHelpSingle infoHelpSingle = InfoHelpSingle.CreateInstence();
            if (chats.Count > 0)
            {
                SMSDataDAL smsTable = new SMSDataDAL(infoHelpSingle.TargetIOSVersion);
                smsTable.InitNormalDataBase(infoHelpSingle.TargetBackupPath);
                new MessageRecoverDetail(smsTable).StartInsertData(chats);
            }
        }

        // 将单个会话转换为 iOS 本地数据模型
        public SMSChatModel CreateDataModel(HttpThreadsEntity item)
        {
            SMSChatModel chatModel = new SMSChatModel();
            // More than one recipient makes a group chat named "chat" plus 18 random digits, with
            // GUID "SMS;+;" followed by that name. One recipient uses "SMS;-;" followed by the
            // number. With no recipients the chat gets no GUID or identifier.
            if (item.recipients != null && item.recipients.Count > 1)
            {
                string chatName = "chat" + this.GetRandomChat();
                chatModel.ChatGuid = "SMS;+;" + chatName;
                chatModel.CacheRoomNames = chatName;
                chatModel.ChatIdentifier = chatName;
                foreach (string recipient in item.recipients)
                {
                    if (!string.IsNullOrEmpty(recipient))
                    {
                        chatModel.AddressList.Add(recipient);
                    }
                }
            }
            else if (item.recipients != null && item.recipients.Count == 1)
            {
                if (!string.IsNullOrEmpty(item.recipients[0]))
                {
                    chatModel.AddressList.Add(item.recipients[0]);
                }
                // An empty single recipient is left out of AddressList but is still used in the
                // GUID and identifier.
                chatModel.ChatGuid = "SMS;-;" + item.recipients[0];
                chatModel.ChatIdentifier = item.recipients[0];
            }
            chatModel.HandleService = "SMS";
            foreach (HttpSMSModel sms in item.smsList)
            {
                MessageModel messageModel = new MessageModel();
                messageModel.MsgText = sms.body;
                // IsRead is 1 only for incoming messages. Outgoing messages and messages of
                // unknown type are marked sent and unread.
                if (sms.type == 1)
                {
                    // 接收消息 1
                    messageModel.IsFromMe = 0;
                    messageModel.IsSent = 0;
                    messageModel.IsRead = 1;
                }
                else if (sms.type == 2)
                {
                    // 发送消息 2
                    messageModel.IsFromMe = 1;
                    messageModel.IsSent = 1;
                    messageModel.IsRead = 0;
                }
                else
                {
                    // 其他类型按发送处理
                    messageModel.IsFromMe = 1;
                    messageModel.IsSent = 1;
                    messageModel.IsRead = 0;
                }
                double seconds = 0.0;
                DateTime dateFromTimeStamp;
                // Android dates can be in milliseconds. Any value longer than 10 digits is divided
                // down to 10 digits of seconds. For example, 1600000000123 has 13 digits, so it is
                // divided by 1000 to give 1600000000.123. The date is a double, so the milliseconds
                // stay as a fraction of a second.
                if (sms.date.ToString().Length > 10)
                {
                    int extraDigits = sms.date.ToString().Length - 10;
                    string divisorText = "1";
                    for (int i = 0; i < extraDigits; i++)
                    {
                        divisorText += "0";
                    }
                    // The divisor is built as text: 3 extra digits give "1000". The seconds then
                    // pass through CommonTool's 1970 and 2001 timestamp helpers to become MsgDate.
                    seconds = sms.date / Convert.ToInt32(divisorText);
                }
                else
                {
                    seconds = sms.date;
                }
                dateFromTimeStamp = CommonTool.GetDateTimeFromTimeStamp1970(seconds);
                messageModel.MsgDate = CommonTool.Get2001TimeStampFromDate(dateFromTimeStamp);
                messageModel.Service = "SMS";
                if (sms.partList != null && sms.partList.Count > 0)
                {
                    int partNumber = 1;
                    foreach (HttpPartModel part in sms.partList)
                    {
                        string partText = "";
                        // Parts are matched on the lower-cased content type. Any type containing
                        // application or smil is skipped entirely and does not use up partNumber.
                        string contentType = part.ct.ToLower();
                        if (!contentType.Contains("application") && !contentType.Contains("smil"))
                        {
                            bool isTextPart = false;
                            SqliteDAO.Model.AttachmentModel attachmentModel = null;
                            if (contentType.Contains("image") || contentType.Contains(".jpeg") || contentType.Contains(".bmp") || contentType.Contains(".jpg") || contentType.Contains(".png"))
                            {
                                // 图片附件
                                attachmentModel = new SqliteDAO.Model.AttachmentModel();
                                if (!string.IsNullOrEmpty(part.cl))
                                {
                                    // With a content location and a JPEG type, the name is the
                                    // upper-cased location plus the subtype: cl "img1" with ct
                                    // "image/jpeg" gives "IMG1.jpeg", and UtiName becomes
                                    // "public.jpeg". Other images keep cl as it is, or partname
                                    // when cl is empty.
                                    if (part.ct.Contains("jpeg"))
                                    {
                                        string transferName = string.Format("{0}.{1}", part.cl.ToUpper(), part.ct.Substring(part.ct.IndexOf('/') + 1));
                                        attachmentModel.TransferName = transferName;
                                    }
                                    else
                                    {
                                        attachmentModel.TransferName = part.cl;
                                    }
                                }
                                else
                                {
                                    attachmentModel.TransferName = part.partname;
                                }
                                attachmentModel.UtiName = string.Format("{0}.{1}", "public", part.ct.Substring(part.ct.IndexOf('/') + 1));
                                attachmentModel.MimeType = part.ct;
                                // Attachment messages carry the single object replacement
                                // character as their text, in place of the attachment.
                                partText = "￼";
                            }
                            else if (contentType.Contains("text") || contentType.Contains("plain"))
                            {
                                // 文本类型
                                isTextPart = true;
                                // Text parts carry no attachment model. isTextPart sends them to the
                                // text-only branch below.
                                partText = part.text;
                            }
                            else if (contentType.Contains("audio") || contentType.Contains(".mp3") || contentType.Contains(".org") || contentType.Contains(".aac") || contentType.Contains(".amr"))
                            {
                                // 音频附件
                                attachmentModel = new SqliteDAO.Model.AttachmentModel();
                                // Every audio part is labelled as AMR with a fixed name and MIME
                                // type, whatever its own content type.
                                attachmentModel.UtiName = "org.3gpp.adaptive-multi-rate-audio";
                                attachmentModel.TransferName = "Audio Message.amr";
                                attachmentModel.MimeType = "audio/amr";
                                partText = "￼";
                            }
                            else if (contentType.Contains("video") || contentType.Contains(".mp4") || contentType.Contains(".wmv") || contentType.Contains(".3gp") || contentType.Contains(".mov"))
                            {
                                // 视频附件
                                attachmentModel = new SqliteDAO.Model.AttachmentModel();
                                // Video parts always get the QuickTime UTI but keep their own MIME
                                // type and name.
                                attachmentModel.UtiName = "com.apple.quicktime-movie";
                                if (!string.IsNullOrEmpty(part.cl))
                                {
                                    attachmentModel.TransferName = part.cl;
                                }
                                else
                                {
                                    attachmentModel.TransferName = part.partname;
                                }
                                attachmentModel.MimeType = part.ct;
                                partText = "￼";
                            }
                            else if (contentType.Contains(".gif"))
                            {
                                // GIF动态图
                                attachmentModel = new SqliteDAO.Model.AttachmentModel();
                                attachmentModel.UtiName = "com.compuserve.gif";
                                if (!string.IsNullOrEmpty(part.cl))
                                {
                                    attachmentModel.TransferName = part.cl;
                                }
                                else
                                {
                                    attachmentModel.TransferName = part.partname;
                                }
                                attachmentModel.MimeType = "image/gif";
                                partText = "￼";
                            }
                            // partNumber == 1 means no part of this message has been placed yet. The
                            // first part, text or attachment, fills the original messageModel.
                            // Every later part becomes its own message, copied from it by
                            // CreateAttaModel.
                            if (isTextPart)
                            {
                                // 文本类型直接作为消息添加
                                if (partNumber == 1)
                                {
                                    messageModel.MsgText = partText;
                                    partNumber++;
                                    chatModel.MsgModelList.Add(messageModel);
                                }
                                else
                                {
                                    MessageModel partMessage = this.CreateAttaModel(messageModel, partText, false);
                                    if (partMessage != null)
                                    {
                                        chatModel.MsgModelList.Add(partMessage);
                                    }
                                }
                            }
                            else
                            {
                                // Bytes fetched earlier, for example by GetToDeviceContent, are
                                // reused; otherwise they are downloaded now and kept on the part.
                                // Four bytes or fewer count as no data, and a part with no data is
                                // dropped without producing any message.
                                if (part._data != null)
                                {
                                    // 附件类型：使用已有数据或从设备读取
                                    attachmentModel.AttaData = part._data;
                                }
                                else
                                {
                                    part._data = this._httpSMS.GetMsgAttachment(part.attachmentUrl);
                                    if (part._data != null && part._data.Count<byte>() > 4)
                                    {
                                        attachmentModel.AttaData = part._data;
                                    }
                                }
                                if (attachmentModel.AttaData != null)
                                {
                                    // Each attachment gets a new upper-case GUID. Incoming
                                    // attachments take the message date as StartDate and outgoing
                                    // ones 0.
                                    string attachmentGuid = Guid.NewGuid().ToString().ToUpper();
                                    attachmentModel.AttGUID = attachmentGuid;
                                    attachmentModel.CreateDate = messageModel.MsgDate;
                                    attachmentModel.IsOutgoing = messageModel.IsFromMe;
                                    if (attachmentModel.IsOutgoing == 0)
                                    {
                                        attachmentModel.StartDate = messageModel.MsgDate;
                                    }
                                    else
                                    {
                                        attachmentModel.StartDate = 0L;
                                    }
                                    Thread.Sleep(1);
                                    // Two names from GetAttaDirectory form the outer and inner
                                    // folders, and the inner one is drawn again if the two match.
                                    // The Sleep(1) calls space the draws apart in time.
                                    string outerFolder = this.GetAttaDirectory();
                                    Thread.Sleep(1);
                                    string innerFolder = this.GetAttaDirectory();
                                    if (outerFolder == innerFolder)
                                    {
                                        innerFolder = this.GetAttaDirectory();
                                    }
                                    if (attachmentModel.TransferName.StartsWith("/"))
                                    {
                                        attachmentModel.TransferName = Path.GetFileName(attachmentModel.TransferName);
                                    }
                                    // Example: outer "3c", inner "7a" and a GUID give
                                    // ~/Library/SMS/Attachments/3c/7a/<GUID>/IMG1.jpeg. A
                                    // TransferName starting with "/" is first cut down to its file
                                    // name.
                                    attachmentModel.FileName = string.Format("{0}/{1}/{2}/{3}/{4}", new object[]
                                    {
                                        "~/Library/SMS/Attachments",
                                        outerFolder,
                                        innerFolder,
                                        attachmentGuid,
                                        attachmentModel.TransferName
                                    });
                                    attachmentModel.TransferState = 5;
                                    // When the first placed part is an attachment, the original
                                    // message becomes an attachment message whose text is the
                                    // replacement character.
                                    if (partNumber == 1)
                                    {
                                        // 将第一个attachment对象添加到messageModel中
                                        messageModel.IsAttachments = true;
                                        if (messageModel.AttachmentList == null)
                                        {
                                            messageModel.AttachmentList = new List<SqliteDAO.Model.AttachmentModel>();
                                        }
                                        messageModel.MsgText = partText;
                                        messageModel.AttachmentList.Add(attachmentModel);
                                        partNumber++;
                                        chatModel.MsgModelList.Add(messageModel);
                                    }
                                    else
                                    {
                                        // Each later attachment becomes a separate message with
                                        // the same date and direction, holding one attachment.
                                        MessageModel partMessage = this.CreateAttaModel(messageModel, partText, true);
                                        partMessage.AttachmentList.Add(attachmentModel);
                                        if (partMessage != null)
                                        {
                                            chatModel.MsgModelList.Add(partMessage);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A message with parts is added only through the part branches above. One
                    // whose parts were all skipped or had no data is not added at all. A message
                    // without parts is added once below.
                    continue;
                }
                chatModel.MsgModelList.Add(messageModel);
            }
            // Sorted by date. LINQ OrderBy keeps equal dates in insertion order, so the messages
            // split from one MMS stay in part order.
            chatModel.MsgModelList = (
                from m in chatModel.MsgModelList
                orderby m.MsgDate
                select m).ToList<MessageModel>();
            return chatModel;
        }

        // 创建单个消息模型
        private MessageModel CreateAttaModel(MessageModel currentModel, string body, bool isAttach)
        {
            // Copies direction, read state and date from the message being split. AttachmentList
            // always starts empty and IsAttachments follows the flag.
            MessageModel messageModel = new MessageModel();
            messageModel.MsgText = body;
            messageModel.IsFromMe = currentModel.IsFromMe;
            messageModel.IsSent = currentModel.IsSent;
            messageModel.IsRead = currentModel.IsRead;
            messageModel.MsgDate = currentModel.MsgDate;
            messageModel.Service = "SMS";
            if (messageModel.AttachmentList == null)
            {
                messageModel.AttachmentList = new List<SqliteDAO.Model.AttachmentModel>();
            }
            messageModel.IsAttachments = isAttach;
            return messageModel;
        }
        // 生成随机数
        private string GetRandomChat()
        {
            // One Random is shared by all calls, so calls in quick succession give different digits.
            Random random = this.chatRandom;
            string digits = "";
            for (int i = 0; i < 18; i++)
            {
                // Next(0, 10) gives a digit from 0 to 9, so the result is 18 decimal digits.
                int digit = random.Next(0, 10);
                digits += digit.ToString();
            }
            return digits;
        }

        private string GetAttaDirectory()
        {
            // Returns two characters, a digit and then a letter, such as "3c". The comma-separated
            // lists are split into single-character strings, and a new Random is created for each
            // of the two picks.
            char[] separator = ",".ToCharArray();
            string digitChars = "0,1,2,3,4,5,6,7,8,9";
            string letterChars = "a,b,c,d,e,f";
            string[] digits = digitChars.Split(separator, digitChars.Length);
            string[] letters = letterChars.Split(separator, letterChars.Length);
            string prefix = "";
            Random random = new Random();
            int index = random.Next(0, digits.Length - 1);
            // randomIndex holds the last index drawn by either pick. A draw equal to it is
            // repeated up to two more times, so consecutive calls tend to differ. The letter draw
            // is compared with the digit index stored just before it, not with the previous
            // letter.
            if (this.randomIndex == index)
            {
                index = random.Next(0, digits.Length - 1);
                if (this.randomIndex == index)
                {
                    index = random.Next(0, digits.Length - 1);
                }
            }
            this.randomIndex = index;
            string digitPart = prefix + digits[index];
            Random letterRandom = new Random();
            index = letterRandom.Next(0, letters.Length - 1);
            if (this.randomIndex == index)
            {
                index = letterRandom.Next(0, letters.Length - 1);
                if (this.randomIndex == index)
                {
                    index = letterRandom.Next(0, letters.Length - 1);
                }
            }
            this.randomIndex = index;
            return digitPart + letters[index];
        }

        // Android SMS 顶部搜索
        public override bool SearchData(string searchContent)
        {
            // Repeating the previous query returns false without changing the list. The first
            // search copies the full list into cachesSMS, and all filtering reads from that copy.
            if (searchContent == this.lastSearchData)
            {
                return false;
            }
            this.lastSearchData = searchContent;
            if (this.cachesSMS == null)
            {
                this.cachesSMS = this.DataItems.ToList<AndroidMessageDataModel>();
            }
            if (Application.Current == null)
            {
                return false;
            }
            // An empty query restores the full list from the cache, unselects every thread, then
            // discards the cache so the next search copies the list afresh. It returns true even
            // when the restored list is empty.
            if (String.IsNullOrEmpty(searchContent))
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            this.DataItems.Clear();
                            foreach (AndroidMessageDataModel conversation in
                                this.cachesSMS)
                            {
                                conversation.IsSelected = false;
                                this.DataItems.Add(conversation);
                            }
                            cachesSMS.Clear();
                            cachesSMS = null;
                        }));
                    if (this.DataItems.Count > 0)
                    {
                        this.IsHasData = Visibility.Collapsed;
                        this.DataItems.First<
                            AndroidMessageDataModel>().IsSelected = true;
                    }
                    else
                    {
                        this.IsHasData = Visibility.Visible;
                    }
                }
                this.ChildCheckBoxIsCheckedChangedEvent();
                return true;
            }
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.DataItems.Clear();
                }));
            }
            // The query "Jo Hn" becomes "john" and matches a thread named "John Smith" or a
            // message containing "JOHN". Matching threads are unselected and added in cache order.
            searchContent = searchContent.ToLower().Replace(" ", "");
            foreach (AndroidMessageDataModel conversation in this.cachesSMS)
            {
                // Thread names, contents and searchContent are lower-cased with spaces removed. A
                // thread matches on its name or on the first message whose content contains the
                // text.
                if (conversation.ThreadsName.ToLower().Replace(" ", "").Contains(
                    searchContent))
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            conversation.IsSelected = false;
                            this.DataItems.Add(conversation);
                        }));
                    }
                }
                else if (conversation.SMSList != null &&
                         conversation.SMSList.Count > 0)
                {
                    ChildMMSModel childMMSModel = null;
                    foreach (ChildMMSModel childMessage in
                        conversation.SMSList)
                    {
                        if (!string.IsNullOrEmpty(
                            childMessage.MessageContent) && childMessage.MessageContent.ToLower().Replace(" ", "")
                                .Contains(searchContent))
                        {
                            childMMSModel = childMessage;
                            break;
                        }
                    }
                    if (childMMSModel != null)
                    {
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                conversation.IsSelected = false;
                                this.DataItems.Add(conversation);
                            }));
                        }
                    }
                }
            }
            // Returns true only when at least one thread matched. The first match is then selected
            // and the select-all box is recounted over the filtered list.
            if (this.DataItems != null && this.DataItems.Count > 0)
            {
                this.IsHasData = Visibility.Collapsed;
            }
            else
            {
                this.IsHasData = Visibility.Visible;
            }
            if (this.DataItems != null && this.DataItems.Count > 0)
            {
                this.DataItems.First<AndroidMessageDataModel>().IsSelected = true;
            }
            if (this.DataItems.Count > 0)
            {
                this.ChildCheckBoxIsCheckedChangedEvent();
                return true;
            }
            return false;
        }

        public override void PreViewData()
        {
        }

        // 跳过：标记并跳过当前传输/导入操作
        public override void SkipCommand()
        {
            // ReStartCommand runs first so an operation waiting on the pause signal is released.
            // Then IsSkip is set and the client is told to skip.
            this.ReStartCommand();
            this.IsSkip = true;
            if (this._httpSMS != null)
            {
                this._httpSMS.SkipCommand();
            }
        }

        // 暂停：暂停 APK 操作
        public override void PauseCommand()
        {
            // Sets the flag and pauses the client. ReStartCommand undoes both.
            this.IsSuspend = true;
            if (this._httpSMS != null)
            {
                this._httpSMS.PauseCommand();
            }
        }

        // 重启当前操作（恢复等待）
        public override void ReStartCommand()
        {
            this.IsSuspend = false;
            // Setting base.autoReset releases a wait on it, and StartCommand resumes the client.
            if (base.autoReset != null)
            {
                base.autoReset.Set();
            }
            if (this._httpSMS != null)
            {
                this._httpSMS.StartCommand();
            }
        }

        // 将所有消息线程名称写入跳过项
        public override void WriteSkipItem()
        {
            // Every thread now listed is recorded as skipped by its name, so during an active
            // search only the matches are recorded.
            if (this.DataItems != null && this.DataItems.Count > 0)
            {
                foreach (AndroidMessageDataModel conversation in this.DataItems)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(conversation.ThreadsName);
                }
            }
        }
    }
}
