namespace ToolsHelper.Model
{
    /// <summary>
    /// A media format a device model plays, named by its key in iDeviceConfig.plist.
    /// </summary>
    public class MediaFormat
    {
        public string Name { get; set; }
    }
}
