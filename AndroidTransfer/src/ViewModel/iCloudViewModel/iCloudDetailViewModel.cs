/*
 * Presents an iCloud account's data and backups to a WPF view. The constructor builds four menu
 * entries (contacts, photos, videos, calendar) and caches one CloudBaseViewModel per category.
 * LoadCloudData runs each cached page's LoadiCloudData on its own task, while a watcher task waits
 * for all of them and then raises LoadCpmpleteEvent. DownLoadiCloudBackupDatas logs in through two
 * login paths. A background thread then clears BackupCollection and refills it from iCloud9Login's
 * backups and from iCloudClient's per-item completion events. The IsLoadingBackupList and
 * isBackupListLoaded flags gate repeat calls and are shared between the UI thread and worker
 * threads.
 */
using AndroidTransfer.iCloud;
using AndroidTransfer.Model;
using AndroidTransfer.Model.BackupModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using DeviceRecoverDLL.Utility;
using ralviTo.ViewModel.iCloudViewModel;
using iOS9iCloud;
using SqliteDAO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace AndroidTransfer.ViewModel.iCloudViewModel
{
    public class iCloudDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Delegate type for LoadCpmpleteEvent, which is raised from the watcher task in
        /// LoadCloudData, so handlers run off the UI thread.
        /// </summary>
        public delegate void LoadCpmpleteHandle();

        public event LoadCpmpleteHandle LoadCpmpleteEvent;

        /// <summary>
        /// Maps each menu category to the detail view model built for it in InitiCloudPageContent.
        /// LoadCloudData iterates it and waits for Count loads to finish, and
        /// GetMenuItemCloudViewModel looks pages up here. Adding a second entry with the same
        /// category makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<MenuItemCategory, CloudBaseViewModel> cacheDetailPage = new Dictionary<MenuItemCategory, CloudBaseViewModel>();

        /// <summary>
        /// When set, the backup-list loading state drives its NextBtnIsEnabled: the button is
        /// disabled while IsLoadingBackupList is true and whenever IsNodata becomes true.
        /// </summary>
        public ToAndroidDetailViewModel toAndroidDetailView;

        /// <summary>
        /// Menu entries in the order they were added: contacts, photos, videos, calendar.
        /// </summary>
        public List<MenuItemModel> iCloudMenuList = new List<MenuItemModel>();

        private bool _isiCloudInfoInitComplete = false;

        private bool _menuViewChecked = true;

        private Visibility _detailViewVisibility = Visibility.Collapsed;

        private DeviceDataViewModel icloudName;

        private ObservableCollection<iCloudBackupItemViewModel> _iCloudBackupList = new ObservableCollection<iCloudBackupItemViewModel>();

        public iCloudClient icloudClient;

        private Visibility _isvisibility = Visibility.Visible;

        private bool isLoadingBackupList = false;

        private bool _isNodata = false;

        private System.Windows.Controls.UserControl _baseControl;

        private bool _toolButtonViewChecked = true;

        private Visibility _iCloudMainPageVisibility = Visibility.Visible;

        /// <summary>
        /// Number of page loads finished in the current LoadCloudData pass. Worker tasks increment
        /// it with Interlocked, the watcher task reads it with Volatile, and it is reset to 0 at
        /// the start of each pass.
        /// </summary>
        private int loadedCount = 0;

        /// <summary>
        /// True while a LoadCloudData pass runs; the watcher sets it false once every page has
        /// finished. A call made during a pass returns at once.
        /// </summary>
        public bool isLoadingData = false;

        /// <summary>
        /// Time the last LoadCloudData pass completed, null until the first pass ends;
        /// LoadCloudData skips reloading within five minutes of it.
        /// </summary>
        public DateTime? lastRefreshTime = null;

        /// <summary>
        /// Set only after icloudClient.GetBackupList returns without throwing. While it is true,
        /// DownLoadiCloudBackupDatas skips both login and reload; RefreshBackupList clears it.
        /// </summary>
        private bool isBackupListLoaded = false;

        public bool isiCloudInfoInitComplete
        {
            get
            {
                return this._isiCloudInfoInitComplete;
            }
            set
            {
                this._isiCloudInfoInitComplete = value;
                // Only a true value touches Isvisibility, hiding the loading indicator; setting
                // false later does not show it again.
                if (this._isiCloudInfoInitComplete)
                {
                    this.Isvisibility = Visibility.Hidden;
                }
                base.OnPropertyChanged("isiCloudInfoInitComplete");
            }
        }

        public Visibility Isvisibility
        {
            get
            {
                return this._isvisibility;
            }
            set
            {
                this._isvisibility = value;
                base.OnPropertyChanged("Isvisibility");
            }
        }

        public bool IsLoadingBackupList
        {
            get
            {
                return this.isLoadingBackupList;
            }
            set
            {
                // The next button is set to !value before the field is stored: disabled for the
                // duration of a backup-list load, enabled again when loading ends.
                if (toAndroidDetailView != null)
                {
                    toAndroidDetailView.NextBtnIsEnabled = !value;
                }
                this.isLoadingBackupList = value;
                base.OnPropertyChanged("IsLoadingBackupList");
            }
        }

        public bool IsNodata
        {
            get
            {
                return this._isNodata;
            }
            set
            {
                // Only a true value touches the next button; clearing IsNodata leaves re-enabling
                // to IsLoadingBackupList.
                if (value && toAndroidDetailView != null)
                {
                    toAndroidDetailView.NextBtnIsEnabled = false;
                }
                this._isNodata = value;
                base.OnPropertyChanged("IsNodata");
            }
        }

        public System.Windows.Controls.UserControl BaseControl
        {
            get
            {
                return this._baseControl;
            }
            set
            {
                this._baseControl = value;
                // A null control means returning to the iCloud main page: the main window's top
                // border is reset to zero and the main page is shown. Any non-null control hides
                // the main page so the hosted control takes its place.
                if (this.BaseControl == null)
                {
					var homeMainVM = ProgramCaches.getInstence().MainWindowVM;
					if (homeMainVM != null)
					{
						homeMainVM.TopBorderThickness = new Thickness(0);
					}
					iCloudMainPageVisibility = Visibility.Visible;
                }
                else
                {
                    this.iCloudMainPageVisibility = Visibility.Collapsed;
                }
                base.OnPropertyChanged("BaseControl");
            }
        }

        public bool ToolButtonViewChecked
        {
            get
            {
                return _toolButtonViewChecked;
            }
            set
            {
                _toolButtonViewChecked = value;
                base.OnPropertyChanged("ToolButtonViewChecked");
            }
        }

        public bool MenuViewChecked
        {
            get
            {
                return _menuViewChecked;
            }
            set
            {
                this._menuViewChecked = value;
                base.OnPropertyChanged("MenuViewChecked");
            }
        }

        public Visibility DetailViewVisibility
        {
            get
            {
                return this._detailViewVisibility;
            }
            set
            {
                this._detailViewVisibility = value;
                base.OnPropertyChanged("DetailViewVisibility");
            }
        }

        public Visibility iCloudMainPageVisibility
        {
            get
            {
                return this._iCloudMainPageVisibility;
            }
            set
            {
                this._iCloudMainPageVisibility = value;
                base.OnPropertyChanged("iCloudMainPageVisibility");
            }
        }

        public DeviceDataViewModel GetCloudName()
        {
            return icloudName;
        }

        public ObservableCollection<iCloudBackupItemViewModel> BackupCollection
        {
            get
            {
                return this._iCloudBackupList;
            }
            set
            {
                this._iCloudBackupList = value;
                base.OnPropertyChanged("BackupCollection");
            }
        }

        public iCloudDetailViewModel(iCloudClient icloudClient, DeviceDataViewModel iCloudName)
        {
            // icloudName must be set before InitiCloudPageContent, which reads its DeviceName for
            // the menu entries; a null iCloudName makes that read throw.
            this.icloudName = iCloudName;
            this.icloudClient = icloudClient;
            this.InitiCloudPageContent();
        }

        public void InitiCloudPageContent()
        {
            // Three resource prefixes, one per icon set. Each image path is a prefix joined to a
            // file name by SplicingResourceName.
            string deviceViewMenuDictPath = LanguageResManager.GetResourceValue("DeviceViewMenuDictPath");
            string deviceViewDetailMenuDictPath = LanguageResManager.GetResourceValue("DeviceViewDetailMenuDictPath");
            string deviceViewTransferMenuDictPath = LanguageResManager.GetResourceValue("DeviceViewTransferMenuDictPath");

            // Each block builds one MenuItemModel, appends it to iCloudMenuList and caches a
            // matching detail view model under the same category, passing the shared icloudClient.
            // A second call of this method would add duplicate menu entries and throw on the first
            // cacheDetailPage.Add.
            MenuItemModel contactMenu = new MenuItemModel();
            contactMenu.ItemCategory = MenuItemCategory.Contacts;
            contactMenu.SerialNo = this.icloudName.DeviceName;
            contactMenu.ResourceName = "MenuItem_id_61";
            contactMenu.MenuItemName = LanguageResManager.GetResourceValue(contactMenu.ResourceName);
            contactMenu.ImgName = "contact.png";
            contactMenu.ImagePath = this.SplicingResourceName(deviceViewMenuDictPath, "contact.png");
            contactMenu.DetailImgName = "contact.png";
            contactMenu.DetailImgPath = this.SplicingResourceName(deviceViewDetailMenuDictPath, "contact.png");
            contactMenu.TransferImgName = "contact.png";
            contactMenu.TransferImgPath = this.SplicingResourceName(deviceViewTransferMenuDictPath, "contact.png");
            contactMenu.InitLoadItem = true;
            iCloudMenuList.Add(contactMenu);
            iCloudContactViewModel contactDetailViewModel = new iCloudContactViewModel(icloudClient, contactMenu);
            cacheDetailPage.Add(MenuItemCategory.Contacts, contactDetailViewModel);

            MenuItemModel photoMenu = new MenuItemModel();
            photoMenu.SerialNo = this.icloudName.DeviceName;
            photoMenu.ItemCategory = MenuItemCategory.PhotoLibrary;
            photoMenu.ResourceName = "MenuItem_id_9";
            photoMenu.MenuItemName = LanguageResManager.GetResourceValue(photoMenu.ResourceName);
            photoMenu.ImgName = "iCloud_photos.png";
            photoMenu.ImagePath = this.SplicingResourceName(deviceViewMenuDictPath, photoMenu.ImgName);
            photoMenu.DetailImgName = "nav_iCloudphotos.png";
            photoMenu.DetailImgPath = this.SplicingResourceName(deviceViewDetailMenuDictPath, photoMenu.DetailImgName);
            photoMenu.TransferImgName = "select_photo.png";
            photoMenu.TransferImgPath = this.SplicingResourceName(deviceViewTransferMenuDictPath, photoMenu.TransferImgName);
            photoMenu.InitLoadItem = true;
            iCloudMenuList.Add(photoMenu);
            iCloudPhotoViewModel photoDetailViewModel = new iCloudPhotoViewModel(icloudClient, photoMenu);
            cacheDetailPage.Add(MenuItemCategory.PhotoLibrary, photoDetailViewModel);

            MenuItemModel videoMenu = new MenuItemModel();
            // The videos entry is keyed under Movies, with Videos as its parent category and
            // IsPhotos set, so cache lookups must use Movies, not Videos.
            videoMenu.ItemType = MenuItemType.item;
            videoMenu.ItemCategory = MenuItemCategory.Movies;
            videoMenu.IsPhotos = true;
            videoMenu.SerialNo = this.icloudName.DeviceName;
            videoMenu.ParentItemCategory = MenuItemCategory.Videos;
            videoMenu.ResourceName = "MenuItem_id_24";
            videoMenu.MenuItemName = LanguageResManager.GetResourceValue(videoMenu.ResourceName);
            videoMenu.ImgName = "video_photovideo.png";
            videoMenu.ImagePath = this.SplicingResourceName(deviceViewMenuDictPath, videoMenu.ImgName);
            videoMenu.DetailImgName = "video_photovideo.png";
            videoMenu.DetailImgPath = this.SplicingResourceName(deviceViewDetailMenuDictPath, videoMenu.DetailImgName);
            videoMenu.TransferImgName = "video_photovideo.png";
            videoMenu.TransferImgPath = this.SplicingResourceName(deviceViewTransferMenuDictPath, videoMenu.TransferImgName);
            videoMenu.InitLoadItem = true;
            iCloudMenuList.Add(videoMenu);
            iCloudPhotoVideoViewModel videoDetailViewModel = new iCloudPhotoVideoViewModel(icloudClient, videoMenu);
            cacheDetailPage.Add(MenuItemCategory.Movies, videoDetailViewModel);

            // Unlike the other three entries, the calendar entry sets no SerialNo, and it is the
            // only one with a ToolBtnCategory.
            MenuItemModel calendarMenu = new MenuItemModel();
            calendarMenu.ItemCategory = MenuItemCategory.Calendar;
            calendarMenu.ResourceName = "MenuItem_id_62";
            calendarMenu.MenuItemName = LanguageResManager.GetResourceValue(calendarMenu.ResourceName);
            calendarMenu.ImgName = "calendar.png";
            calendarMenu.ImagePath = this.SplicingResourceName(deviceViewMenuDictPath, calendarMenu.ImgName);
            calendarMenu.DetailImgName = "calendar.png";
            calendarMenu.DetailImgPath = this.SplicingResourceName(deviceViewDetailMenuDictPath, calendarMenu.DetailImgName);
            calendarMenu.TransferImgName = "calendar.png";
            calendarMenu.TransferImgPath = this.SplicingResourceName(deviceViewTransferMenuDictPath, calendarMenu.TransferImgName);
            calendarMenu.ToolBtnCategory = ToolButtonCategory.Information;
            calendarMenu.InitLoadItem = true;
            iCloudMenuList.Add(calendarMenu);
            iCloudCalendarViewModel calendarDetailViewModel = new iCloudCalendarViewModel(icloudClient, calendarMenu);
            cacheDetailPage.Add(MenuItemCategory.Calendar, calendarDetailViewModel);
        }

        public void LoadCloudData()
        {
            // Two guards: a pass is already running, or the previous pass finished less than five
            // minutes ago. Example: with a last refresh at 10:00, a call at 10:04 returns because
            // 10:05 > 10:04, while a call at 10:05 or later reloads.
            if (isLoadingData)
            {
                return;
            }
            if (lastRefreshTime != null)
            {
                var lastTime = lastRefreshTime.Value;
                var nowTime = DateTime.Now;
                if (lastTime.AddMinutes(5) > nowTime)
                {
                    return;
                }
            }
            
            // Resets the counter and every page's status item to a loading state before any worker
            // starts, so the UI shows all pages as loading with no stale count.
            loadedCount = 0;
            foreach (var kv in cacheDetailPage)
            {
                kv.Value.icloudDataItem.IsLoadComplete = false;
                kv.Value.icloudDataItem.IsHasData = true;
                kv.Value.icloudDataItem.IsOnlyForShow = false;
                kv.Value.icloudDataItem.CountVisibiliy = Visibility.Collapsed;
                kv.Value.icloudDataItem.IsBtnEnabled = false;
            }
            // The flag is set before the tasks start, so any call between here and completion
            // returns at the first guard.
            isLoadingData = true;
            // The watcher polls once per second until every page's worker has incremented
            // loadedCount. It then clears isLoadingData, raises LoadCpmpleteEvent, marks init
            // complete (hiding the loading indicator) and records the refresh time.
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                while (true)
                {
                    if (Volatile.Read(ref loadedCount) == cacheDetailPage.Count)
                    {
                        isLoadingData = false;
                        LoadCpmpleteEvent?.Invoke();
                        this.isiCloudInfoInitComplete = true;
                        lastRefreshTime = DateTime.Now;
                        break;
                    }
                    Thread.Sleep(1000);
                }
            });

            // Starts one task per page. Since C# 5 each foreach iteration captures its own kv, so
            // each task loads its own page; the loads run in parallel and may finish in any order.
            foreach (var kv in cacheDetailPage)
            {
                FunctionInvoke.InvokeByTaskFactory(() =>
                {
                    kv.Value.icloudDataItem.IsOnlyForShow = false;
                    kv.Value.icloudDataItem.IsHasData = true;
                    kv.Value.icloudDataItem.IsBtnEnabled = false;

                    kv.Value.LoadiCloudData();
                    // Counted only after the page's load returns; the watcher compares the count
                    // against cacheDetailPage.Count.
                    Interlocked.Increment(ref loadedCount);
                });
            }
        }

        /// <summary>
        /// Joins prefix and file name with no separator; for example, prefix "x/" with
        /// "calendar.png" gives "x/calendar.png".
        /// </summary>
        private string SplicingResourceName(String beginString, String name)
        {
            StringBuilder nameBuilder = new StringBuilder();
            nameBuilder.Append(beginString);
            nameBuilder.Append(name);

            return nameBuilder.ToString();
        }

        /// <summary>
        /// Leaves the detail view; setting BaseControl to null also brings back the main page
        /// through its setter.
        /// </summary>
        private void OnBackCommand()
        {
            this.DetailViewVisibility = Visibility.Collapsed;
            this.BaseControl = null;
        }

        /// <summary>
        /// Returns the cached page for the item's category, or null for a null item or a category
        /// with no cached page.
        /// </summary>
        public CloudBaseViewModel GetMenuItemCloudViewModel(MenuItemModel menuItem)
        {
            CloudBaseViewModel itemViewModel = null;
            if (menuItem != null && this.cacheDetailPage.ContainsKey(menuItem.ItemCategory))
            {
                itemViewModel = this.cacheDetailPage[menuItem.ItemCategory];
            }
            return itemViewModel;
        }

        /// <summary>
        /// Tries two logins and succeeds if either works: the iCloud9Login library login, where
        /// code 0 is success, and icloudClient.iCloudLogin. A stored security code is applied
        /// before the first library attempt. If that attempt fails while a code is present, a new
        /// code is requested, the user is prompted for it, and the library login is retried once.
        /// </summary>
        private bool LoginiCloudBackup()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("LoginiCloudBackup start.");
            var username = this.icloudClient.AppleID;
            var pwd = this.icloudClient.Password;
            var isLogin = false;
            var loginResult = 0;
            iCloud9Login iCloudLogin = iCloud9Login.getInstence();
            // InitiCloud must run on the shared instance before SetDoubleAuthPassword or
            // LoginiCloudLibrary. LoadiCloud9BackupList later reads the same singleton, so its
            // login state carries over.
            iCloudLogin.InitiCloud(username, pwd);
            var inputCode = this.icloudClient.icloudSecurityCode;
            if (!String.IsNullOrEmpty(inputCode))
            {
                iCloudLogin.SetDoubleAuthPassword(pwd, inputCode);
            }
            loginResult = iCloudLogin.LoginiCloudLibrary();
            // Retries only when a code was given; with no code the first result stands. If the
            // user leaves the prompt empty, the retry runs without a new code.
            if (loginResult != 0 && !String.IsNullOrEmpty(inputCode))
            {
                //用户自己输入验证码错误
                ToolsHelper.SysLog.LogMessager.WriteInfo($"LoginiCloudBackup result:{loginResult}");
                iOS9iCloud.cloud.auth.iCloudBackupDoubleAuthentication requestDoubleAuthentication = new iOS9iCloud.cloud.auth.iCloudBackupDoubleAuthentication();
                requestDoubleAuthentication.Request(username, pwd);
                inputCode = this.icloudClient.InputSecurityCodeWindow(String.Empty);
                if (!String.IsNullOrEmpty(inputCode))
                {
                    iCloudLogin.SetDoubleAuthPassword(pwd, inputCode);
                }
                loginResult = iCloudLogin.LoginiCloudLibrary();
            }

            // Runs whatever the library result was, so the client login is attempted even after
            // the library login succeeded.
            isLogin = this.icloudClient.iCloudLogin(username, pwd);
            if (loginResult == 0 || isLogin)
            {
                return true;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo($"LoginiCloudBackup failed,errorcode:{loginResult}");
            ToolsHelper.SysLog.LogMessager.WriteInfo("iCloud Login Reulst:" + loginResult);
            // On failure the message depends on loginResult. For 409, a link window opens with a
            // culture-specific URL resource, falling back to the default resource for unlisted
            // cultures and skipped if the resource is empty. For 420 and for every other code, an
            // alert opens, each with different text.
            if (loginResult == 409)
            {
                string message = LanguageResManager.GetResourceValue("iCloud_DoubleCheck_Error");
                string url = LanguageResManager.GetResourceValue("turnoff_iCloudLogin_error_en_url");
                string culture = LanguageResManager.Culture;
                switch (culture)
                {
                    case "ja-JP":
                        url = LanguageResManager.GetResourceValue("turnoff_iCloudLogin_error_jp_Url");
                        break;
                    case "fr-FR":
                        url = LanguageResManager.GetResourceValue("turnoff_iCloudLogin_error_fr_Url");
                        break;
                    case "de-DE":
                        url = LanguageResManager.GetResourceValue("turnoff_iCloudLogin_error_de_Url");
                        break;
                    case "es-MX":
                        url = LanguageResManager.GetResourceValue("turnoff_iCloudLogin_error_es_Url");
                        break;
                    default:
                        break;
                }
                if (!string.IsNullOrEmpty(url))
                {
                    ToolsHelperView.OpenLinkConfirmWindow(message, url);
                }
            }
            else if (loginResult == 420)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_Tips2"), ButtonType.Ok, false, "", ImageType.Alert);
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloud_id_4"), ButtonType.Ok, false, "", ImageType.Alert);
            }
            return false;
        }

        /// <summary>
        /// Guarded by IsLoadingBackupList so overlapping calls return; setting it true also
        /// disables the next button. If the list is already loaded, this only clears the flag.
        /// Otherwise it logs in and hands off to loadingWindow_DownLoadFilesEvent, which clears the
        /// flag itself when done.
        /// </summary>
        public void DownLoadiCloudBackupDatas()
        {
            if (this.IsLoadingBackupList)
            {
                return;
            }
            this.IsLoadingBackupList = true;
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                // Short-circuit: LoginiCloudBackup runs only when no list has been loaded yet.
                if (this.isBackupListLoaded || this.LoginiCloudBackup())
                {
                    if (!this.isBackupListLoaded)
                    {
                        this.IsNodata = false;
                        this.loadingWindow_DownLoadFilesEvent();
                    }
                    else
                    {
                        this.IsLoadingBackupList = false;
                    }
                }
                else
                {
                    // Login failed: on the UI thread, clear the main title and, if the cached
                    // move-to-Android control has the expected view model, call its
                    // AnimationChooseMenuItemPanel with false. The loading state then ends.
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        var tempDevice = Utilities.ViewCaches.CacheControlManger.getInstence().GetContentControl(ControlViewEnum.MoveToAndroidView) as AndroidTransfer.View.ViewControl.AndroidControl.IOSMoveToAndroidControl;
						var mainVM = ProgramCaches.getInstence().MainWindowVM;
						if (mainVM != null)
						{
							mainVM.SetTopTitle("");
						}
						if (tempDevice?.DataContext is IOSMoveToAndroidViewModel)
						{
							tempDevice.AnimationChooseMenuItemPanel(false, null);
						}

					});
                    this.IsLoadingBackupList = false;
                }
            });
        }

        private void loadingWindow_DownLoadFilesEvent()
        {
            // Runs on a named background thread, which does not keep the process alive on exit.
            // The collection is cleared on the dispatcher first because it is bound to the UI. The
            // library backups are then appended before the client's backups.
            Thread th = new Thread(new ThreadStart(delegate ()
            {
                if (App.Current != null)
                {
                    App.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        if (BackupCollection.Count > 0)
                        {
                            BackupCollection.Clear();
                        }
                    }));
                }
                LoadiCloud9BackupList();
                LoadiCloudBackupList();
                this.IsLoadingBackupList = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("--------Loaded icloudBackup completed!---------");
                // The first backup is selected by default; an empty result sets IsNodata, which
                // disables the next button.
                if (this.BackupCollection != null && this.BackupCollection.Count > 0)
                {
                    this.BackupCollection.First().IsSelected = true;
                }
                else
                {
                    this.IsNodata = true;
                }
            }))
            { Name = "GetiCloudBackupList", IsBackground = true };
            th.Start();
        }

        /// <summary>
        /// Runs only when the shared iCloud9Login instance reports LoginStatus. Each returned
        /// backup is wrapped, marked IsCloud9, tagged with the login's user name and added on the
        /// UI thread.
        /// </summary>
        private void LoadiCloud9BackupList()
        {
            iCloud9Login iCloudLogin = iCloud9Login.getInstence();
            if (iCloudLogin.LoginStatus)
            {
                List<DeviceBackup> deviceBackups = iCloudLogin.GetiCloudBackups();
                if (deviceBackups != null && deviceBackups.Count > 0)
                {
                    if (App.Current != null)
                    {
                        App.Current.Dispatcher.Invoke(new Action(delegate ()
                        {
                            foreach (var backup in deviceBackups)
                            {
                                iCloudBackupItemViewModel icloudBackup = new iCloudBackupItemViewModel(backup);
                                icloudBackup.IsCloud9 = true;
                                icloudBackup.cloudID = iCloudLogin.UserName;
                                this.BackupCollection.Add(icloudBackup);
                            }
                        }));
                    }
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Loading iCloud9+ list is null.");
                }
            }
        }

        private void LoadiCloudBackupList()
        {
            // Handlers are attached only for the duration of GetBackupList and detached afterwards
            // even if it throws, so repeated loads do not stack duplicate handlers. Removing a new
            // delegate with the same target and method detaches the earlier subscription.
            this.icloudClient.DownloadMessageEvent += new iCloudClient.DownloadMessageHandler(_iCloudClientItem_DownloadMessageEvent);
            this.icloudClient.DownloadItemCompletedEvent += new iCloudClient.DownloadItemCompletedHandler(_iCloudClientItem_DownloadItemCompletedEvent);
            this.icloudClient.DownloadErrorEvent += new iCloudClient.DownloadErrorHandler(_iCloudClientItem_DownloadErrorEvent);
            try
            {
                this.icloudClient.GetBackupList();
                // Reached only when GetBackupList returns normally. An exception is logged and
                // leaves the flag false, so the next call logs in and loads again.
                isBackupListLoaded = true;
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("=====================");
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get BackupList Error:" + ex.ToString());
                ToolsHelper.SysLog.LogMessager.WriteInfo("=====================");
            }
            this.icloudClient.DownloadMessageEvent -= new iCloudClient.DownloadMessageHandler(_iCloudClientItem_DownloadMessageEvent);
            this.icloudClient.DownloadItemCompletedEvent -= new iCloudClient.DownloadItemCompletedHandler(_iCloudClientItem_DownloadItemCompletedEvent);
            this.icloudClient.DownloadErrorEvent -= new iCloudClient.DownloadErrorHandler(_iCloudClientItem_DownloadErrorEvent);
        }

        private void _iCloudClientItem_DownloadMessageEvent(string message)
        {
            
        }

        private void _iCloudClientItem_DownloadErrorEvent(string message)
        {
           
        }

        /// <summary>
        /// Raised per backup by the client during GetBackupList. The item view model gets the
        /// client, the iOS version and the account ID, and is added on the dispatcher because the
        /// collection is bound to the UI.
        /// </summary>
        private void _iCloudClientItem_DownloadItemCompletedEvent(iCloudBackup iCloudItem)
        {
            if (App.Current != null)
            {
                App.Current.Dispatcher.Invoke(new Action(delegate ()
                {
                    iCloudBackupItemViewModel icloudBackup = new iCloudBackupItemViewModel(iCloudItem);
                    icloudBackup.ICloudClient = this.icloudClient;
                    icloudBackup.IOSVersion = iCloudItem.IOSVersion;
                    icloudBackup.cloudID =this.icloudClient.AppleID;
                    this.BackupCollection.Add(icloudBackup);
                }));
            }
        }

        /// <summary>
        /// Returns null without any prompt while a load is in progress. After loading, it returns
        /// the first selected backup, or shows an alert and returns null when none is selected.
        /// </summary>
        public iCloudBackupItemViewModel GetSelectiCloudBackup()
        {
            iCloudBackupItemViewModel selectItem = null;
            if (!this.IsLoadingBackupList)
            {
                selectItem = this.BackupCollection.FirstOrDefault(p => p.IsSelected);
                if (selectItem == null)
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("HintMessage_SelectOneiCloudBackup"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
            return selectItem;
        }

        /// <summary>
        /// Returns DeviceName of the object passed to the constructor as iCloudName.
        /// </summary>
        public string GetiCloudName()
        {
            return icloudName.DeviceName;
        }

        /// <summary>
        /// Forces a full reload: clearing isBackupListLoaded makes DownLoadiCloudBackupDatas log in
        /// and rebuild the list, unless a load is already running.
        /// </summary>
        public void RefreshBackupList()
        {
            isBackupListLoaded = false;
            DownLoadiCloudBackupDatas();
        }
    }
}
