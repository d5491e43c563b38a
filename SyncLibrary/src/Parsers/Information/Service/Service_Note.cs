// SyncLibrary's note service of an iOS device (its callers name it
// CalrivioPodLib.Parsers.Information...Service_Note): the com.apple.Notes data class.
using SyncLibrary.Parsers.Information.Interface;
using SyncLibrary.Parsers.Information.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncLibrary.Parsers.Information.Service
{
    /// <summary>
    /// Notes are single records with no links, so an insert only has to remap each note's own key.
    /// </summary>
    public class Service_Note : InformationService, IServiceNote, INoteBase
    {
        public delegate void AddNoteCompleteHandler(string noteTitle);
        /// <summary>Raised with the note's subject for each note an insert sends.</summary>
        public event AddNoteCompleteHandler AddNoteCompleteEvent;

        private const string NoteEntityName = "com.apple.notes.Note";

        protected override string DataClass { get { return "com.apple.Notes"; } }

        public bool OpenNoteService()
        {
            return OpenService();
        }

        public void CloseNoteService()
        {
            CloseService();
        }

        public bool CheckNoteValid()
        {
            // Returns the IsSyncRefused result unchanged.
            return IsSyncRefused();
        }

        public object getNoteObject()
        {
            return this;
        }

        public List<Note> QueryNotes()
        {
            var notes = PullRecords(NoteEntityName);
            if (notes == null)
            {
                return null;
            }
            // Missing created or modified dates come back as DateTime.MinValue, which is the value
            // AddRecord treats as never set.
            return notes.Select(p => new Note
            {
                NoteKey = p.Key,
                Subject = GetString(p.Value, "subject"),
                Content = GetString(p.Value, "content"),
                DateCreated = GetDate(p.Value, "dateCreated") ?? DateTime.MinValue,
                DateModified = GetDate(p.Value, "dateModified") ?? DateTime.MinValue
            }).ToList();
        }

        public bool InsertNotes(List<Note> notes)
        {
            List<Note> inserted = new List<Note>();
            Dictionary<string, string> remap = PushRecords(notes, (changes, note) =>
            {
                // Each note's key is cleared, so AddRecord assigns a new id and the note is sent
                // as a new record.
                note.NoteKey = null;
                AddRecord(changes, note);
                AddNoteCompleteEvent?.Invoke(note.Subject);
            }, inserted);
            foreach (Note note in inserted)
            {
                // The ids assigned above are passed through Remapped with the map that PushRecords
                // returned.
                note.NoteKey = Remapped(remap, note.NoteKey);
            }
            return remap != null;
        }

        public bool ModifyNotes(List<Note> notes)
        {
            // Notes keep their keys and are rewritten whole, which also sets dateModified to now.
            return PushRecords(notes, AddRecord) != null;
        }

        public bool DeleteNotes(List<Note> notes)
        {
            // Notes without a key are skipped, and a repeated key makes ToDictionary throw before
            // any change is sent.
            return PushChanges(notes.Where(n => n.NoteKey != null).ToDictionary(n => n.NoteKey, n => (object)null)) != null;
        }

        private static void AddRecord(Dictionary<string, object> changes, Note note)
        {
            note.NoteKey = note.NoteKey ?? MobileSyncClient.NewRecordId();
            Dictionary<string, object> r = NewRecord(NoteEntityName);
            Set(r, "subject", note.Subject);
            Set(r, "content", note.Content);
            // Content is always labelled as plain text, whatever it holds.
            r["contentType"] = "text/plain";
            // An unset creation date, DateTime.MinValue, is replaced by the current local time;
            // dateModified is always stamped now, so every insert or modify moves it.
            r["dateCreated"] = note.DateCreated == DateTime.MinValue ? DateTime.Now : note.DateCreated;
            r["dateModified"] = DateTime.Now;
            changes[note.NoteKey] = r;
        }
    }
}
