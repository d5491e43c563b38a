/*
 * Turns one HttpCalendarDataModel calendar into a bindable model that holds its account, display
 * name, id and a list of event view models. The constructor copies the fields through
 * ToLocalModel. ToLocalModel wraps each event in a CalendarEventViewModel tagged with the
 * calendar's account name and keeps only events whose IsNeedAdd is still true. Cloning rebuilds a
 * model from the same source object, so the clone gets new event view models while sharing that
 * source.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using System;
using System.Collections.Generic;

namespace AndroidTransfer.Model.AndroidModel
{
    public class AndroidCalendarDataModel : AndroidBaseDataModel, ICloneable
    {
        /// <summary>
        /// Null only when the constructor received null data. In that case IsNeedAdd is false and
        /// no fields are filled.
        /// </summary>
        public HttpCalendarDataModel _calendarData;

        private string _accountNameCalendarData;

        private string _displayNameCalendarData;

        private string _idCalendarData;

        private bool? _isCheckedStatu = false;

        private List<CalendarEventViewModel> _calendarEventVM;

        private int _countNumber;

        private string _fileForeGround = "#000000";

        public string AccountNameCalendarData
        {
            get
            {
                return _accountNameCalendarData;
            }

            set
            {
                _accountNameCalendarData = value;
                OnPropertyChanged("AccountNameCalendarData");
            }
        }

        public string DisplayNameCalendarData
        {
            get
            {
                return _displayNameCalendarData;
            }

            set
            {
                _displayNameCalendarData = value;
                OnPropertyChanged("DisplayNameCalendarData");
            }
        }

        public string IdCalendarData
        {
            get
            {
                return _idCalendarData;
            }

            set
            {
                _idCalendarData = value;
            }
        }

        public bool? IsCheckedStatu
        {
            get
            {
                return _isCheckedStatu;
            }

            set
            {
                _isCheckedStatu = value;
                OnPropertyChanged("IsCheckedStatu");
            }
        }

        public List<CalendarEventViewModel> CalendarEventVM
        {
            get
            {
                return _calendarEventVM;
            }

            set
            {
                _calendarEventVM = value;
                OnPropertyChanged("CalendarEventVM");
            }
        }

        public AndroidCalendarDataModel(HttpCalendarDataModel calendarData)
        {
            if (calendarData != null)
            {
                _calendarData = calendarData;
                this.ToLocalModel();
            }
            else
            {
                // A model built from null data is marked so that lists can skip it. Its properties
                // stay at their defaults and CalendarEventVM stays null.
                IsNeedAdd = false;
            }
        }

        public void initCalendarEventVM()
        {
            // A null list stays null and an empty one is left alone; only a non-empty list is
            // cleared. The list is cleared in place, so any other holder of the same list sees it
            // emptied.
            if (_calendarEventVM != null && _calendarEventVM.Count > 0)
            {
                _calendarEventVM.Clear();
            }
        }


        private void ToLocalModel()
        {
            this.AccountNameCalendarData = _calendarData.accountName;
            this.DisplayNameCalendarData = _calendarData.displayName;
            this.IdCalendarData = _calendarData.id;
            // With no source events, CalendarEventVM stays null rather than empty and CountNumber
            // keeps its default of 0.
            if (_calendarData.calendarEventList != null && _calendarData.calendarEventList.Count > 0)
            {
                this.CalendarEventVM = new List<CalendarEventViewModel>();
                foreach(HttpCalendarEventModel calendarEventModel in _calendarData.calendarEventList)
                {
                    CalendarEventViewModel calendarEventViewModel = new CalendarEventViewModel(calendarEventModel);
                    // Events take the account name copied at the top of this method, so those
                    // copies must run before this loop.
                    calendarEventViewModel.AccountName = AccountNameCalendarData;
                    if (calendarEventViewModel.IsNeedAdd)
                    {
                        CalendarEventVM.Add(calendarEventViewModel);
                    }
                }
                // Counts only the kept events. With three source events of which one was built
                // from null data, CountNumber is 2.
                CountNumber = CalendarEventVM.Count;
            }
        }

        public object Clone()
        {
            // With a null _calendarData the clone has IsNeedAdd false and no data, the same as the
            // original.
            return new AndroidCalendarDataModel(_calendarData);
        }

        public string FileForeGround
        {
            get
            {
                return LanguageResManager.GetResourceValue("RoutineStrFontColor");
            }
            set
            {
                _fileForeGround = value;
                OnPropertyChanged("FileForeGround");
            }
        }
        public int CountNumber
        {
            get
            {
                return _countNumber;
            }

            set
            {
                _countNumber = value;
                OnPropertyChanged("CountNumber");
            }
        }

    }
}
