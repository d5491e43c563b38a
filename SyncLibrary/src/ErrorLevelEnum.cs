/*
 * Message severity levels, numbered from 1, so zero matches none of them.
 */
namespace SyncLibrary.CommonEnum
{
	public enum ErrorLevelEnum
	{
		Error = 1,
		Remind = 2,
		Confrim = 3,
	}
}
