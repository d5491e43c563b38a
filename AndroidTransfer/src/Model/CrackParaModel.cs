namespace AndroidTransfer.Model
{
    /// <summary>
    /// The encrypted iTunes backup to unlock: its folder and whether it has the iOS 4+ layout.
    /// </summary>
    public class CrackParaModel
    {
        public string BackupPath { get; set; }
        public bool IsModel4 { get; set; }
        public bool IsEncrypted { get; set; }
    }
}
