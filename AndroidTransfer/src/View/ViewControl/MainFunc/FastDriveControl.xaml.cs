/*
 * Runs a WPF panel for browsing and moving files to or from a connected device, handing the real
 * work to a FastDriveViewModel read from DataContext. Before a transfer, EnterHarassmentView
 * slides a registration prompt into contentGrid and may run a ten-tick countdown. Completing
 * registration, or clicking the next button, calls OnNextTransferView, which slides the prompt
 * away and starts the transfer in the direction the view model holds. Every animation method
 * treats the first child of contentGrid as the current slide, and storyboards live in fields so
 * their Completed handlers can detach and clear them. The remaining handlers mirror selection
 * across two item views, route menu and navigation actions to the view model, and close the view
 * on cancel or device disconnect.
 */
using AndroidTransfer.Model;
using AndroidTransfer.ViewModel.ViewControlViewModel.MainFuncViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using ToolsHelper.SysLog;
using AndroidTransfer.View.CustomControl;

namespace AndroidTransfer.View.ViewControl.MainFunc
{
    public partial class FastDriveControl : UserControl
    {
        /// <summary>
        /// Storyboards are kept in fields so their Completed handlers can stop and release them. A
        /// null field also tells SwithToRight and MoveToHideBorder whether to build a new one.
        /// </summary>
        System.Windows.Media.Animation.Storyboard _leftSlideStoryboard;
        System.Windows.Media.Animation.Storyboard _rightSlideStoryboard;
        System.Windows.Media.Animation.Storyboard _opacityStoryboard;
        System.Windows.Media.Animation.Storyboard _freeTryStoryboard;
        System.Windows.Media.Animation.Storyboard _moveRightStoryboard;
        System.Windows.Media.Animation.Storyboard _movetoHideStoryboard;
        /// <summary>
        /// One animation object is reused for every countdown tick. OpenWaitNumber sets its values,
        /// and OnCircleRoundAnimation_Completed restarts it.
        /// </summary>
        System.Windows.Media.Animation.DoubleAnimation _circleRoundAnimation = new System.Windows.Media.Animation.DoubleAnimation();
        /// <summary>
        /// Counts clicks on BtnRightNext so that only the first click starts the transfer.
        /// OnNextTransferView sets it back to zero.
        /// </summary>
        int clicknum;
        /// <summary>
        /// Seconds left in the registration countdown. EnterHarassmentView resets it to 10 before
        /// each prompt.
        /// </summary>
        int _limitCount = 10;


        public FastDriveControl()
        {
            this.InitializeComponent();
        }

        #region UserControl Event
        /// <summary>
        /// Sizes the child panels directly from the new control size instead of relying on layout.
        /// The file list gets whatever height is left after the top menu and the tips bar.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double ckgwidth = e.NewSize.Width;
            double ckgheight = e.NewSize.Height;

            transferPanel.Height = ckgheight;
            transferPanel.Width = ckgwidth;

            topMenue.Width = ckgwidth;
            contentGrid.Height = ckgheight;
            contentGrid.Width = ckgwidth;
            LoadingBorder.Width = ckgwidth;
            LoadingBorder.Height = ckgheight;
            Splitter.Width = ckgwidth;
            listview.Width = ckgwidth;
            // For example, a height of 600 with a top menu 40 tall and a tips bar 30 tall leaves
            // 530 for the file list border.
            fsBorder.Height = ckgheight - topMenue.ActualHeight - tipsBorder.Height;
            listview.Height = fsBorder.Height;
            FileSystemGridView.Width = ckgwidth;
            FileSystemGridView.Height = ckgheight - topMenue.ActualHeight - tipsBorder.Height;
            tipsBorder.Width = ckgwidth;
            // The current slide, if any, is resized too, so a prompt shown in contentGrid keeps
            // filling the control.
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 0 &&
                (this.contentGrid.Children[0] as ContentControl) is ContentControl)
            {
                ContentControl curcitem = this.contentGrid.Children[0] as ContentControl;
                curcitem.Width = ckgwidth;
                curcitem.Height = ckgheight;
            }
            // Column widths are fixed fractions of the control width. At a width of 1100 they come
            // to 260, 120, 120, 100 and 200, which leaves the rest of the row unassigned.
            this.nameColumn.Width = ckgwidth * 0.23636363636363636;
            this.dateColumn.Width = ckgwidth * 0.10909090909090909;
            this.typeColumn.Width = ckgwidth * 0.10909090909090909;
            this.sizeColumn.Width = ckgwidth * 0.09090909090909091;
            this.kindColumn.Width = ckgwidth * 0.18181818181818182;
        }
        /// <summary>
        /// Wiring that needs the live DataContext and the singletons has to wait until the control
        /// is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            NoDataControl nodatactl = new NoDataControl(false, Utilities.MenuItemCategory.FastDrive);
            this.noDataControl.Content = nodatactl;
            // Picks the localized free-try image now, so it is ready if the countdown later fades
            // it in.
            LoadFreeTryImage();

            // Subscribes to device disconnects through the process-wide notifier, so an unplugged
            // device can close this view.
            Utilities.RadioNotification.getInstence().DisconnectDeviceEvent += new Utilities.RadioNotification.DisconnectDeviceHandler(radioNotification_DisconnectDeviceEvent);

            FastDriveViewModel fastDrive = null;
            if (this.DataContext is FastDriveViewModel)
            {
                fastDrive = this.DataContext as FastDriveViewModel;
                // Gives the view model a reference to this control, so it can call the control's
                // public methods.
                fastDrive.FastDriveControlControl = this;
            }

            HomeMainViewModel homeVM = Utilities.ProgramCaches.getInstence().MainWindowVM;
            if (homeVM != null)
            {
                // Page and skin controls in the main window are turned off while this view is
                // open. CloseTransferView turns the page buttons back on.
                homeVM.IsSkinMenuEnabled = false;
                homeVM.IsPageBtnEnable = false;
            }
            // For a registered copy, IsSwitch starts out false.
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && fastDrive != null)
            {
                fastDrive.IsSwitch = false;
            }

            // The transfer panel stays hidden until a prompt or transfer needs it.
            this.transferPanel.Visibility = Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// Shows the registration prompt that comes before a transfer. Whether the user must wait
        /// depends on what OpenRegisterWindow returns for the PrepareT timing.
        /// </summary>
        public void EnterHarassmentView()
        {
            // Resets the countdown shown in TxtCountNumber, so each prompt starts again at 10.
            _limitCount = 10;
            TxtCountNumber.Text = _limitCount.ToString();
            closeHasse.Visibility = Visibility.Visible;
            var liminVM = new ViewModel.ViewControlViewModel.HarassmentViewModel(Utilities.TimingEnum.PrepareT);
            var limitCtl = new CustomControl.HarassmentControl(false);
            // When registration completes inside the prompt,
            // harassmentControl_RegisterCompleteEvent moves straight on to the transfer.
            limitCtl.RegisterCompleteEvent += new HarassmentControl.RegisterCompleteHandler(harassmentControl_RegisterCompleteEvent);
            limitCtl.DataContext = liminVM;

            // A true result starts the countdown with cancel and close disabled. They come back
            // only when OnCircleRoundAnimation_Completed reaches zero. A false result leaves both
            // buttons usable at once.
            if (Utilities.ProgramValidTools.getInstance().OpenRegisterWindow(Utilities.TimingEnum.PrepareT))
            {
                this.btnCancel.IsEnabled = false;
                this.closeHasse.IsEnabled = false;
                CirularPanel.Visibility = Visibility.Visible;
                OpenWaitNumber();
            }
            else
            {
                this.btnCancel.IsEnabled = true;
                this.closeHasse.IsEnabled = true;
            }
            if (this.DataContext is FastDriveViewModel)
            {
                ((FastDriveViewModel)(this.DataContext)).IsLimitWinOcurd = true;
            }
            // The prompt is added off to the right and slid into place by StartSwitchControlView.
            CreateNextContentControlToView(limitCtl, true);
        }

        /// <summary>
        /// Clears the flag that EnterHarassmentView set, then continues the same way as a click on
        /// the next button.
        /// </summary>
        private void harassmentControl_RegisterCompleteEvent()
        {
            if (this.DataContext is FastDriveViewModel)
            {
                ((FastDriveViewModel)(this.DataContext)).IsLimitWinOcurd = false;
            }
            OnNextTransferView();
        }

        /// <summary>
        /// Closes the prompt and starts the transfer. Nothing happens to the panels unless
        /// DataContext is a FastDriveViewModel, though the click counter is still reset.
        /// </summary>
        private void OnNextTransferView()
        {
            if (this.DataContext is FastDriveViewModel)
            {
                BtnRightNext.Visibility = Visibility.Hidden;
                this.fastDrivePanel.Visibility = Visibility.Visible;

                // Slides the prompt out to the right. Its completion handler removes it from
                // contentGrid and hides transferPanel.
                SwithToRight();

                FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;
                if (fastDrive != null)
                {
                    fastDrive.IsSwitch = true;
                    // The view model's operation type decides the direction. Tophone runs
                    // TransferData, Topc runs ExportMethod, and any other value starts nothing.
                    if (fastDrive.fastDriveOperate == OperateTypeEnum.Tophone)
                    {
                        fastDrive.TransferData();
                    }
                    else if (fastDrive.fastDriveOperate == OperateTypeEnum.Topc)
                    {
                        fastDrive.ExportMethod();
                    }
                }
            }

            // Resetting the counter lets BtnRightNext_Click act on the next first click.
            clicknum = 0;
        }

        /// <summary>
        /// Runs one one-second sweep of the circular progress from 0 to 100. Each completion counts
        /// down one tick.
        /// </summary>
        private void OpenWaitNumber()
        {
            _circleRoundAnimation.From = 0;
            _circleRoundAnimation.To = 100;
            _circleRoundAnimation.Duration = TimeSpan.FromSeconds(1);
            // FillBehavior.Stop drops the animated value when a run ends, so the next
            // BeginAnimation starts the circle again from 0.
            _circleRoundAnimation.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
            _circleRoundAnimation.Completed += new EventHandler(OnCircleRoundAnimation_Completed);
            this.CircleCounter.BeginAnimation(Controls.CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }

        /// <summary>
        /// Drives the countdown. Starting at 10, the text shows 9 after the first second and 0
        /// after the tenth. At 0 the animation is not restarted.
        /// </summary>
        private void OnCircleRoundAnimation_Completed(object sender, EventArgs e)
        {
            _limitCount--;
            TxtCountNumber.Text = _limitCount.ToString();
            if (_limitCount > 0)
            {
                // Restarts the same animation object, which again raises this handler one second
                // later.
                this.CircleCounter.BeginAnimation(Controls.CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            }
            else
            {
                this.btnCancel.IsEnabled = true;
                this.closeHasse.IsEnabled = true;
                // Detaching by a new delegate works because delegates to the same method on the
                // same instance compare equal.
                _circleRoundAnimation.Completed -= new EventHandler(OnCircleRoundAnimation_Completed);
                // The free-try image and the bouncing next button appear only when FreeItems and
                // FreeDays are both above zero. Otherwise the countdown simply vanishes, and
                // cancel or close are the only ways out.
                if (Utilities.ProgramValidTools.getInstance().FreeItems > 0 && Utilities.ProgramValidTools.getInstance().FreeDays > 0)
                {
                    displayFreeTryAnimation();
                    CirularPanel.Visibility = System.Windows.Visibility.Hidden;
                    BtnRightNext.Visibility = Visibility.Visible;
                    StartMoveRightButton();
                }
                else
                {
                    CirularPanel.Visibility = System.Windows.Visibility.Hidden;
                    BtnRightNext.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        #region TranferView Func
        /// <summary>
        /// Slides the current slide right by its own width over 0.3 seconds. A non-ContentControl
        /// first child aborts the slide. While a slide is running the storyboard field is set, so
        /// further calls do nothing.
        /// </summary>
        private void SwithToRight()
        {
            ContentControl curcitem = null;
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 0)
            {
                if ((this.contentGrid.Children[0] as ContentControl) is ContentControl)
                {
                    curcitem = this.contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }

            if (_rightSlideStoryboard == null)
            {
                _rightSlideStoryboard = new System.Windows.Media.Animation.Storyboard();

                System.Windows.Media.Animation.ThicknessAnimationUsingKeyFrames leftAnimation = new System.Windows.Media.Animation.ThicknessAnimationUsingKeyFrames();
                System.Windows.Media.Animation.EasingThicknessKeyFrame easeAni = new System.Windows.Media.Animation.EasingThicknessKeyFrame();
                easeAni.KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3));
                easeAni.Value = new Thickness(curcitem.Width, 0, 0, 0);
                easeAni.EasingFunction = new System.Windows.Media.Animation.PowerEase() { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut, Power = 3 };
                leftAnimation.KeyFrames.Add(easeAni);
                System.Windows.Media.Animation.Storyboard.SetTarget(leftAnimation, curcitem);
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(leftAnimation, new PropertyPath(System.Windows.FrameworkElement.MarginProperty));
                _rightSlideStoryboard.Children.Add(leftAnimation);
                _rightSlideStoryboard.Completed += new EventHandler(_rightSlideStoryboard_Completed);
                // Starting the storyboard with isControllable true lets the completion handler
                // stop it later. SnapshotAndReplace takes over any margin animation already
                // running on the element.
                curcitem.BeginStoryboard(_rightSlideStoryboard, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
            }
        }

        /// <summary>
        /// Clears the storyboard field so a later SwithToRight can build a fresh one, then removes
        /// the slid-out child. This makes the next child the first one again.
        /// </summary>
        private void _rightSlideStoryboard_Completed(object sender, EventArgs e)
        {
            if (_rightSlideStoryboard != null)
            {
                _rightSlideStoryboard.Completed -= new EventHandler(_rightSlideStoryboard_Completed);
                _rightSlideStoryboard.Stop();
                _rightSlideStoryboard = null;
            }
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 0 &&
                (this.contentGrid.Children[0] as ContentControl) is ContentControl)
            {
                this.contentGrid.Children.RemoveAt(0);
            }

            // Hides the free-try image, so it does not linger after the prompt it belongs to.
            freetryImg.Opacity = 0;

            this.transferPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Wraps a user control in a full-size ContentControl and adds it to contentGrid. When
        /// isSwitch is true, it slides the new control in from the right.
        /// </summary>
        public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
        {
            ContentControl lastcitem = null;
            // A previous slide is looked up only when more than one child already exists. With
            // zero or one child, lastcitem stays null and nothing is faded.
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 1)
            {
                if ((this.contentGrid.Children[0] as ContentControl) is ContentControl)
                {
                    lastcitem = this.contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }

            ContentControl curcitem = new ContentControl();
            curcitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            curcitem.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            curcitem.Width = this.ActualWidth;
            curcitem.Height = this.ActualHeight;
            curcitem.Content = userControl;
            if (isSwitch)
            {
                // A left margin equal to the width puts the new control just past the right edge.
                // StartSwitchControlView then animates it to zero.
                curcitem.Margin = new Thickness(curcitem.Width, 0, 0, 0);
            }
            this.contentGrid.Children.Add(curcitem);
            if (isSwitch)
            {
                StartSwitchControlView(curcitem, lastcitem);
            }
        }

        /// <summary>
        /// Adds a user control sized to transferPanel and aligned to the top. There is no slide
        /// animation, so it appears at once.
        /// </summary>
        public void CreateExportControl(UserControl userControl)
        {
            ContentControl curcitem = new ContentControl();
            curcitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            curcitem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            curcitem.Width = this.transferPanel.Width;
            curcitem.Height = this.transferPanel.Height;
            curcitem.Content = userControl;
            this.contentGrid.Children.Add(curcitem);
        }

        /// <summary>
        /// Hides the outgoing slide immediately by setting its opacity to 0. It then eases the
        /// incoming slide's margin to zero over one second with a cubic ease-out.
        /// </summary>
        private void StartSwitchControlView(ContentControl slideControl, ContentControl opacityControl)
        {
            if (opacityControl != null)
            {
                opacityControl.Opacity = 0;
            }
            _leftSlideStoryboard = new System.Windows.Media.Animation.Storyboard();

            System.Windows.Media.Animation.ThicknessAnimationUsingKeyFrames leftAnimation = new System.Windows.Media.Animation.ThicknessAnimationUsingKeyFrames();
            System.Windows.Media.Animation.EasingThicknessKeyFrame easeAni = new System.Windows.Media.Animation.EasingThicknessKeyFrame();
            easeAni.KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            easeAni.Value = new Thickness(0, 0, 0, 0);
            easeAni.EasingFunction = new System.Windows.Media.Animation.PowerEase() { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut, Power = 3 };
            leftAnimation.KeyFrames.Add(easeAni);
            System.Windows.Media.Animation.Storyboard.SetTarget(leftAnimation, slideControl);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(leftAnimation, new PropertyPath(System.Windows.FrameworkElement.MarginProperty));
            _leftSlideStoryboard.Children.Add(leftAnimation);
            _leftSlideStoryboard.Completed += new EventHandler(OnLeftSlideStoryboard_Completed);
            slideControl.BeginStoryboard(_leftSlideStoryboard, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Releases the slide-in storyboard once it finishes. It also stops and clears
        /// _opacityStoryboard if one is set.
        /// </summary>
        private void OnLeftSlideStoryboard_Completed(object sender, EventArgs e)
        {
            if (_leftSlideStoryboard != null)
            {
                _leftSlideStoryboard.Completed -= new EventHandler(OnLeftSlideStoryboard_Completed);
                _leftSlideStoryboard.Stop();
                _leftSlideStoryboard = null;
            }
            if (_opacityStoryboard != null)
            {
                _opacityStoryboard.Stop();
                _opacityStoryboard = null;
            }
        }

        /// <summary>
        /// Closes this view when the device it is using is unplugged. An empty serial, or a
        /// transfer in progress, leaves the view open.
        /// </summary>
        private void radioNotification_DisconnectDeviceEvent(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            if (Utilities.ProgramCaches.getInstence().IsTransfering)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Can't close transfer view on transfering.");
                return;
            }
            if (Application.Current == null)
            {
                return;
            }
            // The notifier's thread is not known here. Dispatcher.Invoke runs the DataContext read
            // and the close on the UI thread, and waits for them to finish.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.DataContext is FastDriveViewModel)
                {
                    LogMessager.WriteInfo("FastDriveViewModel radioNotification_DisconnectDeviceEvent method.");
                    FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;
                    // Only the device held by the view model counts. A disconnect of any other
                    // serial number is ignored.
                    if (fastDrive._ipod != null && fastDrive._ipod.DeviceInfo != null &&
                        fastDrive._ipod.DeviceInfo.SerialNumber == serialNumber)
                    {
                        CloseTransferView();
                    }
                }
            }));
        }

        /// <summary>
        /// Cancels the current operation or closes the view. While an operation runs, it pauses
        /// first and asks the user to confirm.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Ignores a click from an ImageBtnControl when the pointer is not over it.
            if (sender is Controls.ImageBtnControl && !(sender as Controls.ImageBtnControl).IsMouseOver)
            {
                return;
            }
            if (this.DataContext is FastDriveViewModel)
            {
                FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;
                if (fastDrive.isOperating)
                {
                    if (fastDrive != null)
                    {
                        // Pauses before showing the dialog, so nothing moves while the user
                        // decides. Yes skips the rest and closes the view. No resumes through
                        // StartCommand.
                        fastDrive.PauseCommand();
                        if (AndroidTransfer.Utilities.ToolsHelperView.OpenConfirmWindow(Utilities.LanguageResManager.GetResourceValue("Main_Window_Stop_Tips"), Utilities.ButtonType.YesNO, false, "", Utilities.ImageType.Alert))
                        {
                            fastDrive.SkipCommand();
                            CloseTransferView();
                        }
                        else
                        {
                            fastDrive.StartCommand();
                        }
                    }
                }
                else
                {
                    CloseTransferView();
                }
            }
        }

        /// <summary>
        /// Tears the view down. It clears the view model caches, asks the main window to close the
        /// transfer view, and turns the page buttons back on.
        /// </summary>
        private void CloseTransferView()
        {
            if (this.DataContext is FastDriveViewModel)
            {
                (this.DataContext as FastDriveViewModel).CleanCaches();
            }
            Utilities.ProgramCaches p = Utilities.ProgramCaches.getInstence();
            MainWindow main = p.MainWindowObject;
            if (main != null)
            {
                main.CloseTransferControlView(false, false);
            }
            HomeMainViewModel homemain = p.MainWindowVM;
            if (homemain != null)
            {
                homemain.IsPageBtnEnable = true;
            }
        }

        /// <summary>
        /// Acts only on the first click since the last OnNextTransferView. Repeated clicks made
        /// while the slide runs do not start a second transfer.
        /// </summary>
        private void BtnRightNext_Click(object sender, RoutedEventArgs e)
        {
            clicknum++;
            if (clicknum != 1)
            {
                return;
            }
            OnNextTransferView();
        }
        #endregion

        #region GridView context menu
        /// <summary>
        /// Dispatches context-menu items by their Tag string to the matching view-model command. A
        /// tag not listed here does nothing.
        /// </summary>
        private void system_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is FastDriveViewModel))
            {
                return;
            }
            FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;
            string temptag = (sender as MenuItem).Tag.ToString();
            switch (temptag)
            {
                case "refresh":
                    {
                        fastDrive.OnRefreshCommand();
                    }
                    break;
                case "add":
                    {
                        fastDrive.OnAddCommand();
                    }
                    break;
                case "rename":
                    {
                        fastDrive.OnRenameCommand();
                    }
                    break;
                case "delete":
                    {
                        fastDrive.OnDeleteCommand();
                    }
                    break;
                case "toPC":
                    {
                        fastDrive.OnToPCCommand();
                    }
                    break;
            }
        }
        #endregion

        #region Common Func
        /// <summary>
        /// Changes the width of the header's bottom line depending on scroll position. Only the
        /// branch below can make it 8 narrower than the list.
        /// </summary>
        private void FileSystemGridView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ListView gridView = sender as ListView;
            // This branch applies when the item count times 32 is more than the list height minus
            // 24. For example, 20 items give 640, which beats 476 for a list 500 tall.
            if ((gridView.Items != null ? gridView.Items.Count : 0) * 32 > gridView.ActualHeight - 24)
            {
                double palTabU = 0;
                if (e.ExtentHeight > 0.0)
                {
                    // Scales the scroll offset into viewport units. An offset of 300 in an extent
                    // of 1000 with a viewport of 100 gives 30, which is above 24, so the line
                    // takes the full width.
                    palTabU = e.VerticalOffset / e.ExtentHeight * e.ViewportHeight;
                }

                if (palTabU <= 24)
                {
                    // The guard keeps the width from going negative when the list is narrower than
                    // 8.
                    if (gridView.ActualWidth >= 8)
                        this.HeadColumnBottomLine.Width = gridView.ActualWidth - 8;
                }
                else
                {
                    if (gridView.ActualWidth >= 0)
                        this.HeadColumnBottomLine.Width = gridView.ActualWidth;
                }
            }
            else
            {
                if (gridView.ActualWidth >= 0)
                    this.HeadColumnBottomLine.Width = gridView.ActualWidth;
            }
        }

        /// <summary>
        /// A double click on a folder row opens it. Single clicks, and double clicks on files, fall
        /// through to normal selection.
        /// </summary>
        private void Folder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;
            if (fastDrive != null && e.ClickCount == 2)
            {
                FolderItemViewModel folderItem = (sender as Grid).DataContext as FolderItemViewModel;
                if (folderItem != null && folderItem.IsFolder)
                {
                    fastDrive.OpenFolder(folderItem);
                }
            }
        }

        private void Backward_Click(object sender, RoutedEventArgs e)
        {
            FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;
            if (fastDrive != null)
            {
                // Navigates back, then scrolls the tile list to the top so the new folder starts
                // at its first item.
                fastDrive.Backward();

                // The automation peer's scroll pattern is used to reach the ScrollViewer inside
                // the ListView.
                ListViewAutomationPeer peer = new ListViewAutomationPeer(listview);
                ScrollViewerAutomationPeer svAutomation = peer.GetPattern(PatternInterface.Scroll) as ScrollViewerAutomationPeer;
                (svAutomation.Owner as ScrollViewer).ScrollToVerticalOffset(0);
            }
        }

        /// <summary>
        /// Opens the selected item on a double click, but only when it is a folder. Files are left
        /// alone.
        /// </summary>
        private void FileGridView_MouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;

            if (fastDrive != null)
            {
                ListView view = sender as ListView;

                if (view != null && listview.SelectedItem != null)
                {
                    FolderItemViewModel folderItem = view.SelectedItem as FolderItemViewModel;
                    if (folderItem.IsFolder)
                    {
                        fastDrive.OpenFolder(folderItem);
                    }
                }
            }
        }

        /// <summary>
        /// Imports files dropped onto the list. It sets the drop flag and paths on the view model,
        /// then runs OnAddCommand.
        /// </summary>
        private void FileSystem_fileDroped(object sender, DragEventArgs e)
        {
            FastDriveViewModel systemVM = this.DataContext as FastDriveViewModel;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var strs = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (systemVM != null && strs != null)
                {
                    if (strs.Length == 1)
                    {
                        var path = System.IO.Path.GetTempPath();
                        // The temp path ends in a separator, so GetDirectoryName returns the temp
                        // folder itself. That matches the directory of a file placed directly in
                        // it.
                        if (System.IO.Path.GetDirectoryName(strs[0]) == System.IO.Path.GetDirectoryName(path) && System.IO.Path.GetFileName(strs[0]).StartsWith("__ATADragNDrop__Temp__"))
                        { //若为拖拽临时文件则不导入
                            return;
                        }
                    }
                    systemVM.IsDropImport = true;
                    systemVM.DropFilePathes = strs;
                    // The worker thread only hands OnAddCommand back to the dispatcher. This lets
                    // the drop handler return before the import starts on the UI thread.
                    System.Threading.Thread t = new System.Threading.Thread(
                        new System.Threading.ThreadStart(() =>
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                systemVM.OnAddCommand();
                            }));
                        }
                    ));
                    t.Start();
                }
            }
        }

        /// <summary>
        /// A release whose original source is the ScrollViewer, meaning empty space rather than a
        /// row, clears the IsSelected flag on every item and refreshes the tips.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ScrollViewer)
            {
                FastDriveViewModel systemvm = this.DataContext as FastDriveViewModel;
                if (systemvm != null)
                {
                    if (systemvm.DataItems != null && systemvm.DataItems.Count > 0)
                    {
                        foreach (FolderItemViewModel item in systemvm.DataItems)
                        {
                            item.IsSelected = false;
                        }
                    }
                    systemvm.SetFastDriveTips();
                }
            }
        }

        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;
            if (fastDrive != null)
            {
                fastDrive.Forward();

                ListViewAutomationPeer peer = new ListViewAutomationPeer(listview);
                ScrollViewerAutomationPeer svAutomation = peer.GetPattern(PatternInterface.Scroll) as ScrollViewerAutomationPeer;
                (svAutomation.Owner as ScrollViewer).ScrollToVerticalOffset(0);
            }
        }

        /// <summary>
        /// The grid view and the tile view sit on top of each other. Switching just swaps which one
        /// is visible, and both keep the same items.
        /// </summary>
        private void ShowGridView_Click(object sender, RoutedEventArgs e)
        {
            this.fsBorder.Visibility = Visibility.Visible;
            this.listview.Visibility = Visibility.Hidden;
        }

        private void ShowTileView_Click(object sender, RoutedEventArgs e)
        {
            this.fsBorder.Visibility = Visibility.Hidden;
            this.listview.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only forwards to the view model's tile-view switch. Nothing happens when DataContext is
        /// not a FastDriveViewModel.
        /// </summary>
        public void OnSwitchToImageView()
        {
            FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;
            if (fastDrive != null)
            {
                fastDrive.SwitchMediaViewToTileViewMethod();
            }
        }

        public void OnSwitchToListView()
        {
            FastDriveViewModel fastDrive = this.DataContext as FastDriveViewModel;
            if (fastDrive != null)
            {
                fastDrive.SwitchMediaViewToGrieViewMethod();
            }
        }

        /// <summary>
        /// Keeps FileSystemGridView, listview and each item's IsSelected flag in step, whichever
        /// view raised the change. After that it refreshes the tips.
        /// </summary>
        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AndroidTransfer.AttachBehavior.SelectionHelper.SelectionHelper._isStartDragItem == true)
            {
                //如果正在进行拖拽事件
                //则不感受选中事件
                return;
            }
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    var fsitem = item as FolderItemViewModel;
                    fsitem.IsSelected = true;
                    // The Contains checks skip items that are already selected or already
                    // unselected. The change raised by the other view then adds or removes nothing
                    // new.
                    if (!this.FileSystemGridView.SelectedItems.Contains(fsitem))
                    {
                        this.FileSystemGridView.SelectedItems.Add(fsitem);
                    }
                    if (!this.listview.SelectedItems.Contains(fsitem))
                    {
                        this.listview.SelectedItems.Add(fsitem);
                    }
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    var fsitem = item as FolderItemViewModel;
                    fsitem.IsSelected = false;
                    if (this.FileSystemGridView.SelectedItems.Contains(fsitem))
                    {
                        this.FileSystemGridView.SelectedItems.Remove((fsitem));
                    }
                    if (this.listview.SelectedItems.Contains(fsitem))
                    {
                        this.listview.SelectedItems.Remove((fsitem));
                    }
                }
            }
            FastDriveViewModel FastDrive = this.DataContext as FastDriveViewModel;
            if (FastDrive != null)
            {
                FastDrive.SetFastDriveTips();
            }
        }

        /// <summary>
        /// Dismisses the prompt by sliding it down instead of starting a transfer.
        /// </summary>
        private void closeHasse_Click(object sender, RoutedEventArgs e)
        {
            MoveToHideBorder();
        }

        #region MoveToHideBorder
        /// <summary>
        /// Slides the current slide down by the control's height over 0.3 seconds. The completion
        /// handler then restores the file panel and removes the slide.
        /// </summary>
        private void MoveToHideBorder()
        {
            ContentControl curcitem = null;
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 0)
            {
                if ((this.contentGrid.Children[0] as ContentControl) is ContentControl)
                {
                    curcitem = this.contentGrid.Children[0] as ContentControl;
                }
                else
                {
                    return;
                }
            }
            if (_movetoHideStoryboard == null)
            {
                _movetoHideStoryboard = new System.Windows.Media.Animation.Storyboard();
            }
            System.Windows.Media.Animation.ThicknessAnimationUsingKeyFrames leftAnimation = new System.Windows.Media.Animation.ThicknessAnimationUsingKeyFrames();
            System.Windows.Media.Animation.EasingThicknessKeyFrame easeAni = new System.Windows.Media.Animation.EasingThicknessKeyFrame();
            easeAni.KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3));
            easeAni.Value = new Thickness(0, this.ActualHeight, 0, 0);
            easeAni.EasingFunction = new System.Windows.Media.Animation.PowerEase() { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut, Power = 3 };
            leftAnimation.KeyFrames.Add(easeAni);
            System.Windows.Media.Animation.Storyboard.SetTarget(leftAnimation, curcitem);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(leftAnimation, new PropertyPath(System.Windows.FrameworkElement.MarginProperty));
            _movetoHideStoryboard.Children.Add(leftAnimation);
            _movetoHideStoryboard.Completed += new EventHandler(OnMoveStoryboard_Completed);
            curcitem.BeginStoryboard(_movetoHideStoryboard, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
        }

        private void OnMoveStoryboard_Completed(object sender, EventArgs e)
        {
            // Puts the panel back in its pre-prompt state: the file panel shown, and the transfer
            // panel, next button, free-try image and close button hidden.
            this.fastDrivePanel.Visibility = Visibility.Visible;
            this.transferPanel.Visibility = Visibility.Hidden;
            BtnRightNext.Visibility = Visibility.Hidden;
            freetryImg.Opacity = 0;
            closeHasse.Visibility = Visibility.Hidden;
            // Stops the endless bounce on the next button, since that button is now hidden.
            if (_moveRightStoryboard != null)
            {
                _moveRightStoryboard.Stop();
                _moveRightStoryboard = null;
            }

            if (_movetoHideStoryboard != null)
            {
                _movetoHideStoryboard.Completed -= new EventHandler(OnMoveStoryboard_Completed);
                _movetoHideStoryboard.Stop();
                _movetoHideStoryboard = null;
            }
            if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 0 &&
                (this.contentGrid.Children[0] as ContentControl) is ContentControl)
            {
                // Removes the prompt, so the next EnterHarassmentView starts with its own control
                // as the first child.
                this.contentGrid.Children.RemoveAt(0);
            }
        }
        #endregion

        /// <summary>
        /// free try
        /// </summary>
        private void displayFreeTryAnimation()
        {
            // Fades the free-try image up to full opacity over 0.4 seconds.
            this._freeTryStoryboard = new System.Windows.Media.Animation.Storyboard();
            System.Windows.Media.Animation.DoubleAnimation opacityAnimation = new System.Windows.Media.Animation.DoubleAnimation(1, new System.Windows.Duration(TimeSpan.FromSeconds(0.4)));
            System.Windows.Media.Animation.Storyboard.SetTarget(opacityAnimation, freetryImg);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(opacityAnimation,
                new PropertyPath(System.Windows.UIElement.OpacityProperty));
            _freeTryStoryboard.Children.Add(opacityAnimation);
            _freeTryStoryboard.Completed += new EventHandler(OnFreeTryStoryboard_Completed);
            // FillBehavior.Stop makes the opacity fall back to its base value at the end. The
            // completion handler then sets that base value to 1.
            _freeTryStoryboard.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
            freetryImg.BeginStoryboard(_freeTryStoryboard, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Removes the storyboard and sets the local opacity to 1, so the image stays visible once
        /// the animation lets go of the property.
        /// </summary>
        private void OnFreeTryStoryboard_Completed(object sender, EventArgs e)
        {
            if (_freeTryStoryboard != null)
            {
                _freeTryStoryboard.Completed -= new EventHandler(OnFreeTryStoryboard_Completed);
                _freeTryStoryboard.Stop(freetryImg);
                _freeTryStoryboard.Remove(freetryImg);
                _freeTryStoryboard = null;
                freetryImg.Opacity = 1;
            }
        }


        /// <summary>
        /// Chooses the free-try image by testing the current culture name in a fixed order. The
        /// first match wins, and English is used when nothing matches.
        /// </summary>
        private void LoadFreeTryImage()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string culture = Utilities.LanguageResManager.Culture;
                // A substring test means a regional name such as ja-JP matches the same image as
                // ja.
                if (culture.Contains("ja"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Utilities.LanguageResManager.GetResourceValue("FreeTryJPImg")));
                }
                else if (culture.Contains("fr"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Utilities.LanguageResManager.GetResourceValue("FreeTryFRImg")));
                }
                else if (culture.Contains("de"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Utilities.LanguageResManager.GetResourceValue("FreeTryDEImg")));
                }
                else if (culture.Contains("es"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Utilities.LanguageResManager.GetResourceValue("FreeTrySPImg")));
                }
                else if (culture.Contains("ar"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Utilities.LanguageResManager.GetResourceValue("FreeTryARImg")));
                }
                else if (culture.Contains("zh"))
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Utilities.LanguageResManager.GetResourceValue("FreeTryZHImg")));
                }
                else
                {
                    freetryImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Utilities.LanguageResManager.GetResourceValue("FreeTryENImg")));
                }
            }));
        }

        /// <summary>
        /// Bounces the next button by animating its right margin to 20 over one second. AutoReverse
        /// and Forever make it swing back and forth until stopped.
        /// </summary>
        public void StartMoveRightButton()
        {
            BtnRightNext.Visibility = Visibility.Visible;
            _moveRightStoryboard = new System.Windows.Media.Animation.Storyboard();
            System.Windows.Media.Animation.ThicknessAnimationUsingKeyFrames Animation = new System.Windows.Media.Animation.ThicknessAnimationUsingKeyFrames();
            System.Windows.Media.Animation.EasingThicknessKeyFrame easeAni = new System.Windows.Media.Animation.EasingThicknessKeyFrame();
            easeAni.KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            easeAni.Value = new Thickness(0, 0, 20, 0);
            easeAni.EasingFunction = new System.Windows.Media.Animation.PowerEase() { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut, Power = 3 };
            Animation.KeyFrames.Add(easeAni);
            System.Windows.Media.Animation.Storyboard.SetTarget(Animation, BtnRightNext);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(Animation, new PropertyPath(System.Windows.FrameworkElement.MarginProperty));
            _moveRightStoryboard.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            _moveRightStoryboard.AutoReverse = true;
            _moveRightStoryboard.Children.Add(Animation);
            BtnRightNext.BeginStoryboard(_moveRightStoryboard, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Pausing on hover holds the button still while the user aims at it. MouseLeave resumes
        /// the bounce from the same spot.
        /// </summary>
        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
        {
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
        /// <summary>
        /// 阻止快捷键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
           // Marking Tab and the four arrow keys as handled stops them from moving focus or
           // selection within the grid. All other keys pass through.
           switch(e.Key)
            {
                case Key.Tab:
                    e.Handled = true;
                    break;
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                    e.Handled = true;
                    break;
            }
        }
        #endregion
    }
}
