/*
 * Keeps the database's tracks in one BindingList, exposed as is, so additions or removals through
 * it show in Count and in the searches. Both Find methods scan in list order and return the first
 * match or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SyncLibrary.Parsers.iTunesDB
{
    /// <summary>
    /// The tracks of the media database.
    /// </summary>
    public class TrackList
    {
        private BindingList<Track> _bindingList = new BindingList<Track>();

        public BindingList<Track> BindingList
        {
            get { return _bindingList; }
        }

        public int Count
        {
            get { return _bindingList.Count; }
        }

        public Track FindByDBId(long dbId)
        {
            foreach (Track track in _bindingList)
            {
                if (track.DBId == dbId)
                {
                    return track;
                }
            }
            return null;
        }

        internal Track FindById(uint id)
        {
            foreach (Track track in _bindingList)
            {
                if (track.Id == id)
                {
                    return track;
                }
            }
            return null;
        }

        public List<Track> FindAll(Predicate<Track> match)
        {
            // Copies the list first, so the returned List is separate and later changes to the
            // binding list don't alter it.
            return new List<Track>(_bindingList).FindAll(match);
        }
    }
}
