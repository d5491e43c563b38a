using System.Linq;
using System.Data.SQLite;
using System.IO;
using ToolsHelper.BackupTools;
using ToolsHelper.SysLog;
using System.Data.Common;
using SqliteDAO.Utility;
using SqliteDAO.DataType;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Door class insteading of file operate
    /// </summary>
    public  class AppDocumentDataDAL : AbstractData
    {
        /// <summary>
        /// Show local member can recycle bin data,file copy from iphone backup file path.
        /// </summary>
        /// <param name="backupPath"></param>
        public AppDocumentDataDAL(string backupPath)
        {
            // ManifestManager is a shared instance, so the manifest is read only once per backup.
            // Later constructors reuse the loaded file list.
            ManifestManager manigeManager = ManifestManager.CreateInstence();
            if (manigeManager.MbFileModelList == null || manigeManager.MbFileModelList.Count == 0
                || manigeManager.BackUpFolder != backupPath)
            {
                // The Manifest.db rows are loaded only when that file exists in the backup folder.
                // Otherwise ReadManifestDataBase works from the backup folder alone.
                if (File.Exists(Path.Combine(backupPath, "Manifest.db")))
                {
                    manigeManager.MbFileList = ReadManifestDB(backupPath);
                }
                else
                {
                    manigeManager.MbFileList = null;
                }
                // BackUpFolder must be set before ReadManifestDataBase, which reads from that
                // folder.
                manigeManager.BackUpFolder = backupPath;
                manigeManager.ReadManifestDataBase();
            }
        }
    }
}
