/*
 * Builds the keyed-archive dictionary for an MBFile record, with IsFile rather than a separate
 * hash switch deciding whether the SHA1 is embedded. For a file the $objects list is $null,
 * MBFile, path, hash data, NSMutableData class, MBFile class, and MBFile carries a Digest
 * reference. For anything else it is the four-object form with no digest. Protection class follows
 * the same switch, so a file's entry always gets both the digest and class 4.
 */
using System.Collections.Generic;
using iOSBackup.Manifest.Model;

namespace iOSBackup.Manifest.FileByteBuilder
{
    /// <summary>
    /// Points the class at UID 5 when isFile is true, where indices 3 and 4 exist, and at UID 3 otherwise.
    /// </summary>
    internal class FBBVoiceMail : FileByteBuilderBase
    {
        protected override Dictionary<string, object> OnBuild(MBFileRecord source, FileByteParameter parameter)
        {
            bool isFile = parameter.IsFile;
            // SHA1 is read up front whatever isFile is, and goes into NS.data as the same array
            // reference only when isFile is true.
            byte[] sha1 = parameter.SHA1;

            Dictionary<string, object> archive = new Dictionary<string, object>();
            archive.Add("$archiver", "NSKeyedArchiver");
            List<object> objects = new List<object>();
            objects.Add("$null");
            Dictionary<string, object> mbFile = new Dictionary<string, object>();
            Dictionary<string, object> classUid = new Dictionary<string, object>();
            // Example: isFile true gives six objects, so the MBFile class sits at index 5; isFile
            // false gives four objects, so it sits at index 3.
            classUid.Add("CF$UID", isFile ? 5 : 3);
            mbFile.Add("$class", classUid);
            mbFile.Add("Birth", source.aTimeSpan);
            if (isFile)
            {
                // Digest references index 3, the data object added further down under the same
                // condition.
                Dictionary<string, object> digestUid = new Dictionary<string, object>();
                digestUid.Add("CF$UID", 3);
                mbFile.Add("Digest", digestUid);
            }
            mbFile.Add("GroupID", source.GroupId);
            mbFile.Add("InodeNumber", source.inode);
            mbFile.Add("LastModified", source.bTimeSpan);
            mbFile.Add("LastStatusChange", source.cTimeSpan);
            mbFile.Add("Mode", source.Mode);
            if (isFile)
            {
                // Files are written with protection class 4; directories get 0.
                mbFile.Add("ProtectionClass", 4);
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
            // Inserted before the MBFile class so the Digest UID 3 and class UID 4 line up.
            if (isFile)
            {
                Dictionary<string, object> hashData = new Dictionary<string, object>();
                Dictionary<string, object> hashDataClassUid = new Dictionary<string, object>();
                // Class UID 4 names the data class appended next, making this object an
                // NSMutableData whose bytes are the digest.
                hashDataClassUid.Add("CF$UID", 4);
                hashData.Add("$class", hashDataClassUid);
                hashData.Add("NS.data", sha1);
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
            // Appended last in both branches, so its index equals the class UID chosen at the top.
            objects.Add(mbFileClass);
            archive.Add("$objects", objects);
            Dictionary<string, object> top = new Dictionary<string, object>();
            Dictionary<string, object> rootUid = new Dictionary<string, object>();
            // Root UID 1 is the MBFile object, the first entry after $null.
            rootUid.Add("CF$UID", 1);
            top.Add("root", rootUid);
            archive.Add("$top", top);
            archive.Add("$version", 100000);
            return archive;
        }
    }
}
