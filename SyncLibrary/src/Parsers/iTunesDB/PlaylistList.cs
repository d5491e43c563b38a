/*
 * Keeps the media database's playlists in a data-bound list and finds them by a linear scan.
 */
using System.ComponentModel;
using SyncLibrary.Databinding;

namespace SyncLibrary.Parsers.iTunesDB
{
    /// <summary>
    /// The playlists of the media database.
    /// </summary>
    public class PlaylistList
    {
        private DataBoundList<Playlist> _bindingList = new DataBoundList<Playlist>();

        public DataBoundList<Playlist> BindingList
        {
            get { return _bindingList; }
        }

        public Playlist GetPlaylistById(long id)
        {
            foreach (Playlist playlist in _bindingList)
            {
                if (playlist.Id == id)
                {
                    return playlist;
                }
            }
            return null;
        }

        public Playlist GetPlaylistByName(string name)
        {
            foreach (Playlist playlist in _bindingList)
            {
                // Exact, case-sensitive match; the first playlist with that name wins.
                if (playlist.Name == name)
                {
                    return playlist;
                }
            }
            return null;
        }

        /// <summary>
        /// There is no check for an existing id or name, so duplicates can be added.
        /// </summary>
        public Playlist Add(long id, string name)
        {
            Playlist playlist = new Playlist(id, name);
            _bindingList.Add(playlist);
            return playlist;
        }
    }
}
