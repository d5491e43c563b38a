/*
 * Holds one voicemail record as plain properties with no logic: the sender, a numeric date, the
 * duration, expiration and trash times, flags and ids, and the file name and size.
 */
using System;

namespace SqliteDAO.Model
{
    public class VoiceMailModel : DataBaseModel
    {
        private int _rowId;
        public int RowId { get { return _rowId; } set { _rowId = value; } }

        private string _sender = "";
        public string Sender { get { return _sender; } set { _sender = value; } }

        /// <summary>
        /// Date, Duration, Expiration and TrashedDate are raw doubles with no unit conversion here;
        /// an unset one reads 0.0.
        /// </summary>
        private double _date;
        public double Date { get { return _date; } set { _date = value; } }

        private double _duration;
        public double Duration { get { return _duration; } set { _duration = value; } }

        private double _expiration;
        public double Expiration { get { return _expiration; } set { _expiration = value; } }

        private double _trashedDate;
        public double TrashedDate { get { return _trashedDate; } set { _trashedDate = value; } }

        /// <summary>
        /// CallbackNum and MatchedName start null, while the other strings start empty, so these
        /// two need a null check.
        /// </summary>
        private string _callbackNum;
        public string CallbackNum { get { return _callbackNum; } set { _callbackNum = value; } }

        private string _token = "";
        public string Token { get { return _token; } set { _token = value; } }

        private string _flags = "";
        public string Flags { get { return _flags; } set { _flags = value; } }

        private string _remoteUid = "";
        public string RemoteUid { get { return _remoteUid; } set { _remoteUid = value; } }

        /// <summary>
        /// RemoteUid1 is a separate value from RemoteUid, and nothing here copies one into the
        /// other.
        /// </summary>
        private string _remoteUid1 = "";
        public string RemoteUid1 { get { return _remoteUid1; } set { _remoteUid1 = value; } }

        private string _fileName = "";
        public string FileName { get { return _fileName; } set { _fileName = value; } }

        /// <summary>
        /// A long byte count, unlike the string FileSize in AppFileModel, so no parsing is needed
        /// to compare sizes.
        /// </summary>
        private long _fileSize;
        public long FileSize { get { return _fileSize; } set { _fileSize = value; } }

        private string matchedName;
        public string MatchedName { get { return matchedName; } set { matchedName = value; } }
    }
}
