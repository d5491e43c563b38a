/*
 * Loads an Android device's contacts over HTTP on a background thread, turns each one into a row
 * model for a bound list, and serves delete, add or edit, search, export to PC, import from vCard
 * files, and copying to another Android device or into an iOS backup database. Data goes from
 * Query into AllContacts, then LoadContactData builds rows into Contacts, and the checked or
 * visible rows feed every operation. A single HttpContact created by InitContactData is shared by
 * all operations, each of which attaches its progress handlers only for the length of one call.
 * Refresh and GetDatas rebuild everything, and IsRefreshData both blocks a second reload and stops
 * the header checkbox from being recomputed mid-load. Long work runs on new threads, and changes
 * to Contacts are marshalled to the UI thread through the application dispatcher.
 */
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Contact;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.WindowView.Dialog;
using DeviceRecoverDLL.RecoveryDevice.Contact;
using SyncLibrary.Parsers.Information;
using SyncLibrary.Parsers.Information.Factory;
using SyncLibrary.Parsers.Information.Interface;
using SqliteDAO.DeviceData;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidTransfer.View.WindowView;
using System.IO;
using SyncLibrary.Parsers.Information.Service;
using SqliteDAO.Model;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// Contact page for an Android device. AllContacts holds the models read from the device,
    /// Contacts the rows on screen, and cachesContacts the full row list while a search filter is
    /// active.
    /// </summary>
    public class ARContactViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Created by InitContactData through InformationFactory and used only by toDeviceContacts.
        /// It stays null until the load thread has reached that point.
        /// </summary>
        private IServiceContact service;
        /// <summary>
        /// Non-null only while a search is active, or after the first load.
        /// </summary>
        private List<AndroidContactDataModel> cachesContacts;
        /// <summary>
        /// Built on the UI thread in GetDatas and rebuilt on a theme switch. Every row without a
        /// decodable photo shares this one instance, and its isDefaultHeadImage flag lets the theme
        /// handler find those rows and swap the image.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage _defaultImage;
        /// <summary>
        /// Assigned from outside this class. AddData does nothing while it is null, and
        /// ShowOneConatct then skips its view-dependent steps.
        /// </summary>
        public AndroidTransfer.View.ViewControl.AndroidControl.DetailControl.ARContactControl contactView;
        private AndroidContactDataModel _selectedContact;
        private System.Windows.Visibility defaultVis;
        private System.Windows.Controls.ContextMenu _contextMenu;
        public string editName;
        private System.Windows.Input.ICommand _chooseContactHeaderImageCommand;
        /// <summary>
        /// Remembers the row that was selected before AddData swapped in a blank model, so
        /// ShowOneConatct can put it back. AddData only sets it when it is null, so a second
        /// AddData keeps the first saved selection.
        /// </summary>
        public AndroidContactDataModel lastSelectConctat;
        /// <summary>
        /// True from AddData until the save or ShowOneConatct clears it. SaveWindow_LoadSucessEvent
        /// reads it to choose Distinct plus Import for a new contact or Edit for an existing one.
        /// </summary>
        public bool isAddContact;
        /// <summary>
        /// Read by AddContactWindow_LoadSucessEvent, which calls ToList on it and then sets it to
        /// null, so it must hold the file paths before that handler runs.
        /// </summary>
        private string[] importFiles;
        /// <summary>
        /// One progress window serves both delete and save. SetDeleteTip writes into whichever
        /// window is current, and the save worker closes it.
        /// </summary>
        private DeleteProgressWindow waitWindow;
        /// <summary>
        /// Filled by Delete from the checked rows and read by the delete worker thread, which sets
        /// it back to null when the device call returns.
        /// </summary>
        private List<HttpContactModel> ARContactDeletes;
        /// <summary>
        /// Replaced as a whole by each device query. GetDatas sets it to null before querying, so a
        /// failed query leaves it null. LoadContactData reads null as an empty list and the count
        /// badge shows 0.
        /// </summary>
        public List<HttpContactModel> AllContacts = new List<HttpContactModel>();
        /// <summary>
        /// Bound to the on-screen list, so additions, removals and clears go through the dispatcher
        /// or FunctionInvoke.InvokeByMainThread rather than running directly on worker threads.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<AndroidContactDataModel> _contacts = new System.Collections.ObjectModel.ObservableCollection<AndroidContactDataModel>();
        private System.Windows.Visibility _isShowControl = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// null means some but not all rows are checked.
        /// </summary>
        private bool? _isAllChecked = false;
        /// <summary>
        /// An empty string means no new head image was chosen.
        /// </summary>
        public string contactHeadImgPath = "";
        /// <summary>
        /// The 90x90 thumbnail from ChooseContactHeaderImage. SaveContact treats non-null as a new
        /// head image, marks the row as not using the default image, and clears it. ShowOneConatct
        /// also clears it.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource chooseContactHead;
        /// <summary>
        /// Built by InitContactData from the menu item's IP address and port and shared by query,
        /// delete, import, edit and transfer. The same instance is stored in the base class field
        /// arCommunicate.
        /// </summary>
        public AdHttpCommLibrary.Communicate.Contact.HttpContact _httpContact;
        /// <summary>
        /// Blocks a second save until the next reload finishes.
        /// </summary>
        private bool isAdding = false;

        /// <summary>
        /// Setting the property swaps the whole collection and raises a change notice, but the code
        /// in this class mostly changes the existing collection in place.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AndroidContactDataModel> Contacts
        {
            get { return _contacts; }
            set
            {
                _contacts = value;
                OnPropertyChanged("Contacts");
            }
        }

        public AndroidContactDataModel SelectedContact
        {
            get { return _selectedContact; }
            set
            {
                _selectedContact = value;
                OnPropertyChanged("SelectedContact");
            }
        }

        public System.Windows.Visibility IsShowControl
        {
            get { return _isShowControl; }
            set
            {
                _isShowControl = value;
                OnPropertyChanged("IsShowControl");
            }
        }



        public System.Windows.Visibility DefaultVis
        {
            get { return defaultVis; }
            set
            {
                defaultVis = value;
                OnPropertyChanged("DefaultVis");
            }
        }

        public System.Windows.Controls.ContextMenu ContextMenu
        {
            get { return _contextMenu; }
            set
            {
                _contextMenu = value;
                OnPropertyChanged("ContextMenu");
            }
        }

        /// <summary>
        /// Three-state header checkbox value. It is written by ChildCheckBoxCheckedChangedEvent and
        /// reset to false after a reload and after a delete.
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

        /// <summary>
        /// Signature of the progress message that toDeviceContacts relays from the contact service
        /// while it inserts.
        /// </summary>
        public delegate void AddContactHandler(string ContactName);

        public event AddContactHandler AddContactEvent;

        public System.Windows.Input.ICommand ChooseContactHeaderImageCommand
        {
            get
            {
                // Each read of the command builds a new RelayCommand that ignores its parameter
                // and opens the head-image file chooser.
                return new RelayCommand((param) => this.ChooseContactHeaderImage());
            }
            set
            {
                _chooseContactHeaderImageCommand = value;
            }
        }

        /// <summary>
        /// Attached only while the delete worker calls the device. It adds each successful batch's
        /// count to successCount, which SetDeleteTip later shows in the completion text.
        /// </summary>
        private void communicateContact_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
                successCount += count;
        }

        /// <summary>
        /// Shows the no-data placeholder at once, then starts the background load, so the page
        /// appears before the device answers. The theme subscription is on a singleton and lives as
        /// long as that singleton.
        /// </summary>
        public ARContactViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            CreateNoDataControl(null, true, menuItem, true);
            InitContactData();
            RadioNotification.getInstence().SwitchThemeEvent += new RadioNotification.SwitchThemeHandler(AndroidContactDataModel_SwitchThemeEvent);
        }

        /// <summary>
        /// The default image path comes from a language resource that can differ by theme. Only
        /// rows still flagged isDefaultHeadImage get the new image, so real contact photos are left
        /// alone.
        /// </summary>
        void AndroidContactDataModel_SwitchThemeEvent()
        {
            if (Contacts == null || Contacts.Count == 0)
                return;
            _defaultImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactsDefaultImage")));
            foreach (var item in Contacts)
            {
                if (item.isDefaultHeadImage)
                    item.HeadImageSource = _defaultImage;
            }
        }

        /// <summary>
        /// Raised by the device connection for each contact it deletes, with that contact's row id.
        /// This keeps the lists in step with the device without a full reload.
        /// </summary>
        void _httpContact_SingleDeleteADTrackEvent(string id)
        {
            RemoveCollection(id);
        }

        /// <summary>
        /// Removes the id from all three lists. AllContacts is matched by rowContactId, while
        /// Contacts and cachesContacts are matched by RowId. Dispatcher.Invoke blocks the delete
        /// worker until the UI thread has done the removal. Contacts is only scanned when
        /// AllContacts has items. Without a running application nothing is removed.
        /// </summary>
        private void RemoveCollection(string vID)
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (AllContacts != null && AllContacts.Count >= 1)
                    {
                        for (int i = 0; i < AllContacts.Count(); i++)
                        {
                            if (AllContacts[i].rowContactId == vID)
                            {
                                AllContacts.RemoveAt(i);
                            }
                        }
                        for (int i = 0; i < Contacts.Count; i++)
                        {
                            if (Contacts[i].RowId == vID)
                            {
                                Contacts.RemoveAt(i);
                            }
                        }

                    }
                    if (cachesContacts != null && cachesContacts.Count > 0)
                    {
                        for (var i = 0; i < cachesContacts.Count; i++)
                        {
                            if (cachesContacts[i].RowId == vID)
                            {
                                cachesContacts.RemoveAt(i);
                            }
                        }
                    }
                }));
            }
        }

        private void InitContactData()
        {
            // The load runs on its own thread so the blocking HTTP query does not freeze the UI.
            // The finally block re-enables the tool buttons and marks loading complete even when
            // creating the service or the connection throws.
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        service = InformationFactory.CreateServiceContact();
                        _httpContact = new AdHttpCommLibrary.Communicate.Contact.HttpContact(menuItemModel.IPAddressPort);
                        if (_httpContact != null)
                        {
                            // Gives the base class the same connection object, so base-class
                            // operations talk to the same device session.
                            arCommunicate = _httpContact;
                            GetDatas();
                        }
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Load android contact exception:" + ex.Message);
                    }
                    finally
                    {
                        IsDataLoading = System.Windows.Visibility.Collapsed;
                        SetDetailToolsBtnEnable(true);
                        menuItemModel.IsBtnEnabled = true;
                        menuItemModel.IsLoadComplete = true;
                        // IsRefreshData must be cleared before the header recompute on the next
                        // line, because ChildCheckBoxCheckedChangedEvent returns at once while it
                        // is true.
                        IsRefreshData = false;
                        ChildCheckBoxCheckedChangedEvent(false);
                    }
                }));
            thread.Name = "ContactThread";
            thread.Start();
        }

        /// <summary>
        /// The reset on the UI thread is synchronous, so the old rows are gone before the blocking
        /// query starts. AllContacts is set to null first, so a query that throws leaves the page
        /// showing zero contacts instead of stale data. Called by both the first load and Refresh.
        /// </summary>
        private void GetDatas()
        {
            if (System.Windows.Application.Current == null)
                return;
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {

                _defaultImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactsDefaultImage")));
                AllContacts = null;
                Contacts.Clear();
            });
            UpdateLoadDataProgress();
            IsShowControl = System.Windows.Visibility.Collapsed;
            DefaultVis = System.Windows.Visibility.Collapsed;
            IsHasData = System.Windows.Visibility.Collapsed;
            // The loading indicator is on and the tool buttons are off for the length of the
            // query. The calling thread's finally block or the lines at the end of this method
            // turn them back.
            IsDataLoading = System.Windows.Visibility.Visible;
            SetDetailToolsBtnEnable(false);
            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query android contact from apk");
                // Blocking HTTP request on the worker thread. It returns the full contact list in
                // the device's own model and replaces AllContacts. An exception is logged and
                // leaves AllContacts null.
                AllContacts = ((BaseHttpCommunicate)_httpContact).Query<List<HttpContactModel>>();
                if (AllContacts != null && AllContacts.Count > 0)
                {
                    AllContacts.ForEach(p =>
                        {
                            // The localized "Unknown" text is looked up once per contact. After
                            // this pass every model has a non-null display name, which
                            // CreateContactModel and the search rely on.
                            string tempUnKnown = LanguageResManager.GetResourceValue("Unknown_MG");
                            // A contact with no display name gets the localized "Unknown" text as
                            // a new value (isdelete true, dataid 0). A name object whose value is
                            // null just has its value filled in.
                            if (p.displayname == null)
                            {
                                p.displayname = new HttpStringValues() { value = tempUnKnown, isdelete = true, dataid = 0 };
                            }
                            else
                            {
                                if (p.displayname.value == null)
                                    p.displayname.value = tempUnKnown;
                            }
                        }
                    );
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query android contact from apk end.count:" + AllContacts.Count.ToString());
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device contact Is Error. Exception:" + ex.Message);
            }

            // The menu badge shows the raw device count, and the badge is only made visible when
            // that count is above zero.
            menuItemModel.CountNumber = AllContacts != null ? AllContacts.Count : 0;
            if (menuItemModel.CountNumber > 0)
                menuItemModel.CountVisibiliy = System.Windows.Visibility.Visible;


            // Null (the query failed) and empty are handled alike: the no-data view is shown and
            // the list control is hidden. Any contacts give the opposite.
            if (AllContacts != null)
            {
                if (AllContacts.Count == 0)
                {
                    IsShowControl = System.Windows.Visibility.Collapsed;
                    IsHasData = System.Windows.Visibility.Visible;
                }
                else
                {
                    IsShowControl = System.Windows.Visibility.Visible;
                    IsHasData = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                IsShowControl = System.Windows.Visibility.Collapsed;
                IsHasData = System.Windows.Visibility.Visible;
            }
            // LoadContactData works out the final visibility from the rows actually added, which
            // can differ from AllContacts when some models are filtered out by IsNeedAdd.
            LoadContactData();
            IsDataLoading = System.Windows.Visibility.Collapsed;

            // Clearing these flags re-enables Refresh and the header recompute. It also releases
            // the isAdding lock that SaveContact set, so a new save is allowed once the reload
            // after the last save is done.
            IsRefreshData = false;
            IsAllChecked = false;
            isAdding = false;
        }

        /// <summary>
        /// Rebuilds the rows from AllContacts. Each model is converted on the calling thread, and
        /// its image decode and list insert run on the main thread one contact at a time. Rows
        /// whose IsNeedAdd is false after conversion are built but never shown.
        /// </summary>
        public void LoadContactData()
        {
            FunctionInvoke.InvokeByMainThread(delegate
            {
                Contacts.Clear();
            });

            foreach (var contactApk in AllContacts ?? new List<HttpContactModel>())
            {
                AndroidContactDataModel contactItem = new AndroidContactDataModel();
                // Every row reports its checkbox changes here, so the header state follows each
                // toggle.
                contactItem.AndroidContactDataModelIsCheckedChangedEvent += ChildCheckBoxCheckedChangedEvent;
                contactItem.ContactData = contactApk;
                contactItem.ToLocalContactModel(contactApk);
                FunctionInvoke.InvokeByMainThread(delegate
                {
                    // Photo bytes are decoded into a BitmapSource. Only a successful decode clears
                    // isDefaultHeadImage. Empty bytes or a failed decode fall back to the shared
                    // default image and keep the row's own flag value.
                    if (contactItem.ContactPhoto != null && contactItem.ContactPhoto.Count() > 0)
                    {
                        var result = ImageHelper.GetBitMapSource(contactItem.ContactPhoto);
                        if (result != null)
                        {
                            contactItem.HeadImageSource = result;
                            contactItem.isDefaultHeadImage = false;
                        }
                        else
                            contactItem.HeadImageSource = _defaultImage;
                    }
                    else
                        contactItem.HeadImageSource = _defaultImage;

                    if (contactItem.IsNeedAdd)
                        Contacts.Add(contactItem);
                });
            }

            if (Contacts != null && Contacts.Count > 0)
            {
                // LoadDataCount is the number of rows shown, not AllContacts.Count, because rows
                // filtered out by IsNeedAdd are not counted.
                LoadDataCount = Contacts.Count;
                // cachesContacts is taken again on every load, so it holds the full list just
                // read from the device.
                cachesContacts = Contacts.ToList();
                // The first row is selected so the detail pane has a contact to show after every
                // load.
                Contacts[0].IsSelected = true;
                IsHasBorder = System.Windows.Visibility.Visible;
            }
            else
            {
                // With no rows the placeholder control is rebuilt and the list border is hidden.
                CreateNoDataControl(null, null, null, false);
                IsHasData = System.Windows.Visibility.Visible;
                IsHasBorder = System.Windows.Visibility.Collapsed;
            }
            StatisticalData();
            // These two are always made visible once loading ends, even with zero rows. IsHasData,
            // set above, decides whether the no-data view is shown on top.
            IsShowControl = System.Windows.Visibility.Visible;
            DefaultVis = System.Windows.Visibility.Visible;
        }

        private void ChildCheckBoxCheckedChangedEvent(bool? isChecked)
        {
            // Skipped while a reload is running. The argument is ignored and the header state is
            // recomputed from the list: none checked gives false, all checked gives true, some
            // checked gives null (the partly-checked state).
            if (IsRefreshData)
                return;
            if (Contacts != null && Contacts.Count > 0)
            {
                // For example, 5 rows with 2 checked gives null, 5 checked gives true, and 0
                // checked gives false. With an empty list the block is skipped and IsAllChecked
                // keeps whatever value it had.
                int tempCount = Contacts.Count;
                int tempSelectCount = 0;
                for (int i = 0; i < tempCount; i++)
                {
                    if (Contacts[i].IsChecked)
                        tempSelectCount += 1;
                }
                if (tempSelectCount == 0)
                    IsAllChecked = false;
                if (tempSelectCount == tempCount)
                    IsAllChecked = true;
                if (tempSelectCount > 0 && tempSelectCount < tempCount)
                    IsAllChecked = null;
            }
        }

        /// <summary>
        /// Applies the header checkbox to each row now in Contacts. While a search is active, rows
        /// hidden by the filter keep their old checked state.
        /// </summary>
        public void ChangeChildeItemState(bool isChecked)
        {
            if (Contacts != null && Contacts.Count > 0)
            {
                for (int i = 0; i < Contacts.Count; i++)
                {
                    Contacts[i].IsChecked = isChecked;
                }
            }
        }

        private void StatisticalData()
        {
            // Reports the number of visible rows to the base-class statistics, with 0 as the
            // second value.
            int totalAppCount = Contacts != null ? Contacts.Count : 0;
            StatisticalDatas(totalAppCount, 0);
        }

        public override void AddObjectData()
        {
            // Only makes the list control visible; no data is added here.
            IsShowControl = System.Windows.Visibility.Visible;
        }


        public override void AddData()
        {
            // Switches the detail area from the contact view to the edit panel with a blank model
            // and a default head image. Saving that model later goes down the new-contact path
            // because isAddContact is true and its ContactData is null.
            if (contactView != null)
            {
                if (lastSelectConctat == null)
                    lastSelectConctat = SelectedContact;
                SelectedContact = new AndroidContactDataModel();
                SelectedContact.HeadImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(LanguageResManager.GetResourceValue("ContactsDefaultImage")));
                contactView.ShowContactPanel.Visibility = System.Windows.Visibility.Collapsed;
                contactView.OperationDataPanel.Visibility = System.Windows.Visibility.Visible;
                isAddContact = true;
                // The placeholders are flipped so the edit panel can be seen even when the device
                // has no contacts.
                if (IsHasData == System.Windows.Visibility.Visible)
                    IsHasData = System.Windows.Visibility.Collapsed;
                if (IsShowControl == System.Windows.Visibility.Collapsed)
                    IsShowControl = System.Windows.Visibility.Visible;
            }
        }
        #region ADB-TO-ICLOUD

        private void transferVM_CloseExportViewEvent()
        {
            // The import view is closing, so this view model drops its reference and unsubscribes,
            // then tells the host to close the view.
            androidTransferVM.CloseExportViewEvent -= transferVM_CloseExportViewEvent;
            androidTransferVM = null;
            OnCloseTransferViewEvent();
        }

        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            // Logs the successful import to analytics, unsubscribes, clears any drag-and-drop file
            // list, then reloads from the device so the imported contacts appear.
            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.AndroidExport, ToolsHelper.GoogleTracing.EventAction.EventSuccess, ToolsHelper.GoogleTracing.DetailOp.AndroidImportBtnClick, menuItemModel.ItemCategory.ToString(), successCount);
            if (androidTransferVM != null)
                androidTransferVM.ImportCompletedEvent -= transferVM_ImportCompletedEvent;
            if (IsDropImport)
                DropFilePathes = null;
            IsDropImport = false;
            Refresh();
        }
        #endregion

        /// <summary>
        /// This page has no iTunes export, so the call does nothing.
        /// </summary>
        public override void AddToiTunes(bool isAllExport)
        {
        }

        public void Refresh()
        {
            // IsRefreshData blocks overlapping reloads; GetDatas clears it at the end. editName is
            // reset because a reload discards any name edit in progress.
            if (IsRefreshData)
                return;
            IsRefreshData = true;
            editName = null;
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    GetDatas();
                }));
            thread.Name = "AndroidContactRefreshThread";
            thread.Start();
        }

        public bool Delete()
        {

            // Only checked rows are deleted. GetSelectedItems returns their device models,
            // including rows checked earlier under the current search filter as long as they are
            // still visible.
            ARContactDeletes = GetSelectedItems();
            if (ARContactDeletes != null && ARContactDeletes.Count > 0)
            {
                string tempMsg = "";
                // One selected contact uses the singular confirmation text, and more than one uses
                // the plural.
                if (ARContactDeletes.Count == 1)
                    tempMsg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                else
                    tempMsg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                if (ToolsHelperView.OpenConfirmWindow(tempMsg, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    // successCount starts at zero so the completion text counts only this delete.
                    successCount = 0;
                    ProgramCaches.getInstence();
                    // The delete does not start here. It starts when the progress window raises
                    // LoadSucessEvent after opening, which lets the window be on screen before the
                    // worker thread begins.
                    waitWindow = new DeleteProgressWindow();
                    tempMsg = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    SetDeleteTip(tempMsg, false, false);
                    waitWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(deleteWindow_LoadSucessEvent);
                    ToolsHelperView.OpenTipsWindow(waitWindow, "");
                }
            }
            else
            {
                // With nothing checked, a page showing the no-data view gets a "nothing to delete"
                // message naming the item type, and otherwise the user is asked to select items.
                if (IsHasData == System.Windows.Visibility.Visible)
                    ToolsHelperView.OpenConfirmWindow(String.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                else
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
            }
            // Returns true in every case, whether or not anything was deleted.
            return true;
        }

        private void deleteWindow_LoadSucessEvent()
        {
            // Runs the device delete on a worker thread. Each confirmed id is removed from the
            // lists through RemoveCollection, and the handlers are detached again as soon as
            // Delete returns.
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    _httpContact.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                    _httpContact.SingleDeleteADTrackEvent += _httpContact_SingleDeleteADTrackEvent;
                    _httpContact.Delete(ARContactDeletes);
                    _httpContact.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                    _httpContact.SingleDeleteADTrackEvent -= _httpContact_SingleDeleteADTrackEvent;
                    var tempMsg = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                    SetDeleteTip(tempMsg, true, false);
                    ARContactDeletes = null;
                    // After the delete the base-class search is cleared, the statistics are
                    // recomputed from the remaining rows, and the first row is selected if the
                    // deleted rows included the selected one.
                    ClearSearch(true);
                    StatisticalData();
                    if (Contacts != null && Contacts.Count > 0)
                    {
                        var selectObj = Contacts.Where(c => c.IsSelected == true);
                        if (selectObj == null || selectObj.Count() == 0)
                        {
                            Contacts[0].IsSelected = true;
                        }
                        IsHasData = System.Windows.Visibility.Collapsed;
                    }
                    else
                        IsHasData = System.Windows.Visibility.Visible;
                    // The header is reset to unchecked and then recomputed from the remaining
                    // rows, which can still hold checked ones if the delete left some behind.
                    IsAllChecked = false;
                    ChildCheckBoxCheckedChangedEvent(false);
                }));
            thread.Name = "delete_Contact_thread";
            thread.Start();
        }

        public override int GetSelectCount()
        {
            // Counts checked rows among those currently shown; rows hidden by a search filter are
            // not counted.
            if (Contacts == null || Contacts.Count == 0)
                return 0;
            return Contacts.Where(m => m.IsChecked == true).Count();
        }

        private List<AndroidContactDataModel> GetOperationItems(bool isAllItem)
        {
            // Chooses all visible rows or only the checked ones. An unregistered copy caps the
            // list at FreeItems and sets IsExceedLimit. For example, with FreeItems 20 and 35
            // checked rows, the first 20 in list order are used. An empty result returns null and
            // leaves totalCount unchanged.
            List<AndroidContactDataModel> operationList = null;
            if (isAllItem)
            {
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTools = ProgramValidTools.getInstance();
                    if (Contacts.Count > validTools.FreeItems)
                    {
                        validTools.IsExceedLimit = true;
                        operationList = Contacts.ToList().GetRange(0, validTools.FreeItems);
                    }
                    else
                        operationList = Contacts.ToList();
                }
                else
                    operationList = Contacts.ToList();
            }
            else
            {
                var checkedList = Contacts.Where(m => m.IsChecked).ToList();
                if (checkedList != null)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools validTools = ProgramValidTools.getInstance();
                        if (checkedList.Count() > validTools.FreeItems)
                        {
                            validTools.IsExceedLimit = true;
                            operationList = checkedList.GetRange(0, validTools.FreeItems);
                        }
                        else
                            operationList = checkedList;
                    }
                    else
                        operationList = checkedList;
                }
            }
            if (operationList != null && operationList.Count() > 0)
            {
                // totalCount is the base-class total that export progress and completion counts
                // are measured against.
                totalCount = operationList.Count();
                ToolsHelper.SysLog.LogMessager.WriteInfo("Contact Total Count:" + totalCount);
                return operationList.ToList();
            }
            return null;
        }

        private List<AndroidContactDataModel> GetToiCloudItems(bool isAllItem)
        {
            // Same row choice as GetOperationItems but with no free-edition cap. It sets
            // totalCount and returns null when nothing qualifies.
            if (Contacts == null)
                return null;
            List<AndroidContactDataModel> operationList = null;
            if (isAllItem)
            {
                operationList = Contacts.ToList();
            }
            else
            {
                var checkedList = Contacts.Where(m => m.IsChecked).ToList();
                if (checkedList != null)
                    operationList = checkedList;
            }
            if (operationList != null && operationList.Count() > 0)
            {
                totalCount = operationList.Count();
                ToolsHelper.SysLog.LogMessager.WriteInfo("android device to icloud contact Total Count:" + totalCount);
                return operationList.ToList();
            }
            return null;
        }

        #region IOS-TO-ANDROID

        public System.Collections.Generic.List<HttpContactModel> GetToDeviceContent(bool isAllItem)
        {
            // Converts the chosen rows through AddContactModel into the device's HTTP model. Rows
            // with no ContactData are skipped. It then resets the transfer state and releases the
            // connection, so it is meant to be called once at the end of preparing a transfer.
            var dataList = GetOperationItems(isAllItem);
            if (dataList == null || dataList.Count == 0)
                return null;
            List<HttpContactModel> tempList = new List<HttpContactModel>();
            foreach (AndroidContactDataModel item in dataList)
            {
                if (item.ContactData != null)
                {
                    var tempApp = item.AddContactModel();
                    tempList.Add(tempApp);
                }
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, tempList.Count));
            RecoveryInitStatus();
            _httpContact.DisposeAndroidCommunicate();
            return tempList;
        }
        //把选择的内容根据数据类型生成特定的serviceModel对象
        public List<ContactEntity> GetDataToServiceContact(bool isAllItem)
        {
            // Never returns null: with nothing chosen, or when CreateContactEntity gives null for
            // a row, the result simply has fewer or no entities.
            List<ContactEntity> contactEntita = new List<ContactEntity>();
            var dataList = GetOperationItems(isAllItem);
            if (dataList != null && dataList.Count > 0)
            {
                foreach (AndroidContactDataModel item in dataList)
                {
                    ContactEntity tempContactEntity = item.CreateContactEntity();
                    if (tempContactEntity != null)
                    {
                        contactEntita.Add(tempContactEntity);
                    }
                }
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Get {0} data to device by service,data count:{1}", menuItemModel.MenuItemName, contactEntita.Count));
            return contactEntita;
        }
        //把转换好的service通讯model插入到设备上
        public void toDeviceContacts(List<ContactEntity> contactsEntity)
        {
            // Inserts only when the service's underlying object is a Service_Contact. Its progress
            // messages are passed on through AddContactEvent while InsertContacts runs, and the
            // handler is removed afterwards. Any other service object means nothing is inserted.
            if (service != null)
            {
                object iservice = service.getContactObject();
                if (iservice is Service_Contact)
                {
                    (iservice as Service_Contact).AddContactEvent += serviceContact_AddContactEvent;
                    Service_Contact servibeSMS = iservice as Service_Contact;
                    service.InsertContacts(contactsEntity);
                    servibeSMS.AddContactEvent -= serviceContact_AddContactEvent;
                }
            }
        }
        //插入数据的显示执行进度回调方法
        private void serviceContact_AddContactEvent(string message)
        {
            // Relays the service's progress text to this view model's subscribers, and does
            // nothing when there are none.
            if (AddContactEvent != null)
                AddContactEvent(message);
        }
        //ios升级到android框架仿写区
        public override void MoveToIOSDevice(bool isAll)
        {
            // Chooses rows through GetToDeviceContent, which also releases the HTTP connection,
            // converts them to iOS database models, and writes them into the target backup
            // database. The target iOS version and backup path come from the InfoHelpSingle
            // singleton. Nothing is opened when no contact converts.
            List<ContactDALModel> contactDalList = new List<ContactDALModel>();
            var temContactList = GetToDeviceContent(isAll);
            if (temContactList != null && temContactList.Count > 0)
            {
                foreach (HttpContactModel contactApk in temContactList)
                {
                    ContactDALModel contactModel = CreateContactModel(contactApk);
                    if (contactModel != null)
                        contactDalList.Add(contactModel);
                }
            }
            var infoHelp = ToolsHelper.Tool.InfoHelpSingle.CreateInstence();
            if (contactDalList.Count > 0)
            {
                ContactDataDAL contactDAL = new ContactDataDAL(infoHelp.TargetIOSVersion);
                contactDAL.InitNormalDataBase(infoHelp.TargetBackupPath);
                new ContactRecoverDetail(contactDAL).StartInsertData(contactDalList);
            }
        }

        //创建插入设备的联系人model
        private ContactDALModel CreateContactModel(HttpContactModel contactApk)
        {
            // The display name is used as the first name, with the nickname as a fallback when it
            // is empty. Models from GetDatas always have a non-null display name. The nickname,
            // note, company name and company job objects are read without checks, so they must be
            // non-null on the input.
            ContactDALModel contactModel = new ContactDALModel();
            if (!string.IsNullOrEmpty(contactApk.displayname.value))
                contactModel.FirstName = contactApk.displayname.value;
            else
                contactModel.FirstName = contactApk.nickname.value;
            contactModel.Image = contactApk.contactPhoto;
            // Each detail list below adds an item only when no earlier detail of any kind has the
            // same Value, and empty values are skipped.
            if (contactModel.ContactDetailList == null)
                contactModel.ContactDetailList = new List<ContactDetailModel>();
            ContactDetailModel detail = null;
            if (contactApk.phoneData != null && contactApk.phoneData.Count > 0)
            {
                foreach (var item in contactApk.phoneData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        detail = new ContactDetailModel();
                        detail.Property = (int)ContactContentType.PhoneNumber;
                        detail.ContentType = ContactContentType.PhoneNumber;
                        // The Android label text is carried over unchanged as the iOS label.
                        detail.Label = item.lable;
                        detail.Value = item.value;
                        var tempPhone = contactModel.ContactDetailList.Find(phone => phone.Value == item.value);
                        if (tempPhone == null)
                        {
                            contactModel.ContactDetailList.Add(detail);
                        }
                    }
                }
            }
            if (contactApk.emailData != null && contactApk.emailData.Count > 0)
            {
                foreach (var item in contactApk.emailData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        detail = new ContactDetailModel();
                        detail.Property = (int)ContactContentType.Email;
                        detail.ContentType = ContactContentType.Email;
                        detail.Label = item.lable;
                        detail.Value = item.value;
                        var tempPhone = contactModel.ContactDetailList.Find(phone => phone.Value == item.value);
                        if (tempPhone == null)
                        {
                            contactModel.ContactDetailList.Add(detail);
                        }
                    }
                }
            }
            if (contactApk.websiteData != null && contactApk.websiteData.Count > 0)
            {
                foreach (var item in contactApk.websiteData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        detail = new ContactDetailModel();
                        detail.Property = (int)ContactContentType.Url;
                        detail.ContentType = ContactContentType.Url;
                        // Website entries carry no label, unlike phone, email, IM and address
                        // entries.
                        detail.Value = item.value;
                        var tempPhone = contactModel.ContactDetailList.Find(phone => phone.Value == item.value);
                        if (tempPhone == null)
                        {
                            contactModel.ContactDetailList.Add(detail);
                        }
                    }
                }
            }
            if (contactApk.imData != null && contactApk.imData.Count > 0)
            {
                foreach (var item in contactApk.imData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        detail = new ContactDetailModel();
                        detail.Property = 13;
                        detail.ContentType = ContactContentType.IM;
                        detail.Label = item.lable;
                        detail.Value = item.value;
                        var tempPhone = contactModel.ContactDetailList.Find(phone => phone.Value == item.value);
                        if (tempPhone == null)
                        {
                            contactModel.ContactDetailList.Add(detail);
                        }
                    }
                }
            }
            if (contactApk.addressData != null && contactApk.addressData.Count > 0)
            {
                foreach (var item in contactApk.addressData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        detail = new ContactDetailModel();
                        detail.Property = (int)ContactContentType.Address;
                        detail.ContentType = ContactContentType.Address;
                        detail.Label = item.lable;
                        detail.Value = item.value;
                        var tempPhone = contactModel.ContactDetailList.Find(phone => phone.Value == item.value);
                        if (tempPhone == null)
                        {
                            // Details of every kind go into one list and are de-duplicated by
                            // Value across all kinds, not per kind. A phone and an email with the
                            // same text keep only the first, so the order phone, email, url, IM,
                            // address, event, relation decides which one survives.
                            contactModel.ContactDetailList.Add(detail);
                        }

                    }
                }
            }
            if (contactApk.eventData != null && contactApk.eventData.Count > 0)
            {
                foreach (var item in contactApk.eventData)
                {
                    // Event dates are read either as "yyyy-MM-dd" or as "yyyyMMdd". For example
                    // "1990-05-17" and "19900517" both give 1990, 5, 17. Any other shape throws
                    // from Split indexing, Substring or Convert.ToInt32, and that exception leaves
                    // this method.
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        int year = 0;
                        int month = 0;
                        int day = 0;
                        if (item.value.Contains('-'))
                        {
                            var timeArr = item.value.Split('-');
                            year = Convert.ToInt32(timeArr[0]);
                            month = Convert.ToInt32(timeArr[1]);
                            day = Convert.ToInt32(timeArr[2]);
                        }
                        else
                        {
                            year = Convert.ToInt32(item.value.Substring(0, 4));
                            month = Convert.ToInt32(item.value.Substring(4, 2));
                            day = Convert.ToInt32(item.value.Substring(6, 2));
                        }
                        // The DateTime built here has Kind Unspecified, and ToLocalTime treats it
                        // as UTC and shifts it by the local offset before the 2001-based timestamp
                        // is taken.
                        DateTime strDate = new DateTime(year, month, day).ToLocalTime();
                        // labletype "3" is stored as the contact's BirthDay. Every other event
                        // becomes a common-date detail.
                        if (item.labletype == "3")
                        {
                            // Only the last labletype "3" event in the list decides BirthDay,
                            // because each one found overwrites the value before it.
                            contactModel.BirthDay = CommonTool.Get2001TimeStampFromDate(strDate);
                        }
                        else
                        {
                            detail = new ContactDetailModel();
                            detail.Property = (int)ContactContentType.Date;
                            detail.ContentType = ContactContentType.Date;
                            // Other events are stored as a Date detail whose Value is the
                            // 2001-based timestamp written as text.
                            detail.Value = CommonTool.Get2001TimeStampFromDate(strDate).ToString();
                            var tempPhone = contactModel.ContactDetailList.Find(phone => phone.Value == item.value);
                            if (tempPhone == null)
                            {
                                contactModel.ContactDetailList.Add(detail);
                            }
                        }
                    }
                }
            }
            if (contactApk.relationData != null && contactApk.relationData.Count > 0)
            {
                foreach (var item in contactApk.relationData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        detail = new ContactDetailModel();
                        detail.Property = (int)ContactContentType.RelatedName;
                        detail.ContentType = ContactContentType.RelatedName;
                        detail.Value = item.value;
                        detail.Label = item.lable;
                        var tempPhone = contactModel.ContactDetailList.Find(phone => phone.Value == item.value);
                        if (tempPhone == null)
                        {
                            contactModel.ContactDetailList.Add(detail);
                        }
                    }
                }
            }
            // The company job goes into Organization, and note and company are copied as they are.
            contactModel.Note = contactApk.note.value;
            contactModel.Company = contactApk.companyName.value;
            contactModel.Organization = contactApk.companyJob.value;
            return contactModel;
        }

        #endregion

        #region ANDROID-TO-ANDROID

        //安卓到选择安卓设备的接口
        public System.Collections.Generic.List<HttpContactModel> GetSelectedItems()
        {
            // Collects the device models of checked, visible rows. It returns an empty list, never
            // null, when nothing is checked.
            List<HttpContactModel> tempDataList = new List<HttpContactModel>();
            if (Contacts != null && Contacts.Count > 0)
            {
                foreach (AndroidContactDataModel item in Contacts)
                {
                    if (item.IsChecked)
                    {
                        tempDataList.Add(item.ContactData);
                    }

                }
            }
            return tempDataList;
        }

        //后台运行插入数据到android设备里边的方法
        public void AndroidDataToAndroidDevice(List<HttpContactModel> importData)
        {
            // Copies the given contacts into this device through the shared connection. Each photo
            // is uploaded first, and on a "0000" reply the returned picture id is put on the model
            // as a new head image. The raw photo bytes are cleared either way, so the import
            // request never carries them. The caller's models are changed by this method.
            if (importData != null && importData.Count() > 0)
            {
                // In clone mode the target device is erased before anything is written to it.
                if (ProgramCaches.getInstence().IsCloneAndroidDevice)
                    _httpContact.EraseDevice();
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("AndroidDataToAndroidDevice method,Start Import {0},Count:{1}", menuItemModel.MenuItemName, importData.Count()));
                // The transfer handlers are attached only for the duration of this import, so
                // progress from other operations on the shared _httpContact is not reported here.
                _httpContact.SingleTransferSuccessEvent += ad_SingleTransferSuccessEvent;
                _httpContact.SingleTransferItemEvent += ad_SingleTransferItemEvent;
                _httpContact.TransferProgressEvent += ad_TransferProgressEvent;
                foreach (var item in importData)
                {
                    if (item.contactPhoto != null)
                    {
                        string picId = null;
                        var tempBytes = item.contactPhoto;
                        if (_httpContact.UploadContatHeadImg(tempBytes, out picId) == "0000")
                        {
                            HttpStringValues stringVal = new HttpStringValues();
                            stringVal.isdelete = true;
                            stringVal.value = picId;
                            stringVal.dataid = 0;
                            item.headImage = stringVal;
                            item.isImage = true;
                        }
                        item.contactPhoto = null;
                    }
                }
                // Duplicate removal on the device runs before the import only when that option was
                // chosen.
                if (ProgramCaches.getInstence().IsDistinctSelect)
                    _httpContact.Distinct();
                _httpContact.Import(importData);
                _httpContact.SingleTransferSuccessEvent -= ad_SingleTransferSuccessEvent;
                _httpContact.SingleTransferItemEvent -= ad_SingleTransferItemEvent;
                _httpContact.TransferProgressEvent -= ad_TransferProgressEvent;
                // The transfer state is reset and the connection is released after the import, so
                // later calls on this page need a reload to get a new connection.
                RecoveryInitStatus();
                _httpContact.DisposeAndroidCommunicate();
            }
        }

        //安卓设备到安卓设备--文件传输进度条
        private void ad_TransferProgressEvent(double progress)
        {
            // Passes the connection's overall progress on to the base-class transfer view.
            OnTransferProgressEvent(progress);
        }
        //安卓设备到安卓设备--文件项显示
        private void ad_SingleTransferItemEvent(string itemName)
        {
            // Passes the name of the item now being sent on to the transfer view.
            OnTransferFileInfoEvent(itemName);
        }
        //安卓设备到安卓设备--文件项成功数和失败数显示
        private void ad_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            // Adds successful batch counts to successCount and reports each batch result, good or
            // bad, to the transfer view.
            if (isSucess)
                successCount += count;
            OnImportResultEvent(isSucess, count);
        }
        #endregion

        #region ADB-export

        public override void ExportToPC(bool isAllExport)
        {
            // The counters are reset so each export reports only its own figures.
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            var operationList = GetOperationItems(isAllExport);
            // With nothing to export the progress bar is set to 100 and the method returns without
            // any count event.
            if (operationList == null || operationList.Count() == 0)
            {
                OnTransferProgressEvent(100);
                return;
            }
            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.AndroidExport, ToolsHelper.GoogleTracing.EventAction.EventClick, ToolsHelper.GoogleTracing.DetailOp.AndroidExportBtnClick, menuItemModel.ItemCategory.ToString(), operationList.Count());

            ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Transfer {0} to pc start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(String.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            var tempPath = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            // A missing export folder is reported as a failure through count -1,-1 and
            // isCreateFloderSuccess false.
            if (string.IsNullOrEmpty(tempPath))
            {
                isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }

            // The generator receives the chosen rows and raises per-file and per-contact events,
            // which are turned into progress updates below.
            exportDatas = new ExportContactGenerateFile();
            exportDatas.ExportFolder = tempPath;
            exportDatas.androidContactList = operationList;
            exportDatas.TransferFileInfoEvent += exportDatas_TransferFileInfoEvent;
            exportDatas.TransferResultEvent += exportDatas_TransferResultEvent;
            var exportFormat = RecoverySingle.CreateInstence().GetRecoveryFormatText(BackupDisplayNode.Contacts);
            // The saved format chooses the writer: ".csv" gives CSV, "Outlook" gives Outlook, and
            // any other value falls back to vCard.
            if (exportFormat == ".csv")
                exportDatas.CreateCsvMethod();
            else if (exportFormat == "Outlook")
                exportDatas.ExportToOutLook();
            else
                exportDatas.CreateVcfMethod();

            OnTransferProgressEvent(100);
            // The final success count comes from the generator, which replaces anything the result
            // events added.
            successCount = exportDatas.SuccessCount;

            ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Success transfed {0} '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.AndroidExport, ToolsHelper.GoogleTracing.EventAction.EventSuccess, ToolsHelper.GoogleTracing.DetailOp.AndroidExportBtnClick, menuItemModel.ItemCategory.ToString(), successCount);
            OnTransferCountEvent(successCount, totalCount);
            // The shared transfer state is reset after every export that reaches this point.
            RecoveryInitStatus();
        }

        void exportDatas_TransferResultEvent(double successCount)
        {
            // The parameter is a double, so this is floating division. For example, 3 done of
            // totalCount 12 gives 25.
            double progressValue = (successCount / totalCount) * 100;
            OnTransferProgressEvent(progressValue);
        }

        void exportDatas_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }
        #endregion

        #region ADB-import

        public override void ImportToDevice()
        {
            string[] fileNames = null;
            // A drag-and-drop import uses the dropped paths. Otherwise the user picks one or more
            // .vcf files in the file dialog.
            if (IsDropImport)
            {
                if (DropFilePathes != null)
                    fileNames = DropFilePathes;
            }
            else
            {
                string tempFilter = "vcf|*.vcf";
                if (string.IsNullOrEmpty(tempFilter))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Get contact Filter Error.");
                    return;
                }
                fileNames = ToolsHelperView.FileChooseDialog(tempFilter, true);
            }
            // Cancelling the dialog or dropping nothing leaves the drop flag off and ends the
            // import.
            if (fileNames == null || fileNames.Count() == 0)
            {
                IsDropImport = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }
            // The file limit is read from the language resource "AddDataCount" and parsed as an
            // int. Going over it only shows a notice, and the import still goes ahead with every
            // chosen file.
            if (fileNames.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))), ButtonType.Ok, false, "", ImageType.Alert);
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Import {0} file count:{1}", menuItemModel.ItemCategory, fileNames.Count()));
            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.AndroidExport, ToolsHelper.GoogleTracing.EventAction.EventClick, ToolsHelper.GoogleTracing.DetailOp.AndroidImportBtnClick, menuItemModel.ItemCategory.ToString(), fileNames.Count());

            // The import itself is run by AndroidImportViewModel over the shared connection, shown
            // in a transfer view. Its completion event leads to transferVM_ImportCompletedEvent
            // and a reload.
            androidTransferVM = new AndroidImportViewModel(fileNames, menuItemModel, _httpContact);
            androidTransferVM.ImportCompletedEvent += transferVM_ImportCompletedEvent;
            androidTransferVM.CloseExportViewEvent += transferVM_CloseExportViewEvent;
            AndroidTransferExportControl tempExportView = new AndroidTransferExportControl(menuItemModel);
            tempExportView.DataContext = androidTransferVM;
            OnOpenTransferViewEvent(tempExportView);
        }

        private void AddContactWindow_LoadSucessEvent()
        {
            // Runs the vCard import of importFiles on a background thread, then shows the
            // completion text in import wording with the final successCount.
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {

                ImportContactFile(importFiles.ToList());
                importFiles = null;
                var tempMsg = LanguageResManager.GetResourceValue("MSG_COM_ImportVCF_Complete");
                SetDeleteTip(tempMsg, true, true);
            }));
            thread.Name = "ImportContactThreaad";
            thread.IsBackground = true;
            thread.Start();
        }

        public void ImportContactFile(List<string> importList)
        {
            // Files are imported one at a time, each as its own batch. IsSkip ends the loop before
            // the next file, and CheckSuspendThread is called before each file so a pause can take
            // effect between files.
            foreach (string filepath in importList)
            {
                if (IsSkip)
                    break;
                CheckSuspendThread();
                // Parses one file into local contact models, each converted to the device's HTTP
                // model. A file that yields nothing is skipped without an error.
                var importData = AndroidContactReaderHelper.LoadContact(filepath);
                if (importData != null && importData.Count > 0)
                {
                    List<HttpContactModel> tempDataList = new List<HttpContactModel>();
                    foreach (var item in importData)
                    {
                        tempDataList.Add(item.ToSeverceContactModel());
                    }
                    if (_httpContact != null)
                    {
                        _httpContact.TransferProgressEvent += ad_TransferProgressEvent;
                        _httpContact.SingleTransferItemEvent += ad_SingleTransferItemEvent;
                        _httpContact.SingleTransferSuccessEvent += ad_SingleTransferSuccessEvent;
                        _httpContact.Import(tempDataList);
                        _httpContact.SingleTransferSuccessEvent -= ad_SingleTransferSuccessEvent;
                        _httpContact.TransferProgressEvent -= ad_TransferProgressEvent;
                        _httpContact.SingleTransferItemEvent -= ad_SingleTransferItemEvent;
                    }
                }
            }
            // The connection is released after the loop, including when it was ended by a skip.
            RecoveryInitStatus();
            _httpContact.DisposeAndroidCommunicate();
        }
        #endregion

        #region SearchData

        public override bool SearchData(string searchContent)
        {
            // The first search takes a snapshot of the full list into cachesContacts, and every
            // later search filters that snapshot rather than the list currently shown. Clearing
            // the search restores the snapshot and sets cachesContacts back to null, so the next
            // search takes a fresh snapshot.
            if (searchContent == lastSearchData)
                return false;
            lastSearchData = searchContent;
            if (cachesContacts == null)
                cachesContacts = Contacts.ToList();
            // By this point the search text is remembered and a snapshot taken even when there is
            // no application, so the next call with the same text returns false at once.
            if (System.Windows.Application.Current == null)
                return false;
            if (string.IsNullOrEmpty(searchContent))
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        Contacts.Clear();
                        foreach (var item in cachesContacts)
                        {
                            // Each restored row is unselected so that only the first row ends up
                            // selected after the restore.
                            item.IsSelected = false;
                            Contacts.Add(item);
                        }
                        cachesContacts.Clear();
                        cachesContacts = null;
                    });
                    if (Contacts.Count > 0)
                    {
                        Contacts.First().IsSelected = true;
                        IsHasData = System.Windows.Visibility.Collapsed;
                        IsShowControl = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        IsHasData = System.Windows.Visibility.Visible;
                        IsShowControl = System.Windows.Visibility.Collapsed;
                    }
                }
                ChildCheckBoxCheckedChangedEvent(false);
                return true;
            }
            // Matching ignores case and spaces on both sides. For example, "Jo hn" becomes "john",
            // which is found in "John Smith" as "johnsmith".
            searchContent = searchContent.ToLower().Replace(" ", "");
            var contactVMList = cachesContacts.FindAll(b => b.ContactName.ToLower().Replace(" ", "").Contains(searchContent));
            if (contactVMList != null && contactVMList.Count > 0)
            {
                IsHasData = System.Windows.Visibility.Collapsed;
                IsShowControl = System.Windows.Visibility.Visible;
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        Contacts.Clear();
                        foreach (AndroidContactDataModel item in contactVMList)
                        {
                            Contacts.Add(item);
                        }
                    });
                }
            }
            else
            {
                // When nothing matches, the no-data view is shown and Contacts is not rebuilt.
                IsHasData = System.Windows.Visibility.Visible;
                IsShowControl = System.Windows.Visibility.Collapsed;
            }
            if (Contacts != null && Contacts.Count > 0)
            {
                Contacts.First().IsSelected = true;
            }
            // Returns true only when rows are shown after the search. Clearing the search returns
            // true above even when the list is empty.
            if (Contacts.Count > 0)
            {
                ChildCheckBoxCheckedChangedEvent(false);
                return true;
            }
            else
                return false;

        }
        #endregion

        #region PreView

        /// <summary>
        /// This page has no preview, so the call does nothing.
        /// </summary>
        public override void PreViewData()
        {
        }

        #endregion

        #region AddContact 部分按钮的操作

        private void ChooseContactHeaderImage()
        {
            // The 90x90 thumbnail is kept for display, and the file path is kept so the save can
            // upload the full file. An IOException is logged, and in that case the previous choice
            // stays.
            string fileName = ToolsHelperView.FileChooseDialog("image file(*.bmp,*.jpg,*.png,*gif,*tiff,*icon)|*.png;*.jpg;*.bmp;*.gif;*.icon;*.tiff");
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    chooseContactHead = ImageHelper.GetSMSAttaThumbnailData(fileName, 90, 90);
                    contactHeadImgPath = fileName;
                }
                catch (IOException ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("create contact head image fail+:" + ex.ToString());
                }
            }

        }
        //添加一条新数据
        public void SaveContact()
        {
            // isAdding blocks a second save from starting while one is running. GetDatas clears it
            // at the end of the reload that the save worker starts through Refresh.
            if (isAdding)
                return;
            isAdding = true;
            if (SelectedContact == null)
                return;
            if (chooseContactHead != null)
            {
                SelectedContact.isDefaultHeadImage = false;
                chooseContactHead = null;
            }
            ProgramCaches.getInstence();
            waitWindow = new DeleteProgressWindow();
            var tempMsg = String.Format(LanguageResManager.GetResourceValue("icloud_modify_tips"), menuItemModel.MenuItemName);
            SetDeleteTip(tempMsg, false, false);
            // As with delete, the save work starts only once the progress window has loaded and
            // raised LoadSucessEvent.
            waitWindow.LoadSucessEvent += new DeleteProgressWindow.LoadSuccessHandler(SaveWindow_LoadSucessEvent);
            ToolsHelperView.OpenTipsWindow(waitWindow, "");
        }
        private void SaveWindow_LoadSucessEvent()
        {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    // EditModel merges the flagged edits into the row's device model. For a new
                    // contact from AddData, ContactData is null and the whole row is converted
                    // instead.
                    var contact = EditModel(SelectedContact.ContactData);
                    var contactList = new List<HttpContactModel>();
                    // Images over 300,000 bytes are rescaled to 60x60 before upload.
                    if (!string.IsNullOrEmpty(contactHeadImgPath) && contact != null)
                    {
                        string picId = null;
                        var tempBytes = ImageHelper.GetImageFileBytes(contactHeadImgPath);
                        if (tempBytes != null && tempBytes.Length > 300 * 1000)
                        {
                            tempBytes = ImageHelper.GetScalingImageData(tempBytes, 60, 60);
                        }
                        // "0000" is the reply the code treats as a successful upload. On any other
                        // reply headImage is left as it was, but the path is still cleared below,
                        // so the image is not retried.
                        if (_httpContact.UploadContatHeadImg(tempBytes, out picId) == "0000")
                        {
                            HttpStringValues stringVal = new HttpStringValues();
                            // With no existing head image the upload is sent as an add (isdelete
                            // true, dataid 0). An existing one is replaced in place by reusing its
                            // dataid with isdelete false.
                            if (SelectedContact.ContactData?.headImage == null)
                            {
                                stringVal.isdelete = true;
                                stringVal.value = picId;
                                stringVal.dataid = 0;
                            }
                            else
                            {
                                stringVal.isdelete = false;
                                stringVal.value = picId;
                                stringVal.dataid = SelectedContact.ContactData.headImage.dataid;

                            }
                            contact.headImage = stringVal;
                        }
                        contactHeadImgPath = "";
                    }
                    contactList.Add(contact);
                    // New contacts go through Distinct then Import. Existing ones go through Edit.
                    // isAddContact is cleared only on the add path.
                    if (isAddContact)
                    {
                        _httpContact.Distinct();
                        _httpContact.Import(contactList);
                        isAddContact = false;
                    }
                    else
                        _httpContact.Edit(contactList);
                    // The wait window stays open for 1.2 s after the request before it is closed
                    // and the whole list is reloaded through Refresh.
                    System.Threading.Thread.Sleep(1200);
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            if (waitWindow != null)
                                waitWindow.Close();
                        });
                    }
                    // Refresh reloads every contact from the device, so the edited or new contact
                    // appears with the device's own values.
                    Refresh();
                }));
            thread.IsBackground = true;
            thread.Start();
        }
        private HttpContactModel EditModel(HttpContactModel contactAPKModel)
        {
            // Changes the existing device model in place and returns it. Edited list entries are
            // matched to the model by position. An index past the end of the model's list is
            // appended as a new item, and a lower index overwrites that slot with isdelete set to
            // false.
            if (contactAPKModel == null)
            {
                contactAPKModel = SelectedContact.ToSeverceContactModel(); ;
                return contactAPKModel;
            }
            if (SelectedContact.PhoneData != null)
            {
                if (contactAPKModel.phoneData == null)
                    contactAPKModel.phoneData = new List<HttpLableValues>();
                // Every phone entry is merged, not only flagged ones. The other lists below merge
                // only entries whose IsDelete flag is set, and clear the flag once merged.
                foreach (var item in SelectedContact.PhoneData)
                {
                    // IndexOf returns the first equal entry, so the position used is that entry's
                    // place in the row's list. For example, with 2 phones on the model and 3 on
                    // the row, entries 0 and 1 overwrite and entry 2 is appended.
                    int index = SelectedContact.PhoneData.IndexOf(item);
                    if (index >= contactAPKModel.phoneData.Count)
                    {
                        contactAPKModel.phoneData.Add(item.GetLableValues());
                    }
                    else
                    {
                        contactAPKModel.phoneData[index].isdelete = false;
                        contactAPKModel.phoneData[index].lable = SelectedContact.PhoneData[index].Lable;

                        // A phone label type is kept only when it parses as an integer. Anything
                        // else, including empty or text such as "Work", is sent as "1".
                        string type = SelectedContact.PhoneData[index].Labletype;
                        try
                        {
                            int a;
                            Boolean res = int.TryParse(type, out a);
                            // For example, a labletype of "2" is kept, while "" or "Work" is sent
                            // as "1".
                            if (!string.IsNullOrEmpty(type) && res)
                                contactAPKModel.phoneData[index].labletype = item.Labletype;
                            else
                                contactAPKModel.phoneData[index].labletype = "1";
                        }
                        catch (Exception)
                        {
                            contactAPKModel.phoneData[index].labletype = "1";
                        }

                        contactAPKModel.phoneData[index].value = SelectedContact.PhoneData[index].Value;
                    }
                    // The flag is cleared so the same entry is not sent again as an edit on the
                    // next save.
                    item.IsDelete = false;
                }
            }
            if (SelectedContact.EmailData != null)
            {
                if (contactAPKModel.emailData == null)
                    contactAPKModel.emailData = new List<HttpLableValues>();
                foreach (var item in SelectedContact.EmailData.Where(p => p.IsDelete))
                {
                    // For example, if only the third of three emails is flagged and the model has
                    // two, it is appended at index 2 and the first two are left unchanged.
                    int index = SelectedContact.EmailData.IndexOf(item);
                    if (index >= contactAPKModel.emailData.Count)
                    {
                        contactAPKModel.emailData.Add(item.GetLableValues());
                    }
                    else
                    {
                        contactAPKModel.emailData[index].isdelete = false;
                        contactAPKModel.emailData[index].value = SelectedContact.EmailData[index].Value;
                    }
                    item.IsDelete = false;
                }
            }

            if (SelectedContact.WebsiteData != null)
            {
                if (contactAPKModel.websiteData == null)
                    contactAPKModel.websiteData = new List<HttpStringValues>();
                foreach (var item in SelectedContact.WebsiteData.Where(p => p.IsDelete))
                {
                    int index = SelectedContact.WebsiteData.IndexOf(item);
                    if (index >= contactAPKModel.websiteData.Count)
                    {
                        contactAPKModel.websiteData.Add(item.GetStringValues());
                    }
                    else
                    {
                        contactAPKModel.websiteData[index].isdelete = false;
                        contactAPKModel.websiteData[index].value = SelectedContact.WebsiteData[index].Value;
                    }
                    item.IsDelete = false;
                }
            }


            if (SelectedContact.RelationData != null)
            {
                if (contactAPKModel.relationData == null)
                    contactAPKModel.relationData = new List<HttpLableValues>();
                foreach (var item in SelectedContact.RelationData.Where(p => p.IsDelete))
                {
                    int index = SelectedContact.RelationData.IndexOf(item);
                    if (index >= contactAPKModel.relationData.Count)
                    {
                        contactAPKModel.relationData.Add(item.GetLableValues());
                    }
                    else
                    {
                        contactAPKModel.relationData[index].isdelete = false;
                        contactAPKModel.relationData[index].value = SelectedContact.RelationData[index].Value;
                    }
                    item.IsDelete = false;
                }
            }

            if (SelectedContact.AddressData != null)
            {
                if (contactAPKModel.addressData == null)
                    contactAPKModel.addressData = new List<HttpLableValues>();
                foreach (var item in SelectedContact.AddressData.Where(p => p.IsDelete))
                {
                    int index = SelectedContact.AddressData.IndexOf(item);
                    if (index >= contactAPKModel.addressData.Count)
                    {
                        contactAPKModel.addressData.Add(item.GetLableValues());
                    }
                    else
                    {
                        contactAPKModel.addressData[index].isdelete = false;
                        contactAPKModel.addressData[index].value = SelectedContact.AddressData[index].Value;
                    }
                    item.IsDelete = false;
                }
            }

            if (SelectedContact.ImData != null)
            {
                if (contactAPKModel.imData == null)
                    contactAPKModel.imData = new List<HttpLableValues>();
                foreach (var item in SelectedContact.ImData.Where(p => p.IsDelete))
                {

                    int index = SelectedContact.ImData.IndexOf(item);
                    if (index >= contactAPKModel.imData.Count)
                    {
                        contactAPKModel.imData.Add(item.GetLableValues());
                    }
                    else
                    {
                        contactAPKModel.imData[index].isdelete = false;
                        contactAPKModel.imData[index].value = SelectedContact.ImData[index].Value;
                    }
                    item.IsDelete = false;
                }
            }

            if (SelectedContact.EventData != null)
            {
                if (contactAPKModel.eventData == null)
                    contactAPKModel.eventData = new List<HttpLableValues>();
                foreach (var item in SelectedContact.EventData.Where(p => p.IsDelete))
                {
                    int index = SelectedContact.EventData.IndexOf(item);
                    if (index >= contactAPKModel.eventData.Count)
                    {
                        contactAPKModel.eventData.Add(item.GetLableValues());
                    }
                    else
                    {
                        contactAPKModel.eventData[index].isdelete = false;
                        contactAPKModel.eventData[index].value = SelectedContact.EventData[index].Value;
                    }
                    item.IsDelete = false;
                }
            }
            if (SelectedContact.contactNameDelete)
            {
                // Name, company and note are sent only when the row's matching flag is set. The
                // flag is then cleared, so an unchanged field is not sent on the next save.
                if (contactAPKModel.displayname == null)
                    contactAPKModel.displayname = new HttpStringValues();
                contactAPKModel.displayname.value = SelectedContact.ContactName;
                //此处的isdelete代表isadd
                contactAPKModel.displayname.isdelete = true;
                SelectedContact.contactNameDelete = false;
            }
            if (SelectedContact.companyDelete)
            {
                if (contactAPKModel.companyName == null)
                    contactAPKModel.companyName = new HttpStringValues();
                // Company name is marked with isdelete true like name and note, and the comments
                // on those two say that flag means an add here.
                contactAPKModel.companyName.value = SelectedContact.CompanyName;
                contactAPKModel.companyName.isdelete = true;
                SelectedContact.companyDelete = false;
            }
            if (SelectedContact.noteDelete)
            {
                if (contactAPKModel.note == null)
                    contactAPKModel.note = new HttpStringValues();
                contactAPKModel.note.value = SelectedContact.Note;
                //此处的isdelete代表isadd
                contactAPKModel.note.isdelete = true;
                SelectedContact.noteDelete = false;
            }
            return contactAPKModel;
        }
        //添加一条新数据后单条生成显示页面
        public void ShowOneConatct()
        {
            // After an add, the selection goes back to the row saved by AddData, or else to the
            // list's selected item, or else to the first row. Otherwise the selected row runs
            // ToLocalContactModel again with a null model and true, which leaves the edit panel.
            // In both cases any chosen head image is discarded.
            if (contactView != null && isAddContact)
            {
                if (lastSelectConctat != null)
                {
                    SelectedContact = lastSelectConctat;
                }
                else if (contactView.ContactsList.SelectedItem != null)
                {
                    SelectedContact = contactView.ContactsList.SelectedItem as AndroidContactDataModel;
                }
                else if (Contacts != null && Contacts.Count > 0)
                {
                    SelectedContact = Contacts[0];
                    SelectedContact.IsSelected = true;
                }
                isAddContact = false;
            }
            else
            {
                if (SelectedContact != null)
                    SelectedContact.ToLocalContactModel(null, true);
            }
            contactHeadImgPath = "";
            chooseContactHead = null;
            lastSelectConctat = null;
            // The view's switch animation is played back (false) once the state has been reset.
            if (contactView != null)
                contactView.SwitchAnimation(false);
        }
        #endregion

        #region ---------delete车轮战提示---------
        private void SetDeleteTip(string message, bool isSucess = false, bool isImport = false)
        {
            if (System.Windows.Application.Current == null)
                return;
            // BeginInvoke queues the update without waiting, so worker threads calling this are
            // not blocked by the UI. Nothing happens when no wait window exists.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                if (waitWindow != null)
                {
                    waitWindow.deleteTip.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    waitWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        waitWindow.progressBorder.Visibility = System.Windows.Visibility.Collapsed;
                        waitWindow.ornamentImage.Visibility = System.Windows.Visibility.Collapsed;
                        waitWindow.sucessMsg.Visibility = System.Windows.Visibility.Visible;
                        if (isImport)
                        {
                            // A count of 0 or 1 uses the singular delete text in both modes, and
                            // more than one uses the import or delete plural. For example, 3
                            // imported contacts gives the import plural text filled with 3.
                            if (successCount <= 1)
                                waitWindow.sucessMsg.Text = String.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                            else
                                waitWindow.sucessMsg.Text = String.Format(LanguageResManager.GetResourceValue("MSG_COM_ImportVCF_Complete_Description_ComPlex"), successCount);
                        }
                        else
                        {
                            if (successCount <= 1)
                                waitWindow.sucessMsg.Text = String.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                            else
                                waitWindow.sucessMsg.Text = String.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description_ComPlex"), successCount);
                        }
                        waitWindow.sucessMsg.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                    }
                }
            });
        }

        #endregion

        #region  服务挂载设备

        public override void SkipCommand()
        {
            // ReStartCommand runs first so a worker blocked in a paused state is released through
            // autoReset and can see IsSkip on its next check.
            ReStartCommand();
            IsSkip = true;
            if (_httpContact != null)
                _httpContact.SkipCommand();
        }

        public override void PauseCommand()
        {
            // Marks this page paused and passes the pause on to the device connection.
            IsSuspend = true;
            if (_httpContact != null)
                _httpContact.PauseCommand();
        }

        public override void ReStartCommand()
        {
            // Clears the pause flag, signals autoReset so a waiting worker can go on, and restarts
            // the connection.
            IsSuspend = false;
            if (autoReset != null)
                autoReset.Set();
            if (_httpContact != null)
                _httpContact.StartCommand();
        }

        public override void WriteSkipItem()
        {
            // Records the name of every visible row as skipped in the shared result collection.
            if (Contacts != null && Contacts.Count > 0)
            {
                foreach (var item in Contacts)
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.ContactName);
                }
            }
        }
        #endregion
    }
}
