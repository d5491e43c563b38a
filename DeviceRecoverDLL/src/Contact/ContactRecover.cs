/*
 * Runs the contact part of a recovery, using the requested RecoveryFormat to choose between
 * handing the data to ContactRecoverDetail for merge or clone and exporting selected contacts to
 * files. For file exports, StartRecoveryData first prepares the export folder.
 * GetRecoverContactData then picks the selected contacts, trimmed to the free-item limit for
 * unregistered copies restoring from a source that is not an iCloud backup, and their count
 * becomes TotalCount. CreateVcfMethod writes one .vcf file per contact, while CreateCsvMethod
 * writes all contacts into one CSV file in the Apple, Google or Outlook layout. Both writers check
 * the skip flag and the suspend check and report progress through CurrCount, and they derive
 * FailureCount from TotalCount and SuccessCount.
 */
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Linq;

using FormatHelpers.Contact;
using SyncLibrary.Parsers.Information;
using SqliteDAO.DeviceData;
using SqliteDAO.Utility;

using ToolsHelper.SysLog;
using DeviceRecoverDLL.Utility;

namespace DeviceRecoverDLL.RecoveryDevice.Contact
{
    /// <summary>
    /// contact recovery class
    /// </summary>
    public class ContactRecover : RecoverBase
    {
        /// <summary>
        /// This value is fixed at construction and alone decides which recovery path
        /// StartRecoveryData runs.
        /// </summary>
        private RecoveryFormat _recoveryFormat;
        public ContactRecover(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        #region Override
        /// <summary>
        /// get Contact data
        /// </summary>
        /// <returns></returns>
        private List<ContactDALModel> GetRecoverContactData()
        {
            // Returns null when there is no data source or nothing is selected, but an empty list
            // when the source holds no contacts at all. StartRecoveryData treats both cases as
            // nothing to recover.
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("ContactDataDal is null.");
                return null;
            }

            List<ContactDALModel> recoveryContactList = new List<ContactDALModel>();
            // The data source must be a ContactDataDAL; any other type makes this cast throw.
            ContactDataDAL contactDataModel = (ContactDataDAL)RecoverDataDal;
            if (contactDataModel.ContactItemList != null && contactDataModel.ContactItemList.Count > 0)
            {
                List<ContactDALModel> selectedContactList = contactDataModel.ContactItemList.FindAll((n) => { return n.IsSelected == true; });
                if (selectedContactList == null || selectedContactList.Count == 0) { return null; }
                var cache = RecoveryCaches.CreateInstence();
                // Only unregistered copies restoring from something other than an iCloud backup
                // are limited, and they keep the first FreeItem selected contacts in list order.
                // For example, with FreeItem 20 and 35 contacts selected, contacts 0 to 19 are
                // exported and TotalCount becomes 20.
                if (!base.IsiCloudBackup && !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    if (selectedContactList.Count > cache.FreeItem)
                    {
                        selectedContactList = selectedContactList.GetRange(0, cache.FreeItem);
                    }
                }

                if (selectedContactList != null)
                {
                    recoveryContactList.AddRange(selectedContactList);
                }
            }
            return recoveryContactList;
        }
        /// <summary>
        /// StartRecovery Contact Data
        /// </summary>
        /// <returns></returns>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery contact--------");
            bool result = false;

            // Merge, Clone and AndroidToDevice bypass the file export entirely: a
            // ContactRecoverDetail built on the same data source does the work, and its result is
            // returned. AndroidToDevice calls StartCloneData just as Clone does; only the log text
            // differs.
            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo("StartMergeData method=> Merge contact.");
                ContactRecoverDetail recoverDetail = new ContactRecoverDetail((ContactDataDAL)RecoverDataDal);
                result = recoverDetail.StartMergeData();
            }
            else if (_recoveryFormat == RecoveryFormat.Clone)
            {
                ContactRecoverDetail recoverDetail = new ContactRecoverDetail((ContactDataDAL)RecoverDataDal);
                LogMessager.WriteInfo("StartMergeData method=> Clone contact.");
                result = recoverDetail.StartCloneData();
            }
            else if (_recoveryFormat == RecoveryFormat.AndroidToDevice)
            {
                ContactRecoverDetail recoverDetail = new ContactRecoverDetail((ContactDataDAL)RecoverDataDal);
                
                LogMessager.WriteInfo("StartInsertData method=> AndroidToDevice contact.");
                result = recoverDetail.StartCloneData();
            }
            else
            {
                // File exports need the contact export folder first. If the folder cannot be
                // created, or no contacts are chosen, the method returns false without writing the
                // closing log line.
                if (RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Contact) == false) { return false; }
                List<ContactDALModel> contactList = GetRecoverContactData();
                if (contactList == null || contactList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery contact data is null.");
                    return false;
                }

                // TotalCount is set from the possibly trimmed list, and both writers use it to
                // derive FailureCount.
                TotalCount = contactList.Count;

                switch (this._recoveryFormat)
                {
                    case RecoveryFormat.VCF:
                        result = CreateVcfMethod(contactList);
                        break;
                    case RecoveryFormat.CSV:
                        result = CreateCsvMethod(contactList, CSVType.Apple);
                        break;
                    case RecoveryFormat.CSV_Google:
                        result = CreateCsvMethod(contactList, CSVType.Google);
                        break;
                    case RecoveryFormat.CSV_Outlook:
                        result = CreateCsvMethod(contactList, CSVType.Outlook);
                        break;
                }
            }
            LogMessager.WriteInfo("-------Recovery contact end--------");
            return result;
        }
        #endregion 

        #region vcf

        /// <summary>
        /// Create Vcf data
        /// </summary>
        /// <param name="contactList"></param>
        /// <returns></returns>
        private bool CreateVcfMethod(List<ContactDALModel> contactList)
        {
            ContactVCFRecovery contactDetailRocover = new ContactVCFRecovery();
            contactDetailRocover.Culture = this.Culture;
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();

            string suffix = ".vcf";
            VCFHelper contactVcfHelper = new VCFHelper();

            foreach (var item in contactList)
            {
                // While the skip flag is set, contacts are recorded by name as skipped and not
                // written. The loop keeps running, so every such contact is recorded.
                if (IsSkip)
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.ContactName);
                    continue;
                }
                CheckSuspendThread();
                // The name comes from ContactVCFRecovery.GetFileName, and an empty result is
                // replaced with a fixed fallback name so a file path can still be built.
                string fileName = contactDetailRocover.GetFileName(item);
                if(string.IsNullOrEmpty(fileName))
                { fileName = "Unkonw"; }
                OnTransferingFileNameEvent(fileName);
                // When no usable path can be built, the contact is neither written, counted in
                // CurrCount nor recorded as failed. It still counts toward FailureCount below,
                // because that value is derived from TotalCount.
                string exportPath = GetExportPath(contactDetailRocover, item, fileName, suffix);
                if (!string.IsNullOrEmpty(exportPath))
                {
                    List<string> vcfContentList = contactVcfHelper.CreateOneVcfData(ConvertToIosModel(item));
                    if (vcfContentList != null && vcfContentList.Count > 0)
                    {
                        // CommonSaveDataToFile returns 0 on success; any other value records the
                        // file name as failed. An empty VCF result writes and records nothing but
                        // still advances progress.
                        if (RecoveryHelp.CommonSaveDataToFile(exportPath, vcfContentList, false) == 0)
                        {
                            SuccessCount += 1;
                        }
                        else
                        {
                            ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(fileName);
                        }
                    }
                    CurrCount += 1;
                    OnRecoveryCountProgress();
                }
            }
            // FailureCount is TotalCount minus SuccessCount, so skipped, path-less, empty and
            // unsaved contacts all count as failures. For example, 10 contacts with 2 skipped and
            // 1 save error give SuccessCount 7 and FailureCount 3. The method returns true
            // whatever the counts.
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        /// <summary>
        /// Builds the save path for one contact file and returns an empty string when no path of at
        /// most 255 characters can be made. If the first path is too long and the save folder path
        /// is at most 254 characters, the name is cut to 255 minus the folder length and the path
        /// is rebuilt; for example, a 200-character folder cuts the name to 55 characters. A name
        /// shorter than that cut makes Substring throw, and the exception is caught, logged and
        /// returned as an empty path.
        /// </summary>
        private string GetExportPath(ContactVCFRecovery detailRecovery, ContactDALModel item, string contactName, string suffix)
        {


            var cache = RecoveryCaches.CreateInstence();
            string path = cache.CommonSaveFilePath(contactName, suffix, true);
            if (string.IsNullOrEmpty(path))
            {
                LogMessager.Write(
                    string.Format("ContactRecover Create ExportFolder：{0} -- FileName：{1} -- Suffix：{2}", cache.SaveRecoveryPath, contactName, suffix),
                    LogMessager.LogMessageType.Error);
                return "";

            }
            else
            {
                if (path.Length > 255)
                {
                    try
                    {
                        if (cache.SaveRecoveryPath.Length <= 254)
                        {
                            string realName = "";
                            realName = contactName.Substring(0, 255 - cache.SaveRecoveryPath.Length);
                            if (string.IsNullOrEmpty(realName))
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo("ContactRecover file name is empty.");
                                return "";
                            }
                            path = cache.CommonSaveFilePath(realName, suffix, true);
                        }
                        
                        // The rebuilt path, or the untouched path when the folder is longer than
                        // 254 characters, can still exceed the limit, so the length is checked
                        // again.
                        if (path.Length > 255)
                        {
                            LogMessager.Write("ContactRecover FilePath too long :" + path, LogMessager.LogMessageType.Error);
                            return "";
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteError("ContactRecover Exception:" + ex.ToString());
                        return "";
                    }
                    
                    
                }
            }

            return path;
        }

        #endregion

        #region csv
        /// <summary>
        /// Create Csv data
        /// </summary>
        /// <param name="contactList"></param>
        /// <returns></returns>
        private bool CreateCsvMethod(List<ContactDALModel> contactList, CSVType csvType)
        {

            ContactCSVRecovery contactDetailRocover = new ContactCSVRecovery();
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            string suffix = ".csv";
            contactDetailRocover.Culture = this.Culture;
            // All contacts go into one file named from "Contact" with the .csv suffix. If that
            // path cannot be made, nothing is written and the method returns false.
            string exportPath = recoveryCaches.CommonSaveFilePath("Contact", suffix, true);
            if (string.IsNullOrEmpty(exportPath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            List<string> csvDataList = new List<string>();

            // The Apple type uses ContactCSVRecovery's fifteen-column header and rows built
            // directly from the stored models.
            if (csvType == CSVType.Apple)
            {
                string head = contactDetailRocover.CreateCSVFileHeadData();
                csvDataList.Add(head);
                foreach (ContactDALModel item in contactList)
                {
                    // Breaking out on skip leaves a partial list, which the IsSkip check after the
                    // loop discards instead of saving.
                    if (IsSkip)
                    { break; }
                    CheckSuspendThread();
                    List<string> dataContentList = contactDetailRocover.CreateDataContent(item);
                    if (dataContentList != null && dataContentList.Count > 0)
                    {
                        csvDataList.AddRange(dataContentList);
                    }
                    CurrCount += 1;
                    OnRecoveryCountProgress();
                    SuccessCount += 1;
                }
            }
            else
            {
                // The Google and Outlook layouts come from CSVHelper, which receives the whole
                // converted list at construction and then builds the header and one line per
                // contact.
                List<SyncLibrary.Parsers.Information.ContactEntity> iosContactList = ConvertToIosModelList(contactList);
                if (iosContactList != null)
                {
                    CSVHelper contactCsvHelper = new CSVHelper(csvType, iosContactList);
                    csvDataList.Add(contactCsvHelper.CreateHead());
                    foreach (var item in iosContactList)
                    {
                        if (IsSkip)
                        {
                            break;
                        }
                        CheckSuspendThread();
                        csvDataList.Add(contactCsvHelper.CreateOneContent(item));
                        CurrCount += 1;
                        OnRecoveryCountProgress();
                        SuccessCount += 1;
                    }
                }
            }

            if (csvDataList == null || csvDataList.Count == 0)
            {
                LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                return false;
            }

            // A skip at any point abandons the whole file: nothing is saved, every contact is
            // recorded as skipped, and all of TotalCount counts as failed.
            if (IsSkip)
            {
                FailureCount = Convert.ToInt32(TotalCount);
                SuccessCount = 0;
                foreach (ContactDALModel item in contactList)
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.ContactName);
                }
            }
            else
            {
                // The third argument is true for every type except Outlook. A non-zero result
                // fails the whole export: each contact is recorded as failed, SuccessCount drops
                // to 0, and the result -39 also raises the disk-space event.
                int saveResultIndex = RecoveryHelp.CommonSaveDataToFile(exportPath, csvDataList, (csvType != CSVType.Outlook));
                if (saveResultIndex != 0)
                {
                    if (saveResultIndex == -39)
                    { this.OnDiskSpaceException(); }
                    foreach (ContactDALModel item in contactList)
                    {
                        ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(item.ContactName);
                    }
                    FailureCount = Convert.ToInt32(TotalCount);
                    SuccessCount = 0;
                    LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                }
                else
                {
                    FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
                }
            }

            if (csvDataList != null)
            {
                csvDataList.Clear();
                csvDataList = null;
            }

            // Returns true even after a failed save; the success and failure counts carry the
            // outcome.
            return true;
        }
        #endregion

        public override void CleanCachesData()
        {
        }

        /// <summary>
        /// Converts each model with ConvertToIosModel and keeps the original order. A null input
        /// gives an empty list rather than null.
        /// </summary>
        public static List<ContactEntity> ConvertToIosModelList(List<ContactDALModel> dalModelList)
        {
            List<ContactEntity> iosModelList = new List<ContactEntity>();
            if (dalModelList != null)
            {
                foreach (ContactDALModel model in dalModelList)
                {
                    iosModelList.Add(ConvertToIosModel(model));
                }
            }
            return iosModelList;
        }

        /// <summary>
        /// convert Contact old model to iPhone Contact model
        /// </summary>
        /// <param name="oldModel"></param>
        /// <returns></returns>
        public static ContactEntity ConvertToIosModel(ContactDALModel oldModel)
        {
            var convertHelper = ConvertHelper.GetInstance();
            // Name fields go through the same correction used for export file names, while
            // company, title, note and the other fields are copied unchanged. Key is always the
            // text of int.MaxValue, and a BirthDay of exactly 0 means no birthday. Unlike the
            // Apple CSV row, which blanks any value not above 0, this conversion still converts a
            // negative BirthDay.
            ContactEntity returnValue = new ContactEntity
            {
                Key = int.MaxValue.ToString(),
                FirstName = ToolsHelper.Tool.Tools.CorrectFileName(oldModel.FirstName),
                LastName = ToolsHelper.Tool.Tools.CorrectFileName(oldModel.LastName),
                DisplayAsCompany = null,
                Image = oldModel.Image,
                JobTitle = oldModel.JobTitle,
                CompanyName = oldModel.Company,
                Department = oldModel.Department,
                Birthday = oldModel.BirthDay == 0 ? (DateTime?)null : (DateTime?)CommonTool.GetDateTimeFromTimeStamp2001(oldModel.BirthDay),
                Nickname = oldModel.NickName,
                Notes = oldModel.Note,
                MiddleName = ToolsHelper.Tool.Tools.CorrectFileName(oldModel.MiddleName),
                FirstNameYomi = null,
                LastNameYomi = null,
                MiddleNameYomi = null,
                Suffix = null,
                Prefix = null,
                Title = null,
                RecordEntityName = "com.apple.contacts.Contact"
            };

            // Detail entries are grouped by content type into the entity's lists, and the
            // ConvertHelper factory methods give each entry a zero-based index within its group.
            if (oldModel.ContactDetailList != null && oldModel.ContactDetailList.Count > 0)
            {
                IEnumerable<ContactDetailModel> items;

                #region Phone
                //number
                items = oldModel.ContactDetailList.Where(a => a.ContentType == ContactContentType.PhoneNumber);
                if (items != null && items.Count() > 0)
                {
                    int i = 0;
                    foreach (ContactDetailModel item in items)
                    {
                        // Phone, email, related-name, URL and IM entries with an empty Value are
                        // dropped, and the index advances only when an entry is added, so indexes
                        // stay consecutive. For example, the values "123", "", "456" become
                        // indexes 0 and 1.
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            returnValue.PhoneNumberList.Add(convertHelper.CreateKeyValueEntity_1(i, item,ContactContentType.PhoneNumber));
                            i++;
                        }
                    }
                }
                #endregion

                #region Email
                //email
                items = oldModel.ContactDetailList.Where(a => a.ContentType == ContactContentType.Email);
                if (items != null && items.Count() > 0)
                {
                    int j = 0;
                    foreach (ContactDetailModel item in items)
                    {
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            returnValue.EmailAddressList.Add(convertHelper.CreateKeyValueEntity_1(j, item, ContactContentType.Email));
                            j++;
                        }
                    }
                }

                #endregion

                #region RelatedNameList
                items = oldModel.ContactDetailList.Where(a => a.ContentType == ContactContentType.RelatedName);
                if (items != null && items.Count() > 0)
                {
                    int j = 0;
                    foreach (ContactDetailModel item in items)
                    {
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            returnValue.RelatedNameList.Add(convertHelper.CreateKeyValueEntity_1(j, item, ContactContentType.RelatedName));
                            j++;
                        }
                    }
                }
                #endregion

                #region WebPageList
                items = oldModel.ContactDetailList.Where(a => a.ContentType == ContactContentType.Url);
                if (items != null && items.Count() > 0)
                {
                    int k = 0;
                    foreach (ContactDetailModel item in items)
                    {
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            returnValue.UrlList.Add(convertHelper.CreateKeyValueEntity_1(k, item, ContactContentType.Url));
                            k++;
                        }
                    }
                }
                #endregion

                #region IMList
                items = oldModel.ContactDetailList.Where(a => a.ContentType == ContactContentType.IM);
                if (items != null && items.Count() > 0)
                {
                    int k = 0;
                    foreach (ContactDetailModel item in items)
                    {
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            returnValue.IMList.Add(convertHelper.CreateIMEntity_1(k, item, ContactContentType.IM));
                            k++;
                        }
                    }
                }
                #endregion

                #region DateList
                // Date entries are all kept regardless of Value, each taking the next index.
                items = oldModel.ContactDetailList.Where(a => a.ContentType == ContactContentType.Date);
                if (items != null && items.Count() > 0)
                {
                    int k = 0;
                    foreach (ContactDetailModel item in items)
                    {
                        returnValue.DateList.Add(convertHelper.CreateDateEntity_1(k, item, ContactContentType.Date));
                        k++;
                    }
                }
                #endregion

                #region AddressList
                //address   
                items = oldModel.ContactDetailList.Where(a => a.ContentType == ContactContentType.Address);
                if (items != null && items.Count() > 0)
                {
                    int k = 0;
                    // Address entries are also all kept and indexed in list order, with the whole
                    // entry handed to CreateAddressEntity_1.
                    foreach (ContactDetailModel item in items)
                    {
                        returnValue.AddressLit.Add(convertHelper.CreateAddressEntity_1(k, item, ContactContentType.Address));
                        k++;
                    }
                }
                #endregion

            }

            return returnValue;
        }

    }
}
