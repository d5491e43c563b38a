// SyncLibrary's reader of contact files from the computer (vCard .vcf and .csv), for the import of
// contacts to an iOS device (its callers name the namespace CalrivioPodLib.Parsers.Information).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SyncLibrary.Parsers.Information
{
    public static class ContactReader
    {
        /// <summary>The contacts of a vCard file: one ContactEntity, or a List of them when the file holds several.</summary>
        public static object ReadContactVcfFile(string filePath)
        {
            List<ContactEntity> contacts = new List<ContactEntity>();
            ContactEntity contact = null;
            // Folded lines are joined first, so a property continued on the next line is read
            // whole.
            foreach (string line in UnfoldLines(File.ReadAllLines(filePath, Encoding.UTF8)))
            {
                int colon = line.IndexOf(':');
                // Lines without a colon, or starting with one, carry no property and are skipped.
                if (colon <= 0)
                {
                    continue;
                }
                string[] head = line.Substring(0, colon).Split(';');
                string name = head[0].ToUpperInvariant();
                // A group prefix is dropped: item1.EMAIL is read as EMAIL.
                int dot = name.IndexOf('.');
                if (dot >= 0)
                {
                    name = name.Substring(dot + 1);
                }
                string value = line.Substring(colon + 1);
                // Parameters become a comma-separated label: TEL;TYPE=CELL;TYPE=VOICE gives
                // CELL,VOICE, a bare HOME stays, and other NAME=value parameters such as CHARSET
                // are dropped.
                string label = string.Join(",", head.Skip(1).Select(p => p.StartsWith("TYPE=", StringComparison.OrdinalIgnoreCase) ? p.Substring(5) : p).Where(p => !p.Contains("=")));
                if (name == "BEGIN" && value.Equals("VCARD", StringComparison.OrdinalIgnoreCase))
                {
                    contact = new ContactEntity();
                    continue;
                }
                // A contact exists only between BEGIN:VCARD and END; lines outside a card are
                // ignored, and a card without END is never added.
                if (contact == null)
                {
                    continue;
                }
                // Structured values are split on ';' and each part is unescaped.
                string[] parts = value.Split(';').Select(Unescape).ToArray();
                switch (name)
                {
                    case "END":
                        contacts.Add(contact);
                        contact = null;
                        break;
                    // N holds last;first;middle;prefix;suffix; missing parts become empty strings.
                    case "N":
                        contact.LastName = Part(parts, 0);
                        contact.FirstName = Part(parts, 1);
                        contact.MiddleName = Part(parts, 2);
                        contact.Prefix = Part(parts, 3);
                        contact.Suffix = Part(parts, 4);
                        break;
                    case "FN":
                        // FN is used only when N has not set a name before it; an N line after FN
                        // overwrites both names.
                        if (string.IsNullOrEmpty(contact.FirstName) && string.IsNullOrEmpty(contact.LastName))
                        {
                            contact.FirstName = Unescape(value);
                        }
                        break;
                    case "NICKNAME":
                        contact.Nickname = Unescape(value);
                        break;
                    case "ORG":
                        contact.CompanyName = Part(parts, 0);
                        contact.Department = Part(parts, 1);
                        break;
                    case "TITLE":
                        contact.JobTitle = Unescape(value);
                        break;
                    case "NOTE":
                        contact.Notes = Unescape(value);
                        break;
                    case "BDAY":
                        contact.Birthday = ParseDate(value);
                        break;
                    case "TEL":
                        // TEL and EMAIL keep their value as written, without unescaping.
                        contact.PhoneNumberList.Add(KeyValue(ContactInfoCategoryEnum.phone, label, value));
                        break;
                    case "EMAIL":
                        contact.EmailAddressList.Add(KeyValue(ContactInfoCategoryEnum.email, label, value));
                        break;
                    case "URL":
                        contact.UrlList.Add(KeyValue(ContactInfoCategoryEnum.url, label, Unescape(value)));
                        break;
                    // ADR parts 0 and 1 are skipped; parts 2 to 6 are street, city, state, postal
                    // code and country.
                    case "ADR":
                        contact.AddressLit.Add(new ContactAddressEntity
                        {
                            ContactCategory = ContactInfoCategoryEnum.address,
                            Label = label,
                            Street = Part(parts, 2),
                            City = Part(parts, 3),
                            State = Part(parts, 4),
                            PostalCode = Part(parts, 5),
                            Country = Part(parts, 6)
                        });
                        break;
                }
            }
            // No complete card gives null rather than an empty list.
            if (contacts.Count == 0)
            {
                return null;
            }
            return contacts.Count == 1 ? (object)contacts[0] : contacts;
        }

        /// <summary>The contacts of a CSV file whose first row names the columns (First Name, Last Name, ... Phone, E-mail).</summary>
        public static List<ContactEntity> ReadCsvContactFile(string filePath)
        {
            List<ContactEntity> contacts = new List<ContactEntity>();
            string[] lines = File.ReadAllLines(filePath, Encoding.UTF8);
            // A file with only a header row, or nothing at all, gives an empty list.
            if (lines.Length < 2)
            {
                return contacts;
            }
            // Header names are trimmed and lower-cased, so the matching below ignores case and
            // spacing at the ends.
            List<string> columns = SplitCsv(lines[0]).Select(c => c.Trim().ToLowerInvariant()).ToList();
            // Blank rows are skipped; every other row gives a contact, even one whose cells are
            // all empty.
            foreach (string line in lines.Skip(1).Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                List<string> cells = SplitCsv(line);
                ContactEntity contact = new ContactEntity();
                // Cells beyond the header's columns are ignored, and a short row fills only the
                // columns it has.
                for (int i = 0; i < columns.Count && i < cells.Count; i++)
                {
                    string column = columns[i];
                    string value = cells[i].Trim();
                    // Empty cells are skipped, so an empty later duplicate column leaves an
                    // earlier value in place.
                    if (value.Length == 0)
                    {
                        continue;
                    }
                    // Exact names come first; after them, any column whose name contains phone or
                    // fax is a phone number, mail an e-mail and web or url a URL, with the column
                    // name as label: "Mobile Phone" gives a phone labelled mobile phone. Other
                    // columns are ignored.
                    if (column == "first name") contact.FirstName = value;
                    else if (column == "last name") contact.LastName = value;
                    else if (column == "middle name") contact.MiddleName = value;
                    else if (column == "nickname") contact.Nickname = value;
                    else if (column == "company") contact.CompanyName = value;
                    else if (column == "department") contact.Department = value;
                    else if (column == "job title") contact.JobTitle = value;
                    else if (column == "notes") contact.Notes = value;
                    else if (column == "birthday") contact.Birthday = ParseDate(value);
                    else if (column.Contains("phone") || column.Contains("fax")) contact.PhoneNumberList.Add(KeyValue(ContactInfoCategoryEnum.phone, column, value));
                    else if (column.Contains("mail")) contact.EmailAddressList.Add(KeyValue(ContactInfoCategoryEnum.email, column, value));
                    else if (column.Contains("web") || column == "url") contact.UrlList.Add(KeyValue(ContactInfoCategoryEnum.url, column, value));
                }
                contacts.Add(contact);
            }
            return contacts;
        }

        /// <summary>
        /// A line starting with a space or tab continues the previous one, minus that first
        /// character: "NOTE:abc" then " def" give "NOTE:abcdef". A continuation line before any
        /// other line is kept as a line of its own.
        /// </summary>
        private static IEnumerable<string> UnfoldLines(string[] lines)
        {
            StringBuilder current = null;
            foreach (string line in lines)
            {
                if (current != null && (line.StartsWith(" ") || line.StartsWith("\t")))
                {
                    current.Append(line.Substring(1));
                    continue;
                }
                if (current != null)
                {
                    yield return current.ToString();
                }
                current = new StringBuilder(line);
            }
            if (current != null)
            {
                yield return current.ToString();
            }
        }

        private static ContactKeyValueEntity KeyValue(ContactInfoCategoryEnum category, string label, string value)
        {
            return new ContactKeyValueEntity { ContactCategory = category, Label = label, Value = value };
        }

        private static string Part(string[] parts, int index)
        {
            // An index past the end gives an empty string, so short values such as N:Smith still
            // fill every field.
            return index < parts.Length ? parts[index] : "";
        }

        private static string Unescape(string value)
        {
            // \n and \N become line breaks; \, \; and \\ become their plain characters.
            return value.Replace("\\n", "\n").Replace("\\N", "\n").Replace("\\,", ",").Replace("\\;", ";").Replace("\\\\", "\\");
        }

        private static DateTime? ParseDate(string value)
        {
            DateTime date;
            // Only these exact forms parse, in the invariant culture: 1980-05-17, 19800517,
            // 1980-05-17T08:30:00Z and 5/17/1980; anything else, such as --0517, gives null.
            string[] formats = { "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ssZ", "M/d/yyyy" };
            if (DateTime.TryParseExact(value, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return null;
        }

        /// <summary>
        /// Splits one row on commas outside quotes, and a doubled quote inside quotes is one quote:
        /// a,"b,c","d""e" gives a, b,c and d"e. Rows come from ReadAllLines, so a quoted cell
        /// cannot span lines.
        /// </summary>
        private static List<string> SplitCsv(string line)
        {
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"')
                {
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                }
                else if (c == ',' && !quoted)
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else
                {
                    cell.Append(c);
                }
            }
            // The last cell is added after the loop, so a trailing comma gives an empty final
            // cell.
            cells.Add(cell.ToString());
            return cells;
        }
    }
}
