using System.Collections.Generic;
using System.Windows.Controls;

namespace AndroidTransfer.Utilities.ViewCaches
{
    /// <summary>
    /// Keeps the page controls already built, one per view and device (serial number, or none for
    /// the pages that do not belong to a device), so switching back reuses them.
    /// </summary>
    public class CacheControlManger
    {
        private static CacheControlManger _instence;

        private readonly Dictionary<string, UserControl> _controls = new Dictionary<string, UserControl>();

        public static CacheControlManger getInstence()
        {
            if (_instence == null)
            {
                _instence = new CacheControlManger();
            }
            return _instence;
        }

        private static string GetKey(ControlViewEnum viewEnum, string serialNo)
        {
            return viewEnum.ToString() + "|" + (serialNo ?? string.Empty);
        }

        /// <summary>
        /// Caches the control, replacing the one kept for the same view and device.
        /// </summary>
        public void AddContentControl(ControlViewEnum viewEnum, UserControl control, string serialNo = null)
        {
            lock (this._controls)
            {
                this._controls[GetKey(viewEnum, serialNo)] = control;
            }
        }

        /// <summary>
        /// The cached control, or null when none was added.
        /// </summary>
        public UserControl GetContentControl(ControlViewEnum viewEnum, string serialNo = null)
        {
            lock (this._controls)
            {
                UserControl control;
                this._controls.TryGetValue(GetKey(viewEnum, serialNo), out control);
                return control;
            }
        }

        /// <summary>
        /// True when a control is cached for the view and device.
        /// </summary>
        public bool CheckInitControl(ControlViewEnum viewEnum, string serialNo = null)
        {
            return this.GetContentControl(viewEnum, serialNo) != null;
        }

        public void RemoverControl(ControlViewEnum viewEnum, string serialNo = null)
        {
            lock (this._controls)
            {
                this._controls.Remove(GetKey(viewEnum, serialNo));
            }
        }
    }
}
