using System;
using System.Collections.Generic;
using System.Threading;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;

namespace AndroidTransfer.Export.GenerateFile
{
    /// <summary>
    /// Base of the export file writers: the items to write (one list per kind), the target folder,
    /// the counts and the pause/skip switches the transfer view models drive. Each writer overrides
    /// the formats it knows; the others write nothing and return false.
    /// </summary>
    public class GenerateRecoverBase
    {
        public delegate void TransferFileInfoHandler(string fileName);
        public delegate void TransferResultHandler(double successCount);

        /// <summary>Raised with the name of the item being written.</summary>
        public event TransferFileInfoHandler TransferFileInfoEvent;
        /// <summary>Raised with the count of items written so far.</summary>
        public event TransferResultHandler TransferResultEvent;

        #region Items to write

        public List<ContactServiceItemModel> contactList;
        public List<AndroidContactDataModel> androidContactList;
        public List<AndroidMessageDataModel> androidMessageList;
        public List<AndroidCallLogDataModel> androidCallLogList;
        public List<CalendarItemModel> calendarList;
        public List<CalendarEventViewModel> androidCalendarList;
        public List<NoteItemViewModel> noteList;
        public List<BookmarkItemModel> childBookmarks;
        public List<SafariHistoryItemModel> childSafari;

        #endregion

        /// <summary>The folder the files are written into.</summary>
        public string ExportFolder { get; set; }

        /// <summary>The title of the HTML page being written.</summary>
        protected string pageTitle = string.Empty;

        /// <summary>The number of items the progress is measured against.</summary>
        public int DataCount { get; set; }

        /// <summary>The number of items written.</summary>
        public int SuccessCount { get; set; }

        #region Pause and skip

        private readonly AutoResetEvent autoReset = new AutoResetEvent(false);

        public bool IsSkip { get; set; }

        public bool IsSuspend { get; set; }

        /// <summary>
        /// Called between items: blocks while the export is paused, until ResetThread.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend)
            {
                autoReset.WaitOne();
            }
        }

        /// <summary>
        /// Ends a pause: the flag is cleared before the worker is released, so it does not wait again.
        /// </summary>
        public void ResetThread()
        {
            IsSuspend = false;
            autoReset.Set();
        }

        #endregion

        #region Formats

        public virtual bool CreateHtmlMethod()
        {
            return false;
        }

        public virtual bool CreateTextMethod()
        {
            return false;
        }

        public virtual bool CreateCsvMethod()
        {
            return false;
        }

        public virtual bool CreateVcfMethod()
        {
            return false;
        }

        public virtual bool CreatePdfMethod()
        {
            return false;
        }

        public virtual bool CreateAndroidCsvMethod()
        {
            return false;
        }

        public virtual bool CreateAndroidTextMethod()
        {
            return false;
        }

        public virtual void ExportToOutLook()
        {
        }

        #endregion

        protected void OnTransferFileInfoEvent(string fileName)
        {
            TransferFileInfoEvent?.Invoke(fileName);
        }

        protected void OnTransferResultEvent(double successCount)
        {
            TransferResultEvent?.Invoke(successCount);
        }

        /// <summary>
        /// Commas become "&amp;iac;", so a field can sit in comma-separated output.
        /// </summary>
        public string CovertSpecialChar(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                return str.Replace(",", "&iac;");
            }
            return "";
        }

        /// <summary>
        /// Empty content is written as "Null".
        /// </summary>
        public string ConvertContent(string content)
        {
            if (String.IsNullOrEmpty(content))
            {
                return "Null";
            }
            return content;
        }

        /// <summary>
        /// Cuts the text to length characters and marks the cut with "...".
        /// </summary>
        protected string CharacterEllipsisText(string text, int length)
        {
            if (text != null && text.Length > length)
            {
                return text.Substring(0, length) + "...";
            }
            return text;
        }
    }
}
