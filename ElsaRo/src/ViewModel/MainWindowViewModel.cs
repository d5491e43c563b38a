/*
 * Holds the bindable state of the main window: the current screen, the main button, the top and
 * bottom areas and the list of recovery targets. Each bindable setter raises PropertyChanged so
 * the window refreshes. The device fields, CurrView and MainWindow are plain members that raise
 * nothing. BackHomeViewSetStatus resets the screen state in one call and also clears the device
 * view's content through MainWindowManager.
 */
using System.Collections.ObjectModel;
using System.Windows;
using ElsaRo.Common;
using ElsaRo.Utilities;
using IPhoneConnector;

namespace ElsaRo.ViewModel
{
    /// <summary>
    /// State of the main window: the current screen, the main button, the bottom operations and
    /// the connected device.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// connectType tells handlers in which mode the device was seen.
        /// </summary>
        public delegate void DeviceConnectedHandle(object device, DeviceConnectEnum connectType);
        public event DeviceConnectedHandle DeviceConnectedEvent;

        public delegate void DeviceDisconnectedHandle(object device, DeviceConnectEnum connectType);
        public event DeviceDisconnectedHandle DeviceDisconnectedEvent;

        /// <summary>
        /// The window starts with the top area, the bottom operations and the line hidden, and the
        /// main button visible, enabled and in the Scan state.
        /// </summary>
        private Visibility _mainWindowTopVisibility = Visibility.Collapsed;
        private MainButtonStateEnum _mainButtonState = MainButtonStateEnum.Scan;
        private Visibility _lineOfBoomVisibility = Visibility.Collapsed;
        private string _mainButtonText;
        private Visibility _operateBottomVisibility = Visibility.Collapsed;
        private Visibility _mainButtonVisibility = Visibility.Visible;
        private bool _isMainButtonEnabled = true;
        private ObservableCollection<RecoveryToMenu> _operateMethodList;

        /// <summary>
        /// A plain field: assigning it raises no PropertyChanged, so bindings to it do not refresh.
        /// </summary>
        public IPhone idevice;

        /// <summary>
        /// The handle of the device in recovery or DFU mode.
        /// </summary>
        public object DeviceSender { get; set; }

        public DeviceConnectEnum CurrConnectEnum { get; set; }

        /// <summary>
        /// Raises no PropertyChanged, so bindings to CurrView do not refresh. EnterDFUViewModel
        /// sets it to the DFU guide screen.
        /// </summary>
        public ViewTypeEnum CurrView { get; set; }

        public MainWindow MainWindow { get; set; }

        public Visibility MainWindowTopVisibility
        {
            get { return _mainWindowTopVisibility; }
            set { _mainWindowTopVisibility = value; this.OnPropertyChanged("MainWindowTopVisibility"); }
        }

        public MainButtonStateEnum MainButtonState
        {
            get { return _mainButtonState; }
            set { _mainButtonState = value; this.OnPropertyChanged("MainButtonState"); }
        }

        public Visibility LineOfBoomVisibility
        {
            get { return _lineOfBoomVisibility; }
            set { _lineOfBoomVisibility = value; this.OnPropertyChanged("LineOfBoomVisibility"); }
        }

        public string MainButtonText
        {
            get { return _mainButtonText; }
            set { _mainButtonText = value; this.OnPropertyChanged("MainButtonText"); }
        }

        public Visibility OperateBottomVisibility
        {
            get { return _operateBottomVisibility; }
            set { _operateBottomVisibility = value; this.OnPropertyChanged("OperateBottomVisibility"); }
        }

        public Visibility MainButtonVisibility
        {
            get { return _mainButtonVisibility; }
            set { _mainButtonVisibility = value; this.OnPropertyChanged("MainButtonVisibility"); }
        }

        public bool IsMainButtonEnabled
        {
            get { return _isMainButtonEnabled; }
            set { _isMainButtonEnabled = value; this.OnPropertyChanged("IsMainButtonEnabled"); }
        }

        /// <summary>
        /// Where the analysed data can be recovered to; shown at the bottom after an analysis.
        /// </summary>
        public ObservableCollection<RecoveryToMenu> OperateMethodList
        {
            get { return _operateMethodList; }
            set { _operateMethodList = value; this.OnPropertyChanged("OperateMethodList"); }
        }

        public void CreateOperateMethodList()
        {
            // A new list is assigned on each call, so the setter raises PropertyChanged and
            // bindings pick up the replacement.
            OperateMethodList = new ObservableCollection<RecoveryToMenu> { RecoveryToMenu.Computer, RecoveryToMenu.CTDevice };
        }

        /// <summary>
        /// Back to the device screen in its starting state.
        /// </summary>
        public void BackHomeViewSetStatus(bool isEnable)
        {
            CurrView = ViewTypeEnum.DeviceView;
            MainButtonState = MainButtonStateEnum.Scan;
            MainButtonText = LanguageResManager.GetResourceValue("MainButtonText_Next");
            MainButtonVisibility = Visibility.Visible;
            // The caller decides whether the main button can be clicked on return.
            IsMainButtonEnabled = isEnable;
            MainWindowTopVisibility = Visibility.Collapsed;
            OperateBottomVisibility = Visibility.Collapsed;
            LineOfBoomVisibility = Visibility.Collapsed;
            // Guarded because the device view model may not exist yet. Clearing it drops whatever
            // content the device view was showing.
            if (MainWindowManager.getInstence().DeviceViewViewModel != null)
            {
                MainWindowManager.getInstence().DeviceViewViewModel.DeviceViewContentControl = null;
            }
        }
    }
}
