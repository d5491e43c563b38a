/*
 * Code-behind for a two-pane contact view: a sortable contact list on the left and, on the right,
 * a display panel (ShowContactPanel) and an edit panel (OperationDataPanel) that are swapped with
 * a fade. Every handler works on the ARContactViewModel found in DataContext, adding and removing
 * per-field entries (phones, emails, URLs, related names, addresses, IMs, dates) on its
 * SelectedContact. The right-click menu and the toolbar mode come from a detail view model looked
 * up by the device serial number through ProgramCaches. Shared fields carry state between
 * handlers: headImageCache keeps the head image to restore on cancel or reselect, deviceDataVM
 * holds a transfer target picked before the transfer command, and isAnimation tells
 * Panel_IsVisibleChanged when a fade swap is in progress.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// ARContactControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARContactControl : UserControl
    {
        /// <summary>
        /// Share of the grid width given to the left column by Grid_SizeChanged; a 1000-wide grid
        /// gives 282.
        /// </summary>
        private double leftColumProportion = 0.282;

        /// <summary>
        /// The setter passes every value through CorrectWidth, so the stored width is a whole even
        /// number; 310.7 rounds to 311 and becomes 310.
        /// </summary>
        public double LeftColumWidth
        {
            get { return _leftColumWidth; }

            set
            {
                CorrectWidth(ref value);
                _leftColumWidth = value;
            }
        }

        public double LeftColumMinWidth
        {
            get { return _leftColumMinWidth; }
            set
            {
                CorrectWidth(ref value);
                _leftColumMinWidth = value;
            }
        }

        public double LeftColumMaxWidth
        {
            get { return _leftColumMaxWidth; }
            set
            {
                CorrectWidth(ref value);
                _leftColumMaxWidth = value;
            }
        }

        /// <summary>
        /// Starting values used until the first Grid_SizeChanged; field initializers skip
        /// CorrectWidth, but these are already even.
        /// </summary>
        private double _leftColumWidth = 310;
        private double _leftColumMinWidth = 300;
        private double _leftColumMaxWidth = 400;
        /// <summary>
        /// Latest height of the whole control, written by UserControl_SizeChanged.
        /// </summary>
        private double toHeight;
        /// <summary>
        /// Head image the selected contact showed before a new one was picked in
        /// ModifyButton_Click; CancleBtn_Click and ContactsList_SelectionChanged write it back and
        /// clear it.
        /// </summary>
        private BitmapSource headImageCache = null;

        public ARContactControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the three corrected values onto the LeftColum column definition. Because
        /// Grid_SizeChanged makes min, max and width equal, the column ends up pinned at that one
        /// width.
        /// </summary>
        private void SetLeftColumWidth()
        {
            LeftColum.MinWidth = LeftColumMinWidth;
            LeftColum.MaxWidth = LeftColumMaxWidth;
            LeftColum.Width = new GridLength(LeftColumWidth);
        }

        /// <summary>
        /// Rounds to the nearest whole number, then drops odd results by one, so the result is even
        /// and not above the rounded value. Example: 282.9 rounds to 283, which is odd, giving 282.
        /// Math.Round rounds .5 to the even neighbour, so 338.5 becomes 338 directly.
        /// </summary>
        private void CorrectWidth(ref double width)
        {
            width = Math.Round(width);

            // The remainder is -1 for negative odd values, so they also move down, e.g. -3 becomes
            // -4.
            if (width % 2 != 0)
            {
                width = width - 1;
            }
        }

        /// <summary>
        /// Runs on every load. It shows the search box, keeps a single language handler, returns to
        /// display mode without animation, asks for a reload when IsRefreshData is set, and hands
        /// this view to the view model.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ProgramCaches.getInstence().SetSeachControlVisibility(true);
            // Removing before adding keeps exactly one subscription when the control is loaded
            // again.
            RadioNotification.getInstence().UpdateLanguageEvent -= RadioNotification_UpdateLanguageEvent;
            RadioNotification.getInstence().UpdateLanguageEvent += RadioNotification_UpdateLanguageEvent;
            if (DataContext is ARContactViewModel)
            {
                ARContactViewModel _viewModel = this.DataContext as ARContactViewModel;
                if (OperationDataPanel.Visibility == Visibility.Visible)
                {
                    ShowContactPanel.Visibility = Visibility.Visible;
                    OperationDataPanel.Visibility = Visibility.Collapsed;
                }

                if (_viewModel != null && _viewModel.IsRefreshData)
                {
                    // Setting Collapsed first means the assignment of Visible is a change from a
                    // different value even when IsDataLoading already held Visible.
                    _viewModel.IsDataLoading = System.Windows.Visibility.Collapsed;
                    _viewModel.IsDataLoading = System.Windows.Visibility.Visible;
                }
            }
            // GetDataContext yields null when DataContext is another type, so contactView is set
            // only for an ARContactViewModel.
            ARContactViewModel ctvm = GetDataContext();
            if (ctvm != null)
            {
                ctvm.contactView = this;
            }
        }

        private void RadioNotification_UpdateLanguageEvent()
        {
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            toHeight = e.NewSize.Height;
            double width = e.NewSize.Width;
        }

        /// <summary>
        /// Pushes the header check box state to every contact through ChangeChildeItemState, then
        /// updates the toolbar mode. IsChecked.Value needs the box to hold true or false, not null.
        /// </summary>
        private void SelectAllCheck_Click(object sender, RoutedEventArgs e)
        {
            CheckBox _select = sender as CheckBox;
            ARContactViewModel _viewModel = this.DataContext as ARContactViewModel;
            if (_viewModel != null && _select != null)
            {
                _viewModel.ChangeChildeItemState(_select.IsChecked.Value);
            }
            this.SetContextMenuTool();
            return;
        }

        /// <summary>
        /// Both detail scroll viewers go back to the top on any change. The rest runs only when an
        /// item was added: edit mode is left, the previous contact is unmarked, add-contact mode
        /// ends, and a cached head image is put back before the new contact is assigned.
        /// </summary>
        private void ContactsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EditContactScrollViewer.ScrollToVerticalOffset(0);
            ContactDetailPanel.ScrollToVerticalOffset(0);
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                ARContactViewModel _viewModel = GetDataContext();
                if (_viewModel != null)
                {
                    if (OperationDataPanel.Visibility == Visibility.Visible)
                    {
                        ShowContactPanel.Visibility = Visibility.Visible;
                        OperationDataPanel.Visibility = Visibility.Collapsed;
                    }
                    // Only the first removed item is unmarked; the list is expected to change by
                    // one selected contact at a time.
                    if (e.RemovedItems != null && e.RemovedItems.Count > 0 &&
                        e.RemovedItems[0] is AndroidContactDataModel)
                    {
                        AndroidContactDataModel model = e.RemovedItems[0] as AndroidContactDataModel;
                        if (model != null)
                        {
                            model.IsSelected = false;
                        }
                    }
                    // Selecting a contact while a new one is being added abandons the addition and
                    // forgets the remembered previous selection.
                    if (_viewModel.isAddContact)
                    {
                        _viewModel.isAddContact = false;
                        ShowContactPanel.Visibility = Visibility.Visible;
                        OperationDataPanel.Visibility = Visibility.Collapsed;
                        _viewModel.lastSelectConctat = null;
                    }
                    if (e.AddedItems[0] is AndroidContactDataModel)
                    {
                        // The restore must come before SelectedContact is reassigned, since the
                        // cached image belongs to the contact that was selected until now.
                        if (headImageCache != null)
                        {
                            _viewModel.SelectedContact.HeadImageSource = headImageCache;
                            headImageCache = null;
                        }
                        _viewModel.SelectedContact = e.AddedItems[0] as AndroidContactDataModel;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles a single sort on DisplayName. Earlier sort descriptions are cleared so only one
        /// key applies. The button's SortDirectionVal string holds the current direction:
        /// "Ascending" turns into Descending, and any other value, including an unset one, turns
        /// into Ascending. Nothing happens when the list is empty.
        /// </summary>
        private void ListHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ContactsList.Items != null && this.ContactsList.Items.Count > 0)
            {
                String filedName = "DisplayName";
                if (this.ContactsList.Items.SortDescriptions != null)
                {
                    this.ContactsList.Items.SortDescriptions.Clear();
                }
                ListSortHeaderButton _btn = sender as ListSortHeaderButton;
                if (_btn.SortDirectionVal == SortDirection.Ascending.ToString())
                {
                    _btn.SortDirectionVal = SortDirection.Descending.ToString();
                    this.ContactsList.Items.SortDescriptions.Add(new SortDescription(filedName, ListSortDirection.Descending));
                }
                else
                {
                    _btn.SortDirectionVal = SortDirection.Ascending.ToString();
                    this.ContactsList.Items.SortDescriptions.Add(new SortDescription(filedName, ListSortDirection.Ascending));
                }
            }
        }

        private void DetailPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// The list is kept 2 units taller than its panel.
        /// </summary>
        private void ContactListPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ContactsList.Height = e.NewSize.Height + 2;
        }

        /// <summary>
        /// Example: a 1200-wide grid gives 0.282 × 1200 = 338.4, corrected to 338, and min, max and
        /// width all become 338. Setting min and max from the corrected width passes through
        /// CorrectWidth again, which leaves an even whole number unchanged.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LeftColumWidth = leftColumProportion * e.NewSize.Width;

            LeftColumMinWidth = LeftColumWidth;

            LeftColumMaxWidth = LeftColumWidth;

            this.SetLeftColumWidth();
        }

        /// <summary>
        /// Fades over to the edit panel and shows all seven field lists, so every section is
        /// present for editing even when it has no entries.
        /// </summary>
        private void EditContactBtn_Click(object sender, RoutedEventArgs e)
        {
            SwitchAnimation(true);
            PhoneList.Visibility = Visibility.Visible;
            EmailList.Visibility = Visibility.Visible;
            WebList.Visibility = Visibility.Visible;
            RelatedList.Visibility = Visibility.Visible;
            AddressList.Visibility = Visibility.Visible;
            ImsList.Visibility = Visibility.Visible;
            DateList.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Leaves editing through the view model's ShowOneConatct, ends add mode and puts back the
        /// head image replaced in this session. When no contacts remain, the empty-state view is
        /// shown and the main control hidden.
        /// </summary>
        private void CancleBtn_Click(object sender, RoutedEventArgs e)
        {
            ARContactViewModel _viewModel = GetDataContext();
            if (_viewModel != null)
            {
                _viewModel.ShowOneConatct();
                _viewModel.isAddContact = false;
                if (headImageCache != null)
                {
                    _viewModel.SelectedContact.HeadImageSource = headImageCache;
                    headImageCache = null;
                }
                if (_viewModel.Contacts != null && _viewModel.Contacts.Count == 0)
                {
                    _viewModel.IsHasData = Visibility.Visible;
                    _viewModel.IsShowControl = Visibility.Collapsed;
                }
            }
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            ARContactViewModel _viewModel = GetDataContext();
            if (_viewModel != null)
            {
                _viewModel.SaveContact();
            }
        }

        /// <summary>
        /// Safe cast helper: returns the view model, or null when DataContext is missing or of
        /// another type.
        /// </summary>
        private ARContactViewModel GetDataContext()
        {
            ARContactViewModel vm = null;
            if (this.DataContext is ARContactViewModel)
            {
                vm = this.DataContext as ARContactViewModel;
            }
            return vm;
        }

        /// <summary>
        /// The button's Tag chooses the field type. A new ContactListModel is built, given its
        /// type's label menu and marked IsDelete = true, which DeleteDetailData_Click reads as
        /// "added in this session, not yet on the phone". An unknown tag leaves the contact
        /// unchanged.
        /// </summary>
        private void AddSingleData_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is ImageBtnControl))
            {
                return;
            }
            ImageBtnControl button = sender as ImageBtnControl;
            if (button.Tag != null)
            {
                ARContactViewModel _viewModel = GetDataContext();
                if (_viewModel != null && _viewModel.SelectedContact != null)
                {
                    var _tag = button.Tag.ToString();
                    ContactListModel model = new ContactListModel();
                    switch (_tag)
                    {
                        case "PhoneNumber":
                            PhoneList.Visibility = Visibility.Visible;
                            model.CreateMenuItemPhone();
                            model.IsDelete = true;
                            // Each field collection is created on demand because
                            // DeleteDetailData_Click sets it to null once its last entry is
                            // removed.
                            if (_viewModel.SelectedContact.PhoneData == null)
                            {
                                _viewModel.SelectedContact.PhoneData = new ObservableCollection<ContactListModel>();
                            }
                            _viewModel.SelectedContact.PhoneData.Add(model);
                            break;

                        case "EmailAddresses":
                            EmailList.Visibility = Visibility.Visible;
                            model.CreateMenuItemEmail();
                            model.IsDelete = true;
                            if (_viewModel.SelectedContact.EmailData == null)
                            {
                                _viewModel.SelectedContact.EmailData = new ObservableCollection<ContactListModel>();
                            }
                            _viewModel.SelectedContact.EmailData.Add(model);
                            break;

                        case "Urls":
                            WebList.Visibility = Visibility.Visible;
                            model.CreateMenuItemURL();
                            model.IsDelete = true;
                            if (_viewModel.SelectedContact.WebsiteData == null)
                            {
                                _viewModel.SelectedContact.WebsiteData = new ObservableCollection<ContactListModel>();
                            }
                            _viewModel.SelectedContact.WebsiteData.Add(model);
                            break;

                        case "RelatedNames":
                            RelatedList.Visibility = Visibility.Visible;
                            model.CreateMenuItmeRelated();
                            model.IsDelete = true;
                            if (_viewModel.SelectedContact.RelationData == null)
                            {
                                _viewModel.SelectedContact.RelationData = new ObservableCollection<ContactListModel>();
                            }
                            _viewModel.SelectedContact.RelationData.Add(model);
                            break;

                        case "StreetAddress":
                            AddressList.Visibility = Visibility.Visible;
                            model.CreateMenuItmeStreet();
                            model.IsDelete = true;
                            if (_viewModel.SelectedContact.AddressData == null)
                            {
                                _viewModel.SelectedContact.AddressData = new ObservableCollection<ContactListModel>();
                            }
                            _viewModel.SelectedContact.AddressData.Add(model);
                            break;

                        case "InstantMessage":
                            ImsList.Visibility = Visibility.Visible;
                            model.CreateMenuItmeInstance();
                            model.IsDelete = true;
                            if (_viewModel.SelectedContact.ImData == null)
                            {
                                _viewModel.SelectedContact.ImData = new ObservableCollection<ContactListModel>();
                            }
                            _viewModel.SelectedContact.ImData.Add(model);
                            break;

                        case "DateTime":
                            DateList.Visibility = Visibility.Visible;
                            model.CreateMenuItmeDate();
                            model.IsDelete = true;
                            if (_viewModel.SelectedContact.EventData == null)
                            {
                                _viewModel.SelectedContact.EventData = new ObservableCollection<ContactListModel>();
                            }
                            _viewModel.SelectedContact.EventData.Add(model);
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// An ItemsControl that is resized shows itself when it has items and collapses when it has
        /// none.
        /// </summary>
        private void ItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is ItemsControl)
            {
                ItemsControl _control = sender as ItemsControl;
                if (_control.Items != null && _control.Items.Count > 0)
                {
                    _control.Visibility = Visibility.Visible;
                }
                else
                {
                    _control.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Opens the DockPanel's own context menu directly below it on a mouse button event,
        /// instead of waiting for a right click.
        /// </summary>
        private void BorderShowMenu_Click(object sender, MouseButtonEventArgs e)
        {
            DockPanel dataContainer = sender as DockPanel;
            if (dataContainer.ContextMenu != null)
            {
                dataContainer.ContextMenu.PlacementTarget = dataContainer;
                dataContainer.ContextMenu.Placement = PlacementMode.Bottom;
                dataContainer.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// The chosen menu item's header text becomes the label of the entry it is bound to, e.g.
        /// the type shown beside a phone number.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem _menuItem = sender as MenuItem;
            if (_menuItem.DataContext is ContactListModel)
            {
                (_menuItem.DataContext as ContactListModel).Lable = _menuItem.Header.ToString();
            }
        }

        /// <summary>
        /// The button's Tag names the field collection, and its DataContext is the entry to remove.
        /// When a collection becomes empty it is set to null, and AddSingleData_Click recreates it
        /// on the next addition. e.Handled stops the click from travelling on to parent elements.
        /// </summary>
        private void DeleteDetailData_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ImageBtnControl)
            {
                ImageBtnControl _button = sender as ImageBtnControl;

                ARContactViewModel _contact = this.DataContext as ARContactViewModel;
                ContactListModel _delModel = _button.DataContext as ContactListModel;
                AndroidContactDataModel androidData = _contact.SelectedContact;
                string tag = _button.Tag as string;

                if (tag == "PhoneNumber")
                {
                    if (!_delModel.IsDelete)
                    {
                        // Entries that came from the phone (IsDelete false) also have their value
                        // nulled in ContactData's list, at the same position among the entries
                        // that still hold a value. The index must be
                        // taken before Remove, and it relies on the displayed collection and the
                        // ContactData list keeping the same order. Entries added in this session
                        // (IsDelete true) are only dropped from the display.
                        int index = androidData.PhoneData.IndexOf(_delModel);
                        // Example: displayed entries [A, B, C] and ContactData values [x, null, y,
                        // z]. Deleting B gives index 1, and the non-null values are [x, y, z], so
                        // y is nulled. Earlier deletions left nulls that the filter skips, which
                        // is what keeps later indexes aligned.
                        androidData.ContactData.phoneData.Where(p => p.value != null).ElementAt(index).value = null;
                    }
                    _contact.SelectedContact.PhoneData.Remove(_delModel);
                    if (_contact.SelectedContact.PhoneData.Count == 0)
                    {
                        _contact.SelectedContact.PhoneData = null;
                    }
                }
                else if (tag == "EmailAddresses")
                {
                    // Same scheme as phone numbers, applied to the email collections; the other
                    // field types below repeat it with their own lists.
                    if (!_delModel.IsDelete)
                    {
                        int index = androidData.EmailData.IndexOf(_delModel);
                        androidData.ContactData.emailData.Where(p => p.value != null).ElementAt(index).value = null;
                    }
                    _contact.SelectedContact.EmailData.Remove(_delModel);
                    if (_contact.SelectedContact.EmailData.Count == 0)
                    {
                        _contact.SelectedContact.EmailData = null;
                    }
                }
                else if (tag == "Urls")
                {
                    if (!_delModel.IsDelete)
                    {
                        int index = androidData.WebsiteData.IndexOf(_delModel);
                        androidData.ContactData.websiteData.Where(p => p.value != null).ElementAt(index).value = null;
                    }
                    _contact.SelectedContact.WebsiteData.Remove(_delModel);
                    if (_contact.SelectedContact.WebsiteData.Count == 0)
                    {
                        _contact.SelectedContact.WebsiteData = null;
                    }
                }
                else if (tag == "RelatedNames")
                {
                    if (!_delModel.IsDelete)
                    {
                        int index = androidData.RelationData.IndexOf(_delModel);
                        androidData.ContactData.relationData.Where(p => p.value != null).ElementAt(index).value = null;
                    }
                    _contact.SelectedContact.RelationData.Remove(_delModel);
                    if (_contact.SelectedContact.RelationData.Count == 0)
                    {
                        _contact.SelectedContact.RelationData = null;
                    }
                }
                else if (tag == "StreetAddress")
                {
                    if (!_delModel.IsDelete)
                    {
                        int index = androidData.AddressData.IndexOf(_delModel);
                        androidData.ContactData.addressData.Where(p => p.value != null).ElementAt(index).value = null;
                    }
                    _contact.SelectedContact.AddressData.Remove(_delModel);
                    if (_contact.SelectedContact.AddressData.Count == 0)
                    {
                        _contact.SelectedContact.AddressData = null;
                    }
                }
                else if (tag == "InstantMessage")
                {
                    if (!_delModel.IsDelete)
                    {
                        int index = androidData.ImData.IndexOf(_delModel);
                        androidData.ContactData.imData.Where(p => p.value != null).ElementAt(index).value = null;
                    }
                    _contact.SelectedContact.ImData.Remove(_delModel);
                    if (_contact.SelectedContact.ImData.Count == 0)
                    {
                        _contact.SelectedContact.ImData = null;
                    }
                }
                else if (tag == "DateTime")
                {
                    if (!_delModel.IsDelete)
                    {
                        int index = androidData.EventData.IndexOf(_delModel);
                        androidData.ContactData.eventData.Where(p => p.value != null).ElementAt(index).value = null;
                    }
                    _contact.SelectedContact.EventData.Remove(_delModel);
                    if (_contact.SelectedContact.EventData.Count == 0)
                    {
                        _contact.SelectedContact.EventData = null;
                    }
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets the user pick one image file. On OK the head image currently shown is kept in
        /// headImageCache for a later restore. The path is stored and a thumbnail made with the
        /// arguments 90 and 90 is set as both the contact's head image and chooseContactHead.
        /// Cancelling the dialog changes nothing.
        /// </summary>
        private void ModifyButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Filter = "图片|*.jpg;*.png*";
            ARContactViewModel _viewModel = GetDataContext();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (_viewModel != null && _viewModel.SelectedContact != null && _viewModel.SelectedContact.HeadImageSource != null)//暂存
                {
                    headImageCache = _viewModel.SelectedContact.HeadImageSource;
                }
                if (_viewModel != null && _viewModel.SelectedContact != null)
                {
                    _viewModel.contactHeadImgPath = dialog.FileName;
                    _viewModel.SelectedContact.HeadImageSource = _viewModel.chooseContactHead = ImageHelper.GetSMSAttaThumbnailData(dialog.FileName, 90, 90);
                }
            }
        }

        /// <summary>
        /// Sets a delete flag only for the box that last received focus, as recorded in editName by
        /// contactName_GotFocus. Text changes in a box other than the last focused one are ignored.
        /// The box names contactName, companyName and noteText map to the matching flags on
        /// SelectedContact.
        /// </summary>
        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            ARContactViewModel _viewModel = this.DataContext as ARContactViewModel;
            TextBox _text = sender as TextBox;
            if (_viewModel.editName == _text.Name)
            {
                if (_text.Name == "contactName")
                {
                    _viewModel.SelectedContact.contactNameDelete = true;
                }
                else if (_text.Name == "companyName")
                {
                    _viewModel.SelectedContact.companyDelete = true;
                }
                else if (_text.Name == "noteText")
                {
                    _viewModel.SelectedContact.noteDelete = true;
                }
            }
        }

        /// <summary>
        /// Records which text box the user is in, for Name_TextChanged to compare against.
        /// </summary>
        private void contactName_GotFocus(object sender, RoutedEventArgs e)
        {
            ARContactViewModel _viewModel = this.DataContext as ARContactViewModel;
            TextBox _text = sender as TextBox;
            _viewModel.editName = _text.Name;
        }

        /// <summary>
        /// The menu is rebuilt each time it opens, so it follows the current FileMenuList of the
        /// detail view model.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu _contextMenu = sender as ContextMenu;
            CreateContextMenuItems(_contextMenu);
        }

        /// <summary>
        /// Target device chosen through Item_Click; the TransferExportData menu command uses it and
        /// then resets it to null.
        /// </summary>
        private AndroidTransfer.Model.DeviceDataViewModel deviceDataVM = null;

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            deviceDataVM = (DeviceDataViewModel)(sender as MenuItem).Tag;
        }

        #region 鼠标右键菜单点击后触发

        /// <summary>
        /// Dispatches a context-menu command by the ToolButtonType stored in the item's Tag by
        /// CreateContextMenuItems. The switch on the boxed Tag matches a case only when Tag holds
        /// that enum value. Nothing happens without an ARContactViewModel or a detail view model.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is ARContactViewModel))
            {
                return;
            }
            ARContactViewModel _musicMV = this.DataContext as ARContactViewModel;
            ARDetailBaseControlViewModel _baseVM = GetDetailControlVM(_musicMV);
            if (_baseVM == null)
            {
                return;
            }
            MenuItem item = sender as MenuItem;
            string _tag = item.Tag.ToString();
            switch (item.Tag)
            {
                case ToolButtonType.Refresh:  //刷新
                    _baseVM.OnRefreshCommand();
                    break;

                case ToolButtonType.Add:   //添加
                    _baseVM.OnAddCommand();
                    break;

                case ToolButtonType.ExportData: //导出。
                    _baseVM.OnToPCCommand();
                    break;

                case ToolButtonType.ImportData:   //导入
                    _baseVM.OnImportDataCommand();
                    break;

                case ToolButtonType.Delete:   //删除
                    _baseVM.OnDeleteCommand();
                    break;

                case ToolButtonType.TransferExportData:

                    // A transfer needs at least one checked contact and a device picked
                    // beforehand. Otherwise an alert from the language resources is shown.
                    // Clearing deviceDataVM after use means each transfer needs a fresh device
                    // choice.
                    if (_musicMV.GetSelectCount() > 0)
                    {
                        if (this.deviceDataVM != null)
                        {
                            _baseVM.OnMenuTabSelectionDeviceChangedEvent(this.deviceDataVM);
                            this.deviceDataVM = null;
                        }
                        else
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("android_toDevices_NoIOSDeviceTips"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                    }
                    else
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Finds the detail view model for the device by the serial number in menuItemModel.
        /// Returns null for an empty serial number or when the main window view model is not set.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARContactViewModel ARMusicVM)
        {
            string _serialno = ARMusicVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(_serialno))
            {
                return null;
            }
            ProgramCaches _programCache = ProgramCaches.getInstence();
            if (_programCache.MainWindowVM != null)
            {
                return _programCache.MainWindowVM.GetAndroidDetailManageViewModel(_serialno);
            }
            return null;
        }

        /// <summary>
        /// Switches the toolbar between Default when no contact is checked and Files when one or
        /// more are; the second condition covers every count of 1 and up.
        /// </summary>
        public void SetContextMenuTool()
        {
            ARContactViewModel _dataViewModel = this.DataContext as ARContactViewModel;
            ARDetailBaseControlViewModel _ctlframeWork = GetDetailControlVM(_dataViewModel);
            if (_ctlframeWork != null)
            {
                List<AndroidContactDataModel> _lst = _dataViewModel.Contacts.ToList().FindAll(p => p.IsChecked == true);
                if (_lst == null || _lst.Count == 0)
                {
                    _ctlframeWork.CreateToolBtnVarDifFile(ToolBtnShowEnum.Default);
                }
                else if (_lst.Count > 1 || _lst.Count == 1)
                {
                    _ctlframeWork.CreateToolBtnVarDifFile(ToolBtnShowEnum.Files);
                }
            }
        }

        /// <summary>
        /// Clears the menu and adds one item per FileMenuList entry, skipping Setting. Each item
        /// carries the tool's name as Header, its type as Tag for MenuItem_Click_1, and the tool as
        /// DataContext. TryFindResource gives null when the style is absent. New items are built
        /// each time, so handlers attach only to the fresh items.
        /// </summary>
        public void CreateContextMenuItems(ContextMenu contextMenu)
        {
            ARContactViewModel _dataViewModel = this.DataContext as ARContactViewModel;
            ARDetailBaseControlViewModel _ctlframeWork = GetDetailControlVM(_dataViewModel);
            if (_ctlframeWork != null)
            {
                contextMenu.Items.Clear();
                for (int i = 0; i < _ctlframeWork.FileMenuList.Count; i++)
                {
                    ToolButtonModel _tool = _ctlframeWork.FileMenuList[i];
                    if (_tool.ToolBtnType == ToolButtonType.Setting)//暂时不显示设置
                    {
                        continue;
                    }
                    MenuItem _menuItem = new MenuItem
                    {
                        Header = _tool.ToolBtnName,
                        Tag = _tool.ToolBtnType,
                        Style = Application.Current.TryFindResource("ListViewMenuItem") as System.Windows.Style
                    };
                    _menuItem.DataContext = _tool;
                    _menuItem.Click += MenuItem_Click_1;
                    contextMenu.Items.Add(_menuItem);
                }
            }
        }

        #endregion 鼠标右键菜单点击后触发

        /// <summary>
        /// Checking a single contact can change the toolbar between Default and Files.
        /// </summary>
        private void ItemCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            SetContextMenuTool();
        }

        #region ListBox数量发生改变

        /// <summary>
        /// Loaded can fire more than once; this flag makes sure CollectionChanged is subscribed
        /// only once.
        /// </summary>
        private bool isFirstLoad = true;

        private void ContactsList_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                ListView _listView = sender as ListView;
                if (_listView != null)
                {
                    ((INotifyCollectionChanged)_listView.Items).CollectionChanged += ListViewItemsCount_Changed;
                }
            }
        }

        /// <summary>
        /// On any change to the list's items, the list scrolls back to the top and the toolbar mode
        /// is recomputed. FindVisualChild can return null before the template is applied, hence the
        /// null-conditional call.
        /// </summary>
        private void ListViewItemsCount_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            ScrollViewer scrollViewer = UITools.FindVisualChild<ScrollViewer>(this.ContactsList);
            scrollViewer?.ScrollToHome();
            SetContextMenuTool();
        }

        #endregion ListBox数量发生改变

        /// <summary>
        /// True while SwitchAnimation swaps panel visibility, so Panel_IsVisibleChanged leaves the
        /// fade-in alone.
        /// </summary>
        private Boolean isAnimation = false;

        /// <summary>
        /// With true, the display panel fades to the edit panel; with false, the reverse. The
        /// visible panel fades to 0 over 150 ms with ease-out. When that completes, visibility is
        /// swapped and the new panel fades to 1 over 300 ms with ease-in. Each animation gives only
        /// a target value, so it starts from the panel's current opacity.
        /// </summary>
        public void SwitchAnimation(Boolean isShowEdit)
        {
            Panel hiddenPanel;
            Panel displayPanel;
            if (isShowEdit)
            {
                hiddenPanel = ShowContactPanel;
                displayPanel = OperationDataPanel;
            }
            else
            {
                hiddenPanel = OperationDataPanel;
                displayPanel = ShowContactPanel;
            }
            QuadraticEase quadraticEase = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            QuadraticEase easeIn = new QuadraticEase() { EasingMode = EasingMode.EaseIn };
            DoubleAnimation animation2 = new DoubleAnimation(0, TimeSpan.FromMilliseconds(150));
            animation2.EasingFunction = quadraticEase;
            animation2.Completed += (object sender, EventArgs e) =>
            {
                isAnimation = true;
                hiddenPanel.Visibility = Visibility.Collapsed;
                displayPanel.Visibility = Visibility.Visible;
                DoubleAnimation animation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(300));
                animation.EasingFunction = easeIn;
                displayPanel.BeginAnimation(Panel.OpacityProperty, animation);
                isAnimation = false;
            };
            hiddenPanel.BeginAnimation(Panel.OpacityProperty, animation2);
        }

        /// <summary>
        /// A fade-out keeps holding the panel's opacity at 0 after it ends. When a panel is shown
        /// some other way, for example directly by ContactsList_SelectionChanged or Loaded, that
        /// held animation is removed and opacity set to 1. Otherwise the panel would stay
        /// invisible, because a local value cannot override a held animation.
        /// </summary>
        private void Panel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Panel panel = null;
            if ((panel = sender as Panel) != null)
            {
                if (e.NewValue is Boolean)
                {
                    Boolean isShow = (Boolean)e.NewValue;
                    if (isShow == true && panel.Opacity == 0 && !isAnimation)
                    {
                        panel.BeginAnimation(Panel.OpacityProperty, null);
                        panel.Opacity = 1;
                    }
                }
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
