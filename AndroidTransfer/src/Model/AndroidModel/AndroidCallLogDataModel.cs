/*
 * Wraps one call-log record received over HTTP in a bindable entry for WPF views. The constructor
 * copies the record's fields through the property setters, so each assignment raises a change
 * notification and fills derived values: Duration sets DurationTxt, and Type picks a language
 * resource key and image resources, which in turn set TypeTxt. A language-change callback later
 * re-resolves the displayed type text. Entries can hold child entries of the same type, and Date
 * is read as milliseconds both as a number and as display text.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.Utilities;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace AndroidTransfer.Model.AndroidModel
{
    public class AndroidCallLogDataModel : AndroidBaseDataModel
    {
        private HttpCallLogModel _callmodel;
        private string _id;
        private string _date;
        private string _number;
        private string _type;
        private string _cachedname;
        private string _duration;
        private string _typeTextKey;
        /// <summary>
        /// Counts the child entries in CallmodelList, not anything in the wrapped record.
        /// </summary>
        public int Childcount
        {
            get { return CallmodelList.Count; }
        }

        public HttpCallLogModel Callmodel
        {
            get { return _callmodel; }
            set { _callmodel = value; }
        }

        public double VOffset
        {
            get { return _voffset; }
            set { _voffset = value; }
        }

        /// <summary>
        /// Starts at -1 until a caller assigns an offset; VOffset raises no change notification.
        /// </summary>
        private double _voffset=-1;
        /// <summary>
        /// Holds child entries of this same type; it starts empty, so Childcount is 0 until a
        /// caller fills or replaces it.
        /// </summary>
        private ObservableCollection<AndroidCallLogDataModel> callmodellist =
           new ObservableCollection<AndroidCallLogDataModel>();
        private bool? _isselectcachedname = false;
        private string _binddate = DateTime.Now.Millisecond.ToString();

        /// <summary>
        /// A null record leaves every field at its default and clears the inherited IsNeedAdd flag;
        /// a non-null record is copied through the property setters by ToLocalModel.
        /// </summary>
        public AndroidCallLogDataModel(HttpCallLogModel callmodel)
        {
            if (callmodel != null)
            {
                Callmodel = callmodel;
                ToLocalModel();
            }
            else
            {
                IsNeedAdd = false;
            }

            // The notification singleton holds only a weak reference to this entry; the
            // subscription removes itself once the entry has been collected.
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.AndroidCallLogDataModel_UpdateLanguageEvent());
        }

        /// <summary>
        /// Values longer than two characters lose their last two characters, and the shorter value
        /// goes back through the Type setter, which runs the mapping again. Other values keep Type
        /// and only re-read TypeTxt for the stored key, whatever isChangeText holds; for example,
        /// "10" has length 2 and takes this second branch.
        /// </summary>
        private void AndroidCallLogDataModel_UpdateLanguageEvent()
        {
            if (Type != null && Type.Length > 2)
            {
                Type=Type.Remove(Type.Length-2,2);
            }
            else
            {
                if (!string.IsNullOrEmpty(TypeTextKey))
                {
                    TypeTxt = LanguageResManager.GetResourceValue(TypeTextKey);
                }
                
            }
           
        }

        /// <summary>
        /// When false, assigning TypeTextKey stores the key but leaves TypeTxt as it was.
        /// </summary>
        public bool isChangeText=true;

        /// <summary>
        /// Raises a change notification for whatever property name the caller passes, such as the
        /// image properties whose own setters raise none.
        /// </summary>
        public void ChangeCallLogImage(string changeKey)
        {
            OnPropertyChanged(changeKey);
        }
        public ObservableCollection<AndroidCallLogDataModel> CallmodelList
        {
            get { return callmodellist; }
            set
            {
                callmodellist = value;
            }
        }

        /// <summary>
        /// long.Parse throws on a null or non-numeric Date instead of returning a default.
        /// </summary>
        public long Data_Long
        {
            get
            {
                return long.Parse(Date);
            }
        }
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Date
        {
            get { return _date; }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
            }

        }

        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanged("Number");
            }
        }

        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                // Both images start as the no-phone resources; only codes "1" and "2" replace them
                // below, so every other code keeps them.
                ItemImageNormal = LanguageResManager.GetResourceValue("MoveToiOS_CallLog_nophone");
                ItemImageSelect = LanguageResManager.GetResourceValue("MoveToiOS_CallLog_nophone2");
                switch (value)
                {
                    // Codes "0", "1" and "20" share the same text key, but only "1" also gets its
                    // own images.
                    case "0": TypeTextKey = "Analysis_View_MediaData_CallType_1";
                        break;
                    case "1":
                        TypeTextKey = "Analysis_View_MediaData_CallType_1";
                        ItemImageNormal = LanguageResManager.GetResourceValue("MoveToiOS_CallLog_in");
                        ItemImageSelect = LanguageResManager.GetResourceValue("MoveToiOS_CallLog_in2");
                        break;
                    case "2":
                        TypeTextKey = "Analysis_View_MediaData_CallType_2";
                        ItemImageNormal = LanguageResManager.GetResourceValue("MoveToiOS_CallLog_out");
                        ItemImageSelect = LanguageResManager.GetResourceValue("MoveToiOS_CallLog_out2");
                        break;
                    case "3":   TypeTextKey = "Analysis_View_MediaData_CallType_3";
                        break;
                    case "4":   TypeTextKey = "Analysis_View_MediaData_CallType_4";
                        break;
                    case "5":   TypeTextKey = "Analysis_View_MediaData_CallType_5";
                        break;
                    case "6":   TypeTextKey = "Analysis_View_MediaData_CallType_6";
                        break;
                    case "10":  TypeTextKey = "Analysis_View_MediaData_CallType_10";
                        break;
                    case "20":  TypeTextKey = "Analysis_View_MediaData_CallType_1";
                        break;
                    // Any unlisted code, including null, falls back to the CallType_3 text and is
                    // written to the log.
                    default:    TypeTextKey = "Analysis_View_MediaData_CallType_3";
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("There is no type match Call type:{0}", value));
                        break;
                }
                OnPropertyChanged("Type");
            }
        }
        public string TypeTextKey
        {
            get { return _typeTextKey; }
            set
            {
                _typeTextKey = value;
                // Resolving the key here keeps TypeTxt in step with each new key, unless
                // isChangeText is false or the key is empty.
                if(isChangeText && !string.IsNullOrEmpty(value))
                {
                    this.TypeTxt = LanguageResManager.GetResourceValue(value);
                }
               
            }
        }
        private string _typeTxt = "";

        public string TypeTxt
        {
            get { return _typeTxt; }
            set { _typeTxt = value; OnPropertyChanged("TypeTxt"); }
        }
        public string Cachedname
        {
            get { return _cachedname; }
            set
            {
                // A null name is stored as a single space, so bound text never receives null.
                value = value == null ? " " : value;
                _cachedname = value;
                OnPropertyChanged("Cachedname");
            }
        }

        public string Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                // Convert.ToInt64 gives 0 for a null string and throws on non-numeric text, so a
                // bad duration stops the assignment before _duration changes or any notification
                // is raised.
                DurationTxt = CommonTool.GetTimeString(Convert.ToInt64(value));
                OnPropertyChanged("Duration");
            }
        }

        private string _durationTxt = "";
        public string DurationTxt
        {
            get { return _durationTxt; }
            set { _durationTxt = value; OnPropertyChanged("DurationTxt"); }
        }
        public bool? IsSelectCachedName
        {
            get { return _isselectcachedname; }
            set
            {
                _isselectcachedname = value;
                OnPropertyChanged("IsSelectCachedName");
            }
        }

        public string Binddate
        {
            get
            {
                // Date holds milliseconds since the Unix epoch, and the division keeps whole
                // seconds; for example, "1500" becomes 1 and "999" becomes 0.
                long time =long.Parse(Date);
                time = time / 1000;
                // A value under one second counts as no date; it skips the conversion and returns
                // the stored string instead.
                if (time != 0)
                {
                    // The seconds are added to the UTC 1970 base, then the local offset at that time is applied.
                    // The result is DateTime's default string for the current culture.
                    return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time).ToLocalTime() + "";

                }
                // Setting Binddate only matters for that case, since any date of at least one
                // second is always converted instead.
                return _binddate;
            }
            set
            {
                _binddate = value;
                OnPropertyChanged("Binddate");
            }
        }

        /// <summary>
        /// Runs only from the constructor, which has already checked the record for null.
        /// </summary>
        private void ToLocalModel()
        {
            if (Callmodel == null)
                return;
            Id = Callmodel.id;
            Date = Callmodel.Date;
            Number = Callmodel.number;
            Cachedname = Callmodel.cachedname;
            Duration = Callmodel.duration;
            // Type goes through its setter like the others, which also sets TypeTextKey, TypeTxt
            // and both image names.
            Type = Callmodel.type;
        }

        private bool _isDeletedData;
        public bool IsDeletedData
        {
            get
            {
                return _isDeletedData;
            }
            set { _isDeletedData = value; }
        }
        private string _imageConvertProperty;
        public string ImageConvertProperty
        {
            get
            {
                return _imageConvertProperty;
            }
            set
            {
                _imageConvertProperty = value;
                OnPropertyChanged("ImageConvertProperty");
            }
        }

        private string _itemImageNormal;
        public string ItemImageNormal
        {
            get { return _itemImageNormal; }
            // Neither image setter raises a change notification; callers refresh bindings through
            // ChangeCallLogImage.
            set { _itemImageNormal = value; }
        }

        private string _itemImageSelect;
        public string ItemImageSelect
        {
            get { return _itemImageSelect; }
            set { _itemImageSelect = value; }
        }

        /// <summary>
        /// Defaults to Visible, the enum's zero value, while the selected image below starts
        /// Collapsed.
        /// </summary>
        private Visibility _normalImageVisibility;
        public Visibility NormalImageVisibility
        {
            get { return _normalImageVisibility; }
            set
            {
                _normalImageVisibility = value; OnPropertyChanged("NormalImageVisibility");
            }
        }
        private Visibility _selectedImageVisibility=Visibility.Collapsed;
        public Visibility SelectedImageVisibility
        {
            get { return _selectedImageVisibility; }
            set
            {
                _selectedImageVisibility= value;
                OnPropertyChanged("SelectedImageVisibility");
            }
        }

        private ImageSource _contactImage;

        public ImageSource ContactImage
        {
            get { return _contactImage; }
            set { _contactImage = value; OnPropertyChanged("ContactImage"); }
        }
    }
}
