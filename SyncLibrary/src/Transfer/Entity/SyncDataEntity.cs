namespace SyncLibrary.Transfer.Entity
{
    /// <summary>
    /// The local and device paths of the files one photo sync sends.
    /// </summary>
    public class SyncDataEntity
    {
        public string CigName { get; set; }
        public string LocalTempFolder { get; set; }
        public string SourceCigPath { get; set; }
        public string TargetCigPath { get; set; }
        public string SourceMediaPath { get; set; }
        public string TargetMediaPath { get; set; }
        public string SourcePhotoPath { get; set; }
        public string TargetPhotoPath { get; set; }
    }
}
