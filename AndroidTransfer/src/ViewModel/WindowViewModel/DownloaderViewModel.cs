/*
 * Runs a download window that fetches an update package by one of two routes and reports progress
 * through bindable properties. With a URL and save path, it clears the target folder, downloads
 * in-process with DownloadHelper, then extracts the archive and closes the window. Without them,
 * it starts listening on the DownloaderSocket singleton and launches an external downloader
 * executable, passing it the socket's address and port, and that process reports back through
 * socket events. On socket success it sends a decompress request and closes the window only after
 * decompression is reported successful. The owner must assign downloaderWindow for either route to
 * close the window.
 */
using AndroidTransfer.Utilities;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ToolsHelper.Tool;
using ToolsHelper.Tool.Download;
using ToolsHelper.SysLog;
using System.Threading;
using AndroidTransfer.View.WindowView;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    public class DownloaderViewModel : ViewModelBase
    {
        /// <summary>
        /// Both completion paths close this window only when it is non-null, so it must be set
        /// after construction.
        /// </summary>
        public DownloaderWindow downloaderWindow;

        /// <summary>
        /// This becomes true only after the socket route reports a successful decompression, and
        /// nothing here resets it to false.
        /// </summary>
        private bool _isUpdateResult = false;
        public bool IsUpdateResult
        {
            get { return _isUpdateResult; }
            set
            {
                _isUpdateResult = value;
                this.OnPropertyChanged("IsUpdateResult");
            }
        }

        /// <summary>
        /// This stays collapsed until StartDownloadFile reports that a download has started.
        /// </summary>
        private Visibility _progressBarVisibility = Visibility.Collapsed;
        public Visibility ProgressBarVisibility
        {
            get { return _progressBarVisibility; }
            set
            {
                _progressBarVisibility = value;
                this.OnPropertyChanged("ProgressBarVisibility");
            }
        }

        /// <summary>
        /// The enum's default value is Visible, so the tips show until an update starts.
        /// </summary>
        private Visibility _tipsVisibility;
        public Visibility TipsVisibility
        {
            get { return _tipsVisibility; }
            set
            {
                _tipsVisibility = value;
                this.OnPropertyChanged("TipsVisibility");
            }
        }

        /// <summary>
        /// The button also defaults to Visible and is collapsed only after a successful start.
        /// </summary>
        private Visibility _updateBtnVisibility;
        public Visibility UpdateBtnVisibility
        {
            get { return _updateBtnVisibility; }
            set
            {
                _updateBtnVisibility = value;
                this.OnPropertyChanged("UpdateBtnVisibility");
            }
        }

        /// <summary>
        /// This receives the raw progress number from either download route without any scaling.
        /// </summary>
        private Double _progressValue = 0;
        public Double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                this.OnPropertyChanged("ProgressValue");
            }
        }

        private string _progressText = LanguageResManager.GetResourceValue("Transfer_text_id_1");
        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;
                this.OnPropertyChanged("ProgressText");
            }
        }

        private ICommand _updateCommand;
        public ICommand UpdateCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand bound to
                // OnUpdateCommandMethod.
                return new RelayCommand(param => OnUpdateCommandMethod());
            }
            set
            {
                _updateCommand = value;
                this.OnPropertyChanged("UpdateCommand");
            }
        }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(param => OnCancelCommandMethod());
            }
            set
            {
                _cancelCommand = value;
                this.OnPropertyChanged("CancelCommand");
            }
        }

        /// <summary>
        /// With this constructor downloadUrl and savePath stay empty, so StartDownloadFile takes
        /// the socket route.
        /// </summary>
        public DownloaderViewModel()
        {

        }

        private string downloadUrl = "";
        private string savePath = "";
        /// <summary>
        /// Both strings must be non-empty to select the in-process download route.
        /// </summary>
        public DownloaderViewModel(string downloadUrl, string savePath) 
        {
            this.downloadUrl = downloadUrl;
            this.savePath = savePath;
        }

        /// <summary>
        /// StartDownloadFile runs on a named background thread so the command returns at once. If
        /// the start fails, the button and tips stay visible for another attempt.
        /// </summary>
        private void OnUpdateCommandMethod()
        {
            Thread updateThread = new Thread(() =>
            {
                if (StartDownloadFile())
                {
                    this.UpdateBtnVisibility = Visibility.Collapsed;
                    this.TipsVisibility = Visibility.Collapsed;
                    this.ProgressBarVisibility = Visibility.Visible;
                }
            });
            updateThread.Name = "updateThread";
            updateThread.Start();
        }

        private void OnCancelCommandMethod()
        {
        }

        /// <summary>
        /// Returns true once a download has been started, not when it has finished. Completion and
        /// errors arrive later through event handlers.
        /// </summary>
        private bool StartDownloadFile() 
        {
            bool startDownloadResult = false;
            if (!string.IsNullOrEmpty(downloadUrl) && !string.IsNullOrEmpty(savePath))
            {
                // savePath names a file, so its parent folder is created when missing.
                string saveDir = Directory.GetParent(savePath).FullName;
                Directory.CreateDirectory(saveDir);

                // Every existing file directly in that folder is deleted first, and subdirectories
                // are left alone.
                string[] fileList = Directory.GetFiles(saveDir);
                if (fileList != null && fileList.Length > 0)
                {
                    foreach (string temFile in fileList)
                    {
                        Tools.TryDeleteFile(temFile);
                    }
                }

                // Handlers are attached before DownloadFile and detached after it returns, so only
                // events raised during that call reach this view model. The start result does not
                // wait for this thread.
                FunctionInvoke.InvokeByThread(delegate ()
                {
                    DownloadHelper dh = new DownloadHelper();//Download Component
                    dh.DownloadProgress += Dh_DownloadProgress;
                    dh.DownloadComplete += Dh_DownloadComplete;
                    dh.DownloadFile(downloadUrl, savePath);
                    dh.DownloadProgress -= Dh_DownloadProgress;
                    dh.DownloadComplete -= Dh_DownloadComplete;
                }, "ThreadDownloadFile");

                startDownloadResult = true;
            }
            else
            {
                //Get Singleton
                DownloaderSocket ds = DownloaderSocket.getInstence();
                //Register Message Event
                ds.DownloadErrorEvent += DownloaderSocket_DownloadErrorEvent;
                ds.DownloadSuccessEvent += DownloaderSocket_DownloadSuccessEvent;
                ds.DownloadProgressEvent += DownloaderSocket_DownloadProgressEvent;
                //Start Monitor Download
                bool resultRun = ds.StartMonitorMsg();
                // If monitoring does not start or the executable is missing, no process is
                // launched and false is returned.
                if (resultRun)
                {
                    // The external downloader is expected in the application's startup folder.
                    string iDownloaderExtPath = Path.Combine(ToolsHelperView.GetStartupPath(), "calriVioDownloader.exe");
                    if (File.Exists(iDownloaderExtPath))
                    {
                        try
                        {
                            //Start Download
                            string tempParam = ds.Ip.Replace(".", "=");
                            using (System.Diagnostics.Process m_process = new System.Diagnostics.Process())
                            {
                                m_process.StartInfo.FileName = iDownloaderExtPath; //iDownloaderExt File
                                //Params: ip port type
                                m_process.StartInfo.Arguments = tempParam + " " + ds.Port + " " + 1;
                                m_process.Start();
                            }
                            startDownloadResult = true;
                        }
                        catch (Exception ex)
                        {
                            // Any exception from launching is logged and reported as a failed
                            // start.
                            startDownloadResult = false;
                            LogMessager.WriteInfo("Start driver install application Error, Exception:" + ex.Message);
                        }
                    }
                }
            }
            return startDownloadResult;
        }

        /// <summary>
        /// On success the archive is extracted into its own folder and deleted before the window
        /// closes. On failure the error text gets code -5.
        /// </summary>
        private void Dh_DownloadComplete(bool isSuccess)
        {
            if (isSuccess)
            {
                //解压并安装
                string saveDirPath = Directory.GetParent(this.savePath).FullName;
                Com7zHelpers.getInstence().DeCompress(this.savePath, saveDirPath,1);
                Tools.TryDeleteFile(this.savePath);
                // Closing is marshalled to the main thread because this handler is raised from the
                // download thread.
                FunctionInvoke.InvokeByMainThread(delegate ()
                {
                    this.downloaderWindow?.Close();
                });
            } else
            {
                this.ProgressText = string.Format(LanguageResManager.GetResourceValue("ComponentsUpdateError"), -5);
            }
        }

        /// <summary>
        /// Both routes format the same resource with the progress value, so the display looks
        /// identical either way.
        /// </summary>
        private void Dh_DownloadProgress(double progress)
        {
            this.ProgressValue = progress;
            this.ProgressText = string.Format(LanguageResManager.GetResourceValue("ComponentsUpdating"), progress);
        }

        /// <summary>
        /// A null socket is ignored. The decompress handler is subscribed before the request is
        /// sent so the reply cannot be missed. For startup path C:\App the message is
        /// "DECOMPRESS:\C:\App".
        /// </summary>
        private void DownloaderSocket_DownloadSuccessEvent(System.Net.Sockets.Socket socket)
        {
            if (socket != null)
            {
                DownloaderSocket downloaderSocket = DownloaderSocket.getInstence();
                downloaderSocket.DecompressMessageEvent += DownloaderSocket_DecompressMessageEvent;
                string startupPath = ToolsHelperView.GetStartupPath();
                string message = "DECOMPRESS:\\" + startupPath;
                downloaderSocket.SendMsgToClient(socket, message);
            }
        }

        /// <summary>
        /// The handler unsubscribes itself first, so each request handles exactly one reply.
        /// Replies other than the two checked have no effect.
        /// </summary>
        private void DownloaderSocket_DecompressMessageEvent(string message)
        {
            DownloaderSocket downloaderSocket = DownloaderSocket.getInstence();
            downloaderSocket.DecompressMessageEvent -= DownloaderSocket_DecompressMessageEvent;

            if (message == DownloadMsgEnum.DecompressError.ToString())
            {
                ProgressText = string.Format(LanguageResManager.GetResourceValue("ComponentsUpdateError"), -2);
                return;
            }
            if (message == DownloadMsgEnum.DecompressSuccess.ToString())
            {
                // With no running Application there is no dispatcher, so the method returns
                // without marking success.
                if (Application.Current == null)
                {
                    return;
                }
                // IsUpdateResult is set before the socket and window close, so an owner reading it
                // after the window closes sees true.
                Application.Current.Dispatcher.Invoke(delegate ()
                {
                    IsUpdateResult = true;
                    downloaderSocket.CloseSocketConnect();
                    if (downloaderWindow != null)
                    {
                        downloaderWindow.Close();
                    }
                });
            }
        }

        /// <summary>
        /// Socket errors map to codes: DecompressError gives -2, MergeError -3, UnknownError -4 and
        /// any other message -1. For example, "MergeError" shows code -3.
        /// </summary>
        private void DownloaderSocket_DownloadErrorEvent(string message)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(delegate ()
            {
                string errorCode = "-1";
                if (message == DownloadMsgEnum.DecompressError.ToString())
                {
                    errorCode = "-2";
                }
                else
                {
                    if (message == DownloadMsgEnum.MergeError.ToString())
                    {
                        errorCode = "-3";
                    }
                    else
                    {
                        if (message == DownloadMsgEnum.UnknownError.ToString())
                        {
                            errorCode = "-4";
                        }
                    }
                }
                ProgressText = string.Format(LanguageResManager.GetResourceValue("ComponentsUpdateError"), errorCode);
            });
        }

        /// <summary>
        /// This updates the same two properties as Dh_DownloadProgress, so both routes drive one
        /// progress display.
        /// </summary>
        private void DownloaderSocket_DownloadProgressEvent(double progress, int speed)
        {
            ProgressValue = progress;
            ProgressText = string.Format(LanguageResManager.GetResourceValue("ComponentsUpdating"), progress);
        }

    }
}
