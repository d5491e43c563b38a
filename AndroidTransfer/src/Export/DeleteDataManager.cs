/*
 * Deletes tracks, photos, a photo album, apps, device files and recordings from the selected
 * device, each behind a DeleteProgressWindow. Each public Delete method stores its inputs in
 * fields, creates a new window, subscribes a load handler and opens the window. That handler
 * starts a named background thread that fetches the current device and then runs a deletion
 * procedure or deletes items directly. All window updates go through the WPF dispatcher because
 * they come from those threads. The inputs, window, procedure and SuccessCount live in fields, so
 * starting another run before one finishes replaces them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView.Dialog;
using CalrivioLib.Parsers.Photo;
using SyncLibrary;
using SyncLibrary.CommonEnum;
using SyncLibrary.Parsers.iTunesDB;
using SyncLibrary.Parsers.Recordings;
using SyncLibrary.Transfer.MediaOperate;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using DeleteTrack = SyncLibrary.Transfer.MediaOperate.DeleteTrack;

namespace AndroidTransfer.Export
{
    using System.Windows.Media.Animation;
    using AndroidTransfer.Model;
    using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;

    public class DeleteDataManager
    {
        /// <summary>
        /// Tracks for the media path. The field holds the caller's list itself, so clearing it on
        /// completion also empties the caller's list.
        /// </summary>
        private List<Track> deleteTrackList;
        /// <summary>
        /// Reset to 0 by DeleteMedia, the photo-list DeletePhoto, DeleteSystemFile and
        /// DeleteRecordingFile. The album overload and DeleteAppData leave it as it was. The
        /// success summary shows this value.
        /// </summary>
        private int _successCount;
        /// <summary>
        /// Passed to DeleteTrack as its enum name string.
        /// </summary>
        private SyncLibrary.CommonEnum.Nodes _nodeEnum = SyncLibrary.CommonEnum.Nodes.Song;

        public int SuccessCount
        {
            get { return _successCount; }
            set { _successCount = value; }
        }

        /// <summary>
        /// Window of the current run, replaced by every Delete call. Every UI update checks it for
        /// null before touching it.
        /// </summary>
        private DeleteProgressWindow deleteWindow;
        /// <summary>
        /// The procedure currently running. Its handlers are detached again when it completes.
        /// </summary>
        private AbstractProcedure _procedure;
        private PhotoDataAccess _photoDataAccess;
        /// <summary>
        /// Album whose photos are removed; set back to 0 when the photo path completes.
        /// </summary>
        private int albumKey;
        private List<NewPhoto> removePhotos;
        private NewPhotoAlbum _delPhotoAlbum;
        /// <summary>
        /// Copied into SuccessCount on photo completion, but only when there is no list of removed
        /// photos.
        /// </summary>
        private int _delAlbumCount;
        private List<ApplicationItemModel> appVMItems;
        private List<FolderItemViewModel> deleteItems;
        /// <summary>
        /// When true, the file path raises FastDriveDeleteProgressEvent after each item.
        /// </summary>
        private bool isOperate = false;
        /// <summary>
        /// Handed whole to RecordingFile.DeleteRecording.
        /// </summary>
        private Dictionary<int, string> deleteRecordingItems;
        private RecordingFile recordingManager;
        /// <summary>
        /// Full progress bar width; the drawn width is this times the progress ratio, so 45 of 100
        /// gives 135.
        /// </summary>
        private double _probarWidth = 300;
        public delegate void RemoveCollectionHandle(long TrackDBId);
        public delegate void ProcedureCompeleteHandler();
        public event RemoveCollectionHandle RemoveCollectionEvent;
        public event RemoveAppItemHandler RemoveAppItemEvent;
        public event ProcedureCompeleteHandler ProcedureCompeleteEvent;
        public event FastDriveDeleteProgressHandler FastDriveDeleteProgressEvent;

        public DeleteDataManager()
        {
            SuccessCount = 0;
        }

        /// <summary>
        /// Only prepares the run. Deleting begins when the window raises LoadSucessEvent, which
        /// starts the thread in deleteWindow_LoadSucessEvent.
        /// </summary>
        public void DeleteMedia(List<Track> trackList, SyncLibrary.CommonEnum.Nodes deletType)
        {
            SuccessCount = 0;
            deleteTrackList = trackList;
            _nodeEnum = deletType;
            ProgramCaches.getInstence();
            deleteWindow = new DeleteProgressWindow();
            deleteWindow.LoadSucessEvent += deleteWindow_LoadSucessEvent;
            ToolsHelperView.OpenTipsWindow(deleteWindow, "");
        }

        void deleteWindow_LoadSucessEvent()
        {
            // Work runs off the UI thread, which is why every window change below is dispatched.
            var deleteThread = new Thread(() =>
            {
                var _ipod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
                // With no device, it shows the completion text with the current count, waits one
                // second so it can be read, then closes. ProcedureCompeleteEvent is not raised on
                // this path.
                if (_ipod == null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                    SetDeleteTip(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete"), true);
                    Thread.Sleep(1000);
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (deleteWindow != null)
                        {
                            deleteWindow.Close();
                        }
                    });
                    return;
                }
                // All four handlers are attached before StartProcedure, so events raised once it
                // starts reach this manager.
                _procedure = new DeleteTrack(_ipod, deleteTrackList, _nodeEnum.ToString());
                SetDeleteTip(LanguageResManager.GetResourceValue("MSG_COM_Deleting"));

                _procedure.ProcedureErrorEvent += procedure_ProcedureErrorEvent;
                _procedure.ProcedureMessageEvent += procedure_ProcedureMessageEvent;
                _procedure.RemoveCollectionEvent += procedure_RemoveCollectionEvent;
                _procedure.ProcedureCompeleteEvent += procedure_ProcedureCompeleteEvent;
                _procedure.StartProcedure();
            })
            {
                Name = "Delete Thread"
            };
            deleteThread.Start();
        }

        /// <summary>
        /// Errors are ignored: no failure is counted or shown.
        /// </summary>
        private void procedure_ProcedureErrorEvent(string messID, params object[] parms)
        {
        }

        /// <summary>
        /// Expects parms[0] as the current step and parms[1] as the maximum, both boxed ints; null
        /// parms are ignored.
        /// </summary>
        private void procedure_ProcedureMessageEvent(string messID, params object[] parms)
        {
            if (parms == null)
            {
                return;
            }
            var procedureValue = (int)parms[0];
            var procedureMax = (int)parms[1];
            // Division is done in double: 5 of 20 gives 0.25, and the bar becomes 75 wide.
            double provalue = (double)procedureValue / procedureMax;
            if (Application.Current == null)
            {
                return;
            }
            // BeginInvoke queues the update, so the reporting thread does not wait for the UI.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The wait animation is stopped once progress passes 10%.
                if (provalue > 0.1 && deleteWindow != null)
                {
                    if (deleteWindow.IsAnimation)
                    {
                        deleteWindow.StopWaitAnimation();
                    }
                }
                if (deleteWindow != null)
                {
                    this.deleteWindow.ProgressWidth.Width = Math.Round(_probarWidth * provalue,2);
                }            
            }), null);
        }

        /// <summary>
        /// Each removed track adds one to the count, and its database id is forwarded to
        /// subscribers.
        /// </summary>
        void procedure_RemoveCollectionEvent(long TrackDBID)
        {
            SuccessCount++;
            if (RemoveCollectionEvent != null)
            {
                RemoveCollectionEvent(TrackDBID);
            }
        }

        /// <summary>
        /// Steps in order: hide the ornament image and wait for that, clear the track list, detach
        /// handlers, show the summary, pause one second, close the window, then notify.
        /// </summary>
        private void procedure_ProcedureCompeleteEvent(string messID, params object[] parms)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (deleteWindow != null)
                    {
                        deleteWindow.ornamentImage.Visibility = Visibility.Hidden;
                    }
                }));
            }
            if (deleteTrackList != null && deleteTrackList.Count > 0)
            {

                deleteTrackList.Clear();
            }
            // Detaching means the finished procedure no longer calls into this manager.
            _procedure.ProcedureErrorEvent -= procedure_ProcedureErrorEvent;
            _procedure.ProcedureMessageEvent -= procedure_ProcedureMessageEvent;
            _procedure.RemoveCollectionEvent -= procedure_RemoveCollectionEvent;
            _procedure.ProcedureCompeleteEvent -= procedure_ProcedureCompeleteEvent;
            // The summary count is the number of RemoveCollectionEvent calls received during the
            // run.
            SetDeleteTip(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete"), true);
            // This pause blocks the current thread so the summary stays visible before the window
            // closes.
            Thread.Sleep(1000);
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.Close();
                }                
            });
            
            // Raised only after the close has run. If Application.Current is null, the method
            // returns earlier and this is skipped.
            if (ProcedureCompeleteEvent != null)
            {
                ProcedureCompeleteEvent();
            }
        }

        /// <summary>
        /// Queues a tip update. With isSucess true, it hides the progress bar and shows a summary.
        /// SuccessCount is read when the queued action runs, not when this method is called.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {

            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;

                    if (isSucess)
                    {
                        deleteWindow.progressBorder.Visibility = Visibility.Hidden;
                        deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                        deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), this.SuccessCount);
                    }
                }               
            }), null);
        }

        /// <summary>
        /// Used by the photo, file and recording paths when the device is missing. It closes
        /// without any summary and raises ProcedureCompeleteEvent even when Application.Current is
        /// null.
        /// </summary>
        private void CloseDeleteWindowAndNotify()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (deleteWindow != null)
                    {
                        deleteWindow.Close();
                    }
                });
            }
            if (ProcedureCompeleteEvent != null)
            {
                ProcedureCompeleteEvent();
            }
        }

        #region photo
        /// <summary>
        /// Deletes the given photos from the album identified by _albumKey.
        /// </summary>
        public void DeletePhoto(PhotoDataAccess _photoManager, int _albumKey, List<NewPhoto> removePhotoList)
        {
            _photoDataAccess = _photoManager;
            albumKey = _albumKey;
            removePhotos = removePhotoList;
            SuccessCount = 0;
            ProgramCaches.getInstence();
            deleteWindow = new DeleteProgressWindow();
            deleteWindow.LoadSucessEvent += deletePhotoWindow_LoadSucessEvent;
            ToolsHelperView.OpenTipsWindow(deleteWindow, "");
        }


        /// <summary>
        /// Deletes one album. This overload does not reset SuccessCount; the count is later taken
        /// from delAlbumCount.
        /// </summary>
        public void DeletePhoto(PhotoDataAccess _photoManager, NewPhotoAlbum photoAlbum, int delAlbumCount)
        {
            _photoDataAccess = _photoManager;
            _delPhotoAlbum = photoAlbum;
            _delAlbumCount = delAlbumCount;
            ProgramCaches.getInstence();
            deleteWindow = new DeleteProgressWindow();
            deleteWindow.LoadSucessEvent += deleteAlbumWindow_LoadSucessEvent;
            ToolsHelperView.OpenTipsWindow(deleteWindow, "");
        }

        void deleteAlbumWindow_LoadSucessEvent()
        {
            // Unsubscribing makes the handler run only once for this window.
            deleteWindow.LoadSucessEvent -= deleteAlbumWindow_LoadSucessEvent;
            Thread deleteThread = new Thread(() =>
            {
                // The tip is set before the device check. A missing device goes through photo
                // completion, so the summary is still shown.
                SetDeleteTip(LanguageResManager.GetResourceValue("MSG_COM_Deleting"));
                var _ipod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
                if (_ipod == null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                    procedure_Photo_ProcedureCompeleteEvent(null,null);
                    return;
                }
                // If the album or data access is null, nothing is deleted but completion still
                // runs.
                if (_delPhotoAlbum != null && _photoDataAccess != null)
                {
                    List<NewPhotoAlbum> delPhotoAlbumList = new List<NewPhotoAlbum>();
                    // Wrapped in a one-element list for the list-taking DeletePhotos constructor.
                    delPhotoAlbumList.Add(_delPhotoAlbum);
                    _procedure = new DeletePhotos(_ipod, _photoDataAccess,delPhotoAlbumList);
                    _procedure.ProcedureErrorEvent += procedure_ProcedureErrorEvent;
                    _procedure.ProcedureMessageEvent += procedure_ProcedureMessageEvent;
                    _procedure.ProcedureCompeleteEvent += procedure_Photo_ProcedureCompeleteEvent;
                    _procedure.StartProcedure();
                }
                else
                {
                    procedure_Photo_ProcedureCompeleteEvent(null, null);
                }
            })
            {
                Name = "DelAirsyncAlbum"
            };
            deleteThread.Start();
        }

        private void deletePhotoWindow_LoadSucessEvent()
        {
            deleteWindow.LoadSucessEvent -= deletePhotoWindow_LoadSucessEvent;
            Thread deleteThread = new Thread(() =>
            {
                var _ipod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
                if (_ipod == null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                    CloseDeleteWindowAndNotify();
                    return;
                }
                List<int> removeKeys = new List<int>();
                // Only the photo keys are passed on. A null removePhotos would throw here.
                foreach (NewPhoto biphoto in removePhotos)
                {
                    removeKeys.Add(biphoto.Key);
                }
                SetDeleteTip(LanguageResManager.GetResourceValue("MSG_COM_Deleting"));
                _procedure = new DeletePhotos(_ipod, this._photoDataAccess, albumKey, removeKeys);
                _procedure.ProcedureErrorEvent += procedure_ProcedureErrorEvent;
                _procedure.ProcedureMessageEvent += procedure_ProcedureMessageEvent;
                _procedure.ProcedureCompeleteEvent += procedure_Photo_ProcedureCompeleteEvent;
                _procedure.StartProcedure();
            })
            {
                Name = "DelAirSyncPhoto"
            };
            deleteThread.Start();
        }

        /// <summary>
        /// SuccessCount is the number requested, not counted per photo. A non-empty photo list
        /// takes precedence over the album count; for example, 3 photos gives 3.
        /// </summary>
        private void procedure_Photo_ProcedureCompeleteEvent(string messID, params object[] parms)
        {
            albumKey = 0;
            if (removePhotos != null && removePhotos.Count > 0)
            {
                SuccessCount = removePhotos.Count;
            }
            else if (_delAlbumCount > 0)
            {
                _delPhotoAlbum = null;
                SuccessCount = _delAlbumCount;
            }
            if (_procedure != null)
            {
                _procedure.ProcedureErrorEvent -= procedure_ProcedureErrorEvent;
                _procedure.ProcedureMessageEvent -= procedure_ProcedureMessageEvent;
                _procedure.ProcedureCompeleteEvent -= procedure_ProcedureCompeleteEvent;
            }
            // Unlike the media path, ProcedureCompeleteEvent is raised here before the one-second
            // pause and before the window closes.
            SetDeleteTip(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete"), true);

            if (ProcedureCompeleteEvent != null)
            {
                ProcedureCompeleteEvent();
            }
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (deleteWindow != null)
                    {
                        deleteWindow.ornamentImage.Visibility = Visibility.Hidden;
                    }
                }));
            }
            // Keeps the summary visible for a second before the close.
            Thread.Sleep(1000);
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.Close();
                }
            });
        }
        #endregion

        #region app
        public delegate void RemoveAppItemHandler(ApplicationItemModel deleApp);
        /// <summary>
        /// No SuccessCount reset and no progress updates; subscribers follow progress through
        /// RemoveAppItemEvent.
        /// </summary>
        public void DeleteAppData(List<ApplicationItemModel> selectedAppVMItems)
        {
            appVMItems = selectedAppVMItems;
            ProgramCaches.getInstence();
            deleteWindow = new DeleteProgressWindow();
            deleteWindow.LoadSucessEvent += deleteWindow_app_LoadSucessEvent;
            ToolsHelperView.OpenTipsWindow(deleteWindow, "");
        }

        void deleteWindow_app_LoadSucessEvent()
        {
            // The device is fetched before the thread starts, unlike the other paths.
            var _ipod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
            Thread deleteThread = new Thread(() =>
            {
                // A null device skips every removal, but the window still closes and completion is
                // raised.
                if (_ipod != null)
                {
                    foreach (ApplicationItemModel app in appVMItems)
                    {
                        // Apps are removed one at a time. The result is not checked, and the event
                        // is raised for each app on the background thread.
                        _ipod.AppObject.RemoveApplication(app.AppKey, app.AppName, false);
                        if (RemoveAppItemEvent != null)
                        {
                            RemoveAppItemEvent(app);
                        }
                    }
                }
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (deleteWindow != null)
                            deleteWindow.Close();
                    });
                }
                // Raised even when Application.Current is null.
                if (ProcedureCompeleteEvent != null)
                {
                    ProcedureCompeleteEvent();
                }
            })
            {
                Name = "DeleteThread"
            };
            deleteThread.Start();
        }
        #endregion

        #region File
        public delegate void FastDriveDeleteProgressHandler(FolderItemViewModel fileVM);
        /// <summary>
        /// isOperating defaults to false, so per-item progress events are off unless asked for.
        /// </summary>
        public void DeleteSystemFile(List<FolderItemViewModel> selectedItems, bool isOperating = false)
        {
            isOperate = isOperating;
            deleteItems = selectedItems;
            SuccessCount = 0;
            ProgramCaches.getInstence();
            deleteWindow = new DeleteProgressWindow();
            deleteWindow.LoadSucessEvent += deleteSystemWindow_LoadSucessEvent;
            ToolsHelperView.OpenTipsWindow(deleteWindow, "");
        }

        void deleteSystemWindow_LoadSucessEvent()
        {
            Thread deleteThread = new Thread(() =>
                                                 {
                                                     var _ipod = ProgramCaches.getInstence().GetCurrSelDeviceIPod();
                                                     if (_ipod == null)
                                                     {
                                                         ToolsHelper.SysLog.LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                                                         CloseDeleteWindowAndNotify();
                                                         return;
                                                     }
                                                     SetDeleteTip(LanguageResManager.GetResourceValue("MSG_COM_Deleting"));
                                                     foreach (FolderItemViewModel folderItem in deleteItems)
                                                     {
                                                         // Success is judged afterwards by whether the path
                                                         // still exists as a file or a folder. If it does,
                                                         // the item's title is recorded as a failure under
                                                         // MSG_COM_Delete_Failed.
                                                         _ipod.FileSystem.DeleteItem(folderItem.FilePath);
                                                         if (!folderItem.IsFolder && !_ipod.FileSystem.FileExists(folderItem.FilePath))
                                                         {
                                                             SuccessCount++;
                                                         }
                                                         else if (folderItem.IsFolder && !_ipod.FileSystem.DirectoryExists(folderItem.FilePath))
                                                         {
                                                             SuccessCount++;
                                                         }
                                                         else
                                                         {
                                                             ResultDataManager.getInstence().AddFailedToCollection(
                                                                folderItem.Title, "MSG_COM_Delete_Failed");
                                                         }

                                                         // The per-item event fires for failed items as well
                                                         // as deleted ones.
                                                         if (isOperate)
                                                         {
                                                             if (this.FastDriveDeleteProgressEvent != null)
                                                             {
                                                                 this.FastDriveDeleteProgressEvent(folderItem);
                                                             }
                                                         }
                                                     }
                                                     // Without Application.Current, the method returns
                                                     // here, and neither the close nor
                                                     // ProcedureCompeleteEvent happens.
                                                     if (Application.Current == null)
                                                     {
                                                         return;
                                                     }
                                                     Application.Current.Dispatcher.Invoke(() =>
                                                         {
                                                             if (deleteWindow != null)
                                                             {
                                                                 deleteWindow.Close();
                                                             }
                                                         });
                                                     if (ProcedureCompeleteEvent != null)
                                                     {
                                                         ProcedureCompeleteEvent();
                                                     }
                                                 })
                                             {
                                                 Name = "Delete Thread"
                                             };
            deleteThread.Start();
        }
        #endregion

        #region RecordingFile

        /// <summary>
        /// The dictionary maps int keys to strings and is handed whole to the recording manager.
        /// </summary>
        public void DeleteRecordingFile(Dictionary<int, string> selectedItems, RecordingFile recordingM)
        {
            deleteRecordingItems = selectedItems;
            recordingManager = recordingM;
            SuccessCount = 0;
            ProgramCaches.getInstence();
            deleteWindow = new DeleteProgressWindow();
            deleteWindow.LoadSucessEvent += deleteRecordingWindow_LoadSucessEvent;
            ToolsHelperView.OpenTipsWindow(deleteWindow, "");
        }

        void deleteRecordingWindow_LoadSucessEvent()
        {
            Thread deleteThread = new Thread(() =>
            {
                if (ProgramCaches.getInstence().GetCurrSelDeviceIPod() == null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Device ipod object lost, Export to pc stop.");
                    CloseDeleteWindowAndNotify();
                    return;
                }
                SetDeleteTip(LanguageResManager.GetResourceValue("MSG_COM_Deleting"));
                // SuccessCount becomes whatever DeleteRecording returns. No summary tip is shown
                // before the window closes.
                SuccessCount = recordingManager.DeleteRecording(deleteRecordingItems);
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (deleteWindow != null)
                    {
                        deleteWindow.Close();
                    }
                });
                if (ProcedureCompeleteEvent != null)
                {
                    ProcedureCompeleteEvent();
                }
            })
            {
                Name = "Delete Thread"
            };
            deleteThread.Start();
        }
        #endregion

    }
}
