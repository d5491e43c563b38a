namespace AndroidTransfer.Model.AndroidModel
{
    /// <summary>
    /// Results of SingleTransfer's file writes as the export writers test them: 0 written, -39 disk full.
    /// </summary>
    public enum DeviceManagerTransferResult
    {
        TransferSuccess = 0,
        TransferOPDiskFull = -39
    }
}
