namespace SyncLibrary.Exceptions
{
    /// <summary>
    /// Exception class for an unsupported iTunes Version
    /// </summary>
    public class UnsupportedITunesVersionException : BaseCalrivioTransLibException
    {
        /// <summary>
        /// Read-only once set, and exposed through Compatibility.
        /// </summary>
        private Parsers.CompatibilityType _compatibility;

        /// <summary>
        /// Constructor for the UnsupportedITunesVersionException
        /// </summary>
        public UnsupportedITunesVersionException(string msgId, Parsers.CompatibilityType compatibility)
            : base(msgId)
        {
            // Both overloads set the same category and compatibility. Only the message parameters
            // differ.
            Category = "iPod database not supported";
            _compatibility = compatibility;
        }

        /// <summary>
        /// Constructor for the UnsupportedITunesVersionException
        /// </summary>
        public UnsupportedITunesVersionException(string msgId, Parsers.CompatibilityType compatibility, params string[] msgParas)
            : base(msgId, msgParas)
        {
            Category = "iPod database not supported";
            _compatibility = compatibility;
        }


        public Parsers.CompatibilityType Compatibility
        {
            get { return _compatibility; }
        }
    }
}
