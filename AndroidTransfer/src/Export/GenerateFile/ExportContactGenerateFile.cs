/*
 * Exports the contacts in androidContactList in one of three ways: a single CSV file, a single
 * vCard 3.0 file, or new items in the local Outlook contacts folder. Each export walks the list,
 * calls CheckSuspendThread so a pause can hold the worker, and raises OnTransferFileInfoEvent with
 * the current contact. It raises OnTransferResultEvent with the running SuccessCount and records
 * skipped or failed contacts in the shared ResultDataManager. The CSV path builds every row in
 * memory and writes them once through SingleTransfer. The vCard path appends card by card to one
 * file. The Outlook path adds items one at a time through COM interop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using Microsoft.Office.Interop.Outlook;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using MAPIFolder = Microsoft.Office.Interop.Outlook.MAPIFolder;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace AndroidTransfer.Export.GenerateFile
{
    public class ExportContactGenerateFile : GenerateRecoverBase
    {        
        /// <summary>
        /// Builds the whole CSV in memory and writes it in one call. It returns false only when no
        /// file path could be made; every later outcome is reported through SuccessCount and
        /// ResultDataManager, and the method still returns true.
        /// </summary>
        public override bool CreateCsvMethod()
        {
            var _transferObj = SingleTransfer.GetInstance();
            SuccessCount = 0;
            var fileExtend = ".csv";
            // The final true argument and the localized base name go to SingleTransfer, which
            // decides the full path; an empty result stops the export before any contact is
            // touched.
            var filePath = _transferObj.CommonSaveFilePath(ExportFolder, LanguageResManager.GetResourceValue("MenuItem_id_20"), fileExtend, true);
            if (string.IsNullOrEmpty(filePath))
            {             
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            var listData=new List<string>();
            // The header has seven localized column titles in the same order as the row fields
            // written by CreateDataContent: name, phone, note, URL, email, address, then instant
            // message.
            var csvHeader = new StringBuilder();
            csvHeader.Append(LanguageResManager.GetResourceValue("List_Header_id_Name"));
            csvHeader.Append(",");
            csvHeader.Append(LanguageResManager.GetResourceValue("contact_id_41"));
            csvHeader.Append(",");
            csvHeader.Append(LanguageResManager.GetResourceValue("contact_id_91"));
            csvHeader.Append(",");
            csvHeader.Append(LanguageResManager.GetResourceValue("contact_id_43"));
            csvHeader.Append(",");
            csvHeader.Append(LanguageResManager.GetResourceValue("contact_id_42"));
            csvHeader.Append(", ");
            csvHeader.Append(LanguageResManager.GetResourceValue("contact_id_81"));
            csvHeader.Append(", ");
            csvHeader.Append(LanguageResManager.GetResourceValue("contact_id_46"));
            csvHeader.Append(", ");
            listData.Add(csvHeader.ToString());
            // SuccessCount rises for every contact visited, even one whose row came back empty,
            // because it counts progress for the event rather than rows written.
            foreach (var contactModel in androidContactList)
            {
                // Breaking here leaves listData partly filled; the check after the loop then
                // discards it and writes nothing.
                if (IsSkip)
                {
                    break;
                }
                // Called before any work on a contact, so a pause takes effect between rows and
                // never in the middle of one.
                CheckSuspendThread();
                OnTransferFileInfoEvent(contactModel.DisplayName);
                var contactInfoStr = CreateDataContent(contactModel);
                if (contactInfoStr != null && contactInfoStr.Count > 0)
                {
                    listData.AddRange(contactInfoStr);
                }
                SuccessCount++;
                OnTransferResultEvent(SuccessCount);
            }
        
            // The file is never written once IsSkip is set. Every contact in androidContactList is
            // then reported as skipped, not only those the loop had not reached.
            if (IsSkip)
            {
                for (int i = 0; i < androidContactList.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(androidContactList[i].ContactName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                }
            }
            else
            {
                // All rows, header first, are handed over at once, so a failure here affects every
                // contact together rather than one at a time.
                var saveFileResult = _transferObj.CommonSaveDataToFile(filePath, listData);
                if (saveFileResult != 0)
                {
                    // A nonzero save result means nothing was written, so the progress count is
                    // set back to zero.
                    SuccessCount = 0;
                    
                    // The code -39 is sent to the same skip reason key as the IsSkip path; any
                    // other nonzero code marks every contact as failed instead.
                    if (saveFileResult == -39)
                    {
                        for (int i = 0; i < androidContactList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(androidContactList[i].ContactName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else
                    {
                        for (int i = 0; i < androidContactList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(androidContactList[i].ContactName);
                        }
                    }
                }
            }
            
            // The list is released after the file step, so androidContactList must be assigned
            // again before another export walks it.
            androidContactList.Clear();
            androidContactList = null;
            return true;
        }
        
        /// <summary>
        /// Writes one vCard per contact to a single .vcf file by appending, so the file ends up as
        /// the cards in list order. Unlike the CSV path, it neither clears the list nor writes the
        /// whole file at once.
        /// </summary>
        public override bool CreateVcfMethod()
        {
            
            SuccessCount = 0;
            var _transferObj = SingleTransfer.GetInstance();
            // DataCount is set from the list before any filtering, so it includes contacts later
            // skipped or failed.
            DataCount = androidContactList.Count;
            var fileExtend = ".vcf";
            var filePath = "";
            var fileName = LanguageResManager.GetResourceValue("MenuItem_id_20");
            filePath = _transferObj.CommonSaveFilePath(ExportFolder, fileName, fileExtend, true);
            if (string.IsNullOrEmpty(filePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            // When the full path exceeds 255 characters, the base name is cut so that its length
            // plus the folder length is 255. For example, a 250-character folder keeps the first 5
            // characters of the name; the path is then asked for again from that shorter name.
            if (filePath.Length > 255)
            {
              // A folder of 255 or more characters leaves no room for a name, so the name is kept
              // and only the path request is repeated.
              if (ExportFolder.Length<=254)
	        	{
                    fileName = fileName.Substring(0, 255 - ExportFolder.Length);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        LogMessager.WriteInfo("Contact file name is empty.");
                        return false;
                    }
                }
                filePath = _transferObj.CommonSaveFilePath(ExportFolder, fileName, fileExtend, true);
            }
        
           foreach (var contactModel in androidContactList)
            {
                // Once IsSkip is set, the loop keeps going but only records each remaining contact
                // as skipped, without a reason key; cards already appended stay in the file.
                if (IsSkip)
                {     
                    ResultDataManager.getInstence().AddSkipToCollection(contactModel.ContactName);
                }
                else
                {
                    CheckSuspendThread();
                    // The corrected name is used only for the progress event; a contact with no
                    // usable name is shown as "Unkonw" and is still exported.
                    var exportFileName = Tools.CorrectFileName(contactModel.ContactName);
                    if(string.IsNullOrEmpty(exportFileName))
                        exportFileName="Unkonw";
                    OnTransferFileInfoEvent(exportFileName);
                    // An empty builder comes back only for a null contact, which is why that case
                    // is logged here.
                    var contactInfoStr = GetSingelContactInfo(contactModel);
                    if (contactInfoStr != null && contactInfoStr.Length > 0)
                    {
                        try
                        {
                            // Each card is appended to the same path, so the file must not be
                            // changed by anything else while the loop runs.
                            File.AppendAllText(filePath, contactInfoStr.ToString());
                        }
                        catch (IOException e)
                        {
                            // An IOException marks only this contact as failed; the loop goes on,
                            // and SuccessCount below still counts it.
                            ResultDataManager.getInstence().AddFailedToCollection(contactModel.ContactName, e.Message);
                            LogMessager.WriteInfo("write vcf fail:" + e);
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("write vcf file path error");
                    }
                    SuccessCount += 1;
                    OnTransferResultEvent(SuccessCount);
                }
            }
            return true;
        }
      

        #region GetOutputInfo
        /// <summary>
        /// Returns the same seven CSV columns in the same order as the localized header in
        /// CreateCsvMethod, but with fixed English titles, ending in a comma and a space.
        /// </summary>
        public string CreateCSVFileHeadData()
        {
            var head = new StringBuilder();
            head.Append("Full Name");
            head.Append(",");
            head.Append("Phone Number");
            head.Append(",");
            head.Append("Note");
            head.Append(",");
            head.Append("URL");
            head.Append(",");
            head.Append("Email");
            head.Append(",");
            head.Append("Address");
            head.Append(",");
            head.Append("Instant Message");
            head.Append(", ");

            return head.ToString();
        }
        /// <summary>
        /// Gives a file name made from the model's FullName via Tools.CorrectFileName, or an empty
        /// string when the model is null.
        /// </summary>
        public string GetFileName(ContactServiceItemModel model)
        {
            if (model != null)
            {
                return Tools.CorrectFileName(model.FullName);
            }
            return "";
        }

        /// <summary>
        /// Makes one CSV row for a contact and returns it as a one-item list, or an empty list for
        /// a null contact. Multi-valued fields are joined into one cell, and text cells pass
        /// through CovertSpecialChar.
        /// </summary>
        private List<string> CreateDataContent(AndroidContactDataModel contactModel)
        {
            var contactContentInfoList = new List<string>();
            var conactInfo = new StringBuilder();
            if (contactModel != null)
            {
                var fullName = Tools.CorrectFileName(contactModel.ContactName);
                // Each field is added only when it has content. Its trailing comma is always added,
                // so the columns stay under their headers.
                if (!string.IsNullOrEmpty(fullName))
                {
                    conactInfo.Append(CovertSpecialChar(fullName));
                }
                conactInfo.Append(",");
                if (contactModel.PhoneData != null && contactModel.PhoneData.Count > 0)
                {
                    var phoneContent = new StringBuilder();
                    foreach (var phoneNumber in contactModel.PhoneData)
                    {
                        // Each phone entry starts with four spaces, and TrimStart removes only
                        // those before the first one. Entries Mobile:123 and Home:456 give
                        // "Mobile:123    Home:456".
                        phoneContent.Append("    ");
                        phoneContent.Append(phoneNumber.Lable);
                        phoneContent.Append(":");
                        phoneContent.Append(phoneNumber.Value);
                    }
                    if (!string.IsNullOrEmpty(phoneContent.ToString()))
                    {
                        conactInfo.Append(CovertSpecialChar(phoneContent.ToString()).TrimStart());
                    }
                }
                conactInfo.Append(",");

                if (!string.IsNullOrEmpty(contactModel.Note))
                {
                    conactInfo.Append(CovertSpecialChar(contactModel.Note));
                }
                conactInfo.Append(",");
                if (contactModel.WebsiteData != null && contactModel.WebsiteData.Count > 0)
                {
                    var content = new StringBuilder();
                    foreach (var website in contactModel.WebsiteData)
                    {
                        content.Append(website.Value);
                        content.Append(" ");
                    }
                    // The emptiness test runs on the converted text, while the joined website
                    // values are appended as they are, each followed by a space.
                    if (!string.IsNullOrEmpty(CovertSpecialChar(content.ToString())))
                    {
                        conactInfo.Append(content);
                    }
                }
                conactInfo.Append(",");

                if (contactModel.EmailData != null && contactModel.EmailData.Count > 0)
                {
                    var content = new StringBuilder();
                    foreach (var email in contactModel.EmailData)
                    {
                        // Each email becomes "label: value " with a trailing space, so two entries
                        // give "work: a@x home: b@y ".
                        content.Append(email.Lable);
                        content.Append(": ");
                        content.Append(email.Value);
                        content.Append(" ");
                    }
                    if (!string.IsNullOrEmpty(content.ToString()))
                    {
                        conactInfo.Append(CovertSpecialChar(content.ToString()));
                    }
                }
                conactInfo.Append(",");

                if (contactModel.AddressData != null && contactModel.AddressData.Count > 0)
                {
                    var content = new StringBuilder();
                    foreach (var address in contactModel.AddressData)
                    {
                        // Addresses use the same "label: value " form as emails, and the joined
                        // text is converted before both the test and the append.
                        content.Append(address.Lable);
                        content.Append(": ");
                        content.Append(address.Value);
                        content.Append(" ");
                    }
                    if (!string.IsNullOrEmpty(CovertSpecialChar(content.ToString())))
                    {
                        conactInfo.Append(CovertSpecialChar(content.ToString()));
                    }
                }
                conactInfo.Append(",");
                if (contactModel.ImData != null && contactModel.ImData.Count > 0)
                {
                    var content = new StringBuilder();
                    // Instant message entries are "label value " with no colon. The extra ", "
                    // after them is added only when there is at least one entry, so that row ends
                    // with one more separator than the others.
                    foreach (var email in contactModel.ImData)
                    {
                        content.Append(email.Lable);
                        content.Append(" ");
                        content.Append(email.Value);
                        content.Append(" ");
                    }
                    if (!string.IsNullOrEmpty(content.ToString()))
                    {
                        conactInfo.Append(CovertSpecialChar(content.ToString()));
                        conactInfo.Append(", ");
                    }
                }
                // Every row ends with a single space, whether or not the instant message cell was
                // filled.
                conactInfo.Append(" ");
                contactContentInfoList.Add(conactInfo.ToString());
            }
            return contactContentInfoList;
        }

        /// <summary>
        /// Joins key-value entries as "label:value " with a trailing space. When an entry's Label
        /// is empty, its Type is used instead. Null or empty input gives an empty string.
        /// </summary>
        private string GetContactKeyValueViewModelStr(List<ContactKeyValueViewModel> ValueList)
        {
            string retStr = "";
            if (ValueList == null || ValueList.Count <= 0)
                return "";

            if (ValueList != null && ValueList.Count() > 0)
            {
                foreach (ContactKeyValueViewModel lst in ValueList)
                {
                    if (!string.IsNullOrEmpty(lst.Label))
                        retStr += lst.Label;
                    else
                        retStr += lst.Type;

                    retStr += ":";
                    retStr += lst.Value;
                    retStr += " ";
                }
            }

            // If the joined text begins with the five-character prefix "&iad;", that prefix is
            // removed; any later occurrence is kept.
            if (retStr.StartsWith("&iad;"))
                retStr = retStr.Remove(0, 5);


            return retStr;

        }

        /// <summary>
        /// Joins instant message entries as ";service;label;user" each, so the result always starts
        /// with a semicolon. One entry with service s, label work and user u1 gives ";s;work;u1".
        /// Type stands in when Label is empty.
        /// </summary>
        private string GetContactIMViewModelStr(List<ContactIMViewModel> ValueList)
        {
            string retStr = "";
            if (ValueList == null || ValueList.Count <= 0)
                return "";

            if (ValueList != null && ValueList.Count() > 0)
            {
                foreach (ContactIMViewModel lst in ValueList)
                {
                    retStr += ";";
                    retStr += lst.Service;
                    retStr += ";";

                    if (!string.IsNullOrEmpty(lst.Label))
                        retStr += lst.Label;
                    else
                        retStr += lst.Type;

                    retStr += ";";
                    retStr += lst.User;
                }
            }

            // The same "&iad;" prefix rule as the key-value joiner; with the leading semicolon
            // written first, the prefix can only match if Service itself starts with "iad;"
            // preceded by the semicolon pattern.
            if (retStr.StartsWith("&iad;"))
                retStr = retStr.Remove(0, 5);


            return retStr;
        }

        /// <summary>
        /// Writes each address as five fields led by semicolons: street, city, postal code, state
        /// and country. Empty parts still keep their semicolon, so the field positions do not
        /// shift.
        /// </summary>
        private string GetContactAddressViewModelStr(List<ContactAddressViewModel> ValueList)
        {
            string retStr = "";
            if (ValueList == null || ValueList.Count <= 0)
                return "";

            if (ValueList != null && ValueList.Count() > 0)
            {
                foreach (ContactAddressViewModel lst in ValueList)
                {
                    retStr += ";";
                    retStr += lst.Street;
                    retStr += ";";
                    retStr += lst.City;
                    retStr += ";";
                    retStr += lst.PostalCode;
                    retStr += ";";
                    retStr += lst.State;
                    retStr += ";";
                    retStr += lst.Country;
                }
            }

            if (retStr.StartsWith("&iad;"))
                retStr = retStr.Remove(0, 5);


            return retStr;
        }

        /// <summary>
        /// Writes each date as ";label;" followed by the value in month-day-year form. A missing
        /// value leaves just ";label;", so the label is kept without a date.
        /// </summary>
        private string GetContactDateViewModelStr(List<ContactDateViewModel> ValueList)
        {
            string retStr = "";
            if (ValueList == null || ValueList.Count <= 0)
                return "";

            if (ValueList != null && ValueList.Count() > 0)
            {
                foreach (ContactDateViewModel lst in ValueList)
                {
                    retStr += ";";
                    if (!string.IsNullOrEmpty(lst.Label))
                        retStr += lst.Label;
                    else
                        retStr += lst.Type;
                    retStr += ";";
                    if (lst.Value != null && lst.Value.HasValue)
                        retStr += lst.Value.Value.ToString("MM-dd-yyyy");
                }
            }

            if (retStr.StartsWith("&iad;"))
                retStr = retStr.Remove(0, 5);

            return retStr;
        }

        /// <summary>
        /// Builds one vCard 3.0 text block. N is filled as first, middle and last name separated by
        /// semicolons, FN holds ContactName, and each phone, email, URL, address and IM entry
        /// becomes its own line. A null contact yields an empty builder.
        /// </summary>
        private StringBuilder GetSingelContactInfo(AndroidContactDataModel contactModel)
        {
            var contactContentInfoList = new List<string>();
            var contactInfo = new StringBuilder();
            if (contactModel != null)
            {
                contactInfo.AppendLine("BEGIN:VCARD");
                contactInfo.AppendLine("VERSION:3.0");
                contactInfo.AppendLine("N;CHARSET=utf-8:" + contactModel.FirstName + ";" + contactModel.MiddleName + ";" + contactModel.LastName);
                contactInfo.AppendLine("FN;CHARSET=utf-8:" + contactModel.ContactName);


                if (!string.IsNullOrEmpty(contactModel.Note))
                {
                    // Only the note is passed through VcfFilterContent; the other values are
                    // written exactly as stored.
                    contactInfo.AppendLine("NOTE;CHARSET=utf-8:" + VcfFilterContent(contactModel.Note));
                }
                if (contactModel.PhoneData != null && contactModel.PhoneData.Count>0)
                {
                    foreach (var phoneData in contactModel.PhoneData)
                    {
                        var lablel = phoneData.Lable;
                        // Known phone labels are mapped to vCard type words, matched without
                        // regard to case: mobile becomes cell, home fax becomes "home;fax", work
                        // fax becomes "work;fax", and main becomes pref. Any other label is
                        // written in lower case.
                        if (!string.IsNullOrEmpty(phoneData.Lable))
                        {
                            if (phoneData.Lable.ToLower() == "mobile")
                            {
                                lablel = "cell";
                            }
                            else if (phoneData.Lable.ToLower() == "home fax")
                            {
                                lablel = "home;fax";
                            }
                            else if (phoneData.Lable.ToLower() == "work fax")
                            {
                                lablel = "work;fax";
                            }
                            else if (phoneData.Lable.ToLower() == "main")
                            {
                                lablel = "pref";
                            }
                            else if (phoneData.Lable.ToLower() == "iPhone")
                            {
                                lablel = "iphone";
                            }
                            else
                            {
                                lablel = phoneData.Lable.ToLower();
                            }
                        }
                        else
                        {
                            // An empty or null label yields "TEL;TYPE=:" followed by the number.
                            lablel = (phoneData.Lable ?? "").ToLower();
                        }
                        contactInfo.AppendLine("TEL;TYPE=" + lablel + ":" + phoneData.Value);
                    }
                }
                if (contactModel.EmailData != null && contactModel.EmailData.Count > 0)
                {
                    foreach (var emailData in contactModel.EmailData)
                    {
                        // Email, address and IM labels are written as stored, without the
                        // lower-case mapping applied to phones.
                        contactInfo.AppendLine("EMAIL;TYPE=" + emailData.Lable + ":" + emailData.Value);
                    }
                }

                if (contactModel.WebsiteData != null && contactModel.WebsiteData.Count > 0)
                {
                    foreach (var webSiteData in contactModel.WebsiteData)
                    {
                        contactInfo.AppendLine("URL:" + webSiteData.Value);
                    }
                }

                if (contactModel.AddressData != null && contactModel.AddressData.Count > 0)
                {
                    foreach (var addressData in contactModel.AddressData)
                    {
                        contactInfo.AppendLine("ADR;TYPE=" + addressData.Lable + ":" + addressData.Value);
                    }
                }

                if (contactModel.ImData != null && contactModel.ImData.Count > 0)
                {
                    foreach (var imData in contactModel.ImData)
                    {
                        contactInfo.AppendLine("X-IM;TYPE=" + imData.Lable + ":" + imData.Value);
                    }
                }
                contactInfo.AppendLine("END:VCARD");
            }
            contactContentInfoList.Add(contactInfo.ToString());
            return contactInfo;
        }    
        /// <summary>
        /// Replaces carriage returns, line feeds, colons and semicolons with spaces, so the note
        /// stays on one vCard line and adds no separators. For example "a;b:c\nd" becomes "a b c
        /// d". Null or empty gives an empty string.
        /// </summary>
        private string VcfFilterContent(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                return content.Replace("\r", " ").Replace("\n", " ").Replace(":", " ").Replace(";", " ");
            }
            return "";
        }
        #endregion

        #region exporttoout look
        //export to  outlook soft
        public override void ExportToOutLook()
        {
            // Every step, including starting Outlook, is inside this try, so any exception ends
            // the export and is only logged. In that case the list is not cleared, and contacts
            // already added stay in Outlook.
            try
            {
                Application outlookApp = new Application();  
                // The target is the default contacts folder of the MAPI namespace of the Outlook
                // instance created above.
                MAPIFolder myContacts =
                    outlookApp.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                if (androidContactList != null)
                {
                    SuccessCount = 0;
                    ContactItem myContactItem = null;
                    // This loop never checks IsSkip, so a skip request does not stop an Outlook
                    // export once it has started.
                    foreach (var item in androidContactList)
                    {
                      
                        CheckSuspendThread();
                        OnTransferFileInfoEvent(item.DisplayName);
                        // A new contact item is added to the folder before it is filled, and
                        // SaveAsOutLookContact then fills it. SuccessCount and the result event
                        // change only when that call returns true.
                        myContactItem = (ContactItem)myContacts.Items.Add(OlItemType.olContactItem);
                        if (item.SaveAsOutLookContact(myContactItem))
                        {
                            SuccessCount++;
                            OnTransferResultEvent(SuccessCount);
                        }
                    }
                    // After a full pass the list is released as in the CSV path, so it must be
                    // assigned again before another export.
                    androidContactList.Clear();
                    androidContactList = null;
                }
            }
            catch (System.Exception ex)
            {
                LogMessager.WriteInfo("Export contact to outlook error:mesage "+ex.Message);
            }
            
        }
        #endregion
    }
}
