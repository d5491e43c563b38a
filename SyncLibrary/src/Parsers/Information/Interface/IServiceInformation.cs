// SyncLibrary's information services of an iOS device (its callers name the namespaces
// CalrivioPodLib.Parsers.Information.Interface and .Factory): contacts, calendars, notes and
// bookmarks, each opened on the IPod set in devicePod. getXObject gives the service behind the
// interface, for its progress event and its isSkip flag.
using SyncLibrary.Parsers.Information.Model;
using System.Collections.Generic;

namespace SyncLibrary.Parsers.Information.Interface
{
    public interface IServiceContact
    {
        IPod devicePod { get; set; }
        bool OpenContactService();
        void CloseContactService();
        /// <summary>True when iCloud syncs the contacts, so the device does not give them here.</summary>
        bool CheckIsIcloudOpen();
        List<ContactEntity> QueryContacts();
        /// <summary>The contacts the device took, with their new keys.</summary>
        List<ContactEntity> InsertContacts(List<ContactEntity> contacts);
        bool ModifyContacts(List<ContactEntity> contacts);
        bool DeleteContacts(List<ContactEntity> contacts);
        object getContactObject();
    }

    public interface IServiceCalendar
    {
        IPod devicePod { get; set; }
        bool OpenCalendarService();
        void CloseCalendarService();
        /// <summary>True when iCloud syncs the calendars.</summary>
        bool CheckCalendarValid();
        List<CalendarEvent> QueryCalendar();
        bool InsertCalendars(List<CalendarEvent> events);
        bool ModifyCalendars(List<CalendarEvent> events, List<CalendarEvent> allEvents);
        bool DeleteCalendars(List<CalendarEvent> events);
        object getCalendarObject();
    }

    public interface INoteBase
    {
        List<Note> QueryNotes();
    }

    public interface IServiceNote
    {
        IPod devicePod { get; set; }
        bool OpenNoteService();
        void CloseNoteService();
        /// <summary>True when iCloud syncs the notes.</summary>
        bool CheckNoteValid();
        bool InsertNotes(List<Note> notes);
        bool ModifyNotes(List<Note> notes);
        bool DeleteNotes(List<Note> notes);
        object getNoteObject();
    }

    public interface IServiceBookmark
    {
        IPod devicePod { get; set; }
        bool OpenBookmarkService();
        void CloseBookmarkService();
        /// <summary>True when iCloud syncs the bookmarks.</summary>
        bool CheckBookmarkValid();
        List<Bookmark> QueryBookmarks();
        bool InsertBookmarks(List<Bookmark> bookmarks);
        bool ModifyBookmarks(List<Bookmark> bookmarks);
        bool DeleteBookmarks(List<Bookmark> bookmarks);
        object getBookmarkObject();
    }
}
