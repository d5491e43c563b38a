/*
 * Code-behind for a WPF user control that shows what can be moved to an Android device from a
 * chosen source, working through the ToAndroidDetailViewModel held in DataContext. On Loaded it
 * gives the view model a reference to itself, sets the top title key for the source type, loads
 * data and builds the localized tip text; language-change notifications rebuild that text, but
 * only while the control is loaded. Device checkboxes open one shared popup list, and click
 * handlers pass selections and removals to the view model. A backup list control can slide in or
 * out of a content area. Two repeating storyboards nudge the left and right navigation buttons and
 * pause on hover. The nullable isiCloud flag, set when a backup list finishes loading, decides
 * which no-data message is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl.BackupListControl;
using AndroidTransfer.View.ViewControl.AndroidMover;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.iCloudViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// A control that shows the contents and detail data of Android Mover.
    /// </summary>
    public partial class ToAndroidDetailControl : UserControl
    {
        #region Identity

        /// <summary>
        /// Subscribes to a singleton's language event. The handler returns early until IsLoaded is
        /// true, so an event that comes before Loaded does nothing; UserControl_Loaded then calls
        /// the handler directly to build the text.
        /// </summary>
        public ToAndroidDetailControl()
        {
            this.InitializeComponent();
            RadioNotification.getInstence()
                .UpdateLanguageEvent += this.ToAndroidDetailControl_UpdateLanguageEvent;
        }

        #endregion

        #region Attribute

        /// <summary>
        /// True until the first Loaded. It keeps the popup placement callback from being attached
        /// again when Loaded fires a second time.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Created once by StartMoveRightButton and reused afterwards. Null means the right-button
        /// animation has not started, and the hover, enable and unload handlers check for that.
        /// </summary>
        private Storyboard _moveRightStoryboard;
        /// <summary>
        /// Created anew by StartMoveLeftButton each time BtnLeft becomes visible, and set back to
        /// null by CloseMoveLeftButton.
        /// </summary>
        private Storyboard _moveStoryboard;

        #endregion

        /// <summary>
        /// Update language.
        /// </summary>
        private void ToAndroidDetailControl_UpdateLanguageEvent()
        {
            // Until the control is loaded nothing is rebuilt; Loaded calls this method at its end,
            // so the first build happens there.
            if (!this.IsLoaded)
            {
                return;
            }

            // Connection tips.
            this.P_AndroidConnect.Inlines.Clear();
            // Splits on the literal marker "XXXX" with None, so empty pieces still count. Two
            // markers give three pieces: text before the USB button, text between the buttons, and
            // text after the Wi-Fi button. For example, "A XXXX B XXXX C" gives "A ", " B " and "
            // C". The resource must hold two markers, because index [2] below has no guard.
            string[] androidConnect_Tips =
                LanguageResManager.GetResourceValue("nodevice_connect_android")
                                  .Split(new[] {"XXXX"}, StringSplitOptions.None);

            //Text
            Run run = new Run();
            run.Text = androidConnect_Tips[0];
            this.P_AndroidConnect.Inlines.Add(run);

            //Button
            FontButtonControl btn_isAndroid = UITools.CreateReviewBtn("BackViewBtnStyle");
            btn_isAndroid.ButtonText = LanguageResManager.GetResourceValue("nodevice_connect_android_usb");
            btn_isAndroid.Margin = new Thickness(0, 0, 0, -3);
            // False opens the USB connection guide.
            btn_isAndroid.Command = new RelayCommand(parms => this.OpenConnectWindowCommand(false));

            this.P_AndroidConnect.Inlines.Add(btn_isAndroid);

            run = new Run();
            run.Text = androidConnect_Tips[1];
            this.P_AndroidConnect.Inlines.Add(run);

            FontButtonControl btn_isWifiAndroid = UITools.CreateReviewBtn("BackViewBtnStyle");
            btn_isWifiAndroid.ButtonText = LanguageResManager.GetResourceValue("nodevice_connect_android_wifi");
            btn_isWifiAndroid.Margin = new Thickness(0, 0, 0, -3);
            // True opens the Wi-Fi connection guide.
            btn_isWifiAndroid.Command = new RelayCommand(parms => this.OpenConnectWindowCommand(true));

            this.P_AndroidConnect.Inlines.Add(btn_isWifiAndroid);

            run = new Run();
            run.Text = androidConnect_Tips[2];
            this.P_AndroidConnect.Inlines.Add(run);

            //source is android
            this.CreateSourceIsAndroidTip();

            //Select other backup file.
            this.InitSelectOtherText();

            // Re-applies the no-data message in the new language, using the current isiCloud
            // state.
            this.ShowNoBackupTip();
        }


        /// <summary>
        /// Set source is android tip.
        /// </summary>
        private void CreateSourceIsAndroidTip()
        {
            // Same loaded guard as the language handler, since this method is also reached from
            // there.
            if (!this.IsLoaded)
            {
                return;
            }

            // Connection tips.
            this.P_IOSConnect.Inlines.Clear();
            // Builds the same sentence, from the same resource and with the same two commands,
            // into P_IOSConnect, so both panels show the same Android connection help.
            string[] androidConnect_Tips =
                LanguageResManager.GetResourceValue("nodevice_connect_android")
                                  .Split(new[] {"XXXX"}, StringSplitOptions.None);

            //Text
            Run run = new Run();
            run.Text = androidConnect_Tips[0];
            this.P_IOSConnect.Inlines.Add(run);

            //Button
            FontButtonControl btn_isAndroid = UITools.CreateReviewBtn("BackViewBtnStyle");
            btn_isAndroid.ButtonText = LanguageResManager.GetResourceValue("nodevice_connect_android_usb");
            btn_isAndroid.Margin = new Thickness(0, 0, 0, -3);
            btn_isAndroid.Command = new RelayCommand(parms => this.OpenConnectWindowCommand(false));

            this.P_IOSConnect.Inlines.Add(btn_isAndroid);

            run = new Run();
            run.Text = androidConnect_Tips[1];
            this.P_IOSConnect.Inlines.Add(run);

            FontButtonControl btn_isWifiAndroid = UITools.CreateReviewBtn("BackViewBtnStyle");
            btn_isWifiAndroid.ButtonText = LanguageResManager.GetResourceValue("nodevice_connect_android_wifi");
            btn_isWifiAndroid.Margin = new Thickness(0, 0, 0, -3);
            btn_isWifiAndroid.Command = new RelayCommand(parms => this.OpenConnectWindowCommand(true));

            this.P_IOSConnect.Inlines.Add(btn_isWifiAndroid);

            run = new Run();
            run.Text = androidConnect_Tips[2];
            this.P_IOSConnect.Inlines.Add(run);
        }

        /// <summary>
        /// Show how to connect mobile device to computer.
        /// </summary>
        /// <param name="isWifi">If true, Wi-Fi model, otherwise USB model.</param>
        private void OpenConnectWindowCommand(bool isWifi)
        {
            // Shows ConnectView in the shared tips window; isWifi picks the Wi-Fi or the USB
            // guide.
            ToolsHelperView.OpenTipsWindow(new ConnectView(isWifi), "");
        }

        #region UI event.

        /// <summary>
        /// Loaded and transfor data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When DataContext is not this view model, the view-model steps are skipped, but the
            // popup hookup, button visibility and text build below still run.
            if (this.DataContext is ToAndroidDetailViewModel toAndroidDetailVM)
            {
                // For iCloud only, the IsEnabled binding is cleared so the view model can no
                // longer disable the button, and it is forced on.
                if (toAndroidDetailVM.SourceType == ToAndroidSourceType.iCloud)
                {
                    //Clear bingding, iCloud backup fuction can use “Transfer now” button.
                    BindingOperations.ClearBinding(this.BtnRightNext, UIElement.IsEnabledProperty);
                    this.BtnRightNext.IsEnabled = true;
                }

                toAndroidDetailVM.IsDistinctSelect = true;
                // Gives the view model a back reference so it can reach this control's public
                // members.
                toAndroidDetailVM.toAndroidDetailControl = this;
                // Key for the top title, chosen by source type. Types not listed leave it empty,
                // and SetTopTitle then receives "".
                string normolEvent = "";
                switch (toAndroidDetailVM.SourceType)
                {
                    case ToAndroidSourceType.IOS:
                        normolEvent = "AM_Connect_iOSToAndroid_1";
                        break;
                    case ToAndroidSourceType.iTunes:
                        normolEvent = "AM_Connect_iTunesToAndroid_1";
                        break;
                    case ToAndroidSourceType.iTunesBackup:
                        normolEvent = "AM_Connect_iTunesBackupToAndroid_1";
                        break;
                    case ToAndroidSourceType.iCloud:
                        normolEvent = "AM_Connect_iCloudToAndroid_1";
                        break;
                    case ToAndroidSourceType.iCloudBackup:
                        normolEvent = "AM_Connect_iCloudBackupToAndroid_1";
                        break;
                    case ToAndroidSourceType.Android:
                        normolEvent = "AM_Connect_AndroidToAndroid_1";
                        break;
                    default:
                        break;
                }

                // The null-conditional call skips the title when MainWindowVM is not set.
                ProgramCaches.getInstence().MainWindowVM?.SetTopTitle(normolEvent);
                toAndroidDetailVM.ChangeSourceType(false);
            }

            if (this.isFirstLoad)
            {
                this.isFirstLoad = false;
                // Popup placement is delegated to SetPopupPlace. The isFirstLoad guard stops
                // repeated Loaded events from adding the callback again.
                this.PopupDeivceList.CustomPopupPlacementCallback += this.SetPopupPlace;
            }

            // LoadData runs on every Loaded, not only the first.
            if (this.DataContext is ToAndroidDetailViewModel)
            {
                (this.DataContext as ToAndroidDetailViewModel).LoadData();
            }

            this.BtnRightNext.Visibility = Visibility.Visible;

            // The first text build; IsLoaded is true now, so the guards pass.
            this.ToAndroidDetailControl_UpdateLanguageEvent();
        }

        /// <summary>
        /// Pins mainPanel to the control's new size; contentBorder follows the width only.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double w = e.NewSize.Width;
            double h = e.NewSize.Height;
            this.mainPanel.Width = w;
            this.mainPanel.Height = h;
            this.contentBorder.Width = w;
        }

        /// <summary>
        /// SetPopupPlace for PopupDeivceList.
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private CustomPopupPlacement[] SetPopupPlace(Size popupSize, Size targetSize, Point offset)
        {
            // Returns one placement that puts the popup's top-left at the target's left edge, 6
            // units below its bottom. For a 40-high checkbox the offset is (0, 46).
            // PopupPrimaryAxis.None gives WPF no preferred axis when it shifts the popup at screen
            // edges.
            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(new Point(0, targetSize.Height + 6),
                                         PopupPrimaryAxis.None)
            };
        }

        /// <summary>
        /// Select all data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SellectAll_Click(object sender, RoutedEventArgs e)
        {
            var toAndroidDetailVM = this.DataContext as ToAndroidDetailViewModel;
            if (toAndroidDetailVM != null)
            {
                // Passes the select-all checkbox state down so every child follows it.
                toAndroidDetailVM.SelectChild(SelectAll.IsChecked.Value);
            }
        }

        /// <summary>
        /// Select child.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChildCheckBox_Click(object sender, RoutedEventArgs e)
        {
            //Alert window.
            CheckBox box = sender as CheckBox;
            if (box != null)
            {
                // The item model sits in the clicked checkbox's DataContext.
                MenuItemModel itemOption = box.DataContext as MenuItemModel;
                if (itemOption != null)
                {
                    // An item showing the iCloud indicator cannot be selected. The click is undone
                    // and a CloseCloudWindow tip for its category opens, keyed by SerialNo. The
                    // early return skips CheckSelectAllState, so the select-all box keeps its
                    // state.
                    if (itemOption.IcloudVisibiliy == Visibility.Visible)
                    {
                        box.IsChecked = false;
                        ToolsHelperView.OpenTipsWindow(new CloseCloudWindow(itemOption.ItemCategory),
                                                       itemOption.SerialNo);
                        return;
                    }
                    else if (itemOption.IsOfficialShow)
                    {
                        // Items flagged IsOfficialShow are refused the same way, with the
                        // official-app tip window.
                        box.IsChecked = false;
                        ToolsHelperView.OpenTipsWindow(new OfficiaAppTipWindow(),
                                                       itemOption.SerialNo);
                        return;
                    }
                }
            }

            // For an ordinary item, the select-all checkbox is recomputed from the children's
            // states.
            var toAndroidDetailVM = this.DataContext as ToAndroidDetailViewModel;
            if (toAndroidDetailVM != null)
            {
                toAndroidDetailVM.CheckSelectAllState();
            }
        }

        /// <summary>
        /// Change device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectDeviceChange_Click(object sender, RoutedEventArgs e)
        {
            // The popup closes first, so it closes even when the clicked element carries no
            // device.
            this.PopupDeivceList.IsOpen = false;
            ToAndroidDetailViewModel toAndroidDetailVM = this.DataContext as ToAndroidDetailViewModel;
            // The device comes from the DataContext of the clicked list item.
            DeviceDataViewModel device = (sender as FrameworkElement)?.DataContext as DeviceDataViewModel;
            if (toAndroidDetailVM != null && device != null)
            {
                toAndroidDetailVM.SelectDevice(device);
            }
        }

        #region Show device list

        /// <summary>
        /// Show the devices of iOS.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IOSCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var toAndroidDetailVM = this.DataContext as ToAndroidDetailViewModel;
            if (toAndroidDetailVM != null)
            {
                // The list opens only when there is more than one iOS device; with one or none,
                // nothing opens.
                if (toAndroidDetailVM.IOSDeviceCollection.Count > 1)
                {
                    this.PopupDeivceList.PlacementTarget = CheckBoxIOS;
                    this.DeviceListView.ItemsSource = toAndroidDetailVM.IOSDeviceCollection;
                    // The list is 2 units narrower than the checkbox's rendered width. For
                    // example, a 200-wide checkbox gives a 198-wide list.
                    this.DeviceListView.Width = CheckBoxIOS.ActualWidth - 2;
                    ((ToAndroidDetailViewModel) this.DataContext).isAndroidListSource = false;
                    this.PopupDeivceList.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Show the devices of android.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AndroidCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ToAndroidDetailViewModel toAndroidDetailVM = this.DataContext as ToAndroidDetailViewModel;
            if (toAndroidDetailVM != null)
            {
                if (toAndroidDetailVM.AndroidDeviceCollection.Count > 1)
                {
                    // Anchors the popup to the clicked element rather than a fixed checkbox, and
                    // uses its width for the list.
                    this.PopupDeivceList.PlacementTarget = sender as FrameworkElement;
                    this.DeviceListView.ItemsSource = toAndroidDetailVM.AndroidDeviceCollection;
                    this.DeviceListView.Width = (sender as FrameworkElement).ActualWidth - 2;
                    ((ToAndroidDetailViewModel) this.DataContext).isAndroidListSource = true;
                    // isAndroidListSource tells the view model which collection the shared popup
                    // is showing: true here, false for iOS.
                    this.PopupDeivceList.IsOpen = true;
                }
            }
        }

        private void PopupDeivceList_Closed(object sender, EventArgs e)
        {
            // Clearing ItemsSource on close drops the last collection; each open assigns its own
            // collection again.
            this.DeviceListView.ItemsSource = null;
        }

        #endregion

        public void StartMoveRightButton()
        {
            // On later calls the existing storyboard is reused. It resumes only when the button is
            // enabled; otherwise it is left as it is.
            if (this._moveRightStoryboard != null)
            {
                if (this.BtnRightNext.IsEnabled)
                {
                    this._moveRightStoryboard.Resume(this.BtnRightNext);
                }

                return;
            }

            _moveRightStoryboard = new Storyboard();

            ThicknessAnimationUsingKeyFrames moveRight = new ThicknessAnimationUsingKeyFrames();

            EasingThicknessKeyFrame moveRightFrame1 = new EasingThicknessKeyFrame();
            moveRightFrame1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            // Margin moves from its current value to a right margin of 20 over one second. With
            // AutoReverse and Forever this gives a two-second back-and-forth cycle.
            moveRightFrame1.Value = new Thickness(0, 0, 20, 0);

            PowerEase ease = new PowerEase();
            ease.EasingMode = EasingMode.EaseOut;
            // EaseOut with Power 3 moves fast at first and slows near the end of each half-cycle.
            ease.Power = 3;
            moveRightFrame1.EasingFunction = ease;

            moveRight.KeyFrames.Add(moveRightFrame1);
            Storyboard.SetTarget(moveRight, BtnRightNext);
            Storyboard.SetTargetProperty(moveRight, new PropertyPath(Button.MarginProperty));

            this._moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            this._moveRightStoryboard.AutoReverse = true;
            this._moveRightStoryboard.Children.Add(moveRight);
            // isControllable true is needed for the later Pause and Resume calls that pass
            // BtnRightNext. SnapshotAndReplace takes over any margin animation already running.
            this.BtnRightNext.BeginStoryboard(this._moveRightStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Unlike the right button, this builds a new storyboard on every call; it runs each time
        /// BtnLeft becomes visible.
        /// </summary>
        public void StartMoveLeftButton()
        {
            //ContinueBtn
            _moveStoryboard = new Storyboard();

            ThicknessAnimationUsingKeyFrames moveLeft = new ThicknessAnimationUsingKeyFrames();

            EasingThicknessKeyFrame moveLeftFrame1 = new EasingThicknessKeyFrame();
            moveLeftFrame1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
            // The same cycle as the right button, but moving toward a left margin of 20.
            moveLeftFrame1.Value = new Thickness(20, 0, 0, 0);

            PowerEase ease = new PowerEase();
            ease.EasingMode = EasingMode.EaseOut;
            ease.Power = 3;
            moveLeftFrame1.EasingFunction = ease;

            moveLeft.KeyFrames.Add(moveLeftFrame1);
            Storyboard.SetTarget(moveLeft, this.BtnLeft);
            Storyboard.SetTargetProperty(moveLeft, new PropertyPath(Button.MarginProperty));

            this._moveStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            this._moveStoryboard.AutoReverse = true;
            this._moveStoryboard.Children.Add(moveLeft);
            this.BtnLeft.BeginStoryboard(this._moveStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        public void CloseMoveLeftButton()
        {
            if (this._moveStoryboard != null)
            {
                this._moveStoryboard.Stop();
                // Stop then Remove drops the animation clock, so Margin goes back to its base
                // value. Nulling the field lets the hover handlers skip and the next show build a
                // fresh storyboard.
                this._moveStoryboard.Remove(this.BtnLeft);
                this._moveStoryboard = null;
            }
        }

        private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this._moveRightStoryboard != null)
            {
                // Holds the button still while the pointer is over it; MouseLeave resumes it.
                this._moveRightStoryboard.Pause(this.BtnRightNext);
            }
        }

        private void BtnRightNext_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this._moveRightStoryboard != null)
            {
                this._moveRightStoryboard.Resume(this.BtnRightNext);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Paused rather than removed, so a later StartMoveRightButton call can resume the same
            // storyboard.
            if (this._moveRightStoryboard != null)
            {
                this._moveRightStoryboard.Pause(this.BtnRightNext);
            }
        }

        /// <summary>
        /// Remove iCloud account.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExistiCloud_Click(object sender, RoutedEventArgs e)
        {
            this.PopupDeivceList.IsOpen = false;
            ToAndroidDetailViewModel toAndroidDetailVM = this.DataContext as ToAndroidDetailViewModel;
            if (toAndroidDetailVM != null)
            {
                if (sender is Button btn)
                {
                    if (btn.DataContext is DeviceDataViewModel deviceInfo)
                    {
                        // The account is removed from the program-wide cache by device name, then
                        // from the view model's collection by device object.
                        ProgramCaches.getInstence().RemoveiCloudAccount(deviceInfo.DeviceName);
                        toAndroidDetailVM.RemoveiCloudAccount(deviceInfo);
                    }
                }
            }

            // Marks the routed click handled so it does not bubble to ancestor elements.
            e.Handled = true;
        }

        /// <summary>
        /// Online guideline.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help link always opens the Wi-Fi guide.
            this.OpenConnectWindowCommand(true);
        }

        /// <summary>
        /// Bounce the first element of the canvas up and down.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            var canvas = sender as Canvas;

            //Canvas content.
            if (canvas != null && canvas.Children.Count > 0)
            {
                // Only the first child moves. Canvas.Top runs from 8 to 0 and back, a two-second
                // cycle repeated forever. It starts with Begin() and no owner, so nothing here
                // pauses or stops it.
                UIElement firstChild = canvas.Children[0];
                DoubleAnimation animY = new DoubleAnimation();
                animY.AutoReverse = true;
                animY.From = 8;
                animY.To = 0;
                animY.Duration = new Duration(TimeSpan.FromSeconds(1));
                Storyboard.SetTarget(animY, firstChild);
                Storyboard.SetTargetProperty(animY, new PropertyPath(Canvas.TopProperty));

                var stb = new Storyboard();
                stb.RepeatBehavior = RepeatBehavior.Forever;
                stb.RepeatBehavior = RepeatBehavior.Forever;

                stb.Children.Add(animY);
                stb.Begin();
            }
        }

        private bool isAnimation = false;
        /// <summary>
        /// Last requested state of the backup list. A call that asks for the same state returns
        /// early.
        /// </summary>
        private bool isBackupListOpened = false;
        /// <summary>
        /// Null hides the no-data message, true selects the iCloud message, and false selects the
        /// iTunes-backup message with a button.
        /// </summary>
        private bool? isiCloud;

        /// <summary>
        /// Show backup data.
        /// </summary>
        public void AnimationBackupListControl(bool isOpen, BackupListUC control = null)
        {
            // Repeated requests are ignored. For example, two open calls in a row run the slide
            // only once.
            if (this.isAnimation || this.isBackupListOpened == isOpen)
            {
                return;
            }

            this.isBackupListOpened = isOpen;
            if (isOpen)
            {
                //Show select all parameter and select other.
                this.SelectAllPanel.Visibility = Visibility.Hidden;
                if (this.DataContext is ToAndroidDetailViewModel toAndroidDetailVM)
                {
                    if (toAndroidDetailVM.SourceType == ToAndroidSourceType.iTunesBackup)
                    {
                        this.SelectAllPanel.Visibility = Visibility.Hidden;
                        this.SelectOtherBackupPanel.Visibility = Visibility.Visible;
                        // Only an iTunes backup source shows the "select other backup" line in
                        // place of select-all.
                        this.InitSelectOtherText();
                    }
                }

                //Show no data tip.
                this.P_LoadingPanel.Visibility = Visibility.Collapsed;
                this.P_PNotConnect.Visibility = Visibility.Collapsed;
                this.P_NodataPanel.Visibility = Visibility.Collapsed;

                this.P_Loading.IsChecked = false;
                // Open expects a non-null control, since its P_Loading is used right away.
                this.P_BackupList.Content = control;
                // The control's P_Loading being unchecked marks the end of loading. The handler
                // then chooses the no-data message from the kind of view model behind the list and
                // whether its BackupCollection is empty.
                control.P_Loading.Unchecked += (a, b) =>
                {
                    P_LoadingPanel.Visibility = Visibility.Collapsed;
                    this.P_Loading.IsChecked = true;
                    if (control.DataContext is iCloudDetailViewModel iCloudDetailVM)
                    {
                        //iCloud backup
                        if (iCloudDetailVM.BackupCollection.Count == 0)
                        {
                            this.isiCloud = true;
                            this.ShowNoBackupTip();
                        }
                        else
                        {
                            this.isiCloud = null;
                            this.P_NodataPanel.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (control.DataContext is iTunesBackupViewModel iTunesBackupVM)
                    {
                        if (iTunesBackupVM.BackupCollection.Count == 0)
                        {
                            this.P_NodataPanel.Visibility = Visibility.Visible;
                            this.isiCloud = false;
                            this.ShowNoBackupTip();
                        }
                        else
                        {
                            this.isiCloud = null;
                            this.P_NodataPanel.Visibility = Visibility.Collapsed;
                        }
                    }
                };

                // Checked marks the start of loading, so the loading panel shows while the list
                // fills.
                control.P_Loading.Checked += (a, b) =>
                {
                    this.P_LoadingPanel.Visibility = Visibility.Visible;
                    this.P_Loading.IsChecked = true;
                };

                this.P_BackupListPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.SelectAllPanel.Visibility = Visibility.Visible;
                this.SelectOtherBackupPanel.Visibility = Visibility.Collapsed;
            }

            if (!isOpen)
            {
                // On close, the hosted list is released and its panel hidden before the slide
                // plays.
                this.P_BackupList.Content = null;
                this.P_BackupListPanel.Visibility = Visibility.Collapsed;
            }

            Storyboard storyboard = new Storyboard();
            double duration = 500;
            // contentBorder slides on X from -40 when opening, or from 100 when closing, to 0 over
            // 500 ms, while opacity rises from 0 to 1. The "RenderTransform.X" path needs
            // contentBorder's RenderTransform to be a transform with an X property.
            var animation = new DoubleAnimation
                            {
                                From = isOpen ? -40 : 100,
                                To = 0,
                                EasingFunction = new CubicEase {EasingMode = EasingMode.EaseInOut},
                                Duration = TimeSpan.FromMilliseconds(duration)
                            };

            Storyboard.SetTarget(animation, contentBorder);
            Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.X"));

            storyboard.Children.Add(animation);

            DoubleAnimation opacityAnimation = new DoubleAnimation();
            opacityAnimation.From = 0;
            opacityAnimation.To = 1;
            opacityAnimation.EasingFunction = new CubicEase {EasingMode = EasingMode.EaseInOut};
            opacityAnimation.Duration = TimeSpan.FromMilliseconds(duration);

            Storyboard.SetTarget(opacityAnimation, contentBorder);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(Border.OpacityProperty));
            storyboard.Children.Add(opacityAnimation);

            // When the slide finishes, P_AnimationBorder collapses.
            storyboard.Completed += (a, b) =>
            {
                P_AnimationBorder.Visibility = Visibility.Collapsed;
            };

            storyboard.Begin();
        }

        /// <summary>
        /// Init select others text to select a snapshot or bacup file.
        /// </summary>
        private void InitSelectOtherText()
        {
            // RemoveEmptyEntries drops empty pieces, unlike the connection tips. So text that
            // begins with the marker gives only one piece, strs[1] throws, and the catch below
            // leaves the inlines half built.
            var strs = LanguageResManager.GetResourceValue("BL_SelectOther_Tips")
                                         .Split(new[] {"XXXX"}, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                this.SelectOtherBackup.Inlines.Clear();

                Run r1 = new Run();
                r1.Text = strs[0];
                this.SelectOtherBackup.Inlines.Add(r1);

                FontButtonControl _btn = UITools.CreateReviewBtn("SelectOtherBackupStyle");
                // The inline button triggers the same backup-path picker as the no-data link.
                _btn.Click += this.SelectOtherBtn_Click;
                _btn.Margin = new Thickness(0, 0, 0, -4);
                this.SelectOtherBackup.Inlines.Add(_btn);

                Run r2 = new Run();
                r2.Text = strs[1];
                this.SelectOtherBackup.Inlines.Add(r2);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Select other backup button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectOtherBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ToAndroidDetailViewModel toAndroidDetailVM)
            {
                // The picker opens only when an iTunes backup view model exists.
                if (toAndroidDetailVM.itunesBackupVM != null)
                {
                    toAndroidDetailVM.itunesBackupVM.SelectBackupPath();
                }
            }
        }

        /// <summary>
        /// Start animation after guide ui.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnLeft_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue arrives boxed, so it is type-checked before the cast.
            if (e.NewValue is bool)
            {
                bool isVisiable = (bool) e.NewValue;
                if (isVisiable)
                {
                    // Visible starts a new left-button storyboard; hidden stops and releases it.
                    this.StartMoveLeftButton();
                }
                else
                {
                    CloseMoveLeftButton();
                }
            }
        }

        private void BtnLeft_MouseEnter(object sender, MouseEventArgs e)
        {
            _moveStoryboard?.Pause(BtnLeft);
        }

        private void BtnLeft_MouseLeave(object sender, MouseEventArgs e)
        {
            _moveStoryboard?.Resume(BtnLeft);
        }

        private void DistinctSelectAll_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnRightNext_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Enabling resumes the right-button animation and disabling pauses it. Both do
                // nothing before StartMoveRightButton has run, and any exception is ignored.
                if ((bool) e.NewValue)
                {
                    _moveRightStoryboard?.Resume(BtnRightNext);
                }
                else
                {
                    _moveRightStoryboard?.Pause(BtnRightNext);
                }
            }
            catch (Exception)
            {
            }
        }

        private void ShowNoBackupTip()
        {
            // With no recorded empty-list state, the no-data panel stays collapsed.
            if (!isiCloud.HasValue)
            {
                this.P_NodataPanel.Visibility = Visibility.Collapsed;
                return;
            }

            this.P_NodataPanel.Visibility = Visibility.Visible;
            if (isiCloud == true)
            {
                // The iCloud case is plain text; the iTunes-backup case below is built from
                // inlines with a picker button between two pieces.
                this.P_NoData.Text = LanguageResManager.GetResourceValue("iCloudbackup_noData");
            }
            else
            {
                // Split the same way as the "select other" text: two non-empty pieces separated by
                // the marker are expected, one on each side of the button.
                var strs = LanguageResManager.GetResourceValue("Android_Mover_iTunesBackup_NoDataTitle")
                                             .Split(new[] {"XXXX"}, StringSplitOptions.RemoveEmptyEntries);
                this.P_NoData
                    .Inlines.Clear();
                Run r1 = new Run();
                r1.Text = strs[0];
                this.P_NoData.Inlines.Add(r1);

                FontButtonControl _btn = UITools.CreateReviewBtn("SelectOtherBackupStyle");
                _btn.Click += this.SelectOtherBtn_Click;
                _btn.Margin = new Thickness(0, 0, 0, -4);
                this.P_NoData.Inlines.Add(_btn);

                Run r2 = new Run();
                r2.Text = strs[1];
                this.P_NoData.Inlines.Add(r2);
            }
        }

        #endregion
    }
}
