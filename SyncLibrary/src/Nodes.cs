/*
 * Sidebar entries are numbered from zero in declaration order, so inserting a member shifts the
 * value of every member after it and changes any stored integer.
 */
namespace SyncLibrary
{
	/// <summary>
	/// Sidebar Entry
	/// </summary>
	public enum Nodes
	{
		Category_Playlist,
		Category_AllMedia,
		Category_iBooks,
		Category_Movies,
		Category_Music,
		Category_MusicVideo,
		Category_HomeVideo,
		Category_PhotoVideo,
		Category_PodCasts,
		Category_Ringtone,
		Category_TVShow,
		Category_VoiceMemos,
		Category_Audiobook,
		Category_FileSystem,
		Category_Applications,
		Category_iTunesLib,
		Category_iTunesU,
		Category_Storage,
		Category_Photos,
		Category_Bookmark,
		Category_Note,
		Category_Contact,
		Category_Calendar,
	}
}
