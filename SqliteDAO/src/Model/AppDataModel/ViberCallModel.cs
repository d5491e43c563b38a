namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// Viber通讯录
    /// </summary>
    public class ViberCallModel : DataBaseModel
    {
        /// <summary>
        /// 行ID
        /// </summary>
        private int _rowId;
        /// <summary>
        /// 行ID
        /// </summary>
        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }

        /// <summary>
        /// 来去状态
        /// </summary>
        private int _answered;
        /// <summary>
        /// 来去状态
        /// </summary>
        public int Answered
        {
            get { return _answered; }
            set { _answered = value; }
        }

        /// <summary>
        /// 通话类型
        /// 2Viber<音频>呼叫、4Viber<视频>呼叫、0
        /// </summary>
        private string _zCalltype = "";
        /// <summary>
        /// 通话类型
        /// 2Viber<音频>呼叫、4Viber<视频>呼叫、0
        /// </summary>
        public string ZCalltype
        {
            get { return _zCalltype; }
            set { _zCalltype = value; }
        }

        /// <summary>
        /// 位置
        /// </summary>
        private string _zlocation = "";
        /// <summary>
        /// 位置
        /// </summary>
        public string ZLocation
        {
            get { return _zlocation; }
            set { _zlocation = value; }
        }

        /// <summary>
        /// 呼叫时长
        /// </summary>
        private int _faceTimeData;
        /// <summary>
        /// Kept beside FaceTimeByte; both are stored as given and neither is derived from the
        /// other.
        /// </summary>
        public int FaceTimeData
        {
            get { return _faceTimeData; }
            set { _faceTimeData = value; }
        }
        private byte[] _faceTimeByte;
        public byte[] FaceTimeByte
        {
            get { return _faceTimeByte; }
            set { _faceTimeByte = value; }
        }


        /// <summary>
        /// 没有获取到的原因
        /// </summary>
        private int _zNumberAvailability;
        /// <summary>
        /// 没有获取到的原因
        /// </summary>
        public int ZNumberAvailability
        {
            get { return _zNumberAvailability; }
            set { _zNumberAvailability = value; }
        }

        private int _zOriginated;
        public int ZOriginated
        {
            get { return _zOriginated; }
            set { _zOriginated = value; }
        }

        /// <summary>
        /// 是否阅读过
        /// </summary>
        private int _read;
        /// <summary>
        /// 是否阅读过
        /// </summary>
        public int Read
        {
            get { return _read; }
            set { _read = value; }
        }

        /// <summary>
        /// 呼叫时间戳
        /// </summary>
        private double _date;
        /// <summary>
        /// 呼叫时间戳
        /// </summary>
        public double Date {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// 呼叫时间
        /// </summary>
        private string _dateText = "--";
        /// <summary>
        /// 呼叫时间
        /// </summary>
        public string DateText
        {
            get { return _dateText; }
            set { _dateText = value; }
        }

        /// <summary>
        /// 呼叫时长
        /// </summary>
        private int _duration;
        /// <summary>
        /// 呼叫时长
        /// </summary>
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        /// <summary>
        /// 呼叫时长
        /// </summary>
        private string _durationText = "--";
        /// <summary>
        /// 呼叫时长
        /// </summary>
        public string DurationText
        {
            get { return _durationText; }
            set { _durationText = value; }
        }

        /// <summary>
        /// 姓名
        /// </summary>
        private string _name = "";
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name
        {
            // An empty or null name falls back to the phone number, which itself defaults to "--".
            // Name therefore shows "--" when neither is known, unless Phone is set to null.
            get{
                if (string.IsNullOrEmpty(_name))
                {
                    return _phone;
                }

                return _name;
            }
            set { _name = value; }
        }

        /// <summary>
        /// 电话
        /// </summary>
        private string _phone = "--";
        /// <summary>
        /// 电话
        /// </summary>
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        /// <summary>
        /// 区域号码 
        /// </summary>
        private string _countryCode = "";
        /// <summary>
        /// 区域号码 
        /// </summary>
        public string CountryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }

        /// <summary>
        /// 头像路径
        /// </summary>
        private string _iconPath = "";
        /// <summary>
        /// 头像路
        /// </summary>
        public string IconPath
        {
            get { return _iconPath; }
            set { _iconPath = value; }
        }

        /// <summary>
        /// 该条通话记录的unique id
        /// </summary>
        private string uniqueId = "";
        /// <summary>
        /// 该条通话记录的unique id
        /// </summary>
        public string UniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }

        /// <summary>
        /// 呼叫类型
        /// </summary>
        private ViberCallingFlags _callingType;
        /// <summary>
        /// 呼叫类型
        /// </summary>
        public ViberCallingFlags CallingType
        {
            get { return _callingType; }
            set { _callingType = value; }
        }
        
    }
}
