// Stands in for the Android phone's companion app: contacts, call logs, messages and calendars,
// kept as JSON lists in the stand-in's storage; imports add records (with new ids; a message's parts
// point at their uploaded attachments), edits replace them by id, deletes remove them, erase clears
// the category.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Contact;
using AdHttpCommLibrary.Communicate.SMS;
using AdHttpCommLibrary.Model;

namespace AndroidDevice.Handlers
{
    public class RecordHandlers : IPhoneHandlers
    {
        public void Register(PhoneServer server)
        {
            RegisterRecords<HttpContactModel>(server, AdHttpRequestURLManager.Contact, p => p.id, (p, id) => p.id = p.rowContactId = id, p => p.displayname?.value);
            RegisterRecords<HttpCallLogModel>(server, AdHttpRequestURLManager.CallLog, p => p.id, (p, id) => p.id = id, p => p.number + "|" + p.Date);
            RegisterRecords<HttpThreadsEntity>(server, AdHttpRequestURLManager.Sms, p => p.id.ToString(), (p, id) => { p.id = int.Parse(id); PointAtAttachments(p); }, p => p.threadsname);

            // Contact photos are kept as files; their name is the id the contact refers to.
            server.Handle(AdHttpRequestURLManager.Contact, HttpContact.HeadImage, r =>
            {
                string id = Guid.NewGuid().ToString("N");
                SaveBase64(r, ".contacts", id + ".jpg", r.Args.name);
                r.Reply(id);
            });

            // Messages: delete keys "id:THREAD", "id:SMS", "id:MMS"; attachments are files.
            server.Handle(AdHttpRequestURLManager.Sms, AdHttpRequestURLManager.Delete, r =>
            {
                List<string> keys = r.Args.ids ?? new List<string>();
                List<HttpThreadsEntity> threads = r.Storage.LoadRecords<HttpThreadsEntity>(AdHttpRequestURLManager.Sms);
                List<string> deleted = new List<string>();
                foreach (string key in keys)
                {
                    string[] parts = key.Split(':');
                    int removed = parts.Length > 1 && parts[1] == "THREAD"
                        ? threads.RemoveAll(p => p.id.ToString() == parts[0])
                        : threads.Sum(t => t.smsList == null ? 0 : t.smsList.RemoveAll(p => p._id == parts[0]));
                    if (removed > 0) deleted.Add(key);
                }
                r.Storage.SaveRecords(AdHttpRequestURLManager.Sms, threads);
                r.Reply(deleted);
            });
            server.Handle(AdHttpRequestURLManager.Sms, HttpSMS.UploadAttachment, r =>
            {
                AdHttpRequestBody args = r.Args;
                string name = Guid.NewGuid().ToString("N") + Path.GetExtension(args.name ?? string.Empty);
                SaveBase64(r, ".attachments", name, args.path);
                r.Reply(name);
            });
            server.Handle(AdHttpRequestURLManager.Sms, HttpSMS.Attachment, r =>
            {
                r.ReplyFile(r.Storage.Resolve("/.attachments/" + Path.GetFileName(r.Args.path)));
            });

            RegisterCalendar(server);
        }

        /// <summary>The parts of an imported message name the attachments uploaded before it: they point at those files</summary>
        private static void PointAtAttachments(HttpThreadsEntity thread)
        {
            foreach (HttpPartModel part in (thread.smsList ?? new List<HttpSMSModel>()).SelectMany(p => p.partList ?? new List<HttpPartModel>()).Where(p => !string.IsNullOrEmpty(p.name)))
            {
                part.attachmentUrl = "/.attachments/" + part.name;
            }
        }

        private static void SaveBase64(PhoneRequest r, string folder, string name, string base64)
        {
            string dir = r.Storage.Resolve("/" + folder);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), Convert.FromBase64String(base64));
        }

        /// <summary>query, import (distinct skips records of a known key), edit, delete, erase of a JSON list</summary>
        public static void RegisterRecords<T>(PhoneServer server, string category, Func<T, string> getId, Action<T, string> setId, Func<T, string> key)
        {
            server.Handle(category, AdHttpRequestURLManager.Query, r => r.Reply(r.Storage.LoadRecords<T>(category)));
            server.Handle(category, AdHttpRequestURLManager.Import, r =>
            {
                List<T> records = r.Storage.LoadRecords<T>(category);
                foreach (T item in r.Json<List<T>>())
                {
                    if (r.Distinct && records.Any(p => key(p) == key(item)))
                    {
                        continue;
                    }
                    setId(item, r.Storage.NextId(records.Select(getId)).ToString());
                    records.Add(item);
                }
                r.Storage.SaveRecords(category, records);
                r.Reply(BaseHttpCommunicate.Success);
            });
            server.Handle(category, AdHttpRequestURLManager.Edit, r =>
            {
                List<T> records = r.Storage.LoadRecords<T>(category);
                foreach (T item in r.Json<List<T>>())
                {
                    int index = records.FindIndex(p => getId(p) == getId(item));
                    if (index < 0)
                    {
                        r.Fail(System.Net.HttpStatusCode.NotFound);
                        return;
                    }
                    records[index] = item;
                }
                r.Storage.SaveRecords(category, records);
                r.Reply(BaseHttpCommunicate.Success);
            });
            server.Handle(category, AdHttpRequestURLManager.Delete, r =>
            {
                List<string> ids = r.Args.ids ?? new List<string>();
                List<T> records = r.Storage.LoadRecords<T>(category);
                List<string> deleted = records.Select(getId).Where(ids.Contains).ToList();
                records.RemoveAll(p => ids.Contains(getId(p)));
                r.Storage.SaveRecords(category, records);
                r.Reply(deleted);
            });
            server.Handle(category, AdHttpRequestURLManager.Erase, r =>
            {
                r.Storage.SaveRecords(category, new List<T>());
                r.Reply(BaseHttpCommunicate.Success);
            });
        }

        /// <summary>Calendars with their events; imported events go to the calendar of their calendarId.</summary>
        private static void RegisterCalendar(PhoneServer server)
        {
            string category = AdHttpRequestURLManager.Calendar;
            Func<PhoneRequest, List<HttpCalendarDataModel>> load = r => r.Storage.LoadRecords<HttpCalendarDataModel>(category);
            server.Handle(category, AdHttpRequestURLManager.Query, r => r.Reply(load(r)));
            server.Handle(category, AdHttpRequestURLManager.Import, r =>
            {
                List<HttpCalendarDataModel> calendars = load(r);
                List<HttpCalendarEventModel> events = calendars.SelectMany(p => p.calendarEventList ?? new List<HttpCalendarEventModel>()).ToList();
                foreach (HttpCalendarEventModel item in r.Json<List<HttpCalendarEventModel>>())
                {
                    if (r.Distinct && events.Any(p => p.title == item.title && p.dtstart == item.dtstart))
                    {
                        continue;
                    }
                    HttpCalendarDataModel calendar = calendars.FirstOrDefault(p => p.id == item.calendarId);
                    if (calendar == null)
                    {
                        calendar = new HttpCalendarDataModel { id = item.calendarId ?? "1", displayName = "Phone", accountName = "Phone", calendarEventList = new List<HttpCalendarEventModel>() };
                        calendars.Add(calendar);
                    }
                    item.calendarId = calendar.id;
                    item.id = r.Storage.NextId(events.Select(p => p.id)).ToString();
                    events.Add(item);
                    (calendar.calendarEventList = calendar.calendarEventList ?? new List<HttpCalendarEventModel>()).Add(item);
                }
                r.Storage.SaveRecords(category, calendars);
                r.Reply(BaseHttpCommunicate.Success);
            });
            server.Handle(category, AdHttpRequestURLManager.Edit, r =>
            {
                List<HttpCalendarDataModel> calendars = load(r);
                foreach (HttpCalendarEventModel item in r.Json<List<HttpCalendarEventModel>>())
                {
                    List<HttpCalendarEventModel> list = calendars.Select(p => p.calendarEventList).FirstOrDefault(p => p != null && p.Any(e => e.id == item.id));
                    if (list == null)
                    {
                        r.Fail(System.Net.HttpStatusCode.NotFound);
                        return;
                    }
                    list[list.FindIndex(e => e.id == item.id)] = item;
                }
                r.Storage.SaveRecords(category, calendars);
                r.Reply(BaseHttpCommunicate.Success);
            });
            server.Handle(category, AdHttpRequestURLManager.Delete, r =>
            {
                List<string> ids = r.Args.ids ?? new List<string>();
                List<HttpCalendarDataModel> calendars = load(r);
                List<string> deleted = new List<string>();
                foreach (HttpCalendarDataModel calendar in calendars.Where(p => p.calendarEventList != null))
                {
                    deleted.AddRange(calendar.calendarEventList.Where(p => ids.Contains(p.id)).Select(p => p.id));
                    calendar.calendarEventList.RemoveAll(p => ids.Contains(p.id));
                }
                r.Storage.SaveRecords(category, calendars);
                r.Reply(deleted);
            });
            server.Handle(category, AdHttpRequestURLManager.Erase, r =>
            {
                List<HttpCalendarDataModel> calendars = load(r);
                calendars.ForEach(p => p.calendarEventList = new List<HttpCalendarEventModel>());
                r.Storage.SaveRecords(category, calendars);
                r.Reply(BaseHttpCommunicate.Success);
            });
        }
    }
}
