/*
 * Prompts the user about an encrypted device backup and runs a two-click flow on the start button.
 * On the first click, with step at 0, a background thread creates a COM tracking object; if that
 * succeeds, it advances step and relabels the button. Later clicks raise
 * BackupEncrytedRequestEvent. While the event returns true, the code checks for a running process
 * named "iTunes" to choose the button text, and resets step to 0 when none is found. A false
 * result closes the window. SetButtonContent moves every UI update onto the dispatcher, and
 * isStartingiTunes blocks a second click while a worker runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using AndroidTransfer.Utilities;
using CloudModernUI.Windows.Controls;
using ToolsHelper;
using System.Threading;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// BackupEncrytedWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BackupEncrytedWindow : ModernWindow
    {
        /// <summary>
        /// The handler's result sets the next state: true keeps the window open and updates the
        /// button, false closes it.
        /// </summary>
        public delegate bool BackupEncrytedRequestHandle();
        public event BackupEncrytedRequestHandle BackupEncrytedRequestEvent;
        private string deviceName;
        private string deviceType;
        /// <summary>
        /// Stays 0 until the COM object has been created successfully and becomes 1 after that, so
        /// the next click checks the backup instead.
        /// </summary>
        private int step = 0;
        /// <summary>
        /// Guards against overlapping worker threads and is cleared when the worker finishes.
        /// </summary>
        private bool isStartingiTunes = false;

        public BackupEncrytedWindow(string deviceName, string deviceType)
        {
            this.deviceName = deviceName;
            this.deviceType = deviceType;
            // A null or empty type defaults to "iphone", which also selects the tip that takes
            // only the device name.
            if (string.IsNullOrEmpty(deviceType))
            {
                this.deviceType = "iphone";
            }
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first title formats only the device name; the second also formats the type.
            if (deviceType.ToLower().Contains("iphone"))
            {
                this.TextTips.Text = string.Format(LanguageResManager.GetResourceValue("iosDeviceDecryptBackup_title1"), deviceName);
            }
            else
            {
                this.TextTips.Text = string.Format(LanguageResManager.GetResourceValue("iosDeviceDecryptBackup_title2"), deviceName, deviceType);
            }
        }
        private void CloseWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Skip_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void StartiTunes_Click(object sender, RoutedEventArgs e)
        {
            if (this.isStartingiTunes)
                return;
            this.isStartingiTunes = true;
            new Thread(() =>
            {
                if (step == 0)
                {
                    try
                    {
                        // Creating the COM object is the start attempt. An exception leaves step
                        // at 0, so the next click retries.
                        iTunesAnalyze.iTunesLibCom.TrackCOM analyzeTools = new iTunesAnalyze.iTunesLibCom.TrackCOM();
                        step++;
                        SetButtonContent("iosDeviceDecryptBackup_button3", false);
                    }
                    catch (Exception ex)
                    {
                        SetButtonContent("iosDeviceDecryptBackup_button2", true);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Start iTunes failed,message: " + ex.Message);
                    }
                }
                else
                {
                    // step is already past 0, so this click checks the backup through the event.
                    CheckBackupIsEncryed();
                }
                // Cleared after either branch, which overrides any value CheckBackupIsEncryed
                // stored.
                this.isStartingiTunes = false;
            })
            { IsBackground = true }.Start();
        }
        private void CheckBackupIsEncryed()
        {
            // With no subscriber, nothing happens and the window stays as it is.
            if (this.BackupEncrytedRequestEvent != null)
            {
                bool result = this.BackupEncrytedRequestEvent.Invoke();
                if (result)
                {
                    // isStartingiTunes is reused here to record whether a process with that name
                    // is running.
                    Process[] processesByName = Process.GetProcessesByName("iTunes");
                    if (processesByName != null && processesByName.Count() > 0)
                    {
                        isStartingiTunes = true;
                    }
                    else
                    {
                        isStartingiTunes = false;
                    }
                    if (isStartingiTunes)
                    {
                        SetButtonContent("iosDeviceDecryptBackup_button3", false);
                    }
                    else
                    {
                        SetButtonContent("iosDeviceDecryptBackup_button2", true);
                        // With no such process running, the next click starts over from the COM
                        // step.
                        step = 0;
                    }
                }
                else
                {
                    // Closing is marshalled to the UI thread because this method runs on the
                    // worker.
                    Application.Current?.Dispatcher.Invoke(() =>
                     {
                         this.Close();
                     });
                }
            }
        }

        /// <summary>
        /// Invoke blocks the worker until the UI update finishes. When isNeedStartiTunes is true,
        /// the device-specific start tip is restored; when false, the tip that takes only the
        /// device type is shown.
        /// </summary>
        private void SetButtonContent(string contentKey,  bool isNeedStartiTunes)
        {
            if (!string.IsNullOrEmpty(contentKey))
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    this.ButtonStartiTunes.Content = LanguageResManager.GetResourceValue(contentKey);
                    if (isNeedStartiTunes)
                    {
                        if (deviceType.ToLower().Contains("iphone"))
                        {
                            this.TextTips.Text = string.Format(LanguageResManager.GetResourceValue("iosDeviceDecryptBackup_title1"), deviceName);
                        }
                        else
                        {
                            this.TextTips.Text = string.Format(LanguageResManager.GetResourceValue("iosDeviceDecryptBackup_title2"), deviceName, deviceType);
                        }
                    }
                    else
                    {
                        this.TextTips.Text = string.Format(LanguageResManager.GetResourceValue("iosDeviceDecryptBackup_title"), deviceType);
                    }
                });
            }
        }

        private void TextTips_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height > this.BorderText.ActualHeight)
            {
                // Grows the window past a 200 base by the amount the text exceeds the border's set
                // Height. For example, text 80 high with a border Height of 50 gives 230.
                this.Height = 200 + e.NewSize.Height - this.BorderText.Height;
            }
            else
            {
                this.Height = 200;
            }
        }
    }
}
