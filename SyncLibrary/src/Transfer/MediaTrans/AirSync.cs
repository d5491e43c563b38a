using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyncLibrary.Parsers.Photo;
using SyncLibrary.Transfer.Entity;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SyncLibrary.Transfer.MediaTrans
{
    /// <summary>
    /// The music and video sync over the ATH session. Its airlock thumbnails report their file
    /// copies here, counted like the sync's own copies.
    /// PrepareData builds the operations of the sync plist (a track insert for each file, the
    /// playlist they go to); StartTransfer opens the ATH session, asks the device for a Media sync
    /// and, once the device sends its anchor, writes Sync_N.plist. The device takes the plist only
    /// with its signature (Sync_N.plist.cig), whose offset Config.ini keeps encrypted and this
    /// build does not decode: the sync is then failed on the device, the cig error event raised,
    /// and startProgress returns false.
    /// </summary>
    public partial class AirSync : AbstractProgress
    {
        private const string _mediaSyncPath = "/iTunes_Control/Sync/Media/";

        private readonly CommonEnum.Nodes nodes;
        private readonly Dictionary<string, List<NewTrack>> playlists;
        private readonly long playlistId;
        private AthServiceEntity athEntity;
        private bool syncSucceeded;

        /// <summary>The operations of the sync plist, built by PrepareData.</summary>
        internal List<object> SyncOperations { get; private set; }

        /// <summary>Syncs the tracks; with a playlist id above 0 they go to that playlist too.</summary>
        public AirSync(IPod ipod, SyncCtrType ctrType, CommonEnum.Nodes nodes, List<NewTrack> tracks, long playlistId = 0)
            : this(ipod, ctrType, nodes, new Dictionary<string, List<NewTrack>> { { "", tracks } })
        {
            this.playlistId = playlistId;
        }

        /// <summary>Syncs the tracks of each playlist (by name) into a new playlist of that name.</summary>
        public AirSync(IPod ipod, SyncCtrType ctrType, CommonEnum.Nodes nodes, Dictionary<string, List<NewTrack>> playlists)
        {
            this.currPod = ipod.iPhoneObject;
            this.CtrType = ctrType;
            this.nodes = nodes;
            this.playlists = playlists ?? new Dictionary<string, List<NewTrack>>();
        }

        /// <summary>True when there are files to sync; their insert operations are then built.</summary>
        public override bool PrepareData()
        {
            SyncOperations = new List<object>();
            foreach (KeyValuePair<string, List<NewTrack>> entry in playlists)
            {
                List<object> items = new List<object>();
                foreach (NewTrack track in (entry.Value ?? new List<NewTrack>()).Where(t => t != null && File.Exists(t.FilePath)))
                {
                    long pid = IdGenerator.NewId(id => false);
                    CheckImportFileType(track.DBMediaType.ToString());
                    CalculateFileSize(track.FilePath);
                    TotalItem++;
                    SyncOperations.Add(InsertTrackOperation(pid, track));
                    items.Add(new Dictionary<string, object> { { "item_pid", pid } });
                }
                if (items.Count == 0)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(entry.Key))
                {
                    SyncOperations.Add(new Dictionary<string, object> { { "operation", "insert_playlist" }, { "pid", IdGenerator.NewId(id => false) },
                        { "playlist", new Dictionary<string, object> { { "name", entry.Key } } }, { "playlist_items", items } });
                }
                else if (playlistId > 0)
                {
                    SyncOperations.Add(new Dictionary<string, object> { { "operation", "update_playlist" }, { "pid", playlistId }, { "playlist_items", items } });
                }
            }
            LogMessager.WriteInfo(string.Format("AirSync: {0} files of {1}", TotalItem, nodes));
            return TotalItem > 0;
        }

        private Dictionary<string, object> InsertTrackOperation(long pid, NewTrack track)
        {
            Dictionary<string, object> item = new Dictionary<string, object>
            {
                { "title", string.IsNullOrEmpty(track.Title) ? Path.GetFileNameWithoutExtension(track.FilePath) : track.Title },
                { "artist", track.Artist ?? "" },
                { "album", track.Album ?? "" },
                { "album_artist", track.AlbumArtist ?? "" },
                { "genre", track.Genre ?? "" },
                { "composer", track.Composer ?? "" },
                { "year", (long)track.Year },
                { "track_number", (long)track.TrackNumber },
                { "disc_number", (long)track.DiscNumber },
                { "total_time_ms", (long)track.Length },
                { track.IsVideo == true ? "is_movie" : "is_song", true },
            };
            return new Dictionary<string, object>
            {
                { "operation", "insert_track" },
                { "pid", pid },
                { "item", item },
                { "location", new Dictionary<string, object> { { "kind", Path.GetExtension(track.FilePath).TrimStart('.').ToUpperInvariant() + " file" } } },
                { "avformat_info", new Dictionary<string, object> { { "bit_rate", (long)track.Bitrate }, { "sample_rate", (long)track.SampleRate } } },
                { "item_stats", new Dictionary<string, object> { { "play_count_user", (long)track.PlayCount }, { "user_rating", (long)track.Rating }, { "date_added", DateTime.Now } } },
            };
        }

        /// <summary>
        /// Runs the sync on the ATH session and waits for its end; a failure is thrown so that
        /// startProgress returns false.
        /// </summary>
        public override void StartTransfer()
        {
            OnStartProgressEvent();
            LoadMediaLibrary library = LoadMediaLibrary.Instence();
            if (library.AthServiceInfo != null)
            {
                library.CloseSync();
            }
            bool issuccess = library.CreateIOS5Service();
            athEntity = library.AthServiceInfo;
            if (!issuccess || null == athEntity || athEntity.ThreadValue == 0)
            {
                library.ManualStopIOS5Service();
                throw new Exceptions.BaseCalrivioTransLibException("MSG_TranResult_UnknownFailed");
            }
            syncSucceeded = false;
            detailCollectedEvent.Reset();
            library.SendSyncRequestEvent += OnSendSyncRequestEvent;
            library.SendMetadataSyncEvent += OnSendMetadataSyncEvent;
            library.SyncCompleteEvent += OnSyncCompleteEvent;
            library.SyncFailedEvent += OnSyncFailedEvent;
            try
            {
                library.SyncHandleStep = 0;
                if (!library.StartAthListenMessage())
                {
                    StopSync("Start listen ATH message failed.");
                }
                detailCollectedEvent.WaitOne();
            }
            finally
            {
                library.SendSyncRequestEvent -= OnSendSyncRequestEvent;
                library.SendMetadataSyncEvent -= OnSendMetadataSyncEvent;
                library.SyncCompleteEvent -= OnSyncCompleteEvent;
                library.SyncFailedEvent -= OnSyncFailedEvent;
            }
            if (!syncSucceeded)
            {
                throw new Exceptions.BaseCalrivioTransLibException("MSG_TranResult_UnknownFailed");
            }
            OnFileProgressCompleteEvent("MSG_COM_Transfer_Completed", true, null);
        }

        /// <summary>Asks the device for a Media sync (RequestingSync), as the photo sync does for Photo.</summary>
        private unsafe bool OnSendSyncRequestEvent()
        {
            void* lpCFBoolean = (void*)(*(long*)athEntity.CFBoolean);
            if (iTunesAPI.ATHostConnectionSendPowerAssertion(athEntity.ThreadValue, lpCFBoolean) != 0)
            {
                return StopSync("ATHostConnectionSendPowerAssertion is Failed.");
            }
            void* lpCFHostInfo = NewCFDictionary();
            iTunesAPI.CFDictionarySetValue(lpCFHostInfo, CFString("LibraryID"), CFString(athEntity.iTunesLibID));
            iTunesAPI.CFDictionarySetValue(lpCFHostInfo, CFString("SyncHostName"), CFString(athEntity.ComputerName));
            iTunesAPI.CFDictionarySetValue(lpCFHostInfo, CFString("Version"), CFString(athEntity.iTunesVer));
            void* lpCFAnchors = NewCFDictionary();
            iTunesAPI.CFDictionaryAddValue(lpCFAnchors, CFString(SyncTypeName.Media.ToString()), CFString("0"));
            void* lpCFDataclasses = (void*)iTunesAPI.CFArrayCreateMutable(0, 0, (void*)0);
            iTunesAPI.CFArrayAppendValue(lpCFDataclasses, CFString(SyncTypeName.Keybag.ToString()));
            iTunesAPI.CFArrayAppendValue(lpCFDataclasses, CFString(SyncTypeName.Media.ToString()));
            void* lpCFMessage = NewCFDictionary();
            iTunesAPI.CFDictionarySetValue(lpCFMessage, CFString("Dataclasses"), lpCFDataclasses);
            iTunesAPI.CFDictionarySetValue(lpCFMessage, CFString("DataclassAnchors"), lpCFAnchors);
            iTunesAPI.CFDictionarySetValue(lpCFMessage, CFString("HostInfo"), lpCFHostInfo);
            void* lpCFTaskMessage = iTunesAPI.ATCFMessageCreate(iTunesAPI.ATHostConnectionGetCurrentSessionNumber(athEntity.ThreadValue), CFString("RequestingSync"), lpCFMessage);
            if (!LoadMediaLibrary.Instence().AllowAthSync || iTunesAPI.ATHostConnectionSendMessage(athEntity.ThreadValue, lpCFTaskMessage) != 0)
            {
                return StopSync("ATHostConnectionSendSyncRequest Is Failed.");
            }
            LoadMediaLibrary.Instence().SyncHandleStep = 1;
            return true;
        }

        /// <summary>
        /// The device is ready: Sync_N.plist (N the device's Media anchor) is written; sending it
        /// needs its signature, which can't be made here, so the sync ends as failed.
        /// </summary>
        private unsafe bool OnSendMetadataSyncEvent(long msgid)
        {
            SyncDataEntity syncDataItem = new SyncDataEntity();
            IntPtr lpParamValue = iTunesAPI.ATCFMessageGetParam(msgid, iTunesAPI.StringToCFString(SyncTypeName.DataclassAnchors.ToString()));
            IntPtr lpAnchor = lpParamValue == IntPtr.Zero ? IntPtr.Zero : iTunesAPI.CFDictionaryGetValue((void*)lpParamValue, iTunesAPI.StringToCFString(SyncTypeName.Media.ToString()));
            long anchor;
            long.TryParse(lpAnchor == IntPtr.Zero ? "" : iTunesAPI.CFStringRefToString(lpAnchor), out anchor);
            syncDataItem.CigName = anchor.ToString();
            string syncFileName = string.Format("Sync_{0:D8}.plist", anchor);
            syncDataItem.LocalTempFolder = Path.Combine(Tools.GetTempPath(), "Cig");
            Directory.CreateDirectory(syncDataItem.LocalTempFolder);
            syncDataItem.SourceMediaPath = Path.Combine(syncDataItem.LocalTempFolder, syncFileName);
            syncDataItem.TargetMediaPath = _mediaSyncPath + syncFileName;
            syncDataItem.TargetCigPath = syncDataItem.TargetMediaPath + ".cig";
            PListReadWrite.writeBinary(new Dictionary<string, object>
            {
                { "revision", anchor + 1 },
                { "timestamp", DateTime.Now },
                { "operations", SyncOperations },
            }, syncDataItem.SourceMediaPath);

            // The signature's offset is an encrypted Config.ini value that this build does not
            // decode, so no Sync_N.plist.cig can be made and the device would refuse the plist.
            LogMessager.WriteInfo("AirSync: " + syncDataItem.TargetCigPath + " can't be signed; the sync stops.");
            OnSyncCigErrorMsgEvent(-1);
            return StopSync("Sync plist signature unavailable.");
        }

        private bool OnSyncCompleteEvent()
        {
            syncSucceeded = true;
            LoadMediaLibrary.Instence().ManualStopIOS5Service();
            detailCollectedEvent.Set();
            return true;
        }

        private void OnSyncFailedEvent(int errorCode)
        {
            LogMessager.WriteInfo("AirSync failed on the device, error code:" + errorCode);
            detailCollectedEvent.Set();
        }

        /// <summary>Tells the device the sync failed, closes the session and ends the wait; false.</summary>
        private bool StopSync(string reason)
        {
            LogMessager.WriteInfo(reason);
            LoadMediaLibrary.Instence().SyncHandleStep = 4;
            if (null != athEntity && 0 < athEntity.ThreadValue)
            {
                iTunesAPI.ATHostConnectionSendSyncFailed(athEntity.ThreadValue, 2);
            }
            LoadMediaLibrary.Instence().ManualStopIOS5Service();
            detailCollectedEvent.Set();
            return false;
        }

        public override bool SyncCancel()
        {
            StopSync("AirSync cancelled.");
            return base.SyncCancel();
        }

        private unsafe void* NewCFDictionary()
        {
            return iTunesAPI.CFDictionaryCreateMutable(0, 0, athEntity.kCFTypeDictionaryKeyCallBacks, athEntity.kCFTypeDictionaryValueCallBacks);
        }

        private unsafe void* CFString(string value)
        {
            return (void*)iTunesAPI.StringToCFString(value);
        }

        public void SpecialFileCopyProgress(long totalsize, long copiedsize, int byteCopy)
        {
            OnFileCopyProgress(totalsize, copiedsize, byteCopy);
        }
    }
}
