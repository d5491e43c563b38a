namespace AndroidTransfer.Transfer
{
    /// <summary>
    /// Results of SingleTransfer's file writes (CommonSaveDataToFile): 0 written, -39 out of disk space.
    /// </summary>
    public enum EC_AT
    {
        NO_ERROR = 0,
        EC_ATOP_NO_DISKSPACE = -39
    }
}
