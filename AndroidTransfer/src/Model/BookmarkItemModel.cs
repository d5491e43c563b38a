/*
 * A bindable tree node for a bookmark or folder. It holds parent and child links, check and expand
 * state, and the icon and colour strings a tree view shows. Four icon images are loaded from
 * resource URIs through LanguageResManager and reloaded when the theme switches. IsFolder chooses
 * which icon pair applies. IsChecked uses an attached BookmarkModel when one is set and its own
 * field otherwise, and unchecking resets the icon and colours. Only some setters raise change
 * notifications.
 */
using System;
using SyncLibrary.Parsers.Information.Model;
using AndroidTransfer.ViewModel;
using SqliteDAO.Model;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using SyncLibrary.Parsers;
using System.Windows;
using ToolsHelper.SysLog;
using AndroidTransfer.Utilities;
using System.Windows.Input;
using System.Windows.Controls;


namespace AndroidTransfer.Model
{
    public class BookmarkItemModel :ViewModelBase
    {
        #region Field
        /// <summary>
        /// Stays -1 until a caller assigns an id.
        /// </summary>
        private int _id = -1;
        private string _key = "";
        private bool _isRoot;
        private BookmarkItemModel _parent;
        /// <summary>
        /// Starts as an empty, non-null collection, so children can be added without a null check.
        /// </summary>
        private ObservableCollection<BookmarkItemModel> _children = new ObservableCollection<BookmarkItemModel>();
        /// <summary>
        /// Kept apart from Children.Count; nothing in this class keeps the two in step.
        /// </summary>
        private int _childrenCount;
        private bool _isFolder;
        private string _name = "";
        private string _url = "";
        private BitmapSource _normalFolder;
        private BitmapSource _normalBookmark;
        private BitmapSource _highlightFolder;
        private BitmapSource _highlightBookmark;
        /// <summary>
        /// Null until IsFolder is first set or the node is unchecked.
        /// </summary>
        private BitmapSource _treeNodeIcon;
        private string _treeNodeBackground = "transparent";
        private string _treeNodeToggleBtnColor = "transparent";
        private string _treeNodeForegroundColor = "Black";
        /// <summary>
        /// Used only while bookmark is null; otherwise the check state lives in
        /// bookmark.IsSelected.
        /// </summary>
        private bool _isChecked;
        private string _checkBoxStyle = "AllCBStyle";
        private bool _isExpanded;
        private BookmarkModel _bookmark;
        private Bookmark _serviceBookmarks;

        /// <summary>
        /// Written by the FileForeGround setter but never read, because the getter returns a
        /// resource value.
        /// </summary>
        private string _fileForeGround = "#000000";
        #endregion

        #region Contructor

        /// <summary>
        /// Every node loads its own four images. Each resource value must be an absolute URI
        /// string, since new Uri rejects null or relative input.
        /// </summary>
        public BookmarkItemModel()
        {
            _normalFolder = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("BookmarkFolder2")));
            _normalBookmark = new BitmapImage(new Uri((LanguageResManager.GetResourceValue("BookmarkNav2"))));

            _highlightFolder = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("BookmarkFolder")));
            _highlightBookmark = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("BookmarkNav")));
            // Registers a callback that receives this node and reloads its images when the theme
            // is switched.
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.radioNotification_SwitchThemeEvent());
        }

        /// <summary>
        /// Only the four image fields are replaced. TreeNodeIcon keeps the old image until IsFolder
        /// is set again or the node is unchecked.
        /// </summary>
        private void radioNotification_SwitchThemeEvent()
        {
            _normalFolder = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("BookmarkFolder2")));
            _normalBookmark = new BitmapImage(new Uri((LanguageResManager.GetResourceValue("BookmarkNav2"))));

            _highlightFolder = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("BookmarkFolder")));
            _highlightBookmark = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("BookmarkNav")));
        }
        #endregion
        #region Property
        /// <summary>
        /// Once set, IsChecked reads and writes this object's IsSelected instead of _isChecked.
        /// </summary>
        public BookmarkModel bookmark
        {
            get { return _bookmark; }
            set { _bookmark = value; }
        }

        public Bookmark ServiceBookmarks
        {
            get { return _serviceBookmarks; }
            set { _serviceBookmarks = value; }
        }
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public bool IsRoot
        {
            get { return _isRoot; }
            set { _isRoot = value; }
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public BookmarkItemModel Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public ObservableCollection<BookmarkItemModel> Children
        {
            get { return _children; }
            // Only replacing the collection raises this event. Adding or removing children is
            // reported by the ObservableCollection itself.
            set { _children = value; OnPropertyChanged("Children"); }
        }

        public int ChildrenCount
        {
            get { return _childrenCount; }
            set { _childrenCount = value; }
        }

        public bool IsFolder
        {
            get { return _isFolder; }
            // Writes the icon field directly, so no "TreeNodeIcon" change is raised. For example,
            // setting true stores the image loaded from "BookmarkFolder".
            set { _isFolder = value; _treeNodeIcon = GetNormalBitmapSource(); OnPropertyChanged("IsFolder"); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; OnPropertyChanged("Url"); }
        }

        public BitmapSource TreeNodeIcon
        {
            get { return _treeNodeIcon; }
            set { _treeNodeIcon = value; OnPropertyChanged("TreeNodeIcon"); }
        }

        public string TreeNodeBackground
        {
            get { return _treeNodeBackground; }
            set { _treeNodeBackground = value; OnPropertyChanged("TreeNodeBackground"); }
        }

        public string TreeNodeToggleBtnColor
        {
            get { return _treeNodeToggleBtnColor; }
            set { _treeNodeToggleBtnColor = value; OnPropertyChanged("TreeNodeToggleBtnColor"); }
        }

        public string TreeNodeForeGroundColor
        {
            get { return _treeNodeForegroundColor; }
            set { _treeNodeForegroundColor = value; OnPropertyChanged("TreeNodeForeGroundColor"); }
        }

        //鼠标荡过时切换图标的方法
        public BitmapSource GetHighLightBtimapSource()
        {
            // Returns the images from the fields loaded with the "BookmarkFolder2" and
            // "BookmarkNav2" resource keys.
            BitmapSource result = null;

            if (IsFolder)
            {
                result = _normalFolder;
            }
            else
            {
                result = _normalBookmark;
            }
            return result;
        }
        public BitmapSource GetNormalBitmapSource()
        {
            // Returns the images from the fields loaded with the "BookmarkFolder" and
            // "BookmarkNav" resource keys. IsFolder and unchecking use this pair for TreeNodeIcon.
            BitmapSource result = null;

            if (IsFolder)
            {
                result = _highlightFolder;
            }
            else
            {
                result = _highlightBookmark;
            }
            return result;
        }

        public bool IsChecked
        {
            get
            {
                if (bookmark != null)
                {
                    return bookmark.IsSelected;
                }
                else
                {
                    return _isChecked;
                }
            }
            set
            {
                if (bookmark != null)
                {
                    bookmark.IsSelected = value;

                }
                else
                {
                    _isChecked = value;
                }

                // Only unchecking resets the icon and colours. Checking leaves them as they are
                // for the caller to set.
                if (!value)
                {
                    TreeNodeIcon = GetNormalBitmapSource();
                    TreeNodeBackground = "Transparent";
                    TreeNodeToggleBtnColor = "Transparent";
                    TreeNodeForeGroundColor = "Black";
                }

                // Raised after the resets above, so bindings see the reset icon and colours before
                // the check change.
                OnPropertyChanged("IsChecked");
            }
        }

        public string CheckBoxStyle
        {
            get { return _checkBoxStyle; }
            set { _checkBoxStyle = value; OnPropertyChanged("CheckBoxStyle"); }
        }


        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }
        public string FileForeGround
        {
            // The getter always returns the "RoutineStrFontColor" resource, so setting this only
            // raises a change and makes bindings read the current resource colour again.
            get { return LanguageResManager.GetResourceValue("RoutineStrFontColor"); }//属性变更调用
            set { _fileForeGround = value; this.OnPropertyChanged("FileForeGround"); }
        }
        #endregion


    }
}
