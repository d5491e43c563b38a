// SyncLibrary's app settings of an iOS device (its callers name it
// CalrivioPodLib.ConfigerPlists.AppConfigPlist): read from the binary plist
// /iTunes_Control/calriVioConfig/calriVioAppConfig.plist on the device, beside the conversion
// settings of ConfigPlist; a setting the file does not hold keeps its default.
using IPhoneConnector;
using System;
using System.Collections.Generic;
using ToolsHelper.Plist;

namespace SyncLibrary.ConfigerPlists
{
    public class AppConfigPlist
    {
        private const string ConfigDevicePath = "/iTunes_Control/calriVioConfig/calriVioAppConfig.plist";

        public ArchiveTypeEnum AppExportToiTunesType { get; private set; }
        public ArchiveTypeEnum AppExportToPCType { get; private set; }
        public ArchiveTypeEnum AppExportToDeviceType { get; private set; }
        public bool IsAppImportJustData { get; private set; } = true;
        public bool IsAppUpgrade { get; private set; } = true;
        public bool IsAppDowngrade { get; private set; } = true;

        /// <summary>
        /// When the file is absent or does not parse to a dictionary, the constructor returns early
        /// and every property keeps its initial value: the three export types their default enum
        /// value, the three flags true.
        /// </summary>
        public AppConfigPlist(IPod ipod)
        {
            IPhone iphone = ipod.iPhoneObject;
            if (!iphone.ItemExists(ConfigDevicePath))
            {
                return;
            }
            // ReadFileFromDevice gives the whole file, and readPlist's result is used only when
            // its top level is a dictionary.
            Dictionary<string, object> values = PListReadWrite.readPlist(iphone.ReadFileFromDevice(ConfigDevicePath)) as Dictionary<string, object>;
            if (values == null)
            {
                return;
            }
            AppExportToiTunesType = ReadType(values, "AppExportToiTunesType");
            AppExportToPCType = ReadType(values, "AppExportToPCType");
            AppExportToDeviceType = ReadType(values, "AppExportToDeviceType");
            IsAppImportJustData = ReadBool(values, "IsAppImportJustData", IsAppImportJustData);
            IsAppUpgrade = ReadBool(values, "IsAppUpgrade", IsAppUpgrade);
            IsAppDowngrade = ReadBool(values, "IsAppDowngrade", IsAppDowngrade);
        }

        /// <summary>
        /// A missing key, or a value whose string form is neither a member name nor a number, gives
        /// ArchiveTypeNone; Enum.TryParse also accepts numeric strings, so a stored integer 2
        /// becomes the member with value 2.
        /// </summary>
        private static ArchiveTypeEnum ReadType(Dictionary<string, object> values, string key)
        {
            ArchiveTypeEnum type;
            return values.ContainsKey(key) && Enum.TryParse(Convert.ToString(values[key]), out type) ? type : ArchiveTypeEnum.ArchiveTypeNone;
        }

        /// <summary>
        /// Only a real boolean counts; a string "true" or the integer 1 keeps the default, which
        /// the constructor passes in as the property's current value.
        /// </summary>
        private static bool ReadBool(Dictionary<string, object> values, string key, bool defaultValue)
        {
            return values.ContainsKey(key) && values[key] is bool ? (bool)values[key] : defaultValue;
        }
    }
}
