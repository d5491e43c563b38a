namespace SyncLibrary.Transfer.Entity
{
    /// <summary>
    /// A file to import and, when the caller knows it, its media type (a MediaType value, 0 when
    /// the type comes from the file and the chosen node).
    /// </summary>
    public class TrackImportEntity
    {
        public string FilePath { get; set; }
        public int MediaTypeInt { get; set; }
    }
}
