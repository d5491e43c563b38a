using System.Collections.Generic;
using IPhoneConnector;
using System.Data.SQLite;

namespace SyncLibrary.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// Base for the device database readers. Each subclass sets up one of the two connections in
    /// its constructor.
    /// </summary>
    public class SqliteTables
    {
        /// <summary>
        /// source for ipod
        /// </summary>
        protected IPhone _iPod;
        
        /// <summary>
        /// connection for dynamic file
        /// </summary>
        protected SQLiteConnection _dynamicConnection;
        
        /// <summary>
        /// connection for MediaLibrary Db file
        /// </summary>
        protected SQLiteConnection _mediaLibraryConnection;

        
        protected SQLiteCommand _selectCommand;

        /// <summary>
        /// construct with iPod 
        /// </summary>
        /// <param name="iPod"></param>
        public SqliteTables(IPhone iPod)
        {
            _iPod = iPod;
        }

        /// <summary>
        /// The base returns null rather than an empty list, so callers must check for null.
        /// </summary>
        public virtual List<Entry> GetPlayCoutsAndRating()
        {
            return null;
        }
    }
}
