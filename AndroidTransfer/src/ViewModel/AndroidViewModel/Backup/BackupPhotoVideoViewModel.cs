/*
 * Collects videos from the backup's camera-roll database and copies them into a temporary folder
 * for transfer. StartAnalysis opens PhotoDataDAL, either from the iCloud9 cache-tool path or from
 * the backup folder, and runs the query. PhotoDAL_AnalysisProgressEvent keeps videos in
 * photoVideoList and passes every other photo on through AnalysisPhotoEvent, so a listener can
 * gather photos from the same pass. After the query, AnalysisPhotoCompleteEvent fires and the menu
 * item's flags are set from the video count. GetTransferData then copies each kept video to a
 * folder under the system temp path and returns the new paths.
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
using System.Windows;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.AndroidViewModel.Backup
{
    public class BackupPhotoVideoViewModel : BackupViewModelBase
    {
        /// <summary>照片访问层</summary>
        public PhotoDataDAL PhotoDAL;
        /// <summary>
        /// 发送照片模型的事件
        /// </summary>
        public event Action<PhotoModel> AnalysisPhotoEvent;

        /// <summary>
        /// 解析完成的事件
        /// </summary>
        public event Action AnalysisPhotoCompleteEvent;

        /// <summary>
        /// 保存视频路径的列表
        /// </summary>
        private List<PhotoModel> photoVideoList = new List<PhotoModel>();

        /// <summary>
        /// 视频备份ViewModel
        /// </summary>
        /// <param name="itemModel"></param>
        public BackupPhotoVideoViewModel(MenuItemModel itemModel) : base(itemModel)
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
                    PhotoDAL = new PhotoDataDAL(info.SourceiOSVersion, backupPath);
                    bool innerFlag = false;
                    
                    #region DFU恢复的备份, pendingList模式
                    // For iCloud9 backups the camera-roll database path comes from the cache tool,
                    // which is first set up with the backup folder.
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
                    else
                    {
                        innerFlag = PhotoDAL.InitNormalDataBase(backupPath);
                    }
                    #endregion
                    // Photos and videos reach the handler only while QueryDataBaseData runs; the
                    // handler is removed right after.
                    if (innerFlag)
                    {
                        PhotoDAL.AnalysisProgressEvent += PhotoDAL_AnalysisProgressEvent;
                        innerFlag = PhotoDAL.QueryDataBaseData();
                        PhotoDAL.AnalysisProgressEvent -= PhotoDAL_AnalysisProgressEvent;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Reached whether analysis succeeded, found nothing or threw, since exceptions above
            // are caught and discarded, so listeners of AnalysisPhotoCompleteEvent are told on
            // every path. Unlike the message view, IsSelected is not set here.
            menuItem.IsLoadComplete = true;
            AnalysisPhotoCompleteEvent?.Invoke();
            menuItem.CountVisibiliy = Visibility.Visible;
            if (photoVideoList.Count > 0)
            {
                menuItem.IsBtnEnabled = true;
                menuItem.IsHasData = true;
            }
            else
            {
                menuItem.IsHasData = false;
                menuItem.IsBtnEnabled = false;
            }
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
            List<object> photoVideoTmp = new List<object>();
            // The temp folder is named after the menu item and cleared first. If the delete fails,
            // the old folder is reused. A name already taken there gets a unique suffix before
            // CopyTo.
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
            foreach (var photo in photoVideoList)
            {
                // Files missing on disk are reported to the skip collection under the item's name
                // and left out of the result.
                if (!File.Exists(photo.BackupPath))
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(photo.Name, LanguageResManager.GetResourceValue("SkipData_FileNotExists"));
                    continue;
                }
                if (string.IsNullOrEmpty(photo.Name))
                {
                    // A nameless item gets a 32-hex-digit Guid name, which is stored back on the
                    // model.
                    photo.Name = Guid.NewGuid().ToString("N");
                }
                string tempPath = Path.Combine(photoTempPath, photo.Name);
                // For example, if clip.MOV was already copied, this one becomes clip_<32 hex
                // digits>.MOV.
                if (File.Exists(tempPath))
                    tempPath = Path.Combine(photoTempPath, Path.GetFileNameWithoutExtension(photo.Name) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(photo.Name));
                try
                {
                    new FileInfo(photo.BackupPath).CopyTo(tempPath);
                    photoVideoTmp.Add(tempPath);
                }
                catch (Exception ex)
                {
                    // A failed copy puts the destination path on the restart manager's failed
                    // list, and the video is left out of the returned paths.
                    TransferRestartManager.GetInstance().AddFailedData(8, tempPath);
                    continue;
                }
            }
            return photoVideoTmp;
        }
        /// <summary>
        /// 解析到照片时，保存视频，其余照片通过事件转发
        /// </summary>
        /// <param name="photoItem"></param>
        void PhotoDAL_AnalysisProgressEvent(PhotoModel photoItem)
        {
            // Items without a backup path are dropped before either branch, so they are neither
            // added nor forwarded.
            if (string.IsNullOrEmpty(photoItem.BackupPath))
                return;
            if (photoItem.IsVideo)
            {
                photoVideoList.Add(photoItem);
                // CountNumber counts only videos; forwarded photos do not change this menu item.
                menuItem.CountNumber++;
            }
            else
            {
                AnalysisPhotoEvent?.Invoke(photoItem);
            }
        }
    }
}
