// SyncLibrary's changes of an iOS device's media library (its callers name the namespace
// CalrivioPodLib.Transfer.MediaOperate): a procedure works on the IPod's media database (the
// tracks and playlists LoadMediaLibrary holds), writes it back to the device and tells its steps
// (parms: the step and the number of steps), its errors and its end.
using SyncLibrary.Parsers.iTunesDB;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper.SysLog;

namespace SyncLibrary.Transfer.MediaOperate
{
    public abstract class AbstractProcedure
    {
        public delegate void ProcedureCompeleteHandler(string messID, params object[] parms);
        public delegate void ProcedureErrorHandler(string messID, params object[] parms);
        public delegate void ProcedureMessageHandler(string messID, params object[] parms);
        public delegate void RemoveCollectionHandler(long TrackDBID);

        public event ProcedureCompeleteHandler ProcedureCompeleteEvent;
        public event ProcedureErrorHandler ProcedureErrorEvent;
        /// <summary>Progress: parms[0] the step done, parms[1] the number of steps (both int).</summary>
        public event ProcedureMessageHandler ProcedureMessageEvent;
        /// <summary>A track was taken out of the media database.</summary>
        public event RemoveCollectionHandler RemoveCollectionEvent;

        protected readonly IPod ipod;

        protected AbstractProcedure(IPod ipod)
        {
            this.ipod = ipod;
        }

        /// <summary>Runs the procedure, writes the media database and raises ProcedureCompeleteEvent.</summary>
        public void StartProcedure()
        {
            try
            {
                if (UsesMediaDatabase && (ipod.Tracks == null || ipod.Playlists == null))
                {
                    ProcedureErrorEvent?.Invoke("MSG_TranResult_UnknownFailed");
                }
                else
                {
                    Run();
                    if (UsesMediaDatabase)
                    {
                        LoadMediaLibrary.Instence().SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("{0} exception:{1}", GetType().Name, ex.Message));
                ProcedureErrorEvent?.Invoke("MSG_TranResult_UnknownFailed");
            }
            ProcedureCompeleteEvent?.Invoke(null);
        }

        protected internal abstract void Run();

        /// <summary>False for a procedure that leaves the media database alone.</summary>
        protected virtual bool UsesMediaDatabase
        {
            get { return true; }
        }

        protected void OnStep(int step, int count)
        {
            ProcedureMessageEvent?.Invoke(null, step, count);
        }

        protected void OnRemoved(long dbId)
        {
            RemoveCollectionEvent?.Invoke(dbId);
        }

        protected void OnError(string messID, params object[] parms)
        {
            ProcedureErrorEvent?.Invoke(messID, parms);
        }
    }

    /// <summary>Deletes tracks: their files on the device and their entries in the database and its playlists.</summary>
    public class DeleteTrack : AbstractProcedure
    {
        private readonly List<Track> tracks;
        private readonly string nodeName;

        public DeleteTrack(IPod ipod, List<Track> tracks, string nodeName) : base(ipod)
        {
            this.tracks = tracks.ToList();
            this.nodeName = nodeName;
        }

        protected internal override void Run()
        {
            LogMessager.WriteInfo(string.Format("Delete {0} tracks of {1}", tracks.Count, nodeName));
            for (int i = 0; i < tracks.Count; i++)
            {
                Track track = tracks[i];
                if (!string.IsNullOrEmpty(track.FilePath) && ipod.FileSystem.FileExists(track.AvailablePath))
                {
                    ipod.FileSystem.DeleteFile(track.AvailablePath);
                }
                foreach (Playlist playlist in ipod.Playlists.BindingList)
                {
                    playlist.Tracks.Remove(track);
                }
                if (ipod.Tracks.BindingList.Remove(track))
                {
                    OnRemoved(track.DBId);
                }
                OnStep(i + 1, tracks.Count);
            }
        }
    }

    /// <summary>Adds, renames or deletes playlists, or adds tracks to one; which by the constructor used.</summary>
    public class PlaylistOperate : AbstractProcedure
    {
        private readonly Action<PlaylistList> operation;

        /// <summary>Deletes the playlists; with deleteTracks their tracks too.</summary>
        public PlaylistOperate(IPod ipod, List<long> playlistIds, bool deleteTracks) : base(ipod)
        {
            operation = playlists =>
            {
                for (int i = 0; i < playlistIds.Count; i++)
                {
                    Playlist playlist = playlists.GetPlaylistById(playlistIds[i]);
                    if (playlist == null || playlist.IsMaster)
                    {
                        OnError("MSG_TranResult_UnknownFailed");
                        continue;
                    }
                    if (deleteTracks)
                    {
                        new DeleteTrack(ipod, playlist.Tracks, playlist.Name).Run();
                    }
                    playlists.BindingList.Remove(playlist);
                    OnStep(i + 1, playlistIds.Count);
                }
            };
        }

        public PlaylistOperate(IPod ipod, string name) : base(ipod)
        {
            operation = playlists =>
            {
                playlists.Add(IdGenerator.NewId(id => playlists.GetPlaylistById(id) != null), name);
                OnStep(1, 1);
            };
        }

        public PlaylistOperate(IPod ipod, long playlistId, string name) : base(ipod)
        {
            operation = playlists =>
            {
                Playlist playlist = playlists.GetPlaylistById(playlistId);
                if (playlist == null)
                {
                    OnError("MSG_TranResult_UnknownFailed");
                    return;
                }
                playlist.Name = name;
                OnStep(1, 1);
            };
        }

        /// <summary>Adds the tracks the playlist does not hold yet.</summary>
        public PlaylistOperate(IPod ipod, List<Track> tracks, long playlistId) : base(ipod)
        {
            operation = playlists =>
            {
                Playlist playlist = playlists.GetPlaylistById(playlistId);
                if (playlist == null)
                {
                    OnError("MSG_TranResult_UnknownFailed");
                    return;
                }
                for (int i = 0; i < tracks.Count; i++)
                {
                    if (!playlist.Tracks.Contains(tracks[i]))
                    {
                        playlist.AddTrack(tracks[i]);
                    }
                    OnStep(i + 1, tracks.Count);
                }
            };
        }

        protected internal override void Run()
        {
            operation(ipod.Playlists);
        }
    }
}
