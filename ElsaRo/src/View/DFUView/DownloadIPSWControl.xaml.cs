using System.Windows.Controls;
using ElsaRo.Utilities;

namespace ElsaRo.View.DFUView
{
    public partial class DownloadIPSWControl : UserControl
    {
        /// <summary>
        /// isDFUConnected: the device is already in DFU mode.
        /// </summary>
        public DownloadIPSWControl(bool isDFUConnected)
        {
            InitializeComponent();
            txtTips.Text = LanguageResManager.GetResourceValue(isDFUConnected ? "DFU_Connected" : "DFU_Download");
        }
    }
}
