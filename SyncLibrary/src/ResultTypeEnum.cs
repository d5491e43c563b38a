namespace SyncLibrary
{
	/// <summary>
	/// Uses the same numbers as Transfer.Entity.ResultTypeEnum, so a cast between the two keeps its
	/// meaning only while the numbers match.
	/// </summary>
	public enum ResultTypeEnum
	{
		/// <summary>
		/// Transfer Success
		/// </summary>
		Success = 0,
		/// <summary>
		/// Transfer Failed
		/// </summary>
		Failed = 1,
		/// <summary>
		/// Ignore File
		/// </summary>
		Ignore = 2,
		/// <summary>
		/// Transfer Error
		/// </summary>
		Error = 3,
		/// <summary>
		/// the Data is Exist 
		/// </summary>
		Exist = 4,
		/// <summary>
		/// the Data is NotExist 
		/// </summary>
		NotExist = 5
	}
}
