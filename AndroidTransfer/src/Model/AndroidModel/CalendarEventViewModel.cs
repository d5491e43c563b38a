/*
 * Holds one calendar event for binding and editing. It converts between the HttpCalendarEventModel
 * wire model, editable text fields and a CalendarEvent record. ToLocalModel copies the wire model
 * into properties, and setting the start and end stamps formats them as MM/dd/yyyy HH:mm:ss text.
 * Editors change that text (PackageDate splices in typed hours and minutes), and ToServiceModel,
 * GetStartDateTime and GetEndDateTime parse it back with the same pattern. CreateDayType fills two
 * two-entry choice lists for the start and end pickers. Weak language and theme subscriptions
 * refresh a placeholder title and the font colour.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using SyncLibrary.Parsers.Information.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace AndroidTransfer.Model.AndroidModel
{
    public class CalendarEventViewModel : AndroidBaseDataModel
    {

        /// <summary>
        /// Source model set by the data constructor. CreateCalendarEntity and ToServiceModel read
        /// it, so on an instance made with the parameterless constructor both throw
        /// NullReferenceException once they reach it.
        /// </summary>
        public HttpCalendarEventModel _calendarEventModel;

        private string _idCalendarEvent = "";

        private string _accountName = "";

        private string _calendarIdCalendarEvent = "";

        private string _titleCalendarEvent = "";

        private string _descriptionCalendarEvent = "";

        private string _startTimeCalendarEvent = "";

        private string _endTimeCalendarEvent = "";

        private string _fileForeGround = "#000000";

        private long _dtstartCalendarEvent;

        private long _dtendCalendarEvent;

        private bool _isDeletedData; // 判断是否是已经删除的数据

        private string _titleCalendarEventCache = "";

        private string _descriptionCalendarEventCache = "";

        private string _startTimeCalendarEventCache = "";

        private string _endTimeCalendarEventCache = "";

        private string _location = "";

        public string Location
        {
            get
            {
                return _location;
            }

            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        public string IdCalendarEvent
        {
            get
            {
                return _idCalendarEvent;
            }

            set
            {
                _idCalendarEvent = value;
                OnPropertyChanged("IdCalendarEvent");
            }
        }

        /// <summary>
        /// Filled by the owning calendar model after construction, from that calendar's account
        /// name. ToServiceModel does not copy it into the wire model.
        /// </summary>
        public string AccountName
        {
            get
            {
                return _accountName;
            }

            set
            {
                _accountName = value;
                OnPropertyChanged("AccountName");
            }
        }

        public string CalendarIdCalendarEvent
        {
            get
            {
                return _calendarIdCalendarEvent;
            }

            set
            {
                _calendarIdCalendarEvent = value;
                OnPropertyChanged("CalendarIdCalendarEvent");
            }
        }

        public long DtstartCalendarEvent
        {
            get
            {
                return _dtstartCalendarEvent;
            }
            set
            {
                _dtstartCalendarEvent = value;
                if (value == 0)
                {
                    isDefaultStartTime = true;
                    StartTimeCalender = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                }
                // A stamp of more than 13 digits, sign ignored, is not converted: the text becomes
                // the current local time. A 16-digit stamp takes this path. Stamps of 13 or fewer
                // digits, zero included, go through CommonTool.GetDateTimeFromunixStamp.
                if (Math.Abs(value).ToString().Length > 13)
                {
                    if (IsDeletedData)
                    {
                        StartTimeCalender = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else
                    {
                        StartTimeCalender = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                }
                else
                {
                    // Formatted with the MM/dd/yyyy HH:mm:ss pattern that PackageDate,
                    // ToServiceModel and GetStartDateTime rely on. The '/' takes the current
                    // culture's date separator, and the later parses use the same current culture.
                    DateTime dt = CommonTool.GetDateTimeFromunixStamp(value);
                    if (IsDeletedData)
                    {
                        StartTimeCalender = dt.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else
                    {
                        StartTimeCalender = dt.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                }
                OnPropertyChanged("DtstartCalendarEvent");
            }
        }

        public long DtendCalendarEvent
        {
            get
            {
                return _dtendCalendarEvent;
            }

            set
            {
                _dtendCalendarEvent = value;
                if (value == 0)
                {
                    isDefaultEndTime = true;

                    EndTimeCalendarEvent = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                }
                // Works like the start setter: more than 13 digits gives the current time, and
                // anything shorter is converted and formatted as MM/dd/yyyy HH:mm:ss.
                if (Math.Abs(value).ToString().Length > 13)
                {
                    if (IsDeletedData)
                    {
                        EndTimeCalendarEvent = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");

                    }
                    else
                    {
                        EndTimeCalendarEvent = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                }
                else
                {
                    // This text feeds PackageDate, ToServiceModel and GetEndDateTime, which all
                    // expect the MM/dd/yyyy HH:mm:ss shape.
                    DateTime dt = CommonTool.GetDateTimeFromunixStamp(value);
                    if (IsDeletedData)
                    {
                        EndTimeCalendarEvent = dt.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else
                    {
                        EndTimeCalendarEvent = dt.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                }

                OnPropertyChanged("DtendCalendarEvent");
            }
        }

        public string TitleCalendarEvent
        {
            get
            {
                return _titleCalendarEvent;
            }

            set
            {
                // Null becomes a single space, so the stored title is never null. Empty text is
                // kept as given.
                value = value == null ? " " : value;

                _titleCalendarEvent = value;
                OnPropertyChanged("TitleCalendarEvent");
            }
        }

        public string DescriptionCalendarEvent
        {
            get
            {
                return _descriptionCalendarEvent;
            }

            set
            {
                _descriptionCalendarEvent = value;
                OnPropertyChanged("DescriptionCalendarEvent");
            }
        }

        /// <summary>
        /// Start time as MM/dd/yyyy HH:mm:ss text. PackageDate edits characters 11-12 and 14-15 of
        /// it, and ToServiceModel and GetStartDateTime parse it. Any value assigned must keep that
        /// exact shape.
        /// </summary>
        public string StartTimeCalender
        {
            get
            {
                return _startTimeCalendarEvent;
            }

            set
            {
                _startTimeCalendarEvent = value;
                OnPropertyChanged("StartTimeCalender");
            }
        }

        /// <summary>
        /// The ToDateTime_* properties hold the two-digit hour and minute typed for the end time,
        /// and the DateTime_* properties hold those for the start time. PackageDate splices them
        /// into the stored texts.
        /// </summary>
        private string toDateTime_Time_Hour;
        public string ToDateTime_Time_Hour
        {
            get
            {
                return toDateTime_Time_Hour;
            }
            set
            {
                toDateTime_Time_Hour = value;
                OnPropertyChanged("ToDateTime_Time_Hour");
            }
        }

        private string toDateTime_Time_Munite;
        public string ToDateTime_Time_Munite
        {
            get
            {
                return toDateTime_Time_Munite;
            }
            set
            {
                toDateTime_Time_Munite = value;
                OnPropertyChanged("ToDateTime_Time_Munite");
            }
        }
        private string dateTime_Time_Hour;
        public string DateTime_Time_Hour
        {
            get
            {
                return dateTime_Time_Hour;
            }
            set
            {
                dateTime_Time_Hour = value;
                OnPropertyChanged("DateTime_Time_Hour");
            }
        }

        private string dateTime_Time_Munite;
        public string DateTime_Time_Munite
        {
            get
            {
                return dateTime_Time_Munite;
            }
            set
            {
                dateTime_Time_Munite = value;
                OnPropertyChanged("DateTime_Time_Munite");
            }
        }

        /// <summary>
        /// End time in the same MM/dd/yyyy HH:mm:ss shape as StartTimeCalender, with the same rules
        /// from PackageDate, ToServiceModel and GetEndDateTime.
        /// </summary>
        public string EndTimeCalendarEvent
        {
            get
            {
                return _endTimeCalendarEvent;
            }

            set
            {
                _endTimeCalendarEvent = value;
                OnPropertyChanged("EndTimeCalendarEvent");
            }
        }

        public bool IsDeletedData
        {
            get
            {
                return _isDeletedData;
            }

            set
            {
                _isDeletedData = value;
            }
        }

        public string TitleCalendarEventCache
        {
            get
            {
                return _titleCalendarEventCache;
            }

            set
            {
                _titleCalendarEventCache = value;
                OnPropertyChanged("TitleCalendarEventCache");
            }
        }

        public string DescriptionCalendarEventCache
        {
            get
            {
                return _descriptionCalendarEventCache;
            }

            set
            {
                _descriptionCalendarEventCache = value;
                OnPropertyChanged("DescriptionCalendarEventCache");
            }
        }

        public string StartTimeCalendarEventCache
        {
            get
            {
                return _startTimeCalendarEventCache;
            }

            set
            {
                _startTimeCalendarEventCache = value;
                OnPropertyChanged("StartTimeCalendarEventCache");
            }
        }

        public string EndTimeCalendarEventCache
        {
            get
            {
                return _endTimeCalendarEventCache;
            }

            set
            {
                _endTimeCalendarEventCache = value;
                OnPropertyChanged("EndTimeCalendarEventCache");
            }
        }

        /// <summary>
        /// This FileForeGround returns its stored value, not the resource: "#000000" until the
        /// theme handler or a caller sets it.
        /// </summary>
        public string FileForeGround
        {
            get
            {
                return _fileForeGround;
            }
            set
            {
                _fileForeGround = value;
                OnPropertyChanged("FileForeGround");
            }
        }

        /// <summary>
        /// A public field, not a property, so it raises no change notification and cannot serve as
        /// a WPF binding source.
        /// </summary>
        public int AddOrEdit = 0;
        /// <summary>
        /// Text of the chosen entry in DayTypeList. CreateDayType sets it to the text of the first
        /// (IsAM) entry.
        /// </summary>
        public string SelectDayType
        {
            get
            {
                return _selectDayType;
            }

            set
            {
                _selectDayType = value;
                OnPropertyChanged("SelectDayType");
            }
        }
        public ObservableCollection<SelectDyaType> DayToTypeList
        {
            get
            {
                return _dayToTypeList;
            }

            set
            {
                _dayToTypeList = value;
                OnPropertyChanged("DayToTypeList");
            }
        }
        /// <summary>
        /// End-side counterpart of SelectDayType for DayToTypeList. CreateDayType sets it from the
        /// start list's first entry, which has the same resource text as DayToTypeList's first
        /// entry.
        /// </summary>
        public string SelectToDayType
        {
            get
            {
                return _selectToDayType;
            }

            set
            {
                _selectToDayType = value;
                OnPropertyChanged("SelectToDayType");
            }
        }
        public ObservableCollection<SelectDyaType> DayTypeList
        {
            get
            {
                return _dayTypeList;
            }

            set
            {
                _dayTypeList = value;
                OnPropertyChanged("DayTypeList");
            }
        }

        /// <summary>
        /// Set by ToLocalModel when the source title is missing or blank. While it is set, the
        /// language handler re-reads the placeholder title in the new language.
        /// </summary>
        private bool isDefaultTitle;
        private bool isDefaultStartTime;
        private bool isDefaultEndTime;
        private string _selectDayType;
        private string _selectToDayType;
        private ObservableCollection<SelectDyaType> _dayTypeList;
        private ObservableCollection<SelectDyaType> _dayToTypeList;

        /// <summary>
        /// Builds only the choice lists: there is no source model, no subscription, and the time
        /// texts stay empty. GetStartDateTime, GetEndDateTime and ToServiceModel throw
        /// FormatException until the start and end texts are set.
        /// </summary>
        public CalendarEventViewModel()
        {
            CreateDayType();
        }

        /// <summary>
        /// ToLocalModel runs before CreateDayType. With null data neither runs, so IsNeedAdd is
        /// false, both choice lists stay null and the text fields keep their empty defaults.
        /// </summary>
        public CalendarEventViewModel(HttpCalendarEventModel calendarEventModel)
        {
            if (calendarEventModel != null)
            {
                _calendarEventModel = calendarEventModel;
                ToLocalModel();
                CreateDayType();
            }
            else
            {
                IsNeedAdd = false;
            }
            // Subscribed even when data is null. The singleton holds only a weak reference to this
            // instance; each subscription removes itself once the instance has been collected.
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.CalendarEventViewModel_UpdateLanguageEvent());
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.CalendarEventViewModel_SwitchThemeEvent());
        }




        /// <summary>
        /// ios日历的实体转换
        /// </summary>
        /// <returns></returns>
        public CalendarEvent CreateCalendarEntity()
        {
            HttpCalendarEventModel localData = this._calendarEventModel;
            CalendarEvent calendarModel = new CalendarEvent();

            // Text fields are copied straight from the source model, so null values pass through
            // unchanged.
            calendarModel.Summary = localData.title;
            calendarModel.Location = localData.location;
            calendarModel.Description = localData.description;
            #region 时间格式的转换
            long timeStamp_start = 0;
            long timeStp_end = 0;
            // A stamp of more than 13 digits is divided by 10 to the power of its extra digits,
            // which cuts it to 13 digits. For a 16-digit value there are 3 extra digits, roundBy
            // becomes "1000", and 1,234,567,890,123,456 becomes 1,234,567,890,123 because integer
            // division drops the rest. A long has at most 19 digits, so roundBy never exceeds
            // 1,000,000 and fits Convert.ToInt32.
            if (Math.Abs(localData.dtstart).ToString().Length > 13)
            {
                int length = (localData.dtstart.ToString().Length - 13);
                string roundBy = "1";
                for (int i = 0; i < length; i++)
                {
                    roundBy += "0";
                }
                timeStamp_start = localData.dtstart / Convert.ToInt32(roundBy);

            }
            else
            {
                // A stamp of 13 or fewer digits is used unchanged and marks the event AllDay. The
                // end check can set AllDay too, and neither branch clears it, so one short stamp
                // is enough to set it.
                calendarModel.AllDay = true;
                timeStamp_start = localData.dtstart;
            }

            if (Math.Abs(localData.dtend).ToString().Length > 13)
            {
                int length = (localData.dtend.ToString().Length - 13);
                string roundBy = "1";
                for (int i = 0; i < length; i++)
                {
                    roundBy += "0";
                }
                timeStp_end = localData.dtend / Convert.ToInt32(roundBy);
            }
            else
            {
                calendarModel.AllDay = true;
                timeStp_end = localData.dtend;
            }
            DateTime sTime = SqliteDAO.Utility.CommonTool.GetDateTimeFromMiliTimeStamp1970(timeStamp_start);

            // DateTime.Now is only a starting value; both branches below overwrite it.
            DateTime eTime = DateTime.Now;
            // A zero end becomes 23:59:59 on the start's date.
            if (timeStp_end!=0)
            {
                eTime = SqliteDAO.Utility.CommonTool.GetDateTimeFromMiliTimeStamp1970(timeStp_end);
            }
            else
            {
                eTime = new DateTime(sTime.Year, sTime.Month, sTime.Day, 23, 59, 59);
            }

            // Formatting to text and parsing back keeps only whole seconds: 14:05:30.250 becomes
            // "... 14:05:30" and parses to 14:05:30. Parsing uses the current culture, which
            // also produced the text.
            calendarModel.TimeStarted = DateTime.Parse(sTime.ToString("yyyy-MM-dd HH:mm:ss"));
            calendarModel.TimeEnded = DateTime.Parse(eTime.ToString("yyyy-MM-dd HH:mm:ss"));
            #endregion

            // Fixed entity name that tags the record as a calendar event.
            calendarModel.RecordEntityName = "com.apple.calendars.Event";
            return calendarModel;

        }
        public void ToLocalModel()
        {
            // Without a source model nothing is copied, and the properties keep their current
            // values.
            if (_calendarEventModel == null)
            {
                return;
            }
            this.Location = _calendarEventModel.location;
            this.IdCalendarEvent = _calendarEventModel.id;
            this.CalendarIdCalendarEvent = _calendarEventModel.calendarId;
            // Setting the stamps through their properties also fills the start and end texts that
            // PackageDate, ToServiceModel and the Get methods use.
            this.DtstartCalendarEvent = _calendarEventModel.dtstart;
            this.DtendCalendarEvent = _calendarEventModel.dtend;
            // A null, empty or whitespace-only title becomes the localized placeholder and sets
            // isDefaultTitle, so a language change can swap the placeholder. A real title is kept
            // as given.
            if (_calendarEventModel.title == null || string.IsNullOrEmpty(_calendarEventModel.title.Trim()))
            {
                isDefaultTitle = true;
                this.TitleCalendarEvent = LanguageResManager.GetResourceValue("Calender_No_Title");
            }
            else
            {
                this.TitleCalendarEvent = _calendarEventModel.title;
            }

            this.DescriptionCalendarEvent = _calendarEventModel.description;
        }

        public HttpCalendarEventModel ToServiceModel()
        {
            // Creates a new HttpCalendarEventModel from the edited properties and leaves the
            // source model unchanged. Both time texts must be in MM/dd/yyyy HH:mm:ss form, or
            // ParseExact throws FormatException.
            HttpCalendarEventModel calendarEventCacheModel = new HttpCalendarEventModel();
            calendarEventCacheModel.location = Location;
            calendarEventCacheModel.calendarId = this.CalendarIdCalendarEvent;
            // The text is read with the same MM/dd/yyyy HH:mm:ss pattern and culture that wrote
            // it. Local time minus the local-time epoch gives milliseconds (ticks / 10000): at
            // UTC+8, 1970-01-01 09:00 local minus 08:00 gives 3,600,000.
            calendarEventCacheModel.dtstart = (DateTime.ParseExact(this.StartTimeCalender, "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture) - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).Ticks / 10000;
            calendarEventCacheModel.dtend = (DateTime.ParseExact(this.EndTimeCalendarEvent, "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture) - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).Ticks / 10000;
            calendarEventCacheModel.title = this.TitleCalendarEvent;
            calendarEventCacheModel.description = this.DescriptionCalendarEvent;
            // The id comes from the source model, not from IdCalendarEvent.
            calendarEventCacheModel.id = _calendarEventModel.id;

            return calendarEventCacheModel;
        }



        /// <summary>
        /// Re-reads the placeholder only when isDefaultTitle was set by ToLocalModel. Titles that
        /// came from the source model are left as they are.
        /// </summary>
        private void CalendarEventViewModel_UpdateLanguageEvent()
        {
            if (isDefaultTitle)
            {
                this.TitleCalendarEvent = LanguageResManager.GetResourceValue("Calender_No_Title");
            }
        }
        /// <summary>
        /// Pushes the theme's font colour into FileForeGround; the notification it raises makes
        /// bindings pick up the new colour.
        /// </summary>
        private void CalendarEventViewModel_SwitchThemeEvent()
        {
            this.FileForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
        }


        /// <summary>
        /// The text is read with the MM/dd/yyyy HH:mm:ss pattern and culture that wrote it;
        /// ParseExact throws FormatException on text of any other shape.
        /// </summary>
        internal DateTime GetStartDateTime()
        {
            return DateTime.ParseExact(this.StartTimeCalender, "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture);
        }

        internal DateTime GetEndDateTime()
        {
            // Same parse as GetStartDateTime, applied to the end text; text of any other shape
            // throws FormatException.
            return DateTime.ParseExact(this.EndTimeCalendarEvent, "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture);
        }
        public void CreateDayType()
        {
            // Each call replaces both lists with new collections, so bindings are notified and
            // earlier selections are lost. In each list the first entry is the selected IsAM one
            // and the second the unselected non-AM one. Both labels come from language resources
            // read at call time.
            DayTypeList = new ObservableCollection<SelectDyaType>();
            SelectDyaType select = new SelectDyaType();
            select.IsSelected = true;
            select.IsAM = true;
            select.DayType = LanguageResManager.GetResourceValue("icloud_reminder_5");
            DayTypeList.Add(select);
            SelectDyaType select1 = new SelectDyaType();
            select1.IsSelected = false;
            select1.IsAM = false;
            select1.DayType = LanguageResManager.GetResourceValue("icloud_reminder_6");
            DayTypeList.Add(select1);
            SelectDayType = select.DayType;

            DayToTypeList = new ObservableCollection<SelectDyaType>();
            SelectDyaType select2 = new SelectDyaType();
            select2.IsSelected = true;
            select2.IsAM = true;
            select2.DayType = LanguageResManager.GetResourceValue("icloud_reminder_5");
            DayToTypeList.Add(select2);
            SelectDyaType select3 = new SelectDyaType();
            select3.IsSelected = false;
            select3.IsAM = false;
            select3.DayType = LanguageResManager.GetResourceValue("icloud_reminder_6");
            DayToTypeList.Add(select3);
            // The end default takes its text from the start list's first entry. Both use the same
            // resource key, so the text matches DayToTypeList's first entry.
            SelectToDayType = select.DayType;
        }

        public void PackageDate()
        {
            // Positions follow the MM/dd/yyyy HH:mm:ss shape: characters 11-12 hold the hour and
            // 14-15 the minute. Remove(11, 2).Insert(11, "14") turns text ending 09:30:00 into
            // text ending 14:30:00, keeping the date and seconds. The stored text must already be
            // at least 16 characters long, or Remove throws ArgumentOutOfRangeException.
            if (!string.IsNullOrEmpty(DateTime_Time_Hour) && DateTime_Time_Hour.Length > 1)
            {
                StartTimeCalender = StartTimeCalender.Remove(11, 2).Insert(11, DateTime_Time_Hour);
            }
            // Null, empty and one-character inputs are ignored, which leaves that part of the time
            // unchanged.
            if (!string.IsNullOrEmpty(DateTime_Time_Munite) && DateTime_Time_Munite.Length > 1)
            {
                StartTimeCalender = StartTimeCalender.Remove(14, 2).Insert(14, DateTime_Time_Munite);
            }
            // The end text is spliced the same way from the ToDateTime_* inputs, independently of
            // the start.
            if (!string.IsNullOrEmpty(ToDateTime_Time_Hour) && ToDateTime_Time_Hour.Length > 1)
            {
                EndTimeCalendarEvent = EndTimeCalendarEvent.Remove(11, 2).Insert(11, ToDateTime_Time_Hour);
            }
            if (!string.IsNullOrEmpty(ToDateTime_Time_Munite) && ToDateTime_Time_Munite.Length > 1)
            {
                EndTimeCalendarEvent = EndTimeCalendarEvent.Remove(14, 2).Insert(14, ToDateTime_Time_Munite);
            }


        }

        /// <summary>
        /// One entry of a start or end choice list: its display text, whether it is selected, and
        /// whether it is the IsAM entry. DayType and IsSelected notify bindings; IsAM is set by
        /// CreateDayType and raises no notification.
        /// </summary>
        public class SelectDyaType : ViewModelBase
        {
            private string _dayType;
            private bool _isSelected;
            private bool _isAM;

            public string DayType
            {
                get
                {
                    return _dayType;
                }

                set
                {
                    _dayType = value;
                    OnPropertyChanged("DayType");
                }
            }

            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }

                set
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            public bool IsAM
            {
                get
                {
                    return _isAM;
                }

                set
                {
                    _isAM = value;
                }
            }
        }
    }
}
