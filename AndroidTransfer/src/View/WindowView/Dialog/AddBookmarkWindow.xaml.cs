/*
 * Dialog that collects a bookmark title and, unless the bookmark is a folder, a URL, and records
 * whether the user confirmed. Each constructor decides which rows are visible. The caller shows
 * the dialog, then reads Result, Bookmark_Title, Bookmark_Url and IsFolder. When the type radio
 * buttons are visible, they can change IsFolder and the URL row while the dialog is open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.Utilities;
namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// Interaction logic for AddBookmarkWindow.xaml
    /// </summary>
    public partial class AddBookmarkWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        /// <summary>
        /// Only the OK button sets this to true and the close button sets it to false, so closing
        /// the window any other way leaves it false.
        /// </summary>
        private bool _result = false;
        /// <summary>
        /// Starts as true, so the parameterless constructor reports a folder unless a type radio
        /// button changes it.
        /// </summary>
        private bool isFolder = true;
        public AddBookmarkWindow(bool isFolder)
        {
            InitializeComponent();
            this.isFolder = isFolder;
            if (isFolder)
            {
                this.url_block.Visibility = Visibility.Collapsed;
                this.url_infor.Visibility = Visibility.Collapsed;
            }
            this.typeChooseContent.Visibility = Visibility.Collapsed;//add new bookmark的时候不显示type选项，直接通过isfolder判断加收藏网址还是文件夹
        }

        /// <summary>
        /// 添加新网址的窗口
        /// </summary>
        public AddBookmarkWindow()
        {
            InitializeComponent();
            this.urlContent.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Prefills both fields for editing an existing bookmark; the type chooser stays visible
        /// only when the bookmark is not a folder.
        /// </summary>
        public AddBookmarkWindow(bool isFolder, string title, string url)
        {
            InitializeComponent();
            this.isFolder = isFolder;
            if (isFolder)
            {
                this.url_block.Visibility = Visibility.Collapsed;
                this.url_infor.Visibility = Visibility.Collapsed;
                this.typeChooseContent.Visibility = Visibility.Collapsed;
            }
            this.title_infor.Text = title;
            this.url_infor.Text = url;
        }

        public bool Result
        {
            get { return this._result; }
        }

        public string Bookmark_Url
        {
            get { return this.url_infor.Text; }
        }

        public bool IsFolder
        {
            get { return this.isFolder; }
            set { this.isFolder = value; }
        }

        public string Bookmark_Title
        {
            get { return this.title_infor.Text; }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            this._result = false;
            this.Close();
        }

        private void Window_DragMove(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            this._result = true;
            this.Close();
        }

        /// <summary>
        /// A tag of "0" selects a web address and shows the URL row. Any other tag selects folder
        /// and hides it, so IsFolder and the visible rows always change together.
        /// </summary>
        private void BookmarkType_Clicked(object sender, RoutedEventArgs e)
        {
            RadioButton btn = sender as RadioButton;
            if (btn != null)
            {
                if (btn.Tag.ToString() == "0")//网址
                {
                    this.urlContent.Visibility = Visibility.Visible;
                    this.IsFolder = false;
                }
                else
                {
                    this.urlContent.Visibility = Visibility.Collapsed;
                    this.IsFolder = true;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtType.Text = LanguageResManager.GetResourceValue("List_Header_id_Type") + ":";
        }

        /// <summary>
        /// The window height follows the content panel, so collapsing rows in the constructors or
        /// on a type change shrinks the dialog.
        /// </summary>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Height = e.NewSize.Height;
        }
    }
}
