/*
 * Converts one recovered media file to GIF or MP4 through an ffmpeg wrapper whose executable must
 * sit in the startup folder. ConvertMediaFiles creates the shared encoder and subscribes its
 * handlers, so it must run before ConverterSingleMedia, which dereferences that encoder.
 * CreateConvertInfo probes a file into a MediaFile and fills in missing aspect ratios and media
 * type. ConverterSingleMedia then sizes the output from a first-frame snapshot, builds encoder
 * parameters and starts an asynchronous encode beside the source. When encoding finishes, the
 * handler deletes the source on success, stamps the stored creation time on the output and
 * unsubscribes both handlers.
 */
using DeviceRecoverDLL.RecoveryDevice;
using SyncLibrary.Converter.FFMPEGEncoderAsync;

using System;
using SyncLibrary.Converter.MediaEntity;
using SyncLibrary.Converter.MediaInfo;
using ToolsHelper.MediaInfo;
using System.IO;
using ToolsHelper.ResultData;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.Utility
{
    class VideoConverter
    {
        /// <summary>
        /// Shared encoder. ConvertMediaFiles creates it lazily, and it is reused for probing
        /// snapshots and for encodes.
        /// </summary>
        ConvertEncoder ConvEnc;

        /// <summary>
        /// Stays null until SetVideoCreateTime is called. It is not cleared after a conversion, so
        /// later outputs from the same instance receive the same time.
        /// </summary>
        private DateTime? _createTime;
        public void SetVideoCreateTime(DateTime crateTime)
        {
            _createTime = crateTime;
        }

        public bool ConvertMediaFiles(string mediaPath)
        {
            // Without the executable, no handler is attached and false is returned.
            if (!CheckNeedConvert())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ffmpeg.static.exe not find");
                return false;
            }
            if (ConvEnc == null)
            {
                ConvEnc = new ConvertEncoder();
            }
            ConvEnc.OnEncodeProgress += new EncodeProgressEventHandler(ConvEnc_OnEncodeProgress);
            ConvEnc.OnEncodeFinished += new EncodeFinishedEventHandler(ConvEnc_OnEncodeFinished);

            // ConverterSingleMedia takes its MediaFile as an argument, which CreateConvertInfo can
            // supply.
            CreateConvertInfo(mediaPath);
            return true;
        }

        /// <summary>
        /// Checks the need convert.
        /// </summary>
        /// <returns><c>true</c> if the encoder is present in the startup folder, <c>false</c> otherwise.</returns>
        private bool CheckNeedConvert()
        {
            string temp = Path.Combine(CommonTools.GetStartupPath(), "ffmpeg.static.exe");
            if (File.Exists(temp))
            {
                return true;
            }
            return false;
        }

        public MediaFile CreateConvertInfo(string mediapath)
        {
            MediaFile currMedia = null;

            ResultDataManager resoultManger = ResultDataManager.getInstence();
            string fileName = Path.GetFileName(mediapath);
            // A missing file is recorded as a failure under its name with a message key and yields
            // null, which ConverterSingleMedia treats as nothing to convert.
            if (File.Exists(mediapath))
            {
                currMedia = GetMediaInfo(mediapath);
            }
            else
            {
                resoultManger.AddFailedToCollection(fileName, "MSG_TranResult_Failed_Not_Existed");
            }

            return currMedia;
        }

        private MediaFile GetMediaInfo(string mediapath)
        {
            MediaInfoTool _MediaInfoTool = MediaInfoTool.getInstence();
            MediaFile getMediaFormat = null;
            string DARorSAR = "";
            string SAR = "";
            MediaTypeEnum MediaType = MediaTypeEnum.Unknown;
            try
            {
                ConvertEncoder getMediaInfoEncoder = new ConvertEncoder();
                getMediaInfoEncoder.FFmpegPath = "ffmpeg.static.exe";
                getMediaFormat = new MediaFile(mediapath);
                // If construction or probing throws, no media info is returned.
                getMediaInfoEncoder.GetMediaInfo(getMediaFormat);
            }
            catch
            {
                return null;
            }

            if (!string.IsNullOrEmpty(DARorSAR) && DARorSAR != getMediaFormat.DAR)
            {
                getMediaFormat.DAR = DARorSAR;
            }
            if (!string.IsNullOrEmpty(SAR) && SAR != getMediaFormat.SAR)
            {
                getMediaFormat.SAR = SAR;
            }
            // When the probe gives no display ratio, it is derived as width over height, rounded
            // to two places, over 1. For example, 1920x1080 gives "1.78:1". The sample ratio below
            // falls back the same way.
            if (string.IsNullOrEmpty(getMediaFormat.DAR))
            {
                getMediaFormat.DAR = string.Format("{0}:{1}", Math.Round((double)getMediaFormat.Width / (double)getMediaFormat.Height, 2), "1");
            }
            if (string.IsNullOrEmpty(getMediaFormat.SAR))
            {
                getMediaFormat.SAR = string.Format("{0}:{1}", Math.Round((double)getMediaFormat.Width / (double)getMediaFormat.Height, 2), "1");
            }
            if (getMediaFormat.MediaType == MediaTypeEnum.Unknown && MediaType != getMediaFormat.MediaType)
            {
                getMediaFormat.MediaType = MediaType;
            }
            // If the type is still unknown, the raw probe text decides. "video" is checked first,
            // so text mentioning both words is Video, and text mentioning neither is treated as
            // Audio.
            if (getMediaFormat.MediaType == MediaTypeEnum.Unknown)
            {
                if (getMediaFormat.RawInfo.ToLower().Contains("video"))
                {
                    getMediaFormat.MediaType = MediaTypeEnum.Video;
                }
                else if (getMediaFormat.RawInfo.ToLower().Contains("audio"))
                {
                    getMediaFormat.MediaType = MediaTypeEnum.Audio;
                }
                else
                {
                    getMediaFormat.MediaType = MediaTypeEnum.Audio;
                }
            }
            return getMediaFormat;
        }

        #region GIFConvert

        /// <summary>
        /// Holds the source of the latest ConverterSingleMedia call. The finish handler deletes
        /// whatever path this holds when encoding ends.
        /// </summary>
        private string _sourcePath = "";

        public void ConverterSingleMedia(string sourcePath, MediaFile mediaFile, string extStr)
        {
            ToolsHelper.SysLog.LogMessager.WriteDebug("ConverterSingleMedia method enter,SourceFormat" + sourcePath.TryGetExtension());
            // CreateConvertInfo returns null for a file it could not read; nothing is converted.
            if (mediaFile == null)
            {
                return;
            }
            string folderName = mediaFile.Path.TryGetFolderName();
            string ConvertString = "";
            string ThumbnailSize = "";
            _sourcePath = sourcePath;
            ConvEnc.FFmpegPath = "ffmpeg.static.exe";
            folderName = mediaFile.Path.TryGetFileNameWithoutExtension(true);
            // The output goes in the source's folder, named from the MediaFile path without its
            // extension plus extStr. For example, dir\clip.mov probed as itself, with ".mp4",
            // gives dir\clip.mp4.
            string mp4path = Path.Combine(Path.GetDirectoryName(sourcePath), folderName + extStr);
            // The extension is compared case-insensitively, and any value other than ".gif" is
            // encoded as MP4.
            if (extStr.ToLower() == ".gif")
            {
                ConvertString = CreateConvertParms(MediaFormatEnum.Gif, MediaFormatEnum.Gif, QualityTypeEnum.Normal, mediaFile, out ThumbnailSize);
                // The encode runs asynchronously, so this method returns before the output exists,
                // and completion arrives through ConvEnc_OnEncodeFinished.
                ConvEnc.EncodeVideoAsync(mediaFile, ConvertString, mp4path, 0, ThumbnailSize, false);
            }
            else
            {
                ConvertString = CreateConvertParms(MediaFormatEnum.Mp4, MediaFormatEnum.Mp4, QualityTypeEnum.Normal, mediaFile, out ThumbnailSize);
                ConvEnc.EncodeVideoAsync(mediaFile, ConvertString, mp4path, 4, ThumbnailSize, false);
            }
            ToolsHelper.SysLog.LogMessager.WriteDebug("ConverterSingleMedia method out");
        }

        /// <summary>
        /// 创建转换参数
        /// </summary>
        /// <param name="ConvertFormat">转换格式</param>
        /// <param name="AudioFormat">音频格式</param>
        /// <param name="Quality">质量使用格式</param>
        /// <param name="Media">文件实体</param>
        /// <param name="ThumbnailSize">缩率图大小ref</param>
        /// <returns>转换参数</returns>
        private string CreateConvertParms(MediaFormatEnum ConvertFormat, MediaFormatEnum AudioFormat, QualityTypeEnum Quality, MediaFile Media, out string ThumbnailSize)
        {
            string Thumbnail = "";
            ThumbnailSize = "";

            #region 获取图片大小

            // GIF size follows the MediaFile's GifQualityType, not the Quality argument. Normal
            // halves each side and High quarters it with integer division, so 1280x720 becomes
            // 640x360 or 320x180. Any other value keeps full size.
            if (ConvertFormat == MediaFormatEnum.Gif)
            {
                switch (Media.GifQualityType)
                {
                    case (int)QualityTypeEnum.Normal:
                        Thumbnail = string.Format("{0}x{1}", Media.Width / 2, Media.Height / 2);
                        break;
                    case (int)QualityTypeEnum.High:
                        Thumbnail = string.Format("{0}x{1}", Media.Width / 4, Media.Height / 4);
                        break;
                    default:
                        Thumbnail = string.Format("{0}x{1}", Media.Width, Media.Height);
                        break;
                }
            }
            else
            {
                Thumbnail = string.Format("{0}x{1}", Media.Width, Media.Height);
            }
            #endregion

            #region  获取第一帧图
            // The snapshot folder is deleted and recreated on every call, discarding earlier
            // snapshots. The file name carries the time to the second.
            string TempPath = Path.Combine(Tools.GetTempPath(), "ExtractImages");
            TempPath.TryDeleteFolder();
            if (!Directory.Exists(TempPath))
            {
                Directory.CreateDirectory(TempPath);
            }
            string outpath = Path.Combine(TempPath, DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg");
            var File1 = ConvEnc.GetVideoImage(Media.Path, outpath);
            // A measured snapshot size replaces the size computed from the MediaFile, while an
            // empty result keeps the computed one.
            string picthumbnail = getImageWHInfo(ConvertFormat, Media, File1);
            if (!string.IsNullOrEmpty(picthumbnail))
            {
                Thumbnail = picthumbnail;
            }
            #endregion
            // The bitrate is fixed at 2500k, and start, length and frame rate come from the
            // MediaFile.
            var par = MediaEncoding.CreateParams(string.Format("{0}k", 2500), Thumbnail, Media.ConvertStart, Media.ConvertLength, Quality, ConvertFormat, false, Media.FrameRate);
            if (Thumbnail != "")
            {
                ThumbnailSize = Thumbnail;
            }
            return par;
        }

        /// <summary>
        /// Gets the image width height information.
        /// </summary>
        /// <param name="ConvertFormat">The convert format.</param>
        /// <param name="Media">The media.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns>System.String.</returns>
        private string getImageWHInfo(MediaFormatEnum ConvertFormat, MediaFile Media, string filePath)
        {
            string Resolution = "";
            try
            {
                // If no snapshot exists, for example because extraction failed, an empty string is
                // returned and the caller keeps its own size.
                if (File.Exists(filePath))
                {
                    MediaTypeDll mediaInfo = new MediaTypeDll();
                    mediaInfo.Open(filePath);
                    string tempWidth = mediaInfo.Get(StreamKind.Image, 0, "Width");
                    string tempHeight = mediaInfo.Get(StreamKind.Image, 0, "Height");
                    mediaInfo.Close();
                    if (!string.IsNullOrEmpty(tempWidth) && !string.IsNullOrEmpty(tempHeight))
                    {
                        // Non-numeric text makes parsing throw. The catch then returns an empty
                        // string, and the snapshot is not deleted.
                        int Width = Convert.ToInt32(tempWidth.Trim());
                        int Height = Convert.ToInt32(tempHeight.Trim());
                        // Uses the same scaling as CreateConvertParms, so both size sources agree
                        // for GIF output.
                        if (ConvertFormat == MediaFormatEnum.Gif)
                        {
                            switch (Media.GifQualityType)
                            {
                                case (int)QualityTypeEnum.Normal:
                                    Width /= 2;
                                    Height /= 2;
                                    break;
                                case (int)QualityTypeEnum.High:
                                    Width /= 4;
                                    Height /= 4;
                                    break;
                                default:
                                    break;
                            }
                        }
                        Resolution = string.Format("{0}x{1}", Width, Height);
                    }
                    // The snapshot is deleted once read, whether or not both dimensions were
                    // found.
                    filePath.TryDeleteFile();
                }

            }
            catch (Exception exc)
            {
                Resolution = "";
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get file width or height exception:" + exc.Message);
            }
            return Resolution;
        }

        #endregion

        #region ConvEnc_Progress

        /// <summary>
        /// Progress events are received but not acted on.
        /// </summary>
        void ConvEnc_OnEncodeProgress(object sender, EncodeProgressEventArgs e)
        {
        }

        void ConvEnc_OnEncodeFinished(object sender, EncodeFinishedEventArgs e)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Convert LivePhoto Media Result:" + e.EncodedMediaInfo.Success);
            var ResultData = ResultDataManager.getInstence();
            // Nothing is deleted or stamped unless the reported output path names an existing
            // file.
            if (!string.IsNullOrEmpty(e.EncodedMediaInfo.EncodedMediaPath) && File.Exists(e.EncodedMediaInfo.EncodedMediaPath))
            {
                string outFile = e.EncodedMediaInfo.EncodedMediaPath;

                //转换成功，删除原始数据
                if (e.EncodedMediaInfo.Success && !string.IsNullOrEmpty(_sourcePath))
                {
                    // The source is deleted only after a successful encode, so a failed conversion
                    // keeps the original.
                    if (File.Exists(_sourcePath))
                    {
                        _sourcePath.TryDeleteFile();
                    }
                }

                //设置创建时间
                if (_createTime != null)
                {
                    // A failure to set the creation time is ignored, and the converted file stays
                    // as it is.
                    try
                    {
                        FileInfo info = new FileInfo(outFile);
                        info.CreationTime = (DateTime)_createTime;
                    }
                    catch (Exception ex) { }
                }
            }
            // Removing with new delegate instances works because delegates compare by target and
            // method. This runs after every finish, successful or not, so the next conversion
            // needs ConvertMediaFiles again to resubscribe.
            if (ConvEnc != null)
            {
                ConvEnc.OnEncodeProgress -= new EncodeProgressEventHandler(ConvEnc_OnEncodeProgress);
                ConvEnc.OnEncodeFinished -= new EncodeFinishedEventHandler(ConvEnc_OnEncodeFinished);
            }
        }
        #endregion
    }
}
