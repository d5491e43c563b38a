/*
 * Hosts the progress and animation view shown while content is exported to a computer or iTunes,
 * or imported from a device. On its first Loaded event it picks the animation setup and the
 * startup call according to which of three view models is the DataContext: AllExportingViewModel,
 * ImportViewModel or AndroidImportViewModel. The click handler on the same three view models
 * pauses the running work, asks the user whether to stop, then either skips the work or restarts
 * it. The wait spinner lives in a CommonProgress built in the constructor and is toggled through
 * StartWaitAnimation and StopWaitAnimation.
 */
namespace AndroidTransfer.View.ViewControl.AllToiTunesPC
{
    using AndroidTransfer.Utilities;
    using AndroidTransfer.View.CustomControl.Animation;
    using AndroidTransfer.View.CustomControl.ProgressControl;
    using AndroidTransfer.ViewModel.ControlViewModel;
    using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
    using SyncLibrary;
    using SyncLibrary.IPodDevice;
    using SyncLibrary.IPodDevice.FileSystems;
    using System.Windows;
    using System.Windows.Controls;
    using ToolsHelper.SysLog;

    public partial class AllExportingControl : UserControl
    {
        /// <summary>
        /// Created in UserControl_Loaded for whichever view model is bound, then placed into
        /// AnimationControl.
        /// </summary>
        private AllToPCAnimationControl allToPCAnimation;

        /// <summary>
        /// Created in the constructor, so it is non-null for the life of the control.
        /// </summary>
        private CommonProgress progressContent;

        /// <summary>
        /// Mirrors whether the wait spinner is running; it changes only when progressContent
        /// exists.
        /// </summary>
        public bool IsAnimation;

        /// <summary>
        /// Set on the first Loaded event so that later Loaded events do not rebuild the animation
        /// or start the work a second time.
        /// </summary>
        private bool isLoad;

        public AllExportingControl()
        {
            this.InitializeComponent();
            // Builds the progress content before any Loaded event, so StartWaitAnimation has
            // something to act on even when it is called early.
            this.InitSkinProgress();
        }

        private void InitSkinProgress()
        {
            this.progressContent = new CommonProgress();
            this.ProgressControl.Content = this.progressContent;
        }

        /// <summary>
        /// If the DataContext matches none of the three view models, nothing is shown or started,
        /// although isLoad is still set.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isLoad)
            {
                return;
            }

            this.isLoad = true;
            if (this.DataContext is AllExportingViewModel)
            {
                var exportType = this.DataContext as AllExportingViewModel;

                // Export type maps to the first constructor argument: iTunes gives 2, ExportToPC
                // gives 1, and any other value stays 0.
                var exportIndex = 0;
                if (exportType.AllExportEnum == AllExportTypeEnum.iTunes)
                {
                    exportIndex = 2;
                }
                else if (exportType.AllExportEnum == AllExportTypeEnum.ExportToPC)
                {
                    exportIndex = 1;
                }

                this.allToPCAnimation = new AllToPCAnimationControl(exportIndex, 5, false);
                this.AnimationControl.Content = this.allToPCAnimation;
                // Hands the view model a reference to this control before InitExportContent runs.
                exportType.ExportingControl = this;
                exportType.InitExportContent();
            }
            else if (this.DataContext is ImportViewModel)
            {
                // The device code comes from the selected device, see GetDeviceType; the Android
                // branch passes a fixed 5 instead.
                var deviceType = this.GetDeviceType();
                
                var import = this.DataContext as ImportViewModel;

                this.allToPCAnimation = new AllToPCAnimationControl(deviceType, true);

                this.AnimationControl.Content = this.allToPCAnimation;
                import.StartProgress();
            }
            else if (this.DataContext is AndroidImportViewModel)
            {
                var androidImport = this.DataContext as AndroidImportViewModel;

                this.allToPCAnimation = new AllToPCAnimationControl(5, true);
                this.AnimationControl.Content = this.allToPCAnimation;
                // Unlike the iOS import branch, StartProgress is passed to
                // FunctionInvoke.InvokeByThread rather than called directly inside the handler.
                FunctionInvoke.InvokeByThread(() =>
                {
                    androidImport.StartProgress();
                });
            }
        }

        /// <summary>
        /// Maps the selected device to a code: USB mass storage gives 2, iPod touch 0, other iPods
        /// 1, iPad or iPhone 3. No device, an unlisted type or an exception all give 1.
        /// </summary>
        private int GetDeviceType()
        {
            // Default of 1 is what a null device or an unmatched device type returns.
            var deviceType = 1;
            var programCaches = ProgramCaches.getInstence();
            SyncLibrary.IPod iPod = null;
            try
            {
                iPod = programCaches.GetCurrSelDeviceIPod();

                if (iPod != null)
                {
                    if (iPod.DeviceInfo.DeviceType == DeviceTypeEnum.USBMass)
                    {
                        deviceType = 2;
                    }
                    else if (iPod.DeviceInfo.DeviceType == DeviceTypeEnum.iPod)
                    {
                        // The iPod touch maps to 0; every other iPod maps to 1.
                        if (iPod.DeviceInfo.Family == global::SyncLibrary.IPodFamily.iPod_Touch) //ipod touch
                        {
                            deviceType = 0;
                        }
                        else
                        {
                            deviceType = 1;
                        }
                    }
                    else if (iPod.DeviceInfo.DeviceType == DeviceTypeEnum.iPad
                             || iPod.DeviceInfo.DeviceType == DeviceTypeEnum.iPhone)
                    {
                        deviceType = 3;
                    }
                }
            }
            catch
            {
                // Any failure while reading the device or its info falls back to the same default
                // of 1.
                deviceType = 1;
            }

            return deviceType;
        }

        /// <summary>
        /// Does nothing if progressContent is null, leaving IsAnimation unchanged.
        /// </summary>
        public void StartWaitAnimation()
        {
            if (this.progressContent != null)
            {
                this.IsAnimation = true;
                this.progressContent.StartWaitAnimation();
            }
        }

        /// <summary>
        /// stop animation of wait.
        /// </summary>
        public void StopWaitAnimation()
        {
            if (this.progressContent != null)
            {
                this.IsAnimation = false;
                this.progressContent.StopWaitAnimation();
            }
        }

        /// <summary>
        /// All three branches follow the same order: pause, ask, then either skip or resume.
        /// </summary>
        private void ImageBtnControl_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is AllExportingViewModel)
            {
                var exportType = this.DataContext as AllExportingViewModel;
                if (exportType != null)
                {
                    var stopInfo = LanguageResManager.GetResourceValue("Main_Window_Stop_Tips");
                    // Pausing comes before the dialog, so the work is held while the modal
                    // confirmation waits for an answer.
                    exportType.PauseCommand();
                    var result = ToolsHelperView.OpenConfirmWindow(stopInfo, ButtonType.YesNO, false, string.Empty,
                        ImageType.Alert);
                    // Yes stops the operation through SkipCommand; No resumes it through
                    // StartCommand, undoing the pause made above.
                    if (result)
                    {
                        LogMessager.WriteInfo("stop clone or merge operation.");
                        exportType.SkipCommand();
                    }
                    else
                    {
                        exportType.StartCommand();
                    }
                }
            }
            else if (this.DataContext is ImportViewModel)
            {
                // Same stop flow as the export branch, applied to the iOS import view model.
                var importViewModel = this.DataContext as ImportViewModel;
                if (importViewModel != null)
                {
                    var stopInfo = LanguageResManager.GetResourceValue("Main_Window_Stop_Tips");
                    importViewModel.PauseCommand();
                    var result = ToolsHelperView.OpenConfirmWindow(stopInfo,
                        ButtonType.YesNO, false, string.Empty, ImageType.Alert);
                    if (result)
                    {
                        LogMessager.WriteInfo("stop clone or merge operation.");
                        importViewModel.SkipCommand();
                    }
                    else
                    {
                        importViewModel.StartCommand();
                    }
                }
            }
            else if (this.DataContext is AndroidImportViewModel)
            {
                // Same stop flow again, for the Android import view model.
                var importViewModel = this.DataContext as AndroidImportViewModel;
                if (importViewModel != null)
                {
                    var stopInfo = LanguageResManager.GetResourceValue("Main_Window_Stop_Tips");
                    importViewModel.PauseCommand();
                    var result = ToolsHelperView.OpenConfirmWindow(stopInfo, ButtonType.YesNO, false, string.Empty,
                        ImageType.Alert);
                    if (result)
                    {
                        LogMessager.WriteInfo("stop clone or merge operation.");
                        importViewModel.SkipCommand();
                    }
                    else
                    {
                        importViewModel.StartCommand();
                    }
                }
            }
        }
    }
}
