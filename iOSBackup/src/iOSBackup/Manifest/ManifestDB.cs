namespace iOSBackup.Manifest
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
	using iOSBackup.Manifest.Extension;
	using iOSBackup.Manifest.FileByteBuilder;
	using iOSBackup.Manifest.Model;
	using ToolsHelper.Plist;

	/// <summary>
	/// Reads and writes the Files table of a backup's Manifest.db SQLite database. The static
	/// helpers open a new connection on every call. The instance side loads every record once per
	/// instance and caches it, reading from sourceDir, or from unlockDir when built with the
	/// three-argument constructor. Plist blobs pass through CoreFoundation so they can move between
	/// the binary form stored in the table and the XML form that PListReadWrite handles.
	/// </summary>
	public class ManifestDB
    {
        /// <summary>
        /// The static helpers append this name to a path that does not already end with it,
        /// compared case-insensitively, so they accept either a backup directory or the full
        /// database path.
        /// </summary>
        public const string DBName = "Manifest.db";

        /// <summary>
        /// Directory holding the Manifest.db that is read when the instance is not in encrypted
        /// mode; it is also passed to the not-found handler as the source path.
        /// </summary>
        private string sourceDir;

        /// <summary>
        /// Set only by the three-argument constructor; in encrypted mode DoGetFileRecords looks for
        /// Manifest.db here first.
        /// </summary>
        private string unlockDir;

        /// <summary>
        /// True only when the three-argument constructor is used, and it selects unlockDir over
        /// sourceDir in DoGetFileRecords.
        /// </summary>
        private bool isEncrypt;

        /// <summary>
        /// Cache filled by DoGetFileRecords; QueryRecordsAsync returns it directly once it holds at
        /// least one record.
        /// </summary>
        private List<MBFileRecord> FileRecords;

        /// <summary>
        /// Assigned in DoGetFileRecords before ReadManifest runs, and ReadManifest's existence
        /// check reads this field.
        /// </summary>
        private string dbPath;

        /// <summary>
        /// Receives the source manifest path and the expected decrypted path, and returns the path
        /// that should be read instead.
        /// </summary>
        public delegate string DBNotFoundHandler(string source, string target);

        /// <summary>
        /// Invoked by DoGetFileRecords only in encrypted mode when the decrypted file is missing;
        /// with several handlers attached, the delegate returns the last handler's result.
        /// </summary>
        public event DBNotFoundHandler DBNotFoundEvent;

        /// <summary>
        /// Every import below uses the Cdecl convention, and the callers pair each CoreFoundation
        /// object they create with a CFRelease.
        /// </summary>
        const string DllName = "CoreFoundation.dll";

        /// <summary>
        /// Parses XML plist bytes held in a CFData into a property list object;
        /// FormatPlistFromXMLData passes an empty option value and a 1000-char error buffer.
        /// </summary>
        [DllImport(DllName, EntryPoint = "CFPropertyListCreateFromXMLData", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFPropertyListCreateFromXMLData(IntPtr cxl, IntPtr dic, int flag, char[] error);

        /// <summary>
        /// Serializes a property list into a new CFData in the requested format;
        /// FormatPlistFromXMLData calls it with format value 200.
        /// </summary>
        [DllImport(DllName, EntryPoint = "CFPropertyListCreateData", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFPropertyListCreateData(IntPtr allocator, IntPtr cfdata, int fomrat, int flags, char[] buffer);

        /// <summary>
        /// Copies a managed byte array into a new CFData, with the length given as the byte count
        /// of the array.
        /// </summary>
        [DllImport(DllName, EntryPoint = "CFDataCreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFDataCreate(IntPtr allocator, byte[] bytes, uint length);

        /// <summary>
        /// Parses plist data of whatever format the bytes hold, so FormatPlistToXMLData can accept
        /// a binary blob taken from the files table.
        /// </summary>
        [DllImport(DllName, EntryPoint = "CFPropertyListCreateWithData", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFPropertyListCreateWithData(IntPtr allocator, IntPtr cfdata, int flags, IntPtr listformat, char[] buffer);

        /// <summary>
        /// Re-serializes a property list as XML bytes inside a new CFData.
        /// </summary>
        [DllImport(DllName, EntryPoint = "CFPropertyListCreateXMLData", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFPropertyListCreateXMLData(IntPtr cxl, IntPtr dic);

        /// <summary>
        /// The length returned here sets the size of the managed copy made by both conversion
        /// helpers.
        /// </summary>
        [DllImport(DllName, EntryPoint = "CFDataGetLength", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFDataGetLength(IntPtr data);

        /// <summary>
        /// The pointer refers to memory owned by the CFData, so the helpers copy the bytes out
        /// before releasing that object.
        /// </summary>
        [DllImport(DllName, EntryPoint = "CFDataGetBytePtr", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFDataGetBytePtr(IntPtr data);

        /// <summary>
        /// Releases objects from the Create calls above; each helper releases its output, then the
        /// property list, then the input.
        /// </summary>
        [DllImport(DllName, EntryPoint = "CFRelease", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CFRelease(IntPtr lpObj);


        /// <summary>
        /// Guards the one-time creation of the load task in QueryRecordsAsync.
        /// </summary>
        object lock_read = new object();

        /// <summary>
        /// Unencrypted mode: records come from sourceDir/Manifest.db, and no not-found handler is
        /// attached.
        /// </summary>
        public ManifestDB(string sourceDir)
        {
            this.sourceDir = sourceDir;
        }

        /// <summary>
        /// Encrypted mode: records come from unlockDir/Manifest.db, and the handler supplies
        /// another path when that file is missing.
        /// </summary>
        public ManifestDB(string sourceDir, string unlockDir, DBNotFoundHandler manifestNotFound)
        {
            DBNotFoundEvent += manifestNotFound;
            this.sourceDir = sourceDir;
            this.unlockDir = unlockDir;
            this.isEncrypt = true;
        }

        #region 静态公共方法

        /// <summary>
        /// Returns the empty string for a null, empty or missing path; otherwise the uppercase hex
        /// MD5 of the file's bytes, two characters per byte, so 32 characters in all.
        /// </summary>
        public static string GetMD5(string path)
        {
            if (string.IsNullOrEmpty(path) || File.Exists(path) == false)
            {
                return string.Empty;
            }

            // The file is opened read-only and hashed as a stream, so it is not loaded into memory
            // at once.
            FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            Byte[] bytes = md5.ComputeHash(fs);
            md5.Clear();
            string reuslt = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                // ToString("X") drops the leading zero, so PadLeft restores it: byte 0x0A gives
                // "A", which becomes "0A".
                reuslt = reuslt + bytes[i].ToString("X").PadLeft(2, '0');
            }

            fs.Close();
            return reuslt;
        }

		/// <summary>
		/// Same uppercase two-digit hex format as the file overload, computed over an in-memory
		/// buffer.
		/// </summary>
		public static string GetMD5(Byte[] data)
		{
			Byte[] bytes = GetMD5Byte(data);
			string reuslt = "";
			for (int i = 0; i < bytes.Length; i++)
			{
				reuslt = reuslt + bytes[i].ToString("X").PadLeft(2, '0');
			}

			return reuslt;
		}

		/// <summary>
		/// Returns the raw 16-byte MD5 digest; GetMD5(byte[]) turns it into hex.
		/// </summary>
		public static Byte[] GetMD5Byte(Byte[] data)
		{
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			Byte[] bytes = md5.ComputeHash(data);
			md5.Dispose();

			return bytes;
		}

		/// <summary>
		/// Opens directoryPath/Manifest.db and returns the Files row count plus 1000; a table with
		/// 250 rows gives 1250.
		/// </summary>
		public static ulong GetCount(string directoryPath)
        {
            ulong count = 0;
            OpenDB(Path.Combine(directoryPath, DBName), (cmd) =>
            {
                count = GetCount(cmd);
            });

            return count;
        }

        /// <summary>
        /// Shares the caller's open command, which lets BuildItemFolder use it inside its own
        /// transaction. Only the first row of the count query is read.
        /// </summary>
        private static ulong GetCount(SQLiteCommand command)
        {
            ulong count = 0;
            command.CommandText = "select count(*) as line from Files";
            using (var reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        count = Convert.ToUInt64(reader["line"]);
                        break;
                    }
                }
            }

            // The offset is added even when the query returns no row, so an empty table gives
            // 1000. BuildItemFolder uses this value as a lower bound for new inode numbers.
            count += 1000;

            return count;
        }

        #region OpenDB

        /// <summary>
        /// Runs one parameterized query on a new connection and passes the reader to the action.
        /// The action runs only when the query returns rows, so an empty result leaves the caller's
        /// list untouched.
        /// </summary>
        private static void OpenDB(string dbPath, string sql, Action<SQLiteDataReader> action, params SQLiteParameter[] parameters)
        {
            using (var connet = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
            {
                connet.Open();
                using (var command = new SQLiteCommand(connet))
                {
                    command.CommandText = sql;
                    // Parameters are optional; ReadManifest calls this without any.
                    if (parameters != null && parameters.Length > 0) command.Parameters.AddRange(parameters);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Exceptions thrown by the action are traced and swallowed here, so
                            // callers get whatever records were collected before the failure.
                            try
                            {
                                if (action != null)
                                {
                                    action(reader);
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceWarning($"manifest operation ex:{ex}");
                            }
                        }
                    }
                }

                connet.Close();
            }
        }

        /// <summary>
        /// Passes an open command to the action so it can run several statements on one connection.
        /// Unlike the reader overload, an exception is rethrown to the caller.
        /// </summary>
        private static void OpenDB(string dbPath, Action<SQLiteCommand> action)
        {
            Exception exception = null;
            using (var connet = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
            {
                connet.Open();
                using (var command = new SQLiteCommand(connet))
                {
                    try
                    {
                        if (action != null)
                        {
                            action(command);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning($"manifest operation ex:{ex}");
                        // The exception is held instead of rethrown here so the command and
                        // connection are disposed first.
                        exception = ex;
                    }
                }

                connet.Close();
            }

            // Rethrown only after the using block has closed the connection.
            if (exception != null) throw exception;
        }

        #endregion 

        /// <summary>
        /// Converts plist bytes of any format into XML bytes. Returns null for null or empty input,
        /// when CFDataCreate fails, or when XML conversion yields nothing; UpdateSignleItem uses it
        /// to read the binary blob in the file column.
        /// </summary>
        public static byte[] FormatPlistToXMLData(byte[] databyte)
        {
            byte[] databackup = null;
            if (databyte == null || databyte.Length == 0) return databackup;
            var inputData = CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);
            if (inputData != IntPtr.Zero)
            {
                // The 1000-char error buffer is handed to the native call, and nothing reads it
                // afterwards.
                char[] charValue = new char[1000];
                var propertyList = CFPropertyListCreateWithData(IntPtr.Zero, inputData, 0, IntPtr.Zero, charValue);
                var outputData = CFPropertyListCreateXMLData(IntPtr.Zero, propertyList);
                if (outputData != IntPtr.Zero)
                {
                    var length = CFDataGetLength(outputData);
                    var valuebufferPtr = CFDataGetBytePtr(outputData);
                    // The array is sized before the pointer check, so a null byte pointer yields a
                    // zero-filled array of the reported length.
                    databackup = new byte[length];
                    if (valuebufferPtr != IntPtr.Zero)
                    {
                        for (int i = 0; i < length; i++)
                        {
                            // Bytes are copied one at a time from native memory, because the
                            // buffer is released right after.
                            byte tempByte = Marshal.ReadByte(valuebufferPtr, i);
                            databackup[i] = tempByte;
                        }
                    }
                    CFRelease(outputData);
                }
                CFRelease(propertyList);
                CFRelease(inputData);
            }

            return databackup;
        }
              
        /// <summary>
        /// Serializes a managed plist graph with PListReadWrite into XML, encodes it as UTF-8, and
        /// passes it through CoreFoundation to produce the bytes written back to the file column.
        /// Returns null when the conversion yields nothing.
        /// </summary>
        public static byte[] WriteBinaryManifestPlist(object manifest)
        {
            byte[] databyte = null;
            var xml = PListReadWrite.writeXml(manifest);
            var plist = Encoding.UTF8.GetBytes(xml);

            if (plist != null && plist.Length > 0)
            {
                databyte = FormatPlistFromXMLData(plist);
            }
            return databyte;
        }

        /// <summary>
        /// XML-to-serialized counterpart of FormatPlistToXMLData. It returns null when any native
        /// step yields a null object or when the output length is zero, and it releases each object
        /// only when that object was created.
        /// </summary>
        private static byte[] FormatPlistFromXMLData(byte[] databyte)
        {
            byte[] databackup = null;
            var inputData = CFDataCreate(IntPtr.Zero, databyte, (uint)databyte.Length);
            if (inputData != IntPtr.Zero)
            {
                char[] charValue = new char[1000];
                var propertyList = CFPropertyListCreateFromXMLData(IntPtr.Zero, inputData, 0, charValue);
                if (propertyList != IntPtr.Zero)
                {
                    char[] charValue1 = new char[1000];
                    // The error buffer here is separate from the one used for parsing, and neither
                    // is read afterwards.
                    var outputData = CFPropertyListCreateData(IntPtr.Zero, propertyList, 200, 0, charValue1);
                    if (outputData != IntPtr.Zero)
                    {
                        int length = CFDataGetLength(outputData);
                        if (length > 0)
                        {
                            var valuebufferPtr = CFDataGetBytePtr(outputData);
                            databackup = new byte[length];
                            if (valuebufferPtr != IntPtr.Zero)
                            {
                                for (int i = 0; i < length; i++)
                                {
                                    byte tempByte = Marshal.ReadByte(valuebufferPtr, i);
                                    databackup[i] = tempByte;
                                }
                            }
                        }
                        CFRelease(outputData);
                    }
                    CFRelease(propertyList);
                }

                CFRelease(inputData);
            }
            return databackup;
        }

        #region instance method

        /// <summary>
        /// Initializes static members of the <see cref="ManifestDB" /> class.
        /// static constructor
        /// </summary>
        static ManifestDB()
        {
            var resDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "itunes");
            DirectoryExtension.DirectoryTryCopy(Path.Combine(resDir, Environment.Is64BitProcess ? "x64" : "x86"), resDir);
        }

        #region insert
        /// <summary>
        /// Inserts the records and returns the ones whose insert threw. BuildItemFolder first
        /// appends generated parent-folder records to the caller's list. The work runs through
        /// cmd.OpenTransAction, and each record gets its own savepoint, so a failure undoes only
        /// that record's changes.
        /// </summary>
        public static List<MBFileRecord> Insert(string manifestPath, List<MBFileRecord> records)
        {
            // Null or empty input returns an empty list without opening the database.
            if (records == null || records.Count == 0) return new List<MBFileRecord>();
            if (!manifestPath.EndsWith(DBName, StringComparison.OrdinalIgnoreCase)) manifestPath = Path.Combine(manifestPath, DBName);
            var backupPath = Path.GetDirectoryName(manifestPath);

            var failedRecords = new List<MBFileRecord>();

            OpenDB(manifestPath, (cmd) =>
                cmd.OpenTransAction(() =>
                {
                    // The highest inode among the input seeds the numbering of generated folders;
                    // the guard above keeps Max from seeing an empty list.
                    ulong node = records.Max(p => p.inode);
                    // Folder records are appended to records before the loop, so they are inserted
                    // in the same pass as the files.
                    BuildItemFolder(cmd, records, node);

                    foreach (var record in records)
                    {
                        // The savepoint wraps the delete as well as the insert, so a failed insert
                        // also restores any row that was deleted.
                        cmd.CommandText = "savepoint insert_record";
                        cmd.ExecuteNonQuery();
                        // Existence is checked by record.key. A count of zero or null leads to an
                        // insert. A count of one deletes the row first and inserts only if exactly
                        // one row was deleted. A higher count skips the record without adding it
                        // to failedRecords.
                        cmd.CommandText = "select Count(*) from files where fileID=@fileID";
                        cmd.Parameters.AddWithValue("@fileID", record.key);
                        var isContinue = false;
                        var status = cmd.ExecuteScalar();
                        var result = System.Convert.IsDBNull(status) ? null : status;
                        if (result == null) isContinue = true;
                        else if (System.Convert.ToInt32(result) == 0) isContinue = true;
                        else if (System.Convert.ToInt32(result) == 1)
                        {
                            cmd.CommandText = "delete from files where fileID=@fileID";
                            cmd.Parameters.AddWithValue("@fileID", record.key);
                            if (cmd.ExecuteNonQuery() == 1) isContinue = true;
                        }

                        if (isContinue)
                        {
                            try
                            {
                                var sql = "insert into files(fileID,domain,relativePath,flags,file) values(@fileID,@domain,@relativePath,@flags,@file)";
                                cmd.CommandText = sql;
                                // The blob is expected in a subfolder named after the key's first
                                // two characters: key "ab12…" maps to backupPath/ab/ab12…. A key
                                // shorter than two characters throws here and ends up in
                                // failedRecords.
                                var directoryPath = Path.Combine(backupPath, record.key.Substring(0, 2));
                                var filePath = Path.Combine(directoryPath, record.key);

                                Byte[] fileByte = null;
                                // A prebuilt record.fileByte is used as is. Otherwise the builder
                                // is chosen from case-insensitive substring tests on Path and
                                // Domain, and the first matching test wins.
                                if (record.fileByte != null)
                                {
                                    fileByte = record.fileByte;
                                }
                                else
                                {
                                    var builderParameter = new FileByteParameter();

                                    if (File.Exists(filePath))
                                    {
                                        // When the file exists, a Path containing "sms" selects
                                        // Message with the file's SHA1. Hash creation is then
                                        // switched off unless the path ends in ".jpg", so
                                        // "Library/SMS/Attachments/x.jpg" keeps the default
                                        // setting.
                                        if (record.Path.ToLower().Contains("sms"))
                                        {
                                            builderParameter.SHA1 = FileSHA1(directoryPath, record.key);
                                            if (!record.Path.ToLower().EndsWith(".jpg")) builderParameter.IsCreateHash = false;
                                            fileByte = BuildFileByte(record, FileByteType.Message, builderParameter);
                                        }
                                        else if (record.Path.ToLower().Contains("voicemail")
                                            || record.Domain.ToLower().Contains("line"))
                                        {
                                            builderParameter.SHA1 = FileSHA1(directoryPath, record.key);
                                            fileByte = BuildFileByte(record, FileByteType.VoiceMail, builderParameter);
                                        }
                                        else if (record.Path.ToLower().Contains("recordings"))
                                        {
                                            // For recordings, the key's UTF-8 bytes take the place
                                            // of a file hash in the SHA1 parameter.
                                            builderParameter.SHA1 = Encoding.UTF8.GetBytes(record.key);
                                            fileByte = BuildFileByte(record, FileByteType.VoiceMemo, builderParameter);
                                        }
                                        else if (record.Domain.ToLower().Contains("whatsapp")
                                            || record.Domain.ToLower().Contains("viber"))
                                        {
                                            builderParameter.SHA1 = FileSHA1(directoryPath, record.key);
                                            fileByte = BuildFileByte(record, FileByteType.WhatsApp, builderParameter);
                                        }
                                        else
                                        {
                                            // Every existing file not matched above is built as a
                                            // Note with default parameters, so no content hash is
                                            // computed for it.
                                            fileByte = BuildFileByte(record, FileByteType.Note, builderParameter);
                                        }
                                    }
                                    else
                                    {
                                        // When the file is missing, no hash is computed. SMS and
                                        // Note records are marked IsFile = false, while
                                        // WhatsApp/Viber records only have hash creation switched
                                        // off.
                                        if (record.Path.ToLower().Contains("sms"))
                                        {
                                            builderParameter.IsCreateHash = false;
                                            builderParameter.IsFile = false;
                                            fileByte = BuildFileByte(record, FileByteType.Message, builderParameter);
                                        }
                                        else if (record.Domain.ToLower().Contains("whatsapp")
                                            || record.Domain.ToLower().Contains("viber"))
                                        {
                                            builderParameter.IsCreateHash = false;
                                            fileByte = BuildFileByte(record, FileByteType.WhatsApp, builderParameter);
                                        }
                                        else
                                        {
                                            builderParameter.IsFile = false;
                                            fileByte = BuildFileByte(record, FileByteType.Note, builderParameter);
                                        }
                                    }
                                }

                                // Parameters are added to the command's collection and not cleared
                                // between records, so earlier values with the same names stay in
                                // it.
                                cmd.Parameters.AddWithValue("@fileID", record.fileID);
                                cmd.Parameters.AddWithValue("@domain", record.domain);
                                cmd.Parameters.AddWithValue("@relativePath", record.relativePath);
                                cmd.Parameters.AddWithValue("@flags", record.flags);
                                cmd.Parameters.AddWithValue("@file", fileByte);

                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // The record is reported and its changes since the savepoint are
                                // undone, including a delete made for an existing row.
                                Trace.TraceWarning($"insert \"{record}\" to \"{manifestPath}\" ex: {ex}");
                                failedRecords.Add(record);
                                cmd.CommandText = "rollback to insert_record";
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // ROLLBACK TO keeps the savepoint in SQLite, so releasing it is valid on
                        // both the success path and the failure path.
                        cmd.CommandText = "release insert_record";
                        cmd.ExecuteNonQuery();
                    }
                }));

            return failedRecords;
        }

        /// <summary>
        /// Combines dir and fileName and hashes that file.
        /// </summary>
        public static byte[] FileSHA1(string dir, string fileName)
        {
            return FileSHA1(Path.Combine(dir, fileName));
        }

        /// <summary>
        /// Returns the 20-byte SHA1 of the whole file, read into memory at once. A null, empty or
        /// missing path returns null with a warning and stack trace, and a read or hash failure
        /// returns null with a warning.
        /// </summary>
        public static byte[] FileSHA1(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Trace.TraceWarning("compute hash failed, path:" + path);
                Trace.TraceWarning("StackTrace:" + Environment.StackTrace);
                return null;
            }
            try
            {
                return SHA1(File.ReadAllBytes(path));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("compute hash ex:" + ex.Message + ", path: " + path);
            }

            return null;
        }

        /// <summary>
        /// For each file record, walks up its Path and creates a folder record for each ancestor
        /// that is not in the input list, not already generated, and not in the database. The loop
        /// stops once no slash remains, so a top-level segment gets no record: "a/b/c.txt" yields a
        /// record for "a/b" only. The new records are appended to records.
        /// </summary>
        public static void BuildItemFolder(SQLiteCommand cmd, List<MBFileRecord> records, ulong node)
        {
            // The counter starts at the larger of the highest input inode and the Files row count
            // plus 1000.
            node = Math.Max(node, GetCount(cmd));
            var folderRecords = new List<MBFileRecord>();
            foreach (var record in records)
            {
                // Folder records in the input are not walked themselves, but the lookup below
                // still finds them by Path.
                if (record.IsFile == false) continue;

                var path = record.Path;
                if (path.Contains("/") == false) continue;

                var folder = path.Substring(0, path.LastIndexOf("/"));
                while (folder.Contains("/"))
                {
                    var existingRecord = records.Find(mb => mb.Path == folder);
                    var generatedRecord = folderRecords.Find(mb => mb.Path == folder);
                    // A folder that is already known is skipped, and the walk moves up one level
                    // to check its parent.
                    if (existingRecord != null || generatedRecord != null) folder = folder.Substring(0, folder.LastIndexOf("/"));
                    else
                    {
                        // The counter advances before the database lookup, so a folder that
                        // already has a row still consumes a number, which leaves a gap.
                        node++;
                        cmd.CommandText = "select fileID from files where fileID=@relativePath";
                        cmd.Parameters.AddWithValue("@relativePath", BuildFileKey(record.domain, folder));
                        // ExecuteScalar returns null when no row matches, and only then is a
                        // record created.
                        var fileID = cmd.ExecuteScalar();
                        if (fileID == null)
                        {
                            var folderRecord = new MBFileRecord();
                            folderRecord.Domain = record.Domain;
                            folderRecord.FileLength = 0;
                            folderRecord.UserId = 501;
                            folderRecord.GroupId = 501;
                            folderRecord.Path = folder;
                            folderRecord.Mode = 16877;
                            folderRecord.inode = node;
                            folderRecord.flag = 2;
                            // Key is the lowercase hex SHA1 of "domain-path", computed the same
                            // way as BuildFileKey.
                            folderRecord.key = BuildFileKey(folderRecord.domain, folderRecord.Path).ToLower();

                            folderRecords.Add(folderRecord);
                        }

                        folder = folder.Substring(0, folder.LastIndexOf("/"));
                    }
                }
            }

            // Mutates the caller's list, which is how Insert picks up the folders.
            records.AddRange(folderRecords);
        }

        /// <summary>
        /// Stores the derived key in record.fileID, overwriting any value already there.
        /// </summary>
        public static void BuildFileKey(MBFileRecord record)
        {
            record.fileID = BuildFileKey(record.domain, record.relativePath);
        }

        /// <summary>
        /// Key is the lowercase hex SHA1 of the UTF-8 string domain + "-" + relativePath, 40
        /// characters. For example, domain "HomeDomain" and path "Library/x" hash
        /// "HomeDomain-Library/x". A null domain or path concatenates as empty, and a hashing
        /// failure returns null.
        /// </summary>
        public static string BuildFileKey(string domain, string relativePath)
        {
            var key = domain + "-" + relativePath;
            var sha1 = SHA1(Encoding.UTF8.GetBytes(key));
            if (sha1 == null) return null;

            var domainRelativePath = "";
            for (int i = 0; i < sha1.Length; i++) domainRelativePath = domainRelativePath + sha1[i].ToString("x2");

            return domainRelativePath.ToLower();
        }

        /// <summary>
        /// Maps each FileByteType to its builder and delegates to Build; any value outside the five
        /// handled cases throws NotImplementedException.
        /// </summary>
        public static byte[] BuildFileByte(MBFileRecord record, FileByteType byteType, FileByteParameter parameter)
        {
            FileByteBuilderBase builder = null;
            switch (byteType)
            {
                case FileByteType.Message:
                    builder = new FBBMessage();
                    break;
                case FileByteType.VoiceMail:
                    builder = new FBBVoiceMail();
                    break;
                case FileByteType.Note:
                    builder = new FBBNote();
                    break;
                case FileByteType.VoiceMemo:
                    builder = new FBBVoiceMemo();
                    break;
                case FileByteType.WhatsApp:
                    builder = new FBBWhatsApp();
                    break;
                default:
                    throw new NotImplementedException($"build \"{record}\" is not Implemented");
            }

            return builder.Build(record, parameter);
        }

        /// <summary>
        /// Adds every ancestor of a slash-separated path to the list, deepest first, skipping
        /// duplicates. "a/b/c" adds "a/b" and then "a", so unlike BuildItemFolder it includes the
        /// top-level segment.
        /// </summary>
        public static void BuildDirectriesOfPath(List<string> directries, string path)
        {
            var tempPath = path;
            while (tempPath.Contains("/")) {
                tempPath = tempPath.Substring(0, tempPath.LastIndexOf("/"));
                if (directries.Contains(tempPath) == false) {
                    directries.Add(tempPath);
                }
            }
        }

        /// <summary>
        /// Creates a folder record that takes the caller's current inode and then advances the
        /// counter, so consecutive calls get consecutive numbers. Its key is derived from domain
        /// and relativePath.
        /// </summary>
        public static MBFileRecord BuildRecordOfFolder(string domain, string relativePath, ref ulong inode)
        {
            var record = new MBFileRecord();
            record.Domain = domain;
            record.FileLength = 0;
            record.UserId = 501;
            record.GroupId = 501;
            record.Path = relativePath;
            record.Mode = 16877;
            record.inode = inode;
            record.flag = 2;
            record.key = BuildFileKey(record.domain, record.relativePath);

            inode = inode + 1;

            return record;
        }

        /// <summary>
        /// Reuses the folder builder, so a file consumes one inode as well, then overrides length,
        /// mode and flag.
        /// </summary>
        public static MBFileRecord BuildRecordOfFile(string domain, string relativePath, long fileLenfth, ref ulong inode)
        {
            var record = BuildRecordOfFolder(domain, relativePath, ref inode);
            record.FileLength = fileLenfth;
            record.Mode = 33188;
            record.flag = 1;

            return record;
        }

        /// <summary>
        /// 计算SHA1值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static byte[] SHA1(byte[] data)
        {
            try
            {
                var sha = new SHA1CryptoServiceProvider();

                return sha.ComputeHash(data);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"compute SHA1 ex: {ex}");
            }

            return null;
        }
        #endregion

        public void UpdateManifestDB(String manifestPath, String DBKey, Int64 size, Byte[] hashStr)
        {
        }

        /// <summary>
        /// Returns rows whose domain equals domainName exactly, with null treated as the empty
        /// string. Rows whose parsed file value is null are dropped. A read failure is swallowed by
        /// OpenDB, so the list may be partial.
        /// </summary>
        public static List<MBFileRecord> QueryRecordByDomain(string manifestPath, string domainName)
        {
            if (!manifestPath.EndsWith(DBName, StringComparison.OrdinalIgnoreCase)) manifestPath = Path.Combine(manifestPath, DBName);
            var records = new List<MBFileRecord>();
            OpenDB(manifestPath, "select * from files where domain=@domain", (reader) =>
            {
                while (reader.Read())
                {
                    var record = new MBFileRecord(reader);
                    if (record.file != null) records.Add(record);
                }
            }, new SQLiteParameter("@domain", domainName ?? string.Empty));

            return records;
        }

        /// <summary>
        /// Wraps domainName in % on both sides, so any domain containing it matches. Any % or _
        /// inside domainName also acts as a wildcard.
        /// </summary>
        public static List<MBFileRecord> QueryRecordByLikeDomain(string manifestPath, string domainName)
        {
            if (!manifestPath.EndsWith(DBName, StringComparison.OrdinalIgnoreCase)) manifestPath = Path.Combine(manifestPath, DBName);
            var records = new List<MBFileRecord>();
            OpenDB(manifestPath, "select * from files where domain like @domain", (reader) =>
            {
                while (reader.Read())
                {
                    var record = new MBFileRecord(reader);
                    if (record.file != null) records.Add(record);
                }
            }, new SQLiteParameter("@domain", "%" + domainName + "%"));

            return records;
        }

        /// <summary>
        /// Loads or reuses the full record cache, blocking the calling thread, then returns the
        /// first fileID match ignoring case, or null.
        /// </summary>
        public MBFileRecord QueryRecordByFileID(string fileID)
        {
            var records = this.QueryRecordsAsync().GetAwaiter().GetResult();
            if (records == null) return null;

            return records.FirstOrDefault(p => p.fileID.Equals(fileID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 读取mainfestDB，得到所有的备份文件
        /// </summary>
        /// <returns></returns>
        public List<MBFileRecord> QueryRecords()
        {
            return QueryRecordsAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns the cache once it is non-empty. Otherwise a double-checked lock creates at most
        /// one load task per instance, and every caller awaits that task. A completed load that
        /// found nothing is not retried: later calls await the finished task and get its empty
        /// list, and a faulted task rethrows on every call.
        /// </summary>
        public async Task<List<MBFileRecord>> QueryRecordsAsync()
        {
            if (FileRecords != null && FileRecords.Count > 0) return FileRecords;

            if (task == null)
            {
                lock (lock_read)
                {
                    if (task == null)
                    {
                        task = new Task(() =>
                        {
                            DoGetFileRecords();
                        });

                        task.ConfigureAwait(false);
                        task.Start();
                    }
                }
            }
            await task.ConfigureAwait(false);

            return FileRecords;
        }
        Task task = null;
        /// <summary>
        /// Chooses the database path, then fills FileRecords. In encrypted mode a missing unlockDir
        /// copy is replaced by whatever path the handler returns.
        /// </summary>
        private void DoGetFileRecords()
        {
            var manifestDB = Path.Combine(sourceDir, DBName);
            if (isEncrypt)
            {
                dbPath = Path.Combine(unlockDir, DBName);
                // Called without a null check, so encrypted mode depends on a handler being
                // attached whenever the decrypted file is missing.
                if (!File.Exists(dbPath)) dbPath = DBNotFoundEvent(manifestDB, dbPath);
            }
            else
            {
                dbPath = manifestDB;
            }

            FileRecords = ReadManifest(dbPath);
        }

        /// <summary>
        /// Reads every row with a non-null file value, then splits the list into contiguous chunks
        /// for parallel per-record analysis. Chunk size is ceil(count / cores): 10 records on 4
        /// cores give ranges [0,3), [3,6), [6,9) and [9,10). A missing file returns an empty list.
        /// </summary>
        private List<MBFileRecord> ReadManifest(string file)
        {
            if (!File.Exists(dbPath))
            {
                Trace.TraceWarning($"\"{dbPath}\" is nor exists");
                return new List<MBFileRecord>();
            }

            var records = new List<MBFileRecord>();
            OpenDB(file, "select * from files", (targetReader) =>
            {
                while (targetReader.Read())
                {
                    var record = new MBFileRecord(targetReader);
                    if (record.file != null) records.Add(record);
                }
            });

            // A new empty list is returned instead of the local one, so the parallel stage runs
            // only when there is work.
            if (records.Count == 0) return new List<MBFileRecord>();

            var coreCount = Environment.ProcessorCount;
            var partionCount = (int)Math.Max(1, Math.Ceiling((double)records.Count / coreCount));
            var rangePartitioner = Partitioner.Create(0, records.Count, partionCount);
            List<Task> tasks = new List<Task>();

            var options = new ParallelOptions()
            {
                MaxDegreeOfParallelism = coreCount
            };

            Parallel.ForEach(rangePartitioner, options, (range) =>
            {
                // GetRange copies the list, but the items are the same objects, so analysis acts
                // on the records that are returned.
                var list_Item = records.GetRange(range.Item1, range.Item2 - range.Item1);

                var itemTask = AnalysisAItemAsync(list_Item);
                // The ForEach body runs concurrently and List is not thread-safe, so additions are
                // serialized.
                lock (tasks) tasks.Add(itemTask);
            });

            // Blocks until every chunk finishes; any chunk exception surfaces here as an
            // AggregateException.
            Task.WaitAll(tasks.ToArray());

            return records;
        }

        /// <summary>
        /// Runs one chunk's records sequentially on a thread-pool thread.
        /// </summary>
        private async Task AnalysisAItemAsync(List<MBFileRecord> records)
        {
            await Task.Run(() =>
            {
                foreach (MBFileRecord item in records) AnalystsItem(item);
            });
        }

        private void AnalystsItem(MBFileRecord rec)
        {

        }

        /// <summary>
        /// 更新单个备份文件的manifest
        /// </summary>
        public static void UpdateSignleItem(string manifestPath, string targetPath)
        {
            UpdateSignleItem(manifestPath, Path.GetFileName(targetPath), new FileInfo(targetPath).Length, FileSHA1(targetPath));
        }

        /// <summary>
        /// Loads the row's plist blob, converts it to XML, and parses it. It replaces the first
        /// 20-byte data entry in $objects with fileHash, setting Size in dictionaries visited
        /// before the match, and appends the hash when nothing matches. It then writes the
        /// re-serialized blob back to the same row.
        /// </summary>
        public static void UpdateSignleItem(string manifestPath, string fileID, long fileSize, byte[] fileHash)
        {
            // Fails fast on a null hash, a missing hash being the one argument the patch cannot do
            // without.
            if (fileHash == null) throw new ArgumentNullException("\"fileHash\" can not be null");
            if (!manifestPath.EndsWith(DBName, StringComparison.OrdinalIgnoreCase)) manifestPath = Path.Combine(manifestPath, DBName);
            if (!File.Exists(manifestPath)) throw new FileNotFoundException($"\"{manifestPath}\" is not exists");

            OpenDB(manifestPath, (cmd) =>
            {
                Byte[] mbsdata = null;
                cmd.CommandText = "select file,domain from files where fileID=@fileID";
                cmd.Parameters.AddWithValue("@fileID", fileID);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // If more than one row matches, the last row read wins.
                            mbsdata = ManifestDB.FormatPlistToXMLData(reader["file"] as byte[]);
                        }
                    }
                }

                var plist = PListReadWrite.readPlist(mbsdata);
                // A row that is missing or does not parse leaves the database unchanged.
                if (plist == null)
                {
                    Trace.TraceWarning("can not found manifest record, fileID:" + fileID);
                    return;
                }

                Dictionary<string, object> archive = plist as Dictionary<string, object>;
                if (archive != null)
                {
                    // The indexer throws when $objects is absent; OpenDB traces and rethrows that
                    // exception.
                    object objectsValue = archive["$objects"];
                    if (objectsValue != null && objectsValue is List<object>)
                    {
                        bool isFind = false;
                        List<object> objects = archive["$objects"] as List<object>;
                        // The scan stops at the first replacement, so Size is updated only in
                        // dictionaries that come before it.
                        for (int i = 0; i < objects.Count; i++)
                        {
                            if (objects[i] is byte[])
                            {
                                if ((objects[i] as byte[]).Length != 20) continue;
                                objects[i] = fileHash;
                                isFind = true;
                                break;
                            }
                            else if (objects[i] is Dictionary<string, object>)
                            {
                                var archivedObject = objects[i] as Dictionary<string, object>;
                                if (archivedObject.ContainsKey("Size"))
                                {
                                    archivedObject["Size"] = fileSize;
                                }
                                if (archivedObject.ContainsKey("NS.data"))
                                {
                                    byte[] bytes = archivedObject["NS.data"] as byte[];
                                    if (bytes != null && bytes.Length == 20)
                                    {
                                        archivedObject["NS.data"] = fileHash;
                                        isFind = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!isFind)
                        {
                            // When no 20-byte entry exists, the hash is added as a new top-level
                            // object.
                            if (fileHash != null && fileHash.Length > 0) objects.Add(fileHash);
                        }
                    }
                }

                // When the root is not a dictionary, the parsed plist is written back without
                // changes.
                var modifiedbyte = WriteBinaryManifestPlist(plist);
                if (modifiedbyte != null && modifiedbyte.Length > 0)
                {
                    // New parameter names are used because the earlier @fileID parameter is still
                    // in the command's collection.
                    cmd.CommandText = "UPDATE Files SET file=@file WHERE fileID=@sourcefileID";
                    cmd.Parameters.AddWithValue("@file", modifiedbyte);
                    cmd.Parameters.AddWithValue("@sourcefileID", fileID);
                    cmd.ExecuteNonQuery();
                }
            });
        }
        #endregion

        #endregion
    }
}
