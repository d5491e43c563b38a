using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DeviceRecoverDLL.RecoveryDevice;
using DeviceRecoverDLL.RecoveryDevice.App;
using DeviceRecoverDLL.RecoveryDevice.Calendar;
using DeviceRecoverDLL.RecoveryDevice.CallHistory;
using DeviceRecoverDLL.RecoveryDevice.Contact;
using DeviceRecoverDLL.RecoveryDevice.Message;
using DeviceRecoverDLL.RecoveryDevice.Notes;
using DeviceRecoverDLL.RecoveryDevice.Viber;
using DeviceRecoverDLL.RecoveryDevice.Voicemail;
using DeviceRecoverDLL.RecoveryDevice.WhatsApp;
using DeviceRecoverDLL.Utility;
using FormatHelpers.Calendar;
using iTextSharp.text.pdf;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper.Tool;
using Xunit;

namespace DeviceRecoverDLL.Tests
{
    /// <summary>
    /// RecoveryCaches and InfoHelpSingle are process-wide, so the tests share one class and run
    /// one after another.
    /// </summary>
    public class DeviceRecoverDLLTests : IDisposable
    {
        private const string ContactDbKey = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        private readonly string _root;
        private readonly string _exportDir;

        public DeviceRecoverDLLTests()
        {
            _root = Path.Combine(Path.GetTempPath(), "drtests_" + Guid.NewGuid().ToString("N"));
            _exportDir = Path.Combine(_root, "export");
            Directory.CreateDirectory(_exportDir);
            RecoveryCaches cache = RecoveryCaches.CreateInstence();
            cache.CleanCaches();
            cache.SaveRecoveryPath = _exportDir;
            cache.FreeItem = 100;
        }

        public void Dispose()
        {
            RecoveryCaches.CreateInstence().CleanCaches();
            try { Directory.Delete(_root, true); } catch (Exception) { }
        }

        private static CallHistoryDataDAL CallHistory()
        {
            CallHistoryDataDAL dal = new CallHistoryDataDAL(new Version(12, 0));
            dal.CallHistoryList = new List<CallHistoryModel>
            {
                new CallHistoryModel { Name = "Alice", Address = "+15550001", DateText = "2020-01-02 10:00:00", DurationText = "00:01:05", IsSelected = true },
                new CallHistoryModel { Name = "Bob", Address = "+15550002", DateText = "2020-01-03 11:00:00", DurationText = "00:00:09", IsSelected = false }
            };
            return dal;
        }

        private static ContactDALModel Contact(string first, string last, string phone)
        {
            return new ContactDALModel
            {
                FirstName = first,
                LastName = last,
                ContactName = first + " " + last,
                IsSelected = true,
                ContactDetailList = new List<ContactDetailModel>
                {
                    new ContactDetailModel { ContentType = ContactContentType.PhoneNumber, Label = "_$!<Mobile>!$_", Value = phone }
                }
            };
        }

        private static ContactDataDAL Contacts(params ContactDALModel[] contacts)
        {
            return new ContactDataDAL(new Version(12, 0)) { ContactItemList = contacts.ToList() };
        }

        [Fact]
        public void CallHistoryHtmlExport_WritesOnePagePerSelectedContact()
        {
            Assert.True(new CallHistoryRecover(CallHistory(), RecoveryFormat.HTML).StartRecoveryData());

            string html = File.ReadAllText(Path.Combine(_exportDir, "Alice.html"));
            Assert.Contains("<table>", html);
            Assert.Contains("<td>+15550001</td>", html);
            Assert.Contains("00:01:05", html);
            Assert.False(File.Exists(Path.Combine(_exportDir, "Bob.html")));
        }

        [Fact]
        public void CallHistoryTextExport_WritesTheCallRows()
        {
            Assert.True(new CallHistoryRecover(CallHistory(), RecoveryFormat.TEXT).StartRecoveryData());

            string text = File.ReadAllText(Path.Combine(_exportDir, "Alice.txt"));
            Assert.Contains("Number\tType\tCall Time\tDuration", text);
            Assert.Contains("+15550001\t", text);
            Assert.Contains("2020-01-02 10:00:00\t00:01:05", text);
        }

        [Fact]
        public void CallHistoryExports_FileACallWithNoNameUnderItsNumber()
        {
            string backup = Path.Combine(_root, "backup");
            CreateDatabase(Path.Combine(backup, "5a", "5a4935c78a5255723f707230a451d79c540d2741"),
                "CREATE TABLE ZCALLRECORD(Z_PK INTEGER PRIMARY KEY, ZADDRESS VARCHAR, ZANSWERED INTEGER, ZCALLTYPE INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZORIGINATED INTEGER, ZREAD INTEGER, ZLOCATION VARCHAR, ZISO_COUNTRY_CODE VARCHAR, ZUNIQUE_ID VARCHAR, ZNAME VARCHAR, ZNUMBER_AVAILABILITY INTEGER);" +
                "INSERT INTO ZCALLRECORD VALUES(1,'+15550002',1,1,600000000,9,0,1,NULL,'us','U1',NULL,0);");
            CallHistoryDataDAL dal = new CallHistoryDataDAL(new Version(12, 0));
            Assert.True(dal.InitNormalDataBase(backup));
            Assert.True(dal.QueryDataBaseData());
            dal.CallHistoryList.ForEach(c => c.IsSelected = true);

            Assert.True(new CallHistoryRecover(dal, RecoveryFormat.HTML).StartRecoveryData());
            Assert.True(new CallHistoryRecover(dal, RecoveryFormat.TEXT).StartRecoveryData());

            Assert.Contains("<td>+15550002</td>", File.ReadAllText(Path.Combine(_exportDir, "+15550002.html")));
            Assert.Contains("+15550002\t", File.ReadAllText(Path.Combine(_exportDir, "+15550002.txt")));
        }

        [Fact]
        public void ContactVcfExport_WritesOneCardPerContact()
        {
            ContactRecover recover = new ContactRecover(Contacts(Contact("Ann", "Lee", "+1555123")), RecoveryFormat.VCF);
            Assert.True(recover.StartRecoveryData());

            string[] card = File.ReadAllLines(Path.Combine(_exportDir, "Ann Lee.vcf"));
            Assert.Equal("BEGIN:VCARD", card.First());
            Assert.Contains("N:Lee;Ann;;;", card);
            Assert.Contains("TEL;type=Mobile:+1555123", card);
            Assert.Equal("END:VCARD", card.Last());
            Assert.Equal(1, recover.SuccessCount);
        }

        [Fact]
        public void ContactExport_UnregisteredCopyStopsAtTheFreeItemCount()
        {
            RecoveryCaches.CreateInstence().FreeItem = 1;
            ContactRecover recover = new ContactRecover(Contacts(Contact("Ann", "Lee", "+1555123"), Contact("Bo", "Ma", "+1555999")), RecoveryFormat.VCF);
            Assert.True(recover.StartRecoveryData());

            Assert.Single(Directory.GetFiles(_exportDir, "*.vcf"));
            Assert.False(File.Exists(Path.Combine(_exportDir, "Bo Ma.vcf")));
        }

        [Fact]
        public void ContactGoogleCsvExport_WritesHeadAndOneRowPerContact()
        {
            Assert.True(new ContactRecover(Contacts(Contact("Ann", "Lee", "+1555123")), RecoveryFormat.CSV_Google).StartRecoveryData());

            string[] lines = File.ReadAllLines(Path.Combine(_exportDir, "Contact.csv"));
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("Name,Given Name,Additional Name,Family Name", lines[0]);
            Assert.Contains("Phone 1 - Value", lines[0]);
            Assert.StartsWith("Ann Lee,Ann,,Lee,", lines[1]);
            Assert.EndsWith("Mobile,+1555123", lines[1]);

            // The general layout quotes a value that holds a comma, and only such a value.
            ContactDALModel acme = Contact("Ann", "Lee", "+1555123");
            acme.Company = "Acme, Inc.";
            Assert.True(new ContactRecover(Contacts(acme), RecoveryFormat.CSV).StartRecoveryData());
            Assert.StartsWith("Ann,Lee, ,\"Acme, Inc.\", ,", File.ReadAllLines(Path.Combine(_exportDir, "Contact-1.csv"))[1]);
        }

        [Fact]
        public void CalendarIcsExport_WritesOneCalendarFilePerParent()
        {
            CalendarRecover recover = new CalendarRecover(new CalendarDataDAL(new Version(12, 0)), RecoveryFormat.ICS);
            recover.icsDatas = new List<IcsDataModel>
            {
                new IcsDataModel { ParentKeyID = "1", ParentKeyName = "Work", Summary = "Planning, week 2", StartDate = new DateTime(2021, 3, 1, 9, 0, 0, DateTimeKind.Utc), EndDate = new DateTime(2021, 3, 1, 10, 0, 0, DateTimeKind.Utc) },
                new IcsDataModel { ParentKeyID = "1", ParentKeyName = "Work", Summary = "Review", StartDate = new DateTime(2021, 3, 2, 9, 0, 0, DateTimeKind.Utc), EndDate = new DateTime(2021, 3, 2, 9, 30, 0, DateTimeKind.Utc) }
            };
            Assert.True(recover.StartRecoveryData());

            string[] ics = File.ReadAllLines(Path.Combine(_exportDir, "Work.ics"));
            Assert.Equal("BEGIN:VCALENDAR", ics.First());
            Assert.Equal("END:VCALENDAR", ics.Last());
            Assert.Equal(2, ics.Count(l => l == "BEGIN:VEVENT"));
            Assert.Contains("SUMMARY:Planning\\, week 2", ics);
            Assert.Contains("DTSTART:20210301T090000Z", ics);
            Assert.Equal(2, recover.SuccessCount);
        }

        private static SMSDataDAL Messages()
        {
            SMSChatModel chat = new SMSChatModel { ContactName = "Ann", IsSelected = true };
            chat.MsgModelList = new List<MessageModel>
            {
                new MessageModel { MsgText = "Hello there", IsSent = 1, MsgDate = 600000000, MsgDateText = "2020-01-05 10:00:00", IsSelected = true },
                new MessageModel { MsgText = "Hi <Ann>", IsSent = 0, MsgDate = 600000100, MsgDateText = "2020-01-05 10:01:40", IsSelected = true }
            };
            return new SMSDataDAL(new Version(12, 0)) { SMSItemList = new List<SMSChatModel> { chat } };
        }

        [Fact]
        public void MessageHtmlExport_WritesTheConversationPage()
        {
            MessageRecover recover = new MessageRecover(Messages(), RecoveryFormat.HTML);
            List<string> reported = new List<string>();
            recover.EventFileExportPath += reported.Add;
            Assert.True(recover.StartRecoveryData());

            string path = Path.Combine(_exportDir, "Ann.html");
            string html = File.ReadAllText(path);
            Assert.Contains("<div class=\"msg me\">", html);
            Assert.Contains("Hello there", html);
            Assert.Contains("Hi &lt;Ann&gt;", html);
            Assert.Equal(new[] { path }, reported);
            Assert.Equal(new[] { 2, 0 }, new[] { recover.SuccessCount, recover.FailureCount });
        }

        [Fact]
        public void MessagePdfExport_WritesTheConversationText()
        {
            Assert.True(new MessageRecover(Messages(), RecoveryFormat.PDF).StartRecoveryData());

            PdfReader reader = new PdfReader(Path.Combine(_exportDir, "Ann.pdf"));
            string page = System.Text.Encoding.ASCII.GetString(reader.GetPageContent(1));
            reader.Close();
            Assert.Contains("(Hello there)", page);
            Assert.Contains("(Hi <Ann>)", page);
        }

        [Fact]
        public void WhatsAppHtmlAndPdfExports_WriteEachChatWithItsMessagesAndPictures()
        {
            string backup = Path.Combine(_root, "backup");
            CreateDatabase(Path.Combine(backup, "7c", "7c7fba66680ef796b916b067077cc246adacf01d"),
                "CREATE TABLE ZWACHATSESSION(Z_PK INTEGER PRIMARY KEY, ZCONTACTJID VARCHAR, ZPARTNERNAME VARCHAR, ZLASTMESSAGEDATE TIMESTAMP, ZLASTMESSAGETEXT VARCHAR, ZSESSIONTYPE INTEGER, ZUNREADCOUNT INTEGER);" +
                "CREATE TABLE ZWAMESSAGE(Z_PK INTEGER PRIMARY KEY, ZCHATSESSION INTEGER, ZISFROMME INTEGER, ZMESSAGETYPE INTEGER, ZMESSAGESTATUS INTEGER, ZMESSAGEDATE TIMESTAMP, ZSENTDATE TIMESTAMP, ZFROMJID VARCHAR, ZTOJID VARCHAR, ZPUSHNAME VARCHAR, ZSTANZAID VARCHAR, ZTEXT VARCHAR);" +
                "CREATE TABLE ZWAMEDIAITEM(Z_PK INTEGER PRIMARY KEY, ZMESSAGE INTEGER, ZMEDIALOCALPATH VARCHAR, ZTHUMBNAILLOCALPATH VARCHAR, ZMEDIAURL VARCHAR, ZTITLE VARCHAR, ZFILESIZE INTEGER, ZMOVIEDURATION INTEGER, ZVCARDNAME VARCHAR, ZVCARDSTRING VARCHAR, ZLATITUDE FLOAT, ZLONGITUDE FLOAT);" +
                "INSERT INTO ZWACHATSESSION VALUES(1,'4915550001@s.whatsapp.net','Carla',600000100,'bye',0,0);" +
                "INSERT INTO ZWACHATSESSION VALUES(2,'4915550002@s.whatsapp.net','Dino',600000200,'ok',0,0);" +
                "INSERT INTO ZWAMESSAGE VALUES(1,1,0,0,0,600000000,600000000,'4915550001@s.whatsapp.net',NULL,'Carla','S1','hello Carla');" +
                "INSERT INTO ZWAMESSAGE VALUES(2,1,1,8,0,600000100,600000100,NULL,'4915550001@s.whatsapp.net',NULL,'S2',NULL);" +
                "INSERT INTO ZWAMESSAGE VALUES(6,1,1,4,0,600000150,600000150,NULL,'4915550001@s.whatsapp.net',NULL,'S6',NULL);" +
                "INSERT INTO ZWAMEDIAITEM VALUES(4,6,NULL,NULL,NULL,NULL,0,0,'Eve Moss','BEGIN:VCARD\nFN:Eve Moss\nitem1.TEL;type=CELL:+49 1555 0009\nEND:VCARD',0,0);" +
                "INSERT INTO ZWAMESSAGE VALUES(3,2,0,0,0,600000200,600000200,'4915550002@s.whatsapp.net',NULL,'Dino','S3','ok');" +
                "INSERT INTO ZWAMESSAGE VALUES(4,2,0,1,0,600000300,600000300,'4915550002@s.whatsapp.net',NULL,'Dino','S4',NULL);" +
                "INSERT INTO ZWAMEDIAITEM VALUES(1,2,'Media/a.pdf',NULL,NULL,'plan.pdf',2048,0,NULL,NULL,0,0);" +
                "INSERT INTO ZWAMEDIAITEM VALUES(2,4,'Media/4915550002@s.whatsapp.net/m/a/map.png',NULL,NULL,NULL,70,0,NULL,NULL,0,0);" +
                "INSERT INTO ZWAMESSAGE VALUES(5,2,0,2,0,600000400,600000400,'4915550002@s.whatsapp.net',NULL,'Dino','S5',NULL);" +
                "INSERT INTO ZWAMEDIAITEM VALUES(3,5,'Media/4915550002@s.whatsapp.net/v/a/clip.mp4','Media/4915550002@s.whatsapp.net/v/a/clip.thumb',NULL,NULL,900,3,NULL,NULL,0,0);");
            WhatsAppDataDAL dal = new WhatsAppDataDAL(new Version(12, 0), backup, false);
            string picture = dal.CreateManifestFileKey("AppDomainGroup-group.net.whatsapp.WhatsApp.shared-Message/Media/4915550002@s.whatsapp.net/m/a/map.png").ToLower();
            Directory.CreateDirectory(Path.Combine(backup, picture.Substring(0, 2)));
            File.WriteAllBytes(Path.Combine(backup, picture.Substring(0, 2), picture), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
            string thumb = dal.CreateManifestFileKey("AppDomainGroup-group.net.whatsapp.WhatsApp.shared-Message/Media/4915550002@s.whatsapp.net/v/a/clip.thumb").ToLower();
            Directory.CreateDirectory(Path.Combine(backup, thumb.Substring(0, 2)));
            File.Copy(Path.Combine(backup, picture.Substring(0, 2), picture), Path.Combine(backup, thumb.Substring(0, 2), thumb));
            Assert.True(dal.InitNormalDataBase(backup));
            Assert.True(dal.QueryDataBaseData());
            dal.WAChatItemList.ForEach(c => c.MsgModelList.ForEach(m => m.IsRevoverChecked = true));

            Assert.True(new WhatsAppRecovery(dal, RecoveryFormat.HTML).StartRecoveryWData(dal.WAChatItemList));
            Assert.True(new WhatsAppRecovery(dal, RecoveryFormat.PDF).StartRecoveryWData(dal.WAChatItemList));

            string html = File.ReadAllText(Path.Combine(_exportDir, "Carla.html"));
            Assert.Contains("hello Carla", html);
            Assert.Contains("plan.pdf", html);
            Assert.Contains("Eve Moss</a> +49 1555 0009", html);
            string dino = File.ReadAllText(Path.Combine(_exportDir, "Dino.html"));
            Assert.Contains("ok", dino);
            Assert.Contains("<img src=\"Attach/" + picture + ".png\"", dino);
            Assert.True(File.Exists(Path.Combine(_exportDir, "Attach", picture + ".png")));
            Assert.Contains("poster=\"Attach/" + thumb + ".png\"", dino);
            Assert.True(File.Exists(Path.Combine(_exportDir, "Attach", thumb + ".png")));
            PdfReader reader = new PdfReader(Path.Combine(_exportDir, "Carla.pdf"));
            string page = System.Text.Encoding.ASCII.GetString(reader.GetPageContent(1));
            reader.Close();
            Assert.Contains("(hello Carla)", page);
            reader = new PdfReader(Path.Combine(_exportDir, "Dino.pdf"));
            Assert.Contains(" Do", System.Text.Encoding.ASCII.GetString(reader.GetPageContent(1)));
            reader.Close();
        }

        [Fact]
        public void ContactMergeAndClone_CarryTheSourceContactsWithTheirOwnAddresses()
        {
            string source = Path.Combine(_root, "source");
            string target = Path.Combine(_root, "target");
            CreateAddressBook(Path.Combine(source, ContactDbKey), "SRC-1", "Ann");
            CreateAddressBook(Path.Combine(target, ContactDbKey), "TGT-1", "Tom");
            CreateDatabase(Path.Combine(source, ContactDbKey), "INSERT INTO ABPerson(First, guid) VALUES('Bea', 'SRC-2');" +
                "INSERT INTO ABMultiValueLabel VALUES('_$!<Mobile>!$_');INSERT INTO ABMultiValueLabel VALUES('_$!<Home>!$_');" +
                "INSERT INTO ABMultiValue VALUES(1,1,3,0,1,'+1555123');INSERT INTO ABMultiValue VALUES(2,1,5,0,2,NULL);INSERT INTO ABMultiValue VALUES(3,2,5,0,2,NULL);" +
                "INSERT INTO ABMultiValueEntryKey VALUES('Street');INSERT INTO ABMultiValueEntryKey VALUES('City');" +
                "INSERT INTO ABMultiValueEntry VALUES(2,1,'1 Ann St');INSERT INTO ABMultiValueEntry VALUES(2,2,'Annville');INSERT INTO ABMultiValueEntry VALUES(3,1,'2 Bea Rd');" +
                // Tom's address as the target has it, with another street: a merge keeps the target's.
                "INSERT INTO ABPerson(First, guid) VALUES('Tom', 'TGT-1');INSERT INTO ABMultiValue VALUES(4,3,5,0,2,NULL);INSERT INTO ABMultiValueEntry VALUES(4,1,'7 New Rd');");
            CreateDatabase(Path.Combine(target, ContactDbKey), "INSERT INTO ABMultiValueLabel VALUES('_$!<Home>!$_');" +
                "INSERT INTO ABMultiValue VALUES(1,1,3,0,1,'+1555999');INSERT INTO ABMultiValue VALUES(2,1,5,0,1,NULL);" +
                "INSERT INTO ABMultiValueEntryKey VALUES('City');INSERT INTO ABMultiValueEntryKey VALUES('Street');INSERT INTO ABMultiValueEntry VALUES(2,2,'9 Tom Way');");
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            info.SourceBackupPath = source;
            info.TargetBackupPath = target;
            info.SourceiOSVersion = new Version(9, 3);
            info.TargetIOSVersion = new Version(9, 3);
            ContactDataDAL dal = new ContactDataDAL(info.TargetIOSVersion);
            Assert.True(dal.InitNormalDataBase(target));
            Func<IEnumerable<string>> read = () =>
            {
                ContactDataDAL written = new ContactDataDAL(info.TargetIOSVersion) { dbPath = Path.Combine(target, ContactDbKey) };
                Assert.True(written.QueryDataBaseData());
                return written.ContactItemList.Select(c => c.FirstName + " " + string.Join(",", c.ContactDetailList.Select(d => d.Value + " " + d.Label))).OrderBy(c => c);
            };

            Assert.True(new ContactRecover(dal, RecoveryFormat.Merge).StartRecoveryData());
            Assert.Equal(new[] { "Ann +1555123 Mobile,1 Ann St Annville Home", "Bea 2 Bea Rd Home", "Tom +1555999 Home,9 Tom Way Home" }, read());

            Assert.True(new ContactRecover(dal, RecoveryFormat.Clone).StartRecoveryData());
            Assert.Equal(new[] { "Ann +1555123 Mobile,1 Ann St Annville Home", "Bea 2 Bea Rd Home", "Tom 7 New Rd Home" }, read());
        }

        [Fact]
        public void NoteMergeAndClone_ReportFailureWhenTheNotesCannotBeCopied()
        {
            const string key = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
            string source = Path.Combine(_root, "source");
            string target = Path.Combine(_root, "target");
            // A note store whose objects lack the attachment columns the note copy reads.
            const string store = "CREATE TABLE Z_PRIMARYKEY(Z_ENT INTEGER PRIMARY KEY, Z_NAME TEXT);INSERT INTO Z_PRIMARYKEY VALUES(1,'ICAccount');" +
                "CREATE TABLE ZICCLOUDSYNCINGOBJECT(Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, ZIDENTIFIER TEXT);INSERT INTO ZICCLOUDSYNCINGOBJECT VALUES(1,1,'LocalAccount');";
            CreateDatabase(Path.Combine(source, key.Substring(0, 2), key), store);
            CreateDatabase(Path.Combine(target, key.Substring(0, 2), key), store);
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            info.SourceBackupPath = source;
            info.TargetBackupPath = target;
            info.SourceiOSVersion = new Version(14, 0);
            info.TargetIOSVersion = new Version(14, 0);
            NoteDataDAL dal = new NoteDataDAL(target, info.TargetIOSVersion);
            Assert.True(dal.InitNormalDataBase(target));

            Assert.False(new NoteRecoverDetail(dal).StartMergeData());
            Assert.False(new NoteRecoverDetail(dal).StartCloneData());
        }

        [Theory]
        [InlineData("7c7fba66680ef796b916b067077cc246adacf01d")]
        [InlineData("992df473bbb9e132f4b3b6e4d33f72171e97bc7a")]
        [InlineData("5a4935c78a5255723f707230a451d79c540d2741")]
        [InlineData("b39bac0d347adfaf172527f97c3a5fa3df726a3a")]
        [InlineData(ContactDbKey)]
        public void MergeAndClone_ReportFailureWhenTheSourceDatabaseCannotBeCopied(string key)
        {
            string source = Path.Combine(_root, "source");
            string target = Path.Combine(_root, "target");
            CreateDatabase(Path.Combine(target, key.Substring(0, 2), key), "CREATE TABLE t(x INTEGER);");
            // The source's file is no database, so it cannot be copied.
            Directory.CreateDirectory(Path.Combine(source, key.Substring(0, 2)));
            File.WriteAllText(Path.Combine(source, key.Substring(0, 2), key), "not a database");
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            info.SourceBackupPath = source;
            info.TargetBackupPath = target;
            info.SourceiOSVersion = new Version(12, 0);
            info.TargetIOSVersion = new Version(12, 0);
            Func<bool>[] steps;
            if (key == ContactDbKey)
            {
                ContactDataDAL dal = new ContactDataDAL(info.TargetIOSVersion);
                Assert.True(dal.InitNormalDataBase(target));
                steps = new Func<bool>[] { new ContactRecoverDetail(dal).StartMergeData, new ContactRecoverDetail(dal).StartCloneData };
            }
            else if (key.StartsWith("5a"))
            {
                CallHistoryDataDAL dal = new CallHistoryDataDAL(info.TargetIOSVersion);
                Assert.True(dal.InitNormalDataBase(target));
                steps = new Func<bool>[] { new CallRecoverDetail(dal).StartMergeData, new CallRecoverDetail(dal).StartCloneData };
            }
            else if (key.StartsWith("99"))
            {
                VoiceMailDataDAL dal = new VoiceMailDataDAL(info.TargetIOSVersion);
                Assert.True(dal.InitNormalDataBase(target));
                steps = new Func<bool>[] { new VoicemailRecoverDetail(dal).StartMergeData, new VoicemailRecoverDetail(dal).StartCloneData };
            }
            else if (key.StartsWith("b3"))
            {
                // A Viber merge copies the database only for chosen chats, so the clone is run.
                ViberDataDAL dal = new ViberDataDAL(info.TargetIOSVersion);
                Assert.True(dal.InitNormalDataBase(target));
                steps = new Func<bool>[] { new ViberDeviceRecovery(dal, source, target).CloneAppDataToDataBase };
            }
            else
            {
                WhatsAppDataDAL dal = new WhatsAppDataDAL(info.TargetIOSVersion, target, false);
                Assert.True(dal.InitNormalDataBase(target));
                steps = new Func<bool>[] { new WhatsAppDeviceRecovery(dal, source, target).MergeInsertDataToDataBase, new WhatsAppDeviceRecovery(dal, source, target).CloneAppDataToDataBase };
            }

            Assert.All(steps, step => Assert.False(step()));
        }

        [Fact]
        public void ContactInsert_WritesTheContactWithItsLabelledPhoneAddressCompanyAndJobIntoTheTargetBackup()
        {
            string target = Path.Combine(_root, "target");
            CreateAddressBook(Path.Combine(target, ContactDbKey), "TGT-1", "Tom");
            InfoHelpSingle.CreateInstence().TargetBackupPath = target;
            ContactDataDAL dal = new ContactDataDAL(new Version(9, 3));
            Assert.True(dal.InitNormalDataBase(target));
            // As the move from an Android phone fills it: the company in Company, the job in Organization.
            ContactDALModel ann = Contact("Ann", "Lee", "+1555123");
            ann.Company = "Acme";
            ann.Organization = "Engineer";
            ann.ContactDetailList.Add(new ContactDetailModel { ContentType = ContactContentType.Address, Label = "Home", Street = "1 Ann St", City = "Annville", PotalCode = "12345" });
            ann.ContactDetailList.Add(new ContactDetailModel { ContentType = ContactContentType.Address, Label = "Work", Value = "5 Oak Ave, Portland, OR 97201" });

            Assert.True(new ContactRecoverDetail(dal).StartInsertData(new List<ContactDALModel> { ann }));

            ContactDataDAL written = new ContactDataDAL(new Version(9, 3)) { dbPath = Path.Combine(target, ContactDbKey) };
            Assert.True(written.QueryDataBaseData());
            ContactDALModel read = written.ContactItemList.Single(c => c.FirstName == "Ann");
            Assert.Equal(new[] { "Ann Lee", "Acme", "Engineer" }, new[] { read.ContactName, read.Company, read.JobTitle });
            Assert.Equal(new[] { "+1555123 Mobile", "1 Ann St Annville 12345 Home", "5 Oak Ave, Portland, OR 97201 Work" }, read.ContactDetailList.Select(d => d.Value + " " + d.Label));
            Assert.Equal("5 Oak Ave, Portland, OR 97201", read.ContactDetailList.Last().Street);
        }

        private static void CreateDatabase(string path, string sql)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            SQLiteConnection.ClearAllPools();
        }

        private static void CreateAddressBook(string path, string guid, string first)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = "CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, Last TEXT, Middle TEXT, Nickname TEXT, Organization TEXT, Department TEXT, JobTitle TEXT, Note TEXT, Birthday TEXT, ModificationDate REAL, guid TEXT);" +
                        "CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT);" +
                        "CREATE TABLE ABMultiValueLabel (value TEXT);" +
                        "CREATE TABLE ABMultiValueEntryKey (value TEXT);" +
                        "CREATE TABLE ABMultiValueEntry (parent_id INTEGER, key INTEGER, value TEXT, UNIQUE(parent_id, key));" +
                        "INSERT INTO ABPerson(First, guid) VALUES(@first, @guid);";
                    command.Parameters.AddWithValue("@first", first);
                    command.Parameters.AddWithValue("@guid", guid);
                    command.ExecuteNonQuery();
                }
            }
            SQLiteConnection.ClearAllPools();
        }
    }
}
