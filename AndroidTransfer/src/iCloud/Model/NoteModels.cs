using System.Collections.Generic;
using Newtonsoft.Json;

namespace AndroidTransfer.iCloud.Model
{
    /// <summary>
    /// The notes of the older iCloud notes service ("notes" of one page, with the token of the next).
    /// </summary>
    public class iCloudLowNoteResponse
    {
        [JsonProperty("notes")]
        public List<NotesData> NotesList { get; set; }

        [JsonProperty("syncToken")]
        public string SyncToken { get; set; }
    }

    /// <summary>
    /// One note of the older iCloud notes service.
    /// </summary>
    public class NotesData
    {
        [JsonProperty("noteId")]
        public string NoteId { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        /// <summary>Text like "2019-05-06T08:09:10+0000".</summary>
        [JsonProperty("dateModified")]
        public string DateModified { get; set; }

        [JsonProperty("detail")]
        public NoteDetailContent DetailContent { get; set; } = new NoteDetailContent();
    }

    public class NoteDetailContent
    {
        [JsonProperty("content")]
        public string Content { get; set; }
    }

    /// <summary>
    /// The answer of the notes zone query of the newer (CloudKit) notes service.
    /// </summary>
    public class iCloudNoteResponse
    {
        [JsonProperty("zones")]
        public List<ZonesData> ZonesDataModel { get; set; }
    }

    public class ZonesData
    {
        [JsonProperty("records")]
        public List<NoteRecords> NoteRecordList { get; set; }

        [JsonProperty("syncToken")]
        public string SyncToken { get; set; }
    }

    /// <summary>
    /// The answer of the records lookup of the newer notes service.
    /// </summary>
    public class iCloudNoteDetails
    {
        [JsonProperty("records")]
        public List<NoteRecords> NoteRecordList { get; set; }
    }

    /// <summary>
    /// A CloudKit record of the notes zone: a note, a folder or an attachment.
    /// </summary>
    public class NoteRecords
    {
        [JsonProperty("recordName")]
        public string RecordName { get; set; }

        [JsonProperty("recordType")]
        public string RecordType { get; set; }

        [JsonProperty("parent")]
        public NoteRecordReference ParentData { get; set; }

        [JsonProperty("fields")]
        public NoteRecordFields FiledsData { get; set; }
    }

    public class NoteRecordReference
    {
        [JsonProperty("recordName")]
        public string RecordName { get; set; }
    }

    /// <summary>
    /// A CloudKit field: {"value": ..., "type": ...}.
    /// </summary>
    public class NoteFieldValue<T>
    {
        [JsonProperty("value")]
        public T Value { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class NoteRecordFields
    {
        /// <summary>Base64 of the UTF-8 title.</summary>
        [JsonProperty("TitleEncrypted")]
        public NoteFieldValue<string> TitleEncrypted { get; set; }

        /// <summary>Base64 of the gzip or zlib compressed note body.</summary>
        [JsonProperty("TextDataEncrypted")]
        public NoteFieldValue<string> TextDataEncrypted { get; set; }

        [JsonProperty("AttachmentViewType")]
        public NoteFieldValue<string> AttachmentViewTypeStatus { get; set; }

        /// <summary>Milliseconds since 1970.</summary>
        [JsonProperty("ModificationDate")]
        public NoteFieldValue<long> ModificationDateInfo { get; set; }

        [JsonProperty("Folders")]
        public NoteFolders foldersDataModel { get; set; }
    }

    public class NoteFolders
    {
        [JsonProperty("value")]
        public List<NoteRecordReference> ValueData { get; set; }
    }

    /// <summary>
    /// The attachment records of a note of the newer notes service.
    /// </summary>
    public class HighNoteAttachment
    {
        [JsonProperty("records")]
        public List<AttachmentRecord> AttachmentRecordData { get; set; }

        public class AttachmentRecord
        {
            [JsonProperty("recordName")]
            public string RecordName { get; set; }

            [JsonProperty("fields")]
            public AttachmentFields AttachmentFieldData { get; set; }
        }

        public class AttachmentFields
        {
            [JsonProperty("PreviewImages")]
            public PreviewImages PreviewImageData { get; set; }
        }

        public class PreviewImages
        {
            [JsonProperty("value")]
            public List<PreviewImageFile> PreImgValueData { get; set; }
        }

        public class PreviewImageFile
        {
            [JsonProperty("downloadURL")]
            public string DownloadURL { get; set; }

            [JsonProperty("size")]
            public long Size { get; set; }
        }
    }
}
