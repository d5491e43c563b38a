/*
 * Builds the keyed-archive dictionary for an MBFile record in one fixed layout with no branches:
 * $null, MBFile, path, the raw SHA1 array, MBFile class. Neither IsFile nor IsCreateHash is read,
 * so every entry gets the same protection class and the same five-object list.
 */
using System.Collections.Generic;
using iOSBackup.Manifest.Model;

namespace iOSBackup.Manifest.FileByteBuilder
{
    /// <summary>
    /// The hash is stored directly as index 3, a plain data entry, so the MBFile class lands at
    /// index 4.
    /// </summary>
    internal class FBBVoiceMemo : FileByteBuilderBase
    {
        protected override Dictionary<string, object> OnBuild(MBFileRecord source, FileByteParameter parameter)
        {
            // The array is appended as an object of its own, not wrapped in an NS.data dictionary
            // with a class entry, so only one slot is added before the MBFile class.
            byte[] sha1 = parameter.SHA1;

            Dictionary<string, object> archive = new Dictionary<string, object>(){
            {
                "$archiver",
                "NSKeyedArchiver"
            }};
            List<object> objects = new List<object>();
            objects.Add("$null");
            Dictionary<string, object> mbFile = new Dictionary<string, object>();
            Dictionary<string, object> classUid = new Dictionary<string, object>();
            // Fixed at 4 because exactly one object, the SHA1 array, follows the path; this holds
            // even if the array is null, since List.Add accepts null.
            classUid.Add("CF$UID", 4);
            mbFile.Add("$class", classUid);
            mbFile.Add("Birth", source.aTimeSpan);
            mbFile.Add("GroupID", source.GroupId);
            mbFile.Add("InodeNumber", source.inode);
            mbFile.Add("LastModified", source.bTimeSpan);
            mbFile.Add("LastStatusChange", source.cTimeSpan);
            mbFile.Add("Mode", source.Mode);
            // Protection class is 3 here whether or not the entry is a file.
            mbFile.Add("ProtectionClass", 3);
            Dictionary<string, object> relativePathUid = new Dictionary<string, object>();
            relativePathUid.Add("CF$UID", 2);
            mbFile.Add("RelativePath", relativePathUid);
            mbFile.Add("Size", source.FileLength);
            mbFile.Add("UserID", source.UserId);
            objects.Add(mbFile);
            objects.Add(source.Path);
            objects.Add(sha1);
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
    }
}
