namespace ToolsHelper.AESManager
{
    /// <summary>
    /// What a licence key's check found: whether it is valid and the limits the key carries
    /// (activations, licences, quota, duration, time and version limits, the version and date).
    /// </summary>
    public class KeyState
    {
        public bool Valid { get; set; }
        public int Activiate { get; set; }
        public int License { get; set; }
        public int Quota { get; set; }
        public int Duration { get; set; }
        public int Timelimitation { get; set; }
        public int Versiolimitation { get; set; }
        public int Version1 { get; set; }
        public int Version2 { get; set; }
        public int Version3 { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
    }
}
