/*
 * Holds one entry of the backup manifest: file ID, domain, relative path, flags and the metadata
 * blob. An entry comes from a SQLite row or is built by hand. Many public fields carry byte-level
 * metadata (name parts, mode, owner, times, length, properties) that this class never fills
 * itself. Encryption_Key is read lazily from the blob's archived plist, and the mode helpers read
 * POSIX file-type bits from Mode.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using ToolsHelper.Plist;

namespace iOSBackup.Manifest.Model
{
    public class MBFileRecord
    {
        #region Property

        public string Domain
        {
            get
            {
                return domain;
            }
            set
            {
                domain = value;
            }
        }
        public string Path
        {
            get
            {
                return relativePath;
            }
            set
            {
                relativePath = value;
            }
        }
        /// <summary>
        /// The getter truncates the int flags to its low byte (for example, 257 reads as 1), and
        /// the setter widens it back.
        /// </summary>
        public byte flag
        {
            get
            {
                return (byte)flags;
            }
            set
            {
                flags = value;
            }
        }
        /// <summary>
        /// key and oldKey both read and write fileID, so setting one changes the other.
        /// </summary>
        public string key
        {
            get
            {
                return fileID;
            }
            set
            {
                fileID = value;
            }
        }
        public string oldKey
        {
            get
            {
                return fileID;
            }
            set
            {
                fileID = value;
            }
        }
        public byte[] fileByte
        {
            get
            {
                return file;
            }
            set
            {
                file = value;
            }
        }
        /// <summary>
        /// Defaults to a one-byte zero array, not null.
        /// </summary>
        public byte[] propertybyte { set; get; } = new byte[1];
        public string LocalPath
        {
            get
            {
                return localPath;
            }
            set
            {
                localPath = value;
            }
        }
        #endregion

        public MBFileRecord()
        {
        }

        /// <summary>
        /// Expects fileID, domain, relativePath, flags and file columns. A NULL flags value makes
        /// Convert.ToInt32 throw, while a NULL file becomes null through the as cast.
        /// </summary>
        internal MBFileRecord(SQLiteDataReader reader)
        {
            fileID = reader["fileID"].ToString();
            domain = reader["domain"].ToString();
            relativePath = reader["relativePath"].ToString();
            flags = Convert.ToInt32(reader["flags"]);
            file = reader["file"] as byte[];
        }

        /// <summary>
        /// Copies only the five row columns. The file array is shared, not duplicated, and every
        /// other field, including LocalPath, Mode and a cached key, starts at its default.
        /// </summary>
        public MBFileRecord Clone()
        {
            return new MBFileRecord
            {
                fileID = fileID,
                domain = domain,
                relativePath = relativePath,
                flags = flags,
                file = file
            };
        }

        /// <summary>
        /// Example output: "fileID:abc, flag:1, path: HomeDomain-Library/x".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(
                string.Format("fileID:{0}, flag:{1}, path: {2}-{3}", fileID, flags, domain, relativePath));
            return sb.ToString();
        }

        public struct Property
        {
            public byte NameByte0;
            public byte NameByte1;
            public byte[] NameBytes;
            public string Name;
            public byte ValueByte0;
            public byte ValueByte1;
            public byte[] ValueBytes;
            public string Value;
            public bool IsPropertyASCII;
        }

        public string fileID;
        public string domain;
        public string relativePath;
        public int flags;
        public byte[] file;
        private byte[] encryption_Key;
        public byte DomainByte0;
        public byte DomainByte1;
        public byte[] DomainBytes;
        public byte PathByte0;
        public byte PathByte1;
        public byte[] PathBytes;
        public byte LinkByte0 = 0xFF;
        public byte LinkByte1 = 0xFF;
        public byte[] LinkBytes;
        public string LinkTarget;
        public string DataHash;
        public bool IsHashASCII;
        public byte AlwaysByte0 = 0xFF;
        public byte AlwaysByte1 = 0xFF;
        public byte[] AlwaysBytes;
        public string alwaysNull;
        public bool IsAlwaysASCII;
        public byte[] dbyte;
        public string data;
        public ushort Mode;
        public ulong inode;
        public uint UserId;
        public uint GroupId;
        public int aTimeSpan;
        public int bTimeSpan;
        public int cTimeSpan;
        public DateTime aTime;
        public DateTime bTime;
        public DateTime cTime;
        public byte[] lengbyte;
        public long FileLength;
        public byte[] flagbyte;
        public byte PropertyCount;
        public byte ProtectionClass;
        private string localPath;
        public Property[] Properties;
        public byte[] keyData;
        public bool IsFolder;
        /// <summary>
        /// On first read, parses the file blob as a plist and walks its "$objects" array. Any
        /// object whose NS.data is exactly 44 bytes becomes the key, so the last match wins. As a
        /// side effect it also sets ProtectionClass from any ProtectionClass entry. If nothing
        /// matches, the key stays null and the blob is parsed again on every read.
        /// </summary>
        public byte[] Encryption_Key
        {
            get
            {
                if (encryption_Key == null)
                {
                    var dic = PListReadWrite.readPlist(file) as Dictionary<string, object>;

                    if (dic != null)
                    {
                        object o;
                        if (dic.TryGetValue("$objects", out o))
                        {
                            List<object> objects = o as List<object>;
                            if (objects != null)
                                foreach (object archived in objects)
                                {
                                    Dictionary<string, object> archivedObject = archived as Dictionary<string, object>;
                                    if (archivedObject != null)
                                    {
                                        if (archivedObject.TryGetValue("NS.data", out o))
                                        {var data = o as byte[];
                                            // Data entries of any other length are ignored.
                                            if (data != null && data.Length == 44)
                                            {
                                                encryption_Key = data;
                                            }
                                        }
                                        // The value is parsed from its string form and then cast
                                        // to byte, so values above 255 keep only their low eight
                                        // bits.
                                        int protectionClass;
                                        if (archivedObject.TryGetValue("ProtectionClass", out o))
                                            if (o != null)
                                                if (int.TryParse(o.ToString(), out protectionClass))
                                                    ProtectionClass = (byte)protectionClass;
                                    }
                                }
                        }
                    }
                }
                return encryption_Key;
            }
            set
            {
                encryption_Key = value;
            }
        }
        /// <summary>
        /// True only when flags is exactly 1.
        /// </summary>
        public bool IsFile => flags == 1;

        // mode_T begin
        public int type()
        {
            // Masks the POSIX file-type bits: for example, Mode 0x81A4 gives 0x8000, a regular
            // file, while 0x41ED gives 0x4000, a directory.
            return Mode & 0xF000;
        }

        public bool is_symbolic_link()
        {
            // 0xA000 is the POSIX symbolic link type.
            return type() == 0xA000;
        }

        public bool is_regular_file()
        {
            return type() == 0x8000;
        }

        public bool is_directory()
        {
            return type() == 0x4000;
        }
    }
}
