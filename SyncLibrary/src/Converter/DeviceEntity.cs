namespace SyncLibrary.Converter
{
    /// <summary>
    /// The device an import converts for, by its model identifier (for example "iPhone10,3").
    /// </summary>
    public class DeviceEntity
    {
        public DeviceEntity(string family)
        {
            Family = family;
        }

        public string Family { get; private set; }
    }
}
