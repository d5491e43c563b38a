/*
 * Passes its loading work to subscribers: when the window loads, it raises InitLoadEvent with
 * itself and the serial number given to the constructor, so outside code can fill or drive the
 * window. It can also be dragged with the left mouse button and closed with its close button.
 * IsResult is only stored here, for callers to set and read.
 */
using AndroidTransfer.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// CheckAPKWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CheckAPKWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        /// <summary>
        /// Stays empty when the parameterless constructor is used, and is then passed to
        /// subscribers as an empty string.
        /// </summary>
        private string _serialNumber = string.Empty;
        private bool _isResult;

        #region 属性

        public bool IsResult { get => _isResult; set => _isResult = value; }

        public delegate void InitLoadHanlder(CheckAPKWindow checkApkWindow, string serialNumber);

        /// <summary>
        /// Handlers must be attached before the window is shown, because the event is raised from
        /// the Loaded handler.
        /// </summary>
        public event InitLoadHanlder InitLoadEvent;

        #endregion

        public CheckAPKWindow()
        {
            InitializeComponent();
        }

        public CheckAPKWindow(string serialNumber)
        {
            _serialNumber = serialNumber;
            InitializeComponent();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no subscriber nothing is raised, and the window shows only what its XAML
            // defines.
            if (InitLoadEvent != null)
            {
                InitLoadEvent(this, _serialNumber);
            }

        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
