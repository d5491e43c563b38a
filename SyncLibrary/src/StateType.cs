namespace SyncLibrary
{
	/// <summary>
	/// the state type enumeration,indicating the transfer is success,failed or notSupport.
	/// </summary>
	public enum StateType
	{
		/// <summary>
		/// if the transfer or operation is success,state is Success
		/// </summary>
		Success,
		/// <summary>
		/// if the transfer or operation is faileid,state is Failed
		/// </summary>
		Failed,
		/// <summary>
		/// if the operation is not support,state is NotSupport
		/// </summary>
		NotSupport
	}
}
