using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.MediatorPattern;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using Xunit;

namespace SqliteDAO.Tests
{
    public class CallCalendarChatTests
    {
        const string CallKey = "5a4935c78a5255723f707230a451d79c540d2741";
        const string CalendarKey = "2041457d5fe04d39d0ab481178355df6781e6858";
        const string CallSchema =
            "CREATE TABLE Z_PRIMARYKEY(Z_ENT INTEGER PRIMARY KEY, Z_NAME TEXT, Z_SUPER INTEGER, Z_MAX INTEGER);INSERT INTO Z_PRIMARYKEY VALUES(2,'CallRecord',0,0);" +
            "CREATE TABLE ZCALLRECORD(Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZADDRESS BLOB, ZANSWERED INTEGER, ZCALLTYPE INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZORIGINATED INTEGER, ZREAD INTEGER, ZLOCATION TEXT, ZISO_COUNTRY_CODE TEXT, ZUNIQUE_ID TEXT, ZNAME TEXT, ZNUMBER_AVAILABILITY INTEGER);";
        const string CalendarSchema =
            "CREATE TABLE Calendar(ROWID INTEGER PRIMARY KEY, title TEXT);CREATE TABLE Location(ROWID INTEGER PRIMARY KEY, title TEXT);" +
            "CREATE TABLE CalendarItem(ROWID INTEGER PRIMARY KEY, summary TEXT, location_id INTEGER, description TEXT, start_date REAL, end_date REAL, all_day INTEGER, calendar_id INTEGER, url TEXT, last_modified REAL, creation_date REAL, UUID TEXT, entity_type INTEGER, completion_date REAL);" +
            "INSERT INTO Calendar VALUES(1,'Home');INSERT INTO Location VALUES(1,'Office');";

        [Fact]
        public void CallHistory_IsReadFromTheStore_WithTheCallDirection()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                backup.AddDatabase(CallKey, CallSchema +
                    "INSERT INTO ZCALLRECORD VALUES(1,2,1,'+15550001',1,1,600000000,65,1,1,NULL,'us','U1','Bob',0);" +
                    "INSERT INTO ZCALLRECORD VALUES(2,2,1,'+15550002',0,1,600000500,0,0,0,NULL,'us','U2',NULL,0);");
                CallHistoryDataDAL dal = new CallHistoryDataDAL(new Version(14, 0));
                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());

                CallHistoryModel missed = dal.CallHistoryList[0];
                CallHistoryModel outgoing = dal.CallHistoryList[1];
                Assert.Equal("+15550002", missed.Address);
                Assert.Equal(CallingFlags.Missed, missed.CallingType);
                Assert.Equal(CallingFlags.OutGoing, outgoing.CallingType);
                Assert.Equal(65, outgoing.Duration);
                Assert.Equal("0:01:05", outgoing.DurationText);
            }
        }

        [Fact]
        public void CallHistory_MergeAddsTheSourceCallsTheTargetLacks()
        {
            using (BackupBuilder source = new BackupBuilder())
            using (BackupBuilder target = new BackupBuilder())
            {
                source.AddDatabase(CallKey, CallSchema +
                    "INSERT INTO ZCALLRECORD VALUES(1,2,1,'+15550001',1,1,600000000,65,1,1,NULL,'us','U1','Bob',0);" +
                    "INSERT INTO ZCALLRECORD VALUES(2,2,1,'+15550002',1,1,600000100,5,0,1,NULL,'us','U2',NULL,0);");
                target.AddDatabase(CallKey, CallSchema +
                    "INSERT INTO ZCALLRECORD VALUES(1,2,1,'+15550001',1,1,600000000,65,1,1,NULL,'us','U1','Bob',0);");
                CallHistoryDataDAL dal = new CallHistoryDataDAL(new Version(14, 0));
                Assert.True(dal.InitNormalDataBase(target.Path));
                Assert.True(dal.GetSourceBackupInfo(new Version(14, 0), source.Path));

                dal.MergeDadaBaseTables();

                Assert.True(dal.QueryDataBaseData());
                Assert.Equal(new[] { "+15550001", "+15550002" }, dal.CallHistoryList.Select(c => c.Address).OrderBy(a => a));

                // A source that is no database cannot be copied, and the caller learns so.
                System.IO.File.WriteAllText(source.AddDatabase(CallKey, ""), "not a database");
                Assert.Throws<System.Data.SQLite.SQLiteException>(() => dal.MergeDadaBaseTables());
            }
        }

        [Fact]
        public void VoiceMailMediator_DualCompareKeepsOnlyTheBackupVoicemailsTheDeviceLacks()
        {
            const string key = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";
            const string schema = "CREATE TABLE voicemail(ROWID INTEGER PRIMARY KEY, remote_uid INTEGER, date INTEGER, token TEXT, sender TEXT, callback_num TEXT, duration INTEGER, expiration INTEGER, trashed_date INTEGER, flags INTEGER);" +
                "INSERT INTO voicemail VALUES(1,101,1600000000,'Complete','+15550001',NULL,12,0,0,3);";
            using (BackupBuilder backup = new BackupBuilder())
            using (BackupBuilder device = new BackupBuilder())
            {
                backup.AddDatabase(key, schema + "INSERT INTO voicemail VALUES(2,102,1600000500,'Complete','+15550002',NULL,7,0,0,3);");
                device.AddDatabase(key, schema);
                VoiceMailDataDAL backupDal = new VoiceMailDataDAL(backup.Path, new Version(14, 0));
                VoiceMailDataDAL deviceDal = new VoiceMailDataDAL(device.Path, new Version(14, 0));
                Assert.True(backupDal.InitNormalDataBase(backup.Path));
                Assert.True(deviceDal.InitNormalDataBase(device.Path));
                Assert.True(backupDal.QueryDataBaseData());
                VoiceMailMediator mediator = new VoiceMailMediator(backupDal, deviceDal);

                Assert.True(mediator.BackupAnalysisCompareRepeatData());

                Assert.Equal("+15550002", deviceDal.AddVoiceMailItems.Single().Sender);
                Assert.Equal(1, mediator.CompareDataCount);
            }
        }

        [Fact]
        public void OldCallHistory_KeepsItsSecondsSince1970()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                string file = System.IO.Path.Combine(backup.Path, "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca");
                BackupBuilder.Execute(file, "CREATE TABLE call(ROWID INTEGER PRIMARY KEY, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT);" +
                    "INSERT INTO call VALUES(1,'+15550003',1300000000,0,4,-1,NULL,'us');");
                CallHistoryDataDAL dal = new CallHistoryDataDAL(new Version(7, 1));
                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());

                CallHistoryModel call = dal.CallHistoryList.Single();
                Assert.Equal(1300000000, call.Date);
                Assert.Equal(CallingFlags.Missed, call.CallingType);
            }
        }

        [Fact]
        public void Calendar_ReadsEvents_AndInsertsNewOnes()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                backup.AddDatabase(CalendarKey, CalendarSchema +
                    "INSERT INTO CalendarItem VALUES(1,'Meeting',1,'weekly',600000000,600003600,0,1,NULL,0,599999000,'E1',2,NULL);" +
                    "INSERT INTO CalendarItem VALUES(2,'Buy milk',NULL,NULL,NULL,NULL,0,1,NULL,0,0,'R1',3,NULL);");
                CalendarDataDAL dal = new CalendarDataDAL(new Version(14, 0));
                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());
                CalendarModel meeting = dal.CalendarItemList.Single();
                Assert.Equal("Meeting", meeting.Summary);
                Assert.Equal("Office", meeting.Location);
                Assert.Equal("Home", meeting.ParentTitle);

                dal.InsertRecovertDeletedData(new List<CalendarModel> { new CalendarModel { Summary = "Dentist", StartTime = 600100000, EndTime = 600101800 } });

                // the insert goes into the working copy, which a restore then writes into the backup
                CalendarDataDAL reread = new CalendarDataDAL(new Version(14, 0)) { dbPath = dal.dbPath };
                Assert.True(reread.QueryDataBaseData());
                Assert.Equal(new[] { "Meeting", "Dentist" }, reread.CalendarItemList.Select(c => c.Summary));

                ReminderDataDAL reminders = new ReminderDataDAL(new Version(14, 0)) { dbPath = dal.dbPath };
                Assert.True(reminders.QueryDataBaseData());
                Assert.Equal("Buy milk", reminders.ReminderItemList.Single().Summary);
            }
        }

        [Fact]
        public void WhatsApp_ChatsAreReadWithMessagesAndMedia()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                backup.AddDatabase("7c7fba66680ef796b916b067077cc246adacf01d",
                    "CREATE TABLE ZWACHATSESSION(Z_PK INTEGER PRIMARY KEY, ZCONTACTJID TEXT, ZPARTNERNAME TEXT, ZLASTMESSAGEDATE TIMESTAMP, ZLASTMESSAGETEXT TEXT, ZSESSIONTYPE INTEGER, ZUNREADCOUNT INTEGER);" +
                    "CREATE TABLE ZWAMESSAGE(Z_PK INTEGER PRIMARY KEY, ZCHATSESSION INTEGER, ZISFROMME INTEGER, ZMESSAGETYPE INTEGER, ZMESSAGESTATUS INTEGER, ZMESSAGEDATE TIMESTAMP, ZSENTDATE TIMESTAMP, ZFROMJID TEXT, ZTOJID TEXT, ZPUSHNAME TEXT, ZSTANZAID TEXT, ZTEXT TEXT);" +
                    "CREATE TABLE ZWAMEDIAITEM(Z_PK INTEGER PRIMARY KEY, ZMESSAGE INTEGER, ZMEDIALOCALPATH TEXT, ZTHUMBNAILLOCALPATH TEXT, ZMEDIAURL TEXT, ZTITLE TEXT, ZFILESIZE INTEGER, ZMOVIEDURATION INTEGER, ZVCARDNAME TEXT, ZVCARDSTRING TEXT, ZLATITUDE FLOAT, ZLONGITUDE FLOAT);" +
                    "INSERT INTO ZWACHATSESSION VALUES(1,'4915550001@s.whatsapp.net','Carla',600000100,'see photo',0,0);" +
                    "INSERT INTO ZWACHATSESSION VALUES(2,'4915550002@s.whatsapp.net','Empty',0,NULL,0,0);" +
                    "INSERT INTO ZWAMESSAGE VALUES(1,1,0,0,0,600000000,600000000,'4915550001@s.whatsapp.net',NULL,'Carla','S1','hi');" +
                    "INSERT INTO ZWAMESSAGE VALUES(2,1,1,1,0,600000100,600000100,NULL,'4915550001@s.whatsapp.net',NULL,'S2',NULL);" +
                    "INSERT INTO ZWAMEDIAITEM VALUES(1,2,'Media/4915550001@s.whatsapp.net/a/b/ab.jpg',NULL,NULL,NULL,2048,0,NULL,NULL,0,0);");
                WhatsAppDataDAL dal = new WhatsAppDataDAL(new Version(14, 0), backup.Path, false);
                List<ChatSessionModel> raised = new List<ChatSessionModel>();
                dal.AnalysisProgressEvent += raised.Add;
                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());

                ChatSessionModel chat = raised.Single();
                Assert.Equal("Carla", chat.ChatName);
                Assert.Equal("hi", chat.MsgModelList[0].MsgText);
                WAmessageAttachModel photo = chat.MsgModelList[1].MsgAttachList.Single();
                Assert.Equal("Message/Media/4915550001@s.whatsapp.net/a/b/ab.jpg", photo.AttachDevicePath);
                Assert.Equal(2048, photo.AttachFileSize);
            }
        }

        [Fact]
        public void Line_ChatsAreReadWithTheirMessages()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                const string key = "0123456789abcdef0123456789abcdef01234567";
                BackupBuilder.Execute(System.IO.Path.Combine(backup.Path, "Manifest.db"), "CREATE TABLE Files(fileID TEXT, domain TEXT, relativePath TEXT);" +
                    "INSERT INTO Files VALUES('" + key + "','AppDomainGroup-group.com.linecorp.line','Library/Application Support/PrivateStore/P_u1/Messages/Line.sqlite');");
                backup.AddDatabase(key,
                    "CREATE TABLE ZCHAT(Z_PK INTEGER PRIMARY KEY, ZMID VARCHAR, ZTYPE INTEGER, ZUNREAD INTEGER, ZLASTUPDATED TIMESTAMP, ZLASTRECEIVEDMESSAGEID VARCHAR);" +
                    "CREATE TABLE ZUSER(Z_PK INTEGER PRIMARY KEY, ZMID VARCHAR, ZNAME VARCHAR);" +
                    "CREATE TABLE ZMESSAGE(Z_PK INTEGER PRIMARY KEY, ZCHAT INTEGER, ZSENDER INTEGER, ZTEXT VARCHAR, ZTIMESTAMP INTEGER, ZID VARCHAR, ZMESSAGETYPE INTEGER, ZCONTENTTYPE INTEGER, ZREADCOUNT INTEGER, ZSENDSTATUS INTEGER, ZCONTENTMETADATA BLOB);" +
                    "INSERT INTO ZCHAT VALUES(1,'u1',0,0,600000000.5,NULL);INSERT INTO ZUSER VALUES(1,'u1','Dora');" +
                    "INSERT INTO ZMESSAGE VALUES(1,1,NULL,'hey',1600000000000,'L1',0,0,0,0,NULL);");
                LineDataDAL dal = new LineDataDAL(new Version(14, 0));
                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());

                LineChatModel chat = dal.LineChatItemList.Single();
                Assert.Equal("Dora", chat.ZNAME);
                Assert.Equal("hey", chat.MsgModelList.Single().MsgText);
            }
        }

        [Fact]
        public void Viber_ChatsAreReadWithTheirMessages()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                backup.AddDatabase("b39bac0d347adfaf172527f97c3a5fa3df726a3a",
                    "CREATE TABLE ZCONVERSATION(Z_PK INTEGER PRIMARY KEY, ZGROUPID VARCHAR, ZNAME VARCHAR, ZDATE TIMESTAMP);" +
                    "CREATE TABLE ZVIBERMESSAGE(Z_PK INTEGER PRIMARY KEY, ZCONVERSATION INTEGER, ZTEXT VARCHAR, ZDATE TIMESTAMP, ZSTATE VARCHAR, ZTOKEN VARCHAR);" +
                    "INSERT INTO ZCONVERSATION VALUES(1,'0','Eve',600000000);" +
                    "INSERT INTO ZVIBERMESSAGE VALUES(1,1,'ciao',600000000.25,'delivered','T1');");
                ViberDataDAL dal = new ViberDataDAL(new Version(14, 0));
                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());

                ViberChatModel chat = dal.ViberChatItemList.Single();
                Assert.Equal("Eve", chat.ContactName);
                Assert.Equal(600000000.25, chat.MsgModelList.Single().MsgDate);
            }
        }
    }
}
