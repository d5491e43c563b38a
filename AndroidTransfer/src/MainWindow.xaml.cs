/*
 * Main application window. Its size comes from an INI-backed history. On load it starts a
 * background thread that checks the license and logs machine details, plus a one-shot timer that
 * reports the last installer run, may open the first-run guide and attaches the menu placement
 * callbacks. The ProgramCaches flags IsRegisterThreadEnd and IsGetDataEnd and the local
 * IsCheckGuideEnd must all be true before the expired-offer thread decides whether to slide in its
 * panel. Secondary pages slide over the main content through OpenTransferControlView and
 * CloseTransferControlView, which save and restore view-model border and enable state. Window
 * chrome, key filtering, menus, account popups and a window-message hook for driver-install
 * results are also handled here.
 */
using AndroidTransfer.AnyDroid.Share;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.Utilities.ViewCaches;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidControl.OneStepOperate;
using AndroidTransfer.View.ViewControl.BuyOptimize.First;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.View.WindowView.Setting;
using AndroidTransfer.ViewModel.WindowViewModel;
using CloudModernUI.Windows.Controls;
using CommonModelLibrary.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ToolsHelper.GoogleTracing;
using ToolsHelper.INIFile;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using AndroidTransfer.Utilities.FilePreview;
using AndroidTransfer.Utilities.BrowserTool;
using ToolsHelper.SysLog;
using System.Windows.Shapes;
using System.Management.Instrumentation;
using ToolsHelper.AESManager;
using AndroidTransfer.Utilities.SwitchControlAnimation;
using AndroidTransfer.ViewModel;
using ToolsHelper.Plist;
using ToolsHelper;
using System.Text;
using AndroidTransfer.Utilities.Tools;
using AndroidTransfer.ViewModel.calriVioUMSViewModel;
using AndroidTransfer.Model;
using System.Windows.Markup;

namespace AndroidTransfer
{
    public partial class MainWindow : ModernWindow, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Created in InitWindow and hosted in navControl. Window_Loaded hands it the window's
        /// DataContext, and ClosePopupOperateMenu and OpenMoveToiOSTips open and close its
        /// popupMoveToiOSMenu.
        /// </summary>
        public NavigationButtonControl navBtnControl;
        /// <summary>
        /// Set to true at the end of Window_Loaded. The maximize and restore button handlers record
        /// isMaxBtnClick only after this is true, so size changes made during startup are not
        /// counted as clicks.
        /// </summary>
        public bool IsWindowLoaded = false;
        /// <summary>
        /// True after the maximize button and false after the restore button. It is changed only
        /// once IsWindowLoaded is true.
        /// </summary>
        private bool isMaxBtnClick = false;
        /// <summary>
        /// Kept in a field so that UnRegisterHook removes exactly the delegate instance
        /// RegisterHook added. WndProc also checks it is non-null before handling a message.
        /// </summary>
        private HwndSourceHook _hwndSourcehook;
        /// <summary>
        /// Sequential layout matches the Win32 COPYDATASTRUCT, so Marshal.PtrToStructure can read a
        /// WM_COPYDATA lParam into it. lpData is marshalled as an ANSI null-terminated string and
        /// arrives in WndProc as a managed string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Standard Win32 message number for WM_COPYDATA, sent by another process to pass a block
        /// of data. WndProc reacts to this message only.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;
        public HwndSource _HwndkaifaSource;
        private const int WM_SYSCOMMAND = 0x0112;
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Created lazily by PlayBuyButtonAnimation and ticks every 4 seconds while BuyBtn is
        /// visible. BuyBtn_IsVisibleChanged stops it and sets it back to null, so the next time the
        /// button becomes visible a new timer is built.
        /// </summary>
        DispatcherTimer _buytimer;
        DispatcherTimer _disposetimer;
        /// <summary>
        /// Set by CheckIsNeedShowGuide. When true, the expired-offer thread skips its panel, so the
        /// guide and the offer are not shown in the same session start.
        /// </summary>
        private bool showGuideResult;
        /// <summary>
        /// Set in the finally block of CheckUpdateResult, so the expired-offer thread stops waiting
        /// even if the setup or guide check throws.
        /// </summary>
        private bool IsCheckGuideEnd = false;
        Storyboard _moveStoryboard;
        /// <summary>
        /// The defaults are written to the INI as first-run values, used when no larger stored size
        /// exists, and also set as MinWidth and MinHeight in SetWindowSize.
        /// </summary>
        double defaultWidth = 1060;
        double defaultHeight = 635;
        /// <summary>
        /// Subtracted from the download button's X position in CreatDownLoadAnimation. For example,
        /// a button at window X 900 gives an end point at X 752.
        /// </summary>
        public double leftPanelWidth = 148;
        /// <summary>
        /// ResizeEvent is raised by BottomRightResize_MouseLeftButtonDown with the direction parsed
        /// from the pressed element's name.
        /// </summary>
        public delegate void ResizeHanlder(ResizeDirection resizeDirection);
        public event ResizeHanlder ResizeEvent;
        /// <summary>
        /// Maps each of the eight ResizeDirection values to its two-headed arrow cursor. Lookups
        /// use the element name with "Resize" removed, so "TopLeftResize" gives TopLeft and then
        /// SizeNWSE.
        /// </summary>
        IDictionary<ResizeDirection, Cursor> cursors = new Dictionary<ResizeDirection, Cursor>()
        {
            {ResizeDirection.Top,Cursors.SizeNS },
            {ResizeDirection.Bottom,Cursors.SizeNS },
            {ResizeDirection.Left,Cursors.SizeWE },
            {ResizeDirection.Right,Cursors.SizeWE },
            {ResizeDirection.TopLeft,Cursors.SizeNWSE },
            {ResizeDirection.BottomRight,Cursors.SizeNWSE },
            {ResizeDirection.TopRight,Cursors.SizeNESW },
            {ResizeDirection.BottomLeft,Cursors.SizeNESW },
        };
        Storyboard _movetoHideStoryboard;
        Storyboard _ellipseScaleStory;
        /// <summary>
        /// Holds the view model's TopBorderThickness while a slide page is open.
        /// OpenTransferControlView saves it before setting a bottom-only line, and
        /// CloseTransferControlView writes it back and resets this field to zero.
        /// </summary>
        Thickness _topBottomLine = new Thickness(0);

        public MainWindow()
        {
            // Must run first, because InitWindow and SetWindowSize use named XAML elements such as
            // navControl and MainPanel.
            InitializeComponent();
            InitWindow();
            DisposeMethod();
            // The update-check entry stays visible only when ProgramCaches reports the store
            // build; otherwise it is collapsed.
            if (!ProgramCaches.isWindowsStore)
            {
                this.CheckUpdate.Visibility = Visibility.Collapsed;
            }
        }

        public void InitWindow()
        {
            this.navBtnControl = new NavigationButtonControl();
            this.navControl.Content = this.navBtnControl;
            // Writes the default INI window config before SetWindowSize reads it, so a first run
            // has the default sizes to fall back on.
            INIFileTool.getInstence().CreateWindowDefaultINIConfig(defaultWidth, defaultHeight);
            FullScreenManager.RepairWpfWindowFullScreenBehavior(this);
            SearchControl searchControl = new SearchControl();
            SetWindowSize();
        }
        private void DisposeMethod()
        {
        }
        private void _disposetimer_Tick(object sender, EventArgs e)
        {
            // Frees working memory through AndroidTransDispose each time the dispose timer ticks.
            AndroidTransDispose.ClearMemory();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The navigation control is created in code, not in XAML, so it does not inherit the
            // window's DataContext and is given it here.
            if (this.navBtnControl != null)
            {
                this.navBtnControl.DataContext = this.DataContext;
            }

            // Registers the window in ProgramCaches before the license thread starts, so code that
            // looks up MainWindowObject finds it from then on.
            ProgramCaches.getInstence().MainWindowObject = this;
            CheckIsRegister();
            // One-shot timer: OnAnimationTick stops it on its first tick, so the deferred startup
            // work runs about one second after load.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += new EventHandler(OnAnimationTick);
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Start();
            IsWindowLoaded = true;
            // Starts the expired-offer thread. It only waits at first, so it may be started before
            // the flags it polls are set.
            ShowExpiredDiscountControl();
            // Clears leftover temporary folders from an earlier run at startup; CloseWindow and
            // the Closing handler clear them again on exit.
            DelDirectory();
            P_Popup_UMS.CustomPopupPlacementCallback += new CustomPopupPlacementCallback(PlacementCallback_UMS);
            P_Popup_UMS_Tips.CustomPopupPlacementCallback += new CustomPopupPlacementCallback(PlacementCallback_UMS_Tips);
        }
        /// <summary>
        /// Returns one placement that puts the account popup just below its target. For a culture
        /// domain containing "ar" the X offset is minus the target width minus 10; otherwise it is
        /// minus the popup width plus 10. For example, a 300-wide popup gets X -290, so its right
        /// edge sits 10 past the target's left edge.
        /// </summary>
        private CustomPopupPlacement[] PlacementCallback_UMS(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[1];            
            CustomPopupPlacement placement;
            if (LanguageResManager.GetCultureDomainName().Contains("ar"))
            {
                placement = new CustomPopupPlacement(new Point(-targetSize.Width - 10, targetSize.Height), PopupPrimaryAxis.None);
            }
            else
            {
                placement = new CustomPopupPlacement(new Point(-popupSize.Width + 10, targetSize.Height), PopupPrimaryAxis.None);
            }
            ttplaces[0] = placement;
            return ttplaces;
        }
        /// <summary>
        /// Places the tips popup below its target, roughly centred and shifted 10 to the left. For
        /// example, with popup width 200 and target width 40, the non-"ar" X is -(200-40)/2-10 =
        /// -90 and the "ar" X is -(200+40)/2-10 = -130.
        /// </summary>
        private CustomPopupPlacement[] PlacementCallback_UMS_Tips(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[1];
            CustomPopupPlacement placement;
            if (LanguageResManager.GetCultureDomainName().Contains("ar"))
            {
                placement = new CustomPopupPlacement(new Point(-(popupSize.Width + targetSize.Width) / 2 - 10, targetSize.Height), PopupPrimaryAxis.None);
            }
            else
            {
                placement = new CustomPopupPlacement(new Point(-(popupSize.Width - targetSize.Width) / 2 - 10, targetSize.Height), PopupPrimaryAxis.None);
            }
            ttplaces[0] = placement;
            return ttplaces;
        }
        /// <summary>
        /// A background thread decides whether to slide in the expired-offer panel. It shows the
        /// panel only when the guide was not shown, a last-show time exists and falls on an earlier
        /// calendar day, the software is unregistered, and FreeDays is zero or less. It always
        /// records the current time afterwards, so a first run with no stored time only saves the
        /// time, and the panel appears at most once per day.
        /// </summary>
        private void ShowExpiredDiscountControl()
        {
            Thread t = new Thread(delegate ()
            {
                // Both times are read before the wait, so the saved time is the moment the thread
                // started, not the moment the flags became true.
                DateTime? lastTime = AndroidTransfer.Properties.Settings.Default.ExpiredLastShowTime;

                DateTime currentTime = DateTime.Now;

                // Polls every 50 ms with no timeout. The loop ends only when the register thread,
                // the data load and the guide check have all reported completion.
                while (!ProgramCaches.getInstence().IsRegisterThreadEnd || !ProgramCaches.getInstence().IsGetDataEnd || !IsCheckGuideEnd)
                {
                    Thread.Sleep(50);
                }

                if (!showGuideResult)
                {
                    if (lastTime != null)
                    {
                        // Compares dates only. For example, a panel last shown late in the evening
                        // is shown again shortly after midnight because the dates differ.
                        if (lastTime?.Date < currentTime.Date)
                        {
                            if (!SoftwareInfo.IsRegister && ProgramValidTools.getInstance().FreeDays <= 0)
                            {
                                if (Application.Current != null)
                                {
                                    // The panel is a WPF control, so it is created and opened on
                                    // the UI thread through the window's dispatcher.
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        AndroidTransferExportControl content = new View.CustomControl.AndroidTransferExportControl();
                                        OpenTransferControlView(content);
                                    }));
                                }
                            }
                        }
                    }
                }

                // Saved on every run whether or not the panel appeared, which starts the one-day
                // wait from this start-up.
                AndroidTransfer.Properties.Settings.Default.ExpiredLastShowTime = currentTime;
                AndroidTransfer.Properties.Settings.Default.Save();
            });
            t.Start();
        }
        /// <summary>
        /// Runs once, about a second after load. CheckConnectIsFailed adds the menu placement
        /// callbacks, so running it again would attach them twice. CheckUpdateResult reports the
        /// last install before the update check starts.
        /// </summary>
        private void OnAnimationTick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            ShareHelper.GetInstence().GetShareViewData();
            CheckUpdateResult();
            CheckConnectIsFailed();
        }
        private void CheckUpdateResult()
        {
            try
            {
            // setup.ini in the program folder carries the result of the last installer run. If it
            // is missing, nothing is reported and only the completion flag is set.
            string setupFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.ini");
            if (File.Exists(setupFile))
            {
                string setupContent = "";
                using (StreamReader reader = new StreamReader(setupFile))
                {
                    setupContent = reader.ReadToEnd();
                    // Limits the text sent to analytics and searched below to 1000 characters.
                    if (setupContent.Length > 1000)
                    {
                        setupContent = setupContent.Substring(0, 1000);
                    }
                }
                // Deleted after the reader is disposed, so the result is reported only once and
                // the file is no longer open when it is removed.
                File.Delete(setupFile);
                // Any text that lacks the substring "000" counts as a failed install: it is
                // traced, the user is asked, and a manual download can be started.
                if (!setupContent.Contains("000"))
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Other, "AInstallError", setupContent);
                    bool isFiles = AndroidTransfer.Utilities.ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_App_SetupFailed"), ButtonType.UpdateCancel, false, "", ImageType.Alert);
                    if (isFiles)
                    {
                        HomeMainViewModel hmvm = ProgramCaches.getInstence().MainWindowVM;
                        if (hmvm != null)
                        {
                            // The update view model is created on demand if the main view model
                            // has none yet, so ManualDownload always has an instance to run on.
                            if (hmvm._updateVM == null)
                            {
                                hmvm._updateVM = new UpdateViewModel();
                            }
                            hmvm._updateVM.ManualDownload();
                        }
                    }
                }
                else
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Other, "AInstallFinish", "Success");
                    // Guide-config errors are only logged, so a bad config file does not stop the
                    // success path or the finally block.
                    try
                    {
                        if (CheckIsNeedShowGuide())
                        {
                            this.GuidePageContorl(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Reade guide config failed, message:" + ex.Message);
                    }
                }
            }
            }
            finally
            {
                // Runs on every path, including exceptions, because the expired-offer thread waits
                // for this flag.
                IsCheckGuideEnd = true;
            }
        }
        /// <summary>
        /// Returns true only when ConfigOther.plist under the app-data "Configue" folder is
        /// missing, cannot be read as a dictionary, or lacks the "IsShowGiud" key. If the key is
        /// present, whatever its value, it returns false. The result is also stored in
        /// showGuideResult for the expired-offer thread.
        /// </summary>
        private bool CheckIsNeedShowGuide()
        {
            // Starts at true, so every path except a found key reports that the guide should show.
            showGuideResult = true;
            string resourceFile = "ConfigOther.plist";
            string resourceDic = System.IO.Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "Configue");
            if (!Directory.Exists(resourceDic))
            {
                Directory.CreateDirectory(resourceDic);
            }
            resourceDic = System.IO.Path.Combine(resourceDic, resourceFile);
            bool isCreateNew = true;
            if (File.Exists(resourceDic))
            {
                object value = PListReadWrite.readPlist(resourceDic);
                if (value != null)
                {
                    Dictionary<string, object> dic = value as Dictionary<string, object>;
                    if (dic != null)
                    {
                        isCreateNew = false;
                        if (!dic.ContainsKey("IsShowGiud"))
                        {
                            dic.Add("IsShowGiud", false);
                        }
                        else
                        {
                            showGuideResult = false;
                        }
                    }
                }
            }
            // A missing or unreadable file is replaced by a fresh binary plist holding
            // "IsShowGiud" = false, so the next start finds the key and returns false. A write
            // failure is only logged, and the method still returns true.
            if (isCreateNew)
            {
                try
                {
                    //create new config
                    File.Delete(resourceDic);
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic["IsShowGiud"] = false;
                    PListReadWrite.writeBinary(dic, resourceDic);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Create plist failed, message:" + ex.Message);
                }
            }
            return showGuideResult;
        }
        private void WIFIConnectedOffer()
        {
            // Opens the QR-connect window only while the IsFirstTime setting is true, on the UI
            // thread through the dispatcher.
            if (AndroidTransfer.Properties.Settings.Default.IsFirstTime)
            {
                if (Application.Current != null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                           {
                               NoConnectWindow window = new NoConnectWindow(true) { WindowsTitle = { Text = LanguageResManager.GetResourceValue("ScanQRWindowOfferTitle") } };
                               ToolsHelperView.OpenTipsWindow(window, "wificonnect");
                           }));
                }
            }
        }
        private void CheckAndroidWifiMonitor()
        {
            
        }
        private void CheckIsRegister()
        {
            // A named background thread verifies the license and then sets IsRegisterThreadEnd,
            // one of the flags the expired-offer thread waits on. The flag is set before the buy
            // button is updated and before the activity link is read.
            Thread isRegisterthread = new Thread(new ThreadStart(delegate ()
            {
                StartVerification();
                ProgramCaches.getInstence().IsRegisterThreadEnd = true;
                // Activities are shown only to unregistered users.
                AndroidTransfer.Utilities.ActivityTool.ActivityHelp.getInstence().IsShowActivity = !SoftwareInfo.IsRegister;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The buy button shows only when unregistered. This is decided after
                        // StartVerification, which may already have hidden it.
                        if (SoftwareInfo.IsRegister)
                        {
                            this.BuyBtn.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.BuyBtn.Visibility = Visibility.Visible;
                        }
                    }));
                }
                // The activity URL is read only for unregistered users.
                if (!SoftwareInfo.IsRegister)
                {
                    GetActivityLink();
                }
            }));
            isRegisterthread.Name = "CheckIsRegisterThread";
            isRegisterthread.Start();
        }
        /// <summary>
        /// Logs system and version details, then decides SoftwareInfo.IsRegister from the config
        /// plist. If the file is missing, the software is unregistered. When "Activate" is "0" the
        /// buy button is hidden, and if a "RegisterKey" exists it is checked online when the
        /// internet is reachable or offline through ActivityDetection. Any other "Activate" value
        /// leaves IsRegister unchanged here. Exceptions are logged and also leave it unchanged.
        /// </summary>
        private void StartVerification()
        {
            LogMessager.WriteInfo("=============System info=============");
            // Reports 64 or 32 from the OS bitness, not from the process bitness.
            int version = (Environment.Is64BitOperatingSystem ? 64 : 32);
            LogMessager.WriteInfo("System Version:" + version);
            LogMessager.WriteInfo("System OSVersion:" + Environment.OSVersion);
            LogMessager.WriteInfo("System UserName:" + Environment.UserName);
            LogMessager.WriteInfo("System TotalPhysicalMemory:" + GetTotalPhysicalMemory());
            DiskDriveInfo();
            LogMessager.WriteInfo("=============Version info=============");
            if (AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("VersionLang") == "ja-JP")
            {
                LogMessager.WriteInfo("Is Japanese version:true");
            }
            else
            {
                LogMessager.WriteInfo("Is Japanese version:false");
            }
            SoftwareInfo.getInstence().ProgramBaseInfo.AppName.ToString();
            if (File.Exists(SoftwareInfo.CalrivioConfigPath))
            {
                object value = null;
                Dictionary<string, object> dic;
                try
                {
                    value = PListReadWrite.readPlist(SoftwareInfo.CalrivioConfigPath);
                    if (value != null && value is Dictionary<string, object>)
                    {
                        dic = value as Dictionary<string, object>;
                        // Compares the string form of the value, so a stored "0" and a stored
                        // number 0 both match.
                        if (dic.ContainsKey("Activate") && dic["Activate"].ToString().Equals("0"))
                        {
                            if (Application.Current != null)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.BuyBtn.Visibility = Visibility.Collapsed;
                                }));
                            }
                            if (dic.ContainsKey("RegisterKey"))
                            {
                                string regCode = dic["RegisterKey"].ToString();
                                LogMessager.WriteInfo("Register code found.");
                                BaseAES.DecryptData(regCode);
                                if (RegisterManage.VerifyInternetConnected())
                                {
                                    // Online verification decides IsRegister directly. Its message
                                    // is shown only when the check fails and the message is
                                    // non-empty.
                                    bool flag = RegisterManage.VerifyWebSoftwareRegister();
                                    if (!flag && !string.IsNullOrEmpty(RegisterManage.ResultMessage))
                                    {
                                        LogMessager.WriteInfo("Online verify error:" + RegisterManage.ResultMessage);
                                        ToolsHelperView.OpenConfirmWindow(RegisterManage.ResultMessage, ButtonType.Ok, false, "", ImageType.Alert);
                                    }
                                    SoftwareInfo.IsRegister = flag;
                                }
                                else
                                {
                                    // Without a connection, the stored key is checked locally for
                                    // version and date limits.
                                    if (!ActivityDetection(regCode))
                                    {
                                        SoftwareInfo.IsRegister = false;
                                    }
                                    else
                                    {
                                        SoftwareInfo.IsRegister = true;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Covers plist reading, online and offline checks, so a parse or format error
                    // here only logs and keeps the previous registration state.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                }
            }
            else
            {
                SoftwareInfo.IsRegister = false;
            }
        }
        /// <summary>
        /// Decrypts the stored key and checks it through RegisterManage.CheckRegKey. A null or
        /// empty input, or an empty decrypted result, returns false. A valid key can still fail on
        /// its version limit or its expiry date. SoftwareInfo.RegCodeText keeps the decrypted key,
        /// and isOutDate is set only when the date check fails. The outcome and the duration are
        /// logged.
        /// </summary>
        private static bool ActivityDetection(string regCode)
        {
            if (!string.IsNullOrEmpty(regCode))
            {
                regCode = BaseAES.DecryptData(regCode);
            }
            else
            {
                regCode = "";
            }
            if (string.IsNullOrEmpty(regCode))
            {
                return false;
            }
            bool isValide = true;
            string expireInfo = "";
            SoftwareInfo.RegCodeText = regCode;
            KeyState tempKeyInfo = RegisterManage.CheckRegKey(regCode);
            if (tempKeyInfo.Valid)
            {
                // A Versiolimitation of 0 means the key covers versions up to
                // Version1.Version2.Version3. For example, a key for 3.1.0 with Product_Version
                // 3.2.0 fails because 3.2.0 > 3.1.0, while 3.1.0 itself passes.
                if (tempKeyInfo.Versiolimitation == 0)
                {
                    int version1 = tempKeyInfo.Version1;
                    int version2 = tempKeyInfo.Version2;
                    int version3 = tempKeyInfo.Version3;
                    StringBuilder var = new StringBuilder();
                    var.Append(version1 + "." + version2 + "." + version3);
                    // Version's constructor throws on a string it cannot parse. The exception ends
                    // this method and is logged by StartVerification's catch.
                    Version tempVersion1 = new Version(LanguageResManager.GetResourceValue("Product_Version"));
                    Version tempVersion2 = new Version(var.ToString());
                    if (tempVersion1 > tempVersion2)
                    {
                        isValide = false;
                    }
                }
                // A Timelimitation of 0 means the key has an expiry date. Any other value is
                // logged as "Life-Time" with no date check.
                if (tempKeyInfo.Timelimitation == 0)
                {
                    int year = tempKeyInfo.Year;
                    int month = tempKeyInfo.Month;
                    int day = tempKeyInfo.Day;
                    StringBuilder expirDate = new StringBuilder();
                    // Builds the date from unpadded numbers and parses it with the current
                    // culture. The expiry moment is midnight at the start of that day.
                    expirDate.Append(year + "-" + month + "-" + day + " 00:00:00");
                    // Prefers the Date header of a web response, so changing the local clock does
                    // not extend the key. It falls back to the local clock only when no site
                    // answers.
                    DateTime? time = GetHttpWebDate();
                    if (time == null)
                    {
                        time = DateTime.Now;
                    }
                    DateTime expire_time = DateTime.Parse(expirDate.ToString());
                    TimeSpan expir = new TimeSpan(expire_time.Ticks);
                    TimeSpan now = new TimeSpan(time.Value.Ticks);
                    // Comparing tick counts is the same as comparing the two DateTimes. Because
                    // the expiry is midnight, the key already fails one second into its expiry day
                    // and is valid only up to the day before.
                    if (expir < now)
                    {
                        SoftwareInfo.isOutDate = true;
                        isValide = false;
                    }
                    expireInfo = expirDate.ToString();

                }
                else
                {
                    expireInfo = "Life-Time";
                }
            }
            else
            {
                isValide = false;
            }
            LogMessager.WriteInfo("=============Register info=============");
            LogMessager.WriteInfo("Registed:" + isValide);
            LogMessager.WriteInfo("Duration:" + expireInfo);
            return isValide;
        }

        /// <summary>
        /// Reads TotalPhysicalMemory through WMI's Win32_ComputerSystem. If several instances came
        /// back, the last one would win. The byte count is formatted with two decimals, and any
        /// failure returns "unknow" so logging never throws.
        /// </summary>
        private static string GetTotalPhysicalMemory()
        {
            try
            {
                long capacity = 0;
                ManagementClass cimobject2 = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc2 = cimobject2.GetInstances();
                foreach (ManagementObject mo2 in moc2)
                {
                    capacity = Convert.ToInt64(mo2["TotalPhysicalMemory"]);
                }
                return ToolsHelperView.GetFileSizeString(capacity, 2, true) + "";
            }
            catch
            {
                return "unknow";
            }
        }
        /// <summary>
        /// Logs serial number, model and size for each physical disk through WMI. The free size
        /// logged is the total over all logical disks, recomputed for every physical disk, so each
        /// disk entry shows the same number. Any failure ends the loop and writes only a console
        /// line.
        /// </summary>
        public static void DiskDriveInfo()
        {
            try
            {
                ManagementClass disks = new ManagementClass("Win32_DiskDrive");
                foreach (ManagementObject disk in disks.GetInstances())//遍历物理磁盘
                {
                    LogMessager.WriteInfo("Disk SN：" + disk.Properties["SerialNumber"].Value);
                    LogMessager.WriteInfo("Disk Model：" + disk.Properties["Model"].Value);
                    LogMessager.WriteInfo("Disk TotalSize：" + ToolsHelperView.GetFileSizeString(Convert.ToInt64(disk.Properties["Size"].Value), 2, true));
                    LogMessager.WriteInfo("Disk FreeSize：" + ToolsHelperView.GetFileSizeString(GetDiskFreeSize(), 2, true));
                }
            }
            catch
            {
                Console.WriteLine("Erroe");
            }
        }
        /// <summary>
        /// Adds up FreeSpace over all logical disks whose Size is above zero. Convert.ToInt64 turns
        /// a null Size into 0, so drives reporting no size are skipped. An exception on one disk is
        /// ignored and the sum continues with the next.
        /// </summary>
        private static long GetDiskFreeSize()
        {
            ManagementClass cimobject = new ManagementClass("Win32_LogicalDisk");
            ManagementObjectCollection disks = cimobject.GetInstances();
            long freesize = 0;
            foreach (ManagementObject disk in disks)//遍历逻辑磁盘
            {
                Dictionary<string, string> dicDrivesInfo = new Dictionary<string, string>();
                try
                {
                    string name = disk["Name"].ToString();
                    string Caption = disk["Description"].ToString();
                    if (Convert.ToInt64(disk["Size"]) > 0)
                    {
                        long maxspace = Convert.ToInt64(disk["Size"]);
                        long availspace = Convert.ToInt64(disk["FreeSpace"]);
                        freesize += availspace;
                        long usedspace = maxspace - availspace;
                        string sMaxSpace = ToolsHelperView.GetFileSizeString(maxspace, 2, true);
                        string sUsedSpace = ToolsHelperView.GetFileSizeString(usedspace, 2, true);
                        string sAvailSpace = ToolsHelperView.GetFileSizeString(availspace, 2, true);

                    }

                }
                catch (Exception)
                {
                }
            }
            return freesize;
        }
        /// <summary>
        /// Tries four fixed web sites in order and returns the first response's Date header
        /// converted by Convert.ToDateTime. GetResponse throws on network errors and error status
        /// codes, which resets the result to null and moves to the next site. If none answer it
        /// returns null, and callers fall back to the local clock.
        /// </summary>
        public static DateTime? GetHttpWebDate()
        {
            DateTime? dateTime = null;
            string[] urls = new string[] { "http://www.apple.com", "http://www.microsoft.com/", "http://www.bing.com", "http://www.google.com" };

            if (urls != null && urls.Count() > 0)
            {
                for (int i = 0; i < urls.Count(); i++)
                {
                    try
                    {
                        using (HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(new Uri(urls[i]))).GetResponse())
                        {
                            WebHeaderCollection whc = response.Headers;
                            if (whc != null && whc.Count > 0)
                            {
                                string info = whc.Get("Date");
                                if (!string.IsNullOrEmpty(info))
                                {
                                    dateTime = Convert.ToDateTime(info);
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        dateTime = null;
                    }
                }
            }
            return dateTime;
        }
        /// <summary>
        /// Copies "ActivityURL" from the config plist into ProgramCaches.MoverActivityURL. A
        /// missing file, a non-dictionary or a read error leaves the URL unset.
        /// </summary>
        private void GetActivityLink()
        {
            if (File.Exists(SoftwareInfo.CalrivioConfigPath))
            {
                object value = null;
                Dictionary<string, object> dic;
                try
                {
                    value = PListReadWrite.readPlist(SoftwareInfo.CalrivioConfigPath);
                    if (value != null && value is Dictionary<string, object>)
                    {
                        dic = value as Dictionary<string, object>;
                        if (dic.ContainsKey("ActivityURL"))
                        {
                            ProgramCaches.getInstence().MoverActivityURL = dic["ActivityURL"].ToString();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Deferred startup work after load. It starts the view model's watcher and auto-update,
        /// installs a driver when ProgramCaches asks for one, and on success starts device
        /// monitoring with this window's handle, which exists by now. It then offers to send logs
        /// when the local database is flagged as damaged, and attaches the menu and device-list
        /// placement callbacks.
        /// </summary>
        private void CheckConnectIsFailed()
        {
            ProgramCaches catchesObj = ProgramCaches.getInstence();
            HomeMainViewModel mainwindowvm = this.DataContext as HomeMainViewModel;
            if (mainwindowvm != null)
            {
                mainwindowvm.RegWatcherProcess();
                mainwindowvm.AutoUpdateInfo();
            }
            if (catchesObj.Install64Driver)
            {
                string source = LanguageResManager.GetResourceValue(@"apple64_driver");
                // Device monitoring starts only when DoInstallDrive reports success; otherwise no
                // monitoring is started here.
                if (new InstallDriveTool().DoInstallDrive(source, ""))
                {
                    IntPtr handle = new WindowInteropHelper(this).Handle;
                    mainwindowvm.MonitoredDevice(handle);
                }
            }
            if (catchesObj.IsCDBDamaged)
            {
                if (ToolsHelperView.OpenConfirmWindow(catchesObj.DamagedTips, ButtonType.OkCancel, false, "", ImageType.Alert))
                {
                    ToolsHelperView.OpenSendLogWindow(false);
                }
            }

            // Attached here rather than at load, and only once, because OnAnimationTick runs a
            // single time.
            this.MenuItems.CustomPopupPlacementCallback += new CustomPopupPlacementCallback(MenuItemCallBack);
            this.popupMenu.CustomPopupPlacementCallback += new CustomPopupPlacementCallback(DevicePopupListCallBack);
        }
        #region title menu right
        /// <summary>
        /// Close button: if there is no HomeMainViewModel, nothing happens. While a transfer is
        /// running and not complete, the user confirms with a message chosen by transfer type
        /// (merge, clone or generic). Otherwise the app closes at once.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            HomeMainViewModel hmvm = this.DataContext as HomeMainViewModel;
            if (hmvm != null)
            {
                if (!hmvm.IsTransferComplete && hmvm.IsTransfering)
                {
                    string tips = LanguageResManager.GetResourceValue("Close_window");
                    if (hmvm.TransferType == CommandType.Merge)
                    {
                        tips = LanguageResManager.GetResourceValue("Main_Window_Closing_Merge_Tips");
                    }
                    else if (hmvm.TransferType == CommandType.Clone)
                    {
                        tips = LanguageResManager.GetResourceValue("Main_Window_Closing_Clone_Tips");
                    }
                    if (AndroidTransfer.Utilities.ToolsHelperView.OpenConfirmWindow(tips, ButtonType.YesNO, false, "", ImageType.Alert))
                    {
                        CloseWindow("clone or merge");
                    }
                }
                else
                {
                    CloseWindow("none");
                }
            }
        }

        /// <summary>
        /// Clears temp folders and preview files before Application.Shutdown, then logs which path
        /// led to the exit using the given label.
        /// </summary>
        private void CloseWindow(string str)
        {
            DelDirectory();
            PreviewHelper.GetInstance().ClearTempPath();
            LogMessager.WriteInfo("Exit Application from " + str + ".\r\n");
            if (Application.Current != null)
            {
                Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// Restores the window size from the INI history. If IsFullSize is 1 the default size is
        /// used, and the maximized state is not restored here. Otherwise each stored dimension is
        /// used only if it is larger than the default: a stored width of 900 gives 1060, and 1200
        /// gives 1200 with MainPanel 1200 minus its left and right margins.
        /// </summary>
        private void SetWindowSize()
        {
            INIFileTool inNI = INIFileTool.getInstence();
            inNI.GetWindowSizeInfo();
            double tempHeight = Math.Round(System.Windows.SystemParameters.PrimaryScreenHeight, 2);
            if (inNI.IsFullSize == 1)
            {
                this.Width = defaultWidth;
                this.Height = defaultHeight;
            }
            else
            {
                if (inNI.WindowWidth > 0 && inNI.WindowWidth > defaultWidth)
                {
                    this.Width = inNI.WindowWidth;
                    this.MainPanel.Width = inNI.WindowWidth - MainPanel.Margin.Left - MainPanel.Margin.Right;
                }
                else
                {
                    this.Width = defaultWidth;
                    this.MainPanel.Width = defaultWidth - MainPanel.Margin.Left - MainPanel.Margin.Right;
                }
                if (inNI.WindowHeight > 0 && inNI.WindowHeight > defaultHeight)
                {
                    this.Height = inNI.WindowHeight;
                    this.MainPanel.Height = inNI.WindowHeight - MainPanel.Margin.Top - MainPanel.Margin.Bottom;
                }
                else
                {
                    this.Height = defaultHeight;
                    this.MainPanel.Height = defaultHeight - MainPanel.Margin.Top - MainPanel.Margin.Bottom;
                }

            }
            // The defaults are also the minimum size, so the user cannot shrink the window below
            // the layout it was designed for.
            this.MinWidth = defaultWidth;
            this.MinHeight = defaultHeight;


        }
        private void downLoadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is HomeMainViewModel)
            {
                HomeMainViewModel hmvm = this.DataContext as HomeMainViewModel;
                if (hmvm != null)
                {
                    // Opening the download page clears its notification dot first.
                    hmvm.IsShowDwonloadDot = false;
                    hmvm.SwitchDownLoadDataPage();
                }
            }
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimize changes no stored size or fullscreen flag.
            this.WindowState = WindowState.Minimized;
        }

        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            SetWindowMaximized();
            if (IsWindowLoaded)
            {
                isMaxBtnClick = true;
            }
        }

        private void NormalBtn_Click(object sender, RoutedEventArgs e)
        {
            SetWindowNormal();
            if (IsWindowLoaded)
            {
                isMaxBtnClick = false;
            }
        }
        /// <summary>
        /// Returns to normal state and shows the resize grip and maximize button. It records the
        /// current actual size and IsFullSize 0 in the INI, which SetWindowSize reads on the next
        /// start.
        /// </summary>
        private void SetWindowNormal()
        {
            this.WindowState = WindowState.Normal;
            this.BottomRightResize.Visibility = Visibility.Visible;
            this.MaxBtn.Visibility = Visibility.Visible;
            this.NormalBtn.Visibility = Visibility.Collapsed;
            INIFileTool inNI = INIFileTool.getInstence();
            inNI.WriteWindowHistorySize("HistoryWidth", this.ActualWidth);
            inNI.WriteWindowHistorySize("HistoryHeight", this.ActualHeight);
            inNI.WriteWindowHistorySize("IsFullSize", 0);
        }

        /// <summary>
        /// Records the current size and IsFullSize 1 before maximizing, so the stored history keeps
        /// the last normal-size values. The FullScreenManager register and unregister calls wrap
        /// the state change to Maximized.
        /// </summary>
        private void SetWindowMaximized()
        {
            FullScreenManager.RegWinMaximizedProc(this);
            INIFileTool inNI = INIFileTool.getInstence();
            inNI.WriteWindowHistorySize("HistoryWidth", this.ActualWidth);
            inNI.WriteWindowHistorySize("HistoryHeight", this.ActualHeight);
            inNI.WriteWindowHistorySize("IsFullSize", 1);
            this.BottomRightResize.Visibility = Visibility.Collapsed;
            this.MaxBtn.Visibility = Visibility.Collapsed;
            this.NormalBtn.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Maximized;
            FullScreenManager.UnRegMaximizedProc(this);
        }
        #endregion
        /// <summary>
        /// Closes popups on any left press. A double click on the border named "HeadPanel" toggles
        /// maximized and normal. A single press drags the window unless the handler's element is a
        /// resize grip or the click started on a Grid or ScrollViewer.
        /// </summary>
        private void MainPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProgramCaches.getInstence().ClosePopups();
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (e.ClickCount == 2)
                {
                    if (e.OriginalSource is Border && (e.OriginalSource as Border).Name == "HeadPanel")
                    {
                        if (WindowState == WindowState.Maximized)
                        {
                            SetWindowNormal();
                        }
                        else if (WindowState == WindowState.Normal)
                        {
                            SetWindowMaximized();
                        }
                        e.Handled = true;
                    }
                }
                else
                {
                    try
                    {
                        FrameworkElement fe = sender as FrameworkElement;
                        if (fe != null && !fe.Name.Contains("Resize"))
                        {
                            object source = e.OriginalSource;
                            if (!(source is Grid) && !(source is ScrollViewer))
                            {
                                // DragMove throws if the left button is no longer down by the time
                                // it runs. The catch logs that, so a quick click cannot crash the
                                // window.
                                this.DragMove();
                                ProgramCaches.getInstence().ClosePopups();
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Drag Move Windows Exception:"+ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the main thread, so callers on worker threads may use it. It closes the device
        /// popup, the move-to-iOS popup and the main menu if open, then raises the drag or
        /// deactivate notification.
        /// </summary>
        public void ClosePopupOperateMenu()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {

                if (this.popupMenu != null)
                {
                    if (this.popupMenu.IsOpen)
                    {
                        this.popupMenu.IsOpen = false;
                    }
                }
                if (this.navBtnControl.popupMoveToiOSMenu != null)
                {
                    if (this.navBtnControl.popupMoveToiOSMenu.IsOpen)
                    {
                        this.navBtnControl.popupMoveToiOSMenu.IsOpen = false;
                    }
                }
                if (this.MenuItems != null)
                {
                    if (this.MenuItems.IsOpen)
                    {
                        this.MenuItems.IsOpen = false;
                    }
                }
                RadioNotification.getInstence().OnWindowDragOrDeactivatedEvent();
            });
        }
        #region Resize
        /// <summary>
        /// Shows a resize cursor only over elements whose name contains "Resize", and an arrow
        /// elsewhere. A name that does not parse to a ResizeDirection after removing "Resize"
        /// throws and falls back to the arrow.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe != null && !fe.Name.Contains("Resize"))
            {
                this.Cursor = Cursors.Arrow;
            }
            else if (fe != null && fe.Name.Contains("Resize"))
            {
                try
                {
                    ResizeDirection direction = (ResizeDirection)Enum.Parse(typeof(ResizeDirection), fe.Name.Replace("Resize", ""));
                    this.Cursor = cursors[direction];
                }
                catch (Exception)
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
        }
        /// <summary>
        /// Keeps MainPanel equal to the window size minus its margins, and sizes the content,
        /// viewer, slide border and slide control to match. For example, a 1200-wide window with 10
        /// margins on each side gives a 1180-wide panel.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            MainPanel.Width = width - MainPanel.Margin.Left - MainPanel.Margin.Right;
            MainPanel.Height = height - MainPanel.Margin.Top - MainPanel.Margin.Bottom;
            this.ContentViewControl.Width = this.MainPanel.Width;
            this.ContentViewControl.Height = height;
            this.ContentViewer.Height = ContentViewControl.Height;
            this.ContentViewer.Width = ContentViewControl.Width;
            this.SlideBorder.Width = ContentViewControl.Width;
            this.SlideBorder.Height = ContentViewControl.Height;
            this.CommonSlideControl.Width = ContentViewer.Width;
            this.CommonSlideControl.Height = ContentViewer.Height;
        }
        /// <summary>
        /// Sets the cursor for the grip's direction and, while the left button is down, raises
        /// ResizeEvent with that direction. It then writes the window's actual size to the INI.
        /// </summary>
        private void BottomRightResize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null && fe.Name.Contains("Resize"))
            {
                ResizeDirection direction = (ResizeDirection)Enum.Parse(typeof(ResizeDirection), fe.Name.Replace("Resize", ""));
                this.Cursor = cursors[direction];
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (ResizeEvent != null)
                    {
                        ResizeEvent(direction);
                    }
                    OnRecordWindowResize();
                }
            }
        }
        /// <summary>
        /// Rounds to two decimals before saving; for example, 1060.3333 is stored as 1060.33.
        /// </summary>
        private void OnRecordWindowResize()
        {
            INIFileTool iniTool = INIFileTool.getInstence();
            double x = Math.Round(this.ActualWidth, 2);
            double y = Math.Round(this.ActualHeight, 2);
            iniTool.WriteWindowResizeToConfig(x, y);
        }
        #endregion

        /// <summary>
        /// Opens the main menu at least 230 wide with custom placement, and closes the device popup
        /// so both are never open together.
        /// </summary>
        private void MenuBtn_Click(object sender, RoutedEventArgs e)
        {
            this.MenuItems.PlacementTarget = this.MenuBtn;
            this.MenuItems.Placement = PlacementMode.Custom;
            this.MenuItems.MinWidth = 230;
            this.MenuItems.IsOpen = true;
            if(this.popupMenu.IsOpen)
            {
                this.popupMenu.IsOpen = false;
            }
        }
        /// <summary>
        /// Right-aligns the menu with the menu button plus 10 and places it just below. For
        /// example, a 230-wide popup under a 30-wide button gets X -190, so its right edge is 10
        /// past the button's right edge.
        /// </summary>
        private CustomPopupPlacement[] MenuItemCallBack(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[1];
            CustomPopupPlacement placement = new CustomPopupPlacement(new Point(-popupSize.Width + targetSize.Width + 10, targetSize.Height), PopupPrimaryAxis.None);
            ttplaces[0] = placement;
            return ttplaces;
        }
        /// <summary>
        /// Dispatches on the menu item's Tag string. A missing Tag throws, and a Tag with no
        /// matching case does nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            object tag = (sender as System.Windows.Controls.MenuItem).Tag;
            if (tag == null)
            {
                throw new Exception("Please set menu tag value.");
            }
            string menuType = tag.ToString();
            switch (menuType)
            {
                case "about":
                    OpenAboutWindow();
                    break;
                case "home":
                    OpenWebHomePage();
                    break;
                case "guide":
                    OpenWebGuidePage();
                    break;
                case "language":
                    OpenSetLanguageWindow();
                    break;
                case "skin":
                    OpenChooseSkinWindow();
                    break;
                case "theme":
                    OpenThemeWindow();
                    break;
                case "sendlog":
                    OpenSendLogFileWindow();
                    break;
                case "settrans":
                    OpenSettingTransPage();
                    break;
                case "contactus":
                    OpenWebContactUsPage();
                    break;
                case "checkupdate":
                    OpenCheckForUpdateWindow();
                    break;
                case "faq":
                    OpenFAQPage();
                    break;
                case "forum":
                    ToolsHelperView.OpenWebPage("https://forum.vendor.example/");
                    break;
                case "support":
                    OpenSupportPage();
                    break;
                case "installdrive":
                    OpenInstallAndroidWindow();
                    break;
                case "exit":
                    CloseWindow("none");
                    break;
                case "setting":
                    OpenSettingWindow();
                    break;
            }
        }
        private void OpenSettingWindow()
        {
            // Settings open through the shared tips-window helper with an empty key.
            ToolsHelperView.OpenTipsWindow(new AndroidTransfer.View.WindowView.Setting.SettingWindow(), "");
        }
        private void OpenInstallAndroidWindow()
        {
            // The driver install window is owned by InstallDriverTool's single instance.
            InstallDriverTool.getInstence().OpenInstallDriverWindow();
        }
        /// <summary>
        /// Uses the "SupportUrl_JP" resource when the culture domain contains "jp", and
        /// "SupportUrl" otherwise. An empty result opens nothing.
        /// </summary>
        private void OpenSupportPage()
        {
            string supportPage = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("SupportUrl");
            if (LanguageResManager.GetCultureDomainName().Contains("jp"))
            {
                supportPage = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("SupportUrl_JP");
            }
            if (!string.IsNullOrEmpty(supportPage))
            {
                ToolsHelperView.OpenWebPage(supportPage);
            }
        }
        /// <summary>
        /// Chooses the Japanese or default FAQ resource by culture domain. An empty URL opens
        /// nothing.
        /// </summary>
        private void OpenFAQPage()
        {
            string FAQUrl = string.Empty;
            if (LanguageResManager.GetCultureDomainName().Contains("jp"))
            {
                FAQUrl = LanguageResManager.GetResourceValue("FAQUrl_jp");
            }
            else
            {
                FAQUrl = LanguageResManager.GetResourceValue("FAQUrl");
            }
            if (!string.IsNullOrEmpty(FAQUrl))
            {
                ToolsHelperView.OpenWebPage(FAQUrl);
            }
        }
        private void OpenThemeWindow()
        {
            // Each open builds a fresh ThemeViewModel and shows the window modally, centred on
            // this window.
            ThemeWindow window = new ThemeWindow();
            ThemeViewModel tileVM = new ThemeViewModel();
            window.DataContext = tileVM;
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }
        private void OpenSetLanguageWindow()
        {
            // A new LanguageViewModel is created for every open, so the window always starts from
            // current settings.
            LanguageWindow window = new LanguageWindow();
            LanguageViewModel languageVM = new LanguageViewModel();
            window.DataContext = languageVM;
            ToolsHelperView.OpenTipsWindow(window,"");
        }
        private void OpenChooseSkinWindow()
        {
            if (this.DataContext is HomeMainViewModel)
            {
                HomeMainViewModel HMVM = this.DataContext as HomeMainViewModel;
            }
        }
        /// <summary>
        /// Modal About dialog centred on this window.
        /// </summary>
        private void OpenAboutWindow()
        {
            Window window = new AboutWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }
        /// <summary>
        /// For cultures containing "ar" it opens the Arabic home resource as is. Otherwise it
        /// formats the home resource with the culture domain name as argument 0. If that resource
        /// is empty, it uses a fixed fallback address instead.
        /// </summary>
        private void OpenWebHomePage()
        {
            string homepage = "";
            if (LanguageResManager.Culture.Contains("ar"))
            {
                homepage = LanguageResManager.GetResourceValue("anytrans_android_home_ar");
            }
            else
            {
                homepage = LanguageResManager.GetResourceValue("anytrans_android_home");
                string countryCode = LanguageResManager.GetCultureDomainName();
                if (!string.IsNullOrEmpty(homepage))
                {
                    homepage = String.Format(homepage, countryCode);
                }
                else
                {
                    homepage = @"https://ar.vendor.example/anytrans/android-manager.htm";
                }
            }
            AndroidTransfer.Utilities.ToolsHelperView.OpenWebPage(homepage);
        }
        /// <summary>
        /// Starts with the default guide resource and switches to the first language match in the
        /// order de, fr, jp, es, ar, tested with Contains on the culture domain name. An empty
        /// result opens nothing.
        /// </summary>
        private void OpenWebGuidePage()
        {
            string countryCode = LanguageResManager.GetCultureDomainName();
            string guideUrl = LanguageResManager.GetResourceValue("anytrans_guide");
            if (countryCode.Contains("de"))
            {
                guideUrl = LanguageResManager.GetResourceValue("anytrans_guide_de");
            }
            else if (countryCode.Contains("fr"))
            {
                guideUrl = LanguageResManager.GetResourceValue("anytrans_guide_fr");
            }
            else if (countryCode.Contains("jp"))
            {
                guideUrl = LanguageResManager.GetResourceValue("anytrans_guide_jp");
            }
            else if (countryCode.Contains("es"))
            {
                guideUrl = LanguageResManager.GetResourceValue("anytrans_guide_es");
            }
            else if (countryCode.Contains("ar"))
            {
                guideUrl = LanguageResManager.GetResourceValue("anytrans_guide_ar");
            }
            if (!string.IsNullOrEmpty(guideUrl))
            {
                ToolsHelperView.OpenWebPage(guideUrl);
            }
        }
        /// <summary>
        /// Uses the Arabic contact resource as is for cultures containing "ar". Otherwise the
        /// default resource is formatted with the culture domain name as argument 0.
        /// </summary>
        private void OpenWebContactUsPage()
        {
            string countryCode = LanguageResManager.GetCultureDomainName();
         
            string contactusPage = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactus_url");
            if (LanguageResManager.Culture.Contains("ar"))
            {
                contactusPage = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactus_url_ar");
            }
            else
            {
                contactusPage = String.Format(contactusPage, countryCode);
            }
            AndroidTransfer.Utilities.ToolsHelperView.OpenWebPage(contactusPage);
        }
        private void OpenCheckForUpdateWindow()
        {
            // Manual update checks are handled by the main view model.
            if (this.DataContext is HomeMainViewModel)
            {
                (this.DataContext as HomeMainViewModel).ManualUpdateFile();
            }
        }
        private void OpenSendLogFileWindow()
        {
            ToolsHelperView.OpenSendLogWindow(false);
        }
        /// <summary>
        /// Builds the transfer settings window for the current device type. With no view model or
        /// no connected device, isIosDevice stays true.
        /// </summary>
        private void OpenSettingTransPage()
        {
            HomeMainViewModel hmvm = ProgramCaches.getInstence().MainWindowVM;
            bool isIosDevice = true;
            if (hmvm != null && hmvm.ipod != null)
            {
                isIosDevice = hmvm.ipod.DeviceInfo.IsIosDevice;
            }
            AndroidTransfer.View.WindowView.SettingWindow window = new AndroidTransfer.View.WindowView.SettingWindow();
            SettingWindowViewModel windowVM = new SettingWindowViewModel(isIosDevice);
            window.DataContext = windowVM;
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        /// <summary>
        /// Opens the device list popup only when the Android or iOS tab view model reports a
        /// connected device; otherwise the click does nothing.
        /// </summary>
        private void deviceNameCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is HomeMainViewModel)
            {
                HomeMainViewModel vm = this.DataContext as HomeMainViewModel;
                if (vm != null)
                {
                    if ((vm.MenuTabControlVM != null && vm.MenuTabControlVM.CheckExistDevice()) || (vm.MenuIOSTabControlVM != null && vm.MenuIOSTabControlVM.CheckExistDevice()))
                    {
                        this.popupMenu.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Places the device list above its target, 3 above its top. The X offset is 12 to the
        /// right, or for "ar" cultures the popup's full width plus 12 to the left. For example, a
        /// 180x120 popup gets (12, -123) or (-192, -123).
        /// </summary>
        private CustomPopupPlacement[] DevicePopupListCallBack(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[1];
            CustomPopupPlacement placement;
            if (LanguageResManager.GetCultureDomainName().Contains("ar"))
            {
                placement = new CustomPopupPlacement(new Point(-popupSize.Width - 12, -popupSize.Height - 3), PopupPrimaryAxis.None);
            }
            else
            {
                placement = new CustomPopupPlacement(new Point(12, -popupSize.Height - 3), PopupPrimaryAxis.None);
            }

            ttplaces[0] = placement;
            return ttplaces;
        }

        private void icloudNameCheckBox_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MenuBtn_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the right-button release handled so it goes no further up the element tree.
            e.Handled = true;
        }

        /// <summary>
        /// Slides a page over the main content. It saves the top border, disables page buttons and
        /// the skin menu, and then picks an animation. If a page is already shown and this is not
        /// the buy page, the new page replaces it through AnimationSwitchAction. Otherwise the
        /// given control becomes the content and is sized to ContentViewControl. The buy page uses
        /// the harassment animation, and other pages slide in from the right.
        /// </summary>
        public void OpenTransferControlView(UserControl userControl = null, bool isBuy = false)
        {
            if (this.DataContext is HomeMainViewModel)
            {
                HomeMainViewModel vm = this.DataContext as HomeMainViewModel;
                _topBottomLine = vm.TopBorderThickness;
                vm.TopBorderThickness = new Thickness(0, 0, 0, 1);
                vm.IsPageBtnEnable = false;
                vm.IsSkinMenuEnabled = false;
            }
            if (!isBuy)
            {
                // Both the current content and the new control must be present to switch in place.
                // With a null control, the current page is shown again with the normal slide.
                if (this.CommonSlideControl.Content != null && userControl != null)
                {
                    this.AnimationSwitchAction(userControl);
                    return;
                }
            }
            if (userControl != null)
            {
                this.CommonSlideControl.Content = userControl;
            }
            this.CommonSlideControl.Width = ContentViewControl.ActualWidth;
            this.CommonSlideControl.Height = ContentViewControl.ActualHeight;
            this.SlideBorder.Height = ContentViewControl.ActualHeight;
            if (isBuy)
            {
                SwitchAnimationManager.GetInstance().AnimationHarassmentControl(SlideBorder, true, null);
                return;
            }
            SwitchAnimationManager.GetInstance().AnimationSideslippingToLeft(SlideBorder, ContentViewControl);
        }
        /// <summary>
        /// Paints a VisualBrush of the current page onto P_SliderBorder2 before swapping in the new
        /// control, so the old page stays visible under the slide. The new content is sized to
        /// MainPanel.
        /// </summary>
        private void AnimationSwitchAction(UserControl control)
        {
            DrawingVisual bitmap = new DrawingVisual();
            VisualBrush brush = new VisualBrush(this.CommonSlideControl.Content as FrameworkElement);
            brush.Stretch = Stretch.None;
            using (DrawingContext drawingContext = bitmap.RenderOpen())
            {
                drawingContext.DrawRectangle(brush, null,
                    new Rect(0, 0, CommonSlideControl.ActualWidth, CommonSlideControl.ActualHeight));
                drawingContext.Close();
            }
            this.P_SliderBorder2.Background = brush;
            this.P_SliderBorder2.Height = this.MainPanel.ActualHeight;
            this.CommonSlideControl.Content = control;
            this.CommonSlideControl.Width = MainPanel.ActualWidth;
            this.CommonSlideControl.Height = MainPanel.ActualHeight;
            SwitchAnimationManager.GetInstance().AnimationSideslippingToLeft(SlideBorder, P_SliderBorder2);
        }
        /// <summary>
        /// Restores the saved top border, resets the saved value and clears the title unless a menu
        /// page is closing. These steps run even when no page is open, and the method returns right
        /// after them. The close animation depends on the arguments: harassment when isHass is
        /// true, the close-detail animation once when a transfer just finished, and otherwise a
        /// slide to the right. Each animation's callback empties the slide control and re-enables
        /// the language, page and skin controls.
        /// </summary>
        public void CloseTransferControlView(bool isHass = false, bool isMenuPage = false)
        {
            if (this.DataContext is HomeMainViewModel)
            {
                HomeMainViewModel vm = this.DataContext as HomeMainViewModel;
                vm.TopBorderThickness = new Thickness(_topBottomLine.Left, _topBottomLine.Top, _topBottomLine.Right, _topBottomLine.Bottom);
                _topBottomLine = new Thickness(0);
                if (!isMenuPage)
                {
                    vm.SetTopTitle("");
                }
            }
            if (this.CommonSlideControl.Content == null)
            {
                return;
            }
            if (isHass)
            {
                SwitchAnimationManager.GetInstance().AnimationHarassmentControl(SlideBorder, false, delegate
                {
                    CommonSlideControl.Content = null;
                    if (this.DataContext is HomeMainViewModel)
                    {
                        HomeMainViewModel vm = this.DataContext as HomeMainViewModel;
                        vm.LanguageMenuEnabled = true;
                        vm.IsPageBtnEnable = true;
                        vm.IsSkinMenuEnabled = true;
                    }
                });
                return;
            }
            if (ProgramCaches.isTransferComplete)
            {
                // The transfer-complete flag is cleared before the animation starts, so only the
                // first close after a transfer uses the close-detail animation.
                ProgramCaches.isTransferComplete = false;
                SwitchAnimationManager.GetInstance().AnimationCloseDetailPage(ContentViewControl, SlideBorder, delegate
                {
                    CommonSlideControl.Content = null;
                    if (this.DataContext is HomeMainViewModel)
                    {
                        HomeMainViewModel vm = this.DataContext as HomeMainViewModel;
                        vm.LanguageMenuEnabled = true;
                        vm.IsPageBtnEnable = true;
                        vm.IsSkinMenuEnabled = true;
                    }
                });
            }
            else
            {
                SwitchAnimationManager.GetInstance().AnimationSideslippingToRight(ContentViewControl, SlideBorder, delegate
                {
                    this.SlideBorder.Visibility = Visibility.Collapsed;
                    CommonSlideControl.Content = null;
                    if (this.DataContext is HomeMainViewModel)
                    {
                        HomeMainViewModel vm = this.DataContext as HomeMainViewModel;
                        vm.LanguageMenuEnabled = true;
                        vm.IsPageBtnEnable = true;
                        vm.IsSkinMenuEnabled = true;
                    }
                });
            }
        }

        /// <summary>
        /// Detaches itself from _movetoHideStoryboard first, so a reused storyboard does not run
        /// this twice. It then does the same reset as the slide-right close.
        /// </summary>
        private void OnMoveStoryboard_Completed(object sender, EventArgs e)
        {
            if (_movetoHideStoryboard != null)
            {
                _movetoHideStoryboard.Completed -= new EventHandler(OnMoveStoryboard_Completed);
            }
            this.SlideBorder.Visibility = Visibility.Collapsed;
            CommonSlideControl.Content = null;
            if (this.DataContext is HomeMainViewModel)
            {
                HomeMainViewModel vm = this.DataContext as HomeMainViewModel;
                vm.LanguageMenuEnabled = true;
                vm.IsPageBtnEnable = true;
                vm.IsSkinMenuEnabled = true;
            }
        }
        /// <summary>
        /// Attaches WndProc to this window's HwndSource. PresentationSource.FromVisual returns null
        /// until the window has a handle, so this must run after the window is shown.
        /// </summary>
        public void RegisterHook()
        {
            this._hwndSourcehook = new HwndSourceHook(WndProc);
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(this._hwndSourcehook);
        }
        /// <summary>
        /// On WM_COPYDATA the struct is read at once, because the sender's buffer is valid only
        /// while the message is processed. The hook removes itself, so only the first such message
        /// is acted on. After 500 ms on the UI thread, the text is passed to the MoveToiOS view
        /// model: "install_success" reports true, "OpenFailed" and "install_failed" report false,
        /// and other text is ignored.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                try
                {
                    // The view model is read on the message thread and captured by the worker, so
                    // the later dispatch uses the DataContext as it was when the message arrived.
                    HomeMainViewModel mainwindowvm = this.DataContext as HomeMainViewModel;
                    CopyDataStruct mystr = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                    if (this._hwndSourcehook != null)
                    {
                        string message = mystr.lpData;
                        UnRegisterHook();
                        new Thread(new ThreadStart(delegate()
                      {
                          Thread.Sleep(500);
                          if (Application.Current != null)
                          {
                              Application.Current.Dispatcher.Invoke(new Action(() =>
                              {
                                  if (mainwindowvm != null && mainwindowvm.BaseControl != null)
                                  {
                                      AndroidTransfer.ViewModel.AndroidViewModel.MoveToiOSViewModel moveToiOSVM = mainwindowvm.BaseControl.DataContext as AndroidTransfer.ViewModel.AndroidViewModel.MoveToiOSViewModel;
                                      if (moveToiOSVM != null)
                                      {
                                          switch (message)
                                          {
                                              case "OpenFailed":
                                                  moveToiOSVM.InstallDriverComplete(false);
                                                  break;
                                              case "install_success":
                                                  moveToiOSVM.InstallDriverComplete(true);
                                                  break;
                                              case "install_failed":
                                                  moveToiOSVM.InstallDriverComplete(false);
                                                  break;
                                          }
                                      }
                                  }
                              }));
                          }
                      })) { IsBackground = true }.Start();
                    }
                }
                catch (Exception e)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
            }
            // Any other message passes through with handled left false.
            return hwnd;
        }
        /// <summary>
        /// Removes the same delegate instance RegisterHook added; after this, further WM_COPYDATA
        /// messages are not seen.
        /// </summary>
        private void UnRegisterHook()
        {
            (PresentationSource.FromVisual(this) as HwndSource).RemoveHook(this._hwndSourcehook);
        }

        /// <summary>
        /// Filters keys for the whole window. Tab is blocked while a slide page is visible, and
        /// otherwise moves only from text boxes, password boxes and the listed custom controls.
        /// Enter always raises the notification. It passes untouched when the file manager page is
        /// open, and otherwise only from a password box with no slide page. With a slide page
        /// visible, other keys pass only for the activation view or buy pages.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if (this.SlideBorder.Visibility == Visibility.Visible)
                {
                    e.Handled = true;
                }
                if (e.OriginalSource is TextBox || e.OriginalSource is PasswordBox || e.OriginalSource is ImgRaddioBtnControl || e.OriginalSource is MenuButtonControl || e.OriginalSource is ItemsControl)
                {
                }
                else
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                RadioNotification.getInstence().OnWindowKeyDownEnterEvent();
                // Returns before any Handled change, so the file manager page receives Enter even
                // though a slide page is visible.
                if (CommonSlideControl.Content != null && CommonSlideControl.Content is AndroidFileManagerControl)
                {
                    return;
                }
                if (this.SlideBorder.Visibility == Visibility.Visible)
                {
                    e.Handled = true;
                }
                if (e.OriginalSource is PasswordBox)
                {

                }
                else
                {
                    e.Handled = true;
                }

            }
            else
            {
                if (this.SlideBorder.Visibility == Visibility.Visible)
                {
                    // Activation and buy pages need typing while they are open, so their keys are
                    // left unhandled; every other key is swallowed while a slide page covers the
                    // content.
                    if (ProgramCaches.getInstence().OpenActivationView || (this.CommonSlideControl.Content != null && (this.CommonSlideControl.Content is BuyControl || this.CommonSlideControl.Content is ActivityBuyControl)))
                    {
                        e.Handled = false;
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    if (e.Key == Key.Space)
                    {
                        if (this.SlideBorder.Visibility == Visibility.Visible)
                        {
                            e.Handled = true;
                        }
                    }
                    else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Right || e.Key == Key.Left)
                    {
                        if (CommonSlideControl.Content != null && CommonSlideControl.Content is AndroidFileManagerControl)
                        {
                            return;
                        }
                        if (this.SlideBorder.Visibility == Visibility.Visible)
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Decides whether a button shows its new-feature dot from ToolTipConfig.ini under app
        /// data, section "TipConfig". Only the value "false", in any letter case, hides the dot;
        /// any other value, including the default "null" for a missing key, shows it. If the file
        /// is missing, the dot shows and "True" is written for the key, which creates the file.
        /// </summary>
        private void SetToolTipControl(string keyName, ImgRaddioBtnControl imgRaddioBtn)
        {
            string filePath = ToolsHelper.Tool.Tools.GetAPPDATAPath();
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            filePath = System.IO.Path.Combine(filePath, "Configue");
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            if (Directory.Exists(filePath))
            {
                filePath = System.IO.Path.Combine(filePath, "ToolTipConfig.ini");
            }
            if (File.Exists(filePath))
            {
                StringBuilder var = new StringBuilder(500);
                // The 500-character buffer limits how much of the value is read.
                Win32API.GetPrivateProfileString("TipConfig", keyName, "null", var, 500, filePath);
                if (var.ToString().ToLower() == "false")
                {
                    imgRaddioBtn.IsShowDot = Visibility.Collapsed;
                }
                else
                {
                    imgRaddioBtn.IsShowDot = Visibility.Visible;
                }

            }
            else
            {
                imgRaddioBtn.IsShowDot = Visibility.Visible;
                Win32API.WritePrivateProfileString("TipConfig", keyName, "True", filePath);
            }
        }
        /// <summary>
        /// Opens the move-to-iOS tips popup only if it is closed, centred with a 64 vertical offset
        /// and a fade. The offset and placement are set after IsOpen is set to true.
        /// </summary>
        public void OpenMoveToiOSTips()
        {
            if (!this.navBtnControl.popupMoveToiOSMenu.IsOpen)
            {
                this.navBtnControl.popupMoveToiOSMenu.IsOpen = true;
                this.navBtnControl.popupMoveToiOSMenu.VerticalOffset = 64;
                this.navBtnControl.popupMoveToiOSMenu.Placement = PlacementMode.Center;
                this.navBtnControl.popupMoveToiOSMenu.PopupAnimation = PopupAnimation.Fade;
            }
        }
        /// <summary>
        /// A 20x20 ellipse flies from p1 to the download button along a cubic Bezier whose first
        /// control point is p1 and second is (p1.X, p2.Y), so the curve bends toward the button's
        /// height before reaching it. It shrinks to 0.3 scale on the way. The shape is removed when
        /// the X animation completes.
        /// </summary>
        public void CreatDownLoadAnimation(Point p1)
        {
            Point p2 = downLoadBtn.TranslatePoint(new Point(0, 0), this);
            p2 = new Point(p2.X - leftPanelWidth, p2.Y);
            TranslateTransform translateTransform = new TranslateTransform();

            ScaleTransform scaleTransform = new ScaleTransform();
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(translateTransform);
            Ellipse ellipse = new Ellipse
            {
                Width = 20,
                Height = 20,
                Fill = (SolidColorBrush)new BrushConverter().ConvertFromString(LanguageResManager.GetResourceValue("download_circle_bgColor")),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = transformGroup,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
            this.mainContentControl.Children.Add(ellipse);

            var bezierSegment = new BezierSegment
            {
                Point1 = p1,
                Point2 = new Point(p1.X, p2.Y),
                Point3 = p2
            };
            // Duration is 0.8 ms per unit of straight-line distance. For example, p1 (100,400) and
            // p2 (700,80) are sqrt(600² + 320²) = 680 apart, giving 544 ms.
            double totalTime = Math.Sqrt((Math.Pow((p1.X - p2.X), 2) + Math.Pow((p1.Y - p2.Y), 2))) * 0.8;
            var pathFigure = new PathFigure();
            pathFigure.StartPoint = bezierSegment.Point1;
            pathFigure.Segments.Add(bezierSegment);
            var pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);

            var xAnimation = new DoubleAnimationUsingPath();
            xAnimation.Duration = TimeSpan.FromMilliseconds(totalTime);
            xAnimation.PathGeometry = pathGeometry;
            xAnimation.Source = PathAnimationSource.X;
            xAnimation.Completed += delegate (object sender, EventArgs e)
            {
                this.mainContentControl.Children.Remove(ellipse);
            };
            translateTransform.BeginAnimation(TranslateTransform.XProperty, xAnimation);

            //adding Y animation
            var yAnimation = new DoubleAnimationUsingPath();
            yAnimation.Duration = TimeSpan.FromMilliseconds(totalTime);
            yAnimation.PathGeometry = pathGeometry;
            yAnimation.Source = PathAnimationSource.Y;
            translateTransform.BeginAnimation(TranslateTransform.YProperty, yAnimation);

            // With only one end key frame and no From, the scale runs linearly from its current
            // value of 1 down to 0.3 over the same duration as the path.
            DoubleAnimationUsingKeyFrames doubleAnimation = new DoubleAnimationUsingKeyFrames();
            LinearDoubleKeyFrame line = new LinearDoubleKeyFrame();
            line.KeyTime = TimeSpan.FromMilliseconds(totalTime);
            line.Value = 0.3;
            doubleAnimation.KeyFrames.Add(line);

            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, doubleAnimation);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, doubleAnimation);
        }
        /// <summary>
        /// Detaches itself before stopping the storyboard, so a later restart does not call this
        /// handler twice.
        /// </summary>
        private void _ellipseScaleStory_Completed(object sender, EventArgs e)
        {
            if (_ellipseScaleStory != null)
            {
                _ellipseScaleStory.Completed -= new EventHandler(_ellipseScaleStory_Completed);
                _ellipseScaleStory.Stop();
            }
        }
        /// <summary>
        /// Removes the third child of mainContentControl, if there is one; the first two children
        /// are kept.
        /// </summary>
        private void leftAnimation_Completed(object sender, EventArgs e)
        {
            if (this.mainContentControl.Children.Count > 2)
            {
                this.mainContentControl.Children.RemoveAt(2);
            }
        }
        /// <summary>
        /// Opens the buy page with the harassment animation. The control is taken from the view
        /// cache if it was built before. Otherwise it is created as ActivityBuyControl or
        /// BuyControl depending on isUseNewHarassment and cached, so later clicks reuse the same
        /// instance and its state.
        /// </summary>
        private void BuyBtn_Click(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("notactivate", "click to active", "", "");
            if (this.DataContext is HomeMainViewModel)
            {
                UserControl control = null;
                CacheControlManger contMgr = CacheControlManger.getInstence();
                if (contMgr.CheckInitControl(ControlViewEnum.BuyView))
                {
                    control = contMgr.GetContentControl(ControlViewEnum.BuyView);
                }
                else
                {
                    if (ProgramCaches.isUseNewHarassment)
                    {
                        control = new ActivityBuyControl();
                    }
                    else
                    {
                        control = new BuyControl();
                    }
                    contMgr.AddContentControl(ControlViewEnum.BuyView, control);
                }
                OpenTransferControlView(control, true);
                ProgramCaches.getInstence().ClosePopups();
            }

        }
        /// <summary>
        /// Set when the buy button's image loads. The blink animation does nothing until this is
        /// set.
        /// </summary>
        Image buyImage;
        private void ButtonImage_Loaded(object sender, RoutedEventArgs e)
        {
            this.buyImage = sender as Image;
            // Starts the blink only on the first load with no timer yet and a visible button;
            // later visibility changes are handled by BuyBtn_IsVisibleChanged.
            if (_buytimer == null)
            {
                if (this.BuyBtn.Visibility == Visibility.Visible)
                {
                    PlayBuyButtonAnimation();
                }
            }
        }
        private void BuyBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.BuyBtn.Visibility == Visibility.Visible)
            {
                PlayBuyButtonAnimation();
            }
            else
            {
                // Hiding the button stops the timer and drops it, so no blink thread starts while
                // the button is hidden.
                if (_buytimer != null)
                {
                    _buytimer.Stop();
                    _buytimer = null;
                }
            }
        }
        /// <summary>
        /// Without the button image nothing starts. Otherwise the existing timer is reused, or a
        /// new 4-second timer is created, and started.
        /// </summary>
        private void PlayBuyButtonAnimation()
        {
            if (buyImage != null)
            {
                if (_buytimer == null)
                {
                    _buytimer = new DispatcherTimer();
                    _buytimer.Tick += new EventHandler(OnWaitTime);
                    _buytimer.Interval = TimeSpan.FromSeconds(4);
                }
                _buytimer.Start();
            }
        }
        /// <summary>
        /// Each tick starts a thread that switches the buy image to the alternate picture and back
        /// three times, 500 ms per half, taking 3 seconds, which fits inside the 4-second timer
        /// interval. It stops early if the Application is gone.
        /// </summary>
        private void OnWaitTime(object sender, EventArgs e)
        {
            Thread cutThread = new Thread(new ThreadStart(delegate ()
            {
                for (int i = 0; i < 3; i++)
                {
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (this.buyImage != null)
                        {
                            this.buyImage.Source = LanguageResManager.GetImageSourceValue("Nav_Button_buyTwoImage");
                        }
                    }));
                    Thread.Sleep(500);
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (this.buyImage != null)
                        {
                            this.buyImage.Source = LanguageResManager.GetImageSourceValue("Nav_Button_buyImage");
                        }
                    }));
                    Thread.Sleep(500);
                }
            }));
            cutThread.Name = "PlayBuyBtnThread";
            cutThread.Start();
        }

        private void helpBtn_Click(object sender, RoutedEventArgs e)
        {
            this.OpenFAQPage();
        }
        /// <summary>
        /// Deletes the "BackupUnlock" folder under the path from GetiTunesBackupPath and the
        /// program temp folder. Errors are ignored, so a locked file never blocks startup or exit.
        /// </summary>
        private void DelDirectory()
        {
            try
            {
                ToolsHelper.Tool.Tools.TryDeleteFolder(System.IO.Path.Combine(ToolsHelper.Tool.Tools.GetiTunesBackupPath(), "BackupUnlock"));
                ToolsHelper.Tool.Tools.TryDeleteFolder(CommonTools.GetProgramTempPath());
            }
            catch (Exception)
            {

            }
        }
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // A maximized window drops its 1 px border; any other state shows it again.
            if (this.WindowState == WindowState.Maximized)
            {
                this.BorderThickness = new Thickness(0);
            }
            else
            {
                this.BorderThickness = new Thickness(1);
            }
        }

        private void LeftPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging is started only while the left button is held during the move.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        /// <summary>
        /// Takes a brush snapshot of the current content onto P_SliderBorder, then moves the
        /// snapshot out while the content moves in, both over 700 ms. With isNewContentTop and
        /// height 600, the snapshot goes from 0 to 598 and the content from -600 to 0; otherwise
        /// the snapshot goes to -598 and the content comes from 600.
        /// </summary>
        public void AnimationContentSlider(bool isNewContentTop)
        {
            DrawingVisual bitmap = new DrawingVisual();
            VisualBrush brush = new VisualBrush(this.ContentViewControl.Content as FrameworkElement);
            brush.Stretch = Stretch.None;
            using (DrawingContext drawingContext = bitmap.RenderOpen())
            {
                drawingContext.DrawRectangle(brush, null,
                    new Rect(0, 0, ContentViewControl.ActualWidth, ContentViewControl.ActualHeight));
                drawingContext.Close();
            }
            this.P_SliderBorder.Background = brush;
            this.P_SliderBorder.Visibility = Visibility.Visible;
            TranslateTransform topMove = new TranslateTransform();
            this.ContentViewControl.RenderTransform = topMove;
            if (isNewContentTop)
            {
                AnimationPanel(this.P_SliderBorder_TT, 0, this.ContentViewControl.ActualHeight - 2, true);
                AnimationPanel(topMove, -this.ContentViewControl.ActualHeight, 0, false);
            }
            else
            {
                AnimationPanel(this.P_SliderBorder_TT, 0, -this.ContentViewControl.ActualHeight + 2, true);
                AnimationPanel(topMove, this.ContentViewControl.ActualHeight, 0, false);
            }
        }
        /// <summary>
        /// Animates a TranslateTransform's Y with a quintic ease-out over 700 ms. Only the
        /// snapshot's animation passes true; its completion hides and clears P_SliderBorder and
        /// calls SetMaxWorkingSpace(-1).
        /// </summary>
        private void AnimationPanel(TranslateTransform transform, double from, double to, bool isRegisterComplete)
        {
            DoubleAnimation storyboardYAnima = new DoubleAnimation();
            storyboardYAnima.From = from;
            storyboardYAnima.To = to;
            storyboardYAnima.EasingFunction = new QuinticEase() { EasingMode = EasingMode.EaseOut };
            storyboardYAnima.Duration = TimeSpan.FromMilliseconds(700);
            if (isRegisterComplete)
            {
                storyboardYAnima.Completed += delegate (object sender, EventArgs e)
                {
                    ToolsHelper.Tool.CommonTools.SetMaxWorkingSpace(-1);
                    this.P_SliderBorder.Background = Brushes.Transparent;
                    this.P_SliderBorder.Visibility = Visibility.Collapsed;
                };
            }

            transform.BeginAnimation(TranslateTransform.YProperty, storyboardYAnima);
        }
        /// <summary>
        /// Opening builds a new GuideControl each time and animates it in over the content panel.
        /// Closing runs the same animation with the two panels swapped.
        /// </summary>
        public void GuidePageContorl(bool isOpen)
        {
            if (isOpen)
            {
                this.P_Guide.Child = new GuideControl();
                SwitchAnimationManager.GetInstance().AnimationEnlarge(this.P_Guide, this.P_ContentPanel);
            }
            else
            {
                SwitchAnimationManager.GetInstance().AnimationEnlarge(this.P_ContentPanel, this.P_Guide);
            }
        }
        /// <summary>
        /// Asks for confirmation only while a transfer is running and not complete. The exit log
        /// entry runs even when the user cancels the close. Temp cleanup and device disconnection
        /// happen only when the window really closes.
        /// </summary>
        private void ModernWindow_Closing(object sender, CancelEventArgs e)
        {
            bool cancel = false;
            HomeMainViewModel hmvm = this.DataContext as HomeMainViewModel;
            if (hmvm != null)
            {
                if (!hmvm.IsTransferComplete && hmvm.IsTransfering)
                {
                    string tips = LanguageResManager.GetResourceValue("Close_window");
                    if (hmvm.TransferType == CommandType.Merge)
                    {
                        tips = LanguageResManager.GetResourceValue("Main_Window_Closing_Merge_Tips");
                    }
                    else if (hmvm.TransferType == CommandType.Clone)
                    {
                        tips = LanguageResManager.GetResourceValue("Main_Window_Closing_Clone_Tips");
                    }
                    // cancel is true when the user does not confirm. Outside a running transfer it
                    // stays false and the window closes without a prompt.
                    cancel = !AndroidTransfer.Utilities.ToolsHelperView.OpenConfirmWindow(tips, ButtonType.YesNO, false, "", ImageType.Alert);

                }
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("Exit Application ! \r\n");
            if (!cancel)
            {
                DelDirectory();
                PreviewHelper.GetInstance().ClearTempPath();
                DeviceManager.getInstence().DisAllConnected();
            }
            // Setting Cancel keeps the window open. The cleanup above was skipped in that case, so
            // temp files and device connections survive a declined close.
            e.Cancel = cancel;
        }

        /// <summary>
        /// Separate from the one-shot startup timer in Window_Loaded. It is non-null only while the
        /// animating panel is waiting to hide.
        /// </summary>
        DispatcherTimer timer = null;
        /// <summary>
        /// Hides P_AnimationingPanel one second after the first mouse press. Further presses during
        /// that second do not restart the timer.
        /// </summary>
        private void P_AnimationingPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += Timer_Tick;
                timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Unhooks, stops and nulls the timer, so the next press can start a new one-second
            // delay.
            this.P_AnimationingPanel.Visibility = Visibility.Collapsed;
            if (timer != null)
            {
                timer.Tick -= Timer_Tick;
                timer.Stop();
                timer = null;
            }
        }

        /// <summary>
        /// Traces the account click, then anchors the account popup to the clicked element before
        /// opening it.
        /// </summary>
        private void OpenUMS_Click(object sender, RoutedEventArgs e)
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.User_Account, "User Account","Successfully");
            this.P_Popup_UMS.PlacementTarget = sender as UIElement;
            this.P_Popup_UMS.IsOpen = true;
        }

        /// <summary>
        /// Maps the button Tag "Guide", "FAQ" or "Forum" to a resource URL. Other tags, a null tag
        /// or an empty URL open nothing.
        /// </summary>
        private void UMSFontBtn_Click(object sender, RoutedEventArgs e)
        {
            Button rb;
            if ((rb = (sender as Button)) != null)
            {
                string url = "";
                if (rb.Tag != null)
                {
                    switch (rb.Tag.ToString())
                    {
                        case "Guide":
                            url = this.GetUMSGuidUrl();
                            break;
                        case "FAQ":
                            url = this.GetUMSFQAUrl();
                            break;
                        case "Forum":
                            url = LanguageResManager.GetResourceValue("URL_UMS_Forum");
                            break;
                        default:
                            break;
                    }

                }
                if (!string.IsNullOrEmpty(url))
                {
                    ToolsHelperView.OpenWebPage(url);
                }
            }
        }
        /// <summary>
        /// Matches the culture domain name exactly, unlike the Contains tests elsewhere. For
        /// example, "jp" gives "URL_UMS_Guide_jp", and any unlisted value gives the English key.
        /// </summary>
        private string GetUMSGuidUrl()
        {
            string key = "";
            string langEnvi = LanguageResManager.GetCultureDomainName();
            switch (langEnvi)
            {
                case "jp":
                    key = "URL_UMS_Guide_jp";
                    break;
                case "fr":
                    key = "URL_UMS_Guide_fr";
                    break;
                case "de":
                    key = "URL_UMS_Guide_de";
                    break;
                case "es":
                    key = "URL_UMS_Guide_es";
                    break;
                case "ar":
                    key = "URL_UMS_Guide_ar";
                    break;
                default:
                    key = "URL_UMS_Guide_en";
                    break;
            }
            return LanguageResManager.GetResourceValue(key);
        }
        /// <summary>
        /// Only an exact "jp" culture domain gets the Japanese FAQ; all others get the English one.
        /// </summary>
        private string GetUMSFQAUrl()
        {
            string key = "";
            string langEnvi = LanguageResManager.GetCultureDomainName();
            if (langEnvi == "jp")
            {
                key = "URL_UMS_FAQ_jp";
            }
            else
            {
                key = "URL_UMS_FAQ_en";
            }
            return LanguageResManager.GetResourceValue(key);
        }
        /// <summary>
        /// Opens account details through the element's UMSViewModel and closes the account popup.
        /// Handled stops the press reaching the window's drag handler.
        /// </summary>
        private void UserInfo_Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement rb;
            if ((rb = (sender as FrameworkElement)) != null)
            {
                AndroidTransfer.ViewModel.calriVioUMSViewModel.UMSViewModel umsvm = rb.DataContext as AndroidTransfer.ViewModel.calriVioUMSViewModel.UMSViewModel;
                if (umsvm != null)
                {
                    umsvm.OnOpenDetailCommand();
                    e.Handled = true;
                    this.P_Popup_UMS.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Same pattern as the account panel, but it opens the ticket view; if there is no
        /// UMSViewModel, the popup stays open.
        /// </summary>
        private void MyTicketsBtn_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement rb;
            if ((rb = (sender as FrameworkElement)) != null)
            {
                AndroidTransfer.ViewModel.calriVioUMSViewModel.UMSViewModel umsvm = rb.DataContext as AndroidTransfer.ViewModel.calriVioUMSViewModel.UMSViewModel;
                if (umsvm != null)
                {
                    umsvm.OpenTicket();
                    e.Handled = true;
                    this.P_Popup_UMS.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Same as clicking the account panel: opens details, marks the event handled and closes
        /// the popup.
        /// </summary>
        private void Btn_OpenDetail_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement rb;
            if ((rb = (sender as FrameworkElement)) != null)
            {
                AndroidTransfer.ViewModel.calriVioUMSViewModel.UMSViewModel umsvm = rb.DataContext as AndroidTransfer.ViewModel.calriVioUMSViewModel.UMSViewModel;
                if (umsvm != null)
                {
                    umsvm.OnOpenDetailCommand();
                    e.Handled = true;
                    this.P_Popup_UMS.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Refreshes the account info only when the panel is visible at load. It passes false to
        /// UpdateInfo and skips the refresh when there is no user info object.
        /// </summary>
        private void UserInfo_Panel_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("UpdateUserInfo");
            if ((sender as FrameworkElement).IsVisible)
            {
                var hvm = ProgramCaches.getInstence().MainWindowVM;
                if(hvm.CalriVioUserInfo != null)
                {
                    hvm.CalriVioUserInfo.UpdateInfo(false);
                }
            }
        }
        
        private void UMS_Share_Tips_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MyMsgBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MyDiscountBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Switches the main content to the view named "UMSView" through the main view model.
        /// </summary>
        private void LoginUMS_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is HomeMainViewModel)
            {
                HomeMainViewModel vm = this.DataContext as HomeMainViewModel;
                if (vm != null)
                {
                    vm.SwitchContentControlView("UMSView");
                }
            }
        }
    }
}
