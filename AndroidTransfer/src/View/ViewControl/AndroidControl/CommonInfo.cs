namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// The Android phone that connected last: its system version, brand and model, kept for the
    /// screens that show or report them.
    /// </summary>
    public class CommonInfo
    {
        private static CommonInfo _instance;
        private static readonly object lockObj = new object();

        public string DeviceVersion { get; set; }

        public string Brand { get; set; }

        public string DeviceMod { get; set; }

        public static CommonInfo GetInstance()
        {
            lock (lockObj)
            {
                if (_instance == null)
                {
                    _instance = new CommonInfo();
                }
                return _instance;
            }
        }
    }
}
