namespace SyncLibrary.Parsers.SyncPlaylist
{
	/// <summary>
	/// Interface for syncing playlists to the device
	/// </summary>
	public interface ISyncPlaylistToCDB
	{
		/// <summary>
		/// Syncs the playlists to the iPod/iPhone
		/// </summary>
		void StartSync();

		/// <summary>
		/// Deletes all files that may have been copied to the device and are not registered in the database
		/// </summary>
		void CleanUp();
	}
}
