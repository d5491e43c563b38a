/*
 * Works out which backup contacts are missing from the phone and queues them in the device DAL's
 * AddContactItemList. AnalysisRepeatData reads the phone contacts into deviceContactList. It then
 * sends every model the backup DAL reports through AnalysisProgressEvent during its two queries
 * into AddToDeviceCompareList, and afterwards raises CompareProgressEvent for each queued model.
 * BackupAnalysisCompareRepeatData instead walks the backup DAL's already loaded live and deleted
 * lists and stores the queued count in CompareDataCount. Contacts are matched by name first, and a
 * matched contact is queued with only the details whose Value the phone lacks.
 */
using System.Collections.Generic;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// contact data compare
    /// </summary>
    public class ContactMediator : AbstractMediator
    {
        /// <summary>
        /// Signature of CompareProgressEvent, which receives one queued contact per call.
        /// </summary>
        public delegate void CompareProgressHanlder(ContactDALModel contactItem);
        /// <summary>
        /// Raised by AnalysisRepeatData once per model in the device DAL's AddContactItemList, in
        /// list order, after all comparing is done; with no subscriber nothing is raised.
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        /// <summary>
        /// These are the same objects handed to the base constructor, kept here with their contact
        /// type so the contact lists can be reached without casts.
        /// </summary>
        ContactDataDAL _backupContactDAL = null;
        ContactDataDAL _deviceContactDAL = null;

        public ContactMediator(ContactDataDAL backupContactDAL, ContactDataDAL deviceContactDAL)
            : base(backupContactDAL, deviceContactDAL)
        {
            _backupContactDAL = backupContactDAL;
            _deviceContactDAL = deviceContactDAL;
        }

        //get device all old data  second add new data
        List<ContactDALModel> deviceContactList = new List<ContactDALModel>();
        /// <summary>
        /// deviceContactList is the set of phone contacts that backup contacts are matched against;
        /// backupContactList gathers the backup live and deleted contacts for
        /// BackupAnalysisCompareRepeatData. Both are only appended to and are never cleared here.
        /// </summary>
        List<ContactDALModel> backupContactList = new List<ContactDALModel>();

        /// <summary>
        /// analysis replace data
        /// check the device's data that is changed or not.
        /// then，execute the delegate.then，handle the changed data of device
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // Backup models that reach the handler are compared against deviceContactList at once,
            // so the phone must be read before the backup query starts.
            if (!_deviceContactDAL.QueryDataBaseData())
            {
                // Without the phone contacts every backup contact would be added whole as a
                // duplicate, so the compare stops and reports the failure.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query contact data, query backup data error.");
                return false;
            }

            //add the device contact model to the list
            if (_deviceContactDAL.ContactItemList != null && _deviceContactDAL.ContactItemList.Count > 0)
            {
                deviceContactList.AddRange(_deviceContactDAL.ContactItemList);
            }

            if (_deviceContactDAL.AddContactItemList == null)
            {
                // AddToDeviceCompareList adds to this list without a null check, so the list has
                // to exist before the handler is attached.
                _deviceContactDAL.AddContactItemList = new List<ContactDALModel>();
            }

            // The handler is attached only around the two backup queries, so only models reported
            // during them are compared; detaching it afterwards stops a later query from feeding
            // this mediator.
            _backupContactDAL.AnalysisProgressEvent += new ContactDataDAL.AnalysisProgressHanlder(_backupContactDAL_AnalysisProgressEvent);

            // A failed backup query is only logged, so the method still returns true and raises
            // events for whatever did get queued.
            if (!_backupContactDAL.QueryDataBaseData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare contact data, query backup data error.");
            }

            // Deleted backup contacts go through the same handler, so they are compared and queued
            // like live ones.
            if (!_backupContactDAL.QueryDataBaseDelData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Compare contact data, query backup delete data error.");
            }

            _backupContactDAL.AnalysisProgressEvent -= new ContactDataDAL.AnalysisProgressHanlder(_backupContactDAL_AnalysisProgressEvent);

            if (_deviceContactDAL.AddContactItemList != null && _deviceContactDAL.AddContactItemList.Count > 0)
            {
                foreach (ContactDALModel item in _deviceContactDAL.AddContactItemList)
                {
                    if (CompareProgressEvent != null)
                    {
                        CompareProgressEvent(item);
                    }
                }
            }

            // True once the phone contacts are read; backup query failures are only logged.
            return true;
        }

        private void _backupContactDAL_AnalysisProgressEvent(ContactDALModel model)
        {
            AddToDeviceCompareList(model);
        }

        /// <summary>
        /// add device compare list
        /// </summary>
        /// <param name="item"></param>
        private void AddToDeviceCompareList(ContactDALModel item)
        {
            // With no phone contacts there is nothing to match, so the backup contact is queued
            // whole; repeated names in the backup are not collapsed here.
            if (deviceContactList.Count == 0)
            {
                _deviceContactDAL.AddContactItemList.Add(item);
            }
            else
            {
                // Only the first phone contact with an equal name is used, so a backup contact is
                // never checked against a second phone contact that has the same name.
                ContactDALModel contactModel = deviceContactList.Find(delegate(ContactDALModel d)
                {
                    return d.ContactName == item.ContactName;
                });

                //先根据名称判断，再详细判断联系方式
                if (contactModel == null)
                {
                    _deviceContactDAL.AddContactItemList.Add(item);
                    return;
                }

                List<ContactDetailModel> deviceDetailList = contactModel.ContactDetailList;
                List<ContactDetailModel> backupDetailList = item.ContactDetailList;

                // A matched phone contact with no detail list gets the backup contact queued whole
                // if it has any details; if neither has details, nothing is queued.
                if (deviceDetailList == null)
                {
                    if (backupDetailList != null && backupDetailList.Count > 0)
                    {
                        _deviceContactDAL.AddContactItemList.Add(item);
                    }
                }
                else
                {
                    // Backup details whose Value equals no phone detail are kept. Example: phone
                    // "Ann" has values A and B, and backup "Ann" has A and C; only C survives, so
                    // the queued model carries just C. A backup contact with no details is not
                    // queued.
                    if (backupDetailList != null && backupDetailList.Count > 0)
                    {
                        List<ContactDetailModel> detailModelList = new List<ContactDetailModel>();

                        foreach (ContactDetailModel detail in backupDetailList)
                        {

                            ContactDetailModel detailModel = deviceDetailList.Find(delegate(ContactDetailModel d)
                            {
                                return d.Value == detail.Value;
                            });

                            if (detailModel == null)
                            {
                                detailModelList.Add(detail);
                            }
                        }

                        if (detailModelList.Count > 0)
                        {
                            // This replaces the detail list on the backup model object itself, not
                            // on a copy, so any other list holding that object also sees only the
                            // new details.
                            item.ContactDetailList = detailModelList;

                            _deviceContactDAL.AddContactItemList.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For compare contact, query and analyze the infomation for the backup and device.
        /// backup to the phone, there will be a problem that the repetition of contact
        /// So there does the comparation
        /// </summary>
        /// <returns>successful or not</returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            //contact add Claculated item
            if (_backupContactDAL.ContactItemList!=null && _backupContactDAL.ContactItemList.Count>0)
            {
                // The backup lists are read as already loaded; nothing here queries the backup, so
                // they must be filled beforehand or no contacts are compared.
                backupContactList.AddRange(_backupContactDAL.ContactItemList);
            }
            
            //contact add deleted item
            if (_backupContactDAL.ContactDelItemList!=null && _backupContactDAL.ContactDelItemList.Count>0)
            {
                backupContactList.AddRange(_backupContactDAL.ContactDelItemList);
            }

            // Unlike a backup failure, a failed phone query ends the compare with false, and this
            // call queues nothing.
            if (!_deviceContactDAL.QueryDataBaseData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("BackupAnalysisCompare contact data, query backup data error.");
                return false;
            }

            if (_deviceContactDAL.ContactItemList!=null && _deviceContactDAL.ContactItemList.Count>0)
            {
                deviceContactList.AddRange(_deviceContactDAL.ContactItemList);
            }

            if (_deviceContactDAL.AddContactItemList==null)
            {
                _deviceContactDAL.AddContactItemList = new List<ContactDALModel>();
            }

            // Backup contacts are compared in the order appended above, live ones before deleted
            // ones.
            BackupAnalysisAdd();

            // CompareDataCount is the size of the whole add list, including any models already in
            // it before this call.
            CompareDataCount = _deviceContactDAL.AddContactItemList == null ? 0 : _deviceContactDAL.AddContactItemList.Count;

            return true;
        }

        private void BackupAnalysisAdd()
        {
            if (backupContactList.Count > 0)
            {
                foreach (ContactDALModel item in backupContactList)
                {
                    AddToDeviceCompareList(item);
                }
            }
        }
    }
}
