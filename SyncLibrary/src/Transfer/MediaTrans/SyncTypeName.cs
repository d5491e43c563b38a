/*
 * Kinds of sync data, given explicit values from zero to eight in declaration order.
 */
namespace SyncLibrary.Transfer.MediaTrans
{
	public enum SyncTypeName
	{
		DataclassAnchors = 0,
		Keybag = 1,
		Media = 2,
		Ringtone = 3,
		VoiceMemo = 4,
		Book = 5,
		Photo = 6,
		PhotoVideo = 7,
		Application = 8,
	}
}
