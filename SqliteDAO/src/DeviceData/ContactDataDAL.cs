/*
 * Reads, rebuilds and writes the contacts of an address book database. QueryDataBaseData works in
 * three passes. ABPerson rows become ContactDALModel objects keyed by ROWID, ABMultiValue rows
 * attach to their person as ContactDetailModel objects, and ABMultiValueEntry parts fill fields of
 * the detail whose UID matches. After that, addresses with no value get one built from their
 * parts, search strings are joined, and each contact is added and reported. QueryDataBaseDelData
 * groups ABMultiValue rows that have no person into contacts marked deleted.
 * InsertRecovertDeletedData writes people, values, labels and address parts in one transaction,
 * using ValueRowId to find or add rows in the shared label and key tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Contacts of a backup (HomeDomain Library/AddressBook/AddressBook.sqlitedb): ABPerson rows
    /// with their ABMultiValue details (phones, emails, addresses, dates, IM, URLs, related names).
    /// </summary>
    public class ContactDataDAL : BackupDataDAL
    {
        public delegate void AnalysisProgressHanlder(ContactDALModel contactItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public List<ContactDALModel> ContactItemList { get; set; }

        public List<ContactDALModel> ContactDelItemList { get; set; }

        public List<ContactDALModel> AddContactItemList { get; set; }

        public ContactDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public ContactDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.Contact; } }

        protected override string GetDBKeyName(Version version, string backupPath)
        {
            // Returns one fixed key name, whatever the version or backup path.
            return "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        }

        protected override Dictionary<string, string> TransferTables
        {
            // ABPerson, ABMultiValueLabel and ABMultiValueEntryKey are paired with a column, while
            // ABMultiValue and ABMultiValueEntry are paired with an empty string.
            get { return new Dictionary<string, string>() { { "ABPerson", "guid" }, { "ABMultiValueLabel", "value" }, { "ABMultiValue", "" }, { "ABMultiValueEntryKey", "value" }, { "ABMultiValueEntry", "" } }; }
        }

        protected override Dictionary<string, string> TransferLinks
        {
            // Each key names a "table.column" and each value names the table that column refers
            // to, matching the joins and row ids used below.
            get { return new Dictionary<string, string>() { { "ABMultiValue.record_id", "ABPerson" }, { "ABMultiValue.label", "ABMultiValueLabel" },
                { "ABMultiValueEntry.parent_id", "ABMultiValue" }, { "ABMultiValueEntry.key", "ABMultiValueEntryKey" } }; }
        }

        /// <summary>
        /// 查询联系人
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Contact Datas----------");
            if (ContactItemList == null)
            {
                ContactItemList = new List<ContactDALModel>();
            }
            // Keyed by ROWID so that later passes can find a person from a record_id; ROWID is
            // unique, so each person appears once.
            Dictionary<long, ContactDALModel> contacts = new Dictionary<long, ContactDALModel>();
            bool result = QueryRows("ABPerson", "SELECT ROWID,First,Last,Middle,Nickname,Organization,Department,JobTitle,Note,Birthday,ModificationDate,guid FROM ABPerson", reader =>
            {
                ContactDALModel contact = new ContactDALModel();
                contact.RowID = (int)GetLong(reader, "ROWID");
                contact.FirstName = GetString(reader, "First");
                contact.LastName = GetString(reader, "Last");
                contact.MiddleName = GetString(reader, "Middle");
                contact.NickName = GetString(reader, "Nickname");
                contact.Company = GetString(reader, "Organization");
                contact.Department = GetString(reader, "Department");
                contact.JobTitle = GetString(reader, "JobTitle");
                // Organization takes the JobTitle column, while the Organization column goes to
                // Company. On insert, Company goes back to Organization and Organization to
                // JobTitle, so both round-trip.
                contact.Organization = contact.JobTitle;
                contact.Note = GetString(reader, "Note");
                double birthday;
                // Birthday is read as text; when it is null or not a number, TryParse leaves 0.
                double.TryParse(GetString(reader, "Birthday"), out birthday);
                contact.BirthDay = birthday;
                // ModificationDate is truncated to an int.
                contact.ModificationDate = (int)GetDouble(reader, "ModificationDate");
                contact.DataGuid = GetString(reader, "guid");
                // Empty name parts are skipped. For example, First "Ann", no Middle and Last "Lee"
                // gives "Ann Lee"; when all three are empty, the company name is used instead.
                contact.ContactName = string.Join(" ", new[] { contact.FirstName, contact.MiddleName, contact.LastName }.Where(n => !string.IsNullOrEmpty(n)));
                if (string.IsNullOrEmpty(contact.ContactName))
                {
                    contact.ContactName = contact.Company;
                }
                contact.DisplayName = contact.ContactName;
                contact.ContactDetailList = new List<ContactDetailModel>();
                contacts[contact.RowID] = contact;
            });
            // When the person query fails, nothing is added; the results of the two detail queries
            // are ignored.
            if (!result)
            {
                return false;
            }
            // The LEFT JOIN keeps values that have no label, and their label comes back null.
            QueryRows("ABMultiValue", "SELECT v.UID,v.record_id,v.property,v.identifier,v.value,l.value AS label FROM ABMultiValue v LEFT JOIN ABMultiValueLabel l ON l.ROWID=v.label", reader =>
            {
                ContactDALModel contact;
                // Values whose record_id matches no person are skipped here; those are the rows
                // QueryDataBaseDelData reads.
                if (!contacts.TryGetValue(GetLong(reader, "record_id"), out contact))
                {
                    return;
                }
                ContactDetailModel detail = new ContactDetailModel();
                detail.UID = GetString(reader, "UID");
                detail.RecordId = contact.RowID;
                detail.Property = (int)GetLong(reader, "property");
                // Property is cast straight to ContactContentType, so the enum's numbers must
                // match the stored property numbers.
                detail.ContentType = (ContactContentType)detail.Property;
                detail.Identifier = (int)GetLong(reader, "identifier");
                // Removes the built-in label markers, so "_$!<Mobile>!$_" becomes "Mobile"; labels
                // without the markers are left as they are.
                detail.Label = GetString(reader, "label").Replace("_$!<", "").Replace(">!$_", "");
                detail.Value = GetString(reader, "value");
                contact.ContactDetailList.Add(detail);
            });
            // Addresses and IM accounts keep their parts in ABMultiValueEntry.
            QueryRows("ABMultiValueEntry", "SELECT e.parent_id,k.value AS key,e.value FROM ABMultiValueEntry e JOIN ABMultiValueEntryKey k ON k.ROWID=e.key", reader =>
            {
                string uid = GetString(reader, "parent_id");
                // Each entry row searches every detail of every contact, and the first detail with
                // that UID receives the part.
                ContactDetailModel detail = contacts.Values.SelectMany(c => c.ContactDetailList).FirstOrDefault(d => d.UID == uid);
                if (detail == null)
                {
                    return;
                }
                string value = GetString(reader, "value");
                // Keys are matched exactly and any other key is ignored. A username replaces the
                // detail's Value.
                switch (GetString(reader, "key"))
                {
                    case "Street": detail.Street = value; break;
                    case "City": detail.City = value; break;
                    case "State": detail.State = value; break;
                    case "ZIP": detail.PotalCode = value; break;
                    case "Country": detail.Country = value; break;
                    case "CountryCode": detail.CountryCode = value; break;
                    case "service": detail.Service = value; break;
                    case "username": detail.Value = value; break;
                }
            });
            foreach (ContactDALModel contact in contacts.Values)
            {
                // Only addresses with an empty Value are filled, from their non-empty parts joined
                // by spaces; for example Street "Main St", City "Oslo" and ZIP "0150" give "Main
                // St Oslo 0150".
                foreach (ContactDetailModel address in contact.ContactDetailList.Where(d => d.ContentType == ContactContentType.Address && string.IsNullOrEmpty(d.Value)))
                {
                    address.Value = string.Join(" ", new[] { address.Street, address.City, address.State, address.PotalCode, address.Country }.Where(p => !string.IsNullOrEmpty(p)));
                }
                // All phone numbers, and separately all emails, are joined with commas into a
                // single string for searching.
                contact.SearchPhone = string.Join(",", contact.ContactDetailList.Where(d => d.ContentType == ContactContentType.PhoneNumber).Select(d => d.Value));
                contact.SearchEmail = string.Join(",", contact.ContactDetailList.Where(d => d.ContentType == ContactContentType.Email).Select(d => d.Value));
                // Contacts are added in the dictionary's enumeration order; no sort is applied.
                ContactItemList.Add(contact);
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(contact);
                }
            }
            // Returns true once the person pass has succeeded, whatever the detail passes
            // returned.
            LogMessager.WriteInfo("Get contact count:" + ContactItemList.Count);
            return true;
        }

        /// <summary>
        /// 查询已删除联系人: details whose person row is gone.
        /// </summary>
        public bool QueryDataBaseDelData()
        {
            // An existing list is reused and not cleared.
            if (ContactDelItemList == null)
            {
                ContactDelItemList = new List<ContactDALModel>();
            }
            Dictionary<long, ContactDALModel> contacts = new Dictionary<long, ContactDALModel>();
            // Only record_id, property and value are read for deleted values; no labels,
            // identifiers or address parts.
            return QueryRows("ABMultiValue", "SELECT record_id,property,value FROM ABMultiValue WHERE record_id NOT IN (SELECT ROWID FROM ABPerson)", reader =>
            {
                long recordId = GetLong(reader, "record_id");
                ContactDALModel contact;
                // The first row seen for a record_id creates the contact and adds it to the list;
                // later rows with the same id only add details to it.
                if (!contacts.TryGetValue(recordId, out contact))
                {
                    contact = new ContactDALModel();
                    contact.IsDeleteData = true;
                    contact.RowID = (int)recordId;
                    contact.ContactDetailList = new List<ContactDetailModel>();
                    contacts[recordId] = contact;
                    ContactDelItemList.Add(contact);
                }
                ContactDetailModel detail = new ContactDetailModel();
                detail.Property = (int)GetLong(reader, "property");
                detail.ContentType = (ContactContentType)detail.Property;
                detail.Value = GetString(reader, "value");
                contact.ContactDetailList.Add(detail);
                // The contact is named after its first non-empty value, such as a phone number,
                // because its person row and real name are gone.
                if (string.IsNullOrEmpty(contact.ContactName))
                {
                    contact.ContactName = detail.Value;
                }
            });
        }

        /// <summary>
        /// 插入联系人: each contact becomes an ABPerson row, its values ABMultiValue rows with
        /// their labels, and an address's parts ABMultiValueEntry rows under their keys.
        /// </summary>
        public void InsertRecovertDeletedData(List<ContactDALModel> dataList)
        {
            // For a null or empty list, or when the connection does not open, nothing is written
            // and SuccessCount is unchanged.
            if (dataList == null || dataList.Count == 0 || !OpenDBCon(dbPath, true))
            {
                return;
            }
            try
            {
                using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    // ClearTrigger runs before all inserts and CreateTrigger after them, inside
                    // the one transaction, so a failure rolls back every contact.
                    this.ClearTrigger(targetCmd);
                    foreach (ContactDALModel item in dataList)
                    {
                        targetCmd.Parameters.Clear();
                        // ROWID and ModificationDate are not copied; the new person gets a fresh
                        // row id.
                        targetCmd.CommandText = "INSERT INTO ABPerson(First,Last,Middle,Nickname,Organization,Department,JobTitle,Note,Birthday,guid) " +
                            "VALUES(@First,@Last,@Middle,@Nickname,@Organization,@Department,@JobTitle,@Note,@Birthday,@guid)";
                        targetCmd.Parameters.AddWithValue("@First", item.FirstName);
                        targetCmd.Parameters.AddWithValue("@Last", item.LastName);
                        targetCmd.Parameters.AddWithValue("@Middle", item.MiddleName);
                        targetCmd.Parameters.AddWithValue("@Nickname", item.NickName);
                        targetCmd.Parameters.AddWithValue("@Organization", item.Company);
                        targetCmd.Parameters.AddWithValue("@Department", item.Department);
                        targetCmd.Parameters.AddWithValue("@JobTitle", item.Organization);
                        targetCmd.Parameters.AddWithValue("@Note", item.Note);
                        // A birthday of 0 is written as NULL; any other value is written as
                        // invariant-culture text, the text form the query reads back.
                        targetCmd.Parameters.AddWithValue("@Birthday", item.BirthDay == 0 ? (object)DBNull.Value : item.BirthDay.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        // A contact with no DataGuid gets a new upper-case GUID.
                        targetCmd.Parameters.AddWithValue("@guid", string.IsNullOrEmpty(item.DataGuid) ? Guid.NewGuid().ToString().ToUpper() : item.DataGuid);
                        targetCmd.ExecuteNonQuery();
                        // Read right after the ABPerson insert, before ValueRowId can insert a
                        // label row that would change LastInsertRowId.
                        long recordId = dbConnection.LastInsertRowId;
                        foreach (ContactDetailModel detail in item.ContactDetailList ?? new List<ContactDetailModel>())
                        {
                            object labelId = DBNull.Value;
                            if (!string.IsNullOrEmpty(detail.Label))
                            {
                                // Labels are wrapped in the markers unless they already start with
                                // "_$!<", so "Mobile" becomes "_$!<Mobile>!$_", and a custom label
                                // read back without markers is wrapped too. The lookup runs before
                                // the INSERT's parameters are added, because ValueRowId clears
                                // them.
                                labelId = ValueRowId(targetCmd, "ABMultiValueLabel", detail.Label.StartsWith("_$!<") ? detail.Label : "_$!<" + detail.Label + ">!$_");
                            }
                            targetCmd.Parameters.Clear();
                            targetCmd.CommandText = "INSERT INTO ABMultiValue(record_id,property,identifier,label,value) VALUES(@record_id,@property,@identifier,@label,@value)";
                            targetCmd.Parameters.AddWithValue("@record_id", recordId);
                            targetCmd.Parameters.AddWithValue("@property", (int)detail.ContentType);
                            targetCmd.Parameters.AddWithValue("@identifier", detail.Identifier);
                            targetCmd.Parameters.AddWithValue("@label", labelId);
                            targetCmd.Parameters.AddWithValue("@value", detail.Value);
                            targetCmd.ExecuteNonQuery();
                            // Captured right after the value insert, before ValueRowId can insert
                            // a key row.
                            long parentId = dbConnection.LastInsertRowId;
                            Dictionary<string, string> parts = new Dictionary<string, string>() { { "Street", detail.Street }, { "City", detail.City }, { "State", detail.State },
                                { "ZIP", detail.PotalCode }, { "Country", detail.Country }, { "CountryCode", detail.CountryCode } };
                            // An address given only as text (as an Android phone gives it) is written as its Street, the part a phone and the exports read.
                            if (parts.Values.All(string.IsNullOrEmpty)) parts["Street"] = detail.Value;
                            // Only addresses get entry rows, so the Street fallback above matters
                            // only for addresses; empty parts are skipped.
                            foreach (KeyValuePair<string, string> part in parts.Where(p => detail.ContentType == ContactContentType.Address && !string.IsNullOrEmpty(p.Value)))
                            {
                                // A key row is reused when it exists and added otherwise, one
                                // lookup per part.
                                object keyId = ValueRowId(targetCmd, "ABMultiValueEntryKey", part.Key);
                                targetCmd.Parameters.Clear();
                                targetCmd.CommandText = "INSERT INTO ABMultiValueEntry(parent_id,key,value) VALUES(@parent_id,@key,@value)";
                                targetCmd.Parameters.AddWithValue("@parent_id", parentId);
                                targetCmd.Parameters.AddWithValue("@key", keyId);
                                targetCmd.Parameters.AddWithValue("@value", part.Value);
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                        // Counts contacts, not the rows written for them.
                        SuccessCount++;
                    }
                    this.CreateTrigger(targetCmd);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert contacts failed.Message:" + ex.ToString());
            }
            finally
            {
                CloseDBCon(true);
            }
        }

        /// <summary>
        /// Row id of the row of a value table (ABMultiValueLabel, ABMultiValueEntryKey) that holds
        /// value; the row is added when there is none.
        /// </summary>
        private object ValueRowId(SQLiteCommand targetCmd, string table, string value)
        {
            // Clears the command's parameters, so a caller must add its own parameters only after
            // this returns.
            targetCmd.Parameters.Clear();
            // The table name is built into the SQL text; the callers here pass only
            // ABMultiValueLabel and ABMultiValueEntryKey.
            targetCmd.CommandText = "SELECT ROWID FROM " + table + " WHERE value=@value";
            targetCmd.Parameters.AddWithValue("@value", value);
            object id = targetCmd.ExecuteScalar();
            if (id == null)
            {
                // The @value parameter set for the SELECT is reused by this INSERT.
                targetCmd.CommandText = "INSERT INTO " + table + "(value) VALUES(@value)";
                targetCmd.ExecuteNonQuery();
                // A new row returns a long from LastInsertRowId, and a found row returns whatever
                // object ExecuteScalar gave; both are passed on unchanged as a parameter value.
                id = dbConnection.LastInsertRowId;
            }
            return id;
        }
    }
}
