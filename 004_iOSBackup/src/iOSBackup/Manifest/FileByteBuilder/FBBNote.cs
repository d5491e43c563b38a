using System.Collections.Generic;
using iOSBackup.Manifest.Model;

namespace iOSBackup.Manifest.FileByteBuilder
{
    /// <summary>
    /// Same layout as messages without hash data, so the MBFile class always sits at index 3 and
    /// Flags is written as 0.
    /// </summary>
    internal class FBBNote : FileByteBuilderBase
    {
        protected override Dictionary<string, object> OnBuild(MBFileRecord source, FileByteParameter parameter)
        {
            bool isFile = parameter.IsFile;
            Dictionary<string, object> p1 = new Dictionary<string, object>();
            p1.Add("$archiver", "NSKeyedArchiver");
            List<object> objs = new List<object>();
            objs.Add("$null");
            Dictionary<string, object> obj = new Dictionary<string, object>();
            Dictionary<string, object> obj1 = new Dictionary<string, object>();
            obj1.Add("CF$UID", 3);
            obj.Add("$class", obj1);
            obj.Add("Birth", source.aTimeSpan);
            obj.Add("Flags", 0);
            obj.Add("GroupID", source.GroupId);
            obj.Add("InodeNumber", source.inode);
            obj.Add("LastModified", source.bTimeSpan);
            obj.Add("LastStatusChange", source.cTimeSpan);
            obj.Add("Mode", source.Mode);
            if (isFile)
            {
                obj.Add("ProtectionClass", 3);
            }
            else
            {
                obj.Add("ProtectionClass", 0);
            }
            Dictionary<string, object> obj6 = new Dictionary<string, object>();
            obj6.Add("CF$UID", 2);
            obj.Add("RelativePath", obj6);
            obj.Add("Size", source.FileLength);
            obj.Add("UserID", source.UserId);
            objs.Add(obj);
            objs.Add(source.Path);
            Dictionary<string, object> obj7 = new Dictionary<string, object>();
            List<object> objs2 = new List<object>();
            objs2.Add("MBFile");
            objs2.Add("NSObject");
            obj7.Add("$classes", objs2);
            obj7.Add("$classname", "MBFile");
            objs.Add(obj7);
            p1.Add("$objects", objs);
            Dictionary<string, object> obj8 = new Dictionary<string, object>();
            Dictionary<string, object> obj9 = new Dictionary<string, object>();
            obj9.Add("CF$UID", 1);
            obj8.Add("root", obj9);
            p1.Add("$top", obj8);
            p1.Add("$version", 100000);

            return p1;
        }
    }
}
