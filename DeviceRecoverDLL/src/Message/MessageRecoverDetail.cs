/*
 * Moves messages into the target backup's sms.db through an SMSDataDAL. Merge and clone hand the
 * whole database to TransferDataBase, while StartInsertData writes chosen chats and then refreshes
 * the backup manifest.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper.SysLog;

namespace DeviceRecoverDLL.RecoveryDevice.Message
{
    /// <summary>
    /// Merges, clones or inserts messages into the target backup's sms.db.
    /// </summary>
    public class MessageRecoverDetail : RecoveryDeviceBase, IRecoverDetail
    {
        private SMSDataDAL _recoverDataDal;

        public MessageRecoverDetail(SMSDataDAL recoverDataDal)
        {
            this._recoverDataDal = recoverDataDal;
        }

        public bool StartMergeData()
        {
            // Merge passes false here; clone below passes true.
            return TransferDataBase(_recoverDataDal, false);
        }

        public bool StartCloneData()
        {
            return TransferDataBase(_recoverDataDal, true);
        }

        /// <summary>
        /// Returns false only when no DAL was given; an insert failure is logged, the manifest is
        /// still updated and the method still returns true.
        /// </summary>
        public bool StartInsertData(List<SMSChatModel> insertData)
        {
            if (this._recoverDataDal == null)
            {
                LogMessager.WriteInfo("SMSDataDAL is null.");
                return false;
            }
            try
            {
                this._recoverDataDal.InsertRecovertDeletedData(insertData);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert message data failed. Message:" + ex.ToString());
            }
            UpdateDataBaseManifest(this._recoverDataDal);
            return true;
        }
    }
}
