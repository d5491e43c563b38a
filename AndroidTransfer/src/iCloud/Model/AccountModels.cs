using System.Collections.Generic;

namespace AndroidTransfer.iCloud.Model
{
    /// <summary>
    /// The answer of the sign-in: the account (dsInfo) and the web services it may use, by name
    /// ("contacts", "calendar", "ckdatabasews" ...).
    /// </summary>
    public class iCloudLoginResponse
    {
        public DsInfoModel dsInfo { get; set; }

        public DsInfoModel dsInfoModel
        {
            get { return dsInfo; }
        }

        public Dictionary<string, WebServiceModel> webservices { get; set; }
    }

    public class DsInfoModel
    {
        public string dsid { get; set; }
        public string appleId { get; set; }
        public string fullName { get; set; }
    }

    public class WebServiceModel
    {
        public string url { get; set; }
        public string status { get; set; }
    }

    /// <summary>The account's own card ("me" card) of the contacts service.</summary>
    public class AccountModel
    {
        public List<ContactsModel> contacts { get; set; }
    }

    public class ContactsModel
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public ContactPhoto photo { get; set; }
    }
}
