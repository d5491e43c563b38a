/*
 * Carries one calendar entry read from a database, and inherits the shared flags and backup
 * locations from DataBaseModel. A time can appear in up to three independent forms: a double, a
 * DateTime and a display string. No setter updates the other forms, so whoever fills the model
 * must set each form it needs. Most strings start empty, but DataGuid and Identifier start null.
 */
using SqliteDAO.DeviceData;
using System;

namespace SqliteDAO.Model {
    public class CalendarModel:DataBaseModel {

        private int _rowID;
        public int RowID {
            get {
                return _rowID;
            }

            set {
                _rowID = value;
            }
        }

        private string _summary = "";
        public string Summary {
            get {
                return _summary;
            }

            set {
                _summary = value;
            }
        }

        private string _description = "";
        public string Description {
            get {
                return _description;
            }

            set {
                _description = value;
            }
        }

        /// <summary>
        /// Setting this does not touch StartDateTime or StartTimeText. All three stay at their own
        /// defaults (0, default(DateTime) and empty) until each is assigned.
        /// </summary>
        private double _startTime=0;
        public double StartTime {
            get { return _startTime; }
            set { _startTime = value; }
        }

        /// <summary>
        /// Reads default(DateTime) until assigned, independently of StartTime. EndDateTime behaves
        /// the same way.
        /// </summary>
        public DateTime StartDateTime { get; set; }

        private string _startTimeText="";
        public string StartTimeText {
            get {
                return _startTimeText;
            }

            set {
                _startTimeText = value;
            }
        }

        private double _endTime=0;
        public double EndTime {
            get { return _endTime; }
            set { _endTime = value; }
        }

        public DateTime EndDateTime { get; set; }

        private string _endTimeText="";
        public string EndTimeText {
            get {
                return _endTimeText;
            }

            set {
                _endTimeText = value;
            }
        }

        /// <summary>
        /// Stored as a double like the other time fields here, but it has no text or DateTime twin
        /// in this class.
        /// </summary>
        private double _lastModifyed = 0;
        public double LastModifyed {
            get { return _lastModifyed; }
            set { _lastModifyed = value; }
        }

        private string _creationDateText = "";
        public string CreationDateText {
            get {
                return _creationDateText;
            }

            set {
                _creationDateText = value;
            }
        }

        private double _creationDate=0;
        public double CreationDate {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        private string _location="";
        public string Location {
            get {
                return _location;
            }

            set {
                _location = value;
            }
        }

        private double _completionTime=0;
        public double CompletionTime {
            get { return _completionTime; }
            set { _completionTime = value; }
        }

        private string _url="";
        public string Url {
            get {
                return _url;
            }

            set {
                _url = value;
            }
        }

        /// <summary>
        /// An int, not a bool, so values other than 0 and 1 pass through unchanged. Code that
        /// treats it as a flag should compare it against 0.
        /// </summary>
        private int _allDay=0;
        public int AllDay {
            get { return _allDay; }
            set { _allDay = value; }
        }

        private bool _isReminder=false;
        public bool IsReminder {
            get { return _isReminder; }
            set { _isReminder = value; }
        }

        /// <summary>
        /// Defaults to -1, while LocationId and CalendarId default to 0. A zero check therefore
        /// says nothing about whether this one was assigned.
        /// </summary>
        private int _birthdayId = -1;
        public int BirthdayId {
            get { return _birthdayId; }
            set { _birthdayId = value; }
        }

        private int _locationId=0;
        public int LocationId {
            get { return _locationId; }
            set { _locationId = value; }
        }

        private int _calendarId=0;
        public int CalendarId {
            get { return _calendarId; }
            set { _calendarId = value; }
        }

        private int _entityType=0;
        public int EntityType {
            get { return _entityType; }
            set { _entityType = value; }
        }

        private string _parentTitle="";
        public string ParentTitle {
            get {
                return _parentTitle;
            }

            set {
                _parentTitle = value;
            }
        }

        /// <summary>
        /// Inside this class the simple name Guid binds to this string property. Code here that
        /// needs System.Guid must write it fully qualified.
        /// </summary>
        private string _guid="";
        public string Guid {
            get {
                return _guid;
            }

            set {
                _guid = value;
            }
        }

        private string _etag="";
        public string Etag {
            get {
                return _etag;
            }

            set {
                _etag = value;
            }
        }

        private string _pGuid="";
        public string PGuid {
            get {
                return _pGuid;
            }

            set {
                _pGuid = value;
            }
        }

        /// <summary>
        /// Starts null, unlike the other string fields, so string operations on it need a null
        /// check.
        /// </summary>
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
        /// Also starts null, and nothing in this class ties it to Guid or DataGuid.
        /// </summary>
        private string identifier;
        public string Identifier {
            get {
                return identifier;
            }

            set {
                identifier = value;
            }
        }
    }
}
