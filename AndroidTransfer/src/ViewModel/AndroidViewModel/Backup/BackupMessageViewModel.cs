/*
 * Reads SMS conversations from the backup at ProgramCaches.analysisPath and turns them into
 * transfer entries. StartAnalysis builds an SMSDataDAL and opens its databases, either from the
 * iCloud9 cache-tool paths or from the backup folder. It then runs the query while
 * SMSDAL_AnalysisProgressEvent collects each conversation into messgaeList and raises the menu
 * item's count. The menu item's flags are set from that list when analysis ends. StopAnalysis can
 * flag the DAL to skip while a query runs, and GetTransferData later converts the collected
 * conversations.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.APKModelConvert;
using AndroidTransfer.Utilities.TransferReStart;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using ToolsHelper.Tool;
namespace AndroidTransfer.ViewModel.AndroidViewModel.Backup
{
    /// <summary>
    /// 备份信息
    /// </summary>
    public class BackupMessageViewModel : BackupViewModelBase
    {
        /// <summary>短信表数据库访问层</summary>
        public SMSDataDAL SMSDAL;

        /// <summary>
        /// 保存所有检测到的短信
        /// </summary>
        private List<SMSChatModel> messgaeList = new List<SMSChatModel>();
        /// <summary>
        /// 短信备份ViewModel
        /// </summary>
        /// <param name="itemModel"></param>
        public BackupMessageViewModel(MenuItemModel itemModel) : base(itemModel)
        {
        }

        /// <summary>
        /// 开始短信数据库解析
        /// </summary>
        public override void StartAnalysis()
        {
            try
            {
                var backupPath = ProgramCaches.analysisPath;
                // Without an existing folder nothing is opened and the list stays empty, so the
                // menu item ends up marked as having no data.
                if (!string.IsNullOrEmpty(backupPath) && System.IO.Directory.Exists(backupPath))
                {
                    var info = InfoHelpSingle.CreateInstence();
                    SMSDAL = new SMSDataDAL(info.SourceiOSVersion, backupPath);
                    bool innerFlag = false;
                 
                    #region DFU恢复模式的备份
                    // For iCloud9 backups the database paths come from the cache tool, which must
                    // be set up with the backup folder before GetSMSDBPath is called.
                    if (info.IsiCloud9Backup)
                    {
                        var cacheTool = Utilities.NewiCloud.CachesFileTool.getInstence();
                        cacheTool.InitDownloadConfig(backupPath);

                        SMSDAL.isiCloud9 = true; 
                        SMSDAL.FromiCloudBackup = true;
                        //高版本的pendinglist文件都在iCloud的备份路径下, 需要将该路径传递到de对象中
                        SMSDAL.iCloudLocalPath = backupPath;
                       
                        var filePathDict = cacheTool.GetSMSDBPath(); ;
                        innerFlag = SMSDAL.InitDFUDataBase(filePathDict);
                    }
                    else
                    {
                        SMSDAL.FromiCloudBackup = info.IsiCloudBackup;
                        innerFlag = SMSDAL.InitNormalDataBase(backupPath);
                    }
                    #endregion
                    if (innerFlag)
                    {
                        // The handler is attached only around the query and CreateSMSAllData, so
                        // conversations reach messgaeList only while those two calls run.
                        SMSDAL.AnalysisProgressEvent += SMSDAL_AnalysisProgressEvent;
                        innerFlag = SMSDAL.QueryDataBaseData();
                        SMSDAL.CreateSMSAllData();
                        SMSDAL.AnalysisProgressEvent -= SMSDAL_AnalysisProgressEvent;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Any exception above is caught and discarded, so these flags are set on every path.
            // HasData depends on the number of conversations collected, not on CountNumber.
            menuItem.IsLoadComplete = true;
            if (messgaeList.Count > 0)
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
        /// <summary>
        /// 终止短信数据库解析
        /// </summary>
        public override void StopAnalysis()
        {
            if (SMSDAL != null)
                SMSDAL.IsSkip = true;
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public override List<object> GetTransferData()
        {
            List<object> Messagetmp = new List<object>();
            // Yields one HttpThreadsEntity per conversation; before analysis, or when nothing was
            // found, the result is empty.
            foreach (var item in messgaeList)
            {
                HttpThreadsEntity msgModel = APKModelConvertHelper.ConvertToMessage(item);

                Messagetmp.Add(msgModel);
            }
            return Messagetmp;
        }
        /// <summary>
        /// 短信解析事件
        /// </summary>
        /// <param name="contactItem"></param>
        void SMSDAL_AnalysisProgressEvent(SMSChatModel contactItem)
        {
            menuItem.CountVisibiliy = Visibility.Visible;
            messgaeList.Add(contactItem);
            // CountNumber counts messages, not conversations: two conversations of 3 and 5
            // messages add 8 here while the list grows by 2.
            menuItem.CountNumber += contactItem.MsgModelList.Count;
        }
    }
}
