/*
 * Holds one contact as a DataBaseModel subclass: name parts, organization, department, job title,
 * birthday, note, phone, email, address and URL text, an image, a detail list and a generic
 * property/value pair. Properties that carry PropertyMapping name the column or columns they
 * correspond to, with a comma-separated MatchName where two names are listed; the rest have no
 * mapping and are set directly by callers. Every accessor is a plain get/set except ContactName,
 * which trims non-empty input. String fields start as empty strings, while Image and
 * ContactDetailList start as null.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    public class ContactModel:DataBaseModel
    {

        /// <summary>
        /// Plain int with no PropertyMapping, so it stays 0 until a caller assigns it.
        /// </summary>
        private int _rowID;
        /// <summary>
        /// p_rowid
        /// </summary>
        public int RowID
        {
            get { return _rowID; }
            set { _rowID = value; }
        }

        /// <summary>
        /// No PropertyMapping here; like the other unmapped strings it reads as an empty string
        /// rather than null until assigned.
        /// </summary>
        private string _displayName = "";
        /// <summary>
        /// c16nRowID c15nRowID
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        private string _contactName = "";
        /// <summary>
        /// c0First  +''+ c1Last
        /// </summary>
        public string ContactName
        {
            get { return _contactName; }
            set {
                // Non-empty input is trimmed, so " Ann Lee " is stored as "Ann Lee", and a
                // whitespace-only value such as "  " becomes an empty string.
                if(!string.IsNullOrEmpty(value))
                {
                    _contactName = value.Trim();
                   
                }
                else
                {
                    // Null and empty values are stored as given, so ContactName can become null
                    // even though it starts as an empty string.
                    _contactName = value;
                }
                
            }
        }

        /// <summary>
        /// Mapped to the single name c0First; FirstName, MiddleName, LastName and NickName are
        /// independent and are not combined into ContactName here.
        /// </summary>
        private string _firstName = "";
        /// <summary>
        /// c0First 
        /// </summary>
        [PropertyMapping(MatchName = "c0First")]
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        private string _middleName = "";
        /// <summary>
        /// c2Middle
        /// </summary>
        [PropertyMapping(MatchName = "c2Middle")]
        public string MiddleName
        {
            get { return _middleName; }
            set { _middleName = value; }
        }

        private string _lastName = "";
        /// <summary>
        /// c1Last
        /// </summary>
        [PropertyMapping(MatchName = "c1Last")]
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        private string _nickName = "";
        /// <summary>
        /// c11Nickname
        /// </summary>
        [PropertyMapping(MatchName = "c11Nickname")]
        public string NickName
        {
            get { return _nickName; }
            set { _nickName = value; }
        }

        /// <summary>
        /// Company has no mapping and is stored apart from Organization; neither is copied into the
        /// other.
        /// </summary>
        private string _company = "";
        public string Company
        {
            get { return _company; }
            set { _company = value; }
        }
        /// <summary>
        /// The MatchName lists two names separated by a comma; the same two-name pattern is used
        /// for Department, JobTitle, BirthDay, Note and the phone, email, address and URL text
        /// properties.
        /// </summary>
        private string _organization = "";
        /// <summary>
        /// c6Organization
        /// </summary>
        [PropertyMapping(MatchName = "c6Organization,c7Organization")]
        public string Organization
        {
            get { return _organization; }
            set { _organization = value; }
        }

        private string _department = "";
        /// <summary>
        /// c7Department
        /// </summary>
        [PropertyMapping(MatchName = "c7Department,c8Department")]
        public string Department
        {
            get { return _department; }
            set { _department = value; }
        }

        private string _jobTitle = "";
        /// <summary>
        /// c10JobTitle
        /// </summary>
        [PropertyMapping(MatchName = "c10JobTitle,c11JobTitle")]
        public string JobTitle
        {
            get { return _jobTitle; }
            set { _jobTitle = value; }
        }

        /// <summary>
        /// Stored as a double defaulting to 0; no conversion to a date is done in this class.
        /// </summary>
        private double _birthDay;
        /// <summary>
        /// c9Birthday
        /// </summary>
        [PropertyMapping(MatchName = "c9Birthday,c10Birthday")]
        public double BirthDay
        {
            get { return _birthDay; }
            set { _birthDay = value; }
        }

        private string _note = "";
        /// <summary>
        /// c8Note
        /// </summary>
        [PropertyMapping(MatchName = "c8Note,c9Note")]
        public string Note
        {
            get { return _note; }
            set { _note = value; }
        }

        /// <summary>
        /// SearchPhone, SearchEmail and SearchURL carry no mapping and default to empty strings;
        /// nothing here fills them from the C15, C16 or C19 text properties.
        /// </summary>
        private string _searchPhone = "";
        /// <summary>
        /// Search ValueString Phone 
        /// </summary>
        public string SearchPhone
        {
            get { return _searchPhone; }
            set { _searchPhone = value; }
        }

        private string _searchEmail = "";
        /// <summary>
        /// Search ValueString Email 
        /// </summary>
        public string SearchEmail
        {
            get { return _searchEmail; }
            set { _searchEmail = value; }
        }

        private string _searchURL = "";
        /// <summary>
        /// Search ValueString URL 
        /// </summary>
        public string SearchURL
        {
            get { return _searchURL; }
            set { _searchURL = value; }
        }

        /// <summary>
        /// Starts as null, not an empty array, so readers must check for null before using the
        /// bytes.
        /// </summary>
        private byte[] _image=null;
        /// <summary>
        /// Image
        /// </summary>
        public byte[] Image
        {
            get { return _image; }
            set { _image = value; }
        }

        private string _cachesAddress = "";
        /// <summary>
        /// caches address
        /// </summary>
        public string CachesAddress
        {
            get { return _cachesAddress; }
            set { _cachesAddress = value; }
        }

        /// <summary>
        /// Never initialized here, so it stays null until a list is assigned; adding to it before
        /// then throws.
        /// </summary>
        private List<ContactDetailModel> _contactDetailList;
        /// <summary>
        /// detail list
        /// </summary>
        public List<ContactDetailModel> ContactDetailList
        {
            get { return _contactDetailList; }
            set { _contactDetailList = value; }
        }

        private string _c15PhoneText = "";
        /// <summary>
        /// c15Phone
        /// </summary>
        [PropertyMapping(MatchName = "c15Phone,c16Phone")]
        public string C15PhoneText
        {
            get { return _c15PhoneText; }
            set { _c15PhoneText = value; }
        }
        
        
        private string _c16EmailText = "";
        /// <summary>
        /// c16Email
        /// </summary>
        [PropertyMapping(MatchName = "c16Email,c17Email")]
        public string C16EmailText
        {
            get { return _c16EmailText; }
            set { _c16EmailText = value; }
        }

        private string _c17AddressText = "";
        /// <summary>
        /// c17Address
        /// </summary>
        [PropertyMapping(MatchName = "c17Address,c18Address")]
        public string C17AddressText
        {
            get { return _c17AddressText; }
            set { _c17AddressText = value; }
        }

        private string _c19URLText = "";
        /// <summary>
        /// c19URL
        /// </summary>
        [PropertyMapping(MatchName = "c19URL,c20URL")]
        public string C19URLText
        {
            get { return _c19URLText; }
            set { _c19URLText = value; }
        }


        /// <summary>
        /// Property and Value map to the plain names property and value, with Property defaulting
        /// to 0 and Value to an empty string.
        /// </summary>
        private int _property;
        /// <summary>
        /// property
        /// </summary>
        [PropertyMapping(MatchName = "property")]
        public int Property
        {
            get { return _property; }
            set { _property = value; }
        }
        private string _value = "";
        /// <summary>
        /// value
        /// </summary>
        [PropertyMapping(MatchName = "value")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
