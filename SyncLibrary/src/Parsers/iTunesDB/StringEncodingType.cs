/*
 * String encodings with fixed values; Ascii is zero, so an unset value means Ascii.
 */
namespace SyncLibrary.Parsers.iTunesDB
{
	internal enum StringEncodingType
	{
		Ascii = 0,
		UTF8 = 1,
		Unicode = 2,
	}
}
