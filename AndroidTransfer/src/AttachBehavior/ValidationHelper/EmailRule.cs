/*
 * Checks an e-mail text box. Empty or whitespace input gives the empty-address message, and text
 * that fails the pattern gives the invalid-address message; both messages come from the language
 * resources.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.AttachBehavior.ValidationHelper
{
    /// <summary>
    /// An account e-mail must be given and have the form name@domain.tld.
    /// </summary>
    public class EmailRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string email = value as string;
            if (string.IsNullOrWhiteSpace(email))
            {
                return new ValidationResult(false, LanguageResManager.GetResourceValue("UMS_Login_EmailEmptyTips"));
            }
            if (!Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                return new ValidationResult(false, LanguageResManager.GetResourceValue("UMS_DetailView_ChangeEmailIsValid"));
            }
            return ValidationResult.ValidResult;
        }
    }
}
