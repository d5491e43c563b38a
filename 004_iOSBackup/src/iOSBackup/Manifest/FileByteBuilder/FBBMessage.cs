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
        protected override Dictionary<string, object> OnBuild(MBFileRecord source, FileByteParameter parameter)
        {
            Dictionary<string, object> p1 = new Dictionary<string, object>
            {
                {"$archiver", "NSKeyedArchiver"}
            };
            List<object> objs = new List<object>();
            objs.Add("$null");

            Dictionary<string, object> obj = new Dictionary<string, object>();
            Dictionary<string, object> obj1 = new Dictionary<string, object>();
            // The class UID must point to the MBFile class entry, which moves from index 3 to 5
            // when the hash data and its class are inserted at 3 and 4.
            if (parameter.IsCreateHash)
                obj1.Add("CF$UID", 5);
            else
                obj1.Add("CF$UID", 3);
            obj.Add("$class", obj1);
            obj.Add("Birth", source.aTimeSpan);
            if (parameter.IsCreateHash)
            {
                Dictionary<string, object> extended_Attributes = new Dictionary<string, object>();
                // Points at index 3, the data object holding parameter.SHA1.
                extended_Attributes.Add("CF$UID", 3);
                obj.Add("ExtendedAttributes", extended_Attributes);
            }
            obj.Add("GroupID", source.GroupId);
            obj.Add("InodeNumber", source.inode);
            obj.Add("LastModified", source.bTimeSpan);
            obj.Add("LastStatusChange", source.cTimeSpan);
            obj.Add("Mode", source.Mode);
            if (parameter.IsFile)
            {
                obj.Add("ProtectionClass", 3);
            }
            else
            {
                obj.Add("ProtectionClass", 0);
            }
            Dictionary<string, object> obj6 = new Dictionary<string, object>();
            obj6.Add("CF$UID", 2);
            // UID 2 is the path string appended right after this object.
            obj.Add("RelativePath", obj6);
            obj.Add("Size", source.FileLength);
            obj.Add("UserID", source.UserId);
            objs.Add(obj);
            objs.Add(source.Path);

            if (parameter.IsCreateHash)
            {
                Dictionary<string, object> obj8 = new Dictionary<string, object>();
                Dictionary<string, object> obj9 = new Dictionary<string, object>();
                obj9.Add("CF$UID", 4);
                obj8.Add("$class", obj9);
                obj8.Add("NS.data", parameter.SHA1);
                Dictionary<string, object> obj10 = new Dictionary<string, object>();
                List<object> list = new List<object>();
                list.Add("NSMutableData");
                list.Add("NSData");
                list.Add("NSObject");
                obj10.Add("$classes", list);
                obj10.Add("$classname", "NSMutableData");
                objs.Add(obj8);
                objs.Add(obj10);
            }
            Dictionary<string, object> obj11 = new Dictionary<string, object>();
            List<object> objs2 = new List<object>();
            objs2.Add("MBFile");
            objs2.Add("NSObject");
            obj11.Add("$classes", objs2);
            obj11.Add("$classname", "MBFile");
            objs.Add(obj11);
            p1.Add("$objects", objs);
            Dictionary<string, object> obj12 = new Dictionary<string, object>();
            Dictionary<string, object> obj13 = new Dictionary<string, object>();
            // Root UID 1 is the MBFile object; reordering objs breaks every UID reference.
            obj13.Add("CF$UID", 1);
            obj12.Add("root", obj13);
            p1.Add("$top", obj12);
            p1.Add("$version", 100000);

            return p1;
        }
    }
}
