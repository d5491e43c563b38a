using SyncLibrary;
using SyncLibrary.Parsers.Information;
using SyncLibrary.Parsers.Information.Model;
using SyncLibrary.Parsers.Information.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper.Plist;
using Xunit;

namespace SyncLibrary.Tests
{
    using ContactInfoCategoryEnum = SyncLibrary.Parsers.Information.ContactInfoCategoryEnum;

    /// <summary>
    /// A device's sync service as the DeviceLink protocol has it: records by id, new computer ids
    /// remapped to device ids (links too), deleted records sent as the empty parameter. Messages go
    /// through binary plists both ways, as over the wire.
    /// </summary>
    internal class ScriptedSyncDevice
    {
        public readonly Dictionary<string, object> Records = new Dictionary<string, object>();
        public readonly List<List<object>> Sent = new List<List<object>>();
        public bool Refuses;
        private readonly Queue<byte[]> replies = new Queue<byte[]>();
        /// <summary>
        /// Ids handed to new records start at D100, which is why inserted keys start with "D".
        /// </summary>
        private int nextId = 100;

        public MobileSyncClient Link()
        {
            // The version reply is queued before the client exists, so the client's first read
            // finds it.
            Reply("DLMessageVersionExchange", 300, 100);
            // Reading from an empty queue returns null instead of blocking.
            return new MobileSyncClient(Send, () => replies.Count == 0 ? null : PListReadWrite.readPlist(replies.Dequeue()), null);
        }

        private void Reply(params object[] message)
        {
            replies.Enqueue(PListReadWrite.writeBinary(message.ToList()));
        }

        private bool Send(object message)
        {
            // The round trip through a binary plist gives the same types the wire would, such as
            // List<object> for arrays.
            List<object> m = (List<object>)PListReadWrite.readPlist(PListReadWrite.writeBinary(message));
            Sent.Add(m);
            // The data class is the second element when a message has one.
            string dataClass = m.Count > 1 ? m[1] as string : null;
            switch ((string)m[0])
            {
                case "DLMessageVersionExchange":
                    Reply("DLMessageDeviceReady");
                    break;
                case "SDMessageSyncDataClassWithDevice":
                    if (Refuses)
                        Reply("SDMessageRefuseToSyncDataClassWithComputer", dataClass, "iCloud");
                    else
                        Reply("SDMessageSyncDataClassWithComputer", dataClass, "anchor", m[3], "SDSyncTypeSlow", 106);
                    break;
                case "SDMessageGetAllRecordsFromDevice":
                    Reply("SDMessageProcessChanges", dataClass, Records, false, MobileSyncClient.EmptyParameter);
                    break;
                case "DLMessagePing":
                    // A ping is answered for Contacts whatever class is being synced. Only the
                    // message name is checked.
                    Reply("SDMessageDeviceReadyToReceiveChanges", "com.apple.Contacts");
                    break;
                case "SDMessageProcessChanges":
                    Dictionary<string, object> changes = (Dictionary<string, object>)m[2];
                    // Only ids the device doesn't hold, and that are not deletions, get new device
                    // ids. Deletions keep the id they name.
                    Dictionary<string, object> remap = changes.Keys.Where(k => !Records.ContainsKey(k) && !MobileSyncClient.EmptyParameter.Equals(changes[k]))
                        .ToDictionary(k => k, k => (object)("D" + nextId++));
                    foreach (KeyValuePair<string, object> change in changes)
                    {
                        string id = remap.ContainsKey(change.Key) ? (string)remap[change.Key] : change.Key;
                        // A value that is not a dictionary is a deletion and removes the record.
                        Dictionary<string, object> record = change.Value as Dictionary<string, object>;
                        if (record == null)
                        {
                            Records.Remove(id);
                            continue;
                        }
                        // List fields are links. They are remapped so that a value inserted with a
                        // new contact points at the contact's device id. ToList avoids changing
                        // the dictionary while it is being enumerated.
                        foreach (string field in record.Keys.ToList().Where(f => record[f] is List<object>))
                            record[field] = ((List<object>)record[field]).Select(l => remap.ContainsKey((string)l) ? remap[(string)l] : l).ToList();
                        Records[id] = record;
                    }
                    // The client learns its new keys from this remap reply.
                    Reply("SDMessageRemapRecordIdentifiers", dataClass, remap);
                    break;
                case "SDMessageFinishSessionOnDevice":
                    Reply("SDMessageDeviceFinishedSession", dataClass);
                    break;
            }
            return true;
        }
    }

    public class InformationServiceTests
    {
        /// <summary>
        /// The fields come as name/value pairs, so an odd count throws.
        /// </summary>
        private static Dictionary<string, object> Record(string entity, params object[] fields)
        {
            Dictionary<string, object> record = new Dictionary<string, object> { { MobileSyncClient.RecordEntityNameKey, entity } };
            for (int i = 0; i < fields.Length; i += 2)
                record[(string)fields[i]] = fields[i + 1];
            return record;
        }

        private static T Open<T>(T service, ScriptedSyncDevice device) where T : InformationService
        {
            MobileSyncClient link = device.Link();
            // The version exchange has to succeed before the service can be opened on the link.
            Assert.True(link.VersionExchange());
            service.OpenService(link);
            return service;
        }

        [Fact]
        public void ContactsAreReadWithTheValuesThatPointAtThem()
        {
            ScriptedSyncDevice device = new ScriptedSyncDevice();
            device.Records["1"] = Record("com.apple.contacts.Contact", "first name", "Ann", "last name", "Lee", "birthday", new DateTime(1990, 5, 1, 0, 0, 0, DateTimeKind.Utc));
            device.Records["2"] = Record("com.apple.contacts.Phone Number", "value", "555-0100", "type", "mobile", "contact", new List<object> { "1" });
            device.Records["3"] = Record("com.apple.contacts.Street Address", "city", "Oslo", "contact", new List<object> { "1" });
            // This email points at contact 9, which does not exist, so it must not be attached to
            // anyone.
            device.Records["4"] = Record("com.apple.contacts.Email Address", "value", "x@example.org", "contact", new List<object> { "9" });

            Service_Contact service = Open(new Service_Contact(), device);
            ContactEntity contact = service.QueryContacts().Single();

            Assert.Equal("Ann", contact.FirstName);
            // The birthday is stored in UTC, so it is compared after converting back to UTC.
            Assert.Equal(new DateTime(1990, 5, 1), contact.Birthday.Value.ToUniversalTime().Date);
            Assert.Equal("555-0100", contact.PhoneNumberList.Single().Value);
            Assert.Equal("1", contact.PhoneNumberList[0].ContactKey);
            Assert.Equal(ContactInfoCategoryEnum.address, contact.AddressLit.Single().ContactCategory);
            Assert.Empty(contact.EmailAddressList);
            Assert.Equal("SDMessageFinishSessionOnDevice", device.Sent.Last()[0]);
        }

        [Fact]
        public void InsertedContactsTakeTheDeviceIdsAndDeleteSendsTheirValuesToo()
        {
            ScriptedSyncDevice device = new ScriptedSyncDevice();
            Service_Contact service = Open(new Service_Contact(), device);
            List<string> names = new List<string>();
            service.AddContactEvent += names.Add;
            ContactEntity contact = new ContactEntity { FirstName = "Bo" };
            contact.EmailAddressList.Add(new ContactKeyValueEntity { Value = "bo@example.org", ContactCategory = ContactInfoCategoryEnum.email });

            // Both the contact and its email are new, so each gets a device id. The email's
            // contact link must carry the contact's new id.
            ContactEntity inserted = service.InsertContacts(new List<ContactEntity> { contact }).Single();

            Assert.Equal(new[] { "Bo" }, names);
            Assert.StartsWith("D", inserted.Key);
            Dictionary<string, object> email = (Dictionary<string, object>)device.Records[inserted.EmailAddressList[0].Key];
            Assert.Equal("com.apple.contacts.Email Address", email[MobileSyncClient.RecordEntityNameKey]);
            Assert.Equal(new List<object> { inserted.Key }, email["contact"]);

            Assert.True(service.DeleteContacts(new List<ContactEntity> { inserted }));
            // Deleting the contact must also delete its email, leaving the device empty.
            Assert.Empty(device.Records);
        }

        [Fact]
        public void ARefusedDataClassCountsAsSyncedByICloudAndGivesNoRecords()
        {
            ScriptedSyncDevice device = new ScriptedSyncDevice { Refuses = true };
            Service_Note service = Open(new Service_Note(), device);

            // A refusal counts as a valid state because iCloud syncs the class. It still gives no
            // records and rejects inserts.
            Assert.True(service.CheckNoteValid());
            Assert.Null(service.QueryNotes());
            Assert.False(service.InsertNotes(new List<Note> { new Note { Subject = "s" } }));
        }

        [Fact]
        public void CalendarEventsKeepTheirCalendarAndChangesAreWrittenBack()
        {
            ScriptedSyncDevice device = new ScriptedSyncDevice();
            device.Records["c1"] = Record("com.apple.calendars.Calendar", "title", "Home");
            device.Records["e1"] = Record("com.apple.calendars.Event", "summary", "Dentist", "all day", true,
                "start date", new DateTime(2020, 1, 2, 9, 0, 0, DateTimeKind.Utc), "calendar", new List<object> { "c1" });
            Service_Calendar service = Open(new Service_Calendar(), device);

            Assert.Equal("Home", service.QueryCalendarTypes().Single().DomainName);
            CalendarEvent calendarEvent = service.QueryCalendar().Single();
            Assert.Equal("c1", calendarEvent.DomainKey);
            Assert.True(calendarEvent.AllDay);

            calendarEvent.Summary = "Doctor";
            Assert.True(service.ModifyCalendars(new List<CalendarEvent> { calendarEvent }, null));
            Assert.Equal("Doctor", ((Dictionary<string, object>)device.Records["e1"])["summary"]);
            // The event is rewritten under its existing id, so no record is added.
            Assert.Equal(2, device.Records.Count);
        }

        [Fact]
        public void BookmarksInANewFolderPointAtTheFolderTheDeviceKeeps()
        {
            ScriptedSyncDevice device = new ScriptedSyncDevice();
            Service_Bookmark service = Open(new Service_Bookmark(), device);
            Bookmark folder = new Bookmark { Key = Bookmark.GetBookmarkKey(), Name = "News", IsFolder = true };
            // The page's parent is the folder's computer key. Both are sent in one batch so the
            // device remaps the link.
            Bookmark page = new Bookmark { Key = Bookmark.GetBookmarkKey(), Name = "Paper", Url = "https://news.example/", ParentKeys = { folder.Key } };

            Assert.True(service.InsertBookmarks(new List<Bookmark> { folder, page }));
            // Link queues a fresh version reply, so a second session can be opened on the same
            // device.
            List<Bookmark> read = Open(new Service_Bookmark(), device).QueryBookmarks();

            Bookmark readFolder = read.Single(b => b.IsFolder);
            // The device assigned a new id, so this equality holds only if InsertBookmarks wrote
            // that id back into folder.Key.
            Assert.Equal(folder.Key, readFolder.Key);
            Assert.Equal(new[] { readFolder.Key }, read.Single(b => !b.IsFolder).ParentKeys);
        }
    }
}
