/*
 * Gathers browser or hand-entered bookmarks into one flat list of Bookmark records for a bookmark
 * import dialog. The constructor looks for the Internet Explorer favorites folder, the Chrome
 * Bookmarks file and a Firefox places.sqlite file, and hides each browser whose source is missing.
 * ImportBookmark then walks one chosen source. IE favorites come from *.url files on disk, Chrome
 * from its JSON file, and Firefox from a copy of its database. Every result starts with a
 * synthetic root folder, and each child points to its parent through a single-entry ParentKeys
 * list. InsertCustomerBookmark instead appends the rows typed into AddedBookmarkItemVMs.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using SyncLibrary.Parsers.Information.Model;
using itunemobie.commoncommand;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace AndroidTransfer.ViewModel.WindowViewModel.DialogViewModel
{
    /// <summary>
    /// View model for the import dialog: bound flags choose the source, and AllInsertedBookmark
    /// carries the result out.
    /// </summary>
    public class ImportBookmarkViewModel : ViewModelBase
    {
        /// <summary>
        /// Flat output list; parent-child links live in each entry's ParentKeys rather than in
        /// nesting.
        /// </summary>
        private List<Bookmark> _allInsertedBookmark = new List<Bookmark>();

        /// <summary>
        /// Raises no change notification. ImportBookmark replaces it wholesale, while
        /// InsertCustomerBookmark appends to whatever it already holds.
        /// </summary>
        public List<Bookmark> AllInsertedBookmark
        {
            get { return _allInsertedBookmark; }
            set { _allInsertedBookmark = value; }
        }

        private ICommand _importBookmarkCommand;

        public ICommand ImportBookmarkCommand
        {
            // Each read builds a new RelayCommand that ignores its parameter and runs
            // ImportBookmark; the backing field is not consulted.
            get
            {
                return new RelayCommand((param) =>
                {
                    ImportBookmark();
                });
            }
            set
            {
                _importBookmarkCommand = value;
            }
        }
        private ICommand _insertCustomerBookmarkCommand;

        public ICommand InsertCustomerBookmarkCommand
        {
            // Each read builds a new RelayCommand that ignores its parameter and runs
            // InsertCustomerBookmark.
            get
            {
                return new RelayCommand((param) =>
                {
                    InsertCustomerBookmark();
                });
            }
            set
            {
                _insertCustomerBookmarkCommand = value;
            }
        }


        /// <summary>
        /// Filled by the constructor; an empty or null value there collapses the matching browser
        /// option.
        /// </summary>
        private string _ieFavoriteFolder = "";
        private string _chromeBookmarkFolder = "";
        /// <summary>
        /// Path of the live Firefox places.sqlite; it stays non-empty even when copying it to the
        /// temp folder failed.
        /// </summary>
        private string _firefoxDBpath = "";
        /// <summary>
        /// Path of the copy of places.sqlite in the application's Temp folder. It is set only once
        /// that copy is confirmed to exist, and the Firefox reader opens this copy.
        /// </summary>
        private string _firefoxDBAnyTransTempPath = "";

        /// <summary>
        /// Rows entered by hand. The collection raises its own add and remove notifications, and
        /// the setter notifies only when the whole collection is replaced.
        /// </summary>
        private ObservableCollection<BookmarkItemModel> _addedBookmarkItemVMs = new ObservableCollection<BookmarkItemModel>();
        public ObservableCollection<BookmarkItemModel> AddedBookmarkItemVMs
        {
            get
            {
                return _addedBookmarkItemVMs;
            }
            set
            {
                _addedBookmarkItemVMs = value;
                OnPropertyChanged("AddedBookmarkItemVMs");
            }
        }




        private string _bookmarkItemName;

        public string BookmarkItemName
        {
            get { return _bookmarkItemName; }
            set
            {
                _bookmarkItemName = value;
                OnPropertyChanged("BookmarkItemName");
            }
        }

        private string _bookmarkItmeUrl;

        public string BookmarkItmeUrl
        {
            get { return _bookmarkItmeUrl; }
            set
            {
                _bookmarkItmeUrl = value;
                OnPropertyChanged("BookmarkItmeUrl");
            }
        }

        /// <summary>
        /// Starts true, so the browser import mode is on when the dialog opens.
        /// </summary>
        private bool _isImportFromBrowser = true;
        public bool IsImportFromBrowser
        {
            get
            {
                return _isImportFromBrowser;
            }
            set
            {
                _isImportFromBrowser = value;
                OnPropertyChanged("IsImportFromBrowser");
            }
        }

        private bool _isImportByUser;


        public bool IsImportByUser
        {
            get
            {
                return _isImportByUser;
            }
            set
            {
                _isImportByUser = value;
                OnPropertyChanged("IsImportByUser");
            }
        }

        /// <summary>
        /// Starts true, which makes IE the source ImportBookmark uses unless this flag is cleared.
        /// </summary>
        private bool _isIESelected = true;


        public bool IsIESelected
        {
            get
            {
                return _isIESelected;
            }
            set
            {
                _isIESelected = value;
                OnPropertyChanged("IsIESelected");
            }
        }



        private bool _isGoogleSelected;


        public bool IsGoogleSelected
        {
            get
            {
                return _isGoogleSelected;
            }
            set
            {
                _isGoogleSelected = value;
                OnPropertyChanged("IsGoogleSelected");
            }
        }

        private bool _isFireFoxSelected;


        public bool IsFireFoxSelected
        {
            get
            {
                return _isFireFoxSelected;
            }
            set
            {
                _isFireFoxSelected = value;
                OnPropertyChanged("IsFireFoxSelected");
            }
        }

        private bool _isCustomerSelected;


        public bool IsCustomerSelected
        {
            get
            {
                return _isCustomerSelected;
            }
            set
            {
                _isCustomerSelected = value;
                OnPropertyChanged("IsCustomerSelected");
            }
        }

        private string _addBookmarkType;


        public string AddBookmarkType
        {
            get
            {
                return _addBookmarkType;
            }
            set
            {
                _addBookmarkType = value;
                OnPropertyChanged("AddBookmarkType");
            }
        }

        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value, until the constructor finds no IE
        /// favorites path.
        /// </summary>
        private Visibility _isIEVisiable;

        public Visibility IsIEVisiable
        {
            get { return _isIEVisiable; }
            set
            {
                _isIEVisiable = value;
                OnPropertyChanged("IsIEVisiable");
            }
        }

        private Visibility _isGoogleVisiable;

        public Visibility IsGoogleVisiable
        {
            get
            {
                return _isGoogleVisiable;
            }
            set
            {
                _isGoogleVisiable = value;
                OnPropertyChanged("IsGoogleVisiable");
            }
        }
        private Visibility _isFireFoxVisiable;


        public Visibility IsFireFoxVisiable
        {
            get
            {
                return _isFireFoxVisiable;
            }
            set
            {
                _isFireFoxVisiable = value;
                OnPropertyChanged("IsFireFoxVisiable");
            }
        }

        /// <summary>
        /// Starts collapsed; nothing in this class changes it.
        /// </summary>
        private Visibility _deleteItemVisiable = Visibility.Collapsed;

        public Visibility DeleteItemVisiable
        {
            get
            {
                return _deleteItemVisiable;
            }
            set
            {
                _deleteItemVisiable = value;
                OnPropertyChanged("DeleteItemVisiable");
            }
        }

        /// <summary>
        /// Probes all three browsers up front. Only a missing source changes visibility; found
        /// sources keep the default Visible.
        /// </summary>
        public ImportBookmarkViewModel()
        {
            _ieFavoriteFolder = GetIEFavoritePath();
            if (string.IsNullOrEmpty(_ieFavoriteFolder))
            {
                IsIEVisiable = Visibility.Collapsed;
            }
            _chromeBookmarkFolder = GetChromeBookmarkPath();
            if (string.IsNullOrEmpty(_chromeBookmarkFolder))
            {
                IsGoogleVisiable = Visibility.Collapsed;
            }
            // Besides locating the file, GetFirefoxDbPath also tries to copy it into the temp
            // folder as a side effect.
            _firefoxDBpath = GetFirefoxDbPath();
            if (string.IsNullOrEmpty(_firefoxDBpath))
            {
                IsFireFoxVisiable = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Scratch line shared by ReadIEShotCutUrl and GetURLParentNode. Each read overwrites it,
        /// and ReadIEShotCutUrl depends on the last line GetURLParentNode left here.
        /// </summary>
        string firstLine = "";

        /// <summary>
        /// Returns the full path of Chrome's Default profile Bookmarks file, or null when the path
        /// can't be built, the Google folder is absent or the file does not exist.
        /// </summary>
        private string GetChromeBookmarkPath()
        {
            string localDataPath = "";
            try
            {
                localDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Derives the local profile folder by swapping "Roaming" for "Local" in the
                // roaming path. string.Replace changes every occurrence, not just the last
                // segment.
                localDataPath = localDataPath.Replace("Roaming", "Local");
                localDataPath = Path.Combine(localDataPath, "Google");
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get chrome bookmark path failed,message: " + ex.Message);
                localDataPath = "";
            }
            if (string.IsNullOrEmpty(localDataPath))
            {
                return null;
            }

            // The Google folder is checked first so a missing install is logged; a missing
            // Bookmarks file returns null without a log entry.
            if (!Directory.Exists(localDataPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Chrome bookmark path is not exists,path: " + localDataPath);
                return null;
            }
            localDataPath = Path.Combine(localDataPath, "Chrome\\User Data\\Default\\Bookmarks");
            if (!System.IO.File.Exists(localDataPath))
            {
                return null;
            }
            return localDataPath;
        }

        private string GetIEFavoritePath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Favorites);
        }

        /// <summary>
        /// Returns the path of places.sqlite in a Firefox profile, or an empty string when none
        /// qualifies. When one is found it also copies the file into the app's Temp folder and
        /// records the copy in _firefoxDBAnyTransTempPath.
        /// </summary>
        private string GetFirefoxDbPath()
        {
            string fireFoxPath = "";
            string bookmarkFile = "";

            fireFoxPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            fireFoxPath = System.IO.Path.Combine(fireFoxPath, "Mozilla\\Firefox\\Profiles");
            if (System.IO.Directory.Exists(fireFoxPath))
            {
                string[] directoryNames = System.IO.Directory.GetDirectories(fireFoxPath);

                // Only the first profile directory is examined, and it is accepted only if its
                // name ends in ".default"; any other profile layout yields no path.
                if (directoryNames != null && directoryNames.Length > 0 && directoryNames[0].EndsWith(".default"))
                {
                    // GetDirectories returns full paths here, so Path.Combine yields
                    // directoryNames[0] itself.
                    fireFoxPath = System.IO.Path.Combine(fireFoxPath, directoryNames[0]);
                    //places.sqlite
                    bookmarkFile = System.IO.Path.Combine(fireFoxPath, "places.sqlite");
                }

            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Firefox path is not exists,path: " + fireFoxPath);
            }

            if (!string.IsNullOrEmpty(bookmarkFile))
            {
                string tempPath = Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "Temp");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                // Always the same file name, so each run deletes and replaces the earlier copy.
                string tempTransFile = Path.Combine(tempPath, "places.sqlite");
                try
                {
                    if (File.Exists(tempTransFile))
                    {
                        File.Delete(tempTransFile);
                    }
                    File.Copy(bookmarkFile, tempTransFile);
                }
                catch (IOException ioEx)
                {
                    // Only IOException is caught here. After a failed copy the temp path stays
                    // empty, and CreateFirefoxBookmarks retries the copy later.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("copy firefox places.sqlite to app temp error.message:" + ioEx.ToString());
                }
                if (File.Exists(tempTransFile))
                {
                    _firefoxDBAnyTransTempPath = tempTransFile;
                }
            }
            // Returns the profile file's path, not the copy, so the constructor shows Firefox even
            // when the copy failed.
            return bookmarkFile;
        }

        /// <summary>
        /// Turns each hand-entered row into a non-folder Bookmark with a fresh key and no
        /// ParentKeys. The rows are appended, so calling this twice adds them twice.
        /// </summary>
        public void InsertCustomerBookmark()
        {
            if (AddedBookmarkItemVMs.Count > 0)
            {
                foreach (var item in AddedBookmarkItemVMs)
                {
                    Bookmark addedBookmark = new Bookmark();
                    addedBookmark.Key = Bookmark.GetBookmarkKey();
                    addedBookmark.Name = item.Name;
                    addedBookmark.Url = item.Url;
                    addedBookmark.IsFolder = false;
                    AllInsertedBookmark.Add(addedBookmark);
                }
            }

        }
        /// <summary>
        /// Imports from one browser only, checked in the order IE, Firefox, Chrome, even if several
        /// flags are true. The chosen list replaces AllInsertedBookmark. If the result is rejected,
        /// the old list is kept.
        /// </summary>
        public void ImportBookmark()
        {
            if (IsIESelected)
            {
                Bookmark root = new Bookmark();
                root.Name = "IE " + LanguageResManager.GetResourceValue("MenuItem_id_21");

                root.IsFolder = true;
                root.Key = Bookmark.GetBookmarkKey();
                List<Bookmark> ielist = CreateIEBookmarks(root);
                // CreateIEBookmarks never returns null, so IE results are accepted even when they
                // hold only the root folder.
                if (ielist != null)
                {
                    AllInsertedBookmark = ielist;
                    return;
                }
            }
            else if (IsFireFoxSelected)
            {
                Bookmark fireFoxBookmarkRoot = new Bookmark();
                fireFoxBookmarkRoot.Name = "Firefox " + LanguageResManager.GetResourceValue("MenuItem_id_21");
                fireFoxBookmarkRoot.IsFolder = true;
                fireFoxBookmarkRoot.Key = Bookmark.GetBookmarkKey();
                List<Bookmark> list = null;

                list = CreateFirefoxBookmarks(fireFoxBookmarkRoot);

                // Count > 1 requires at least one real bookmark besides the synthetic root. A null
                // result, from a failed database copy, is rejected too.
                if (list != null && list.Count > 1)
                {
                    AllInsertedBookmark = list;
                    return;
                }

            }
            else if (IsGoogleSelected)
            {
                Bookmark chromeRoot = new Bookmark();
                chromeRoot.Name = "Chrome " + LanguageResManager.GetResourceValue("MenuItem_id_21");
                chromeRoot.IsFolder = true;
                chromeRoot.Key = Bookmark.GetBookmarkKey();
                List<Bookmark> list = CreateChromeBookmarks(chromeRoot);
                if (list != null && list.Count > 1)
                {
                    AllInsertedBookmark = list;
                    return;
                }
            }
            else if (IsCustomerSelected)
            {

            }
        }

        /// <summary>
        /// Parses Chrome's Bookmarks JSON and flattens its three top-level trees under chromeRoot.
        /// The root is added only after a successful parse. Unreadable or empty JSON gives an empty
        /// list, which ImportBookmark rejects through its Count &gt; 1 check.
        /// </summary>
        private List<Bookmark> CreateChromeBookmarks(Bookmark chromeRoot)
        {
            string jsonValue = ReadChromBookmarkJason(_chromeBookmarkFolder);
            List<ChromeRootBookmark> bookmarkRoots = null;
            List<Bookmark> insertedBookmarks = new List<Bookmark>();
            if (!string.IsNullOrEmpty(jsonValue))
            {
                try
                {
                    // The JSON was wrapped in brackets by ReadChromBookmarkJason, so the file's
                    // single object parses as a one-element list.
                    bookmarkRoots = SqliteDAO.Utility.JsonSerializer.Parse<List<ChromeRootBookmark>>(jsonValue);
                }
                catch
                {
                    // Any parse exception is swallowed and treated as no data.
                    bookmarkRoots = null;
                }
                if (bookmarkRoots != null && bookmarkRoots.Count > 0)
                {
                    insertedBookmarks.Add(chromeRoot);
                    // Only the first element is used; the bracket wrapping guarantees there is
                    // just one.
                    rootsData roots = bookmarkRoots[0].roots;
                    if (roots.bookmark_bar != null)
                    {
                        ChromeBookmark bookmarkBar = roots.bookmark_bar as ChromeBookmark;
                        GetChromeBookmarks(insertedBookmarks, chromeRoot, bookmarkBar);
                    }
                    if (roots.other != null)
                    {
                        ChromeBookmark otherBookmarks = roots.other as ChromeBookmark;
                        GetChromeBookmarks(insertedBookmarks, chromeRoot, otherBookmarks);
                    }

                    if (roots.synced != null)
                    {
                        ChromeBookmark syncedBookmarks = roots.synced as ChromeBookmark;
                        GetChromeBookmarks(insertedBookmarks, chromeRoot, syncedBookmarks);
                    }
                }
            }
            return insertedBookmarks;


        }

        /// <summary>
        /// Adds one top-level Chrome node as a child of chromeRoot, then flattens its children
        /// beneath it. Unlike deeper levels, this node's children are walked whatever its type.
        /// </summary>
        private void GetChromeBookmarks(List<Bookmark> insertedBookmarks, Bookmark chromeRoot, ChromeBookmark item)
        {

            Bookmark rootFolder = new Bookmark();
            rootFolder.Key = Bookmark.GetBookmarkKey();
            rootFolder.Name = item.name;
            // Chrome marks folders with type "folder"; any other type is treated as a link.
            rootFolder.IsFolder = item.type == "folder" ? true : false;
            List<string> parentKeys = new List<string>();
            parentKeys.Add(chromeRoot.Key);
            rootFolder.ParentKeys = parentKeys;
            insertedBookmarks.Add(rootFolder);
            RecusiveCreateBookmark(insertedBookmarks, rootFolder, item.children);
        }

        /// <summary>
        /// Depth-first, pre-order flattening. Each node is added before its descendants, so a
        /// parent always precedes its children in the list. For example, folder A holding link x
        /// and folder B with link y yields A, x, B, y. Only nodes typed "folder" are descended
        /// into.
        /// </summary>
        private void RecusiveCreateBookmark(List<Bookmark> insertedBookmarks, Bookmark bookmark, List<ChromeData> list)
        {
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    Bookmark addedBookmark = new Bookmark();
                    addedBookmark.Key = Bookmark.GetBookmarkKey();
                    addedBookmark.Name = item.name;
                    addedBookmark.IsFolder = item.type == "folder" ? true : false;
                    addedBookmark.Url = item.url;
                    List<string> parentKeys = new List<string>();
                    parentKeys.Add(bookmark.Key);
                    addedBookmark.ParentKeys = parentKeys;
                    insertedBookmarks.Add(addedBookmark);
                    if (addedBookmark.IsFolder)
                    {
                        RecusiveCreateBookmark(insertedBookmarks, addedBookmark, item.children);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the whole file and wraps it in brackets so it parses as a list; a file containing
        /// {...} becomes [{...}].
        /// </summary>
        private string ReadChromBookmarkJason(string _chromeBookmarkFolder)
        {
            string jsString = "";
            using (StreamReader sr = new StreamReader(_chromeBookmarkFolder))
            {
                jsString = sr.ReadToEnd();
            }
            return "[" + jsString + "]";
        }

        /// <summary>
        /// Builds the Firefox list from the temp copy of places.sqlite, with fireFoxBookmarkRoot as
        /// the first entry. It returns null, after showing an alert, when no copy exists and a
        /// fresh copy attempt fails.
        /// </summary>
        private List<Bookmark> CreateFirefoxBookmarks(Bookmark fireFoxBookmarkRoot)
        {
            List<Bookmark> insertedBookmarks = new List<Bookmark>();
            insertedBookmarks.Add(fireFoxBookmarkRoot);

            // Retries the copy only when the profile file is known but the constructor's copy did
            // not produce a temp file.
            if (!string.IsNullOrEmpty(_firefoxDBpath) && string.IsNullOrEmpty(_firefoxDBAnyTransTempPath))
            {
                bool isCopySucess = false;
                string tempPath = Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "Temp");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                tempPath = Path.Combine(tempPath, "places.sqlite");
                try
                {
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                    File.Copy(_firefoxDBpath, tempPath);
                    if (File.Exists(tempPath))
                    {
                        _firefoxDBAnyTransTempPath = tempPath;
                        isCopySucess = true;
                    }
                }
                catch (Exception ex)
                {
                    // Clears the temp path so a failed copy is never mistaken for a usable one.
                    _firefoxDBAnyTransTempPath = "";
                    ToolsHelper.SysLog.LogMessager.WriteInfo("copy firefox bookmark sqlite error:" + ex.Message.ToString());
                }
                if (!isCopySucess)
                {
                    // Shows an alert before returning null, so ImportBookmark keeps the previous
                    // AllInsertedBookmark.
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Bookmark_id_15"),
                    ButtonType.OkCancel, false, "", ImageType.Alert);
                    return null;
                }
            }

            SyncLibrary.Parsers.Information.Model.FirefoxBookmarkDbReader dbReader = new SyncLibrary.Parsers.Information.Model.FirefoxBookmarkDbReader(_firefoxDBAnyTransTempPath);
            // Top-level database entries become children of fireFoxBookmarkRoot. Folders are then
            // expanded by their database id (item.Key), not by the generated Bookmark key.
            List<FirefoxDBBookmark> dbBookmarks = dbReader.GetRootBookmarks();
            if (dbBookmarks != null)
            {
                foreach (FirefoxDBBookmark item in dbBookmarks)
                {
                    Bookmark addedBookmark = ConvertFirefoxDBBookmarkToBookmark(insertedBookmarks, fireFoxBookmarkRoot, item);
                    if (item.IsFolder)
                    {
                        RecusiveReadDbBookmark(insertedBookmarks, dbReader, addedBookmark, item.Key);
                    }
                }
            }

            return insertedBookmarks;

        }

        /// <summary>
        /// Queries the direct children of database folder id and attaches them under addedBookmark.
        /// It recurses into each child folder, giving the same parent-before-children order as the
        /// Chrome walk.
        /// </summary>
        private void RecusiveReadDbBookmark(List<Bookmark> insertedBookmarks, FirefoxBookmarkDbReader firefoxDbReader, Bookmark addedBookmark, int id)
        {
            List<FirefoxDBBookmark> bookmarks = firefoxDbReader.GetFolderBookmarks(id);
            if (bookmarks != null && bookmarks.Count > 0)
            {
                foreach (var item in bookmarks)
                {
                    Bookmark newAddedBookmark = ConvertFirefoxDBBookmarkToBookmark(insertedBookmarks, addedBookmark, item);
                    if (newAddedBookmark.IsFolder)
                    {
                        RecusiveReadDbBookmark(insertedBookmarks, firefoxDbReader, newAddedBookmark, item.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Converts one database entry, links it to the given parent with a fresh key and appends
        /// it to insertedBookmarks. It returns the new Bookmark so the callers can recurse under
        /// it.
        /// </summary>
        private Bookmark ConvertFirefoxDBBookmarkToBookmark(List<Bookmark> insertedBookmarks, Bookmark fireFoxBookmarkRoot, FirefoxDBBookmark item)
        {
            Bookmark addedBookmark = new Bookmark();
            addedBookmark.Key = Bookmark.GetBookmarkKey();
            addedBookmark.Name = item.Name;
            addedBookmark.IsFolder = item.IsFolder;
            List<string> parentKeys = new List<string>();
            parentKeys.Add(fireFoxBookmarkRoot.Key);
            addedBookmark.ParentKeys = parentKeys;
            // Only a non-empty URL is copied, so folders keep Bookmark's default Url.
            if (!string.IsNullOrEmpty(item.Url))
            {
                addedBookmark.Url = item.Url;
            }
            insertedBookmarks.Add(addedBookmark);
            return addedBookmark;
        }

        /// <summary>
        /// Returns the root followed by everything under the favorites folder. It is never null,
        /// even when no shortcuts are found.
        /// </summary>
        private List<Bookmark> CreateIEBookmarks(Bookmark root)
        {
            List<Bookmark> bookmarks = new List<Bookmark>();
            bookmarks.Add(root);

            RecusiveFolder(_ieFavoriteFolder, bookmarks, root);
            return bookmarks;
        }

        /// <summary>
        /// Walks one directory level under the given parent. Files come first, then subdirectories,
        /// each recursed into. A file becomes a bookmark only if ReadIEShotCutUrl extracts a URL,
        /// so other files are dropped. Every subdirectory becomes a folder entry, even an empty
        /// one.
        /// </summary>
        private void RecusiveFolder(string path, List<Bookmark> bookmarks, Bookmark root)
        {
            string[] patten = Directory.GetDirectories(path);
            string[] files = Directory.GetFiles(path);

            if (files != null && files.Length > 0)
            {
                foreach (var item in files)
                {
                    Bookmark addedBookmark = new Bookmark();
                    addedBookmark.Key = Bookmark.GetBookmarkKey();
                    addedBookmark.IsFolder = false;
                    List<string> parentKeys = new List<string>();
                    parentKeys.Add(root.Key);
                    addedBookmark.ParentKeys = parentKeys;

                    FileInfo finfo = new FileInfo(item);
                    // The bookmark name is the file name without its extension, e.g. "News.url"
                    // becomes "News".
                    addedBookmark.Name = Path.GetFileNameWithoutExtension(finfo.Name);
                    addedBookmark.Url = ReadIEShotCutUrl(item);
                    if (!string.IsNullOrEmpty(addedBookmark.Url))
                    {
                        bookmarks.Add(addedBookmark);
                    }

                }
            }
            if (patten != null && patten.Length > 0)
            {
                foreach (var item in patten)
                {
                    Bookmark addedBookmark = new Bookmark();
                    addedBookmark.Key = Bookmark.GetBookmarkKey();
                    addedBookmark.IsFolder = true;
                    List<string> parentKeys = new List<string>();
                    parentKeys.Add(root.Key);
                    addedBookmark.ParentKeys = parentKeys;

                    DirectoryInfo dinfo = new DirectoryInfo(item);
                    addedBookmark.Name = dinfo.Name;
                    bookmarks.Add(addedBookmark);
                    RecusiveFolder(item, bookmarks, addedBookmark);

                }
            }
        }

        /// <summary>
        /// Pulls a URL from a *.url shortcut. A BASEURL line right after a [DEFAULT] header wins.
        /// Otherwise it uses the URL= line right after [InternetShortcut]. It returns an empty
        /// string when neither is found or an IOException occurs.
        /// </summary>
        private string ReadIEShotCutUrl(string item)
        {
            //读取ie收藏中的 (*.url)的文件类型
            string url = "";
            string secondline = "";
            try
            {
                using (StreamReader sr = new StreamReader(item))
                {
                    // A single blank leading line is skipped; two blank lines leave firstLine
                    // empty and the method returns "".
                    firstLine = sr.ReadLine();
                    if (string.IsNullOrEmpty(firstLine))
                    {
                        firstLine = sr.ReadLine();
                    }
                    if (!string.IsNullOrEmpty(firstLine))
                    {
                        bool isDefaultType = false;
                        if (firstLine.ToUpper() == "[DEFAULT]")
                        {
                            isDefaultType = true;
                        }
                        else if (firstLine != "[InternetShortcut]" && ExcuteVerify(sr))
                        {
                            isDefaultType = true;
                        }
                        if (isDefaultType)
                        {
                            secondline = sr.ReadLine();
                            if (secondline == null)
                            {
                                return "";
                            }
                            // The Contains check is case-sensitive, but the key is compared
                            // upper-cased. So "BASEURL=x" passes, while "baseurl=x" fails at
                            // Contains.
                            if (secondline.Contains("URL"))
                            {
                                // Splitting into at most two parts keeps '=' inside the value, so
                                // "BASEURL=page?a=b" gives "page?a=b".
                                string[] urlArr = secondline.Split(new char[] { '=' }, 2);
                                if (urlArr != null && urlArr.Length > 1 && urlArr[0].ToUpper() == "BASEURL")
                                {
                                    url = urlArr[1];
                                }
                            }
                        }

                        // This fallback also runs after a [DEFAULT] section that had no BASEURL
                        // line. It resumes from the current stream position and the current
                        // firstLine.
                        if (string.IsNullOrEmpty(url))
                        {
                            //格式:[InternetShortcut]
                            //URL = http://http://www.w3.org/
                            while (firstLine != "[InternetShortcut]")
                            {
                                firstLine = "";
                                firstLine = sr.ReadLine();

                                if (string.IsNullOrEmpty(firstLine))
                                {
                                    break;
                                }
                            }
                            if (firstLine == "[InternetShortcut]")
                            {
                                // Only the line directly after the header is checked. For
                                // "[InternetShortcut]" then "URL=page?a=b", the result is
                                // "page?a=b", and a URL line further down is ignored.
                                secondline = sr.ReadLine();
                                if (secondline == null)
                                {
                                    return "";
                                }
                                string[] urlArr = secondline.Split(new char[] { '=' }, 2);
                                if (urlArr != null && urlArr.Length > 1 && urlArr[0].ToUpper() == "URL")
                                {
                                    url = urlArr[1];
                                }
                            }
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("read ie favorite error:" + ex.Message.ToString());
            }
            return url;
        }

        /// <summary>
        /// Always returns true. It consumes one line through GetURLParentNode, plus a second if the
        /// first was neither a section header nor end of file. firstLine is left holding the last
        /// line read.
        /// </summary>
        public bool ExcuteVerify(StreamReader sr)
        {

            if (GetURLParentNode(sr))
            {
                GetURLParentNode(sr);

            }
            return true;
        }

        /// <summary>
        /// Reads the next line into the shared firstLine. Returns false at end of stream or on a
        /// "[DEFAULT]" (any case) or "[InternetShortcut]" header, and true for any other line.
        /// </summary>
        private bool GetURLParentNode(StreamReader sr)
        {
            bool breading = true;
            firstLine = sr.ReadLine();

            if (firstLine == null)
            {
                return false;
            }
            else
            {
                if (firstLine.ToUpper() == "[DEFAULT]" || firstLine == "[InternetShortcut]")
                {
                    breading = false;
                }
            }
            return breading;
        }
    }
}
