using System;

namespace SyncLibrary.Parsers.PlayCounts
{
    /// <summary>
    /// Plays and rating of one track since the last sync: one record of the device's Play Counts
    /// file, or one row of its play statistics table.
    /// </summary>
    public class Entry
    {
        public string PersistentID { get; set; }

        public int PlayCount { get; set; }

        public DateTime DateLastPlayed { get; set; }

        public int Rating { get; set; }
    }
}
