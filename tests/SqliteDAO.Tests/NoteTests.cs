using System;
using System.Linq;
using System.Data.SQLite;
using System.Reflection;
using SqliteDAO.DeviceData;
using SqliteDAO.Utility;
using SqliteDAO.Model;
using Xunit;

namespace SqliteDAO.Tests
{
    public class NoteTests
    {
        [Fact]
        public void NewNotes_AreReadFromNoteStore_WithTheBodyDecoded()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                byte[] body = ZipHelper.Compress(NoteDataManager.WirteNoteDateToContent("Shopping\nmilk, eggs"));
                backup.AddDatabase("4f98687d8ab0d6d1a371110e6b7300f6e465bef2",
                    "CREATE TABLE Z_PRIMARYKEY(Z_ENT INTEGER PRIMARY KEY, Z_NAME TEXT, Z_SUPER INTEGER, Z_MAX INTEGER);" +
                    "INSERT INTO Z_PRIMARYKEY VALUES(1,'ICAccount',0,1);INSERT INTO Z_PRIMARYKEY VALUES(2,'ICFolder',0,2);INSERT INTO Z_PRIMARYKEY VALUES(3,'ICNote',0,3);" +
                    "CREATE TABLE ZICCLOUDSYNCINGOBJECT(Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZIDENTIFIER TEXT, ZTITLE1 TEXT, ZTITLE2 TEXT, ZSNIPPET TEXT, ZCREATIONDATE REAL, ZCREATIONDATE1 REAL, ZMODIFICATIONDATE REAL, ZMODIFICATIONDATE1 REAL, " +
                    "ZNEEDSINITIALFETCHFROMCLOUD INTEGER, ZMARKEDFORDELETION INTEGER, ZFOLDER INTEGER, ZFOLDERTYPE INTEGER, ZNESTEDTITLEFORSORTING TEXT, ZNOTEDATA INTEGER, ZNOTE INTEGER, ZMEDIA INTEGER, ZTYPEUTI TEXT, ZFILESIZE INTEGER, ZFILENAME TEXT, ZATTACHMENT INTEGER, ZATTACHMENT1 INTEGER, ZSUMMARY TEXT, ZCHECKEDFORLOCATION INTEGER, ZTHUMBNAILATTACHMENTIDENTIFIER TEXT);" +
                    "CREATE TABLE ZICNOTEDATA(Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZDATA BLOB);" +
                    "INSERT INTO ZICCLOUDSYNCINGOBJECT(Z_PK,Z_ENT,ZIDENTIFIER) VALUES(1,1,'LocalAccount');" +
                    "INSERT INTO ZICCLOUDSYNCINGOBJECT(Z_PK,Z_ENT,ZIDENTIFIER,ZTITLE2,ZFOLDERTYPE,ZMARKEDFORDELETION) VALUES(2,2,'DefaultFolder-LocalAccount','Notes',0,0);" +
                    "INSERT INTO ZICCLOUDSYNCINGOBJECT(Z_PK,Z_ENT,ZIDENTIFIER,ZTITLE1,ZSNIPPET,ZCREATIONDATE1,ZMODIFICATIONDATE1,ZNEEDSINITIALFETCHFROMCLOUD,ZMARKEDFORDELETION,ZFOLDER,ZNOTEDATA) VALUES(3,3,'N1','Shopping','milk, eggs',600000000,600000100,0,0,2,1);" +
                    "INSERT INTO ZICNOTEDATA VALUES(1,4,1,3,@p0);", body);
                NoteDataDAL dal = new NoteDataDAL(backup.Path, new Version(14, 0));

                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());

                NoteModel note = dal.NoteItemList.Single();
                Assert.Equal("Shopping", note.Title);
                Assert.Contains("milk, eggs", note.Content);
                Assert.Equal(600000000, note.CreatDate);
            }
        }

        [Fact]
        public void DefaultFolder_IsTheOneOfTheChosenAccount()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                // An iCloud account and the local account, each with its default folder; the local
                // account is the one chosen.
                string db = backup.AddDatabase("4f98687d8ab0d6d1a371110e6b7300f6e465bef2",
                    "CREATE TABLE Z_PRIMARYKEY(Z_ENT INTEGER PRIMARY KEY, Z_NAME TEXT);INSERT INTO Z_PRIMARYKEY VALUES(1,'ICAccount');INSERT INTO Z_PRIMARYKEY VALUES(2,'ICFolder');" +
                    "CREATE TABLE ZICCLOUDSYNCINGOBJECT(Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, ZIDENTIFIER TEXT, ZOWNER INTEGER);" +
                    "INSERT INTO ZICCLOUDSYNCINGOBJECT VALUES(1,1,'C0FFEE',NULL);INSERT INTO ZICCLOUDSYNCINGOBJECT VALUES(2,1,'LocalAccount',NULL);" +
                    "INSERT INTO ZICCLOUDSYNCINGOBJECT VALUES(3,2,'DefaultFolder-C0FFEE',1);INSERT INTO ZICCLOUDSYNCINGOBJECT VALUES(4,2,'DefaultFolder-LocalAccount',2);");
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + db + ";Version=3;");
                conn.Open();
                NoteDataDAL dal = new NoteDataDAL(backup.Path, new Version(14, 0));
                BindingFlags own = BindingFlags.Instance | BindingFlags.NonPublic;
                typeof(NoteDataDAL).GetMethod("LoadTargetDefualtAccountInfo", own).Invoke(dal, new object[] { new SQLiteCommand(conn) });

                Assert.Equal(4, typeof(NoteDataDAL).GetField("_defualAccountFolderZPK", own).GetValue(dal));
                conn.Close();
            }
        }

        [Fact]
        public void CloudSyncingObjectCopy_ThrowsWhenTheSourceRowsCannotBeRead()
        {
            using (BackupBuilder source = new BackupBuilder())
            using (BackupBuilder target = new BackupBuilder())
            {
                const string store = "CREATE TABLE Z_PRIMARYKEY(Z_ENT INTEGER PRIMARY KEY, Z_NAME TEXT);INSERT INTO Z_PRIMARYKEY VALUES(1,'ICNote');" +
                    "CREATE TABLE ZICCLOUDSYNCINGOBJECT(Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, ZMARKEDFORDELETION INTEGER, ZATTACHMENT INTEGER);INSERT INTO ZICCLOUDSYNCINGOBJECT VALUES(1,1,0,NULL);";
                SQLiteConnection from = new SQLiteConnection("Data Source=" + source.AddDatabase("4f98687d8ab0d6d1a371110e6b7300f6e465bef2", store) + ";Version=3;");
                SQLiteConnection to = new SQLiteConnection("Data Source=" + target.AddDatabase("4f98687d8ab0d6d1a371110e6b7300f6e465bef2", store) + ";Version=3;");
                from.Open();
                to.Open();
                NoteDataDAL dal = new NoteDataDAL(target.Path, new Version(14, 0)) { _sourceVersion = new Version(14, 0) };
                MethodInfo copy = typeof(NoteDataDAL).GetMethod("TransferZICCLOUDSYNCINGOBJECTTable", BindingFlags.Instance | BindingFlags.NonPublic);

                // The source lacks the columns the copy reads, so no note reaches the emptied target.
                Assert.IsType<SQLiteException>(Assert.Throws<TargetInvocationException>(() => copy.Invoke(dal, new object[] { new SQLiteCommand(from), new SQLiteCommand(to) })).InnerException);
                from.Close();
                to.Close();
            }
        }

        [Fact]
        public void OldNotes_AreReadFromNotesSqlite()
        {
            using (BackupBuilder backup = new BackupBuilder())
            {
                backup.AddDatabase("ca3bc056d4da0bbf88b5fb3be254f3b7147e639c",
                    "CREATE TABLE ZNOTE(Z_PK INTEGER PRIMARY KEY, ZDELETEDFLAG INTEGER, ZTITLE TEXT, ZCREATIONDATE REAL, ZMODIFICATIONDATE REAL, ZBODY INTEGER, ZGUID TEXT);" +
                    "CREATE TABLE ZNOTEBODY(Z_PK INTEGER PRIMARY KEY, ZCONTENT TEXT);" +
                    "INSERT INTO ZNOTE VALUES(1,0,'Old note',500000000,500000100,1,'G1');" +
                    "INSERT INTO ZNOTEBODY VALUES(1,'Old note<div>written long ago</div>');");
                NoteDataDAL dal = new NoteDataDAL(backup.Path, new Version(10, 0));

                Assert.True(dal.InitNormalDataBase(backup.Path));
                Assert.True(dal.QueryDataBaseData());

                NoteModel note = dal.NoteItemList.Single();
                Assert.Equal("Old note", note.Title);
                Assert.Contains("written long ago", note.Content);
                Assert.Equal(500000100, dal.QueryKeyWorld(backup.Path, false, false).Single().ModifyData);
            }
        }
    }
}
