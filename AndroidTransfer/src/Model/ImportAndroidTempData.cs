using System.Collections.Generic;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.Model
{
    /// <summary>
    /// What one category of a transfer to an Android phone carries: files on the PC (ImportDatas) or,
    /// for contacts, messages, call logs and calendars, the records in the companion app's form
    /// (TransferData).
    /// </summary>
    public class ImportAndroidTempData
    {
        public MenuItemCategory ItemCategory { get; set; }

        /// <summary>Paths of the files to add.</summary>
        public List<string> ImportDatas { get; set; } = new List<string>();

        /// <summary>Records to add (HttpContactModel, HttpSMSModel, HttpCallLogModel, HttpCalendarEventModel ...).</summary>
        public List<object> TransferData { get; set; } = new List<object>();

        /// <summary>The data came from iCloud (already in the companion app's form).</summary>
        public bool IsiCloudData { get; set; }
    }
}
