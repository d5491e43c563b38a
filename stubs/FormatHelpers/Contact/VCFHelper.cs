// Stands in for the absent FormatHelpers library: writes a contact as a vCard 3.0.
using System;
using System.Collections.Generic;
using SyncLibrary.Parsers.Information;

namespace FormatHelpers.Contact
{
    public class VCFHelper
    {
        /// <summary>
        /// The lines of one vCard; null when there is no contact.
        /// </summary>
        public List<string> CreateOneVcfData(ContactEntity contact)
        {
            if (contact == null)
            {
                return null;
            }
            List<string> lines = new List<string>();
            lines.Add("BEGIN:VCARD");
            lines.Add("VERSION:3.0");
            lines.Add(string.Format("N:{0};{1};{2};{3};{4}", Escape(contact.LastName), Escape(contact.FirstName), Escape(contact.MiddleName), Escape(contact.Prefix), Escape(contact.Suffix)));
            string fullName = string.Join(" ", new[] { contact.FirstName, contact.MiddleName, contact.LastName }).Trim();
            while (fullName.Contains("  "))
            {
                fullName = fullName.Replace("  ", " ");
            }
            lines.Add("FN:" + Escape(string.IsNullOrEmpty(fullName) ? contact.CompanyName : fullName));
            AddLine(lines, "NICKNAME", contact.Nickname);
            if (!string.IsNullOrEmpty(contact.CompanyName) || !string.IsNullOrEmpty(contact.Department))
            {
                lines.Add(string.Format("ORG:{0};{1}", Escape(contact.CompanyName), Escape(contact.Department)));
            }
            AddLine(lines, "TITLE", contact.JobTitle);
            foreach (ContactKeyValueEntity phone in contact.PhoneNumberList)
            {
                AddLine(lines, TypedName("TEL", phone.Type), phone.Value);
            }
            foreach (ContactKeyValueEntity email in contact.EmailAddressList)
            {
                AddLine(lines, TypedName("EMAIL;type=INTERNET", email.Type), email.Value);
            }
            foreach (ContactAddressEntity address in contact.AddressLit)
            {
                lines.Add(string.Format("{0}:;;{1};{2};{3};{4};{5}", TypedName("ADR", address.Type), Escape(address.Street), Escape(address.City), Escape(address.State), Escape(address.PostalCode), Escape(address.Country)));
            }
            foreach (ContactKeyValueEntity url in contact.UrlList)
            {
                AddLine(lines, TypedName("URL", url.Type), url.Value);
            }
            foreach (ContactIMEntity im in contact.IMList)
            {
                AddLine(lines, "X-" + (string.IsNullOrEmpty(im.Service) ? "IM" : im.Service.ToUpper()), im.User);
            }
            foreach (ContactKeyValueEntity related in contact.RelatedNameList)
            {
                AddLine(lines, TypedName("X-ABRELATEDNAMES", related.Type), related.Value);
            }
            if (contact.Birthday.HasValue)
            {
                lines.Add("BDAY:" + contact.Birthday.Value.ToString("yyyy-MM-dd"));
            }
            foreach (ContactDateEntity date in contact.DateList)
            {
                if (date.Value.HasValue)
                {
                    lines.Add(TypedName("X-ABDATE", date.Type) + ":" + date.Value.Value.ToString("yyyy-MM-dd"));
                }
            }
            AddLine(lines, "NOTE", contact.Notes);
            if (contact.Image != null && contact.Image.Length > 0)
            {
                lines.Add("PHOTO;ENCODING=b;TYPE=JPEG:" + Convert.ToBase64String(contact.Image));
            }
            lines.Add("END:VCARD");
            return lines;
        }

        private static string TypedName(string name, string type)
        {
            return string.IsNullOrEmpty(type) ? name : name + ";type=" + type;
        }

        private static void AddLine(List<string> lines, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                lines.Add(name + ":" + Escape(value));
            }
        }

        /// <summary>
        /// vCard text escaping of backslash, comma, semicolon and line breaks.
        /// </summary>
        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
