/*
 * Hosts the media-download page: the user enters or copies a web address, the view model held in
 * DataContext analyzes it, the results show in a virtualized, paged list, and chosen items
 * download to a PC folder or a connected Android device. Button handlers gather UI state such as
 * coordinates, menu choices and the URL text, then call into AnalyzeMediaViewModel. Main-window
 * state is read and changed through the ProgramCaches singleton. Panels switch by storyboards
 * built in code that animate Margin or Opacity; the fields that hold them are stopped and cleared
 * in their Completed handlers. Clipboard monitoring starts in the constructor, but its handler
 * does nothing until Loaded sets isLoaded. ShowDownLoadComplete always opens the register prompt
 * and its countdown before sliding the completion panel in.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Resources.XamlRes;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.ActivityTool;
using AndroidTransfer.Utilities.SwitchControlAnimation;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AndroidMover;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.DownLoadMedia;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.VirutalPanel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.ViewControl.DownLoadFunc
{
    public partial class AnalyzeMediaControl : UserControl
    {
        public bool isResultPanelOpened = false;
        /// <summary>
        /// Set true by LoadDetailInfo_Click and cleared by SearchResultBack_Click. Together with
        /// isResultListViewOpened it makes downloadBtn_Click read the URL from
        /// P_ResultPanelSearchText instead of urlTxt.
        /// </summary>
        public bool isDetailPanelOpened = false;
        public bool isResultListViewOpened = false;
        /// <summary>
        /// Set in UserControl_Loaded; until then ClipboardMonitor_OnClipboardChange returns at
        /// once, so clipboard changes made before the control is shown never reach the view model.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Completion border returned by getCompleteBorder; ShowDownLoadComplete slides it up into
        /// view and closeDownLoadComplete_Click slides it back down.
        /// </summary>
        private Border tempBorder;
        private bool? isUs;
        /// <summary>
        /// Only ever set to true (culture "ar-AR") or null in UserControl_Loaded, so
        /// ShowDownLoadComplete tests for true rather than for false.
        /// </summary>
        private bool? isAr;
        /// <summary>
        /// Text shown inside the completion panel. UserControl_Loaded and
        /// DownLoadPanelMoveToHideBorder pass it to ShowDownLoadComplete, which clears it again to
        /// null.
        /// </summary>
        public TextBlock tempTextBlock = null;
        /// <summary>
        /// One animation object reused for every one-second tick of the register countdown;
        /// OpenWaitNumber configures it and OnCircleRoundAnimation_Completed restarts it.
        /// </summary>
        private DoubleAnimation _circleRoundAnimation = new DoubleAnimation();
        /// <summary>
        /// Seconds left on the countdown. EnterHarassmentView resets it to 10 and each completed
        /// one-second animation lowers it by one until it reaches zero.
        /// </summary>
        private int _limitCount = 10;
        /// <summary>
        /// Looping progress storyboards keyed by each WrapPanel's Tag text, so the storyboard can
        /// be found and removed when that panel becomes hidden.
        /// </summary>
        private Dictionary<string, Storyboard> storyboardDict = new Dictionary<string, Storyboard>();
        #region Animation
        /// <summary>
        /// Storyboards are kept in fields so their Completed handlers can detach, stop and null
        /// them; SwithHarassmentToRight treats a null _rightSlideStoryboard as meaning no slide is
        /// running.
        /// </summary>
        private Storyboard _downloadPanelToTopSlideStoryboard;
        private Storyboard _downloadPanelmovetoHideStoryboard;
        /// <summary>
        /// Set true when StartSwitchToDownLoadPanelView slides the download list in and false in
        /// DownLoadPanelMoveToHideBorder.
        /// </summary>
        public bool isDownloadCompletePanelOpened = false;
        private Storyboard _leftSlideStoryboard;
        private Storyboard _rightSlideStoryboard;
        private Storyboard _opacityStoryboard;
        private Storyboard _freeTryStoryboard;
        private Storyboard _moveRightStoryboard;
        private Storyboard _movetoHideStoryboard;
        /// <summary>
        /// BtnRightNext_Click acts only when this reaches 1; OnNextTransferView resets it to 0 so
        /// the arrow works again next time.
        /// </summary>
        private int clicknum = 0; // 统计右下角按钮点击次数
        private Storyboard _downloadPanelVisibleStoryboard;
        private Storyboard _downloadCompleteStoryboard;
        private Storyboard _closeCompleteStoryboard;
        /// <summary>
        /// ScrollViewer of AnylyzeList, cached by AnylyzeList_ScrollChanged; SetScrollBar does
        /// nothing while it is still null.
        /// </summary>
        private ScrollViewer sv;
        /// <summary>
        /// Assigned in ListViewItemPanel_Loaded and resized by CalculateItemWidth;
        /// SearchResultItemPanel_SizeChanged skips recalculation until it is set.
        /// </summary>
        private VirtualWrapPanel vp; //虚拟化Row
        /// <summary>
        /// Minimum tile size for the result grid; CalculateItemWidth only ever widens tiles from
        /// this base to fill leftover width.
        /// </summary>
        private double defaultItemWidth = 200;
        private double defaultItemHeight = 179;
        /// <summary>
        /// Current state of the next-page panel. Starting as true makes the first
        /// AnimationNextPagePanel(true) a no-op.
        /// </summary>
        private bool isOpened = true;
        private bool isRsultListViewFromLeftOpen;
        #endregion
        /// <summary>
        /// Clipboard listening begins here, before the control is loaded; the isLoaded flag holds
        /// events back until UserControl_Loaded runs.
        /// </summary>
        public AnalyzeMediaControl()
        {
            this.InitializeComponent();
            ListenClipboardContent();
        }

        /// <summary>
        /// The static monitor is stopped only when this instance is finalized, which happens on the
        /// garbage collector's finalizer thread at no fixed time.
        /// </summary>
        ~AnalyzeMediaControl()
        {
            ClipboardMonitor.Stop();
        }

        #region DownloadPage
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every overlaid panel is resized to the whole control so each one covers the page
            // when it slides in over the others.
            double currwidth = e.NewSize.Width;
            double currheight = e.NewSize.Height;
            
            mainGrid.Width = currwidth;
            mainGrid.Height = currheight;
            this.transferPanel.Height = currheight;
            this.transferPanel.Width = currwidth;
            this.completePanel.Width = currwidth;
            this.completePanel.Height = currheight;
            this.completePanel_Other.Width = currwidth;
            this.completePanel_Other.Height = currheight;
            this.analyzePanel.Height = currheight;
            this.analyzePanel.Width = currwidth;
            this.Splitter.Width = currwidth;
            // The icon column is fixed at 154; the rest is split by ratio. For example, a width of
            // 1154 leaves 1000, giving 600 for the text column and 430 for the progress column.
            this.iconDownLoadColumn.Width = 154;
            this.txtDownLoadColumn.Width = (currwidth - 154) * 0.6;
            this.ProgressColumn.Width = (currwidth - 154) * 0.43;
            this.noDataControl.Width = currwidth;
            // The placeholder leaves room for the list header, so its height is the control height
            // minus the header's actual height.
            this.noDataControl.Height = currheight- downloadListTop.ActualHeight;
            downloadPanel.Width = currwidth;
            downloadPanel.Height = currheight;
            // A panel with Opacity 0 still takes mouse input in WPF, so a faded-out download panel
            // is also set Hidden to stop it covering the analyze page.
            if (downloadPanel.Opacity==0)
            {
                this.downloadPanel.Visibility = Visibility.Hidden;
            }
            // Re-applies the cached ScrollViewer's current offset after the layout change.
            SetScrollBar();
        }

        private void operateBtn_Click(object sender, RoutedEventArgs e)
        {
            // The menu is rebuilt on each click so its device entries match the devices connected
            // right now.
            CreateCategoryMenuItems();
            SavePathCheckbox.ContextMenu.Width = 160;
            SavePathCheckbox.ContextMenu.IsOpen = true;
        }

        public void CreateCategoryMenuItems()
        {
            // Application.Current is null during shutdown; returning avoids touching the
            // dispatcher then.
            if (Application.Current == null)
                return;
            // The menu is built on the UI thread and replaces SavePathCheckbox's ContextMenu,
            // opening below the checkbox shifted 40 up and 10 left.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {

                var menu = new ContextMenu();
                menu.Width = 160;
                menu.Style = TryFindResource("DownLoadCheckboxContextMenu") as Style;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.PlacementTarget = this.SavePathCheckbox;
                menu.VerticalOffset = -40;
                menu.HorizontalOffset = -10;
                CommonCreateMenuItems(menu);
                SavePathCheckbox.ContextMenu = menu;
            }));
        }

        private void CommonCreateMenuItems(ContextMenu contextMenu)
        {
            // Adds one item per Android device that has a serial number, then a separator, then
            // the fixed destinations from vm.DownLoadToType. Each item's DataContext is a
            // DownLoadToModel that OnMenuItemClick reads back.
            if (this.DataContext is AnalyzeMediaViewModel)
            {
                var vm = this.DataContext as AnalyzeMediaViewModel;
                if (vm != null)
                {
                    var main = ProgramCaches.getInstence().MainWindowVM;
                    if (main.MenuTabControlVM != null)
                    {
                        // Only tabs marked as Android devices are considered; if none exist,
                        // neither device items nor the separator are added.
                        var deviceList = main.MenuTabControlVM.DeviceCollection
                            .Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice)
                            .ToList();
                        if (deviceList != null && deviceList.Count>0)
                        {
                            foreach (var device in deviceList)
                            {
                                // Devices without an _arDevice or with an empty serial number get
                                // no menu entry, although the separator below is still added
                                // whenever the filtered list is non-empty.
                                if (device._arDevice!=null && !string.IsNullOrEmpty(device._arDevice.SerialNumber))
                                {
                                    var downLoadToModel = new DownLoadToModel();
                                    downLoadToModel.DisplayType = device.DeviceName;
                                    downLoadToModel.DownloadType = DownLoadType.ToDevice;
                                    downLoadToModel.ToAndroidDeviceObject = device._arDevice;
                                    MenuItem manyMenuItem = new MenuItem();
                                    manyMenuItem.DataContext = downLoadToModel;
                                    manyMenuItem.Header = downLoadToModel.DisplayType;
                                    manyMenuItem.Style = this.TryFindResource("downloadMenuItemStyle") as Style;
                                    manyMenuItem.Click += OnMenuItemClick;
                                    contextMenu.Items.Add(manyMenuItem);
                                }
                            }
                            Separator separator = new Separator();
                            separator.BorderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                            separator.BorderThickness = new Thickness(0,1,0,0);
                            contextMenu.Items.Add(new Separator());
                        }
                    }
                    foreach (DownLoadToModel downLoadToModel in vm.DownLoadToType)
                    {
                        MenuItem manyMenuItem = new MenuItem();
                        manyMenuItem.DataContext = downLoadToModel;
                        manyMenuItem.Header = downLoadToModel.DisplayType;
                        manyMenuItem.Style = this.TryFindResource("downloadMenuItemStyle") as Style;
                        manyMenuItem.Click += OnMenuItemClick;
                        contextMenu.Items.Add(manyMenuItem);
                    }
                }
            }
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Applies the chosen destination to the view model. Device entries take the device
            // name as the label. The Other entry opens a folder picker, and cancelling it leaves
            // the current choice untouched. Any other entry takes its display text.
            if (!(this.DataContext is AnalyzeMediaViewModel)) return;
            var playerVM = this.DataContext as AnalyzeMediaViewModel;
            if (playerVM != null)
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem.DataContext is DownLoadToModel)
                {
                    var downLoadToModel = (DownLoadToModel)menuItem.DataContext;
                    if (downLoadToModel != null)
                    {
                        if (downLoadToModel.DownloadType == DownLoadType.ToDevice)
                        {
                            playerVM.CurrentDownLoadStr = downLoadToModel.DisplayType;
                            playerVM.CurrentDownLoadType = downLoadToModel;
                            return;
                        }
                        else if (downLoadToModel.DownloadType == DownLoadType.Other)
                        {
                            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                            // Only an OK result stores the path; on cancel the method ends with no
                            // change to CurrentDownLoadStr or CurrentDownLoadType.
                            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                downLoadToModel.DownLoadPath = dlg.SelectedPath;
                                // The pattern matches a bare drive root: one capital letter, a
                                // colon and a backslash. "D:\" becomes the label "D:", while
                                // "D:\Videos" fails the match and is labelled by GetDirectoryName.
                                if (System.Text.RegularExpressions.Regex.IsMatch(dlg.SelectedPath, @"^[A-Z]{1}:\\$"))
                                {
                                    playerVM.CurrentDownLoadStr = downLoadToModel.DownLoadPath.Replace("\\", "");
                                }
                                else
                                {
                                    playerVM.CurrentDownLoadStr = playerVM.GetDirectoryName(downLoadToModel.DownLoadPath);
                                }
                                playerVM.CurrentDownLoadType = downLoadToModel;
                                return;
                            }
                        }
                        else
                        {
                            playerVM.CurrentDownLoadStr = downLoadToModel.DisplayType;
                            playerVM.CurrentDownLoadType = downLoadToModel;
                        }
                    }
                }
            }
        }

        public void SaveDownLoadPathSettings(string downloadPath)
        {
            // Reads the export-settings plist, inserts or overwrites the "DownLoadToPCPath" entry,
            // then deletes the file and writes the whole dictionary back as a binary plist.
            string plistPath = ToolsHelper.Tool.CommonTools.GetExportSettingConfig();
            Dictionary<string, object> settingData = null;
            try
            {
                settingData = ToolsHelper.Tool.CommonTools.ReadExportSettingConfig(plistPath);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read config error:" + ex.ToString());
            }
            // A read error or a null result is logged and nothing is written, so the stored path
            // stays as it was.
            if (settingData == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Setting Plist Data Is Null");
                return;
            }
            if (settingData.ContainsKey("DownLoadToPCPath"))
            {
                settingData["DownLoadToPCPath"] = downloadPath;
            }
            else
            {
                settingData.Add("DownLoadToPCPath", downloadPath);
            }
            try
            {
                // The old file is removed before writing; if writeBinary then throws, the
                // exception is only logged and the file is already gone.
                if (System.IO.File.Exists(plistPath))
                {
                    System.IO.File.Delete(plistPath);
                }

                ToolsHelper.Plist.PListReadWrite.writeBinary(settingData, plistPath);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Save Setting Config Is Error. Exception:" + ex.Message);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the empty-list placeholder, subscribes to language changes and opens the
            // clipboard gate.
            var noData = new NoDataControl(MenuItemCategory.DownLoadVideo);
            noDataControl.Content = noData;
            RadioNotification.getInstence().UpdateLanguageEvent+= radioNotification_UpdateLanguageEvent;
            isLoaded = true;

            if (this.DataContext is AnalyzeMediaViewModel)
            {
                var vm = this.DataContext as AnalyzeMediaViewModel;
                if (vm != null)
                {
                    this.P_DownloadSaveTo.DataContext = vm;

                    // A completion that was flagged while the control was not loaded is shown now.
                    // The flag is cleared first, and nothing is shown if no text block was stored.
                    if (vm.isShowDownLoadComplete)
                    {
                        vm.isShowDownLoadComplete = false;
                        if (tempTextBlock != null)
                        {
                            ShowDownLoadComplete(true, tempTextBlock);
                        }
                    }
                }
            }
            var lan = LanguageResManager.Culture;
            // isAr is only updated for a non-empty culture; any culture other than "ar-AR" sets it
            // back to null.
            if (!string.IsNullOrEmpty(lan))
            {
                if (lan == "ar-AR")
                    isAr = true;
                else
                    isAr = null;
            }
            // When the download list is already visible on load, the main window gets a one-pixel
            // bottom border under its top bar, as StartSwitchToDownLoadPanelView sets.
            if (downloadPanel.Opacity != 0)
            {
                var mainWindow = ProgramCaches.getInstence().MainWindowVM;
                if (mainWindow != null)
                    mainWindow.TopBorderThickness = new Thickness(0d, 0, 0, 1d);
            }
        }

        private void closeDownLoadList_Click(object sender, RoutedEventArgs e)
        {
            // Closing the download list re-enables the main window's download button, removes the
            // top-bar border and slides the list away.
            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel vm = program.MainWindowVM;
            if (vm == null)
                return;
            var mainView = program.MainWindowObject;
            if (mainView != null)
                mainView.downLoadBtn.IsEnabled = true;
            vm.TopBorderThickness = new Thickness(0, 0, 0, 0);
            DownLoadPanelMoveToHideBorder();
        }

        private void radioNotification_UpdateLanguageEvent()
        {
            // The event may come from any thread, so all text updates run through the dispatcher;
            // nothing happens once the application is shutting down.
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.choosePathTextTips.Text = LanguageResManager.GetResourceValue("DownLoadPage_ChoosePath_Tips");

                if (this.DataContext is AnalyzeMediaViewModel)
                {
                    var vm = this.DataContext as AnalyzeMediaViewModel;
                    // The plural resource key is used when the list holds more than one item.
                    // Three items give the "Tips" key formatted with 3 and the size string of
                    // vm.AllListSize; one or zero items use the "Tip" key.
                    DetailsTip.Text = string.Format(LanguageResManager.GetResourceValue(ProgressList.Items.Count > 1 ? "MD_DownloadCenter_ListDetail_Tips" : "MD_DownloadCenter_ListDetail_Tip"),
                        ProgressList.Items.Count,
                        ToolsHelperView.GetFileSizeString(vm.AllListSize, 0, false));//计数器语言刷新
                    if (vm.IsNormalImgVisibility == Visibility.Visible)
                        vm.DownLoadTxtTips = LanguageResManager.GetResourceValue("iCloudBackup_View_Tips2");
                    else
                        vm.DownLoadTxtTips = LanguageResManager.GetResourceValue("downloadpagebtnAnalyze_id");
                    vm.SetDownloadListCountTipText();
                    // Entries that carry a ResourceKeyName are re-localized; entries without one,
                    // such as device names, keep their text.
                    if (vm.DownLoadToType != null && vm.DownLoadToType.Count > 0)
                    {
                        foreach (var down in vm.DownLoadToType)
                        {
                            if (!string.IsNullOrEmpty(down.ResourceKeyName))
                            {
                                down.DisplayType = LanguageResManager.GetResourceValue(down.ResourceKeyName);
                            }
                        }
                    }
                    //重置切换语言后默认下载路径
                    vm.CurrentDownLoadStr = LanguageResManager.GetResourceValue(vm.CurrentDownLoadType.ResourceKeyName);

                    //切换大小语言刷新
                    foreach (var process in vm.VideoProcessList)
                    {
                        // Each row's size text is reformatted with two decimals in the new
                        // language.
                        process.Size = ToolsHelperView.GetFileSizeString(process.FileSize, 2, true);
                    }
                    // The path hint switches to the audio wording when the selected media has
                    // audio streams but no video streams.
                    if (vm.SelectedMedia != null)
                    {
                        if (vm.SelectedMedia.VideoList.Count == 0 && vm.SelectedMedia.AudioList.Count > 0)
                        {
                            this.choosePathTextTips.Text = LanguageResManager.GetResourceValue("DownLoadPage_ChoosePath_Tips1");
                        }
                        else
                        {
                            this.choosePathTextTips.Text = LanguageResManager.GetResourceValue("DownLoadPage_ChoosePath_Tips");
                        }
                    }
                }
            }));

        }

        /// <summary>
        /// 打开下载界面
        /// </summary>
        public void StartSwitchToDownLoadPanelView()
        {
            // Opening the list disables the main window's download button so it cannot be pressed
            // again while the list is shown; closeDownLoadList_Click turns it back on.
            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel vm = program.MainWindowVM;
            if (vm == null)
                return;
            vm.TopBorderThickness = new Thickness(0, 0, 0, 1d);
            program.MainWindowObject.downLoadBtn.IsEnabled = false;
            var tempVM = this.DataContext as AnalyzeMediaViewModel;
            if (tempVM != null)
            {
                // IsHasData is the placeholder's visibility: collapsed when rows exist, visible
                // when the list is empty.
                if (tempVM.VideoProcessList.Count > 0)
                {
                    tempVM.IsHasData = Visibility.Collapsed;
                }
                else
                {
                    tempVM.IsHasData = Visibility.Visible;
                }
            }
            // If either completion panel is fully shown, the completion flow runs again instead of
            // sliding the download list in.
            if (completePanel.Opacity == 1 || completePanel_Other.Opacity == 1)
            {
                ShowDownLoadComplete(false);
                return;
            }
            isDownloadCompletePanelOpened = true;
            SwitchAnimationManager.GetInstance().AnimationHarassmentControl(downloadPanel, true);
        }

        private void downloadPanelToTopSlideStoryboard_Completed(object sender, EventArgs e)
        {
            // Detaching the handler before stopping keeps it from running again, and nulling the
            // field lets a later slide build a fresh storyboard.
            if (_downloadPanelToTopSlideStoryboard != null)
            {
                _downloadPanelToTopSlideStoryboard.Completed -= downloadPanelToTopSlideStoryboard_Completed;
                _downloadPanelToTopSlideStoryboard.Stop();
                _downloadPanelToTopSlideStoryboard = null;
            }
        }

        private void DownLoadPanelMoveToHideBorder()
        {
            // When the view model has a pending completion and a stored text block, the download
            // list is hidden at once and the completion panel is shown instead of playing the hide
            // slide. If the flag is set but no text block is stored, nothing happens beyond
            // clearing the open flag.
            isDownloadCompletePanelOpened = false;
            if (this.DataContext is AnalyzeMediaViewModel)
            {
                var vm = this.DataContext as AnalyzeMediaViewModel;
                if (vm != null)
                {
                    if (vm.isShowDownLoadComplete)
                    {
                        if (tempTextBlock != null)
                        {
                            downloadPanel.Opacity = 0;
                            downloadPanel.Visibility = Visibility.Hidden;
                            vm.isShowDownLoadComplete = false;
                            ShowDownLoadComplete(false, tempTextBlock);
                        }
                    }
                    else
                    {
                        // The analyze page is made opaque again before the download list slides
                        // away, so it is ready underneath.
                        this.analyzePanel.Opacity = 1;
                        SwitchAnimationManager.GetInstance().AnimationHarassmentControl(downloadPanel, false);
                    }
                }
            }
        }

        private void downloadPanelmovetoHideStoryboard_Completed(object sender, EventArgs e)
        {
            // Setting Opacity to 0 also lets UserControl_SizeChanged keep the panel Hidden on
            // later resizes.
            downloadPanel.Opacity = 0;
            if (_downloadPanelmovetoHideStoryboard != null)
            {
                _downloadPanelmovetoHideStoryboard.Completed -= downloadPanelmovetoHideStoryboard_Completed;
                _downloadPanelmovetoHideStoryboard.Stop();
                _downloadPanelmovetoHideStoryboard = null;
            }
        }

        public void CreateElipsAnimation(CheckBox checkBox)
        {
            try
            {
                // Takes the checkbox's top-left corner in window coordinates and subtracts the
                // left panel width, giving the fly-to-download start point. For example, (500,
                // 300) with a 200-wide left panel becomes (300, 300). Any exception from the
                // transform is logged and no animation plays.
                Window window = Window.GetWindow(checkBox);
                var genTransform = checkBox.TransformToAncestor(window);//获取相对父窗口坐标
                if (genTransform != null)
                {
                    Point toolBtnTransform = genTransform.Transform(new Point(0, 0));
                    double leftWidth = ProgramCaches.getInstence().MainWindowObject.leftPanelWidth;
                    toolBtnTransform = new Point(toolBtnTransform.X - leftWidth, toolBtnTransform.Y);
                    MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
                    if (mainWindow != null)
                        mainWindow.CreatDownLoadAnimation(toolBtnTransform);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("TransformToAncestor generaltransform exception:" + ex.Message);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The download button in a result tile. It starts the fly animation from the button's
            // raw window coordinates and then asks the view model to download that VideoEntity.
            if (this.DataContext is AnalyzeMediaViewModel)
            {
                var vm = this.DataContext as AnalyzeMediaViewModel;
                if (vm != null)
                {
                    if (sender is Button)
                    {
                        var btn = sender as Button;
                        if (btn.DataContext != null && btn.DataContext is VideoEntity)
                        {
                            // Counts the entries currently in the DownLoading state; when exactly
                            // nine are running, a limit dialog is shown and no new download
                            // starts.
                            var processList = vm.VideoProcessList.Where(video => video.DownloadState == DownLoadMeidaState.DownLoading);
                            if (processList != null && processList.Count() == 9)
                            {
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("DownLoadVideo_LimitTips"), ButtonType.Ok, false, imageType: ImageType.Alert);
                                return;
                            }
                            var video = btn.DataContext as VideoEntity;//视频切换
                            if (video != null)
                            {
                                Window window = Window.GetWindow(btn);
                                var btnTransform = btn.TransformToAncestor(window).Transform(new System.Windows.Point(0, 0));
                                ProgramCaches.getInstence().MainWindowObject.CreatDownLoadAnimation(btnTransform);
                                vm.DownloadCommandMethod(video);
                            }
                        }
                    }
                }
            }
        }

        private void todeviceBtn_Click(object sender, RoutedEventArgs e)
        {
            // Sends an already downloaded item to a device. With no device entries it offers to
            // connect one. With a single entry it uses the current device once its details are
            // loaded. With several entries it sends straight to the only ready Android device, or
            // lets the user pick from a popup menu when there are more.
            if (this.DataContext is AnalyzeMediaViewModel)
            {
                var vm = this.DataContext as AnalyzeMediaViewModel;
                if (vm != null)
                {
                    if (sender is ImageBtnControl)
                    {
                        var btn = sender as ImageBtnControl;
                        VideoProcess video = btn.DataContext as VideoProcess;
                        if (video != null)
                        {
                            var main = ProgramCaches.getInstence().MainWindowVM;
                            if (main != null)
                            {
                                var menuTabControl = main.MenuTabControlVM;
                                if (menuTabControl != null && menuTabControl.DeviceCollection != null && menuTabControl.DeviceCollection.Count > 0)
                                {
                                    if (menuTabControl.DeviceCollection.Count == 1)
                                    {
                                        // With exactly one entry in the collection, the current
                                        // device object is used without checking its MenuTabEnum.
                                        var singleDevice = main.MenuTabControlVM.GetCurrAndroidDeviceObject();
                                        if (singleDevice.IsDeviceDetailEnable)
                                        {
                                            video.ToAndroidDeviceObject = singleDevice._arDevice;
                                            video.IsImportToDevice = true;
                                            vm.ToDevice(video);
                                        }
                                        else
                                        {
                                            // When the single device's details are still loading,
                                            // the user is told to wait and nothing is sent.
                                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_Loading_devicedata"), ButtonType.Ok, false, imageType: ImageType.Alert);
                                        }
                                    }
                                    else if (menuTabControl.DeviceCollection.Count > 1)
                                    {
                                        // Only Android entries whose details have loaded count as
                                        // targets; if just one qualifies, the item goes there with
                                        // no menu.
                                        var deviceList = menuTabControl.DeviceCollection.Where(device => device.IsDeviceDetailEnable && device.MenuTypeEnum == MenuTabEnum.AndroidDevice).ToList();
                                        List<DownLoadToModel> menuItems = new List<DownLoadToModel>();
                                        if (deviceList != null && deviceList.Count > 0)
                                        {
                                            if (deviceList.Count == 1)
                                            {
                                                video.ToAndroidDeviceObject = deviceList.First()._arDevice;
                                                video.IsImportToDevice = true;
                                                // The item's DownloadTypeModel, when present, is
                                                // pointed at the same device so both describe one
                                                // destination.
                                                if (video.DownloadTypeModel!=null)
                                                {
                                                    video.DownloadTypeModel.ToAndroidDeviceObject = deviceList.First()._arDevice;
                                                }
                                                vm.ToDevice(video);
                                                return;
                                            }
                                            foreach (var device in deviceList)
                                            {
                                                // Devices whose base data has not arrived yet are
                                                // left out of the menu; if that leaves none, the
                                                // loading message is shown instead.
                                                if (device._arDevice != null && device._arDevice.DeviceBaseData != null)
                                                {
                                                    var downLoadToModel = new DownLoadToModel();
                                                    downLoadToModel.DisplayType = device._arDevice.DeviceName;
                                                    downLoadToModel.DownloadType = DownLoadType.ToDevice;
                                                    downLoadToModel.ToAndroidDeviceObject = device._arDevice;
                                                    menuItems.Add(downLoadToModel);
                                                }
                                            }
                                            if (menuItems != null && menuItems.Count > 0)
                                            {
                                                ContextMenu menu = new ContextMenu();
                                                menu.Width = 160;
                                                menu.Style = TryFindResource("DownLoadPageToDeviceContextMenu") as Style;
                                                // Removing before adding keeps exactly one placement
                                                // callback attached to the menu.
                                                menu.CustomPopupPlacementCallback -= CustomPopupCallBack;
                                                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
                                                menu.CustomPopupPlacementCallback += CustomPopupCallBack;
                                                menu.HorizontalOffset = -62;
                                                menu.PlacementTarget = btn;
                                                foreach (var downLoadToModel in menuItems)
                                                {
                                                    MenuItem manyMenuItem = new MenuItem();
                                                    manyMenuItem.Width = 150;
                                                    manyMenuItem.DataContext = downLoadToModel;
                                                    manyMenuItem.Header = downLoadToModel.DisplayType;
                                                    manyMenuItem.Style = this.TryFindResource("downloadMenuItemStyle") as Style;
                                                    manyMenuItem.Click += OnToDeviceMenuItemClick;
                                                    menu.Items.Add(manyMenuItem);
                                                }
                                                // The menu is attached to the button so
                                                // OnToDeviceMenuItemClick can reach the row's
                                                // VideoProcess through the menu's PlacementTarget.
                                                btn.ContextMenu = menu;
                                                btn.ContextMenu.Width = 160;
                                                btn.ContextMenu.IsOpen = true;
                                            }
                                            else
                                            {
                                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_Loading_devicedata"), ButtonType.Ok, false, imageType: ImageType.Alert);
                                            }
                                        }
                                        else
                                        {
                                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_Loading_devicedata"), ButtonType.Ok, false, imageType: ImageType.Alert);
                                        }
                                    }
                                }
                                else
                                {
                                    var result = ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iTunes_Nothave_toDevices"), ButtonType.ConnectNowCancel, false, imageType: ImageType.Device);
                                    // A true result from the dialog opens the connection view in a
                                    // tips window on the UI thread.
                                    if (result)
                                    {
                                        if (Application.Current == null)
                                            return;
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            ToolsHelperView.OpenTipsWindow(new ConnectView(true), "wificonnect");
                                        }));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private System.Windows.Controls.Primitives.CustomPopupPlacement[] CustomPopupCallBack(Size popupSize, Size targetSize, System.Windows.Point offset)
        {
            // Places the popup's top-left at the target's left edge, one pixel above its bottom.
            // With a 30-pixel-high button, the menu starts at y = 29 and overlaps the button's
            // bottom edge.
            return new CustomPopupPlacement[]
             {
                new CustomPopupPlacement(new System.Windows.Point(0, targetSize.Height - 1),
                PopupPrimaryAxis.None)
            };
        }

        private void OnToDeviceMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Walks from the clicked item to its ContextMenu, then to the menu's ImageBtnControl
            // and that button's VideoProcess. If any link is missing, nothing is sent.
            if (!(this.DataContext is AnalyzeMediaViewModel)) return;
            var playerVM = this.DataContext as AnalyzeMediaViewModel;
            if (playerVM != null)
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem != null && menuItem.DataContext is DownLoadToModel)
                {
                    ContextMenu contexMenu = menuItem.Parent as ContextMenu;
                    if (contexMenu != null)
                    {
                        ImageBtnControl imagebtn = contexMenu.PlacementTarget as ImageBtnControl;
                        if (imagebtn != null)
                        {
                            var video = imagebtn.DataContext as VideoProcess;
                            var downLoadToModel = (DownLoadToModel)menuItem.DataContext;
                            if (downLoadToModel != null && video != null)
                            {
                                // Copies the chosen device into the row and marks it for import
                                // before ToDevice runs.
                                video.ToAndroidDeviceObject = downLoadToModel.ToAndroidDeviceObject;
                                video.IsImportToDevice = true;
                                playerVM.ToDevice(video);
                            }
                        }
                    }
                }
            }
        }

        private void ProgressList_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering over a row that shows its transfer panel switches it to the permission
            // panel and clears its error flag; rows in other states are unchanged.
            var currBorder = sender as Border;
            if (currBorder != null)
            {
                var video = currBorder.DataContext as VideoProcess;
                if (video != null && video.TransferPanelVisibility == Visibility.Visible)
                {
                    video.IsOcurredError = false;
                    video.PermisionPanelVisibility = Visibility.Visible;
                    video.TransferPanelVisibility = Visibility.Collapsed;
                }
            }
        }

        public void EnterHarassmentView()
        {
            // Resets the countdown and builds the register prompt, then opens the register window.
            // A false result enables both close buttons at once; a true result disables them and
            // starts the ten-step countdown. In either case the prompt then slides into
            // contentGrid.
            _limitCount = 10;
            TxtCountNumber.Text = _limitCount.ToString();
            closeHasse.Visibility = Visibility.Visible;
            var vmCompare = new HarassmentViewModel(TimingEnum.PrepareT);
            HarassmentControl hs = new HarassmentControl(false);
            hs.RegisterCompleteEvent += harassmentControl_RegisterCompleteEvent;
            hs.DataContext = vmCompare;
            var isRegisterSucceed = ProgramValidTools.getInstance().OpenRegisterWindow(TimingEnum.PrepareT);
            if (!isRegisterSucceed)
            {
                closeDownLoadComplete.IsEnabled = true;
                closeHasse.IsEnabled = true;
            }
            else
            {
                closeHasse.IsEnabled = false;
                closeDownLoadComplete.IsEnabled = false;
                CirularPanel.Visibility = Visibility.Visible;
                OpenWaitNumber();
            }
            CreateNextContentControlToView(hs, true);
        }

        private void harassmentControl_RegisterCompleteEvent()
        {
            // Finishing registration moves on exactly as pressing the arrow button does.
            OnNextTransferView();
        }

        private void OnNextTransferView()
        {
            // Restores the main window's page buttons, skin menu, language menu and download
            // button, and hides its search control. This runs even when the DataContext is not the
            // expected view model.
            var pc = ProgramCaches.getInstence();
            var vm = pc.MainWindowVM;
            pc.MainWindowObject.downLoadBtn.IsEnabled = true;
            vm.IsPageBtnEnable = true;
            vm.IsSkinMenuEnabled = true;
            vm.SetSearchControlVisibility(false);
            vm.LanguageMenuEnabled = true;
            if (this.DataContext is AnalyzeMediaViewModel)
            {
                // Hides the arrow, shows the download grid, slides the prompt away and starts the
                // view model's device transfer.
                BtnRightNext.Visibility = Visibility.Hidden;
                VideoDownLoadGrid.Visibility = Visibility.Visible;
                SwithHarassmentToRight();
                var vmVideoShare = this.DataContext as AnalyzeMediaViewModel;
                if (vmVideoShare != null)
                {
                    vmVideoShare.ToDeviceCommand();
                }
            }
            clicknum = 0;
        }

        private void OpenWaitNumber()
        {
            // Each run fills the circle from 0 to 100 in one second. FillBehavior.Stop drops the
            // value after each run so the next run starts from empty.
            _circleRoundAnimation.From = 0;
            _circleRoundAnimation.To = 100;
            _circleRoundAnimation.Duration = TimeSpan.FromSeconds(1);
            _circleRoundAnimation.FillBehavior = FillBehavior.Stop;
            _circleRoundAnimation.Completed += OnCircleRoundAnimation_Completed;
            CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }

        private void OnCircleRoundAnimation_Completed(object sender, EventArgs e)
        {
            // Each completed second lowers the count and restarts the same animation. Starting
            // from 10, the tenth completion reaches 0 after about ten seconds; that enables the
            // close buttons, detaches this handler and hides the counter and the arrow.
            _limitCount--;
            TxtCountNumber.Text = _limitCount.ToString();
            if (_limitCount > 0)
            {
                CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            }
            else
            {
                closeHasse.IsEnabled = true;
                closeDownLoadComplete.IsEnabled = true;
                _circleRoundAnimation.Completed -= OnCircleRoundAnimation_Completed;
                if (ProgramValidTools.getInstance().FreeItems > 0 && ProgramValidTools.getInstance().FreeDays > 0)
                {
                    CirularPanel.Visibility = Visibility.Hidden;
                    BtnRightNext.Visibility = Visibility.Hidden;
                }
                else
                {
                    CirularPanel.Visibility = Visibility.Hidden;
                    BtnRightNext.Visibility = Visibility.Hidden;
                }
            }
        }

        private void SwithHarassmentToRight()
        {
            // Takes the first child of contentGrid, which CreateNextContentControlToView added,
            // and if it is not a ContentControl does nothing.
            ContentControl slideControl = null;
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    slideControl = contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }
            // A non-null storyboard means a slide is already running, so repeated calls during the
            // 0.3-second slide are ignored.
            if (_rightSlideStoryboard == null)
            {
                freetryImg.Opacity = 0;
                freetryImg.Visibility = Visibility.Hidden;
                _rightSlideStoryboard = new Storyboard();
                ThicknessAnimationUsingKeyFrames margin = new ThicknessAnimationUsingKeyFrames();
                EasingThicknessKeyFrame key = new EasingThicknessKeyFrame();
                key.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3));
                // The target top margin equals the control's height, which moves the content down
                // out of view with a cubic ease-out.
                key.Value = new Thickness(0, this.ActualHeight, 0, 0);
                key.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
                margin.KeyFrames.Add(key);
                Storyboard.SetTarget(margin, slideControl);
                Storyboard.SetTargetProperty(margin, new PropertyPath(FrameworkElement.MarginProperty));
                _rightSlideStoryboard.Children.Add(margin);
                _rightSlideStoryboard.Completed += _rightSlideStoryboard_Completed;
                slideControl.BeginStoryboard(_rightSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
            }
        }

        private void _rightSlideStoryboard_Completed(object sender, EventArgs e)
        {
            if (_rightSlideStoryboard != null)
            {
                // Stops and clears the slide, then removes the slid-out content and hides
                // transferPanel so the next prompt starts from an empty grid.
                _rightSlideStoryboard.Completed -= _rightSlideStoryboard_Completed;
                _rightSlideStoryboard.Stop();
                _rightSlideStoryboard = null;
            }
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    contentGrid.Children.RemoveAt(0);
                }
            }
            this.transferPanel.Visibility = Visibility.Hidden;
        }

        // 创建注册提示界面，或下载分析界面 
        public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
        {
            // The previous content is captured only when the grid already holds more than one
            // child. The new ContentControl takes the control's full size and, when isSwitch is
            // true, starts with a top margin equal to its width before sliding in. For example, an
            // 800-by-600 control starts the content at top margin 800.
            ContentControl slideControl = null;
            if (contentGrid.Children != null && contentGrid.Children.Count > 1)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    slideControl = contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }

            ContentControl currControl = new ContentControl();
            currControl.HorizontalAlignment = HorizontalAlignment.Center;
            currControl.VerticalAlignment = VerticalAlignment.Center;
            currControl.Width = this.ActualWidth;
            currControl.Height = this.ActualHeight;
            currControl.Content = userControl;
            if (isSwitch)
            {
                currControl.Margin = new Thickness(0, currControl.Width, 0, 0);
            }
            contentGrid.Children.Add(currControl);
            if (isSwitch)
                StartSwitchToHarasementPanelView(currControl, slideControl);
        }

        /// <summary>
        /// 切换下载注册提示界面
        /// </summary>
        private void StartSwitchToHarasementPanelView(ContentControl slideControl, ContentControl opacityControl)
        {
            // The old content vanishes at once through Opacity 0 while the new one's margin goes
            // to zero in 0.1 seconds. SnapshotAndReplace takes over any margin animation already
            // running on it.
            if (opacityControl != null)
            {
                opacityControl.Opacity = 0;
            }

            _leftSlideStoryboard = new Storyboard();
            ThicknessAnimationUsingKeyFrames margin = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame key = new EasingThicknessKeyFrame();
            key.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1));
            key.Value = new Thickness(0);
            key.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            margin.KeyFrames.Add(key);
            Storyboard.SetTarget(margin, slideControl);
            Storyboard.SetTargetProperty(margin, new PropertyPath(FrameworkElement.MarginProperty));
            _leftSlideStoryboard.Children.Add(margin);
            _leftSlideStoryboard.Completed += OnLeftSlideStoryboard_Completed;
            slideControl.BeginStoryboard(_leftSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void OnLeftSlideStoryboard_Completed(object sender, EventArgs e)
        {
            // Clearing the fields lets the next prompt build its own storyboards.
            if (_leftSlideStoryboard != null)
            {
                _leftSlideStoryboard.Completed -= OnLeftSlideStoryboard_Completed;
                _leftSlideStoryboard.Stop();
                _leftSlideStoryboard = null;
            }
            if (_opacityStoryboard != null)
            {
                _opacityStoryboard.Stop();
                _opacityStoryboard = null;
            }
        }

        private void BtnRightNext_Click(object sender, RoutedEventArgs e)
        {
            // Only the first click proceeds; further clicks return until OnNextTransferView resets
            // the counter, so a double click starts the transfer once.
            clicknum += 1;
            if (clicknum != 1)
            {
                return;
            }
            OnNextTransferView();
        }

        private void closeHasse_Click(object sender, RoutedEventArgs e)
        {
            // Closing the prompt restores the same main-window controls as OnNextTransferView, but
            // slides the prompt down without starting any transfer.
            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel vm = program.MainWindowVM;
            if (vm == null)
                return;
            var mainView = program.MainWindowObject;
            if (mainView != null)
                mainView.downLoadBtn.IsEnabled = true;
            vm.IsPageBtnEnable = true;
            vm.IsSkinMenuEnabled = true;
            vm.SetSearchControlVisibility(false);
            vm.LanguageMenuEnabled = true;
			vm.TopBorderThickness = new Thickness(0, 0, 0, 0);
            MoveToAnalyzeBorder();
        }
        private void MoveToAnalyzeBorder()
        {
            // The download grid is shown before the prompt slides, so it is already visible
            // underneath.
            VideoDownLoadGrid.Visibility = Visibility.Visible;
            ContentControl slideControl = null;
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    slideControl = contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }
            // An existing storyboard is reused and gets another margin child; the 0.1-second slide
            // moves the prompt down by the control's height.
            if (_movetoHideStoryboard == null)
            {
                _movetoHideStoryboard = new Storyboard();
            }
            ThicknessAnimationUsingKeyFrames margin = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame key = new EasingThicknessKeyFrame();
            key.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1));
            key.Value = new Thickness(0, this.ActualHeight, 0, 0);
            key.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            margin.KeyFrames.Add(key);
            Storyboard.SetTarget(margin, slideControl);
            Storyboard.SetTargetProperty(margin, new PropertyPath(FrameworkElement.MarginProperty));
            _movetoHideStoryboard.Children.Add(margin);
            _movetoHideStoryboard.Completed += OnMoveStoryboard_Completed;
            slideControl.BeginStoryboard(_movetoHideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void OnMoveStoryboard_Completed(object sender, EventArgs e)
        {
            // After the slide, hides transferPanel, the arrow, the free-try image and the close
            // button, stops the arrow's endless bounce and removes the slid-out content from the
            // grid.
            this.transferPanel.Visibility = Visibility.Hidden;
            BtnRightNext.Visibility = Visibility.Hidden;
            freetryImg.Opacity = 0;
            freetryImg.Visibility = Visibility.Hidden;
            closeHasse.Visibility = Visibility.Hidden;
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Stop();
                _moveRightStoryboard = null;
            }
            if (_movetoHideStoryboard != null)
            {
                _movetoHideStoryboard.Completed -= OnMoveStoryboard_Completed;
                _movetoHideStoryboard.Stop();
                _movetoHideStoryboard = null;
            }
            if (contentGrid.Children != null && contentGrid.Children.Count > 0)
            {
                if (contentGrid.Children[0] is ContentControl)
                {
                    contentGrid.Children.RemoveAt(0);
                }
            }
        }

        private void displayFreeTryAnimation()
        {
            // Fades the free-try image to full opacity in 0.4 seconds. Because FillBehavior is
            // Stop, the completion handler must set Opacity to 1 itself to keep the image visible
            // once the animation ends.
            _freeTryStoryboard = new Storyboard();
            DoubleAnimation taskBarIconAiimation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTarget(taskBarIconAiimation, freetryImg);
            Storyboard.SetTargetProperty(taskBarIconAiimation, new PropertyPath(UIElement.OpacityProperty));
            _freeTryStoryboard.Children.Add(taskBarIconAiimation);
            _freeTryStoryboard.Completed += OnFreeTryStoryboard_Completed;
            _freeTryStoryboard.FillBehavior =
                System.Windows.Media.Animation.FillBehavior.Stop;
            freetryImg.BeginStoryboard(_freeTryStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void OnFreeTryStoryboard_Completed(object sender, EventArgs e)
        {
            if (_freeTryStoryboard != null)
            {
                _freeTryStoryboard.Completed -= OnFreeTryStoryboard_Completed;
                // Stops and removes the storyboard from the image before setting local values, so
                // the local Opacity and Visibility are not hidden by the animation.
                _freeTryStoryboard.Stop(freetryImg);
                _freeTryStoryboard.Remove(freetryImg);
                _freeTryStoryboard = null;
                freetryImg.Opacity = 1;
                freetryImg.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 根据语言文化参数加载免费试用图片
        /// </summary>
        private void LoadFreeTryImage()
        {
            // Picks the image resource by testing the culture text for substrings in a fixed
            // order; the first match wins. "de-DE" gives the DE image, "zh-CN" the ZH image, and a
            // culture with none of the tested parts gets the EN image.
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string lanStr = LanguageResManager.Culture;

                if (lanStr.Contains("ja"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
                }
                else if (lanStr.Contains("fr"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(
                       new Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
                }
                else if (lanStr.Contains("de"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
                }
                else if (lanStr.Contains("es"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
                }
                else if (lanStr.Contains("ar"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
                }
                else if (lanStr.Contains("zh"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
                }
                else
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(
                       new Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
                }
            }));
        }

        public void StartMoveRightButton()
        {
            // Bounces the arrow 20 pixels left and back each second, forever. The mouse handlers
            // below pause and resume it, and OnMoveStoryboard_Completed stops it.
            BtnRightNext.Visibility = Visibility.Visible;
            _moveRightStoryboard = new Storyboard();
            ThicknessAnimationUsingKeyFrames margin = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame key = new EasingThicknessKeyFrame();
            key.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            key.Value = new Thickness(0, 0, 20, 0);
            key.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            margin.KeyFrames.Add(key);
            Storyboard.SetTarget(margin, BtnRightNext);
            Storyboard.SetTargetProperty(margin, new PropertyPath(FrameworkElement.MarginProperty));
            _moveRightStoryboard.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            _moveRightStoryboard.AutoReverse = true;
            _moveRightStoryboard.Children.Add(margin);
            BtnRightNext.BeginStoryboard(_moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
        {
            // Pausing while the pointer is over the arrow keeps it still so it is easy to click.
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Pause(BtnRightNext);
            }
        }

        private void BtnRightNext_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Resume(BtnRightNext);
            }
        }
        #endregion

        #region 
        private void ListenClipboardContent()
        {
            // Starts the shared monitor and subscribes this instance to its change event.
            ClipboardMonitor.Start();
            ClipboardMonitor.OnClipboardChange += ClipboardMonitor_OnClipboardChange;
        }

        private void ClipboardMonitor_OnClipboardChange(ClipboardFormat format, object data)
        {
            // The monitor may raise this off the UI thread, so DataContext is read through a
            // synchronous Dispatcher.Invoke before anything else.
            if (!isLoaded)
                return;
            AnalyzeMediaViewModel analyzeMediaVM = null;
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.DataContext is AnalyzeMediaViewModel)
                {
                    analyzeMediaVM = this.DataContext as AnalyzeMediaViewModel;
                }
            }));
            if (analyzeMediaVM == null)
                return;
            // Only text data is considered, and only while the view model allows editing the URL
            // box.
            if (data != null && format == ClipboardFormat.Text
                && analyzeMediaVM.IsURLTextboxEnabled)
            {
                if (Application.Current == null)
                    return;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string strData = data != null ? data.ToString().Replace("\n", "").Replace("\r", "") : "";
                    if (!string.IsNullOrEmpty(strData) && strData!=urlTxt.Text)
                    {
                        var regex = @"^http(s)?://(www\.)?.*";
                        var math = System.Text.RegularExpressions.Regex.Match(strData, regex);
                        if (math.Success)
                        {
                            analyzeMediaVM.DownloadURLPath = strData; 
                        }                      
                    }                   
                }));
            }
        }
        #endregion
        #region 下载页面
        private void urlTxt_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void urlTxt_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 显示下载完成
        /// </summary>
        public void ShowDownLoadComplete(bool isCurrView, TextBlock tbElement = null)
        {
            // Always opens the register prompt and countdown first, then clears the stored text
            // block and hides the analyze and download panels before looking up the completion
            // border; a null border stops here.
            EnterHarassmentView();
            tempTextBlock = null;
            analyzePanel.Opacity = 0;
            analyzePanel.Visibility = Visibility.Hidden;
            downloadPanel.Opacity = 0;
            downloadPanel.Visibility = Visibility.Hidden;
            tempBorder = getCompleteBorder();
            if (tempBorder != null)
            {
                // The passed text block is limited to 810 pixels wide and recoloured. Under
                // Arabic, the separate tbTips block gets a language-specific font size before the
                // text is placed in CompleteText.
                if (tbElement != null)
                {
                    tbElement.MaxWidth = 810;
                    tbElement.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    if (isAr != null && isAr == true)
                    {
                        tbTips.FontSize = LanguageResManager.GetDoubleSourceValue("ActivityFontSize_VideoDownLoadChild_Content");
                    }
                    CompleteText.Content = tbElement;
                }
             
                // The border starts one control-height down and its margin animates to zero over
                // one second, rising into view.
                tempBorder.Margin = new Thickness(0, this.ActualHeight, 0, 0);
                tempBorder.Opacity = 1;
                tempBorder.Visibility = Visibility.Visible;
                if (_downloadCompleteStoryboard == null)
                {
                    _downloadCompleteStoryboard = new Storyboard();
                }

                ThicknessAnimationUsingKeyFrames margin = new ThicknessAnimationUsingKeyFrames();
                EasingThicknessKeyFrame key = new EasingThicknessKeyFrame();
                key.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
                key.Value = new Thickness(0);
                key.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
                margin.KeyFrames.Add(key);
                Storyboard.SetTarget(margin, tempBorder);
                Storyboard.SetTargetProperty(margin, new PropertyPath(FrameworkElement.MarginProperty));
                _downloadCompleteStoryboard.Children.Add(margin);
                _downloadCompleteStoryboard.Completed += _downloadCompleteStoryboard_Completed;
                tempBorder.BeginStoryboard(_downloadCompleteStoryboard, HandoffBehavior.SnapshotAndReplace, true);
                if (this.DataContext is AnalyzeMediaViewModel)
                {
                    var vm = this.DataContext as AnalyzeMediaViewModel;
                    if (vm != null)
                    {
                        // Passes 0 to the view model's ControlDownLoadConfig after the slide-in
                        // starts.
                        vm.ControlDownLoadConfig(0);
                    }
                }
            }
        }

        /// <summary>
        /// 根据语言文化获取下载完成边框
        /// </summary>
        private Border getCompleteBorder()
        {
            // For any non-empty culture, returns completePanel and hides completePanel_Other. An
            // empty culture returns null, which makes ShowDownLoadComplete skip the slide.
            Border border = null;
            var lanStr = LanguageResManager.Culture;

            if (!string.IsNullOrEmpty(lanStr))
            {
                    isUs = true;
                    border = this.completePanel;
                    this.completePanel_Other.Opacity = 0;
                    this.completePanel_Other.Visibility = Visibility.Hidden;
            }
            return border;
        }

        private void _downloadCompleteStoryboard_Completed(object sender, EventArgs e)
        {
            // Stops and drops the storyboard so the next completion builds a fresh one, then gives
            // the top bar its one-pixel bottom border.
            if (_downloadCompleteStoryboard != null)
            {
                _downloadCompleteStoryboard.Completed -= _downloadPanelVisibleStoryboard_Completed;
                _downloadCompleteStoryboard.Stop();
                _downloadCompleteStoryboard = null;
            }

            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel vm = program.MainWindowVM;
            if (vm != null)
                vm.TopBorderThickness = new Thickness(0, 0, 0, 1d);
        }

        /// <summary>
        /// 显示下载页面并隐藏下载完成界面
        /// </summary>
        public void ShowDownLoadPanelHideCompletePanel()
        {
            // The download panel is made visible and opaque first and its margin goes to zero in
            // 0.1 seconds; its completion handler then hides both completion panels underneath it.
            this.downloadPanel.Visibility = Visibility.Visible;
            this.downloadPanel.Opacity = 1;
            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel vm = program.MainWindowVM;
            if (vm != null)
                vm.TopBorderThickness = new Thickness(0d, 0, 0, 0);
            if (_downloadPanelVisibleStoryboard == null)
            {
                _downloadPanelVisibleStoryboard = new Storyboard();
            }

            ThicknessAnimationUsingKeyFrames margin = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame key = new EasingThicknessKeyFrame();
            key.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1));
            key.Value = new Thickness(0);
            key.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            margin.KeyFrames.Add(key);
            Storyboard.SetTarget(margin, this.downloadPanel);
            Storyboard.SetTargetProperty(margin, new PropertyPath(FrameworkElement.MarginProperty));
            _downloadPanelVisibleStoryboard.Children.Add(margin);
            _downloadPanelVisibleStoryboard.Completed += _downloadPanelVisibleStoryboard_Completed;
            downloadPanel.BeginStoryboard(_downloadPanelVisibleStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void _downloadPanelVisibleStoryboard_Completed(object sender, EventArgs e)
        {
            // Both completion panels are hidden and faded here, after the download panel covers
            // them.
            completePanel.Visibility = Visibility.Hidden;
            completePanel.Opacity = 0;
            completePanel_Other.Visibility = Visibility.Hidden;
            completePanel_Other.Opacity = 0;
            if (_downloadPanelVisibleStoryboard != null)
            {
                _downloadPanelVisibleStoryboard.Completed -= _downloadPanelVisibleStoryboard_Completed;
                _downloadPanelVisibleStoryboard.Stop();
                _downloadPanelVisibleStoryboard = null;
            }
        }

        private void closeDownLoadComplete_Click(object sender, RoutedEventArgs e)
        {
            // The border is chosen again by culture, the analyze page is restored underneath, and
            // the border slides down by the control's height in 0.3 seconds.
            tempBorder = getCompleteBorder();
            ProgramCaches program = ProgramCaches.getInstence();
            var mainView = program.MainWindowObject;
            mainView.downLoadBtn.IsEnabled = true;
            this.analyzePanel.Opacity = 1;
            this.analyzePanel.Visibility = Visibility.Visible;
            if (_closeCompleteStoryboard == null)
            {
                _closeCompleteStoryboard = new Storyboard();
            }

            ThicknessAnimationUsingKeyFrames margin = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame key = new EasingThicknessKeyFrame();
            key.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3));
            key.Value = new Thickness(0, this.ActualHeight, 0, 0);
            key.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            margin.KeyFrames.Add(key);
            Storyboard.SetTarget(margin, tempBorder);
            Storyboard.SetTargetProperty(margin, new PropertyPath(FrameworkElement.MarginProperty));
            _closeCompleteStoryboard.Children.Add(margin);
            _closeCompleteStoryboard.Completed += _closeCompleteStoryboard_Completed;
            tempBorder.BeginStoryboard(_closeCompleteStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void _closeCompleteStoryboard_Completed(object sender, EventArgs e)
        {
            // When the close slide ends, the top-bar border is cleared and both completion panels
            // are faded and hidden.
            ProgramCaches program = ProgramCaches.getInstence();
            HomeMainViewModel vm = program.MainWindowVM;
            if (vm != null)
                vm.TopBorderThickness = new Thickness(0, 0, 0, 0);
            completePanel_Other.Visibility = Visibility.Hidden;
            completePanel_Other.Opacity = 0;
            completePanel.Opacity = 0;
            completePanel.Visibility = Visibility.Hidden;
            if (_closeCompleteStoryboard != null)
            {
                _closeCompleteStoryboard.Completed -= downloadPanelmovetoHideStoryboard_Completed;
                _closeCompleteStoryboard.Stop();
                _closeCompleteStoryboard = null;
            }
        }
        #endregion

        #region 关于
        /// <summary>
        /// 在解绑或者切换下载历史的时调用它来决定是否要触发动画
        /// </summary>
        private void WrapPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the panel's Visibility rather than the event value. Showing the panel starts
            // its looping animation; hiding it removes the storyboard stored under its Tag. Panels
            // without a Tag share the key "".
            WrapPanel wrapPanel = sender as WrapPanel;
            if (wrapPanel.Visibility == Visibility.Visible)
            {
                ProgressWaitAnimation(wrapPanel);
            }
            else
            {
                var key = wrapPanel.Tag != null ? wrapPanel.Tag.ToString() : "";
                if (storyboardDict.ContainsKey(key))
                {
                    var sb = storyboardDict[key];
                    if (sb != null)
                        sb.Remove(wrapPanel);
                    sb = null;
                    storyboardDict.Remove(key);
                }
            }
        }

        private void ProgressWaitAnimation(WrapPanel wrapPanel)
        {
            // Any earlier entry under the same key is dropped first, so the Add below cannot fail
            // on a duplicate key.
            var key = wrapPanel.Tag != null ? wrapPanel.Tag.ToString() : "";
            if (storyboardDict.ContainsKey(key))
            {
                storyboardDict.Remove(key);
            }
            Storyboard storyboard = new Storyboard();
            // 执行下载进度动画
            ThicknessAnimation thickness = new ThicknessAnimation();
            // From is left unset, so each four-second cycle runs from the panel's base Margin to
            // zero and then repeats forever.
            thickness.To = new Thickness(0);
            thickness.Duration = TimeSpan.FromSeconds(4);
            Storyboard.SetTarget(thickness, wrapPanel);
            Storyboard.SetTargetProperty(thickness, new PropertyPath(Panel.MarginProperty));
            storyboard.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            storyboard.Children.Add(thickness);
            wrapPanel.BeginStoryboard(storyboard, HandoffBehavior.SnapshotAndReplace, true);
            storyboardDict.Add(key, storyboard);
        }

        #endregion 
        #region 下载完成界面
        private void downloadcomplete_back_Click(object sender, RoutedEventArgs e)
        {
            ShowDownLoadPanelHideCompletePanel();
        }

        private void downloadcomplete_learnmore_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag picks one of five configured links; an unknown or missing Tag falls
            // back to the fifth, and an empty link opens nothing.
            string url = "";
            Button btn = sender as Button;
            string dataContext = btn.Tag != null ? btn.Tag.ToString() : "";
            var model = ActivityHelp.getInstence().MediaDownloadInfo;
            switch (dataContext)
            {
                case "Transfer":
                    url = model.Donwload_List1_URL;
                    break;
                case "ConvertVideo":
                    url = model.Donwload_List2_URL;
                    break;
                case "MoveVideo":
                    url = model.Donwload_List3_URL;
                    break;
                case "MigrateMedia":
                    url = model.Donwload_List4_URL;
                    break;
                default:
                    url = model.Donwload_List5_URL;
                    break;
            }
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }

        private void completePanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The progress list fills the grid minus 84 pixels of header, so a 600-pixel grid
            // gives a 516-pixel list.
            ProgressList.Width = e.NewSize.Width;
            ProgressList.Height = e.NewSize.Height -84;
        }

        private void FontBtnControl_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same fifth link that downloadcomplete_learnmore_Click uses as its default.
            var url = ActivityHelp.getInstence().MediaDownloadInfo.Donwload_List5_URL;
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }

        private void ImageBtnControl_Click(object sender, RoutedEventArgs e)
        {
            // Closes completePanel_Other directly rather than the border from getCompleteBorder,
            // and also hides the arrow and the countdown circle.
            this.BtnRightNext.Visibility = Visibility.Hidden;
            this.CirularPanel.Visibility = Visibility.Hidden;
            ProgramCaches program = ProgramCaches.getInstence();
            var mainView = program.MainWindowObject;
            mainView.downLoadBtn.IsEnabled = true;
            this.analyzePanel.Opacity = 1;
            this.analyzePanel.Visibility = Visibility.Visible;
            if (_closeCompleteStoryboard == null)
            {
                _closeCompleteStoryboard = new Storyboard();
            }

            ThicknessAnimationUsingKeyFrames margin = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame key = new EasingThicknessKeyFrame();
            key.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3));
            key.Value = new Thickness(0, this.ActualHeight, 0, 0);
            key.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
            margin.KeyFrames.Add(key);
            Storyboard.SetTarget(margin, this.completePanel_Other);
            Storyboard.SetTargetProperty(margin, new PropertyPath(FrameworkElement.MarginProperty));
            _closeCompleteStoryboard.Children.Add(margin);
            _closeCompleteStoryboard.Completed += _closeCompleteStoryboard_Completed;
            this.completePanel_Other.BeginStoryboard(_closeCompleteStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Chooses a localized link only for cultures containing "ja", "de", "fr", "ar" or
            // "es", tested in that order; any other culture opens nothing.
            var lanStr = LanguageResManager.Culture;

            if (!string.IsNullOrEmpty(lanStr))
            {
                string url = string.Empty;

                if (lanStr.Contains("ja"))
                {
                    url = LanguageResManager.GetResourceValue("VideoDownLoad_OtherUrl_ja");
                }
                else if (lanStr.Contains("de"))
                {
                    url = LanguageResManager.GetResourceValue("VideoDownLoad_OtherUrl_de");
                }
                else if (lanStr.Contains("fr"))
                {
                    url = LanguageResManager.GetResourceValue("VideoDownLoad_OtherUrl_fr");
                }
                else if (lanStr.Contains("ar"))
                {
                    url = LanguageResManager.GetResourceValue("VideoDownLoad_OtherUrl_ar");
                }
                else if (lanStr.Contains("es"))
                {
                    url = LanguageResManager.GetResourceValue("VideoDownLoad_OtherUrl_es");
                }

                if (!string.IsNullOrEmpty(url))
                {
                    ToolsHelperView.OpenWebPage(url);
                }
            }
        }
        #endregion

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The top margin is 5.17 percent of the height, rounded and then raised to an even
            // number. A height of 600 gives 31.02, which rounds to 31 and becomes 32; a height of
            // 700 gives 36.19, which rounds to 36 and stays.
            var height = e.NewSize.Height*0.0517;
            height = Math.Round(height);
            if (height % 2 != 0)
            {
                height = (height + 1);
            }
            analyzeTop.Margin = new Thickness(0, height, 0, 0);
        }

        private void completePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramCaches program = ProgramCaches.getInstence();
            // While the completion border is visible, page switching, skin and language menus are
            // disabled; hiding it enables them again.
            if ((sender as Border).Visibility == Visibility.Visible)
            {
                program.MainWindowVM.IsPageBtnEnable = false;
                program.MainWindowVM.IsSkinMenuEnabled = false;
                program.MainWindowVM.LanguageMenuEnabled = false;
            }
            else
            {
                program.MainWindowVM.IsPageBtnEnable = true;
                program.MainWindowVM.IsSkinMenuEnabled = true;
                program.MainWindowVM.LanguageMenuEnabled = true;
            }
        }

        #region Analyze

        private void AnylyzeList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Caches the list's ScrollViewer. Reaching the bottom of a scrollable list shows the
            // next-page panel; a list that has items but nothing to scroll shows it and loads the
            // next page at once, so short pages fill up automatically.
            var vm = this.DataContext as AnalyzeMediaViewModel;
            if (vm != null)
            {
                sv = UITools.FindVisualChild<ScrollViewer>(sender as ListView);
                if (sv != null && sv.ScrollableHeight > 0 && sv.VerticalOffset == sv.ScrollableHeight)
                {
                    AnimationNextPagePanel(true);
                }
                else if (sv.ScrollableHeight == 0 && sv.VerticalOffset == 0 && AnylyzeList.Items.Count > 0)
                {
                    AnimationNextPagePanel(true);
                    LoadMoreData_Click(null, null);
                }
                else
                {
                    AnimationNextPagePanel(false);
                }
                // This local vp hides the field of the same name; it reads the panel's currently
                // realized children so the view model fetches thumbnails only for tiles that
                // exist.
                var vp = UITools.FindVisualChild<VirtualWrapPanel>(sender as ListView);
                if(vp != null)
                {
                    var videos = new List<VideoEntity>();
                    foreach(var item in vp.Children)
                    {
                        var video = (item as ListViewItem).DataContext as VideoEntity;
                        if(video != null)
                        {
                            videos.Add(video);
                        }
                    }
                    vm.GetVideoThumb(videos);
                }
            }
        }

        private void downloadBtn_Click(object sender, RoutedEventArgs e)
        {
            // With the detail panel or result list open, the URL comes from the result panel's
            // search box, otherwise from the main box; an empty URL does nothing.
            var url = (isDetailPanelOpened || isResultListViewOpened) ? P_ResultPanelSearchText.Text : urlTxt.Text;
            if (!string.IsNullOrEmpty(url))
            {
                var vm = this.DataContext as AnalyzeMediaViewModel;
                if (vm != null)
                {
                    vm.DownloadURLPath = url;
                    vm.AnalyzeMediaCommand();
                }
            }
        }

        private void ListViewItemPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the panel in the field and resets it to the default tile size before widening
            // the tiles to the current width.
            vp = sender as VirtualWrapPanel;
            vp.ItemWidth = defaultItemWidth;
            vp.ItemHeight = defaultItemHeight;
            CalculateItemWidth(vp.ActualWidth);
          
        }

        private void SearchResultItemPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (vp != null)
            {
                CalculateItemWidth(e.NewSize.Width);
            }
        }

        private void CalculateItemWidth(double width)
        {
            // Fits whole 200-wide columns and spreads the leftover width across them. Width 950
            // with 10 items gives 4 columns and 150 spare, so each tile is floor(200 + 37.5) =
            // 237. When the columns would outnumber the items, the width is left as it is.
            var count = AnylyzeList.Items.Count;
            if (count == 0 || vp == null)
            {
                return;
            }
            var colNum = (int)(width / defaultItemWidth);
            if (colNum >= count)
            {
                return;
            }
            var itemWidth = Math.Floor(defaultItemWidth + (width - colNum * defaultItemWidth) / colNum);
            vp.ItemWidth = itemWidth;
        }

        private void SearchResultPanl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var nWidth = e.NewSize.Width;
            AnylyzeList.Height = e.NewSize.Height;
            AnylyzeList.Width = nWidth;
        }

        private void SearchResultBack_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as AnalyzeMediaViewModel;
            // Going back is ignored while a next page is loading, unless the detail panel is open.
            if (vm != null && vm.IsLoadingNextPage && !isDetailPanelOpened)
            {
                return;
            }
            bool isRsultListViewFromLeftOpen = false;
            var mainVM = this.DataContext as AnalyzeMediaViewModel;
            if (mainVM != null)
            {
                // Puts the search text saved by LoadDetailInfo_Click back into the URL box and
                // clears it so it is restored only once.
                if (!string.IsNullOrEmpty(mainVM.lastSearchText))
                {
                    mainVM.DownloadURLPath = mainVM.lastSearchText;
                    mainVM.lastSearchText = "";
                }
                isRsultListViewFromLeftOpen = mainVM.isSrarchURL;
            }
            if (isDetailPanelOpened)
            {
                isDetailPanelOpened = false;
                // If the detail view came straight from a URL search, both the detail and the
                // result panels close back to the analyze page and analysis stops. Otherwise the
                // detail panel slides right, back to the result list.
                if (isRsultListViewFromLeftOpen)
                {
                    SwitchAnimationManager.GetInstance().AnimationCloseDetailPage(analyzePanel, P_SearchResultPanel, () =>
                   {
                       isDetailPanelOpened = false;
                       isResultListViewOpened = false;
                       var analyzeVM = this.DataContext as AnalyzeMediaViewModel;
                       if (analyzeVM != null)
                       {
                           analyzeVM.StopAnalyze();
                           analyzeVM.IsNoData = false;
                           analyzeVM.IsLoadingData = false;
                       }
                   });
                    SwitchAnimationManager.GetInstance().AnimationCloseDetailPage(P_SearchResultListView, P_SearchDetailInfoPanel);
                }
                else
                {
                    isResultListViewOpened = true;
                    SwitchAnimationManager.GetInstance().AnimationSideslippingToRight(P_SearchResultListView, P_SearchDetailInfoPanel, () =>
                    {
                        var analyzeVM = this.DataContext as AnalyzeMediaViewModel;
                        if (analyzeVM != null)
                        {
                            analyzeVM.StopAnalyze();
                            analyzeVM.IsNoData = false;
                            analyzeVM.IsLoadingData = false;
                        }
                    });
                }
            }
            else
            {
                // With no detail panel open, the result panel closes back to the analyze page and
                // the no-data state is cleared.
                isResultListViewOpened = false;
                SwitchAnimationManager.GetInstance().AnimationCloseDetailPage(analyzePanel, P_SearchResultPanel, () =>
                {
                    var analyzeVM = this.DataContext as AnalyzeMediaViewModel;
                    if (analyzeVM != null)
                    {
                        analyzeVM.IsNoData = false;
                    }
                });
            }
        }

        private void mainGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview events tunnel down from mainGrid, so Enter starts analysis before any
            // focused child control handles the key.
            if (e.Key == Key.Return)
            {
                downloadBtn_Click(null, null);
            }
        }

        private void ClearSearchText_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as AnalyzeMediaViewModel;
            if (vm != null)
            {
                vm.DownloadURLPath = "";
                vm.lastSearchText = "";
            }
        }

        public void SetScrollBar()
        {
            if (sv != null)
            {
                // Scrolls to the offset the cached viewer already has; it does nothing until
                // AnylyzeList_ScrollChanged has stored sv.
                sv.ScrollToVerticalOffset(sv.VerticalOffset);
            }
        }

        private void LoadMoreData_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as AnalyzeMediaViewModel;
            if (vm != null)
                vm.LoadNextPage();
        }

        public void AnimationNextPagePanel(bool isOpen)
        {
            var vm = this.DataContext as AnalyzeMediaViewModel;
            // Skipped while a page is loading, and skipped when the panel is already in the
            // requested state. Opening moves it from 50 down to 0 in 0.2 seconds; closing moves it
            // back from 0 to 50.
            if (vm != null && vm.IsLoadingNextPage)
            {
                return;
            }
            if (isOpened == isOpen)
                return;
            isOpened = isOpen;
            DoubleAnimation da = new DoubleAnimation();
            da.Duration = TimeSpan.FromSeconds(0.2);
            da.From = isOpen ? 50 : 0;
            da.To = isOpen ? 0 : 50;
            P_NextPagePanel_TT.BeginAnimation(TranslateTransform.YProperty, da);
        }

        private void LoadDetailInfo_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as AnalyzeMediaViewModel;
            if (vm != null)
            {
                var video = (sender as Button).DataContext as VideoEntity;
                if (video != null)
                {
                    // Marks the detail panel as open and saves the current URL text so
                    // SearchResultBack_Click can restore it, then loads that video's details.
                    isDetailPanelOpened = true;
                    vm.lastSearchText = vm.DownloadURLPath;
                    vm.DownloadCommandMethod(video);
                }
            }
        }

        private void StartDownload_CLick(object sender, RoutedEventArgs e)
        {
            if (sender as CheckBox != null)
            {
                // Only the click that checks the box plays the fly-to-download animation;
                // unchecking plays nothing.
                if ((sender as CheckBox).IsChecked == true)
                {
                    CreateElipsAnimation(sender as CheckBox);
                }
            }
        }

        private void OpenSupportWebside_Click(object sender, RoutedEventArgs e)
        {
            if (sender as Button != null)
            {
                string webname = "";
                // Maps the button's Name to that site's home page; a name not listed leaves
                // webname empty.
                switch ((sender as Button).Name)
                {
                    case "youtube":
                        webname = "https://www.youtube.com";
                        break;
                    case "Soundcloud":
                        webname = "https://soundcloud.com";
                        break;
                    case "vimeo":
                        webname = "https://vimeo.com";
                        break;
                    case "ted":
                        webname = "https://www.ted.com";
                        break;
                    case "jamendo":
                        webname = "https://www.jamendo.com";
                        break;
                    case "dailymotion":
                        webname = "https://www.dailymotion.com";
                        break;
                }
                ToolsHelperView.OpenWebPage(webname);
            }
        }

        public void UpdateTips(string AllListStr, int Count)
        {
            // Runs on the main thread; Count above 1 selects the plural key, so 0 and 1 both use
            // the singular wording.
            FunctionInvoke.InvokeByMainThread(() =>
            {
                DetailsTip.Text = string.Format(LanguageResManager.GetResourceValue(Count > 1 ? "MD_DownloadCenter_ListDetail_Tips" : "MD_DownloadCenter_ListDetail_Tip"), Count, AllListStr);
            });
        }

        private void FontButtonControl_Click(object sender, RoutedEventArgs e)
        {
            // Clears the main URL box and hides its clear button.
            urlTxt.Text = "";
            ClearBtn.Visibility = Visibility.Hidden;
        }

    

        private void UrlTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The clear button shows only while the box has text and keyboard focus, so text put
            // in by the clipboard handler while focus is elsewhere leaves it hidden.
            if (!string.IsNullOrEmpty(urlTxt.Text) && urlTxt.IsFocused)
            {
                ClearBtn.Visibility = Visibility.Visible;
            }else
            {
                ClearBtn.Visibility = Visibility.Hidden;
            }
        }
        #endregion
    }
}
