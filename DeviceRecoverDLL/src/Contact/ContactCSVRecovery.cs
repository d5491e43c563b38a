/*
 * Turns one contact model into a single comma-separated row for a contact CSV export, using a
 * fixed fifteen-column layout that CreateCSVFileHeadData names in the same order.
 * CreateDataContent writes eight fields taken directly from the contact. It then writes seven
 * fields that GetContactValueStr builds from the contact's detail list. Every non-blank value
 * passes through CovertSpecialChar, so commas, quotes and line feeds inside a value stay within
 * its column, and every missing value becomes a single space so each row keeps the header's column
 * count. GetFileName gives callers a name for the contact that has been passed through the shared
 * file-name correction helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SqliteDAO.Model;
using SqliteDAO.Utility;

namespace DeviceRecoverDLL.RecoveryDevice.Contact
{
    /// <summary>
    /// CSV file type
    /// </summary>
    class ContactCSVRecovery : DetailBaseRecovery
    {
        public ContactCSVRecovery()
            : base()
        {

        }

        /// <summary>
        /// Returns the contact name after the shared file-name correction helper has processed it.
        /// Any model that is not a ContactDALModel yields an empty string, and the caller must
        /// choose a fallback.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            if (model is ContactDALModel)
            {
                ContactDALModel contactModel = (ContactDALModel)model;
                return ToolsHelper.Tool.Tools.CorrectFileName(contactModel.ContactName);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the row for one contact and returns it as a one-element list. Unlike GetFileName,
        /// this method casts the model without a type check, so anything other than a
        /// ContactDALModel raises InvalidCastException. Fields are appended in header order, each
        /// followed by a comma except the final Address field, which gives fifteen fields and
        /// fourteen commas per row.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            ContactDALModel contactModel = (ContactDALModel)model;
            List<string> returnValue = new List<string>();

            StringBuilder itemContent = new StringBuilder();
            string fileName = this.GetFileName(model);

            // An empty or null text field is written as a single space rather than nothing, so its
            // column is still present. The same pattern repeats for each of the first seven
            // fields.
            if (!string.IsNullOrEmpty(contactModel.FirstName))
            {
                itemContent.Append(CovertSpecialChar(contactModel.FirstName));
                itemContent.Append(",");
            }
            else
            {
                itemContent.Append(" ");
                itemContent.Append(",");
            }
            if (!string.IsNullOrEmpty(contactModel.LastName))
            {
                itemContent.Append(CovertSpecialChar(contactModel.LastName));
                itemContent.Append(",");
            }
            else
            {
                itemContent.Append(" ");
                itemContent.Append(",");
            }
            if (!string.IsNullOrEmpty(contactModel.MiddleName))
            {
                itemContent.Append(CovertSpecialChar(contactModel.MiddleName));
                itemContent.Append(",");
            }
            else
            {
                itemContent.Append(" ");
                itemContent.Append(",");
            }
            if (!string.IsNullOrEmpty(contactModel.Company))
            {
                itemContent.Append(CovertSpecialChar(contactModel.Company));
                itemContent.Append(",");
            }
            else
            {
                itemContent.Append(" ");
                itemContent.Append(",");
            }
            if (!string.IsNullOrEmpty(contactModel.Department))
            {
                itemContent.Append(CovertSpecialChar(contactModel.Department));
                itemContent.Append(",");
            }
            else
            {
                itemContent.Append(" ");
                itemContent.Append(",");
            }
            if (!string.IsNullOrEmpty(contactModel.JobTitle))
            {
                itemContent.Append(CovertSpecialChar(contactModel.JobTitle));
                itemContent.Append(",");
            }
            else
            {
                itemContent.Append(" ");
                itemContent.Append(",");
            }
            if (!string.IsNullOrEmpty(contactModel.Note))
            {
                itemContent.Append(CovertSpecialChar(contactModel.Note));
                itemContent.Append(",");
            }
            else
            {
                itemContent.Append(" ");
                itemContent.Append(",");
            }

            // The birthday is converted from the stored numeric timestamp and written as
            // MM-dd-yyyy. Zero or negative values count as no birthday and give a blank field.
            try
            {
                if (contactModel.BirthDay > 0)
                {
                    itemContent.Append(CovertSpecialChar(CommonTool.GetDateTimeFromTimeStamp2001(contactModel.BirthDay).ToString("MM-dd-yyyy")));
                    itemContent.Append(",");
                }
                else
                {
                    itemContent.Append(" ");
                    itemContent.Append(",");
                }
            }
            catch (Exception ex)
            {
                // If the conversion fails, the raw value is logged and the field is written blank.
                // A bad timestamp therefore neither aborts the row nor drops a column.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Contact birthDay:" + contactModel.BirthDay.ToString());
                ToolsHelper.SysLog.LogMessager.WriteInfo("Export csv contact error, message:" + ex.Message);
                itemContent.Append(" ");
                itemContent.Append(",");
            }


            // When detail entries are present, the seven remaining fields come from
            // GetContactValueStr, with one lookup per content type. Each lookup joins all matching
            // entries into one cell, so a contact with three phone numbers still fills a single
            // Phone column.
            if (contactModel.ContactDetailList != null && contactModel.ContactDetailList.Count > 0)
            {
                #region Mobile Phone,Home Phone,Other Phone,Fax
                //number
                string phoneValue = GetContactValueStr(contactModel.ContactDetailList, ContactContentType.PhoneNumber);
                if (!string.IsNullOrEmpty(phoneValue))
                {
                    itemContent.Append(CovertSpecialChar(phoneValue));
                    itemContent.Append(",");
                }
                else
                {
                    itemContent.Append(" ");
                    itemContent.Append(",");
                }
                #endregion

                #region Home Page

                //url
                string urlValue = GetContactValueStr(contactModel.ContactDetailList, ContactContentType.Url);
                if (!string.IsNullOrEmpty(urlValue))
                {
                    itemContent.Append(CovertSpecialChar(urlValue));
                    itemContent.Append(",");
                }
                else
                {
                    itemContent.Append(" ");
                    itemContent.Append(",");
                }

                #endregion

                #region E-mail
                //email
                string emailValue = GetContactValueStr(contactModel.ContactDetailList, ContactContentType.Email);
                if (!string.IsNullOrEmpty(emailValue))
                {
                    itemContent.Append(CovertSpecialChar(emailValue));
                    itemContent.Append(",");
                }
                else
                {
                    itemContent.Append(" ");
                    itemContent.Append(",");
                }
                #endregion

                #region IM
                //IM
                string imValue = GetContactValueStr(contactModel.ContactDetailList, ContactContentType.IM);
                if (!string.IsNullOrEmpty(imValue))
                {
                    itemContent.Append(CovertSpecialChar(imValue));
                    itemContent.Append(",");
                }
                else
                {
                    itemContent.Append(" ");
                    itemContent.Append(",");
                }
                #endregion

                #region Date
                //Datelist
                string dateValue = GetContactValueStr(contactModel.ContactDetailList, ContactContentType.Date);
                if (!string.IsNullOrEmpty(dateValue))
                {
                    itemContent.Append(CovertSpecialChar(dateValue));
                    itemContent.Append(",");
                }
                else
                {
                    itemContent.Append(" ");
                    itemContent.Append(",");
                }

                #endregion

                #region Related Name

                //RelatedName
                string relatedNameValue = GetContactValueStr(contactModel.ContactDetailList, ContactContentType.RelatedName);
                if (!string.IsNullOrEmpty(relatedNameValue))
                {
                    itemContent.Append(CovertSpecialChar(relatedNameValue));
                    itemContent.Append(",");
                }
                else
                {
                    itemContent.Append(" ");
                    itemContent.Append(",");
                }

                #endregion

                #region AddressList
                //Address
                string addressValue = GetContactValueStr(contactModel.ContactDetailList, ContactContentType.Address);
                // Address is the last column, so no comma follows it and a row never ends with a
                // separator.
                if (!string.IsNullOrEmpty(addressValue))
                {
                    itemContent.Append(CovertSpecialChar(addressValue));
                }
                else
                {
                    itemContent.Append(" ");
                }
                #endregion


            }
            else
            {
                // Without detail entries, the seven detail columns are written as blanks: seven
                // spaces separated by six commas, matching the Phone through Address headers.
                itemContent.Append(" ");
                itemContent.Append(",");
                itemContent.Append(" ");
                itemContent.Append(",");
                itemContent.Append(" ");
                itemContent.Append(",");
                itemContent.Append(" ");
                itemContent.Append(",");
                itemContent.Append(" ");
                itemContent.Append(",");
                itemContent.Append(" ");
                itemContent.Append(",");
                itemContent.Append(" ");

            }


            // The whole row is a single string. CreateCsvMethod in ContactRecover appends the
            // returned list's items as lines of the file.
            returnValue.Add(itemContent.ToString());

            return returnValue;
        }

        /// <summary>
        /// The fifteen names here match, in order, the fields CreateDataContent writes.
        /// ContactRecover puts this line first in the Apple-type CSV file, so adding or reordering
        /// a column here needs the same change in CreateDataContent.
        /// </summary>
        public string CreateCSVFileHeadData()
        {
            string itemContent;
            itemContent = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email," +
                "Instant Message,Date,Related Name,Address";

            return itemContent;
        }

        #region Private Methods

        /// <summary>
        /// Get contact value by contentType
        /// </summary>
        /// <param name="ValueList"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private string GetContactValueStr(List<ContactDetailModel> ValueList, ContactContentType type)
        {
            // The result stays empty for a null or empty list, for a content type with no case
            // below, or when no entry matches the type.
            string contentValue = "";
            if (ValueList != null && ValueList.Count > 0)
            {
                IEnumerable<ContactDetailModel> items;
                switch (type)
                {
                    // Simple entries are joined as Label:Value pairs, each followed by a space.
                    // For example, two phone entries labelled mobile and home give "mobile:123
                    // home:456 " with a trailing space.
                    case ContactContentType.PhoneNumber:
                    case ContactContentType.Email:
                    case ContactContentType.Url:
                    case ContactContentType.RelatedName:
                        items = ValueList.Where(a => a.ContentType == type);
                        if (items != null && items.Count() > 0)
                        {
                            foreach (ContactDetailModel item in items)
                            {
                                contentValue += item.Label;
                                contentValue += ":";
                                contentValue += item.Value;
                                contentValue += " ";
                            }
                            if (contentValue.StartsWith("&iad;"))
                            { contentValue = contentValue.Remove(0, 5); }
                        }
                        break;
                    // Each address adds a leading semicolon, then Street, City, PotalCode, State,
                    // Country and CountryCode separated by semicolons, with Value appended
                    // directly after CountryCode. For example, an address with only street "1 Main
                    // St" and city "Springfield" gives ";1 Main St;Springfield;;;;". Several
                    // addresses simply follow one another in the same cell.
                    case ContactContentType.Address:
                        items = ValueList.Where(a => a.ContentType == type);
                        if (items != null && items.Count() > 0)
                        {
                            foreach (ContactDetailModel item in items)
                            {
                                contentValue += ";";
                                contentValue += item.Street;
                                contentValue += ";";
                                contentValue += item.City;
                                contentValue += ";";
                                contentValue += item.PotalCode;
                                contentValue += ";";
                                contentValue += item.State;
                                contentValue += ";";
                                contentValue += item.Country;
                                contentValue += ";";
                                contentValue += item.CountryCode;
                                contentValue += item.Value;
                            }
                            if (contentValue.StartsWith("&iad;"))
                            { contentValue = contentValue.Remove(0, 5); }
                        }
                        break;
                    // Each IM entry adds ;Service;Label;Value, so the cell starts with a semicolon
                    // and entries run together, for example ";svc;work;jdoe".
                    case ContactContentType.IM:
                        items = ValueList.Where(a => a.ContentType == type);
                        if (items != null && items.Count() > 0)
                        {
                            foreach (ContactDetailModel item in items)
                            {
                                contentValue += ";";
                                contentValue += item.Service;
                                contentValue += ";";
                                contentValue += item.Label;
                                contentValue += ";";
                                contentValue += item.Value;
                            }
                            if (contentValue.StartsWith("&iad;"))
                            { contentValue = contentValue.Remove(0, 5); }
                        }
                        break;
                    // Each date entry adds ;Label;MM-dd-yyyy, taking the date from the entry's
                    // Date property rather than its Value.
                    case ContactContentType.Date:
                        items = ValueList.Where(a => a.ContentType == type);
                        if (items != null && items.Count() > 0)
                        {
                            foreach (ContactDetailModel item in items)
                            {
                                contentValue += ";";
                                contentValue += item.Label;
                                contentValue += ";";
                                contentValue += item.Date.ToString("MM-dd-yyyy");
                            }
                            if (contentValue.StartsWith("&iad;"))
                            { contentValue = contentValue.Remove(0, 5); }
                        }
                        break;
                }
            }
            return contentValue;
        }

        /// <summary>
        /// Covert special char;
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string CovertSpecialChar(string str)
        {
            // Embedded line feeds are replaced so a value cannot break a CSV row. A value with a
            // comma or quote is wrapped in quotes, its quotes doubled. An empty input returns two spaces.
            if(!string.IsNullOrEmpty(str))
            {
                str = str.Replace("\n", " ");
                if (str.IndexOfAny(new[] { ',', '"' }) >= 0)
                {
                    // For example, the value Smith, "Jr" becomes "Smith, ""Jr""". The embedded
                    // comma then stays inside one field when the row is read back as CSV.
                    return "\"" + str.Replace("\"", "\"\"") + "\"";
                }
                return str;
            }
            else
            {
                return "  ";
            }
        }

        #endregion
    }
}
