namespace SyncLibrary
{
	/// <summary>
	/// the type of extract
	/// </summary>
	public enum ExtractType
	{
		/// <summary>
		/// extract iTunes CDB
		/// </summary>
		iTunesCDB = 0,
		/// <summary>
		/// extract media library
		/// </summary>
		MediaLibrary = 1,
		/// <summary>
		/// extract photo
		/// </summary>
		PhotoData = 2,
		/// <summary>
		/// extract books
		/// </summary>
		Books = 3,
	}
}
