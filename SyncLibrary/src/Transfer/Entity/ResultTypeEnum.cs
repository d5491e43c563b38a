/*
 * Transfer results with the same names and values as SyncLibrary.ResultTypeEnum, but a separate
 * type that needs a cast to convert.
 */
namespace SyncLibrary.Transfer.Entity
{
	public enum ResultTypeEnum
	{
		Success = 0,
		Failed = 1,
		Ignore = 2,
		Error = 3,
		Exist = 4,
		NotExist = 5,
	}
}
