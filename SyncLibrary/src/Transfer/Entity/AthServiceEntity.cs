namespace SyncLibrary.Transfer.Entity
{
    /// <summary>
    /// The open ATH (AirTrafficHost) sync session: its connection handle, the host values sent to
    /// the device and the CoreFoundation constants the messages are built with.
    /// </summary>
    public unsafe class AthServiceEntity
    {
        public long ThreadValue { get; set; }
        public string iTunesVer { get; set; }
        public string iTunesLibID { get; set; }
        public string ComputerName { get; set; }
        public void* CFBoolean { get; set; }
        public void* kCFTypeDictionaryKeyCallBacks { get; set; }
        public void* kCFTypeDictionaryValueCallBacks { get; set; }
    }
}
