/*
 * Groups an app's key, name, icon bytes and selection state with the list of AppFileModel entries
 * that belong to it; every member is a plain get/set with no checks.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    public class AppModel
    {
        /// <summary>
        /// Nullable, so selection can be true, false or null; it starts true.
        /// </summary>
        private bool? _isSelected = true;
        public bool? IsSelected { get { return _isSelected; } set { _isSelected = value; } }

        private string _appkey = "";
        public string Appkey { get { return _appkey; } set { _appkey = value; } }

        private string _appName = "";
        public string AppName { get { return _appName; } set { _appName = value; } }

        private byte[] _appIcon;
        public byte[] AppIcon { get { return _appIcon; } set { _appIcon = value; } }

        /// <summary>
        /// Starts as an empty list, so a fresh instance can take files without a null check until a
        /// setter assigns null.
        /// </summary>
        private List<AppFileModel> _filesList = new List<AppFileModel>();
        public List<AppFileModel> FilesList { get { return _filesList; } set { _filesList = value; } }
    }
}
