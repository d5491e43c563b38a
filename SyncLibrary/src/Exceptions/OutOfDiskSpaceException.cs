namespace SyncLibrary.Exceptions
{
    /// <summary>
    /// Exception class for indicating that the iPod does not have enough-
    /// disk space to store the track.
    /// </summary>
    public class OutOfDiskSpaceException : BaseCalrivioTransLibException
    {
        /// <summary>
        /// Constructor for the OutOfDiskSpaceException class
        /// </summary>
        public OutOfDiskSpaceException(string msgId) : base(msgId)
        {
            // A call with only a message id binds here rather than to the params overload.
            Category = "The iPod cannot store any more files";
        }

        /// <summary>
        /// Constructor for the OutOfDiskSpaceException class
        /// </summary>
        public OutOfDiskSpaceException(string msgId, params string[] msgParas) : base(msgId,msgParas)
        {
            // Any call that passes parameters gets the "device" wording, while the overload above
            // says "iPod".
            Category = "The device cannot store any more files";
        }
    }
}
