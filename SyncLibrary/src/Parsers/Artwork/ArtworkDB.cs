/*
 * Attaches cover image information to the tracks of the shared media library on iOS 5 and later,
 * using the device's media library database. Parse checks the device first;
 * ReadDeviceArtWorkDirectory then chooses a MediaLibraryDBHelper routine by iOS version. For 8.0
 * and up it hands the track list to one of three helper methods. For older versions it builds file
 * paths per track from the format IDs and each track's artwork file name. UnknownListContainer
 * keeps the bytes of a section it does not parse so they can be written back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IPhoneConnector;
using SyncLibrary.Entity;
using SyncLibrary.Exceptions;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Util;
using ToolsHelper.Tool;
using SysLog = ToolsHelper.SysLog;

namespace SyncLibrary.Parsers.Artwork
{
    /// <summary>
    /// Artwork database object representing an ArtworkDB file
    /// </summary>
    public class ArtworkDB
    {
        private bool _isDirty;
        /// <summary>
        /// Device connection. When it is null, Parse does nothing.
        /// </summary>
        private IPhone _iPod;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtworkDB"/> class.
        /// </summary>
        /// <param name="iPod">The i pod.</param>
        public ArtworkDB(IPhone iPod)
        {
            _iPod = iPod;           
        }


        /// <summary>
        /// Runs the artwork read only for iOS devices at major version 5 or above. The bool from
        /// ReadDeviceArtWorkDirectory is discarded, so results show up only in each track's
        /// ArtworkList.
        /// </summary>
        public void Parse()
        {
            //IOS5的设备需要改变方式读取其封面，原先的获取方式无效。
            if (CheckIsReadArtworkDirectory())
            {
                 SysLog.LogMessager.WriteInfo("start ReadDeviceArtWorkDirectory for above ios5");
                 ReadDeviceArtWorkDirectory();
            }
        }

        /// <summary>
        /// 依据版本判断是否获取封面
        /// </summary>
        /// <returns></returns>
        private bool CheckIsReadArtworkDirectory()
        {
            // Without a device there is nothing to read, so the check returns false before
            // DeviceInfo is touched.
            if(_iPod == null)
            {
                return false;
            }

            if(_iPod.DeviceInfo.IsIosDevice)
            {
                // Only the Major part of the converted version is compared, so every minor release
                // of a qualifying major version passes.
                int _deviceVersionMajor = LoadMediaLibrary.Instence().ConverStringToVersion(_iPod.DeviceInfo.Version).Major;
                if(_deviceVersionMajor >= 5)
                {
                    return true;
                }

                return false;
            }

            return false;

        }
        
        /// <summary>
        /// 解析设备中ArtWord目录，获取对应格式。
        /// （ios5需要使用新的方式，结果往对应轨迹的文件列表中添加）
        /// </summary>
        /// <returns></returns>
        private bool ReadDeviceArtWorkDirectory()
        {
            bool result = true;
            
            // Device path of the artwork folder. It gates the whole read and prefixes the file
            // paths built for versions below 8.0.
            string _deviceArtworkPath = @"/iTunes_Control/iTunes/Artwork";
            if (_iPod.ItemExists(_deviceArtworkPath))
            {
                // Voice memos, books and PDF books are left out, so they never receive artwork
                // entries.
                List<Track> tracks = LoadMediaLibrary.Instence().Tracks.FindAll(delegate(iTunesDB.Track t)
                     {
                         return t.MediaType != MediaType.VoiceMemo && t.MediaType != MediaType.Books && t.MediaType !=  MediaType.PDFBooks;
                     }
                    );
                if (tracks == null)    
                {
                     SysLog.LogMessager.WriteInfo("Media Track List Is Null");
                     result = false;
                }



                List<string> formatlist = new List<string>();
                // The helper must be opened before any read call. CloseDB below closes it after
                // the version branch finishes.
                MediaLibraryDBHelper dbhelper = new MediaLibraryDBHelper(_iPod);

                if(dbhelper.OpenDataBase())
                {
                    Version lastVersion = new Version("8.0");
                    // new Version needs at least major.minor form; a single number such as "9"
                    // makes this constructor throw.
                    Version deviceVersion = new Version(_iPod.DeviceInfo.Version);

                    if (deviceVersion >= lastVersion )
                    {
                        Version defaultVersion = new Version("8.2");
                        // The bounds use Version ordering, where a missing part ranks lowest. So
                        // 8.2 itself goes to the last branch, while 8.2.1 and 8.3 are above 8.2
                        // and below 8.4 and take the first.
                        Version start83MinVersion = new Version("8.4");

                        //ios8.2、8.3等等中间版本设备
                        if (deviceVersion > defaultVersion && deviceVersion < start83MinVersion)
                        {
                            SysLog.LogMessager.WriteInfo("Start read ios ios 8.3 TrackArtworkInfo");   

                            dbhelper.ReadiOS8ArtworkItems(tracks);
                        }
                        //ios8.4以上设备
                        else if (deviceVersion >= start83MinVersion)
                        {
                            // Reached for 8.4 and every later version, for example 9.0 or 10.3.
                            SysLog.LogMessager.WriteInfo("Start read ios above ios 8.4 TrackArtworkInfo");    

                            dbhelper.ReadiOS9ArtworkItems(tracks);
                        }
                        //ios8.1,8.2版本设备
                        else
                        {
                            // Reached for 8.0 up to exactly 8.2, including any 8.1.x, since those
                            // are below 8.2.
                            SysLog.LogMessager.WriteInfo("Start read ios ios 8.1 or 8.2 TrackArtworkInfo");   

                            dbhelper.ReadNewIosArtworkItems(tracks);
                        }
                    }
                    else
                    {
                        //1，读取轨迹封面的格式列表
                        formatlist = dbhelper.ReadArtworkFormatIDs();
                        // Without format IDs the loop below adds nothing, because every built path
                        // needs a format suffix.
                        if (formatlist == null || formatlist.Count == 0)
                        {
                             SysLog.LogMessager.WriteInfo("Track Artwork formatIDs Is Null.");
                            result = false;
                        }

                        //2，获取轨迹artwork cacheID与artwork filename对应关系
                        SysLog.LogMessager.WriteInfo("Start read ios below ios 8 TrackArtworkInfo");    

                        dbhelper.ReadTrackArtworkInfos();
                        
                         SysLog.LogMessager.WriteInfo("Track Artwork count:" + tracks.Count);
                         SysLog.LogMessager.WriteInfo("Track Artwork formatID:" + formatlist.Count);

                        //3，拼装文件名，并寻找设备中对应的封面文件
                        for (int i = 0; i < tracks.Count; i++)
                        {
                            Track trackitem = tracks[i];
                            UInt32 cacheID = trackitem.Artworkcacheid;
                            // Tracks with no artwork file name are skipped and get no entries.
                            string filename = dbhelper.ReadTrackArtworkFileName(trackitem.DBId);
    
                            if (string.IsNullOrEmpty(filename)) continue;
                            
                            foreach (string formatitem in formatlist)
                            {
                                ArtworkEntity entity = new ArtworkEntity();
                                entity.FormatType = formatitem;
                                // One entry per format. A track whose file name is "ab", with
                                // formats "F1" and "F2", gets
                                // /iTunes_Control/iTunes/Artwork/ab_F1.jpg and
                                // /iTunes_Control/iTunes/Artwork/ab_F2.jpg.
                                entity.FilePath = string.Format("{0}/{1}_{2}.jpg",_deviceArtworkPath,filename, formatitem);
                                // Entries are appended to whatever the list already holds, and
                                // nothing here clears it first.
                                trackitem.ArtworkList.Add(entity);
                            }
                            
                        }

                        //4,关闭连接
                        dbhelper.UnReleaseData();}
                    
                    // Closes the helper for every version branch. The release call just above runs
                    // only for versions below 8.0.
                    dbhelper.CloseDB();
                    result = true;
                }else
                {
                    result = false;
                }
               
            }
            else
            {
                result = false;
            }

            SysLog.LogMessager.WriteInfo("ReadDeviceArtWorkDirectory result:" + result);

            return result;
        }

    }

    /// <summary>
    /// Unknown list container
    /// </summary>
    class UnknownListContainer : BaseDatabaseElement
    {
        private ListContainerHeader _header;
        private byte[] _unk1;

        /// <summary>
        /// Keeps the header read before this body. Its SectionSize and HeaderSize fix how many
        /// bytes belong to the body.
        /// </summary>
        public UnknownListContainer(ListContainerHeader parent)
        {
            _header = parent;
        }

        internal override void Read(IPhone iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);

            // Body length is the section size minus the header size. For example, 100 - 12 = 88
            // bytes, kept unparsed. A negative difference makes ReadBytes throw.
            int extra = _header.SectionSize - _header.HeaderSize;

            _unk1 = reader.ReadBytes(extra);

        }

        internal override void Write(System.IO.BinaryWriter writer)
        {
            // Writes only the stored body bytes, exactly as they were read.
            writer.Write(_unk1);
        }

        internal override int GetSectionSize()
        {
            // Reports the size recorded in the header read earlier, not a recomputed length.
            return _header.SectionSize;
        }
    }
}
