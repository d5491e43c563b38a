using System;
using System.Linq;
using System.Text;
using SqliteDAO.DeviceData;
using Xunit;

namespace SqliteDAO.Tests
{
    public class KikTests
    {
        [Fact]
        public void DeletedKikMessages_AreRecoveredFromTheDatabaseFile()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                string db = System.IO.Path.Combine(backup.Path, "kik.sqlite");
                // With secure_delete off, SQLite leaves the deleted rows' bytes in the freed pages
                // of the file, which is where QueryDataBaseDelData looks for them. With it on, the
                // bodies would be overwritten and nothing could be recovered.
                StringBuilder sql = new StringBuilder("PRAGMA secure_delete=0;" +
                    "CREATE TABLE ZKIKCHAT(Z_PK INTEGER PRIMARY KEY, ZUSER INTEGER, ZDATEUPDATED REAL);" +
                    "CREATE TABLE Z_4MESSAGES(Z_4CHAT INTEGER, Z_6MESSAGES INTEGER);" +
                    "CREATE TABLE ZKIKUSER(Z_PK INTEGER PRIMARY KEY, ZDISPLAYNAME TEXT, ZJID TEXT, ZEXTRA INTEGER);" +
                    "CREATE TABLE Z_9MEMBERS(Z_9GROUPS INTEGER, Z_10MEMBERS INTEGER);" +
                    "CREATE TABLE ZKIKMESSAGE(Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZTYPE INTEGER, ZUSER INTEGER, ZTIMESTAMP REAL, ZBODY TEXT, ZFLAGS INTEGER, ZSTATE INTEGER);");
                // 300 rows span several pages, so the DELETE frees plenty of cells. The assertion
                // below asks only for more than 100 of them to come back.
                for (int i = 1; i <= 300; i++)
                {
                    sql.AppendFormat("INSERT INTO ZKIKMESSAGE VALUES({0},5,1,1,7,{1}.5,'secret message number {0}',0,0);", i, 600000000 + i);
                }
                sql.Append("DELETE FROM ZKIKMESSAGE;");
                BackupBuilder.Execute(db, sql.ToString());
                KikDataDAL dal = new KikDataDAL(new Version(14, 0), backup.Path);
                dal.dbPath = db;

                Assert.True(dal.QueryDataBaseData());
                Assert.True(dal.QueryDataBaseDelData());

                // No ZKIKCHAT row is ever inserted, so this single chat can only be built from the
                // recovered messages. It takes its user from their ZUSER value, 7.
                var chat = dal.KikchactItemList.Single();
                Assert.True(chat.IsDeleted);
                Assert.Equal(7, chat.ChatUser);
                Assert.True(chat.MsgModelList.Count > 100);
                Assert.All(chat.MsgModelList, m => Assert.StartsWith("secret message number", m.MsgText));
            }
        }

        [Fact]
        public void ChatLinkedToAMissingMessage_DoesNotStopTheChatScan()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                string db = System.IO.Path.Combine(backup.Path, "kik.sqlite");
                // Z_4MESSAGES links chat 1 to message 1, which exists, and to message 2, which
                // does not. The missing link must be passed over and still leave the chat with its
                // 'hello' message.
                BackupBuilder.Execute(db, "CREATE TABLE ZKIKCHAT(Z_PK INTEGER PRIMARY KEY, ZUSER INTEGER, ZDATEUPDATED REAL);" +
                    "CREATE TABLE Z_4MESSAGES(Z_4CHAT INTEGER, Z_6MESSAGES INTEGER);" +
                    "CREATE TABLE ZKIKUSER(Z_PK INTEGER PRIMARY KEY, ZDISPLAYNAME TEXT, ZJID TEXT, ZEXTRA INTEGER);" +
                    "CREATE TABLE Z_9MEMBERS(Z_9MEMBERSINVERSE INTEGER, Z_9MEMBERS INTEGER);" +
                    "CREATE TABLE ZKIKMESSAGE(Z_PK INTEGER PRIMARY KEY, ZTYPE INTEGER, ZUSER INTEGER, ZTIMESTAMP REAL, ZBODY TEXT, ZFLAGS INTEGER, ZSTATE INTEGER);" +
                    "INSERT INTO ZKIKCHAT VALUES(1,7,600000001.5);INSERT INTO ZKIKMESSAGE VALUES(1,1,7,600000000.5,'hello',0,0);" +
                    "INSERT INTO Z_4MESSAGES VALUES(1,1);INSERT INTO Z_4MESSAGES VALUES(1,2);");
                KikDataDAL dal = new KikDataDAL(new Version(14, 0), backup.Path);
                dal.dbPath = db;

                Assert.True(dal.QueryDataBaseData());
                Assert.Contains(dal.KikchactItemList.Single().MsgModelList, m => m.MsgText == "hello");
            }
        }
    }
}
