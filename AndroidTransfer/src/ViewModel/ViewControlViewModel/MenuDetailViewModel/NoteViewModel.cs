/*
 * Loads, lists, edits, deletes, searches and exports the notes of a connected device. The
 * constructor gets a note service from InformationFactory, looks up the device by serial number
 * and loads the notes on the calling thread; Refresh reloads them on a new thread. Every device
 * operation opens the service, checks CheckICloudIsOpen, does its work and closes the service,
 * even when opening failed. A load puts the raw notes in AllNotes and wraps each one in a
 * NoteItemViewModel in the bound NoteItems list, adding them through the dispatcher; edits,
 * inserts and deletes send the change and then reload NoteItems or trim it. Search replaces
 * NoteItems with matches while CachesNoteList keeps the full list until the search text is
 * cleared.
 */
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.View.WindowView.Dialog;
using SyncLibrary.Parsers.Information.Factory;
using SyncLibrary.Parsers.Information.Interface;
using SyncLibrary.Parsers.Information.Model;
using SyncLibrary.Parsers.Information.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// Implements IRefreshAndDel through Refresh and Delete. AddData, AddToiTunes, ImportToDevice,
    /// PreViewData and MoveToIOSDevice are empty here.
    /// </summary>
    public class NoteViewModel : DetailManagerBase, IRefreshAndDel
    {
        #region Field

        /// <summary>
        /// Raw notes from the last query. Each load sets this to null first, and it stays null when
        /// the service fails to open or the query throws, which is why callers check it.
        /// OnInsertDataEvent recreates it when it is null.
        /// </summary>
        public List<Note> AllNotes = new List<Note>();
        /// <summary>
        /// Item whose NoteKey OnModifyDataEvent looks up in AllNotes; it is assigned from outside
        /// before ModifyData is called.
        /// </summary>
        public NoteItemViewModel currentNoteModle;
        /// <summary>
        /// Raw editor text. OnModifyDataEvent and OnInsertDataEvent turn it into HTML content with
        /// ModifySaveContent and into a subject with ModifySaveSubject.
        /// </summary>
        public string newContent = "";
        /// <summary>
        /// Key of the last note saved by OnModifyDataEvent. GetDatas reselects the item with this
        /// key after a reload and selects the first item while it is empty; nothing here clears it
        /// again.
        /// </summary>
        private string _currentNoteKey = "";
        private string _currentDate = "";
        private string _currentContent = "";
        /// <summary>
        /// Deferred LINQ query over the checked items, set by GetSelectCount, so every enumeration
        /// reflects the current IsCheck values. ExportToPC resets it to null.
        /// </summary>
        private IEnumerable<NoteItemViewModel> _selectTrackList;
        private Visibility _isShowControl = Visibility.Collapsed;
        private ObservableCollection<NoteItemViewModel> _noteItems = new ObservableCollection<NoteItemViewModel>();
        /// <summary>
        /// Snapshot of the full item list while a search is active; null when no search is in
        /// progress.
        /// </summary>
        private List<NoteItemViewModel> CachesNoteList;
        /// <summary>
        /// Set to true by the constructor when the device version's major number is 9 or more.
        /// </summary>
        private bool _isHightVersion = false;
        /// <summary>
        /// Progress dialog of the current delete; SetDeleteTip updates it only after Delete has
        /// created it.
        /// </summary>
        DeleteProgressWindow deleteWindow;
        /// <summary>
        /// Notes picked by Delete, kept here because OnDeleteDataEvent runs later, from the
        /// dialog's load event, and deletes exactly these.
        /// </summary>
        private List<Note> notes;
        #endregion

        #region Property

        public string CurrentDate
        {
            get
            {
                return _currentDate;
            }
            set
            {
                _currentDate = value;

                OnPropertyChanged("CurrentDate");
            }
        }

        public string CurrentContent
        {
            get
            {
                return _currentContent;
            }
            set
            {
                _currentContent = value;
                OnPropertyChanged("CurrentContent");
            }
        }
        /// <summary>
        /// Unlike the other properties, this raises no change notification.
        /// </summary>
        public bool IsHightVersion
        {
            get { return _isHightVersion; }
            set { _isHightVersion = value; }
        }
        private ICommand _importCommand = null;
        /// <summary>
        /// Every read returns a new RelayCommand that calls AddData, which is empty here; a value
        /// given to the setter is only stored in _importCommand.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                return new RelayCommand(new Action<object>((param) => AddData()));
            }
            set { _importCommand = value; }
        }
        /// <summary>
        /// Opened before and closed after each device operation; CheckICloudIsOpen and the query,
        /// insert, modify and delete calls are only made between those two calls.
        /// </summary>
        private IServiceNote service;


        /// <summary>
        /// Bound to the view. GetDatas adds and clears items through Application.Current.Dispatcher
        /// because Refresh runs it on a worker thread.
        /// </summary>
        public ObservableCollection<NoteItemViewModel> NoteItems
        {
            get
            {
                return _noteItems;
            }
            set
            {
                _noteItems = value;
                OnPropertyChanged("NoteItems");
            }
        }
        /// <summary>
        /// Visible only while at least one note is listed; the code sets it to the opposite of
        /// IsHasData whenever the list changes.
        /// </summary>
        public Visibility IsShowControl
        {
            get
            {
                return _isShowControl;
            }
            set
            {
                _isShowControl = value;
                OnPropertyChanged("IsShowControl");
            }
        }
        #endregion

        #region Constructor
        public NoteViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // The service is created first because CreateNoDataControl and the device lookup below
            // both come before the load.
            this.service = InformationFactory.CreateServiceNote();

            //show no data prompt means show control is false
            CreateNoDataControl(ImportCommand);

            // Finds the device by the menu item's serial number; when there is no device,
            // IsHightVersion stays false.
            this.service.devicePod = SyncLibrary.CPod.CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);

            if (this.service.devicePod != null)
            {
                if (CommonTools.ConverStringToVersion(this.service.devicePod.DeviceInfo.Version).Major >= 9)
                {
                    IsHightVersion = true;
                }
            }

            // Runs the load synchronously, so the constructor does not return until the query has
            // finished.
            if (this.service != null)
            {
                GetDatas();
            }


        }
        #endregion

        #region MyRegion
        /// <summary>
        /// AddNoteEvent forwards the titles reported by Service_Note.AddNoteCompleteEvent while
        /// ToDeviceNotes is inserting notes.
        /// </summary>
        public delegate void AddNoteHandler(string noteTitle);

        public event AddNoteHandler AddNoteEvent;
        #endregion

        #region Method


        /// <summary>
        /// Full reload: clears the list, shows the loading state, queries the device, sets the
        /// empty or data state, fills NoteItems, restores the selection, reports statistics and
        /// raises LoadComplete. It runs on the constructor's thread or on a Refresh thread.
        /// </summary>
        private void GetDatas()
        {
            // AllNotes is reset so that a failed open or query leaves it null, and the bound list
            // is cleared on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.AllNotes = null;
                NoteItems.Clear();

            }));

            // The loading indicator stays on and the tool buttons stay disabled until the end of
            // the method.
            this.IsHasData = Visibility.Collapsed;
            IsDataLoading = Visibility.Visible;
            IsShowControl = Visibility.Collapsed;
            SetDetailToolsBtnEnable(false);

            UpdateLoadDataProgress();


            // When the service fails to open, AllNotes stays null, the menu count is left
            // unchanged and the view falls through to the no-data state.
            if (this.service.OpenNoteService())
            {
                // A true result lets notes be read from the device and hides the menu's iCloud
                // indicator; a false result shows the indicator and skips the query.
                if (CheckICloudIsOpen())
                {
                    menuItemModel.IcloudVisibiliy = Visibility.Collapsed;
                    // A query exception is only logged, so AllNotes stays null and the list shows
                    // as empty.
                    try
                    {
                        LogMessager.WriteInfo("Query note from service");
                        this.AllNotes = ((INoteBase)this.service).QueryNotes();
                        if (AllNotes != null)
                            LogMessager.WriteInfo("Query note from service end.count:" + this.AllNotes.Count);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Query Device note Is Error. Exception:" + ex.Message);
                    }


                    menuItemModel.IsBtnEnabled = true;
                    // The count is 0 when the query failed. The count badge is turned on only when
                    // the count is above 0; this method never turns it off.
                    menuItemModel.CountNumber = AllNotes == null ? 0 : AllNotes.Count;
                    if (menuItemModel.CountNumber > 0)
                    {
                        menuItemModel.CountVisibiliy = Visibility.Visible;
                    }

                }
                else
                {
                    menuItemModel.IcloudVisibiliy = Visibility.Visible;
                }
            }
            // Closed whether or not the open succeeded.
            this.service.CloseNoteService();
            if (AllNotes != null)
            {
                if (AllNotes.Count == 0)
                {
                    IsShowControl = Visibility.Collapsed;
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                    IsShowControl = Visibility.Visible;
                }
            }
            else
            {
                IsHasData = Visibility.Visible;
                IsShowControl = Visibility.Collapsed;
            }


            // The visibility flags are set again here together with filling the list, so both
            // blocks end in the same state.
            if (AllNotes != null && AllNotes.Count > 0)
            {
                IsHasData = Visibility.Collapsed;

                IsShowControl = Visibility.Visible;

                foreach (var item in AllNotes)
                {
                    // Each view model is built on the loading thread and only the Add call is
                    // marshalled, one dispatcher call per note.
                    var noteItemVM = new NoteItemViewModel(item);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        NoteItems.Add(noteItemVM);
                    }));
                }

                // After an edit, the saved key reselects that note. If no item has the key,
                // nothing is selected; with no key at all, the first item is selected.
                if (!string.IsNullOrEmpty(_currentNoteKey))
                {
                    var select = NoteItems.Where(n => n.NoteKey == _currentNoteKey);
                    var selectedItem = select.FirstOrDefault();
                    if (selectedItem != null)
                    {
                        selectedItem.IsSelected = true;
                    }
                }
                else
                {
                    NoteItems.First().IsSelected = true;
                }
            }
            else
            {
                IsHasData = Visibility.Visible;
                IsShowControl = Visibility.Collapsed;
            }

            // Counts NoteItems after it has been filled, so the statistics match the list.
            StatisticalData();

            IsDataLoading = Visibility.Collapsed;

            SetDetailToolsBtnEnable(true);

            //fire load complate event 
            LoadComplete();
        }

        /// <summary>
        /// Returns the negation of the service's CheckNoteValid. Every caller treats true as "go
        /// ahead with device notes" and false as showing the iCloud indicator or opening the iCloud
        /// window, and calls it only while the service is open.
        /// </summary>
        private bool CheckICloudIsOpen()
        {
            if (!this.service.CheckNoteValid())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes NoteItems.Count (0 when the list is null or empty) as the first value to
        /// StatisticalDatas and 0 as the second.
        /// </summary>
        private void StatisticalData()
        {
            int noteCount = 0;
            if (NoteItems != null && NoteItems.Count > 0)
            {
                noteCount = NoteItems.Count;
            }
            StatisticalDatas(noteCount, 0);
        }


        public override void AddData()
        {

        }

        public override void AddToiTunes(bool isAllExport)
        {

        }
        public override void ExportToPC(bool isAllExport)
        {

            // Export starts out counted as successful; only a missing export path below sets this
            // to false.
            this.isCreateFloderSuccess = true;
            //フォーマットクリア
            copySize = 0;
            totalSize = 0;
            successCount = 0;

            // GetOperationItems also sets totalCount, which the progress handler divides by. It
            // returns null when nothing is checked, and the export then ends with no transfer
            // events.
            List<NoteItemViewModel> noteItems = GetOperationItems(isAllExport);
            if (noteItems == null || noteItems.Count() == 0)
            {
                return;
            }
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            //根据导出的文件类型来获取相应的导出路径
            string ExportPath = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);

            // An empty export path is reported as OnTransferCountEvent(-1, -1), which marks the
            // export as failed.
            if (string.IsNullOrEmpty(ExportPath))
            {
                isCreateFloderSuccess = false;
                this.OnTransferCountEvent(-1, -1);
                return;
            }

            // A new generator is made for each export, so the two handlers are attached once to
            // that generator.
            exportDatas = new ExportNoteGenerateFile();
            exportDatas.ExportFolder = ExportPath;
            exportDatas.noteList = noteItems;
            exportDatas.TransferFileInfoEvent += new GenerateRecoverBase.TransferFileInfoHandler(exportDatas_TransferFileInfoEvent);
            exportDatas.TransferResultEvent += new GenerateRecoverBase.TransferResultHandler(exportDatas_TransferResultEvent);
            //生成文件
            string formatText = RecoverySingle.CreateInstence().GetRecoveryFormatText(BackupDisplayNode.Note);
            // Picks the generator method from the saved note format: ".txt" gives text and ".csv"
            // gives CSV; any other value gives HTML.
            if (formatText == ".txt")
            {
                exportDatas.CreateTextMethod();
            }
            else if (formatText == ".csv")
            {
                exportDatas.CreateCsvMethod();
            }
            else
            {
                exportDatas.CreateHtmlMethod();
            }
            // The Create methods run to completion before this line, so SuccessCount is final when
            // it is read.
            successCount = exportDatas.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            this.RecoveryInitStatus();

            _selectTrackList = null;

        }

        /// <summary>
        /// Progress is a fraction of totalCount; for example, 3 of 4 gives 0.75. totalCount is
        /// above 0 here because ExportToPC returns early when there are no items.
        /// </summary>
        private void exportDatas_TransferResultEvent(double successCount)
        {
            double transferSize = successCount / totalCount;
            this.OnTransferProgressEvent(transferSize);
        }

        private void exportDatas_TransferFileInfoEvent(string FileName)
        {
            this.OnTransferFileInfoEvent(FileName);
        }
        public override void ImportToDevice()
        {
        }

        public void Refresh()
        {
            // Each call starts its own named thread, so the caller returns at once while GetDatas
            // runs.
            Thread refreshThead = new Thread(() => GetDatas());
            refreshThead.Name = "NoteRefreshThread";
            refreshThead.Start();
        }

        /// <summary>
        /// Counts the items with IsCheck true and keeps the query in _selectTrackList; it returns 0
        /// when the list is empty.
        /// </summary>
        public override int GetSelectCount()
        {
            if (NoteItems == null || NoteItems.Count == 0)
            {
                return 0;
            }

            _selectTrackList = NoteItems.Where(m => m.IsCheck == true);
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                return _selectTrackList.Count();
            }
            return 0;
        }

        /// <summary>
        /// Returns either all items or only the checked ones. For an unregistered copy the list is
        /// cut to the first FreeItems entries and IsExceedLimit is set; for example, with FreeItems
        /// at 10 and 25 checked notes, the first 10 in list order are returned. It returns null
        /// when nothing is chosen.
        /// </summary>
        private List<NoteItemViewModel> GetOperationItems(bool isAllItem)
        {
            #region Version:4.9.0    Description:set the limition to free version.
            List<NoteItemViewModel> items = null;
            if (isAllItem)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools freeLimitInstance = ProgramValidTools.getInstance();
                    if (NoteItems.Count > freeLimitInstance.FreeItems)
                    {
                        freeLimitInstance.IsExceedLimit = true;
                        items = NoteItems.ToList().GetRange(0, freeLimitInstance.FreeItems);
                    }
                    else
                    {
                        items = NoteItems.ToList();
                    }
                }
                else
                {
                    items = NoteItems.ToList();
                }
            }
            else
            {
                List<NoteItemViewModel> selectedItems = NoteItems.Where(m => m.IsCheck == true).ToList();
                if (selectedItems != null)
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools freeLimitInstance = ProgramValidTools.getInstance();
                        if (selectedItems.Count() > freeLimitInstance.FreeItems)
                        {
                            freeLimitInstance.IsExceedLimit = true;
                            items = selectedItems.GetRange(0, freeLimitInstance.FreeItems);
                        }
                        else
                        {
                            items = selectedItems;
                        }
                    }
                    else
                    {
                        items = selectedItems;
                    }
                }
            }

            // totalCount is updated only for a non-empty result, so a null result leaves the
            // previous count in place.
            if (items != null && items.Count() > 0)
            {
                this.totalCount = items.Count();

                LogMessager.WriteInfo(" Total Count:" + this.totalCount);
                return items.ToList();
            }

            return null;
            #endregion

        }

        /// <summary>
        /// Same choice of items as GetOperationItems but without the limit for unregistered copies;
        /// it returns null when NoteItems is null or nothing is chosen, and sets totalCount
        /// otherwise.
        /// </summary>
        private List<NoteItemViewModel> GetToiCloudItems(bool isAllItem)
        {
            //icloud all data of device to icloud
            if (NoteItems == null)
            {
                return null;
            }
            List<NoteItemViewModel> items = null;
            if (isAllItem)
            {
                items = NoteItems.ToList();
            }
            else
            {
                List<NoteItemViewModel> selectedItems = NoteItems.Where(m => m.IsCheck == true).ToList();
                if (selectedItems != null)
                {
                    items = selectedItems;
                }
            }

            if (items != null && items.Count() > 0)
            {
                this.totalCount = items.Count();

                LogMessager.WriteInfo("device to icloud Note Total Count:" + this.totalCount);
                return items.ToList();
            }
            return null;
        }



        //icloud operation interface
        #region Note interface
        public void ModifyData()
        {
            // ModifyData saves the edit on a new thread: it opens the service, then either calls
            // OnModifyDataEvent or opens the iCloud window, and then closes the service. Without a
            // service it returns at once.
            if (null == this.service)
            {
                return;
            }
            Thread thread = new Thread(() =>
            {
                if (this.service.OpenNoteService())
                {
                    if (CheckICloudIsOpen())
                    {
                        OnModifyDataEvent();
                    }
                    else
                    {
                        ToolsHelperView.OpeniCloudWindow(menuItemModel);
                    }
                }
                this.service.CloseNoteService();
            });
            thread.Start();
        }

        /// <summary>
        /// Needs currentNoteModle and newContent to be set first. The matching Note in AllNotes is
        /// changed in place before ModifyNotes is called, so AllNotes holds the new text even if
        /// the call returns false.
        /// </summary>
        public void OnModifyDataEvent()
        {
            if (currentNoteModle != null && this.AllNotes != null)
            {
                // Matched by NoteKey; when no note in AllNotes has the key, nothing is sent.
                Note waitToModify = this.AllNotes.Find(p => p.NoteKey == currentNoteModle.NoteKey);

                if (waitToModify != null)
                {
                    string content = ModifySaveContent(newContent);
                    waitToModify.Content = content;
                    waitToModify.Subject = ModifySaveSubject(newContent);
                    List<Note> contents = new List<Note>();
                    contents.Add(waitToModify);
                    // On success, the key is kept so that the reload started by Refresh selects
                    // the edited note again.
                    if (this.service.ModifyNotes(contents))
                    {
                        _currentNoteKey = waitToModify.NoteKey;
                        Refresh();
                    }
                }
            }
        }


        //call by insert button.
        public void InsertData()
        {
            // InsertData works like ModifyData: it runs on a new thread, checks the service and
            // either calls OnInsertDataEvent or opens the iCloud window.
            if (null == this.service)
            {
                return;
            }
            Thread thread = new Thread(() =>
            {
                if (this.service.OpenNoteService())
                {
                    if (CheckICloudIsOpen())
                    {
                        OnInsertDataEvent();
                    }
                    else
                    {
                        ToolsHelperView.OpeniCloudWindow(menuItemModel);
                    }
                }
                this.service.CloseNoteService();
            });
            thread.Start();
        }

        /// <summary>
        /// Builds a new Note from newContent and adds it to AllNotes before the insert. If
        /// InsertNotes returns false, the note stays in AllNotes but not in NoteItems until the
        /// next load replaces AllNotes.
        /// </summary>
        public void OnInsertDataEvent()
        {

            Note insertContents = new Note();

            string content = ModifySaveContent(newContent);
            insertContents.Content = content;
            insertContents.Subject = ModifySaveSubject(newContent);
            if (AllNotes == null)
            {
                AllNotes = new List<Note>();
            }
            AllNotes.Add(insertContents);
            List<Note> contents = new List<Note>();
            contents.Add(insertContents);

            // _currentNoteKey is not changed here, so the reload selects the last edited note if
            // it is still listed, or the first item.
            if (this.service.InsertNotes(contents))
            {
                Refresh();
            }
        }


        /// <summary>
        /// can delete mutilpy item.delete dialog.
        /// </summary>
        public bool Delete()
        {
            // Picks the checked notes from AllNotes. With none picked, the message depends on
            // IsHasData: an empty list gets the no-data message and a filled list gets the "select
            // first" tip. The method returns true in every case.
            notes = GetSelectedNotes();
            if (notes == null || notes.Count == 0)
            {
                if (IsHasData == System.Windows.Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                }
                return true;
            }

            string message = "";
            if (notes.Count == 1)
            {
                message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
            }
            else
            {
                message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }

            // The actual delete only starts after the user confirms, and only if the service opens
            // and CheckICloudIsOpen returns true.
            if (ToolsHelperView.OpenConfirmWindow(message, ButtonType.OkCancel, false, "", ImageType.Alert))
            {
                if (this.service.OpenNoteService())
                {
                    if (CheckICloudIsOpen())
                    {
                        successCount = 0;
                        ProgramCaches instance = ProgramCaches.getInstence();
                        // The dialog is created before SetDeleteTip, because SetDeleteTip does
                        // nothing while deleteWindow is null.
                        deleteWindow = new DeleteProgressWindow();
                        message = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                        SetDeleteTip(message, false);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            deleteWindow.progressBorder.Visibility = Visibility.Hidden;
                        }));

                        // The handler is attached before ShowDialog so that the delete thread
                        // starts once the dialog has loaded.
                        deleteWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(deleteWindow_LoadSucessEvent);
                        CommonLayeredWindow confirmMsgBox = new CommonLayeredWindow(deleteWindow);
                        if (instance.MainWindowObject != null)
                        {
                            confirmMsgBox.Owner = instance.MainWindowObject as Window;
                        }
                        confirmMsgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // Blocks until the user closes the dialog, so the service is closed below
                        // only after that.
                        confirmMsgBox.ShowDialog();
                    }
                    else
                    {
                        ToolsHelperView.OpeniCloudWindow(menuItemModel);
                    }
                }

                this.service.CloseNoteService();
            }
            return true;
        }

        private void deleteWindow_LoadSucessEvent()
        {
            OnDeleteDataEvent();
        }

        /// <summary>
        /// Runs the delete on a new thread and then updates the list on the UI thread. Items are
        /// removed by NoteKey, successCount is the number of notes asked for, and AllNotes keeps
        /// the deleted notes until the next GetDatas.
        /// </summary>
        public void OnDeleteDataEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                this.service.DeleteNotes(notes);
                // With no application object left, the UI update is skipped.
                if (Application.Current == null)
                {
                    return;
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (var item in notes)
                    {
                        // When no item has the key, Find returns null and Remove changes nothing.
                        NoteItems.Remove(NoteItems.ToList().Find(p => p.NoteKey == item.NoteKey));
                    }

                    successCount = notes.Count;
                    string message;

                    message = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                    SetDeleteTip(message, true);
                    StatisticalData();

                    // Sets the same empty or data state as GetDatas and selects the first
                    // remaining item.
                    if (NoteItems != null)
                    {
                        if (NoteItems.Count == 0)
                        {
                            IsShowControl = Visibility.Collapsed;
                            IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            IsHasData = Visibility.Collapsed;
                            IsShowControl = Visibility.Visible;
                            NoteItems.First().IsSelected = true;
                        }
                    }

                }));
            }));
            thread.Name = "delete_note_thread";
            thread.Start();
        }


        /// <summary>
        /// Updates the dialog text asynchronously through BeginInvoke. When isSucess is true, it
        /// also shows the close button, hides the progress border and shows the count message, and
        /// it reads successCount when the delegate runs.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (deleteWindow != null)
            {
                if (Application.Current == null)
                {
                    return;
                }

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    deleteWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.CloseConfirmWindow.Visibility = Visibility.Visible;
                        deleteWindow.progressBorder.Visibility = Visibility.Hidden;
                        deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                        deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                        deleteWindow.sucessMsg.FlowDirection = FlowDirection.LeftToRight;
                    }
                }));
            }
        }
        /// <summary>
        /// from itunes releava to device,use other wat
        /// </summary>
        /// <param name="insertedNotes"></param>
        public void ToDeviceNotes(List<Note> insertedNotes)
        {
            // Inserts the given notes synchronously. Service_Note's completion event is subscribed
            // only for the duration of InsertNotes so that each reported title goes out through
            // AddNoteEvent. Removing it with a new delegate works because delegates with the same
            // target and method are equal.
            if (this.service == null)
            {
                return;
            }
            if (this.service.OpenNoteService())
            {
                Service_Note dev = this.service.getNoteObject() as Service_Note;
                dev.AddNoteCompleteEvent += new Service_Note.AddNoteCompleteHandler(serviceNote_AddNoteCompleteEvent);
                this.service.InsertNotes(insertedNotes);
                dev.AddNoteCompleteEvent -= new Service_Note.AddNoteCompleteHandler(serviceNote_AddNoteCompleteEvent);
            }
            this.service.CloseNoteService();
        }

        private void serviceNote_AddNoteCompleteEvent(string noteTitle)
        {
            if (this.AddNoteEvent != null)
            {
                this.AddNoteEvent(noteTitle);
            }
        }
        #endregion
        #endregion

        #region Tools
        /// <summary>
        /// from usercontrol get the current content.to view model content and subject.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string ModifySaveSubject(string str)
        {
            // The subject is the first non-empty line, cut to 20 characters. For example,
            // "\r\n\r\nShopping list for the weekend\r\nmilk" gives "Shopping list for th". Null
            // or empty input gives "".
            string subject = "";
            if (!string.IsNullOrEmpty(str))
            {
                StringBuilder builder = new StringBuilder();

                // "\r\n" comes before "\r" in the separators, so a Windows line break counts as
                // one break; empty entries are dropped so that leading blank lines are skipped.
                string[] strs = str.Split(new string[] { "\r\n", "\r", "\n", "\n\n" }, StringSplitOptions.RemoveEmptyEntries);

                string all = "";
                if (strs != null && strs.Count() > 0)
                {
                    all = strs.First();
                }
                else
                {
                    // Reached when the text holds only line breaks; the subject is then that text
                    // itself.
                    all = str;
                }
                if (all.Length > 20)
                {
                    subject = all.Substring(0, 20);
                }
                else
                {
                    subject = all;
                }
            }
            return subject;
        }

        /// <summary>
        /// from usercontrol get the current content.to view model content and subject.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string ModifySaveContent(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                StringBuilder builder = new StringBuilder();

                // Empty entries are kept so that blank lines survive as "<br/>". Every line,
                // including the last, gets a trailing "<br/>", and its spaces become "&nbsp;".
                // Example: "a b\r\n\r\nc" gives "a&nbsp;b<br/><br/>c<br/>". Null or empty input
                // gives "".
                string[] strs = str.Split(new string[] { "\r\n", "\r", "\n", "\n\n" }, StringSplitOptions.None);

                if (strs != null && strs.Count() > 0)
                {
                    foreach (var item in strs)
                    {
                        if (string.IsNullOrEmpty(item))
                        {
                            builder.Append("<br/>");
                        }
                        else
                        {
                            string itemWithHtmlSpace = item.Replace(" ", "&nbsp;");
                            builder.Append(itemWithHtmlSpace);
                            builder.Append("<br/>");
                        }
                    }
                }
                else
                {
                    builder.Append(str);
                }
                return builder.ToString();
            }
            return "";
        }

        /// <summary>
        /// from data to show,the object is to usercontrol. remove the <br/> and </br> format.
        /// the <div> need to remove.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string ModifyShowContent(string content)
        {
            // The order matters: "<div><br></div>" is turned into a line break before the bare div
            // tags are stripped. For example, "<div>a&nbsp;b</div><div><br></div><div>c</div>"
            // becomes "a b\r\nc". A null content throws.
            return content.Replace("<div><br></div>", "\r\n").Replace("</div>", "").Replace("<div>", "").Replace("<br>", "\r").Replace("&nbsp;", " ");
        }

        /// <summary>
        /// 获取选中的项
        /// </summary>
        /// <returns></returns>
        public List<NoteItemViewModel> GetSelectedItems()
        {
            // Uses IsSelected, the highlighted row, rather than the IsCheck boxes that deletes and
            // exports use; it returns null when nothing is selected.
            if (NoteItems != null && NoteItems.Count > 0)
            {
                var select = NoteItems.Where(n => n.IsSelected == true);
                if (select != null && select.Count() > 0)
                {
                    return select.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// 获取选中的note
        /// </summary>
        /// <returns></returns>
        public List<Note> GetSelectedNotes()
        {
            // Never returns null; it returns an empty list when no key is checked, the service is
            // null or AllNotes is empty, and keeps the notes in AllNotes order.
            var noteKeys = GetSelectedNotesKeys();
            List<Note> notes = new List<Note>();
            if (noteKeys != null && noteKeys.Count > 0 && this.service != null && AllNotes != null && AllNotes.Count > 0)
            {
                foreach (Note item in AllNotes)
                {
                    if (noteKeys.Contains(item.NoteKey))
                    {
                        notes.Add(item);
                    }
                }
            }
            return notes;
        }

        /// <summary>
        /// 获取选中的note 的key
        /// </summary>
        /// <returns></returns>
        public List<string> GetSelectedNotesKeys()
        {
            // Takes checked items that have a key, skipping items without one; it returns null
            // when there are none.
            if (NoteItems != null && NoteItems.Count > 0)
            {
                var select = from n in NoteItems where n.IsCheck == true && !string.IsNullOrEmpty(n.NoteKey) select n.NoteKey;
                if (select != null && select.Count() > 0)
                {
                    return select.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// 获取note 相关的属性，包括title content
        /// </summary>
        /// <param name="isAllItem"></param>
        /// <returns></returns>
        public List<Note> GetToDeviceNoteContent(bool isAllItem)
        {
            // Goes through GetOperationItems, so the limit for unregistered copies and the
            // totalCount update apply here too. It returns null when nothing is chosen and skips
            // items without a NoteItem.
            List<Note> notes = new List<Note>();
            #region Version:4.9.0    Description:set the limition to free version.
            List<NoteItemViewModel> selectedItems = GetOperationItems(isAllItem);
            if (selectedItems == null || selectedItems.Count == 0)
            {
                return null;
            }
            foreach (var item in selectedItems)
            {
                if (item.NoteItem != null)
                {
                    Note note = new Note();
                    // note is the same object as item.NoteItem, so UpdateNoteKey also changes the
                    // note held by the item view model.
                    note = item.NoteItem;
                    note.UpdateNoteKey();
                    notes.Add(note);
                }
            }
            #endregion
            return notes;
        }

        /// <summary>
        /// Whether the note view model has icloud at the same time
        /// </summary>
        /// <returns></returns>
        public bool IsiCloudRelevance()
        {
            // True only when the service opens and CheckICloudIsOpen returns false; a failed open
            // gives false.
            bool isRelevant = false;
            if (this.service.OpenNoteService())
            {
                if (CheckICloudIsOpen())
                {
                    isRelevant = false;
                }
                else
                {
                    isRelevant = true;
                }
            }
            service.CloseNoteService();
            return isRelevant;
        }

        /// <summary>
        /// from the search box center search from ProgramCaches class than search result from list.
        /// </summary>
        /// <param name="searchContent"></param>
        public override bool SearchData(string searchContent)
        {
            // The first search takes a snapshot of the full list, and each later search filters
            // that snapshot, not the current results. Empty search text restores the snapshot and
            // ends the search. The method returns whether any item is shown.
            if (this.CachesNoteList == null)
            {
                CachesNoteList = NoteItems.ToList();

            }

            // Reached after the snapshot is taken; without an application object the list is left
            // as it is.
            if (Application.Current == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(searchContent))
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        NoteItems.Clear();
                        foreach (var noteVM in CachesNoteList)
                        {
                            NoteItems.Add(noteVM);
                        }
                        CachesNoteList.Clear();
                        CachesNoteList = null;
                    }));

                    // After restoring the list, the first item is selected and the empty state is
                    // set to match.
                    if (NoteItems.Count > 0)
                    {
                        NoteItems.First().IsSelected = true;
                        IsHasData = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = System.Windows.Visibility.Visible;
                    }
                }
                return true;
            }
            string lowerSearchContent = searchContent.ToLower();
            // Matching ignores case on both the title and the content; for example, "milk" matches
            // a note titled "Milk".
            List<NoteItemViewModel> noteVMList = this.CachesNoteList.FindAll(p => p.NoteTitle.ToLower().Contains(lowerSearchContent) || p.NoteContent.ToLower().Contains(lowerSearchContent));
            if (noteVMList != null && noteVMList.Count > 0)
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.NoteItems.Clear();
                        foreach (var noteVM in noteVMList)
                        {
                            this.NoteItems.Add(noteVM);
                        }
                    }));

                }
            }
            else
            {
                // Runs on the calling thread, unlike the dispatcher updates above.
                this.NoteItems.Clear();
            }
            if (NoteItems != null && NoteItems.Count > 0)
            {
                NoteItems.First().IsSelected = true;
            }
            if (NoteItems.Count > 0)
            {
                IsHasData = System.Windows.Visibility.Collapsed;
                return true;
            }
            else
            {
                IsHasData = System.Windows.Visibility.Visible;
                return false;
            }
        }
        #endregion
        #region Interface
        public override void PreViewData()
        {
            ///不使用此方法
        }
        #endregion

        /// <summary>
        /// Returns the milliseconds between date and 1970-01-01 at hour timezone. For example, with
        /// timezone 8, 1970-01-02 08:00 gives 86,400,000. The hour must be 0 to 23, or the DateTime
        /// constructor throws ArgumentOutOfRangeException.
        /// </summary>
        private long GetTimeStampFromDate(DateTime date, int timezone)
        {
            DateTime dtStart = new DateTime(1970, 01, 01, timezone, 0, 0);
            TimeSpan toNow = new TimeSpan(date.Ticks - dtStart.Ticks);
            return (long)toNow.TotalMilliseconds;
        }
        public override void MoveToIOSDevice(bool isAll)
        {

        }
    }
}
