// SyncLibrary's kinds of the program's media and data nodes (its callers name the namespace
// CalrivioPodLib.CommonEnum): which media, data or Android item a page, an import or a delete is
// about. Its names are read back with ToString(), so they stay as the callers write them.
namespace SyncLibrary.CommonEnum
{
    public enum Nodes
    {
        NODE_BASE,
        MEDIA_LIBRARY,
        iTunes_Control,
        Music,
        Song,
        Audio,
        PurchaseMusic,
        CloudMusic,
        Playlists,
        Movies,
        MovieRent,
        MusicVideos,
        HomeVideo,
        PrivateVedios,
        TVShow,
        TVShows,
        Podcasts,
        PodcastRent,
        iTunesU,
        iTunes_YU,
        AudioBooks,
        Books,
        RingTones,
        VoiceMemos,
        PhotoLibrary,
        PhotoVideo,
        Apps,
        Apk,
        Document,
        Compressed,
        Android,
        AndroidDataExchange,
        AndroidMarketing
    }

    /// <summary>The media kinds of a track being imported, as its DBMediaType holds them.</summary>
    public static class TrackMediaType
    {
        public const Parsers.iTunesDB.MediaType Song = Parsers.iTunesDB.MediaType.Audio;
    }
}
