/*
 * Transfer directions; Unknown is zero, so a default value reads as Unknown.
 */
namespace SyncLibrary.Transfer.MediaTrans
{
	public enum TransTypeEnum
	{
		Unknown = 0,
		Import = 1,
		Export = 2,
		ToDevice = 3,
	}
}
