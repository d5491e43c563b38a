/*
 * Tracks the start-of-transfer ad. Load reports the view, stamps the open time and sets
 * ProgramCaches.isStartControlLoaded, which unload clears. The continue button reports a click and
 * then measures the time since load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;

namespace AndroidTransfer.View.ViewControl.BuyOptimize.First
{
    /// <summary>
    /// TransferStartControl.xaml 的交互逻辑
    /// </summary>
    public partial class TransferStartControl : UserControl
    {
        /// <summary>
        /// Guards the elapsed-time step so that only the first continue click on this instance
        /// takes it.
        /// </summary>
        private bool isSupported;
        private DateTime openTime;

        public TransferStartControl()
        {
            InitializeComponent();
        }

        private void StartTransferControl_SupportTimeEvent()
        {
            if (!isSupported)
            {
                isSupported = true;
                // Gives the seconds from load to the first click, rounded to two decimals; for
                // example, 3.456 s becomes 3.46.
                double s = (DateTime.Now - openTime).TotalSeconds;
                s = Math.Round(s, 2);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("start", "Ad annoy", "", "");
            openTime = DateTime.Now;
            ProgramCaches.isStartControlLoaded = true;
        }

        private void FreeTrialNowBtn_Click(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("start", "click to continue", "", "");
            StartTransferControl_SupportTimeEvent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ProgramCaches.isStartControlLoaded = false;
        }
    }
}
