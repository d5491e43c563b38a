/*
 * Reads and writes call records in one of two schemas, chosen by iOS major version through
 * IsStoreData. Version 8 or later, or no version, uses the ZCALLRECORD table; older versions use
 * the call table. QueryDataBaseData maps either row layout onto CallHistoryModel, derives the call
 * direction, the display name and the texts, and raises AnalysisProgressEvent per row.
 * InsertRecovertDeletedData writes models into the schema of the same version inside one
 * transaction. Date is never converted between the two schemas' units on the way in or out.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using iOSBackup.Manifest.Model;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsHelper.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Call history of a backup: CallHistory.storedata (ZCALLRECORD, iOS 8 and later) or the older
    /// call_history.db (call).
    /// </summary>
    public class CallHistoryDataDAL : BackupDataDAL
    {
        public delegate void AnalysisProgressHanlder(CallHistoryModel callItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public List<CallHistoryModel> CallHistoryList { get; set; }

        /// <summary>
        /// The address book, written back together with the calls.
        /// </summary>
        public string callContactDBKeyName = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";

        public CallHistoryDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        public CallHistoryDataDAL(string backupPath, Version iOSVersion, bool isEncrypt = false, Func<MBFileRecord, string, string, object, bool> EventDecrypt = null)
            : base(backupPath, iOSVersion, isEncrypt, EventDecrypt)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.CallHistory; } }

        /// <summary>
        /// A null version counts as the newer schema. For example, 7.1 gives false, while 8.0 and
        /// null give true.
        /// </summary>
        private static bool IsStoreData(Version version)
        {
            return version == null || version.Major >= 8;
        }

        protected override string GetDBKeyName(Version version, string backupPath)
        {
            // Picks one of two fixed key names, by schema.
            return IsStoreData(version) ? "5a4935c78a5255723f707230a451d79c540d2741" : "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
        }

        protected override Dictionary<string, string> TransferTables
        {
            // Both tables are listed whichever schema is in use: ZCALLRECORD with ZUNIQUE_ID and
            // call with date.
            get { return new Dictionary<string, string>() { { "ZCALLRECORD", "ZUNIQUE_ID" }, { "call", "date" } }; }
        }

        /// <summary>
        /// 查询通话记录
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Call History Datas----------");
            if (CallHistoryList == null)
            {
                CallHistoryList = new List<CallHistoryModel>();
            }
            // The version given at construction decides both the SQL and which column names the
            // row mapping reads.
            bool isStoreData = IsStoreData(_iosVersion);
            // Both queries return the newest calls first.
            string sql = isStoreData
                ? "SELECT Z_PK,ZADDRESS,ZANSWERED,ZCALLTYPE,ZDATE,ZDURATION,ZORIGINATED,ZREAD,ZLOCATION,ZISO_COUNTRY_CODE,ZUNIQUE_ID,ZNAME,ZNUMBER_AVAILABILITY FROM ZCALLRECORD ORDER BY ZDATE DESC"
                : "SELECT ROWID,address,date,duration,flags,id,name,country_code FROM call ORDER BY date DESC";
            bool result = QueryRows(isStoreData ? "ZCALLRECORD" : "call", sql, reader =>
            {
                CallHistoryModel model = new CallHistoryModel();
                if (isStoreData)
                {
                    model.RowId = GetLong(reader, "Z_PK");
                    // ZADDRESS can come back as a byte array or as text; bytes are decoded as
                    // UTF-8, and anything else is read as a string.
                    object address = reader["ZADDRESS"];
                    model.Address = address is byte[] ? Encoding.UTF8.GetString((byte[])address) : GetString(reader, "ZADDRESS");
                    model.Answered = (int)GetLong(reader, "ZANSWERED");
                    model.ZCalltype = (int)GetLong(reader, "ZCALLTYPE");
                    model.Date = GetDouble(reader, "ZDATE");
                    // ZDURATION is stored as a double and truncated to whole seconds here, so 12.7
                    // becomes 12.
                    model.Duration = (long)GetDouble(reader, "ZDURATION");
                    model.ZOriginated = (int)GetLong(reader, "ZORIGINATED");
                    model.Read = (int)GetLong(reader, "ZREAD");
                    model.ZLocation = GetString(reader, "ZLOCATION");
                    model.CountryCode = GetString(reader, "ZISO_COUNTRY_CODE");
                    model.UniqueId = GetString(reader, "ZUNIQUE_ID");
                    model.Name = GetString(reader, "ZNAME");
                    model.ZNumberAvailability = (int)GetLong(reader, "ZNUMBER_AVAILABILITY");
                    // ZORIGINATED wins over ZANSWERED: originated 1 gives OutGoing whatever was
                    // answered; otherwise answered 1 gives Incoming, and anything else gives
                    // Missed.
                    model.CallingType = model.ZOriginated == 1 ? CallingFlags.OutGoing : (model.Answered == 1 ? CallingFlags.Incoming : CallingFlags.Missed);
                }
                else
                {
                    model.RowId = GetLong(reader, "ROWID");
                    model.Address = GetString(reader, "address");
                    // call_history.db counts seconds from 1970, and Date keeps them so
                    model.Date = GetDouble(reader, "date");
                    model.Duration = GetLong(reader, "duration");
                    // For example, flags 5 has bit 0 set and gives OutGoing; flags 4 with duration
                    // 30 gives Incoming; flags 4 with duration 0 gives Missed.
                    model.Flags = (int)GetLong(reader, "flags");
                    model.Id = (int)GetLong(reader, "id");
                    model.Name = GetString(reader, "name");
                    model.CountryCode = GetString(reader, "country_code");
                    // flags: bit 0 outgoing; an incoming call of no length was missed
                    model.CallingType = (model.Flags & 1) == 1 ? CallingFlags.OutGoing : (model.Duration > 0 ? CallingFlags.Incoming : CallingFlags.Missed);
                }
                // a number with no name is filed under the number (the exports make one file per name)
                if (string.IsNullOrEmpty(model.Name))
                {
                    // If Address is empty as well, Name stays empty.
                    model.Name = model.Address;
                }
                // The newer schema's Date goes through ConvertDecimalDateTimeToString, while the
                // older schema's Date is converted from 1970 seconds and formatted as "yyyy-MM-dd
                // HH:mm:ss".
                model.DateText = isStoreData ? CommonTool.ConvertDecimalDateTimeToString(model.Date) : CommonTool.GetDateTimeFromTimeStamp1970(model.Date).ToString("yyyy-MM-dd HH:mm:ss");
                // Duration is in whole seconds in both branches by this point.
                model.DurationText = CommonTool.GetTimeDuration(model.Duration);
                CallHistoryList.Add(model);
                if (AnalysisProgressEvent != null)
                {
                    AnalysisProgressEvent(model);
                }
            });
            // The logged count covers the whole list, including items left from earlier calls,
            // since the list is never cleared.
            LogMessager.WriteInfo("Get call history count:" + CallHistoryList.Count);
            return result;
        }

        /// <summary>
        /// 插入通话记录 into the target database.
        /// </summary>
        public void InsertRecovertDeletedData(List<CallHistoryModel> dataList)
        {
            // For a null or empty list, or when the connection does not open, nothing is written
            // and SuccessCount is unchanged.
            if (dataList == null || dataList.Count == 0 || !OpenDBCon(dbPath, true))
            {
                return;
            }
            try
            {
                bool isStoreData = IsStoreData(_iosVersion);
                using (SQLiteCommand targetCmd = new SQLiteCommand(dbConnection))
                using (SQLiteTransaction transaction = targetCmd.Connection.BeginTransaction())
                {
                    this.ClearTrigger(targetCmd);
                    // Only the ZCALLRECORD schema needs an entity number. It is read from the
                    // Z_PRIMARYKEY row named CallRecord, and 2 is used when that row is absent.
                    object entity = null;
                    if (isStoreData)
                    {
                        targetCmd.CommandText = "SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME='CallRecord'";
                        entity = targetCmd.ExecuteScalar() ?? 2;
                    }
                    foreach (CallHistoryModel item in dataList)
                    {
                        CheckSuspendThread();
                        targetCmd.Parameters.Clear();
                        if (isStoreData)
                        {
                            // Fixed values: Z_OPT 1, ZREAD 1, ZNUMBER_AVAILABILITY 0. ZLOCATION
                            // and Z_PK are not supplied.
                            targetCmd.CommandText = "INSERT INTO ZCALLRECORD(Z_ENT,Z_OPT,ZADDRESS,ZANSWERED,ZCALLTYPE,ZDATE,ZDURATION,ZORIGINATED,ZREAD,ZISO_COUNTRY_CODE,ZUNIQUE_ID,ZNAME,ZNUMBER_AVAILABILITY) " +
                                "VALUES(@Z_ENT,1,@ZADDRESS,@ZANSWERED,@ZCALLTYPE,@ZDATE,@ZDURATION,@ZORIGINATED,1,@ZISO_COUNTRY_CODE,@ZUNIQUE_ID,@ZNAME,0)";
                            targetCmd.Parameters.AddWithValue("@Z_ENT", entity);
                            targetCmd.Parameters.AddWithValue("@ZADDRESS", item.Address);
                            // Only Missed is stored as not answered; OutGoing and Incoming both
                            // store 1. Read back, OutGoing is still recognised because ZORIGINATED
                            // is checked first.
                            targetCmd.Parameters.AddWithValue("@ZANSWERED", item.CallingType == CallingFlags.Missed ? 0 : 1);
                            // A ZCalltype of 0 is written as 1; any other value is kept.
                            targetCmd.Parameters.AddWithValue("@ZCALLTYPE", item.ZCalltype == 0 ? 1 : item.ZCalltype);
                            targetCmd.Parameters.AddWithValue("@ZDATE", item.Date);
                            // Duration is widened back to a double to match the ZDURATION column
                            // it was read from.
                            targetCmd.Parameters.AddWithValue("@ZDURATION", (double)item.Duration);
                            targetCmd.Parameters.AddWithValue("@ZORIGINATED", item.CallingType == CallingFlags.OutGoing ? 1 : 0);
                            targetCmd.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", item.CountryCode);
                            // An item with no UniqueId gets a new upper-case GUID.
                            targetCmd.Parameters.AddWithValue("@ZUNIQUE_ID", string.IsNullOrEmpty(item.UniqueId) ? Guid.NewGuid().ToString().ToUpper() : item.UniqueId);
                            targetCmd.Parameters.AddWithValue("@ZNAME", item.Name);
                        }
                        else
                        {
                            // id is always -1. Flags 5 is written only for OutGoing and 4
                            // otherwise, so bit 0 is set exactly when the read rule above should
                            // yield OutGoing.
                            targetCmd.CommandText = "INSERT INTO call(address,date,duration,flags,id,name,country_code) VALUES(@address,@date,@duration,@flags,-1,@name,@country_code)";
                            targetCmd.Parameters.AddWithValue("@address", item.Address);
                            // Date is truncated to whole seconds for the integer date column.
                            targetCmd.Parameters.AddWithValue("@date", (long)item.Date);
                            targetCmd.Parameters.AddWithValue("@duration", item.Duration);
                            // An Incoming call read back from 4 counts as Missed if its duration
                            // is 0, since only duration tells the two apart.
                            targetCmd.Parameters.AddWithValue("@flags", item.CallingType == CallingFlags.OutGoing ? 5 : 4);
                            targetCmd.Parameters.AddWithValue("@name", item.Name);
                            targetCmd.Parameters.AddWithValue("@country_code", item.CountryCode);
                        }
                        // Each INSERT affects one row, so SuccessCount rises by one per call.
                        SuccessCount += targetCmd.ExecuteNonQuery();
                    }
                    // ClearTrigger ran before the inserts and CreateTrigger runs after them, both
                    // inside the transaction, so a failure leaves both uncommitted.
                    this.CreateTrigger(targetCmd);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert call history failed.Message:" + ex.ToString());
            }
            finally
            {
                CloseDBCon(true);
            }
        }
    }
}
