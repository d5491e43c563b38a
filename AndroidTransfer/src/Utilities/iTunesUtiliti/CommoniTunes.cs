/*
 * Loads and parses the local iTunes library file into a shared Library object, then answers
 * whether an app is listed in a given playlist of it. LoadiTunesLib does work only when refresh is
 * true. If the library file is missing, it constructs a TrackCOM object and polls for the file for
 * about ten seconds. It then parses whatever file it finds, drops the master playlist, and records
 * whether the parser marked the file as damaged. IsiTunesLibraryAppExist reads the Library left by
 * the last load and returns false when none was loaded.
 */
using iTunesAnalyze.Entity;
using iTunesAnalyze.iTunesLibCom;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Util;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.Utilities.iTunesUtiliti
{
    public class CommoniTunes
    {
        private bool _isDamage;
        private static CommoniTunes _instence;
        private Library _library;
        
        /// <summary>
        /// Exposed through IsToiTunes. Nothing in this class reads or sets it except that property.
        /// </summary>
        private bool _isToiTunes;


        #region property

        public bool IsDamage
        {
            get { return _isDamage; }

            set { _isDamage = value; }
        }


        public Library Library
        {
            get { return _library; }
        }


        public bool IsToiTunes
        {
            get { return _isToiTunes; }

            set { _isToiTunes = value; }
        }

        #endregion


        #region 建構單例

        public static CommoniTunes getInstence()
        {
            if (_instence == null)
            {
                _instence = new CommoniTunes();
                return _instence;
            }
            return _instence;
        }

        #endregion


        /// <summary>
        /// 載入itunes library
        /// </summary>
        /// <param name="refresh"></param>
        public void LoadiTunesLib(bool refresh)
        {
            // With refresh false, any previously loaded library stays as it is.
            if (!refresh)
            {
                return;
            }

            var trycounts = 0; //開啟次數計數，10s 超時
            LogMessager.WriteInfo("Load iTunes lib.");

            TrackCOM curComObj = null;

            var itlLibPath = UtilTool.GetiTunesLibraryItlFilePath();
            if (!File.Exists(itlLibPath))
            {
                try
                {
                    // A construction failure is only logged, and the wait below still runs.
                    curComObj = new TrackCOM();
                }
                catch
                {
                    LogMessager.WriteInfo("init iTunes App error");
                }

                // Each pass counts a try before checking for the file. If the file never appears,
                // that gives ten checks and ten one-second sleeps, about 10 s in all.
                while (true)
                {
                    if (trycounts >= 10)
                    {
                        break;
                    }
                    trycounts++;
                    if (File.Exists(itlLibPath))
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
                // The path is read again after the wait, since it may differ once the file exists.
                itlLibPath = UtilTool.GetiTunesLibraryItlFilePath();
            }
            LogMessager.WriteInfo("iTunes itl path:" + itlLibPath);

            if (!string.IsNullOrEmpty(itlLibPath))
            {
                FileInfo itlFileinfo = null;
                try
                {
                    itlFileinfo = new FileInfo(itlLibPath);
                }
                catch
                {
                    itlFileinfo = null;
                    LogMessager.WriteInfo(string.Format("{0} file not exsit.", itlLibPath));
                }

                if (itlFileinfo!=null && itlFileinfo.Exists)
                {
                    var parseLibrary = new ParseLibrary();
                    _library = parseLibrary.parse(itlFileinfo);


                    // When no playlist is Master, Find returns null and Remove finds nothing to
                    // remove.
                    if ((_library != null) && (_library.Playlists != null))
                    {
                        //相当于disable掉Master 表  
                        _library.Playlists.Remove(_library.Playlists.Find(p => p.Master));
                    }

                    // The damage flag is recorded even if parsing produced a null library.
                    IsDamage = parseLibrary.IsItlDamage;
                    LogMessager.WriteInfo("iTunes itl isDamage:" + IsDamage);
                }
                else
                {
                    LogMessager.WriteInfo(string.Format("{0} file not exsit.", itlLibPath));
                }
                // The TrackCOM object, if one was made, is closed here only when the path was
                // non-empty.
                if (curComObj != null)
                {
                    LogMessager.WriteInfo("Close iTunes App!");
                    curComObj.CloseiTunesApp();
                }
            }
        }

        public bool IsiTunesLibraryAppExist(string appkey, int specificPlaylistID)
        {
            if (_library != null)
            {
                // The playlist is chosen by its Distinguishedkind value. Each of its item ids is
                // looked up in the track list, and the first track whose AppKey equals appkey
                // gives true.
                var pm = _library.Playlists.Find((p) => { return p.Distinguishedkind == specificPlaylistID; });
                if (pm != null)
                {
                    foreach (int trackid in pm.Items)
                    {
                        var track = _library.Tracks.Find((p) => { return p.Trackid == trackid; });
                        if (track != null && track.AppKey == appkey)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
