/*
 * Holds one bookmark row as a node in a tree: its own fields, a Parent link and a Position, and
 * two child collections, Children for child objects and ChildrenKeys for string keys. Nothing here
 * keeps these in step. ChildrenCount, Children.Count and ChildrenKeys.Count can disagree unless
 * the code that fills the node sets all three.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model {
    public class BookmarkModel:DataBaseModel {
        private int _rowId;
        public int RowId {
            get {
                return _rowId;
            }

            set {
                _rowId = value;
            }
        }

        private int _type;
        public int Type {
            get { return _type; }
            set { _type = value; }
        }

        private bool _isFolder = false;
        public bool IsFolder {
            get {
                return _isFolder;
            }

            set {
                _isFolder = value;
            }
        }

        private int _childrenCount = 0;
        public int ChildrenCount {
            get {
                return _childrenCount;
            }

            set {
                _childrenCount = value;
            }
        }

        private string _title = "";
        public string Title {
            get {
                return _title;
            }

            set {
                _title = value;
            }
        }

        private string _url = "";
        public string Url {
            get {
                return _url;
            }

            set {
                _url = value;
            }
        }

        private int _position = 0;
        public int Position {
            get {
                return _position;
            }
            set {
                _position = value;
            }
        }

        /// <summary>
        /// Starts at -1 rather than 0, so a node whose parent was never assigned can be told apart
        /// from one whose parent has id 0.
        /// </summary>
        private int _parent = -1;
        public int Parent {
            get {
                return _parent;
            }

            set {
                _parent = value;
            }
        }

        private List<string> _childrenKeys = new List<string>();
        public List<string> ChildrenKeys {
            get {
                return _childrenKeys;
            }

            set {
                _childrenKeys = value;
            }
        }

        /// <summary>
        /// Starts as an empty list, so callers can add to it or iterate it without a null check.
        /// The setter replaces the whole list, and a null assigned here is stored as is.
        /// </summary>
        private List<BookmarkModel> _children = new List<BookmarkModel>();
        public List<BookmarkModel> Children {
            get {
                return _children;
            }

            set {
                _children = value;
            }
        }

        private string dataGuid;
        public string DataGuid {
            get {
                return dataGuid;
            }
            set {
                dataGuid = value;
            }
        }

    }

}
