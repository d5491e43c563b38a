/*
 * Runs playlist changes on the currently selected device: deleting, creating, renaming and adding
 * tracks, each as a PlaylistOperate procedure. Each public method gets the IPod from ProgramCaches
 * and stops with a log line if none is selected. Otherwise it stores the procedure in _procedure,
 * wires its message, error and completion events and starts it. Message and error texts are looked
 * up in language resources on the UI thread and shown in the optional wait window. On completion
 * the handlers are detached and ProcedureCompeleteEvent is raised.
 */
using AndroidTransfer.Utilities;
using SyncLibrary;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Transfer.MediaOperate;
using SyncLibrary.Transfer.MediaTrans;
using System;
using System.Collections.Generic;
using ToolsHelper.SysLog;
using AndroidTransfer.View.WindowView.Dialog;

namespace AndroidTransfer.Export.Playlist
{
    public class PlaylistManager
    {
        public delegate void ProcedureCompeleteHandler();
        public event ProcedureCompeleteHandler ProcedureCompeleteEvent;
        /// <summary>
        /// Holds the most recently started procedure; each new call replaces it, and the completion
        /// handler detaches from whatever it holds when that handler runs.
        /// </summary>
        private AbstractProcedure _procedure;
        /// <summary>
        /// Set only by the second constructor; when it is null, status texts are looked up but
        /// never shown.
        /// </summary>
        private DeletingWaitWindow _waitWindow;

        public PlaylistManager()
        {
        }

        public PlaylistManager(DeletingWaitWindow deletingWaitWindow)
        {
            _waitWindow = deletingWaitWindow;
        }

        #region Delete
        /// <summary>
        /// delete playlist
        /// </summary>
        public void DeletePlaylist(List<long> DelPlaylist)
        {
            // With no device selected the call ends with only a log line, and
            // ProcedureCompeleteEvent is not raised.
            IPod currentIPod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (currentIPod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Delete playlist stop.");
                return;
            }

            _procedure = new PlaylistOperate(currentIPod, DelPlaylist, false);

            // Handlers are attached before StartProcedure so that events raised while the
            // procedure starts reach this manager.
            _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
            _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);

            _procedure.StartProcedure();
        }
        #endregion


        #region Add
        
        public void AddPlaylistAlbum(string addName)
        {       
            IPod currentIPod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (currentIPod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Add Playlist stop.");
                return;
            }

            // Takes the overload with only a name; the update and track methods below use the
            // overloads (id, new name) and (tracks, id), with the same event wiring.
            _procedure = new PlaylistOperate(currentIPod, addName);

            _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
            _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);

            _procedure.StartProcedure();
        }

        public void UpdatePlaylistAlbum(string updateName,long playlistID)
        {
            IPod currentIPod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (currentIPod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Add Playlist stop.");
                return;
            }

            _procedure = new PlaylistOperate(currentIPod, playlistID,updateName);

            _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
            _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);

            _procedure.StartProcedure();
        }

        public void AddTrackToPlaylistAlbum(List<Track> addTracks,long playlistID)
        {            
            IPod currentIPod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (currentIPod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Add Playlist stop.");
                return;
            }

            _procedure = new PlaylistOperate(currentIPod, addTracks,playlistID);

            _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
            _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);

            _procedure.StartProcedure();
        }
        #endregion

        /// <summary>
        /// 显示删除错误
        /// </summary>
        void procedure_ProcedureErrorEvent(string messID, params object[] parms)
        {
            // Without a running WPF application there is no dispatcher, so the text is dropped.
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // Invoke runs synchronously, holding the calling thread until the tip is updated; an
            // empty result from the resource lookup leaves the previous text in place.
            App.Current.Dispatcher.Invoke(new Action(()=>
            {
                string content = LanguageResManager.GetResourceValue(messID);
                if (!string.IsNullOrEmpty(content))
                {
                    if (_waitWindow != null)
                        _waitWindow.deleteTip.Text = content;
                }
            }));
        }
        /// <summary>
        /// 显示删除状态
        /// </summary>
        void procedure_ProcedureMessageEvent(string messID, params object[] parms)
        {
            // Messages and errors both write to the same deleteTip text, so whichever arrives
            // later replaces the earlier one.
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                string content = LanguageResManager.GetResourceValue(messID);
                if (!string.IsNullOrEmpty(content))
                {
                    if (_waitWindow != null)
                        _waitWindow.deleteTip.Text = content;
                }
            }));
        }

        void procedure_ProcedureCompeleteEvent(string messID, params object[] parms)
        {
            // Removal with new delegate instances works because delegates compare equal by target
            // and method, so this manager stops receiving events from the finished procedure.
            _procedure.ProcedureErrorEvent -= new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
            _procedure.ProcedureMessageEvent -= new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureCompeleteEvent -= new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);

            // The outer event carries no message id or parameters; listeners learn only that the
            // procedure finished.
            if (ProcedureCompeleteEvent != null)
            {
                ProcedureCompeleteEvent();
            }
        }
    }
}
