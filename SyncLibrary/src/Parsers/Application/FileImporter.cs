// SyncLibrary's import of prepared files to an iOS device that is not synced over AirTrafficHost
// (its callers name it CalrivioPodLib.Parsers.Application.FileImporter): each file is copied into
// the device's music folders (/iTunes_Control/Music/Fnn) and written into its media database as a
// track, with the playlists it goes to; the database is saved on the device at the end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyncLibrary.DataTypes;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Parsers.Photo;
using SyncLibrary.Transfer.MediaTrans;
using ToolsHelper.SysLog;

namespace SyncLibrary.Parsers.Application
{
    public class FileImporter : AbstractProgress
    {
        /// <summary>
        /// Tracks are spread at random over the folders F00 to F49.
        /// </summary>
        private const int MusicFolderCount = 50;

        private readonly IPod ipod;
        private readonly CommonEnum.Nodes nodes;
        /// <summary>
        /// Tracks to import by playlist name; the empty name, which the single-list constructor
        /// uses, means no named playlist.
        /// </summary>
        private readonly Dictionary<string, List<NewTrack>> playlists;
        /// <summary>
        /// Playlist for the empty name; 0 or below means only the master playlist gets the tracks.
        /// </summary>
        private readonly long playlistId;
        private readonly Random random = new Random();

        /// <summary>Imports the tracks; with a playlist id above 0 they go to that playlist too.</summary>
        public FileImporter(IPod ipod, SyncCtrType ctrType, CommonEnum.Nodes nodes, List<NewTrack> tracks, long playlistId = 0)
            : this(ipod, ctrType, nodes, new Dictionary<string, List<NewTrack>> { { "", tracks } })
        {
            // Set after the other constructor has run, so TargetPlaylist sees it for the empty
            // name.
            this.playlistId = playlistId;
        }

        /// <summary>Imports the tracks of each playlist (by name) into a playlist of that name, made when the device has none.</summary>
        public FileImporter(IPod ipod, SyncCtrType ctrType, CommonEnum.Nodes nodes, Dictionary<string, List<NewTrack>> playlists)
        {
            this.ipod = ipod;
            this.currPod = ipod.iPhoneObject;
            this.CtrType = ctrType;
            this.nodes = nodes;
            // A null dictionary becomes empty, so PrepareData then finds nothing to import and
            // returns false.
            this.playlists = playlists ?? new Dictionary<string, List<NewTrack>>();
        }

        /// <summary>True when there is something to import and the media database is read and writable.</summary>
        public override bool PrepareData()
        {
            // Null lists are skipped both here and in StartTransfer, so they count as empty.
            TotalItem = playlists.Values.Where(l => l != null).Sum(l => l.Count);
            // StartTransfer should run only after this returned true: it uses ipod.Tracks,
            // ipod.Playlists and TotalItem without checking them again.
            if (TotalItem == 0 || ipod.Tracks == null || ipod.Playlists == null)
            {
                return false;
            }
            LoadMediaLibrary.Instence().AssertIsWritable();
            foreach (NewTrack track in playlists.Values.Where(l => l != null).SelectMany(l => l))
            {
                CalculateFileSize(track.FilePath);
            }
            return true;
        }

        public override void StartTransfer()
        {
            LogMessager.WriteInfo(string.Format("FileImporter: {0} files of {1}", TotalItem, nodes));
            OnStartProgressEvent();
            // Every imported track also goes to the master playlist, when the device has one.
            Playlist master = ipod.Playlists.BindingList.FirstOrDefault(p => p.IsMaster);
            // Copy progress of the device is forwarded for the whole run and detached in finally,
            // so a failure or a stop leaves no handler behind.
            currPod.FileCopyProgress += OnCopyProgress;
            try
            {
                foreach (KeyValuePair<string, List<NewTrack>> entry in playlists)
                {
                    Playlist playlist = TargetPlaylist(entry.Key);
                    foreach (NewTrack newTrack in entry.Value ?? new List<NewTrack>())
                    {
                        // A stop returns at once, so SaveChanges and the completion event are
                        // skipped for the tracks added so far.
                        if (threadBreak)
                        {
                            return;
                        }
                        // CurrentItem counts failed files too, so progress still reaches
                        // TotalItem.
                        CurrentItem++;
                        OnProgressFileNameEvent(newTrack.FileName);
                        Track track = ImportFile(newTrack);
                        if (track == null)
                        {
                            OnFileErrorMessageEvent("MSG_TranResult_UnknownFailed", newTrack.FileName);
                            continue;
                        }
                        ipod.Tracks.BindingList.Add(track);
                        master?.AddTrack(track);
                        playlist?.AddTrack(track);
                        OnTrackCreateCompletedEvent(newTrack);
                    }
                }
                // The database is written once, after all playlists, not per track.
                LoadMediaLibrary.Instence().SaveChanges();
            }
            finally
            {
                currPod.FileCopyProgress -= OnCopyProgress;
            }
            OnFileProgressCompleteEvent("MSG_COM_Transfer_Completed", true, null);
        }

        /// <summary>
        /// Passes each copy step both to the file-copy progress and to the overall progress value.
        /// </summary>
        private void OnCopyProgress(long fileLength, long bytesCopied, int byteCopy)
        {
            OnFileCopyProgress(fileLength, bytesCopied, byteCopy);
            OnProgressValueEvent(byteCopy);
        }

        private Playlist TargetPlaylist(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // An unknown name gets a new playlist whose id NewId picks so that no playlist
                // already has it.
                return ipod.Playlists.GetPlaylistByName(name) ?? ipod.Playlists.Add(IdGenerator.NewId(id => ipod.Playlists.GetPlaylistById(id) != null), name);
            }
            return playlistId > 0 ? ipod.Playlists.GetPlaylistById(playlistId) : null;
        }

        /// <summary>Copies the file to a free name in one of the music folders; the track for it, or null when it could not be copied.</summary>
        private Track ImportFile(NewTrack newTrack)
        {
            // A missing source file, or a copy that throws, gives null and the caller reports the
            // file.
            if (!File.Exists(newTrack.FilePath))
            {
                return null;
            }
            string extension = Path.GetExtension(newTrack.FilePath).ToLowerInvariant();
            string folder = string.Format("/iTunes_Control/Music/F{0:00}", random.Next(MusicFolderCount));
            string devicePath;
            do
            {
                // Four uppercase hex characters of a new GUID plus the lower-case extension, e.g.
                // /iTunes_Control/Music/F07/3FA2.mp3; a name already in use is drawn again.
                devicePath = string.Format("{0}/{1}{2}", folder, Guid.NewGuid().ToString("N").Substring(0, 4).ToUpperInvariant(), extension);
            }
            while (currPod.ItemExists(devicePath));
            try
            {
                if (!currPod.ItemExists(folder))
                {
                    currPod.CreateDirectory(folder);
                }
                currPod.CopyFileToDevice(newTrack.FilePath, devicePath);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("FileImporter copy exception:" + ex.Message);
                return null;
            }
            Track track = new Track();
            // One above the highest id in the database: ids 5 and 9 give 10, and an empty database
            // gives 1.
            track.Id = (uint)(ipod.Tracks.BindingList.Select(t => (long)t.Id).DefaultIfEmpty(0).Max() + 1);
            track.DBId = IdGenerator.NewId(id => ipod.Tracks.FindByDBId(id) != null);
            // Stored with colons as separators: the example path becomes
            // :iTunes_Control:Music:F07:3FA2.mp3.
            track.FilePath = devicePath.Replace('/', ':');
            // Without a title, the local file name without its extension is used; missing text
            // fields become empty strings.
            track.Title = string.IsNullOrEmpty(newTrack.Title) ? Path.GetFileNameWithoutExtension(newTrack.FilePath) : newTrack.Title;
            track.Artist = newTrack.Artist ?? "";
            track.Album = newTrack.Album ?? "";
            track.AlbumArtist = newTrack.AlbumArtist ?? "";
            track.Genre = newTrack.Genre ?? "";
            track.Composer = newTrack.Composer ?? "";
            track.Comment = newTrack.Comments ?? "";
            track.Year = newTrack.Year;
            track.TrackNumber = newTrack.TrackNumber;
            track.AlbumTrackCount = newTrack.AlbumTrackCount;
            track.DiscNumber = newTrack.DiscNumber;
            track.TotalDiscCount = newTrack.TotalDiscCount;
            track.Bitrate = newTrack.Bitrate;
            // A negative sample rate becomes 0 before the unsigned cast.
            track.SampleRate = (uint)Math.Max(0, newTrack.SampleRate);
            track.Length = new IPodTrackLength(newTrack.Length);
            // The size is read from the local source file.
            track.FileSize = new IPodTrackSize((uint)new FileInfo(newTrack.FilePath).Length);
            track.Rating = new IPodRating(newTrack.Rating);
            track.PlayCount = newTrack.PlayCount;
            track.DateLastPlayed = new IPodDateTime(newTrack.LastPlayedInt);
            track.DateAdded = new IPodDateTime(DateTime.Now);
            track.MediaType = newTrack.DBMediaType;
            return track;
        }
    }
}
