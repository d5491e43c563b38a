/*
 * Lists the files in the device's /Purchases folder and turns the media files among them into
 * tracks. GetPurchases asks the device once and fills a PurchasesInfo. PurchasesTracks then builds
 * new Track objects from that list on every read, so nothing is cached and any change to Files
 * shows up on the next read.
 */
using System.Collections.Generic;
using System.IO;
using IPhoneConnector;
using SyncLibrary.DataTypes;
using SyncLibrary.Parsers.iTunesDB;

namespace SyncLibrary.Parsers.Purchases
{
    /// <summary>
    /// Items bought on the device and not yet copied to a computer: the files of its Purchases
    /// folder.
    /// </summary>
    public class PurchasesInfo
    {
        /// <summary>
        /// Filled only by GetPurchases. It stays empty when the device has no Purchases folder or
        /// lists no files.
        /// </summary>
        private List<IPhoneFileInfo> _files = new List<IPhoneFileInfo>();

        public List<IPhoneFileInfo> Files
        {
            get { return _files; }
        }

        /// <summary>The media files among them as tracks: videos (.m4v, .mp4, .mov) as Video, the rest as Audio.</summary>
        public List<Track> PurchasesTracks
        {
            get
            {
                List<Track> tracks = new List<Track>();
                foreach (IPhoneFileInfo file in _files)
                {
                    // Lower-cased so that "Song.M4A" matches too. A file with any other extension,
                    // or with none, is skipped.
                    string extension = Path.GetExtension(file.Name).ToLowerInvariant();
                    if (extension != ".m4a" && extension != ".m4p" && extension != ".mp3" && extension != ".m4b"
                        && extension != ".m4v" && extension != ".mp4" && extension != ".mov")
                    {
                        continue;
                    }
                    Track track = new Track();
                    track.Title = Path.GetFileNameWithoutExtension(file.Name);
                    // Written in the database's colon form. "x.m4a" gives ":Purchases:x.m4a",
                    // which Track.AvailablePath turns back into "/Purchases/x.m4a".
                    track.FilePath = (PurchaseOperation.PurchasesPath + "/" + file.Name).Replace('/', ':');
                    track.FileSize = new IPodTrackSize((uint)file.Size);
                    track.MediaType = extension == ".m4v" || extension == ".mp4" || extension == ".mov" ? MediaType.Video : MediaType.Audio;
                    track.IsPurchaseFile = true;
                    tracks.Add(track);
                }
                return tracks;
            }
        }
    }

    public class PurchaseOperation
    {
        internal const string PurchasesPath = "/Purchases";

        private IPhone _iPod;

        public PurchaseOperation(IPhone iPod)
        {
            _iPod = iPod;
        }

        public PurchasesInfo GetPurchases()
        {
            PurchasesInfo purchases = new PurchasesInfo();
            if (_iPod.ItemExists(PurchasesPath))
            {
                List<IPhoneFileInfo> files = _iPod.GetItemsInDirectory(PurchasesPath, DirectoryItems.Files);
                // A null listing is treated like an empty folder.
                if (files != null)
                {
                    purchases.Files.AddRange(files);
                }
            }
            return purchases;
        }
    }
}
