/*
 * Builds the backup, restore and copy addresses for each data category through GetURL. The literal
 * "{0}" goes where the base class passes RequestIP, so every property returns an address whose
 * device part is still a placeholder. Backup exists for every media and record category plus apk,
 * files, zip and SIM contacts. Restore exists only for calendar, call log, contact, SMS, Wi-Fi and
 * single files.
 */
namespace AdHttpCommLibrary.Communicate
{
    /// <summary>
    /// Backup (protobuf answers), restore (file uploads) and copy addresses used by Android.Data;
    /// {0} is the device's IP:port.
    /// </summary>
    public partial class AdHttpRequestURLManager
    {
        public const string Backup = "backup";    // protobuf SELLEVEXDevice of the category
        public const string Restore = "restore";  // body is the file, query: name, merge, taskId

        /// <summary>
        /// Segments with no named constant here (apk, files, zip, simcontact, wifi, file) are
        /// passed as literals; the others reuse the class's category constants such as App and
        /// Audio.
        /// </summary>
        public string requestBackupApkURL { get { return GetURL("{0}", "apk", Backup); } }
        public string requestBackupAppURL { get { return GetURL("{0}", App, Backup); } }
        public string requestBackupAudioURL { get { return GetURL("{0}", Audio, Backup); } }
        public string requestBackupBookURL { get { return GetURL("{0}", Book, Backup); } }
        public string requestBackupCalendarURL { get { return GetURL("{0}", Calendar, Backup); } }
        public string requestBackupCallLogURL { get { return GetURL("{0}", CallLog, Backup); } }
        public string requestBackupContactURL { get { return GetURL("{0}", Contact, Backup); } }
        public string requestBackupDocumentURL { get { return GetURL("{0}", Document, Backup); } }
        public string requestBackupFilesURL { get { return GetURL("{0}", "files", Backup); } }
        /// <summary>
        /// Messages use the Sms category, so the property name and the path segment differ.
        /// </summary>
        public string requestBackupMessageURL { get { return GetURL("{0}", Sms, Backup); } }
        public string requestBackupPhotoURL { get { return GetURL("{0}", Photo, Backup); } }
        public string requestBackupRingtoneURL { get { return GetURL("{0}", Ringtone, Backup); } }
        public string requestBackupVideoURL { get { return GetURL("{0}", Video, Backup); } }
        public string requestBackupZipURL { get { return GetURL("{0}", "zip", Backup); } }
        /// <summary>
        /// SIM contacts use the Backup action under their own simcontact segment, not the contact
        /// category.
        /// </summary>
        public string requestSimContactURL { get { return GetURL("{0}", "simcontact", Backup); } }

        public string requestRestoreCalendarURL { get { return GetURL("{0}", Calendar, Restore); } }
        public string requestRestoreCallLogURL { get { return GetURL("{0}", CallLog, Restore); } }
        public string requestRestoreContactURL { get { return GetURL("{0}", Contact, Restore); } }
        public string requestRestoreMessageURL { get { return GetURL("{0}", Sms, Restore); } }
        public string requestRestoreWifiURL { get { return GetURL("{0}", "wifi", Restore); } }
        /// <summary>
        /// Restore uses the singular file segment, as the copy address does, while backup uses
        /// files.
        /// </summary>
        public string requestRestoreFileURL { get { return GetURL("{0}", "file", Restore); } }

        /// <summary>
        /// Copy is the only action here written as a literal rather than a constant.
        /// </summary>
        public string requestFileCopyURL { get { return GetURL("{0}", "file", "copy"); } }
    }
}
