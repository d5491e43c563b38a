/*
 * Results of a compatibility check; Unknown is zero, so an unset field reads as Unknown.
 */
namespace SyncLibrary.Parsers
{
	public enum CompatibilityType
	{
		Unknown = 0,
		Compatible = 1,
		NotWritable = 2,
		SourceDoesntMatchOutput = 3,
		UnsupportedNewDeviceOrFirmware = 4,
	}
}
