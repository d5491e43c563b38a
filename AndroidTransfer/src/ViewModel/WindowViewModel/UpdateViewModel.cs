/*
 * Runs the software-update check and drives the update dialog. AutoGetSoftwareUpdateInfo and
 * ManualGetSoftwareUpdateInfo each start QuerySoftWareUpate on a new background thread. That
 * method fetches an UpdateInfo through QueryServerUpdateInfo, which records the outcome in the
 * result field, then sets tips text, release notes and the visibility of the Update now, Skip and
 * Remind buttons that the windows bind to. The automatic path stores whether a dialog is needed in
 * updateState and raises UpdateCompleteEvent; ShowUpdateWindow is meant to follow it and returns
 * at once unless that flag is true.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Properties;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView;
using ToolsHelper.SysLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    public class UpdateViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by QueryServerUpdateInfo and read right after by QuerySoftWareUpate on the same
        /// query thread to pick the tips and buttons branch.
        /// </summary>
        private UpdateStatueEnum result;
        /// <summary>
        /// QuerySoftWareUpate stops this window's animation when it is not null, and
        /// OpenDownloadUpdateWindow closes it before showing the download window.
        /// </summary>
        public UpdateWindow updateFrm;
        private TextBlock _txtTips;

        /// <summary>
        /// Download link taken from the release log's Url. ClearUpdateInfo resets it before each
        /// query, and LinkUpdateNowPage falls back to a built-in address when it is empty.
        /// </summary>
        string linkwebhttp = "";
        /// <summary>
        /// Set from the view. When an optional update is found, its height is set to 0 through its
        /// own Dispatcher, because queries run off the UI thread.
        /// </summary>
        public TextBlock TxtTips
        {
            get
            {
                return this._txtTips;
            }
            set
            {
                this._txtTips = value;
            }
        }

        private string _currVerisonBuild = "";
        public string CurrVerisonBuild
        {
            get { return _currVerisonBuild; }
            set
            {
                _currVerisonBuild = value;
                OnPropertyChanged("CurrVerisonBuild");
            }
        }

        private string _informations;
        public string Informations
        {
            get { return _informations; }
            set
            {
                _informations = value;
                OnPropertyChanged("Informations");
            }
        }

        private string _initialTips;
        public string InitialTips
        {
            get { return _initialTips; }
            set
            {
                _initialTips = value;
                OnPropertyChanged("InitialTips");
            }
        }

        /// <summary>
        /// 界面显示developer和版本、日期部分数据区是否显示
        /// </summary>
        private System.Windows.Visibility _infoDataVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility InfoDataVisibility
        {
            get { return _infoDataVisibility; }
            set
            {
                _infoDataVisibility = value;
                OnPropertyChanged("InfoDataVisibility");
            }
        }

        private System.Windows.Visibility _updateNowBtnVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility UpdateNowBtnVisibility
        {
            get { return _updateNowBtnVisibility; }
            set
            {
                _updateNowBtnVisibility = value;
                OnPropertyChanged("UpdateNowBtnVisibility");
            }
        }

        private System.Windows.Visibility _updateSkipBtnVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility UpdateSkipBtnVisibility
        {
            get { return _updateSkipBtnVisibility; }
            set
            {
                _updateSkipBtnVisibility = value;
                OnPropertyChanged("UpdateSkipBtnVisibility");
            }
        }

        private System.Windows.Visibility _updateRemindBtnVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility UpdateRemindBtnVisibility
        {
            get { return _updateRemindBtnVisibility; }
            set
            {
                _updateRemindBtnVisibility = value;
                OnPropertyChanged("UpdateRemindBtnVisibility");
            }
        }

        private System.Windows.Visibility _upgradeinitialTips;
        public System.Windows.Visibility UpgradeinitialTips
        {
            get { return _upgradeinitialTips; }
            set
            {
                _upgradeinitialTips = value;
                OnPropertyChanged("UpgradeinitialTips");
            }
        }
        private System.Windows.Visibility _upgradeListView;
        public System.Windows.Visibility UpgradeListView
        {
            get
            {
                return this._upgradeListView;
            }
            set
            {
                this._upgradeListView = value;
                OnPropertyChanged("UpgradeListView");
            }
        }

        private string _currversion;
        public string Currversion
        {
            get { return _currversion; }
            set
            {
                _currversion = value;
                OnPropertyChanged("Currversion");
            }
        }

        private string _currReleaseDate;
        public string CurrReleaseDate
        {
            get { return _currReleaseDate; }
            set
            {
                _currReleaseDate = value;
                OnPropertyChanged("CurrReleaseDate");
            }
        }
        private string _newVersion;
        /// <summary>
        /// Has no change notification. It holds the server version string, which CheckSkipUpdate
        /// tests for emptiness and SkipUpdate saves as the skipped version.
        /// </summary>
        public string NewVersion
        {
            get { return _newVersion; }
            set { this._newVersion = value; }
        }
        /// <summary>
        /// 强制更新
        /// </summary>
        private bool _mustUpdate;
        /// <summary>
        /// Set true by CheckSkipUpdate when the server's minimum release time is later than the
        /// installed one. ClearUpdateInfo does not reset it; only the date parse-failure branches
        /// set it back to false.
        /// </summary>
        public bool MustUpdate
        {
            get { return _mustUpdate; }
            set { this._mustUpdate = value; }
        }

        private double tipsHeight;
        public double TipsHeight
        {
            get { return tipsHeight; }
            set
            {
                tipsHeight = value;
                OnPropertyChanged("TipsHeight");
            }
        }

        private UpdateInfo _updateData;
        /// <summary>
        /// Last server reply, or null after a failed lookup; OpenDownloadUpdateWindow needs it to
        /// be non-null before it uses the download window.
        /// </summary>
        public UpdateInfo UpdateData
        {
            get { return _updateData; }
            set { _updateData = value; }
        }

        /// <summary>
        /// Outcome of the last automatic query, and the only gate ShowUpdateWindow checks before
        /// opening the dialog.
        /// </summary>
        private bool updateState
        {
            get;
            set;
        }
        #region Binding Command
        private ICommand _updateNowCommand;
        public ICommand UpdateNowCommand
        {
            get
            {
                // Runs OpenDownloadUpdateWindow, which prefers the in-app download window and
                // otherwise opens the download page.
                return new RelayCommand((param) =>
                {
                    OpenDownloadUpdateWindow();
                });
            }
            set { _updateNowCommand = value; }
        }

        private ICommand _remindCommand;
        public ICommand RemindCommand
        {
            get
            {
                // Only closes the dialog and saves nothing, so the next automatic check can prompt
                // again for the same version.
                return new RelayCommand((param) =>
                {
                    RemindAndCloseWindow();
                });
            }
            set { _remindCommand = value; }
        }
        private ICommand _skipCommand;
        public ICommand SkipCommand
        {
            get
            {
                // Saves the shown version as skipped and closes the dialog.
                return new RelayCommand((param) =>
                {
                    SkipUpdate();
                });
            }
            set { _skipCommand = value; }
        }
        #endregion Binding Command

        public event UpdateCompleteHandler UpdateCompleteEvent;

        UpdateWindow update;
        public UpdateViewModel()
        {
            InitialTips = LanguageResManager.GetResourceValue("UpdateWindow_id_9");

            string strReleaseDate = LanguageResManager.GetResourceValue("Product_ReleaseDate");
            string strVerion = LanguageResManager.GetResourceValue("Product_Version");
            string temp = LanguageResManager.GetResourceValue("Update_Window_Text4");
            CurrVerisonBuild = string.Format(temp, strVerion + "." + strReleaseDate);
        }

        /// <summary>
        /// Clears per-query fields, then reloads the installed version and release date that
        /// CheckSkipUpdate and QuerySoftWareUpate compare against server data.
        /// </summary>
        private void ClearResidualDate()
        {
            ClearUpdateInfo();
            GetCurrSoftWareInfo();
        }

        /// <summary>
        /// Auto Query ServerUpdate
        /// </summary>
        public void AutoGetSoftwareUpdateInfo()
        {
            // The query and the event both run on this new thread, so a handler that touches UI
            // has to marshal. ShowUpdateWindow does this through the application Dispatcher.
            var querythread = new Thread(() =>
            {
                try
                {
                    ClearResidualDate();
                    updateState = QuerySoftWareUpate(true);
                }
                catch (Exception e)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                }
                // Raised even when the query threw; updateState then keeps its earlier value,
                // which is false until some query sets it.
                if (UpdateCompleteEvent != null)
                {
                    UpdateCompleteEvent(updateState);
                }
            });
            querythread.Start();
        }

        public void ShowUpdateWindow()
        {
            ///if not need to show update window.
            if (!updateState) return;
            // Invoke blocks the calling thread until the window has been created and shown on the
            // UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                // The window is created once and kept. Only OpenDownloadUpdateWindow and
                // RemindAndCloseWindow set it back to null.
                if (updateFrm == null)
                {
                    updateFrm = new UpdateWindow();
                    var mainVM = ProgramCaches.getInstence().MainWindowVM;
                    // The window's Tag gets the serial number of the currently selected device,
                    // when there is one.
                    if (mainVM != null && mainVM.MenuTabControlVM != null && mainVM.MenuTabControlVM.GetCurrDeviceIPod() != null)
                    {
                        updateFrm.Tag = mainVM.MenuTabControlVM.GetCurrDeviceIPod().DeviceInfo.SerialNumber;
                    }
                }
                // When release notes exist and the update is optional, the tips text block is
                // collapsed to zero height.
                if (!string.IsNullOrEmpty(this.Informations))
                {
                    if (!this.MustUpdate)
                    {
                        if (this.TxtTips != null)
                        {
                            this.TxtTips.Height = 0;
                        }
                    }
                }
                updateFrm.DataContext = this;
                ToolsHelperView.OpenTipsWindow(updateFrm, "");
                // A forced update shuts the application down as soon as OpenTipsWindow returns.
                if (MustUpdate)
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }));
        }

        /// <summary>
        /// Query softwareUpdate
        /// </summary>
        public void ManualGetSoftwareUpdateInfo()
        {
            // Unlike the automatic path, the reset runs on the caller's thread. The query thread
            // neither stores its outcome in updateState nor raises UpdateCompleteEvent.
            messageviewmodel_ManualLoadEvent();
        }

        private void messageviewmodel_ManualLoadEvent()
        {
            ClearResidualDate();
            var querythread = new Thread(() =>
            {
                QuerySoftWareUpate(false);
            });
            querythread.Start();
        }

        /// <summary>
        /// Both values come from language resources. The release date must parse as a double for
        /// the date comparisons in CheckSkipUpdate and QuerySoftWareUpate to take effect.
        /// </summary>
        private void GetCurrSoftWareInfo()
        {
            Currversion = LanguageResManager.GetResourceValue("Product_Version");
            CurrReleaseDate = LanguageResManager.GetResourceValue("Product_ReleaseDate");
        }

        private UpdateInfo QueryServerUpdateInfo()
        {
            UpdateInfo updateResult = null;
            try
            {
                var res = AutoUpdate.getInstence();
                string strupdatefileurl = "";
                // An affiliate build uses its replacement URL when that is non-empty; otherwise
                // the URL comes from a language resource.
                if (AffiliateManage.IsAffiliate)
                {
                    strupdatefileurl = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.UpdateURL);
                }
                if (string.IsNullOrEmpty(strupdatefileurl))
                {
                    strupdatefileurl = LanguageResManager.GetResourceValue("Anytrans_UpdateFile_Url");
                }
                // GetUpdateInfo fills updateResult through ref and the shared result field through
                // out. An exception from the lookup or the request is reported as Failed.
                res.GetUpdateInfo(ref updateResult, out result, strupdatefileurl);

            }
            catch (Exception)
            {
                result = UpdateStatueEnum.Failed;
            }

            // Overrides the status GetUpdateInfo set. Success therefore guarantees a non-null
            // result with a non-null AppVersion; an exception, a null result or a missing version
            // all become Failed.
            if (updateResult == null)
                result = UpdateStatueEnum.Failed;
            else if (updateResult.AppVersion == null)
                result = UpdateStatueEnum.Failed;

            return updateResult;
        }

        /// <summary>
        /// Called before every query so that notes, version and link from an earlier check do not
        /// carry into the next dialog.
        /// </summary>
        private void ClearUpdateInfo()
        {
            InitialTips = LanguageResManager.GetResourceValue("UpdateWindow_id_9");
            linkwebhttp = "";
            Informations = "";
            NewVersion = "";
        }

        private void CheckMustUpdate()
        {
            // A forced update puts the running program's name into the id_8 template; an optional
            // one shows the Text2 text.
            if (MustUpdate)
            {
                var strProcessName = ToolsHelperView.GetRunProgramName();
                InitialTips = string.Format(LanguageResManager.GetResourceValue("UpdateWindow_id_8"), strProcessName);
            }
            else
            {
                InitialTips = LanguageResManager.GetResourceValue("Update_Window_Text2");
            }
        }

        private void ShowRemindButton()
        {
            UpdateNowBtnVisibility = System.Windows.Visibility.Collapsed;
            UpdateSkipBtnVisibility = System.Windows.Visibility.Collapsed;
            UpdateRemindBtnVisibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Used for each listed failure status. Only Update now stays visible, and it leads to the
        /// download window or the download page.
        /// </summary>
        private void ErrorShowButton()
        {
            UpdateNowBtnVisibility = System.Windows.Visibility.Visible;
            UpdateSkipBtnVisibility = System.Windows.Visibility.Collapsed;
            UpdateRemindBtnVisibility = System.Windows.Visibility.Collapsed;
        }

        private void ShowAllButton()
        {
            UpdateNowBtnVisibility = System.Windows.Visibility.Visible;
            UpdateSkipBtnVisibility = System.Windows.Visibility.Visible;
            UpdateRemindBtnVisibility = System.Windows.Visibility.Visible;
        }

        private string GetUpdateErrorMessage()
        {
            var pname = "AnyDroid";
            // Fills the id_10 template with a fixed product name.
            return string.Format(LanguageResManager.GetResourceValue("UpdateWindow_id_10"), pname);
        }

        private void SetTheLatestTips()
        {
            InitialTips = LanguageResManager.GetResourceValue("Update_Window_Text1");
        }

        public void OpenDownloadUpdateWindow()
        {
            // Stays true, so the download page opens, unless UpdateHelper.exe is in the
            // application base directory and UpdateData is set. An exception also leaves it true.
            bool isBrowserOpen = true;
            try
            {
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateHelper.exe")))
                {
                    if (UpdateData != null)
                    {
                        // The update dialog is closed first, so only the download window remains
                        // open.
                        if (updateFrm != null)
                        {
                            updateFrm.Close();
                            updateFrm = null;
                        }
                        _downloadUpdateFrm = new DownloadUpdateWindow();
                        _downloadUpdateFrm.DataContext = this;
                        ToolsHelperView.OpenTipsWindow(_downloadUpdateFrm, "");
                        isBrowserOpen = false;
                    }
                }
            }
            catch (Exception e)
            {
                LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", e.Message, e.StackTrace));
            }
            if (isBrowserOpen)
            {
                ManualDownload();
            }
        }

        private DownloadUpdateWindow _downloadUpdateFrm;
        /// <summary>
        /// Returns the link that was actually opened, which may be the built-in fallback.
        /// </summary>
        public string ManualDownload()
        {
            return LinkUpdateNowPage();
        }

        /// <summary>
        /// Returns false when the automatic check should stay silent, and sets MustUpdate and
        /// button visibility along the way. With an empty NewVersion it changes nothing and returns
        /// true. A MinTime that parses above the installed release date forces the update; for
        /// example, MinTime 20 against current 15 sets MustUpdate.
        /// </summary>
        private bool CheckSkipUpdate(bool IsAutoUpdate, UpdateInfo updateItem)
        {
            bool needCHeck = true;
            if (!string.IsNullOrEmpty(NewVersion))
            {
                if (!string.IsNullOrEmpty(CurrReleaseDate) && !string.IsNullOrEmpty(updateItem.MinTime))
                {
                    try
                    {
                        double dcurrReleaseData = Double.Parse(CurrReleaseDate);
                        double dminReleasedata = Double.Parse(updateItem.MinTime);
                        if (dminReleasedata > dcurrReleaseData)
                        {
                            MustUpdate = true;
                        }
                    }
                    catch
                    {
                        MustUpdate = false;
                    }
                }
                ///当前为自动检测更新
                if (IsAutoUpdate && !MustUpdate)
                {
                    if (!string.IsNullOrEmpty(CurrReleaseDate))
                    {
                        try
                        {
                            double dcurrReleaseData = Double.Parse(CurrReleaseDate);
                            double dnewReleasedata = Double.Parse(updateItem.ReleaseTime);
                            if (dnewReleasedata <= dcurrReleaseData)
                            {
                                needCHeck = false;
                            }
                        }
                        catch { }
                    }
                    if (needCHeck)
                    {
                        ///settings中的跳过开关处于打开状态
                        if (Settings.Default.UpdateSkip)
                        {
                            string skipVersion = Settings.Default.SkipVersion;
                            if (!string.IsNullOrEmpty(skipVersion))
                            {
                                ///settings中的更新版本信息不等于:服务器要求更新的版本,表示有新的版本开放更新,需要弹出提示
                                if (new Version(skipVersion) != updateItem.AppVersion)
                                {
                                    ShowAllButton();
                                }
                                ///settings中的跳过版本等于:服务器要求跳过的版本
                                else
                                {
                                    needCHeck = false;
                                }
                            }
                            else
                            {
                                ShowAllButton();
                            }
                        }
                        ///settings中的跳过开关处于关闭状态,弹出提示
                        else
                        {
                            ShowAllButton();
                        }
                    }
                    else
                    {
                        ShowAllButton();
                    }
                }
                else
                {
                    // Manual checks and forced updates show only Update now.
                    UpdateNowBtnVisibility = System.Windows.Visibility.Visible;
                    UpdateSkipBtnVisibility = System.Windows.Visibility.Collapsed;
                    UpdateRemindBtnVisibility = System.Windows.Visibility.Collapsed;
                }
            }
            return needCHeck;
        }

        /// <summary>
        /// Returns true when the dialog should be shown. On Success with data this happens when the
        /// update is forced, or when the optional branch is reached, even if the release turns out
        /// not newer; in that case Informations is cleared and the latest-version tips are set. It
        /// returns false when CheckSkipUpdate suppresses the dialog, or for any failure status.
        /// </summary>
        private bool QuerySoftWareUpate(bool IsAutoUpdate)
        {
            bool isNeedUpdate = false;
            this.UpdateData = QueryServerUpdateInfo();
            if (result == UpdateStatueEnum.Success)
            {
                if (UpdateData != null)
                {
                    UpdateDetailViewModel updatedetail = new UpdateDetailViewModel(UpdateData);
                    bool needUpdate = true;
                    // Version is empty only when AppVersion is null, which a Success result
                    // already rules out.
                    NewVersion = updatedetail.Version.ToString();
                    if (!CheckSkipUpdate(IsAutoUpdate, this.UpdateData)) return false;
                    linkwebhttp = updatedetail.UpdateUri;

                    // This has to come after CheckSkipUpdate, because that call is where
                    // MustUpdate may be set from MinTime.
                    CheckMustUpdate();
                    if (MustUpdate)
                    {
                        isNeedUpdate = true;
                        //强制更新的时候,只显示更新按钮
                        UpdateNowBtnVisibility = System.Windows.Visibility.Visible;
                        UpdateSkipBtnVisibility = System.Windows.Visibility.Collapsed;
                        UpdateRemindBtnVisibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CurrReleaseDate))
                        {
                            try
                            {
                                // Dates are compared as numbers; current 100 against server 100
                                // counts as already latest. An unparsable value goes to the catch,
                                // which treats the update as optional and still available.
                                double currDate = Double.Parse(CurrReleaseDate);
                                double newdate = Double.Parse(UpdateData.ReleaseTime);
                                if (newdate <= currDate)
                                {
                                    needUpdate = false;
                                    //version is the latest
                                    UpdateNowBtnVisibility = System.Windows.Visibility.Collapsed;
                                    UpdateSkipBtnVisibility = System.Windows.Visibility.Collapsed;
                                    UpdateRemindBtnVisibility = System.Windows.Visibility.Collapsed;
                                    SetTheLatestTips();
                                }
                                else
                                {
                                    if (this.TxtTips != null)
                                    {
                                        // Marshalled through the text block's own Dispatcher
                                        // because this code runs on the query thread.
                                        this.TxtTips.Dispatcher.Invoke(new Action(() => this.TxtTips.Height = 0));
                                    }
                                }
                            }
                            catch
                            {
                                MustUpdate = false;
                                if (this.TxtTips != null)
                                {
                                    this.TxtTips.Dispatcher.Invoke(new Action(() => this.TxtTips.Height = 0));
                                }
                            }
                        }
                        isNeedUpdate = true;
                    }

                    // Informations feeds the dialog, and ShowUpdateWindow also checks it before
                    // collapsing the tips.
                    if (needUpdate)
                    {
                        Informations = updatedetail.Releaselog;
                    }
                    else
                    {
                        Informations = string.Empty;
                    }
                }
                else
                {
                    UpdateNowBtnVisibility = System.Windows.Visibility.Collapsed;
                    UpdateSkipBtnVisibility = System.Windows.Visibility.Collapsed;
                    UpdateRemindBtnVisibility = System.Windows.Visibility.Collapsed;
                    //没有升级信息,当前为最新版本
                    SetTheLatestTips();
                }
            }
            else if (result == UpdateStatueEnum.NoNetwork)
            {
                // Every listed failure status gets the same message and Update now button. A
                // status not listed leaves the tips and buttons as they were.
                ErrorShowButton();
                InitialTips = GetUpdateErrorMessage();
            }
            else if (result == UpdateStatueEnum.ServerRespondError)
            {
                InitialTips = GetUpdateErrorMessage();
                ErrorShowButton();
            }
            else if (result == UpdateStatueEnum.Failed)
            {
                InitialTips = GetUpdateErrorMessage();
                ErrorShowButton();
            }
            else if (result == UpdateStatueEnum.BadRequest)
            {
                InitialTips = GetUpdateErrorMessage();
                ErrorShowButton();
            }
            else if (result == UpdateStatueEnum.NetworkNotAllowAccess)
            {
                InitialTips = GetUpdateErrorMessage();
                ErrorShowButton();
            }
            // Stops the dialog's busy animation once the outcome is known, if the dialog exists.
            if (updateFrm != null)
            {
                updateFrm.StopAnimation();
            }
            return isNeedUpdate;
        }

        /// <summary>
        /// Opens the link in the browser. A forced update then shuts the application down;
        /// otherwise the update dialog is closed. Exceptions are swallowed, and the link is still
        /// returned.
        /// </summary>
        private string LinkUpdateNowPage()
        {
            try
            {
                if (string.IsNullOrEmpty(linkwebhttp))
                {
                    linkwebhttp = "https://www.download-host.example/product/anydroid-setup.exe";
                }
                string culture = LanguageResManager.Culture;
                ToolsHelperView.OpenWebPage(linkwebhttp);
                if (MustUpdate)
                {
                    System.Windows.Application.Current.Shutdown();
                    return linkwebhttp;
                }
                else
                {
                    RemindAndCloseWindow();
                    return linkwebhttp;
                }
            }
            catch (Exception)
            {
            }
            return linkwebhttp;
        }

        private void RemindAndCloseWindow()
        {
            if (updateFrm != null)
            {
                updateFrm.Close();
                updateFrm = null;
            }
        }
        /// <summary>
        /// Stores the skip flag and the shown version. CheckSkipUpdate parses this string as a
        /// Version on later automatic checks, so it expects NewVersion to have come from
        /// AppVersion.ToString().
        /// </summary>
        private void SkipUpdate()
        {
            Settings.Default.UpdateSkip = true;
            Settings.Default.SkipVersion = this.NewVersion;
            Settings.Default.Save();
            RemindAndCloseWindow();
        }

        /// <summary>
        /// Receives whether the automatic query decided the update dialog should be shown.
        /// </summary>
        public delegate void UpdateCompleteHandler(bool state);

    }
}
