/*
 * Copies photos, Live Photo parts, thumbnails and photo videos out of a backup into the recovery
 * export folder, converting formats where the caller asks. In StartRecoveryPhotos,
 * GetRecoverPhotoData trims the list for the free edition and GetExportPhotoList picks one or more
 * source files per item. Each source is then copied to a path from the RecoveryCaches singleton
 * and post-processed: JXL to JPG, HEIC re-encoding, RAW conversion, PDF wrapping through JPGToPDF,
 * and a Live Photo merge through the caller's callback. The counters and the IsSkip flag come from
 * RecoverBase and are shared by all three export methods. CreateRecoverExportPath must succeed
 * before any target path is requested.
 */
using ImageConvertor;
using SyncLibrary.Converter.MediaEntity;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System;
using System.Text.RegularExpressions;
using System.Drawing;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using DeviceRecoverDLL.Utility;
using ToolsHelper.BackupTools;

namespace DeviceRecoverDLL.RecoveryDevice.Photos
{
    using System = global::System;
    /// <summary>
    /// 照片恢复
    /// </summary>
    public class PhotosRecovery : RecoverBase
    {
        /// <summary>
        /// Everything is handed to the base class; this constructor sets no state of its own.
        /// </summary>
        public PhotosRecovery(AbstractData abstractData) : base(abstractData)
        {        }


        /// <summary>
        /// This override only logs and reports false. Real exports go through StartRecoveryPhotos,
        /// StartRecoveryThumbnail or StartRecoveryPhotosVideo.
        /// </summary>
        public override bool StartRecoveryData()
        {
              
            LogMessager.WriteInfo("-------Start Recovery Photos--------");
            return false;
        }

 

        /// <summary>
        /// 优化免费版备份照片
        /// </summary>
        /// <param name="photoItemList"></param>
        /// <returns></returns>
        List<PhotoModel> GetRecoverPhotoData(List<PhotoModel> photoItemList)
        {
            //拼接照片数据
            List<PhotoModel> photoList = new List<PhotoModel>();
            // A null or empty input gives an empty list, so callers see a count of zero.
            if (photoItemList != null && photoItemList.Count > 0)
            {
                var recoverPhotos = photoItemList;
                if (recoverPhotos == null || recoverPhotos.Count == 0)
                {
                    return null;
                }

                RecoveryCaches cache = RecoveryCaches.CreateInstence();
                // Unregistered copies that do not read an iCloud backup keep only the first
                // FreeItem photos. For example, with FreeItem 10 and 25 photos, GetRange(0, 10)
                // keeps items 0 to 9. iCloud backups and registered copies keep the full list.
                if (!IsiCloudBackup && !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && recoverPhotos.Count > cache.FreeItem)
                {
                    //未注册非icloud版限制附件个数
                    recoverPhotos = photoItemList.GetRange(0, cache.FreeItem);
                }
                if (recoverPhotos!=null) photoList.AddRange(recoverPhotos);
            }
            return photoList;
        }

        /// <summary>
        /// The callback is used twice per item. First it is called with ("format", isLivePhoto) and
        /// returns the Live Photo export mode, such as "souceJPG" or "souceGif". Later it is called
        /// with a .mov target path to merge a Live Photo, where a string result of "true" means
        /// success. The method returns false only when the list is empty or the export folder
        /// cannot be created, and true even if every file fails.
        /// </summary>
        public bool StartRecoveryPhotos(PhotoRecoveryParameter parameter, Func<string, bool, object> action)
        {
            #region Parameter

            var format = parameter.FormatPhoto;
            var isKeepCreateTime = parameter.IsKeepCreateTime;
            var isDownloadOrgin = parameter.IsDownloadOrgin;
            var isLivePhotoOrgin = parameter.IsLivePhotoOrgin;
            var isDateNameFile = parameter.IsDateNameFile;
            var isSavePhotoSetting = parameter.IsSavePhotoSetting;
            var formatHeic = parameter.FormatHeic;
            // Dots are removed, so ".mp4" becomes "mp4" before the comparisons below. A null
            // FormatPhotoVideo throws here.
            var formatPhotoVideo = parameter.FormatPhotoVideo.Replace(".", "");
            var formatJxl = parameter.FormatJxl;
            #endregion

            LogMessager.WriteInfo("-------Start Recovery Photos--------");
            var photoList = GetRecoverPhotoData(parameter.Photos);
            if (photoList == null || photoList.Count == 0)
                return false;
            CurrCount = 0;
            // Only items with a non-empty BackupPath count toward TotalCount, and FailureCount is
            // later derived from it. The loop below still visits every item.
            TotalCount = photoList.FindAll(p => !string.IsNullOrEmpty(p.BackupPath)).Count();
            RecoveryCaches cache = RecoveryCaches.CreateInstence();
            // The export folder must exist before CommonSaveFilePath is called for any target.
            if (!cache.CreateRecoverExportPath(RecoveryDataEnum.Photos))
            {
                return false;
            }

            #region 循环导出
            for (int i = 0; i < photoList.Count; i++)
            {
                var item = photoList[i];
                // After a disk-full error sets IsSkip, every remaining item is only recorded as
                // skipped by name.
                if (IsSkip)
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.Name);
                    continue;
                }
                CheckSuspendThread();
                // Asks the caller for the Live Photo mode. The flag is true only for PhotoKind 2,
                // and a null result leaves the mode null.
                var params_ = action.Invoke("format", item.PhotoKind == 2);
                string photoLivePhotoGif = params_?.ToString();
                // A single item can yield several sources, for example the still and the video of
                // a Live Photo. Each one goes through the copy and convert steps below.
                var sourcePaths = GetExportPhotoList(item, isDownloadOrgin, isLivePhotoOrgin, photoLivePhotoGif);
                foreach (var photo in sourcePaths)
                {
                    #region 导出照片

                    var exportName = ToolsHelper.Tool.Tools.CorrectFileName(item.Name);
                    OnTransferingFileNameEvent(exportName);
                    #region 文件名称
                    string sourcePath = photo;

                    // 目标路径
                    var extension = item.Name.TryGetExtension();
                    if (string.IsNullOrEmpty(extension)) extension = item.Path.TryGetExtension();
                    // Whatever was read from the item name is overwritten here: the extension of
                    // the actual source file decides, and item.Path is only a fallback when the
                    // source has none.
                    extension = Path.GetExtension(sourcePath);
                    if (string.IsNullOrWhiteSpace(extension)) extension = Path.GetExtension(item.Path);

                    // For a Live Photo (PhotoKind 2) exported to any format other than mp4, m4v,
                    // souceGif or highGif, a non-.mov source is treated as a still image. It is
                    // named .HEIC when isThumbRealHEIC is set and .JPG otherwise.
                    if (item.PhotoKind == 2)
                    {
                        if (formatPhotoVideo != "mp4" 
                            && formatPhotoVideo != "m4v" 
                            && formatPhotoVideo != "souceGif" 
                            && formatPhotoVideo != "highGif"
                            )
                        {
                            if (extension?.ToLower() != ".mov")
                            {
                                //比如是Live Photo 并且为静态图片的情况下，比如选择导出Jpg
                                //查看是否是热图情况，如果是取大图原图，否则取缩略图
                                if (item.isThumbRealHEIC)
                                {
                                    extension = ".HEIC";
                                }
                                else
                                {
                                    extension = ".JPG";
                                }
                            }

                        }
                    }

                    // For JPG and HEIC names, the file content decides. CheckIsHeic on the source
                    // gives ".heic" for HEIC data, and ".jpg" for anything else.
                    if (extension.ToLower() == ".jpg" || extension.ToLower() == ".heic")
                    {
                        //动态图片，为了保上格式，如果是heic原始格式需要是heic
                        extension = IMGConvertor.CheckIsHeic(sourcePath, ".jpg") ? ".heic" : ".jpg";
                        if (extension == ".heic")
                            extension.ToUpper();
                    }

                    string rename = string.Empty;
                    // With date naming, the 2001-based CreatTime is turned into a 14-digit
                    // year-to-second name. Otherwise the corrected item name without its extension
                    // is used.
                    if (isDateNameFile)
                    {
                        rename = item.CreatTime.GetDateTimeFromTimeStamp2001().ToString("yyyyMMddHHmmss");
                    }
                    else
                    {
                        rename = Path.GetFileNameWithoutExtension(exportName);
                    }
                    #endregion

                    // The first target combines the chosen name and extension in the export
                    // folder. The Live Photo branches below may recompute it.
                    var targetPath = cache.CommonSaveFilePath(rename, extension, true);
                    // When the setting flag is on and a file already sits at the target, that
                    // file's creation time is set to the photo's time before the copy.
                    if (isSavePhotoSetting && File.Exists(targetPath))
                    {
                        FileInfo fileInfo = new FileInfo(targetPath);
                        fileInfo.CreationTime = item.CreatTime.GetDateTimeFromTimeStamp2001();
                    }
                    var filename = Path.GetFileNameWithoutExtension(targetPath);

                    // A missing source file is only logged as a warning. It is neither added to
                    // the failed collection nor counted as a success here.
                    if (!string.IsNullOrEmpty(sourcePath))
                    {
                        if (File.Exists(sourcePath))
                        {
                            #region 是否导出内嵌视频或捕获的原始gif
                            // In "souceJPG" mode, a .mov source is swapped for the matching still
                            // from GetNewJpgPath. That call may change the extension to ".heic"
                            // through ref, and the target is rebuilt with ".heic" or ".jpg" to
                            // match.
                            if (photoLivePhotoGif == "souceJPG" && !string.IsNullOrEmpty(extension) && extension.ToLower() == ".mov")
                            {
                                var tempPath = GetNewJpgPath(item, sourcePath, ref extension);
                                if (!string.IsNullOrEmpty(tempPath))
                                {
                                    bool isHeic = extension == ".heic";
                                    sourcePath = tempPath;
                                    targetPath = cache.CommonSaveFilePath(rename, isHeic ? ".heic" : ".jpg", true);
                                }
                            }
                            else if (photoLivePhotoGif == "souceGif" && item.PhotoKind == 2)
                            {
                                // In "souceGif" mode, the large thumbnail gets its extension from
                                // its content. It is uppercased when originals are requested, and
                                // the target is rebuilt.
                                if (sourcePath.Equals(item.BackupThumbRealPath))
                                {
                                    extension = IMGConvertor.CheckIsHeic(sourcePath, ".jpg") ? ".heic" : ".jpg";
                                    if (isDownloadOrgin)
                                        extension = extension.ToUpper();

                                    targetPath = cache.CommonSaveFilePath(rename, extension, true);
                                }
                                else
                                {
                                    if (item.AdjustmentsList != null && item.AdjustmentsList.Count > 0)
                                    {
                                        try
                                        {
                                            // FirstOrDefault on KeyValuePair returns a default
                                            // pair with a null Key when nothing matches, so the
                                            // Key check below is what detects "no entry".
                                            KeyValuePair<string, ManifestDataModel> val =
                                            item.AdjustmentsList.FirstOrDefault(
                                                p =>
                                                {
                                                    return p.Key.Equals(sourcePath);                                                  
                                                });
                                            
                                            // A matched adjustment entry supplies the extension
                                            // through its FileName. Any exception, for example
                                            // from a null Value, is logged and the earlier target
                                            // is kept.
                                            if (!string.IsNullOrEmpty(val.Key) && !string.IsNullOrEmpty(val.Value.FileName))
                                            {
                                                extension = val.Value.FileName.TryGetExtension().ToLower();
                                                targetPath = cache.CommonSaveFilePath(rename, extension, true);
                                            }
                                        } catch(Exception ex)
                                        {
                                            LogMessager.WriteWarn("Get Photo Filter Warn:" + ex.ToString());
                                        }
                                    }
                                }
                            }

                            #endregion

                            // TryCopyFile returns 0 on success. Any other code is a failure, and
                            // the no-space code additionally stops the whole export.
                            int state = sourcePath.TryCopyFile(targetPath);
                            if (state == 0)
                            {
                                #region 后续验证

                                //jxl --- jpg
                                bool isJpg=false;
                                // JXL is detected from the copied file's content, not its name.
                                // With FormatJxl "jpg", a trailing ".jxl" in any case becomes
                                // ".jpg", the path goes through GetAvailablePath, and the JXL copy
                                // is deleted only if Convert succeeds. Otherwise the JXL stays as
                                // the result.
                                bool isJxl = ImageConvertor.IMGConvertor.CheckFormat(targetPath) == ImageConvertor.SupportConvertFormat.Jxl;
                                if (isJxl)
                                {
                                    if (isJxl && formatJxl == "jpg")
                                    {
                                        isJpg = true;
                                    }

                                    if (isJpg)
                                    {
                                        string pattern = @"\.jxl$|\.JXL$";
                                        string replacement = ".jpg";
                                        string jpgPath = Regex.Replace(targetPath, pattern, replacement, RegexOptions.IgnoreCase);
                                        jpgPath= jpgPath.GetAvailablePath();
                                        if (IMGConvertor.Convert(targetPath, jpgPath))
                                        {
                                            targetPath.TryDeleteFile();
                                            targetPath = jpgPath;
                                        }
                                    }
                                } 



                                //这里为后续进行HEIC 格式转换 
                                bool isNeedReEncoder = false;
                                // HEIC is judged from the copied file together with the current
                                // extension. This result drives both re-encoding and the PDF
                                // choice below.
                                bool isHeic = ImageConvertor.IMGConvertor.CheckIsHeic(targetPath, extension);
                                // A Live Photo still in "souceJPG" video mode needs re-encoding
                                // when it holds HEIC data.
                                if (item.PhotoKind == 2 && !formatPhotoVideo.Equals("souceGif"))
                                {
                                    if (formatPhotoVideo == "souceJPG" && isHeic)
                                    {
                                        isNeedReEncoder = true;
                                    }
                                }

                                // 选择 非HEIC 但视频的情况
                                if (isHeic && !formatHeic.Equals("heic") && extension.ToLower() == ".heic")
                                {
                                    // HEIC content with a ".heic" extension is also re-encoded
                                    // whenever FormatHeic is anything other than "heic", for
                                    // example "jpg" or "pdf".
                                    isNeedReEncoder = true;
                                }

                                // Heic2Jpg receives the extension, the current target, the base
                                // name and the save folder, and its return value becomes the new
                                // target.
                                if (isNeedReEncoder)
                                {
                                    targetPath = IMGConvertor.Heic2Jpg(extension, targetPath, rename, cache.SaveRecoveryPath);
                                }


                                //raw支持
                                bool isNeedCreatePDF2 = false;
                                // A RAW photo is converted into the same folder under the base
                                // name plus "." plus FormatRaw. The RAW copy is deleted only when
                                // Convert succeeds, and RAW items never take the PDF branch.
                                if (item.IsRAW)
                                {
                                    var tempPath = Path.Combine(Path.GetDirectoryName(targetPath), rename + "." + parameter.FormatRaw);
                                    tempPath = tempPath.GetAvailablePath();
                                    if (IMGConvertor.Convert(targetPath, tempPath))
                                    {
                                        targetPath.TryDeleteFile();
                                        targetPath = tempPath;
                                    }
                                }
                                else if (item.PhotoKind == 2)
                                {
                                    // A Live Photo becomes a PDF only in "souceGif" mode, when it
                                    // was re-encoded and FormatHeic is "pdf".
                                    if (formatPhotoVideo.Equals("souceGif"))
                                    {
                                        if (isNeedReEncoder && formatHeic.Equals("pdf"))
                                        {
                                            isNeedCreatePDF2 = true;
                                        }
                                    }
                                } 
                                else if (!CheckIsVideo(extension) && format.Equals("pdf") && !isHeic)
                                {
                                    // A non-Live, non-RAW file that is neither a video nor HEIC is
                                    // wrapped in a PDF when FormatPhoto is "pdf".
                                    isNeedCreatePDF2 = true;
                                }
                                else if (isHeic && formatHeic.Equals("pdf"))
                                {
                                    // HEIC content goes to PDF when FormatHeic is "pdf". Because
                                    // the earlier branch already re-encoded it, JPGToPDF reads the
                                    // converted file at the current target.
                                    isNeedCreatePDF2 = true;
                                }

                                if (isNeedCreatePDF2)
                                {
                                   // On success, JPGToPDF replaces both targetPath and extension
                                   // through ref. On failure it leaves targetPath on the image.
                                   JPGToPDF(ref targetPath, ref extension);
                                }

                                // For a Live Photo .mov, the caller's callback does the merge. A
                                // result other than "true" (any case) records the item as failed;
                                // otherwise the path is reported and counted.
                                if (item.PhotoKind == 2 || formatPhotoVideo == ".mp4")
                                {
                                    //针对动态图片 导出Live Photo
                                    if (extension.ToLower().Equals(".mov"))
                                    {
                                        object mergeparams = action.Invoke(targetPath, item.PhotoKind == 2);

                                        if (mergeparams?.ToString().ToLower() != "true")
                                        {
                                            ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(item.Name);
                                        }
                                        else
                                        {
                                            OnGetFilePathEvent(targetPath);
                                            SuccessCount++;
                                        }
                                    }

                                }

                             
                                // This point is reached for every successful copy, including the
                                // Live Photo videos handled just above.
                                OnGetFilePathEvent(targetPath);


                                SuccessCount++;
                                #endregion

                                #region 保持创建日期
                                // The creation time is applied last, so it lands on the final file
                                // after any JXL, HEIC, RAW or PDF conversion.
                                if (isKeepCreateTime && File.Exists(targetPath))
                                {

                                    DateTime dateTime = item.CreatTime.GetDateTimeFromTimeStamp2001();


                                    // 修改文件属性
                                    FileInfo fileInfo = new FileInfo(targetPath);
                                    fileInfo.CreationTime = dateTime;



                                }
                                #endregion

                            }
                            else
                            {
                                //当磁盘空间不足的时候跳过全部等下所有文件
                                if (state == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                                {
                                    // When the disk is full, IsSkip is set and every item in the
                                    // list, including ones already exported, is recorded as failed
                                    // by BackupPath with the no-space code. The break leaves only
                                    // this item's source loop, so the outer loop goes on and marks
                                    // the remaining items as skipped.
                                    IsSkip = true;
                                    OnDiskSpaceException();
                                    for (int j = 0; j < photoList.Count; j++)
                                    {
                                        ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(photoList[j].BackupPath, 
                                            "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                    }
                                    break;
                                }
                                // Any other copy error is recorded by item name, and processing
                                // moves on to the next source.
                                ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(item.Name);
                            }
                        }
                        else
                        {
                            LogMessager.WriteWarn("export photo is not exists: " + sourcePath);
                        }
                    }
                    #endregion
                }
                // Progress advances once per item, not once per source file.
                CurrCount++;
                OnRecoveryCountProgress();
            }
            #endregion
            // Failures are computed as TotalCount minus SuccessCount, not counted one by one.
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            // IsSkip is cleared so that a later export run is not skipped from the start.
            IsSkip = false;
            return true;
        }

        bool CheckIsVideo(string suffix)
        {
            // The test is a substring search in this list, so ".MOV" lowers to ".mov" and matches
            // "*.mov;", while ".jpg" gives false. A null suffix throws.
            string videos = "*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;*.webm;*.vob;*.swf;*.mpg;*.ogv;*.3gp;";
            if (videos.Contains(suffix.ToLower()))
                return true;
            return false;
        }


        /// <summary>
        /// 获取需要导出的照片
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isDownloadOrgn"></param>
        /// <param name="isLivePhotoOrigenal"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        List<string> GetExportPhotoList(PhotoModel item, bool isDownloadOrgn, bool isLivePhotoOrigenal, string format)
        {
            // 备份文件中的照片路径
            var backupPath = item.BackupPath;
            // Sources are collected in order. Adjusted versions come first, then the original or
            // thumbnail when requested or when nothing else was found.
            List<string> sourcePaths = new List<string>();
            //导出调整前照片
            if (item.AdjustmentsList != null && item.AdjustmentsList.Count > 0)
            {
                // With Live Photo originals requested, adjustment keys whose FilePath ends in
                // .mov, .jpg or .heic are added in dictionary order. This stops once at least one
                // video and one still have been seen.
                if (isLivePhotoOrigenal)
                {
                    bool hasVideo = false;
                    bool hasPhoto = false;
                    foreach (var itemV in item.AdjustmentsList)
                    {
                        if (itemV.Value.FilePath.ToLower().EndsWith(".mov"))
                        {
                            hasVideo = true;
                            sourcePaths.Add(itemV.Key);
                        }
                        else if (itemV.Value.FilePath.ToLower().EndsWith(".jpg") || itemV.Value.FilePath.ToLower().EndsWith(".heic"))
                        {
                            hasPhoto = true;
                            sourcePaths.Add(itemV.Key);
                        }

                        if (hasPhoto && hasVideo)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    string temp = "";

                    #region 导出视频
                    // For an item that has a video format but is not a plain video, the mode picks
                    // the entry. Any mode other than "souceJPG" prefers the FullSizeRender.mov
                    // entry, and "souceJPG" prefers FullSizeRender.jpg or .heic. If neither is
                    // found, the first entry is used.
                    if (item.IsVideoFormat && !item.IsVideo)
                    {
                        if (format != "souceJPG")
                        {
                            var val = item.AdjustmentsList.FirstOrDefault(p =>
                            {
                                bool isMatch = false;
                                if (p.Value != null)
                                {
                                    if (p.Value.FilePath.ToLower().Contains("/fullsizerender.mov"))
                                    {
                                        isMatch = true;
                                    }
                                }
                                return isMatch;
                            });
                            temp = val.Key;
                            if (string.IsNullOrEmpty(temp))
                            {
                                val = item.AdjustmentsList.FirstOrDefault();
                                temp = val.Key;
                            }
                        }
                        else
                        {
                            var val1 = item.AdjustmentsList.FirstOrDefault(p =>
                            {
                                return p.Value.FilePath.ToLower().Contains("/fullsizerender.jpg")
                                || p.Value.FilePath.ToLower().Contains("/fullsizerender.heic");
                            });
                            temp = val1.Key;
                            if (string.IsNullOrEmpty(temp))
                            {
                                val1 = item.AdjustmentsList.FirstOrDefault();
                                temp = val1.Key;
                            }
                        }

                        // If the chosen key is not an existing file, the first existing key is
                        // taken instead. If none exist, temp holds the last key and is still
                        // added.
                        if (!File.Exists(temp))
                        {
                            foreach (var iml in item.AdjustmentsList)
                            {
                                temp = iml.Key;
                                if (File.Exists(temp))
                                    break;
                            }
                        }
                        sourcePaths.Add(temp);
                    }
                    #endregion
                    else
                    {
                        // All other items use the FullSizeRender still image, with the same
                        // first-entry and first-existing-file fallbacks.
                        var val2 = item.AdjustmentsList.FirstOrDefault(p =>
                        {
                            return p.Value.FilePath.ToLower().Contains("/fullsizerender.jpg")
                            || p.Value.FilePath.ToLower().Contains("/fullsizerender.heic");
                        });
                        string temp2 = val2.Key;
                        if (string.IsNullOrEmpty(temp2))
                        {
                            val2 = item.AdjustmentsList.FirstOrDefault();
                            temp2 = val2.Key;
                        }
                        if (!File.Exists(temp2))
                        {
                            foreach (var ss in item.AdjustmentsList)
                            {
                                temp2 = ss.Key;
                                if (File.Exists(temp2))
                                    break;
                            }
                        }
                        sourcePaths.Add(temp2);
                    }
                }

            }

            //导出原始照片
            if (isDownloadOrgn || sourcePaths.Count == 0)
            {
                // The original backup file is added when requested, or when no adjusted source was
                // chosen. For a video-format item, it is left out only in "souceJPG" mode without
                // Live Photo originals.
                if (item.IsVideoFormat && !item.IsVideo)
                {

                    if (format != "souceJPG" || isLivePhotoOrigenal)
                    {
                        sourcePaths.Add(backupPath);
                    }

                    if (format == "souceGif" || format == "souceJPG")
                    {
                        // In "souceGif" and "souceJPG" modes a still is added as well.
                        // BackupThumbRealPath is used when it starts with a drive letter, colon
                        // and backslash; otherwise BackupThumbnailPath is used.
                        if (Regex.IsMatch(item.BackupThumbRealPath, @"^[A-Za-z]{1}:\\"))
                        {
                            sourcePaths.Add(item.BackupThumbRealPath);
                        }
                        else
                        {
                            sourcePaths.Add(item.BackupThumbnailPath);
                        }
                    }
                }
                else
                {
                    sourcePaths.Add(backupPath);
                }
            }
            return sourcePaths;
        }


        /// <summary>
        /// 当图片保存格式为pdf的时候，将图片转化为pdf格式
        /// </summary>
        /// <param name="targetPath"></param>
        private void JPGToPDF(ref string targetPath, ref string @extension)
        {
            // A missing image returns at once, leaving targetPath and extension unchanged.
            if (!File.Exists(targetPath))
            {
                return;
            }
            string path = targetPath;
            // Only the extension is swapped, for example "IMG_1.jpg" becomes "IMG_1.pdf". A name
            // without a dot gets ".pdf" appended.
            if (targetPath.LastIndexOf(".") > 0)
            {
                targetPath = targetPath.Substring(0, targetPath.LastIndexOf(".") + 1) + "pdf";
            }
            else
            {
                targetPath = targetPath + ".pdf";
            }
            // The swapped path only supplies the base name. The real PDF path comes from
            // CommonSaveFilePath with ".pdf".
            string name = Tools.CorrectFileName(Tools.TryGetFileNameWithoutExtension(targetPath, true));
            string sourceFileName = name + @extension;
            var cache = RecoveryCaches.CreateInstence();
            targetPath = cache.CommonSaveFilePath(name, ".pdf", true);

            // The page is A4 (595 by 842 points) with 10-point margins on every side.
            Document document = new Document(PageSize.A4);
            document.SetMargins(10, 10, 10, 10);
            // The PDF file is created before the writer opens. An open failure is only logged, and
            // the image step below still runs.
            FileStream fileStream = new FileStream(targetPath, FileMode.Create);
            try
            {
                PdfWriter writer = PdfWriter.GetInstance(document, fileStream);
                writer.StrictImageSequence = true;
                document.Open();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Open PDF Document Exception.\n\r" + ex.Message);
            }

            try
            {
                System.Drawing.Image img = System.Drawing.Image.FromFile(path);
                iTextSharp.text.Image pdfImg = iTextSharp.text.Image.GetInstance(File.ReadAllBytes(path));
                // Portrait images are scaled so their height is 765 points, and the rest so their
                // width is 575 points. For example, 3024x4032 gives 765/4032 ≈ 0.19, drawn at 19%
                // as about 574x765. A 4032x3024 image gives about 14%, or 575x431.
                if (pdfImg.Height > pdfImg.Width)
                {
                    float temporaryImg = 765 / pdfImg.Height;          // 通过比例对比计算出与A4纸高比例后缩放   
                    pdfImg.ScalePercent(temporaryImg * 100f);          // 压缩A4纸目标大小，预留出10mm的边距
                }
                else
                {
                    float temporaryImg = 575 / pdfImg.Width;
                    pdfImg.ScalePercent(temporaryImg * 100f);
                }
                document.Add(pdfImg);
                document.Close();

                img.Dispose();

                // The source image is deleted and the extension set to ".pdf" only after the
                // document has been closed.
                ToolsHelper.Tool.Tools.TryDeleteFile(path);
                @extension = ".pdf";

            }
            catch (Exception)
            {
                // On any failure, targetPath points back at the untouched image and the extension
                // stays as it was.
                targetPath = path;
            }

        }

        /// <summary>
        /// 获取调整模式下的图片
        /// </summary>
        /// <param name="itemModel"></param>
        /// <param name="sourcePath"></param>
        /// <param name="suffix"></param>
        string GetNewJpgPath(PhotoModel itemModel, string sourcePath, ref string suffix)
        {
            // Returns the still image that belongs to a Live Photo .mov. The suffix is changed
            // only when the large HEIC thumbnail is chosen, and an empty string means nothing
            // usable was found.
            string newJpgPath = "";
            if (!string.IsNullOrEmpty(sourcePath) && itemModel.AdjustmentsList != null && itemModel.AdjustmentsList.Count > 0)
            {
                string photoName = "";
                // Finds the adjustment entry keyed by the source whose FilePath contains ".mov",
                // and keeps its base name. For example, ".../FullSizeRender.mov" gives
                // "FullSizeRender".
                foreach (var kvp in itemModel.AdjustmentsList)
                {
                    if (kvp.Key == sourcePath)
                    {
                        if (kvp.Value != null)
                        {
                            if (kvp.Value.FilePath.ToLower().Contains(".mov"))
                            {
                                photoName = Path.GetFileNameWithoutExtension(kvp.Value.FilePath);
                                break;
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(photoName))
                {
                    // The first entry whose FilePath contains that base name (case-insensitive)
                    // but no ".mov" supplies the key, for example ".../FullSizeRender.jpg".
                    newJpgPath = itemModel.AdjustmentsList.FirstOrDefault(p =>
                    {
                        bool isMatch = false;
                        if (p.Value != null)
                        {
                            string tempValue = p.Value.FilePath.ToLower();
                            if (tempValue.Contains(photoName.ToLower()))
                            {
                                if (!tempValue.Contains(".mov"))
                                {
                                    isMatch = true;
                                }
                            }
                        }

                        return isMatch;
                    }).Key;
                }
            }

            if (!string.IsNullOrEmpty(newJpgPath))
            {
                //判断文件是否存在
                if (!File.Exists(newJpgPath))
                {
                    // A matched key is dropped when no file exists at that path, so the thumbnail
                    // fallback below applies.
                    newJpgPath = "";
                }
            }

            if (string.IsNullOrEmpty(newJpgPath))
            {
                // The fallback prefers the existing large thumbnail, which switches the suffix to
                // ".heic" when isThumbRealHEIC is set, and then the existing small thumbnail.
                if (!string.IsNullOrEmpty(itemModel.BackupThumbRealPath) && File.Exists(itemModel.BackupThumbRealPath))
                {
                    //用大图
                    newJpgPath = itemModel.BackupThumbRealPath;
                    if (itemModel.isThumbRealHEIC)
                    {
                        suffix = ".heic";
                    }
                }
                else if (File.Exists(itemModel.BackupThumbnailPath))
                {
                    //用缩略图
                    newJpgPath = itemModel.BackupThumbnailPath;
                }
            }

            return newJpgPath;
        }

        /// <summary>
        /// 导出缩略图
        /// </summary>
        /// <param name="photosList"></param>
        public bool StartRecoveryThumbnail(List<PhotoModel> photosList)
        {
            LogMessager.WriteInfo("-------Start Recovery Thumbnail--------");
            // Exports each item's BackupThumbnailPath under the item's own name and extension.
            // TotalCount counts all items, but items without an existing thumbnail advance neither
            // the progress nor the success count, so they end up in FailureCount.
            if (photosList == null || photosList.Count == 0)
                return false;
            CurrCount = 0;
            TotalCount = photosList.Count;
            RecoveryCaches cache = RecoveryCaches.CreateInstence();
            // The thumbnail folder must be created before CommonSaveFilePath is used below.
            if (!cache.CreateRecoverExportPath(RecoveryDataEnum.Thumbnail))
            {
                return false;
            }
            #region 循环导出
            for (int i = 0; i < photosList.Count; i++)
            {
                var item = photosList[i];
                if (IsSkip)
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.Name);
                    continue;
                }
                CheckSuspendThread();

                string name = ToolsHelper.Tool.Tools.CorrectFileName(item.Name);
                // When stripping the extension leaves nothing, the whole corrected name is used as
                // the file name.
                string filename = ToolsHelper.Tool.Tools.TryGetFileNameWithoutExtension(name, true);
                if (string.IsNullOrEmpty(filename))
                {
                    filename = name;
                }

                // The extension comes from the item's name or path, not from the thumbnail file.
                var extension = item.Name.TryGetExtension();
                if (string.IsNullOrEmpty(extension)) extension = item.Path.TryGetExtension();

                var exportPath = cache.CommonSaveFilePath(filename, extension, true);

                string sourcePath = item.BackupThumbnailPath;
                if (!string.IsNullOrEmpty(sourcePath) && File.Exists(sourcePath))
                {
                    int state = ToolsHelper.Tool.Tools.TryCopyFile(sourcePath, exportPath);
                    if (state != 0)
                    {
                        //当磁盘空间不足的时候跳过全部等下所有文件
                        if (state == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            // The break here leaves the item loop itself, so later items are
                            // neither exported nor marked skipped. IsSkip also stays set after
                            // this method returns.
                            IsSkip = true;
                            OnDiskSpaceException();
                            for (int j = 0; j < photosList.Count; j++)
                            {
                                ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(photosList[j].BackupPath,
                                    "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                        ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(item.Name);
                    }
                    else
                    {
                        OnGetFilePathEvent(exportPath);
                        SuccessCount++;
                    }
                    CurrCount++;
                    OnRecoveryCountProgress();
                }
            }

            #endregion
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        /// <summary>
        /// 导出照片中的视频
        /// </summary>
        /// <param name="photoItems"></param>
        public bool StartRecoveryPhotosVideo(
            List<PhotoModel> photoItems
            , (string fomat, bool isKeepCreateTime, bool isDateNameFile) action)
        {
            // The tuple carries the target format (with its dot, for example ".mp4"), the
            // keep-time flag and the date-naming flag. It is plain data, not a callback.
            LogMessager.WriteInfo("-------Start Recovery Photo Video--------");
            var photoList = GetRecoverPhotoData(photoItems);
            if (photoList == null || photoList.Count == 0)
                return false;
            CurrCount = 0;
            TotalCount = photoList.Count;
            RecoveryCaches cache = RecoveryCaches.CreateInstence();

            // The photo-video folder must be created before target paths are built.
            if (!cache.CreateRecoverExportPath(RecoveryDataEnum.PhotosVideo))
            {
                return false;
            }

            for (int i = 0; i < photoList.Count; i++)
            {
                var item = photoList[i];
                if (IsSkip)
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.Name);
                    continue;
                }
                CheckSuspendThread();
                string name = ToolsHelper.Tool.Tools.CorrectFileName(item.Name);
                string filename = ToolsHelper.Tool.Tools.TryGetFileNameWithoutExtension(name, true);
                if (string.IsNullOrEmpty(filename))
                {
                    filename = name;
                }

                // Either branch overwrites the name computed just above. Date naming uses the
                // 14-digit form; otherwise the extension is stripped from the corrected name.
                if (action.isDateNameFile)
                {
                    filename = item.CreatTime.GetDateTimeFromTimeStamp2001().ToString("yyyyMMddHHmmss");
                }
                else
                {
                    filename = Path.GetFileNameWithoutExtension(name);
                }

                // 目标路径
                var extension = item.Name.TryGetExtension();
                // The extension comes from the item's name, or from its path when the name has
                // none. The copy keeps it even when conversion follows.
                if (string.IsNullOrEmpty(extension)) extension = item.Path.TryGetExtension();

                OnTransferingFileNameEvent(name);
                var exportPath = cache.CommonSaveFilePath(filename, extension, true);

                // 备份文件中的照片路径
                var backupPath = item.BackupPath;
                if (!string.IsNullOrEmpty(backupPath) && File.Exists(backupPath))
                {
                    // The BackupPath file is copied as-is first; conversion then works on the copy
                    // in the export folder.
                    int state = ToolsHelper.Tool.Tools.TryCopyFile(backupPath, exportPath);

                    #region 类型转换Convert to Other Video Format. mp4 | source
                    if (state != 0)
                    {
                        //当磁盘空间不足的时候跳过全部等下所有文件
                        if (state == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            IsSkip = true;
                            OnDiskSpaceException();
                            for (int j = 0; j < photoList.Count; j++)
                            {
                                ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(photoList[j].BackupPath,
                                    "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            // As with thumbnails, the break ends the item loop, and IsSkip stays
                            // set after return.
                            break;
                        }
                        ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(item.Name);
                    }
                    else
                    {
                        // Conversion runs only for ".mp4" with a source that is not already .mp4.
                        // Creation time is set only when ConvertMediaFiles succeeds and the flag
                        // is on.
                        if (action.fomat == ".mp4")
                        {
                            if (extension?.ToLower() != ".mp4")
                            {
                                VideoConverter videoConverter = new VideoConverter();
                                if (videoConverter.ConvertMediaFiles(exportPath))
                                {
                                    // 设置视频时间
                                    if (action.isKeepCreateTime)
                                    {
                                        videoConverter.SetVideoCreateTime(photoList[i].CreatTime.GetDateTimeFromTimeStamp2001());
                                    }

                                    MediaFile media = videoConverter.CreateConvertInfo(exportPath);
                                    videoConverter.ConverterSingleMedia(exportPath, media, ".mp4");
                                }
                            }
                        }

                        // The copy is reported and counted as a success whether or not any
                        // conversion ran.
                        OnGetFilePathEvent(exportPath);
                        SuccessCount++;
                    }
                    #endregion

                    CurrCount++;
                    OnRecoveryCountProgress();
                }
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        /// <summary>
        /// This override has nothing to release; the body is empty.
        /// </summary>
        public override void CleanCachesData()
        {
        }


    }

    /// <summary>
    /// 导出图片参数
    /// </summary>
    public class PhotoRecoveryParameter
    {
        /// <summary>
        /// The list is trimmed by GetRecoverPhotoData before export, so unregistered non-iCloud
        /// runs see at most FreeItem photos.
        /// </summary>
        public List<PhotoModel> Photos { get; set; }

        public bool IsKeepCreateTime { get; set; }
        /// <summary>
        /// Adds the original backup file as a source alongside any adjusted version.
        /// </summary>
        public bool IsDownloadOrgin { get; set; }
        /// <summary>
        /// Exports every Live Photo adjustment video and still found, instead of a single chosen
        /// file.
        /// </summary>
        public bool IsLivePhotoOrgin { get; set; }

        public bool IsDateNameFile { get; set; }
        /// <summary>
        /// Sets the creation time of a file that already exists at the target before the copy.
        /// </summary>
        public bool IsSavePhotoSetting { get; set; }

        /// <summary>
        /// Only the value "pdf" has an effect: it wraps non-video, non-HEIC images in a PDF.
        /// </summary>
        public string FormatPhoto { get; set; }
        /// <summary>
        /// The value is compared after its dots are removed, against "mp4", "m4v", "souceGif",
        /// "highGif" and "souceJPG".
        /// </summary>
        public string FormatPhotoVideo { get; set; }
        /// <summary>
        /// "heic" keeps HEIC files as they are, "pdf" converts them and then wraps them in a PDF,
        /// and any other value re-encodes them through Heic2Jpg.
        /// </summary>
        public string FormatHeic { get; set; }
        /// <summary>
        /// Convert jxl format
        /// </summary>
        public string FormatJxl { get; set; }
        /// <summary>
        /// Appended after an added dot to form the RAW output name. The default is ".jpg".
        /// </summary>
        public string FormatRaw { get; set; } = ".jpg";
    }
}
