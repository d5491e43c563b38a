/*
 * Holds one book entry as a DataBaseModel subclass: artist, name, path, a long size and a size
 * string, each a plain get/set over its own field. Unlike most models here, the string fields
 * start as null, not empty.
 */
namespace SqliteDAO.Model.MediaModel
{
    public class BookDataModal:DataBaseModel
    {
        /// <summary>
        /// Only forwards to the base DataBaseModel constructor; no fields are set.
        /// </summary>
        public BookDataModal()
            : base()
        {

        }
        #region private property
        private string _booksArtist;
        private string _booksName;
        private string _booksPath;
        /// <summary>
        /// BooksSizeString and BooksSize are stored separately; setting one does not update the
        /// other.
        /// </summary>
        private string _booksSizeString;
        private long _booksSize;
        #endregion
        #region public property

        public string BooksArtist
        {
            get
            {
                return _booksArtist;
            }
            set
            {
                _booksArtist = value;
            }
        }


        public string BooksName
        {
            get
            {
                return _booksName;
            }
            set
            {
                _booksName = value;
            }
        }


        public string BooksPath
        {
            get
            {
                return _booksPath;
            }
            set
            {
                _booksPath = value;
            }
        }


        public string BooksSizeString
        {
            get
            {
                return _booksSizeString;
            }
            set
            {
                _booksSizeString = value;
            }
        }


        public long BooksSize
        {
            get
            {
                return _booksSize;
            }
            set
            {
                _booksSize = value;
            }
        }
        #endregion
    }
}
