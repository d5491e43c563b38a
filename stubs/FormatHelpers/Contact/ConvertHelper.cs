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
            Fill(entity, item);
            return entity;
        }

        public ContactIMEntity CreateIMEntity_1(int index, ContactDetailModel item, ContactContentType type)
        {
            ContactIMEntity entity = new ContactIMEntity { Service = item.Service, User = item.Value };
            Fill(entity, item);
            return entity;
        }

        public ContactDateEntity CreateDateEntity_1(int index, ContactDetailModel item, ContactContentType type)
        {
            ContactDateEntity entity = new ContactDateEntity { Value = item.Date == 0 ? (DateTime?)null : CommonTool.GetDateTimeFromTimeStamp2001(item.Date) };
            Fill(entity, item);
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
            Fill(entity, item);
            return entity;
        }

        /// <summary>
        /// The type the vCard and CSV writers print: the label's plain word, without the device's
        /// "_$!&lt;Mobile&gt;!$_" marks.
        /// </summary>
        private static void Fill(ContactValueEntity entity, ContactDetailModel item)
        {
            entity.Type = string.IsNullOrEmpty(item.Label) ? "" : item.Label.Replace("_$!<", "").Replace(">!$_", "");
        }
    }
}
