/*
 * Loads the ringtones of a connected device into a bindable list and runs the user's actions on
 * them: import, delete, search, export to the PC and transfer to iTunes. Loading copies the
 * regular and purchased ringtone plists from the device to a local temp folder, then parses them
 * into Track objects. Each Track is matched against the device media database for its DBId and
 * kept only when its file exists on the device. Each Track is then wrapped in a TrackModel for the
 * view. Work that touches MediaTrackList is marshalled through the application Dispatcher, because
 * loading, refresh and the delete and import callbacks can run off the UI thread. The export paths
 * share the base-class counters copySize, totalSize, totalCount and successCount.
 * GetOperationItems must run before copying starts so that the progress handlers divide by the
 * right totals.
 */
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.MediaRepository;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.WindowViewModel;
using SyncLibrary;
using SyncLibrary.CommonEnum;
using SyncLibrary.CPod;
using SyncLibrary.DataTypes;
using SyncLibrary.IPodDevice.FileSystems;
using SyncLibrary.Parsers.iTunesDB;
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ToolsHelper;
using ToolsHelper.Plist;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class RingTonesViewModel : DetailManagerBase, IRefreshAndDel
    {
        #region variable

        /// <summary>
        /// Built lazily by the first ConvertRingtoneDictionaryToTrack call and reused afterwards
        /// for DBId matching, artwork reads and re-initialisation after deletes or imports.
        /// </summary>
        private TrackRepository trackRepositroy;
        /// <summary>
        /// Placeholder image given to every TrackModel created during loading; GetMediaItemArtWork
        /// can later replace it per item with the track's own artwork.
        /// </summary>
        public BitmapImage DefaultArtworkImage;
        /// <summary>
        /// Set to 1 when a confirmed delete is handed to DeleteDataManager and back to 0 in
        /// deleteM_ProcedureCompeleteEvent, so it is non-zero only while a delete is in progress.
        /// </summary>
        public int OperateType = 0;
        #endregion

        /// <summary>
        /// The list the views bind to; while a search is active it holds only the matching items,
        /// and the full set waits in CachesRingTones.
        /// </summary>
        public ObservableCollection<TrackModel> MediaTrackList
        {
            get { return _mediaTrackList; }
            set
            {
                _mediaTrackList = value;
                OnPropertyChanged("MediaTrackList");
            }
        }

        public bool IsTileEnable
        {
            get { return _isTileEnable; }
            set
            {
                _isTileEnable = value;
                OnPropertyChanged("IsTileEnable");
            }
        }

        public Visibility IsGridViewVisiable
        {
            get { return _isGridViewVisiable; }
            set
            {
                _isGridViewVisiable = value;
                OnPropertyChanged("IsGridViewVisiable");
            }
        }

        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set
            {
                _isTileViewVisiable = value;
                OnPropertyChanged("IsTileViewVisiable");
            }
        }

        /// <summary>
        /// Deferred LINQ query over MediaTrackList filled by GetSelectCount or GetSelectTracks; it
        /// is re-evaluated each time it is enumerated, so it reflects selection changes until it is
        /// cleared after an export.
        /// </summary>
        private IEnumerable<TrackModel> _selectTrackList;

        /// <summary>
        /// Snapshot of the unfiltered MediaTrackList taken on the first SearchData call; null means
        /// no search is active, and an empty search restores the list from it and resets it to
        /// null.
        /// </summary>
        private List<TrackModel> CachesRingTones;

        /// <summary>
        /// The getter builds a new command on each read, and that command calls AddData;
        /// CreateNoDataControl receives it so the empty-state view can start an import.
        /// </summary>
        public ICommand ImportCommand { get { return new RelayCommand((param) => { AddData(); }); } set { _importCommand = value; } }

        /// <summary>
        /// Derived from the menu item's category in InitMediaData and passed to DeleteDataManager
        /// so the delete works on the right kind of media.
        /// </summary>
        private SyncLibrary.CommonEnum.Nodes _nodeEnum = SyncLibrary.CommonEnum.Nodes.Music;
        private ObservableCollection<TrackModel> _mediaTrackList = new ObservableCollection<TrackModel>();
        private bool _isTileEnable = true;
        private Visibility _isTileViewVisiable = Visibility.Collapsed;
        /// <summary>
        /// The raw Track list from the last ReadRingtonePlist call; the constructor totals it for
        /// the menu badge, and GetToDeviceTracks returns it when every item is requested.
        /// </summary>
        List<Track> ringtoneTracks;
        private Visibility _isGridViewVisiable;
        private ICommand _importCommand;

        /// <summary>
        /// Device-side locations of the two plists that are read; the ringtone file paths built in
        /// ConvertRingtoneDictionaryToTrack sit in sibling folders of these.
        /// </summary>
        private const string ringtonePlistDevicePath = @"/iTunes_Control/iTunes/Ringtones.plist";
        private const string purchasedRingtonePlistDevicePath = @"/Purchases/Ringtones.plist";
        /// <summary>
        /// Local copies of the two plists; both start empty and are set on every
        /// CopyRingtonePlistToTempleFolder call before any copy is attempted.
        /// </summary>
        private string ringtonePlistPcPath = String.Empty;
        private string purchasedRingtonePlistPcPath = String.Empty;
        /// <summary>
        /// Filled by GetSelectTracks and emptied in deleteM_ProcedureCompeleteEvent, or when a
        /// delete is declined.
        /// </summary>
        private List<Track> deleteTrackList = new List<Track>();

        #region constructor

        public RingTonesViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // The empty-state control is created before loading, so it exists when InitMediaData
            // sets IsHasData.
            CreateNoDataControl(ImportCommand);
            // _ipod must be resolved before InitMediaData, which returns at once when no device
            // object is found for the serial number, leaving the list empty.
            _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            // Runs synchronously on the constructing thread, including the plist copies and
            // file-size queries, so construction lasts as long as the device reads.
            InitMediaData();

            // Menu totals come from the raw parsed tracks, not from MediaTrackList; for example
            // three ringtones of 100, 200 and 300 bytes give CountNumber 3 and FileSize 600.
            if (ringtoneTracks != null && ringtoneTracks.Count != 0)
            {
                menuItemModel.CountNumber = ringtoneTracks.Count;
                menuItemModel.FileSize = ringtoneTracks.Sum(s => s._fileSize.ByteCount);
            }

            // Loads the ringtone settings that AddData checks later through IsRemindSetting before
            // it opens an import.
            RingtoneConfigSingle.CreateInstence().ReadConfigData();
        }

        #endregion

        #region Method

        #region ringtone

        /// <summary>
        /// Initial Ringtone Data
        /// </summary>
        void InitMediaData()
        {
            // Without a device or a running WPF Application there is nothing to read and no
            // Dispatcher to update the view through, so both cases leave the current list
            // untouched.
            if (_ipod == null)
            {
                return;
            }

            if (System.Windows.Application.Current == null)
            {
                return;
            }

            // Shows the loading state and clears the list and the search cache on the UI thread
            // first, so a refresh never appends to stale items or restores an old search snapshot.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                IsDataLoading = Visibility.Visible;
                SetDetailToolsBtnEnable(false);

                CachesRingTones = null;
                if (MediaTrackList != null)
                    MediaTrackList.Clear();
            }));

            _nodeEnum = ToolsHelperView.ConvertNodesEnumByName(this.menuItemModel.ItemCategory);
            UpdateLoadDataProgress();
            int count = 0;
            // Artwork is refreshed only once per device object; the flag is set before the call so
            // later reloads skip it.
            if (!_ipod.IsLoadArtwork)
            {
                _ipod.IsLoadArtwork = true;
                _ipod.RefreshArtWork(true);
            }

            // Blocking step: copies both plists from the device, parses them and queries each
            // file, all on the calling thread.
            ringtoneTracks = ReadRingtonePlist();
            if (ringtoneTracks != null && ringtoneTracks.Count > 0)
            {
                // TrackModel creation and the Add calls run on the UI thread because
                // MediaTrackList is bound to the view; names go through CorrectFileName and the
                // extension is taken from the device path.
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    foreach (Track t in ringtoneTracks)
                    {
                        TrackModel trackModel = new TrackModel(t);
                        trackModel.Name = ToolsHelper.Tool.Tools.CorrectFileName(trackModel.Name);
                        trackModel.FileExtension = ToolsHelper.Tool.Tools.TryGetExtension(t.FilePath);
                        trackModel.ArtworkImg = DefaultArtworkImage;
                        MediaTrackList.Add(trackModel);
                    }
                }));
                count = ringtoneTracks.Count;
            }

            // IsHasData toggles the empty-state control: Visible when nothing was loaded,
            // Collapsed otherwise.
            if (MediaTrackList != null)
            {
                if (MediaTrackList.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
            }

            this.CheckTileButtonState();
            this.IsDataLoading = Visibility.Collapsed;
            SetDetailToolsBtnEnable(true);

            // Totals are recomputed from MediaTrackList, not ringtoneTracks, so they match what is
            // displayed.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                StatisticalData();
            }));

            LogMessager.WriteInfo(menuItemModel.MenuItemName.ToString() + ": " + count + " items");

            // Signals the base class that loading finished; it is reached on every path past the
            // early returns, even when no ringtones were found.
            LoadComplete();
        }

        /// <summary>
        /// check tile button enable state
        /// </summary>
        public bool CheckTileButtonState()
        {
            this.IsTileEnable = true;

            return false;
        }

        /// <summary>
        /// Combines both plists into one list: tracks from the regular plist first, then purchased
        /// ones appended. A missing or unreadable file only logs and contributes no tracks, so the
        /// result is never null but may be empty.
        /// </summary>
        public List<Track> ReadRingtonePlist()
        {
            // Refreshes the local copies first so the parse below reads the device's current
            // plists, not copies left from an earlier load.
            CopyRingtonePlistToTempleFolder();
            List<Track> tracks = new List<Track>();
            if (System.IO.File.Exists(ringtonePlistPcPath))
            {
                object ringtonePlistObj = null;
                try
                {
                    // Only IOException is caught here; any other exception from the plist reader
                    // propagates to the caller.
                    ringtonePlistObj = PListReadWrite.readPlist(ringtonePlistPcPath);
                }
                catch (System.IO.IOException ex)
                {
                    ringtonePlistObj = null;
                    LogMessager.WriteInfo("ringtone plist corrupted! or IOex:" + ex.ToString());
                }
                // The root must be a dictionary; any other root type is logged as a read error and
                // that file adds nothing.
                if (ringtonePlistObj != null && ringtonePlistObj is Dictionary<string, Object>)
                {
                    Dictionary<string, Object> ringtonePlistDict = ringtonePlistObj as Dictionary<string, Object>;
                    tracks = ConvertRingtoneDictionaryToTrack(ringtonePlistDict);
                }
                else
                {
                    LogMessager.WriteInfo("Read ringtone Plist Is Error.");
                }
            }
            else
            {
                LogMessager.WriteInfo("ringtone plist not exist.");
            }

            if (System.IO.File.Exists(purchasedRingtonePlistPcPath))
            {
                object purchasedRingtonePlistObj = null;
                try
                {
                    purchasedRingtonePlistObj = PListReadWrite.readPlist(purchasedRingtonePlistPcPath);
                }
                catch (System.IO.IOException ex)
                {
                    purchasedRingtonePlistObj = null;
                    LogMessager.WriteInfo("ringtone plist corrupted! or IOex:" + ex.ToString());
                }
                if (purchasedRingtonePlistObj != null && purchasedRingtonePlistObj is Dictionary<string, Object>)
                {
                    Dictionary<string, Object> purchasedRingtonePlistDict = purchasedRingtonePlistObj as Dictionary<string, Object>;
                    if (purchasedRingtonePlistDict != null)
                        tracks.AddRange(ConvertRingtoneDictionaryToTrack(purchasedRingtonePlistDict));
                }
                else
                {
                    LogMessager.WriteInfo("Read ringtone Plist Is Error.");
                }
            }
            else
            {
                LogMessager.WriteInfo("ringtone plist not exist.");
            }

            return tracks;
        }

        /// <summary>
        /// Turns one plist root into Tracks. The root's "Ringtones" entry maps each ringtone file
        /// name to a property dictionary, and matching of property keys ignores case. A track is
        /// returned only when its file exists on the device and its size can be read; all others
        /// are dropped. Each track also takes the DBId of the device database track whose FilePath
        /// occurs within its own path.
        /// </summary>
        public List<Track> ConvertRingtoneDictionaryToTrack(Dictionary<string, Object> dict)
        {
            // The repository is built and loaded once; later calls reuse the same source tracks
            // for matching.
            if (trackRepositroy == null)
            {
                trackRepositroy = new TrackRepository();
                trackRepositroy.InitDeviceMediaData(_ipod);
            }

            List<Track> mediaTracks = null;
            // Only ringtone-type database entries whose files exist are candidates for the DBId
            // match below.
            if (trackRepositroy.SourceTracks != null)
                mediaTracks = trackRepositroy.SourceTracks.FindAll(p => p.MediaType == SyncLibrary.Parsers.iTunesDB.MediaType.Ringtone && p.FileIsExist).ToList();

            IPhone ios = _ipod.iPhoneObject;
            List<Track> tracks = new List<Track>();
            // A plist without a "Ringtones" key gives no tracks.
            Dictionary<string, Object> ringtoneDict = !dict.ContainsKey("Ringtones") || dict["Ringtones"] == null ? null : (Dictionary<string, Object>)dict["Ringtones"];
            if (ringtoneDict != null)
            {
                foreach (string ringtoneName in ringtoneDict.Keys)
                {
                    // Each value must be a dictionary; the cast throws InvalidCastException for
                    // any other type, and nothing in this method catches it.
                    Dictionary<string, Object> ringDict = (Dictionary<string, Object>)ringtoneDict[ringtoneName];
                    if (ringDict != null)
                    {
                        Track track = new Track();
                        foreach (KeyValuePair<string, Object> pair in ringDict)
                        {
                            if (pair.Key.ToLower() == "album")
                            {
                                track.Album = pair.Value == null ? "" : (string)pair.Value;
                            }
                            else if (pair.Key.ToLower() == "artist")
                            {
                                track.Artist = pair.Value == null ? "" : (string)pair.Value;
                            }
                            else if (pair.Key.ToLower() == "guid")
                            {
                                track.GUID = pair.Value == null ? "" : (string)pair.Value;
                            }
                            else if (pair.Key.ToLower() == "genre")
                            {
                                track.Genre = pair.Value == null ? "" : (string)pair.Value;
                            }
                            else if (pair.Key.ToLower() == "name")
                            {
                                track.Title = pair.Value == null ? "" : (string)pair.Value;
                            }
                            else if (pair.Key.ToLower() == "pid")
                            {
                                // PID is stored as text using ToString so that numeric plist
                                // values survive; ConvertTrackToRingtoneDictionary parses it back
                                // with Convert.ToInt64.
                                track.PersistentID = pair.Value == null ? "" : pair.Value.ToString();
                            }
                            else if (pair.Key.ToLower() == "purchased")
                            {
                                try
                                {
                                    // A non-boolean Purchased value makes the cast throw, and the
                                    // track is then treated as not purchased.
                                    track.IsPurchaseFile = pair.Value == null ? false : (bool)pair.Value;
                                }
                                catch (Exception)
                                {
                                    track.IsPurchaseFile = false;
                                }

                                // The purchase flag decides the device folder: for a file "a.m4r",
                                // false gives "/iTunes_Control/Ringtones/a.m4r" and true gives
                                // "/Purchases/a.m4r".
                                if (!track.IsPurchaseFile)
                                {
                                    track.FilePath = "/iTunes_Control/Ringtones/" + ringtoneName;
                                }
                                else
                                {
                                    track.FilePath = "/Purchases/" + ringtoneName;
                                }

                                if (_ipod.FileSystem.FileExists(track.FilePath))
                                {
                                    long createTime = ios.GetFileCreateTime(track.FilePath);
                                    // This first date comes from the raw create time; when the
                                    // file check further down succeeds, that block overwrites it
                                    // with a time-zone-adjusted value.
                                    track.DateAdded = new IPodDateTime((uint)createTime);
                                }
                            }
                            else if (pair.Key.ToLower() == "total time")
                            {
                                try
                                {
                                    // Convert.ToUInt32 accepts the plist's numeric types;
                                    // negative, too large or non-numeric values throw, are logged,
                                    // and leave Length unset.
                                    uint timeLength = Convert.ToUInt32(pair.Value);
                                    track.Length = new IPodTrackLength(timeLength);
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("convert ringtone error:" + ex.ToString());
                                }
                            }
                        }

                        // This check matches only the exact key "Purchased"; when that key is
                        // absent the track gets the non-purchased folder path even if no property
                        // set it.
                        if (!ringDict.ContainsKey("Purchased"))
                        {
                            track.FilePath = "/iTunes_Control/Ringtones/" + ringtoneName;
                        }

                        // Match by substring: a database path "/iTunes_Control/Ringtones/a.m4r"
                        // matches a track with that same path, and the first such match wins.
                        Track matchTrack = mediaTracks != null ? mediaTracks.Find(p => track.FilePath.Contains(p.FilePath)) : null;
                        if (matchTrack != null)
                        {
                            track.DBId = matchTrack.DBId;
                        }

                        track.MediaType = MediaType.Ringtone;

                        // Backslashes become forward slashes before the drive letter is prefixed,
                        // so the existence check always uses device-style separators.
                        string ringtonePath = _ipod.DriveLetter + track.FilePath.Replace(@"\", @"/");
                        if (_ipod.FileSystem.FileExists(ringtonePath))
                        {
                            track.FileIsExist = true;
                            try
                            {
                                string fileCreateTime = ios.GetFileCreateTime(track.FilePath).ToString();
                                if (!string.IsNullOrEmpty(fileCreateTime))
                                {
                                    // Dropping the last nine digits of the decimal create time is
                                    // integer division by 10^9, for example "1600000000123456789"
                                    // becomes 1600000000; strings of nine characters or fewer make
                                    // Substring throw, which is logged and leaves the earlier
                                    // DateAdded.
                                    long createTime = long.Parse(fileCreateTime.Substring(0, fileCreateTime.Length - 9));
                                    track.DateAdded = new IPodDateTime((uint)createTime, _ipod.DeviceInfo.TimeZoneOffsetFromUTC, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("convert ringtone date exception:" + ex.ToString());
                            }
                            try
                            {
                                // The track is added only after its size is read; a failing size
                                // query logs and drops the track from the result.
                                long fileSize = ios.GetFileSize(ringtonePath);
                                track.FileSize = new IPodTrackSize((uint)fileSize);
                                tracks.Add(track);
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("convert ringtone size exception:" + ex.ToString());
                            }
                        }
                        else
                        {
                            track.FileIsExist = false;
                        }
                    }
                }
            }

            return tracks;
        }

        /// <summary>
        /// Builds the inverse of ConvertRingtoneDictionaryToTrack: a root holding a "Ringtones"
        /// dictionary keyed by each track's file name. Empty text fields are omitted, while "Media
        /// Kind", "Protected Content" and "Purchased" are always written. Returns null for a null
        /// list and an empty "Ringtones" dictionary for an empty list.
        /// </summary>
        public Dictionary<string, Object> ConvertTrackToRingtoneDictionary(List<Track> ringtoneTracks)
        {
            if (ringtoneTracks == null)
            {
                return null;
            }

            Dictionary<string, Object> dictRt = new Dictionary<string, Object>();
            Dictionary<string, Object> dictRtInfo = new Dictionary<string, Object>();

            foreach (Track item in ringtoneTracks)
            {
                Dictionary<string, Object> dictRtSub = new Dictionary<string, Object>();
                if (!string.IsNullOrEmpty(item.Album))
                {
                    dictRtSub.Add("Album", item.Album);
                }

                if (!string.IsNullOrEmpty(item.Artist))
                {
                    dictRtSub.Add("Artist", item.Artist);
                }

                if (!string.IsNullOrEmpty(item.GUID))
                {
                    dictRtSub.Add("GUID", item.GUID);
                }

                if (!string.IsNullOrEmpty(item.Genre))
                {
                    dictRtSub.Add("Genre", item.Genre);
                }

                dictRtSub.Add("Media Kind", "ringtone");

                if (!string.IsNullOrEmpty(item.Title))
                {
                    dictRtSub.Add("Name", item.Title);
                }

                if (!string.IsNullOrEmpty(item.PersistentID))
                {
                    // PersistentID must be numeric text; anything else makes Convert.ToInt64
                    // throw, and this method does not catch it.
                    long pid = Convert.ToInt64(item.PersistentID);
                    dictRtSub.Add("PID", pid);
                }

                dictRtSub.Add("Protected Content", false);
                dictRtSub.Add("Purchased", item.IsPurchaseFile);
                if (item.Length != null)
                {
                    // Total Time is written in milliseconds, the same unit
                    // ConvertRingtoneDictionaryToTrack reads back into IPodTrackLength.
                    dictRtSub.Add("Total Time", item.Length.MilliSeconds);
                }

                // Keys are file names only, so two tracks with the same file name in different
                // folders make Dictionary.Add throw ArgumentException.
                dictRtInfo.Add(Path.GetFileName(item.FilePath), dictRtSub);
            }

            dictRt.Add("Ringtones", dictRtInfo);

            return dictRt;
        }

        /// <summary>
        /// Sets both local plist paths, then copies each device plist that exists over any earlier
        /// local copy. When a device file is missing, an older local copy at that path is not
        /// deleted here, so ReadRingtonePlist may still find it.
        /// </summary>
        public void CopyRingtonePlistToTempleFolder()
        {
            string tempFilePath = GetTempFilePath();

            ringtonePlistPcPath = System.IO.Path.Combine(tempFilePath, "Ringtones.plist");
            purchasedRingtonePlistPcPath = System.IO.Path.Combine(tempFilePath, "PurchasedRingtone.plist");
            // Only IOException is caught; it is logged and the copy of the remaining plist is
            // skipped.
            try
            {
                if (_ipod == null)
                {
                    return;
                }
                // The old local copy is deleted before copying, and the directory is recreated in
                // case it was removed after GetTempFilePath created it.
                if (_ipod.FileSystem.FileExists(ringtonePlistDevicePath))
                {
                    if (System.IO.File.Exists(ringtonePlistPcPath))
                    {
                        System.IO.File.Delete(ringtonePlistPcPath);
                    }

                    if (!System.IO.Directory.Exists(Path.GetDirectoryName(ringtonePlistPcPath)))
                    {
                        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(ringtonePlistPcPath));
                    }

                    _ipod.FileSystem.CopyFileFromDevice(ringtonePlistDevicePath, ringtonePlistPcPath);
                }

                if (_ipod.FileSystem.FileExists(purchasedRingtonePlistDevicePath))
                {
                    if (System.IO.File.Exists(purchasedRingtonePlistPcPath))
                    {
                        System.IO.File.Delete(purchasedRingtonePlistPcPath);
                    }

                    if (!System.IO.Directory.Exists(Path.GetDirectoryName(purchasedRingtonePlistPcPath)))
                    {
                        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(purchasedRingtonePlistPcPath));
                    }

                    _ipod.FileSystem.CopyFileFromDevice(purchasedRingtonePlistDevicePath, purchasedRingtonePlistPcPath);
                }
            }
            catch (IOException ex)
            {
                LogMessager.WriteInfo("Copy ringtone plist error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns a per-device "RingtoneTemp" folder, creating it when needed. The folder name is
        /// taken from the device serial number, or from a dash-free random GUID when no device is
        /// attached. If creation fails, it falls back to "RingtoneTemp" under the application data
        /// path, and it returns an empty string when that also fails.
        /// </summary>
        private string GetTempFilePath()
        {
            string deviceSerialNumber = "";
            if (_ipod == null)
            {
                deviceSerialNumber = Guid.NewGuid().ToString();
                deviceSerialNumber = deviceSerialNumber.Replace("-", "");
            }
            else
            {
                deviceSerialNumber = _ipod.DeviceInfo.SerialNumber;
            }
            string tempFilePath = "";
            try
            {
                tempFilePath = CommonTools.GetProgramTempPath(deviceSerialNumber);
                tempFilePath = System.IO.Path.Combine(tempFilePath, "RingtoneTemp");
                if (!System.IO.Directory.Exists(tempFilePath))
                {
                    System.IO.Directory.CreateDirectory(tempFilePath);
                }
            }
            catch (Exception ex)
            {
                tempFilePath = "";
                LogMessager.WriteInfo("Create Ringtone temp exception:" + ex.Message);
            }
            finally
            {
                // The fallback runs in finally, so it is reached both when the first attempt threw
                // and when it produced an empty path.
                if (string.IsNullOrEmpty(tempFilePath))
                {
                    try
                    {
                        tempFilePath = System.IO.Path.Combine(CommonTools.GetAPPDATAPath(), "RingtoneTemp");
                        if (!System.IO.Directory.Exists(tempFilePath))
                        {
                            System.IO.Directory.CreateDirectory(tempFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        tempFilePath = "";
                        LogMessager.WriteInfo("Create APP Data Ringtone temp exception:" + ex.Message);
                    }
                }
            }

            return tempFilePath;
        }

        /// <summary>
        /// Writes the dictionary as a binary plist to the system temp folder, then replaces the
        /// device file at ringtoneDevicePath with it. Returns false for a null dictionary, when the
        /// temp file was not written, or on any exception. When _ipod is null nothing is copied and
        /// true is still returned.
        /// </summary>
        public bool RewriteDeviceRingtonePlist(Dictionary<string, object> plistDict, string ringtoneDevicePath)
        {
            if (plistDict == null)
            {
                return false;
            }

            string tempfilepath = Path.Combine(System.IO.Path.GetTempPath(), "Ringtones.plist");
            try
            {
                // The temp file is deleted first, so the existence check after writeBinary shows
                // whether this call produced the file.
                if (System.IO.File.Exists(tempfilepath))
                {
                    System.IO.File.Delete(tempfilepath);
                }
                PListReadWrite.writeBinary(plistDict, tempfilepath);
                if (!System.IO.File.Exists(tempfilepath))
                {
                    return false;
                }

                if (_ipod != null)
                {
                    // The device file is deleted before the copy, so the copy always creates a new
                    // file.
                    if (_ipod.FileSystem.FileExists(ringtoneDevicePath))
                    {
                        _ipod.FileSystem.DeleteFile(ringtoneDevicePath);
                    }
                    _ipod.FileSystem.CopyFileToDevice(tempfilepath, ringtoneDevicePath);
                }
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("rewrite ringtone plist fail!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads and shows one track's artwork. Which raw field must be present depends on
        /// CheckIos5below: when it is false, ArtworkByte is checked, otherwise ArtworkBitmap. A
        /// missing field is read through trackRepositroy, which is created during loading. The
        /// converted image is assigned on the UI thread because ArtworkImg is bound.
        /// </summary>
        public void GetMediaItemArtWork(TrackModel trackModelItem)
        {
            bool isNeedReadTrackArtwork = false;

            if (_ipod == null || trackModelItem == null)
            {
                return;
            }

            if (!ToolsHelperView.CheckIos5below(_ipod))
            {
                if (trackModelItem.ArtworkByte == null)
                {
                    isNeedReadTrackArtwork = true;
                }
            }
            else
            {
                if (trackModelItem.ArtworkBitmap == null)
                {
                    isNeedReadTrackArtwork = true;
                }
            }

            if (isNeedReadTrackArtwork)
            {
                trackRepositroy.ReadTrackArtworkData(_ipod, trackModelItem);
            }

            // Conversion prefers non-empty ArtworkByte over ArtworkBitmap; when neither is present
            // the item keeps its current image.
            BitmapSource artworkImg = ConvertTrackArtwork(trackModelItem);
            if (artworkImg != null)
            {
                if (System.Windows.Application.Current == null)
                {
                    return;
                }

                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    trackModelItem.ArtworkImg = artworkImg;
                }));
            }
        }

        /// <summary>
        /// Byte data wins when it has at least one byte; an empty array falls through to the
        /// bitmap, and null is returned when neither is set.
        /// </summary>
        private BitmapSource ConvertTrackArtwork(TrackModel trackModel)
        {
            if (trackModel.ArtworkByte != null && trackModel.ArtworkByte.Length > 0)
            {
                return ImageHelper.ConvertBytesToBitmapSource(trackModel.ArtworkByte);
            }

            if (trackModel.ArtworkBitmap != null)
            {
                return ImageHelper.TransForm(trackModel.ArtworkBitmap);
            }

            return null;
        }

        /// <summary>
        /// switch to gridview
        /// </summary>
        public void SwitchMediaViewToGrieViewMethod()
        {
            IsGridViewVisiable = Visibility.Visible;
            IsTileViewVisiable = Visibility.Collapsed;
        }

        /// <summary>
        /// switch to Tileview
        /// </summary>
        public void SwitchMediaViewToTileViewMethod()
        {
            IsGridViewVisiable = Visibility.Collapsed;
            IsTileViewVisiable = Visibility.Visible;
        }

        /// <summary>
        /// statistical data information
        /// </summary>
        void StatisticalData()
        {
            ItemName = menuItemModel.MenuItemName;
            int itemCount = 0;
            long fileSize = 0;
            if (MediaTrackList != null)
            {
                itemCount = MediaTrackList.Count;
                fileSize = MediaTrackList.Sum(t => t.ByteCount);
            }
            // Totals reflect the currently shown items, so during a search they count only the
            // matches.
            StatisticalDatas(itemCount, fileSize);
        }

        #endregion

        #region override

        /// <summary>
        /// Refresh data
        /// </summary>
        public void Refresh()
        {
            Thread tR = new Thread(new ThreadStart(() =>
            {
                OnLoadDataEvent();
            }));
            tR.Name = "RingTonesRefreshThread";
            tR.Start();
        }

        /// <summary>
        /// Refreshes the repository's device data first so the DBId matching during reload sees
        /// current database entries; before the first load trackRepositroy is null and
        /// InitMediaData builds it.
        /// </summary>
        private void OnLoadDataEvent()
        {
            if (trackRepositroy != null)
            {
                if (_ipod != null)
                {
                    trackRepositroy.RefreshData(_ipod);
                }
            }
            InitMediaData();
        }

        /// <summary>
        /// Delete
        /// </summary>
        public bool Delete()
        {
            if (MediaTrackList == null || MediaTrackList.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }

            // GetSelectTracks appends to deleteTrackList, so the list is cleared on every later
            // path: by the completion handler or right after a declined confirmation.
            GetSelectTracks();
            string DelConfirmical = "";
            // The one-item and many-item cases use different confirmation texts; for example two
            // selected tracks show the plural message.
            if (deleteTrackList.Count == 0)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            else if (deleteTrackList.Count == 1)
            {
                DelConfirmical = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
            }
            else
            {
                DelConfirmical = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }

            if (ToolsHelperView.OpenConfirmWindow(DelConfirmical, ButtonType.YesNO, false, "", ImageType.Alert))
            {
                OperateType = 1;
                DeleteDataManager deleteM = new DeleteDataManager();
                deleteM.RemoveCollectionEvent += new DeleteDataManager.RemoveCollectionHandle(deleteM_RemoveCollectionEvent);
                deleteM.ProcedureCompeleteEvent += new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
                // The same deleteTrackList instance is passed on and is cleared only in the
                // completion handler.
                deleteM.DeleteMedia(deleteTrackList, _nodeEnum);
            }
            else
            {
                deleteTrackList.Clear();
            }
            return true;
        }

        /// <summary>
        /// Resets the delete state, recomputes totals on the UI thread, and reloads the
        /// repository's database entries so later DBId matching excludes deleted tracks.
        /// </summary>
        private void deleteM_ProcedureCompeleteEvent()
        {
            deleteTrackList.Clear();
            OperateType = 0;
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                StatisticalData();
            }));
            if (trackRepositroy != null)
            {
                trackRepositroy.InitDeviceMediaData(_ipod);
            }
        }

        /// <summary>
        /// Removes the displayed item whose track DBId matches the one the delete manager reports,
        /// from both the visible list and any active search cache, so the item stays gone after the
        /// search is cleared.
        /// </summary>
        private void deleteM_RemoveCollectionEvent(long TrackDBId)
        {
            if (MediaTrackList != null && MediaTrackList.Count > 0)
            {
                TrackModel trackModel = MediaTrackList.FirstOrDefault(m => m.TrackItem.DBId == TrackDBId);
                if (trackModel != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        MediaTrackList.Remove(trackModel);
                        if (CachesRingTones != null)
                            CachesRingTones.Remove(trackModel);
                    }));
                    // The empty-state flag is updated after each removal, so deleting the last
                    // item shows the no-data control.
                    if (MediaTrackList != null)
                    {
                        if (MediaTrackList.Count == 0)
                        {
                            IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            IsHasData = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }

                }
            }
        }

        /// <summary>
        /// Add data, choose files
        /// </summary>
        public override void AddData()
        {
            // The device object is fetched again by serial number; when it is missing the method
            // reports progress complete so the caller's progress display can finish.
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            if (ipod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                OnTransferProgressEvent(1.0d);
                return;
            }
            string[] files = null;
            // Drop import uses DropFilePathes as given, without the filter; when they are null,
            // files stays null and the method returns below.
            if (IsDropImport)
            {
                if (DropFilePathes != null)
                {
                    files = DropFilePathes;
                }
            }
            else
            {
                string filter = GetMediaFilter();
                if (string.IsNullOrEmpty(filter))
                {
                    LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                files = ToolsHelperView.FileChooseDialog(filter, true);
            }

            // An empty selection also resets the drop flag, so the next import opens the dialog
            // again.
            if (files == null || files.Count() == 0)
            {
                IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }
            // The limit is read from language resources as text and parsed with Convert.ToInt32; a
            // non-numeric value there throws.
            if (files.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))), ButtonType.Ok, false, "", ImageType.Alert);
            }

            if (RingtoneConfigSingle.CreateInstence().IsRemindSetting)
            {
                if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("ringtone_setting_window_11"), ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    ProgramCaches CachesObj = ProgramCaches.getInstence();
                    RingtoneSettingViewModel RingtoneSettingVMModel = new RingtoneSettingViewModel();
                    RingtoneSettingWindow rsgWindow = new RingtoneSettingWindow();
                    rsgWindow.DataContext = RingtoneSettingVMModel;

                    if (CachesObj.MainWindowObject != null)
                    {
                        rsgWindow.Owner = CachesObj.MainWindowObject;
                    }

                    rsgWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    rsgWindow.Tag = menuItemModel.SerialNo;
                    // ShowDialog blocks until the settings window closes, so changed settings
                    // apply to this import.
                    rsgWindow.ShowDialog();
                }
            }

            LogMessager.WriteInfo(String.Format("Import {0} file count:{1}", menuItemModel.ItemCategory.ToString(), files.Count()));

            // transferVM is a base-class field; the three handlers attached here are detached in
            // the completion and close handlers.
            transferVM = new ImportViewModel(files, menuItemModel.ItemCategory, ipod, null);
            transferVM.ImportTrackCompletedEvent += new ImportViewModel.ImportTrackCompletedHandler(transferVM_ImportTrackCompletedEvent);
            transferVM.ImportCompletedEvent += new ImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            transferVM.CloseExportViewEvent += new ImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            TransferExportControl transferView = new TransferExportControl(menuItemModel);
            transferView.DataContext = transferVM;
            OnOpenTransferViewEvent(transferView);
        }

        /// <summary>
        /// Detaches the close handler and drops the view model before closing the view, so the
        /// completion handler's null check skips unsubscribing when it runs after this one.
        /// </summary>
        void transferVM_CloseExportViewEvent()
        {
            transferVM.CloseExportViewEvent -= new ImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            transferVM = null;
            OnCloseTransferViewEvent();
        }

        /// <summary>
        /// Runs once after the whole import: detaches per-track and completion handlers, clears a
        /// drop import's paths, reloads database entries and starts a full background Refresh,
        /// which replaces the per-track items added during the import.
        /// </summary>
        void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            if (transferVM != null)
            {
                transferVM.ImportTrackCompletedEvent -= new ImportViewModel.ImportTrackCompletedHandler(transferVM_ImportTrackCompletedEvent);
                transferVM.ImportCompletedEvent -= new ImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            }
            if (IsDropImport)
                DropFilePathes = null;

            if (trackRepositroy != null)
            {
                trackRepositroy.InitDeviceMediaData(_ipod);
            }
            StatisticalData();
            IsDropImport = false;
            Refresh();
        }

        /// <summary>
        /// transfer complete event
        /// </summary>
        /// <param name="track">imported track</param>
        public void transferVM_ImportTrackCompletedEvent(Track track)
        {
            if (track != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    TrackModel track1 = new TrackModel(track);
                    MediaTrackList.Add(track1);

                    if (MediaTrackList.Count == 0)
                    {
                        IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                }));
            }
        }

        /// <summary>
        /// Transfer data to iTunes
        /// </summary>
        /// <param name="isAllExport">export all items</param>
        public override void AddToiTunes(bool isAllExport)
        {
            // Counters live in the base class and are shared with the progress handlers, so they
            // are reset before GetOperationItems sets the new totals.
            copySize = 0;
            totalSize = 0;
            successCount = 0;

            LogMessager.WriteInfo(String.Format("Transfer {0} to iTunes start!", menuItemModel.MenuItemName));

            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            List<TrackModel> items = GetOperationItems(isAllExport);
            if (items == null || items.Count() == 0)
            {
                OnTransferProgressEvent(1.0d); return;
            }

            if (_ipod != null)
            {
                // Byte progress from the device file system drives FileSystem_FileCopyProgress
                // while files are copied; the handler is detached after the loop.
                _ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }
            ExportToiTunesManager exportiTunesManager = new ExportToiTunesManager(menuItemModel);
            if (exportiTunesManager.CheckDataToiTunes())
            {
                exportiTunesManager.TransferFileInfoEvent += new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                exportiTunesManager.TransferResultEvent += new ExportToiTunesManager.TransferResultHandler(exportManager_TransferResultEvent);
                for (int idx = 0; idx < items.Count; idx++)
                {
                    TrackModel item = items[idx];
                    if (IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(item.Name); continue;
                    }
                    CheckSuspendThread();
                    if (item.TrackItem != null)
                    {
                        string fileExtension = "";
                        // The stored extension is preferred; when it is empty the extension is
                        // taken from the device path.
                        if (string.IsNullOrEmpty(item.TrackItem.Extension))
                        {
                            fileExtension = ToolsHelper.Tool.Tools.TryGetExtension(item.TrackItem.FilePath);
                        }
                        else
                        {
                            fileExtension = item.TrackItem.Extension;
                        }
                        int ret = exportiTunesManager.ExportMediaToiTunes(item.TrackItem.FilePath, item.Name, fileExtension, item.AlbumName, item.Artist);
                        if (ret == -39)
                        {
                            #region no disk space
                            // The loop starts at idx, so the item that failed is marked skipped
                            // together with every later one; for example, failing at index 2 of 5
                            // skips items 2, 3 and 4.
                            for (int n = idx; n < items.Count(); n++)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(items[n].Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                            #endregion
                        }
                    }
                }
                // TransferResultEvent stays attached here; only the file-info handler is detached.
                exportiTunesManager.TransferFileInfoEvent -= new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            }
            else
            {
                for (int idx = 0; idx < items.Count; idx++)
                {
                    ResultDataManager.getInstence().AddFailedToCollection(items[idx].Name, "Ex_Op_InitiTuensAppFail_ToiTunes");
                }
            }

            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }

            // The success count is read from the manager after the loop ends.
            successCount = exportiTunesManager.SuccessCount;

            LogMessager.WriteInfo(String.Format("Success transfed {0} '{1}' to iTunes!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();

            _selectTrackList = null;
            exportiTunesManager = null;

            LogMessager.WriteInfo(String.Format("Transfer {0} to iTunes end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Progress by item count: 3 successes out of a totalCount of 4 give 0.75; the double
        /// parameter keeps the division fractional.
        /// </summary>
        private void exportManager_TransferResultEvent(double successCount)
        {
            double progress = successCount / totalCount;
            OnTransferProgressEvent(progress);
        }

        /// <summary>
        /// Export to PC
        /// </summary>
        /// <param name="isAllExport">export all items</param>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;

            LogMessager.WriteInfo(String.Format("Transfer {0} to pc start!", menuItemModel.MenuItemName));
            List<TrackModel> items = GetOperationItems(isAllExport);
            if (items == null || items.Count() == 0)
            {
                OnTransferProgressEvent(1.0d); return;
            }
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }
            ExportToPCManager exportpcManager = new ExportToPCManager(menuItemModel, _ipod);
            // The empty-folder check runs before the drag override, so a drag export still aborts
            // when the manager produced no default folder; the progress handler attached above
            // stays attached on that return.
            if (string.IsNullOrEmpty(exportpcManager.ExportFolder))
            {
                isCreateFloderSuccess = false; OnTransferCountEvent(-1, -1); return;
            }
            if (IsDragExport && !string.IsNullOrEmpty(DragExportFolderPath))
            {
                exportpcManager.ExportFolder = DragExportFolderPath;
            }
            exportpcManager.TransferFileInfoEvent += new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            SettingModel settingModel = SettingModel.GetInstance();
            for (int idx = 0; idx < items.Count; idx++)
            {
                TrackModel item = items[idx];
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(item.Name); continue;
                }
                CheckSuspendThread();
                if (item.TrackItem != null)
                {
                    int ret = 0;
                    if (settingModel.IsKeepSourceDate)
                    {
                        // Without a DateAdded the current time is used, so the file then carries
                        // the export time as its date.
                        DateTime dateTime = DateTime.Now;
                        if (item.TrackItem.DateAdded != null)
                        {
                            dateTime = item.TrackItem.DateAdded.DateTime;
                        }
                        ret = exportpcManager.ExportToPCFromDeviceHoldCreateTime(item.TrackItem.FilePath, item.Name, item.FileExtension, dateTime);
                    }
                    else
                    {
                        ret = exportpcManager.ExportToPCFromDevice(item.TrackItem.FilePath, item.Name, item.FileExtension);
                    }
                    if (ret == -39)
                    {
                        #region no disk space
                        for (int n = idx; n < items.Count(); n++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(items[n].Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                        #endregion
                    }
                }
            }
            exportpcManager.TransferFileInfoEvent -= new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);

            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }
            successCount = exportpcManager.SuccessCount;
            LogMessager.WriteInfo(String.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();

            _selectTrackList = null;
            exportpcManager = null;

            LogMessager.WriteInfo(String.Format("Transfer {0} to pc end!", menuItemModel.MenuItemName));
        }

        private void exportManager_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// Progress by bytes across all files: with totalSize 2,000,000 and copySize reaching
        /// 500,000, progress is 0.25.
        /// </summary>
        private void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            copySize += byteCopy;
            double progress = (double)copySize / totalSize;
            OnTransferProgressEvent(progress);
        }

        /// <summary>
        /// Transfer to device
        /// </summary>
        public override void ImportToDevice()
        {
        }

        /// <summary>
        /// Get choose data count
        /// </summary>
        public override int GetSelectCount()
        {
            if (MediaTrackList == null || MediaTrackList.Count == 0)
            {
                return 0;
            }
            _selectTrackList = MediaTrackList.Where(m => m.IsSelected == true);

            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                return _selectTrackList.Count();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Picks all items or only the selected ones and trims them to the free-item limit when the
        /// software is unregistered. It also sets totalCount and totalSize, the totals used by the
        /// progress handlers. Returns null when nothing remains.
        /// </summary>
        private List<TrackModel> GetOperationItems(bool isAllItem)
        {
            List<TrackModel> items = null;
            if (isAllItem)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools pv = ProgramValidTools.getInstance();
                    // Trimming keeps the first items in list order: with 12 items and FreeItems 5,
                    // GetRange(0, 5) returns items 0 to 4 and IsExceedLimit is set.
                    if (MediaTrackList.Count > pv.FreeItems)
                    {
                        pv.IsExceedLimit = true;
                        items = MediaTrackList.ToList().GetRange(0, pv.FreeItems);
                    }
                    else
                    {
                        items = MediaTrackList.ToList();
                    }
                }
                else
                {
                    items = MediaTrackList.ToList();
                }
            }
            else
            {
                this.GetSelectCount();
                if (this._selectTrackList != null)
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools pv = ProgramValidTools.getInstance();
                        if (_selectTrackList.Count() > pv.FreeItems)
                        {
                            pv.IsExceedLimit = true;
                            items = _selectTrackList.ToList().GetRange(0, pv.FreeItems);
                        }
                        else
                        {
                            items = _selectTrackList.ToList();
                        }
                    }
                    else
                    {
                        items = _selectTrackList.ToList();
                    }
                }
            }

            if (items != null && items.Count() > 0)
            {
                totalCount = items.Count();
                // Summing dereferences each TrackItem and its FileSize, so every item here must
                // have both set.
                totalSize = items.Sum(t => t.TrackItem.FileSize.ByteCount);
                LogMessager.WriteInfo("Total Size:" + totalSize + " Total Count:" + totalCount);
                return items;
            }
            return null;
        }

        /// <summary>
        /// Returns device Tracks rather than TrackModels. For all items it returns the raw parsed
        /// list, null when nothing was parsed; otherwise it returns the selected items' tracks,
        /// null when none are selected. Both results are trimmed to the free-item limit when
        /// unregistered.
        /// </summary>
        public List<Track> GetToDeviceTracks(bool isAllItem)
        {
            List<Track> tracks = null;

            if (isAllItem)
            {
                // The whole-list case returns the ringtoneTracks field itself, not a copy, so
                // changes made by the caller reach this view model's list.
                tracks = this.ringtoneTracks;
                if (tracks == null)
                {
                    return null;
                }

                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools pv = ProgramValidTools.getInstance();
                    if (tracks.Count > pv.FreeItems)
                    {
                        pv.IsExceedLimit = true;
                        return tracks.GetRange(0, pv.FreeItems);
                    }
                }

                return tracks;
            }
            else
            {
                tracks = new List<Track>();
                IEnumerable<TrackModel> selectTrackList = MediaTrackList.Where(t => t.IsSelected == true);
                if (selectTrackList != null && selectTrackList.Count() > 0)
                {
                    foreach (TrackModel item in selectTrackList)
                    {
                        tracks.Add(item.TrackItem);
                    }
                }
                else
                {
                    return null;
                }

                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools pv = ProgramValidTools.getInstance();
                    if (selectTrackList.Count() > pv.FreeItems)
                    {
                        pv.IsExceedLimit = true;
                        return tracks.GetRange(0, pv.FreeItems);
                    }
                }

                return tracks;
            }
        }

        /// <summary>
        /// Appends rather than replaces, so Delete relies on deleteTrackList being empty before
        /// each call.
        /// </summary>
        private void GetSelectTracks()
        {
            _selectTrackList = MediaTrackList.Where(t => t.IsSelected == true);
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                foreach (TrackModel item in _selectTrackList)
                {
                    deleteTrackList.Add(item.TrackItem);
                }
            }
        }

        /// <summary>
        /// get file filter
        /// </summary>
        public string GetMediaFilter()
        {
            bool isSupportVideo = _ipod.DeviceInfo.IsSupportVideo;
            return ToolsHelperView.GetMediaFilter(menuItemModel.ItemCategory, isSupportVideo);
        }

        /// <summary>
        /// Refresh media artwork
        /// </summary>
        private void RefreshMediaArtwork(bool isNotReadDB)
        {
            Thread tR = new Thread(new ThreadStart(() =>
            {
                if (_ipod != null)
                {
                    _ipod.RefreshArtWork(isNotReadDB);
                }
            }));
            tR.Start();
        }

        /// <summary>
        /// search data
        /// </summary>
        /// <param name="searchContent">text to search for</param>
        public override bool SearchData(string searchContent)
        {
            // The snapshot is taken once per search session, so typing further filters the full
            // set, not the previous matches; for example searching "ri" and then "rin" both scan
            // every ringtone.
            if (CachesRingTones == null)
            {
                CachesRingTones = MediaTrackList.ToList();
            }
            if (System.Windows.Application.Current == null)
            {
                return false;
            }

            // An empty search ends the session: items are put back in snapshot order, and the
            // cache is cleared and set to null so the next search takes a fresh snapshot.
            if (string.IsNullOrEmpty(searchContent))
            {
                if (CachesRingTones != null && CachesRingTones.Count > 0)
                {
                    foreach (TrackModel item in CachesRingTones)
                    {
                        item.IsSearchSelected = item.IsSelected;
                    }
                }

                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    MediaTrackList.Clear();
                    foreach (TrackModel item in CachesRingTones)
                    {
                        item.IsSelected = item.IsSearchSelected;
                        MediaTrackList.Add(item);
                    }
                    CachesRingTones.Clear();
                    CachesRingTones = null;
                    if (MediaTrackList.Count > 0)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                }));

                return true;
            }

            // Matching lowercases both sides, so "Bell" finds "bell.m4r" and "BELLS".
            List<TrackModel> searchRingTone = CachesRingTones.FindAll(b => b.Name.ToLower().Contains(searchContent.ToLower()));
            if (searchRingTone != null && searchRingTone.Count > 0)
            {
                foreach (TrackModel item in searchRingTone)
                {
                    item.IsSearchSelected = item.IsSelected;
                }
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        MediaTrackList.Clear();
                        foreach (TrackModel item in searchRingTone)
                        {
                            item.IsSelected = item.IsSearchSelected;
                            MediaTrackList.Add(item);
                        }
                    }));
                }
            }
            else
            {
                // With no matches the visible list is emptied directly, not through the
                // Dispatcher; the cache still holds everything for when the search is cleared.
                MediaTrackList.Clear();
            }

            // The return value and IsHasData both follow how many items are visible after
            // filtering.
            if (MediaTrackList != null && MediaTrackList.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
                return true;
            }

            IsHasData = Visibility.Visible;
            return false;
        }

        public override void PreViewData()
        {
        }

        #endregion

        #region move to ios device

        /// <summary>
        /// move data to ios device
        /// </summary>
        /// <param name="isAll">move all items</param>
        public override void MoveToIOSDevice(bool isAll)
        {
        }

        #endregion

        #endregion
    }
}
