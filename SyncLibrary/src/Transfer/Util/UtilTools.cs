/*
 * Builds NewTrack records for files being added to a device library and holds a few setup helpers.
 * A track comes from one of four sources: tags read from the file through MediaTypeDll, a track
 * already parsed from an iTunesDB, a row read from a SQLite library, or a blank record built only
 * from the path when tags can't be read. The file-based builders first set IsVideo and then assign
 * DBMediaType. With an import entity and a selected node, GetMediaType uses the entity's explicit
 * type or the node's category. Without them, CheckMediaType decides from IsVideo and the file
 * extension. The other helpers unpack embedded resources and check that each file is non-empty,
 * read DES-encrypted integers from an INI file, make 8-digit random IDs and pick a service address
 * from a registered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SyncLibrary.Transfer.Entity;
using ToolsHelper;
using SyncLibrary.Parsers;
using SyncLibrary.Parsers.Photo;
using iTunesDB = SyncLibrary.Parsers.iTunesDB;
using ToolsHelper.MediaInfo;

namespace SyncLibrary.Transfer.Util
{
    /// <summary>
    /// Holds only static members, so callers use it without creating an instance.
    /// </summary>
    public class UtilTools
    {
        public static string Extension = "";

        /// <summary>
        /// 创建曲目信息表
        /// </summary>
        public static NewTrack AnalyCreateTrack(TrackImportEntity entity, ref Nodes selectNode)
        {
            NewTrack track = new NewTrack();
            var Media = new MediaTypeDll();
            // An empty version string is the only check made before Open, and it stops the method
            // before any tag is read.
            var version = Media.Option("Info_Version", "");
            if (version.Length == 0)
            {
                return null;
            }
            var infoParameters = Media.Option("Info_Parameters");
            var infoCodecs = Media.Option("Info_Codecs");

            Media.Open(entity.FilePath);
            // FilePath is taken from the library's CompleteName rather than from entity.FilePath,
            // so the title fallback and the extension checks below use the path as the library
            // reports it.
            track.FilePath = Media.Get(StreamKind.General, 0, "CompleteName");
            track.Album = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Album"));
            track.Artist = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Performer"));
            // The audio BitRate string is divided by 1000 with integer division, so "320000" gives
            // 320 and "128999" gives 128. A missing value becomes "0" and so gives 0.
            track.Bitrate = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.Audio, 0, "BitRate")) ? "0" : Media.Get(StreamKind.Audio, 0, "BitRate"))/1000;
            track.Genre = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Genre"));
            // Duration is stored unchanged in Length. The iTunesDB and SQLite overloads fill the
            // same field from MilliSeconds.
            track.Length = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Duration")) ? "0" : Media.Get(StreamKind.General, 0, "Duration"));
            track.TrackNumber = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Track/Position")) ? "0" : Media.Get(StreamKind.General, 0, "Track/Position"));
            track.AlbumArtist = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Album/Performer"));
            track.Composer = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Composer"));
            
            try
            {
                // Drops the "UTC" marker before parsing, so "UTC 2009-03-12 10:00:00" parses and
                // gives 2009. Any exception while reading or parsing the date sets Year to 0
                // instead of failing the import.
                track.Year = Convert.ToUInt32(DateTime.Parse(Media.Get(StreamKind.General, 0, "Recorded_Date").Replace("UTC", "")).Year.ToString());
            }
            catch
            {
                track.Year = 0;
            }
            track.Comments = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Comment"));
            track.DiscNumber = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Part/Position")) ? "0" : Media.Get(StreamKind.General, 0, "Part/Position"));
            track.TotalDiscCount = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Part/Position_Total")) ? "0" : Media.Get(StreamKind.General, 0, "Part/Position_Total"));
            track.AlbumTrackCount = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Track/Position_Total")) ? "0" : Media.Get(StreamKind.General, 0, "Track/Position_Total"));
            track.Title = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Title"));
            // When the library reports only General content, nothing says whether there is a video
            // stream, so the extension list in IsVideoFile decides. Otherwise the VISIBLE bit of
            // MediaKind decides.
            if (Media.MediaKind == MediaTypes.General)
            {
                track.IsVideo = IsVideoFile(track.FilePath);
            }
            else
            {
                track.IsVideo = (Media.MediaKind & MediaTypes.VISIBLE) == MediaTypes.VISIBLE;
            }
            // A file with no Title tag gets its file name without extension, so "C:\\a\\Song.mp3"
            // becomes "Song".
            if (string.IsNullOrEmpty(track.Title))
            {
                var fileInfo = new FileInfo(track.FilePath);
                var fileName = fileInfo.Name;
                track.Title = Path.GetFileNameWithoutExtension(fileName);
            }
            track.SampleRate = Convert.ToInt32(string.IsNullOrEmpty(Media.Get(StreamKind.Audio, 0, "SamplingRate")) ? "0" : Media.Get(StreamKind.Audio, 0, "SamplingRate"));

            // Must run after IsVideo is set, because the podcast, iTunesU and extension branches
            // read IsVideo.Value.
            GetMediaType(entity, ref track, ref selectNode);

            // The library handle is closed only after every Get call above, including
            // SamplingRate, has been made.
            Media.Close();
            GC.Collect();
            return track;
        }

        /// <summary>
        /// Does the same tag reading as the entity overload for a bare path. With no entity or
        /// node, the media type always comes from CheckMediaType, which uses IsVideo and the
        /// extension. Also returns null when the library version string is empty.
        /// </summary>
        public static NewTrack AnalyCreateTrack(string filePath)
        {
            NewTrack track = new NewTrack();
            var Media = new MediaTypeDll();
            var version = Media.Option("Info_Version", "");
            if (version.Length == 0)
            {
                return null;
            }
            var infoParameters = Media.Option("Info_Parameters");
            var infoCodecs = Media.Option("Info_Codecs");

            Media.Open(filePath);
            track.FilePath = Media.Get(StreamKind.General, 0, "CompleteName");
            track.Album = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Album"));
            track.Artist = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Performer"));
            track.Bitrate = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.Audio, 0, "BitRate")) ? "0" : Media.Get(StreamKind.Audio, 0, "BitRate")) / 1000;
            track.Genre = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Genre"));
            track.Length = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Duration")) ? "0" : Media.Get(StreamKind.General, 0, "Duration"));
            track.TrackNumber = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Track/Position")) ? "0" : Media.Get(StreamKind.General, 0, "Track/Position"));
            track.AlbumArtist = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Album/Performer"));
            track.Composer = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Composer"));

            try
            {
                track.Year = Convert.ToUInt32(DateTime.Parse(Media.Get(StreamKind.General, 0, "Recorded_Date").Replace("UTC", "")).Year.ToString());
            }
            catch
            {
                track.Year = 0;
            }
            track.Comments = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Comment"));
            track.DiscNumber = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Part/Position")) ? "0" : Media.Get(StreamKind.General, 0, "Part/Position"));
            track.TotalDiscCount = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Part/Position_Total")) ? "0" : Media.Get(StreamKind.General, 0, "Part/Position_Total"));
            track.AlbumTrackCount = Convert.ToUInt32(string.IsNullOrEmpty(Media.Get(StreamKind.General, 0, "Track/Position_Total")) ? "0" : Media.Get(StreamKind.General, 0, "Track/Position_Total"));
            track.Title = Helpers.CheckEncode(Media.Get(StreamKind.General, 0, "Title"));
            if (Media.MediaKind == MediaTypes.General)
            {
                track.IsVideo = IsVideoFile(track.FilePath);
            }
            else
            {
                track.IsVideo = (Media.MediaKind & MediaTypes.VISIBLE) == MediaTypes.VISIBLE;
            }
            if (string.IsNullOrEmpty(track.Title))
            {
                var fileInfo = new FileInfo(track.FilePath);
                var fileName = fileInfo.Name;
                track.Title = Path.GetFileNameWithoutExtension(fileName);
            }
            track.SampleRate = Convert.ToInt32(string.IsNullOrEmpty(Media.Get(StreamKind.Audio, 0, "SamplingRate")) ? "0" : Media.Get(StreamKind.Audio, 0, "SamplingRate"));

            // Unlike the entity overload, no explicit type or node category can override the
            // result here.
            CheckMediaType(ref track);

            Media.Close();
            GC.Collect();
            return track;
        }
        /// <summary>
        /// 重新获取曲目信息
        /// </summary>
        public static NewTrack AnalyCreateTrack(iTunesDB.Track track,bool containRatingAndPlayCount)
        {
            NewTrack info = new NewTrack();
            info.FilePath = track.FilePath;
            info.Album = track.Album;
            info.Artist = track.Artist;
            info.Bitrate = track.Bitrate;
            info.Genre = track.Genre;
            // Length is read from the track's MilliSeconds value.
            info.Length = track.Length.MilliSeconds;
            info.TrackNumber = track.TrackNumber;
            info.AlbumArtist = track.AlbumArtist;
            info.Composer = track.Composer;
            info.Year = track.Year;
            info.Comments = track.Comment;
            info.DiscNumber = track.DiscNumber;
            info.TotalDiscCount = track.TotalDiscCount;
            info.AlbumTrackCount = track.AlbumTrackCount;
            info.Title = track.Title;
            info.IsVideo = track.IsVideo;
            info.SampleRate = (int)track.SampleRate;
            if (containRatingAndPlayCount)
            {
                info.PlayCount = track.PlayCount;
                info.Rating = track.Rating.Ratingnum;
                info.LastPlayedInt = track.DateLastPlayed.TimeStamp;
            }
            else
            {
                info.PlayCount = 0;
                info.Rating = 0;
                info.LastPlayedInt = 0;
            }
            info.DBMediaType = track.MediaType;
            // ArtworkFile is always left empty here. No artwork is copied from the database track.
            info.ArtworkFile = "";
            
            return info;
        }

        /// <summary>
        ///  重新获取曲目信息
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        public static NewTrack AnalyCreateTrack(ParsesSqlite.TrackFromSqlite track, bool containRatingAndPlayCount)
        {
            NewTrack info = new NewTrack();
            // Joins the library root with the stored location and turns forward slashes into
            // backslashes. For example, "D:\\Lib" and "Music/F01/x.mp3" give
            // "D:\\Lib\\Music\\F01\\x.mp3".
            info.FilePath = Path.Combine(track.Path,track.Location).Replace("/","\\");
            info.Album = track.Album;
            info.Artist = track.Artist;
            info.Bitrate = track.Bitrate;
            info.Genre = track.Genre;
            info.Length = track.TrackLength.MilliSeconds;
            info.TrackNumber = track.TrackNumber;
            info.AlbumArtist = track.AlbumArtist;
            info.Composer = track.Composer;
            info.Year = track.Year;
            info.Comments = track.Comment;
            info.DiscNumber = track.DiscNumber;
            info.TotalDiscCount = track.DiscCount;
            info.AlbumTrackCount = track.TrackCount;
            info.Title = track.Title;
            // The SQLite row has no video flag, so a Kind text containing "video" in any letter
            // case marks the track as video.
            info.IsVideo = track.Kind.ToLower().Contains("video");
            info.SampleRate = (int)track.SampleRate;
            if (containRatingAndPlayCount)
            {
                info.PlayCount = track.PlayCountUser;
                info.Rating = track.UserRating;
                info.LastPlayedInt = track.DatePlayed.TimeStamp;
            }
            else
            {
                info.PlayCount = 0;
                info.Rating = 0;
                info.LastPlayedInt = 0;
            }
            info.DBMediaType = track.Mediakind;
            info.ArtworkFile = "";

            return info;
        }

        /// <summary>
        /// 文件类型不支持读取MEDIA信息
        /// </summary>
        public static NewTrack CreateBlankTrack(ref TrackImportEntity entityInfo, ref Nodes selectNode)
        {
            NewTrack info = new NewTrack();
            info.FilePath = entityInfo.FilePath;
            info.Album = "";
            info.Artist = "";
            info.Bitrate = 0;
            info.Genre = "";
            info.Length = 0;
            info.TrackNumber = 0;
            info.AlbumArtist = "";
            info.Composer = "";
            info.Year = 0;
            info.Comments = "";
            info.DiscNumber = 0;
            info.TotalDiscCount = 0;
            info.AlbumTrackCount = 0;
            // IsVideo must be set before GetMediaType, which may read IsVideo.Value.
            info.IsVideo = IsVideoFile(info.FilePath);
            info.Title = Path.GetFileNameWithoutExtension(entityInfo.FilePath);
            info.SampleRate = 0;

            GetMediaType(entityInfo, ref info, ref selectNode);

            return info;
        }

        /// <summary>
        /// Builds the same blank record for a bare path, with the media type taken from the
        /// extension only.
        /// </summary>
        public static NewTrack CreateBlankTrack(string filePath)
        {
            NewTrack info = new NewTrack();
            info.FilePath = filePath;
            info.Album = "";
            info.Artist = "";
            info.Bitrate = 0;
            info.Genre = "";
            info.Length = 0;
            info.TrackNumber = 0;
            info.AlbumArtist = "";
            info.Composer = "";
            info.Year = 0;
            info.Comments = "";
            info.DiscNumber = 0;
            info.TotalDiscCount = 0;
            info.AlbumTrackCount = 0;
            info.IsVideo = IsVideoFile(info.FilePath);
            info.Title = Path.GetFileNameWithoutExtension(filePath);
            info.SampleRate = 0;

            CheckMediaType(ref info);

            return info;
        }

        /// <summary>
        /// Matches the extensions .m4v, .mp4, .mov and .wmv in any letter case. A null path gives
        /// false.
        /// </summary>
        private static bool IsVideoFile(string FilePath)
        {
            if (FilePath != null && FilePath.EndsWith(".m4v", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            if (FilePath != null && FilePath.EndsWith(".mp4", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            if (FilePath != null && FilePath.EndsWith(".mov", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            if (FilePath != null && FilePath.EndsWith(".wmv", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A positive MediaTypeInt on the entity wins over the selected node. Zero or a negative
        /// value hands the choice to the node-based CheckMediaType.
        /// </summary>
        private static void GetMediaType(TrackImportEntity entityInfo, ref NewTrack newTrack, ref Nodes selectNode)
        {
            if (entityInfo.MediaTypeInt > 0)
            {
                newTrack.DBMediaType = (iTunesDB.MediaType)entityInfo.MediaTypeInt;
                // iTunesUGroup from the entity is stored as plain iTunesU.
                if (newTrack.DBMediaType == iTunesDB.MediaType.iTunesUGroup)
                {
                    newTrack.DBMediaType = iTunesDB.MediaType.iTunesU;
                }
            }
            else
            {
                CheckMediaType(ref newTrack, ref selectNode);
            }
        }

        /// <summary>
        /// Starts from Video or Audio by IsVideo, then lets the extension override it: ".m4b" gives
        /// Audiobook and ".m4r" gives Ringtone in any letter case. IsVideo must hold a value,
        /// because .Value is read.
        /// </summary>
        private static void CheckMediaType(ref NewTrack newTrack)
        {
            newTrack.DBMediaType = newTrack.IsVideo.Value ? iTunesDB.MediaType.Video : iTunesDB.MediaType.Audio;
            // An .m4b file marked as video still ends up as Audiobook, because this check runs
            // after the IsVideo choice.
            if (newTrack.FilePath.EndsWith(".m4b", StringComparison.InvariantCultureIgnoreCase))
            {
                newTrack.DBMediaType = iTunesDB.MediaType.Audiobook;
            }
            else if (newTrack.FilePath.EndsWith(".m4r", StringComparison.InvariantCultureIgnoreCase))
            {
                newTrack.DBMediaType = iTunesDB.MediaType.Ringtone;
            }
        }

        /// <summary>
        /// Maps the selected node's category to a media type. Podcasts and iTunesU are split into
        /// video and audio variants by IsVideo.
        /// </summary>
        private static void CheckMediaType(ref NewTrack newTrack, ref Nodes nodeType)
        {
            switch (nodeType)
            {
                case Nodes.Category_Movies:
                    newTrack.DBMediaType = iTunesDB.MediaType.Video;
                    break;
                case Nodes.Category_Music:
                    newTrack.DBMediaType = iTunesDB.MediaType.Audio;
                    break;
                case Nodes.Category_MusicVideo:
                    newTrack.DBMediaType = iTunesDB.MediaType.MusicVideo;
                    break;
                case Nodes.Category_PodCasts:
                    if (newTrack.IsVideo.Value)
                    {
                        newTrack.DBMediaType = iTunesDB.MediaType.VideoPodcast;
                    }
                    else
                    {
                        newTrack.DBMediaType = iTunesDB.MediaType.Podcast;
                    }
                    break;
                case Nodes.Category_Ringtone:
                    newTrack.DBMediaType = iTunesDB.MediaType.Ringtone;
                    break;
                case Nodes.Category_TVShow:
                    newTrack.DBMediaType = iTunesDB.MediaType.TVShow;
                    break;
                case Nodes.Category_VoiceMemos:
                    newTrack.DBMediaType = iTunesDB.MediaType.VoiceMemo;
                    break;
                case Nodes.Category_Audiobook:
                    newTrack.DBMediaType = iTunesDB.MediaType.Audiobook;
                    break;
                case Nodes.Category_iTunesU:
                    if (newTrack.IsVideo.Value)
                    {
                        newTrack.DBMediaType = iTunesDB.MediaType.iTunesUVideo;
                    }
                    else
                    {
                        newTrack.DBMediaType = iTunesDB.MediaType.iTunesU;
                    }
                    break;
                // Both All Media and any category not listed fall back to the IsVideo and
                // extension rule.
                case Nodes.Category_AllMedia:
                    CheckMediaType(ref newTrack);
                    break;
                // For these three nodes DBMediaType is not assigned here and keeps the value the
                // track already had.
                case Nodes.Category_FileSystem:
                case Nodes.Category_Applications:
                case Nodes.Category_iTunesLib:
                    break;
                default:
                    CheckMediaType(ref newTrack);
                    break;
            }

        }

        /// <summary>
        /// Reads the last 116 bytes of the file, decodes them as UTF-8 and lowercases the text.
        /// Returns true if the text contains "voicememo" or ends with "00000000 00000000". An empty
        /// decoded string gives false.
        /// </summary>
        private static bool CheckMediaM4aIsRecording(string path)
        {
            bool ret = false;
            // The stream and the reader are both closed before the text is examined, so the file
            // is released whether or not it matches.
            FileStream fs = File.Open(path, FileMode.Open, FileAccess.ReadWrite);
            fs.Seek(fs.Length - 116, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(fs);
            byte[] bytes = reader.ReadBytes(116);
            reader.Close();
            fs.Close();
            string lastStr = Encoding.UTF8.GetString(bytes);
            if (!string.IsNullOrEmpty(lastStr))
            {
                lastStr = lastStr.ToLower();
                if (lastStr.Contains("voicememo"))
                {
                    ret = true;
                }
                else if (lastStr.EndsWith("00000000 00000000"))
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        #region 初始化配置文件和加密文件

        /// <summary>
        /// 初始化配置文件和加密文件
        /// </summary>
        /// <param name="tempPath">资源释放目录</param>
        /// <param name="IniSourcePath">返回：配置文件路径</param>
        /// <param name="CigPath">返回：加密文件路径</param>
        /// <returns>是否成功</returns>
        public static bool InitResource(string tempPath, out string IniSourcePath, out string CigPath)
        {
            // The config file is unpacked from the embedded resource into tempPath. The method's
            // result depends only on that file.
            IniSourcePath = iTunesAPI.LoadResource(tempPath, "SyncLibrary.Lib.Config.ini", "Config.ini");
            // CigPath is always the application base directory plus "Cig.dll", and whether that
            // file exists is not checked.
            CigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cig.dll");

            return CheckFileEffective(IniSourcePath);
        }

        /// <summary>
        /// 自动创建iTunesCDB文件
        /// </summary>
        /// <param name="tempPath">资源释放目录</param>
        /// <returns>iTunesCDB文件路径</returns>
        public static string InitResourceiTunesCDB(string tempPath)
        {
            // Returns the unpacked path only when the file exists with a non-zero length.
            // Otherwise it returns an empty string, which callers can test.
            string iTunesCDBPath = iTunesAPI.LoadResource(tempPath, "SyncLibrary.Lib.iTunesCDB", "iTunesCDB");
            if (CheckFileEffective(iTunesCDBPath))
            {
                return iTunesCDBPath;
            }

            return "";
        }

        /// <summary>
        /// 检查文件是否有效（不存在返回false、文件大小为0返回false）
        /// </summary>
        private static bool CheckFileEffective(string filepath)
        {
            // Checking a file has a side effect: a zero-length file is deleted, so a later
            // LoadResource call can write it again instead of finding an empty copy.
            FileInfo file = new FileInfo(filepath);
            bool checkFileIsEffective = false;
            if (file.Exists)
            {
                if (file.Length > 0)
                {
                    checkFileIsEffective = true;
                }
                else
                {
                    file.Delete();
                    checkFileIsEffective = false;
                }
            }
            else
            {
                checkFileIsEffective = false;
            }
            return checkFileIsEffective;
        }

        #endregion

        #region 获取配置信息

        /// <summary>
        /// 获取配置信息（int类型）  
        /// </summary>
        public static bool GetIniValue(string filePath, string Section, string keyStr, out int offset)
        {
            bool result = true;
            offset = 0;
            if (File.Exists(filePath))
            {
                var sb = new StringBuilder(255);
                // The null default makes a missing key read back as an empty string, which the
                // check below treats as failure.
                iTunesAPI.GetPrivateProfileString(Section, keyStr, null, sb, 255, filePath);
                string str = sb.ToString();
                try
                {
                    if (string.IsNullOrEmpty(str))
                    {
                        result = false;
                    }
                    else
                    {
                        offset = Convert.ToInt32(DESEncode.DesDecrypt(str));
                    }
                    
                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }

        #endregion

        #region 生成随机数

        //   生成随机数（长度为8）  
        public static string GenerateRandomID()
        {
            string id = "";
            // The seed is taken from a new GUID, so each call starts from a different seed.
            id = new Random(Guid.NewGuid().GetHashCode()).Next().ToString();
            if (id.Length > 8)
            {
                id = id.Substring(0, 8);
            }
            else
            {
                id = string.Format("{0:D8}", Convert.ToInt32(id));
            }
            return id;
        }

        #endregion

        /// <summary>
        /// Treats addressCount as an index into the registered address list and adds a trailing "/"
        /// to the entry. For example, with two entries, index 0 returns the first entry ending in
        /// "/". Index 2, equal to the count, or an empty or null list returns DefCigPath instead.
        /// </summary>
        public static string GetServiceAddress(int addressCount)
        {
            string url = "";
            if (ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigList != null && ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigList.Count>0)
            {
                // An index equal to the list size means every registered address has been used, so
                // the default below is chosen.
                if (addressCount == ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigList.Count)
                {
                    url = "";
                }
                else
                {
                    url = ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigList[addressCount];
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Calrivio Config Path List Is Null.");
            }

            if (!string.IsNullOrEmpty(url))
            {
                if (!url.EndsWith("/"))
                {
                    url = url + "/";
                }
            }
            else
            {
                // The default address is returned as stored. No trailing "/" is added, unlike list
                // entries.
                url = ToolsHelper.RegisterInfo.SoftwareInfo.DefCigPath;
            }

            return url;
        }
    }
}
