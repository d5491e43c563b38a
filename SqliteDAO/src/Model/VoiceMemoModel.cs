/*
 * Holds one recording with its key, path, name, date, duration, size, two byte arrays, a flag and
 * a numeric eviction value, all stored as given.
 */
namespace SqliteDAO.Model
{
    public class VoiceMemoModel : DataBaseModel
    {
        private int _zpk;
        public int ZPK { get { return _zpk; } set { _zpk = value; } }

        private string _path = "";
        public string Path { get { return _path; } set { _path = value; } }

        private string _name = "";
        public string Name { get { return _name; } set { _name = value; } }

        private double _date;
        public double Date { get { return _date; } set { _date = value; } }

        private double _duration;
        public double Duration { get { return _duration; } set { _duration = value; } }

        private long _size;
        public long Size { get { return _size; } set { _size = value; } }

        /// <summary>
        /// The setter is internal, so only code in the same assembly can assign FileName; it starts
        /// null, unlike Path and Name.
        /// </summary>
        public string FileName { get; internal set; }

        /// <summary>
        /// Both byte arrays start null and are stored as given, with no copying or checks.
        /// </summary>
        public byte[] ZAUDIODIGEST { get; set; }

        public byte[] ZAUDIOFUTURE { get; set; }

        public int Flag { get; set; }

        public double ZEVICTIONDATE { get; set; }
    }
}
