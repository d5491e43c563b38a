/*
 * Copies data from a connected device through the IPod wrapper into a PC folder: single files as
 * they are, photos with a HEIC-to-JPG pass, and whole device folders as a zip. The two file
 * methods follow the same steps: create the folder if needed, take the extension from the source
 * path when none is given, pick a name that is not yet taken, raise TransferFileInfoEvent with it,
 * then check the device and the source and copy. The zip method passes DeviceZipClass progress on
 * through CompressProgressEvent while it runs.
 */
using AndroidTransfer.Utilities;
using SyncLibrary;
using SyncLibrary.Transfer.MediaTrans;
using SyncLibrary.Transfer.MediaOperate;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using Microsoft.Win32;

namespace AndroidTransfer.Export
{
    /// <summary>
    /// Copies device files and folders into a PC folder. Each problem is recorded in
    /// ResultDataManager under the caller's original name, not the corrected file name. Every
    /// method returns an CalrivioReturn.ErrorConstants code as int.
    /// </summary>
    public class IOSToAndroidExportIOSDataManager
    {
        /// <summary>
        /// Device handle given to the constructor; when it is null, every export returns NoDevice,
        /// but only after the folder, the name and the progress event have been handled.
        /// </summary>
        IPod _ipod;
        public delegate void TransferFileInfoHandler(string FileName);
        public delegate void TransferResultHandler();
        public delegate void CompressProgressHandler(long fileLength, long copiedsize, int byteCopy);
        public delegate void CopyFileCompletedHandler();
        public event TransferFileInfoHandler TransferFileInfoEvent;
        public event TransferResultHandler TransferResultEvent;
        public event CompressProgressHandler CompressProgressEvent;
        public event CopyFileCompletedHandler CopyFileCompletedEvent;

        /// <summary>
        /// Working folder for HEIC conversion: the Temp subfolder of the RecoverySingle export
        /// path, fixed at construction.
        /// </summary>
        string _tempEHICExportPath  = "";
        public IOSToAndroidExportIOSDataManager(IPod ipod)
        {
            _ipod = ipod;
            var recoveryInstance = RecoverySingle.CreateInstence();
            _tempEHICExportPath = Path.Combine(recoveryInstance.ExportPath, "Temp");
        }
        /// <summary>
        /// ios导出单个文件函数  未转换HEIC为Jpg
        /// </summary>
        public int ExportToPCFromDevice(string sourcePath, string name, string extension,string ExportFolder)
        {
            // The target folder is created on demand before the device is checked, so a missing
            // device can still leave an empty folder behind.
            if (!Directory.Exists(ExportFolder))
            {
                Directory.CreateDirectory(ExportFolder);
            }

            // An empty extension falls back to the source file's own extension, dot included, e.g.
            // a source a.mov gives .mov.
            if (string.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(sourcePath);
            }

            var correctName = Tools.CorrectFileName(name);

            var fileName = correctName + extension;
            var outputFilePath = Path.Combine(ExportFolder, fileName);
            // A name clash gets a numbered suffix starting at 0: if photo.jpg exists, the names
            // tried are photo(0).jpg, photo(1).jpg and so on until one is free.
            if (File.Exists(outputFilePath))
            {
                int index = 0;
                while (true)
                {
                    fileName = correctName + "(" + index + ")" + extension;
                    outputFilePath = Path.Combine(ExportFolder, fileName);
                    if (!File.Exists(outputFilePath))
                    {
                        break;
                    }
                    index++;
                }
            }

            // Listeners get the final file name before the copy starts, even if the device then
            // turns out to be missing or the copy fails.
            if (TransferFileInfoEvent != null)
                TransferFileInfoEvent(fileName);

            if (_ipod == null)
            {
                return (int)CalrivioReturn.ErrorConstants.NoDevice;
            }
            // A missing source file is not treated as an exception: it is recorded with a resource
            // key and the method returns FileNotExisted.
            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                // Stays 0 unless one of the catches below sets an error code.
                int iResult = 0;
                try
                {
                    _ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, outputFilePath);
                }
                catch (IOException ioex)
                {
                    // When HResultPublic yields 112, the failure is treated as a full disk and
                    // NoDiskSpace is returned; any other I/O error gives NoOperate and records the
                    // exception message.
                    if (Tools.HResultPublic(ioex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        iResult = (int)CalrivioReturn.ErrorConstants.NoDiskSpace;
                    }
                    else
                    {
                        iResult = (int)CalrivioReturn.ErrorConstants.NoOperate;
                        ResultDataManager.getInstence().AddFailedToCollection(name, ioex.Message);
                    }
                    LogMessager.WriteInfo("IOSToAndroidExportIOSDataManager ExportToPCFromDevice IOException:" + ioex.Message + "\r\nStackTrace:" + ioex.StackTrace);
                }
                catch (Exception ex)
                {
                    // Any exception that is not an IOException gives NoOperate and is logged with
                    // both the source and the target path.
                    iResult = (int)CalrivioReturn.ErrorConstants.NoOperate;
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, outputFilePath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
                return iResult;
            }
            else
            {
                ResultDataManager.getInstence().AddFailedToCollection(name, "MSG_TranResult_Failed_Not_Existed");
                LogMessager.WriteInfo(fileName + " File not exist, source Path:" + sourcePath);
                return (int)CalrivioReturn.ErrorConstants.FileNotExisted;
            }
        }

        /// <summary>
        /// ios导出单个文件函数专用于导出HEIC文件  并将HEIC文件转换称为Jpg
        /// </summary>
        public int ExportPhotosToPCFromDevice(string sourcePath, string name, string extension, string ExportFolder)
        {
            // Same folder, naming, event and error steps as ExportToPCFromDevice; only the
            // conversion after the copy differs.
            if (!Directory.Exists(ExportFolder))
            {
                Directory.CreateDirectory(ExportFolder);
            }

            if (string.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(sourcePath);
            }

            var correctName = Tools.CorrectFileName(name);

            var fileName = correctName + extension;
            var outputFilePath = Path.Combine(ExportFolder, fileName);
            if (File.Exists(outputFilePath))
            {
                int index = 0;
                while (true)
                {
                    fileName = correctName + "(" + index + ")" + extension;
                    outputFilePath = Path.Combine(ExportFolder, fileName);
                    if (!File.Exists(outputFilePath))
                    {
                        break;
                    }
                    index++;
                }
            }

            if (TransferFileInfoEvent != null)
                TransferFileInfoEvent(fileName);

            if (_ipod == null)
            {
                return (int)CalrivioReturn.ErrorConstants.NoDevice;
            }
            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                int iResult = 0;
                try
                {
                    _ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, outputFilePath);

                    // Conversion runs only if the copy returned without throwing, using the
                    // extension, the copied file, the cleaned name and the temp folder. Its
                    // exceptions reach the same catches, so a conversion error is reported like a
                    // copy error.
                    ToolsHelper.PhotoTool.HEIFHelper.Heic2Jpg(extension,outputFilePath,correctName, _tempEHICExportPath);
                }
                catch (IOException ioex)
                {
                    if (Tools.HResultPublic(ioex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        iResult = (int)CalrivioReturn.ErrorConstants.NoDiskSpace;
                    }
                    else
                    {
                        iResult = (int)CalrivioReturn.ErrorConstants.NoOperate;
                        ResultDataManager.getInstence().AddFailedToCollection(name, ioex.Message);
                    }
                    LogMessager.WriteInfo("ExportToPCFromDevice IOException:" + ioex.Message + "\r\nStackTrace:" + ioex.StackTrace);
                }
                catch (Exception ex)
                {
                    iResult = (int)CalrivioReturn.ErrorConstants.NoOperate;
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, outputFilePath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
                return iResult;
            }
            else
            {
                ResultDataManager.getInstence().AddFailedToCollection(name, "MSG_TranResult_Failed_Not_Existed");
                LogMessager.WriteInfo(fileName + " File not exist, source Path:" + sourcePath);
                return (int)CalrivioReturn.ErrorConstants.FileNotExisted;
            }
        }

        /// <summary>
        /// ios 导出Zip文件
        /// </summary>
        public int ExportZIPToPCFromDevice(string sourcePath, string name, string extension,out string zipPath, string ExportFolder)
        {
            // zipPath stays empty unless compression returns without throwing.
            zipPath = "";
            DeviceZipClass deviceZIP = new DeviceZipClass(_ipod);

            // Unlike in the file methods, name itself is overwritten here, so failures are
            // recorded under the checked name rather than the caller's.
            name = Tools.TryCheckDirNameOrFileName(name, true);
            var fileName = name + extension;
            var outputFilePath = System.IO.Path.Combine(ExportFolder, fileName);
            // The same numbered-suffix search is used; if building the path throws, the candidate
            // uses only the first six characters of the name before the suffix.
            if (System.IO.File.Exists(outputFilePath))
            {
                int index = 0;
                while (true)
                {
                    fileName = name + "(" + index + ")" + extension;
                    try
                    {
                        outputFilePath = System.IO.Path.Combine(ExportFolder, fileName);
                    }
                    catch (Exception)
                    {
                        string newName = name.Substring(0, 6) + "(" + index + ")" + extension;
                        outputFilePath = System.IO.Path.Combine(ExportFolder, newName);
                    }
                    
                    if (!System.IO.File.Exists(outputFilePath))
                    {
                        break;
                    }
                    index++;
                }
            }

            if (TransferFileInfoEvent != null)
                TransferFileInfoEvent(fileName);

            if (_ipod == null)
            {
                return (int)CalrivioReturn.ErrorConstants.NoDevice;
            }

            // A source that is not a device directory returns FileNotExisted without recording
            // anything in ResultDataManager.
            if (_ipod.FileSystem.DirectoryExists(sourcePath))
            {
                int iResult = 0;
                // The progress handler is attached only for this call; both catches fall through
                // to the removal below, so it is detached after an error too. Removal with a new
                // delegate instance works because delegates compare equal by target and method.
                deviceZIP.FileProcessValueEvent += new DeviceZipClass.FileProcessValueHandler(OnFileProcessValueEvent);
                try
                {
                    deviceZIP.CompressDeviceFolderFiles(sourcePath, outputFilePath);

                    zipPath = outputFilePath;
                }
                catch (IOException ioex)
                {
                    if (Tools.HResultPublic(ioex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        iResult = (int)CalrivioReturn.ErrorConstants.NoDiskSpace;
                    }
                    else
                    {
                        iResult = (int)CalrivioReturn.ErrorConstants.NoOperate;
                        ResultDataManager.getInstence().AddFailedToCollection(name, ioex.Message);
                    }

                    LogMessager.WriteInfo("ExportZIPToPCFromDevice IOException:" + ioex.Message + "\r\nStackTrace:" + ioex.StackTrace);
                }
                catch (Exception ex)
                {
                    iResult = (int)CalrivioReturn.ErrorConstants.NoOperate;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, outputFilePath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                }
                deviceZIP.FileProcessValueEvent -= new DeviceZipClass.FileProcessValueHandler(OnFileProcessValueEvent);
                return iResult;
            }
            else
            {
                return (int)CalrivioReturn.ErrorConstants.FileNotExisted;
            }
        }
        /// <summary>
        /// Adapts DeviceZipClass progress to CompressProgressEvent, always passing 0 as the copied
        /// size, so listeners receive only the total length and the bytes of the current step.
        /// </summary>
        private void OnFileProcessValueEvent(long fileLength, int byteCopy)
        {
            if (CompressProgressEvent != null)
                CompressProgressEvent(fileLength, 0, byteCopy);
        }

    }
}
