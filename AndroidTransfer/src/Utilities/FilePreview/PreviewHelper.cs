/*
 * Previews a phone file by downloading it into a temporary "Preview" folder and opening it with
 * its associated program. PreviewFile picks the HTTP communicator, name and size that match the
 * control's view model, refuses files over the size limit, pushes a request onto a stack and calls
 * Preview. Preview drains the stack on a background thread and opens a PreviewWindow for each
 * request on the main thread. The window's Loaded handler runs the export on a task and reports
 * progress or failure back to the window. The singleton shares currentModel, previewControl and
 * transferPath between these steps.
 */
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Model;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ToolsHelper;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.FilePreview
{
    public class PreviewHelper
    {
	    /// <summary>
	    /// Created lazily under lockObj; creating it also empties and recreates the temp folder.
	    /// </summary>
	    private static PreviewHelper helper;

	    private static readonly object lockObj = new object();

	    /// <summary>
	    /// Pending requests. Because this is a stack, the most recently requested file is previewed
	    /// first.
	    /// </summary>
	    private Stack<PreviewFileModel> previewStack = new Stack<PreviewFileModel>();

	    private PreviewFileModel currentModel;

	    /// <summary>
	    /// True while the background loop runs, so a further Preview call returns at once and its
	    /// request is picked up by the running loop.
	    /// </summary>
	    private bool isPreviewing;

	    public string transferPath;

	    private PreviewWindow previewControl;

	    /// <summary>
	    /// Last progress value forwarded to the window; later updates are throttled against it.
	    /// </summary>
	    private double currentProgress;

	    private string tempPath;

	    /// <summary>
	    /// Set by StopPreview and cleared by the loop when it acts on it.
	    /// </summary>
	    private bool isStop;

	    public static PreviewHelper GetInstance()
	    {
		    lock (lockObj)
		    {
			    if (helper == null)
			    {
				    helper = new PreviewHelper();
				    helper.GetTempPath();
			    }
			    return helper;
		    }
	    }

	    public void PreviewFile(UserControl control, object fileObject)
	    {
		    if (control == null)
		    {
			    LogMessager.WriteInfo("Preview File: control is null.");
			    return;
		    }
		    if (fileObject == null)
		    {
			    LogMessager.WriteInfo("Preview File: file is null.");
			    return;
		    }
		    BaseHttpCommunicate baseHttpCommunicate = null;
		    string currentFileName = "";
		    long? currentFileSize = null;
		    // A DetailManagerBase with a menu item chooses by ItemCategory. Each branch needs the
		    // matching view model and file model types; otherwise the communicator stays null and
		    // nothing is queued. Preview still runs in that case, for any earlier requests.
		    DetailManagerBase detailManagerBase = control.DataContext as DetailManagerBase;
		    if (detailManagerBase != null && detailManagerBase.menuItemModel != null)
		    {
			    MenuItemCategory itemCategory = detailManagerBase.menuItemModel.ItemCategory;
			    MenuItemCategory menuItemCategory = itemCategory;
			    if (menuItemCategory != MenuItemCategory.PhotoLibrary)
			    {
				    if (menuItemCategory == MenuItemCategory.Music)
				    {
					    ARMusicViewModel aRMusicViewModel = detailManagerBase as ARMusicViewModel;
					    if (aRMusicViewModel != null)
					    {
						    baseHttpCommunicate = aRMusicViewModel._httpAduio;
						    currentFileName = (fileObject as HttpAudioModel)?.displayName;
						    currentFileSize = (fileObject as HttpAudioModel)?.size;
					    }
				    }
				    else if (menuItemCategory == MenuItemCategory.Movies)
				    {
					    ARVideoViewModel aRVideoViewModel = detailManagerBase as ARVideoViewModel;
					    if (aRVideoViewModel != null)
					    {
						    baseHttpCommunicate = aRVideoViewModel._httpVideo;
						    currentFileName = (fileObject as HttpVideoModel)?.name;
						    currentFileSize = (fileObject as HttpVideoModel)?.size;
					    }
				    }
				    else if (menuItemCategory == MenuItemCategory.RingTones)
				    {
					    ARRingtoneViewModel aRRingtoneViewModel = detailManagerBase as ARRingtoneViewModel;
					    if (aRRingtoneViewModel != null)
					    {
						    baseHttpCommunicate = aRRingtoneViewModel._httpRingtone;
						    currentFileName = (fileObject as HttpRingtoneModel)?.displayName;
						    int? size = (fileObject as HttpRingtoneModel)?.size;
						    // The ringtone size is an int. It is widened to long? and stays null
						    // when the file model is not an HttpRingtoneModel.
						    currentFileSize = (size.HasValue ? new long?(size.GetValueOrDefault()) : null);
					    }
				    }
				    else if (menuItemCategory == MenuItemCategory.Compressed)
				    {
					    ARCompressViewModel aRCompressViewModel = detailManagerBase as ARCompressViewModel;
					    if (aRCompressViewModel != null)
					    {
						    baseHttpCommunicate = aRCompressViewModel._httpDocument;
						    currentFileName = (fileObject as HttpDocumentModel)?.displayName;
						    currentFileSize = (fileObject as HttpDocumentModel)?.fileSize;
					    }
				    }
				    else if (menuItemCategory == MenuItemCategory.Document)
				    {
					    ARiBookViewModel aRiBookViewModel = detailManagerBase as ARiBookViewModel;
					    if (aRiBookViewModel != null)
					    {
						    baseHttpCommunicate = aRiBookViewModel._httpiBook;
						    currentFileName = (fileObject as HttpDocumentModel)?.displayName;
						    currentFileSize = (fileObject as HttpDocumentModel)?.fileSize;
					    }
				    }
				    else if (menuItemCategory == MenuItemCategory.Apk)
				    {
					    ARApkViewModel aRApkViewModel = detailManagerBase as ARApkViewModel;
					    if (aRApkViewModel != null)
					    {
						    baseHttpCommunicate = aRApkViewModel._httpDocument;
						    currentFileName = (fileObject as HttpDocumentModel)?.displayName;
						    currentFileSize = (fileObject as HttpDocumentModel)?.fileSize;
					    }
				    }
			    }
			    else
			    {
				    ARPhotosViewModel aRPhotosViewModel = detailManagerBase as ARPhotosViewModel;
				    if (aRPhotosViewModel != null)
				    {
					    baseHttpCommunicate = aRPhotosViewModel._httpPhoto;
					    currentFileName = (fileObject as HttpPhotoModel)?.name;
					    currentFileSize = (fileObject as HttpPhotoModel)?.size;
				    }
			    }
			    // A file larger than this many bytes is refused with a message and never queued. A
			    // file of unknown size passes.
			    if (currentFileSize.HasValue && currentFileSize.Value > 25165824)
			    {
				    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Preview_NotSupprot"), ButtonType.Ok, isStop: false);
				    return;
			    }
			    if (baseHttpCommunicate != null)
			    {
				    PreviewFileModel item = new PreviewFileModel
				    {
					    httpCommunicate = baseHttpCommunicate,
					    fileModel = fileObject,
					    tipControl = new TipsControl(),
					    fileName = currentFileName
				    };
				    previewStack.Push(item);
			    }
			    // GetTempPath leaves tempPath empty when the folder could not be created, and then
			    // nothing is previewed.
			    if (!string.IsNullOrEmpty(tempPath))
			    {
				    Preview();
			    }
			    else
			    {
				    LogMessager.WriteInfo("Preview File: Temp path is empty.");
			    }
			    return;
		    }
		    // Any other control must have the file manager view model, which always downloads
		    // through its document communicator.
		    AndroidFileManageViewModel androidFileManageViewModel = control.DataContext as AndroidFileManageViewModel;
		    if (androidFileManageViewModel != null)
		    {
			    baseHttpCommunicate = androidFileManageViewModel._httpDocument;
			    currentFileName = (fileObject as HttpDocumentModel)?.displayName;
			    currentFileSize = (fileObject as HttpDocumentModel)?.fileSize;
			    if (currentFileSize.HasValue && currentFileSize.Value > 25165824)
			    {
				    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Preview_NotSupprot"), ButtonType.Ok, isStop: false);
			    }
			    else
			    {
				    if (baseHttpCommunicate != null)
				    {
					    PreviewFileModel previewFile = new PreviewFileModel
					    {
						    httpCommunicate = baseHttpCommunicate,
						    fileModel = fileObject,
						    tipControl = new TipsControl(),
						    fileName = currentFileName
					    };
					    previewStack.Push(previewFile);
				    }
				    else
				    {
					    LogMessager.WriteInfo("Preview File: http is null.");
				    }
				    if (!string.IsNullOrEmpty(tempPath))
				    {
					    Preview();
				    }
				    else
				    {
					    LogMessager.WriteInfo("Preview File: (Files)Temp path is empty.");
				    }
			    }
		    }
		    else
		    {
			    LogMessager.WriteInfo("Preview File: DataContext is not match.");
		    }
	    }

	    private void Preview()
	    {
		    if (isPreviewing)
		    {
			    return;
		    }
		    if (!Directory.Exists(tempPath))
		    {
			    Directory.CreateDirectory(tempPath);
		    }
		    // Set before the thread starts, so calls that arrive in the meantime cannot start a
		    // second loop.
		    isPreviewing = true;
		    FunctionInvoke.InvokeByThread(delegate
		    {
			    while (true)
			    {
				    // A stop request is consumed here and ends the loop before the next pop. The
				    // remaining requests stay on the stack for the next Preview call.
				    if (isStop)
				    {
					    isStop = false;
					    break;
				    }
				    if (previewStack.Count == 0)
				    {
					    break;
				    }
				    transferPath = "";
				    currentModel = previewStack.Pop();
				    // The window is built and opened on the UI thread. After OpenTipsWindow
				    // returns, the communicator's current command is skipped and the communicator
				    // disposed. previewControl is then cleared, so later callbacks from the export
				    // no longer reach the window.
				    FunctionInvoke.InvokeByMainThread(delegate
				    {
					    previewControl = new PreviewWindow(currentModel.fileName);
					    previewControl.Loaded += PreviewControl_Loaded;
					    previewControl.RetryEvent += PreviewControl_RetryEvent;
					    ToolsHelperView.OpenTipsWindow(previewControl);
					    currentModel?.httpCommunicate?.SkipCommand();
					    currentModel?.httpCommunicate?.DisposeAndroidCommunicate();
					    previewControl = null;
				    });
			    }
			    isPreviewing = false;
		    });
	    }

	    /// <summary>
	    /// First checks the device at the communicator's RequestIP through the cached
	    /// MoveToiOSViewModel. The download restarts, by calling the Loaded handler directly, only
	    /// when that check reports true.
	    /// </summary>
	    private void PreviewControl_RetryEvent(string obj)
	    {
		    MoveToiOSViewModel moveToiOSVM = ProgramCaches.getInstence().MoveToiOSVM;
		    if (moveToiOSVM != null && currentModel?.httpCommunicate != null)
		    {
			    moveToiOSVM.CheckDeviceStatus(currentModel.httpCommunicate.RequestIP, delegate(object sender, bool isRet)
			    {
				    if (isRet)
				    {
					    PreviewControl_Loaded(null, null);
				    }
			    });
		    }
	    }

	    /// <summary>
	    /// Unsubscribes itself so that a reload of the window does not start a second export.
	    /// Export is called on a task, and the progress and error handlers are attached only for
	    /// the duration of that call.
	    /// </summary>
	    private void PreviewControl_Loaded(object sender, RoutedEventArgs e)
	    {
		    if (currentModel != null)
		    {
			    if (previewControl != null)
			    {
				    previewControl.Loaded -= PreviewControl_Loaded;
			    }
			    FunctionInvoke.InvokeByTaskFactory(delegate
			    {
				    currentProgress = 0.0;
				    // isGetPath is set around the export; afterwards exportPath is read as the
				    // location of the downloaded file.
				    currentModel.httpCommunicate.isGetPath = true;
				    currentModel.httpCommunicate.TransferProgressEvent += HttpCommunicate_TransferProgressEvent;
				    currentModel.httpCommunicate.SingleTransferItemErrorEvent += HttpCommunicate_SingleTransferItemErrorEvent;
				    currentModel.httpCommunicate.Export(tempPath, currentModel.fileModel);
				    currentModel.httpCommunicate.TransferProgressEvent -= HttpCommunicate_TransferProgressEvent;
				    currentModel.httpCommunicate.SingleTransferItemErrorEvent -= HttpCommunicate_SingleTransferItemErrorEvent;
				    currentModel.httpCommunicate.isGetPath = false;
				    transferPath = currentModel.httpCommunicate.exportPath;
				    if (!string.IsNullOrEmpty(transferPath) && File.Exists(transferPath))
				    {
					    FunctionInvoke.InvokeByMainThread(delegate
					    {
						    if (previewControl != null && previewControl.IsLoaded)
						    {
							    // The file is opened only if the window is still loaded and the
							    // file is not empty. The window is closed first, then
							    // Process.Start opens the file with its associated program. A
							    // zero-length file shows the download-failed message instead.
							    if (new FileInfo(transferPath).Length > 0)
							    {
								    previewControl.Close();
								    Process.Start(transferPath);
							    }
							    else
							    {
								    previewControl?.SetFailedMessage("preview_subtitle_failed_downloadfailed");
							    }
						    }
					    });
				    }
				    else
				    {
					    FunctionInvoke.InvokeByMainThread(delegate
					    {
						    previewControl?.SetFailedMessage("preview_subtitle_failed_notexist");
					    });
				    }
			    });
		    }
	    }

	    /// <summary>
	    /// Any item error shows the download-failed message, as long as a window is still set.
	    /// </summary>
	    private void HttpCommunicate_SingleTransferItemErrorEvent(string message, string errorCode)
	    {
		    FunctionInvoke.InvokeByMainThread(delegate
		    {
			    previewControl?.SetFailedMessage("preview_subtitle_failed_downloadfailed");
		    });
	    }

	    /// <summary>
	    /// Forwards progress only when it has risen by at least 1 over the last forwarded value.
	    /// Starting from 0, 0.5 is skipped and 1.0 is sent and stored; then 1.7 is skipped and 2.0
	    /// is sent. This limits how many updates are dispatched to the UI thread.
	    /// </summary>
	    private void HttpCommunicate_TransferProgressEvent(double progress)
	    {
		    if (!(progress < currentProgress + 1.0))
		    {
			    currentProgress = progress;
			    FunctionInvoke.InvokeByMainThread(delegate
			    {
				    previewControl?.UpdateProgress(progress);
			    });
		    }
	    }

	    /// <summary>
	    /// Deletes any earlier Preview folder with its contents, ignoring failures, then recreates
	    /// it. If creating it fails, tempPath becomes empty and previewing is disabled.
	    /// </summary>
	    private void GetTempPath()
	    {
		    tempPath = Path.Combine(Path.GetTempPath(), "Preview");
		    if (Directory.Exists(tempPath))
		    {
			    try
			    {
				    Directory.Delete(tempPath, recursive: true);
			    }
			    catch (Exception)
			    {
			    }
		    }
		    try
		    {
			    Directory.CreateDirectory(tempPath);
		    }
		    catch (Exception)
		    {
			    tempPath = "";
		    }
	    }

	    /// <summary>
	    /// Only raises a flag. The current window and download carry on, and the loop stops before
	    /// taking the next request.
	    /// </summary>
	    public void StopPreview()
	    {
		    isStop = true;
	    }

	    /// <summary>
	    /// Deletes only the files directly inside the folder and ignores any that cannot be
	    /// removed. Subfolders and the folder itself remain.
	    /// </summary>
	    public void ClearTempPath()
	    {
		    if (!string.IsNullOrEmpty(tempPath) && Directory.Exists(tempPath))
		    {
			    string[] files = Directory.GetFiles(tempPath);
			    foreach (string path in files)
			    {
				    try
				    {
					    File.Delete(path);
				    }
				    catch
				    {
				    }
			    }
		    }
	    }
    }
}
