/*
 * Enumerations that the view models use to track the main button, the screen shown, how a device
 * is attached, and where data is recovered from and to.
 */
namespace ElsaRo.Common
{
    public enum MainButtonStateEnum
    {
        Scan,
        Stop,
        Next
    }

    public enum ViewTypeEnum
    {
        DeviceView,
        iCloudView,
        AnalysisModelSelectView,
        DFUGuideView
    }

    public enum DeviceConnectEnum
    {
        None,
        Normal,
        Recovery,
        DFU,
        Ramdisk
    }

    public enum RecoverFromTypeEnum
    {
        None,
        RecoveriOS,
        RecoverBackup,
        RecoverCompareBackup,
        RecoveriCloud,
        RecoverCompareiCloudBackup,
        FixiOS
    }

    public enum AnalysisTypeEnum
    {
        Device,
        BackupAnalysis,
        CompareAnalysis
    }

    public enum ModelEnum
    {
        Normal,
        DFU
    }

    /// <summary>
    /// AnalysisViewModel.RecoveryData copies files only for Computer. For any other value it only
    /// writes a log line.
    /// </summary>
    public enum RecoveryToMenu
    {
        Computer,
        CTDevice
    }

    public enum ButtonType
    {
        Ok,
        YesNO
    }
}
