/*
 * Wraps one calendar domain record for display in a checkable list, turning its four color
 * components into a brush and exposing its key and name. The constructor stores the record and
 * works out the color once. The other properties are bound values that raise change notifications,
 * and ChildCount keeps ChildCountText in step with it.
 */
using System;
using System.Windows.Media;
using AndroidTransfer.Utilities;
using SyncLibrary.Parsers.Information.Model;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class CalendarDomainViewModel : ViewModelBase
    {
        /// <summary>
        /// Source record. KeyID and Title read straight from it, and the constructor dereferences
        /// it, so it must be non-null.
        /// </summary>
        private CalendarDomainEvent _calendarDomain;
        private int _childCount;
        private string _keyID = "";
        private string _title = "";
        /// <summary>
        /// Default dot brush, kept whenever the record carries no usable color.
        /// </summary>
        private Brush _colorType = LanguageResManager.GetBrushValue("ImgRadioButtonDotColor");
        private bool? _isCheck = false;
        private string _checkBoxStyle = "AllCBStyle";
        private string _fileForeGround = "#000000";
        private string _childCountText = "--";

        public CalendarDomainViewModel(CalendarDomainEvent calendarDomain)
        {
            _calendarDomain = calendarDomain;
            SetCalendarTypeColor();
        }

        /// <summary>
        /// Components are read in R, G, B, A order but passed to FromArgb with alpha first, so
        /// [255, 0, 0, 128] gives a half-transparent red. Only a list of exactly four entries is
        /// considered; any other count leaves the default brush in place.
        /// </summary>
        private void SetCalendarTypeColor()
        {
            if (_calendarDomain.ColorComponents != null &&
                _calendarDomain.ColorComponents.Count == 4)
            {
                // The -1 start values act as a marker. If any conversion throws, the components
                // not yet converted stay negative, and the check below falls back to the default
                // brush.
                int rvalue = -1;
                int gvalue = -1;
                int bvalue = -1;
                int alvalue = -1;
                try
                {
                    rvalue = Convert.ToInt32(_calendarDomain.ColorComponents[0]);
                    gvalue = Convert.ToInt32(_calendarDomain.ColorComponents[1]);
                    bvalue = Convert.ToInt32(_calendarDomain.ColorComponents[2]);
                    alvalue = Convert.ToInt32(_calendarDomain.ColorComponents[3]);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Convert calendar domain color exception:" + ex.Message);
                }
                if (rvalue < 0 || gvalue < 0 || bvalue < 0 || alvalue < 0)
                {
                    ColorType = LanguageResManager.GetBrushValue("ImgRadioButtonDotColor");
                    return;
                }
                // A value above 255 makes Convert.ToByte throw. The exception is logged and
                // ColorType keeps what it held, which here is the initializer's default brush.
                try
                {

                    var red = Convert.ToByte(rvalue);
                    var green = Convert.ToByte(gvalue);
                    var blue = Convert.ToByte(bvalue);
                    var alpha = Convert.ToByte(alvalue);
                    ColorType = new SolidColorBrush(Color.FromArgb(alpha, red, green, blue));
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Convert calendar domain solidcolorbrush exception:" + ex.Message);
                }
            }
        }

        public string KeyID
        {
            get { return _calendarDomain.KeyID; }
            set { _keyID = value; }
        }

        public string Title
        {
            get { return _calendarDomain.DomainName; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public Brush ColorType
        {
            get { return this._colorType; }
            set
            {
                this._colorType = value;
                this.OnPropertyChanged("ColorType");
            }
        }

        public bool? IsCheck
        {
            get { return this._isCheck; }
            set
            {
                this._isCheck = value;
                this.OnPropertyChanged("IsCheck");
            }
        }

        public string CheckBoxStyle
        {
            get { return this._checkBoxStyle; }
            set
            {
                this._checkBoxStyle = value;
                this.OnPropertyChanged("CheckBoxStyle");
            }
        }

        public string FileForeGround
        {
            get
            {
                return LanguageResManager.GetResourceValue("RoutineStrFontColor");
            }
            set
            {
                this._fileForeGround = value;
                this.OnPropertyChanged("FileForeGround");
            }
        }


        public string ChildCountText
        {
            get { return this._childCountText; }
            set
            {
                this._childCountText = value;
                OnPropertyChanged("ChildCountText");
            }
        }

        public int ChildCount
        {
            get { return this._childCount; }
            set
            {
                this._childCount = value;

                // Zero shows as "--", the same text the field starts with; any other value, such
                // as 12, shows as "12".
                if (value == 0)
                {
                    ChildCountText = "--";
                }
                else
                {
                    this.ChildCountText = value.ToString();
                }
            }
        }

    }
}
