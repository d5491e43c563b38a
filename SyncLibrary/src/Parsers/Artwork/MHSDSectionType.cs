/*
 * Section kinds of the artwork database, with fixed values one through three.
 */
namespace SyncLibrary.Parsers.Artwork
{
	internal enum MHSDSectionType
	{
		Images = 1,
		Albums = 2,
		Files = 3,
	}
}
