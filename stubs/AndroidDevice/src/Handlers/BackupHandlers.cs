// Stands in for the Android phone's companion app: the backup, restore and copy requests of
// Android.Data. A backup answers with a SELLEVEXDevice (protobuf) built from the same records and
// files the other handlers serve; a restore stores the uploaded file (records under ".restore",
// files at their phone path); a copy copies a file on the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using AdHttpCommLibrary.Communicate;
using Android.Support.Utility;
using Google.Protobuf;
using Newtonsoft.Json.Linq;

namespace AndroidDevice.Handlers
{
    public class BackupHandlers : IPhoneHandlers
    {
        public const string RestoreFolder = "/.restore";

        public void Register(PhoneServer server)
        {
            Backup(server, "apk", (r, d) => d.Apk.AddRange(Apps(r)));
            Backup(server, AdHttpRequestURLManager.App, (r, d) => d.App.AddRange(Apps(r)));
            Backup(server, AdHttpRequestURLManager.Audio, (r, d) => d.Audio.AddRange(Files(r, "/Music")));
            Backup(server, AdHttpRequestURLManager.Ringtone, (r, d) => d.Ringtone.AddRange(Files(r, "/Ringtones")));
            Backup(server, AdHttpRequestURLManager.Video, (r, d) => d.Video.AddRange(Files(r, "/Movies")));
            Backup(server, AdHttpRequestURLManager.Book, (r, d) => d.Book.AddRange(Files(r, "/Books")));
            Backup(server, AdHttpRequestURLManager.Document, (r, d) => d.Document.AddRange(Files(r, "/")));
            Backup(server, "zip", (r, d) => d.Zip.AddRange(Files(r, "/").Where(p => FileHandlers.MimeOf(Path.GetExtension(p.Name).TrimStart('.').ToLowerInvariant()) == "COMPRESSED")));
            // The body names the folder as the phone sees it ("/storage/emulated/0/..."); the stand-in's root is that storage.
            Backup(server, "files", (r, d) => d.Files.AddRange(Files(r, "/" + ((string)JObject.Parse(System.Text.Encoding.UTF8.GetString(r.Body))["parentId"] ?? "").Replace("/storage/emulated/0", "").Trim('/'))));
            // Albums are the folders under DCIM; hidden photos (".hidden") are not listed, whatever the isDelete filter says.
            Backup(server, AdHttpRequestURLManager.Photo, (r, d) => d.Album.AddRange(Files(r, "/DCIM").GroupBy(p => FileHandlers.AlbumOf("/DCIM", p.Path))
                .Select(p => { var album = new Album { Name = p.Key }; album.Photo.AddRange(p); return album; })));
            Backup(server, AdHttpRequestURLManager.Contact, (r, d) => d.Contact.AddRange(Contacts(r, AdHttpRequestURLManager.Contact)));
            Backup(server, "simcontact", (r, d) => d.SimContact.AddRange(Contacts(r, "simcontact")));
            // Records are read by field name, as the JSON holds them.
            Backup(server, AdHttpRequestURLManager.CallLog, (r, d) => d.CallContact.AddRange(Records(r, AdHttpRequestURLManager.CallLog).Select(p => new CallContact
            {
                Number = Text(p, "number"), Name = Text(p, "cachedname"), Type = (int)Number(p, "type"), Date = Number(p, "Date"), Duration = Number(p, "duration"),
            })));
            Backup(server, AdHttpRequestURLManager.Calendar, (r, d) => d.Account.AddRange(Records(r, AdHttpRequestURLManager.Calendar).Select(p =>
            {
                var account = new Account { Name = Text(p, "accountName") };
                account.Event.AddRange(Items(p, "calendarEventList").Select(e => new CalendarEvent { Title = Text(e, "title"), Start = Number(e, "dtstart"), End = Number(e, "dtend"), Location = Text(e, "location") }));
                return account;
            })));
            Backup(server, AdHttpRequestURLManager.Sms, (r, d) => d.SmsChat.AddRange(Records(r, AdHttpRequestURLManager.Sms).Select(p =>
            {
                var chat = new SmsChat { Address = p["recipients"] is JArray to ? string.Join(",", to) : Text(p, "recipients") };
                chat.SmsMessage.AddRange(Items(p, "smsList").Select(m => new SmsMessage { Address = Text(m, "address"), Body = Text(m, "body"), Date = Number(m, "date"), Type = (int)Number(m, "type") }));
                return chat;
            })));

            foreach (string category in new[] { AdHttpRequestURLManager.Contact, AdHttpRequestURLManager.CallLog, AdHttpRequestURLManager.Calendar, AdHttpRequestURLManager.Sms, "wifi" })
            {
                string folder = RestoreFolder + "/" + category;
                server.Handle(category, AdHttpRequestURLManager.Restore, r => Save(r, folder));
            }
            server.Handle("file", AdHttpRequestURLManager.Restore, r => Save(r, "/"));
            server.Handle("file", "copy", r =>
            {
                JObject args = JObject.Parse(System.Text.Encoding.UTF8.GetString(r.Body));
                string target = r.Storage.Resolve((string)args["target"]);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(r.Storage.Resolve((string)args["source"]), target, true);
                r.Reply("success");
            });
        }

        private static void Backup(PhoneServer server, string category, Action<PhoneRequest, SELLEVEXDevice> fill)
        {
            server.Handle(category, AdHttpRequestURLManager.Backup, r =>
            {
                var device = new SELLEVEXDevice();
                fill(r, device);
                r.ReplyBytes(device.ToByteArray());
            });
        }

        /// <summary>Stores the body at the phone path "folder/name"; a body shorter than announced (an upload broken off) stores nothing.</summary>
        private static void Save(PhoneRequest r, string folder)
        {
            byte[] body = r.Body;
            if (body.LongLength != r.ContentLength)
            {
                r.Fail(HttpStatusCode.BadRequest);
                return;
            }
            string file = r.Storage.Resolve(folder.TrimEnd('/') + "/" + r.Query("name").Replace('\\', '/').TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, body);
            r.Reply(BaseHttpCommunicate.Success);
        }

        private static IEnumerable<Apk> Apps(PhoneRequest r)
        {
            string dir = r.Storage.Resolve(AppHandlers.AppFolder);
            return !Directory.Exists(dir) ? new Apk[0] : Directory.GetFiles(dir, "*.apk").OrderBy(p => p).Select(p => new Apk
            {
                PackageName = Path.GetFileNameWithoutExtension(p), Name = Path.GetFileNameWithoutExtension(p), Size = new FileInfo(p).Length, Path = r.Storage.ToPhonePath(p),
            });
        }

        private static IEnumerable<MediaFile> Files(PhoneRequest r, string folder)
        {
            return r.Storage.Files(folder).Select(p => new FileInfo(p)).Select(p => new MediaFile
            {
                Id = r.Storage.ToPhonePath(p.FullName), Name = p.Name, Path = r.Storage.ToPhonePath(p.FullName), Size = p.Length, Modified = PhoneStorage.ToMillis(p.LastWriteTime),
            }).ToList();
        }

        private static IEnumerable<Contact> Contacts(PhoneRequest r, string category)
        {
            return Records(r, category).Select(p =>
            {
                var contact = new Contact { Id = Text(p, "id"), Name = p["displayname"] is JObject name ? Text(name, "value") : "" };
                contact.Phone.AddRange(Items(p, "phoneData").Select(v => Text(v, "value")));
                contact.Email.AddRange(Items(p, "emailData").Select(v => Text(v, "value")));
                return contact;
            });
        }

        private static List<JObject> Records(PhoneRequest r, string category)
        {
            return r.Storage.LoadRecords<JObject>(category);
        }

        private static IEnumerable<JObject> Items(JObject record, string name)
        {
            return (record[name] as JArray ?? new JArray()).OfType<JObject>();
        }

        private static string Text(JObject record, string name)
        {
            return record[name]?.ToString() ?? "";
        }

        private static long Number(JObject record, string name)
        {
            double value;
            return double.TryParse(Text(record, name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? (long)value : 0;
        }
    }
}
