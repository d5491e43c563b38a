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
            byte[] sha1 = parameter.SHA1;

            Dictionary<string, object> objs1 = new Dictionary<string, object>(){
            {
                "$archiver",
                "NSKeyedArchiver"
            }};
            List<object> objs = new List<object>();
            objs.Add("$null");
            Dictionary<string, object> obj = new Dictionary<string, object>();
            Dictionary<string, object> obj1 = new Dictionary<string, object>();
            obj1.Add("CF$UID", 4);
            obj.Add("$class", obj1);
            obj.Add("Birth", source.aTimeSpan);
            obj.Add("GroupID", source.GroupId);
            obj.Add("InodeNumber", source.inode);
            obj.Add("LastModified", source.bTimeSpan);
            obj.Add("LastStatusChange", source.cTimeSpan);
            obj.Add("Mode", source.Mode);
            // Protection class is 3 here whether or not the entry is a file.
            obj.Add("ProtectionClass", 3);
            Dictionary<string, object> obj2 = new Dictionary<string, object>();
            obj2.Add("CF$UID", 2);
            obj.Add("RelativePath", obj2);
            obj.Add("Size", source.FileLength);
            obj.Add("UserID", source.UserId);
            objs.Add(obj);
            objs.Add(source.Path);
            objs.Add(sha1);
            Dictionary<string, object> obj3 = new Dictionary<string, object>();
            List<object> objs2 = new List<object>();
            objs2.Add("MBFile");
            objs2.Add("NSObject");
            obj3.Add("$classes", objs2);
            obj3.Add("$classname", "MBFile");
            objs.Add(obj3);
            objs1.Add("$objects", objs);
            Dictionary<string, object> obj4 = new Dictionary<string, object>();
            Dictionary<string, object> obj5 = new Dictionary<string, object>();
            obj5.Add("CF$UID", 1);
            obj4.Add("root", obj5);
            objs1.Add("$top", obj4);
            objs1.Add("$version", 100000);
            return objs1;
        }
    }
}
