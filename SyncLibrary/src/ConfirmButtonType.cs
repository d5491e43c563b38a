namespace SyncLibrary
{
	/// <summary>
	/// enumeration : ConfirmButtonType
	/// </summary>
	public enum ConfirmButtonType
	{
		/// <summary>
		/// "ConfirmButtonType" InnerEnum  OkCancel
		/// </summary>
		OkCancel, 
		/// <summary>
		/// "ConfirmButtonType" InnerEnum  Ok
		/// </summary>
		Ok,
		/// <summary>
		/// "None" InnerEnum  None
		/// </summary>
		None
	}
}
