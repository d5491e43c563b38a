/*
 * Builds the dictionary that describes a device's photo library for sync and writes it as a binary
 * plist. The dictionary holds a libraryUUID, a fixed libraryKind and an updates array of asset and
 * album entries. The constructor records add or delete mode from the PhotoOperateInfo singleton
 * and whether the device runs iOS 7 or later. CreatePlistHeadAndContent first reads the library
 * UUID from the photo SQLite database. GetPhotoPlistDate then reopens the database, reads albums
 * and their member assets through version-specific join tables, and AddImagesToDataDict appends
 * the queued photos with sequential hex UUIDs and unique timestamps. All queries share one
 * connection field, which is opened and closed around each database phase.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using IPhoneConnector;
using System.Collections.Generic;
using System.Data.SQLite;
using SyncLibrary.Parsers.Photo;
using System.Data.Common;

namespace SyncLibrary.Parsers.iTunesCDB.Sync
{
   /// <summary>
   /// A builder serves one plist. At the end of CreatePlistHeadAndContent, ReleaseData nulls
   /// uuidList and photoTimes, and GetPhotoPlistDate and GetPhotoTimes read both lists, so a new
   /// builder is constructed for each run.
   /// </summary>
   public class SyncPhotoPlistBuilder
    {
        #region -------------- 属性 ------------------
        /// <summary>
        /// Highest ZUUID among synced assets. GetMaxZ_PKUUID sets it, and AddImagesToDataDict
        /// parses its last 12 characters as hex to number new photos.
        /// </summary>
        string _maxPhotoUUID = "";
        /// <summary>
        ///  Photo UUID 进行同步[同步PC上的UUID  start]
        /// </summary>
        public string MaxPhotoUUID
        {
            get { return _maxPhotoUUID; }
            set { _maxPhotoUUID = value; }
        }

        /// <summary>
        /// Device whose version string selects the SQL and the extra keys, and whose DeviceInfo
        /// time zone offset feeds every timestamp. It is also the source when the database has to
        /// be extracted.
        /// </summary>
        IPhone _ipod;
       
        /// <summary>
        /// One connection shared by every query method. ConnectionDB replaces it and CloseDB
        /// disposes it, so queries run only between those two calls.
        /// </summary>
        protected SQLiteConnection _photoDataBaseConnection;

        /// <summary>
        /// UUIDs already written into the updates array by CreatePhotoPlistDict, so a photo found
        /// in several albums and in the library is emitted once. CreateRandomNumber also checks its
        /// candidates against this list.
        /// </summary>
        List<string> uuidList;

        /// <summary>
        /// IsDelete is the inverse of the constructor's isAdd and gates the RemovePhotos filtering
        /// in every photo query.
        /// </summary>
        bool IsAdd;
        bool IsDelete;
        /// <summary>
        /// IsDeleteAlbum and the two removal lists are set only in delete mode. In add mode they
        /// stay false and null, and each user checks for that before reading them.
        /// </summary>
        bool IsDeleteAlbum;
        bool _isHighiOS ;
        List<int> RemoveAlbums;
        List<int> RemovePhotos;
        /// <summary>
        /// Timestamps already handed out by GetPhotoTimes. Each new photo takes a value not in this
        /// list.
        /// </summary>
        List<double> photoTimes = new List<double>();

        /// <summary>
        /// Path of the local copy of the photo database. When it is empty, the first reader
        /// extracts the database from the device and stores the path here.
        /// </summary>
        string _photoDBPath = "";
        public string PhotoDBPath
        {
            get { return _photoDBPath; }
            set { _photoDBPath = value; }
        }

        /// <summary>
        /// 是否是同步到Device
        /// </summary>
        bool _isToDevice = false;

        #region [是否FastSync,如果是就不删除,如果不是就进行删除------start]
        /// <summary>
        /// When non-empty, CreatePlistHeadAndContent points PhotoDBPath at this file after the
        /// library UUID has been read, so the asset and album data come from it.
        /// </summary>
        string _cachesDBPath = "";
        public string CachesDBPath
        {
            get { return _cachesDBPath; }
            set { _cachesDBPath = value; }
        }
        #endregion  [是否FastSync,如果是就不删除,如果不是就进行删除------end]
        #region  [使用加入或删除的图片UUID来创建 DownsideData.plist  start]
        /// <summary>
        /// Maps each library asset UUID to its directory combined with its file name.
        /// QueryPhotoLibraryInfo fills it, and a later row with the same UUID overwrites the path.
        /// </summary>
        Dictionary<string, string> _libraryDictionary = new Dictionary<string, string>();
        /// <summary>
        /// 创建 DownsideData.plist 文件的数据源
        /// </summary>
        public Dictionary<string, string> LibraryDictionary
        {
            get { return _libraryDictionary; }
            set { _libraryDictionary = value; }
        }
        #endregion  [使用加入或删除的图片UUID来创建 DownsideData.plist  end]

        #endregion -------------- 属性 ------------------

        #region -------------- 构造 ------------------
        /// <summary>
        /// 生成 PSAssetsSyncData.plist
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="isAdd"></param>
        public SyncPhotoPlistBuilder(IPhone ipod, bool isAdd)
        {
            _ipod = ipod;
            IsAdd = isAdd;
           
            // In delete mode the album-delete flag and both removal lists are taken from the
            // shared PhotoOperateInfo singleton here. The query methods only read them afterwards.
            PhotoOperateInfo mPhotoOperateInfo = PhotoOperateInfo.getInstence();
            if (isAdd)
            {
                IsDelete = false;
            }
            else
            {
                IsDelete = true;
                IsDeleteAlbum = mPhotoOperateInfo.IsDelAlbum;
                RemoveAlbums = mPhotoOperateInfo.GetRemoveAlbums();
                RemovePhotos = mPhotoOperateInfo.GetRemovePhotoList();
            }
            uuidList = new List<string>();
            // Must come after _ipod is assigned, because the check reads the device's version
            // string.
            CheckDeviceIsNewSystem();     
        }
        #endregion -------------- 构造 ------------------

        #region  [iOS 7 以上的时间还需要增加一个属性  exposureDate--start]
        /// <summary>
        /// A major version of 7 or more, e.g. "7.1.2", sets the flag; "6.1" clears it. With the
        /// flag set, asset entries gain exposureDate, hasVideoComplement and isFavorite, and
        /// database entries also gain originalFileName. Any exception while parsing or reading the
        /// version counts as an older system.
        /// </summary>
        void CheckDeviceIsNewSystem()
        {
            try
            {
                if (ToolsHelper.Tool.CommonTools.ConverStringToVersion(_ipod.DeviceInfo.Version).Major >= 7)
                {
                    _isHighiOS = true;
                }
                else
                {
                    _isHighiOS = false;
                }
            }
            catch
            {
                _isHighiOS = false;
            }
        }
        #endregion  [iOS 7 以上的时间还需要增加一个属性  exposureDate--end]

        /// <summary>
        /// 删除本地文件,删除失败时返回临时目录下的新路径
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string DeleteLocalFile(string filePath, string fileName)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch
                {
                    filePath = Path.Combine(ToolsHelper.Tool.Tools.GetTempPath(), DateTime.Now.ToString("yyyyMMddHHmmss"));
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    filePath = Path.Combine(filePath, "CurrentLibraryUUID.plist");
                }
            }
            return filePath;
        }
    
        #region -------------- 公有 ------------------
        #region [修正PC路径生成Plist----start]
        /// <summary>
        /// 先取得原来建的PC的plist，为了获取 UUID ，
        /// 在从 MediaLibary中拿取  ZUUID , 把两个拼到一起，
        /// 生成一个正常的 PSAssetsSyncData.plist更新到 Music 下
        /// </summary>
        /// <param name="sourcePlistPath"></param>
        /// <returns></returns>
        public bool CreatePlistHeadAndContent( string sourcePlistPath)
        {
            bool isSuccess = false;
            Dictionary<string, object> topRootDict = new Dictionary<string, object>();

            topRootDict.Add("libraryKind", "Folder");
            // GetPhotoLibraryUUID opens and closes the database by itself before PhotoDBPath may
            // be switched below, so the UUID is read from the first path.
            string libraryUUID = GetPhotoLibraryUUID();
            if (!string.IsNullOrEmpty(libraryUUID))
            {
                topRootDict.Add("libraryUUID", libraryUUID);
                // The switch has to come before GetPhotoPlistDate, which extracts a fresh database
                // only when the path is empty.
                if (!string.IsNullOrEmpty(CachesDBPath))
                {
                    PhotoDBPath = CachesDBPath;
                }
                // Asset dictionaries come first in the returned list and album dictionaries follow
                // them. An empty list also results when the database could not be opened.
                List<object> UpdateListData = GetPhotoPlistDate();
                if (UpdateListData == null || UpdateListData.Count == 0)
                {
                    LogMessager.WriteInfo("Updates Data Is Null.");
                    isSuccess = false;
                }
                else {
                    try
                    {
                        topRootDict.Add("updates", UpdateListData);

                        
                        // The file is written at the caller's path. Any exception from the write
                        // or from building the dictionary is logged, and the method then reports
                        // false.
                        PListReadWrite.writeBinary(topRootDict, sourcePlistPath);
                            
                        isSuccess = true;
                        if (UpdateListData != null)
                        {
                            UpdateListData.Clear();
                        }
                        if (topRootDict != null)
                        {
                            topRootDict.Clear();
                            topRootDict = null;
                        }
                    }
                    catch (Exception EX)
                    {
                        isSuccess = false;
                        LogMessager.Write(string.Format(@"StackTrace:{0}---Message:{1}", EX.StackTrace, EX.Message), LogMessager.LogMessageType.ERROR);

                    }

                }
               
            }
            else
            {
                isSuccess = false;
                LogMessager.WriteInfo("Create Plist Dictionary Failed, LibraryUUID is null.");
            }
            ReleaseData();
            return isSuccess;
        }
        #endregion [修正PC路径生成Plist----end]
        #endregion -------------- 公有 ------------------

        #region -------------- 私有相关 ------------------
        /// <summary>
        /// 释放内存
        /// </summary>
        private void ReleaseData()
        {
            if(uuidList != null)
            {
                uuidList.Clear();
                uuidList = null;
            }
            if(RemoveAlbums != null)
            {
                RemoveAlbums.Clear();
                RemoveAlbums = null;
            }
            if (photoTimes != null)
            {
                photoTimes.Clear();
                photoTimes = null;
            }
            
        }
        /// <summary>
        /// 将同步到本地的图片 添加到PhotoLibrary.xml中[start]
        /// </summary>
        /// <param name="PhotosData"></param>
        /// <param name="AlbumsData"></param>
        private void AddImagesToDataDict(List<object> PhotosData, List<object> AlbumsData)
        {
            PhotoOperateInfo mPhotoOperateInfo = PhotoOperateInfo.getInstence();

            if (mPhotoOperateInfo.SyncPhotoList == null || mPhotoOperateInfo.SyncPhotoList.Count == 0)
            {
                return;
            }
            string PhotoUUID = "";
            string MaxUUID = "";
            // Example: MaxPhotoUUID 00000000-0000-0000-0000-000000000066 gives the 12 characters
            // 000000000066. They parse as hex to 0x66, and the increment below makes MaxUUID "67".
            string firstPhotoUUID = MaxPhotoUUID.Substring(MaxPhotoUUID.Length - 12, 12);

            #region [转化最大的图片UUID  start]
            if (!string.IsNullOrEmpty(firstPhotoUUID))
            {
                int uuidnum = 0;
                try
                {
                    // Convert.ToInt32 with base 16 throws on non-hex characters or on more than
                    // eight significant digits, as in the tail of a random GUID. A random seed is
                    // then chosen instead.
                    uuidnum = Convert.ToInt32(firstPhotoUUID, 16);
                }
                catch
                {
                    CreateRandomNumber(uuidList, ref uuidnum);
                }
                uuidnum++;
                MaxUUID = uuidnum.ToString("X");
            }
            #endregion  [转化最大的图片UUID  end]

            List<Dictionary<string, object>> AllAlbumsList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> newAlbumsList = new List<Dictionary<string, object>>();
            List<string> ALbumNameList = new List<string>();
            // This first pass records every existing album name. It also chooses which existing
            // albums receive new photos: the subclass 5 album takes every one, and another album
            // only the photos of the sync groups that name its albumKey.
            foreach (object item in AlbumsData)
            {
                Dictionary<string, object> AlbumDict = item as Dictionary<string, object>;
                if (AlbumDict.ContainsKey("albumName"))
                {
                    ALbumNameList.Add(AlbumDict["albumName"].ToString());
                }
                if (AlbumDict.ContainsKey("subclass") && AlbumDict["subclass"].ToString() == "5")
                {
                    AllAlbumsList.Add(AlbumDict);
                }
                else if (AlbumDict.ContainsKey("albumKey"))
                {
                    string albumKey = AlbumDict["albumKey"].ToString();
                    
                    if (mPhotoOperateInfo.SyncPhotoList.Find(s => s.AlbumKey.ToString() == albumKey) != null)
                    {
                        AllAlbumsList.Add(AlbumDict);
                    }
                }
            }

            #region [-----将 Add/Delete 的照片插入到Photos.plist相应的相册中--------start]
            // Decides which albums to create. A group with AlbumKey -1000 always gets a new album
            // dictionary, and any other group gets one when no existing album carries its name.
            // Two -1000 groups with the same name therefore produce two dictionaries.
            foreach (PhotoSyncModel photo in mPhotoOperateInfo.SyncPhotoList)
            {
                if (photo.AlbumKey == -1000)
                {
                    //新加相册
                    Dictionary<string, object> newDict = CreateAlbumDict(photo.AlbumName);
                    newAlbumsList.Add(newDict);
                }
                else
                {
                    string albumName = ALbumNameList.Find(a => a == photo.AlbumName);     //存放在相应相册
                    if (string.IsNullOrEmpty(albumName))
                    {
                        //新加相册
                        Dictionary<string, object> newDict = CreateAlbumDict(photo.AlbumName);
                        newAlbumsList.Add(newDict);
                    }
                }
            }

            // Each photo takes the next hex value: MaxUUID "67" gives "68", which CreatePhotoUUID
            // pads to 00000000-0000-0000-0000-000000000068. MaxUUID then holds the value just
            // used, so numbers rise by one per photo across all groups.
            foreach (PhotoSyncModel photo in mPhotoOperateInfo.SyncPhotoList)
            {
                foreach (PhotoModel model in photo.PhotoLists)
                {
                    PhotoUUID = CreateNewUUID(MaxUUID);
                    MaxUUID = PhotoUUID;
                    string uuid = CreatePhotoUUID(PhotoUUID);

                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item.Add("caption", "");
                    item.Add("isVideo", false);
                    item.Add("itemType", "Asset");
                    // Location is always positive infinity, as in the entries CreatePhotoPlistDict
                    // builds from the database.
                    item.Add("latitude", double.PositiveInfinity);
                    item.Add("longitude", double.PositiveInfinity);

                    // GetTimeStampFromDate subtracts this offset as a count of seconds.
                    long timeZone = _ipod.DeviceInfo.TimeZoneOffsetFromUTC;
                    try
                    {
                        string fileName = Path.GetFileName(model.PhotoPath);
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            item.Add("originalFileName", fileName);
                        }
                        DateTime photoCreateTime = model.CreateDateTime;
                        DateTime photoModifyTime = model.CreateDateTime;
                        // Both dates start from the same CreateDateTime, but GetPhotoTimes
                        // reserves each result. A photo created at 10:00, with nothing reserved
                        // yet, gets modificationDate for 10:01 and exposureDate for 10:02.
                        if (_isHighiOS)
                        {
                            
                            double modificationDate = GetPhotoTimes(photoCreateTime, timeZone, true);
                            item.Add("modificationDate", modificationDate);
                            double ExposureDate = GetPhotoTimes(photoModifyTime, timeZone, true);

                            item.Add("exposureDate", ExposureDate);
                            item.Add("hasVideoComplement", false);
                            item.Add("isFavorite", false);
                        }
                        else
                        {
                            
                            double modificationDate = GetPhotoTimes(photoCreateTime, timeZone, true);
                            item.Add("modificationDate", modificationDate);
                        }
                    }
                    catch
                    {
                        // If reading the model's file name or date throws, the current local time
                        // is used for modificationDate instead.
                        DateTime nowDate = DateTime.Now;
                        double modificationDate = GetPhotoTimes(nowDate, timeZone, true);
                        item.Add("modificationDate", modificationDate);
                    }
                   
                    item.Add("uuid", uuid);
                    // Inserting at index 0 puts the new assets before the database assets, so the
                    // last photo generated ends up first in the list.
                    PhotosData.Insert(0, item);

                    #region [---给每个照片赋值图片的UUID有用-start]
                    // The generated UUID is written back onto the queued PhotoModel, which sits in
                    // the shared PhotoOperateInfo list.
                    model.AssetId = uuid;
                    #endregion  [--给每个照片赋值图片的UUID有用-end]

                    #region [重新创建的相册加入图片UUID-start]
                    // A photo joins every new album whose albumName equals its group's name, and a
                    // null group name matches all new albums. A new album's empty uuid takes the
                    // UUID of the first photo added to it.
                    for (int i = 0; i < newAlbumsList.Count; i++)
                    {
                        Dictionary<string, object> NewAlbumItem = newAlbumsList[i];
                        if(NewAlbumItem.ContainsKey("albumName") && photo.AlbumName != null && NewAlbumItem["albumName"].ToString() != photo.AlbumName)
                        {
                            continue;
                        }
                        if (NewAlbumItem.ContainsKey("uuid"))
                        {
                            string uuidItem = NewAlbumItem["uuid"].ToString();
                            if (string.IsNullOrEmpty(uuidItem))
                            {
                                NewAlbumItem["uuid"] = uuid;
                            }
                        }
                        if (NewAlbumItem.ContainsKey("assetUUIDs"))
                        {
                            List<object> NewUUIDList = NewAlbumItem["assetUUIDs"] as List<object>;
                            if (NewUUIDList != null)
                            {
                                NewUUIDList.Add(uuid);
                            }
                        }
                        else
                        {
                            List<object> NewUUIDList = new List<object>();
                            NewUUIDList.Add(uuid);
                            NewAlbumItem.Add("assetUUIDs", NewUUIDList);
                        }
                    }
                    #endregion [重新创建的相册加入图片UUID-end]

                    #region [原来相册和重新创建的相册加入图片UUID-start]

                    // Each new photo is also added to the albums chosen in the first pass whose
                    // albumKey matches its group. The subclass 5 album always takes it, so every
                    // synced photo appears there.
                    for (int i = 0; i < AllAlbumsList.Count; i++)
                    {
                        Dictionary<string, object> NewAlbumItem = AllAlbumsList[i];
                        if (!(NewAlbumItem.ContainsKey("subclass") && NewAlbumItem["subclass"].ToString() == "5")
                            && NewAlbumItem.ContainsKey("albumKey") && NewAlbumItem["albumKey"].ToString() != photo.AlbumKey.ToString())
                        {
                            continue;
                        }

                        if (NewAlbumItem.ContainsKey("assetUUIDs"))
                        {
                            List<object> NewUUIDList = NewAlbumItem["assetUUIDs"] as List<object>;
                            
                            if (NewUUIDList != null)
                            {
                                NewUUIDList.Add(uuid);
                            }
                        }
                        else
                        {
                            List<object> NewUUIDList = new List<object>();
                            NewUUIDList.Add(uuid);
                            NewAlbumItem.Add("assetUUIDs", NewUUIDList);
                            
                        }
                    }
                    #endregion [原来相册和重新创建的相册加入图片UUID-end]



                }

            }
            // New albums are appended after the existing ones. albumKey served only for matching
            // in this method and is removed from every album, so the written plist never contains
            // it.
            AlbumsData.AddRange(newAlbumsList);
            for (int i = 0; i < AlbumsData.Count;i++ )
            {
                Dictionary<string, object> AlbumDict = AlbumsData[i] as Dictionary<string, object>;
                if (AlbumDict.ContainsKey("albumKey"))
                {
                    AlbumDict.Remove("albumKey");
                }
            }
            #endregion[-----将 Add/Delete 的照片插入到Photos.plist相应的相册中--------end]
        }
        /// <summary>
        /// Converts dt, plus one minute when firstAddMinutes is set, to a timestamp and reserves it
        /// in photoTimes. If that value is taken, the search starts at dt plus one minute and moves
        /// one minute at a time to the first free value. Example: with 10:01 and 10:02 taken, a
        /// 10:00 photo gets 10:03. Find returns 0 for no match, which the tests read as free.
        /// </summary>
        private double GetPhotoTimes(DateTime dt,long TimeZone,bool firstAddMinutes)
        {
            double modificationDate = 0;
            if (firstAddMinutes)
            {
                DateTime newdt = dt.AddMinutes(1);
                modificationDate = GetTimeStampFromDate(newdt, TimeZone);
            }
            else
            {
                modificationDate = GetTimeStampFromDate(dt, TimeZone);
            }
           
            double result = photoTimes.Find(p => p == modificationDate);
            if (result > 0)
            {
                DateTime newdt = dt.AddMinutes(1);
                double newDate = GetTimeStampFromDate(newdt, TimeZone);
                while (true)
                {
                    double takenTime = photoTimes.Find(p => p == newDate);
                    if (takenTime <= 0)
                    { break; }
                    newdt = newdt.AddMinutes(1);
                    newDate = GetTimeStampFromDate(newdt, TimeZone);
                }

                photoTimes.Add(newDate);
                return newDate;
            }
            else
            {
                photoTimes.Add(modificationDate);
                return modificationDate;
            }
        }
        /// <summary>
        /// Records the given timestamp as taken without checking it for collisions, and returns it
        /// unchanged.
        /// </summary>
        private double GetPhotoTimes(double modificationDate, bool firstAddMinutes)
        {
            photoTimes.Add(modificationDate);
            return modificationDate;
        }
        /// <summary>
        /// 2.相对与“Jade系统”：将时间转成秒的格式  [图片时间格式转换]
        /// </summary>
        /// <param name="date"></param>
        /// <param name="timeOffset"></param>
        /// <returns></returns>
        public double GetTimeStampFromDate(DateTime date, long timeOffset)
        {
            DateTime start = new DateTime(1904, 1, 1, 0, 0, 0);
            TimeSpan ts = new TimeSpan(date.Ticks - start.Ticks);
            return Math.Round(ts.TotalSeconds - timeOffset, 0);
        }
        /// <summary>
        /// 创建Photo UUID
        /// </summary>
        /// <param name="PhotoInfoList"></param>
        /// <returns></returns>
        private List<object> CreatePhotoPlistDict(List<PhotoInfo> PhotoInfoList)
        {
            List<object> updatesList = new List<object>();
            foreach (PhotoInfo item in PhotoInfoList)
            {
                try
                {
                    string isExitsUUID = uuidList.Find(u => u == item.PhotoUUID);
                    if (string.IsNullOrEmpty(isExitsUUID))
                    {
                        Dictionary<string, object> itemDict = new Dictionary<string, object>();
                        itemDict.Add("itemType", "Asset");
                        itemDict.Add("caption", "");
                        if (_isHighiOS)
                        {
                            itemDict.Add("modificationDate", (long)item.ModificationDate + 3061152000L);
                            itemDict.Add("originalFileName", item.FileName);
                            itemDict.Add("exposureDate", (long)item.CreateDate + 3061152000L);
                            itemDict.Add("hasVideoComplement", false);
                            itemDict.Add("isFavorite", false);
                        }
                        else
                        {
                            itemDict.Add("modificationDate", (long)item.ModificationDate + 3061152000L);
                        }
                       
                        itemDict.Add("isVideo", false);
                        itemDict.Add("latitude", double.PositiveInfinity);
                        itemDict.Add("longitude", double.PositiveInfinity);
                        itemDict.Add("uuid", item.PhotoUUID);
                        uuidList.Add(item.PhotoUUID);
                        updatesList.Add(itemDict);
                    }


                }
                catch (Exception EX)
                {
                    LogMessager.Write(string.Format(@"StackTrace:{0}---Message:{1}", EX.StackTrace, EX.Message), LogMessager.LogMessageType.ERROR);
                }

            }
            
            return updatesList;
        }

        /// <summary>
        /// Builds one album dictionary per PhotoAlbumInfo and skips kind 2. Other albums become
        /// subclass 1 and list only their own photos, looked up in PhotoInfoDic by Zkey as text. An
        /// album with no photos gets no assetUUIDs key. Returns an empty list when the album list
        /// is null or empty or PhotoInfoDic is null.
        /// </summary>
        private List<object> CreateAlbumDictionary(List<PhotoAlbumInfo> PhotoAlbumList, Dictionary<string, List<PhotoInfo>> PhotoInfoDic, List<PhotoInfo> PsList)
        {
            List<object> AlbumsList = new List<object>();
            if (PhotoAlbumList != null && PhotoAlbumList.Count > 0 && PhotoInfoDic != null)
            {

                int subclass = 0;

                foreach (PhotoAlbumInfo item in PhotoAlbumList)
                {
                    if (item.AlbumKIND == 2)    //脸相册
                    {
                        continue;
                    }
                    else
                    {
                        List<PhotoInfo> PhotoList = new List<PhotoInfo>();
                        Dictionary<string, object> AlbumDict = new Dictionary<string, object>();

                        // Kind 1552 becomes subclass 5 with a fixed name and UUID. Its assetUUIDs
                        // are the library photos followed by the photos of every other album, in
                        // list order.
                        if (item.AlbumKIND == 1552)
                        {
                            subclass = 5;
                            // The name and UUID are assigned on the PhotoAlbumInfo object itself,
                            // so the caller's list sees the change.
                            item.AlbumName = "My Pictures";
                            item.PhotoUUID = "00000000-0000-0000-0000-000000000064";
                            if (PsList != null && PsList.Count > 0)
                            {
                                PhotoList.AddRange(PsList);
                            }
                            // Every other album is matched by Zkey, and an album with no entry in
                            // PhotoInfoDic adds nothing.
                            List<PhotoAlbumInfo> otherAlbumList = PhotoAlbumList.FindAll(p => p.Zkey != item.Zkey);
                            if (otherAlbumList != null && otherAlbumList.Count > 0)
                            {
                                foreach (PhotoAlbumInfo p in otherAlbumList)
                                {
                                    string albumKey = p.Zkey.ToString();
                                    if (PhotoInfoDic.ContainsKey(albumKey))
                                    {
                                        PhotoList.AddRange(PhotoInfoDic[albumKey]);
                                    }
                                }
                            }

                        }
                        else
                        {
                            subclass = 1;
                            string albumKey = item.Zkey.ToString();
                            if (PhotoInfoDic.ContainsKey(albumKey))
                            {
                                PhotoList.AddRange(PhotoInfoDic[albumKey]);
                            }
                        }
                        AlbumDict.Add("albumName", item.AlbumName);
                        AlbumDict.Add("itemType", "Album");
                        AlbumDict.Add("subclass", subclass);
                        AlbumDict.Add("uuid", item.PhotoUUID);
                        // Stored as the integer Zkey so AddImagesToDataDict can compare it, as
                        // text, with the queued groups' AlbumKey before removing it.
                        AlbumDict.Add("albumKey", item.Zkey);
                        if (PhotoList != null && PhotoList.Count > 0)
                        {
                            List<object> UUIDlist = GetPhotoUUID(PhotoList);
                            AlbumDict.Add("assetUUIDs", UUIDlist);
                        }
                        AlbumsList.Add(AlbumDict);
                    }

                }
            }

            return AlbumsList;
        }
        /// <summary>
        /// Returns a one-item list: a subclass 5 album with the fixed name and UUID, albumKey 0 and
        /// an empty assetUUIDs list.
        /// </summary>
        private List<object> CreateNullAlbumPlist()
        {
           

            List<object>  AlbumsList = new List<object>();
            Dictionary<string, object> AlbumDict = new Dictionary<string, object>();
            int subclass = 5;
            
            AlbumDict.Add("albumName", "My Pictures");
            AlbumDict.Add("itemType", "Album");
            AlbumDict.Add("subclass", subclass);
            AlbumDict.Add("uuid", "00000000-0000-0000-0000-000000000064");
            AlbumDict.Add("albumKey", 0);
            List<object> UUIDlist = new List<object>();
            AlbumDict.Add("assetUUIDs", UUIDlist);
            AlbumsList.Add(AlbumDict);

            return AlbumsList;
        }
        /// <summary>
        /// 获取照片UUID
        /// </summary>
        /// <param name="PhotoInfoList"></param>
        /// <returns></returns>
        List<object> GetPhotoUUID(List<PhotoInfo> PhotoInfoList)
        {
            List<object> UUIDList = new List<object>();
            for (int i = 0; i < PhotoInfoList.Count; i++)
            {
                UUIDList.Add(PhotoInfoList[i].PhotoUUID);
            }
            return UUIDList;
        }
        /// <summary>
        /// 随机取数
        /// </summary>
        /// <param name="uuidList"></param>
        /// <param name="uuidnum"></param>
        private void CreateRandomNumber(List<string> uuidList, ref int uuidnum)
        {
            int val = new Random().Next(20000, 90000);
            string RandomNumber = "0000000" + val;
            string isExist = uuidList.Find(u => u.Contains(RandomNumber));
            if (string.IsNullOrEmpty(isExist))
            {
                uuidnum = Convert.ToInt32(RandomNumber, 16);
            }
            else
            {
                CreateRandomNumber(uuidList, ref uuidnum);
            }
        }

        /// <summary>
        /// 生成一个UUID
        /// </summary>
        /// <param name="MaxUUID"></param>
        /// <returns></returns>
        private string CreateNewUUID(string MaxUUID)
        {
            int MaxUUIDNum = Convert.ToInt32(MaxUUID, 16);
            MaxUUIDNum++;
            return MaxUUIDNum.ToString("X");
        }
        /// <summary>
        /// 生成图片的UUID
        /// </summary>
        /// <param name="MaxUUID"></param>
        /// <returns></returns>
        private string CreatePhotoUUID(string MaxUUID)
        {
            string baseString = "00000000-0000-0000-0000-000000000000";


            baseString = baseString.Substring(0, baseString.Length - MaxUUID.Length);

            baseString += MaxUUID;

            return baseString;
        }
        /// <summary>
        /// Template for an album created during sync: subclass 1, an empty uuid that
        /// AddImagesToDataDict fills from the first photo added, and albumKey 0.
        /// </summary>
        private Dictionary<string, object> CreateAlbumDict(string albumName)
        {
            Dictionary<string, object> newDict = new Dictionary<string, object>{
                        {"albumName",albumName},
                        {"itemType","Album"},
                        {"subclass",1},
                        {"uuid", ""},
                        {"albumKey", 0}
                    };
            return newDict;
        }
        #endregion -------------- 私有相关 ------------------
        #region 同步photoCachesDatabse@#@@#数据
        /// <summary>
        /// 获取照片库的LibraryUUID,数据库中没有时新生成一个
        /// </summary>
        /// <returns></returns>
        private string GetPhotoLibraryUUID()
        {
            string library_uuid = "";
            if (_ipod != null)
            {
                library_uuid = GetSQliteLibraryUUID();
                if (string.IsNullOrEmpty(library_uuid))
                {
                    Guid newGuid = Guid.NewGuid();

                    library_uuid = newGuid.ToString();
                }
            }
            return library_uuid;
        }
        /// <summary>
        /// 从PhotoSqlite数据库里面取LibrayUUID
        /// </summary>
        /// <returns></returns>
        private string GetSQliteLibraryUUID()
        {
            string library_uuid = "";
            if (string.IsNullOrEmpty(_photoDBPath))
            {
                ExtractDeviceDBFiles MedBaseFile = new ExtractDeviceDBFiles(_ipod, ExtractType.PhotoData);
                MedBaseFile.StartExtract();
                _photoDBPath = MedBaseFile.NativeDbPath;
            }

            if (ConnectionDB(_photoDBPath))
            {
                bool NewSystem = CheckTableNameisExist("Z_METADATA");
                if (NewSystem)
                {
                    StringBuilder SQLQuery = new StringBuilder();
                    SQLQuery.Append("SELECT Z_UUID FROM Z_METADATA");
                    using (SQLiteCommand cmd = new SQLiteCommand(SQLQuery.ToString(), _photoDataBaseConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows && reader.Read())
                            {
                                library_uuid = reader["Z_UUID"] != DBNull.Value ? reader["Z_UUID"].ToString() : "";
                            }
                        }
                    }
                }
                CloseDB();
            }
            return library_uuid;
        }

        /// <summary>
        /// 连接照片数据库
        /// </summary>
        /// <param name="DataBasePath"></param>
        /// <returns></returns>
        private bool ConnectionDB(string DataBasePath)
        {
            bool isConnection = false;
            try
            {
                if (!string.IsNullOrEmpty(DataBasePath))
                {
                    // Version=3 in the System.Data.SQLite connection string selects the SQLite 3
                    // format.
                    _photoDataBaseConnection = new SQLiteConnection("Data Source=" + DataBasePath + ";Version=3;");
                    _photoDataBaseConnection.Open();
                    isConnection = true;
                }
                else
                {
                    isConnection = false;
                }
            }
            catch (Exception ex)
            {
                isConnection = false;
                _photoDataBaseConnection.Dispose();//释放资源
                _photoDataBaseConnection = new SQLiteConnection("Data Source=" + DataBasePath + ";Version=3;");
                _photoDataBaseConnection.Open();
                LogMessager.Write(string.Format(@"StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
            return isConnection;
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        private void CloseDB()
        {
            _photoDataBaseConnection.Close();
            _photoDataBaseConnection.Dispose();
        }
        /// <summary>
        /// 获取最大的PhotoUUID
        /// </summary>
        /// <returns></returns>
        void GetMaxZ_PKUUID()
        {
            string maxPhotoUUIDSQL = "SELECT max(ZUUID) FROM ZGENERICASSET WHERE Z_PK in ( SELECT z_pk FROM ZGENERICASSET WHERE  ZDIRECTORY LIKE '%Sync%')";
            using (SQLiteCommand cmd = new SQLiteCommand(maxPhotoUUIDSQL, _photoDataBaseConnection))
            {
                object UUIDCmd = cmd.ExecuteScalar();

                if (UUIDCmd != null && !string.IsNullOrEmpty(UUIDCmd.ToString()))
                {
                    #region[合法的UUID格式---Start]

                    if (UUIDCmd is string)
                    {
                        MaxPhotoUUID = UUIDCmd.ToString();
                    }
                    else if (UUIDCmd is byte[])
                    {
                        byte[] bytes = UUIDCmd as byte[];
                        if (bytes != null && bytes.Length > 0)
                        {
                            try
                            {
                                Guid uuid = new Guid(bytes);
                                MaxPhotoUUID = uuid.ToString().ToUpper();
                            }
                            catch (Exception ex)
                            {
                                LogMessager.Write(string.Format(@"StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                            }
                        }
                    }

                    #endregion[合法的UUID格式---End]
                }
                else
                {
                    MaxPhotoUUID = "00000000-0000-0000-0000-000000000066";
                }
            }
        }

        /// <summary>
        /// Reads albums of kind 1550 or 1552 in primary-key order. ZUUID is converted from text or
        /// a 16-byte blob, and a conversion error leaves PhotoUUID empty. NULL key and kind become
        /// 0, and a NULL title becomes an empty string.
        /// </summary>
        private List<PhotoAlbumInfo> QueryAlbumList()
        {
            List<PhotoAlbumInfo> AlbumInfoList = new List<PhotoAlbumInfo>();                                        //排除脸识别相册  SyncFlags=2 为脸识别相册(SyncHint=16)参数

            StringBuilder SQLQuery = new StringBuilder();
            //关于 SyncFlags=2 为脸识别相册(SyncHint=16) 官网推断
            SQLQuery.Append("SELECT Z_PK,ZTITLE,ZUUID,ZKIND FROM ZGENERICALBUM WHERE ZKIND =1550 OR ZKIND = 1552 order by Z_PK asc");

            using (SQLiteCommand cmd = new SQLiteCommand(SQLQuery.ToString(), _photoDataBaseConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PhotoAlbumInfo PhotoAlbumInfoitem = new PhotoAlbumInfo();
                        PhotoAlbumInfoitem.Zkey = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                        PhotoAlbumInfoitem.AlbumName = reader["ZTITLE"] != DBNull.Value ? reader["ZTITLE"].ToString() : "";

                        if (reader["ZUUID"] != DBNull.Value)
                        {
                            object UUIDCmd = reader["ZUUID"] != DBNull.Value ? reader["ZUUID"] : null;

                            if (UUIDCmd != null)
                            {
                                try
                                {
                                    if (UUIDCmd is string)
                                    {
                                        PhotoAlbumInfoitem.PhotoUUID = UUIDCmd.ToString();
                                    }
                                    else if (UUIDCmd is byte[])
                                    {

                                        byte[] bytes = UUIDCmd as byte[];
                                        if (bytes != null && bytes.Length > 0)
                                        {
                                            Guid uuid = new Guid(bytes);
                                            PhotoAlbumInfoitem.PhotoUUID = uuid.ToString().ToUpper();
                                        }
                                    }

                                }
                                catch (Exception EX)
                                {
                                    PhotoAlbumInfoitem.PhotoUUID = "";
                                    LogMessager.Write(string.Format(@"StackTrace:{0}---Message:{1}", EX.StackTrace, EX.Message), LogMessager.LogMessageType.ERROR);
                                }
                            }
                        }

                        #region [系统相册Z_PK = 1552 表示该相册为系统相册哦(若存在)--Start]

                        PhotoAlbumInfoitem.AlbumKIND = reader["ZKIND"] != DBNull.Value ? Convert.ToInt32(reader["ZKIND"]) : 0;

                        #endregion[系统相册Z_PK = 1552 表示该相册为系统相册哦(若存在)--End]

                        AlbumInfoList.Add(PhotoAlbumInfoitem);
                    }
                }
            }
            return AlbumInfoList;
        }
        /// <summary>
        /// 获取photo List 存放的 对象[的List]
        /// </summary>
        /// <returns></returns>
        private List<object> GetPhotoPlistDate()
        {
            if (string.IsNullOrEmpty(_photoDBPath))
            {
                ExtractDeviceDBFiles MedBaseFile = new ExtractDeviceDBFiles(_ipod, ExtractType.PhotoData);
                MedBaseFile.StartExtract();
                 _photoDBPath = MedBaseFile.NativeDbPath;
                PhotoUUIDTools.getInstence().PhotoDBPath = _photoDBPath;
            }
            List<object> DBListData = new List<object>();
            List<object> AlbumListData = new List<object>();
            List<object> PhotoListData = new List<object>();
            if (ConnectionDB(_photoDBPath))
            {
                GetMaxZ_PKUUID();
                #region [创建相册---Start]

                List<PhotoAlbumInfo> PhotoAlbumInfoList = QueryAlbumList();
                if (PhotoAlbumInfoList != null && PhotoAlbumInfoList.Count > 0)
                {
                    LogMessager.WriteInfo("Query PhotoDataBase Album");
                    // Albums listed in RemoveAlbums leave the list before any photo lookup, so
                    // their photos are not read through them and the albums are not written. A
                    // Zkey of 0 is never removed.
                    if (IsDeleteAlbum)
                    {
                        #region [要删除的照片列表-Start]

                        foreach (int item in RemoveAlbums)
                        {
                            PhotoAlbumInfo PhotoAlbumItem = PhotoAlbumInfoList.Find(o => o.Zkey == item);
                            if (PhotoAlbumItem != null && PhotoAlbumItem.Zkey != 0)
                            {
                                PhotoAlbumInfoList.Remove(PhotoAlbumItem);
                            }
                        }

                        #endregion[要删除的照片列表-End]
                    }

                    Dictionary<string, List<PhotoInfo>> AlbumKeyDic = new Dictionary<string, List<PhotoInfo>>();
                    // The kind 1552 album is left out here, because CreateAlbumDictionary
                    // assembles its contents from the other albums.
                    List<PhotoAlbumInfo> GenericAlbumList = PhotoAlbumInfoList.FindAll(p => p.AlbumKIND != 1552);                      //普通相册

                    //计算相册

                    if (GenericAlbumList != null && GenericAlbumList.Count > 0)
                    {
                        foreach (PhotoAlbumInfo item in GenericAlbumList)
                        {
                            // An empty query string skips the album, so it gets no entry in
                            // AlbumKeyDic and no assetUUIDs.
                            string strQuerySql = QueryDevicePhotoKeyList(item.Zkey.ToString());
                            if (!string.IsNullOrEmpty(strQuerySql))
                            {
                                List<PhotoInfo> PhotoInfoList = QueryPhotoInfoList(strQuerySql);
                                if (PhotoInfoList != null && PhotoInfoList.Count > 0)
                                {
                                    AlbumKeyDic.Add(item.Zkey.ToString(), PhotoInfoList);
                                    List<object> ListPhotoPlist = CreatePhotoPlistDict(PhotoInfoList);
                                    if (ListPhotoPlist != null && ListPhotoPlist.Count > 0)
                                    {
                                        PhotoListData.AddRange(ListPhotoPlist);
                                    }
                                }
                                else
                                {
                                    // Albums without photos still get an empty list, so every
                                    // queried key is present for CreateAlbumDictionary.
                                    PhotoInfoList = new List<PhotoInfo>();
                                    AlbumKeyDic.Add(item.Zkey.ToString(), PhotoInfoList);
                                }
                            }
                        }
                    }
                    LogMessager.WriteInfo("Query PhotoDataBase Photo Library");
                    // Library photos are read after the album photos, so CreatePhotoPlistDict does
                    // not repeat a UUID already emitted for an album.
                    List<PhotoInfo> PsList = QueryPhotoLibraryInfo();

                    if (PsList != null && PsList.Count > 0)
                    {
                        List<object> PsListPlist = CreatePhotoPlistDict(PsList);
                        if (PsListPlist != null && PsListPlist.Count > 0)
                        {
                            PhotoListData.AddRange(PsListPlist);
                        }
                    }

                    LogMessager.WriteInfo("Create Album Dictionary");

                    AlbumListData = CreateAlbumDictionary(PhotoAlbumInfoList, AlbumKeyDic, PsList);
                    
                }

                // Must run before CloseDB, because it receives the open connection.
                PhotoUUIDTools.getInstence().QuickAllPhotosUUIDs(_photoDataBaseConnection);

                CloseDB();

                #endregion[创建相册---End]
               
                    // Runs after the connection is closed because it issues no queries. When no
                    // albums were found, new photos go only into PhotosData and into newly created
                    // albums.
                    AddImagesToDataDict(PhotoListData, AlbumListData);

                                    
                DBListData.AddRange(PhotoListData);
                DBListData.AddRange(AlbumListData);
            }

            return DBListData;
        }

        /// <summary>
        /// Builds a subquery that selects one album's asset keys from the album-asset join table.
        /// The numbered table and column names depend on the major iOS version, and from version 8
        /// on they are chosen by which table exists. The album key is concatenated into the SQL
        /// text. Versions below 5, and 10 or later with none of the three tables, give an empty
        /// string.
        /// </summary>
        string QueryDevicePhotoKeyList(string AlbumKey)
        {
            StringBuilder SQLQuery = new StringBuilder();
            Version deviceVersion = LoadMediaLibrary.Instence().ConverStringToVersion(_ipod.DeviceInfo.Version);
            if (deviceVersion.Major == 6)
            {
                SQLQuery.Append("SELECT Z_14ASSETS FROM Z_8ASSETS WHERE Z_8ALBUMS=");
                SQLQuery.Append(AlbumKey);
            }
            else if (deviceVersion.Major == 5)
            {
                SQLQuery.Append("SELECT Z_11ASSETS FROM Z_6ASSETS WHERE Z_6ALBUMS=");
                SQLQuery.Append(AlbumKey);
            }
            else if (deviceVersion.Major == 7)
            {
                SQLQuery.Append("SELECT Z_17ASSETS FROM Z_11ASSETS WHERE Z_11ALBUMS=");
                SQLQuery.Append(AlbumKey);
            }
            else if (deviceVersion.Major == 8)
            {
                if (CheckTableNameisExist("Z_17ASSETS"))
                {
                    SQLQuery.Append("SELECT Z_24ASSETS FROM Z_17ASSETS WHERE Z_17ALBUMS=");
                }
                else if (CheckTableNameisExist("Z_16ASSETS"))
                {
                    SQLQuery.Append("SELECT Z_23ASSETS FROM Z_16ASSETS WHERE Z_16ALBUMS=");
                }
                SQLQuery.Append(AlbumKey);
            }
            else if (deviceVersion.Major == 9)
            {
                if (CheckTableNameisExist("Z_16ASSETS"))
                {
                    SQLQuery.Append("SELECT Z_23ASSETS FROM Z_16ASSETS WHERE Z_16ALBUMS=");
                }
                else if (CheckTableNameisExist("Z_15ASSETS"))
                {
                    SQLQuery.Append("SELECT Z_22ASSETS FROM Z_15ASSETS WHERE Z_15ALBUMS=");
                }
                else
                {
                    // This fallback is the same query as the first branch.
                    SQLQuery.Append("SELECT Z_23ASSETS FROM Z_16ASSETS WHERE Z_16ALBUMS=");
                }
                SQLQuery.Append(AlbumKey);
            }
            else if (deviceVersion.Major >= 10)
            {
                if (CheckTableNameisExist("Z_18ASSETS"))
                {
                    SQLQuery.Append("SELECT Z_25ASSETS FROM Z_18ASSETS WHERE Z_18ALBUMS=");
                    SQLQuery.Append(AlbumKey);
                }
                else if (CheckTableNameisExist("Z_19ASSETS"))//查询不到时，尝试切换到下一个查询
                {
                    SQLQuery.Append("SELECT Z_26ASSETS FROM Z_19ASSETS WHERE Z_19ALBUMS=");
                    SQLQuery.Append(AlbumKey);
                }
                else if (CheckTableNameisExist("Z_20ASSETS"))//查询不到时，尝试切换到下一个查询
                {
                    SQLQuery.Append("SELECT Z_27ASSETS FROM Z_20ASSETS WHERE Z_20ALBUMS=");
                    SQLQuery.Append(AlbumKey);
                }
            }

            return SQLQuery.ToString();
        }
        /// <summary>
        /// 获取我的图片相册的查询KEY列表
        /// </summary>
        /// <returns></returns>
        int QueryPsAlbumKey()
        {
            StringBuilder SQLQuery = new StringBuilder();

            SQLQuery.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE Z_ENT=(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME ='PhotoStreamAlbum')");
            int PsAlbumKey = 0;
            using (SQLiteCommand cmd = new SQLiteCommand(SQLQuery.ToString(), _photoDataBaseConnection))
            {

                object PsAlbumKeyCmd = cmd.ExecuteScalar();
                PsAlbumKey = PsAlbumKeyCmd != null ? Convert.ToInt32(PsAlbumKeyCmd) : 0;
            }

            return PsAlbumKey;
        }
        /// <summary>
        /// 获取Camera Roll相册的查询KEY列表
        /// </summary>
        /// <returns></returns>
        int QueryCrAlbumKey()
        {
            StringBuilder SQLQuery = new StringBuilder();
            SQLQuery.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE ZKIND =1000");
            int CrAlbumKey = 0;
            using (SQLiteCommand cmd = new SQLiteCommand(SQLQuery.ToString(), _photoDataBaseConnection))
            {
                object CrAlbumKeyCmd = cmd.ExecuteScalar();
                CrAlbumKey = CrAlbumKeyCmd != null ? Convert.ToInt32(CrAlbumKeyCmd) : 0;
            }
            return CrAlbumKey;
        }
        /// <summary>
        /// 获取照片需要添加到PhotoData的照片信息
        /// </summary>
        /// <returns></returns>
        private List<PhotoInfo> QueryPhotoLibraryInfo()
        {
            bool isHighiOs7 = false;
            StringBuilder SQLQuery = new StringBuilder();

            // Same major-version test as CheckDeviceIsNewSystem, but without its catch.
            if (LoadMediaLibrary.Instence().ConverStringToVersion(_ipod.DeviceInfo.Version).Major >= 7)
            {
                isHighiOs7 = true;
            }
            // GetDecimal reads by position, so the indexes below depend on this column order. In
            // the longer query index 2 is ZDATECREATED and index 3 is ZMODIFICATIONDATE; in the
            // shorter one index 2 is ZMODIFICATIONDATE.
            if (isHighiOs7)
            {
                SQLQuery.Append(@"select a.Z_PK,ZUUID,ZDATECREATED,ZMODIFICATIONDATE,ZORIGINALFILENAME,ZFILENAME,ZDIRECTORY 
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where a.ZSAVEDASSETTYPE=256 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED");
            }
            else
            {
                SQLQuery.Append(@"select a.Z_PK,ZUUID,ZMODIFICATIONDATE,ZFILENAME,ZDIRECTORY 
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where a.ZSAVEDASSETTYPE=256 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED");
            }

            PhotoUUIDTools mPhotoUUIDTools = PhotoUUIDTools.getInstence();
            if (mPhotoUUIDTools.PhotoUUID != null)
            {
                // The shared list is emptied before the loop, so afterwards it holds only this
                // query's UUIDs.
                mPhotoUUIDTools.PhotoUUID.Clear();
            }
            List<PhotoInfo> PhotoInfoList = new List<PhotoInfo>();

            using (SQLiteCommand cmd = new SQLiteCommand(SQLQuery.ToString(), _photoDataBaseConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            PhotoInfo photoItem = new PhotoInfo();

                            int photoKey = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;

                            if (photoKey != 0)
                            {
                                #region [判断是否是要删除的照片---Start]

                                if (IsDelete)
                                {
                                    if (RemovePhotos != null)
                                    {
                                        int isExists = RemovePhotos.Find(p => p == photoKey);
                                        // List<int>.Find returns 0 when the key is absent, so any
                                        // non-zero result means the photo is marked for removal.
                                        if (isExists != 0)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                #endregion[判断是否是要删除的照片---End]
                                photoItem.PhotoKeys = photoKey;

                                try
                                {
                                    #region[合法的UUID格式---Start]

                                    object UUIDCmd = reader["ZUUID"] != DBNull.Value ? reader["ZUUID"] : null;

                                    if (UUIDCmd != null)
                                    {
                                        if (UUIDCmd is string)
                                        {
                                            photoItem.PhotoUUID = UUIDCmd.ToString();
                                        }
                                        else if (UUIDCmd is byte[])
                                        {

                                            byte[] bytes = UUIDCmd as byte[];
                                            if (bytes != null && bytes.Length > 0)
                                            {
                                                Guid uuid = new Guid(bytes);
                                                photoItem.PhotoUUID = uuid.ToString().ToUpper();
                                            }
                                        }
                                    }

                                    #endregion[合法的UUID格式---End]

                                    # region---去设备里查询UUID,如果有导入之前的UUID就不插入数据库---Start

                                    string uuidItemStr = mPhotoUUIDTools.PhotoUUID.Find(p => p == photoItem.PhotoUUID);
                                    if (string.IsNullOrEmpty(uuidItemStr))
                                    {
                                        mPhotoUUIDTools.PhotoUUID.Add(photoItem.PhotoUUID);
                                    }
                                    #endregion---去设备里查询UUID,如果有导入之前的UUID就不插入数据库---End

                                    if (isHighiOs7)
                                    {
                                        photoItem.CreateDate = reader.GetDecimal(2);
                                        photoItem.ModificationDate = reader.GetDecimal(3);


                                        photoItem.FileName = reader["ZORIGINALFILENAME"] != DBNull.Value ? reader["ZORIGINALFILENAME"].ToString() : null;
                                    }
                                    else
                                    {
                                        photoItem.ModificationDate = reader.GetDecimal(2);
                                    }


                                    #region[有路径就添加到泛型中---Start]

                                    string fileName = reader["ZFILENAME"] != DBNull.Value ? reader["ZFILENAME"].ToString() : null;
                                    string directory = reader["ZDIRECTORY"] != DBNull.Value ? reader["ZDIRECTORY"].ToString() : null;
                                    if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(directory))
                                    {
                                        string filePath = Path.Combine(directory, fileName);

                                        if (!LibraryDictionary.ContainsKey(photoItem.PhotoUUID))
                                        {
                                            LibraryDictionary.Add(photoItem.PhotoUUID, filePath);
                                        }
                                        else
                                        {
                                            LibraryDictionary[photoItem.PhotoUUID] = filePath;
                                        }
                                    }

                                    #endregion[有路径就添加到泛型中---End]

                                }
                                catch (Exception EX)
                                {
                                    LogMessager.Write(string.Format(@"StackTrace:{0}---Message:{1}", EX.StackTrace, EX.Message), LogMessager.LogMessageType.ERROR);
                                }

                                PhotoInfoList.Add(photoItem);
                            }
                        }
                    }
                }
            }

            return PhotoInfoList;
        }
        /// <summary>
        /// 判断表名是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private bool CheckTableNameisExist(string tableName)
        {
            string SQLQuery = "select name from sqlite_master where name = @tableName";
            using (SQLiteCommand cmd = new SQLiteCommand(SQLQuery, _photoDataBaseConnection))
            {
                cmd.Parameters.AddWithValue("@tableName", tableName);
                string sqliteMasterResult = "";
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    sqliteMasterResult = reader["name"] != DBNull.Value ? reader["name"].ToString() : "";
                }
                if (!string.IsNullOrEmpty(sqliteMasterResult))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 获取相册的图片KEY列表
        /// </summary>
        /// <returns></returns>
        private List<int> QueryPhotoKeyList(string QueryTableName, string WhereName, string AlbumKey, string PhotoKeyName)
        {
            StringBuilder queryKeySql = new StringBuilder();
            queryKeySql.Append("SELECT * FROM ");
            queryKeySql.Append(QueryTableName);
            queryKeySql.Append(" WHERE ");
            queryKeySql.Append(WhereName);
            queryKeySql.Append(" = @albumKey");

            string SQLQuery = queryKeySql.ToString();
            List<int> PhotoKeyList = new List<int>();
            using (SQLiteCommand cmd = new SQLiteCommand(SQLQuery, _photoDataBaseConnection))
            {
                cmd.Parameters.AddWithValue("@albumKey", AlbumKey);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            int Photokey = reader[PhotoKeyName] != DBNull.Value ? Convert.ToInt32(reader[PhotoKeyName]) : 0;
                            if (Photokey != 0)
                            {
                                if (IsDelete && RemovePhotos != null)
                                {
                                    int isExists = RemovePhotos.Find(p => p == Photokey);
                                    if (isExists == 0)
                                    {
                                        PhotoKeyList.Add(Photokey);
                                    }
                                }
                                else
                                {
                                    PhotoKeyList.Add(Photokey);
                                }
                            }
                        }
                    }
                }
            }
            return PhotoKeyList;
        }

        /// <summary>
        /// 以PhotoKEY为条件来获取PS图片数据列表
        /// </summary>
        /// <param name="queryKeySql"></param>
        /// <returns></returns>
        private List<PhotoInfo> QueryPhotoInfoList(string queryKeySql)
        {
            List<PhotoInfo> PhotoInfoList = new List<PhotoInfo>();
            bool isHighiOs7 = false;
            Version ipodDevVersion = LoadMediaLibrary.Instence().ConverStringToVersion(_ipod.DeviceInfo.Version);
            Version SystemVersion = new Version("7.0.0");
            if (ipodDevVersion > SystemVersion)
            {
                isHighiOs7 = true;
            }
            else
            {
                isHighiOs7 = false;
            }
            StringBuilder SQLQuery = new StringBuilder();
            SQLQuery.Clear();
            if (isHighiOs7)
            {
                SQLQuery.Append("SELECT a.Z_PK,ZUUID,ZDATECREATED,ZMODIFICATIONDATE,ZORIGINALFILENAME FROM ZGENERICASSET as a,ZADDITIONALASSETATTRIBUTES as b WHERE a.Z_PK in (");
                SQLQuery.Append(queryKeySql);
                SQLQuery.Append(") and a.ZADDITIONALATTRIBUTES=b.Z_PK");
            }
            else
            {
                SQLQuery.Append("SELECT Z_PK,ZUUID,ZMODIFICATIONDATE FROM ZGENERICASSET WHERE Z_PK in (");
                SQLQuery.Append(queryKeySql);
                SQLQuery.Append(")");
            }

            using (SQLiteCommand cmd = new SQLiteCommand(SQLQuery.ToString(), _photoDataBaseConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int Z_PK = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;

                        #region [判断是否是要删除的照片---Start]

                        if (IsDelete)
                        {
                            if (RemovePhotos != null)
                            {
                                int isExists = RemovePhotos.Find(p => p == Z_PK);
                                // Here only a positive result marks removal.
                                if (isExists > 0)
                                {
                                    continue;
                                }
                            }
                        }

                        #endregion[判断是否是要删除的照片---End]

                        PhotoInfo photoItem = new PhotoInfo();
                        photoItem.PhotoKeys = Z_PK;
                        try
                        {
                            if (reader["ZUUID"] != DBNull.Value)
                            {
                                #region[合法的UUID格式---Start]

                                object UUIDCmd = reader["ZUUID"] != DBNull.Value ? reader["ZUUID"] : null;

                                if (UUIDCmd != null)
                                {
                                    if (UUIDCmd is string)
                                    {
                                        photoItem.PhotoUUID = UUIDCmd.ToString();
                                    }
                                    else if (UUIDCmd is byte[])
                                    {

                                        byte[] bytes = UUIDCmd as byte[];
                                        if (bytes != null && bytes.Length > 0)
                                        {
                                            Guid uuid = new Guid(bytes);
                                            photoItem.PhotoUUID = uuid.ToString().ToUpper();
                                        }
                                    }
                                }

                                #endregion[合法的UUID格式---End]

                            }

                            // Column indexes follow the SELECT order above: 2 and 3 are the
                            // creation and modification dates in the longer query, and 2 is the
                            // modification date in the shorter one.
                            if (isHighiOs7)
                            {
                                photoItem.CreateDate = reader.GetDecimal(2);
                                photoItem.ModificationDate = reader.GetDecimal(3);


                                photoItem.FileName = reader["ZORIGINALFILENAME"] != DBNull.Value ? reader["ZORIGINALFILENAME"].ToString() : null;
                            }
                            else
                            {
                                photoItem.ModificationDate = reader.GetDecimal(2);
                            }
                        }
                        catch (Exception EX)
                        {
                            LogMessager.Write(string.Format(@"StackTrace:{0}---Message:{1}", EX.StackTrace, EX.Message), LogMessager.LogMessageType.ERROR);
                        }

                        PhotoInfoList.Add(photoItem);
                    }
                }
            }

            return PhotoInfoList;
        }


        #endregion
    }
}
