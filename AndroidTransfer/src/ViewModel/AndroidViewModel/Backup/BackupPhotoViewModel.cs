/*
 * Collects non-video photos from the backup's camera-roll database and copies them into a
 * temporary folder for transfer. StartAnalysis opens PhotoDataDAL from the iCloud9 cache-tool path
 * or the backup folder and runs the query with AnalysisPhotoEvent attached. That handler keeps
 * photos with a backup path in photoList and counts them. AnalysisPhotoCompleteEvent then sets the
 * menu item's flags from that list. GetTransferData copies each photo to a folder under the system
 * temp path, preferring the first adjustment file when it exists, and returns the new paths.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.NewiCloud;
using AndroidTransfer.Utilities.TransferReStart;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ToolsHelper.Tool;
namespace AndroidTransfer.ViewModel.AndroidViewModel.Backup
{
    public class BackupPhotoViewModel : BackupViewModelBase
    {
        /// <summary>照片访问层</summary>
        public PhotoDataDAL PhotoDAL;

        /// <summary>
        /// 保存照片路径的列表
        /// </summary>
        private List<PhotoModel> photoList = new List<PhotoModel>();

        /// <summary>
        /// 保存视频路径的列表
        /// </summary>
        private List<PhotoModel> photoVideoList = new List<PhotoModel>();

        /// <summary>
        /// 照片备份ViewModel
        /// </summary>
        /// <param name="itemModel"></param>
        public BackupPhotoViewModel(MenuItemModel itemModel) : base(itemModel)
        {
        }

        /// <summary>
        /// 开始照片类型数据库解析
        /// </summary>
        public override void StartAnalysis()
        {
            var info = InfoHelpSingle.CreateInstence();
            try
            {
                var backupPath = ProgramCaches.analysisPath;
                if (!string.IsNullOrEmpty(backupPath) && System.IO.Directory.Exists(backupPath))
                {
                    PhotoDAL = new PhotoDataDAL(info.SourceiOSVersion,backupPath);
                    bool innerFlag = false;
                   
                    #region DFU恢复的备份, pendingList模式
                    // iCloud9 backups get the camera-roll database path from the cache tool, which
                    // is set up with the backup folder first.
                    if (info.IsiCloud9Backup)
                    {
                        var cacheTool = CachesFileTool.getInstence();
                        cacheTool.InitDownloadConfig(backupPath);
                        // 获取即将下载的资源文件
                        var filePathDict = cacheTool.GetSingleFileDBPath(FileEnum.CameraRoll, SqliteDAO.Interface.DBTypeEnum.Camera);
                        PhotoDAL = new PhotoDataDAL(info.SourceiOSVersion, backupPath);
                        PhotoDAL.IsiCloud9Backup = true;
                        PhotoDAL.FromiCloudBackup = true;
                        innerFlag = PhotoDAL.InitDFUDataBase(filePathDict);
                    }
                    else{
                        innerFlag = PhotoDAL.InitNormalDataBase(backupPath);
                    }
                    #endregion
                    if (innerFlag)
                    {
                        // AnalysisPhotoEvent is attached only for the query call, so only photos
                        // found during that call are collected.
                        PhotoDAL.AnalysisProgressEvent += AnalysisPhotoEvent;
                        innerFlag = PhotoDAL.QueryDataBaseData();
                        PhotoDAL.AnalysisProgressEvent -= AnalysisPhotoEvent;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Called after the try block, so the flags are set even when opening or querying threw
            // and the exception was discarded.
            AnalysisPhotoCompleteEvent();
        }
        /// <summary>
        /// 终止照片数据库解析
        /// </summary>
        public override void StopAnalysis()
        {
            if (PhotoDAL != null)
                PhotoDAL.IsSkip = true;
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public override List<object> GetTransferData()
        {
            List<object> photoTmp = new List<object>();
            // Same temp-folder rule as for videos: cleared first, reused if the delete fails, and
            // an existing name gets a unique suffix before CopyTo.
            string photoTempPath = Path.Combine(Path.GetTempPath(), menuItem.MenuItemName);
            if (Directory.Exists(photoTempPath))
            {
                try
                {
                    Directory.Delete(photoTempPath, true);
                }
                catch { }
            }

            Directory.CreateDirectory(photoTempPath);
            foreach (var photo in photoList)
            {
                // The existence check is on BackupPath even when an adjustment file is copied
                // instead; a missing BackupPath skips the photo.
                if (!File.Exists(photo.BackupPath))
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(photo.Name, LanguageResManager.GetResourceValue("SkipData_FileNotExists"));
                    continue;
                }
                string ext = ""; string fileName = ""; string backupPath;
                // ext ends up holding the source path to copy, and fileName the extension to give
                // the copy. Example: a photo named IMG_1.HEIC whose first adjustment has an
                // existing key path and a Value.FilePath ending in .JPG copies the key file as
                // IMG_1.JPG. If the key file is missing, BackupPath is copied and the name is
                // unchanged.
                if (photo.AdjustmentsList != null && photo.AdjustmentsList.Count > 0)
                {
                    //第一个元素为对应的缓存图片
                    var item = photo.AdjustmentsList.FirstOrDefault();
                    ext = item.Key;
                    fileName = Path.GetExtension(item.Value.FilePath);
                    //如果缓存图片不存在, 则使用默认路径
                    if (!File.Exists(ext)) { 
                        fileName = "";
                        ext = photo.BackupPath;
                    }
                }
                else
                {
                    ext = photo.BackupPath;
                }
                if (string.IsNullOrEmpty(photo.Name))
                {
                    // Nameless photos get a 32-hex-digit Guid name, which is stored back on the
                    // model.
                    photo.Name = Guid.NewGuid().ToString("N");
                }
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Only the extension of Name is replaced, and the model keeps the new name.
                    photo.Name = Path.GetFileNameWithoutExtension(photo.Name) + fileName;
                }
                //拷贝照片文件到本地
                string tempPath = Path.Combine(photoTempPath, photo.Name);
                // An existing copy with that name gets a Guid suffix; for example, IMG_1.JPG
                // becomes IMG_1_<32 hex digits>.JPG.
                if (File.Exists(tempPath))
                    tempPath = Path.Combine(photoTempPath, Path.GetFileNameWithoutExtension(photo.Name) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(photo.Name));
                try
                {
                    new FileInfo(ext).CopyTo(tempPath);
                    photoTmp.Add(tempPath);
                }
                catch (Exception ex)
                {
                    // On a failed copy the destination path goes to the restart manager's failed
                    // list, and the photo is not returned.
                    TransferRestartManager.GetInstance().AddFailedData(8, tempPath);
                    continue;
                }
            }
            return photoTmp;
        }
        /// <summary>
        /// 解析到照片时，保存非视频的照片
        /// </summary>
        /// <param name="photoItem"></param>
        public void AnalysisPhotoEvent(PhotoModel photoItem)
        {
            // Videos and items without a backup path are ignored; each kept photo adds one to
            // CountNumber.
            if (string.IsNullOrEmpty(photoItem.BackupPath) || photoItem.IsVideo)
                return;
            photoList.Add(photoItem);
            menuItem.CountNumber += 1;
        }
        /// <summary>
        /// Sets the end-of-analysis state: load complete and count shown. With at least one photo
        /// the item becomes enabled, is marked as having data and is selected; otherwise it is
        /// disabled and marked as having no data.
        /// </summary>
        public void AnalysisPhotoCompleteEvent()
        {
            menuItem.IsLoadComplete = true;
            menuItem.CountVisibiliy = Visibility.Visible;
            if (photoList.Count > 0)
            {
                menuItem.IsBtnEnabled = true;
                menuItem.IsHasData = true;
                menuItem.IsSelected = true;
            }
            else
            {
                menuItem.IsHasData = false;
                menuItem.IsBtnEnabled = false;
            }
        }
    }
}
