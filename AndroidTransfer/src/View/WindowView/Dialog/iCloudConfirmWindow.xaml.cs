/*
 * Code-behind for a status dialog whose text the caller can update and which can close itself
 * after a delay. UpdateTips either replaces operateTip at once and hides tips, or stores the
 * message and shows it in tips 0.2 seconds later through a one-shot DispatcherTimer. CloseWindow
 * likewise closes at once or after one second. Loaded raises LoadSucessEvent so the caller can
 * begin work once the window is up.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AndroidTransfer.Controls;

namespace AndroidTransfer.View.WindowView.Dialog
{

    /// <summary>
    /// iCloudConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudConfirmWindow : Window
    {
        /// <summary>
        /// Quick successive calls share this field, so every pending tick shows the most recent
        /// message. For example, calls with "A" then "B" within 0.2 s show "B" twice.
        /// </summary>
        private string _updateMessage;
        public delegate void LoadSuccessHandler();

        public event LoadSuccessHandler LoadSucessEvent;

        public iCloudConfirmWindow()
        {
            InitializeComponent();
        }

        private void MainPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSucessEvent?.Invoke();
        }

        public void UpdateTips(string message,bool _isUpdateOperateText=false)
        {
            if (_isUpdateOperateText)
            {
                if(System.Windows.Application.Current!= null)
                {
                    // Dispatcher.Invoke lets callers on other threads update the text; it blocks
                    // until the UI thread has applied the change.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        tips.Visibility = Visibility.Collapsed;
                        this.operateTip.Text = message;
                    });
                }
            }
            else
            {
                _updateMessage = message;
                // Each call makes its own timer, which fires only once because its tick handler
                // stops it and unsubscribes.
                DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.2) };
                _timer.Tick += _timer_Tick1;
                _timer.Start();
            }
        }

        private void _timer_Tick1(object sender, EventArgs e)
        {
            if (sender is DispatcherTimer timer)
            {
                timer.Stop();
                timer.Tick -= _timer_Tick1;
            }
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // A null or empty stored message leaves tips as it was.
                    if (!string.IsNullOrEmpty(_updateMessage))
                    {
                        this.tips.Visibility = Visibility.Visible;
                        tips.Text = _updateMessage;
                    }
                });
            }
        }
        public void CloseWindow(bool _isCloseImmediately=false)
        {
            if(_isCloseImmediately)
            {
                this.Close();
                return;
            }
            // The delayed path keeps the window visible for one second before the tick handler
            // closes it.
            DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += _timer_Tick;
            _timer.Start();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (sender is DispatcherTimer timer)
            {
                // Stopping and unsubscribing makes the timer one-shot, so Close is not called
                // again on later intervals.
                timer.Stop();
                timer.Tick -= _timer_Tick;
            }
            this.Close();
        }
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
