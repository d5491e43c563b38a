// Stands in for the absent FormatHelpers library (contact and calendar file formats).
namespace FormatHelpers.Contact
{
    /// <summary>
    /// The CSV layouts a contact list is written in.
    /// </summary>
    public enum CSVType
    {
        Apple,
        Google,
        Outlook
    }
}
