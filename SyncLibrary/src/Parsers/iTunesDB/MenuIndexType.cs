/*
 * Menu index kinds with fixed values that are not consecutive.
 */
namespace SyncLibrary.Parsers.iTunesDB
{
	internal enum MenuIndexType
	{
		Title = 3,
		Album_Track_Title = 4,
		Artist_Album_Track_Title = 5,
		Genre_Artist_Album_Track_Title = 7,
	}
}
