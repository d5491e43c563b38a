namespace SyncLibrary
{
	/// <summary>
	/// the type of import media
	/// </summary>
	public enum ImportType
	{
		/// <summary>
		/// import as Media type
		/// </summary>
		Media = 0,
		/// <summary>
		/// import as Photo type
		/// </summary>
		Photo = 1,
		/// <summary>
		/// import as Book type
		/// </summary>
		Book = 2,
		/// <summary>
		/// import as App type
		/// </summary>
		App = 3,
		/// <summary>
		/// import as Video type
		/// </summary>
		Video = 4
	}
}
