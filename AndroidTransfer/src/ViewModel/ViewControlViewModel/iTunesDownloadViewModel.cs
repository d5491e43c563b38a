/*
 * Downloads the iTunes installer that matches the OS bitness, runs it and then restarts the
 * application; on Windows XP it only opens a web page instead. The download command moves the UI
 * into progress mode and starts a worker thread. That thread subscribes the progress and
 * completion handlers to a DownLoadHelp and starts the transfer; the handlers update the bound
 * progress properties and, on completion, launch the installer. When the installer exits, the same
 * restart path the tip button uses is taken. The _isDownload flag, localPath and downLoadHelp are
 * shared by the worker thread, the handlers and the confirm-and-kill logic used before leaving or
 * restarting.
 */
using System;
using System.Windows.Input;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using ToolsHelper.Tool;
using System.IO;
using System.Threading;
using AndroidTransfer.View.CustomControl;
using System.Windows;
using ToolsHelper.SysLog;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using AndroidTransfer.DownLoadFiles;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    /// <summary>
    /// iTunesDownloadViewModel
    /// </summary>
    public class iTunesDownloadViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on the first download and reused afterwards; it is also the object stopped by
        /// KillIPSWHelp when the user leaves or restarts.
        /// </summary>
        private DownLoadHelp downLoadHelp;
        /// <summary>
        /// Assigned from outside; while it is null, WaitAnimation does nothing.
        /// </summary>
        public iTunesDownLoadControl iTunesDownloadView;
        /// <summary>
        /// Set on the worker thread and read later by the completion handler to find and launch the
        /// installer.
        /// </summary>
        string localPath = "";
        /// <summary>
        /// True from the start of a download until it fails or completes; while true, leaving or
        /// restarting asks the user to confirm first.
        /// </summary>
        private bool _isDownload;
        public bool IsDownload
        {
            get { return this._isDownload; }
            set { this._isDownload = value; }
        }
        public Visibility DownLoadBtnVisibility
        {
            get { return this._downLoadBtnVisibility; }
            set
            {
                this._downLoadBtnVisibility = value;
                this.OnPropertyChanged("DownLoadBtnVisibility");
            }
        }
        private Visibility _downLoadBtnVisibility;
        public Visibility DownLoadProgressVisibility
        {
            get { return this._downLoadProgressVisibility; }
            set
            {
                this._downLoadProgressVisibility = value;
                this.OnPropertyChanged("DownLoadProgressVisibility");
            }
        }
        /// <summary>
        /// The progress area starts hidden, while the button starts visible because
        /// default(Visibility) is Visible.
        /// </summary>
        private Visibility _downLoadProgressVisibility = Visibility.Hidden;
        public double ProgressValue
        {
            get { return this._progressValue; }
            set
            {
                this._progressValue = value;
                this.OnPropertyChanged("ProgressValue");
            }
        }
        private double _progressValue;

        public string ProgressThan
        {
            get { return this._progressThan; }
            set
            {
                this._progressThan = value;
                this.OnPropertyChanged("ProgressThan");
            }
        }
        private string _progressThan = "";

        public ICommand DownLoadiTunesCmd
        {
            get
            {
                // Each read of the getter returns a new command that starts a download.
                return new RelayCommand((param) =>
                    {
                        this.DownLoadiTunesCommand();
                    });
            }
            set
            {
                this._downLoadiTunesCmd = value;
                this.OnPropertyChanged("DownLoadiTunesCmd");
            }
        }
        private ICommand _downLoadiTunesCmd;

        public iTunesDownloadViewModel()
        {
            this.InitResource();
        }

        private void InitResource()
        {
            this.SetTipBlock1Text();
            this.SetTipBlock2Text();

        }

        /// <summary>
        /// 开始下载
        /// </summary>
        private void DownLoadiTunesCommand()
        {
            // XP (NT 5.1) gets no download: only the iTunes web page is opened.
            if (VerifySystemIsXp())
            {
                ToolsHelperView.OpenWebPage(LanguageResManager.GetResourceValue("APPLEiTunes_Url"));
            }
            else
            {
                // Swaps the button for the progress area and shows a full bar with a waiting text
                // and spinner until the first real progress report arrives.
                this.DownLoadProgressVisibility = System.Windows.Visibility.Visible;
                this.DownLoadBtnVisibility = System.Windows.Visibility.Collapsed;
                ProgressValue = 100;
                ProgressThan = LanguageResManager.GetResourceValue("iTunesDownload_id_1");
                this.WaitAnimation(true);

                string downloadURL = "";
                string fileName = "";
                // A 64-bit OS selects the 64-bit installer name and URL; any other OS gets the
                // 32-bit pair.
                if ((Environment.Is64BitOperatingSystem ? 64 : 32) == 64)
                {
                    fileName = "iTunes6464Setup.exe";
                    downloadURL = LanguageResManager.GetResourceValue("iTunes_64_Url");
                }
                else
                {
                    fileName = "iTunesSetup.exe";
                    downloadURL = LanguageResManager.GetResourceValue("iTunes_32_Url");
                }

                // The download runs off the UI thread, so every UI change it causes must go
                // through bound properties or the dispatcher.
                Thread thead = new Thread(() =>
                {
                    _isDownload = true;
                    string tempDir = Tools.GetTempPath();
                    localPath = Path.Combine(tempDir, fileName);
                    // Removes any installer left by an earlier run so the new download starts from
                    // an empty file.
                    Tools.TryDeleteFile(localPath);
                    if (downLoadHelp == null)
                    {
                        downLoadHelp = new DownLoadHelp();
                    }
                    downLoadHelp.SetWaitTime(500);
                    // The handlers are added on every run, and the completion handler later
                    // removes itself.
                    downLoadHelp.DownloadProgressEvent += new DownLoadHelp.DownloadProgressHandler(downLoadHelp_DownloadProgressEvent);
                    downLoadHelp.DownloadCompleteEvent += new DownLoadHelp.DownloadCompleteHandler(downLoadHelp_DownloadCompleteEvent);
                    Thread.Sleep(500);
                    // Returns false on failure; success is followed by the completion event, which
                    // then starts the install.
                    bool isDownloaded = downLoadHelp.DoDownloadFile(localPath, downloadURL);
                    if (!isDownloaded)
                    {
                        // On failure the flag is cleared so leaving no longer asks for
                        // confirmation, the user is alerted, and the web page is opened as a
                        // fallback.
                        this._isDownload = false;
                        string msg = LanguageResManager.GetResourceValue("iTunesDownload_id_2");
                        ToolsHelperView.OpenConfirmWindow(msg, ButtonType.Ok, false, "", ImageType.Alert);
                        ToolsHelperView.OpenWebPage(LanguageResManager.GetResourceValue("APPLEiTunes_Url"));
                        LogMessager.WriteInfo(msg);
                    }
                }) { Name = "DownLoadiTunesThread" };

                thead.Start();
            }

        }


        /// <summary>
        /// 下载进度
        /// </summary>
        /// <param name="progress"></param>
        void downLoadHelp_DownloadProgressEvent(double progress)
        {
            // Reports of 1.0 or below are ignored, so a report of 0.5 leaves the spinner running;
            // the first report above 1.0 stops it and shows that value, e.g. 42.0 fills the bar to
            // 42 and is formatted into the text.
            if (progress > 1.0)
            {
                WaitAnimation(false);
                ProgressValue = progress;
                ProgressThan = string.Format(LanguageResManager.GetResourceValue("iTunesDownload_id_3"), progress);
            }
        }


        /// <summary>
        /// 下载完成
        /// </summary>
        void downLoadHelp_DownloadCompleteEvent()
        {
            // Clears the flag first, so the restart after the installer exits does not ask for
            // confirmation.
            _isDownload = false;
            ProgressValue = 100;
            ProgressThan = string.Format(LanguageResManager.GetResourceValue("iTunesDownload_id_3"), 100);
            // Turns the main window's page buttons back on.
            ProgramCaches.getInstence().MainWindowVM.IsPageBtnEnable = true;
            downLoadHelp.DownloadCompleteEvent -= new DownLoadHelp.DownloadCompleteHandler(downLoadHelp_DownloadCompleteEvent);
            this.ProgressThan = LanguageResManager.GetResourceValue("iTunesDownload_id_4"); //正在安装，安装成功后，返回首页操作您的设备.
            WaitAnimation(true);
            //启动进行安装。
            if (File.Exists(localPath))
            {
                ProcessStartInfo processInfo = new ProcessStartInfo(localPath);
                Process pro = new Process();
                pro.Exited += new EventHandler(process_Exited);
                // Without EnableRaisingEvents the Exited event would never fire; with no
                // SynchronizingObject it is raised on a thread-pool thread.
                pro.EnableRaisingEvents = true;
                pro.SynchronizingObject = null;
                pro.StartInfo = processInfo;
                pro.Start();
            }
        }

        void process_Exited(object sender, EventArgs e)
        {
            // Once the installer closes, the application restarts; no prompt appears because the
            // flag is already false.
            this.OnClickRestart();
        }

        #region custom function


        private void WaitAnimation(bool isStart)
        {
            // Skips the call when no WPF application exists, since there is no dispatcher to use.
            if (Application.Current == null)
            {
                return;
            }

            // Dispatcher.Invoke runs the animation change on the UI thread, because this method is
            // called from worker and process threads.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (iTunesDownloadView != null)
                    {
                        if (isStart)
                        {
                            // The IsAnimation checks keep the animation from being started twice
                            // or stopped when it is not running.
                            if (!this.iTunesDownloadView.IsAnimation)
                            {
                                this.iTunesDownloadView.StartWaitAnimation();
                            }
                        }
                        else
                        {
                            if (this.iTunesDownloadView.IsAnimation)
                            {
                                this.iTunesDownloadView.StopWaitAnimation();
                            }
                        }
                    }
                }));
        }

        #endregion       

        #region 验证系统是不是XP
        public bool VerifySystemIsXp()
        {
            bool result = false;
            // Windows NT version 5.1 identifies Windows XP.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 是否需要弹出提示框
        /// </summary>
        /// <returns></returns>
        public bool IsDownloadBackHomeConfirm()
        {
            // With no active download the method returns true without asking; during a download
            // the user's answer decides the result.
            bool result = true;
            if (this._isDownload)
            {
                result = ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iTunesDownload_id_5"), ButtonType.OkCancel, false, "", ImageType.Alert);
            }
            // A true result stops any download helper, including one that has already finished.
            if (result && this.downLoadHelp != null)
            {
                //退出时关闭下载
                this.downLoadHelp.KillIPSWHelp();
            }
            return result;
        }


        public TextBlock Tips1Block
        {
            get { return _tips1Block; }
            set { _tips1Block = value; OnPropertyChanged("Tips1Block"); }
        }
        private TextBlock _tips1Block;

        public TextBlock Tips2Block
        {
            get { return _tips2Block; }
            set { _tips2Block = value; OnPropertyChanged("Tips2Block"); }
        }
        private TextBlock _tips2Block;

        private void SetTipBlock1Text()
        {
            string tips1 = LanguageResManager.GetResourceValue("iTunesDownload_id_6");
            Tips1Block = new TextBlock();

            #region 第一行文字
            Run textBlock1 = new Run();
            textBlock1.Text = tips1;
            textBlock1.FontSize = 13;
            Tips1Block.Inlines.Add(textBlock1);
            #endregion
        }

        private void SetTipBlock2Text()
        {
            string tips2 = LanguageResManager.GetResourceValue("iTunesDownload_id_7");
            // Empty pieces are dropped, so the text must contain something besides the "XXXX"
            // marker, or arrTips2[0] throws.
            string[] arrTips2 = tips2.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            Tips2Block = new TextBlock();


            #region 第一行文字
            Run textBlock1 = new Run();
            // Only the text before the first marker is shown, followed by the restart button.
            textBlock1.Text = arrTips2[0];
            textBlock1.FontSize = 13;
            Tips2Block.Inlines.Add(textBlock1);
            #endregion

            #region 重启按钮
            FontButtonControl btn_ClickRestart = UITools.CreateReviewBtn("ClickRestartStyle");
            // The negative bottom margin moves the inline button down by 3 units relative to the
            // text.
            btn_ClickRestart.Margin = new Thickness(0, 0, 0, -3);
            btn_ClickRestart.Command = new RelayCommand((parms) =>
            {
                this.OnClickRestart();
            });
            btn_ClickRestart.FontSize = 13;

            Tips2Block.Inlines.Add(btn_ClickRestart);
            #endregion

        }

        private void OnClickRestart()
        {
            bool result = true;
            // A confirmation is asked for only while a download is running; declining leaves
            // everything unchanged.
            if (_isDownload)
            {
                result = ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iTunesDownload_id_8"), ButtonType.OkCancel, false, "", ImageType.Alert);
            }
            if (result)
            {
                if (this.downLoadHelp != null)
                {
                    this.downLoadHelp.KillIPSWHelp();
                }

                // The Windows Forms restart starts a new instance, and the current WPF application
                // is then shut down on its own dispatcher thread.
                System.Windows.Forms.Application.Restart();
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                    }));
                }
            }
        }
    }

}
