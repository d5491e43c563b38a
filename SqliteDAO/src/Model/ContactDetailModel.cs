/*
 * Describes one detail item of a contact: a labelled value and, where present, street, city,
 * state, postal code and country parts. Unlike the other row models it does not derive from
 * DataBaseModel, so it has no selection, deletion or backup-path state. Every string starts empty,
 * and every setter stores its input unchanged.
 */
namespace SqliteDAO.Model {
    public class ContactDetailModel {

        private string _uID = "";
        public string UID {
            get {
                return _uID;
            }

            set {
                _uID = value;
            }
        }

        /// <summary>
        /// An int, while UID above is a string. The two are separate, and neither is derived from
        /// the other.
        /// </summary>
        private int _identifier;
        public int Identifier {
            get {
                return _identifier;
            }

            set {
                _identifier = value;
            }
        }

        private string _label="";
        public string Label {
            get {
                return _label;
            }

            set {
                _label = value;
            }
        }

        private string _value="";
        public string Value {
            get {
                return _value;
            }

            set {
                _value = value;
            }
        }

        /// <summary>
        /// Holds the default value of ContactContentType until assigned, so an entry whose type was
        /// never set still reports that default.
        /// </summary>
        private ContactContentType _contentType;
        public ContactContentType ContentType {
            get {
                return _contentType;
            }

            set {
                _contentType = value;
            }
        }

        private string _potalCode="";
        public string PotalCode {
            get {
                return _potalCode;
            }

            set {
                _potalCode = value;
            }
        }

        private string _countryCode="";
        public string CountryCode {
            get {
                return _countryCode;
            }

            set {
                _countryCode = value;
            }
        }

        private string _country="";
        public string Country {
            get {
                return _country;
            }

            set {
                _country = value;
            }
        }

        private string _state="";
        public string State {
            get {
                return _state;
            }

            set {
                _state = value;
            }
        }

        private string _street="";
        public string Street {
            get {
                return _street;
            }

            set {
                _street = value;
            }
        }

        private string _city="";
        public string City {
            get {
                return _city;
            }

            set {
                _city = value;
            }
        }

        private string _service="";
        public string Service {
            get {
                return _service;
            }

            set {
                _service = value;
            }
        }

        /// <summary>
        /// A double with a default of 0, so an entry without a date reads as 0.
        /// </summary>
        private double _date=0;
        public double Date {
            get {
                return _date;
            }

            set {
                _date = value;
            }
        }

        private int _property;
        public int Property
        {
            get { return _property; }
            set { _property = value; }
        }

        /// <summary>
        /// Property and RecordId have no initializers and read 0 until set.
        /// </summary>
        private int _recordId;
        public int RecordId {
            get { return _recordId; }
            set { _recordId = value; }
        }
    }
}
