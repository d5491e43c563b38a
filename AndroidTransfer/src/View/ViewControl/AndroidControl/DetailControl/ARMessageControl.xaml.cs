/*
 * Code-behind for a WPF view that lists message threads in a left column and shows the selected
 * thread's messages on the right. Size events keep the left column at a fixed share of the grid
 * width, rounded to an even number, and stretch the list, no-data and loading elements to the
 * control's size. Selecting a thread stores it in the view model, resets the previous thread's
 * attachment images to a placeholder, rebinds the detail list and scrolls it to the top. Scrolling
 * the detail list asks the view model to load attachments. Check boxes and the context menu look
 * up the device's detail view model by serial number through the program cache to pick toolbar
 * buttons and menu items.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AndroidTransfer.Model.AndroidModel;
using System.ComponentModel;

namespace AndroidTransfer.View.ViewControl.AndroidControl.DetailControl
{
    /// <summary>
    /// ARMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class ARMessageControl : UserControl
    {
        /// <summary>
        /// Share of the grid width given to the left column; a 1000 px wide grid gives 322.
        /// </summary>
        double leftColumProportion = 0.322;
        double _leftColumWidth = 310;
        /// <summary>
        /// The setter runs the value through CorrectWidth, so the stored width is always a whole,
        /// even number.
        /// </summary>
        public double LeftColumWidth
        {
            get
            {
                return _leftColumWidth;
            }
            set
            {
                CorrectWidth(ref value);
                _leftColumWidth = value;
            }
        }

        double _leftColumMinWidth = 300;
        public double LeftColumMinWidth
        {
            get
            {
                return _leftColumMinWidth;
            }
            set
            {
                CorrectWidth(ref value);
                _leftColumMinWidth = value;
            }
        }

        double _leftColumMaxWidth = 400;
        public double LeftColumMaxWidth
        {
            get
            {
                return _leftColumMaxWidth;
            }
            set
            {
                CorrectWidth(ref value);
                _leftColumMaxWidth = value;
            }
        }

        /// <summary>
        /// Last control height seen by UserControl_SizeChanged.
        /// </summary>
        double toHeight;
        /// <summary>
        /// Scroll viewer of the detail list, found on the first wheel event that qualifies and
        /// reused after that.
        /// </summary>
        ScrollViewer _scrollViewer;
        /// <summary>
        /// Placeholder image that is put back on attachment parts when their thread loses
        /// selection. It is built once per control from a URI read from the language resources.
        /// </summary>
        BitmapImage defaultMessagePartImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewDefualtPhoto")));
        public ARMessageControl()
        {
            InitializeComponent();
        }

        private void SetLeftColumWidth()
        {
            LeftColum.MinWidth = LeftColumMinWidth;
            LeftColum.MaxWidth = LeftColumMaxWidth;
            LeftColum.Width = new GridLength(this.LeftColumWidth);
        }

        /// <summary>
        /// Rounds the value, then drops an odd result by one. For example, 322.6 becomes 323 and
        /// then 322, and 321.4 becomes 320. Math.Round rounds halves to even, so 322.5 becomes 322.
        /// </summary>
        private void CorrectWidth(ref double width)
        {
            width = Math.Round(width);
            if (width % 2 != 0)
            {
                width -= 1;
            }
        }

        /// <summary>
        /// Copies the new size to the message list panel and to both overlays, so the no-data and
        /// loading views cover the whole control.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            toHeight = e.NewSize.Height;
            double toWidth = e.NewSize.Width;
            MessageListPanel.Height = toHeight;
            noDataControl.Width = toWidth;
            noDataControl.Height = toHeight;
            LoadingControl.Width = toWidth;
            LoadingControl.Height = toHeight;
        }

        /// <summary>
        /// Pushes the check box state to every item through the view model, then rebuilds the
        /// toolbar buttons from the new IsAllChecked value.
        /// </summary>
        private void SelectAllCheck_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            var contactVM = DataContext as ARMessageViewModel;
            if (contactVM != null && checkBox != null)
            {
                contactVM.ChangeChildeItemState(checkBox.IsChecked.Value);
            }
            this.SetContextMenuTool();
        }

        /// <summary>
        /// Reacts only when an item was added to the selection. Clearing the selection leaves
        /// SelectedData and the detail list unchanged.
        /// </summary>
        private void MessageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                var smsVM = this.DataContext as ARMessageViewModel;
                if (smsVM != null)
                {
                    if (e.AddedItems[0] is AndroidMessageDataModel)
                    {
                        smsVM.SelectedData = e.AddedItems[0] as AndroidMessageDataModel;
                        //加载Part的图片附件
                        if (smsVM.SelectedData != null && smsVM.SelectedData.SMSList != null && smsVM.SelectedData.SMSList.Count > 0)
                        {
                            // Attachment loading for parts is requested only when the new thread
                            // has at least one message.
                            smsVM.ShowCurrentPartAtta();
                        }
                    }
                    //如果有选中项，清空选中项的图片
                    if (e.RemovedItems != null && e.RemovedItems.Count > 0 && e.RemovedItems[0] is AndroidMessageDataModel)
                    {
                        var selectedData = e.RemovedItems[0] as AndroidMessageDataModel;
                        if (selectedData != null)
                        {
                            // The thread that lost selection has its flag cleared. Every
                            // attachment part of its messages is set back to the placeholder, so
                            // reselecting it shows placeholders until images load again.
                            selectedData.IsSelected = false;
                            if (selectedData.IHaveAttachment && selectedData.SMSList != null && selectedData.SMSList.Count > 0)
                            {
                                for (int i = 0; i < selectedData.SMSList.Count; i++)
                                {
                                    if (selectedData.SMSList[i].IHaveAttachment
                                        && selectedData.SMSList[i].SMSChildList != null)
                                    {
                                        for (int n = 0; n < selectedData.SMSList[i].SMSChildList.Count; n++)
                                        {//新的还没有加载到，置为空
                                            selectedData.SMSList[i].SMSChildList[n].ImageSource = null;
                                            selectedData.SMSList[i].SMSChildList[n].ImageSource = defaultMessagePartImage;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //刷新详情显示
                    MessageDetailListView.ItemsSource = smsVM.SelectedData.SMSList;
                    // After rebinding the detail list, this scrolls it back to the top so a new
                    // thread starts at its first message.
                    ScrollViewer _scrollPartViewer = UITools.FindVisualChild<ScrollViewer>(MessageDetailListView);
                    if (_scrollPartViewer != null)
                    {
                        _scrollPartViewer.ScrollToHome();
                    }
                }
            }
        }


        /// <summary>
        /// Replaces default wheel scrolling when the event comes from a ScrollViewer. Each wheel
        /// event moves the vertical offset by exactly one unit, whatever the delta size. Handled is
        /// set so the default scroll does not also run.
        /// </summary>
        private void MessageDetailListView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.OriginalSource is ScrollViewer)
            {
                if (_scrollViewer == null)
                {
                    _scrollViewer = UITools.FindVisualChild<ScrollViewer>(MessageDetailListView);
                }
                if (_scrollViewer != null)
                {
                    if (e.Delta < 0)
                        _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset + 1);
                    else
                        _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - 1);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sorts the thread list by ThreadsName and toggles the direction on each click. Old sort
        /// descriptions are cleared first so only one key applies. Any state other than
        /// "Ascending", such as an initial one, leads to an ascending sort. Nothing happens on an
        /// empty list.
        /// </summary>
        private void ListHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.MessageList.Items != null && this.MessageList.Items.Count > 0)
            {
                string sortField = "ThreadsName";
                if (this.MessageList.Items.SortDescriptions != null)
                {
                    this.MessageList.Items.SortDescriptions.Clear();
                }
                ListSortHeaderButton button = sender as ListSortHeaderButton;
                if (button.SortDirectionVal == SortDirection.Ascending.ToString())
                {
                    button.SortDirectionVal = SortDirection.Descending.ToString();

                    this.MessageList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(sortField, ListSortDirection.Descending));
                }
                else
                {
                    button.SortDirectionVal = SortDirection.Ascending.ToString();
                    this.MessageList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(sortField, ListSortDirection.Ascending));
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Turns on the shared search control whenever this view loads.
            ProgramCaches.getInstence().SetSeachControlVisibility(true);
            if (this.DataContext is ARMessageViewModel)
            {
                ARMessageViewModel panelVM = this.DataContext as ARMessageViewModel;
                if (panelVM != null && panelVM.IsRefreshData)
                {
                    // Setting Collapsed and then Visible makes the property change even when it
                    // was already Visible.
                    panelVM.IsDataLoading = Visibility.Collapsed;
                    panelVM.IsDataLoading = Visibility.Visible;
                }
            }
        }

        private void MessageLIstPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list is kept 2 px taller than its panel.
            this.MessageList.Height = e.NewSize.Height + 2;
        }

        private void MessageDetailsPanelSizeChaned(object sender, SizeChangedEventArgs e)
        {
            this.MessageDetailListView.Height = e.NewSize.Height + 2;
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For a grid 1001 px wide: 0.322 × 1001 is 322.322, which is stored as 322. The
            // minimum becomes 322 and the maximum 422, so the column cannot shrink below its share
            // and can grow by at most 100 px.
            LeftColumWidth = leftColumProportion * e.NewSize.Width;

            LeftColumMinWidth = LeftColumWidth;
            LeftColumMaxWidth = LeftColumWidth + 100;
            SetLeftColumWidth();
        }

        private void MessageDetailListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // With virtualization, only the item containers that currently exist are examined. In
            // practice these are roughly the visible parts, and those with an attachment are
            // collected.
            var vispan = UITools.FindVisualChild<VirtualizingStackPanel>(MessageDetailListView);
            if (vispan != null)
            {
                List<ChildMMSModel> tempListPartModel = new List<ChildMMSModel>();
                for (int i = 0; i < vispan.Children.Count; i++)
                {
                    var tempListPartItem = vispan.Children[i] as ListViewItem;
                    ChildMMSModel tempchildlist = tempListPartItem.DataContext as ChildMMSModel;
                    if (tempchildlist.IHaveAttachment)
                    {
                        tempListPartModel.Add(tempchildlist);
                    }
                }
                if (tempListPartModel.Count > 0)
                {
                    LoadPhotoThumbnail(tempListPartModel);
                }
            }
        }

        /// <summary>
        /// The visible parts only decide whether loading is requested. The call passes the whole
        /// selected thread, wrapped in a one-item list, to PrepareLoadAttachment.
        /// </summary>
        private void LoadPhotoThumbnail(List<ChildMMSModel> panelPhotoVM)
        {
            var panelVM = DataContext as ARMessageViewModel;
            if (panelVM != null && panelVM.SelectedData != null && panelVM.SelectedData.SMSList != null)
            {
                int pos = panelVM.SelectedData.SMSList.IndexOf(panelPhotoVM[0]);
                panelVM.PrepareLoadAttachment(new List<AndroidMessageDataModel>() { panelVM.SelectedData });

            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var ARCompressVM = this.DataContext as ARMessageViewModel;
            var baseVM = GetDetailControlVM(ARCompressVM);
            if (baseVM != null)
            {
                // The menu is rebuilt on each opening from a copy of the device's FileMenuList.
                ListViewContextMenuManager.GetInstance().CreateMenuItem(sender, this, baseVM.FileMenuList.ToList(), true);
            }
        }

        /// <summary>
        /// Returns null when the serial number is empty or no main window view model exists.
        /// Callers then skip their menu and toolbar work.
        /// </summary>
        private ARDetailBaseControlViewModel GetDetailControlVM(ARMessageViewModel ARCompressVM)
        {
            string deviceSerialNo = ARCompressVM.menuItemModel.SerialNo;
            if (string.IsNullOrEmpty(deviceSerialNo))
            {
                return null;
            }
            var programCaches = ProgramCaches.getInstence();
            if (programCaches.MainWindowVM != null)
            {
                return programCaches.MainWindowVM.GetAndroidDetailManageViewModel(deviceSerialNo);
            }
            else
            {
                return null;
            }
        }

        public void SetContextMenuTool(bool isRet=false)
        {
            var dataVM = DataContext as ARMessageViewModel;
            var baseVM = GetDetailControlVM(dataVM);
            if (baseVM != null)
            {
                // IsAllChecked is a nullable bool. A value of false shows the default buttons,
                // while true or null (partly checked) shows the file buttons.
                if (dataVM.IsAllChecked == false)
                {
                    baseVM.CreateToolBtnVarDifFile(Model.ToolBtnShowEnum.Default);
                }
                else if (dataVM.IsAllChecked == true || dataVM.IsAllChecked == null)
                {

                    baseVM.CreateToolBtnVarDifFile(Model.ToolBtnShowEnum.Files);

                }
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetContextMenuTool(true);
        }

        /// <summary>
        /// The Loaded event can fire again when the list re-enters the visual tree. This flag keeps
        /// the CollectionChanged handler from being attached more than once.
        /// </summary>
        bool isFirstLoad = true;
        private void MessageList_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                var list = sender as ListView;
                if (list != null)
                {
                    ((System.Collections.Specialized.INotifyCollectionChanged)list.Items).CollectionChanged += ListViewItemsCount_Changed;
                }
            }
        }

        private void ListViewItemsCount_Changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the thread list's items scrolls the list back to the top. The null
            // check covers a list whose template has no scroll viewer yet.
            var scrollViewer = UITools.FindVisualChild<ScrollViewer>(this.MessageList);
            scrollViewer?.ScrollToHome();
        }
    }
}
