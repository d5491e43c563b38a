namespace SyncLibrary
{
	/// <summary>
	/// the tpye of export media
	/// </summary>
	public enum ExportTypeEnum
	{
		/// <summary>
		/// export tracks
		/// </summary>
		Tracks = 1,
		/// <summary>
		/// export the SinglePlaylist
		/// </summary>
		SinglePlaylist = 2,
		/// <summary>
		/// export all files,include playlists
		/// </summary>
		Rebuild = 3,
	}
}
