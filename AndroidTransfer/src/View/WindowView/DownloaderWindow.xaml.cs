namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.ViewModel.WindowViewModel;
    using CloudModernUI.Windows.Controls;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Effects;
    using ToolsHelper.SysLog;

    public partial class DownloaderWindow : ModernWindow
    {
        DropShadowEffect shadowEffect;

        public DownloaderWindow()
        {
            InitializeComponent();
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the view model a back-reference to this window, only when the DataContext is a
            // DownloaderViewModel.
            if (this.DataContext is DownloaderViewModel)
            {
                (this.DataContext as DownloaderViewModel).downloaderWindow = this;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DragMove();
        }

        /// <summary>
        /// Closing is never cancelled. Every running process whose name contains "calriVioDownloader"
        /// is killed. Kill or ProcessName can throw, for example when a process exits after listing
        /// or access is denied. The exception is logged, and the loop stops, so later matches keep
        /// running.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Process[] arrProcess = Process.GetProcesses();
                if (arrProcess != null && arrProcess.Count() > 0)
                {
                    IEnumerable<Process> procs = arrProcess.Where( p => p.ProcessName.Contains("calriVioDownloader"));
                    if (procs != null && procs.Count() > 0)
                    {
                        foreach (Process p in procs)
                        {
                            p.Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get AnyTrans Processes Exception, message:" + ex.Message);
            }
        }
    }
}
