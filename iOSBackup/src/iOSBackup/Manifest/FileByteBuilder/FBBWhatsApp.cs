/*
 * Builds the keyed-archive dictionary for an MBFile record, taking ids, inode, mode, size and path
 * from the record but stamping all three times with the current clock, which
 * ConvertCurrentToLowTime supplies. The parameter's IsCreateHash flag adds an ExtendedAttributes
 * reference plus the SHA1 data object and its NSMutableData class at indices 3 and 4. IsFile picks
 * protection class 3 or 0.
 */
using System;
using System.Collections.Generic;
using iOSBackup.Manifest.Model;

namespace iOSBackup.Manifest.FileByteBuilder
{
    /// <summary>
    /// Timestamps come from the current clock, not the source record. As in messages, the hash
    /// data and its class sit at 3 and 4 when the hash is created, which moves the MBFile class
    /// from 3 to 5.
    /// </summary>
    internal class FBBWhatsApp : FileByteBuilderBase
    {
        protected override Dictionary<string, object> OnBuild(MBFileRecord source, FileByteParameter parameter)
        {
            bool isCreateHash = parameter.IsCreateHash;

            Dictionary<string, object> archive = new Dictionary<string, object>
            {
            {
                "$archiver",
                "NSKeyedArchiver"
            }};

            List<object> objects = new List<object>();
            objects.Add("$null");

            Dictionary<string, object> mbFile = new Dictionary<string, object>();
            Dictionary<string, object> classUid = new Dictionary<string, object>();
            // With the hash, the list is $null, MBFile, path, hash data, data class, MBFile class,
            // so the class is at index 5; without it there are four objects and the class is at
            // index 3.
            classUid.Add("CF$UID", isCreateHash ? 5 : 3);
            mbFile.Add("$class", classUid);
            //使用信对应的时间戳
            mbFile.Add("Birth", ConvertCurrentToLowTime());
            // Flags is always written as 0 here, whatever the record's flags field holds.
            mbFile.Add("Flags", 0);
            mbFile.Add("GroupID", source.GroupId);
            if (isCreateHash)
            {
                Dictionary<string, object> extendedAttributesUid = new Dictionary<string, object>();
                extendedAttributesUid.Add("CF$UID", 3);
                // Points at index 3, the data object holding parameter.SHA1.
                mbFile.Add("ExtendedAttributes", extendedAttributesUid);
            }
            mbFile.Add("InodeNumber", source.inode);
            mbFile.Add("LastModified", ConvertCurrentToLowTime());
            mbFile.Add("LastStatusChange", ConvertCurrentToLowTime());
            mbFile.Add("Mode", source.Mode);
            if (parameter.IsFile)
            {

                mbFile.Add("ProtectionClass", 3);

            }
            else
            {
                mbFile.Add("ProtectionClass", 0);
            }
            Dictionary<string, object> relativePathUid = new Dictionary<string, object>();
            relativePathUid.Add("CF$UID", 2);
            mbFile.Add("RelativePath", relativePathUid);
            mbFile.Add("Size", source.FileLength);
            mbFile.Add("UserID", source.UserId);
            objects.Add(mbFile);
            objects.Add(source.Path);
            if (isCreateHash)
            {
                Dictionary<string, object> hashData = new Dictionary<string, object>();
                Dictionary<string, object> hashDataClassUid = new Dictionary<string, object>();
                // Class UID 4 is the data class added right after this object, so these two Add
                // calls must stay in this order and come before the MBFile class.
                hashDataClassUid.Add("CF$UID", 4);
                hashData.Add("$class", hashDataClassUid);
                hashData.Add("NS.data", parameter.SHA1);
                Dictionary<string, object> dataClass = new Dictionary<string, object>();
                List<object> dataClassNames = new List<object>();
                dataClassNames.Add("NSMutableData");
                dataClassNames.Add("NSData");
                dataClassNames.Add("NSObject");
                dataClass.Add("$classes", dataClassNames);
                dataClass.Add("$classname", "NSMutableData");
                objects.Add(hashData);
                objects.Add(dataClass);
            }

            Dictionary<string, object> mbFileClass = new Dictionary<string, object>();
            List<object> mbFileClassNames = new List<object>();
            mbFileClassNames.Add("MBFile");
            mbFileClassNames.Add("NSObject");
            mbFileClass.Add("$classes", mbFileClassNames);
            mbFileClass.Add("$classname", "MBFile");
            objects.Add(mbFileClass);
            archive.Add("$objects", objects);
            Dictionary<string, object> top = new Dictionary<string, object>();
            Dictionary<string, object> rootUid = new Dictionary<string, object>();
            rootUid.Add("CF$UID", 1);
            top.Add("root", rootUid);
            archive.Add("$top", top);
            archive.Add("$version", 100000);
            return archive;
        }

        /// <summary>
        /// Whole seconds since 1970 UTC; int holds values only up to 2038.
        /// </summary>
        private static int ConvertCurrentToLowTime()
        {
            DateTime tUtc = DateTime.UtcNow;
            // The Unspecified kind of this value does not matter, because only Ticks are
            // subtracted and both Ticks count from the same year-one origin.
            DateTime t1970 = new DateTime(1970, 1, 1, 0, 0, 0);
            TimeSpan ts = new TimeSpan(tUtc.Ticks - t1970.Ticks);
            // The cast drops the fractional part of TotalSeconds; for example, 1,700,000,000.9
            // seconds becomes 1,700,000,000.
            return (int)ts.TotalSeconds;
        }
    }
}
