using System;
using System.Collections.Generic;
using System.Data.SQLite;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace SqliteDAO.Tests
{
    public class VoiceMemoTests
    {
        [Fact]
        public void DeletedRecording_IsRestoredIntoTheTarget()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                // AddDatabase returns the written file's path. It is assigned to dbPath directly,
                // with no backup lookup.
                string db = backup.AddDatabase("d772584b01fa324f5e88f2775869130f56a46e02",
                    "CREATE TABLE Z_PRIMARYKEY(Z_ENT INTEGER PRIMARY KEY, Z_NAME TEXT, Z_SUPER INTEGER, Z_MAX INTEGER);INSERT INTO Z_PRIMARYKEY VALUES(1,'Recording',0,0);" +
                    "CREATE TABLE ZCLOUDRECORDING(Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZFLAGS INTEGER, ZITUNESPERSISTENTID INTEGER, ZSHAREDFLAGS INTEGER, ZFOLDER INTEGER, " +
                    "ZDATE REAL, ZDURATION REAL, ZEVICTIONDATE REAL, ZCUSTOMLABEL TEXT, ZPATH TEXT, ZUNIQUEID TEXT, ZAUDIODIGEST BLOB, ZAUDIOFUTURE BLOB);");
                VoiceMemoDataDAL dal = new VoiceMemoDataDAL(new Version(14, 0));
                dal.dbPath = db;

                // Only the file name of the given path survives. ZPATH is rebuilt under the
                // Recordings folder, as the assertion below expects.
                dal.InsertRecovertDeletedData(new List<VoiceMemoModel> { new VoiceMemoModel { Name = "Memo", Path = "/old/Memo.m4a", Date = 600000000, Duration = 3 } });

                // A separate connection reads back only what the DAL actually wrote to the file.
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db + ";Version=3;"))
                {
                    conn.Open();
                    Assert.Equal("/var/mobile/Library/Recordings/Memo.m4a", new SQLiteCommand("SELECT ZPATH FROM ZCLOUDRECORDING WHERE ZCUSTOMLABEL='Memo'", conn).ExecuteScalar());
                }
            }
        }
    }
}
