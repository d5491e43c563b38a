namespace SyncLibrary.Parsers.iTunesDB
{
	/// <summary>
	/// Small is 0, so an unset value reads as Small.
	/// </summary>
	public enum ArtworkFormat
	{
		Small = 0,
		SmallMedium = 1,
		Medium = 2,
		Large = 3,
		/// <summary>The largest artwork file the device stores.</summary>
		PNG = 4,
	}
}
