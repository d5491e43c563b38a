/*
 * Names the steps a transfer screen moves through, from choosing a device and files to transfering
 * and complete.
 */
namespace AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM
{
    public enum TransferStepEnum
    {
        complete,
        harassment,
        selectDevice,
        selectFiles,
        transfering
    }
}
