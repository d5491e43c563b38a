using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.MediatorPattern;
using SqliteDAO.Model;
using Xunit;

namespace SqliteDAO.Tests
{
    public class MessageAndContactTests
    {
        const string SmsKey = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        const string ContactKey = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        static readonly Version IOS14 = new Version(14, 0);

        const string SmsSchema =
            "CREATE TABLE handle(ROWID INTEGER PRIMARY KEY, id TEXT, service TEXT, country TEXT);" +
            "CREATE TABLE chat(ROWID INTEGER PRIMARY KEY, guid TEXT, style INTEGER, chat_identifier TEXT, service_name TEXT, room_name TEXT);" +
            "CREATE TABLE message(ROWID INTEGER PRIMARY KEY, guid TEXT, text TEXT, handle_id INTEGER, service TEXT, date INTEGER, date_read INTEGER, is_from_me INTEGER, is_read INTEGER, is_sent INTEGER, is_delivered INTEGER, cache_has_attachments INTEGER, attributedBody BLOB);" +
            "CREATE TABLE chat_message_join(chat_id INTEGER, message_id INTEGER);" +
            "CREATE TABLE chat_handle_join(chat_id INTEGER, handle_id INTEGER);" +
            "CREATE TABLE attachment(ROWID INTEGER PRIMARY KEY, guid TEXT, created_date INTEGER, start_date INTEGER, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER, is_outgoing INTEGER, transfer_name TEXT, total_bytes INTEGER);" +
            "CREATE TABLE message_attachment_join(message_id INTEGER, attachment_id INTEGER);";

        const string ContactSchema =
            "CREATE TABLE ABPerson(ROWID INTEGER PRIMARY KEY, First TEXT, Last TEXT, Middle TEXT, Nickname TEXT, Organization TEXT, Department TEXT, JobTitle TEXT, Note TEXT, Birthday TEXT, ModificationDate REAL, guid TEXT);" +
            "CREATE TABLE ABMultiValue(UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT);" +
            "CREATE TABLE ABMultiValueLabel(value TEXT);" +
            "CREATE TABLE ABMultiValueEntryKey(value TEXT);" +
            "CREATE TABLE ABMultiValueEntry(parent_id INTEGER, key INTEGER, value TEXT);" +
            "INSERT INTO ABPerson VALUES(1,'Ann','Lee',NULL,NULL,'Acme',NULL,NULL,NULL,NULL,0,'G1');" +
            "INSERT INTO ABMultiValueLabel VALUES('_$!<Mobile>!$_');" +
            "INSERT INTO ABMultiValueEntryKey VALUES('Street');" +
            "INSERT INTO ABMultiValue VALUES(1,1,3,0,1,'+1 (555) 010-2030');" +
            "INSERT INTO ABMultiValue VALUES(2,1,5,1,NULL,NULL);" +
            "INSERT INTO ABMultiValueEntry VALUES(2,1,'1 Main St');" +
            "INSERT INTO ABMultiValue VALUES(3,7,4,0,NULL,'gone@example.com');";

        static void AddSms(BackupBuilder backup, string rows)
        {
            backup.AddDatabase(SmsKey, SmsSchema + rows);
        }

        [Fact]
        public void Messages_AreReadIntoChats_NamedFromTheAddressBook_WithDeletedMessagesLast()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                // iOS 11+ dates are nanoseconds since 2001
                AddSms(backup,
                    "INSERT INTO handle VALUES(1,'+15550102030','SMS','us');" +
                    "INSERT INTO chat VALUES(1,'SMS;-;+15550102030',45,'+15550102030','SMS',NULL);" +
                    "INSERT INTO chat_handle_join VALUES(1,1);" +
                    "INSERT INTO message VALUES(1,'m1','hello',1,'SMS',600000000000000000,0,0,1,0,1,1,NULL);" +
                    "INSERT INTO message VALUES(2,'m2','bye',1,'SMS',600000100000000000,0,1,1,1,1,0,NULL);" +
                    "INSERT INTO message VALUES(3,'m3','lost',1,'SMS',600000200000000000,0,0,1,0,1,0,NULL);" +
                    "INSERT INTO chat_message_join VALUES(1,1);INSERT INTO chat_message_join VALUES(1,2);" +
                    "INSERT INTO attachment VALUES(1,'a1',600000000,0,'~/Library/SMS/Attachments/a.jpg','public.jpeg','image/jpeg',5,0,'a.jpg',1234);" +
                    "INSERT INTO message_attachment_join VALUES(1,1);");
                backup.AddDatabase(ContactKey, ContactSchema);

                SMSDataDAL dal = new SMSDataDAL(IOS14, backup.Path);
                List<SMSChatModel> raised = new List<SMSChatModel>();
                dal.AnalysisProgressEvent += raised.Add;
                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());
                Assert.True(dal.QueryDataBaseDelData());
                dal.MatchContactName();
                dal.CreateSMSAllData();

                Assert.Equal(2, raised.Count);
                SMSChatModel chat = raised[0];
                Assert.Equal("Ann Lee", chat.ContactName);
                Assert.Equal(new[] { "hello", "bye" }, chat.MsgModelList.Select(m => m.MsgText));
                Assert.Equal(600000000, chat.MsgModelList[0].MsgDate);
                Assert.Equal(1, chat.MsgModelList[1].IsFromMe);
                Assert.Equal("a.jpg", chat.MsgModelList[0].AttachmentList.Single().TransferName);
                Assert.True(raised[1].IsDeleteData);
                Assert.Equal("lost", raised[1].MsgModelList.Single().MsgText);
                Assert.Equal("Ann Lee", raised[1].ContactName);
            }
        }

        [Fact]
        public void MessageMerge_KeepsTheMergedMessagesInTheirChat()
        {
            using (BackupBuilder source = new BackupBuilder())
            using (BackupBuilder target = new BackupBuilder())
            {
                AddSms(target, "INSERT INTO handle VALUES(1,'+15550000001','SMS','us');" +
                    "INSERT INTO chat VALUES(1,'SMS;-;+15550000001',45,'+15550000001','SMS',NULL);INSERT INTO chat_handle_join VALUES(1,1);" +
                    "INSERT INTO message VALUES(1,'t1','mine',1,'SMS',1,0,0,1,0,1,0,NULL);INSERT INTO chat_message_join VALUES(1,1);");
                AddSms(source, "INSERT INTO handle VALUES(1,'+15550102030','SMS','us');" +
                    "INSERT INTO chat VALUES(1,'SMS;-;+15550102030',45,'+15550102030','SMS',NULL);INSERT INTO chat_handle_join VALUES(1,1);" +
                    "INSERT INTO message VALUES(1,'m1','merged',1,'SMS',2,0,0,1,0,1,0,NULL);INSERT INTO chat_message_join VALUES(1,1);");
                SMSDataDAL dal = new SMSDataDAL(IOS14, target.Path);
                Assert.True(dal.InitNormalDataBase(target.Path));
                Assert.True(dal.GetSourceBackupInfo(IOS14, source.Path));

                dal.MergeDadaBaseTables();

                Assert.True(dal.QueryDataBaseData());
                Assert.True(dal.QueryDataBaseDelData());
                SMSChatModel chat = dal.SMSItemList.Single(c => c.ChatIdentifier == "+15550102030");
                Assert.Equal("+15550102030", chat.MsgModelList.Single().Address);
                Assert.Equal("merged", chat.MsgModelList.Single().MsgText);
                Assert.Equal("mine", dal.SMSItemList.Single(c => c.ChatIdentifier == "+15550000001").MsgModelList.Single().MsgText);
                Assert.Empty(dal.SMSDelItemList);
            }
        }

        [Fact]
        public void SmsMediator_FailsAndAddsNothing_WhenThePhoneMessagesCannotBeRead()
        {
            using (BackupBuilder backup = new BackupBuilder())
            using (BackupBuilder device = new BackupBuilder())
            {
                AddSms(backup, "INSERT INTO handle VALUES(1,'+15550102030','SMS','us');INSERT INTO chat VALUES(1,'SMS;-;+15550102030',45,'+15550102030','SMS',NULL);" +
                    "INSERT INTO message VALUES(1,'m1','hello',1,'SMS',1,0,0,1,0,1,0,NULL);INSERT INTO chat_message_join VALUES(1,1);");
                device.AddDatabase(SmsKey, "CREATE TABLE other(x INTEGER);");
                SMSDataDAL backupDal = new SMSDataDAL(IOS14, backup.Path);
                SMSDataDAL deviceDal = new SMSDataDAL(IOS14, device.Path);
                backupDal.InitNormalDataBase(backup.Path);
                deviceDal.InitNormalDataBase(device.Path);
                SMSMediator mediator = new SMSMediator(backupDal, deviceDal);
                List<SMSChatModel> added = new List<SMSChatModel>();
                mediator.CompareProgressEvent += added.Add;

                Assert.False(mediator.AnalysisRepeatData());
                Assert.Empty(added);
                Assert.True(backupDal.QueryDataBaseData());
                Assert.False(mediator.BackupAnalysisCompareRepeatData());
                Assert.Equal(0, mediator.CompareDataCount);
            }
        }

        [Fact]
        public void SmsMediator_ReportsOnlyTheBackupMessagesTheDeviceLacks()
        {
            using (BackupBuilder backup = new BackupBuilder())
            using (BackupBuilder device = new BackupBuilder())
            {
                string chat = "INSERT INTO handle VALUES(1,'+15550102030','SMS','us');" +
                    "INSERT INTO chat VALUES(1,'SMS;-;+15550102030',45,'+15550102030','SMS',NULL);" +
                    "INSERT INTO message VALUES(1,'m1','hello',1,'SMS',1,0,0,1,0,1,0,NULL);INSERT INTO chat_message_join VALUES(1,1);";
                AddSms(backup, chat + "INSERT INTO message VALUES(2,'m2','only in backup',1,'SMS',2,0,0,1,0,1,0,NULL);INSERT INTO chat_message_join VALUES(1,2);");
                AddSms(device, chat);
                SMSDataDAL backupDal = new SMSDataDAL(IOS14, backup.Path);
                SMSDataDAL deviceDal = new SMSDataDAL(IOS14, device.Path);
                backupDal.InitNormalDataBase(backup.Path);
                deviceDal.InitNormalDataBase(device.Path);
                SMSMediator mediator = new SMSMediator(backupDal, deviceDal);
                List<SMSChatModel> added = new List<SMSChatModel>();
                mediator.CompareProgressEvent += added.Add;

                Assert.True(mediator.AnalysisRepeatData());

                Assert.Equal("only in backup", added.Single().MsgModelList.Single().MsgText);
            }
        }

        [Fact]
        public void MissingOrEmptyDatabase_IsReportedAsNotRead()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                SMSDataDAL missing = new SMSDataDAL(IOS14, backup.Path);
                Assert.False(missing.InitNormalDataBase(backup.Path));
                Assert.False(missing.QueryDataBaseData());

                backup.AddDatabase(ContactKey, "CREATE TABLE other(x INTEGER);");
                ContactDataDAL empty = new ContactDataDAL(IOS14);
                Assert.True(empty.InitNormalDataBase(backup.Path));
                Assert.False(empty.QueryDataBaseData());
                Assert.Empty(empty.ContactItemList);
            }
        }

        [Fact]
        public void ContactMediator_FailsAndAddsNothing_WhenThePhoneContactsCannotBeRead()
        {
            using (BackupBuilder backup = new BackupBuilder())
            using (BackupBuilder device = new BackupBuilder())
            {
                backup.AddDatabase(ContactKey, ContactSchema);
                device.AddDatabase(ContactKey, "CREATE TABLE other(x INTEGER);");
                ContactDataDAL backupDal = new ContactDataDAL(IOS14);
                ContactDataDAL deviceDal = new ContactDataDAL(IOS14);
                backupDal.InitNormalDataBase(backup.Path);
                deviceDal.InitNormalDataBase(device.Path);
                ContactMediator mediator = new ContactMediator(backupDal, deviceDal);
                List<ContactDALModel> added = new List<ContactDALModel>();
                mediator.CompareProgressEvent += added.Add;

                Assert.False(mediator.AnalysisRepeatData());
                Assert.Empty(added);
                Assert.False(mediator.BackupAnalysisCompareRepeatData());
                Assert.Equal(0, mediator.CompareDataCount);
            }
        }

        [Fact]
        public void Contacts_AreReadWithTheirDetails_AndDeletedDetailsAsDeletedContacts()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                backup.AddDatabase(ContactKey, ContactSchema);
                ContactDataDAL dal = new ContactDataDAL(IOS14);
                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());
                Assert.True(dal.QueryDataBaseDelData());

                ContactDALModel ann = dal.ContactItemList.Single();
                Assert.Equal("Ann Lee", ann.ContactName);
                ContactDetailModel phone = ann.ContactDetailList.Single(d => d.ContentType == ContactContentType.PhoneNumber);
                Assert.Equal("+1 (555) 010-2030", phone.Value);
                Assert.Equal("Mobile", phone.Label);
                Assert.Equal("1 Main St", ann.ContactDetailList.Single(d => d.ContentType == ContactContentType.Address).Street);
                Assert.Equal("gone@example.com", dal.ContactDelItemList.Single().ContactName);
            }
        }
    }
}
