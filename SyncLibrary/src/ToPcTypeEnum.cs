namespace SyncLibrary
{
	/// <summary>
	/// the type of export to PC
	/// </summary>
	public enum ToPcTypeEnum
	{
		/// <summary>
		/// export Media
		/// </summary>
		ExportMedia = 0,
		/// <summary>
		/// export App
		/// </summary>
		ExportApp = 1,
		/// <summary>
		/// export iTunes Files
		/// </summary>
		ExportiTunes = 2
	}
}
