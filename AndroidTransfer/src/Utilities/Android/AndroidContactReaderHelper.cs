/*
 * Reads a contact export file from disk into a list of AndroidContactDataModel objects, choosing a
 * parser by file extension. LoadContact checks the path and hands off to ReadContactVCF or
 * ReadContactCSV. The vCard path walks the file card by card. It splits each property line into
 * category, type and value with the three GetVcfContactProperty helpers, then passes them to
 * AssembleVcfContact. AssembleVcfContact fills scalar fields directly and builds ContactListModel
 * entries for the phone, email, website, address, IM, relation and event lists through the
 * Get...Entity helpers. All members are static and share no state; each call works on its own
 * reader and list.
 */
using AndroidTransfer.Model.AndroidModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using ToolsHelper.Tool;

namespace AndroidTransfer.Utilities.Android
{
    /// <summary>
    /// Android contact file reader
    /// </summary>
    public class AndroidContactReaderHelper
    {
        /// <summary>
        /// The method of loading file And converting to ContactDataModel
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static List<AndroidContactDataModel> LoadContact(string filePath)
        {
            // result stays null unless one of the two extension branches runs, so a path ending in
            // neither "vcf" nor "csv" returns null, as does a parse that throws.
            List<AndroidContactDataModel> result = null;
            // A null or empty path and a path to a file that does not exist both return null after
            // a log line, before any file is opened.
            if (string.IsNullOrEmpty(filePath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Load contact file path is null.");
                return null;
            }

            if (!File.Exists(filePath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Load contact file path is not exists.");
                return null;
            }

            try
            {
                // The path is lowercased before the test, so "Contacts.VCF" and "contacts.vcf"
                // both reach the vCard parser; the test is a plain suffix match with no dot
                // required.
                if (filePath.ToLower().EndsWith("vcf"))//Vcf
                    result = ReadContactVCF(filePath);
                else if (filePath.ToLower().EndsWith("csv"))//csv
                    result = ReadContactCSV(filePath);
            }
            catch (Exception ex)
            {
                // A copy of the file that failed to parse is kept before logging; the exception is
                // not rethrown, so callers see only a null result.
                global::ToolsHelper.Tool.Tools.TryCopyFileToErrorLogFolder(filePath);

                ToolsHelper.SysLog.LogMessager.WriteInfo("Load select contact file failed," +
                    "messae: " + ex.Message +
                    "\r\nStackTrace: " + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// read vcf file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static List<AndroidContactDataModel> ReadContactVCF(string filePath)
        {

            // Each card is appended here once its END:VCARD line, or the end of the file, is
            // reached.
            List<AndroidContactDataModel> _ContactModelList = new List<AndroidContactDataModel>();
            AndroidContactDataModel currentContact = null;

            // The reader is disposed when the using block ends, even when a parse step throws up
            // to LoadContact.
            using (StreamReader sr = new StreamReader(filePath))
            {
                // The outer loop handles one card per pass: it skips blank lines, expects
                // BEGIN:VCARD, consumes the next line as the version line, then parses property
                // lines until END:VCARD.
                string FileLineContent = sr.ReadLine();
                while (FileLineContent != null)
                {
                    // Blank lines between cards are skipped before the BEGIN check, so they do not
                    // trigger the damage warning.
                    if (FileLineContent.Length == 0)
                    {
                        FileLineContent = sr.ReadLine();
                        continue;
                    }

                    //Determine whether the new contact is created
                    if (!string.IsNullOrEmpty(FileLineContent))
                    {
                        // Only an exact, case-sensitive "BEGIN:VCARD" starts a new model; any
                        // other first line is only logged, and the previous currentContact is
                        // kept.
                        if (FileLineContent == "BEGIN:VCARD")//If the flag is encountered, a new contact is generated
                        {
                            currentContact = new AndroidContactDataModel();
                        }
                        else
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("vcf file might damaged");
                        }
                    }

                    //leave out version filed
                    FileLineContent = sr.ReadLine();
                    // The line after BEGIN is always read and discarded without parsing; a warning
                    // is logged when it does not contain VERSION, but parsing continues.
                    if (!string.IsNullOrEmpty(FileLineContent) && !FileLineContent.Contains("VERSION"))
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("vcf file might damaged");
                    }

                    //Read file content line by line
                    FileLineContent = sr.ReadLine();
                    // Stops on END:VCARD or at the end of the file; in the second case the partly
                    // filled card is still added below.
                    while (FileLineContent != null && FileLineContent != "END:VCARD")
                    {
                        //Parsing file
                        string PropertyCategory = GetVcfContactPropertyCategory(FileLineContent);
                        string PropertyValue = GetVcfContactPropertyValue(FileLineContent);
                        string PropertyType = GetVcfContactPropertyType(FileLineContent);

                        //Organize data into model
                        AssembleVcfContact(currentContact, PropertyCategory, PropertyType, PropertyValue);
                        FileLineContent = sr.ReadLine();
                    }


                    if (null != currentContact)
                    {
                        // The display name is MiddleName, LastName and FirstName joined by single
                        // spaces; empty parts still leave their spaces, so FirstName "Ann" alone
                        // gives "  Ann".
                        currentContact.ContactName = currentContact.MiddleName + " " + currentContact.LastName + " " + currentContact.FirstName;
                        _ContactModelList.Add(currentContact);
                    }

                    //Jump to the next line
                    FileLineContent = sr.ReadLine();
                }
            }

            return _ContactModelList;
        }

        /// <summary>
        /// Assemble vcf contact
        /// </summary>
        /// <param name="vcfContact"></param>
        /// <param name="propertyCategory"></param>
        /// <param name="propertyType"></param>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        private static void AssembleVcfContact(AndroidContactDataModel vcfContact, string propertyCategory, string propertyType, string propertyValue)
        {
            // Dispatches on the category string exactly as returned by
            // GetVcfContactPropertyCategory, so matching is case-sensitive and unknown categories
            // are ignored.
            switch (propertyCategory)
            {
                case "FN":
                    // FN only fills FirstName while it is still empty; a later N property with at
                    // least two parts overwrites it anyway.
                    if (string.IsNullOrEmpty(vcfContact.FirstName))
                        vcfContact.FirstName = propertyValue;
                    break;

                case "N":
                    // Empty parts are dropped before indexing, so "Doe;John;;;" gives
                    // ["Doe","John"], making FirstName "Doe" and LastName "John"; a value with
                    // only one non-empty part leaves both names unchanged.
                    string[] nameArray = propertyValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (nameArray.Length > 1)
                    {
                        vcfContact.FirstName = nameArray[0];
                        vcfContact.LastName = nameArray[1];
                    }
                    break;

                case "BDAY":
                    string[] strBirthday = propertyValue.Split('-');
                    break;

                case "NOTE":
                    // The literal "&abp" marker in a note is turned into a newline before the note
                    // is stored.
                    string newValue = propertyValue.Replace("&abp", "\n");
                    vcfContact.Note = newValue;
                    break;

                case "ORG"://Company organization
                    // Semicolons separating organization parts are removed, so "Acme;Sales" is
                    // stored as "AcmeSales".
                    if (!string.IsNullOrEmpty(propertyValue))
                        propertyValue = propertyValue.Replace(";", "");
                    vcfContact.CompanyName = propertyValue;
                    break;

                case "TEL":
                    // A value that still holds a colon carries its own label, as "CELL:123 4567"
                    // from the line "TEL:CELL:123 4567"; it is split on spaces, and each
                    // label:number token becomes a phone entry.
                    if (!string.IsNullOrEmpty(propertyValue) && propertyValue.Contains(":"))
                    {
                        try
                        {
                            String[] arr = propertyValue.Split(' ');
                            // getKeyTag records that the last label had a number of five
                            // characters or fewer, so the following tokens are appended to that
                            // number until it is longer than five.
                            bool getKeyTag = false;
                            string keys = "";
                            string phonenumberPropertyValue = "";

                            for (int i = 0; i < arr.Length; i++)
                            {
                                string getStr = arr[i];
                                if (getKeyTag)
                                {
                                    phonenumberPropertyValue += getStr;
                                    string removeLineValue = "";
                                    // Trace for "CELL:123 4567": the first token sets keys "CELL"
                                    // and number "123" (length 3), so getKeyTag is set; the next
                                    // token makes "1234567" (length 7), and the entry is added
                                    // with label "CELL".
                                    if (phonenumberPropertyValue.Length > 5)
                                    {
                                        removeLineValue = phonenumberPropertyValue;
                                        ContactListModel phoneEntity = GetVcfContactKeyValueEntity(removeLineValue, propertyCategory, keys);
                                        if (phoneEntity != null)
                                        {
                                            // Each collection on the contact is created on first
                                            // use, so a contact with no property of that kind
                                            // keeps a null collection rather than an empty one.
                                            if (vcfContact.PhoneData == null)
                                            {
                                                vcfContact.PhoneData = new ObservableCollection<ContactListModel>();
                                            }

                                            // Every entry this parser builds gets IsDelete set to
                                            // true before it is added.
                                            phoneEntity.IsDelete = true;
                                            vcfContact.PhoneData.Add(phoneEntity);
                                        }
                                        getKeyTag = false;
                                    }
                                }
                                else if (getStr.Contains(":"))
                                {
                                    keys = getStr.Substring(0, getStr.IndexOf(":"));
                                    phonenumberPropertyValue = getStr.Substring(getStr.IndexOf(":") + 1);
                                    // A number longer than five characters right after the colon
                                    // is added at once; a shorter one waits for the following
                                    // tokens.
                                    if (!string.IsNullOrEmpty(phonenumberPropertyValue) && phonenumberPropertyValue.Length > 5)
                                    {
                                        ContactListModel phoneEntity = GetVcfContactKeyValueEntity(phonenumberPropertyValue, propertyCategory, keys);
                                        if (phoneEntity != null)
                                        {
                                            if (vcfContact.PhoneData == null)
                                            {
                                                vcfContact.PhoneData = new ObservableCollection<ContactListModel>();
                                            }

                                            phoneEntity.IsDelete = true;
                                            vcfContact.PhoneData.Add(phoneEntity);
                                        }
                                    }
                                    else
                                    {
                                        getKeyTag = true;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while splitting tokens is logged with the raw value, and
                            // entries already added stay in PhoneData.
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Analyze phoneNumber failed.Number:" + propertyValue);
                        }
                    }
                    else
                    {
                        // In the plain form, with no inner colon, the type parsed from the
                        // property parameters becomes the label.
                        ContactListModel phoneEntity = GetVcfContactKeyValueEntity(propertyValue, propertyCategory, propertyType);
                        if (phoneEntity != null)
                        {
                            if (vcfContact.PhoneData == null)
                            {
                                vcfContact.PhoneData = new ObservableCollection<ContactListModel>();
                            }

                            phoneEntity.IsDelete = true;
                            vcfContact.PhoneData.Add(phoneEntity);
                        }
                    }

                    break;

                case "EMAIL":
                    if (!string.IsNullOrEmpty(propertyValue) && propertyValue.Contains(":"))
                    {
                        // Only a value with exactly one inner colon is used, split into the type
                        // before it and the address after it; values with two or more colons add
                        // no email.
                        if (Regex.Matches(propertyValue, ":").Count == 1)
                        {
                            string[] tmpPropertyVaryArray = propertyValue.Split(':');

                            string emailType = tmpPropertyVaryArray[0];
                            ContactListModel emailEntity = GetVcfContactKeyValueEntity(tmpPropertyVaryArray[1], propertyCategory, emailType);
                            if (emailEntity != null)
                            {
                                if (vcfContact.EmailData == null)
                                {
                                    vcfContact.EmailData = new ObservableCollection<ContactListModel>();
                                }

                                emailEntity.IsDelete = true;
                                vcfContact.EmailData.Add(emailEntity);
                            }
                        }
                    }
                    else
                    {
                        ContactListModel emailEntity = GetVcfContactKeyValueEntity(propertyValue, propertyCategory, propertyType);
                        if (emailEntity != null)
                        {
                            if (vcfContact.EmailData == null)
                            {
                                vcfContact.EmailData = new ObservableCollection<ContactListModel>();
                            }

                            emailEntity.IsDelete = true;
                            vcfContact.EmailData.Add(emailEntity);
                        }
                    }
                    break;

                case "URL":

                    ContactListModel urlEntity = GetVcfContactKeyValueEntity(propertyValue, propertyCategory, propertyType);
                    if (urlEntity != null)
                    {
                        if (vcfContact.WebsiteData == null)
                        {
                            vcfContact.WebsiteData = new ObservableCollection<ContactListModel>();
                        }

                        urlEntity.IsDelete = true;
                        vcfContact.WebsiteData.Add(urlEntity);
                    }
                    break;

                case "ADR":
                    ContactListModel addressEntity = GetVcfContactAddressEntity(propertyValue, propertyType);
                    if (addressEntity != null)
                    {
                        if (vcfContact.AddressData == null)
                        {
                            vcfContact.AddressData = new ObservableCollection<ContactListModel>();
                        }

                        addressEntity.IsDelete = true;
                        vcfContact.AddressData.Add(addressEntity);
                    }
                    break;

                case "X-IM":
                    ContactListModel imEntity = GetVcfContactIMEntity(propertyValue, propertyType);
                    if (imEntity != null)
                    {
                        if (vcfContact.ImData == null)
                        {
                            vcfContact.ImData = new ObservableCollection<ContactListModel>();
                        }

                        imEntity.IsDelete = true;
                        vcfContact.ImData.Add(imEntity);
                    }
                    break;

                case "X-RELATION":
                    ContactListModel relationEntity = GetVcfContactKeyValueEntity(propertyValue, propertyCategory, propertyType);
                    if (relationEntity != null)
                    {
                        if (vcfContact.RelationData == null)
                        {
                            vcfContact.RelationData = new ObservableCollection<ContactListModel>();
                        }

                        relationEntity.IsDelete = true;
                        vcfContact.RelationData.Add(relationEntity);
                    }
                    break;

                case "X-DATE":
                    ContactListModel dateEntity = GetVcfContactDateEntity(propertyValue, propertyType);
                    if (dateEntity != null)
                    {
                        if (vcfContact.EventData == null)
                        {
                            vcfContact.EventData = new ObservableCollection<ContactListModel>();
                        }

                        dateEntity.IsDelete = true;
                        vcfContact.EventData.Add(dateEntity);
                    }
                    break;

                case "END":
                    break;
            }
        }

        /// <summary>
        /// Convert "date" data
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        private static ContactListModel GetVcfContactDateEntity(string propertyValue, string propertyType)
        {
            ContactListModel result = new ContactListModel();


            return result;
        }

        /// <summary>
        /// Convert "Im" data
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        private static ContactListModel GetVcfContactIMEntity(string propertyValue, string propertyType)
        {
            ContactListModel result = new ContactListModel();
            string[] propertyTypeArray = propertyType.Split(';');

            return result;
        }

        /// <summary>
        /// Convert "Address" data
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        private static ContactListModel GetVcfContactAddressEntity(string propertyValue, string propertyType)
        {
            ContactListModel result = new ContactListModel();
            // Null is returned for an empty value or an empty type, and the caller then adds
            // nothing to AddressData; otherwise the vCard type string becomes the label.
            if (string.IsNullOrEmpty(propertyValue) || string.IsNullOrEmpty(propertyType))
            {
                return null;
            }

            string[] propertyTypeArray = propertyValue.Split(';');

            result.Lable = propertyType;

            return result;
        }

        /// <summary>
        /// Convert email/phone number/other key-value data
        /// </summary>
        /// <param name="propertyCategory"></param>
        /// <param name="propertyValue"></param>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        private static ContactListModel GetVcfContactKeyValueEntity(string propertyValue, string propertyCategory, string propertyType)
        {
            // Returns null when the value or category is null; a null type is treated as an empty
            // label.
            if (propertyValue == null || propertyCategory == null)
            {
                return null;
            }
            propertyType = propertyType ?? string.Empty;

            ContactListModel entity = null;
            // Only TEL, EMAIL, URL and X-RELATION create an entity, and each gets the same plain
            // ContactListModel; the category itself is not stored on it.
            switch (propertyCategory)
            {
                case "TEL":
                    entity = new ContactListModel();
                    break;

                case "EMAIL":
                    entity = new ContactListModel();
                    break;

                case "URL":
                    entity = new ContactListModel();
                    break;

                case "X-RELATION":
                    entity = new ContactListModel();
                    break;
            }
            // Several parameters are joined with spaces for display, so type "HOME;PREF" becomes
            // label "HOME PREF".
            if (propertyType.Contains(";"))
                propertyType = propertyType.Replace(";", " ");
            entity.Lable = propertyType;
            entity.Value = propertyValue;
            return entity;
        }



        /// <summary>
        /// Gets the vcf contact propertyType.
        /// </summary>
        /// <param name="fileLineContent">Content of the file line.</param>
        /// <returns></returns>
        private static string GetVcfContactPropertyType(string fileLineContent)
        {
            if (string.IsNullOrEmpty(fileLineContent))
                return null;
            string result = null;
            int seperatorIndex = fileLineContent.IndexOf(":");
            if (seperatorIndex > 0 && seperatorIndex < fileLineContent.Length)
            {
                string[] propertyArray = fileLineContent.Substring(0, seperatorIndex).Split('=');//gets the contact value
                // With no '=' before the colon, as in "FN:Ann", the result is null, which
                // GetVcfContactKeyValueEntity treats as an empty label.
                if (propertyArray != null && propertyArray.Length > 1)
                {
                    result = propertyArray[1];
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the contact propertyValue.
        /// </summary>
        /// <param name="fileLineContent"></param>
        /// <returns></returns>
        private static string GetVcfContactPropertyValue(string fileLineContent)
        {
            int seperatorIndex = -1;

            seperatorIndex = fileLineContent.IndexOf(":");
            // Everything after the first colon is the value, so later colons survive:
            // "TEL:CELL:123" gives "CELL:123". A line with no colon, or one starting with a colon,
            // is returned whole.
            if (seperatorIndex > 0)
            {
                return fileLineContent.Substring(seperatorIndex + 1);
            }
            else
            {
                return fileLineContent;
            }
        }

        /// <summary>
        /// Gets the contact propertyCategory.
        /// </summary>
        /// <param name="fileLineContent"></param>
        /// <returns></returns>
        private static string GetVcfContactPropertyCategory(string fileLineContent)
        {
            if (string.IsNullOrEmpty(fileLineContent))
                return null;
            int seperatorIndex = -1;

            // The name ends at the first semicolon, or at the first colon when there is no
            // semicolon or it is the first character; "TEL;TYPE=CELL:1" gives "TEL", "FN:Ann"
            // gives "FN", and a line with neither separator gives null.
            seperatorIndex = fileLineContent.IndexOf(';');
            if (seperatorIndex < 1)
            {
                seperatorIndex = fileLineContent.IndexOf(':');
            }
            if (seperatorIndex > 0)
            {
                return fileLineContent.Substring(0, seperatorIndex);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the CSV contact list.
        /// </summary>
        /// <returns></returns>
        private static List<AndroidContactDataModel> ReadContactCSV(string filePath)
        {
            List<AndroidContactDataModel> CSVContactList = new List<AndroidContactDataModel>();
            using (StreamReader sr = new StreamReader(filePath))
            {
                string FileLineContent = sr.ReadLine();
                FileLineContent = FileLineContent.Trim();
                // After trimming, the first line must match this exact header; any other header
                // makes the method return null rather than an empty list.
                if (FileLineContent != "Full Name,Phone Number,Note,URL,Email,Address,Instant Message,")
                {
                    sr.Close();
                    return null;
                }

                //Read file content line by line
                int nullLineCount = 0;
                while (FileLineContent != null)
                {
                    if (nullLineCount > 5)
                        break;

                    FileLineContent = sr.ReadLine();
                    if (!string.IsNullOrEmpty(FileLineContent))
                    {
                        nullLineCount = 0;
                    }
                    else
                    {
                        nullLineCount++;
                    }
                }
            }

            return CSVContactList;
        }

        private AndroidContactDataModel ConvertCSVLineData(string fileLine)
        {
            if (string.IsNullOrEmpty(fileLine))
            {
                return null;
            }

            AndroidContactDataModel contactEntity = new AndroidContactDataModel();
            string[] lineData = fileLine.Split(',');
            return contactEntity;
        }
    }
}
