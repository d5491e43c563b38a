/*
 * Recovers deleted rows of one table by reading the raw SQLite file rather than querying it. A
 * live connection is used only to count the table's columns; the file is then read into memory and
 * scanned page by page. Table-leaf pages listed on the freelist have every cell parsed, and the
 * free blocks of every table-leaf page are parsed with their record header partly overwritten.
 * Each candidate passes through AddRow, is keyed by page and cell or free-block offset, and the
 * result goes to the caller's delegate as JSON. All parsing helpers are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;
using SqliteDAO.Utility;
using ToolsHelper.SysLog;

namespace SqliteDAO.DataType
{
    /// <summary>
    /// One column of a recovered row: its index in the table, its SQLite serial type and its bytes
    /// as hex text.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// Position of the column in the table, counting from 0.
        /// </summary>
        public int columnIndex { get; set; }
        public long columnType { get; set; }
        /// <summary>
        /// Upper-case hex with no separators; empty when the serial type stores no bytes.
        /// </summary>
        public string columnData { get; set; }
    }

    /// <summary>
    /// Finds deleted rows of a table in the SQLite file itself: table leaf pages on the freelist,
    /// and the free blocks inside leaf pages. A candidate is kept when its record header has the
    /// table's column count and every care column holds a value.
    /// </summary>
    public class DelDataSingleStand
    {
        public delegate void GetJson(string jsonString);

        private static DelDataSingleStand _instence;

        /// <summary>
        /// Every call after the first returns the same object; it holds no fields, so sharing it
        /// carries no per-call state.
        /// </summary>
        public static DelDataSingleStand CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new DelDataSingleStand();
            }
            return _instence;
        }

        /// <summary>
        /// Hands the rows found, as JSON of Dictionary&lt;string, List&lt;Column&gt;&gt;, to getJson.
        /// </summary>
        public bool QueryDelData(string dbPath, string tableName, GetJson getJson, int[] careColumnArray, int careLen, bool isCheckCare)
        {
            try
            {
                int columnCount = 0;
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA table_info(" + tableName + ")", conn))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            columnCount++;
                        }
                    }
                }
                if (columnCount == 0)
                {
                    return false;
                }
                // The connection is already closed here, and the whole file is held in memory for
                // the scan.
                byte[] file = File.ReadAllBytes(dbPath);
                // The page size is big-endian at offset 16, and the stored value 1 stands for
                // 65536.
                int pageSize = (file[16] << 8) | file[17];
                if (pageSize == 1)
                {
                    pageSize = 65536;
                }
                HashSet<int> freePages = ReadFreelist(file, pageSize);
                Dictionary<string, List<Column>> rows = new Dictionary<string, List<Column>>();
                // Pages are numbered from 1 and only whole pages are read; with pageSize 4096 and
                // 12288 bytes, pages 1 to 3 are scanned.
                for (int page = 1; page * pageSize <= file.Length; page++)
                {
                    int start = (page - 1) * pageSize;
                    // Page 1 starts with the 100-byte database header, so its B-tree header
                    // follows it.
                    int header = page == 1 ? start + 100 : start;
                    // 0x0D marks a table leaf page; pages whose first byte no longer reads so are
                    // skipped.
                    if (file[header] != 0x0D)
                    {
                        continue;
                    }
                    if (freePages.Contains(page))
                    {
                        // The cell count is at header offsets 3 and 4, and the 2-byte cell
                        // pointers, relative to the page start, follow the 8-byte leaf header;
                        // cell 2 is read from header+12 and header+13.
                        int cellCount = (file[header + 3] << 8) | file[header + 4];
                        for (int i = 0; i < cellCount; i++)
                        {
                            int cell = start + ((file[header + 8 + i * 2] << 8) | file[header + 9 + i * 2]);
                            int pos = cell;
                            // Skips the payload size and rowid varints so pos lands on the record
                            // header.
                            ReadVarint(file, ref pos);
                            ReadVarint(file, ref pos);
                            AddRow(rows, ReadRecord(file, pos, start + pageSize, columnCount, false), careColumnArray, isCheckCare, page + "_" + i);
                        }
                    }
                    // Each free block starts with a 2-byte offset to the next one and a 2-byte
                    // size; 0 ends the chain.
                    int freeblock = (file[header + 1] << 8) | file[header + 2];
                    while (freeblock != 0 && freeblock < pageSize)
                    {
                        int block = start + freeblock;
                        int size = (file[block + 2] << 8) | file[block + 3];
                        // the first four bytes (payload size, rowid, header size) are overwritten by
                        // the free block link, so the serial types are read from there on
                        AddRow(rows, ReadRecord(file, block + 4, block + size, columnCount, true), careColumnArray, isCheckCare, page + "_f" + freeblock);
                        freeblock = (file[block] << 8) | file[block + 1];
                    }
                }
                LogMessager.WriteInfo(string.Format("Deleted rows found in {0}:{1}", tableName, rows.Count));
                // Returns true even when nothing was found; the delegate is only called when there
                // are rows.
                if (getJson != null && rows.Count > 0)
                {
                    getJson(JsonSerializer.Stringify(rows));
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including reads past the array from corrupt offsets, is logged and
                // reported as false.
                LogMessager.WriteInfo("Query deleted data failed.Message:" + ex);
                return false;
            }
        }

        /// <summary>
        /// The first trunk page number is at offset 32; each trunk holds the next trunk at 0, a
        /// leaf count at 4 and leaf page numbers from 8. Trunks go into the set too, and a trunk
        /// already seen ends the walk, so a looping chain stops.
        /// </summary>
        private static HashSet<int> ReadFreelist(byte[] file, int pageSize)
        {
            HashSet<int> pages = new HashSet<int>();
            int trunk = ReadInt(file, 32);
            while (trunk > 0 && trunk * pageSize <= file.Length && pages.Add(trunk))
            {
                int start = (trunk - 1) * pageSize;
                int count = ReadInt(file, start + 4);
                // Keeps reads inside the trunk page; with pageSize 1024 at most 254 leaf numbers
                // are read.
                for (int i = 0; i < count && start + 8 + i * 4 + 4 <= start + pageSize; i++)
                {
                    pages.Add(ReadInt(file, start + 8 + i * 4));
                }
                trunk = ReadInt(file, start);
            }
            return pages;
        }

        private static void AddRow(Dictionary<string, List<Column>> rows, List<Column> row, int[] careColumnArray, bool isCheckCare, string key)
        {
            if (row == null)
            {
                return;
            }
            // Each care value is a column index; the row is dropped when that column is missing or
            // its serial type is 0, meaning NULL.
            if (isCheckCare && careColumnArray != null)
            {
                foreach (int care in careColumnArray)
                {
                    if (care >= row.Count || row[care].columnType == 0)
                    {
                        return;
                    }
                }
            }
            rows[key] = row;
        }

        /// <summary>
        /// Reads a record whose serial types start at pos (the header size varint before it unless
        /// isHeaderLost); null when it does not fit the table.
        /// </summary>
        private static List<Column> ReadRecord(byte[] file, int pos, int end, int columnCount, bool isHeaderLost)
        {
            if (pos >= end || end > file.Length)
            {
                return null;
            }
            int headerStart = pos;
            long headerSize = 0;
            if (!isHeaderLost)
            {
                headerSize = ReadVarint(file, ref pos);
            }
            // Exactly columnCount serial types are read; types 10 and 11 are reserved in the
            // format, so they reject the candidate.
            long[] types = new long[columnCount];
            for (int i = 0; i < columnCount; i++)
            {
                if (pos >= end)
                {
                    return null;
                }
                types[i] = ReadVarint(file, ref pos);
                if (types[i] == 10 || types[i] == 11)
                {
                    return null;
                }
            }
            // The header size counts its own varint: three one-byte types give a header size of 4.
            if (!isHeaderLost && pos - headerStart != headerSize)
            {
                return null;
            }
            List<Column> row = new List<Column>();
            for (int i = 0; i < columnCount; i++)
            {
                int length = SerialLength(types[i]);
                // A negative length, or a value running past end, rejects the whole row.
                if (length < 0 || pos + length > end)
                {
                    return null;
                }
                row.Add(new Column() { columnIndex = i, columnType = types[i], columnData = length == 0 ? "" : BitConverter.ToString(file, pos, length).Replace("-", "") });
                pos += length;
            }
            return row;
        }

        private static int SerialLength(long type)
        {
            switch (type)
            {
                // Types 8 and 9 are the constants 0 and 1 and store no bytes.
                case 0: case 8: case 9: return 0;
                case 1: return 1;
                case 2: return 2;
                case 3: return 3;
                case 4: return 4;
                case 5: return 6;
                case 6: case 7: return 8;
                // Even types from 12 are blobs and odd ones from 13 are text: 18 gives 3 bytes, 25
                // gives 6.
                default: return (int)((type - (type % 2 == 0 ? 12 : 13)) / 2);
            }
        }

        private static int ReadInt(byte[] data, int pos)
        {
            // Big-endian; values from 2^31 up come out negative, which ends the freelist walk.
            return (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
        }

        /// <summary>
        /// Big-endian, 7 bits per byte while the high bit is set, and the ninth byte adds all 8
        /// bits; 0x81 0x00 gives 128. Running out of data returns the bits read so far.
        /// </summary>
        private static long ReadVarint(byte[] data, ref int pos)
        {
            long value = 0;
            for (int i = 0; i < 9 && pos < data.Length; i++)
            {
                byte b = data[pos++];
                if (i == 8)
                {
                    return (value << 8) | b;
                }
                value = (value << 7) | (long)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// The value of a recovered column: int (up to 4 bytes), long, double, string or byte[];
        /// null for NULL.
        /// </summary>
        public object ConvertColumnHexTextToObject(Column column)
        {
            // Everything below treats data as the column's stored bytes.
            byte[] data = CommonTool.GetBytes(column.columnData ?? "");
            long type = column.columnType;
            if (type == 0)
            {
                return null;
            }
            if (type == 8 || type == 9)
            {
                return (int)(type - 8);
            }
            if (type >= 1 && type <= 6)
            {
                // Seeded with -1 when the top bit is set so the result is sign-extended: bytes FF
                // FE give -2.
                long value = (data[0] & 0x80) != 0 ? -1 : 0;
                foreach (byte b in data)
                {
                    value = (value << 8) | b;
                }
                // Types 1 to 4 are boxed as int, 5 and 6 as long.
                return type <= 4 ? (object)(int)value : value;
            }
            if (type == 7)
            {
                // The double is stored big-endian, while BitConverter reads in the host's byte
                // order.
                Array.Reverse(data);
                return BitConverter.ToDouble(data, 0);
            }
            // Odd types are text and are decoded as UTF-8; even ones are returned as raw blob
            // bytes.
            if (type % 2 == 1)
            {
                return Encoding.UTF8.GetString(data);
            }
            return data;
        }

        public bool CheckPropertyTypeIsEqual(PropertyInfo property, object value)
        {
            // A boxed int fits an int or object property, but a long does not fit an int property.
            return value != null && property.PropertyType.IsAssignableFrom(value.GetType());
        }
    }
}
