using System.Collections.Generic;
using AdHttpCommLibrary.Model;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;

namespace AndroidTransfer.Model
{
    /// <summary>
    /// One category of a copy to an Android phone: the target phone's view model of that category
    /// (which writes it) and the data read from the source, in the form that view model takes.
    /// </summary>
    public class InformationCacheModel
    {
        public DetailManagerBase TargetInformationVM { get; set; }

        public List<HttpContactModel> ToDeviceContacts { get; set; }
        public List<HttpThreadsEntity> ToDeviceChats { get; set; }
        public List<HttpCallLogModel> ToDeviceCallLogs { get; set; }
        public List<HttpCalendarEventModel> ToDeviceCalendars { get; set; }
        public List<string> ToDeviceApps { get; set; }

        /// <summary>Album name → paths of its photos on the PC.</summary>
        public Dictionary<string, List<string>> AlbumPhotoList { get; set; }
        public List<string> MusicImportData { get; set; }
        public List<string> VideoImportData { get; set; }
        public List<string> iBookImportData { get; set; }
        public List<string> CompressImportData { get; set; }
        public List<string> ApkImportData { get; set; }
    }
}
