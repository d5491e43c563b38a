/*
 * Plain data record for one file or app entry, with no logic of its own.
 */
using System;

namespace IPhoneConnector
{
    public class IPhoneFileInfo
    {
        public FileType Type { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// Kept separately from the numeric Size, and nothing here keeps the two consistent.
        /// </summary>
        public string FileSize { get; set; }

        public string Path { get; set; }
        public string Name { get; set; }
        public byte[] Icon { get; set; }

        public string AppleID { get; set; }

        public string bundleVersion { get; set; }

        /// <summary>
        /// This and BirthTime are raw longs whose unit is not set here.
        /// </summary>
        public long LastEdited { get; set; }

        public long BirthTime { get; set; }

        public string AppKey { get; set; }
    }

}
