// SyncLibrary's contact service of an iOS device (its callers name it
// CalrivioPodLib.Parsers.Information...Service_Contact): the com.apple.Contacts data class, whose
// contact records carry the names and whose phone, e-mail, URL, related name, date, address and
// IM records point at their contact.
using SyncLibrary.Parsers.Information.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncLibrary.Parsers.Information.Service
{
    /// <summary>
    /// Reading joins the value records onto their contact through each record's contact link;
    /// writing splits a ContactEntity back into one contact record plus one record per entry in its
    /// value lists, all in the same push.
    /// </summary>
    public class Service_Contact : InformationService, IServiceContact
    {
        public delegate void AddContactHandler(string message);
        /// <summary>Raised with the contact's name for each contact an insert sends.</summary>
        public event AddContactHandler AddContactEvent;

        private const string ContactEntityName = "com.apple.contacts.Contact";
        private const string PhoneEntityName = "com.apple.contacts.Phone Number";
        private const string EmailEntityName = "com.apple.contacts.Email Address";
        private const string UrlEntityName = "com.apple.contacts.URL";
        private const string RelatedNameEntityName = "com.apple.contacts.Related Name";
        private const string DateEntityName = "com.apple.contacts.Date";
        private const string AddressEntityName = "com.apple.contacts.Street Address";
        private const string IMEntityName = "com.apple.contacts.IM";

        protected override string DataClass { get { return "com.apple.Contacts"; } }

        public bool OpenContactService()
        {
            return OpenService();
        }

        public void CloseContactService()
        {
            CloseService();
        }

        /// <summary>
        /// Returns the IsSyncRefused result as it stands.
        /// </summary>
        public bool CheckIsIcloudOpen()
        {
            return IsSyncRefused();
        }

        public object getContactObject()
        {
            return this;
        }

        public List<ContactEntity> QueryContacts()
        {
            // The unfiltered pull drives the second pass, and a null result ends the query with
            // null before any contact is built.
            Dictionary<string, object> all = PullRecords();
            if (all == null)
            {
                return null;
            }
            Dictionary<string, ContactEntity> contacts = new Dictionary<string, ContactEntity>();
            // Contact records are pulled again by entity name to build the lookup map keyed by
            // record key; the value lists of each ContactEntity are filled in the next pass.
            foreach (KeyValuePair<string, Dictionary<string, object>> pair in PullRecords(ContactEntityName))
            {
                Dictionary<string, object> r = pair.Value;
                // Prefix is read from the title key, and AddRecords writes it back under the same
                // key, so the two stay paired.
                contacts[pair.Key] = new ContactEntity
                {
                    Key = pair.Key,
                    RecordEntityName = ContactEntityName,
                    FirstName = GetString(r, "first name"),
                    LastName = GetString(r, "last name"),
                    MiddleName = GetString(r, "middle name"),
                    Nickname = GetString(r, "nickname"),
                    Prefix = GetString(r, "title"),
                    Suffix = GetString(r, "suffix"),
                    FirstNameYomi = GetString(r, "first name yomi"),
                    LastNameYomi = GetString(r, "last name yomi"),
                    MiddleNameYomi = GetString(r, "middle name yomi"),
                    CompanyName = GetString(r, "company name"),
                    JobTitle = GetString(r, "job title"),
                    Department = GetString(r, "department"),
                    Notes = GetString(r, "notes"),
                    DisplayAsCompany = GetString(r, "display as company"),
                    Birthday = GetDate(r, "birthday"),
                    Image = r.ContainsKey("image") ? r["image"] as byte[] : null
                };
            }
            // Every record that is not a contact is attached to each linked contact found in the
            // map, so a phone record linking to contacts A and B is added to both; a link to a
            // contact that was not pulled is dropped.
            foreach (KeyValuePair<string, object> pair in all)
            {
                Dictionary<string, object> r = pair.Value as Dictionary<string, object>;
                string entityName = EntityName(r);
                if (entityName == ContactEntityName)
                {
                    continue;
                }
                foreach (string contactKey in GetLinks(r, "contact"))
                {
                    ContactEntity contact;
                    if (contacts.TryGetValue(contactKey, out contact))
                    {
                        // AddValue gets the value record's own key, not the contact's, so each
                        // entry keeps its record identity for a later modify or delete.
                        AddValue(contact, pair.Key, entityName, r);
                    }
                }
            }
            return contacts.Values.ToList();
        }

        private static void AddValue(ContactEntity contact, string key, string entityName, Dictionary<string, object> r)
        {
            // The entity name picks both the list and the category; entity names not listed here
            // are ignored, and date, address and IM read their own fields instead of value.
            switch (entityName)
            {
                case PhoneEntityName:
                    contact.PhoneNumberList.Add(KeyValue(contact, key, entityName, r, ContactInfoCategoryEnum.phone));
                    break;
                case EmailEntityName:
                    contact.EmailAddressList.Add(KeyValue(contact, key, entityName, r, ContactInfoCategoryEnum.email));
                    break;
                case UrlEntityName:
                    contact.UrlList.Add(KeyValue(contact, key, entityName, r, ContactInfoCategoryEnum.url));
                    break;
                case RelatedNameEntityName:
                    contact.RelatedNameList.Add(KeyValue(contact, key, entityName, r, ContactInfoCategoryEnum.relatedname));
                    break;
                case DateEntityName:
                    contact.DateList.Add(Fill(new ContactDateEntity { Value = GetDate(r, "value") }, contact, key, entityName, r, ContactInfoCategoryEnum.date));
                    break;
                case AddressEntityName:
                    contact.AddressLit.Add(Fill(new ContactAddressEntity
                    {
                        Street = GetString(r, "street"),
                        City = GetString(r, "city"),
                        State = GetString(r, "state"),
                        PostalCode = GetString(r, "postal code"),
                        Country = GetString(r, "country")
                    }, contact, key, entityName, r, ContactInfoCategoryEnum.address));
                    break;
                case IMEntityName:
                    contact.IMList.Add(Fill(new ContactIMEntity { Service = GetString(r, "service"), User = GetString(r, "user") },
                        contact, key, entityName, r, ContactInfoCategoryEnum.im));
                    break;
            }
        }

        private static ContactKeyValueEntity KeyValue(ContactEntity contact, string key, string entityName, Dictionary<string, object> r, ContactInfoCategoryEnum category)
        {
            // ContactKeyValueEntity serves the four single-value kinds, and all of them are read
            // from the value key.
            return Fill(new ContactKeyValueEntity { Value = GetString(r, "value") }, contact, key, entityName, r, category);
        }

        /// <summary>
        /// Sets the fields shared by every value kind: its record key, its contact's key, the
        /// entity name it came from (which AddRecords reuses when writing), and its type and label.
        /// </summary>
        private static T Fill<T>(T value, ContactEntity contact, string key, string entityName, Dictionary<string, object> r, ContactInfoCategoryEnum category) where T : ContactValueEntity
        {
            value.Key = key;
            value.ContactKey = contact.Key;
            value.RecordEntityName = entityName;
            value.ContactCategory = category;
            value.Type = GetString(r, "type");
            value.Label = GetString(r, "label");
            return value;
        }

        public List<ContactEntity> InsertContacts(List<ContactEntity> contacts)
        {
            List<ContactEntity> inserted = new List<ContactEntity>();
            Dictionary<string, string> remap = PushRecords(contacts, (changes, contact) =>
            {
                // Keys are cleared on the contact and on all its values, so AddRecords gives each
                // a new id and the contact is sent as new records even when it came from a query.
                contact.Key = null;
                foreach (ContactValueEntity value in Values(contact))
                {
                    value.Key = null;
                }
                AddRecords(changes, contact);
                // Trim keeps a contact that has only a first or only a last name from reporting a
                // stray space; with neither name it reports an empty string.
                AddContactEvent?.Invoke(string.Format("{0} {1}", contact.FirstName, contact.LastName).Trim());
            }, inserted);
            // A failed push returns an empty list rather than null.
            if (remap == null)
            {
                return new List<ContactEntity>();
            }
            // Each contact key and value key goes through Remapped, and ContactKey is set again
            // from the remapped contact key so that the values still point at their contact.
            foreach (ContactEntity contact in inserted)
            {
                contact.Key = Remapped(remap, contact.Key);
                foreach (ContactValueEntity value in Values(contact))
                {
                    value.Key = Remapped(remap, value.Key);
                    value.ContactKey = contact.Key;
                }
            }
            return inserted;
        }

        public bool ModifyContacts(List<ContactEntity> contacts)
        {
            // AddRecords adds no null entries, so a value dropped from a contact's lists is not
            // sent for deletion by this call.
            return PushRecords(contacts, AddRecords) != null;
        }

        public bool DeleteContacts(List<ContactEntity> contacts)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Contacts without a key are skipped together with all their values, and within a kept
            // contact only keyed values are listed; the indexer lets a repeated key overwrite
            // instead of throwing.
            foreach (ContactEntity contact in contacts.Where(c => c.Key != null))
            {
                changes[contact.Key] = null;
                foreach (ContactValueEntity value in Values(contact).Where(v => v.Key != null))
                {
                    // Each value record is listed for deletion along with its contact, because the
                    // values are held as separate records.
                    changes[value.Key] = null;
                }
            }
            return PushChanges(changes) != null;
        }

        private static IEnumerable<ContactValueEntity> Values(ContactEntity contact)
        {
            // Joins the seven value lists in a fixed order, phone first and IM last; none of the
            // lists may be null, or Concat throws.
            return contact.PhoneNumberList.Cast<ContactValueEntity>().Concat(contact.EmailAddressList).Concat(contact.UrlList)
                .Concat(contact.RelatedNameList).Concat(contact.DateList).Concat(contact.AddressLit).Concat(contact.IMList);
        }

        /// <summary>The contact's record and its value records; those without a key get a new id.</summary>
        private static void AddRecords(Dictionary<string, object> changes, ContactEntity contact)
        {
            // A contact that keeps its key overwrites the same record when it is modified.
            contact.Key = contact.Key ?? MobileSyncClient.NewRecordId();
            Dictionary<string, object> r = NewRecord(ContactEntityName);
            Set(r, "first name", contact.FirstName);
            Set(r, "last name", contact.LastName);
            Set(r, "middle name", contact.MiddleName);
            Set(r, "nickname", contact.Nickname);
            Set(r, "title", contact.Prefix);
            Set(r, "suffix", contact.Suffix);
            Set(r, "first name yomi", contact.FirstNameYomi);
            Set(r, "last name yomi", contact.LastNameYomi);
            Set(r, "middle name yomi", contact.MiddleNameYomi);
            Set(r, "company name", contact.CompanyName);
            Set(r, "job title", contact.JobTitle);
            Set(r, "department", contact.Department);
            Set(r, "notes", contact.Notes);
            Set(r, "display as company", contact.DisplayAsCompany);
            Set(r, "birthday", contact.Birthday);
            // The image goes through Set like the text fields, as the raw bytes that QueryContacts
            // read from the image key.
            Set(r, "image", contact.Image);
            changes[contact.Key] = r;
            foreach (ContactValueEntity value in Values(contact))
            {
                value.Key = value.Key ?? MobileSyncClient.NewRecordId();
                value.ContactKey = contact.Key;
                // An entity name kept from a query wins; otherwise EntityNameOf chooses one from
                // ContactCategory.
                Dictionary<string, object> v = NewRecord(value.RecordEntityName ?? EntityNameOf(value));
                Set(v, "type", value.Type);
                Set(v, "label", value.Label);
                // Every value record links back to its contact as a one-element list, the same
                // shape that QueryContacts reads through GetLinks.
                v["contact"] = new List<object> { contact.Key };
                // The runtime type picks the extra fields; a ContactValueEntity of none of these
                // four types is sent with only type, label and contact.
                ContactKeyValueEntity keyValue = value as ContactKeyValueEntity;
                ContactDateEntity date = value as ContactDateEntity;
                ContactAddressEntity address = value as ContactAddressEntity;
                ContactIMEntity im = value as ContactIMEntity;
                if (keyValue != null)
                {
                    Set(v, "value", keyValue.Value);
                }
                else if (date != null)
                {
                    Set(v, "value", date.Value);
                }
                else if (address != null)
                {
                    Set(v, "street", address.Street);
                    Set(v, "city", address.City);
                    Set(v, "state", address.State);
                    Set(v, "postal code", address.PostalCode);
                    Set(v, "country", address.Country);
                }
                else if (im != null)
                {
                    Set(v, "service", im.Service);
                    Set(v, "user", im.User);
                }
                changes[value.Key] = v;
            }
        }

        private static string EntityNameOf(ContactValueEntity value)
        {
            // Any category not listed, phone included, maps to the phone entity, so an unknown
            // category is sent as a phone number.
            switch (value.ContactCategory)
            {
                case ContactInfoCategoryEnum.email: return EmailEntityName;
                case ContactInfoCategoryEnum.url: return UrlEntityName;
                case ContactInfoCategoryEnum.relatedname: return RelatedNameEntityName;
                case ContactInfoCategoryEnum.date: return DateEntityName;
                case ContactInfoCategoryEnum.address: return AddressEntityName;
                case ContactInfoCategoryEnum.im: return IMEntityName;
                default: return PhoneEntityName;
            }
        }
    }
}
