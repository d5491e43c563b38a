/*
 * Carries one call record read from a database, with the base class supplying selection, deletion
 * and backup-location state. Several values come in pairs of a raw number and a display string,
 * such as Date with DateText and Duration with DurationText. Each string is set on its own and is
 * not computed from its number. The display strings start as "--", so an unfilled field reads as
 * "--" instead of empty.
 */
using SqliteDAO.DeviceData;
using System;

namespace SqliteDAO.Model {
    public class CallHistoryModel:DataBaseModel {

        /// <summary>
        /// A long, unlike the int row ids of the other models here, so values above Int32.MaxValue
        /// fit.
        /// </summary>
        private long _rowId;
        public long RowId {
            get {
                return _rowId;
            }

            set {
                _rowId = value;
            }
        }

        private int _answered;
        public int Answered {
            get {
                return _answered;
            }

            set {
                _answered = value;
            }
        }

        private int _zCalltype;
        public int ZCalltype {
            get {
                return _zCalltype;
            }

            set {
                _zCalltype = value;
            }
        }

        private string _zlocation = "";
        public string ZLocation {
            get {
                return _zlocation;
            }

            set {
                _zlocation = value;
            }
        }

        /// <summary>
        /// FaceTimeData is a number and FaceTimeByte is a byte array. They are separate fields, and
        /// neither is derived from the other.
        /// </summary>
        private long _faceTimeData;
        public long FaceTimeData {
            get {
                return _faceTimeData;
            }

            set {
                _faceTimeData = value;
            }
        }

        /// <summary>
        /// Starts null, so readers must check it before reading its length or contents.
        /// </summary>
        private byte[] _faceTimeByte;
        public byte[] FaceTimeByte {
            get {
                return _faceTimeByte;
            }

            set {
                _faceTimeByte = value;
            }
        }

        private int _zNumberAvailability;
        public int ZNumberAvailability {
            get {
                return _zNumberAvailability;
            }

            set {
                _zNumberAvailability = value;
            }
        }

        private int _zOriginated;
        public int ZOriginated {
            get {
                return _zOriginated;
            }

            set {
                _zOriginated = value;
            }
        }

        private int _read;
        public int Read {
            get {
                return _read;
            }

            set {
                _read = value;
            }
        }

        /// <summary>
        /// A raw double with no unit fixed by this class. DateText must be filled separately for
        /// display.
        /// </summary>
        private double _date;
        public double Date {
            get {
                return _date;
            }

            set {
                _date = value;
            }
        }

        private string _dateText = "--";
        public string DateText {
            get {
                return _dateText;
            }

            set {
                _dateText = value;
            }
        }

        private long _duration;
        public long Duration {
            get {
                return _duration;
            }

            set {
                _duration = value;
            }
        }

        private string _durationText = "--";
        public string DurationText {
            get {
                return _durationText;
            }

            set {
                _durationText = value;
            }
        }

        /// <summary>
        /// Name and CountryCode start empty, while Address starts as "--". Different fields
        /// therefore need an empty check or a placeholder check.
        /// </summary>
        private string _name = "";
        public string Name {
            get {
                return _name;
            }

            set {
                _name = value;
            }
        }

        private string _address = "--";
        public string Address {
            get {
                return _address;
            }

            set {
                _address = value;
            }
        }

        private string _countryCode = "";
        public string CountryCode {
            get {
                return _countryCode;
            }

            set {
                _countryCode = value;
            }
        }

        /// <summary>
        /// Starts empty, while DataGuid below starts null.
        /// </summary>
        private string uniqueId = "";
        public string UniqueId {
            get {
                return uniqueId;
            }
            set {
                uniqueId = value;
            }
        }

        private int _flags = 0;
        public int Flags {
            get { return _flags; }
            set { _flags = value; }
        }

        private int _id = 0;
        public int Id {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Holds the default value of CallingFlags until assigned. Flags above is a separate int
        /// and does not feed this property.
        /// </summary>
        private CallingFlags _callingType;
        public CallingFlags CallingType {
            get { return _callingType; }
            set { _callingType = value; }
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
    }
}
