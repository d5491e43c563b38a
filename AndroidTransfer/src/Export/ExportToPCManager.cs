namespace AndroidTransfer.Export
{
    using AndroidTransfer.Controls;
    using AndroidTransfer.Model;
    using AndroidTransfer.Transfer;
    using AndroidTransfer.Utilities;
    using AndroidTransfer.View.WindowView.Dialog;
    using AndroidTransfer.ViewModel;
    using SyncLibrary.Applications;
    using SyncLibrary.Converter.MediaEntity;
    using SyncLibrary.CPod;
    using SyncLibrary.DeviceManager;
    using SyncLibrary.Transfer.MediaTrans;
    using IPhoneConnector;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using ToolsHelper.PhotoTool;
    using ToolsHelper.RegisterInfo;
    using ToolsHelper.ResultData;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;

    /// <summary>
    /// Builds on ExportBase and overrides its device, directory, ZIP and computer export entry
    /// points; the photo, album, hold-create-time and app exports are extra public methods declared
    /// on this type.
    /// </summary>
    public class ExportToPCManager : ExportBase
    {
        /// <summary>
        /// Temporary HEIC conversion path
        /// </summary>
        private string _tempEHICExportPath = "";

        /// <summary>
        /// Export folder
        /// </summary>
        private string _exportFolder = "";

        /// <summary>
        /// Represents a archiveType.
        /// </summary>
        private IPhoneConnector.ArchiveTypeEnum archiveType;

        /// <summary>
        /// Represents a appManager.
        /// </summary>
        public SyncLibrary.Applications.AppManager appManager;

        /// <summary>
        /// Represents a singleT.
        /// </summary>
        private AndroidTransfer.Transfer.SingleTransfer singleT;

        /// <summary>
        /// Represents a _ipod.
        /// </summary>
        private SyncLibrary.IPod _ipod;


        /// <summary>
        /// Represents a _successCount.
        /// </summary>
        private int _successCount;

        /// <summary>
        /// Represents a _isStopExport.
        /// </summary>
        private bool _isStopExport;

        /// <summary>
        /// Represents a isSkip.
        /// </summary>
        private bool isSkip = false;

        /// <summary>
        /// Represents a copySize.
        /// </summary>
        private long copySize;

        /// <summary>
        /// Represents a totalSize.
        /// </summary>
        private long totalSize;

        /// <summary>
        /// Represents a deleteWindow.
        /// </summary>
        private TransferFastDriveWindow deleteWindow;

        /// <summary>
        /// Represents a deleteItems.
        /// </summary>
        private List<FolderItemViewModel> deleteItems;

        /// <summary>
        /// Represents a isCloseWindow.
        /// </summary>

        private bool isCloseWindow = false;

        /// <summary>
        /// Represents a isDeleting.
        /// </summary>
        private bool isDeleting = false;

        /// <summary>
        /// Represents a CompleteTextBlock.
        /// </summary>
        private TextBlock CompleteTextBlock = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportToPCManager"/> class.
        /// </summary>
        public ExportToPCManager()
        {
            // This constructor leaves _ipod null and ExportFolder empty, and _ipod has no setter.
            // The per-file device exports then return 0 after choosing a name, and the album and
            // app exports return -1. ExportDirToPCFromDevice and ExportZIPToPCFromDevice still
            // work because they fetch the device from ProgramCaches instead of _ipod.
            SuccessCount = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportToPCManager"/> class.
        /// </summary>
        public ExportToPCManager(MenuItemModel menuItemModel)
        {
            SuccessCount = 0;
            // SingleTransfer is a shared instance, so the export path it returns for a category is
            // the same for every manager built for that category.
            singleT = SingleTransfer.GetInstance();
            // The folder depends only on the menu item's category; the public ExportFolder setter
            // can redirect it later, before any export call.
            ExportFolder = singleT.GetExportPath(menuItemModel.ItemCategory);
            RecoverySingle recoverySingle = RecoverySingle.CreateInstence();
            // The temp folder sits under the recovery export path and is passed to every Heic2Jpg
            // call as its working folder.
            _tempEHICExportPath = Path.Combine(recoverySingle.ExportPath, "Temp");

            // Created up front, so the photo and album exports can hand the folder to Heic2Jpg
            // without checking for it themselves.
            if (!Directory.Exists(_tempEHICExportPath))
            {
                Directory.CreateDirectory(_tempEHICExportPath);
            }
            // The device is looked up by the menu item's serial number. If the lookup gives null,
            // the exports that use _ipod end early, with 0 or -1 depending on the method.
            _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportToPCManager"/> class.
        /// </summary>
        public ExportToPCManager(MenuItemModel menuItemModel, SyncLibrary.IPod ipod)
        {
            SuccessCount = 0;
            // Same setup as the serial-number constructor, but the caller supplies the device
            // object directly and no CIPodManager lookup is made.
            _ipod = ipod;
            singleT = SingleTransfer.GetInstance();
            ExportFolder = singleT.GetExportPath(menuItemModel.ItemCategory);
            RecoverySingle recoverySingle = RecoverySingle.CreateInstence();
            _tempEHICExportPath = Path.Combine(recoverySingle.ExportPath, "Temp");
            if (!Directory.Exists(_tempEHICExportPath))
            {
                Directory.CreateDirectory(_tempEHICExportPath);
            }
        }
        /// <summary>
        /// raise filename
        /// </summary>
        public event TransferFileInfoHandler TransferFileInfoEvent;

        /// <summary>
        /// Handlers receive the file name chosen for the PC copy, including any "(n)" suffix. The
        /// app export passes its name without the extension.
        /// </summary>
        public delegate void TransferFileInfoHandler(string FileName);

        /// <summary>
        /// Represents a copy file completed event.
        /// </summary>
        public event CopyFileCompletedHandler CopyFileCompletedEvent;

        /// <summary>
        /// No code in this class raises CopyFileCompletedEvent; only the declaration is here.
        /// </summary>
        public delegate void CopyFileCompletedHandler();

        /// <summary>
        /// The null check lets the export methods raise the event whether or not anyone has
        /// subscribed.
        /// </summary>
        public void OnTransferFileInfoEvent(string fileInfo)
        {
            if (TransferFileInfoEvent != null)
            {
                TransferFileInfoEvent(fileInfo);
            }
        }

        /// <summary>
        /// This is the destination folder for most exports. The album methods still create it but
        /// write into their playlistFolder argument instead.
        /// </summary>
        public string ExportFolder
        {
            get
            {
                return _exportFolder;
            }
            set
            {
                _exportFolder = value;
            }
        }

        /// <summary>
        /// Counts successfully exported items on this instance. It is reset by the constructors and
        /// by ExportFastDriveSystemFile, and it is read for the free-count bookkeeping and the
        /// completion message.
        /// </summary>
        public int SuccessCount
        {
            get
            {
                return _successCount;
            }
            set
            {
                _successCount = value;
            }
        }

        public bool IsStopExport
        {
            get
            {
                return _isStopExport;
            }
            set
            {
                _isStopExport = value;
            }
        }

        /// <summary>
        /// Copies one device file into ExportFolder and then sets the PC copy's creation time to
        /// createTime. It returns 0 on success, -2 if the device file is missing, and -10 or -39 if
        /// the copy throws.
        /// </summary>
        public int ExportToPCFromDeviceHoldCreateTime(string sourcePath, string name, string extension, DateTime createTime)
        {
            // The folder is created on demand, so a user who deleted it between exports still gets
            // a valid target.
            if (!Directory.Exists(ExportFolder))
            {
                Directory.CreateDirectory(ExportFolder);
            }
            VideoConverter vc = new VideoConverter();
            if (string.IsNullOrEmpty(ExportFolder))
            {
                return 0;
            }

            // With no extension given, the source's is used. Path.GetExtension keeps the dot, so
            // "/DCIM/IMG_1.HEIC" yields ".HEIC" and the name becomes name + ".HEIC".
            if (string.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(sourcePath);
            }

            // CorrectFileName runs before the extension is added, so only the base name goes
            // through it.
            string correctName = Tools.CorrectFileName(name);
            string fullName = correctName + extension;
            string targetPath = Path.Combine(ExportFolder, fullName);
            // Collision handling starts numbering at 0. If "IMG_1.jpg" exists, "IMG_1(0).jpg" is
            // tried, then "IMG_1(1).jpg", and so on; the first name with no existing file wins,
            // and nothing on the PC is overwritten by name.
            if (File.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    fullName = correctName + "(" + i + ")" + extension;
                    targetPath = Path.Combine(ExportFolder, fullName);
                    if (!File.Exists(targetPath))
                    {
                        break;
                    }

                    i++;
                }
            }
            // Raised before the device checks, so subscribers see the chosen name even when the
            // copy is then skipped or fails.
            OnTransferFileInfoEvent(fullName);

            // With no device, the method returns 0 without copying, recording a failure or
            // counting a success.
            if (_ipod == null)
            {
                return 0;
            }

            // Existence is checked on the device's file system, not the PC's; a missing source
            // goes to the -2 branch below.
            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                int result = 0;
                try
                {
                    // The lines after this call use targetPath right away, to count the item and
                    // stamp its creation time.
                    _ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, targetPath);
                    // The count goes up before the timestamp step. If setting CreationTime throws,
                    // the item is already counted while the method returns -10 and records a
                    // failure.
                    SuccessCount++;
                    // Only a file that now exists at targetPath is stamped; if it is absent, the
                    // item stays counted without a timestamp.
                    if (File.Exists(targetPath))
                    {
                        FileInfo file = new FileInfo(targetPath);
                        file.CreationTime = createTime;
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // HResultPublic value 112 is the one case that shows a confirmation window and
                    // returns -39. RecursionExportItems and similar callers treat -39 as a signal
                    // to stop.
                    if (Tools.HResultPublic(ex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Common_id_13"));
                        // -39 is kept separate from the generic -10 so callers can tell this
                        // failure apart from others.
                        result = -39;
                    }
                    else
                    {
                        result = -10;
                        ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    }

                    // Both IOException branches log here, after the failure entry has been added.
                    LogMessager.WriteInfo("ExportToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    // Any non-IO exception gives -10, and its message is stored as the failure
                    // reason for this item.
                    result = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                }
                return result;
            }
            else
            {
                // The failure is recorded under a resource key rather than a message, matching the
                // "Common_id_13" entries in the catch above.
                ResultDataManager.getInstence().AddFailedToCollection(name, "MSG_TranResult_Failed_Not_Existed");
                {
                    LogMessager.WriteInfo(fullName + " File not exist, source Path:" + sourcePath);
                    return -2;
                }
            }
        }

        /// <summary>
        /// Hold photo media acquisition time
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        /// <param name="createTime"></param>
        /// <returns></returns>
        public int ExportPhotosToPCFromDeviceHoldCreateTime(string sourcePath, string name, string extension, DateTime createTime)
        {
            // Photo export with timestamp: a copy like ExportToPCFromDeviceHoldCreateTime followed
            // by the format conversions chosen in PhotoConfigSingle. The settings are read once
            // per call, so a change takes effect from the next file.
            PhotoConfigSingle pcs = PhotoConfigSingle.CreateInstence();
            if (!Directory.Exists(ExportFolder))
            {
                Directory.CreateDirectory(ExportFolder);
            }
            // One converter per call serves the .mov branch below.
            VideoConverter vc = new VideoConverter();
            if (string.IsNullOrEmpty(ExportFolder))
            {
                return 0;
            }

            if (string.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(sourcePath);
            }

            string correctName = Tools.CorrectFileName(name);
            string fullName = correctName + extension;
            string targetPath = Path.Combine(ExportFolder, fullName);
            if (File.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    fullName = correctName + "(" + i + ")" + extension;
                    targetPath = Path.Combine(ExportFolder, fullName);
                    if (!File.Exists(targetPath))
                    {
                        break;
                    }

                    i++;
                }
            }
            OnTransferFileInfoEvent(fullName);

            if (_ipod == null)
            {
                return 0;
            }

            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                int result = 0;
                try
                {
                    _ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, targetPath);

                    // The comparison is exact and case-sensitive here, so only "jpg" turns on
                    // conversion. Heic2Jpg receives the extension, the target, the base name,
                    // createTime and the temp folder for every file, whatever its type.
                    if (pcs.PhotoFormat.Equals("jpg"))
                    {
                        ToolsHelper.PhotoTool.HEIFHelper.Heic2Jpg(extension, targetPath, correctName, createTime, _tempEHICExportPath);
                    }
                    // The extension is lowercased before comparing, so ".MOV" and ".mov" both
                    // enter the video branch.
                    if (extension.ToLower().Equals(".mov"))
                    {
                        // Media info is built and a conversion started only when ConvertMediaFiles
                        // accepts the copied file.
                        if (vc.ConvertMediaFiles(targetPath))
                        {
                            MediaFile mf = vc.CreateConvertInfo(targetPath);
                            // There is no default case: "souceGif" and any value not listed leave
                            // the copied .mov as it is.
                            switch (pcs.VideoFormat)
                            {
                                case "souceGif":
                                    break;

                                // The mp4 and m4v cases pass mf straight through, without the null
                                // and size check the GIF cases make.
                                case "mp4":
                                    vc.ConverterSingleMedia(targetPath, mf, ".mp4");
                                    break;
                                case "m4v":
                                    vc.ConverterSingleMedia(targetPath, mf, ".m4v");
                                    break;
                                case "highGif":
                                    // GIF output needs media info with positive width and height from
                                    // CreateConvertInfo; otherwise no conversion is made.
                                    // GifQualityType is 0 for high, 1 for medium and 2 for low.
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 0;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                                case "mediumGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 1;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                                case "lowGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 2;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                            }
                        }
                    }

                    // Counted only after every conversion step returns; an exception from a
                    // conversion skips the count and lands in the catches below.
                    SuccessCount++;
                    // Only targetPath, the copied file, gets createTime; any output made by the
                    // conversions is not stamped here.
                    if (File.Exists(targetPath))
                    {
                        FileInfo file = new FileInfo(targetPath);
                        file.CreationTime = createTime;
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // Same 112 handling as the plain copy: confirmation window, failure entry
                    // under "Common_id_13", result -39.
                    if (Tools.HResultPublic(ex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Common_id_13"));
                        result = -39;
                    }
                    else
                    {
                        result = -10;
                        ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    }

                    LogMessager.WriteInfo("ExportToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    result = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                }
                return result;
            }
            else
            {
                // The source was not found on the device: failure entry and -2, with no conversion
                // attempted.
                ResultDataManager.getInstence().AddFailedToCollection(name, "MSG_TranResult_Failed_Not_Existed");
                {
                    LogMessager.WriteInfo(fullName + " File not exist, source Path:" + sourcePath);
                    return -2;
                }
            }
        }

        /// <summary>
        /// Generic export
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public override int ExportToPCFromDevice(string sourcePath, string name, string extension)
        {
            // Generic device copy: no format conversion, no timestamp, and no check for an empty
            // ExportFolder after the folder is created.
            if (!Directory.Exists(ExportFolder))
            {
                Directory.CreateDirectory(ExportFolder);
            }
            VideoConverter vc = new VideoConverter();
            if (string.IsNullOrEmpty(extension))
            {
                // The source extension keeps its leading dot, as in the other export methods.
                extension = Path.GetExtension(sourcePath);
            }

            string correctName = Tools.CorrectFileName(name);
            string fullName = correctName + extension;
            string targetPath = Path.Combine(ExportFolder, fullName);
            // Same "(n)" numbering from 0 as the other methods, checked against files only.
            if (File.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    fullName = correctName + "(" + i + ")" + extension;
                    targetPath = Path.Combine(ExportFolder, fullName);
                    if (!File.Exists(targetPath))
                    {
                        break;
                    }

                    i++;
                }
            }
            // The chosen name is announced before knowing whether a device is present.
            OnTransferFileInfoEvent(fullName);

            // A missing device gives 0 with nothing recorded, so the caller cannot tell it from a
            // successful copy by the return value alone.
            if (_ipod == null)
            {
                return 0;
            }

            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                int result = 0;
                try
                {
                    // The copy is the whole job here, so SuccessCount goes up as soon as this call
                    // returns.
                    _ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, targetPath);
                    SuccessCount++;
                }
                catch (System.IO.IOException ex)
                {
                    // The 112 case adds "Common_id_13" to the failure list and shows the
                    // confirmation window before returning -39.
                    if (Tools.HResultPublic(ex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Common_id_13"));
                        result = -39;
                    }
                    else
                    {
                        result = -10;
                        ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    }

                    LogMessager.WriteInfo("ExportToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    result = -10;
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
                return result;
            }
            else
            {
                // A missing source is recorded and logged, then the method returns -2.
                ResultDataManager.getInstence().AddFailedToCollection(name, "MSG_TranResult_Failed_Not_Existed");
                { LogMessager.WriteInfo(fullName + " File not exist, source Path:" + sourcePath); return -2; }
            }
        }
        /// <summary>
        /// Photo export
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public int ExportPhotosToPCFromDevice(string sourcePath, string name, string extension)
        {
            // Photo export without a timestamp: like ExportPhotosToPCFromDeviceHoldCreateTime but
            // calling the Heic2Jpg overload that takes no date, and never setting CreationTime.
            PhotoConfigSingle pcs = PhotoConfigSingle.CreateInstence();
            if (!Directory.Exists(ExportFolder))
            {
                Directory.CreateDirectory(ExportFolder);
            }
            VideoConverter vc = new VideoConverter();
            if (string.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(sourcePath);
            }

            string correctName = Tools.CorrectFileName(name);
            string fullName = correctName + extension;
            string targetPath = Path.Combine(ExportFolder, fullName);
            if (File.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    fullName = correctName + "(" + i + ")" + extension;
                    targetPath = Path.Combine(ExportFolder, fullName);
                    if (!File.Exists(targetPath))
                    {
                        break;
                    }

                    i++;
                }
            }
            OnTransferFileInfoEvent(fullName);

            // The device check comes after name selection and the event, unlike the album methods,
            // which check it first.
            if (_ipod == null)
            {
                return 0;
            }

            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                int result = 0;
                try
                {
                    _ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, targetPath);
                    // Case-sensitive comparison, as in the timestamped photo export.
                    if (pcs.PhotoFormat.Equals("jpg"))
                    {
                        // This overload takes no date; the PC file keeps whatever times the copy
                        // and conversion give it.
                        ToolsHelper.PhotoTool.HEIFHelper.Heic2Jpg(extension, targetPath, correctName, _tempEHICExportPath);
                    }
                    if (extension.ToLower().Equals(".mov"))
                    {
                        // A .mov file that ConvertMediaFiles rejects stays as the copy only, and
                        // still counts as a success.
                        if (vc.ConvertMediaFiles(targetPath))
                        {
                            MediaFile mf = vc.CreateConvertInfo(targetPath);
                            switch (pcs.VideoFormat)
                            {
                                case "souceGif":
                                    break;
                                case "mp4":
                                    vc.ConverterSingleMedia(targetPath, mf, ".mp4");
                                    break;
                                case "m4v":
                                    vc.ConverterSingleMedia(targetPath, mf, ".m4v");
                                    break;
                                case "highGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 0;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                                case "mediumGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 1;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                                case "lowGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 2;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                            }
                        }
                    }

                    // Counted after the conversions, so a conversion exception leaves the count
                    // unchanged.
                    SuccessCount++;
                }
                catch (System.IO.IOException ex)
                {
                    if (Tools.HResultPublic(ex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Common_id_13"));
                        result = -39;
                    }
                    else
                    {
                        result = -10;
                        ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    }

                    LogMessager.WriteInfo("ExportToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    result = -10;
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
                return result;
            }
            else
            {
                ResultDataManager.getInstence().AddFailedToCollection(name, "MSG_TranResult_Failed_Not_Existed");
                {
                    LogMessager.WriteInfo(fullName + " File not exist, source Path:" + sourcePath);
                    return -2;
                }
            }
        }
        /// <summary>
        /// Photo album export
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        /// <param name="playlistFolder"></param>
        /// <returns></returns>
        public int ExportAlbumToPCFromDevice(string sourcePath, string name, string extension, string playlistFolder)
        {
            // Album export copies into playlistFolder rather than ExportFolder. Only ExportFolder
            // is created here; playlistFolder is used exactly as given.
            PhotoConfigSingle pcs = PhotoConfigSingle.CreateInstence();
            if (!Directory.Exists(ExportFolder))
            {
                Directory.CreateDirectory(ExportFolder);
            }
            VideoConverter vc = new VideoConverter();

            // The album methods check for the device first and return -1 with a log line, before
            // choosing a name or raising the event.
            if (this._ipod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return -1;
            }
            if (string.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(sourcePath);
            }

            string correctName = Tools.CorrectFileName(name);
            string fullName = correctName + extension;
            // The name and its collision check are resolved against playlistFolder, so the same
            // base name can exist once in each album folder.
            string targetPath = Path.Combine(playlistFolder, fullName);
            if (File.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    fullName = correctName + "(" + i + ")" + extension;
                    targetPath = Path.Combine(playlistFolder, fullName);
                    if (!File.Exists(targetPath))
                    {
                        break;
                    }

                    i++;
                }
            }

            // Raised only when a device is present, since the -1 return above comes first.
            OnTransferFileInfoEvent(fullName);

            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                int result = 0;
                try
                {
                    _ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, targetPath);
                    // The setting is lowercased first here, so "JPG" also turns on HEIC
                    // conversion, unlike the timestamped album export.
                    if (pcs.PhotoFormat.ToLower().Equals("jpg"))
                    {
                        ToolsHelper.PhotoTool.HEIFHelper.Heic2Jpg(extension, targetPath, correctName, _tempEHICExportPath);
                    }
                    if (extension.ToLower().Equals(".mov"))
                    {
                        // Same conversion table as the photo exports: mp4 and m4v always convert,
                        // the GIF cases need positive width and height, and other values do
                        // nothing.
                        if (vc.ConvertMediaFiles(targetPath))
                        {
                            MediaFile mf = vc.CreateConvertInfo(targetPath);
                            switch (pcs.VideoFormat)
                            {
                                case "souceGif":
                                    break;

                                case "mp4":
                                    vc.ConverterSingleMedia(targetPath, mf, ".mp4");
                                    break;
                                case "m4v":
                                    vc.ConverterSingleMedia(targetPath, mf, ".m4v");
                                    break;
                                case "highGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 0;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                                case "mediumGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 1;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                                case "lowGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 2;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                            }
                        }
                    }

                    // Counted only after the copy and all conversion steps return.
                    SuccessCount++;
                }
                catch (System.IO.IOException ex)
                {
                    // HResultPublic 112 gives -39, a confirmation window and the "Common_id_13"
                    // failure entry; the order of the entry and the result assignment here does
                    // not change the outcome.
                    if (Tools.HResultPublic(ex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Common_id_13"));
                        result = -39;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                        result = -10;
                    }

                    LogMessager.WriteInfo("ExportToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    result = -10;
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
                return result;
            }
            else
            {
                // A missing source is recorded and -2 returned, with no log line in this method.
                ResultDataManager.getInstence().AddFailedToCollection(name, "MSG_TranResult_Failed_Not_Existed");
                return -2;
            }
        }

        /// <summary>
        /// Photo album export holding the creation time
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        /// <param name="playlistFolder"></param>
        /// <returns></returns>
        public int ExportAlbumToPCFromDeviceHoldCreateTime(string sourcePath, string name, string extension, string playlistFolder, DateTime dateTime)
        {
            // Album export with a timestamp: the album copy plus dateTime passed to Heic2Jpg and
            // set as the PC file's creation time.
            PhotoConfigSingle pcs = PhotoConfigSingle.CreateInstence();
            if (!Directory.Exists(ExportFolder))
            {
                Directory.CreateDirectory(ExportFolder);
            }
            VideoConverter vc = new VideoConverter();

            // The device check precedes name selection, so a lost device returns -1 before any
            // event is raised.
            if (this._ipod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return -1;
            }

            if (string.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(sourcePath);
            }

            string correctName = Tools.CorrectFileName(name);
            string fullName = correctName + extension;
            string targetPath = Path.Combine(playlistFolder, fullName);
            if (File.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    fullName = correctName + "(" + i + ")" + extension;
                    targetPath = Path.Combine(playlistFolder, fullName);
                    if (!File.Exists(targetPath))
                    {
                        break;
                    }

                    i++;
                }
            }

            OnTransferFileInfoEvent(fullName);

            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                int result = 0;
                try
                {
                    _ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, targetPath);
                    // The comparison is exact and case-sensitive here, unlike the untimestamped
                    // album export, which lowercases first.
                    if (pcs.PhotoFormat.Equals("jpg"))
                    {
                        // The album date goes to the converter as well as to the file stamp below.
                        ToolsHelper.PhotoTool.HEIFHelper.Heic2Jpg(extension, targetPath, correctName, dateTime, _tempEHICExportPath);
                    }
                    if (extension.ToLower().Equals(".mov"))
                    {
                        if (vc.ConvertMediaFiles(targetPath))
                        {
                            MediaFile mf = vc.CreateConvertInfo(targetPath);
                            switch (pcs.VideoFormat)
                            {
                                case "souceGif":
                                    break;

                                case "mp4":
                                    vc.ConverterSingleMedia(targetPath, mf, ".mp4");
                                    break;
                                case "m4v":
                                    vc.ConverterSingleMedia(targetPath, mf, ".m4v");
                                    break;
                                case "highGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 0;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                                case "mediumGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 1;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                                case "lowGif":
                                    if (mf != null && mf.Width > 0 && mf.Height > 0)
                                    {
                                        mf.GifQualityType = 2;
                                        vc.ConverterSingleMedia(targetPath, mf, ".gif");
                                    }
                                    break;
                            }
                        }
                    }
                    // The count goes up before the stamp, so if setting CreationTime throws, the
                    // item is counted and also recorded as a -10 failure.
                    SuccessCount++;
                    if (File.Exists(targetPath))
                    {
                        FileInfo file = new FileInfo(targetPath);
                        // Only targetPath is stamped; converted outputs, if any, keep their own
                        // times.
                        file.CreationTime = dateTime;
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // Same 112 and -39 handling as the other device exports.
                    if (Tools.HResultPublic(ex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Common_id_13"));
                        result = -39;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                        result = -10;
                    }

                    LogMessager.WriteInfo("ExportToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    result = -10;
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
                return result;
            }
            else
            {
                // A missing device file is recorded and -2 returned without logging.
                ResultDataManager.getInstence().AddFailedToCollection(name, "MSG_TranResult_Failed_Not_Existed");
                return -2;
            }
        }

        /// <summary>
        /// App export progress event
        /// </summary>       
        public event AppProgressHandler AppProgressEvent;

        /// <summary>
        /// The App Progress Handler
        /// </summary>
        /// <param name="fileLength">The length</param>
        public delegate void AppProgressHandler(long fileLength);





        /// <summary>
        /// Exports an installed app as an .ipa. The app is first packed into an archive on the
        /// device, then the archive is copied to the PC and removed from the device afterwards. It
        /// returns -1 without a device, -2 if no archive appears, and -10 or -39 if the copy fails.
        /// </summary>
        public int ExportAppToPC(ApplicationEntry ApplicationEntity, string appName, string appKey, string appVersion)
        {
            int result = 0;
            if (_ipod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return -1;
            }
            // appManager is public, so a caller may preset it; otherwise the device's AppObject is
            // used from the first call onwards.
            if (appManager == null)
            {
                appManager = _ipod.AppObject;
            }
            // The archive is expected at a fixed device path built from the key; for key "abc"
            // that is "/ApplicationArchives/abc.zip".
            string sourcePath = "/ApplicationArchives/" + appKey + ".zip";
            // The file name joins name and version; "Notes" with version "2.1" gives "Notes-2.1",
            // or "Notes-2.1-full" when archiveType is ArchiveType_Full.
            string name = appName + "-" + appVersion;
            if (this.archiveType == ArchiveTypeEnum.ArchiveType_Full)
            {
                name += "-full";
            }
            name = Tools.CorrectFileName(name);
            // The target path, with ".ipa", comes from SingleTransfer's helper instead of the
            // "(n)" loop the other methods use.
            string targetPath = SingleTransfer.GetInstance().GetGenarateFilePath(this.ExportFolder, name, ".ipa");
            // Unlike the file exports, the event here gets the name without its extension.
            OnTransferFileInfoEvent(name);
            // Progress from AppManager is forwarded only while CompressSingleApp runs. Removing a
            // newly built delegate works because C# delegates compare equal when they have the
            // same target and method.
            appManager.TransSingleValueEvent += new SyncLibrary.Applications.AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);
            appManager.CompressSingleApp(ApplicationEntity, this.archiveType);
            appManager.TransSingleValueEvent -= new SyncLibrary.Applications.AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);
            // Existence is checked after compression, so -2 here means no archive was produced at
            // the expected path.
            if (_ipod.FileSystem.FileExists(sourcePath))
            {
                try
                {
                    // The count goes up before the copy and is decremented in both catches, so a
                    // failed copy leaves it unchanged.
                    SuccessCount++;
                    _ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, targetPath);
                    // TransferResultEvent is raised only after a copy that returned without
                    // throwing.
                    if (TransferResultEvent != null)
                    {
                        TransferResultEvent();
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // This undoes the increment made before the copy.
                    SuccessCount--;
                    if (Tools.HResultPublic(ex) == 112)
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Common_id_13"));
                        ResultDataManager.getInstence().AddFailedToCollection(appName, "Common_id_13");
                        result = -39;
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(appName, ex.Message);
                        result = -10;
                    }

                    // The log prefix names a different operation, but the details logged are this
                    // app's copy error.
                    LogMessager.WriteInfo("ExportMediaToiTunes IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    // Same rollback for non-IO failures, which give -10 with the exception message
                    // as the reason.
                    SuccessCount--;
                    result = -10;
                    ResultDataManager.getInstence().AddFailedToCollection(appName, ex.Message);
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }

                finally
                {
                    // The finally block runs after success and after handled failures alike, so
                    // the temporary device archive is removed whenever it still exists.
                    if (_ipod.FileSystem.FileExists(sourcePath))
                    {
                        appManager.RemoveAppArchive(appKey);

                    }
                }
                return result;
            }
            else
            {
                // Compression left no archive; the app is recorded as not existing and -2
                // returned, and nothing needs removing.
                ResultDataManager.getInstence().AddFailedToCollection(appName, "MSG_TranResult_Failed_Not_Existed");
                return -2;
            }
        }

        /// <summary>
        /// Represents a results.
        /// </summary>
        public delegate void TransferResultHandler();
        /// <summary>
        /// Represents a result.
        /// </summary>
        public event TransferResultHandler TransferResultEvent;

        /// <summary>
        /// Forwards each value AppManager reports during compression to AppProgressEvent unchanged.
        /// </summary>
        private void ApplicationTransSingleValueEvent(long transValue)
        {
            if (AppProgressEvent != null)
            {
                AppProgressEvent(transValue);
            }
        }
        /// <summary>
        /// Folder or file export
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <returns></returns>
        public override int ExportDirToPCFromDevice(string sourcePath)
        {
            // Exports a device directory tree or a single file into ExportFolder. The device comes
            // from ProgramCaches' current selection, not _ipod, so this works with any
            // constructor.
            int result = 0;
            SyncLibrary.IPod iP = AndroidTransfer.Utilities.ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (iP == null)
            {
                return -1;
            }
            if (iP.FileSystem.DirectoryExists(sourcePath))
            {
                // For a directory, result ends as the last file's result, or -2 if the device's
                // iPhoneObject is null, or -39 if the tree stopped early.
                RecursionExportItems(iP, sourcePath, this.ExportFolder, ref result);
            }
            else if (iP.FileSystem.FileExists(sourcePath))
            {
                // A single file goes straight to the per-file helper and keeps its original name.
                result = ExportSingleFileToPC(iP, sourcePath, this.ExportFolder);
            }
            else
            {
                // The path is neither a directory nor a file on the device.
                result = -2;
            }

            return result;
        }

        /// <summary>
        /// Copies one device file into the folder given as targetPath. That parameter is reused to
        /// hold the final file path, and the method returns 0, -10 or -39.
        /// </summary>
        private int ExportSingleFileToPC(SyncLibrary.IPod ipod, string sourcePath, string targetPath)
        {
            int result = 0;
            // The name and extension are taken from the device path itself, not supplied by the
            // caller as in the other per-file exports.
            string name = Tools.TryGetFileNameWithoutExtension(sourcePath);
            string extension = Tools.TryGetExtension(sourcePath);
            // The true argument is passed for file names; RecursionExportItems passes false for
            // folder names.
            name = Tools.TryCheckDirNameOrFileName(name, true);
            string fullName = name + extension;
            targetPath = Path.Combine(targetPath, fullName);

            // The first candidate is rejected if a file or a folder already has that name. The
            // numbered retries check only for files.
            if (File.Exists(targetPath) || Directory.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    fullName = name + "(" + i + ")" + extension;
                    // targetPath now holds a file path, so its directory part is recovered on each
                    // try; "a.txt" taken becomes "a(0).txt", then "a(1).txt", and so on.
                    targetPath = Path.Combine(Path.GetDirectoryName(targetPath), fullName);
                    if (!File.Exists(targetPath))
                    {
                        break;
                    }

                    i++;
                }
            }

            // The event is raised directly here, the same as calling OnTransferFileInfoEvent.
            if (TransferFileInfoEvent != null)
            {
                TransferFileInfoEvent(fullName);
            }

            try
            {
                // No existence check is made here: callers pass paths they just found in a device
                // listing or confirmed with FileExists.
                ipod.FileSystem.AsyncCopyFileFromDevice(sourcePath, targetPath);
                SuccessCount++;
            }
            catch (System.IO.IOException ex)
            {
                // 112 gives -39, which RecursionExportItems uses to stop the remaining files and
                // folders.
                if (Tools.HResultPublic(ex) == 112)
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Common_id_13"));
                    ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                    result = -39;
                }
                else
                {
                    result = -10;
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                }

                LogMessager.WriteInfo("ExportToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                // Other errors give -10 and a failure entry; the recursive caller continues with
                // the next file.
                result = -10;
                LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                LogMessager.WriteInfo("Message:" + ex.Message);
                ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
            }

            return result;
        }
        /// <summary>
        /// General folder export (via recursion)
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="sourcePath"></param>
        /// <param name="targetPath"></param>
        /// <param name="result"></param>
        private void RecursionExportItems(SyncLibrary.IPod ipod, string sourcePath, string targetPath, ref int result)
        {
            // Walks the device tree depth first, rebuilding it under targetPath. Because result is
            // passed by reference, a -39 anywhere makes every level return at once.
            IPhoneConnector.IPhone iphone = ipod.iPhoneObject;
            if (iphone == null)
            {
                // Without the connector object, directory contents cannot be listed, so the walk
                // ends with -2.
                result = -2;
                return;
            }

            // A -39 from an earlier sibling ends this call before any folder is created.
            if (-39 == result)
            {
                return;
            }

            string folderName = Tools.TryGetFolderName(sourcePath);
            string newFolderName = "";

            // Folder names pass through the same name checker with false instead of true.
            folderName = Tools.TryCheckDirNameOrFileName(folderName, false);
            targetPath = Path.Combine(targetPath, folderName);

            // If "Photos" exists, "Photos(0)" is tried, then "Photos(1)", until an unused folder
            // name is found; an existing PC folder is never merged into.
            if (Directory.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    newFolderName = folderName + "(" + i + ")";
                    targetPath = Path.Combine(Path.GetDirectoryName(targetPath), newFolderName);
                    if (!Directory.Exists(targetPath))
                    {
                        break;
                    }

                    i++;
                }
            }

            // If the folder cannot be created, this subtree is skipped without a failure entry,
            // and result keeps its previous value.
            try
            {
                Directory.CreateDirectory(targetPath);
            }
            catch
            {
                return;
            }

            List<string> directoryList = new List<string>();
            List<string> fileList = new List<string>();
            // The lists are filled by the connector; each entry is used directly as the device
            // path for the next export or recursive call.
            iphone.GetDirectoryItems(sourcePath, ref directoryList, ref fileList);
            if (fileList != null && fileList.Count > 0)
            {
                foreach (string fileName in fileList)
                {
                    // result is overwritten by each file, so a -10 is replaced by the next file's
                    // outcome; only -39 ends the loop.
                    result = ExportSingleFileToPC(ipod, fileName, targetPath);
                    if (-39 == result)
                    {
                        break;
                    }
                }
            }

            // Subfolders are skipped after a -39 from this folder's files.
            if (result == -39)
            {
                return;

            }
            if (directoryList != null && directoryList.Count > 0)
            {
                foreach (string directory in directoryList)
                {
                    // Each subfolder is created inside the folder just made, mirroring the device
                    // layout.
                    RecursionExportItems(ipod, directory, targetPath, ref result);
                    if (-39 == result)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Export and compress single file
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public override int ExportZIPToPCFromDevice(string sourcePath, string name, string extension, out string zipPath)
        {
            // zipPath stays empty unless compression succeeds, so callers can test it instead of
            // the return code.
            zipPath = "";
            // As in directory export, the device is the current selection from ProgramCaches,
            // independent of _ipod.
            SyncLibrary.IPod ipod = AndroidTransfer.Utilities.ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            if (ipod == null)
            {
                LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                return -1;
            }
            // A new DeviceZipClass is made for each call, so its progress subscription is scoped
            // to this call.
            SyncLibrary.Transfer.MediaTrans.DeviceZipClass dzip = new SyncLibrary.Transfer.MediaTrans.DeviceZipClass(ipod);
            name = Tools.TryCheckDirNameOrFileName(name, true);
            string fullName = name + extension;
            // The archive goes into ExportFolder, named name + extension; extension is used as
            // given, with no fallback.
            string targetPath = Path.Combine(ExportFolder, fullName);

            // Numbered names are tried from 0 while a file with the candidate name exists.
            if (File.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    fullName = name + "(" + i + ")" + extension;
                    try
                    {
                        targetPath = Path.Combine(ExportFolder, fullName);
                    }
                    catch (Exception)
                    {
                        // This fallback builds the path from the first six characters of the name,
                        // while fullName keeps the long form, so the event below reports the long
                        // name.
                        string friendlyName = name.Substring(0, 6) + "(" + i + ")" + extension;
                        targetPath = Path.Combine(ExportFolder, friendlyName);
                    }
                    if (!File.Exists(targetPath))
                    {
                        break;
                    }

                    i++;
                }
            }

            if (TransferFileInfoEvent != null)
            {
                TransferFileInfoEvent(fullName);
            }

            if (ipod == null)
            {
                return -1;
            }
            // Only device directories are compressed; a path to a single file returns -2.
            if (ipod.FileSystem.DirectoryExists(sourcePath))
            {
                int result = 0;
                // The handler is attached only for this compression and detached after the
                // try/catch, which handles every exception, so it is removed on failure too.
                dzip.FileProcessValueEvent += new SyncLibrary.Transfer.MediaTrans.DeviceZipClass.FileProcessValueHandler(OnFileProcessValueEvent);
                try
                {
                    dzip.CompressDeviceFolderFiles(sourcePath, targetPath);
                    SuccessCount++;
                    // zipPath is set only after compression returns, which signals success to the
                    // caller.
                    zipPath = targetPath;
                }
                catch (System.IO.IOException ex)
                {
                    // In this method the 112 case records "Common_id_13" and returns -39 without
                    // opening the confirmation window.
                    if (Tools.HResultPublic(ex) == 112)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        result = -39;
                    }
                    else
                    {
                        result = -10;
                        ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    }

                    LogMessager.WriteInfo("ExportZIPToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    result = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                }
                // The new delegate matches the one attached above because the target and method
                // are the same.
                dzip.FileProcessValueEvent -= new SyncLibrary.Transfer.MediaTrans.DeviceZipClass.FileProcessValueHandler(OnFileProcessValueEvent);

                return result;
            }
            else
            {
                return -2;
            }
        }

        /// <summary>
        /// Calculation progress of compressed file
        /// </summary>
        /// <param name="fileLength"></param>
        /// <param name="byteCopy"></param>
        private void OnFileProcessValueEvent(long fileLength, int byteCopy)
        {
            // Compression progress is reported through CompressProgressEvent with copiedsize
            // always 0; fileLength and byteCopy are passed through from DeviceZipClass.
            if (CompressProgressEvent != null)
            {
                CompressProgressEvent(fileLength, 0, byteCopy);
            }
        }
        /// <summary>
        /// Generic export
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public override int ExportToPCFromComputer(string sourcePath, string name, string extension)
        {
            // Copies a file on the PC into ExportFolder. Without a folder it returns -1; unlike
            // the device methods, it never creates the folder.
            if (string.IsNullOrEmpty(ExportFolder))
            {
                return -1;
            }

            // This method runs the name through CorrectFormat, not CorrectFileName, and appends
            // extension exactly as given, with no fallback to the source's.
            name = Tools.CorrectFormat(name);
            string fullName = name + extension;
            string targetPath = Path.Combine(ExportFolder, fullName);
            if (File.Exists(targetPath))
            {
                int i = 0;
                while (true)
                {
                    fullName = name + "(" + i + ")" + extension;
                    targetPath = Path.Combine(ExportFolder, fullName);
                    if (!File.Exists(targetPath))
                    {
                        break;
                    }
                    i++;
                }
            }
            // Raised before the source is checked, so a missing source (-2) still produces the
            // event but no failure entry.
            OnTransferFileInfoEvent(fullName);

            if (File.Exists(sourcePath))
            {
                int result = 0;
                try
                {
                    long bytesTransferred = 0;
                    byte[] buffer = null;
                    // Despite its name, targetStream is the source file being read and
                    // sourceStream is the destination; the source is opened for reading only, so a
                    // read-only source, or one another program has open for reading, is still
                    // exported.
                    using (FileStream targetStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                    {
                        using (FileStream sourceStream = new FileStream(targetPath, FileMode.Create))
                        {
                            // The buffer size follows the file size: over 512,000 bytes it is
                            // 512,000; from 102,401 to 512,000 it is 102,400; otherwise 50,240. A
                            // 307,200-byte file takes three full 102,400-byte reads, then a read
                            // returning 0 ends the loop.
                            if (targetStream.Length > 500 * 1024)
                            {
                                buffer = new byte[500 * 1024];
                            }
                            else if (targetStream.Length <= 500 * 1024 && targetStream.Length > 100 * 1024)
                            {
                                buffer = new byte[25 * 1024 * 4];
                            }
                            else if (targetStream.Length <= 100 * 1024)
                            {
                                buffer = new byte[50240];
                            }

                            // A first event with 0 copied lets a listener show the total before
                            // any data moves.
                            if (CompressProgressEvent != null)
                            {
                                CompressProgressEvent(targetStream.Length, bytesTransferred, 0);
                            }

                            while (true)
                            {
                                buffer.Initialize();
                                int bytesRead = targetStream.Read(buffer, 0, buffer.Length);
                                // Read returns 0 at end of file; one more event with the final
                                // total and 0 for this chunk marks completion, so an empty file
                                // still reports once before the loop ends.
                                if (bytesRead <= 0)
                                {
                                    if (CompressProgressEvent != null)
                                    {
                                        CompressProgressEvent(targetStream.Length, bytesTransferred, bytesRead);
                                    }

                                    break;
                                }
                                // Only bytesRead bytes are written, so a short last read does not
                                // copy stale buffer contents.
                                sourceStream.Write(buffer, 0, bytesRead);
                                bytesTransferred += bytesRead;
                                if (CompressProgressEvent != null)
                                {
                                    // Each event carries the file length, the running total and
                                    // this chunk's size; for the 307,200-byte file the totals go
                                    // 102,400, 204,800, then 307,200.
                                    CompressProgressEvent(targetStream.Length, bytesTransferred, bytesRead);
                                }
                                sourceStream.Flush();
                                // The destination's write offset is kept equal to the bytes read
                                // so far; both streams advance by bytesRead on each pass.
                                sourceStream.Position = targetStream.Position;
                            }
                            targetStream.Flush();
                        }
                    }
                    // The count goes up only after both streams are disposed, once the destination
                    // is fully written.
                    SuccessCount++;
                }
                catch (System.IO.IOException ex)
                {
                    // The 112 case here opens the confirmation window, like the device exports,
                    // and returns -39.
                    if (Tools.HResultPublic(ex) == 112)
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Common_id_13"));
                        ResultDataManager.getInstence().AddFailedToCollection(name, "Common_id_13");
                        result = -39;
                    }
                    else
                    {
                        result = -10;
                        ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                    }

                    LogMessager.WriteInfo("ExportToPCFromDevice IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    result = -10;
                    LogMessager.WriteInfo(string.Format("Export source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                    ResultDataManager.getInstence().AddFailedToCollection(name, ex.Message);
                }

                return result;
            }
            else
            {
                return -2;
            }
        }

        /// <summary>
        /// Represents a CompressProgressHandler.
        /// </summary>
        /// <param name="fileLength"></param>
        /// <param name="copiedsize"></param>
        /// <param name="byteCopy"></param>
        public delegate void CompressProgressHandler(long fileLength, long copiedsize, int byteCopy);

        /// <summary>
        /// Represents a CompressProgressEvent.
        /// </summary>
        public event CompressProgressHandler CompressProgressEvent;


        /// <summary>
        /// Export fast drive files
        /// </summary>
        /// <param name="selectedItems"></param>
        public void ExportFastDriveSystemFile(List<FolderItemViewModel> selectedItems)
        {
            // The selection is kept in deleteItems and read later on the export thread; nothing is
            // copied until the window reports that it has loaded.
            deleteItems = selectedItems;

            // The success count restarts for this run, so the completion message and the
            // free-count bookkeeping cover only these items.
            SuccessCount = 0;
            AndroidTransfer.Utilities.ProgramCaches pc = AndroidTransfer.Utilities.ProgramCaches.getInstence();
            deleteWindow = new TransferFastDriveWindow();
            // The close handler decides between closing at once and stopping a running export,
            // depending on isDeleting.
            deleteWindow.CloseEvent += new TransferFastDriveWindow.CloseHandler(deleteWindow_CloseEvent);
            deleteWindow.LoadSucessEvent += new TransferFastDriveWindow.LoadSuccessHandler(deleteSystemWindow_LoadSucessEvent);
            // Work starts from LoadSucessEvent, so the progress window exists before the thread
            // starts updating it.
            ToolsHelperView.OpenTipsWindow(deleteWindow, "");
        }

        /// <summary>
        /// Progress window closing
        /// </summary>
        private void deleteWindow_CloseEvent()
        {
            // During an export, closing does not close the window. It sets isSkip so the loop
            // stops before the next item, sets the device connector's own isSkip, and sets
            // isCloseWindow so the export thread closes the window when it finishes.
            if (isDeleting)
            {
                isSkip = true;
                SyncLibrary.IPod ipod = AndroidTransfer.Utilities.ProgramCaches.getInstence().GetCurrSelDeviceIPod();
                IPhoneConnector.IPhone iph = ipod == null ? null : ipod.iPhoneObject;
                if (iph != null)
                {
                    iph.isSkip = true;
                }
                isCloseWindow = true;
                isDeleting = false;
            }

            else
            {
                // When no export is running, the window is closed and the selection dropped at
                // once.
                if (deleteWindow != null)
                {
                    deleteWindow.Close();
                    deleteWindow = null;
                    deleteItems = null;
                }
            }
        }

        /// <summary>
        /// Load the window success
        /// </summary>
        private void deleteSystemWindow_LoadSucessEvent()
        {
            // The export runs on its own named thread so the UI thread that raised the load event
            // stays free to handle progress updates and the close button.
            new Thread(() =>
            {

                SyncLibrary.IPod ipod = AndroidTransfer.Utilities.ProgramCaches.getInstence().GetCurrSelDeviceIPod();
                if (ipod == null)
                {
                    LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                    return;
                }
                IPhoneConnector.IPhone iph = ipod.iPhoneObject;
                if (ipod != null)
                {
                    // Device copy progress is routed to OnFileCopyProgress only for the length of
                    // this run and detached after the loop.
                    ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                }
                // The window title is the "ToPCiTunes_Transfer_Title" resource with "PC" filled
                // in.
                SetDeleteTip(string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_Transfer_Title"), "PC"), false);

                // The denominator for the progress bar is the sum of the selected items'
                // ItemByteLenth values.
                foreach (FolderItemViewModel folderItem in deleteItems)
                {
                    totalSize += folderItem.ItemByteLenth;
                }

                foreach (FolderItemViewModel delItem in deleteItems)
                {
                    // Set inside the loop, so a close that arrives while items remain takes the
                    // skip path in deleteWindow_CloseEvent.
                    isDeleting = true;

                    // isSkip is checked before each item; an item already in progress runs to the
                    // end, and only later items are skipped.
                    if (isSkip)
                    {
                        if (iph != null)
                        {
                            iph.isSkip = true;
                        }
                        break;
                    }
                    // The return code is not used here; each failure is already in
                    // ResultDataManager from the methods called.
                    ExportDirToPCFromDevice(delItem.FilePath);
                }
                // This line is logged whether or not items failed or were skipped.
                LogMessager.WriteInfo("Export fastdrive file success.");
                isDeleting = false;
                // The connector's skip flag set by a close is cleared once the loop has ended.
                if (iph != null && iph.isSkip)
                {
                    iph.isSkip = false;
                }
                if (ipod != null)
                {
                    ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                }
                // An empty message with true swaps the progress panel for the success message and
                // fills it with SuccessCount.
                SetDeleteTip("", true);

                // For an unregistered copy, the exported count is taken off the free allowance:
                // with FreeItems 20 and 3 exported, 17 is recorded.
                if (!SoftwareInfo.IsRegister)
                {
                    int totalCount = ProgramValidTools.getInstance().FreeItems;
                    int exportCount = this.SuccessCount;
                    int remainCount = totalCount - exportCount;
                    ProgramValidTools.getInstance().RecordTransFreeCount(remainCount);
                }

                // The window is closed here only when the user closed it mid-export; otherwise it
                // stays open on the success message.
                if (isCloseWindow)
                {
                    // Invoke marshals the close onto the UI thread, which owns the window.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (deleteWindow != null)
                        {
                            deleteWindow.Close();
                            deleteWindow = null;
                        }
                        deleteItems = null;
                        return;
                    }));

                }


            })
            { Name = "ExportFastDriveThread" }.Start();
        }

        /// <summary>
        /// Calculate local file size
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        private long CalculateLocalFileSize(string Path)
        {
            // Returns the size in bytes of a local file, or 0 when no file is at that path.
            long totalLength = 0;
            if (File.Exists(Path))
            {
                FileInfo fileInfo = new FileInfo(Path);
                totalLength = fileInfo.Length;
            }
            return totalLength;
        }

        /// <summary>
        /// Calculates the local folder size
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        private long CalculateLocalFolderSize(string Path)
        {
            // Sums file sizes in a local folder recursively: 2 files of 100 bytes plus a subfolder
            // holding one 50-byte file give 250. A missing folder gives 0.
            long totalLength = 0;
            if (Directory.Exists(Path))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(Path);
                FileInfo[] fileInfo = directoryInfo.GetFiles();
                if (fileInfo != null && fileInfo.Length != 0)
                {
                    foreach (FileInfo info in fileInfo)
                    {
                        totalLength += info.Length;
                    }
                }
                DirectoryInfo[] directoryInfoTemp = directoryInfo.GetDirectories();
                if (directoryInfoTemp != null && directoryInfoTemp.Length != 0)
                {
                    foreach (DirectoryInfo info in directoryInfoTemp)
                    {
                        totalLength += this.CalculateLocalFolderSize(info.FullName);
                    }
                }
            }
            return totalLength;
        }

        /// <summary>
        /// Export file copy provider
        /// </summary>
        /// <param name="fileLength"></param>
        /// <param name="bytesTransferred"></param>
        /// <param name="byteCopy"></param>
        private void OnFileCopyProgress(long fileLength, long bytesTransferred, int byteCopy)
        {
            // byteCopy values are added up across every file of the run, so the bar tracks the
            // whole selection rather than the current file.
            copySize = copySize + byteCopy;
            // With a total of 0, as for an empty selection or items with zero ItemByteLenth, no
            // update is made.
            if (totalSize != 0)
            {
                // The fraction is rounded to two places: 1,000,000 of 3,000,000 bytes gives 0.33,
                // which sets the bar to 99 of its 300 units.
                double difference = Math.Round((double)copySize / (double)totalSize, 2);
                if (Application.Current == null)
                {
                    return;
                }

                // Invoke is synchronous, so the copy thread waits on each progress callback until
                // the UI has applied the width.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (deleteWindow != null)
                    {
                        deleteWindow.StopWaitAnimation();
                        deleteWindow.ProgressWidth.Width = 300 * difference;
                    }

                }));
            }
        }

        /// <summary>
        /// Progress window tip
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isSucess"></param>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            // BeginInvoke queues the update without blocking the export thread. When isSucess is
            // true, OnTransferCountEvent runs on the UI thread, where its own Dispatcher.Invoke
            // executes directly.
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.progressPanel.Visibility = System.Windows.Visibility.Collapsed;
                        deleteWindow.suscessMsg.Visibility = System.Windows.Visibility.Visible;
                        OnTransferCountEvent(SuccessCount);
                    }
                }
            }));
        }

        /// <summary>
        /// Export success number display
        /// </summary>
        /// <param name="type"></param>
        private void OnTransferCountEvent(int success)
        {
            // Builds the completion line: the count, the resource text, and a button that opens
            // the export folder.
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string msg = "";
                // Only counts above 1 use the plural resource; 0 and 1 use the singular one.
                if (success > 1)
                {
                    msg = LanguageResManager.GetResourceValue("Transfer_text_complete_tips");
                }
                else
                {
                    msg = LanguageResManager.GetResourceValue("Transfer_text_complete_tip");
                }

                // The resource text is split at "XXXX" with empty pieces dropped. "XXXX files
                // exported" gives one piece, so the count goes first; "Exported XXXX files" gives
                // two, so the count goes between them.
                string[] arrayText = msg.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
                if (1 == arrayText.Length)
                {
                    CompleteTextBlock = new TextBlock();
                    Run runFirst = new Run();
                    runFirst.Text = success.ToString();
                    CompleteTextBlock.Inlines.Add(runFirst);
                    Run run1 = new Run();
                    run1.Text = arrayText[0] + " ";
                    CompleteTextBlock.Inlines.Add(run1);
                    // The button at the end of the line calls OnViewFileCommand when clicked.
                    FontButtonControl fontButtonControl = UITools.CreateReviewBtn("ViewFileBtnStyle");
                    fontButtonControl.Margin = new Thickness(0d, 0d, 0d, -3d);
                    fontButtonControl.Command = new RelayCommand(new Action<object>(delegate (object parms)
                    {
                        this.OnViewFileCommand();
                    }));
                    CompleteTextBlock.Inlines.Add(fontButtonControl);
                }
                else
                {
                    // With two or more pieces only the first two are used; with none, no TextBlock
                    // is built and the earlier CompleteTextBlock, possibly null, is shown.
                    if (arrayText != null && arrayText.Length != 0)
                    {
                        CompleteTextBlock = new TextBlock();
                        CompleteTextBlock.FontSize = 12;
                        CompleteTextBlock.TextWrapping = TextWrapping.Wrap;
                        Run run1 = new Run();
                        run1.Text = arrayText[0];
                        CompleteTextBlock.Inlines.Add(run1);

                        Run run2 = new Run();
                        run2.Text = success.ToString();
                        CompleteTextBlock.Inlines.Add(run2);
                        Run run3 = new Run();
                        run3.Text = arrayText[1] + " ";
                        CompleteTextBlock.Inlines.Add(run3);

                        FontButtonControl fontButtonControl = UITools.CreateReviewBtn("ViewFileBtnStyle");
                        fontButtonControl.Margin = new Thickness(0d, 0d, 0d, -3d);
                        fontButtonControl.Command = new RelayCommand(new Action<object>(delegate (object parms)
                        {
                            this.OnViewFileCommand();
                        }));
                        CompleteTextBlock.Inlines.Add(fontButtonControl);
                    }
                }
                // The message is placed only if the window still exists when the dispatcher runs
                // this.
                if (deleteWindow != null)
                {
                    deleteWindow.suscessMsg.Content = CompleteTextBlock;
                }
            }
            ));
        }

        /// <summary>
        /// View Export file path
        /// </summary>
        private void OnViewFileCommand()
        {
            try
            {
                // Explorer's "/select," switch opens ExportFolder's parent with the folder
                // highlighted; any failure to start Explorer is ignored.
                System.Diagnostics.Process.Start("Explorer", string.Format("/select,{0}", ExportFolder));
            }
            catch
            {
            }
        }
    }
}
