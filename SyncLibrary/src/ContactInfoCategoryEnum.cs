namespace SyncLibrary.Parsers.Information
{
	/// <summary>
	/// enumeration : ContactInfoCategoryEnum
	/// </summary>
	public enum ContactInfoCategoryEnum
	{
		/// <summary>
		///  default
		/// </summary>
		none = -1,
		/// <summary>
		/// phone type
		/// </summary>
		phone = 3,
		/// <summary>
		/// email type
		/// </summary>
		email = 4,
		/// <summary>
		/// RelatedName type
		/// </summary>
		relatedname = 23,
		/// <summary>
		/// IM type
		/// </summary>
		im = 13,
		/// <summary>
		/// URL type
		/// </summary>
		url = 22,
		/// <summary>
		/// Date type
		/// </summary>
		date = 12,
		/// <summary>
		/// Address type
		/// </summary>
		address = 5,
	}
}
