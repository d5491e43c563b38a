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
            byte[] sha1 = parameter.SHA1;

            Dictionary<string, object> objs1 = new Dictionary<string, object>();
            objs1.Add("$archiver", "NSKeyedArchiver");
            List<object> objs = new List<object>();
            objs.Add("$null");
            Dictionary<string, object> obj = new Dictionary<string, object>();
            Dictionary<string, object> obj1 = new Dictionary<string, object>();
            obj1.Add("CF$UID", isFile ? 5 : 3);
            obj.Add("$class", obj1);
            obj.Add("Birth", source.aTimeSpan);
            if (isFile)
            {
                // Digest references index 3, the data object added further down under the same
                // condition.
                Dictionary<string, object> obj7 = new Dictionary<string, object>();
                obj7.Add("CF$UID", 3);
                obj.Add("Digest", obj7);
            }
            obj.Add("GroupID", source.GroupId);
            obj.Add("InodeNumber", source.inode);
            obj.Add("LastModified", source.bTimeSpan);
            obj.Add("LastStatusChange", source.cTimeSpan);
            obj.Add("Mode", source.Mode);
            if (isFile)
            {
                // Files are written with protection class 4; directories get 0.
                obj.Add("ProtectionClass", 4);
            }
            else
            {
                obj.Add("ProtectionClass", 0);
            }
            Dictionary<string, object> obj2 = new Dictionary<string, object>();
            obj2.Add("CF$UID", 2);
            obj.Add("RelativePath", obj2);
            obj.Add("Size", source.FileLength);
            obj.Add("UserID", source.UserId);
            objs.Add(obj);
            objs.Add(source.Path);
            // Inserted before the MBFile class so the Digest UID 3 and class UID 4 line up.
            if (isFile)
            {
                Dictionary<string, object> obj7 = new Dictionary<string, object>();
                Dictionary<string, object> obj8 = new Dictionary<string, object>();
                obj8.Add("CF$UID", 4);
                obj7.Add("$class", obj8);
                obj7.Add("NS.data", sha1);
                Dictionary<string, object> obj9 = new Dictionary<string, object>();
                List<object> objs3 = new List<object>();
                objs3.Add("NSMutableData");
                objs3.Add("NSData");
                objs3.Add("NSObject");
                obj9.Add("$classes", objs3);
                obj9.Add("$classname", "NSMutableData");
                objs.Add(obj7);
                objs.Add(obj9);
            }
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
