namespace SyncLibrary.Parsers.iTunesDB
{
	/// <summary>
	/// Some values are sums of others. For example 6 = Video (2) + Podcast (4), and 96 = MusicVideo
	/// (32) + TVShow (64).
	/// </summary>
	public enum MediaType
	{
		AudioAndVideo = 0,
		Audio = 1,
		Video = 2,
		Podcast = 4,
		VideoPodcast = 6,
		Audiobook = 8,
		MusicVideo = 32,
		TVShow = 64,
		TVAndMusic = 96,
		Ringtone = 16384,
		Books = 4194304,
		iTunesUGroup = 2097152,
		iTunesU = 2097153,
		iTunesUVideo = 2097154,
		PDFBooks = 8388608,
		VoiceMemo = 1048577,
		Photo = 1048578,
		PhotoVideo = 1048579,
		App = 1048580,
		HomeVideo = 1024,
		// Names the program's views give some of the values above.
		Movie = Video,
		PodcastVideo = VideoPodcast,
		AudioBook = Audiobook,
		MusicVideos = MusicVideo,
		Ringtones = Ringtone,
		Voice = VoiceMemo,
		/// <summary>The name the book views give PDFBooks.</summary>
		Unknow3 = PDFBooks,
		// Kinds the program's views count apart; no value for them is known in the database, so
		// they stand outside its flags and no track read from it carries them.
		PurchasedMusic = -1,
		HDVideoRental = -2,
		Movie2 = -3,
		PodcastRental = -4,
		TVShow2 = -5,
		PurchasedTVShowSeason = -6,
		ITunesU_LectureInstallment = -7,
	}
}
