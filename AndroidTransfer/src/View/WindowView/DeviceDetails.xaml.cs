/*
 * Shows device details in a borderless window where the detail list can be copied to the
 * clipboard, or written to a text file and opened. An editable device name can be written back to
 * the device. Both export buttons go through CreateDeviceDetailedFile, which reads the
 * DeviceDetailsViewModel set as DataContext. The public ipod field must be set before the name
 * editor loads, since loading and renaming read it. A successful rename reloads the details and
 * pushes the new name into the matching device entry of the main window's view model.
 */
namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.Controls;
    using AndroidTransfer.Model;
    using AndroidTransfer.Utilities;
    using AndroidTransfer.ViewModel.WindowViewModel;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;

    public partial class DeviceDetails : Window
    {
        public DeviceDetails()
        {
            InitializeComponent();
        }

        public DeviceDataViewModel deviceModel;
        public SyncLibrary.IPod ipod;
        private DropShadowEffect shadowEffect;

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only when the press lands directly on a Grid named "Grid", so clicks
            // on the list or buttons do not move the window.
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource is Grid && (e.OriginalSource as Grid).Name == "Grid" && e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
            // Any click outside the name editor moves keyboard focus to the list, taking it away
            // from the editor.
            if (!(e.OriginalSource is PhoneDetailsEdit))
            {
                DataContainerListView.Focus();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            #region 阴影效果设计
            // An active window gets a wider, fainter, slightly offset shadow, while
            // Window_Deactivated swaps in a tighter, darker one with no offset. A new effect
            // object is created on each switch.
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 20;
            shadowEffect.Color = Colors.Black;
            shadowEffect.ShadowDepth = 0.2;
            shadowEffect.Opacity = 0.3;
            EffectBorder.Effect = shadowEffect;
            #endregion
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            #region 阴影效果设计
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 15;
            shadowEffect.Color = Colors.Black;
            shadowEffect.ShadowDepth = 0.0D;
            shadowEffect.Opacity = 0.5;
            EffectBorder.Effect = shadowEffect;
            #endregion
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CutCopyListViewData();
        }

        /// <summary>
        /// Starts a new thread, but the selection is read and the clipboard written inside
        /// Dispatcher.Invoke, because both belong to the UI thread. Nothing happens when
        /// SelectedItems is null.
        /// </summary>
        private void CutCopyListViewData()
        {
            if (this.DataContainerListView.SelectedItems != null)
            {
                Thread t = new Thread(new ThreadStart(() =>
                {
                    StringBuilder strBuilder = new StringBuilder();

                    Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        foreach (var item in this.DataContainerListView.SelectedItems)
                        {
                        }

                        CopyToClipboard(strBuilder, false);
                    }));
                }));
                t.Start();
            }
        }

        private void CopyToClipboard(StringBuilder builder, bool cut)
        {
            System.Windows.Clipboard.SetText(builder.ToString(), System.Windows.TextDataFormat.UnicodeText);
        }

        /// <summary>
        /// clip加拷贝操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Clip_Click(object sender, RoutedEventArgs e)
        {
            string deviceTempPath = CreateDeviceDetailedFile();
            if (File.Exists(deviceTempPath))
            {
                CopyItemToClipboard(deviceTempPath);
            }
        }

        /// <summary>
        /// Returns null when the view model has no detail rows or when writing fails.
        /// File.Exists(null) is false, so Clip_Click and Node_Click then do nothing.
        /// </summary>
        private string CreateDeviceDetailedFile()
        {
            DeviceDetailsViewModel deviceDetailsVM = this.DataContext as DeviceDetailsViewModel;

            if (deviceDetailsVM.DetailedDatas == null || deviceDetailsVM.DetailedDatas.Count == 0)
            {
                return null;
            }
            SyncLibrary.IPod ipod = deviceDetailsVM.podObj;
            // Files live in a temporary folder keyed by the device serial number.
            string deviceTempPath = CommonTools.GetProgramTempPath(ipod.DeviceInfo.SerialNumber);
            // The name is the cleaned device name, an underscore, today's date as eight digits
            // (yyyyMMdd) and ".txt", giving one file per device per day.
            string fileName = ToolsHelper.Tool.Tools.CorrectFileName(ipod.DeviceInfo.DeviceName) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"; ;
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch
                {
                }
            }
            deviceTempPath = Path.Combine(deviceTempPath, fileName);

            try
            {
                // A file from earlier the same day is replaced, so the export reflects the current
                // rows.
                if (File.Exists(deviceTempPath))
                {
                    File.Delete(deviceTempPath);
                }

                using (FileStream fs = new FileStream(deviceTempPath, FileMode.Create, FileAccess.Write))
                {
                    StreamWriter sw = new StreamWriter(fs);
                    foreach (DeviceDetailedModel dipDetailedModel in deviceDetailsVM.DetailedDatas)
                    {
                        // Each row becomes one line with KeyName followed directly by ValueText,
                        // with no separator added here.
                        sw.WriteLine(dipDetailedModel.KeyName + dipDetailedModel.ValueText);
                    }
                    sw.Close();
                    fs.Close();
                }

                return deviceTempPath;
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Copies the file's text rather than the file itself. A read or clipboard failure is
        /// silently ignored and may leave the clipboard cleared.
        /// </summary>
        private void CopyItemToClipboard(string filePath)
        {
            try
            {
                Clipboard.Clear();
                Clipboard.SetText(File.ReadAllText(filePath));
            }
            catch
            { }
        }
        /// <summary>
        /// node加拷贝操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Node_Click(object sender, RoutedEventArgs e)
        {
            string deviceTempPath = CreateDeviceDetailedFile();
            if (File.Exists(deviceTempPath))
            {
                // Passes the local file path to OpenWebPage to show the exported text.
                ToolsHelperView.OpenWebPage(deviceTempPath);
            }
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PhoneDetailsEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // Seeds the editor with the device's current name and subscribes SavePhoneName to its
            // save event.
            PhoneName.phoneName = ipod.DeviceInfo.DeviceName;
            PhoneName.SetPhoneName();
            PhoneName.SavePhoneNameEvent += new PhoneDetailsEdit.LostFocusHandel(SavePhoneName);
        }

        private void SavePhoneName(string phoneName)
        {
            // Renaming applies to iOS devices only; other devices keep their name.
            if (!ipod.DeviceInfo.IsIosDevice)
                return;

            string reportPhoneName = ToolsHelper.Tool.Tools.CorrectFileName(phoneName);

            // The name is accepted only if it is non-empty, unchanged by CorrectFileName, and the
            // device reports success from SetDeviceNameMethod.
            if (!string.IsNullOrEmpty(reportPhoneName) && reportPhoneName == phoneName && ipod.iPhoneObject.SetDeviceNameMethod(reportPhoneName))
            {
                if (this.DataContext is AndroidTransfer.ViewModel.WindowViewModel.DeviceDetailsViewModel)
                {
                    AndroidTransfer.ViewModel.WindowViewModel.DeviceDetailsViewModel detailsVM = this.DataContext as AndroidTransfer.ViewModel.WindowViewModel.DeviceDetailsViewModel;
                    detailsVM.LoadDeviceDetailedInfo();

                    ProgramCaches caches = ProgramCaches.getInstence();
                    if (caches.MainWindowVM != null)
                    {
                        DeviceDataViewModel deviceVM = detailsVM._deviceVMItem;
                        if (deviceVM != null)
                        {
                            HomeMainViewModel mainVM = caches.MainWindowVM;
                            if (mainVM.MenuTabControlVM != null)
                            {
                                // The main window holds its own device entries, matched here by
                                // DeviceIdentity rather than by name, since the name is what is
                                // changing.
                                DeviceDataViewModel deviceItem = mainVM.MenuTabControlVM.DeviceCollection.ToList().Find(d => d.DeviceIdentity == deviceVM.DeviceIdentity);
                                if (deviceItem != null)
                                {
                                    // If the renamed device is the selected one, the selection key
                                    // is cleared and the selected name replaced so the selection
                                    // follows the new name.
                                    if (deviceItem.DeviceName == mainVM.SelDeviceName)
                                    {
                                        mainVM.selectDeviceNameKey = string.Empty;
                                        mainVM.SelDeviceName = reportPhoneName;
                                    }
                                    // The new name is written to the main entry, its device info,
                                    // this view model's device info and this window's ipod, in
                                    // case these are separate objects.
                                    deviceItem.DeviceName = reportPhoneName;
                                    deviceItem._ipod.DeviceInfo.DeviceName = reportPhoneName;

                                    deviceVM._ipod.DeviceInfo.DeviceName = reportPhoneName;
                                    ipod.DeviceInfo.DeviceName = reportPhoneName;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
        }
    }
}
