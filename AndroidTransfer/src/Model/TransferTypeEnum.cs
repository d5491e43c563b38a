namespace AndroidTransfer.Model
{
    /// <summary>
    /// What a transfer moves, kept in ProgramCaches.TransferType for the purchase prompt: 1 data,
    /// 2 audio, 3 photos, 4 video (the values the import and export view models set).
    /// </summary>
    public enum TransferTypeEnum
    {
        Info = 1,
        Music = 2,
        Photo = 3,
        Videos = 4
    }

    /// <summary>
    /// The transfer kinds as whole numbers, as ProgramCaches.TransferType takes them.
    /// </summary>
    public static class TransferType
    {
        /// <summary>A transfer of mixed content (adding content sorted by category).</summary>
        public const int obviousTransfer = (int)TransferTypeEnum.Info;
    }
}
