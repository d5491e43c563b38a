/*
 * Holds one contact row: name parts, organisation fields, a birthday as a double, a note, image
 * bytes, several search and display strings, and an optional list of ContactDetailModel entries.
 * It inherits selection, deletion and backup-location state from DataBaseModel. Only ContactName
 * changes its input; every other setter stores what it is given. Most strings start empty, while
 * Image, ContactDetailList and DataGuid start null.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model {
   public class ContactDALModel:DataBaseModel {
        private int _rowID;
        public int RowID {
            get {
                return _rowID;
            }

            set {
                _rowID = value;
            }
        }

        /// <summary>
        /// DisplayName and ContactName are independent fields. Nothing here builds either one from
        /// FirstName, MiddleName or LastName.
        /// </summary>
        private string _displayName="";
        public string DisplayName {
            get {
                return _displayName;
            }

            set {
                _displayName = value;
            }
        }

        private string _contactName="";
        public string ContactName {
            get {
                return _contactName;
            }

            // Trims leading and trailing whitespace from non-empty input. For example, "  Ann " is
            // stored as "Ann", and a whitespace-only "   " becomes an empty string. Null and empty
            // input are stored unchanged, so the field can hold null even though it starts empty.
            set {
                if(!string.IsNullOrEmpty(value)) {
                    _contactName = value.Trim();
                }
                else {
                    _contactName = value;
                }
            }
        }

        private string _firstName="";
        public string FirstName {
            get {
                return _firstName;
            }

            set {
                _firstName = value;
            }
        }

        private string _middleName="";
        public string MiddleName {
            get {
                return _middleName;
            }

            set {
                _middleName = value;
            }
        }

        private string _lastName="";
        public string LastName {
            get {
                return _lastName;
            }

            set {
                _lastName = value;
            }
        }

        private string _nickName="";
        public string NickName {
            get {
                return _nickName;
            }

            set {
                _nickName = value;
            }
        }

        private string _company="";
        public string Company {
            get {
                return _company;
            }

            set {
                _company = value;
            }
        }

        private string _organization="";
        public string Organization {
            get {
                return _organization;
            }

            set {
                _organization = value;
            }
        }

        private string _department="";
        public string Department {
            get {
                return _department;
            }

            set {
                _department = value;
            }
        }

        private string _jobTitle="";
        public string JobTitle {
            get {
                return _jobTitle;
            }

            set {
                _jobTitle = value;
            }
        }

        /// <summary>
        /// A double with a default of 0, so an unset birthday reads as 0 rather than as a missing
        /// value.
        /// </summary>
        private double _birthDay=0;
        public double BirthDay {
            get {
                return _birthDay;
            }

            set {
                _birthDay = value;
            }
        }

        private string _note="";
        public string Note {
            get {
                return _note;
            }

            set {
                _note = value;
            }
        }

        /// <summary>
        /// SearchPhone, SearchEmail and SearchURL are stored as given. Nothing in this class fills
        /// them from ContactDetailList.
        /// </summary>
        private string _searchPhone="";
        public string SearchPhone {
            get {
                return _searchPhone;
            }

            set {
                _searchPhone = value;
            }
        }

        private string _searchEmail="";
        public string SearchEmail {
            get {
                return _searchEmail;
            }

            set {
                _searchEmail = value;
            }
        }

        private string _searchURL="";
        public string SearchURL {
            get {
                return _searchURL;
            }

            set {
                _searchURL = value;
            }
        }

        private string _cachesAddress="";
        public string CachesAddress {
            get {
                return _cachesAddress;
            }

            set {
                _cachesAddress = value;
            }
        }

        /// <summary>
        /// Starts null until assigned, so callers must check it before reading its length.
        /// </summary>
        private byte[] _image;
        public byte[] Image {
            get { return _image; }
            set { _image = value; }
        }

        /// <summary>
        /// Has no initializer and so starts null, unlike the lists in the other models. Code must
        /// assign a list before calling Add and must check for null before iterating.
        /// </summary>
        private List<ContactDetailModel> _contactDetailList ;
        public List<ContactDetailModel> ContactDetailList {
            get {
                return _contactDetailList;
            }

            set {
                _contactDetailList = value;
            }
        }

        /// <summary>
        /// C15PhoneText, C16EmailText, C17AddressText and C19URLText are plain strings. They are
        /// set independently of ContactDetailList and of the Search fields.
        /// </summary>
        private string _c15PhoneText="";
        public string C15PhoneText {
            get {
                return _c15PhoneText;
            }

            set {
                _c15PhoneText = value;
            }
        }

        private string _c16EmailText="";
        public string C16EmailText {
            get {
                return _c16EmailText;
            }

            set {
                _c16EmailText = value;
            }
        }

        private string _c17AddressText="";
        public string C17AddressText {
            get {
                return _c17AddressText;
            }

            set {
                _c17AddressText = value;
            }
        }

        private string _c19URLText="";
        public string C19URLText {
            get {
                return _c19URLText;
            }

            set {
                _c19URLText = value;
            }
        }

        /// <summary>
        /// Property (default 0) and Value (default empty) sit side by side, but nothing here checks
        /// that they are set together.
        /// </summary>
        private int _property = 0;
        public int Property {
            get { return _property; }
            set { _property = value; }
        }

        private string _value = "";
        public string Value {
            get {
                return _value;
            }

            set {
                _value = value;
            }
        }

        private string dataGuid;
        public string DataGuid {
            get {
                return dataGuid;
            }
            set {
                dataGuid = value;
            }
        }

        /// <summary>
        /// An int, while BirthDay and the date fields of the other models are doubles. Whoever
        /// converts a value into it truncates any fractional part.
        /// </summary>
        private int modificationDate;
        public int ModificationDate {
            get {
                return modificationDate;
            }
            set {
                modificationDate = value;
            }
        }
    }
}
