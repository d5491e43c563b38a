namespace SyncLibrary.Transfer.MediaTrans
{
    /// <summary>
    /// The music and video sync over the ATH session. Its airlock thumbnails report their file
    /// copies here, counted like the sync's own copies.
    /// </summary>
    public abstract partial class AirSync : AbstractProgress
    {
        public void SpecialFileCopyProgress(long totalsize, long copiedsize, int byteCopy)
        {
            OnFileCopyProgress(totalsize, copiedsize, byteCopy);
        }
    }
}
