// Stands in for the absent FormatHelpers library: writes contacts in the CSV layouts Google
// Contacts and Outlook import.
using System;
using System.Collections.Generic;
using System.Linq;
using SyncLibrary.Parsers.Information;

namespace FormatHelpers.Contact
{
    public class CSVHelper
    {
        private CSVType _csvType;
        private int _phoneCount;
        private int _emailCount;
        private int _addressCount;

        /// <summary>
        /// The Google layout has as many phone, e-mail and address columns as the fullest contact
        /// of the list needs.
        /// </summary>
        public CSVHelper(CSVType csvType, List<ContactEntity> contactList)
        {
            _csvType = csvType;
            if (contactList != null && contactList.Count > 0)
            {
                _phoneCount = contactList.Max(c => c.PhoneNumberList.Count);
                _emailCount = contactList.Max(c => c.EmailAddressList.Count);
                _addressCount = contactList.Max(c => c.AddressLit.Count);
            }
        }

        public string CreateHead()
        {
            List<string> head = new List<string>();
            if (_csvType == CSVType.Outlook)
            {
                head.AddRange(new[] { "First Name", "Middle Name", "Last Name", "Title", "Suffix", "Nickname", "Company", "Department", "Job Title", "Birthday",
                    "E-mail Address", "E-mail 2 Address", "E-mail 3 Address", "Mobile Phone", "Home Phone", "Business Phone", "Other Phone",
                    "Home Street", "Home City", "Home State", "Home Postal Code", "Home Country/Region", "Web Page", "Notes" });
            }
            else
            {
                head.AddRange(new[] { "Name", "Given Name", "Additional Name", "Family Name", "Name Prefix", "Name Suffix", "Nickname", "Birthday", "Notes",
                    "Organization 1 - Name", "Organization 1 - Title", "Organization 1 - Department" });
                for (int i = 1; i <= _emailCount; i++)
                {
                    head.Add(string.Format("E-mail {0} - Type", i));
                    head.Add(string.Format("E-mail {0} - Value", i));
                }
                for (int i = 1; i <= _phoneCount; i++)
                {
                    head.Add(string.Format("Phone {0} - Type", i));
                    head.Add(string.Format("Phone {0} - Value", i));
                }
                for (int i = 1; i <= _addressCount; i++)
                {
                    foreach (string part in new[] { "Type", "Street", "City", "Region", "Postal Code", "Country" })
                    {
                        head.Add(string.Format("Address {0} - {1}", i, part));
                    }
                }
            }
            return string.Join(",", head.Select(Quote));
        }

        public string CreateOneContent(ContactEntity contact)
        {
            List<string> row = new List<string>();
            string birthday = contact.Birthday.HasValue ? contact.Birthday.Value.ToString("yyyy-MM-dd") : "";
            if (_csvType == CSVType.Outlook)
            {
                row.AddRange(new[] { contact.FirstName, contact.MiddleName, contact.LastName, contact.Prefix, contact.Suffix, contact.Nickname,
                    contact.CompanyName, contact.Department, contact.JobTitle, birthday });
                for (int i = 0; i < 3; i++)
                {
                    row.Add(i < contact.EmailAddressList.Count ? contact.EmailAddressList[i].Value : "");
                }
                // Phones go to the column their label names; the rest to Other Phone.
                string[] phones = new string[4];
                foreach (ContactKeyValueEntity phone in contact.PhoneNumberList)
                {
                    string type = (phone.Type ?? "").ToLower();
                    int column = type.Contains("mobile") || type.Contains("iphone") ? 0 : type.Contains("home") ? 1 : type.Contains("work") ? 2 : 3;
                    phones[column] = string.IsNullOrEmpty(phones[column]) ? phone.Value : phones[column] + " " + phone.Value;
                }
                row.AddRange(phones);
                ContactAddressEntity address = contact.AddressLit.FirstOrDefault();
                row.AddRange(address == null ? new string[5] : new[] { address.Street, address.City, address.State, address.PostalCode, address.Country });
                row.Add(contact.UrlList.Count > 0 ? contact.UrlList[0].Value : "");
                row.Add(contact.Notes);
            }
            else
            {
                string name = string.Join(" ", new[] { contact.FirstName, contact.MiddleName, contact.LastName }.Where(n => !string.IsNullOrEmpty(n)));
                row.AddRange(new[] { name, contact.FirstName, contact.MiddleName, contact.LastName, contact.Prefix, contact.Suffix, contact.Nickname, birthday, contact.Notes,
                    contact.CompanyName, contact.JobTitle, contact.Department });
                for (int i = 0; i < _emailCount; i++)
                {
                    row.Add(i < contact.EmailAddressList.Count ? contact.EmailAddressList[i].Type : "");
                    row.Add(i < contact.EmailAddressList.Count ? contact.EmailAddressList[i].Value : "");
                }
                for (int i = 0; i < _phoneCount; i++)
                {
                    row.Add(i < contact.PhoneNumberList.Count ? contact.PhoneNumberList[i].Type : "");
                    row.Add(i < contact.PhoneNumberList.Count ? contact.PhoneNumberList[i].Value : "");
                }
                for (int i = 0; i < _addressCount; i++)
                {
                    ContactAddressEntity address = i < contact.AddressLit.Count ? contact.AddressLit[i] : null;
                    row.AddRange(address == null ? new string[6] : new[] { address.Type, address.Street, address.City, address.State, address.PostalCode, address.Country });
                }
            }
            return string.Join(",", row.Select(Quote));
        }

        /// <summary>
        /// A field with a comma, quote or line break is quoted, its quotes doubled.
        /// </summary>
        private static string Quote(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }
    }
}
