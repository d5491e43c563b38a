/*
 * Builds, for one MBFileRecord, a keyed-archive dictionary with $archiver, $objects, $top and
 * $version entries, in which objects refer to each other by their index in the $objects list
 * through CF$UID dictionaries. OnBuild fills the MBFile object from the record's ids, inode, mode,
 * size and three time values. It then appends the path, then the SHA1 data object and its
 * NSMutableData class when parameter.IsCreateHash is set, and last the MBFile class. Every UID
 * written into MBFile therefore depends on how many objects are appended after it.
 */
using System.Collections.Generic;
using iOSBackup.Manifest.Model;

namespace iOSBackup.Manifest.FileByteBuilder
{
    /// <summary>
    /// Archive layout: index 0 "$null", 1 the MBFile object, 2 the path string, then optional
    /// NSMutableData and its class, then the MBFile class.
    /// </summary>
    internal class FBBMessage : FileByteBuilderBase
    {
        /// <summary>
        /// Returns a new dictionary on each call, keeps nothing on the instance and only reads the
        /// parameter. With IsCreateHash true the list ends as $null, MBFile, path, hash data, data
        /// class, MBFile class, which is six entries. With it false the list is $null, MBFile,
        /// path, MBFile class, which is four entries.
        /// </summary>
        protected override Dictionary<string, object> OnBuild(MBFileRecord source, FileByteParameter parameter)
        {
            Dictionary<string, object> archive = new Dictionary<string, object>
            {
                {"$archiver", "NSKeyedArchiver"}
            };
            List<object> objects = new List<object>();
            objects.Add("$null");

            Dictionary<string, object> mbFile = new Dictionary<string, object>();
            Dictionary<string, object> classUid = new Dictionary<string, object>();
            // The class UID must point to the MBFile class entry, which moves from index 3 to 5
            // when the hash data and its class are inserted at 3 and 4.
            if (parameter.IsCreateHash)
                classUid.Add("CF$UID", 5);
            else
                classUid.Add("CF$UID", 3);
            mbFile.Add("$class", classUid);
            // Birth, LastModified and LastStatusChange take aTimeSpan, bTimeSpan and cTimeSpan in
            // that pairing, copied as ints with no conversion.
            mbFile.Add("Birth", source.aTimeSpan);
            if (parameter.IsCreateHash)
            {
                Dictionary<string, object> extended_Attributes = new Dictionary<string, object>();
                // Points at index 3, the data object holding parameter.SHA1.
                extended_Attributes.Add("CF$UID", 3);
                mbFile.Add("ExtendedAttributes", extended_Attributes);
            }
            mbFile.Add("GroupID", source.GroupId);
            mbFile.Add("InodeNumber", source.inode);
            mbFile.Add("LastModified", source.bTimeSpan);
            mbFile.Add("LastStatusChange", source.cTimeSpan);
            mbFile.Add("Mode", source.Mode);
            // Files get protection class 3 and everything else gets 0; the mode is written
            // unchanged, so IsFile alone picks the class.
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
            // UID 2 is the path string appended right after this object.
            mbFile.Add("RelativePath", relativePathUid);
            mbFile.Add("Size", source.FileLength);
            mbFile.Add("UserID", source.UserId);
            objects.Add(mbFile);
            objects.Add(source.Path);

            if (parameter.IsCreateHash)
            {
                Dictionary<string, object> hashData = new Dictionary<string, object>();
                Dictionary<string, object> hashDataClassUid = new Dictionary<string, object>();
                // Class UID 4 is the data class appended right after this object, so hashData must
                // stay at index 3 and dataClass at index 4.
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
            // Root UID 1 is the MBFile object; reordering objects breaks every UID reference.
            rootUid.Add("CF$UID", 1);
            top.Add("root", rootUid);
            archive.Add("$top", top);
            archive.Add("$version", 100000);

            return archive;
        }
    }
}
