using System;
using SyncLibrary.Parsers;

namespace SyncLibrary.DataTypes
{
    /// <summary>
    /// Date objec from iPod. Can be any base (1900/2001/1974)
    /// </summary>
    public class IPodDateTime : IComparable
    {
        /// <summary>
        /// The raw timestamp is kept separately, because ToString and CompareTo use it rather than
        /// the converted date.
        /// </summary>
        private uint _timeStamp;
        private DateTime _dateTime;

        /// <summary>
        /// Create new date/time from timestamp format, i.e time base:
        /// iTunesDB'2001'
        /// iTunesDB'2001'MacTime
        /// iPodData'1900'
        /// iPodData'1970'
        /// </summary>
        /// <param name="timestamp"></param>
        public IPodDateTime(uint timestamp)
        {
            // Uses the single default conversion in Helpers. The other constructor picks between
            // the 1970 and 2001 bases.
            _dateTime = Helpers.GetDateTimeFromTimeStamp(timestamp);
            _timeStamp = timestamp;
        }

        /// <summary>
        /// Get time if db is Statup1970 or not
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="Statup1970"></param>
        public IPodDateTime(uint timestamp, long timeOffset, bool Statup1970)
        {
            if (Statup1970)
            {
                // The offset is applied only on the 1970 base. It is ignored for the 2001 base.
                _dateTime = Helpers.GetDateTimeFromTimeStamp1970(timestamp,timeOffset);
            }
            else
            {
                _dateTime = Helpers.GetDateTimeFromTimeStamp2001(timestamp);
            }
            
            // The raw value is stored whatever base was used. Objects built from different bases
            // therefore compare by raw number, not by date.
            _timeStamp = timestamp;
        }

        /// <summary>
        /// Create from .NET DateTime
        /// </summary>
        /// <param name="date"></param>
        public IPodDateTime(DateTime date)
        {
            _dateTime = date;
            // The timestamp is derived from the date, so it holds whatever GetTimeStampFromDate
            // produces for that date.
            _timeStamp = Helpers.GetTimeStampFromDate(_dateTime);
        }

        /// <summary>
        /// Gets the date as .NET DateTime
        /// </summary>
        public DateTime DateTime
        {
            get { return _dateTime; }
        }

        /// <summary>
        /// Gets the date as a timestamp, i.e. time base:
        /// iTunesDB'2001'
        /// iTunesDB'2001'MacTime
        /// iPodData'1900'
        /// iPodData'1970'
        /// </summary>
        public uint TimeStamp
        {
            get { return _timeStamp; }
        }

        /// <summary>
        /// Output object as string
        /// Returns an empty string if timestamp is zero
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Zero renders as empty even though DateTime holds a converted value.
            if (_timeStamp == 0)
            {
                return string.Empty;
            }

            // DateTime.ToString uses the current culture's format.
            return _dateTime.ToString();
        }

        /// <summary>
        /// Compares this object with another object of its kind
        /// </summary>
        /// <param name="obj">object</param>
        /// <returns>int</returns>
        public int CompareTo(object obj)
        {
            // Compares raw timestamps only. A non-IPodDateTime argument throws
            // InvalidCastException, and null throws NullReferenceException.
            return _timeStamp.CompareTo(((IPodDateTime)obj).TimeStamp);
        }
    }
}
