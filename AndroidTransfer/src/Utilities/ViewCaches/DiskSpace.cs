namespace AndroidTransfer.Utilities.ViewCaches
{
    /// <summary>
    /// One segment of the device details' storage bar: a category, its colour, its size in bytes,
    /// and the bar width and size text worked out from it.
    /// </summary>
    public class DiskSpace
    {
        public DiskSpace()
        {
        }

        public DiskSpace(string diskName)
        {
            DiskName = diskName;
        }

        public string DiskName { get; set; }

        public string DiksBackground { get; set; }

        public long FileSize { get; set; }

        public double ControlWidth { get; set; }

        public string NormalSize { get; set; }

        public string EndNormalSizeString { get; set; }
    }
}
