/*
 * Builds the photo list of a backup in two steps. First the base class resolves the camera-roll
 * database through the manifest key that GetDBKeyName supplies. Then QueryDataBaseData runs one
 * query over the asset table and turns each row into a PhotoModel. The constructor only records
 * the backup path and iOS version, so QueryDataBaseData must be called before PhotoItemList holds
 * anything. The query appends to the list rather than replacing it, so calling it again adds the
 * same rows a second time. Each model is raised through AnalysisProgressEvent right after it is
 * added, so a listener can show progress while the query is still running.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using SqliteDAO.DeviceData;
using SqliteDAO.Interface;
using SqliteDAO.Model;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.NewiCloud
{
    /// <summary>
    /// Reads the camera roll of an iPhone backup (Media/PhotoData/Photos.sqlite of CameraRollDomain):
    /// one PhotoModel per photo or video, with the backup file that holds it.
    /// </summary>
    public class PhotoDataDAL : BackupDataDAL
    {
        public delegate void AnalysisProgressHanlder(PhotoModel photoItem);
        public event AnalysisProgressHanlder AnalysisProgressEvent;

        public List<PhotoModel> PhotoItemList { get; set; }

        /// <summary>The backup was downloaded from iCloud (iOS 9 and later).</summary>
        public bool IsiCloud9Backup { get; set; }

        public bool FromiCloudBackup { get; set; }

        private const string Domain = "CameraRollDomain";

        public PhotoDataDAL(Version iOSVersion, string backupPath) : base(backupPath, iOSVersion)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.Camera; } }

        /// <summary>
        /// The key is looked up by the database's path within CameraRollDomain, the same domain
        /// later used to resolve each asset's file.
        /// </summary>
        protected override string GetDBKeyName(Version version, string backupPath)
        {
            return FindManifestKey(backupPath, Domain, "Media/PhotoData/Photos.sqlite");
        }

        /// <summary>
        /// Lists the assets (ZASSET from iOS 14, ZGENERICASSET before), oldest first.
        /// </summary>
        public bool QueryDataBaseData()
        {
            LogMessager.WriteInfo("---------Query Photo Datas----------");
            if (PhotoItemList == null)
            {
                PhotoItemList = new List<PhotoModel>();
            }
            // iOS 14 and later keep assets in ZASSET; a null version falls back to the older
            // ZGENERICASSET table.
            string table = _iosVersion != null && _iosVersion.Major >= 14 ? "ZASSET" : "ZGENERICASSET";
            // Trashed assets (ZTRASHEDSTATE other than 0) are left out; rows come oldest first by
            // creation date.
            string sql = "SELECT Z_PK,ZDIRECTORY,ZFILENAME,ZKIND,ZWIDTH,ZHEIGHT,ZDATECREATED,ZMODIFICATIONDATE,ZDURATION FROM " + table
                + " WHERE ZTRASHEDSTATE=0 ORDER BY ZDATECREATED";
            return QueryRows(table, sql, reader =>
            {
                PhotoModel model = new PhotoModel();
                model.Zpk = (int)GetLong(reader, "Z_PK");
                model.Name = GetString(reader, "ZFILENAME");
                // Example: ZDIRECTORY "DCIM/100APPLE" and ZFILENAME "IMG_0001.JPG" give
                // "Media/DCIM/100APPLE/IMG_0001.JPG", the path inside CameraRollDomain.
                model.Path = "Media/" + GetString(reader, "ZDIRECTORY") + "/" + model.Name;
                // Only ZKIND 1 counts as a video; every other kind is treated as a photo.
                model.IsVideo = GetLong(reader, "ZKIND") == 1;
                model.Width = (int)GetLong(reader, "ZWIDTH");
                model.Height = (int)GetLong(reader, "ZHEIGHT");
                // The dates are kept as the raw doubles stored in the database, not converted to
                // DateTime.
                model.CreatTime = GetDouble(reader, "ZDATECREATED");
                model.ModifyTime = GetDouble(reader, "ZMODIFICATIONDATE");
                model.Duration = GetDouble(reader, "ZDURATION");
                model.BackupPath = GetBackupFilePath(Domain, model.Path);
                PhotoItemList.Add(model);
                AnalysisProgressEvent?.Invoke(model);
            });
        }
    }
}
