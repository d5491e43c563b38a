/*
 * Restores a device's system data by passing the base class's data access object to a detail
 * worker, only when the clone format was chosen.
 */
using SqliteDAO;

namespace DeviceRecoverDLL.RecoveryDevice.System
{
    public class SystemRecover : RecoverBase
    {
        private RecoveryFormat _recoveryFormat;

        public SystemRecover(SqliteDAO.DeviceData.AbstractData abstractData, RecoveryFormat recoveryFormat):
            base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        public override bool StartRecoveryData()
        {
            if (this._recoveryFormat == RecoveryFormat.Clone)
            {
                // The cast throws InvalidCastException unless the data access object given to the
                // base is a SystemDataDAL.
                SystemRecoverDetail systemRecoverDetail = new SystemRecoverDetail((SqliteDAO.DeviceData.SystemDataDAL)this.RecoverDataDal);
                ToolsHelper.SysLog.LogMessager.WriteInfo("StartMergeData method=> Clone System.");
                systemRecoverDetail.StartCloneData();
            }
            // Other formats skip all work yet still report success.
            return true;
        }
                

        public override void CleanCachesData()
        {
        }

    }
}
