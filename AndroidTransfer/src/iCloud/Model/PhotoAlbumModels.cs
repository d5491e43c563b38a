using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using AndroidTransfer.ViewModel;
using Newtonsoft.Json;

namespace AndroidTransfer.iCloud.Model
{
    /// <summary>
    /// The answer of a CloudKit batch query for the photo albums: one batch per query, each with its
    /// album records.
    /// </summary>
    public class iCloudPhotoAlbumRecords
    {
        [JsonProperty("batch")]
        public List<BatchRecords> BatchDatas { get; set; }

        public class BatchRecords
        {
            [JsonProperty("records")]
            public List<AlbumRecordModel> AlbumRecordData { get; set; }

            public class AlbumRecordModel
            {
                /// <summary>The album's record name, e.g. "CPLAssetAndMasterByAssetDate" or "CPLAssetInSmartAlbumByAssetDate:Video".</summary>
                public string recordName { get; set; }
                public string albumGuid { get; set; }
                public string albumName { get; set; }
                public int sortAscending { get; set; }
                public AlbumFieldsModel fields { get; set; }
            }

            public class AlbumFieldsModel
            {
                public AlbumFieldValue<int> itemCount { get; set; }
            }

            public class AlbumFieldValue<T>
            {
                public T value { get; set; }
            }
        }
    }

    /// <summary>
    /// A calendar of the account in the calendar list; IsSelected marks the one whose events show.
    /// </summary>
    public class CalendarTypeItemModel : ViewModelBase
    {
        public CalendarTypeItemModel(iCloudCalendarEventModel calendar)
        {
            CalendarItem = calendar;
        }

        public iCloudCalendarEventModel CalendarItem { get; private set; }

        public string Title
        {
            get { return CalendarItem != null ? CalendarItem.title : ""; }
        }
    }

    /// <summary>
    /// zlib (RFC 1950), the compression of the note bodies of the notes service.
    /// </summary>
    public static class ZlibTools
    {
        public static byte[] deCompressBytes(byte[] data)
        {
            // Two header bytes (method and flags) come before the deflate stream.
            using (DeflateStream zip = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
