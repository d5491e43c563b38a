namespace SyncLibrary.DataTypes
{
    /// <summary>
    /// A track's file size, as the media database stores it (bytes).
    /// </summary>
    public class IPodTrackSize
    {
        public IPodTrackSize(uint byteCount)
        {
            ByteCount = byteCount;
        }

        public long ByteCount { get; private set; }
    }
}
