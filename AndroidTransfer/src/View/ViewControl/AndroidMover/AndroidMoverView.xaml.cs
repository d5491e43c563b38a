/*
 * Hosts the Android mover home screen, where each function button carries an AndroidMoverType name
 * in its Tag. Before the view model switches to a mover flow, the click handler checks the device
 * lists on the cached main window view model. If the source devices the chosen mode needs are
 * missing, it shows a popup message instead of switching. The constructor also hides or shows the
 * iTunes install button from the software registration info.
 */
using ImageBtn = AndroidTransfer.Controls.ImgTextBtnControl;
using System;
using System.CodeDom.Compiler;
using System.Data;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Linq;

namespace AndroidTransfer.View.ViewControl.AndroidMover
{
    public partial class AndroidMoverView : UserControl
    {
        public AndroidMoverView()
        {
            this.InitializeComponent();
            // Shows the iTunes install button only when iTunes is reported as not installed.
            this.FromiTunesBtn.IsShowiTunesInstallButton = !ToolsHelper.RegisterInfo.SoftwareInfo.IsInstallITunes;
        }


        /// <summary>
        /// Handles clicks on every home function button. A missing or empty Tag does nothing, and
        /// so does a DataContext that is not an IOSMoveToAndroidViewModel.
        /// </summary>
        private void HomeFunctionButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            var btnTag = btn?.Tag?.ToString();
            if (!string.IsNullOrEmpty(btnTag))
            {
                // Enum.Parse throws if the Tag text is not an AndroidMoverType member name.
                AndroidMoverType btnAndroidMoverType = (AndroidMoverType)Enum.Parse(typeof(AndroidMoverType), btnTag);
                if (this.DataContext is IOSMoveToAndroidViewModel VM_)
                {
                    // Here true means the required devices are missing and the popup is shown. It
                    // stays true when the main view model or its tab view model is null.
                    var checkConnectDevice = true;
                    if (btnAndroidMoverType == AndroidMoverType.FromiOS)
                    {
                        var mvm = ProgramCaches.getInstence().MainWindowVM;
                        if (mvm != null && mvm.MenuIOSTabControlVM != null)
                        {
                            // Counts the iOS tab entries other than the add-Wi-Fi placeholder.
                            // Zero real devices means the check fails.
                            checkConnectDevice = mvm.MenuIOSTabControlVM.DeviceCollection.ToList().FindAll(p =>
                            {
                                return p.MenuTypeEnum != MenuTabEnum.AddWIFiConnect;
                            }).Count == 0;
                        }

                        if (checkConnectDevice)
                        {
                            popTxt.Text = LanguageResManager.GetResourceValue("NotConnect_OneIOS");
                        }
                    }
                    else if (btnAndroidMoverType == AndroidMoverType.FromAndroid)
                    {
                        var mvm = ProgramCaches.getInstence().MainWindowVM;
                        if (mvm != null && mvm.MenuTabControlVM != null)
                        {
                            // Android-to-Android needs a source and a target, so fewer than two
                            // Android device tabs fails the check.
                            checkConnectDevice = mvm.MenuTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice).Count() < 2;
                        }

                        if (checkConnectDevice)
                        {
                            popTxt.Text = LanguageResManager.GetResourceValue("AndroidToAndroid_NotConnectAndroid");
                        } 
                    }
                    else {
                        // Any other mode needs no device check.
                        checkConnectDevice = false;
                    }

                    if (checkConnectDevice) {
                        // Closes the popup before opening it so that a popup already open moves to
                        // the newly clicked button.
                        P_Popup_NoIOS.IsOpen = false;
                        P_Popup_NoIOS.PlacementTarget = btn;
                        P_Popup_NoIOS.Placement = PlacementMode.Center;
                        P_Popup_NoIOS.VerticalOffset = -90d;
                        P_Popup_NoIOS.IsOpen = true;
                        return;
                    }

                    // Reached only when the device check passed.
                    VM_.SetAndroidMoverView(btnAndroidMoverType, true);
                }
            }
        }
    }
}
