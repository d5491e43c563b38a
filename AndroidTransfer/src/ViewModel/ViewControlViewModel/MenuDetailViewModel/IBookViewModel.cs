/*
 * Presents the books stored on a connected iOS device, grouped into collections, and handles
 * import, deletion, search and export for them. InitBooksData builds an IBookManager for the
 * device found by the menu item's serial number and reads its collections. GetiBookCollection
 * turns each collection into a type button and, on initialisation, passes the first one to
 * RefreshCollectionBooks, which loads that collection's tracks on a worker thread and hands them
 * to CreateBooksCollection to become bindable items. Export paths (to iTunes, to the PC, or to a
 * temporary folder for a device transfer) all take their tracks from GetOperationItems, which also
 * sets the totalCount and totalSize that the progress handlers divide by. Changes to bound
 * collections are marshalled through App.Current.Dispatcher because loading, refreshing and
 * deletion follow-up run on background threads.
 */
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.ViewModel.ControlViewModel;
using SyncLibrary;
using SyncLibrary.CommonEnum;
using Nodes = SyncLibrary.CommonEnum.Nodes;
using SyncLibrary.CPod;
using SyncLibrary.DataTypes;
using SyncLibrary.Parsers;
using SyncLibrary.Parsers.Books;
using SyncLibrary.Parsers.iTunesDB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// View model for the book detail page; it also serves as the refresh-and-delete target through
    /// MenuDetailInterface.IRefreshAndDel, with Refresh reloading everything and Delete acting on
    /// the selected items.
    /// </summary>
    public class IBookViewModel : DetailManagerBase, MenuDetailInterface.IRefreshAndDel
    {
        #region 变量定义
        /// <summary>
        /// 所有选中的项
        /// </summary>
        private IEnumerable<IBookItemModel> _selectTrackList;
        /// <summary>
        /// 缓存的媒体数据
        /// </summary>
        private List<IBookItemModel> _tempBooks;

        /// <summary>
        /// iBooks数据管理
        /// </summary>
        private IBookManager _iBooksManage;

        /// <summary>
        /// Set from the menu item's category on each load and passed to
        /// DeleteDataManager.DeleteMedia, so deletions are applied under this node.
        /// </summary>
        private Nodes _nodeEnum = Nodes.Podcasts;

        /// <summary>
        /// book是否已经安装
        /// </summary>
        private bool _installedBook = false;
        /// <summary>
        /// Copied from IBookManager.HasInstalled on every load; the setter raises no change
        /// notification.
        /// </summary>
        public bool InstalledBook
        {
            get { return _installedBook; }
            set { _installedBook = value; }
        }

        /// <summary>
        /// 数据展示方式为GridView
        /// </summary>
        private Visibility _isGridViewVisiable = Visibility.Collapsed;
        /// <summary>
        /// Grid and tile visibility are toggled as a pair by the SwitchMediaView methods, so at
        /// most one of them is made visible by those methods.
        /// </summary>
        public Visibility IsGridViewVisiable
        {
            get { return _isGridViewVisiable; }
            set { _isGridViewVisiable = value; OnPropertyChanged("IsGridViewVisiable"); }
        }

        /// <summary>
        /// 数据展示方式为TileView
        /// </summary>
        private Visibility _isTileViewVisiable = Visibility.Collapsed;
        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set { _isTileViewVisiable = value; OnPropertyChanged("IsTileViewVisiable"); }
        }

        /// <summary>
        /// 所有数据
        /// </summary>
        private ObservableCollection<IBookItemModel> _bookDetailList = new ObservableCollection<IBookItemModel>();
        /// <summary>
        /// Holds the items currently shown: the books of the selected collection, or the filtered
        /// subset while a search is active.
        /// </summary>
        public ObservableCollection<IBookItemModel> BookDetailList
        {
            get { return _bookDetailList; }
            set { _bookDetailList = value; OnPropertyChanged("BookDetailList"); }
        }

        /// <summary>
        /// 书籍类型
        /// </summary>
        private ObservableCollection<BookTypeViewModel> _bookTypeList = new ObservableCollection<BookTypeViewModel>();
        /// <summary>
        /// One entry per book collection reported by IBookManager, rebuilt from scratch by every
        /// GetiBookCollection call.
        /// </summary>
        public ObservableCollection<BookTypeViewModel> BookTypeList
        {
            get { return _bookTypeList; }
            set { _bookTypeList = value; OnPropertyChanged("BookTypeList"); }
        }

        /// <summary>
        /// 是否允许Drop
        /// </summary>
        private bool _isAllowDrop = true;
        /// <summary>
        /// Turned off while an import is running and turned back on when the import completes or
        /// when no files were chosen.
        /// </summary>
        public bool IsAllowDrop
        {
            get { return _isAllowDrop; }
            set { _isAllowDrop = value; OnPropertyChanged("IsAllowDrop"); }
        }

        /// <summary>
        /// 导入命令
        /// </summary>
        private ICommand _importCommand;
        /// <summary>
        /// The getter builds a new RelayCommand on each read, and every instance simply runs
        /// AddData.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                // AddData reads IsDropImport, so the same command serves both the file dialog and
                // a drop of files.
                return new RelayCommand((param) =>
                   {
                       AddData();
                   });
            }
            set { this._importCommand = value; }
        }

        private Visibility _isShowBookType = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Shows the collection type buttons; hidden while loading and whenever there is no
        /// collection or no book to show.
        /// </summary>
        public Visibility IsShowBookType
        {
            get { return _isShowBookType; }
            set { _isShowBookType = value; OnPropertyChanged("IsShowBookType"); }
        }


        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="menuItem"></param>
        public IBookViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // The no-data prompt is given the import command, so importing from the empty state
            // goes through AddData.
            CreateNoDataControl(ImportCommand);
            // Runs the first load synchronously on the constructing thread; only the
            // per-collection book list is loaded on a worker thread.
            InitBooksData();
        }
        #endregion

        #region 方法

        /// <summary>
        /// 初始化iBooks数据
        /// </summary>
        private void InitBooksData()
        {
            //等于初始化时先不显示书籍类别按钮
            IsDataLoading = Visibility.Visible;
            // The type buttons, grid and empty prompt start hidden and the tool buttons disabled.
            // GetiBookCollection clears the loading state and enables the buttons again.
            IsShowBookType = System.Windows.Visibility.Collapsed;
            IsGridViewVisiable = Visibility.Collapsed;
            // IsHasData controls the "no data" prompt, so it stays hidden until the book query has
            // returned.
            IsHasData = Visibility.Collapsed;
            //加载数据时   禁止各项操作按钮（例如：全选，导出，删除 ，搜索）
            SetDetailToolsBtnEnable(false);

            // The node and the device are looked up again on every load, so a Refresh picks up the
            // device currently registered under the same serial number.
            _nodeEnum = ToolsHelperView.ConvertNodesEnumByName(menuItemModel.ItemCategory);
            _ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);

            UpdateLoadDataProgress();    //更新进度条
            ProgramCaches CachesManager = ProgramCaches.getInstence();
            _iBooksManage = new IBookManager(_ipod);
            // CreateBooksCollections runs before GetiBooksByPlist, and the collection list and
            // BookTracks read below are only populated after both calls.
            _iBooksManage.CreateBooksCollections();
            _iBooksManage.GetiBooksByPlist();
            InstalledBook = _iBooksManage.HasInstalled;
            // The count is published once before the collection buttons are built and again
            // afterwards, together with the total size summed from each track's BookSize.
            menuItemModel.CountNumber = _iBooksManage.BookTracks.Count;

            GetiBookCollection(true, 0);
            menuItemModel.FileSize = _iBooksManage.BookTracks.Sum(t => t.BookSize);
            menuItemModel.CountNumber = _iBooksManage.BookTracks.Count;
            // LoadComplete runs as soon as GetiBookCollection returns, which can be before the
            // worker thread started by RefreshCollectionBooks has added any book.
            LoadComplete();
        }

        /// <summary>  本地私有变量，记录是否是第一次读取iBook数据列表(用于首次进入进入该模块时读取第一个书籍分类下的数据)：
        /// 例如：应用有三种类型（数字书，数字课本，PDF），程序默认第一次显示数字书的所有书籍数据</summary>
        private static bool isFirst = true;
        /// <summary>用于显示书籍类别按钮数据的方法</summary>
        /// <param name="isInit">是否初始化时Bind第一个分类数据</param>
        /// <param name="key">非初始化时需要选中的书籍类别key</param>
        public void GetiBookCollection(bool isInit, int key)
        {
            // Existing buttons and books are cleared first so a reload doesn't append duplicates;
            // when App.Current is gone the method returns early and leaves the loading state as it
            // was.
            if (BookTypeList != null && BookTypeList.Count > 0)
            {
                if (App.Current == null)
                {
                    return;
                }
                App.Current.Dispatcher.Invoke(() =>
                {
                    if (BookTypeList != null)
                    {
                        BookTypeList.Clear();    //清空书籍类型缓存数据   （例如：数字书，数字课本等）
                    }
                    if (BookDetailList != null)
                    {
                        BookDetailList.Clear();             //清空书籍详细数据缓存
                    }
                });
            }

            // Collections are read from IBookManager.BookCollectionList, which InitBooksData has
            // already filled.
            LogMessager.WriteInfo("Book Collection Count:" + _iBooksManage.BookCollectionList.Count);
            List<IBookCollection> tempBookCollDic = _iBooksManage.BookCollectionList;    //加载iBooks数据信息

            if (tempBookCollDic != null && tempBookCollDic.Count > 0)
            {
                // Each collection becomes a BookTypeViewModel carrying its key and type, which
                // RefreshCollectionBooks later passes back to GetCollectionBooks.
                for (int i = 0; i < tempBookCollDic.Count; i++)
                {
                    BookTypeViewModel bookTypeVM = new BookTypeViewModel();
                    bookTypeVM.CollectionKey = tempBookCollDic[i].CollectionKey;
                    bookTypeVM.CollectionType = tempBookCollDic[i].CollectionType;
                    // EBook and Ebook_iBookAuthor collections get localized names from resource
                    // keys, and both the keys and the resolved values are stored on the button.
                    if (tempBookCollDic[i].CollectionType == CollectionEnum.EBook)
                    {
                        bookTypeVM.collectionIconKey = "iBookMenuEpubImage";
                        bookTypeVM.collectionIconHoverKey = "iBookMenuEpubImage1";
                        bookTypeVM.collectionNameKey = "iBook_id_1";

                        bookTypeVM.CollectionIcon = LanguageResManager.GetResourceValue("iBookMenuEpubImage");
                        bookTypeVM.CollectionIconHover = LanguageResManager.GetResourceValue("iBookMenuEpubImage1");
                        bookTypeVM.CollectionName = LanguageResManager.GetResourceValue("iBook_id_1");
                    }
                    else if (tempBookCollDic[i].CollectionType == CollectionEnum.Ebook_iBookAuthor)
                    {
                        bookTypeVM.collectionIconKey = "iBookMenuProBookImage";
                        bookTypeVM.collectionIconHoverKey = "iBookMenuProBookImage1";
                        bookTypeVM.collectionNameKey = "iBook_id_2";

                        bookTypeVM.CollectionIcon = LanguageResManager.GetResourceValue("iBookMenuProBookImage");
                        bookTypeVM.CollectionIconHover = LanguageResManager.GetResourceValue("iBookMenuProBookImage1");
                        bookTypeVM.CollectionName = LanguageResManager.GetResourceValue("iBook_id_2");
                    }
                    else if (tempBookCollDic[i].CollectionType == CollectionEnum.PDFBook)
                    {
                        bookTypeVM.collectionIconKey = "iBookMenuPDFImage";
                        bookTypeVM.collectionIconHoverKey = "iBookMenuPDFImage1";

                        bookTypeVM.CollectionIcon = LanguageResManager.GetResourceValue("iBookMenuPDFImage");
                        bookTypeVM.CollectionIconHover = LanguageResManager.GetResourceValue("iBookMenuPDFImage1");
                        bookTypeVM.CollectionName = tempBookCollDic[i].CollectionName;
                    }
                    else
                    {
                        bookTypeVM.collectionIconKey = "iBookMenuEpubImage";
                        bookTypeVM.collectionIconHoverKey = "iBookMenuEpubImage1";

                        bookTypeVM.CollectionIcon = LanguageResManager.GetResourceValue("iBookMenuEpubImage");
                        bookTypeVM.CollectionIconHover = LanguageResManager.GetResourceValue("iBookMenuEpubImage1");
                        bookTypeVM.CollectionName = tempBookCollDic[i].CollectionName;
                    }
                    if (App.Current == null)
                    {
                        return;
                    }
                    // Buttons are added one by one on the UI thread, because BookTypeList is bound
                    // and this method can run on a refresh thread.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        BookTypeList.Add(bookTypeVM);    //添加书籍类型信息至列表
                    });
                }

                // Every initialisation, including Refresh and new view models, selects the first
                // button and loads the first collection's books.
                if (isInit && BookTypeList.Count > 0)     //如果是初始化，则bind第一个数据类型为默认显示数据，并且按钮默认选中
                {
                    IsShowBookType = System.Windows.Visibility.Visible;
                    BookTypeList[0].IsSelected = true;
                    //初始化时，自动显示第一个数据列表
                    {
                        isFirst = false;
                        RefreshCollectionBooks(BookTypeList[0]);  //显示第一项所有iBook数据  
                    }
                }
                else   //点击信息添加或者删除 则更新displayType为当前的key对应的书籍类型
                {
                    // A non-initial call marks the button whose CollectionKey matches key; with no
                    // match the type buttons and grid are hidden.
                    IEnumerable<BookTypeViewModel> bookEntities = from b in BookTypeList where b.CollectionKey == key select b;
                    if (bookEntities != null && bookEntities.Count() > 0)
                    {
                        IsShowBookType = System.Windows.Visibility.Visible;
                        bookEntities.First().IsSelected = true;
                    }
                    else
                    {
                        IsShowBookType = System.Windows.Visibility.Collapsed;
                        IsGridViewVisiable = Visibility.Collapsed;
                    }

                    // After that step, the first button is also marked selected whenever the list
                    // is non-empty, and the grid and buttons are shown again; this branch doesn't
                    // call RefreshCollectionBooks, so BookDetailList stays as cleared above.
                    if (BookTypeList.Count > 0)
                    {
                        IsGridViewVisiable = Visibility.Visible;
                        IsShowBookType = System.Windows.Visibility.Visible;
                        BookTypeList[0].IsSelected = true;
                    }
                    else
                    {
                        IsGridViewVisiable = Visibility.Collapsed;
                        IsShowBookType = System.Windows.Visibility.Collapsed;
                    }

                }

            }
            // Loading ends here even when there were no collections, in which case no button is
            // built and the tool buttons are still re-enabled.
            IsDataLoading = Visibility.Collapsed;
            SetDetailToolsBtnEnable(true);   //loading完成后   方法操作按钮（例如：全选，导出，删除 ，搜索）
        }

        /// <summary>
        /// Loads one collection's books on a new named thread: the list is cleared on the UI
        /// thread, the tracks are fetched, the empty prompt or the grid is shown, and a non-empty
        /// result is handed to CreateBooksCollection.
        /// </summary>
        public void RefreshCollectionBooks(BookTypeViewModel bookTypeVM)
        {
            if (bookTypeVM == null)
                return;

            Thread reloadBooksThread = new Thread(new ThreadStart(() =>
            {
                App.Current.Dispatcher.Invoke(() =>
                {
                    if (BookDetailList != null)
                    {
                        BookDetailList.Clear();             //清空书籍详细数据缓存
                    }
                });
                // Runs off the UI thread, so a slow device read doesn't block the window; the key
                // and type come from the chosen button.
                List<Track> EBookList = _iBooksManage.GetCollectionBooks(bookTypeVM.CollectionKey,
                                bookTypeVM.CollectionType);

                //判断数据是否为空控制显示暂无数据提示
                if (EBookList != null)
                {
                    // A null list and an empty list are treated the same: the "no data" prompt is
                    // shown and the grid hidden.
                    if (EBookList.Count == 0)
                    {
                        IsHasData = Visibility.Visible;
                        IsGridViewVisiable = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Collapsed;
                        IsGridViewVisiable = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    IsHasData = Visibility.Visible;
                    IsGridViewVisiable = Visibility.Collapsed;
                }
                if (EBookList == null || EBookList.Count == 0) //当为数据是显示暂无数据
                    return;
                CreateBooksCollection(EBookList);  //显示此书籍类别下的数据
            }));
            reloadBooksThread.Name = "LoadBook_Thread";
            reloadBooksThread.Start();
        }

        /// <summary>
        /// 加载iBook列表
        /// </summary>
        /// <param name="bookList">Book数据列表</param>
        private void CreateBooksCollection(List<Track> bookList)
        {
            // Converts each track into an IBookItemModel on the calling worker thread, and only
            // the image conversion and the add to the bound list go through the dispatcher.
            foreach (Track track in bookList)
            {
                IBookItemModel iBookDeatilVM = new IBookItemModel(track);
                // A book with no album falls back to its own name, so the album line in the
                // details and search on BookAlbum always have text.
                iBookDeatilVM.BookAlbum = string.IsNullOrEmpty(track.Album) ? iBookDeatilVM.BookName : track.Album;
                StringBuilder sbDetail = new StringBuilder();
                // The tooltip-style details are three lines, each a localized label followed by
                // name, album or author, separated by carriage returns.
                sbDetail.Append(LanguageResManager.GetResourceValue("BookmarkWindow_id_1") + iBookDeatilVM.BookName + "\r");
                sbDetail.Append(LanguageResManager.GetResourceValue("BookmarkWindow_id_3") + iBookDeatilVM.BookAlbum + "\r");
                sbDetail.Append(LanguageResManager.GetResourceValue("BookmarkWindow_id_4") + iBookDeatilVM.Author + "\r");
                iBookDeatilVM.BookDetails = sbDetail.ToString();
                if (App.Current == null)
                    break;
                App.Current.Dispatcher.Invoke(() =>
                {
                    // Tracks with embedded artwork get a decoded thumbnail sized to its pixel
                    // dimensions; others get the 114 by 170 placeholder with the default image
                    // shown instead of the cover.
                    if (track.ArtworkByteData != null)
                    {
                        iBookDeatilVM.iBookThumbnail = ImageHelper.ConvertBytesToBitmapSource(track.ArtworkByteData);
                        if (iBookDeatilVM.iBookThumbnail != null)
                        {
                            iBookDeatilVM.ImgWidth = iBookDeatilVM.iBookThumbnail.PixelWidth;
                            iBookDeatilVM.ImgHeigth = iBookDeatilVM.iBookThumbnail.PixelHeight;
                        }
                        iBookDeatilVM.VisibleCovert = Visibility.Visible;
                        iBookDeatilVM.VisibleDefault = Visibility.Collapsed;
                    }
                    else
                    {
                        iBookDeatilVM.ImgWidth = 114;
                        iBookDeatilVM.ImgHeigth = 170;
                        iBookDeatilVM.iBookThumbnail = null;
                        iBookDeatilVM.VisibleCovert = Visibility.Collapsed;
                        iBookDeatilVM.VisibleDefault = Visibility.Visible;
                    }
                    BookDetailList.Add(iBookDeatilVM);   // 添加iBook数据至列表，供View绑定
                    // The snapshot is refreshed after every add, so once the loop ends _tempBooks
                    // reflects the whole list as displayed.
                    _tempBooks = BookDetailList.ToList();
                });
            }

            // Visibility is decided from that snapshot: with at least one book added the grid and
            // type buttons show, otherwise the empty prompt shows.
            if (_tempBooks != null)
            {
                if (_tempBooks.Count == 0)  //如果数据为Null或者为0  控制显示暂无数据提示
                {
                    IsHasData = System.Windows.Visibility.Visible;
                    IsGridViewVisiable = System.Windows.Visibility.Collapsed;
                    IsShowBookType = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    IsHasData = System.Windows.Visibility.Collapsed;
                    IsGridViewVisiable = System.Windows.Visibility.Visible;
                    IsShowBookType = System.Windows.Visibility.Visible;
                }
            }
            // Statistics are recomputed on the UI thread because StatisticalData reads
            // BookDetailList.
            App.Current.Dispatcher.Invoke(() =>
            {
                StatisticalData();//统计数据
            });
        }

        /// <summary>
        /// 读取PDF书籍的封面信息
        /// </summary>
        private void ReadPDFArtworkImage()
        {
            // Only PDF books are considered; for each one with no embedded artwork and nothing
            // returned by CheckKPDFArtworkImage, a cover is rendered with GetPDFArtworkImage.
            IEnumerable<IBookItemModel> bookModels = BookDetailList.Where(b => b.BookType == BookTypeEnum.PDFBook);
            if (bookModels != null && bookModels.Count() > 0)   //更新PDF封面
            {
                List<IBookItemModel> PDFBooks = bookModels.ToList();
                for (int i = 0; i < PDFBooks.Count(); i++)
                {
                    IBookItemModel bookVM = PDFBooks[i];
                    Track bookItem = bookVM.BookTrack;
                    if (bookItem.ArtworkByteData == null && _iBooksManage.CheckKPDFArtworkImage(bookItem) == null)
                    {
                        System.Drawing.Bitmap bitmap = _iBooksManage.GetPDFArtworkImage(bookItem);
                        if (bitmap != null)
                        {
                            // Conversion and the thumbnail assignment happen on the UI thread;
                            // ConvertBitmapToSourceAndSaveFile also saves the image, and the
                            // result sets the cover size from the BitmapSource's Width and Height.
                            App.Current.Dispatcher.Invoke(() =>
                            {
                                bool isSuccess = false;
                                BitmapSource bimapSource = _iBooksManage.
                                    ConvertBitmapToSourceAndSaveFile(bookItem, bitmap);

                                if (bimapSource != null)
                                {
                                    try
                                    {
                                        bookVM.ImgWidth = bimapSource.Width;
                                        bookVM.ImgHeigth = bimapSource.Height;
                                        bookVM.iBookThumbnail = bimapSource;
                                        bookVM.VisibleCovert = Visibility.Visible;
                                        bookVM.VisibleDefault = Visibility.Collapsed;
                                        isSuccess = true;
                                    }
                                    catch
                                    {
                                        isSuccess = false;
                                    }
                                }
                                else
                                {
                                    isSuccess = false;
                                }
                                // Any failure, whether a null conversion result or an exception
                                // while assigning, falls back to the same 114 by 170 placeholder
                                // used for books without artwork.
                                if (!isSuccess)     //如果没获取到封面或者保存封面错误，则显示默认的PDF图片
                                {
                                    bookVM.ImgWidth = 114;
                                    bookVM.ImgHeigth = 170;
                                    bookVM.iBookThumbnail = null;
                                    bookVM.VisibleCovert = Visibility.Collapsed;
                                    bookVM.VisibleDefault = Visibility.Visible;
                                }
                            });
                        }
                        else
                        {
                            App.Current.Dispatcher.Invoke(() =>
                            {
                                bookVM.ImgWidth = 114;
                                bookVM.ImgHeigth = 170;
                                bookVM.iBookThumbnail = null;
                                bookVM.VisibleCovert = Visibility.Collapsed;
                                bookVM.VisibleDefault = Visibility.Visible;
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 转换为GridView显示方式
        /// </summary>
        public void SwitchMediaViewToGrieViewMethod()
        {
            // Only acts when the grid is hidden, then shows it and hides the tile view; a second
            // call is a no-op.
            if (IsGridViewVisiable == Visibility.Collapsed)
            {
                IsGridViewVisiable = Visibility.Visible; IsTileViewVisiable = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 转换为TileView显示方式
        /// </summary>
        public void SwitchMediaViewToTileViewMethod()
        {
            // Mirror of the grid switch: shows the tile view and hides the grid only when the tile
            // view is hidden.
            if (IsTileViewVisiable == Visibility.Collapsed)
            {
                IsGridViewVisiable = Visibility.Collapsed; IsTileViewVisiable = Visibility.Visible;
            }
        }

        /// <summary>
        /// 统计数据
        /// </summary>
        private void StatisticalData()
        {
            // The count is taken from collection key 0 of type EBook, while the size is summed
            // over the items in BookDetailList; when that query returns nothing both values stay
            // 0.
            List<Track> allTracks = _iBooksManage.GetCollectionBooks(0, CollectionEnum.EBook);   //获取所有书籍列表
            int number = 0;
            long totalSize = 0;
            if (allTracks != null && allTracks.Count > 0)
            {
                number = allTracks.Count;
                // For example, with 12 tracks returned and 4 displayed items of 1, 2, 3 and 4
                // bytes, StatisticalDatas receives 12 and 10.
                for (int i = 0; i < BookDetailList.Count; i++)
                {
                    if (i < BookDetailList.Count)
                    {
                        totalSize = totalSize + BookDetailList[i].Size;
                    }
                }
            }
            StatisticalDatas(number, totalSize);
        }
        #endregion

        #region 重写基类方法
        /// <summary>
        /// 导入
        /// </summary>
        public override void AddData()
        {
            // Import needs a device; without one nothing happens and the drop flags are left
            // untouched.
            if (_ipod == null)
                return;

            // The filter comes from the iBooks media category; if none is available the import is
            // abandoned after logging.
            string strFilter = ToolsHelperView.GetMediaFilter(MenuItemCategory.iBooks, false);
            if (string.IsNullOrEmpty(strFilter))
            {
                LogMessager.WriteInfo("Get Media Filter Error.");
                return;
            }

            string[] fileNames = null;
            // A drop import uses the dropped paths directly, otherwise a multi-select file dialog
            // supplies them.
            if (IsDropImport)
            {
                if (DropFilePathes != null)
                {
                    fileNames = DropFilePathes;
                }
            }
            else
            {
                fileNames = ToolsHelperView.FileChooseDialog(strFilter, true);
            }
            // Cancelling or choosing nothing restores the drop state so a later drop or dialog can
            // start a new import.
            if (fileNames == null || fileNames.Count() == 0)
            {
                IsAllowDrop = true;
                IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;   //如果选择文件返回Null或者没有选择文件 则结束函数
            }
            // Exceeding the AddDataCount resource only shows a message, whose result is ignored,
            // so the import continues with all chosen files; Convert.ToInt32 throws if that
            // resource is not a number.
            if (fileNames.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))));
            }

            LogMessager.WriteInfo(string.Format("Import {0} file count:{1}", menuItemModel.ItemCategory, fileNames.Count()));

            // Drop stays disabled until the import completes, and both event handlers are attached
            // before the transfer view is opened.
            IsAllowDrop = false;
            transferVM = new ImportViewModel(fileNames, MenuItemCategory.iBooks, _ipod, null);
            transferVM.ImportCompletedEvent += new ImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            transferVM.CloseExportViewEvent += new ImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);

            TransferExportControl importView = new TransferExportControl(menuItemModel);
            importView.DataContext = transferVM;
            OnOpenTransferViewEvent(importView);
        }

        /// <summary>
        /// 导入关闭事件
        /// </summary>
        void transferVM_CloseExportViewEvent()
        {
            // Detaches the close handler and drops the ImportViewModel before asking the base
            // class to close the transfer view.
            transferVM.CloseExportViewEvent -= new ImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            transferVM = null;
            OnCloseTransferViewEvent();
        }

        /// <summary>
        /// 导入完成后，更新左侧分类列表数据内容
        /// </summary>
        void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            // Unsubscribes only if transferVM is still set, because the close handler may already
            // have cleared it.
            if (transferVM != null)
            {
                transferVM.ImportCompletedEvent -= new ImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            }
            StatisticalData();//统计数据
            // A drop import's paths are discarded once it completes, so the next AddData won't
            // reuse them.
            if (IsDropImport)
            {
                IsDropImport = false;
                DropFilePathes = null;
            }
            IsAllowDrop = true;

            //需刷新当前模块   （以便显示最新的数据）
            Refresh();
        }

        /// <summary>
        /// Exports the selected books, or all of them, into the iTunes library, reporting per-item
        /// skip or failure through ResultDataManager and the final count through
        /// OnTransferCountEvent.
        /// </summary>
        public override void AddToiTunes(bool isAllExport)
        {
            // Counters are reset before GetOperationItems fills totalCount and totalSize, which
            // the progress handler divides by.
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", menuItemModel.MenuItemName));
            List<Track> exportItemList = GetOperationItems(isAllExport);
            // With nothing to export, progress is reported as 1 and the method returns without
            // opening a folder or touching the device.
            if (exportItemList == null || exportItemList.Count() == 0)
            {
                OnTransferProgressEvent(1);
                return;
            }

            OnTransferMessageEvent(string.Format(
                LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            if (_ipod != null)
            {
                // Copy progress from the device file system drives the progress bar; every exit
                // path below detaches this handler again.
                _ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }

            //导出数据到iTunes
            ExportToiTunesManager exportManager = new ExportToiTunesManager(menuItemModel);

            // 判断是否需要创建文件夹 
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                // An empty export folder aborts the transfer; -1, -1 is sent as the count and
                // isCreateFloderSuccess is cleared.
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                }
                isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }

            // When the iTunes check fails, no file is copied and every item is recorded as failed
            // under the Ex_Op_InitiTuensAppFail_ToiTunes key.
            if (exportManager.CheckDataToiTunes())
            {
                exportManager.TransferFileInfoEvent += new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                exportManager.CompressProgressEvent += new ExportToiTunesManager.CompressProgressHandler(FileSystem_FileCopyProgress);

                int resultCode = 0;

                for (int i = 0; i < exportItemList.Count; i++)
                {
                    Track track = exportItemList[i];
                    // Once IsSkip is set, this and each later item is recorded as skipped rather
                    // than exported; CheckSuspendThread is called before each item that is
                    // exported.
                    if (IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(track.Title);
                        continue;
                    }
                    CheckSuspendThread();

                    string fileExtension = Tools.TryGetExtension(track.FilePath);  //获取源文件后缀名
                    string fileName = Tools.TryGetFileNameWithoutExtension(track.Title);
                    // The album name, or the file name when there is no album, and the artist
                    // (empty when null) are passed along with the name and extension.
                    string fileArtist = string.IsNullOrEmpty(track.Album) ? fileName : track.Album;
                    string strSinger = track.Artist == null ? "" : track.Artist;

                    // A track whose path is a directory on the device is exported as a ZIP; a
                    // plain file is passed to ExportToiTunes.
                    if (_ipod.FileSystem.DirectoryExists(track.FilePath))
                    {
                        resultCode = exportManager.ExportZIPToPCFromDevice(track.FilePath, fileName, fileExtension, fileArtist, strSinger);
                    }
                    else
                    {
                        resultCode = exportManager.ExportToiTunes(track.FilePath, fileName, fileExtension, fileArtist, strSinger);
                    }
                    // Result code -39 marks the current item and all remaining ones as skipped
                    // under the Ex_Op_NoDiskSpaceSkip_ToPCiTunes key and ends the loop.
                    if (resultCode == -39)
                    {
                        for (int j = i; j < exportItemList.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(exportItemList[j].Title, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                }

                exportManager.CompressProgressEvent -= new ExportToiTunesManager.CompressProgressHandler(FileSystem_FileCopyProgress);
                exportManager.TransferFileInfoEvent -= new ExportToiTunesManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            }
            else
            {
                for (int i = 0; i < exportItemList.Count; i++)
                {
                    ResultDataManager.getInstence().AddFailedToCollection(exportItemList[i].Title, "Ex_Op_InitiTuensAppFail_ToiTunes");
                }
            }
            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }

            // The success count comes from the export manager; RecoveryInitStatus and clearing the
            // selection query follow regardless of how many items succeeded.
            OnTransferCountEvent(exportManager.SuccessCount, totalCount);
            RecoveryInitStatus();
            _selectTrackList = null;
            exportManager = null;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Exports the selected books, or all of them, to a folder on the PC, following the same
        /// skip, suspend and result-code handling as AddToiTunes.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc start!", menuItemModel.MenuItemName));
            // The device is looked up again by serial number for the export manager, while
            // progress events are attached to the _ipod field.
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(menuItemModel.SerialNo);
            if (ipod == null)
                return;
            List<Track> exportItemList = GetOperationItems(isAllExport);
            if (exportItemList == null || exportItemList.Count() == 0)
            {
                OnTransferProgressEvent(1);
                return;
            }

            OnTransferMessageEvent(string.Format(
                LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }

            SettingModel settingModel = SettingModel.GetInstance();

            //导出数据到PC本地
            ExportToPCManager exportManager = new ExportToPCManager(menuItemModel, ipod);

            // 判断是否需要创建文件夹 
            if (string.IsNullOrEmpty(exportManager.ExportFolder))
            {
                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                }
                isCreateFloderSuccess = false;
                OnTransferCountEvent(-1, -1);
                return;
            }

            // A drag export replaces the folder chosen by the manager, but only after the
            // manager's own folder has passed the empty check.
            if (IsDragExport && !string.IsNullOrEmpty(DragExportFolderPath))   //若是拖拽导出到PC，设置拖拽导出PC路径
            {
                exportManager.ExportFolder = DragExportFolderPath;
            }

            exportManager.TransferFileInfoEvent += new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
            exportManager.CompressProgressEvent += new ExportToPCManager.CompressProgressHandler(FileSystem_FileCopyProgress);

            int resultCode = 0;
            for (int i = 0; i < exportItemList.Count; i++)
            {
                Track track = exportItemList[i];
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(track.Title);
                    continue;
                }
                CheckSuspendThread();

                string fileExtension = Tools.TryGetExtension(track.FilePath);//获取源文件后缀名
                // The title, without its extension, is passed through CorrectFileName before being
                // used as the file name on the PC.
                string fileName = Tools.CorrectFileName(Tools.TryGetFileNameWithoutExtension(track.Title));
                if (_ipod.FileSystem.DirectoryExists(track.FilePath))
                {
                    string expPath = "";  //导出文件保存的路径
                    resultCode = exportManager.ExportZIPToPCFromDevice(track.FilePath, fileName, fileExtension, out expPath);

                    //按源文件创建时间修改 导出后的文件创建时间
                    if (settingModel.IsKeepSourceDate && File.Exists(expPath))
                    {
                        DateTime creationTime = DateTime.Now;
                        if (track.DateAdded != null)
                        {
                            creationTime = track.DateAdded.DateTime;
                        }
                        FileInfo fileInfo = new FileInfo(expPath);
                        fileInfo.CreationTime = creationTime;
                    }
                }
                else if (settingModel.IsKeepSourceDate)
                {
                    DateTime creationTime = DateTime.Now;
                    if (track.DateAdded != null)
                    {
                        creationTime = track.DateAdded.DateTime;
                    }
                    resultCode = exportManager.ExportToPCFromDeviceHoldCreateTime(track.FilePath, fileName, fileExtension, creationTime);
                }
                else
                {
                    resultCode = exportManager.ExportToPCFromDevice(track.FilePath, fileName, fileExtension);
                }
                // Result code -39 marks this item and all remaining ones as skipped under the
                // Ex_Op_NoDiskSpaceSkip_ToPCiTunes key and stops the export.
                if (resultCode == -39)
                {
                    for (int j = i; j < exportItemList.Count(); j++)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(exportItemList[j].Title, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                    }
                    break;
                }
            }
            exportManager.CompressProgressEvent -= new ExportToPCManager.CompressProgressHandler(FileSystem_FileCopyProgress);
            exportManager.TransferFileInfoEvent -= new ExportToPCManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);

            if (_ipod != null)
            {
                _ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
            }
            // successCount is taken from the export manager before being logged and reported.
            successCount = exportManager.SuccessCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            _selectTrackList = null;
            exportManager = null;
            LogMessager.WriteInfo(string.Format("Transfer {0} to pc end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// 文件导出的信息事件
        /// </summary>
        void exportManager_TransferFileInfoEvent(string FileName)
        {
            // Forwards each file name from the export managers to the base class, which is how the
            // transfer view shows the current item.
            OnTransferFileInfoEvent(FileName);
        }

        /// <summary>
        /// 与iPOD设备之间复制文件进度  进度条走动
        /// </summary>
        private void FileSystem_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            // Accumulates the bytes of each chunk into copySize and reports copySize divided by
            // totalSize, the sum of FileSize byte counts set by GetOperationItems; fileLength and
            // copiedsize are not used.
            copySize = copySize + byteCopy;
            double progress = copySize / totalSize;
            OnTransferProgressEvent(progress);
        }

        /// <summary>
        /// Has an empty body; book transfers to a device go through GetToDeviceContent instead.
        /// </summary>
        public override void ImportToDevice()
        {
        }

        /// <summary>
        /// 刷新当前页面
        /// </summary>
        public void Refresh()
        {
            // InitBooksData runs on a new named thread, so callers such as the import and delete
            // handlers return at once while the reload proceeds.
            Thread refreshBookThread = new Thread(new ThreadStart(() =>
            {
                InitBooksData();    //重新加载书籍数据
            }));
            refreshBookThread.Name = "iBookRefreshThread";
            refreshBookThread.Start();
        }

        /// <summary>
        /// 包含了此模块需要执行的删除功能
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            // Returns false with nothing shown when the list is empty; otherwise the selected
            // items are resolved to tracks first.
            if (BookDetailList == null || BookDetailList.Count == 0)
            {
                return false;
            }
            GetSelectTracks();
            string message = "";
            // With no selection, the prompt depends on IsHasData: the "no data" message when the
            // empty prompt is showing, otherwise a message asking for a selection.
            if (deleteTrackList.Count == 0)
            {
                if (IsHasData == System.Windows.Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(string.Format(
                        LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)));
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"));
                }
                return false;
            }
            // One track gets the singular confirmation text, more than one the plural one.
            if (deleteTrackList.Count == 1)
            {
                message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
            }
            else
            {
                message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }
            //弹出框提示确认删除项
            if (ToolsHelperView.OpenConfirmWindow(message, ButtonType.OkCancel, false, "", ImageType.Alert))
            {
                DeleteDataManager manager = new DeleteDataManager();
                // The completion handler is attached only for the duration of the DeleteMedia
                // call; it recomputes statistics and reloads the page.
                manager.ProcedureCompeleteEvent += new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
                //删除媒体数据
                manager.DeleteMedia(deleteTrackList, _nodeEnum);
                manager.ProcedureCompeleteEvent -= new DeleteDataManager.ProcedureCompeleteHandler(deleteM_ProcedureCompeleteEvent);
            }
            // True is returned once the confirmation dialog has been shown, whether or not
            // deletion was confirmed.
            return true;
        }

        /// <summary>
        /// 数据删除后更新页面
        /// </summary>
        void deleteM_ProcedureCompeleteEvent()
        {
            // Without App.Current no statistics are recomputed and no refresh is started.
            if (App.Current == null)
            {
                return;
            }
            //已删除数据  需更新UI数据显示
            App.Current.Dispatcher.Invoke(() =>
            {
                StatisticalData();//统计数据
            });

            Refresh();
        }

        /// <summary>
        /// 删除显示列表项
        /// </summary>
        /// <param name="TrackDBId"></param>
        void deleteM_RemoveCollectionEvent(long TrackDBId)
        {
            //当删除Iphone本机上的item项时调用
            if (BookDetailList != null && BookDetailList.Count > 0)
            {
                // Finds the displayed item whose PersistentID equals the id as text, removes it on
                // the UI thread, and then shows either the grid and type buttons or the empty
                // prompt depending on what remains.
                IBookItemModel trackModel = BookDetailList.FirstOrDefault(m => m.PersistentID == TrackDBId.ToString());
                if (trackModel != null)
                {
                    if (App.Current == null)
                    {
                        return;
                    }
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        BookDetailList.Remove(trackModel);
                    });
                    if (BookDetailList != null)
                    {
                        if (BookDetailList.Count == 0)
                        {
                            IsHasData = System.Windows.Visibility.Visible;
                            IsGridViewVisiable = System.Windows.Visibility.Collapsed;
                            IsShowBookType = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            IsHasData = System.Windows.Visibility.Collapsed;
                            IsGridViewVisiable = System.Windows.Visibility.Visible;
                            IsShowBookType = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        IsHasData = System.Windows.Visibility.Visible;
                        IsGridViewVisiable = System.Windows.Visibility.Collapsed;
                        IsShowBookType = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Filled by GetSelectTracks and read by Delete; it is cleared at the start of each
        /// selection pass, so it only holds the latest selection.
        /// </summary>
        private List<Track> deleteTrackList = new List<Track>();

        #region 导出
        /// <summary>
        /// 获得选中的数量
        /// </summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            // Stores the selection as a LINQ query over BookDetailList, so later enumeration of
            // _selectTrackList reflects the selection at that moment.
            if (BookDetailList == null || BookDetailList.Count == 0)
            {
                return 0;
            }
            _selectTrackList = from m in BookDetailList where m.IsSelected == true select m;
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                return _selectTrackList.Count();
            }
            return 0;
        }

        /// <summary>
        /// 获取选中的Track列表，该实例用于执行删除功能
        /// </summary>
        private void GetSelectTracks()
        {
            // Each selected item is mapped back to a Track through GetBookTracks by PersistentID;
            // items with no matching track are left out.
            deleteTrackList.Clear();
            if (BookDetailList == null || BookDetailList.Count == 0)
            {
                return;
            }
            _selectTrackList = from t in BookDetailList where t.IsSelected == true select t;
            if (_selectTrackList != null && _selectTrackList.Count() > 0)
            {
                foreach (IBookItemModel item in _selectTrackList)
                {
                    Track track = _iBooksManage.GetBookTracks(item.PersistentID);
                    if (track != null)
                    {
                        deleteTrackList.Add(track);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the track list for an export: all books, or the selected items' tracks, capped at
        /// FreeItems when the software is unregistered, and sets totalCount and totalSize; returns
        /// null when nothing is left.
        /// </summary>
        private List<Track> GetOperationItems(bool isAllItem)
        {
            List<Track> selectedTrackList = null;
            if (isAllItem)
            {
                // The all-items path queries collection key -1 of type EBook, independent of which
                // collection is displayed.
                List<Track> allTracks = _iBooksManage.GetCollectionBooks(-1, CollectionEnum.EBook);
                if (allTracks == null || allTracks.Count == 0)
                    return null;
                //考虑注册限制
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister) //没有注册则只能导出指定数量的数据
                {
                    ProgramValidTools tools = ProgramValidTools.getInstance();
                    // In the all-items path the size check reads BookDetailList.Count while the
                    // items are taken from allTracks; for example, with FreeItems 10 and 25
                    // displayed books, the first 10 tracks are taken and IsExceedLimit is set.
                    if (BookDetailList.Count > tools.FreeItems) //判断数量  如果大于则只取允许数量的数据导出
                    {
                        tools.IsExceedLimit = true;
                        selectedTrackList = allTracks.GetRange(0, tools.FreeItems);
                    }
                    else
                    {
                        selectedTrackList = allTracks;
                    }
                }
                else
                {
                    selectedTrackList = allTracks;
                }

                if (selectedTrackList != null && selectedTrackList.Count > 0)
                {
                    foreach (Track track in selectedTrackList)
                    {
                        // FileSize is overwritten from BookSize on every chosen track, because
                        // totalSize is summed from FileSize.ByteCount below.
                        track.FileSize = new IPodTrackSize((uint)track.BookSize);
                    }
                }
            }
            else
            {
                selectedTrackList = new List<Track>();
                // Only selected items are exported here, in display order, which also decides
                // which ones fall outside the free-item cap.
                List<IBookItemModel> allBookItem = BookDetailList.Where(m => m.IsSelected).ToList();

                List<IBookItemModel> items = null;
                if (allBookItem != null)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {//没有注册则只能导出指定数量的数据
                        ProgramValidTools tools = ProgramValidTools.getInstance();
                        if (allBookItem.Count() > tools.FreeItems)//判断数量  如果大于则只取允许数量的数据导出
                        {
                            tools.IsExceedLimit = true;
                            items = allBookItem.GetRange(0, tools.FreeItems);
                        }
                        else
                        {
                            items = allBookItem;
                        }
                    }
                    else
                    {
                        items = allBookItem;
                    }
                }
                if (items != null && items.Count > 0)
                {
                    foreach (IBookItemModel itemModel in items)
                    {
                        // Items without a BookTrack are skipped, so totalCount can be smaller than
                        // the number of selected items.
                        if (itemModel.BookTrack != null)
                        {
                            itemModel.BookTrack.FileSize = new IPodTrackSize((uint)itemModel.BookTrack.BookSize);
                            selectedTrackList.Add(itemModel.BookTrack);
                        }
                    }
                }
            }
            if (selectedTrackList != null && selectedTrackList.Count > 0)
            {
                // For example, three tracks of 100, 200 and 300 bytes give totalCount 3 and
                // totalSize 600.
                totalCount = selectedTrackList.Count();
                totalSize = selectedTrackList.Sum(e => (long)e.FileSize.ByteCount);
                LogMessager.WriteInfo("Total Size:" + totalSize + " Total Count:" + totalCount);
                return selectedTrackList.ToList();
            }
            return null;
        }

        #endregion

        #region 搜索
        //原始数据
        List<IBookItemModel> CachesIBook;

        /// <summary>
        ///  搜索操作
        /// </summary>
        /// <param name="searchContent">搜索内容</param>
        public override bool SearchData(String searchContent)
        {
            // The first search snapshots the full list into CachesIBook; later searches filter
            // that snapshot rather than the already-filtered list.
            if (CachesIBook == null)
            {
                CachesIBook = BookDetailList.ToList();
            }
            if (App.Current == null)
            {
                return false;
            }
            // An empty query restores the snapshot, carrying each item's selection through
            // IsSearchSelected, then discards the snapshot so the next search takes a fresh one.
            if (string.IsNullOrEmpty(searchContent))
            {
                if (CachesIBook != null && CachesIBook.Count > 0)
                {
                    foreach (var bookItem in CachesIBook)
                    {
                        bookItem.IsSearchSelected = bookItem.IsSelected;
                    }
                }
                //绑定数据  
                App.Current.Dispatcher.Invoke(() =>
                {
                    BookDetailList.Clear();

                    foreach (var bookItem in CachesIBook)
                    {
                        bookItem.IsSelected = bookItem.IsSearchSelected;
                        BookDetailList.Add(bookItem);
                    }
                    CachesIBook.Clear();
                    CachesIBook = null;
                    if (BookDetailList.Count > 0)
                    {
                        IsHasData = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = System.Windows.Visibility.Visible;
                    }
                });
                return true;
            }
            //开始搜索
            List<IBookItemModel> searchBooks = CachesIBook.FindAll(delegate(IBookItemModel b)
            {
                // The book fields and the query are both lower-cased, so matching ignores case.
                // This reads BookName, Author and BookAlbum directly.
                return b.BookName.ToLower().Contains(searchContent.ToLower()) || b.Author.ToLower().Contains(searchContent.ToLower())
                        || b.BookAlbum.ToLower().Contains(searchContent.ToLower());
            });

            //绑定数据
            if (searchBooks != null && searchBooks.Count > 0)
            {
                // Matching items keep their selection across the rebuild by copying IsSelected
                // into IsSearchSelected and back.
                foreach (var bookItem in searchBooks)
                {
                    bookItem.IsSearchSelected = bookItem.IsSelected;
                }
                if (App.Current != null)
                {
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        BookDetailList.Clear();

                        foreach (var bookItem in searchBooks)
                        {
                            bookItem.IsSelected = bookItem.IsSearchSelected;
                            BookDetailList.Add(bookItem);
                        }
                    });
                }
            }
            else
            {
                // With no match the displayed list is emptied and the method returns false with
                // the empty prompt shown; the snapshot is kept, so clearing the query brings all
                // books back.
                BookDetailList.Clear();
            }

            //判断数据集合是否为null
            if (BookDetailList != null && BookDetailList.Count > 0)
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

        /// <summary>
        /// Exposes GetOperationItems to callers outside the class, with its registration limit and
        /// the totalCount and totalSize it sets.
        /// </summary>
        public List<Track> GetToDeviceiBookTracks(bool isAllItem)
        {
            return GetOperationItems(isAllItem);
        }

        /// <summary>
        /// Has an empty body, so previewing does nothing for books.
        /// </summary>
        public override void PreViewData()
        {
        }

        #region 获取导出到设备的临时文件
        /// <summary>
        /// Has an empty body; device transfers use GetToDeviceContent.
        /// </summary>
        public override void MoveToIOSDevice(bool isAll)
        {

        }

        /// <summary>
        /// 导出到设备上的数据，返回导出到设备上的临时文件列表
        /// </summary>
        /// <param name="isAllItem">是否全部数据操作</param>
        /// <param name="exportCount">导出数据的个数</param>
        /// <returns>导出到设备上数据的临时文件列表</returns>
        public List<string> GetToDeviceContent(bool isAllItem, ref int exportCount)
        {
            // Exports the chosen books into a temporary folder and returns the paths of the files
            // found there afterwards; exportCount receives the number of tracks attempted, which
            // need not match the number of files.
            List<string> expItemList = new List<string>();

            string exportPath = RecoverySingle.CreateInstence().ExportPath;
            string exportFolderPath = "";
            if (!string.IsNullOrEmpty(exportPath))
            {
                // The folder is Temp, then the item category, under the recovery export path; its
                // existing files are deleted first so the returned list only holds files from this
                // run.
                exportFolderPath = Path.Combine(exportPath, "Temp");
                exportFolderPath = Path.Combine(exportFolderPath, menuItemModel.ItemCategory.ToString());
                if (Directory.Exists(exportFolderPath))
                {
                    ToolsHelperView.DeleteFolderFiles(exportFolderPath);
                }
                if (!Directory.Exists(exportFolderPath))
                {
                    Directory.CreateDirectory(exportFolderPath);
                }
            }
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            currCount = 0;
            // A null result from GetOperationItems becomes an empty list, so exportCount is 0 and
            // the loop doesn't run.
            List<Track> exportItemList = GetOperationItems(isAllItem) ?? new List<Track>();

            exportCount = exportItemList.Count();
            // When no export path is configured the folder path stays empty, nothing is exported,
            // and an empty list is returned.
            if (!string.IsNullOrEmpty(exportFolderPath) && Directory.Exists(exportFolderPath))
            {
                IOSToAndroidExportIOSDataManager exportIOSData = new IOSToAndroidExportIOSDataManager(_ipod);
                if (_ipod != null)
                {
                    // Progress goes to ExportIOSData_FileCopyProgress, which reports percentages
                    // instead of the bare ratio used by the other export paths.
                    _ipod.FileSystem.FileCopyProgress += new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(ExportIOSData_FileCopyProgress);
                }
                exportIOSData.TransferFileInfoEvent += new IOSToAndroidExportIOSDataManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                LogMessager.WriteInfo("ibook exportItemList count:" + exportItemList.Count());
                #region 遍历选择的媒体数据
                for (int i = 0; i < exportItemList.Count(); i++)
                {
                    Track track = exportItemList[i];
                    // Skipped items are recorded by AvailableName here, whereas the PC and iTunes
                    // exports record the Title.
                    if (IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(track.AvailableName);
                        continue;
                    }
                    CheckSuspendThread();
                    if (i > exportItemList.Count())
                    {
                        for (int j = i; j < exportItemList.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(exportItemList[j].AvailableName);
                        }
                        break;
                    }

                    int resultCode = 0;

                    string fileExtension = Tools.TryGetExtension(track.FilePath);   //获取源文件后缀名
                    string fileName = Tools.CorrectFileName(Tools.TryGetFileNameWithoutExtension(track.Title));
                    // A ZIP export's creation time is always set from DateAdded, or from the
                    // current time when DateAdded is null, with no check of the keep-source-date
                    // setting.
                    if (_ipod.FileSystem.DirectoryExists(track.FilePath))
                    {
                        string expFilePath = "";
                        resultCode = exportIOSData.ExportZIPToPCFromDevice(track.FilePath, fileName, fileExtension, out expFilePath, exportFolderPath);
                        if (File.Exists(expFilePath))
                        {
                            DateTime creationTime = DateTime.Now;
                            if (track.DateAdded != null)
                            {
                                creationTime = track.DateAdded.DateTime;
                            }
                            FileInfo fileInfo = new FileInfo(expFilePath);
                            fileInfo.CreationTime = creationTime;
                        }
                    }
                    else
                    {
                        resultCode = exportIOSData.ExportToPCFromDevice(track.FilePath, fileName, fileExtension, exportFolderPath);
                    }
                    // Result code -39 marks this item and all later ones as skipped under the
                    // Ex_Op_NoDiskSpaceSkip_ToPCiTunes key and ends the export.
                    if (resultCode == -39)
                    {
                        for (int j = i; j < exportItemList.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(exportItemList[j].AvailableName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                }
                #endregion

                if (_ipod != null)
                {
                    _ipod.FileSystem.FileCopyProgress -= new SyncLibrary.IPodDevice.FileSystems.FileCopyProgressHandler(ExportIOSData_FileCopyProgress);
                }
                exportIOSData.TransferFileInfoEvent -= new IOSToAndroidExportIOSDataManager.TransferFileInfoHandler(exportManager_TransferFileInfoEvent);
                RecoveryInitStatus();

                // The returned list is whatever top-level files the temporary folder holds after
                // the loop, in the order Directory.GetFiles yields them.
                var expFiles = Directory.GetFiles(exportFolderPath);
                if (expFiles != null && expFiles.Length > 0)
                {
                    foreach (var expItemPath in expFiles)
                    {
                        expItemList.Add(expItemPath);
                    }
                }

            }
            LogMessager.WriteInfo(string.Format("Get IOS To Android {0} data to device,data count:{1}", menuItemModel.MenuItemName, expItemList.Count));
            return expItemList;
        }

        /// <summary>
        /// 导出数据到设备上，数据传输文件进度条显示
        /// </summary>
        private void ExportIOSData_FileCopyProgress(long fileLength, long copiedsize, int byteCopy)
        {
            // Same accumulation as FileSystem_FileCopyProgress but multiplied by 100, so the
            // device transfer view receives a value out of 100.
            copySize = copySize + byteCopy;
            double progress = (copySize / totalSize) * 100;
            OnTransferProgressEvent(progress);
        }
        #endregion

        #endregion
    }
}
