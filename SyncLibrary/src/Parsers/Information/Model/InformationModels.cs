// SyncLibrary's calendar, note and bookmark records of an iOS device (its callers name the
// namespace CalrivioPodLib.Parsers.Information.Model).
using System;
using System.Collections.Generic;

namespace SyncLibrary.Parsers.Information.Model
{
    /// <summary>A calendar of the device; ColorComponents are its red, green, blue and alpha.</summary>
    public class CalendarDomainEvent
    {
        public string KeyID { get; set; }
        public string DomainName { get; set; }
        public List<double> ColorComponents { get; set; }
    }

    public class CalendarEvent
    {
        public string Key { get; set; }
        /// <summary>The KeyID of the event's calendar.</summary>
        public string DomainKey { get; set; }
        public string RecordEntityName { get; set; } = "com.apple.calendars.Event";
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public bool AllDay { get; set; }
        public DateTime TimeStarted { get; set; }
        public DateTime TimeEnded { get; set; }
    }

    public class Note
    {
        public string NoteKey { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        /// <summary>Gives the note a new key, so it is written as a new record.</summary>
        public void UpdateNoteKey()
        {
            NoteKey = Guid.NewGuid().ToString("N");
        }
    }

    public class Bookmark
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public bool IsFolder { get; set; }
        public List<string> ParentKeys { get; set; } = new List<string>();

        /// <summary>A new key, unique among the bookmarks being built.</summary>
        public static string GetBookmarkKey()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
