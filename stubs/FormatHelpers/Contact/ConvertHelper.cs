// Stands in for the absent FormatHelpers library: turns SqliteDAO contact details into the
// SyncLibrary contact values that VCFHelper and CSVHelper write.
using System;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using SyncLibrary.Parsers.Information;

namespace FormatHelpers.Contact
{
    public class ConvertHelper
    {
        private static ConvertHelper _instance;

        public static ConvertHelper GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ConvertHelper();
            }
            return _instance;
        }

        public ContactKeyValueEntity CreateKeyValueEntity_1(int index, ContactDetailModel item, ContactContentType type)
        {
            ContactKeyValueEntity entity = new ContactKeyValueEntity { Value = item.Value };
            Fill(entity, index, item, type);
            return entity;
        }

        public ContactIMEntity CreateIMEntity_1(int index, ContactDetailModel item, ContactContentType type)
        {
            ContactIMEntity entity = new ContactIMEntity { Service = item.Service, User = item.Value };
            Fill(entity, index, item, type);
            return entity;
        }

        public ContactDateEntity CreateDateEntity_1(int index, ContactDetailModel item, ContactContentType type)
        {
            ContactDateEntity entity = new ContactDateEntity { Value = item.Date == 0 ? (DateTime?)null : CommonTool.GetDateTimeFromTimeStamp2001(item.Date) };
            Fill(entity, index, item, type);
            return entity;
        }

        public ContactAddressEntity CreateAddressEntity_1(int index, ContactDetailModel item, ContactContentType type)
        {
            ContactAddressEntity entity = new ContactAddressEntity
            {
                Street = item.Street,
                City = item.City,
                State = item.State,
                PostalCode = item.PotalCode,
                Country = item.Country
            };
            Fill(entity, index, item, type);
            return entity;
        }

        /// <summary>
        /// The label keeps the device's "_$!&lt;Mobile&gt;!$_" form in Label and its plain word in Type.
        /// </summary>
        private static void Fill(ContactValueEntity entity, int index, ContactDetailModel item, ContactContentType type)
        {
            entity.Key = index.ToString();
            entity.Label = item.Label;
            entity.Type = string.IsNullOrEmpty(item.Label) ? "" : item.Label.Replace("_$!<", "").Replace(">!$_", "");
            switch (type)
            {
                case ContactContentType.PhoneNumber: entity.ContactCategory = ContactInfoCategoryEnum.phone; entity.RecordEntityName = "com.apple.contacts.Phone Number"; break;
                case ContactContentType.Email: entity.ContactCategory = ContactInfoCategoryEnum.email; entity.RecordEntityName = "com.apple.contacts.Email Address"; break;
                case ContactContentType.Address: entity.ContactCategory = ContactInfoCategoryEnum.address; entity.RecordEntityName = "com.apple.contacts.Street Address"; break;
                case ContactContentType.Date: entity.ContactCategory = ContactInfoCategoryEnum.date; entity.RecordEntityName = "com.apple.contacts.Date"; break;
                case ContactContentType.IM: entity.ContactCategory = ContactInfoCategoryEnum.im; entity.RecordEntityName = "com.apple.contacts.IM"; break;
                case ContactContentType.Url: entity.ContactCategory = ContactInfoCategoryEnum.url; entity.RecordEntityName = "com.apple.contacts.URL"; break;
                case ContactContentType.RelatedName: entity.ContactCategory = ContactInfoCategoryEnum.relatedname; entity.RecordEntityName = "com.apple.contacts.Related Name"; break;
            }
        }
    }
}
