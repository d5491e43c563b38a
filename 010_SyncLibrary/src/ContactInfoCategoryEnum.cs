namespace SyncLibrary
{
	/// <summary>
	/// enumeration : ContactInfoCategoryEnum
	/// </summary>
	internal enum ContactInfoCategoryEnum
	{
		/// <summary>
		///  default
		/// </summary>
		none = -1,
		/// <summary>
		/// phone type
		/// </summary>
		Contact_PhoneNumber = 3,
		/// <summary>
		/// email type
		/// </summary>
		Contact_EmailAddressNumber = 4,
		/// <summary>
		/// RelatedName type
		/// </summary>
		Contact_RelatedName = 23,
		/// <summary>
		/// IM type
		/// </summary>
		Contact_IM = 13,
		/// <summary>
		/// URL type
		/// </summary>
		Contact_URL = 22,
		/// <summary>
		/// Date type
		/// </summary>
		Contact_Date = 12,
		/// <summary>
		/// Address type
		/// </summary>
		Contact_StreetAddress = 5,
	}
}
