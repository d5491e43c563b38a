/*
 * Expandable search box whose typed text is debounced into a background search on the main
 * window's view model. The search button widens the border from 24 to 146 over 0.2 s; the cancel
 * button, losing focus with an empty box, or the control becoming hidden shrinks it back over 0.1
 * s. Each storyboard's completion handler applies the final styling and sets isOpened.
 * PreviewKeyDown caps input length and counts key presses, while two 0.5 s timers, one for
 * deletions and one for other keys, call SearchDataMethod once the count stops changing between
 * ticks. The main window's BuyBtn is hidden while expanded and restored from the registration
 * state after shrinking.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using AndroidTransfer.Model;
using AndroidTransfer;
using ToolsHelper;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.WindowViewModel;

namespace AndroidTransfer.View.CustomControl
{
    public partial class SearchControl : UserControl
    {
        /// <summary>
        /// Storyboard animating SearchBorder's width; replaced by each expand or shrink and cleared
        /// by the completion handler.
        /// </summary>
        Storyboard _doubleStoryboard;
        /// <summary>
        /// Debounce timers for typing and for deleting; each is null while idle, and a key press
        /// creates one only when none is running.
        /// </summary>
        private DispatcherTimer _enterTimer;
        private DispatcherTimer _removeTimer;
        /// <summary>
        /// Limit on input length, counted with spaces removed.
        /// </summary>
        private const int EnterMaxLength = 120;
        public SearchControl()
        {
            InitializeComponent();
        }

        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while isSearch is set, and an already open box is not expanded
            // again.
            if (this.isSearch) { return; }
            if (!this.isOpened) { this.ExpandSearchControlWidth(); }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(SearchControl_IsVisibleChanged);
        }

        private void SearchControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control closes, clears and shrinks the box; clearing Text here starts no
            // search because no key press reaches the debounce timers.
            if (!(bool)e.NewValue)
            {
                this.isOpened = false;
                this.SearchBorder.BorderBrush = LanguageResManager.GetBrushValue("SVGDefaultColor");
                this.CancelBtn.Visibility = Visibility.Collapsed;
                this.TxtboxSreach.Text = "";
                this.ReduceSearchControlWidth();
            }
        }

        #region 方法
        public void ExpandSearchControlWidth()
        {
            ProgramCaches caches = ProgramCaches.getInstence();
            if (caches.MainWindowObject != null)
            {
                // The buy button stays hidden while the box is expanded;
                // DoubleNewStoryboard_Completed restores it.
                caches.MainWindowObject.BuyBtn.Visibility = Visibility.Collapsed;
            }
            // Tag records the state for the mouse-over handlers, which apply hover styling only
            // while it is "Reduce".
            this.SearchBorder.Tag = "Expand";
            this.SearchBorder.BorderThickness = new Thickness(0);
            this._doubleStoryboard = new Storyboard();
            DoubleAnimation doubleAnimation = new DoubleAnimation(24, 146, new Duration(TimeSpan.FromSeconds(0.2)));
            Storyboard.SetTarget(doubleAnimation, this.SearchBorder);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Border.WidthProperty));
            this._doubleStoryboard.Children.Add(doubleAnimation);
            this._doubleStoryboard.Completed += new EventHandler(DoubleStoryboard_Completed);
            // SnapshotAndReplace starts from the current width and replaces any running width
            // animation, so an expand can interrupt a shrink.
            this.SearchBorder.BeginStoryboard(this._doubleStoryboard, HandoffBehavior.SnapshotAndReplace);
            this.CancelBtn.Visibility = Visibility.Visible;
        }
        public void ReduceSearchControlWidth()
        {
            this.SearchBorder.Tag = "Reduce";
            this._doubleStoryboard = new Storyboard();
            // The final corner radius, border and buy button state are applied by
            // DoubleNewStoryboard_Completed once this 0.1 s shrink ends.
            DoubleAnimation doubleAnimation = new DoubleAnimation(146, 24, new Duration(TimeSpan.FromSeconds(0.1)));
            Storyboard.SetTarget(doubleAnimation, this.SearchBorder);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Border.WidthProperty));
            this._doubleStoryboard.Children.Add(doubleAnimation);
            this._doubleStoryboard.Completed += new EventHandler(DoubleNewStoryboard_Completed);
            this.SearchBorder.BeginStoryboard(this._doubleStoryboard, HandoffBehavior.SnapshotAndReplace);
        }
        #endregion

        #region 方法

        /// <summary>
        /// Expand completion: applies the expanded corners and background, detaches itself from the
        /// current storyboard, removes that storyboard from SearchBorder and marks the box open,
        /// leaving isSearch false.
        /// </summary>
        private void DoubleStoryboard_Completed(object sender, EventArgs e)
        {
            this.SearchBorder.CornerRadius = new CornerRadius(10);
            this.SearchBorder.Background = LanguageResManager.GetBrushValue("MainDeviceCheckBoxOverBackground");
            this.isSearch = true;
            if (this._doubleStoryboard != null)
            {
                this._doubleStoryboard.Completed -= new EventHandler(DoubleStoryboard_Completed);
                this._doubleStoryboard.Remove(this.SearchBorder);
                this._doubleStoryboard = null;
            }
            this.isSearch = false;
            this.isOpened = true;
        }

        /// <summary>
        /// Shrink completion: restores the 1-pixel border, corner radius 15 and empty background,
        /// marks the box closed and shows the buy button only when the software is not registered.
        /// </summary>
        private void DoubleNewStoryboard_Completed(object sender, EventArgs e)
        {
            this.SearchBorder.CornerRadius = new CornerRadius(15);
            this.SearchBorder.BorderThickness = new Thickness(1);
            this.SearchBorder.Background = null;
            this.isSearch = true;
            if (this._doubleStoryboard != null)
            {
                this._doubleStoryboard.Completed -= new EventHandler(DoubleNewStoryboard_Completed);
                this._doubleStoryboard.Remove(this.SearchBorder);
                this._doubleStoryboard = null;
            }
            this.isSearch = false;
            this.isOpened = false;
            ProgramCaches caches = ProgramCaches.getInstence();
            if (caches.MainWindowObject != null)
            {
                caches.MainWindowObject.BuyBtn.Visibility = ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        #endregion

        /// <summary>
        /// keyDownCount counts key presses in the box; cacheKeyDown holds its value from the
        /// previous timer tick, so equal values mean no key was pressed for a whole interval.
        /// </summary>
        private int keyDownCount = 0;
        private int cacheKeyDown = 0;
        private void TxtboxSreach_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox)
            {
                #region 对输入内容长度限制
                string txtContent = (sender as TextBox).Text;
                if (!string.IsNullOrEmpty(txtContent)) { txtContent = txtContent.Replace(" ", ""); }
                // The check sees the text before this key is applied: at 120 non-space characters
                // a letter still passes and gives 121, after which only Delete, Backspace, Enter
                // and Space get through.
                if ((!string.IsNullOrEmpty(txtContent) ? txtContent.Length : 0) > EnterMaxLength)
                {
                    // While an input method is active the real key arrives in ImeProcessedKey.
                    Key pressedKey = e.Key == Key.ImeProcessed ? e.ImeProcessedKey : e.Key;
                    if (pressedKey == Key.Delete || pressedKey == Key.Back || pressedKey == Key.Enter || pressedKey == Key.Space)
                    {
                        e.Handled = false;
                    }
                    else { e.Handled = true; }
                }
                #endregion
                #region 输入内容发生变化后，开始计时
                // Deletion keys start the remove timer and reset both counters; any other key
                // starts the enter timer without resetting them.
                if (e.ImeProcessedKey == Key.Delete || e.Key == Key.Back || e.Key == Key.Delete)
                {
                    if (this._removeTimer == null)
                    {
                        this.cacheKeyDown = 0;
                        this.keyDownCount = 0;
                        this._removeTimer = new DispatcherTimer();
                        this._removeTimer.Tick += new EventHandler(this.OnRemoveTime);
                        this._removeTimer.Interval = TimeSpan.FromSeconds(0.5);
                        this._removeTimer.Start();
                    }
                }
                else
                {
                    if (this._enterTimer == null)
                    {
                        this._enterTimer = new DispatcherTimer();
                        this._enterTimer.Tick += new EventHandler(this.OnEnterTime);
                        this._enterTimer.Interval = TimeSpan.FromSeconds(0.5);
                        this._enterTimer.Start();
                    }
                }
                // Counted for every key, including keys blocked by the length limit.
                this.keyDownCount++;
                #endregion
            }
        }
        /// <summary>
        /// Example: deletes at 0, 0.2 and 0.4 s give keyDownCount 3; the 0.5 s tick finds
        /// cacheKeyDown 0 and stores 3, and the 1.0 s tick finds them equal, stops the timer and
        /// searches, even if the box is now empty.
        /// </summary>
        private void OnRemoveTime(object sender, EventArgs e)
        {
            if (this.keyDownCount > 0)
            {
                if (this.cacheKeyDown == this.keyDownCount)
                {
                    if (this._removeTimer != null)
                    {
                        this._removeTimer.Stop();
                        this._removeTimer = null;
                    }
                    this.txtSearch.Visibility = Visibility.Visible;
                    this.TxtboxSreach.Visibility = Visibility.Collapsed;
                    this.CancelBtn.Visibility = Visibility.Visible;
                    this.SearchDataMethod();
                }
                this.cacheKeyDown = this.keyDownCount;
            }
        }
        /// <summary>
        /// Same pause detection as OnRemoveTime, but the timer stops and the search runs only when
        /// the text without spaces is non-empty; otherwise ticking continues.
        /// </summary>
        private void OnEnterTime(object sender, EventArgs e)
        {
            if (this.keyDownCount > 0)
            {
                if (this.cacheKeyDown == this.keyDownCount)
                {
                    string txtContent = "";
                    if (!string.IsNullOrEmpty(TxtboxSreach.Text)) { txtContent = TxtboxSreach.Text.Replace(" ", ""); }
                    if (!string.IsNullOrEmpty(txtContent))
                    {
                        if (this._enterTimer != null)
                        {
                            this._enterTimer.Stop();
                            this._enterTimer = null;
                        }
                        // txtSearch stands in for the text box during the search;
                        // SearchDataMethod's worker swaps them back.
                        this.txtSearch.Visibility = Visibility.Visible;
                        this.TxtboxSreach.Visibility = Visibility.Collapsed;
                        this.CancelBtn.Visibility = Visibility.Visible;
                        this.SearchDataMethod();
                    }
                }
                this.cacheKeyDown = this.keyDownCount;
            }
        }

        /// <summary>
        /// The text is read and stripped of spaces on the UI thread, because WPF controls cannot be
        /// read from the worker thread.
        /// </summary>
        private void SearchDataMethod()
        {
            string searchText = this.TxtboxSreach.Text;
            if (!string.IsNullOrEmpty(searchText)) { searchText = searchText.Replace(" ", ""); }

            // The worker calls SearchScanData, waits 800 ms, then synchronously restores the text
            // box and clears isSearch through the application dispatcher; the restore is skipped
            // when Application.Current is null.
            new Thread(() =>
            {
                HomeMainViewModel homeMainVM = ProgramCaches.getInstence().MainWindowVM;
                if (homeMainVM != null)
                {
                    homeMainVM.SearchScanData(searchText);
                }
                Thread.Sleep(800);
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.txtSearch.Visibility = Visibility.Collapsed;
                        this.TxtboxSreach.Visibility = Visibility.Visible;
                        this.isSearch = false;
                    }));
                }
            }) { Name = "ScanDataThread" }.Start();
        }
        #region 变量
        /// <summary>
        /// Makes the search and cancel buttons ignore clicks; cleared by both storyboard
        /// completions and by SearchDataMethod's worker.
        /// </summary>
        private bool isSearch = false;
        /// <summary>
        /// True from an expand completing until a shrink completes or the box is reset.
        /// </summary>
        public bool isOpened = false;
        #endregion

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // The text is cleared before SearchDataMethod reads it, so the search runs with an
            // empty string.
            if (this.isSearch) { return; }
            this.isOpened = false;
            this.SearchBorder.BorderBrush = LanguageResManager.GetBrushValue("SVGDefaultColor");
            this.CancelBtn.Visibility = Visibility.Collapsed;
            this.TxtboxSreach.Text = "";
            this.ReduceSearchControlWidth();
            this.SearchDataMethod();
        }

        private void TxtboxSreach_GotFocus(object sender, RoutedEventArgs e)
        {
            this.SearchBorder.Visibility = Visibility.Visible;
            this.SearchBorder.BorderBrush = LanguageResManager.GetBrushValue("TextboxFocusedBorderBrush");
        }
        /// <summary>
        /// Only an empty box shrinks on focus loss; a box holding text stays expanded.
        /// </summary>
        private void TxtboxSreach_LostFocus(object sender, RoutedEventArgs e)
        {
            this.SearchBorder.BorderBrush = LanguageResManager.GetBrushValue("SVGDefaultColor");
            if (string.IsNullOrEmpty(TxtboxSreach.Text))
            {
                this.CancelBtn.Visibility = Visibility.Collapsed;
                this.ReduceSearchControlWidth();
            }
        }

        private void SearchBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover background applies only in the collapsed state; the expanded background comes
            // from DoubleStoryboard_Completed.
            if (this.SearchBorder.Tag.ToString() == "Reduce")
            {
                this.SearchBorder.Background = LanguageResManager.GetBrushValue("MainDeviceCheckBoxOverBackground");
            }
        }

        private void SearchBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.SearchBorder.Tag.ToString() == "Reduce")
            {
                this.SearchBorder.Background = null;
            }
        }

        /// <summary> 清理数据 </summary>
        public void CleanSearch()
        {
            // Resets only an open box holding text; it neither shrinks the box nor starts a
            // search, since setting Text here bypasses PreviewKeyDown.
            if (this.isOpened)
            {
                if (!string.IsNullOrEmpty(this.TxtboxSreach.Text))
                {
                    this.SearchBorder.BorderBrush = LanguageResManager.GetBrushValue("SVGDefaultColor");
                    this.CancelBtn.Visibility = Visibility.Collapsed;
                    this.TxtboxSreach.Text = "";
                }
            }
        }
    }
}
