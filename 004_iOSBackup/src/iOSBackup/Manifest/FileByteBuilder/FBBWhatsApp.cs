using System;
using System.Collections.Generic;
using iOSBackup.Manifest.Model;

namespace iOSBackup.Manifest.FileByteBuilder
{
    /// <summary>
    /// Timestamps come from the current clock, not the source record, and the MBFile class is fixed
    /// at index 3.
    /// </summary>
    internal class FBBWhatsApp : FileByteBuilderBase
    {
        protected override Dictionary<string, object> OnBuild(MBFileRecord source, FileByteParameter parameter)
        {
            bool isCreateHash = parameter.IsCreateHash;

            Dictionary<string, object> objs = new Dictionary<string, object>
            {
            {
                "$archiver",
                "NSKeyedArchiver"
            }};

            List<object> objs1 = new List<object>();
            objs1.Add("$null");

            Dictionary<string, object> obj = new Dictionary<string, object>();
            Dictionary<string, object> obj2 = new Dictionary<string, object>();
            obj2.Add("CF$UID", 3);
            obj.Add("$class", obj2);
            //使用信对应的时间戳
            obj.Add("Birth", ConvertCurrentToLowTime());
            obj.Add("Flags", 0);
            obj.Add("GroupID", source.GroupId);
            if (isCreateHash)
            {
                Dictionary<string, object> obj6 = new Dictionary<string, object>();
                obj6.Add("CF$UID", 3);
                // UID 3 here is the MBFile class entry, since no data object is added in this
                // builder.
                obj.Add("ExtendedAttributes", obj6);
            }
            obj.Add("InodeNumber", source.inode);
            obj.Add("LastModified", ConvertCurrentToLowTime());
            obj.Add("LastStatusChange", ConvertCurrentToLowTime());
            obj.Add("Mode", source.Mode);
            if (parameter.IsFile)
            {

                obj.Add("ProtectionClass", 3);

            }
            else
            {
                obj.Add("ProtectionClass", 0);
            }
            Dictionary<string, object> obj7 = new Dictionary<string, object>();
            obj7.Add("CF$UID", 2);
            obj.Add("RelativePath", obj7);
            obj.Add("Size", source.FileLength);
            obj.Add("UserID", source.UserId);
            objs1.Add(obj);
            objs1.Add(source.Path);


            Dictionary<string, object> obj5 = new Dictionary<string, object>();
            List<object> objL2 = new List<object>();
            objL2.Add("MBFile");
            objL2.Add("NSObject");
            obj5.Add("$classes", objL2);
            obj5.Add("$classname", "MBFile");
            objs1.Add(obj5);
            objs.Add("$objects", objs1);
            Dictionary<string, object> obj6s = new Dictionary<string, object>();
            Dictionary<string, object> obj7s = new Dictionary<string, object>();
            obj7s.Add("CF$UID", 1);
            obj6s.Add("root", obj7s);
            objs.Add("$top", obj6s);
            objs.Add("$version", 100000);
            return objs;
        }

        /// <summary>
        /// Whole seconds since 1970 UTC; int holds values only up to 2038.
        /// </summary>
        private static int ConvertCurrentToLowTime()
        {
            DateTime tUtc = DateTime.UtcNow;
            DateTime t1970 = new DateTime(1970, 1, 1, 0, 0, 0);
            TimeSpan ts = new TimeSpan(tUtc.Ticks - t1970.Ticks);
            return (int)ts.TotalSeconds;
        }
    }
}
