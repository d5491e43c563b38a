/*
 * Declares the one operation the recover-detail classes share: cloning data into the target
 * backup.
 */
namespace DeviceRecoverDLL.RecoveryDevice
{
    /// <summary>
    /// 恢复数据到目标备份
    /// </summary>
    public interface IRecoverDetail
    {
        bool StartCloneData();
    }
}
