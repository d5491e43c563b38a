namespace ToolsHelper.Model
{
    /// <summary>
    /// One device model of iDeviceConfig.plist.
    /// </summary>
    public class iDeviceClass
    {
        public string friendlyname { get; set; }
    }
}
