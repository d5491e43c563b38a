/*
 * Drives the update-check window. It downloads or waits for an update description, compares its
 * build numbers with the running product build, and sets the texts, button visibilities and
 * margins the window binds to. InitUpdateData starts a separate thread that polls the shared
 * DownloadConfig status. On success, ReadConfig parses the data through VerifyIsSkipVersion and
 * picks the buttons through VerifyButtonUIShow; on failure, a fallback message and resource URL
 * are shown. The outcome and any skipped build are saved in the application settings, and the
 * three commands open the download page, skip the offered build, or close the window.
 */
using ElsaRo.Model;
using ElsaRo.View.Windows;
using ElsaRo.Utilities;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using ToolsBag.SysLog;

namespace ElsaRo.ViewModel.WindowsViewModel
{
    public class UpdateViewModel : ViewModelBase
    {
        /// <summary>
        /// Culture name captured at construction; ReadConfig matches it against the language
        /// entries of the update data and falls back to en-us when none matches.
        /// </summary>
        String _cultureName = "";
        /// <summary>
        /// Parsed update description, assigned only in VerifyIsSkipVersion; while it is null
        /// ReadConfig shows nothing.
        /// </summary>
        UpdateDataModel updateDataItem;
        //最新版本号
        String _updateVersion = "";
        //最新编译号
        String _updateBuild = "";
        /// <summary>
        /// When true, VerifyDownFilesStatue starts no download, ReadConfig doesn't reparse the
        /// configuration, and VerifyButtonUIShow always offers the skip and remind buttons for a
        /// newer build.
        /// </summary>
        bool _autoUpdate = false;
        //等待图标
        Visibility _waitCurrVisible = Visibility.Collapsed;
        public Visibility WaitCurrVisible
        {
            get
            {
                return _waitCurrVisible;
            }
            set
            {
                _waitCurrVisible = value;
                base.OnPropertyChanged("WaitCurrVisible");
            }
        }
        //版本信息描述
        String _versionTips = "";
        public String VersionTips
        {
            get
            {
                return _versionTips;
            }
            set
            {
                _versionTips = value;
                base.OnPropertyChanged("VersionTips");
            }
        }
        //当前版本号
        String _currVersionText = "";
        public String CurrVersionText
        {
            get
            {
                return _currVersionText;
            }
            set
            {
                _currVersionText = value;
                base.OnPropertyChanged("CurrVersionText");
            }
        }
        //文本信息描述
        String _updateText = "";
        public String UpdateText
        {
            get
            {
                return _updateText;
            }
            set
            {
                _updateText = value;
                base.OnPropertyChanged("UpdateText");
            }
        }
        //更新的URL
        String _updateNowURL = "";
        public String UpdateNowURL
        {
            get
            {
                return _updateNowURL;
            }
            set
            {
                _updateNowURL = value;
                base.OnPropertyChanged("UpdateNowURL");
            }
        }
        String _versionText = "";
        //最新的版本号
        public String VersionText
        {
            get
            {
                return _versionText;
            }
            set
            {
                _versionText = value;
                base.OnPropertyChanged("VersionText");
            }
        }
        Visibility _skipBtnVisible = Visibility.Collapsed;
        //跳过当前版本按钮
        public Visibility SkipBtnVisible
        {
            get
            {
                return _skipBtnVisible;
            }
            set
            {
                _skipBtnVisible = value;
                base.OnPropertyChanged("SkipBtnVisible");
            }
        }
        //稍后更新按钮
        Visibility _remindBtnVisible = Visibility.Collapsed;
        public Visibility RemindBtnVisible
        {
            get
            {
                return _remindBtnVisible;
            }
            set
            {
                _remindBtnVisible = value;
                // The left gap follows SkipBtnVisible, not this button's own value, so
                // SkipBtnVisible has to be set first: skip visible gives a 24-unit left margin,
                // otherwise 0.
                if (SkipBtnVisible == Visibility.Visible)
                {
                    RemindBtnMargin = new System.Windows.Thickness(24, 0, 0, 0);
                }
                else
                {
                    RemindBtnMargin = new System.Windows.Thickness(0);
                }
                base.OnPropertyChanged("RemindBtnVisible");
            }
        }
        Thickness  _remindBtnMargin = new System.Windows.Thickness(24,0,0,0);
        //稍后更新按钮间距
        public Thickness RemindBtnMargin
        {
            get
            {
                return _remindBtnMargin;
            }
            set
            {
                _remindBtnMargin = value;
                base.OnPropertyChanged("RemindBtnMargin");
            }
        }
        Thickness _updateBtnMargin = new System.Windows.Thickness(24, 0, 0, 0);
        //更新当前版本间距
        public Thickness UpdateBtnMargin
        {
            get
            {
                return _updateBtnMargin;
            }
            set
            {
                _updateBtnMargin = value;
                base.OnPropertyChanged("UpdateBtnMargin");
            }
        }
        Visibility  _updateBtnVisible = Visibility.Collapsed;
        //更新按钮
        public Visibility  UpdateBtnVisible
        {
            get
            {
                return _updateBtnVisible;
            }
            set
            {
                _updateBtnVisible = value;
                // Same ordering rule: set the skip and remind buttons before this one, so the
                // update button keeps a 24-unit left gap only when one of them is visible.
                if (RemindBtnVisible == Visibility.Visible || SkipBtnVisible == Visibility.Visible)
                {
                    UpdateBtnMargin = new System.Windows.Thickness(24, 0, 0, 0);
                }
                else
                {
                    UpdateBtnMargin = new System.Windows.Thickness(0);
                }
                base.OnPropertyChanged("UpdateBtnVisible");
            }
        }
        /// <summary>
        /// The flag decides whether a download is started here or only DownloadConfig's status is
        /// awaited; the culture is read once and never refreshed.
        /// </summary>
        public UpdateViewModel(Boolean IsAutoUpdate)
        {
            _autoUpdate = IsAutoUpdate;
            _cultureName = LanguageResManager.GetCultureValues();
        }
        public void InitUpdateData()
        {
            string productVersion = LanguageResManager.GetResourceValue("Product_Version");
            string productBuild = LanguageResManager.GetResourceValue("Product_Build");
            string tmpStr = LanguageResManager.GetResourceValue("update_version_1");
            CurrVersionText = string.Format(tmpStr, productVersion, productBuild);

            // A registered product gets a 10-unit bottom margin under the version line, otherwise
            // none.
            if (ToolsBag.RegisterInfo.SoftwareInfo.getInstence().IsRegister)
            {
                UpdateVersionMargin = new Thickness(120, 0, 0, 10);
            }
            else
            {
                UpdateVersionMargin = new Thickness(120, 0, 0, 0);
            }
            // Downloading and polling block, so they run on a separate named thread; it isn't
            // marked as background, so the process stays alive while it keeps polling.
            Thread tmpThread = new Thread(delegate(){
                VerifyDownFilesStatue();
            });
            tmpThread.Name = "UpdateThread";
            tmpThread.Start();
        }
        /// <summary>
        /// 下载更新配置文件
        /// </summary>
        private void VerifyDownFilesStatue()
        {
            // Shared singleton whose StatueTypeEnum reports the configuration download state;
            // Waiting keeps polling, Succuss leads to parsing and any other value is handled as a
            // failure.
            DownloadConfig downloadConfigItem = DownloadConfig.getInstence();
            // In manual mode the download is started here: set the target path, show the waiting
            // text, clear old cached files, then fetch the configuration.
            if (!_autoUpdate)
            {
                downloadConfigItem.SetDownLoadPath();
                UpdateText = LanguageResManager.GetResourceValue("update_waiting");
                downloadConfigItem.CleanDownloadCaches();
                downloadConfigItem.DownLoadCalrivioConfigFiles();
            }
            if (downloadConfigItem.StatueTypeEnum != StatueEnum.Waiting)
            {//下载成功或者失败
                if (downloadConfigItem.StatueTypeEnum == StatueEnum.Succuss)
                {//下载成功
                    ReadConfig();
                }
                else
                {//下载失败
                    // On failure only the update button remains (skip and remind are hidden first
                    // so its margin drops to 0), and UpdateNowCommand will open the update_url
                    // resource.
                    UpdateText = LanguageResManager.GetResourceValue("cantuploadVersion");
                    SkipBtnVisible = Visibility.Collapsed;
                    RemindBtnVisible = Visibility.Collapsed;
                    UpdateBtnVisible = Visibility.Visible;
                    AgentsCustom.CreateInstence();
                    UpdateNowURL = LanguageResManager.GetResourceValue("update_url");
                }
                // The window's animation must be stopped on the UI thread, hence the dispatcher;
                // without an Application object the method just returns.
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (windowObject != null)
                    {
                        windowObject.StopRenderTransform1();
                    }
                }));
            }
            else
            {//进入等待
                // Polls every 300 ms by calling itself again; the call re-enters from the top, so
                // in manual mode the download steps run again on each pass.
                Thread.Sleep(300);
                VerifyDownFilesStatue();
            }
        }
        /// <summary>
        /// 解析更新配置文件
        /// </summary>
        public void ReadConfig()
        {
            // In automatic mode nothing is parsed here, so updateDataItem must already have been
            // set by an earlier VerifyIsSkipVersion call; the returned skip flag is not used.
            if (!_autoUpdate)
            {
                VerifyIsSkipVersion();
            }
            if (updateDataItem != null)
            {
                UpdateText = "";
                _updateVersion = updateDataItem.Version;
                _updateBuild = updateDataItem.Build;
                string versionInfoTemplate = LanguageResManager.GetResourceValue("update_version");
                
                // For example, Version 2.1 with Build 1234 gives VersionText 2.1.1234.
                VersionText = _updateVersion + "." + _updateBuild; 
                VersionTips = String.Format(versionInfoTemplate, _updateVersion, _updateBuild);

                // This text is replaced whole when VerifyButtonUIShow finds no newer build,
                // leaving only the up-to-date message.
                UpdateText += VersionTips + "\n";

                //决定显示的按钮
                if (VerifyButtonUIShow() && updateDataItem.LanguageList.Count > 0)
                {//可以显示
                    // Matching lowercases both sides; if neither the current culture nor en-us is
                    // listed, the URL and release notes stay as they were.
                    LanguageModel languageModelItem = updateDataItem.LanguageList.Find(l => l.Language.ToLower() == _cultureName.ToLower());
                    if (languageModelItem == null)
                    {
                        languageModelItem = updateDataItem.LanguageList.Find(l => l.Language.ToLower() == "en-us");
                    }
                    if (languageModelItem != null)
                    {
                        UpdateNowURL = languageModelItem.Url;
                        StringBuilder contentItem = new StringBuilder();
                        if (languageModelItem.TextList.Count > 0)
                        {
                            // Each release-note line is appended with its own newline after the
                            // version line.
                            foreach (String str in languageModelItem.TextList)
                            {
                                contentItem.Append(str + "\n");
                            }
                        }
                        UpdateText += contentItem.ToString();
                    }

                }
            }

        }
        /// <summary>
        /// 验证是否跳过当前版本
        /// </summary>
        /// <returns></returns>
        public Boolean VerifyIsSkipVersion()
        {
            // true means the offered build should not be offered.
            Boolean isNotUpdate = false;//true需要跳过更新
            DownloadConfig downloadConfigItem = DownloadConfig.getInstence();
            //解析配置文件
            ElsaRo.Model.AnalyzeConfig analyzeConfigItem = ElsaRo.Model.AnalyzeConfig.getInstence();
            // Points the shared parser at the downloaded file and parses it; the resulting
            // UpdateModel becomes updateDataItem for ReadConfig.
            analyzeConfigItem.PlistPath = downloadConfigItem.LocalConfigPath;
            analyzeConfigItem.InitAnalyzeConfig();
            analyzeConfigItem.AnalyzeUpdateContent();
            updateDataItem = analyzeConfigItem.UpdateModel;
            if (updateDataItem != null)
            {
                string skipBuild = GetSkipBuild();
                String supportMinVersionUpdate = updateDataItem.SupportMinVersion;
                string productBuild = LanguageResManager.GetResourceValue("Product_Build");
                // When both numbers convert, the method returns false here whatever the comparison
                // gives, only marking IsAuto when the product build reaches SupportMinVersion;
                // e.g. minimum 1200 and product 1234 set IsAuto and return false. The checks below
                // run only when a conversion throws.
                try
                {
                    if (Convert.ToInt32(supportMinVersionUpdate) <= Convert.ToInt32(productBuild))
                    {
                        isNotUpdate = false;
                        updateDataItem.IsAuto = true;
                    }
                    return isNotUpdate;
                }
                catch
                {
                    isNotUpdate = false;
                }
                // An offered build equal to the stored skipped build is skipped.
                if (updateDataItem.Build == skipBuild)
                {
                    isNotUpdate = true;
                }
                if (!isNotUpdate)
                {//需要验证当前版本是否比最新版本大
                    // Otherwise the build is skipped when it isn't newer than the running one:
                    // offered 1234 with running 1234 gives true, while a non-numeric build gives
                    // false.
                    try
                    {
                        if (Convert.ToInt32(updateDataItem.Build) <= Convert.ToInt32(productBuild))
                        {
                            isNotUpdate = true;
                        }
                    }
                    catch
                    {
                        isNotUpdate = false;
                    }
                }
            }
            return isNotUpdate;

        }
        /// <summary>
        /// 立即下载
        /// </summary>
        void UpdateNowMethod()
        {
            // Does nothing until a URL has been set, either from the matching language entry or
            // from the failure fallback.
            if (!String.IsNullOrEmpty(UpdateNowURL))
            {
                CommonTool.OpenWebPage(UpdateNowURL);
            }
        }
        /// <summary>
        /// 跳过当前版本
        /// </summary>
        void SkipVersionMethod()
        {
            // _updateBuild stays empty until ReadConfig has handled update data, so the command
            // has no effect before then; once stored, later manual checks hide skip and remind for
            // that build.
            if (!String.IsNullOrEmpty(_updateBuild))
            {
                SetSkipBuild(this._updateBuild);
                this.CloseUpdateWindow();
            }
        }
        /// <summary>
        /// 稍后提醒
        /// </summary>
        void RemindUpdateMethod()
        {
            // Closes without saving anything; for a forced update the close also ends the
            // application.
            this.CloseUpdateWindow();
        }
        #region "检测是否需要更新"
        /// <summary>
        /// 验证是否显示更新按钮
        /// </summary>
        /// <returns></returns>
        Boolean VerifyButtonUIShow()
        {
            // Returns false only in the up-to-date case, which tells ReadConfig not to add release
            // notes.
            Boolean isOK = true;
            ToolsBag.RegisterInfo.SoftwareInfo.getInstence();
            int updateInt = 0;
            int supportVerUpdate = 0;
            string productBuild = LanguageResManager.GetResourceValue("Product_Build");
            // Both builds are compared as integers, with an empty value counting as 0.
            int currInt = String.IsNullOrEmpty(productBuild) ? 0 : Convert.ToInt32(productBuild);
            if (!String.IsNullOrEmpty(updateDataItem.Build))
            {
                updateInt = Convert.ToInt32(updateDataItem.Build);
            }
            if (!String.IsNullOrEmpty(updateDataItem.SupportMinVersion))
            {
                try
                {
                    supportVerUpdate = Convert.ToInt32(updateDataItem.SupportMinVersion);
                }
                catch
                {
                    // An unparsable SupportMinVersion falls back to the fixed value 20160701; an
                    // empty one leaves the minimum at 0, so no update is forced.
                    supportVerUpdate = 20160701;
                }
            }
            // Three cases, e.g. with minimum 1200 and offered 1300: running 1100 forces the update
            // with only the update button, running 1250 offers update plus optional skip and
            // remind, and running 1300 or more reports up to date.
            if (currInt < supportVerUpdate)
            {//当前版本小于支持最低版本
                SkipBtnVisible = Visibility.Collapsed;
                RemindBtnVisible = Visibility.Collapsed;
                UpdateBtnVisible = Visibility.Visible;
                IsNeedUpdate = true;
            }
            else if (currInt < updateInt)
            {//当前版本小于最新版本
                //跳过按钮
                Boolean iskipVersionStatue = false;
                // Skip and remind are hidden only in manual mode when the stored skipped build
                // equals the offered one.
                if (_autoUpdate)
                {
                    iskipVersionStatue = true;
                }
                else
                {
                    string skipBuild = GetSkipBuild();
                    if (!String.IsNullOrEmpty(skipBuild))
                    {
                        if (skipBuild == _updateBuild)
                        {
                            iskipVersionStatue = false;
                        }
                        else
                        {
                            iskipVersionStatue = true;
                        }
                    }
                    else {
                        iskipVersionStatue = true;
                    }
                }
                if (iskipVersionStatue)
                {
                    //跳过按钮
                    SkipBtnVisible = Visibility.Visible;
                    RemindBtnVisible = Visibility.Visible;
                }
                else
                {
                    SkipBtnVisible = Visibility.Collapsed;
                    RemindBtnVisible = Visibility.Collapsed;
                }
                UpdateBtnVisible = Visibility.Visible;
                IsNeedUpdate = false;
            }
            else
            {//提示最新版本
                UpdateBtnVisible = Visibility.Collapsed;
                SkipBtnVisible = Visibility.Collapsed;
                RemindBtnVisible = Visibility.Collapsed;
                IsNeedUpdate = false;
                isOK = false;
                UpdateText = LanguageResManager.GetResourceValue("update_alreadyToDate");
            }
            // Saves the outcome of whichever branch ran, together with the current UpdateNowURL.
            SetIsNeedUpdate();
            return isOK;
        }
        /// <summary>
        /// 获取跳过更新的编译号
        /// </summary>
        /// <returns></returns>
        String GetSkipBuild()
        {
            string skipBuild = "";
            try
            {
                // Any failure reading the setting is logged, and the method reports no skipped
                // build.
                skipBuild = ElsaRo.Properties.Settings.Default.SkipBulid;
            }
            catch (Exception localEx)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", localEx.StackTrace, localEx.Message), LogMessager.LogMessageType.Error);
            }
            return skipBuild;
        }
        /// <summary>
        /// 设置跳过当前版本
        /// </summary>
        /// <param name="skipBuild"></param>
        void SetSkipBuild(string skipBuild)
        {
            // Empty builds are ignored, so this never clears a stored skip.
            if (!String.IsNullOrEmpty(skipBuild))
            {
                try
                {
                    ElsaRo.Properties.Settings.Default.SkipBulid = skipBuild;
                    ElsaRo.Properties.Settings.Default.Save();
                }
                catch (Exception localEx)
                {
                    LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", localEx.StackTrace, localEx.Message), LogMessager.LogMessageType.Error);
                }
            }
        }
        /// <summary>
        /// 设置需要更新
        /// </summary>
        private void SetIsNeedUpdate()
        {
            // Writes both settings and saves them in one go; failures are only logged.
            try
            {
                ElsaRo.Properties.Settings.Default.IsNeedUpdate = IsNeedUpdate;
                ElsaRo.Properties.Settings.Default.UpdateNowURL = UpdateNowURL;
                ElsaRo.Properties.Settings.Default.Save();

            }
            catch (Exception localEx)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", localEx.StackTrace, localEx.Message), LogMessager.LogMessageType.Error);
            }
        }
        #endregion
        /// <summary>
        /// 关闭更新窗口
        /// </summary>
        private void CloseUpdateWindow()
        {
            if (Application.Current == null) return;
            // Runs on the UI thread: closes the window and, when the forced-update branch set
            // IsNeedUpdate, shuts the application down.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (windowObject != null)
                {
                    windowObject.Close();
                }
                if (IsNeedUpdate)
                {
                    Application.Current.Shutdown();
                }
            }));
        }
        /// <summary>
        /// 是否需要更新
        /// </summary>
        bool _isNeedUpdate = false;
        /// <summary>
        /// Set by VerifyButtonUIShow and read by CloseUpdateWindow; it raises no change
        /// notification, so bindings to it don't refresh.
        /// </summary>
        public bool IsNeedUpdate
        {
            get
            {
                return _isNeedUpdate;
            }
            set
            {
                _isNeedUpdate = value;
            }
        }
        /// <summary>
        /// Assigned from outside; every use is null-checked, so without it stopping the animation
        /// and closing are skipped.
        /// </summary>
        public UpdateWindow windowObject;
        /// <summary>
        /// 升级按钮的margin
        /// </summary>
        Thickness _updateVersionMargin = new Thickness(120, 0, 0, 0);
        /// <summary>
        /// Left offset of the version line; InitUpdateData adds a bottom gap for registered
        /// products.
        /// </summary>
        public Thickness UpdateVersionMargin
        {
            get
            {
                return _updateVersionMargin;
            }
            set
            {
                _updateVersionMargin = value;
                base.OnPropertyChanged("UpdateVersionMargin");
            }
        }

        ICommand _updateNowCommand;
        /// <summary>
        /// 立即更新
        /// </summary>
        public ICommand UpdateNowCommand
        {
            get
            {
                // Each read builds a new RelayCommand that calls UpdateNowMethod and ignores its
                // parameter.
                return new RelayCommand(param => UpdateNowMethod());
            }
            set
            {
                _updateNowCommand = value;
            }
        }
        ICommand _skipVersionCommand;
        /// <summary>
        /// 跳过当前版本
        /// </summary>
        public ICommand SkipVersionCommand
        {
            get
            {
                // Each read builds a new RelayCommand that calls SkipVersionMethod.
                return new RelayCommand(param => SkipVersionMethod());
            }
            set
            {
                _skipVersionCommand = value;
            }
        }
        ICommand _remindCommand;
        /// <summary>
        /// 稍后提醒
        /// </summary>
        public ICommand RemindCommand
        {
            get
            {
                // Each read builds a new RelayCommand that calls RemindUpdateMethod.
                return new RelayCommand(param => RemindUpdateMethod());
            }
            set
            {
                _remindCommand = value;
            }
        }
    }
}
