/*
 * Moves contacts into the target backup's address book through a ContactDataDAL. Merge and clone
 * hand the whole database to TransferDataBase, while StartInsertData writes chosen records and
 * then refreshes the backup manifest.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper.SysLog;

namespace DeviceRecoverDLL.RecoveryDevice.Contact
{
    /// <summary>
    /// Merges, clones or inserts contacts into the target backup's address book.
    /// </summary>
    public class ContactRecoverDetail : RecoveryDeviceBase, IRecoverDetail
    {
        private ContactDataDAL _recoverDataDal;

        public ContactRecoverDetail(ContactDataDAL recoverDataDal)
        {
            this._recoverDataDal = recoverDataDal;
        }

        public bool StartMergeData()
        {
            // Merge passes false and clone passes true to TransferDataBase.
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
        public bool StartInsertData(List<ContactDALModel> insertData)
        {
            if (this._recoverDataDal == null)
            {
                LogMessager.WriteInfo("ContactDataDAL is null.");
                return false;
            }
            try
            {
                this._recoverDataDal.InsertRecovertDeletedData(insertData);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert contact data failed. Message:" + ex.ToString());
            }
            UpdateDataBaseManifest(this._recoverDataDal);
            return true;
        }
    }
}
