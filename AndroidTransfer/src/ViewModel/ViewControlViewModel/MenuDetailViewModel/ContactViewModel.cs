/*
 * Shows one device's contacts in a list and keeps that list in step with the device through a
 * contact service. GetDatas opens the service, queries all contact entities into AllContacts and
 * closes it again. LoadContactData then fills the bound Contacts collection from a worker thread,
 * one UI-thread dispatch per item. Export writes the chosen items to a CSV or VCF file. Import,
 * delete, modify and save each run their service calls on a worker thread and then reload or patch
 * AllContacts, Contacts and the search snapshot CachesContacts. Some methods share fields with the
 * work they start: ImportToDevice sets importFiles, and Delete sets selectedContacts, before
 * showing the modal waitWindow whose loaded event starts the worker that reads them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyncLibrary.CPod;
using SyncLibrary.Parsers.Information;
using SyncLibrary.Parsers.Information.Factory;
using SyncLibrary.Parsers.Information.Interface;
using SyncLibrary.Parsers.Information.Service;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.Model;
using System.Threading;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using AdHttpCommLibrary.Model;
using Action = System.Action;
using ContextMenu = System.Windows.Controls.ContextMenu;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using MenuItem = System.Windows.Controls.MenuItem;
using TransferResultHandler = AndroidTransfer.Export.GenerateFile.GenerateRecoverBase.TransferResultHandler;
using UserControl = System.Windows.Controls.UserControl;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Panel = System.Windows.Controls.Panel;
using App = System.Windows.Application;
using Application = System.Windows.Application;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// View model for the contact detail panel. It uses members inherited from DetailManagerBase,
    /// such as menuItemModel, totalCount, successCount, IsHasData, IsDataLoading and autoReset, and
    /// it answers IRefreshAndDel through Refresh and Delete.
    /// </summary>
    public class ContactViewModel : DetailManagerBase, IRefreshAndDel
    {
        #region 成员变量
        /// <summary>
        /// Holds the entities returned by the service. GetDatas sets it to null before each query
        /// and leaves it null when the query fails or is skipped, so every reader checks for null.
        /// Delete and ModifyContact edit this list in place.
        /// </summary>
        public List<ContactEntity> AllContacts = new List<ContactEntity>();    
        /// <summary>
        /// Created once in the constructor. When it is null, the constructor skips loading and
        /// ModifyContact and SaveContact return at once.
        /// </summary>
        private IServiceContact service = null;

        /// <summary>
        /// Deferred query of the checked items, stored by GetSelectCount. Each Count() call re-runs
        /// it against the current Contacts. ExportToPC clears it.
        /// </summary>
        private IEnumerable<ContactServiceItemModel> _selectTrackList;
        /// <summary>
        /// Snapshot of the full Contacts list taken on the first search, so that filtered results
        /// can be rebuilt from it. An empty search restores it and sets it back to null. Deletes
        /// also remove items from it, so restoring does not bring deleted contacts back.
        /// </summary>
        private List<ContactServiceItemModel> CachesContacts = null;
        /// <summary>
        /// File paths chosen in ImportToDevice. They must be set before the wait window loads,
        /// because the import thread reads this field rather than a parameter.
        /// </summary>
        private string[] importFiles = null;
        /// <summary>
        /// Modal progress window shared by import and delete. SetDeleteTip writes its text, and the
        /// import thread closes it.
        /// </summary>
        DeleteProgressWindow waitWindow = null;
        /// <summary>
        /// Contacts captured by Delete before the wait window opens. deleteWindow_LoadSucessEvent
        /// reads them on its worker thread.
        /// </summary>
        private List<ContactEntity> selectedContacts = null;
        public ContactServiceItemModel cacheSelectContact = null;
        public ContactServiceItemModel cacheEditContact = null;
        private ContactServiceItemModel _selectedContact;
        /// <summary>
        /// Generation counter for LoadContactData. Each call takes a new number, and loader threads
        /// stop once their number is no longer the current one.
        /// </summary>
        private int loadContactVersion = 0;
        private ICommand _importCommand;
        /// <summary>
        /// Set only in toDeviceContacts, so SkipCommand can set isSkip on the service object while
        /// an insert is running.
        /// </summary>
        private Service_Contact serviceContact;
        #endregion
        #region 属性
        /// <summary>
        /// The contact currently selected or edited in the view. ModifyContact reads its Key and
        /// builds the modified entity from it.
        /// </summary>
        public ContactServiceItemModel SelectedContact
        {
            get { return _selectedContact; }
            set
            {
                _selectedContact = value;
                OnPropertyChanged("SelectedContact");
            }
        }



        private bool? _isAllChecked = false;
        private Visibility _isShowControl = Visibility.Collapsed;

        /// <summary>
        /// Three-state header checkbox: true means every visible item is checked, false means none,
        /// and null means some. ChangeParentChackBoxState sets it.
        /// </summary>
        public bool? IsAllChecked
        {
            get { return _isAllChecked; }
            set
            {
                _isAllChecked = value;
                OnPropertyChanged("IsAllChecked");
            }
        }
        private ObservableCollection<ContactServiceItemModel> _contacts = new ObservableCollection<ContactServiceItemModel>();

        public ObservableCollection<ContactServiceItemModel> Contacts
        {
            get { return _contacts; }
            set
            {
                _contacts = value;
                OnPropertyChanged("Contacts");
            }
        }
        /// <summary>
        /// Each read builds a new RelayCommand that runs AddData. The constructor hands this
        /// command to CreateNoDataControl.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    AddData();
                });
            }
            set
            {
                _importCommand = value;
            }
        }

        /// <summary>
        /// Shown while there are contacts. Every place that sets it sets IsHasData to the opposite
        /// value.
        /// </summary>
        public Visibility IsShowControl
        {
            get { return _isShowControl; }
            set
            {
                _isShowControl = value;
                OnPropertyChanged("IsShowControl");
            }
        }

        private ContextMenu _contextMenu;

        /// <summary>
        /// Popup built or rebuilt by CreateMunuePoup. Raises PropertyChanged so the view can rebind
        /// to a newly created menu.
        /// </summary>
        public ContextMenu ContextMenu
        {
            get { return _contextMenu; }
            set
            {
                _contextMenu = value;
                OnPropertyChanged("ContextMenu");
            }
        }
        #endregion
        #region 事件
        public delegate void AddContactHandler(string ContactName);
        /// <summary>
        /// Relays messages from Service_Contact.AddContactEvent, but only while toDeviceContacts is
        /// running.
        /// </summary>
        public event AddContactHandler AddContactEvent;
        #endregion
        #region 构造函数
        /// <summary>
        /// Loads contacts synchronously on the constructing thread when the factory returns a
        /// service. GetDatas uses Dispatcher.Invoke, which runs inline when the constructor is
        /// already on the UI thread.
        /// </summary>
        public ContactViewModel(MenuItemModel menuItem )
            : base(menuItem)
        {
            service = InformationFactory.CreateServiceContact();
            CreateNoDataControl(ImportCommand, null, null, false);
            if (service != null)
            {
                GetDatas();
            }
        }
        #endregion
        #region 公共方法

        /// <summary>
        /// Clears and reuses an existing menu instead of replacing it. It then adds ten items whose
        /// names and resource keys are contact_id_4 to contact_id_13. For i from 4 to 12 the item
        /// is tagged "PhoneNumber", giving nine items; i = 13 is tagged "AddLabel" and comes after
        /// a separator that uses the given style. Every item's Click goes to Item_Click.
        /// </summary>
        public void CreateMunuePoup(Style style)
        {
            if (ContextMenu != null)
            {
                ContextMenu.Items.Clear();
            }
            else
            {
                ContextMenu = new ContextMenu();
            }
            ContextMenu.VerticalOffset = -10;
            ContextMenu.HorizontalOffset = -10;
            for (int i = 4; i < 14; i++)
            {
                string itemResName = "contact_id_" + i;

                MenuItem menuItem = new MenuItem();
                menuItem.Name = itemResName;
                menuItem.Header = LanguageResManager.GetResourceValue(itemResName);
                if (i == 13)
                {
                    menuItem.Tag = "AddLabel";
                }
                else
                {
                    menuItem.Tag = "PhoneNumber";
                }
                menuItem.Click += Item_Click;
                if (i == 13)
                {
                    Separator separator = new Separator();
                    separator.Style = style;
                    ContextMenu.Items.Add(separator);
                    ContextMenu.Items.Add(menuItem);
                }
                else
                {
                    ContextMenu.Items.Add(menuItem);
                }
            }
        }

        public delegate void MenuClickHandle(object sender, RoutedEventArgs e);
        /// <summary>
        /// Raised with the clicked MenuItem as sender, so a handler can tell the items apart by
        /// their Name or Tag.
        /// </summary>
        public event MenuClickHandle menuClickEvent;
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            if (menuClickEvent != null)
            {
                menuClickEvent(sender, e);
            }
        }

        /// <summary>
        /// Full reload. It clears both lists on the UI thread, binds the device pod by serial
        /// number, shows the loading state and opens the service. It queries only when
        /// CheckICloudIsOpen returns true; otherwise it shows the iCloud indicator and leaves
        /// AllContacts null. It then closes the service, sets the panel visibility, starts the list
        /// fill, updates the statistics, re-enables the tools and clears IsRefreshData. Refresh,
        /// the import thread and the constructor call it.
        /// </summary>
        private void GetDatas()
        {
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Nulling before the query means a service that fails to open, or a query that
                // throws, leaves null. The checks below treat null the same as an empty result.
                AllContacts = null;
                Contacts.Clear();
            }));
            UpdateLoadDataProgress();
            // The pod has to be attached before OpenContactService, because the service works on
            // whichever pod it holds.
            service.devicePod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);
            if (service.OpenContactService())
            {
                if (CheckICloudIsOpen())
                {
                    menuItemModel.IcloudVisibiliy = Visibility.Collapsed;
                    try
                    {
                        LogMessager.WriteInfo("Query contact from service");
                        // A throwing query is only logged. AllContacts then stays null, and the
                        // count below becomes 0.
                        AllContacts = service.QueryContacts();
                        if (AllContacts != null)
                        {
                            LogMessager.WriteInfo("Query contact from service end.count:" + AllContacts.Count);
                        }
                    }
                    catch (Exception e)
                    {
                        LogMessager.WriteInfo("Query Device contact Is Error. Exception:" + e.Message);
                    }

                    menuItemModel.CountNumber = AllContacts != null ? AllContacts.Count : 0;
                    // CountVisibiliy is only ever switched to Visible here, never back to
                    // collapsed.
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
            // Called whether or not OpenContactService succeeded.
            service.CloseContactService();
            if (AllContacts != null)
            {
                if (AllContacts.Count == 0)
                {
                    IsShowControl = Visibility.Collapsed;
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsShowControl = Visibility.Visible;
                    IsHasData = Visibility.Collapsed;
                }
            }
            else
            {
                IsShowControl = Visibility.Collapsed;
                IsHasData = Visibility.Visible;
            }
            // Only starts the loader thread and returns. IsDataLoading, the statistics and
            // LoadComplete therefore run before Contacts is fully filled.
            LoadContactData();
            IsDataLoading = Visibility.Collapsed;
            StatisticalData();
            SetDetailToolsBtnEnable(true);
            menuItemModel.IsBtnEnabled = true;
            IsRefreshData = false;
            LoadComplete();
        }

        /// <summary>
        /// Rebuilds Contacts from AllContacts on a worker thread, dispatching one item at a time so
        /// the UI stays responsive. The version taken at the start is checked before and inside
        /// each dispatch. Example: call A (version 1) has added 200 of 500 items when call B bumps
        /// the version to 2 and clears the list. A sees 1 != 2 and breaks, and any dispatch A
        /// already queued returns without adding.
        /// </summary>
        public void LoadContactData()
        {
            if (App.Current == null)
            {
                return;
            }

            // Interlocked makes the increment atomic, because loader threads read the field at the
            // same time.
            int version = Interlocked.Increment(ref loadContactVersion);
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                Contacts.Clear();
            }));
            if (AllContacts != null && AllContacts.Count > 0)
            {
                Thread loadContactThread = new Thread(new ThreadStart(() =>
                {
                    foreach (ContactEntity contactEntity in AllContacts)
                    {
                        if (Application.Current == null || version != loadContactVersion)
                        {
                            break;
                        }

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (version != loadContactVersion)
                            {
                                return;
                            }
                            ContactServiceItemModel contactServiceItemModel = new ContactServiceItemModel(contactEntity);
                            Contacts.Add(contactServiceItemModel);
                        }));
                    }
                    // Marks the first item selected once the loop ends, which gives the view an
                    // initial selection. This step runs on the loader thread itself.
                    if (Contacts != null)
                    {
                        if (Contacts.Count > 0)
                        {
                            Contacts[0].IsSelected = true;
                        }
                    }
                }));
                loadContactThread.Name = "LoadContactThread";
                loadContactThread.Start();
            }
        }
        /// <summary>
        /// Returns the negation of service.CheckIsIcloudOpen(). Callers do device contact work only
        /// when this returns true, and otherwise show the iCloud state or window.
        /// </summary>
        public bool CheckICloudIsOpen()
        {
            if (!service.CheckIsIcloudOpen())
            {
                return true;
            }
            else
                return false;
        }

        #endregion
        #region 私有方法
        /// <summary>
        /// 统计数据
        /// </summary>
        private void StatisticalData()
        {
            long totalSize = 0;
            long totalCount = AllContacts != null ? AllContacts.Count : 0;
            StatisticalDatas((int)totalCount, totalSize);
        }

        #endregion
        #region override
        public override void AddData()
        {

        }

        public override void AddToiTunes(bool isAllExport)
        {
        }

        /// <summary>
        /// Exports to files on the PC. It resets the counters and then takes the items from
        /// GetOperationItems, which also applies the free-item cap and sets totalCount. With no
        /// items it reports full progress and returns. With no export folder it clears
        /// isCreateFloderSuccess and reports -1/-1. Otherwise it writes CSV when the recovery
        /// format for contacts is ".csv" and VCF in every other case, then reports the generator's
        /// SuccessCount against totalCount.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            List<ContactServiceItemModel> totalContactsList = GetOperationItems(isAllExport);
            if (totalContactsList == null || totalContactsList.Count() == 0)
            {
                // Progress 1 lets listeners finish straight away when there is nothing to export.
                OnTransferProgressEvent(1);
                return;
            }
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            string ExportFolder = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            if (string.IsNullOrEmpty(ExportFolder))
            {
                isCreateFloderSuccess = false;
                // A count of -1/-1 together with isCreateFloderSuccess = false tells listeners
                // that no folder was available, as opposed to an export with zero successes.
                OnTransferCountEvent(-1, -1);
                return;
            }
            exportDatas = new ExportContactGenerateFile();
            exportDatas.ExportFolder = ExportFolder;
            exportDatas.contactList = totalContactsList;
            // A new generator is created on every call, so these subscriptions apply to this
            // export only.
            exportDatas.TransferFileInfoEvent += new GenerateRecoverBase.TransferFileInfoHandler(exportDatas_TransferFileInfoEvent);
            exportDatas.TransferResultEvent += new GenerateRecoverBase.TransferResultHandler(exportDatas_TransferResultEvent);
            if (RecoverySingle.CreateInstence().GetRecoveryFormatText(BackupDisplayNode.Contacts) == ".csv")
            {
                exportDatas.CreateCsvMethod();
            }
            else
            {
                exportDatas.CreateVcfMethod();
            }
            successCount = exportDatas.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            _selectTrackList = null;
        }

        private void exportDatas_TransferResultEvent(double successCount)
        {
            // Converts the running success count into a fraction, for example 30 of 120 gives
            // 0.25. totalCount was set by GetOperationItems to a non-zero value before the export
            // started.
            double progress = successCount / totalCount;
            OnTransferProgressEvent(progress);
        }

        private void exportDatas_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// Lets the user pick one or more .vcf or .csv files, then opens a modal wait window. The
        /// import itself starts from the window's LoadSucessEvent, so the window is showing before
        /// any work begins. ShowDialog returns when the import thread closes waitWindow.
        /// </summary>
        public override void ImportToDevice()
        {
            string filter = "vcf,csv|*.vcf;*.csv";
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = filter;
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                importFiles = dialog.FileNames;
                if (importFiles != null && importFiles.Count() > 0)
                {
                    ProgramCaches programCaches = ProgramCaches.getInstence();

                    waitWindow = new DeleteProgressWindow();
                    string previewContent = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Adding"),
                        LanguageResManager.GetResourceValue("MenuItem_id_20"));
                    SetDeleteTip(previewContent);
                    // Hides the progress bar and decoration so that only the adding text shows.
                    waitWindow.progressBorder.Visibility = Visibility.Hidden;
                    waitWindow.ornamentImage.Visibility = System.Windows.Visibility.Hidden;
                    waitWindow.LoadSucessEvent += AddingContactWindowsLoadedEvent;
                    CommonLayeredWindow win = new CommonLayeredWindow(waitWindow);
                    if (programCaches.MainWindowObject != null)
                    {
                        win.Owner = programCaches.MainWindowObject;
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }

                    win.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Import worker. For each path it matches the extension case-insensitively, reads VCF or
        /// CSV contacts and collects them. A file that fails to read is logged and copied to the
        /// error log folder, and the loop moves on. It inserts everything in one service call,
        /// closes the wait window on the UI thread, and reloads through GetDatas only when the
        /// service returns a non-empty list.
        /// </summary>
        private void AddingContactWindowsLoadedEvent()
        {
            Thread addContactThread = new Thread(new ThreadStart(() =>
                {
                    bool isSuccess = false;
                    List<ContactEntity> insertContacts = new List<ContactEntity>();
                    foreach (string filePath in importFiles)
                    {
                        // The match is on the text "vcf" with no dot, so any path ending in those
                        // letters is read as VCF.
                        if (filePath.ToLower().EndsWith("vcf"))
                        {
                            object vcfResult = null;
                            try
                            {
                                vcfResult = ContactReader.ReadContactVcfFile(filePath);
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Import contact vcf file exception:" + ex.Message + " \r\n StackTrace:" + ex.StackTrace);
                                Tools.TryCopyFileToErrorLogFolder(filePath);
                            }

                            if (vcfResult != null)
                            {
                                if (vcfResult is ContactEntity)
                                {
                                    ContactEntity ce = vcfResult as ContactEntity;
                                    // A VCF file holding a single contact yields one entity, and
                                    // its Key is set to the text of int.MaxValue. Entities that
                                    // come from a list keep whatever keys the reader gave them.
                                    ce.Key = int.MaxValue.ToString();
                                    if (ce != null)
                                        insertContacts.Add(ce);
                                }
                                else if (vcfResult is List<ContactEntity>)
                                {
                                    List<ContactEntity> ces = vcfResult as List<ContactEntity>;
                                    insertContacts.AddRange(ces);
                                }
                            }
                        }

                        if (filePath.ToLower().EndsWith("csv"))
                        {
                            List<ContactEntity> csvDatas = null;
                            try
                            {
                                csvDatas = ContactReader.ReadCsvContactFile(filePath);
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Import contact csv file exception:" + ex.Message + " \r\n StackTrace:" + ex.StackTrace);
                                Tools.TryCopyFileToErrorLogFolder(filePath);
                            }

                            if (csvDatas != null && csvDatas.Count > 0)
                            {
                                insertContacts.AddRange(csvDatas);
                            }
                        }
                    }

                    // When no file yields any contacts, the service is not called, isSuccess stays
                    // false and the window simply closes.
                    if (insertContacts.Count > 0)
                    {
                        List<ContactEntity> retContacts = service.InsertContacts(insertContacts);
                        if (retContacts != null && retContacts.Count > 0)
                        {
                            isSuccess = true;
                        }
                    }

                    if (App.Current != null)
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (waitWindow != null)
                                {
                                    waitWindow.Close();
                                }
                            }));
                    }
                    if (isSuccess)
                    {
                        GetDatas();
                    }
                }));
            addContactThread.Name = "ImportContactThread";
            addContactThread.Start();
        }

        /// <summary>
        /// IsRefreshData blocks a second refresh while one is running, and GetDatas clears it at
        /// the end. The reload runs synchronously on the calling thread.
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData)
            {
                return;
            }
            IsRefreshData = true;
            GetDatas();
            Thread refreshType = new Thread(new ThreadStart(() =>
            {
            }));
            refreshType.Name = "ContactRefreshThread";
            refreshType.Start();
        }

        /// <summary>
        /// Deletes the checked contacts after confirmation. The singular or plural prompt depends
        /// on whether exactly one contact is checked. When CheckICloudIsOpen is true and the
        /// service opens, a modal wait window starts the delete worker from its loaded event. If
        /// the service does not open, each contact is recorded as failed under "FirstName
        /// LastName". With nothing checked, the message depends on IsHasData. The method always
        /// returns false.
        /// </summary>
        public bool Delete()
        {
            LogMessager.WriteInfo("begin delete selected contact!");
            selectedContacts = GetSelectedItems();
            if (selectedContacts != null && selectedContacts.Count > 0)
            {
                string content = "";
                if (selectedContacts.Count == 1)
                {
                    content = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    content = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (ToolsHelperView.OpenConfirmWindow(content, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    if (CheckICloudIsOpen())
                    {
                        if (service.OpenContactService())
                        {
                            successCount = 0;
                            ProgramCaches programCaches = ProgramCaches.getInstence();

                            waitWindow = new DeleteProgressWindow();
                            string previewContent = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                            SetDeleteTip(previewContent);
                            // Queued with BeginInvoke, so the progress parts are hidden once the
                            // dispatcher gets to it, before the window renders.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                waitWindow.progressBorder.Visibility = Visibility.Hidden;
                                waitWindow.ornamentImage.Visibility = System.Windows.Visibility.Hidden;
                            }));
                            waitWindow.LoadSucessEvent += deleteWindow_LoadSucessEvent;
                            CommonLayeredWindow win = new CommonLayeredWindow(waitWindow);
                            if (programCaches.MainWindowObject != null)
                            {
                                win.Owner = programCaches.MainWindowObject;
                            }
                            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            win.ShowDialog();

                            // Runs after the modal window closes, so the header checkbox reflects
                            // the items the delete removed.
                            ChangeParentChackBoxState();
                        }
                        else
                        {
                            foreach (ContactEntity contactEnt in selectedContacts)
                            {
                                ResultDataManager.getInstence().AddFailedToCollection(contactEnt.FirstName + " " + contactEnt.LastName,
                                    "MSG_COM_Delete_Failed");
                            }
                        }
                        // Reached after the wait window closes, or right after the failures are
                        // recorded.
                        service.CloseContactService();
                    }
                    else
                    {
                        ToolsHelperView.OpeniCloudWindow(menuItemModel);
                    }
                }

            }
            else
            {
                if (IsHasData == Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);

                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the check state on every item in Contacts. After a search this covers only the
        /// filtered items, not the snapshot.
        /// </summary>
        public void ChangeChildItemState(bool isCheck)
        {
            if (Contacts != null && Contacts.Count > 0)
            {
                for (int i = 0; i < Contacts.Count; i++)
                {
                    Contacts[i].IsCheck = isCheck;
                }
            }
        }

        /// <summary>
        /// Derives the header checkbox from the visible items. Example: 3 of 10 checked gives null,
        /// 10 of 10 gives true, 0 of 10 gives false. An empty or null list gives false.
        /// </summary>
        public void ChangeParentChackBoxState()
        {
            if (Contacts != null && Contacts.Count > 0)
            {
                int itemCount = Contacts.Count;
                int checkedCount = 0;
                foreach (ContactServiceItemModel model in Contacts)
                {
                    if (model.IsCheck)
                    {
                        checkedCount++;
                    }
                }
                if (checkedCount == itemCount)
                {
                    IsAllChecked = true;
                }
                else if (checkedCount == 0)
                {
                    IsAllChecked = false;
                }
                else
                {
                    IsAllChecked = null;
                }

                if (checkedCount == 0 && totalCount == 0)
                {
                    IsAllChecked = false;
                }
            }
            else
            {
                IsAllChecked = false;
            }
        }

        /// <summary>
        /// Delete worker. If service.DeleteContacts succeeds, each deleted Key is removed on the UI
        /// thread from AllContacts, Contacts and CachesContacts. When a key is missing from one of
        /// these lists, Find returns null and removing null leaves that list unchanged. It then
        /// shows the completion text with the count, updates visibility and refreshes the
        /// statistics. On failure it only logs.
        /// </summary>
        void deleteWindow_LoadSucessEvent()
        {
            Thread deleteThread = new Thread(new ThreadStart(() =>
            {
                if (service.DeleteContacts(selectedContacts))
                {
                    if (App.Current != null)
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (ContactEntity ce in selectedContacts)
                            {
                                AllContacts.Remove(AllContacts.ToList().Find(p => p.Key == ce.Key));
                                Contacts.Remove(Contacts.ToList().Find(p => p.Key == ce.Key));
                                if (CachesContacts != null)
                                {
                                    CachesContacts.Remove(CachesContacts.Find(p => p.Key == ce.Key));
                                }
                            }
                        }));
                    }
                    // Set after the Invoke above has returned. The BeginInvoke inside SetDeleteTip
                    // reads successCount when it runs, so it formats this value.
                    successCount = selectedContacts.Count;
                    SetDeleteTip(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete"), true);
                    if (Contacts != null)
                    {
                        if (Contacts.Count == 0)
                        {
                            IsHasData = Visibility.Visible;
                            IsShowControl = Visibility.Collapsed;
                        }
                        else
                        {
                            IsShowControl = Visibility.Visible;
                            IsHasData = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        IsShowControl = Visibility.Collapsed;
                        IsHasData = Visibility.Visible;
                    }
                    StatisticalData();
                    LogMessager.WriteInfo("Delete selected contact success!");
                }
                else
                {
                    LogMessager.WriteInfo("Delete selected contact failed!");
                }
            }));
            deleteThread.Name = "delete_contact_thread";
            deleteThread.Start();
        }

        /// <summary>
        /// Updates the wait window's text through a queued UI-thread call. It does nothing when no
        /// application is running or waitWindow is null at that moment. With isSucess it also hides
        /// the progress parts and shows the completion line, formatted with successCount and forced
        /// left-to-right.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (waitWindow != null)
                {
                    waitWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    waitWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        waitWindow.progressBorder.Visibility = Visibility.Hidden;
                        waitWindow.ornamentImage.Visibility = System.Windows.Visibility.Hidden;
                        waitWindow.sucessMsg.Visibility = Visibility.Visible;
                        waitWindow.sucessMsg.Text = String.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                        waitWindow.sucessMsg.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                    }
                }
            }));
        }
        /// <summary>
        /// Counts the checked items in Contacts and keeps the deferred query in _selectTrackList.
        /// Returns 0 for a missing or empty list.
        /// </summary>
        public override int GetSelectCount()
        {
            if (Contacts == null || Contacts.Count == 0)
            {
                return 0;
            }
            _selectTrackList = Contacts.Where(m => m.IsCheck);
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                return _selectTrackList.Count();
            }
            return 0;
        }
        #region iphone to pc
        /// <summary>
        /// Chooses all or only the checked items from Contacts, which may be a search-filtered
        /// view, in display order. For unregistered copies it keeps only the first FreeItems and
        /// sets IsExceedLimit. Example: with FreeItems 20 and 35 checked, the first 20 are
        /// returned. It sets totalCount only when items remain; otherwise it returns null and
        /// totalCount keeps its earlier value.
        /// </summary>
        private List<ContactServiceItemModel> GetOperationItems(bool isAllItem)
        {
            List<ContactServiceItemModel> totalContactsList = null;
            if (isAllItem)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools programValidTools = ProgramValidTools.getInstance();
                    if (Contacts.Count > programValidTools.FreeItems)
                    {
                        programValidTools.IsExceedLimit = true;
                        totalContactsList = Contacts.ToList().GetRange(0, programValidTools.FreeItems);
                    }
                    else
                    {
                        totalContactsList = Contacts.ToList();
                    }

                }
                else
                {
                    totalContactsList = Contacts.ToList();
                }

            }
            else
            {
                List<ContactServiceItemModel> selectedList = Contacts.Where(m => m.IsCheck).ToList();
                if (selectedList != null)
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools programValidTools = ProgramValidTools.getInstance();
                        if (selectedList.Count() > programValidTools.FreeItems)
                        {
                            programValidTools.IsExceedLimit = true;
                            totalContactsList = selectedList.GetRange(0, programValidTools.FreeItems);
                        }
                        else
                        {
                            totalContactsList = selectedList;
                        }
                    }
                    else
                    {
                        totalContactsList = selectedList;
                    }
                }
            }
            if (totalContactsList != null && totalContactsList.Count() > 0)
            {
                totalCount = totalContactsList.Count();
                LogMessager.WriteInfo("Contact Total Count:" + totalCount);
                return totalContactsList.ToList();
            }
            return null;
        }





        #endregion
        #region pc to iphone
        /// <summary>
        /// Same selection as GetOperationItems but with no free-item cap. Returns null when
        /// Contacts is null or nothing is chosen, and otherwise sets totalCount.
        /// </summary>
        private List<ContactServiceItemModel> GetToiCloudItems(bool isAllItem)
        {
            if (Contacts == null)
            {
                return null;
            }
            List<ContactServiceItemModel> totalContactsList = null;
            if (isAllItem)
            {
                totalContactsList = Contacts.ToList();

            }
            else
            {
                List<ContactServiceItemModel> selectedList = Contacts.Where(m => m.IsCheck).ToList();
                if (selectedList != null)
                {

                    totalContactsList = selectedList;
                }
            }
            if (totalContactsList != null && totalContactsList.Count() > 0)
            {
                totalCount = totalContactsList.Count();
                LogMessager.WriteInfo("device to icloud contact Total Count:" + totalCount);
                return totalContactsList.ToList();
            }
            return null;
        }



        /// <summary>
        /// Builds a new entity for each checked item through CreateContactEntity(true). Returns an
        /// empty list, never null, when nothing is checked.
        /// </summary>
        public List<ContactEntity> GetSelectedItems()
        {
            List<ContactEntity> contacts = new List<ContactEntity>();
            if (Contacts != null && Contacts.Count > 0)
            {
                foreach (ContactServiceItemModel contactModel in Contacts)
                {
                    if (contactModel.IsCheck)
                    {
                        contacts.Add(contactModel.CreateContactEntity(true));
                    }
                }
            }

            return contacts;
        }

        /// <summary>
        /// Modify worker. While the service is open it swaps the entity for SelectedContact's Key
        /// in AllContacts with a freshly built one, which moves that entry to the end of the list,
        /// and sends it to ModifyContacts. On success it trims the entity's blank single entries
        /// and refreshes the matching list item on the UI thread. In every case it clears the
        /// loading state, re-enables the tools and closes the service.
        /// </summary>
        public void ModifyContact()
        {
            if (service == null)
                return;

            if (SelectedContact != null)
            {
                Thread modifyThread = new Thread(new ThreadStart(() =>
                  {
                      if (service.OpenContactService())
                      {
                          ContactEntity modifyContact1 = AllContacts.Find(p => p.Key == SelectedContact.Key);
                          AllContacts.Remove(modifyContact1);
                          ContactEntity modifiedContact = SelectedContact.CreateContactEntity(true);
                          AllContacts.Add(modifiedContact);
                          List<ContactEntity> ls = new List<ContactEntity>();
                          ls.Add(modifiedContact);
                          if (service.ModifyContacts(ls))
                          {
                              var v = Contacts.Where(c => c.Key == SelectedContact.Key);
                              if (v != null && v.Count() > 0)
                              {
                                  var contactItem = v.First();
                                  App.Current.Dispatcher.Invoke(new Action(() =>
                                  {
                                      // The trimmed object is the same instance added to
                                      // AllContacts above, so the stored entity loses its blank
                                      // entries too.
                                      ResetContactModel(modifiedContact);
                                      contactItem.UpdateContactItemViewModel(modifiedContact);
                                  }));

                              }
                          }
                      }
                      IsDataLoading = Visibility.Collapsed;
                      SetDetailToolsBtnEnable(true);
                      service.CloseContactService();
                  }));
                modifyThread.Name = "modify_thread";
                modifyThread.Start();

            }

        }

        /// <summary>
        /// Removes a contact list's only entry when that entry is blank. For addresses, dates and
        /// IM accounts, blank means an empty Type. For email addresses, phone numbers, related
        /// names and URLs, it means both Type and Value are empty. Example: a phone list with one
        /// entry whose Type is "" and Value is "123" is kept. Lists with two or more entries are
        /// never changed.
        /// </summary>
        private void ResetContactModel(ContactEntity contactModel)
        {
            if (contactModel != null)
            {
                if (contactModel.AddressLit != null)
                {
                    if (contactModel.AddressLit.Count == 1)
                    {
                        if (string.IsNullOrEmpty(contactModel.AddressLit[0].Type))
                        {
                            contactModel.AddressLit.RemoveAt(0);
                        }
                    }
                }
                if (contactModel.DateList != null)
                {
                    if (contactModel.DateList.Count == 1)
                    {
                        if (string.IsNullOrEmpty(contactModel.DateList[0].Type))
                        {
                            contactModel.DateList.RemoveAt(0);
                        }
                    }
                }
                if (contactModel.EmailAddressList != null)
                {
                    if (contactModel.EmailAddressList.Count == 1)
                    {
                        ContactKeyValueEntity ckv = contactModel.EmailAddressList[0];
                        string type = ckv.Type;
                        string value = ckv.Value;
                        if (string.IsNullOrEmpty(type) && string.IsNullOrEmpty(value))
                        {
                            contactModel.EmailAddressList.RemoveAt(0);
                        }
                    }
                }
                if (contactModel.IMList != null)
                {
                    if (contactModel.IMList.Count == 1)
                    {
                        if (string.IsNullOrEmpty(contactModel.IMList[0].Type))
                        {
                            contactModel.IMList.RemoveAt(0);
                        }
                    }
                }
                if (contactModel.PhoneNumberList != null)
                {
                    if (contactModel.PhoneNumberList.Count == 1)
                    {
                        ContactKeyValueEntity ckv = contactModel.PhoneNumberList[0];
                        string type = ckv.Type;
                        string value = ckv.Value;
                        if (string.IsNullOrEmpty(type) && string.IsNullOrEmpty(value))
                        {
                            contactModel.PhoneNumberList.RemoveAt(0);
                        }
                    }
                }
                if (contactModel.RelatedNameList != null)
                {
                    if (contactModel.RelatedNameList.Count == 1)
                    {
                        ContactKeyValueEntity ckv = contactModel.RelatedNameList[0];
                        string type = ckv.Type;
                        string value = ckv.Value;
                        if (string.IsNullOrEmpty(type) && string.IsNullOrEmpty(value))
                        {
                            contactModel.RelatedNameList.RemoveAt(0);
                        }
                    }
                }
                if (contactModel.UrlList != null)
                {
                    if (contactModel.UrlList.Count == 1)
                    {
                        ContactKeyValueEntity ckv = contactModel.UrlList[0];
                        string type = ckv.Type;
                        string value = ckv.Value;
                        if (string.IsNullOrEmpty(type) && string.IsNullOrEmpty(value))
                        {
                            contactModel.UrlList.RemoveAt(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one contact on a worker thread. A non-empty result triggers Refresh, a full
        /// reload on that same worker thread; otherwise only the tool buttons are re-enabled.
        /// </summary>
        public void SaveContact(ContactEntity insertContacts)
        {
            if (service == null || insertContacts == null)
                return;
            Thread saveContactThread = new Thread(new ThreadStart(() =>
                {
                      List<ContactEntity> contacts = new List<ContactEntity>();
                      contacts.Add(insertContacts);

                      if (service.InsertContacts(contacts).Count > 0)
                      {
                          Refresh();
                      }
                      else
                      {
                          SetDetailToolsBtnEnable(true);
                      }
                }));
            saveContactThread.Name = "SaveContactThread";
            saveContactThread.Start();
        }



        /// <summary>
        /// When all items are requested, returns the AllContacts list itself: it may be null and
        /// has no free-item cap. For checked items it goes through GetOperationItems, so the cap
        /// applies, and it skips items whose ContactItemEntity is null.
        /// </summary>
        public List<ContactEntity> GetToDeviceContactContent(bool isAllItem)
        {
            if (isAllItem)
            {
                return AllContacts;
            }
            List<ContactServiceItemModel> totalContactsList = GetOperationItems(isAllItem);
            if (totalContactsList == null || totalContactsList.Count == 0)
            {
                return null;
            }
            List<ContactEntity> resList = new List<ContactEntity>();
            foreach (ContactServiceItemModel item in totalContactsList)
            {
                if (item.ContactItemEntity != null)
                {
                    resList.Add(item.ContactItemEntity);
                }
            }
            return resList;
        }

        /// <summary>
        /// Inserts the given contacts only when the service's underlying object is a
        /// Service_Contact. The object is kept in serviceContact so SkipCommand can reach it. Its
        /// AddContactEvent is relayed just for the length of the insert, and the handler is removed
        /// right after RecoveryInitStatus.
        /// </summary>
        public void toDeviceContacts(List<ContactEntity> contacts)
        {
            object contactService = service.getContactObject();
            if (contactService is Service_Contact)
            {
                serviceContact = contactService as Service_Contact;
                serviceContact.AddContactEvent += serviceContact_AddContactEvent;
                service.InsertContacts(contacts);
                RecoveryInitStatus();
                serviceContact.AddContactEvent -= serviceContact_AddContactEvent;
            }
        }

        void serviceContact_AddContactEvent(string message)
        {
            if (AddContactEvent != null)
            {
                AddContactEvent(message);
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when the service opens and CheckICloudIsOpen returns false. The
        /// service is closed in every case.
        /// </summary>
        public bool IsiCloudRelevance()
        {
            bool isRelevance = false;
            if (service.OpenContactService())
            {
                if (CheckICloudIsOpen())
                {
                    isRelevance = false;
                }
                else
                {
                    isRelevance = true;
                }
            }
            service.CloseContactService();
            return isRelevance;
        }

        #region  transfer to other device
        /// <summary>
        /// Converts the chosen items into HttpContactModel objects for sending to another device.
        /// The free-item cap from GetOperationItems applies, and items that produce null are
        /// dropped.
        /// </summary>
        public List<HttpContactModel> GetToDeviceContent(bool isAllItem)
        {
            List<ContactServiceItemModel> totalContactsList = GetOperationItems(isAllItem);
            if (totalContactsList == null || totalContactsList.Count == 0)
            {
                return null;
            }

            List<HttpContactModel> resList = new List<HttpContactModel>();
            foreach (ContactServiceItemModel item in totalContactsList)
            {
                HttpContactModel itemModel = item.CreateContactAPKModel();
                if (itemModel != null)
                {
                    resList.Add(itemModel);
                }
            }
            LogMessager.WriteInfo(string.Format("Get ios to android {0} data to device,data count:{1}", menuItemModel.MenuItemName, resList.Count));
            return resList;
        }

        #endregion

        #endregion



        /// <summary>
        /// Filters the list by name. The first call snapshots Contacts into CachesContacts, and
        /// every search filters that snapshot, not the current view. An empty search restores the
        /// snapshot, discards it and selects the first item. Otherwise the match is a
        /// case-insensitive substring test on FullName; for example, "an" matches both "Ann Lee"
        /// and "Daniel". Returns true when results are shown or the search was empty.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (CachesContacts == null)
            {
                CachesContacts = Contacts.ToList();
            }
            if (Application.Current == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(searchContent))
            {
                if (Application.Current != null)
                {
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Contacts.Clear();
                        foreach (ContactServiceItemModel item in CachesContacts)
                        {
                            Contacts.Add(item);
                        }

                        CachesContacts.Clear();
                        CachesContacts = null;
                    }));

                    if (Contacts.Count > 0)
                    {
                        Contacts.First().IsSelected = true;
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                }
                return true;
            }
            // Both sides are lowered with the current culture, so case matching follows the user's
            // locale.
            string lowerSearchContent = searchContent.ToLower();
            List<ContactServiceItemModel> contactVMList = CachesContacts.FindAll(p => p.FullName.ToLower().Contains(lowerSearchContent));
            if (contactVMList != null && contactVMList.Count > 0)
            {
                if (Application.Current != null)
                {
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Contacts.Clear();
                        foreach (ContactServiceItemModel item in contactVMList)
                        {
                            Contacts.Add(item);
                        }
                    }));
                }

            }
            else
            {
                // Unlike the other branches, this clear runs on the calling thread without going
                // through the dispatcher.
                Contacts.Clear();
            }
            if (Contacts != null && Contacts.Count > 0)
            {
                Contacts.First().IsSelected = true;
            }

            if (Contacts.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
                return true;
            }
            else
            {
                IsHasData = Visibility.Visible;
                return false;
            }
        }

        public override void PreViewData()
        {
        }

        public override void MoveToIOSDevice(bool isAll)
        {

        }

        /// <summary>
        /// Calls ReStartCommand first so a paused worker waiting on autoReset wakes up and can see
        /// the skip flag. isSkip is also set on the Service_Contact held from toDeviceContacts, if
        /// there is one.
        /// </summary>
        public override void SkipCommand()
        {
            ReStartCommand();
            IsSkip = true;
            if (serviceContact != null)
                serviceContact.isSkip = true;
        }

        public override void PauseCommand()
        {
            // Only sets the flag; a running worker pauses when it next checks IsSuspend.
            IsSuspend = true;
        }

        public override void ReStartCommand()
        {
            // Clears the pause flag and then signals autoReset so a waiting worker continues.
            // Nothing is signalled while autoReset is null.
            IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }
    }
}
