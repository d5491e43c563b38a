namespace SyncLibrary
{
	/// <summary>
	/// the type of contact operation
	/// </summary>
	public enum InformationOperationType
	{
		/// <summary>
		/// default(InformationOperationType) is Query (0), not none.
		/// </summary>
		none = -1,
		/// <summary>
		/// query information 
		/// </summary>
		Query = 0,
		/// <summary>
		/// insert information 
		/// </summary>
		Insert = 1,
		/// <summary>
		/// modify information 
		/// </summary>
		Modify = 2,
		/// <summary>
		/// delete information 
		/// </summary>
		Delete = 3
	}
}
