/*
 * Collects a single name from the user (a playlist, album, folder or reminder-group name) and
 * passes it to subscribers through AddingContentEvent. One constructor creates a new item; the
 * other renames one and prefills the text box that matches the mode. SetTipsTitle picks the title
 * and tip from the menu category. On OK, Button_Click checks the input and cleans it with
 * CorrectFileName. It then swaps the form for a spinning wait view and raises the event, and the
 * public StopAnimation stops that spinner. IsCancel and InputValue give the outcome to whoever
 * opened the dialog.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using AndroidTransfer;
using System.Windows.Media.Animation;
using AndroidTransfer.Utilities;
namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// AddTextWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddTextWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        MenuItemCategory _menuItem;
        bool _isRename = false;
        bool _isReminderGroup = false;
        /// <summary>
        /// Only ImageButton_Click sets this to true, and accepted non-reminder input sets it to
        /// false; any other way of closing leaves the bool default of false.
        /// </summary>
        public bool IsCancel
        {
            get;
            set;
        }

        /// <summary>
        /// Only the non-reminder path of Button_Click assigns this, so in reminder-group mode it
        /// stays "" and the text goes straight into the event.
        /// </summary>
        public string InputValue {
            get;
            set;
        } = "";
        public delegate void AddingContentHandler(string addContent);
        public event AddingContentHandler AddingContentEvent;
        public AddTextWindow(MenuItemCategory menuItem)
        {
            this._menuItem = menuItem;
            InitializeComponent();
            // SetTipsTitle writes to named controls, so it must run after InitializeComponent.
            this.SetTipsTitle();
        }
        public AddTextWindow( string setValue, MenuItemCategory menuItem,bool isReminderGroup = false)
        {
            _isReminderGroup = isReminderGroup;
            this._menuItem = menuItem;
            InitializeComponent();
            // Set before SetTipsTitle so that the Playlists case picks the rename tip instead of
            // the create tip.
            this._isRename = true;
			this.SetTipsTitle();
            // For the System category, SetTipsTitle has just filled txtContent with a default
            // name, and the non-reminder branch here overwrites it with setValue.
            if (isReminderGroup)
            {
                this.ReminderGroupText.Text = setValue;
            }
            else
            {
                this.txtContent.Text = setValue;
            }
        }
        /// <summary>
        /// 根据菜单不同显示不同的标题和提示
        /// </summary>
        void SetTipsTitle()
        {
            if (this._menuItem == MenuItemCategory.Playlists)
            {
                this.txtTitle.Text = LanguageResManager.GetResourceValue("Playlist_id_2");
                if (this._isRename)
                {
                    this.txtTips.Text = LanguageResManager.GetResourceValue("Playlist_id_15");
                }
                else
                {
                    this.txtTips.Text = LanguageResManager.GetResourceValue("Playlist_id_14");
                }
            }
            else if (this._menuItem == MenuItemCategory.MyAlbums
                || this._menuItem == MenuItemCategory.Photos)
            {
                this.txtTitle.Text = LanguageResManager.GetResourceValue("PhotoView_id_3");
            }
            else if (this._menuItem == MenuItemCategory.System)
            {
                this.txtTitle.Text = LanguageResManager.GetResourceValue("List_Header_id_Name") + ":";
                this.txtContent.Text = LanguageResManager.GetResourceValue("Common_id_19");
            }
        }
        /// <summary>
        /// The reminder-group branch only rejects an empty string, so whitespace-only text is
        /// accepted there. The other branch rejects blank text both before and after cleaning.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_isReminderGroup)
            {
                if (string.IsNullOrEmpty(ReminderGroupText.Text))
                {
                    return;
                }
                this.ContentPanel.Visibility = Visibility.Hidden;
                WaitBorder.Visibility = Visibility.Visible;
                this.StartWaitAnimation();
                if (this.AddingContentEvent != null)
                {
                    this.AddingContentEvent(this.ReminderGroupText.Text);
                }
            }
            else
            {
                // Nothing here sets this to true, so each "&& !isPhotoEmpty" below reduces to the
                // plain whitespace test.
                bool isPhotoEmpty = false;
                // The message is shown before validation; txtContent_TextChanged collapses it
                // again as soon as the text becomes non-blank.
                if (this._menuItem == MenuItemCategory.Photos)
                {
                    lb_msg.Text = LanguageResManager.GetResourceValue("photoView_id_10");
                    lb_msg.Visibility = Visibility.Visible;
                }

                if (this._menuItem == MenuItemCategory.System)
                {
                    lb_msg.Text = LanguageResManager.GetResourceValue("FileManagerCreateFolderFailed");
                    lb_msg.Visibility = Visibility.Visible;

                }
                if (string.IsNullOrWhiteSpace(this.txtContent.Text) && !isPhotoEmpty)
                {
                    return;
                }
                else { InputValue = ToolsHelper.Tool.Tools.CorrectFileName(txtContent.Text); }
                // Checked a second time because CorrectFileName's result, not the raw text, is
                // what gets sent. Input that comes back blank after cleaning is dropped without
                // closing.
                if (string.IsNullOrWhiteSpace(this.InputValue) && !isPhotoEmpty)
                {
                    return;
                }
                IsCancel = false;
                // MyAlbums closes right away and still raises the event afterwards. Every other
                // category keeps the window open behind the spinner while handlers run.
                if (this._menuItem == MenuItemCategory.MyAlbums)
                {
                    this.Close();
                }
                else
                {
                    this.ContentPanel.Visibility = Visibility.Hidden;
                    this.WaitBorder.Visibility = Visibility.Visible;
                    this.StartWaitAnimation();
                }
                if (this.AddingContentEvent != null)
                {
                    this.AddingContentEvent(this.InputValue);
                }
            }
        }

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            IsCancel = true;
            this.Close();
        }

        /// <summary>
        /// 开始等待窗口的动画
        /// </summary>
        private void StartWaitAnimation()
        {
            // A new storyboard is built on each call. With only To set, the angle runs from its
            // current value to 360 over one second and repeats forever. The
            // "RenderTransform.Angle" path expects rotateEllipse to carry a transform with an
            // Angle property.
            rotateStoryboard = new Storyboard();
            DoubleAnimation rotatean = new DoubleAnimation();
            rotatean.To = 360;
            rotatean.Duration = System.TimeSpan.FromSeconds(1);
            rotateEllipse.RenderTransformOrigin = new Point(0.5, 0.5);
            Storyboard.SetTarget(rotatean, rotateEllipse);
            Storyboard.SetTargetProperty(rotatean, new PropertyPath("RenderTransform.Angle"));
            rotateStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            rotateStoryboard.Children.Add(rotatean);
            // It is begun as controllable (the last argument is true), which is what lets
            // StopAnimation call Stop(rotateEllipse) on it later.
            rotateEllipse.BeginStoryboard(rotateStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Holds the running spinner so StopAnimation can reach it; each StartWaitAnimation call
        /// replaces it.
        /// </summary>
        private Storyboard rotateStoryboard = null;
        /// <summary>
        /// 停止动画
        /// </summary>
        public void StopAnimation()
        {
            // The null check and the reset make repeated calls, or calls made before any start, do
            // nothing.
            if (rotateStoryboard != null)
            {
                rotateStoryboard.Stop(rotateEllipse);
                rotateStoryboard = null;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Loaded runs after the constructor, so the tip text set here replaces any tip
        /// SetTipsTitle wrote.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isReminderGroup)
            {
                if (PlaylistPanel != null)
                {
                    PlaylistPanel.Visibility = Visibility.Collapsed;
                }
                if (ReminderGroupPanel != null)
                {
                    ReminderGroupPanel.Visibility = Visibility.Visible;
                    this.txtTips.Text = LanguageResManager.GetResourceValue("iCloud_add_newList_tips");
                }
            }
            else
            {
                this.txtTips.Text = LanguageResManager.GetResourceValue("MSG_Loading");
            }
        }

        /// <summary>
        /// Only txtContent drives the OK button; typing in ReminderGroupText never changes
        /// BtnOk.IsEnabled.
        /// </summary>
        private void txtContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtContent.Text))
            {
                BtnOk.IsEnabled = false;
            }
            else {
                BtnOk.IsEnabled = true;
                lb_msg.Visibility = Visibility.Collapsed;
            }
        }
    }
}
