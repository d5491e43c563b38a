/*
 * Copies local files and folders from the PC onto a connected device and reports progress and
 * results to the WPF view. A list import runs on a background thread through StartProgress. It
 * sums the local sizes first, subscribes to the device's FileCopyProgress, copies each item
 * through CopyItemToDevice, and then builds the completion text and raises ImportCompletedEvent. A
 * single "fast drive" path, set by the string constructor, goes through FastDriveTransfer instead.
 * That method runs on the caller's thread, checks free space first and reports raw byte counts.
 * CopySize, TotalSize and SuccessCount are shared between the copy loop and the progress
 * callbacks, and isFastDrive selects both the size source and the device copy method.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IPhoneConnector;
using SyncLibrary;
using AndroidTransfer.Controls;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using SyncLibrary.Converter.ConvertTools;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using System.IO;
using ToolsHelper.RegisterInfo;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    public class ImportSystemFileViewModel : ImportViewModelBase
    {
        #region Delegate Event
        /// <summary>
        /// Raised by TransferComplete and at the end of FastDriveTransfer with the base-class
        /// SuccessCount and TotalCount.
        /// </summary>
        public delegate void ImportCompletedHandler(int successCount, int totalCount);

        public event ImportCompletedHandler ImportCompletedEvent;

        public delegate void CloseExportViewHandler();

        /// <summary>
        /// Raised by OnBackViewCommand before the caches are cleaned, so listeners close the view
        /// first.
        /// </summary>
        public event CloseExportViewHandler CloseExportViewEvent;

        public delegate void FastDriveTransferProgressHandler(long copySize, long totalSize);

        /// <summary>
        /// Fast-drive progress as cumulative CopySize and TotalSize in bytes; unlike the list path,
        /// nothing is scaled to the bar width.
        /// </summary>
        public event FastDriveTransferProgressHandler FastDriveTransferProgressEvent;

        public delegate void OnFileErrorMessageHandler(string message, string deviceName);

        /// <summary>
        /// Raised only when the free-space check fails; it passes the resource key
        /// "Ex_OutOfDiskSpace" rather than translated text, together with the device name.
        /// </summary>
        public event OnFileErrorMessageHandler OnFileErrorMessageEvent;
        #endregion

        #region Field
        /// <summary>
        /// Set from outside; every use below is null-checked and runs on the dispatcher thread.
        /// </summary>
        public TransferExportControl ExprotControl;
        /// <summary>
        /// Filled only by the two list constructors; the single-path constructor fills
        /// fastDriveFile instead.
        /// </summary>
        private List<string> _importFiles;
        private IPhone _iphone;
        private DateTime startDateTime = DateTime.Now;
        /// <summary>
        /// Device folder that receives the top-level items; nested items go into folders created
        /// beneath it.
        /// </summary>
        private string currentFloderPath = "";
        /// <summary>
        /// Width of the progress bar in the same units as TransferProgress; a progress fraction is
        /// multiplied by it, e.g. 0.25 × 360 = 90.
        /// </summary>
        private double _probarWidth = 360.0;
        /// <summary>
        /// Set only by the single-path constructor; it switches ComputeTotalSize to fastDriveFile
        /// and CopyItemToDevice to TempCopyFileToDevice.
        /// </summary>
        private bool isFastDrive;
        private string fastDriveFile;
        public double ProbarWidth
        {
            get
            {
                return _probarWidth;
            }
            set
            {
                _probarWidth = value;
            }
        }
#endregion

        #region Constructor
        /// <summary>
        /// Resets the PrepareImport and ResultDataManager singletons so counts from an earlier run
        /// do not carry over; only MenuItemCategory.System sets TransferingTitle, other categories
        /// leave it as it was.
        /// </summary>
        public ImportSystemFileViewModel(List<string> ImportFiles, string currentPath, MenuItemCategory menuType, IPod ipod)
        {
            SuccessCount = 0;
            _importFiles = ImportFiles;
            menuItem = menuType;
            currentFloderPath = currentPath;
            TransferCompleteVisual = Visibility.Collapsed;
            TransferInfoVisual = Visibility.Visible;
            TransferProgress = 0;
            targetPod = ipod;
            // May be null; the copy helpers return an empty path for a null device, and most
            // direct device calls below check for null first.
            _iphone = ipod.iPhoneObject;  
            PrepareImport.getInstence().OnDispose();
            ResultDataManager.getInstence().ReleaseResultData();
            TotalCount = ImportFiles.Count;
            switch (menuType)
            {
                case MenuItemCategory.System:
                    string deviceName = string.Format(LanguageResManager.GetResourceValue("ToTransfer_Title_TODevice"), ipod.DeviceInfo.DeviceName);
                    TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_Transfer_Title"), deviceName);
                    break;
            }
        }

        /// <summary>
        /// Same setup as the category constructor, but it always sets the device title.
        /// </summary>
        public ImportSystemFileViewModel(List<string> ImportFiles, string currentPath, IPod ipod)
        {
            SuccessCount=0;
            _importFiles = ImportFiles;
            currentFloderPath = currentPath;
            TransferCompleteVisual = Visibility.Collapsed;
            TransferInfoVisual = Visibility.Visible;
            TransferProgress = 0;
            targetPod = ipod;
            _iphone = ipod.iPhoneObject;
            PrepareImport.getInstence().OnDispose();
            ResultDataManager.getInstence().ReleaseResultData();
            TotalCount = ImportFiles.Count;
            // The device name is formatted into one resource template, and that result is
            // formatted into the transfer-title template.
            string deviceName = string.Format(LanguageResManager.GetResourceValue("ToTransfer_Title_TODevice"), ipod.DeviceInfo.DeviceName);
            TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_Transfer_Title"), deviceName);
        }

        /// <summary>
        /// Takes one file or folder path for FastDriveTransfer; it sets neither a title nor
        /// TotalCount.
        /// </summary>
        public ImportSystemFileViewModel(string ImportFiles, string currentPath, IPod ipod)
        {
            isFastDrive = true;
            SuccessCount = 0;          
            fastDriveFile = ImportFiles;
            currentFloderPath = currentPath;
            TransferCompleteVisual = Visibility.Collapsed;
            TransferInfoVisual = Visibility.Visible;
            TransferProgress = 0;
            targetPod = ipod;
            _iphone = ipod.iPhoneObject;
            PrepareImport.getInstence().OnDispose();
            ResultDataManager.getInstence().ReleaseResultData();    
        }
#endregion

        #region Method
        /// <summary>
        /// The fast-drive branch assigns TotalSize, but the list branch adds to it, so the list
        /// branch relies on TotalSize starting at zero; for files of 10 and 20 bytes plus a folder
        /// holding 70, it ends at 100. Paths that are neither a file nor a folder add nothing.
        /// </summary>
        private void ComputeTotalSize()
        {
            if (isFastDrive)
            {
                if (File.Exists(fastDriveFile))
                {
                    TotalSize = CalculateLocalFileSize(fastDriveFile);
                }
                else if (Directory.Exists(fastDriveFile))
                {
                    TotalSize = CalculateLocalFolderSize(fastDriveFile);
                }
            }
            else
            {
                foreach (string path in _importFiles)
                {
                    if (File.Exists(path))
                    {
                        TotalSize += CalculateLocalFileSize(path);
                    }
                    else if (Directory.Exists(path))
                    {
                        TotalSize += CalculateLocalFolderSize(path);
                    }
                }
            }
        }

        public void StartProgress()
        {
            // Keeps the copy off the UI thread; all UI changes made from here go through
            // Application.Current.Dispatcher.
            Thread transferThread = new Thread(() =>
            {
                SpecifiedMsg = LanguageResManager.GetResourceValue("Transfer_text_id_1");
                TransferMsg = LanguageResManager.GetResourceValue("System_id_6");
                // The total is known before the callback is subscribed, so the first progress
                // callback already divides by the full size.
                ComputeTotalSize();
                if (_iphone != null)
                {
                    // The handler is attached only for the duration of the loop, so copies made on
                    // the same device object outside this window do not move this bar.
                    _iphone.FileCopyProgress += _iphone_FileCopyProgress;
                }
                foreach (string path in _importFiles)
                {
                    // A skip stops the remaining items, but the completion text and event still
                    // run with the counts reached so far.
                    if (IsSkip)
                        break;
                    // The suspend check runs between items, not during a single item's copy.
                    CheckSuspendThread();
                    // The counter is 1-based, so the third of five items shows "3/5".
                    CurrCount++;
                    string fileName = System.IO.Path.GetFileName(path);
                    iProgress_ProgressFileNameEvent(fileName);
                    SpecifiedMsg = string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"),fileName);
                    SpecifiedCount = CurrCount + "/" + TotalCount;
                    string destinationPath = System.IO.Path.GetFileName(path);
                    destinationPath = destinationPath.Replace("\\","/");
                    string folderPath = Path.Combine(currentFloderPath, destinationPath).Replace("\\", "/");
                    // Returns the device path actually used, which may carry a "(n)" suffix if the
                    // name was taken.
                    string newCreatePath = CopyItemToDevice(path, currentFloderPath);    
                    // This adds a success only when the source is not a local file, such as a
                    // folder; successes for individual files are counted inside CopyItemToDevice.
                    if (!File.Exists(path) && _iphone.ItemExists(newCreatePath))
                    {
                        SuccessCount++;
                    }
                }
                if (_iphone != null)
                {
                    _iphone.FileCopyProgress -= _iphone_FileCopyProgress;
                }
                // Builds the completion text from the counts; TransferComplete then updates the
                // view and raises ImportCompletedEvent.
                OnTransferCountEvent(SuccessCount, TotalCount);
                TransferComplete();
            })
            {
                Name = "ImportSystemFileThread"
            };
            transferThread.Start();
          
        }

        public void FastDriveTransfer()
        {
            // Runs synchronously; the caller's thread is blocked until the copy returns.
            ComputeTotalSize();
            // Refreshed just before reading, so the space check uses the device's current figure.
            targetPod.RefreshTotalDataAvailable();          
            // A fixed byte reserve is subtracted and the copy runs only if TotalSize is strictly
            // below the remainder; with 1,000,000,000 bytes available, the limit is 781,010,873.
            long dataAvailable = targetPod.DeviceInfo.TotalDataAvailable - 218989127L;
            if (TotalSize < dataAvailable)
            {
                if (_iphone != null)
                {
                    _iphone.FileCopyProgress += _iphone_FastDriveFileCopyProgress;
                }
                string fileName = System.IO.Path.GetFileName(fastDriveFile);
                iProgress_ProgressFileNameEvent(fileName);

                string destinationPath = System.IO.Path.GetFileName(fastDriveFile);
                destinationPath = destinationPath.Replace("\\", "/");
                string folderPath = Path.Combine(currentFloderPath, destinationPath).Replace("\\", "/");
                string newCreatePath = CopyItemToDevice(fastDriveFile, currentFloderPath);

                // Clears the device skip flag set by SkipFastDriveCommand, so a later copy on the
                // same device is not skipped.
                if (_iphone != null && _iphone.isSkip)
                {
                    _iphone.isSkip = false;
                }
                // Raised whether the copy finished or was skipped.
                if (ImportCompletedEvent != null)
                    ImportCompletedEvent(SuccessCount, TotalCount);
                if (_iphone != null)
                {
                    _iphone.FileCopyProgress -= _iphone_FastDriveFileCopyProgress;
                }
            }
            else
            {
                if(OnFileErrorMessageEvent != null)
                    OnFileErrorMessageEvent("Ex_OutOfDiskSpace",targetPod.DeviceInfo.DeviceName);
            }         
        }

        /// <summary>
        /// byteCopy is the increment since the last callback, so CopySize accumulates over every
        /// file in the run; e.g. 50 of 200 bytes gives 0.25, which becomes 90 units on a 360 bar.
        /// </summary>
        private void _iphone_FileCopyProgress(long fileLength, long bytesCopied, int byteCopy)
        {
            CopySize += byteCopy;
            double progress = CopySize / (double)TotalSize;
            iProgress_ProgressValueEvent(progress);
        }

        /// <summary>
        /// Reports raw cumulative bytes to the fast-drive listener; no bar width or animation is
        /// involved.
        /// </summary>
        private void _iphone_FastDriveFileCopyProgress(long fileLength, long bytesCopied, int byteCopy)
        {
            CopySize += byteCopy;
            if (FastDriveTransferProgressEvent!= null)
                FastDriveTransferProgressEvent(CopySize, TotalSize);
        }

        /// <summary>
        /// Files get a unique device path and are copied. Folders get a unique device folder, then
        /// their files and then their subfolders are copied into it recursively. The return value
        /// is the device path created, or empty when the source does not exist locally or no usable
        /// path could be made.
        /// </summary>
        private string CopyItemToDevice(string sourcePath, string directroy)
        {
            string resultPath = "";
            string desPath = System.IO.Path.GetFileName(sourcePath);
            if (System.IO.File.Exists(sourcePath)) //File
            {
                string fileName = System.IO.Path.GetFileNameWithoutExtension(sourcePath);
                string suffix = System.IO.Path.GetExtension(sourcePath);
                resultPath = CreatFilePath(_iphone, directroy, fileName, suffix); 
                if (!string.IsNullOrEmpty(resultPath) && _iphone != null)
                {
                    // Fast drive uses TempCopyFileToDevice and the list path uses
                    // AsyncCopyFileToDevice; in both cases a success is counted per file only if
                    // the item then exists on the device.
                    if (isFastDrive)
                    {
                        _iphone.TempCopyFileToDevice(sourcePath, resultPath);
                        if (_iphone.ItemExists(resultPath))
                        {
                            SuccessCount++;
                        }
                    }
                    else
                    {
                        _iphone.AsyncCopyFileToDevice(sourcePath, resultPath);
                        if (_iphone.ItemExists(resultPath))
                        {
                            SuccessCount++;
                        }

                    }
                }
            }
            else if (System.IO.Directory.Exists(sourcePath)) //direcotry
            {
                // The folder is created even if the local folder turns out to be empty or
                // unreadable.
                resultPath = CreatFolder(_iphone, directroy, desPath);
                string[] fileStrings=null;
                // A listing failure such as denied access counts as no files; the device folder
                // stays and subfolders are still tried.
                try
                {
                    fileStrings = System.IO.Directory.GetFiles(sourcePath);
                }
                catch
                {
                    fileStrings = null;
                }
                if (fileStrings != null && fileStrings.Length > 0)
                {
                    foreach (string fileString in fileStrings)
                    {
                        // Nested calls pass the new device folder as their parent, so the local
                        // tree is mirrored beneath it, and each nested file adds to SuccessCount.
                        CopyItemToDevice(fileString, resultPath);
                    }
                }
                string[] folderStrings=null;
                try
                {
                    folderStrings = System.IO.Directory.GetDirectories(sourcePath);              
                }
                catch
                {
                    folderStrings = null;
                }
                if (folderStrings != null && folderStrings.Length > 0)
                {
                    foreach (string folderString in folderStrings)
                    {
                        CopyItemToDevice(folderString, resultPath);
                    }
                }
            }
            return resultPath;
        }

        /// <summary>
        /// Tries the plain name, then name(1), name(2) and so on until the device reports it free;
        /// if "Photos" and "Photos(1)" exist, "Photos(2)" is created. Backslashes from Path.Combine
        /// are turned into the device's forward slashes.
        /// </summary>
        private string CreatFolder(IPhone phone, string fatherFolderPath, string folderName)
        {
            if (phone == null)
                return "";
            string folderNickname = folderName;
            string newPathName = System.IO.Path.Combine(fatherFolderPath, folderNickname);
            newPathName = newPathName.Replace("\\", "/");
            int count = 1;
            while (phone.ItemExists(newPathName))
            {
                folderNickname = folderName + "(" + count + ")";
                newPathName = System.IO.Path.Combine(fatherFolderPath, folderNickname);
                newPathName = newPathName.Replace("\\", "/");
                count++;
            }
            if (!phone.ItemExists(newPathName))
                phone.CreateDirectory(newPathName);
            return newPathName;
        }

        /// <summary>
        /// Returns an empty path for a null device or an empty parent folder. The name is cleaned
        /// through Tools.CorrectFileName, and if that yields nothing or throws, the "Common_id_10"
        /// resource name is used instead. Numbers go before the extension, so "a.txt" becomes
        /// "a(1).txt".
        /// </summary>
        private string CreatFilePath(IPhone phone, string fatherFolderPath, string fileName, string suffix)
        {
            if (phone == null)
                return "";
            string fileNickname = "";
            string newPathName = "";
            if (string.IsNullOrEmpty(fatherFolderPath))
            {
                LogMessager.WriteInfo("Father Folder Path is Null.");
                return "";
            }
            try
            {
                fileNickname = Tools.CorrectFileName(fileName);
                if (string.IsNullOrEmpty(fileNickname))
                {
                    fileName = LanguageResManager.GetResourceValue("Common_id_10");
                    fileNickname = fileName;
                }
                newPathName = System.IO.Path.Combine(fatherFolderPath, fileNickname + suffix);
                newPathName = newPathName.Replace("\\", "/");
            }
            catch(Exception ex)
            {
                fileName = LanguageResManager.GetResourceValue("Common_id_10");
                fileNickname = fileName;
                newPathName = System.IO.Path.Combine(fatherFolderPath, fileNickname + suffix);
                newPathName = newPathName.Replace("\\", "/");
                LogMessager.WriteInfo("Create File Path is Error. Exception:" + ex.Message);
            }
            int count = 1;
            while (phone.ItemExists(newPathName))
            {
                fileNickname = fileName + "(" + count + ")";
                newPathName = System.IO.Path.Combine(fatherFolderPath, fileNickname + suffix);
                newPathName = newPathName.Replace("\\", "/");
                count++;
            }                          
            return newPathName;
        }

        /// <summary>
        /// Returns 0 for any path that is not an existing file.
        /// </summary>
        private long CalculateLocalFileSize(string Path)
        {
            long FileSize = 0;
            if (System.IO.File.Exists(Path))
            {
                FileInfo file = new FileInfo(Path);
                FileSize = file.Length;
            }
            return FileSize;
        }

        /// <summary>
        /// Recursive sum of every file under the folder. A folder that cannot be read is skipped
        /// and adds nothing beyond what was already summed.
        /// </summary>
        private long CalculateLocalFolderSize(string Path)
        {
            long FileSize = 0;
            try
            {
            if (System.IO.Directory.Exists(Path))
            {
                DirectoryInfo Fileroot = new DirectoryInfo(Path);
                FileInfo[] files = Fileroot.GetFiles();
                if (files != null && files.Length > 0)
                {
                    foreach (FileInfo file in files)
                    {
                        FileSize += file.Length;
                    }
                }
                // Each subfolder is summed by its own call, so denied access deep in the tree only
                // drops that branch; exceptions other than UnauthorizedAccessException reach the
                // caller.
                DirectoryInfo[] directories = Fileroot.GetDirectories();
                if (directories != null && directories.Length > 0)
                {
                    foreach (DirectoryInfo directroy in directories)
                    {
                        FileSize += CalculateLocalFolderSize(directroy.FullName);
                    }
                }
            }
            }
            catch (UnauthorizedAccessException)
            {
            }
            return FileSize;
        }

        /// <summary>
        /// A value exactly equal to the full width returns without updating, leaving full-bar
        /// display to TransferComplete. Any width above 1 stops the wait animation, and values past
        /// the end are clamped to ProbarWidth.
        /// </summary>
        private void iProgress_ProgressValueEvent(double progress)
        {
            double tempLength = ProbarWidth * progress;
            if (tempLength == ProbarWidth)
                return;
            OnCloseProgressWaitAnimation(tempLength);
            if (tempLength >= ProbarWidth)
                TransferProgress = ProbarWidth;
            else
            {
                TransferProgress = tempLength;
            }
        }

        /// <summary>
        /// Invoke blocks the transfer thread until the UI thread has set the name; with no
        /// Application running it does nothing.
        /// </summary>
        private void iProgress_ProgressFileNameEvent(string fileName)
        {
            if (System.Windows.Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                CurrTranferFile = fileName;
             });
        }

        /// <summary>
        /// The success count is clamped to the range from 0 to transferCount and forced to 0 when
        /// the count is 0; e.g. 7 of 5 becomes 5. When unregistered, FreeItems minus the successes
        /// is recorded, so 10 free items and 3 copied records 7.
        /// </summary>
        private void OnTransferCountEvent(int success, int transferCount)
        {
            if (success < 0) success = 0;
            if (success > transferCount) success = transferCount;
            if (transferCount == 0) success = 0;
            if (!SoftwareInfo.IsRegister)
            {
                int freeItems = ProgramValidTools.getInstance().FreeItems;
                int transferCallCount = success;
                int feeCount = freeItems - transferCallCount;
                ProgramValidTools.getInstance().RecordTransFreeCount(feeCount);
            }
            string template = "";           
            // Only counts above one use the plural template; 0 and 1 both use the singular one.
            if (success > 1)
            {
                template = LanguageResManager.GetResourceValue("Transfer_text_complete_tips");
            }
            else
            {
                template = LanguageResManager.GetResourceValue("Transfer_text_complete_tip");
            }
            // The "XXXX" marker splits the template and empty parts are dropped. One part shows
            // the counts and then the text, while two parts show text, then the counts, then text.
            string[] arrayText = template.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrayText != null && arrayText.Length > 0)
            {
                if (System.Windows.Application.Current == null)
                    return;
                // The TextBlock and Runs are built on the UI thread because WPF elements belong to
                // the thread that created them.
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.FontSize = 13;
                    if (arrayText.Length == 1)
                    {
                        Run r1 = new Run();
                        r1.Text = success + " / " + transferCount;
                        CompleteTextBlock.Inlines.Add(r1);
                        Run rr1 = new Run();
                        rr1.Text = arrayText[0];
                         CompleteTextBlock.Inlines.Add(rr1);
                    }
                    else
                    {
                        Run r1 = new Run();
                        r1.Text = arrayText[0];
                       CompleteTextBlock.Inlines.Add(r1);
                       Run r2 = new Run();
                       r2.Text = success + " / " + transferCount;
                       CompleteTextBlock.Inlines.Add(r2);
                        Run r3 = new Run();
                        r3.Text = arrayText[1];
                        CompleteTextBlock.Inlines.Add(r3);
                    }
                  });
            }
        }

        /// <summary>
        /// Runs on the transfer thread at the end of StartProgress. It flips the view to the
        /// complete state, builds the view-file links, stops the animation, clears SingleTransfer's
        /// same-turn state, raises ImportCompletedEvent and then forces a collection.
        /// </summary>
        private void TransferComplete()
        {
            IsTransferComplete = true;
            TransferProgress = ProbarWidth;
            TransferCompleteVisual = Visibility.Visible;
            TransferInfoVisual = Visibility.Collapsed;
            TransferCompleteImgVisual = Visibility.Visible;
            TransferImgVisual = Visibility.Hidden;
            CreateExportViewFiles();
            StopTransferAnimation();
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            singleTransfer.IsSameTurn = false;
            singleTransfer.SameTurnPath = "";
            if (ImportCompletedEvent != null)
                ImportCompletedEvent(SuccessCount, TotalCount);
            GC.Collect();
        }

        private void StopTransferAnimation()
        {
            if (System.Windows.Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                if (ExprotControl != null)
                    ExprotControl.StopAnimationContorl();
            });
        }

        private void CreateExportViewFiles()
        {
            if (System.Windows.Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke((Action)delegate
            {              
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                var result = ResultDataManager.getInstence();
                // Any skipped or failed item from ResultDataManager switches the layout to a back
                // link and a result-window link separated by a "|" button; otherwise a sentence
                // with a single back button is shown.
                if (result.SkipCount > 0 || result.FailedCount > 0)
                {
                    FontButtonControl backView = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backView.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    backView.Margin = new Thickness(0, 0, 0, -3);
                    backView.Command = new RelayCommand((parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backView);
                    FontButtonControl backView3 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backView3.ButtonText = "|";
                    backView3.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(backView3);
                    FontButtonControl backView2 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backView2.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    backView2.Margin = new Thickness(0, 0, 0, -3);
                    backView2.Command = new RelayCommand((parms) =>
                    {
                        OnResultWindowCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backView2);
                }
                else
                {
                    string viewFileText = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                    if (string.IsNullOrEmpty(viewFileText))
                        return;
                    // Unlike the completion text, empty parts are kept here, and only the text
                    // before the marker is shown, followed by the button.
                    string[] arrayText = viewFileText.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                    Run run = new Run();
                    run.Text = arrayText[0];
                    run.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(run);
                    FontButtonControl backView = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backView.Margin = new Thickness(0, 0, 0, -4);
                    backView.Command = new RelayCommand((parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backView);
                }
             });
        }

        private void OnResultWindowCommand()
        {
            ToolsHelperView.OpenResultWindow();              
        }

        /// <summary>
        /// Raises CloseExportViewEvent, clears caches, then shows the main window's search control
        /// and disables its language menu.
        /// </summary>
        public void OnBackViewCommand()
        {
            if (CloseExportViewEvent != null)
            {
                CloseExportViewEvent();
            }
            CleanCaches();
            ProgramCaches caches = ProgramCaches.getInstence();
            caches.MainWindowVM.SetSearchControlVisibility(true);
            caches.MainWindowVM.LanguageMenuEnabled = false;
        }

        /// <summary>
        /// Clears the completion and limit flags and deletes the MediaConverter temporary folder if
        /// it exists.
        /// </summary>
        public void CleanCaches()
        {
            IsTransferComplete = false;
            IsLimitWinOcurd = false;
            MediaConverter media = MediaConverter.getInstence();
            if (Directory.Exists(media.ConvertTempPath))
            {
                ToolsHelperView.DeleteFolder(media.ConvertTempPath);
            } 
            GC.Collect();
        }

        /// <summary>
        /// Fills the bar and starts the control's wait animation on the UI thread, but only if an
        /// export control is attached.
        /// </summary>
        private void OnProgressWaitAnimation()
        {
            if (System.Windows.Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                if (ExprotControl != null)
                {
                    TransferProgress = ProbarWidth;
                    ExprotControl.StartWaitAnimation();
                }                    
            });
        }

        /// <summary>
        /// Stops the wait animation once the bar is wider than 1 unit and the control reports it is
        /// animating.
        /// </summary>
        private void OnCloseProgressWaitAnimation(double width)
        {
            if (System.Windows.Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                if (width > 1d && ExprotControl != null)
                {
                    if (ExprotControl.IsAnimation)
                        ExprotControl.StopWaitAnimation(); 
                }
            });
        }
#endregion

        /// <summary>
        /// Only sets IsSuspend; the base class decides how the pause takes effect.
        /// </summary>
        public void PauseFastDriveCommand()
        {
            IsSuspend = true;
        }
        /// <summary>
        /// Clears any pause, resets the thread and sets IsSkip for the list loop, and sets the
        /// device's own skip flag, which FastDriveTransfer clears after its copy returns.
        /// </summary>
        public void SkipFastDriveCommand()
        {
            IsSuspend = false;
            ResetThread();
            IsSkip = true;
            if (_iphone != null)
            {
                _iphone.isSkip = true;
            }
        }
        /// <summary>
        /// Resumes by clearing IsSuspend and resetting the thread, without touching either skip
        /// flag.
        /// </summary>
        public void StartFastDriveCommand()
        {
            IsSuspend = false;
            ResetThread();
        }
    }
}
