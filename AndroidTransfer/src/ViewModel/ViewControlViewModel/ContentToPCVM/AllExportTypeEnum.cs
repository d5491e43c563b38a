/*
 * Lists the kinds of transfer a run can be tagged with, from exports to a PC, Mac or iTunes to
 * copies onto a device, plus Unknown.
 */
namespace AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM
{
    public enum AllExportTypeEnum
    {
        AddContent,
        Clone,
        ContentToDevice,
        ExportToMac,
        ExportToPC,
        iCloudToDevice,
        IOSToDevice,
        iTunes,
        iTunesToDevice,
        Unknown
    }
}
