/*
 * Loads a user's iCloud contacts through the cloud client into an observable list, fetches their
 * photos in the background, and copies the contacts to an Android device. LoadiCloudData fetches a
 * first page and, when the server's order list names more than 500 contacts, requests further
 * pages in steps of 500. It then wraps each contact in an item and starts GetContactHeadImage on
 * another task. ExportToAndroid sets isSkipLoadHead to stop that background loop, downloads the
 * photos it did not reach and writes them to a fresh temp folder. It converts each contact with
 * iCloudDataToAndroidData and hands the batch to an AndroidImportViewModel, whose events drive
 * progress and the success count. SuspendThread, BeginSetThread and StopThread pass the pause and
 * skip flags to both this model and that import model.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.iCloud;
using AndroidTransfer.iCloud.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using CommonModelLibrary.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ralviTo.ViewModel.iCloudViewModel
{
    public class iCloudContactViewModel : CloudBaseViewModel
    {
        /// <summary>
        /// Holds the first response; contacts from later pages are appended to its Contacts list,
        /// so after loading it carries every fetched contact.
        /// </summary>
        public ContactResponse contactResponse;
        public ContactServiceItemModel cacheSelectContact;
        /// <summary>
        /// Shared between the background photo loop and the export: ExportToAndroid sets it true so
        /// GetContactHeadImage returns before its next item, and LoadiCloudData clears it on each
        /// load.
        /// </summary>
        private bool isSkipLoadHead = false;
        /// <summary>
        /// Created anew by each ExportToAndroid run and kept so the pause, resume and stop methods
        /// can reach the import that is running.
        /// </summary>
        private AndroidImportViewModel androidImportViewModel;
        private ObservableCollection<ContactServiceItemModel> _dataItems = new ObservableCollection<ContactServiceItemModel>();

        /// <summary>
        /// Hides the base property with a typed collection; assigning a new collection raises
        /// DataItems, while Clear and Add on the current one are reported by the
        /// ObservableCollection itself.
        /// </summary>
        public new ObservableCollection<ContactServiceItemModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                this.OnPropertyChanged("DataItems");
            }
        }

        public iCloudContactViewModel(iCloudClient icloudClient, MenuItemModel icloudCategory)
            : base(icloudClient)
        {
            // Stores the menu category in the inherited icloudDataItem field.
            this.icloudDataItem = icloudCategory;
        }

        /// <summary>
        /// Rebuilds the list from scratch: clears items and the stored response, re-enables photo
        /// loading, fetches all pages, then reports the count through StatisticalData.
        /// </summary>
        public override void LoadiCloudData()
        {
            DataItems.Clear();
            contactResponse = null;
            isSkipLoadHead = false;

            int totalCount = 0;
            int currentResult = 0;

            // The first request has empty tokens and offset 0; its PrefToken and SyncToken are
            // reused for every later page.
            contactResponse = CloudClient.GetContactsPost("", "", currentResult);
            if (contactResponse != null)
            {
                // Paging, item creation and photo loading only happen when the first page has
                // contacts; otherwise only the zero count is reported.
                if (contactResponse.Contacts != null ? contactResponse.Contacts.Count > 0 : false)
                {
                    // The expected total comes from the length of contactsOrder, the server's full
                    // list, not from how many contacts the first page returned.
                    totalCount = contactResponse.contactsOrder != null ? contactResponse.contactsOrder.Count() : 0;
                    if (totalCount > 500)
                    {
                        var prefToken = contactResponse.PrefToken;
                        var syncToken = contactResponse.SyncToken;
                        int count = 500;
                        // Offsets advance by 500 and are clamped to the total: with 1230 contacts
                        // the pages are requested at 500, 1000 and 1230. The loop ends once the
                        // list holds the total, or, if pages come back short, when the offset has
                        // reached the total at the top of the next pass.
                        do
                        {
                            if (currentResult >= totalCount)
                            {
                                break;
                            }
                            currentResult += 500;
                            if (currentResult > totalCount)
                            {
                                currentResult = totalCount;
                            }
                            var pageResponse = CloudClient.GetContactsPost(prefToken, syncToken, currentResult, count, false);
                            // A failed page or one without contacts adds nothing, and the loop
                            // moves on to the next offset.
                            if (pageResponse != null && pageResponse.Contacts != null)
                            {
                                contactResponse.Contacts.AddRange(pageResponse.Contacts);
                            }
                        }
                        while (contactResponse.Contacts == null || contactResponse.Contacts.Count < totalCount);
                    }

                    foreach (ContactModel iCloudContact in contactResponse.Contacts)
                    {
                        // Null entries in the combined list are skipped, so DataItems can hold
                        // fewer items than the response.
                        if (iCloudContact != null)
                        {
                            ContactServiceItemModel menuItemLogModel = new ContactServiceItemModel(iCloudContact);
                            DataItems.Add(menuItemLogModel);
                        }
                    }

                    //加载联系人头像
                    FunctionInvoke.InvokeByTaskFactory(() =>
                    {
                        // Runs on a task so the list is shown before any photo arrives; photos
                        // then fill in one by one.
                        GetContactHeadImage();
                    });
                }
            }

            // Runs even when nothing was loaded, reporting a total of zero.
            StatisticalData();
        }

        /// <summary>
        /// Downloads each item's photo in list order on the background task, checking
        /// isSkipLoadHead before every item so an export can take over. Items without a photo URL
        /// get a null Image but are still marked loaded, so the export does not try them again.
        /// </summary>
        void GetContactHeadImage()
        {
            if (DataItems.Count > 0)
            {
                foreach (ContactServiceItemModel item in DataItems)
                {
                    if (isSkipLoadHead)
                    {
                        return;
                    }
                    item.isLoadingHead = true;
                    byte[] data = null;
                    if (item.IcloudContactModel.ContactPhotoData != null
                        && !string.IsNullOrEmpty(item.IcloudContactModel.ContactPhotoData.url))
                    {
                        data = CloudClient.GetRequestiCloudData(item.IcloudContactModel.ContactPhotoData.url);
                    }
                    // Image is always assigned, null when there is no URL or the request returns
                    // nothing.
                    item.Image = data;
                    item.isHeadLoaded = true;
                    item.isLoadingHead = false;
                }
            }
        }

        public override void RefreshData()
        {
        }

        /// <summary>
        /// Progress is the fraction done against the totalCount field set by GetOperationItems: 30
        /// of 120 gives 0.25.
        /// </summary>
        private void exportDatas_TransferResultEvent(double successCount)
        {
            double curProgress = (successCount / totalCount);
            OnTransferProgressEvent(curProgress);
        }

        private void exportDatas_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// Returns every item or only the checked ones, and sets the totalCount field used by the
        /// progress handler. Returns null, not an empty list, when DataItems is null or nothing
        /// matches.
        /// </summary>
        List<ContactServiceItemModel> GetOperationItems(bool isAllItem)
        {
            if (DataItems == null)
            {
                return null;
            }
            List<ContactServiceItemModel> result = null;
            if (isAllItem)
            {
                //如果是全部文件
                result = DataItems.ToList();
            }
            else
            {
                //选中的文件
                List<ContactServiceItemModel> tempAllData = DataItems.Where(m => m.IsCheck == true).ToList();
                if (tempAllData != null)
                {
                    result = tempAllData;
                }
            }
            // An empty selection yields null and leaves totalCount unchanged.
            if (result != null && result.Count() > 0)
            {
                totalCount = result.Count();
                ToolsHelper.SysLog.LogMessager.WriteInfo("icloudContact Total Count:" + totalCount);
                return result.ToList();
            }
            return null;
        }

        /// <summary>
        /// Counts the checked items; an empty or null list gives 0.
        /// </summary>
        public override int GetSelectCount()
        {
            if (DataItems == null || DataItems.Count == 0)
            {
                return 0;
            }
            else
            {
                List<ContactServiceItemModel> tempAllData = DataItems.Where(m => m.IsCheck == true).ToList();
                if (tempAllData != null && tempAllData.Count() > 0)
                {
                    return tempAllData.Count();
                }
                return 0;
            }
        }

        /// <summary>
        /// 统计数据
        /// </summary>
        /// <returns></returns>
        public int StatisticalData()
        {
            // This local totalCount hides the field of the same name; only the item count is
            // passed to the base, with 0 as the second value.
            int totalCount = DataItems != null ? DataItems.Count : 0;
            base.StatisticalDatas(totalCount, 0);
            return totalCount;
        }

        /// <summary>
        /// Pauses this model, sets IsCancel on the cloud client and pauses any running import.
        /// </summary>
        public override void SuspendThread()
        {
            IsSuspend = true;
            if (CloudClient != null)
            {
                CloudClient.IsCancel = true;
            }
            if (androidImportViewModel != null)
            {
                androidImportViewModel.IsSuspend = true;
            }
        }

        /// <summary>
        /// Clears the pause flag and calls ResetThread here and on the import model, if one exists.
        /// </summary>
        public override void BeginSetThread()
        {
            IsSuspend = false;
            ResetThread();

            if (androidImportViewModel != null)
            {
                androidImportViewModel.IsSuspend = false;
                androidImportViewModel.ResetThread();
            }
        }

        /// <summary>
        /// Sets IsSkip, which ExportToAndroid checks in its photo loop and before starting the
        /// import, and tells a running import to skip.
        /// </summary>
        public override void StopThread()
        {
            IsSuspend = false;
            IsSkip = true;
            ResetThread();
            if (androidImportViewModel != null)
            {
                androidImportViewModel.IsSkip = true;
                androidImportViewModel.IsSuspend = false;
                androidImportViewModel.SkipCommand();
            }
        }

        public override void AddData()
        {
        }

        public override void DeleteData()
        {
        }

        public override void ModifyData()
        {
        }

        public override void ExportData(bool isAllExport)
        {

        }

        /// <summary>
        /// 导入到AndroidDevice
        /// </summary>
        /// <param name="androidDevice"></param>
        public override void ExportToAndroid(ARDeviceInfo androidDevice)
        {
            // Counters are reset first, so an empty list leaves both at zero.
            TotalCount = 0;
            SuccessCount = 0;

            if (DataItems.Count > 0)
            {
                TotalCount = DataItems.Count;

                //下载iCloud Iamge数据到本地
                isSkipLoadHead = true;
                // The folder lives under the system temp path and is deleted recursively and
                // recreated, so photos from an earlier export never remain.
                string imgDir = Path.Combine(Path.GetTempPath(), "Cyvevio Sync", "image");
                if (Directory.Exists(imgDir))
                {
                    Directory.Delete(imgDir, true);
                }
                Directory.CreateDirectory(imgDir);
                foreach (ContactServiceItemModel item in DataItems)
                {
                    if (IsSkip)
                    {
                        break;
                    }
                    // Only items the background loop did not reach are downloaded here. Items
                    // without a photo URL are marked loaded and skipped, and the pause check runs
                    // before each real download.
                    if (item.isHeadLoaded == false)
                    {
                        if (item.IcloudContactModel.ContactPhotoData == null
                            || string.IsNullOrEmpty(item.IcloudContactModel.ContactPhotoData.url))
                        {
                            item.isHeadLoaded = true;
                            continue;
                        }
                        CheckSuspendThread();
                        byte[] data = null;
                        if (item.IcloudContactModel.ContactPhotoData != null
                            && !string.IsNullOrEmpty(item.IcloudContactModel.ContactPhotoData.url))
                        {
                            data = CloudClient.GetRequestiCloudData(item.IcloudContactModel.ContactPhotoData.url);
                        }
                        item.Image = data;
                    }
                }
                // Writes every non-null photo, including ones the background loop fetched, to a
                // file with a random name and no extension. It stores the path, which
                // iCloudDataToAndroidData reads. This pass runs even after IsSkip was set.
                foreach (ContactServiceItemModel item in DataItems)
                {
                    if (item.Image != null)
                    {
                        string imgPath = Path.Combine(imgDir, Guid.NewGuid().ToString("N"));
                        // The "N" format gives 32 hex digits with no dashes; FileMode.CreateNew
                        // throws if the file exists, so any existing file is deleted first.
                        if (File.Exists(imgPath))
                        {
                            File.Delete(imgPath);
                        }
                        using (FileStream fs = new FileStream(imgPath, FileMode.CreateNew))
                        {
                            fs.Write(item.Image, 0, item.Image.Length);
                            item.HeadIMGLocalPath = imgPath;
                        }
                    }
                }

                // A stop during the photo download ends the export here, before any contact is
                // converted or sent.
                if (!IsSkip)
                {
                    List<ImportAndroidTempData> list = new List<ImportAndroidTempData>();
                    // All contacts go to the device in a single batch flagged as iCloud contact
                    // data.
                    ImportAndroidTempData importAndroidTempData = new ImportAndroidTempData();
                    importAndroidTempData.IsiCloudData = true;
                    importAndroidTempData.ItemCategory = MenuItemCategory.Contacts;

                    foreach (ContactServiceItemModel contactModel in DataItems)
                    {
                        //转换数据
                        HttpContactModel httpContactModel = iCloudDataToAndroidData(contactModel);
                        importAndroidTempData.TransferData.Add(httpContactModel);
                    }
                    list.Add(importAndroidTempData);
                    //导入到AndroidDevice
                    androidImportViewModel = new AndroidImportViewModel(list, androidDevice);
                    androidImportViewModel.ImportDownLoadCompletedEvent += AndroidImportViewModel_ImportDownLoadCompletedEvent;
                    androidImportViewModel.ImportDownLoadProgressValueEvent += AndroidImportViewModel_ImportDownLoadProgressValueEvent;
                    androidImportViewModel.ImportDownLoadErrorEvent += AndroidImportViewModel_ImportDownLoadErrorEvent;
                    androidImportViewModel.ImportDownLoadMessageEvent += AndroidImportViewModel_ImportDownLoadMessageEvent;
                    // Handlers are removed as soon as StartProgress returns, so events raised
                    // after that point no longer reach this model.
                    androidImportViewModel.StartProgress();
                    androidImportViewModel.ImportDownLoadCompletedEvent -= AndroidImportViewModel_ImportDownLoadCompletedEvent;
                    androidImportViewModel.ImportDownLoadProgressValueEvent -= AndroidImportViewModel_ImportDownLoadProgressValueEvent;
                    androidImportViewModel.ImportDownLoadErrorEvent -= AndroidImportViewModel_ImportDownLoadErrorEvent;
                    androidImportViewModel.ImportDownLoadMessageEvent -= AndroidImportViewModel_ImportDownLoadMessageEvent;
                    // The completion count is lowered by one and clamped at zero: three completion
                    // events leave 2, and none leaves 0 rather than -1.
                    SuccessCount--;
                    SuccessCount = SuccessCount >= 0 ? SuccessCount : 0;
                }
            }
        }

        void AndroidImportViewModel_ImportDownLoadMessageEvent(string message)
        {
            // Forwards import status messages unchanged to this model's file-info event.
            OnTransferFileInfoEvent(message);
        }

        void AndroidImportViewModel_ImportDownLoadErrorEvent()
        {

        }

        void AndroidImportViewModel_ImportDownLoadProgressValueEvent(double progressValue, bool isTransferToDevice)
        {
            // Forwards the import's progress value; the isTransferToDevice flag is ignored.
            OnTransferProgressEvent(progressValue);
        }

        void AndroidImportViewModel_ImportDownLoadCompletedEvent()
        {
            // Each completion event from the import raises the success count that ExportToAndroid
            // adjusts afterwards.
            SuccessCount++;
        }

        /// <summary>
        /// Builds the device-side contact. Each field is set only when the iCloud contact has data,
        /// and every value created here except the website entries carries dataid 0 and isdelete
        /// false.
        /// </summary>
        HttpContactModel iCloudDataToAndroidData(ContactServiceItemModel itemModel)
        {
            ContactModel model = itemModel.IcloudContactModel;
            HttpContactModel httpContactModel = new HttpContactModel();
            // The display name falls back in order: first and last ("Ann" and "Lee" give "Ann
            // Lee"), first alone, last alone, company, then the localized resource
            // "contact_id_48".
            string displayName = LanguageResManager.GetResourceValue("contact_id_48");
            if (!string.IsNullOrEmpty(model.FirstName))
            {
                if (!string.IsNullOrEmpty(model.LastName))
                {
                    displayName = model.FirstName + " " + model.LastName;
                }
                else
                {
                    displayName = model.FirstName;
                }
            }
            else if (!string.IsNullOrEmpty(model.LastName))
            {
                displayName = model.LastName;
            }
            else if (!string.IsNullOrEmpty(model.CompanyName))
            {
                displayName = model.CompanyName;
            }

            // A head image is attached only when the export wrote a file for it; its value is the
            // local file path, not the image bytes.
            if (!string.IsNullOrEmpty(itemModel.HeadIMGLocalPath) && File.Exists(itemModel.HeadIMGLocalPath))
            {
                httpContactModel.headImage = new HttpStringValues
                {
                    isdelete = false,
                    dataid = 0,
                    value = itemModel.HeadIMGLocalPath,
                };
            }

            httpContactModel.displayname = new HttpStringValues
            {
                value = displayName,
                isdelete = false,
                dataid = 0,
            };

            if (!string.IsNullOrEmpty(model.CompanyName))
            {
                httpContactModel.companyName = new HttpStringValues
                {
                    value = model.CompanyName,
                    isdelete = false,
                    dataid = 0,
                };
            }

            // For emails, phones and addresses, the iCloud label is copied to both lable and
            // labletype.
            if (model.Emails != null)
            {
                httpContactModel.emailData = new List<HttpLableValues>();
                foreach (EmailsModel email in model.Emails)
                {
                    HttpLableValues httpLableValue = new HttpLableValues();
                    httpLableValue.isdelete = false;
                    httpLableValue.dataid = 0;
                    httpLableValue.labletype = email.LabelText;
                    httpLableValue.lable = email.LabelText;
                    httpLableValue.value = email.FieldText;
                    httpContactModel.emailData.Add(httpLableValue);
                }
            }
            if (model.IMsModels != null)
            {
                httpContactModel.imData = new List<HttpLableValues>();
                foreach (IMsModel im in model.IMsModels)
                {
                    // IM entries without Fields are dropped; the service name serves as the label
                    // and the user name as the value.
                    if (im.Fields != null)
                    {
                        HttpLableValues httpLableValue = new HttpLableValues();
                        httpLableValue.isdelete = false;
                        httpLableValue.dataid = 0;
                        httpLableValue.labletype = im.Fields.IMServiceData;
                        httpLableValue.lable = im.Fields.IMServiceData;
                        httpLableValue.value = im.Fields.UserName;
                        httpContactModel.imData.Add(httpLableValue);
                    }
                }
            }

            if (!string.IsNullOrEmpty(model.JobTitle))
            {
                httpContactModel.companyJob = new HttpStringValues
                {
                    value = model.JobTitle,
                    isdelete = false,
                    dataid = 0,
                };
            }

            if (!string.IsNullOrEmpty(model.NickName))
            {
                httpContactModel.nickname = new HttpStringValues
                {
                    value = model.NickName,
                    isdelete = false,
                    dataid = 0,
                };
            }

            if (!string.IsNullOrEmpty(model.Notes))
            {
                httpContactModel.note = new HttpStringValues
                {
                    value = model.Notes,
                    isdelete = false,
                    dataid = 0,
                };
            }
            if (model.Phones != null)
            {
                httpContactModel.phoneData = new List<HttpLableValues>();
                foreach (PhoneModel phone in model.Phones)
                {
                    HttpLableValues httpLableValue = new HttpLableValues();
                    httpLableValue.isdelete = false;
                    httpLableValue.dataid = 0;
                    httpLableValue.lable = phone.LabelText;
                    httpLableValue.labletype = phone.LabelText;
                    httpLableValue.value = phone.FieldText;
                    httpContactModel.phoneData.Add(httpLableValue);
                }
            }
            if (model.RelatedNamesData != null)
            {
                httpContactModel.relationData = new List<HttpLableValues>();
                foreach (RelatedNames relatedName in model.RelatedNamesData)
                {
                    HttpLableValues httpLableValue = new HttpLableValues();
                    httpLableValue.isdelete = false;
                    httpLableValue.dataid = 0;
                    // Relations set only labletype, leaving lable unset.
                    httpLableValue.labletype = relatedName.LabelText;
                    httpLableValue.value = relatedName.FieldText;
                    httpContactModel.relationData.Add(httpLableValue);
                }
            }
            if (model.StreetAddresses != null)
            {
                httpContactModel.addressData = new List<HttpLableValues>();
                foreach (StreetAddressesModel streetAddress in model.StreetAddresses)
                {
                    if (streetAddress.Fields != null)
                    {
                        HttpLableValues httpLableValue = new HttpLableValues();
                        httpLableValue.isdelete = false;
                        httpLableValue.dataid = 0;
                        httpLableValue.labletype = streetAddress.LabelText;
                        httpLableValue.lable = streetAddress.LabelText;
                        // Street, city and country are joined with no separator: "1 Main St",
                        // "Springfield" and "USA" give "1 Main StSpringfieldUSA".
                        httpLableValue.value = streetAddress.Fields.Street + streetAddress.Fields.City + streetAddress.Fields.Country;
                        httpContactModel.addressData.Add(httpLableValue);
                    }
                }
            }

            if (model.URLs != null)
            {
                // Websites are plain string values with only value set; their labels are not
                // carried over.
                httpContactModel.websiteData = new List<HttpStringValues>();
                foreach (URLsModel url in model.URLs)
                {
                    HttpStringValues httpStringValue = new HttpStringValues();
                    httpStringValue.value = url.FieldText;
                    httpContactModel.websiteData.Add(httpStringValue);
                }
            }
            return httpContactModel;
        }
    }
}
