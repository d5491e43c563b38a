/*
 * A WPF window that lets the user check or uncheck the individual files of one content item held
 * by an AddAndroidContentViewModel DataContext. On load it works out the three-state select-all
 * flag and the selected-count text. On the first load it also gives each file a shared icon for
 * its type and records each file's IsChecked. Cancel puts that record back before closing, while
 * OK and the title-bar close keep the edits; closing by any route clears the view model's
 * details-page flag.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace AndroidTransfer.View.WindowView.DeviceManagerWindow
{
    /// <summary>
    /// Interaction logic for AddContentItemDetailsWindow.xaml
    /// </summary>
    public partial class AddContentItemDetailsWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        public AddContentItemDetailsWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// IsChecked of each file, stored by its position in ItemsFileList. It is filled on the
        /// first load and read by RestoreOriginState, which applies it only while the list still
        /// has the same number of files.
        /// </summary>
        private List<bool> _originList = new List<bool>();
        /// <summary>
        /// Icon cache keyed by the type name from FileImageManager.GetFileType, so files of one
        /// type share one ImageSource and GetIcon runs once per type.
        /// </summary>
        private Dictionary<string, ImageSource> _allFileIcons = new Dictionary<string, ImageSource>();

        #region Window_MouseLeftButtonDown

        /// <summary>
        /// 允许鼠标移动窗体
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion

        #region SellectAll_Click

        /// <summary>
        /// 全选所有选项
        /// </summary>
        private void SellectAll_Click(object sender, RoutedEventArgs e)
        {
            var addItemsFileVM = this.DataContext as AddAndroidContentViewModel;
            if (addItemsFileVM != null && addItemsFileVM.AddContentItem != null)
            {
                List<AddContentItemsFileModel> childList = addItemsFileVM.AddContentItem.ItemsFileList.ToList();
                // Both true and null (partly selected) count as select all, so every file gets
                // checked; only false unchecks them all. Example: 2 of 5 checked with the flag at
                // null gives all 5 checked.
                bool isSelected = addItemsFileVM.IsItemSelectAll != false ? true : false;
                for (int i = 0; i < childList.Count; i++)
                {
                    if (!isSelected)
                    {
                        if (childList[i].IsChecked)
                        {
                            childList[i].IsChecked = false;
                        }
                    }
                    else
                    {
                        if (!childList[i].IsChecked)
                        {
                            childList[i].IsChecked = true;
                        }
                    }
                }
            }
        }

        #endregion

        #region topCloseBtn_Click
        /// <summary>
        /// 关闭窗体
        /// </summary>
        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region BtnOK_Click
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region BtnCancel_Click
        /// <summary>
        /// 关闭窗体
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel puts the check states back to those recorded on first load; OK skips this
            // step, so its edits stay.
            RestoreOriginState();
            this.Close();
        }
        #endregion

        #region ModernWindow_Closed
        private void ModernWindow_Closed(object sender, EventArgs e)
        {
            var itemsFileVM = this.DataContext as AddAndroidContentViewModel;
            if (itemsFileVM != null)
            {
                // Closed fires after OK, Cancel and the title-bar close alike, so the flag is
                // cleared however the window ends.
                itemsFileVM._isDetailsPage = false;
            }
        }
        #endregion

        #region ModernWindow_Loaded
        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var addItemsFileVM = this.DataContext as AddAndroidContentViewModel;
            if (addItemsFileVM != null)
            {
                int selectedItemsCount = 0;
                // FindAll returns a list, possibly empty, so the null checks below always pass.
                List<AddContentItemsFileModel> childList = addItemsFileVM.AddContentItem.ItemsFileList.ToList().FindAll(p => p.IsChecked);
                if (childList != null)
                {
                    selectedItemsCount = childList.Count;
                }
                // All checked gives true, some gives null and none gives false. Example: 5 files
                // with 2 checked gives null and a count of 2; an empty file list gives 0 == 0 and
                // so true.
                if (childList != null && childList.Count == addItemsFileVM.AddContentItem.ItemsFileList.Count)
                {
                    addItemsFileVM.IsItemSelectAll = true;
                }
                else if (childList.Count > 0)
                {
                    addItemsFileVM.IsItemSelectAll = null;
                }
                else
                {
                    addItemsFileVM.IsItemSelectAll = false;
                }
                // The plural resource key is used only for counts above 1, so 0 and 1 both use the
                // singular key.
                addItemsFileVM.SelectedFileItemsCountText = string.Format(LanguageResManager.GetResourceValue(selectedItemsCount > 1 ? "DM_Selected_items" : "DM_Selected_item"), selectedItemsCount);

                // Loaded can fire again on the same window, and this guard keeps icons and the
                // record from being built twice. If the file list is empty the record stays empty,
                // so the block runs on every load.
                if (_originList.Count == 0)
                {
                    LoadFileIcon(addItemsFileVM.AddContentItem.ItemsFileList.ToList());
                    RecordOriginState(addItemsFileVM.AddContentItem.ItemsFileList.ToList());
                }
            }
        }
        #endregion

        #region RecordOriginState

        /// <summary>
        /// 记录原始信息
        /// </summary>
        private void RecordOriginState(List<AddContentItemsFileModel> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                // Entries are appended in list order, so index i lines up with the same position
                // in ItemsFileList.
                this._originList.Add(item.IsChecked);
            }
        }

        #endregion

        #region RestoreOriginState

        /// <summary>
        /// 还原原始信息
        /// </summary>
        private void RestoreOriginState()
        {
            var addItemsFileVM = this.DataContext as AddAndroidContentViewModel;
            if (addItemsFileVM != null)
            {
                var childList = addItemsFileVM.AddContentItem.ItemsFileList.ToList();
                // Nothing is restored if nothing was recorded or if the file count changed since
                // the record was taken.
                if (childList != null && this._originList != null && this._originList.Count > 0 && childList.Count == this._originList.Count)
                {
                    for (int i = 0; i < this._originList.Count; i++)
                    {
                        if (childList[i].IsChecked != this._originList[i])
                        {
                            childList[i].IsChecked = this._originList[i];
                        }
                    }
                }
            }
        }
        #endregion

        #region LoadFileIcon
        private void LoadFileIcon(List<AddContentItemsFileModel> list)
        {
            foreach (var item in list)
            {
                string filePath = item.FilePath;
                string fileExtension = "";
                // The extension keeps its leading dot, so "song.mp3" gives ".mp3"; a path with no
                // dot passes an empty extension to GetFileType.
                if (filePath.LastIndexOf('.') >= 0 && filePath.Length - filePath.LastIndexOf('.') > 0)
                {
                    fileExtension = filePath.Substring(filePath.LastIndexOf('.'), filePath.Length - filePath.LastIndexOf('.'));
                }
                string fileName = FileImageManager.GetFileType(fileExtension, false, false);
                if (!_allFileIcons.ContainsKey(fileName))
                {
                    ImageSource icon = FileImageManager.GetIcon(fileName, "");
                    _allFileIcons.Add(fileName, icon);
                }
                // Every file gets the cached icon for its type, whether it was just loaded or
                // already there.
                item.FileImage = _allFileIcons[fileName];
            }
        }
        #endregion
    }
}
