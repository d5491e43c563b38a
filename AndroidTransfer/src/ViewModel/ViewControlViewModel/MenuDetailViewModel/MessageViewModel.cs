/*
 * Drives the message pane for one connected device. It reads SMS and iMessage chats from a local
 * backup of that device and exposes them as bindable WPF collections and controls. The constructor
 * looks up the device, subscribes to backup-completion, language, theme and encryption events, and
 * starts a backup unless one is already running. When the backup completes, the handler checks
 * encryption, creates an SMSDataDAL and calls GetDatas; its background thread turns every chat the
 * DAL reports into an SMSContactModel in CachesSMS, and LoadSMSDataToView then copies that cache
 * into SMSDataList. CachesSMS holds every loaded chat while SMSDataList holds what the view shows,
 * so search and sort rebuild SMSDataList, and "export all" reads CachesSMS. Selecting a chat calls
 * GetContactMessages, which renders a first page into MessageList and records _loadedMsgCount so
 * ChangeMessageListData can append further pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using System.Collections.ObjectModel;
using SyncLibrary.CPod;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;
using System.Windows.Media;
using System.Windows.Documents;
using System.Threading;
using System.Data.SQLite;
using System.Data;
using System.Windows.Controls.Primitives;
using System.IO;
using ToolsHelper;
using AdHttpCommLibrary.Model;
using System.Collections;
using AndroidTransfer.Transfer;
using SqliteDAO.Utility;
using ToolsHelper.Tool;
using System.Diagnostics;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class MessageViewModel : DetailManagerBase,IRefreshAndDel
    {
        /// <summary>
        /// Read from the backup in GetDatas once at least one chat has loaded, and reused by
        /// Radio_UpdateLanguageEvent to reformat the tip text without reading the backup again.
        /// </summary>
        DateTime backupTime;
        /// <summary>
        /// Backup folder of this device, computed in the constructor from SerialNumberForHashing.
        /// GetDatas recomputes it if it is empty and also pushes it into SMSDAL. The SMSDataDAL
        /// constructor and the encryption check both read it.
        /// </summary>
        private string currentDeviceBackupPath = "";

        #region 字段 属性
        /// <summary>
        /// Stays null until BackupManager_BackupCompleteNoticeEvent creates it. GetDatas
        /// dereferences SMSDAL without a null check, so GetDatas must only run after that handler
        /// has set it.
        /// </summary>
        private SMSDataDAL _smsDAL = null;
        /// <summary>
        /// 数据访问
        /// </summary>
        public SMSDataDAL SMSDAL
        {
            get{ return _smsDAL; }
            set { _smsDAL = value; }
        }

        public List<SMSChatModel> _smsChatList = null;

        /// <summary>
        /// Messages of the chat selected last, filled by GetContactMessages. ChangeMessageListData
        /// reads its Count directly, so GetContactMessages must have completed at least once before
        /// paging is requested.
        /// </summary>
        private List<SqliteDAO.Model.MessageModel> _smsMessageList = null;

        /// <summary>
        /// Set synchronously in GetContactMessages before its worker thread starts.
        /// CreateMessageModel uses it as each bubble's ParentChatModel, and ChangeMessageListData
        /// reads its ServiceName to choose iMessage colours.
        /// </summary>
        private SMSContactModel _currContactItem = null;

        /// <summary>
        /// Number of source messages of _smsMessageList already rendered into MessageList.
        /// </summary>
        private int _loadedMsgCount = 0;

        /// <summary>
        /// Holds a deferred LINQ query from GetSelectCount, not a copy. Each enumeration re-reads
        /// the IsCheck flags of the current SMSDataList. ExportToPC sets it back to null.
        /// </summary>
        private IEnumerable<SMSContactModel> _selectMsgList = null;

        /// <summary>
        /// 替身
        /// </summary>
        public Border TempLBorder = null;
        /// <summary>
        /// 替身
        /// </summary>
        public Border TempRBorder = null;

        private string _backupProgressTips = string.Empty;
        /// <summary>
        /// 无数据时，备份进度提示
        /// </summary>
        public string BackupProgressTips
        {
            get { return _backupProgressTips; }
            set
            {
                _backupProgressTips = value;
                this.OnPropertyChanged("BackupProgressTips");
            }
        }

        /// <summary>
        /// Visible when GetDatas finds at least one chat in the cache and Collapsed when the cache
        /// is empty, the opposite of IsHasData.
        /// </summary>
        private Visibility _isShowControl = Visibility.Collapsed;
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
        /// Bubble colour for the sent side. CreateAttachemntContent and CreateMsgTextControl set it
        /// to "#1bb0f4" for iMessage and "#5bda2c" otherwise.
        /// </summary>
        private string _bgColor = string.Empty;
        public string BgColor
        {
            get { return _bgColor; }
            set
            {
                _bgColor = value;
                OnPropertyChanged("BgColor");
            }
        }

        /// <summary>
        /// Each Create* method assigns a new ContentControl here instead of appending. When several
        /// elements are built in a row, only the last one for each side stays bound.
        /// </summary>
        private ContentControl _leftControl=null;
        public ContentControl LeftControl
        {
            get { return _leftControl; }
            set
            {
                _leftControl = value;
                OnPropertyChanged("LeftControl");
            }
        }

        private ContentControl _rightControl=null;
        public ContentControl RightControl
        {
            get { return _rightControl; }
            set
            {
                _rightControl = value;
                OnPropertyChanged("RightControl");
            }
        }

        private ContentControl _leftImageControl = null;
        public ContentControl LeftImageControl
        {
            get { return _leftImageControl; }
            set
            {
                _leftImageControl = value;
                OnPropertyChanged("LeftImageControl");
            }
        }

        private ContentControl _rightImageControl = null;
        public ContentControl RightImageControl
        {
            get { return _rightImageControl; }
            set
            {
                _rightImageControl = value;
                OnPropertyChanged("RightImageControl");
            }
        }

        /// <summary>
        /// Tail image of a sent-side bubble, chosen together with BgColor. The blue image goes with
        /// iMessage and the green image with everything else.
        /// </summary>
        private BitmapSource _iMsgImage=null;
        public BitmapSource IMsgImage
        {
            get { return _iMsgImage; }
            set
            {
                _iMsgImage = value;
                OnPropertyChanged("IMsgImage");
            }
        }

        /// <summary>
        /// 通讯录数据 临时保存数据
        /// </summary>
        private List<SMSContactModel> CachesSMS = new List<SMSContactModel>();

        /// <summary>
        /// The list the view binds to. LoadSMSDataToView and SearchData refill it item by item from
        /// CachesSMS, while SortByDate replaces the whole instance through this setter. The change
        /// notification is therefore what makes bindings pick up a sort.
        /// </summary>
        private ObservableCollection<SMSContactModel> _smsDataList = new ObservableCollection<SMSContactModel>();
        /// <summary>
        /// 通讯录数据
        /// </summary>
        public ObservableCollection<SMSContactModel> SMSDataList
        {
            get { return _smsDataList; }
            set 
            {
                _smsDataList = value; 
                OnPropertyChanged("SMSDataList");
            }
        }

        /// <summary>
        /// Bubbles of the selected chat. GetContactMessages clears it on each new selection, and
        /// every add goes through the dispatcher.
        /// </summary>
        private ObservableCollection<SMessageModel> _messageList = new ObservableCollection<SMessageModel>();
        /// <summary>
        /// 短信列表
        /// </summary>
        public ObservableCollection<SMessageModel> MessageList
        {
            get { return _messageList; }
            set 
            {
                _messageList = value;
                OnPropertyChanged("MessageList");
            }
        }

        /// <summary>
        /// CreateSortMessageListHeader fills this with two entries: name (selected initially) and
        /// date.
        /// </summary>
        private ObservableCollection<OperateViewModel> _sortMessageBackupList = new ObservableCollection<OperateViewModel>();
        /// <summary>
        /// 标题头排序列
        /// </summary>
        public ObservableCollection<OperateViewModel> SortMessageBackupList
        {
            get { return _sortMessageBackupList; }
            set
            {
                _sortMessageBackupList = value;
                OnPropertyChanged("SortMessageBackupList");
            }
        }

        /// <summary>
        /// Initial text until CreateSortMessageListHeader or a language change copies the selected
        /// entry's OperateName in.
        /// </summary>
        private string _sortMessageType = "Sort by name";
        /// <summary>
        /// 标题头选择类型
        /// </summary>
        public string SortMessageType
        {
            get { return _sortMessageType; }
            set
            {
                _sortMessageType = value;
                OnPropertyChanged("SortMessageType");
            }
        }


        private ICommand _importCommand;
        /// <summary>
        /// 导入命令
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                // Each read builds a new RelayCommand that calls AddData. The constructor hands
                // this command to CreateNoDataControl for the empty-state import action.
                return new RelayCommand((param) =>
                {
                    this.AddData();
                });
            }
            set 
            {
                _importCommand = value; 
            }
        }

       
        /// <summary>
        /// Shown together with the message list when chats were found; GetDatas keeps it and
        /// CenterRefreshTipsVisibility opposite to each other.
        /// </summary>
        private Visibility _rightRefreshTipsVisibility = Visibility.Collapsed;
        /// <summary>
        /// Refresh message Right Meaasge List Is Whether Visibility
        /// </summary>
        public Visibility RightRefreshTipsVisibility
        {
            get { return _rightRefreshTipsVisibility; }
            set
            {
                _rightRefreshTipsVisibility = value;
                OnPropertyChanged("RightRefreshTipsVisibility");
            }
        }

        private Visibility _centerRefreshTipsVisibility = Visibility.Collapsed;
        /// <summary>
        /// Refresh Message Center Tips Is Whether Visibility
        /// </summary>
        public Visibility CenterRefreshTipsVisibility
        {
            get { return _centerRefreshTipsVisibility; }
            set
            {
                _centerRefreshTipsVisibility = value;
                OnPropertyChanged("CenterRefreshTipsVisibility");
            }
        }

        /// <summary>
        /// Call-history menu entry found in the constructor, or null if there is none.
        /// BackupEncrytedWindow_BackupEncrytedRequestEvent swaps its icon together with this menu
        /// item's icon.
        /// </summary>
        private MenuItemModel callLogItem=null;

        /// <summary>
        /// Direction of the next SortByDate call. It starts ascending, and SortByDate flips it on
        /// every call, so repeated clicks alternate.
        /// </summary>
        public bool isSortAscending = true;

        #endregion

        public MessageViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // If no device matches the serial number, the constructor stops here. No placeholder
            // is created, no backup starts, no events are subscribed, and SMSDAL stays null.
            this._ipod = CIPodManager.getInstence().GetCIPodByKey(menuItem.SerialNo);
            if (this._ipod == null)
            {
                return;
            }
            if (System.Windows.Application.Current != null)
            {
                // Dispatcher.Invoke blocks until the lookup has run on the UI thread, so
                // callLogItem is already set when the constructor continues.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
                {
                    DeviceViewModel DevVM = AndroidTransfer.Utilities.ProgramCaches.getInstence().DeviceVMObject;
                    if (DevVM != null && DevVM.AllMenuItemsList!=null)
                    {
                        // Picks the first call-history entry whose InitLoadItem is set;
                        // FirstOrDefault yields null when none matches, and later uses check for
                        // that.
                        callLogItem = DevVM.AllMenuItemsList.FirstOrDefault(p => p.ItemCategory == MenuItemCategory.CallHistory&&p.InitLoadItem);
                    }
                }));
            }
            
            CreateNoDataControl(ImportCommand,null,null,false);
            string SerialNumber = this._ipod.DeviceInfo.SerialNumberForHashing;

            // The backup path is derived from SerialNumberForHashing. GetDatas uses the same
            // source if this value is empty.
            currentDeviceBackupPath = ToolsHelperView.GetDeviceBackupPath(SerialNumber);

            BackupIOSDeviceManager BkManager = BackupIOSDeviceManager.getInstence();
            // The handler is attached before BackupDeviceData is called, so a completion raised by
            // that call reaches it. When a backup is already running, no new one starts and the
            // handler waits for the running one's completion event.
            BkManager.BackupCompleteNoticeEvent += new BackupIOSDeviceManager.BackupCompleteNoticeHandler(BackupManager_BackupCompleteNoticeEvent);
            if (!BkManager.isBackupDevice)
            {
                BkManager.BackupDeviceData(this._ipod);
            }

            RadioNotification Rn = RadioNotification.getInstence();
            // Language changes re-localize the tips and sort header; theme changes replace default
            // avatars in the cache.
            Rn.UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(Radio_UpdateLanguageEvent);
            Rn.SwitchThemeEvent += new RadioNotification.SwitchThemeHandler(Radio_SwitchThemeEvent);

            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Registers for the encryption request of the helper instance matching this
                    // device's name and type. The handler updates the menu icons from the backup's
                    // IsEncrypted flag.
                    BackupEncrytedWindowHelper.GetInstance(_ipod.DeviceInfo.DeviceName, _ipod.DeviceInfo.DeviceType.ToString()).BackupEncrytedRequestEvent += new View.WindowView.BackupEncrytedWindow.BackupEncrytedRequestHandle(BackupEncrytedWindow_BackupEncrytedRequestEvent);
                }));
            }
        }

        #region 监听事件
        private void BackupManager_BackupCompleteNoticeEvent()
        {
            // The handler detaches itself first, so a later backup of any device does not reload
            // this pane a second time.
            BackupIOSDeviceManager.getInstence().BackupCompleteNoticeEvent -= this.BackupManager_BackupCompleteNoticeEvent;

            var success = 1;
            // The encryption check runs before the DAL is built. An encrypted backup also opens
            // the tips window on the dispatcher, but loading still goes ahead.
            if (this.BackupEncrytedWindow_BackupEncrytedRequestEvent())
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ToolsHelperView.OpenTipsWindow(BackupEncrytedWindowHelper.GetInstance(_ipod.DeviceInfo.DeviceName, _ipod.DeviceInfo.DeviceType.ToString()), _ipod.DeviceInfo.SerialNumber);
                    }));
                }

            }
            if (success!=0)
            {
                // The DAL gets the device's iOS version, converted from its string form, and the
                // backup folder. The DAL reads the message database from that folder.
                SMSDAL = new SMSDataDAL(ToolsHelper.Tool.CommonTools.ConverStringToVersion(_ipod.DeviceInfo.Version), currentDeviceBackupPath);
            }
            if (SMSDAL != null)
            {
                this.GetDatas();
            }

            // The menu button and the sort header are set up right after GetDatas starts its
            // thread, so the header exists while data is still loading.
            this.menuItemModel.IsBtnEnabled = true;
            CreateSortMessageListHeader();
        }

        /// <summary>
        /// 备份加密状态 请求UI显示对话框
        /// </summary>
        private bool BackupEncrytedWindow_BackupEncrytedRequestEvent()
        {
            // Stores the result in the isEncryted field and in the helper's static flag. Both menu
            // icons then switch to the locked image or back to their normal message and
            // call-history images.
            isEncryted = IsEncryted(currentDeviceBackupPath);
            BackupEncrytedWindowHelper.isBuckupEncryted = isEncryted;
            if (isEncryted)
            {
                menuItemModel.ImagePath = LanguageResManager.GetResourceValue("iOSToAndroidMenuLocked");
                if (callLogItem != null)
                {
                    callLogItem.ImagePath = LanguageResManager.GetResourceValue("iOSToAndroidMenuLocked");
                }
            }
            else
            {
                menuItemModel.ImagePath = LanguageResManager.GetResourceValue("DeviceViewMenuDictPath") + "message.png";
                if (callLogItem != null) callLogItem.ImagePath = LanguageResManager.GetResourceValue("DeviceViewMenuDictPath") + "callhistory.png";
            }
            return isEncryted;
        }

        private void Radio_SwitchThemeEvent()
        {
            // This iterates over a copy of the cache. Avatars whose IsDefaultImage is true are
            // replaced with the current theme's contact or group image. The resource URIs are
            // resolved now so they pick up the new theme.
            CachesSMS.ToList().ForEach(p => 
            {
                if (p.IsDefaultImage)
                {
                    // Group chats get the group placeholder and single chats get the contact
                    // placeholder; avatars loaded from the backup have IsDefaultImage false and
                    // are left alone.
                    if (p.IsGroupMsg == true)
                    {
                        p.ChatImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactGroupDefaultImg")));
                    }
                    else
                        p.ChatImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactDefaultImg")));
                }
            });

        }
        /// <summary>
        /// Polls once a second, checking on the dispatcher whether the main window object exists.
        /// It exits early if there is no Application, then shows the ReadMessageError alert. It
        /// blocks its calling thread with Thread.Sleep, so running it on the dispatcher thread
        /// would freeze the UI while it waits.
        /// </summary>
        private void WaitMainWindowEncrytedTips()
        {
            //检查主界面是否已经初始化完毕
            while (true)
            {
                var  isWait = true;
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (ProgramCaches.getInstence().MainWindowObject != null)
                        {
                            isWait = false;
                        }
                    }));
                    if (!isWait)
                        break;
                }
                else
                    break;
                Thread.Sleep(1000);
            }
            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("ReadMessageError"), ButtonType.Ok, false, "",ImageType.Alert);
            
        }

        private bool IsEncryted(string filePath)
        {
            var isEncpted = false;
            // Reads the info dictionary of currentDeviceBackupPath. A missing dictionary, a
            // missing "IsEncrypted" key or a null value all count as not encrypted.
            var infoDic = ToolsHelperView.GetInfoDic(currentDeviceBackupPath);
            if (infoDic != null && infoDic.Count > 0 && infoDic.ContainsKey("IsEncrypted") && infoDic["IsEncrypted"] != null)
            {
                // Convert.ToBoolean accepts a bool or the strings "True"/"False" in any case; a
                // value it cannot convert throws out of this method.
                isEncpted = Convert.ToBoolean(infoDic["IsEncrypted"]);
            }
            return isEncpted;
        }

        private void Radio_UpdateLanguageEvent()
        {
            // The same rule GetDatas uses: an empty cache shows the backup hint, otherwise the tip
            // carries the last backup time formatted as yyyy-MM-dd HH:mm:ss.
            if (CachesSMS == null || CachesSMS.Count == 0)
            {
                this.BackupProgressTips = LanguageResManager.GetResourceValue("Backup_id_2");
            }
            else
            {
                BackupProgressTips = string.Format(LanguageResManager.GetResourceValue("NoticeBackup_id_1"), backupTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            if (SortMessageBackupList!=null && SortMessageBackupList.Count>0)
            {
                // Copies the OperateName of the selected header entry back into SortMessageType,
                // so the header caption is refreshed after the language switch.
                foreach (var item in SortMessageBackupList)
                {
                    if (item.IsSelected)
                    {
                        this.SortMessageType = item.OperateName;
                    }
                }
            }
        }

        /// <summary>
        /// 创建标题头列表
        /// </summary>
        private void CreateSortMessageListHeader()
        {
            if (System.Windows.Application.Current != null)
            {
                // Clears the list first, so a repeated call does not duplicate entries. It then
                // adds the name entry as selected with TagName "SortName" and the date entry with
                // "SortDate". Nothing happens when no Application exists.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
                {
                    if (SortMessageBackupList != null && SortMessageBackupList.Count > 0)
                    {
                        SortMessageBackupList.Clear();
                    }
                    OperateViewModel clsItem = new OperateViewModel();
                    clsItem.IsSelected = true;
                    clsItem.OperateNameKey = "Detail_Control_Header_SortByName";
                    clsItem.TagName = "SortName";
                    SortMessageType = clsItem.OperateName;
                    SortMessageBackupList.Add(clsItem);

                    OperateViewModel clsItemDate = new OperateViewModel();
                    clsItemDate.OperateNameKey = "Detail_Control_Header_SortByDate";
                    clsItemDate.TagName = "SortDate";
                    clsItemDate.IsSelected = false;
                    SortMessageBackupList.Add(clsItemDate);
                }));
            }

        }
        #endregion

        /// <summary>
        /// maxCount bounds the first page built by GetContactMessages. pageSize is how many further
        /// source messages each ChangeMessageListData call appends.
        /// </summary>
        private const int maxCount = 300;
        private int pageSize = 300;
        /// <summary>
        /// 预览信息
        /// </summary>
        public void GetDatas()
        {
            // The whole load runs on a new foreground thread named MessageRefreshThread, so the
            // caller returns at once and the process does not exit while the load is running.
            Thread refreshThread = new Thread(() =>
            {
                if (this._ipod == null)
                {
                    return;
                }
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                // Invoke waits for the clear to finish before loading starts, so no chat added by
                // the analysis handler can be wiped by this clear.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CachesSMS.Clear();
                    SMSDataList.Clear();
                }));

                IsDataLoading = Visibility.Visible;
                SetDetailToolsBtnEnable(false);
                UpdateLoadDataProgress();
                this.menuItemModel.IcloudVisibiliy = Visibility.Collapsed;

                try
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query sms from backup");
                    bool isSuccess = false;
                    // If the constructor could not resolve a backup path, another attempt is made
                    // here, and the new path is handed to the DAL so both use the same folder.
                    if (string.IsNullOrEmpty(currentDeviceBackupPath))
                    {
                        currentDeviceBackupPath = ToolsHelperView.GetDeviceBackupPath(this._ipod.DeviceInfo.SerialNumberForHashing);
                        SMSDAL.currentBackupPath = currentDeviceBackupPath;
                    }
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Current Backup Path:" + currentDeviceBackupPath);
                    if (!string.IsNullOrEmpty(currentDeviceBackupPath))
                    {
                        // InitNormalDataBase must succeed before querying. An empty path or a
                        // failed init skips the query, and the pane ends in its no-data state.
                        isSuccess = this.SMSDAL.InitNormalDataBase(currentDeviceBackupPath);
                    }
                    if (isSuccess)
                    {
                        // The analysis handler is attached only while QueryDataBaseData and
                        // CreateSMSAllData run. Each chat reported during those calls becomes an
                        // entry in CachesSMS, and later DAL activity adds nothing.
                        SMSDAL.AnalysisProgressEvent +=SMSDAL_AnalysisProgressEvent;
                        isSuccess = SMSDAL.QueryDataBaseData();
                        SMSDAL.CreateSMSAllData();
                        SMSDAL.AnalysisProgressEvent -= SMSDAL_AnalysisProgressEvent;
                    }
                    if (SMSDataList != null)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Query sms from backup end.count:" + SMSDataList.Count.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device sms Is Error. Exception:" + ex.Message);
                }
                
                // The cache, not SMSDataList, decides the outcome, because SMSDataList is only
                // refilled later by LoadSMSDataToView.
                if (CachesSMS == null || CachesSMS.Count == 0)
                {
                    this.BackupProgressTips = LanguageResManager.GetResourceValue("Backup_id_2");
                    IsHasData = Visibility.Visible;
                    IsShowControl = Visibility.Collapsed;
                    RightRefreshTipsVisibility = Visibility.Collapsed;
                    CenterRefreshTipsVisibility = Visibility.Visible;
                }
                else
                {
                    // The backup date is read only when chats were found. It feeds the tip text
                    // and is kept in backupTime for language changes.
                    backupTime = AirBackupManager.Utility.BakcupTools.GetLastBackupDate(currentDeviceBackupPath);
                    BackupProgressTips = string.Format(LanguageResManager.GetResourceValue("NoticeBackup_id_1"), backupTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    IsHasData = Visibility.Collapsed;
                    IsShowControl = Visibility.Visible;
                    RightRefreshTipsVisibility = Visibility.Visible;
                    CenterRefreshTipsVisibility = Visibility.Collapsed;
                }

                // Reports the total message count before the list is shown. LoadSMSDataToView then
                // copies the cache on yet another thread, and the encryption check refreshes the
                // menu icons last.
                StatisticalData();
                IsDataLoading = Visibility.Collapsed;
                SetDetailToolsBtnEnable(true);
                this.menuItemModel.IsBtnEnabled = true;
                LoadComplete();
                LoadSMSDataToView();
                BackupEncrytedWindow_BackupEncrytedRequestEvent();
            });
            refreshThread.Name = "MessageRefreshThread";
            refreshThread.Start();

        }

        /// <summary>
        /// 标题头排序方法，默认按名字排序
        /// </summary>
        internal void SortByDate()
        {
            // Sorts the displayed chats by last-message date. Dates are converted first because
            // the raw Date value counts seconds from a different start depending on the device's
            // iOS version: 10 and later, 9, or older.
            if (SMSDataList != null && SMSDataList.Count > 0)
            {
                DateTime[] dates = new DateTime[SMSDataList.Count];
                int[] sortarray = new int[SMSDataList.Count];
                DateTime temp;
                int tempsort = 0;

                // new Version throws when the device version string is not in a form Version can
                // parse, such as a single number without a dot.
                var devVersion = new Version(_ipod.DeviceInfo.Version);
                var version10 = new Version("10.0.0");
                var version9 = new Version("9.0.0");
                if (devVersion >= version10)
                {
                    for (int i = 0; i < SMSDataList.Count; i++)
                    {
                        sortarray[i] = i;
                        dates[i] = GetDatetimeForIOS10(SMSDataList[i].Date);
                    }
                }
                else if (devVersion >= version9 && devVersion < version10)
                {
                    for (int i = 0; i < SMSDataList.Count; i++)
                    {
                        sortarray[i] = i;
                        dates[i] = GetDatetimeForIOS9(SMSDataList[i].Date);
                    }
                }
                else
                {
                    for (int i = 0; i < SMSDataList.Count; i++)
                    {
                        sortarray[i] = i;
                        dates[i] = GetDatetimeForIOSOthers(SMSDataList[i].Date);
                    }
                }

                if (sortarray == null && sortarray.Count() < 1)
                {
                    return;
                }

                // Exchange sort over parallel arrays: dates holds keys and sortarray the original
                // positions. For dates [3,1,2] ascending, i=0 swaps with index 2 giving [2,1,3],
                // then with index 1 giving [1,2,3]. sortarray ends as [1,2,0], the source indices
                // in sorted order.
                for (int i = 0; i < dates.Count() - 1; i++)
                {
                    for (int j = dates.Count() - 1; j > i; j--)
                    {
                        if (this.isSortAscending)//升序
                        {
                            if (DateTime.Compare(dates[i], dates[j]) > 0)
                            {
                                tempsort = sortarray[i];
                                sortarray[i] = sortarray[j];
                                sortarray[j] = tempsort;
                                temp = dates[i];
                                dates[i] = dates[j];
                                dates[j] = temp;
                            }
                        }
                        else
                        {
                            if (DateTime.Compare(dates[i], dates[j]) < 0)
                            {
                                tempsort = sortarray[i];
                                sortarray[i] = sortarray[j];
                                sortarray[j] = tempsort;
                                temp = dates[i];
                                dates[i] = dates[j];
                                dates[j] = temp;
                            }
                        }
                    }
                }

                // The sorted order is built in a new collection and assigned through the setter.
                // The old instance is cleared first; its items are already referenced by retList.
                var retList = new ObservableCollection<SMSContactModel>();
                for (int i = 0; i < sortarray.Count(); i++)
                {
                    retList.Add(SMSDataList[sortarray[i]]);
                }
                if (retList != null && retList.Count > 0)
                {
                    SMSDataList.Clear();
                    SMSDataList = retList;
                }
            }
            // Flips even when the list was empty, so the next call sorts in the other direction.
            this.isSortAscending = !(this.isSortAscending);
        }

        private DateTime GetDatetimeForIOS10(double date)
        {
            // Seconds are counted from the start of 2001. Because this DateTime has Kind
            // Unspecified, ToLocalTime treats it as UTC and shifts it to local time. For example,
            // 3600 becomes one hour past that start, UTC, expressed locally.
            DateTime dtStart = new DateTime(2001, 1, 1, 0, 0, 0);    
            return dtStart.AddSeconds(date).ToLocalTime();
        }

        private DateTime GetDatetimeForIOS9(double date)
        {
            // Same as the method above but counting from the Unix epoch, also shifted from UTC to
            // local time.
            DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0);
            return dtStart.AddSeconds(date).ToLocalTime();
        }

        private DateTime GetDatetimeForIOSOthers(double date)
        {
            // Counts from the start of 1904 and, unlike the two methods above, returns the value
            // without converting it to local time.
            DateTime dtStart = new DateTime(1904, 1, 1); 
            return dtStart.AddSeconds(date);
        }

        /// <summary>
        /// 展示短信数据
        /// </summary>
        public void LoadSMSDataToView()
        {
            // The cache is copied into SMSDataList in a single dispatcher call. Selecting the
            // first chat afterwards marks it as the current one in the view.
            Thread t = new Thread(() => 
            {
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
                {
                    SMSDataList.Clear();
                    foreach (SMSContactModel item in CachesSMS)
                    {
                        SMSDataList.Add(item);
                    }
                }));

                if (SMSDataList!=null && SMSDataList.Count>0)
                {
                    SMSDataList[0].IsSelected = true;
                }
            });
            t.Start();
        }

        /// <summary>
        /// 短信分析事件
        /// </summary>
        /// <param name="smsItem"></param>
        private void SMSDAL_AnalysisProgressEvent(SMSChatModel smsItem)
        {
            // Runs once per chat reported by the DAL during GetDatas. A null item, or no
            // Application, adds nothing to the cache.
            if (System.Windows.Application.Current == null || smsItem == null)
            {
                return;
            }

            SMSContactModel smsModel = new SMSContactModel(smsItem);
            smsModel.Date = smsItem.LastMsgDate;
            // DateTime.UtcNow is the fallback: if the conversion throws, the exception is logged
            // and the chat shows the current time.
            DateTime date = DateTime.UtcNow;
            try
            {
                // IsNewDate on the chat decides which CommonTool timestamp conversion reads the
                // stored value.
                if (smsItem.IsNewDate)
                {
                    date = CommonTool.GetDateTimeFromTimeStamp2001((double)smsModel.Date);
                }
                else
                {
                    date = CommonTool.GetDateTimeFromTimeStamp1970((double)smsModel.Date);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Convert SMS Date Exception:" + ex.ToString());
            }
            
            smsModel.DateText = ToolsHelperView.ConvertDateTimeToDateText(date);
            string lastMessageContent = this.GetLastMessage(smsItem);
            smsModel.LastMsgText = lastMessageContent;
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
            {
                // Avatar rule: image bytes from the backup are used when present. Otherwise the
                // default contact image is used. A group chat is then always given the group image
                // and marked default, even if it had bytes.
                if (smsItem.ImageBytes != null)
                {
                    smsModel.ChatImage = ImageHelper.ConvertBytesToBitmapSource(smsItem.ImageBytes);
                    smsModel.IsDefaultImage = false;
                }
                else
                    smsModel.ChatImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactDefaultImg")));
                if (smsModel.IsGroupMsg == true)
                {
                    smsModel.ChatImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactGroupDefaultImg")));
                    smsModel.IsDefaultImage = true;
                }
                // Adding on the dispatcher keeps cache writes on the same thread as the clears in
                // GetDatas and the reads in LoadSMSDataToView.
                CachesSMS.Add(smsModel);
            }));
        }

        private string GetLastMessage(SMSChatModel smsItem)
        {
            if (smsItem.MsgModelList == null)
            {
                return "";
            }

            // OrderBy is stable, so with equal MsgDate values the later one in the original list
            // is the one Last() returns.
            List<SqliteDAO.Model.MessageModel> msgItems = smsItem.MsgModelList.OrderBy(m => m.MsgDate).ToList();
            if (msgItems != null && msgItems.Count > 0)
            {
                SqliteDAO.Model.MessageModel  msgItem = msgItems.Last();
                // The newest message supplies the preview. An attachment shows the localized
                // "common_id_21" text instead of MsgText, and a chat with no messages shows an
                // empty string.
                if (!msgItem.IsAttachments)
                {
                    return msgItem.MsgText;
                }
                else
                    return LanguageResManager.GetResourceValue("common_id_21");
            }
            else
                return "";


        }

        /// <summary>
        /// 更改短信数据
        /// </summary>
        public void ChangeMessageListData()
        {
            // Nothing is left to append once every source message has been rendered.
            // _smsMessageList must already have been set by GetContactMessages.
            if (_loadedMsgCount >= _smsMessageList.Count)
            {
                return;
            }
            // This appends the next page. With 300 messages rendered and 750 messages loaded, it
            // adds indices 300 to 599. The start index into _smsMessageList is the count of
            // source messages already rendered.
            int startIndex = _loadedMsgCount;
            int sumCount = startIndex + pageSize;
            for (int i = startIndex; i < sumCount; i++)
            {
                if (i < _smsMessageList.Count)
                {
                    SqliteDAO.Model.MessageModel msgItem = _smsMessageList[i];
                    bool isiMessage = false;
                    // A service name starting with "i" after lowering, such as "iMessage", selects
                    // the iMessage colours; an empty or null name does not.
                    string serviceName = string.IsNullOrEmpty(_currContactItem.ServiceName) ? "" : _currContactItem.ServiceName.ToLower();
                    if (serviceName.StartsWith("i"))
                    {
                        isiMessage =true;
                    }
                    // Unlike the first page, each source message here becomes a single text
                    // bubble; placeholders and attachments are not expanded.
                    var itemdata = this.CreateMessageModel(isiMessage, msgItem);
                    itemdata.MsgText = msgItem.MsgText;
                    if (System.Windows.Application.Current == null)
                    {
                        break;
                    }
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
                    {
                        MessageList.Add(itemdata);
                    }));
                    // Updated after each rendered item, so stopping on a missing Application
                    // leaves the count at the last message shown.
                    _loadedMsgCount = i + 1;
                }
            }
        }
         /// <summary>
        /// 获取发送人列表
        /// </summary>
        /// <param name="contactItem">选择的联系人条框</param>
        public void GetContactMessages(SMSContactModel contactItem)
        {
            // A null contact is ignored. The current contact is stored before the thread starts,
            // so CreateMessageModel sees it when building bubbles.
            if (contactItem == null)
            {
                return;
            }
            _currContactItem = contactItem;
            Thread smsRefreshThread = new Thread(() => 
            {

                bool isiMessage = false;
                string serviceName = string.IsNullOrEmpty(contactItem.ServiceName) ? "" : contactItem.ServiceName.ToLower();
                if (serviceName.StartsWith("i"))
                {
                    isiMessage = true;
                }

                // Loads the chat's messages, passing the chat's IsNewDate flag through to
                // GetMessages.
                _smsMessageList = contactItem.GetMessages(contactItem.IsNewDate);//获取发送消息人己发送和收到的消息
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                // The whole first page is built inside one dispatcher call. The nested
                // Dispatcher.Invoke calls made from here are on the owning thread, so they run
                // inline and each bubble is added in order.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
                {
                    if (MessageList.Count != 0)
                    {
                        MessageList.Clear();
                    }
                    // Reset before rendering, because the counter indexes into the newly loaded
                    // _smsMessageList.
                    _loadedMsgCount = 0;
                    if (_smsMessageList != null && _smsMessageList.Count > 0)
                    {
                        int iCount = 0;
                        foreach (var item in _smsMessageList)
                        {
                            // The check runs before each item and iCount rises after it. Items 0
                            // through 300 are rendered, 301 source messages, and the return at the
                            // next item leaves _loadedMsgCount at 301.
                            if (iCount> maxCount)
                            {
                                return;
                            }
                            // A message consisting only of the placeholder character shows every
                            // detail of its first attachment as separate image bubbles, and no
                            // text.
                            if (item.MsgText.Equals("￼"))//添加图片
                            {
                                if (item.AttachmentList != null && item.AttachmentList.Count > 0)
                                {
                                    AttachmentModel Attachment = item.AttachmentList[0];
                                    if (Attachment != null && Attachment.AttachDetailList.Count>0)
                                    {
                                        foreach (AttachDetailModel attachItem in Attachment.AttachDetailList)
                                        {
                                            var message = this.CreateMessageModel(isiMessage, item);
                                            ReadSMS_AttFileArtwork(attachItem, message);
                                        }                                           
                                    }
                                }
                            }
                            else if (item.MsgText.Contains("￼"))
                            {
                                //附件
                                List<AttachmentModel> attachmentList = null;
                                if (item.IsAttachments && item.AttachmentList != null && item.AttachmentList.Count > 0)//添加图片和文本
                                {
                                    attachmentList = item.AttachmentList;
                                }

                               
                                // RemoveEmptyEntries drops the empty pieces around leading,
                                // trailing or adjacent placeholders, so only text segments remain
                                // in msgData.
                                string[] msgData = item.MsgText.Split(new char[] { '￼' }, StringSplitOptions.RemoveEmptyEntries);
                                if (msgData!=null && msgData.Count()>0)
                                {
                                    for (int i = 0; i < msgData.Length; i++)
                                    {
                                        if (string.IsNullOrEmpty(msgData[i])&&attachmentList!=null)
                                        {
                                            //图片附件
                                            if (i > attachmentList.Count - 1)
                                            {
                                                break;
                                            }
                                            AttachmentModel attachMent = attachmentList[i];
                                            if (attachMent!=null && attachMent.AttachDetailList.Count>0)
                                            {
                                                foreach (AttachDetailModel attachItem in attachMent.AttachDetailList)
                                                {
                                                    var message = this.CreateMessageModel(isiMessage, item);
                                                    ReadSMS_AttFileArtwork(attachItem, message);
                                                } 
                                            }
                                        }
                                        else
                                        {
                                            //消息
                                            var sItem = this.CreateMessageModel(isiMessage, item);
                                            sItem.MsgText = msgData[i];
                                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                MessageList.Add(sItem);
                                            }));
                                            if (attachmentList !=null && i < attachmentList.Count)
                                            {
                                                AttachmentModel attachMent = attachmentList[i];
                                                if (attachMent != null && attachMent.AttachDetailList.Count > 0)
                                                {
                                                    foreach (AttachDetailModel attachItem in attachMent.AttachDetailList)
                                                    {
                                                        sItem = this.CreateMessageModel(isiMessage, item);
                                                        sItem.MsgText = "";
                                                        ReadSMS_AttFileArtwork(attachItem, sItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //图片附件
                                    if (item.AttachmentList!=null && item.AttachmentList.Count>0)
                                    {
                                        foreach (AttachmentModel  attachMent in item.AttachmentList)
                                        {
                                            if (attachMent!=null && attachMent.AttachDetailList.Count>0)
                                            {
                                                foreach (AttachDetailModel attachItem in attachMent.AttachDetailList)
                                                {
                                                    var message = this.CreateMessageModel(isiMessage, item);
                                                    ReadSMS_AttFileArtwork(attachItem, message);
                                                } 
                                            }
                                        } 
                                    }
                                }
                            }
                            else if (item.IsHeartImg)
                            {
                                var sItem = this.CreateMessageModel(isiMessage, item);
                                if (System.Windows.Application.Current == null)
                                {
                                    return;
                                }
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
                                {
                                    sItem.IsTextVisibility = Visibility.Collapsed;
                                    sItem.ImagePath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MessageDefHeartImg")));
                                    MessageList.Add(sItem);
                                }));
                                
                            }
                            else
                            {
                                var sItem = this.CreateMessageModel(isiMessage, item);
                                sItem.MsgText = item.MsgText;
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageList.Add(sItem);
                                }));
                                if (item.AttachmentList != null && item.AttachmentList.Count > 0)
                                {
                                    foreach (AttachmentModel attachMent in item.AttachmentList)
                                    {
                                        if (attachMent != null && attachMent.AttachDetailList.Count > 0)
                                        {
                                            foreach (AttachDetailModel attachItem in attachMent.AttachDetailList)
                                            {
                                                var message = this.CreateMessageModel(isiMessage, item);
                                                ReadSMS_AttFileArtwork(attachItem, message);
                                            }
                                        }
                                    }
                                }
                            }
                            // Counts source messages, not bubbles, so ChangeMessageListData
                            // continues from the right index in _smsMessageList.
                            iCount++;
                            _loadedMsgCount = iCount;
                        }
                    }
                }));
            });
            smsRefreshThread.Name = "GetDetailMessagesThread";
            smsRefreshThread.Start();
        }

        /// <summary>
        /// 创建一个UI消息
        /// </summary>
        /// <param name="item"></param>
        private SMessageModel CreateMessageModel(bool isiMessage, SqliteDAO.Model.MessageModel item)
        {
            SMessageModel sItem = new SMessageModel(item);
            sItem.ParentChatModel = _currContactItem;
            // Sent or from-me messages go on the right with white text and a blue (iMessage) or
            // green tail. Others go on the left with the common tail. In both cases the background
            // resource is picked by the iMessage flag.
            if (sItem.IsSent || sItem.IsFromMe)
            {

                //右边
                sItem.IsSentVisibility = Visibility.Visible;
                sItem.SMSFontColor = "#ffffff";
                if (isiMessage)
                {
                    sItem.BgColor = LanguageResManager.GetResourceValue("iMessageRightBackground");
                    sItem.MessageImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MessageBlueRight")));
                }
                else
                {
                    sItem.BgColor = LanguageResManager.GetResourceValue("TextMessageRightBackground");
                    sItem.MessageImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MessageGreenRight")));
                }
            }
            else
            {
                //左边
                sItem.IsReadVisibility = Visibility.Visible;
                sItem.MessageImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MessageCommonLeft")));
                if (isiMessage)
                {
                    sItem.BgColor = LanguageResManager.GetResourceValue("iMessageRightBackground");
                }
                else
                {
                    sItem.BgColor = LanguageResManager.GetResourceValue("TextMessageRightBackground");
                }
            }

            return sItem;
        }

        private void ReadSMS_AttFileArtwork(AttachDetailModel attachItem, SMessageModel message)
        {
            
            // File type is chosen by extension after lowering: .mov gets a resource placeholder
            // image, known image types get a thumbnail, and everything else goes to
            // MatchFileImage.
            if (attachItem.FileName != null && attachItem.FileName.ToLower().EndsWith(".mov"))
            {
                //视频
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    message.IsTextVisibility = Visibility.Collapsed;
                    message.ImagePath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MessageDefVoiceImg")));
                })); 
            }
            else if (CheckImage(attachItem.FileName))
            {
                //图片类型
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // The text is hidden before the thumbnail is built. If
                        // GetSMSAttaThumbnailData throws, the error is logged and the bubble keeps
                        // hidden text and no image.
                        message.IsTextVisibility = Visibility.Collapsed;
                        // Thumbnails come from the backed-up copy of the file at BackUpFilePath,
                        // bounded to 240 by 240.
                        message.ImagePath = ImageHelper.GetSMSAttaThumbnailData(attachItem.BackUpFilePath, 240, 240);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("create sms attach thumbnail photo fail" + ex.ToString());
                    }
                }));
            }
            else
            {
                //附件类型
                MatchFileImage(attachItem, message);
            }

            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // The bubble is added whatever branch ran, including the failed-thumbnail case; only a
            // missing Application skips it.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageList.Add(message);
            }));
        }

        /// <summary>
        /// 匹配类型图片
        /// </summary>
        /// <param name="attachItem"></param>
        private void MatchFileImage(AttachDetailModel attachItem, SMessageModel mssage)
        {
            string filename = attachItem.FileName;

            // A null or empty file name sets no image and leaves the text visible. .amr, .vcf and
            // any other extension each get their own resource image with the text hidden.
            if (string.IsNullOrEmpty(filename))
            {
                mssage.ImagePath = null;
            }
            else if (filename.ToLower().EndsWith(".amr"))
            {
                if (System.Windows.Application.Current!=null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        //语音
                        mssage.IsTextVisibility = Visibility.Collapsed;
                        mssage.ImagePath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MessageDefVoiceImg")));
                    }));
                }
            }
            else if(filename.ToLower().EndsWith(".vcf"))
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        mssage.IsTextVisibility = Visibility.Collapsed;
                        mssage.ImagePath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DefaultShamapImg")));
                    }));
                }
            }
            else
            {
                //未知
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        mssage.IsTextVisibility = Visibility.Collapsed;
                        mssage.ImagePath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DefaultFileImg")));
                    }));
                }
            }
        }

        private bool CheckImage(string filename)
        {
            if (filename != null)
            {
                // Only these six extensions count as images, compared after lowering, so
                // "Photo.JPG" matches.
                if (filename.ToLower().EndsWith(".jpg") ||
                    filename.ToLower().EndsWith(".jpeg") ||
                    filename.ToLower().EndsWith(".png") ||
                    filename.ToLower().EndsWith(".gif") ||
                    filename.ToLower().EndsWith(".bmp") ||
                    filename.ToLower().EndsWith(".tiff"))
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 统计信息
        /// </summary>
        private void StatisticalData()
        {
            // Sums messages over every cached chat, not just the shown ones. Two chats with 3 and
            // 5 messages give 8, reported as StatisticalDatas(8, 0); chats without a message list
            // add nothing.
            int iCount = 0;
            if (CachesSMS != null)
            {
                for (int i = 0; i < CachesSMS.Count; i++)
                {
                    if (CachesSMS[i].SmsChatItem != null && CachesSMS[i].SmsChatItem.MsgModelList != null)
                    {
                        iCount += CachesSMS[i].SmsChatItem.MsgModelList.Count;
                    }
                }
            }
            StatisticalDatas(iCount,0);
        }

        #region UI
        /// <summary>
        /// Last result of the encryption check on the backup's info dictionary.
        /// </summary>
        private bool isEncryted;
        /// <summary>
        /// 添加
        /// </summary>
        public override void AddData()
        {
        }

        public override void AddToiTunes(bool isAllExport)
        {

        }

        /// <summary>
        /// 导出PC
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            // Counters are reset so one export's numbers do not carry into the next.
            // GetOperationItems then recomputes totalCount for the chosen chats.
            this.isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            List<SMSContactModel> smsItems = GetOperationItems(isAllExport);
            if (smsItems == null || smsItems.Count() == 0)
            {
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!",menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            // An empty export path for this category marks folder creation as failed and reports
            // -1/-1 through OnTransferCountEvent before returning.
            if (String.IsNullOrEmpty(AndroidTransfer.Transfer.SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory)))
            {
                this.isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));


            // Reports successCount and totalCount, restores the initial status, then drops the
            // selection query cached by GetSelectCount.
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();

            _selectMsgList = null;
        }

        /// <summary>
        /// 获取短信附件
        /// </summary>
        /// <param name="attachmentList"></param>
        public List<AttachmentViewModel> GetMessageAttachment(List<AttachmentModel> attachmentList,bool isRead)
        {

            // A null or empty list returns null, not an empty list, so callers must check for it.
            if (attachmentList == null || attachmentList.Count == 0)
            {
                return null;
            }



            var AttachmentVMs = new List<AttachmentViewModel>();
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (AttachmentModel attachment in attachmentList)
                {
                    // Attachments with no details are skipped. For the rest, the first detail with
                    // a non-empty AttachFilePath is used, and an attachment with no such detail is
                    // also skipped.
                    if (attachment.AttachDetailList == null || attachment.AttachDetailList.Count == 0)
                    {
                        continue;
                    }
                    AttachDetailModel attachItem = attachment.AttachDetailList.Find(a => !string.IsNullOrEmpty(a.AttachFilePath));
                    if (attachItem != null)
                    {
                        AttachmentViewModel attVm = new AttachmentViewModel();
                        attVm.FileName = attachItem.FileName;
                        attVm.FilePath = attachItem.AttachFilePath;
                        attVm.AttType = attachItem.AttachmentMenu;
                        // isRead puts the image on the left with a 30-pixel left margin; otherwise
                        // it goes on the right with a 30-pixel right margin.
                        if (isRead)
                        {
                            attVm.ImageMargin = new Thickness(30, 10, 0, 10);
                            attVm.HorizontalImage = System.Windows.HorizontalAlignment.Left;
                        }
                        else
                        {
                            attVm.ImageMargin = new Thickness(0, 10, 30, 10);
                            attVm.HorizontalImage = System.Windows.HorizontalAlignment.Right;
                        }
                        // If the file cannot be read or decoded, AttachmentSource is left unset
                        // but the view model is still added.
                        BitmapSource number = ReadAttachmentImage(attachItem.AttachFilePath);
                        if (number != null)
                        {
                            attVm.AttachmentSource = number;
                        }
                        AttachmentVMs.Add(attVm);
                    }
                }
            }));
            return AttachmentVMs;
        }

        /// <summary>
        /// 读取附件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private BitmapSource ReadAttachmentImage(string filePath)
        {
            BitmapSource image = null;
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            // A missing file returns null. Any exception while opening, reading or decoding,
            // including one from opening with read-write access, is swallowed and also yields
            // null.
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    FileStream fsEnc = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
                    byte[] test = new byte[fsEnc.Length];
                    // The whole file is read into memory and handed to ImageHelper for decoding.
                    fsEnc.Read(test, 0, test.Length);
                    fsEnc.Close();

                    if (test != null)
                    {
                        image = ImageHelper.ConvertBytesToBitmapSource(test);
                    }
                }
                catch (Exception)
                {
                    
                    image=null;
                }
            }
            return image;
        }

        /// <summary>
        /// 创建短信附件 ContentControl
        /// </summary>
        public void CreateAttachemntContent(AttachmentViewModel attachItem,bool isiMessage, bool isRead,BitmapSource headerBitmap)
        {
            // Forward and file attachments take the second branch, with a plain image capped at
            // 186 pixels wide. All other types get a stack panel with the image capped at 150 by
            // 150.
            if (attachItem.AttType != AttachmentType.TypeForward && attachItem.AttType != AttachmentType.TypeFile)
            {

                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    StackPanel stackpanel = new StackPanel();//父级容器
                    stackpanel.Margin = new Thickness(10);

                    Image image = new Image();//图片容器     
                    image.Margin = new Thickness(5);
                    image.MaxHeight = 150;
                    image.MaxWidth = 150;
                    image.HorizontalAlignment = HorizontalAlignment.Center;
                    image.VerticalAlignment = VerticalAlignment.Center;
                    image.Source = attachItem.AttachmentSource;
                    // Nearest-neighbour scaling drops or repeats pixels instead of smoothing when
                    // the image is shrunk to the 150-pixel cap.
                    RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
                    stackpanel.Children.Add(image);

                    // The ellipse has centre (24,24) and radius 24, which exactly covers the 48 by
                    // 48 avatar, so the avatar is clipped to a circle.
                    EllipseGeometry headerGeometry = new EllipseGeometry();
                    headerGeometry.Center = new Point(24, 24);
                    headerGeometry.RadiusX = 24;
                    headerGeometry.RadiusY = 24;

                    Image headerImg = new Image();
                    headerImg.Height = 48;
                    headerImg.Width = 48;
                    headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                    headerImg.Clip = headerGeometry;
                    if (headerBitmap != null)
                    {
                        headerImg.Source = headerBitmap;
                    }
                    else
                    {
                        headerImg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Message/message_default.png"));
                    }

                    // In this branch the side comes from the attachment's HorizontalImage, which
                    // GetMessageAttachment set from isRead.
                    if (attachItem.HorizontalImage == HorizontalAlignment.Left)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            LeftControl = new ContentControl();
                            LeftControl.Content = stackpanel;
                            LeftImageControl = new ContentControl();
                            LeftImageControl.Content = headerImg;
                        })); 
                    }
                    else
                    {
                        // Sent-side colour and tail follow the iMessage flag, the same pair as in
                        // CreateMsgTextControl.
                        if (isiMessage)
                        {
                            BgColor = "#1bb0f4";
                            IMsgImage = new BitmapImage(new Uri("/Resources/Image/Message/blue_right.png", UriKind.Relative));
                        }
                        else
                        {
                            BgColor = "#5bda2c";
                            IMsgImage = new BitmapImage(new Uri("/Resources/Image/Message/green_right.png", UriKind.Relative));
                        }

                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            RightControl = new ContentControl();
                            RightControl.Content = stackpanel;
                            RightImageControl = new ContentControl();
                            RightImageControl.Content = headerImg;
                        })); 
                    }
                })); 
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    Image image = new Image();//图片容器     
                    image.Source = attachItem.AttachmentSource;
                    image.MaxWidth = 186;

                    EllipseGeometry headerGeometry = new EllipseGeometry();
                    headerGeometry.Center = new Point(24, 24);
                    headerGeometry.RadiusX = 24;
                    headerGeometry.RadiusY = 24;

                    Image headerImg = new Image();
                    headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                    headerImg.Clip = headerGeometry;
                    if (headerBitmap != null)
                    {
                        headerImg.Source = headerBitmap;
                    }
                    else
                    {
                        headerImg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Message/message_default_image_win.png"));
                    }

                    // In this branch the side is decided by isRead directly.
                    if (isRead)
                    {
                        LeftImageControl = new ContentControl();
                        LeftImageControl.Content = headerImg;

                        LeftControl = new ContentControl();
                        LeftControl.Content = image; 
                    }
                    else
                    {
                        if (isiMessage)
                        {
                            BgColor = "#1bb0f4";
                            IMsgImage = new BitmapImage(new Uri("/Resources/Image/Message/blue_right.png", UriKind.Relative));
                        }
                        else
                        {
                            BgColor = "#5bda2c";
                            IMsgImage = new BitmapImage(new Uri("/Resources/Image/Message/green_right.png", UriKind.Relative));
                        }
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            RightControl = new ContentControl();
                            RightControl.Content = image;

                            RightImageControl = new ContentControl();
                            RightImageControl.Content = headerImg;
                        })); 
                    }
                }));  
            }
        }

        public System.Drawing.Image ConvertUIMsgBorderToImage(bool isRead)
        {
            System.Drawing.Image imageData = null;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Border TempBorder = null;
                // The left placeholder border is used for received messages and the right one for
                // sent messages. The chosen border must already be laid out, because its
                // ActualWidth and ActualHeight size the drawing.
                if (isRead)
                {
                    TempBorder = TempLBorder;
                }
                else
                {
                    TempBorder = TempRBorder;
                }

                const bool BORDER_SHOW_RESULT = true;

                var visBorderDestiny = BORDER_SHOW_RESULT;
                DrawingVisual dvVisualBorder = new DrawingVisual();
                try
                {
                    using (DrawingContext dcVisualBorder = dvVisualBorder.RenderOpen())
                    {
                        // Stretch.None draws the border at its own size; a null border throws here
                        // and is handled by the catch.
                        var TempVisueBrush = new System.Windows.Media.VisualBrush(TempBorder) { Stretch = Stretch.None };
                        dcVisualBorder.DrawRectangle(TempVisueBrush, null, new Rect(0, 0, TempBorder.ActualWidth, TempBorder.ActualHeight));
                        dcVisualBorder.Close();
                    }
                }
                catch (Exception ex)
                {
                    // If drawing fails, the bitmap step is skipped and the method returns null.
                    visBorderDestiny = false;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("VisualBrush Border Exception：" + ex.Message);
                }
                if (visBorderDestiny)
                {
                    imageData = this.ConvertVisualBrushToImage(TempBorder, dvVisualBorder);
                }
            }));
            return imageData;

        }

       

        private System.Drawing.Image ConvertVisualBrushToImage(Border boder, DrawingVisual drawingVisual)
        {
            bool isGot = true;
            System.Drawing.Image imageTemp = null;

            MemoryStream ms = new MemoryStream();
            try
            {
                // Size is ActualWidth and ActualHeight truncated to whole pixels at 96 DPI, so
                // 120.7 becomes 120. A border that has zero size makes this constructor throw,
                // which the catch below turns into a null result.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)boder.ActualWidth, (int)boder.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                rtb.Render(drawingVisual);
                PngBitmapEncoder pbe = new PngBitmapEncoder();
                pbe.Frames.Add(BitmapFrame.Create(rtb));
                ms = new MemoryStream();
                // The rendered bitmap is encoded as PNG into memory so System.Drawing can decode
                // it.
                pbe.Save(ms);
            }
            catch (System.Exception ex)
            {
                isGot = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("RenderTargetBitmap Encoder Exception：" + ex.Message);
            }
            if (!isGot)
            {
                return imageTemp;
            }
            try
            {
                // The stream is rewound because PngBitmapEncoder.Save leaves the position at the
                // end.
                ms.Position = 0;
                using (System.Drawing.Image streamImage = System.Drawing.Image.FromStream(ms))
                {
                    // A new Bitmap copy is made inside the using block because an Image from
                    // Image.FromStream needs its stream for as long as it lives. The copy survives
                    // both the dispose and ms.Close.
                    imageTemp = new System.Drawing.Bitmap(streamImage);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("FromStream Exception：" + ex.Message);
            }
            ms.Close();
            return imageTemp;
        }

        /// <summary>
        /// 创建UI 短信视图
        /// </summary>
        public void CreateMessageDataToControl(SMSContactModel contactItem,bool isiMessage, SqliteDAO.Model.MessageModel item, List<AttachmentViewModel> Attachments)
        {
            // A message counts as read when IsRead is non-zero, but any sent message is forced to
            // unread. That value then picks the side: read goes left, unread goes right.
            bool IsRead = (item.IsRead == 0 ? false : true);//是否已读
            if ((item.IsSent == 0 ? false : true))
            {
                IsRead = false;//是否已发送
            }

            if (item.MsgText.Contains("￼"))
            {
                // This split keeps empty pieces so positions line up with attachments. For "a",
                // placeholder, "b", placeholder, the pieces are "a", "b" and "". Attachments 0 and
                // 1 follow the first two, and because the text ends with the placeholder, the last
                // attachment follows the trailing empty piece.
                string[] msgData = item.MsgText.Split(new char[] { '￼' });
                if (msgData != null && msgData.Count() > 0)
                {
                    int attachmentIndex = 0;
                    for (int i = 0; i < msgData.Length; i++)
                    {
                        // Each call replaces LeftControl or RightControl, so with several pieces
                        // only the last element created for each side stays bound.
                        this.CreateMsgTextElement(msgData[i], isiMessage, IsRead, contactItem.ChatImage);
                        if (Attachments != null && Attachments.Count > 0)
                        {
                            if (i == msgData.Length - 1)
                            {
                                if (item.MsgText[item.MsgText.Length-1] == '￼')
                                {
                                    this.CreateAttachemntContent(Attachments.Last(), isiMessage, IsRead, contactItem.ChatImage);
                                }
                            }
                            else if (attachmentIndex < Attachments.Count)
                            {
                                this.CreateAttachemntContent(Attachments[attachmentIndex], isiMessage, IsRead, contactItem.ChatImage);
                            }
                            attachmentIndex++;
                        }  
                    }
                }
            }
            else
            {
                this.CreateMsgTextControl(item.MsgText, isiMessage, IsRead, contactItem.ChatImage);
            }
        }

        /// <summary>
        /// 创建短文本容控制器
        /// </summary>
        /// <param name="msgData"></param>
        /// <param name="isRead"></param>
        public void CreateMsgTextControl(string msgData, bool isiMessage, bool isRead, BitmapSource headerImage)
        {

            // Builds a single wrapped text block plus a circular 48-pixel avatar, falling back to
            // the bundled default image. Read messages fill the left controls; the rest fill the
            // right controls with the iMessage or SMS colour and white text.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TextBlock msgTextBox = new TextBlock();
                msgTextBox.VerticalAlignment = VerticalAlignment.Center;
                msgTextBox.HorizontalAlignment = HorizontalAlignment.Center;
                msgTextBox.TextWrapping = TextWrapping.Wrap;
                msgTextBox.LineHeight = 20;
                msgTextBox.Text = msgData;

                EllipseGeometry headerGeometry = new EllipseGeometry();
                headerGeometry.Center = new Point(24, 24);
                headerGeometry.RadiusX = 24;
                headerGeometry.RadiusY = 24;

                Image headerImg = new Image();
                headerImg.Height = 48;
                headerImg.Width = 48;
                headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                headerImg.Clip = headerGeometry;
                if (headerImage != null)
                {
                    headerImg.Source = headerImage;
                }
                else
                {
                    headerImg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Message/message_default.png"));
                }
                if (isRead)
                {
                    LeftControl = new ContentControl();
                    LeftControl.Content = msgTextBox;


                    LeftImageControl = new ContentControl();
                    LeftImageControl.Content = headerImg;

                }
                else
                {
                    RightControl = new ContentControl();
                    RightControl.Content = msgTextBox;

                    if (isiMessage)
                    {
                        BgColor = "#1bb0f4";
                        IMsgImage = new BitmapImage(new Uri("/Resources/Image/Message/blue_right.png", UriKind.Relative));
                    }
                    else
                    {
                        BgColor = "#5bda2c";
                        IMsgImage = new BitmapImage(new Uri("/Resources/Image/Message/green_right.png", UriKind.Relative));
                    }
                    msgTextBox.Foreground = new SolidColorBrush(Colors.White);
                    RightImageControl = new ContentControl();
                    RightImageControl.Content = headerImg;
                }
            }));
        }
        private void CreateMsgTextElement(string msgData, bool isiMessage, bool isRead, BitmapSource headerImage)
        {

            // Builds a full bubble: a rounded border capped at 300 pixels wide holding the text,
            // with a 12-pixel tail image below it, all inside a horizontal panel.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Border mainControl = new Border();

                StackPanel mainStackPanle = new StackPanel();
                mainStackPanle.Orientation = System.Windows.Controls.Orientation.Horizontal;

                StackPanel StackPanle = new StackPanel();

                Border bgBorder = new Border();
                bgBorder.CornerRadius = new CornerRadius(10);
                bgBorder.MaxWidth = 300;
                bgBorder.VerticalAlignment = VerticalAlignment.Center;
                TextBlock msgTextBox = new TextBlock();
                msgTextBox.VerticalAlignment = VerticalAlignment.Center;
                msgTextBox.HorizontalAlignment = HorizontalAlignment.Center;
                msgTextBox.Margin = new Thickness(20, 10, 20, 5);
                msgTextBox.TextWrapping = TextWrapping.Wrap;
                msgTextBox.LineHeight = 20;
                msgTextBox.Text = msgData;
                bgBorder.Child = msgTextBox;

                Image read_sendImage = new Image();
                read_sendImage.VerticalAlignment = VerticalAlignment.Bottom;
                read_sendImage.Width = 12;
                read_sendImage.Height = 12;
                // Received side: grey #e6e6e6 bubble with black text, left-aligned with a 30-pixel
                // left margin. The given avatar is placed before the bubble only when one was
                // passed.
                if (isRead)
                {
                    mainControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    read_sendImage.HorizontalAlignment = HorizontalAlignment.Left;
                    read_sendImage.Source = new BitmapImage(new Uri("/Resources/Image/Message/mu_left.png", UriKind.Relative));
                    // The negative margins pull the tail up and outward so it overlaps the
                    // bubble's lower corner, not sitting below it; the sent side mirrors this.
                    read_sendImage.Margin = new Thickness(-7, -10, 0, 0);
                    bgBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e6e6e6"));
                    msgTextBox.Foreground = new SolidColorBrush(Colors.Black);

                    mainControl.Margin = new Thickness(30, 10, 0, 10);

                    if (headerImage != null)
                    {
                        Image headerImg = new Image();
                        headerImg.Source = headerImage;
                        headerImg.Height = 48;
                        headerImg.Width = 48;
                        EllipseGeometry headerGeometry = new EllipseGeometry();
                        headerGeometry.Center = new Point(24, 24);
                        headerGeometry.RadiusX = 24;
                        headerGeometry.RadiusY = 24;
                        headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                        headerImg.Margin = new Thickness(0, 0, 10, 0);
                        headerImg.Clip = headerGeometry;
                        mainStackPanle.Children.Add(headerImg);
                    }

                }
                else
                {
                    read_sendImage.Margin = new Thickness(0, -10, -7, 0);
                    mainControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    read_sendImage.HorizontalAlignment = HorizontalAlignment.Right;
                    if (isiMessage)
                    {
                        read_sendImage.Source = new BitmapImage(new Uri("/Resources/Image/Message/blue_right.png", UriKind.Relative));
                        bgBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1bb0f4"));
                    }
                    else
                    {
                        read_sendImage.Source = new BitmapImage(new Uri("/Resources/Image/Message/green_right.png", UriKind.Relative));
                        bgBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5bda2c"));
                    }
                    msgTextBox.Foreground = new SolidColorBrush(Colors.White);
                    mainControl.Margin = new Thickness(0, 10, 30, 10);
                }


                StackPanle.VerticalAlignment = VerticalAlignment.Bottom;
                StackPanle.Children.Add(bgBorder);
                StackPanle.Children.Add(read_sendImage);

                mainStackPanle.Children.Add(StackPanle);

                // On the sent side, the avatar comes after the bubble and uses the bundled default
                // image. It is added only when a header image was passed.
                if (!isRead)
                {
                    if (headerImage != null)
                    {
                        Image headerImg = new Image();
                        headerImg.Source = new BitmapImage(new Uri("/Resources/Image/Message/message_default.png", UriKind.Relative));
                        headerImg.Height = 48;
                        headerImg.Width = 48;
                        EllipseGeometry headerGeometry = new EllipseGeometry();
                        headerGeometry.Center = new Point(24, 24);
                        headerGeometry.RadiusX = 24;
                        headerGeometry.RadiusY = 24;
                        headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                        headerImg.Margin = new Thickness(10, 0, 0, 0);
                        headerImg.Clip = headerGeometry;
                        mainStackPanle.Children.Add(headerImg);
                    }
                }

                mainControl.Child = mainStackPanle;
                if (isRead)
                {
                    LeftControl = new ContentControl();
                    LeftControl.Content = mainControl;
                }
                else
                {
                    RightControl = new ContentControl();
                    RightControl.Content = mainControl;
                }

            }));
            
        }
        #endregion

        /// <summary>
        /// UI X 
        /// </summary>
        /// <param name="successCount"></param>
        private void exportDatas_TransferResultEvent(double successCount)
        {
            // Both operands become doubles, so 25 of 100 gives 0.25. A totalCount of zero gives
            // infinity, or NaN when successCount is also zero, instead of throwing.
            double per = successCount / totalCount;
            OnTransferProgressEvent(per);
        }

        /// <summary>
        /// UI X
        /// </summary>
        /// <param name="FileName"></param>
        private void exportDatas_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// 导入
        /// </summary>
        public override void ImportToDevice()
        {
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            // Only writes a log line; reloading happens through the backup-completion path and
            // GetDatas.
            ToolsHelper.SysLog.LogMessager.WriteInfo("Refresh message method.");
        }

        /// <summary>
        /// 手机上传压缩传
        /// </summary>
        public List<HttpThreadsEntity> GetToDeviceContent(bool isAllItem)
        {
            // Returns null when no chat is chosen. Each chat is converted on its own; a conversion
            // that throws is logged and skipped, and a null result is left out.
            List<HttpThreadsEntity> messages = new List<HttpThreadsEntity>();
            List<SMSContactModel> smsItems = GetOperationItems(isAllItem);
            if (smsItems == null || smsItems.Count == 0)
            {
                return null;
            }
            List<SMSContactModel> selectMsgList = smsItems;
            foreach (SMSContactModel smsItem in selectMsgList)
            {
                try
                {
                    HttpThreadsEntity message = Utilities.APKModelConvert.APKModelConvertHelper.ConvertToMessage(smsItem.SmsChatItem);
                    if (message != null)
                    {
                        messages.Add(message);
                    }
                }
                catch (Exception ex)
                {
                    string errorText = string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace);
                    ToolsHelper.SysLog.LogMessager.WriteInfo(errorText);

                }
            }
            return messages;
        }

        /// <summary>
        /// Reports that nothing was deleted.
        /// </summary>
        public bool Delete()
        {
            return false;
        }

        /// <summary>
        /// Returns 0 for an empty list. Otherwise it counts the checked chats in SMSDataList, so
        /// chats hidden by a search filter are not counted.
        /// </summary>
        public override int GetSelectCount()
        {
            if (this.SMSDataList == null || this.SMSDataList.Count == 0)
            {
                return 0;
            }


            this._selectMsgList = this.SMSDataList.Where(m => m.IsCheck);
            if (this._selectMsgList != null && this._selectMsgList.Count() > 0)
            {
                return this._selectMsgList.Count();
            }
            else
                return 0;
        }

        /// <summary>
        /// 获取待操作的记录
        /// </summary>
        /// <param name="isAllItem">是否导出全部</param>
        /// <returns></returns>
        private List<SMSContactModel> GetOperationItems(bool isAllItem)
        {
            // totalCount is reset here and rebuilt from the chats finally chosen, so export
            // progress is measured in messages, not chats.
            this.totalCount = 0;
            List<SMSContactModel> smsItems = null;
            if (isAllItem)
            {
                // "All" takes every cached chat, even while a search filters SMSDataList;
                // "selected" takes the checked chats of SMSDataList.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {

                    ProgramValidTools programtool = ProgramValidTools.getInstance();
                    // Unregistered copies are capped at FreeItems chats. With FreeItems 20 and 35
                    // chats, the first 20 in cache order are taken and IsExceedLimit is set; with
                    // 20 or fewer, all are taken and the flag is left unchanged.
                    if (CachesSMS.Count > programtool.FreeItems)
                    {
                        programtool.IsExceedLimit = true;
                        smsItems = CachesSMS.ToList().GetRange(0, programtool.FreeItems);
                    }
                    else
                        smsItems = CachesSMS.ToList();
                }
                else
                    smsItems = CachesSMS.ToList();//注册版本 导出全部
            }
            else
            {
                // ToList never returns null, so this branch always continues to the limit check,
                // even with no chats checked.
                List<SMSContactModel> selectItems = SMSDataList.Where(m => m.IsCheck).ToList();
                if (selectItems != null)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {

                        ProgramValidTools programtool = ProgramValidTools.getInstance();
                        if (selectItems.Count() > programtool.FreeItems)
                        {
                            programtool.IsExceedLimit = true;
                            smsItems = selectItems.GetRange(0, programtool.FreeItems);
                        }
                        else
                            smsItems = selectItems;
                    }
                    else
                        smsItems = selectItems;
                }
            }

            if (smsItems != null && smsItems.Count() > 0)
            {
                foreach (var item in smsItems)
                {
                    if (item.SmsChatItem != null && item.SmsChatItem.MsgModelList!=null)
                    {
                        totalCount += item.SmsChatItem.MsgModelList.Count();
                    }
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo(" Total Count:" + totalCount);
                // A fresh list is returned so callers cannot change CachesSMS through it. An empty
                // result returns null.
                return smsItems.ToList();
            }
            return null;
        }

        /// <summary>
        /// 搜索短信
        /// </summary>
        /// <param name="searchContent"></param>
        public override bool SearchData(string searchContent)
        {

            if (CachesSMS == null)
            {
                CachesSMS = SMSDataList.ToList();
            }
            if (System.Windows.Application.Current == null)
            {
                return false;
            }
            // An empty search restores every cached chat, selects the first, and returns true even
            // when the cache is empty; IsHasData shows the no-data state in that case.
            if (string.IsNullOrEmpty(searchContent))
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.SMSDataList.Clear();
                        foreach (SMSContactModel item in CachesSMS)
                        {
                            SMSDataList.Add(item);
                        }
                    }));
                    if (this.SMSDataList.Count > 0)
                    {
                        SMSDataList.First().IsSelected = true;
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                }
                return true;
            }

            // Counts matches so the visible list is cleared only at the first match and the
            // earlier results stay shown while nothing has matched yet.
            int cleanSMS = 0;
            foreach (SMSContactModel item in CachesSMS)
            {
                // Both sides are lowered, so matching ignores case. Messages are searched only
                // when the name does not match, and their MsgText must not be null.
                if (item.SMSName.ToLower().Contains(searchContent.ToLower()))
                {
                    // Called for name matches as well, before the chat is added to the results.
                    item.GetMessages(item.IsNewDate);
                    cleanSMS++;
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The lambda reads the variable itself, but Invoke waits for it, so it
                            // sees the value just incremented; only the first match clears the
                            // list.
                            if (cleanSMS == 1)
                            {
                                SMSDataList.Clear();
                            }

                            SMSDataList.Add(item);
                        }));
                    }
                }
                else
                {
                    var msgs = item.GetMessages(item.IsNewDate);

                    if (msgs != null && msgs.Count > 0)
                    {
                        if (msgs.Find(s => s.MsgText.ToLower().Contains(searchContent.ToLower())) != null)
                        {
                            cleanSMS++;
                            if (System.Windows.Application.Current != null)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (cleanSMS == 1)
                                    {
                                        SMSDataList.Clear();
                                    }
                                    SMSDataList.Add(item);
                                }));
                            }
                        }
                    }
                }
            }
            // No match at all empties the list after the loop, and the method then returns false
            // with the no-data state shown.
            if (cleanSMS == 0 && System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SMSDataList.Clear();
                }));
            }
            cleanSMS = 0;
            // With results, the first is selected and the method returns true.
            if (this.SMSDataList.Count > 0)
            {
                SMSDataList.First().IsSelected = true;
                IsHasData = Visibility.Collapsed;
                return true;
            }
            else
            {
                IsHasData = Visibility.Visible;
                return false;
            }
        }

        /// <summary>
        /// Empty override; this pane has no preview action.
        /// </summary>
        public override void PreViewData()
        {
        }

        /// <summary>
        /// Empty override; moving messages to an iOS device does nothing here.
        /// </summary>
        public override void MoveToIOSDevice(bool isAll)
        {
           
        }
    }
}
