// SyncLibrary's calendar service of an iOS device (its callers name it
// CalrivioPodLib.Parsers.Information.Service.Service_Calendar): the com.apple.Calendars data class,
// whose calendar records are the domains and whose event records point at their calendar.
using SyncLibrary.Parsers.Information.Interface;
using SyncLibrary.Parsers.Information.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncLibrary.Parsers.Information.Service
{
    /// <summary>
    /// Calendar records are only read, as domains; every write here builds an event record, which
    /// is linked to its calendar through DomainKey.
    /// </summary>
    public class Service_Calendar : InformationService, IServiceCalendar
    {
        public delegate void AddCalendarHandler(string message);
        /// <summary>Raised with the event's summary for each event an insert sends.</summary>
        public event AddCalendarHandler AddCalendarEvent;

        private const string CalendarEntityName = "com.apple.calendars.Calendar";
        private const string EventEntityName = "com.apple.calendars.Event";

        protected override string DataClass { get { return "com.apple.Calendars"; } }

        public bool OpenCalendarService()
        {
            return OpenService();
        }

        public void CloseCalendarService()
        {
            CloseService();
        }

        /// <summary>
        /// Returns the IsSyncRefused result unchanged.
        /// </summary>
        public bool CheckCalendarValid()
        {
            return IsSyncRefused();
        }

        public object getCalendarObject()
        {
            return this;
        }

        /// <summary>The device's calendars; ColorComponents are read when the record holds them.</summary>
        public List<CalendarDomainEvent> QueryCalendarTypes()
        {
            var calendars = PullRecords(CalendarEntityName);
            // A null pull gives null instead of an empty list, so a null result is distinct from a
            // device with no calendars.
            if (calendars == null)
            {
                return null;
            }
            return calendars.Select(p => new CalendarDomainEvent
            {
                KeyID = p.Key,
                DomainName = GetString(p.Value, "title"),
                ColorComponents = p.Value.ContainsKey("color") && p.Value["color"] is List<object>
                    ? ((List<object>)p.Value["color"]).Select(Convert.ToDouble).ToList() : null
            }).ToList();
        }

        public List<CalendarEvent> QueryCalendar()
        {
            var events = PullRecords(EventEntityName);
            if (events == null)
            {
                return null;
            }
            // An event links to its calendar as a list, and only the first link becomes DomainKey,
            // or null when there is none; missing start or end dates become DateTime.MinValue.
            return events.Select(p => new CalendarEvent
            {
                Key = p.Key,
                DomainKey = GetLinks(p.Value, "calendar").FirstOrDefault(),
                RecordEntityName = EventEntityName,
                Summary = GetString(p.Value, "summary"),
                Location = GetString(p.Value, "location"),
                Description = GetString(p.Value, "description"),
                Url = GetString(p.Value, "url"),
                AllDay = GetBool(p.Value, "all day"),
                TimeStarted = GetDate(p.Value, "start date") ?? DateTime.MinValue,
                TimeEnded = GetDate(p.Value, "end date") ?? DateTime.MinValue
            }).ToList();
        }

        public bool InsertCalendars(List<CalendarEvent> events)
        {
            List<CalendarEvent> inserted = new List<CalendarEvent>();
            Dictionary<string, string> remap = PushRecords(events, (changes, calendarEvent) =>
            {
                // Each inserted event loses any key it had, so AddRecord gives it a new id and it
                // is sent as a new record even when it was copied from a device event.
                calendarEvent.Key = null;
                AddRecord(changes, calendarEvent);
                AddCalendarEvent?.Invoke(calendarEvent.Summary);
            }, inserted);
            foreach (CalendarEvent calendarEvent in inserted)
            {
                // After the push, each new id is passed through Remapped with the map that
                // PushRecords returned.
                calendarEvent.Key = Remapped(remap, calendarEvent.Key);
            }
            return remap != null;
        }

        /// <summary>Sends the changed events; allEvents is the caller's full list, already holding the changes.</summary>
        public bool ModifyCalendars(List<CalendarEvent> events, List<CalendarEvent> allEvents)
        {
            // Each changed event is rebuilt whole through AddRecord, so every field is sent and
            // not just the changed ones; an event without a key gets a new id.
            return PushRecords(events, AddRecord) != null;
        }

        public bool DeleteCalendars(List<CalendarEvent> events)
        {
            // Events without a key are left out, and a repeated key makes ToDictionary throw
            // before anything is sent.
            Dictionary<string, object> changes = events.Where(e => e.Key != null).ToDictionary(e => e.Key, e => (object)null);
            return PushChanges(changes) != null;
        }

        private static void AddRecord(Dictionary<string, object> changes, CalendarEvent calendarEvent)
        {
            calendarEvent.Key = calendarEvent.Key ?? MobileSyncClient.NewRecordId();
            Dictionary<string, object> r = NewRecord(EventEntityName);
            Set(r, "summary", calendarEvent.Summary);
            Set(r, "location", calendarEvent.Location);
            Set(r, "description", calendarEvent.Description);
            Set(r, "url", calendarEvent.Url);
            // AllDay and both dates are always written, so an event whose dates were never set is
            // sent with DateTime.MinValue.
            r["all day"] = calendarEvent.AllDay;
            r["start date"] = calendarEvent.TimeStarted;
            r["end date"] = calendarEvent.TimeEnded;
            // Without a DomainKey, the event is sent with no calendar link.
            if (calendarEvent.DomainKey != null)
            {
                r["calendar"] = new List<object> { calendarEvent.DomainKey };
            }
            changes[calendarEvent.Key] = r;
        }
    }
}
