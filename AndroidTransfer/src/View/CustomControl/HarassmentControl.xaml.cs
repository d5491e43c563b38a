/*
 * Shows the screen for unregistered use, with a language-specific background image, a register
 * dialog and a buy link that is tracked in analytics. On Loaded it disables the language menu,
 * gives itself to the HarassmentViewModel, runs InitHarassment, and then chooses what P_NewControl
 * shows. That choice depends on the new-harassment flag, the registration state, the transfer
 * direction and the free-trial counters. RegisterCompleteEvent is raised after a successful
 * registration, when a trial is started, or at once when a valid trial's start screen has already
 * been shown.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.URLManager;
using AndroidTransfer.View.ViewControl.BuyOptimize.First;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.View.CustomControl
{
    /// <summary>
    /// HarassmentControl.xaml 的交互逻辑
    /// </summary>
    public partial class HarassmentControl : UserControl
    {
        /// <summary>
        /// Set only by the constructor; selects the iOS-to-Android branch in SetControlVisibility.
        /// </summary>
        private bool isiOSToAndroid;
        public delegate void RegisterCompleteHandler();
        public event RegisterCompleteHandler RegisterCompleteEvent;

        public HarassmentControl(bool isiOSToAndroid = false)
        {
            this.isiOSToAndroid = isiOSToAndroid;
            InitializeComponent();
        }

        private void registerBtn_Click(object sender, RoutedEventArgs e)
        {
            var mainWin = ProgramCaches.getInstence();
            AndroidTransfer.View.WindowView.RegisterWindow registerWin = new AndroidTransfer.View.WindowView.RegisterWindow();
            // MainWindowObject from the shared cache is cast to Window so the dialog can be
            // centred on it.
            registerWin.Owner = (Window)mainWin.MainWindowObject;
            registerWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the dialog closes, so IsRegisterResult below reflects the
            // finished dialog.
            registerWin.ShowDialog();

            //register success.
            if (registerWin.IsRegisterResult)
            {
                if (RegisterCompleteEvent != null)
                {
                    RegisterCompleteEvent();
                }
            }
        }

        private void BuyBtn_Click(object sender, RoutedEventArgs e)
        {
            URLManagerHelper.GetInstance().OpenBuyURL();

            // The current culture domain name is sent as the event label along with the buy click.
            string currLanguage = LanguageResManager.GetCultureDomainName();
            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Click, ToolsHelper.GoogleTracing.EventAction.Harassment_Buy, currLanguage);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double widthControl = e.NewSize.Width;
            double heightControl = e.NewSize.Height;

            // The animation host is held at width 1060 whatever the new size is.
            animationControl.Width = 1060;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The language menu is turned off while this screen is shown; nothing in this control
            // turns it back on.
            if (ProgramCaches.getInstence().MainWindowVM != null)
            {
                ProgramCaches.getInstence().MainWindowVM.LanguageMenuEnabled = false;
            }

            var backgroundImage = new BitmapImage();
            backgroundImage.BeginInit();
            // The resource value must be an absolute URI string, because the Uri(string)
            // constructor rejects relative ones.
            backgroundImage.UriSource = new Uri(LanguageResManager.GetResourceValue("HarassmentBackground"));
            backgroundImage.CacheOption = BitmapCacheOption.Default; 
            // DelayCreation defers decoding until the image is first needed.
            backgroundImage.CreateOptions = BitmapCreateOptions.DelayCreation; 
            backgroundImage.EndInit();
            Image img = new Image();
            img.Source = backgroundImage;
            this.animationControl.Content = img;

            HarassmentViewModel viewModel = this.DataContext as HarassmentViewModel;
            if (viewModel != null)
            {
                viewModel.harassControl = this;
                viewModel.InitHarassment();
            }

            // Runs after InitHarassment, so the view model has been set up before the panels are
            // chosen.
            this.SetControlVisibility();
        }

        private void SetControlVisibility()
        {
            // The new panels appear only when the new-harassment flag is on and the software is
            // unregistered; otherwise P_NewControl is hidden and P_Control stays visible.
            if (ProgramCaches.isUseNewHarassment && !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                this.P_Control.Visibility = Visibility.Hidden;
                if (this.isiOSToAndroid)
                {//iOS To Android
                    NotAvailableWithFreeTrialControl control = new NotAvailableWithFreeTrialControl(true);
                    // The child's registration completion is forwarded as this control's
                    // RegisterCompleteEvent.
                    control.RegistCompleteEvent += () =>
                        {
                            if (this.RegisterCompleteEvent != null)
                            {
                                this.RegisterCompleteEvent();
                            }
                        };
                    this.P_NewControl.Content = control;
                }
                else
                {//Android To Android
                    bool isValid = false;
                    // Both counters must be positive. Example: FreeDays 5 with FreeItems 0 is
                    // invalid and leads to ItemRunOutControl, while FreeDays 0 leads to
                    // ExpiredDiscountControl whatever FreeItems is.
                    if (ProgramValidTools.getInstance().FreeDays > 0 && ProgramValidTools.getInstance().FreeItems > 0)
                    {
                        isValid = true;
                    }
                    if (isValid)
                    {
                        if (ProgramCaches.IsShowFirstSatrt)
                        {
                            // The flag is cleared before the start screen is shown, so later loads
                            // with a valid trial raise RegisterCompleteEvent straight away.
                            ProgramCaches.IsShowFirstSatrt = false;

                            TransferStartControl control = new TransferStartControl();
                            control.FreeTrialNowBtn.Click += (a, b) =>
                                {
                                    // The start-control loaded flag is cleared before subscribers
                                    // are told the trial has started.
                                    ProgramCaches.isStartControlLoaded = false;
                                    if (this.RegisterCompleteEvent != null)
                                    {
                                        this.RegisterCompleteEvent();
                                    }
                                };
                            this.P_NewControl.Content = control;
                        }
                        else
                        {
                            if (this.RegisterCompleteEvent != null)
                            {
                                this.RegisterCompleteEvent();
                            }
                        }
                    }
                    else
                    {
                        if (ProgramValidTools.getInstance().FreeDays == 0)
                        {
                            // No handler is attached here, so this branch never raises
                            // RegisterCompleteEvent itself.
                            ExpiredDiscountControl control = new ExpiredDiscountControl();
                            this.P_NewControl.Content = control;
                        }
                        else
                        {
                            ItemRunOutControl control = new ItemRunOutControl(false);
                            control.RegistCompleteEvent += () =>
                                    {
                                        if (this.RegisterCompleteEvent != null)
                                        {
                                            this.RegisterCompleteEvent();
                                        }
                                    };
                            this.P_NewControl.Content = control;
                        }
                    }
                }
            }
            else
            {
                this.P_NewControl.Visibility = Visibility.Hidden;
            }
        }
    }
}
