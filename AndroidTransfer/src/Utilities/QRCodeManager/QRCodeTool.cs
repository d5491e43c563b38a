using System;
using System.Windows.Media.Imaging;
using AdHttpCommLibrary.MonitorDevice;
using QRCoder;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.QRCodeManager
{
    /// <summary>
    /// The QR codes the connect screens show: a link (the app's download page) and the code the
    /// phone app scans to connect over Wi-Fi.
    /// </summary>
    public class QRCodeTool
    {
        private static QRCodeTool _instence;
        private static readonly object lockObj = new object();

        /// <summary>The code made by the last CreateQRCodeData; null when it failed.</summary>
        public BitmapSource QRbitmapImg { get; private set; }

        public static QRCodeTool getInstence()
        {
            lock (lockObj)
            {
                if (_instence == null)
                {
                    _instence = new QRCodeTool();
                }
                return _instence;
            }
        }

        /// <summary>
        /// Makes the code of a text (a URL). The second argument names a logo for the code's
        /// centre; the screens pass none and no logo is drawn.
        /// </summary>
        public void CreateQRCodeData(string content, string logoPath)
        {
            QRbitmapImg = null;
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            {
                QRbitmapImg = ImageHelper.GetBitmapSource(new PngByteQRCode(data).GetGraphic(10));
            }
        }

        /// <summary>The PNG of the code the phone app scans to connect to this PC over Wi-Fi; null when it fails.</summary>
        public byte[] CreateNewQRData()
        {
            try
            {
                return ARMonitorHttpWifiDevice.getInstence().RequestQuickMarkData();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Create QR code failed: " + ex.Message);
                return null;
            }
        }
    }
}
