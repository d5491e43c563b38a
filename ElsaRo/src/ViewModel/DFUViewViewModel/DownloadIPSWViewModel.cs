/*
 * Reads the connected device's product type and iOS version and derives a folder under the temp
 * path for that firmware. InitDFUInfo must run after construction to fill these values.
 */
using System.IO;
using ElsaRo.ViewModel.ContentViewModel;
using IPhoneConnector;
using ToolsHelper.Tool;

namespace ElsaRo.ViewModel.DFUViewViewModel
{
    /// <summary>
    /// The firmware for a device: its model and iOS version, and the folder its firmware is
    /// unpacked to.
    /// </summary>
    public class DownloadIPSWViewModel : ViewModelBase
    {
        private IPhone iphone;
        private string _productType;
        private string _productVersion;

        /// <summary>
        /// Leaves the device null, so InitDFUInfo then does nothing.
        /// </summary>
        public DownloadIPSWViewModel()
        {
        }

        public DownloadIPSWViewModel(IPhone _iphone, DeviceModelSelectViewModel modelSelectViewModel)
        {
            iphone = _iphone;
        }

        public string ExtractIPSWPath { get; set; }

        public string ProductType
        {
            get { return _productType; }
            set { _productType = value; this.OnPropertyChanged("ProductType"); }
        }

        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; this.OnPropertyChanged("ProductVersion"); }
        }

        public void InitDFUInfo()
        {
            if (iphone == null)
            {
                return;
            }
            ProductType = iphone.ProductType;
            ProductVersion = iphone.ProductVersion;
            // The path is set only once. A path already set by a caller or an earlier call is kept
            // even if the device changes. Product type A1 and version 2.0 give temp\IPSW\A1_2.0.
            if (string.IsNullOrEmpty(ExtractIPSWPath))
            {
                ExtractIPSWPath = Path.Combine(Tools.GetTempPath(), "IPSW", ProductType + "_" + ProductVersion);
            }
        }
    }
}
