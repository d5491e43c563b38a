// SyncLibrary's contact records of an iOS device (its callers name the namespace
// CalrivioPodLib.Parsers.Information). RecordEntityName is the device's record kind, e.g.
// "com.apple.contacts.Phone Number"; ContactKey links a value to its contact.
using System;
using System.Collections.Generic;

namespace SyncLibrary.Parsers.Information
{
    /// <summary>
    /// ContactReader sets ContactCategory and Label on the values it makes, leaving Key,
    /// ContactKey, Type and RecordEntityName null.
    /// </summary>
    public abstract class ContactValueEntity
    {
        public string Key { get; set; }
        public string ContactKey { get; set; }
        public ContactInfoCategoryEnum ContactCategory { get; set; }
        public string RecordEntityName { get; set; }
        public string Type { get; set; }
        public string Label { get; set; }
    }

    /// <summary>A phone number, e-mail address, URL or related name.</summary>
    public class ContactKeyValueEntity : ContactValueEntity
    {
        public string Value { get; set; }
    }

    public class ContactDateEntity : ContactValueEntity
    {
        public DateTime? Value { get; set; }
    }

    public class ContactIMEntity : ContactValueEntity
    {
        public string Service { get; set; }
        public string User { get; set; }
    }

    /// <summary>
    /// ContactReader fills these from vCard ADR parts 2 to 6; the first two parts are not kept.
    /// </summary>
    public class ContactAddressEntity : ContactValueEntity
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// The name fields and single values of one contact; each kind of multi-valued field has a list
    /// of its own.
    /// </summary>
    public class ContactEntity
    {
        public string Key { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Nickname { get; set; }
        public string CompanyName { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Image bytes as kept with the contact; ContactReader never sets them.
        /// </summary>
        public byte[] Image { get; set; }
        public string MiddleName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string Title { get; set; }
        public string FirstNameYomi { get; set; }
        public string LastNameYomi { get; set; }
        public string MiddleNameYomi { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
        public string DisplayAsCompany { get; set; }
        /// <summary>
        /// Null when no birthday was given or its text did not match a format of
        /// ContactReader.ParseDate.
        /// </summary>
        public DateTime? Birthday { get; set; }
        public string RecordEntityName { get; set; }
        /// <summary>
        /// Every list starts empty rather than null, so readers add to it without a check.
        /// </summary>
        public List<ContactKeyValueEntity> PhoneNumberList { get; set; } = new List<ContactKeyValueEntity>();
        public List<ContactKeyValueEntity> EmailAddressList { get; set; } = new List<ContactKeyValueEntity>();
        public List<ContactKeyValueEntity> UrlList { get; set; } = new List<ContactKeyValueEntity>();
        public List<ContactKeyValueEntity> RelatedNameList { get; set; } = new List<ContactKeyValueEntity>();
        public List<ContactAddressEntity> AddressLit { get; set; } = new List<ContactAddressEntity>();
        public List<ContactDateEntity> DateList { get; set; } = new List<ContactDateEntity>();
        /// <summary>
        /// ContactReader reads no IM values from vCard or CSV files, so this list stays empty for
        /// imported contacts.
        /// </summary>
        public List<ContactIMEntity> IMList { get; set; } = new List<ContactIMEntity>();
    }
}
