/*
 * Section kinds of the track database; Unknown is 999, outside the range one to six.
 */
namespace SyncLibrary.Parsers.iTunesDB
{
	internal enum MHSDSectionType
	{
		Tracks = 1,
		Playlists = 2,
		PlaylistsV2 = 3,
		Albums = 4,
		Type5 = 5,
		Type6 = 6,
		Unknown = 999,
	}
}
