using System.Collections.Generic;
using Newtonsoft.Json;

namespace AndroidTransfer.iCloud.Model
{
    /// <summary>
    /// One page of the iCloud contacts service ("contacts" plus the tokens the next page is asked with).
    /// </summary>
    public class ContactResponse
    {
        [JsonProperty("contacts")]
        public List<ContactModel> Contacts { get; set; }

        [JsonProperty("prefToken")]
        public string PrefToken { get; set; }

        [JsonProperty("syncToken")]
        public string SyncToken { get; set; }

        /// <summary>
        /// The ids of every contact of the account, so its length is the total to load.
        /// </summary>
        public List<string> contactsOrder { get; set; }
    }

    /// <summary>
    /// One contact as the iCloud contacts service sends it.
    /// </summary>
    public class ContactModel
    {
        [JsonProperty("contactId")]
        public string ContactId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        [JsonProperty("jobTitle")]
        public string JobTitle { get; set; }

        [JsonProperty("nickName")]
        public string NickName { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("phones")]
        public List<PhoneModel> Phones { get; set; }

        [JsonProperty("emailAddresses")]
        public List<EmailsModel> Emails { get; set; }

        [JsonProperty("streetAddresses")]
        public List<StreetAddressesModel> StreetAddresses { get; set; }

        [JsonProperty("urls")]
        public List<URLsModel> URLs { get; set; }

        [JsonProperty("relatedNames")]
        public List<RelatedNames> RelatedNamesData { get; set; }

        [JsonProperty("IMs")]
        public List<IMsModel> IMsModels { get; set; }

        [JsonProperty("dates")]
        public List<ContactDates> Dates { get; set; }

        [JsonProperty("photo")]
        public ContactPhoto ContactPhotoData { get; set; }
    }

    /// <summary>
    /// Where the contact's picture can be downloaded.
    /// </summary>
    public class ContactPhoto
    {
        public string url { get; set; }
    }

    /// <summary>
    /// A labelled text field of a contact (phone, e-mail, URL, related name).
    /// </summary>
    public class ContactLabelField
    {
        [JsonProperty("label")]
        public string LabelText { get; set; }

        [JsonProperty("field")]
        public string FieldText { get; set; }
    }

    public class PhoneModel : ContactLabelField
    {
    }

    public class EmailsModel : ContactLabelField
    {
    }

    public class URLsModel : ContactLabelField
    {
    }

    public class RelatedNames : ContactLabelField
    {
    }

    public class ContactDates : ContactLabelField
    {
    }

    public class StreetAddressesModel
    {
        [JsonProperty("label")]
        public string LabelText { get; set; }

        [JsonProperty("field")]
        public StreetAddressField Fields { get; set; }
    }

    public class StreetAddressField
    {
        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }

    public class IMsModel
    {
        [JsonProperty("label")]
        public string LabelText { get; set; }

        [JsonProperty("field")]
        public IMField Fields { get; set; }
    }

    public class IMField
    {
        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("IMService")]
        public string IMServiceData { get; set; }
    }
}
