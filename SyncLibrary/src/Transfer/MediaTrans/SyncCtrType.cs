/*
 * Sync control kinds with fixed values; None is -1, and the rest run from zero to ten, declared
 * out of numeric order.
 */
namespace SyncLibrary.Transfer.MediaTrans
{
	public enum SyncCtrType
	{
		None = -1,
		AddFile = 0,
		Playlists = 4,
		DelFile = 1,
		Other = 2,
		Refresh = 3,
		Add = 5,
		Modify = 6,
		Delete = 7,
		PhotoStreamReady = 8,
		PhotoStreamList = 9,
		Manual = 10,
	}
}
