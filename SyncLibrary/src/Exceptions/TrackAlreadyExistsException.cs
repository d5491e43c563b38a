/*
 * Raised for a duplicate track. It hands the catcher the Track already on the device through the
 * read-only ExistingTrack, alongside the usual message key and parameters.
 */
using SyncLibrary.Parsers.iTunesDB;

namespace SyncLibrary.Exceptions
{
    public class TrackAlreadyExistsException : BaseCalrivioTransLibException
    {
        private Track _existingTrack;

        public TrackAlreadyExistsException(string messageId, Track existingTrack, params string[] msgParas) : base(messageId, msgParas)
        {
            Category = "This track already exists on your iPod";
            this._existingTrack = existingTrack;
        }

        public Track ExistingTrack
        {
            get { return _existingTrack; }
        }
    }
}
