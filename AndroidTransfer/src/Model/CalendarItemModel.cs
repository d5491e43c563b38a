/*
 * Wraps one calendar entry for display and editing, built from a local CalendarModel, a
 * sync-library CalendarEvent or an iCloud event, with bindable properties that raise change
 * notifications. Every constructor first resets the text fields and fills the start and end date,
 * hour and minute strings from the current time, then copies whatever its source provides. The
 * CalendarEvent path also builds the AM/PM lists through CreateDayType and then splits the event
 * times into 12-hour fields with CreateCalendarDateTime. GetStartDateTime and GetEndDateTime
 * reverse that split by parsing the date, hour, minute and selected AM/PM back into a DateTime, so
 * they need CreateDayType to have run first. CreateCalendarEventModel converts the stored sync
 * event into an HTTP model.
 */
using AndroidTransfer.iCloud.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using AdHttpCommLibrary.Model;
using System.Windows.Media;

namespace AndroidTransfer.Model
{
    /// <summary>
    /// At most one source object is kept per instance, depending on which constructor ran; the
    /// other source fields stay null.
    /// </summary>
    public class CalendarItemModel : ViewModelBase
    {
        /// <summary>
        /// When this is non-null, RowID and IsCheck read and write through it instead of using
        /// their own backing fields.
        /// </summary>
        public CalendarModel _calendarItem;
        public iCloudCalendarEventModel _icloudCalendarItem;
        /// <summary>
        /// This is only assigned by the CalendarEvent constructor, and CreateCalendarEventModel
        /// reads it without a null check.
        /// </summary>
        public SyncLibrary.Parsers.Information.Model.CalendarEvent serviceCalendarEvent;
        public int AddOrEdit;
        #region Calendar Modify&Add 

        /// <summary>
        /// StartDateTime and EndDateTime are filled only by the iCloud constructor and raise no
        /// change notification.
        /// </summary>
        private DateTime? startDateTime;

        public DateTime? StartDateTime
        {
            get { return startDateTime; }
            set { startDateTime = value; }
        }
        #endregion

        private DateTime? endDateTime;
        public DateTime? EndDateTime
        {
            get { return endDateTime; }
            set { endDateTime = value; }
        }

        private int _rowID;
        public int RowID
        {
            // A wrapped CalendarModel takes priority, so after construction with one, setting
            // RowID stores into _rowID but reading still returns the model's value.
            get { return _calendarItem != null ? _calendarItem.RowID : _rowID; }
            set { _rowID = value; }
        }

        private string _key;
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        private string _checkBoxStyle;
        public string CheckBoxStyle
        {
            get { return _checkBoxStyle; }
            set
            {
                _checkBoxStyle = value;
                OnPropertyChanged("CheckBoxStyle");
            }
        }

        private bool _isCheck;
        public bool IsCheck
        {
            get
            {
                // Selection is kept on the wrapped model when there is one, so the selected state
                // survives on that object outside this wrapper.
                if (_calendarItem != null)
                    return _calendarItem.IsSelected;

                return _isCheck;
            }

            set
            {
                if (_calendarItem != null)
                    _calendarItem.IsSelected = value;
                else
                    _isCheck = value;

                OnPropertyChanged("IsCheck");
            }
        }

        private System.Windows.TextDecorationCollection _fontDecorations;
        public System.Windows.TextDecorationCollection FontDecorations
        {
            get
            {
                return _fontDecorations;
            }
            set
            {
                _fontDecorations = value;
                OnPropertyChanged("FontDecorations");
            }
        }

        private string _summary = "";

        /// <summary>
        /// 日历 标题
        /// </summary>
        public string Summary
        {
            get { return _summary; }
            set
            {
                _summary = value;
                OnPropertyChanged("Summary");
            }
        }

        private string _description = "";
        /// <summary>
        /// 日历 诠释
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        private string _recordEntityName;
        /// <summary>
        /// 日历 领域
        /// </summary>
        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set
            {
                _recordEntityName = value;
                OnPropertyChanged("RecordEntityName");
            }
        }

        private string _creationDateText = "";
        /// <summary>
        /// 日历 创建时间
        /// </summary>
        public string CreationDateText
        {
            get { return _creationDateText; }
            set
            {
                _creationDateText = value;
                OnPropertyChanged("CreationDateText");
            }
        }

        private double _startTime = 0;
        /// <summary>
        /// 开始时间
        /// </summary>
        public double StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                OnPropertyChanged("StartTime");
            }
        }

        private DateTime _fromDate = DateTime.Now;
        public DateTime FromDate
        {
            get { return _fromDate; }
            set { _fromDate = value; OnPropertyChanged("FromDate"); }
        }

        private DateTime _toDate = DateTime.Now;
        public DateTime ToDate
        {
            get { return _toDate; }
            set { _toDate = value; OnPropertyChanged("ToDate"); }
        }

        private string _startTimeString = "";
        public string StartTimeString
        {
            get { return _startTimeString; }
            set
            {
                _startTimeString = value;
                OnPropertyChanged("StartTimeString");
            }
        }

        private double _endTime = 0;
        public double EndTime
        {
            get { return _endTime; }
            set { _endTime = value; OnPropertyChanged("EndTime"); }
        }

        private string _endTimeString = "";
        public string EndTimeString
        {
            get { return _endTimeString; }
            set
            {
                _endTimeString = value;
                OnPropertyChanged("EndTimeString");
            }
        }

        private string _location = "";
        /// <summary>
        /// 日历 地址
        /// </summary>
        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        private double _completionTime = 0;
        /// <summary>
        /// 完成时间
        /// </summary>
        public double CompletionTime
        {
            get { return _completionTime; }
            set
            {
                _completionTime = value;
                OnPropertyChanged("CompletionTime");
            }
        }

        private string _url = "";
        /// <summary>
        /// 链接 URL
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                OnPropertyChanged("Url");
            }
        }
        /// <summary>
        /// ICloud数据字段
        /// </summary>
        private string _pguid = "";
     
        public string pGuid
        {
            get { return _pguid; }
            set
            {
                _pguid = value;
                OnPropertyChanged("pGuid");
            }
        }

        /// <summary>
        /// Stored as 1 for an all-day entry and 0 otherwise; both the iCloud and the sync-library
        /// constructors convert their boolean source to this form.
        /// </summary>
        private int _allDay = 0;
        /// <summary>
        /// 全一天
        /// </summary>
        public int AllDay
        {
            get { return _allDay; }
            set
            {
                _allDay = value;
                OnPropertyChanged("AllDay");
            }
        }

        private bool _isReminder=false;
        /// <summary>
        /// 是否添加Reminde
        /// </summary>
        public bool IsReminder
        {
            get { return _isReminder; }
            set
            {
                _isReminder = value;
                OnPropertyChanged("IsReminder");
            }
        }
        private int _birthdayId = -1;

        public int BirthdayId
        {
            get { return _birthdayId; }
            set { _birthdayId = value; OnPropertyChanged("BirthdayId"); }
        }

       
        /// <summary>
        /// The constructors fill this with the unpadded 24-hour hour (9 becomes "9"), while the To…
        /// hour fields are padded ("09").
        /// </summary>
        private string _fromDateTime_Time_Hour;
        public string FromDateTime_Time_Hour
        {
            get { return _fromDateTime_Time_Hour; }
            set { _fromDateTime_Time_Hour = value; OnPropertyChanged("FromDateTime_Time_Hour"); }
        }

        private string _fromDateTime_Time_Munite;
        public string FromDateTime_Time_Munite
        {
            get { return _fromDateTime_Time_Munite; }
            set { _fromDateTime_Time_Munite = value; OnPropertyChanged("FromDateTime_Time_Munite"); }
        }

        private String _toDateTime_Time_Hour;
        public String ToDateTime_Time_Hour
        {
            get { return _toDateTime_Time_Hour; }
            set { _toDateTime_Time_Hour = value; OnPropertyChanged("ToDateTime_Time_Hour"); }
        }

        /// <summary>
        /// This is the end hour; the constructors seed it with the hour one hour from now, so a
        /// current hour of 23 gives "00".
        /// </summary>
        private String _toDateTime_Time_ToHour;
        public String ToDateTime_Time_ToHour
        {
            get { return _toDateTime_Time_ToHour; }
            set { _toDateTime_Time_ToHour = value; OnPropertyChanged("ToDateTime_Time_ToHour"); }
        }

        private String _toDateTime_Time_Munite;
        public String ToDateTime_Time_Munite
        {
            get { return _toDateTime_Time_Munite; }
            set { _toDateTime_Time_Munite = value; OnPropertyChanged("ToDateTime_Time_Munite"); }
        }

        private String _toDateTime_Time_ToMunite;
        public String ToDateTime_Time_ToMunite
        {
            get { return _toDateTime_Time_ToMunite; }
            set { _toDateTime_Time_ToMunite = value; OnPropertyChanged("ToDateTime_Time_ToMunite"); }
        }

        private string _toDateTime_Time_Date;
        public string ToDateTime_Time_Date
        {
            get { return _toDateTime_Time_Date; }
            set { _toDateTime_Time_Date = value; OnPropertyChanged("ToDateTime_Time_Date"); }
        }
     
        private string _toDateTime_Time_ToDate;
        public string ToDateTime_Time_ToDate
        {
            get { return _toDateTime_Time_ToDate; }
            set { _toDateTime_Time_ToDate = value; OnPropertyChanged("ToDateTime_Time_ToDate"); }
        }

        /// <summary>
        /// Every constructor begins with the same reset block, so a new field default has to be
        /// added to all four. DayTypeList and DayToTypeList are not created here.
        /// </summary>
        public CalendarItemModel()
        {
            _checkBoxStyle = "AllCBStyle";
            Summary = "";
            Description = "";
            CreationDateText = "";
            FromDate = DateTime.Now;
            ToDate = DateTime.Now;
            StartTimeString = "";
            EndTimeString = "";
            Location = "";
            Url = "";
            pGuid = "";


            BirthdayId = -1;

            DateTime dateNow = DateTime.Now;
            FromDateTime_Time_Hour = dateNow.Hour.ToString();
            FromDateTime_Time_Munite = "";

            dateNow = DateTime.Now;
            // The hour is padded 24-hour text, so at 15:07 this gives "15". CreateCalendarDateTime
            // later overwrites it with 12-hour text ("03"), and GetStartDateTime appends AM or PM
            // to whichever value is present.
            ToDateTime_Time_Hour = dateNow.Hour.ToString("00");
            dateNow = DateTime.Now;
            dateNow = dateNow.AddHours(1);
            ToDateTime_Time_ToHour = dateNow.Hour.ToString("00");
            dateNow = DateTime.Now;
            ToDateTime_Time_Munite = dateNow.Minute.ToString("00");
            dateNow = DateTime.Now;
            ToDateTime_Time_ToMunite = dateNow.Minute.ToString("00");

            dateNow = DateTime.Now;
            ToDateTime_Time_Date = dateNow.ToString("yyyy-MM-dd");

            dateNow = DateTime.Now;
            ToDateTime_Time_ToDate = dateNow.ToString("yyyy-MM-dd");
            FileForeGround = "#000000";
            DomainKey = "";
            SelectDayType = "";
            SelectToDayType = "";

            // The dot color comes from the language/theme resources at construction, so an
            // instance created before a theme change keeps the old brush.
            CalendarTypeColor = LanguageResManager.GetBrushValue("ImgRadioButtonDotColor");
        }

        /// <summary>
        /// Defaults are applied first and the wrapped model overwrites them only when it is
        /// non-null. A null argument yields the same state as the parameterless constructor.
        /// </summary>
        public CalendarItemModel(CalendarModel calendarItem)
        {
            _checkBoxStyle = "AllCBStyle";
            Summary = "";
            Description = "";
            CreationDateText = "";
            FromDate = DateTime.Now;
            ToDate = DateTime.Now;
            StartTimeString = "";
            EndTimeString = "";

            Location = "";
            Url = "";
            pGuid = "";


            BirthdayId = -1;

            DateTime dateNow = DateTime.Now;
            FromDateTime_Time_Hour = dateNow.Hour.ToString();
            FromDateTime_Time_Munite = "";

            dateNow = DateTime.Now;
            ToDateTime_Time_Hour = dateNow.Hour.ToString("00");
            dateNow = DateTime.Now;
            dateNow = dateNow.AddHours(1);
            ToDateTime_Time_ToHour = dateNow.Hour.ToString("00");
            dateNow = DateTime.Now;
            ToDateTime_Time_Munite = dateNow.Minute.ToString("00");
            dateNow = DateTime.Now;
            ToDateTime_Time_ToMunite = dateNow.Minute.ToString("00");

            dateNow = DateTime.Now;
            ToDateTime_Time_Date = dateNow.ToString("yyyy-MM-dd");

            dateNow = DateTime.Now;
            ToDateTime_Time_ToDate = dateNow.ToString("yyyy-MM-dd");
            FileForeGround = "#000000";
            DomainKey = "";
            SelectDayType = "";
            SelectToDayType = "";
            CalendarTypeColor = LanguageResManager.GetBrushValue("ImgRadioButtonDotColor");

            _calendarItem = calendarItem;
            if (_calendarItem != null)
            {
                // Because _calendarItem is already set, this assignment only fills _rowID; reads
                // still go to the model.
                RowID = _calendarItem.RowID;
                Summary = _calendarItem.Summary;
                Description = _calendarItem.Description;
                Location = _calendarItem.Location;
                Url = _calendarItem.Url;
                AllDay = _calendarItem.AllDay;
                StartTimeString = _calendarItem.StartTimeText;
                EndTimeString = _calendarItem.EndTimeText;
            }
        }

        /// <summary>
        /// This is the only constructor that fills serviceCalendarEvent and builds the AM/PM lists,
        /// so only instances made here can use GetStartDateTime, GetEndDateTime and
        /// CreateCalendarEventModel without further setup.
        /// </summary>
        public CalendarItemModel(SyncLibrary.Parsers.Information.Model.CalendarEvent calendarEvent)
        {
            _checkBoxStyle = "AllCBStyle";
            Summary = "";
            Description = "";
            CreationDateText = "";
            FromDate = DateTime.Now;
            ToDate = DateTime.Now;
            StartTimeString = "";
            EndTimeString = "";

            Location = "";
            Url = "";
            pGuid = "";


            BirthdayId = -1;

            DateTime dateNow = DateTime.Now;
            FromDateTime_Time_Hour = dateNow.Hour.ToString();
            FromDateTime_Time_Munite = "";

            dateNow = DateTime.Now;
            ToDateTime_Time_Hour = dateNow.Hour.ToString("00");
            dateNow = DateTime.Now;
            dateNow = dateNow.AddHours(1);
            ToDateTime_Time_ToHour = dateNow.Hour.ToString("00");
            dateNow = DateTime.Now;
            ToDateTime_Time_Munite = dateNow.Minute.ToString("00");
            dateNow = DateTime.Now;
            ToDateTime_Time_ToMunite = dateNow.Minute.ToString("00");

            dateNow = DateTime.Now;
            ToDateTime_Time_Date = dateNow.ToString("yyyy-MM-dd");

            dateNow = DateTime.Now;
            ToDateTime_Time_ToDate = dateNow.ToString("yyyy-MM-dd");
            FileForeGround = "#000000";
            DomainKey = "";
            SelectDayType = "";
            SelectToDayType = "";
            CalendarTypeColor = LanguageResManager.GetBrushValue("ImgRadioButtonDotColor");

            if (calendarEvent != null)
            {
                serviceCalendarEvent = calendarEvent;
                Key = calendarEvent.Key;
                Summary = calendarEvent.Summary;
                Description = calendarEvent.Description;
                Location = calendarEvent.Location;
                RecordEntityName = calendarEvent.RecordEntityName;
                Url = calendarEvent.Url;
                AllDay = calendarEvent.AllDay ? 1 : 0;
                FromDate = calendarEvent.TimeStarted;
                ToDate = calendarEvent.TimeEnded;
                // hh with tt gives a 12-hour clock plus the culture's AM/PM designator, e.g.
                // 14:05:09 becomes "02:05:09 PM" after the date.
                StartTimeString = calendarEvent.TimeStarted.ToString("yyyy-MM-dd hh:mm:ss tt");
                EndTimeString = calendarEvent.TimeEnded.ToString("yyyy-MM-dd hh:mm:ss tt");
                DomainKey = calendarEvent.DomainKey;
                // The lists must exist before CreateCalendarDateTime, which looks up their AM and
                // PM entries for afternoon times.
                CreateDayType();
                CreateCalendarDateTime(calendarEvent.TimeStarted, calendarEvent.TimeEnded);
            }
        }

        /// <summary>
        /// The iCloud event is kept in _icloudCalendarItem. Start and end are read from integer
        /// arrays, and the derived date strings are written back into the source object.
        /// </summary>
        public CalendarItemModel(iCloudCalendarEventModel calendarItem)
        {
            _checkBoxStyle = "AllCBStyle";
            Summary = "";
            Description = "";
            CreationDateText = "";
            FromDate = DateTime.Now;
            ToDate = DateTime.Now;
            StartTimeString = "";
            EndTimeString = "";

            Location = "";
            Url = "";
            pGuid = "";


            BirthdayId = -1;

            DateTime dateNow = DateTime.Now;
            FromDateTime_Time_Hour = dateNow.Hour.ToString();
            FromDateTime_Time_Munite = "";

            dateNow = DateTime.Now;
            ToDateTime_Time_Hour = dateNow.Hour.ToString("00");
            dateNow = DateTime.Now;
            dateNow = dateNow.AddHours(1);
            ToDateTime_Time_ToHour = dateNow.Hour.ToString("00");
            dateNow = DateTime.Now;
            ToDateTime_Time_Munite = dateNow.Minute.ToString("00");
            dateNow = DateTime.Now;
            ToDateTime_Time_ToMunite = dateNow.Minute.ToString("00");

            dateNow = DateTime.Now;
            ToDateTime_Time_Date = dateNow.ToString("yyyy-MM-dd");

            dateNow = DateTime.Now;
            ToDateTime_Time_ToDate = dateNow.ToString("yyyy-MM-dd");
            FileForeGround = "#000000";
            DomainKey = "";
            SelectDayType = "";
            SelectToDayType = "";
            CalendarTypeColor = LanguageResManager.GetBrushValue("ImgRadioButtonDotColor");
            _icloudCalendarItem = calendarItem;
            if (_icloudCalendarItem != null)
            {
                Summary = calendarItem.title;
                CalendarEventDetailModel detailData = null;
                // When detail data exists, description, location and URL come only from it, even
                // if its fields are empty. A detail object that resolves to null leaves the empty
                // defaults in place rather than falling back to the top-level fields.
                if (calendarItem.CalendarDetailData != null)
                {
                    detailData = calendarItem.CalendarDetailData.GetCalendarEventDetailItem();
                    if (detailData != null)
                    {
                        Description = detailData.Description;
                        Location = detailData.location;
                        Url = detailData.Url;
                    }
                }
                else
                {
                    // Without detail data there is no URL here, so the subscribed URL below
                    // becomes the only source of one.
                    Description = calendarItem.description;
                    Location = calendarItem.location;
                }


                if (calendarItem.allDay)
                {
                    AllDay = 1;
                }

                else
                {
                    AllDay = 0;
                }
                // The subscribed URL is used only when the detail URL is null or empty.
                if (string.IsNullOrEmpty(Url))
                    Url = calendarItem.subscribedUrl;

                // A non-empty array is indexed up to position 5, so it needs at least six
                // elements.
                if (calendarItem.startDate != null && calendarItem.startDate.Length > 0)
                {
                    // Element 0 is kept as raw text and is not part of the DateTime built below.
                    StartTimeString = calendarItem.startDate[0].ToString();
                    // Elements 1 to 5 are taken as year, month, day, hour and minute, with seconds
                    // fixed at 0. For example, hour 14 and minute 30 give a start at 14:30, and
                    // out-of-range parts make the DateTime constructor throw.
                    DateTime start = new DateTime(calendarItem.startDate[1], calendarItem.startDate[2], calendarItem.startDate[3], calendarItem.startDate[4], calendarItem.startDate[5], 0);
                    // This writes back into the iCloud model, so the passed-in object is changed
                    // by constructing this wrapper.
                    calendarItem.startDateStr = start.ToString("yyyy-MM-dd");
                    StartDateTime = start;
                }

                if (calendarItem.endDate != null && calendarItem.endDate.Length > 0)
                {
                    EndTimeString = calendarItem.endDate[0].ToString();
                    DateTime end = new DateTime(calendarItem.endDate[1], calendarItem.endDate[2], calendarItem.endDate[3], calendarItem.endDate[4], calendarItem.endDate[5], 0);
                    calendarItem.endDateStr = end.ToString("yyyy-MM-dd");
                    EndDateTime = end;
                }

            }

        }

        /// <summary>
        /// Splits both times into date, 12-hour hour, minute and AM/PM selection. For example, a
        /// start at 14:05 gives hour "02", minute "05" and the PM entry selected, which
        /// GetStartDateTime later joins back as "… 02:05PM".
        /// </summary>
        public void CreateCalendarDateTime(DateTime startDateTime, DateTime endDateTime)
        {

            ToDateTime_Time_Date = startDateTime.ToString("yyyy-MM-dd");
            ToDateTime_Time_ToDate = endDateTime.ToString("yyyy-MM-dd");

            int startHour = startDateTime.Hour;
            int endHour = endDateTime.Hour;
            // The hh format yields 12-hour text, so noon and midnight both give "12"; the AM/PM
            // choice below tells them apart.
            string CreationStart = startDateTime.ToString("hh:mm");
            // The ':' in a custom format is the culture's time separator, so if that separator
            // differs the split is skipped and the seeded values remain.
            if (!string.IsNullOrEmpty(CreationStart) && CreationStart.Contains(":"))
            {
                String[] startStr = CreationStart.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                ToDateTime_Time_Hour = startStr[0];
                ToDateTime_Time_Munite = startStr[1];
            }

            string CreationEnd = endDateTime.ToString("hh:mm");
            if (!string.IsNullOrEmpty(CreationEnd) && CreationEnd.Contains(":"))
            {
                String[] endStr = CreationEnd.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                ToDateTime_Time_ToHour = endStr[0];
                ToDateTime_Time_ToMunite = endStr[1];
            }

            //AMPM选择

            if (startHour >= 12)
            {
                // Only afternoon hours change the lists. For hours below 12 the AM entry keeps the
                // selection CreateDayType gave it, so calling this twice with PM and then AM would
                // leave PM selected.
                SelectDyaType calendarTypeStart = DayTypeList.ToList().Find(d => { return !d.IsAM; });
                calendarTypeStart.IsSelected = true;
                DayTypeList.ToList().Find(d => { return d.IsAM; }).IsSelected = false;
                SelectDayType = calendarTypeStart.DayType;
            }

            // The end list is handled on its own, so a morning start with an evening end selects
            // AM in one list and PM in the other.
            if (endHour >= 12)
            {
                SelectDyaType calendarTypeEnd = DayToTypeList.ToList().Find(d => { return !d.IsAM; });
                calendarTypeEnd.IsSelected = true;
                DayToTypeList.ToList().Find(d => { return d.IsAM; }).IsSelected = false;
                SelectToDayType = calendarTypeEnd.DayType;
            }


        }

        /// <summary>
        /// Rebuilds the start from the bound fields, e.g. date text + " " + "02" + ":" + "05" +
        /// "PM" parsed as 14:05. DateTime.Parse uses the current culture and throws on text it
        /// cannot read, such as empty hour or minute fields.
        /// </summary>
        public DateTime GetStartDateTime()
        {
            // Find returns the first selected entry, so this depends on CreateDayType having
            // filled the list and on one entry being selected.
            SelectDyaType dayType = DayTypeList.ToList().Find(d => { return d.IsSelected; });
            string dayType_str = "";
            if (dayType.IsAM)
            {
                dayType_str = "AM";
            }
            else
            {
                dayType_str = "PM";
            }

            string dateTime_str = ToDateTime_Time_Date + " " + ToDateTime_Time_Hour + ":" + ToDateTime_Time_Munite + dayType_str;
            return DateTime.Parse(dateTime_str);
        }

        /// <summary>
        /// This mirrors GetStartDateTime but uses the end date, hour and minute fields and the
        /// DayToTypeList selection.
        /// </summary>
        public DateTime GetEndDateTime()
        {
            SelectDyaType dayType = DayToTypeList.ToList().Find(d => { return d.IsSelected; });

            string dayType_str = "";
            if (dayType.IsAM)
            {
                dayType_str = "AM";
            }
            else
            {

                dayType_str = "PM";
            }

            string dateTime_str = ToDateTime_Time_ToDate + " " + ToDateTime_Time_ToHour + ":" + ToDateTime_Time_ToMunite + dayType_str;
            return DateTime.Parse(dateTime_str);
        }


        /// <summary>
        /// Reload方法更新Key
        /// </summary>
        public void UpdateCalendarItemModel(SyncLibrary.Parsers.Information.Model.CalendarEvent calendarEvent)
        {
            // Only the display text and the key are refreshed. FromDate, ToDate, the split hour
            // and minute fields, the AM/PM lists and serviceCalendarEvent keep their earlier
            // values.
            if (calendarEvent != null)
            {
                Key = calendarEvent.Key;
                Summary = calendarEvent.Summary;
                Description = calendarEvent.Description;
                Location = calendarEvent.Location;
                RecordEntityName = calendarEvent.RecordEntityName;
                Url = calendarEvent.Url;
                AllDay = calendarEvent.AllDay ? 1 : 0;
                // The long date format has no time part, unlike the date-and-time text set in the
                // CalendarEvent constructor, so after a reload these strings show the date only.
                StartTimeString = calendarEvent.TimeStarted.ToLongDateString();
                EndTimeString = calendarEvent.TimeEnded.ToLongDateString();
            }
        }

        private string _fileForeGround;
        public string FileForeGround
        {
            // The getter always reads the resource value, so the value stored by the setter is
            // never returned; the setter only raises the change notification.
            get { return LanguageResManager.GetResourceValue("RoutineStrFontColor"); }
            set
            {
                _fileForeGround = value;
                OnPropertyChanged("FileForeGround");
            }
        }

        private String _domainKey;
        public String DomainKey
        {
            get { return _domainKey; }
            // Unlike most properties here, setting DomainKey raises no change notification.
            set { _domainKey = value; }
        }

        private ObservableCollection<SelectDyaType> _dayTypeList;
        /// <summary>
        /// Holds the start AM and PM choices; it stays null until CreateDayType runs.
        /// </summary>
        public ObservableCollection<SelectDyaType> DayTypeList
        {
            get { return _dayTypeList; }
            set
            {
                _dayTypeList = value;
                OnPropertyChanged("DayTypeList");
            }
        }

        private ObservableCollection<SelectDyaType> _dayToTypeList;
        public ObservableCollection<SelectDyaType> DayToTypeList
        {
            get { return _dayToTypeList; }
            set
            {
                _dayToTypeList = value;
                OnPropertyChanged("DayToTypeList");
            }
        }

        private String _selectDayType;
        public String SelectDayType
        {
            get { return _selectDayType; }
            set
            {
                _selectDayType = value;
                OnPropertyChanged("SelectDayType");
            }
        }

        private String _selectToDayType;
        public String SelectToDayType
        {
            get { return _selectToDayType; }
            set
            {
                _selectToDayType = value;
                OnPropertyChanged("SelectToDayType");
            }
        }
        private System.Windows.Media.Brush _calendarTypeColor;

        public System.Windows.Media.Brush CalendarTypeColor
        {
            get { return _calendarTypeColor; }
            set { _calendarTypeColor = value; OnPropertyChanged("CalendarTypeColor"); }
        }
        /// <summary>
        /// 创建上下午列表
        /// </summary>
        public void CreateDayType()
        {
            // Builds two independent two-entry lists, one for the start and one for the end, each
            // with AM selected by default. Calling this again replaces both lists and resets any
            // PM selection.
            DayTypeList = new ObservableCollection<SelectDyaType>();
            SelectDyaType caldendarTypeAM = new SelectDyaType();
            caldendarTypeAM.IsSelected = true;
            caldendarTypeAM.IsAM = true;
            caldendarTypeAM.DayType = LanguageResManager.GetResourceValue("icloud_reminder_5");
            DayTypeList.Add(caldendarTypeAM);
            SelectDyaType caldendarTypePM = new SelectDyaType();
            caldendarTypePM.IsSelected = false;
            caldendarTypePM.IsAM = false;
            caldendarTypePM.DayType = LanguageResManager.GetResourceValue("icloud_reminder_6");
            DayTypeList.Add(caldendarTypePM);
            SelectDayType = caldendarTypeAM.DayType;


            DayToTypeList = new ObservableCollection<SelectDyaType>();

            SelectDyaType caldendarToTypeAM = new SelectDyaType();
            caldendarToTypeAM.IsSelected = true;
            caldendarToTypeAM.IsAM = true;
            caldendarToTypeAM.DayType = LanguageResManager.GetResourceValue("icloud_reminder_5");
            DayToTypeList.Add(caldendarToTypeAM);
            SelectDyaType caldendarToTypePM = new SelectDyaType();
            caldendarToTypePM.IsSelected = false;
            caldendarToTypePM.IsAM = false;
            caldendarToTypePM.DayType = LanguageResManager.GetResourceValue("icloud_reminder_6");
            DayToTypeList.Add(caldendarToTypePM);

            // Uses the start list's AM text for the end selection as well; both come from the same
            // resource key, so the text matches the end list's AM entry.
            SelectToDayType = caldendarTypeAM.DayType;

        }

        /// <summary>
        /// 转换日历对象为Http协议对象
        /// </summary>
        /// <returns></returns>
        public HttpCalendarEventModel CreateCalendarEventModel()
        {
           HttpCalendarEventModel httpCalendarEventModel = new HttpCalendarEventModel();
            // Values come from the stored sync event, not from the edited properties, so changes
            // made through this wrapper do not reach the HTTP model.
            SyncLibrary.Parsers.Information.Model.CalendarEvent calendarEvent = this.serviceCalendarEvent;
            httpCalendarEventModel.title = calendarEvent.Summary;
            httpCalendarEventModel.location = calendarEvent.Location;
            httpCalendarEventModel.description = calendarEvent.Description;
            // The value returned by CommonTool is multiplied by 1000 before being stored in
            // dtstart and dtend.
            httpCalendarEventModel.dtstart = CommonTool.Get1970TimeStampFromDate(calendarEvent.TimeStarted) * 1000;
            httpCalendarEventModel.dtend = CommonTool.Get1970TimeStampFromDate(calendarEvent.TimeEnded) * 1000;
            return httpCalendarEventModel;
        }

        /// <summary>
        /// An AM or PM option with its display text. IsAM decides which half of the day the option
        /// stands for, and IsSelected marks the chosen one.
        /// </summary>
        public class SelectDyaType : ViewModelBase
        {
            private String _dayType;

            public String DayType
            {
                get { return _dayType; }
                set
                {
                    _dayType = value;
                    OnPropertyChanged("DayType");
                }
            }
            private bool _isSelected;

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
            private bool _isAM;

            /// <summary>
            /// IsAM raises no change notification; it is only set while CreateDayType builds the
            /// lists.
            /// </summary>
            public bool IsAM
            {
                get { return _isAM; }
                set { _isAM = value; }
            }
        }
    }
}
