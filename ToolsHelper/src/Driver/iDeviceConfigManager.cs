/*
 * Loads a property-list table of device models once and answers lookups by ProductType, turning
 * one entry into an iDeviceClass plus two out tables. The constructor reads the whole file through
 * PListReadWrite.readPlist and keeps only the root dictionary. A missing file, or a root that is
 * not a dictionary, leaves an empty table, so Query then returns null for every key. Instance
 * builds one manager from the program folder on first use and keeps it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.Model;
using ToolsHelper.Plist;

namespace ToolsHelper.Driver
{
    /// <summary>
    /// Device models by ProductType, read from iDeviceConfig.plist beside the program:
    /// { ProductType: { friendlyname, MaxMemory: { name: bytes }, MediaFormat: [ name ] } }.
    /// </summary>
    public class iDeviceConfigManager
    {
        public const string ConfigFileName = "iDeviceConfig.plist";

        private static iDeviceConfigManager _instance;
        private readonly Dictionary<string, object> _devices;

        public static iDeviceConfigManager Instance
        {
            get
            {
                // The file is read only on this first access, so later edits to it are not seen by
                // the shared instance.
                if (_instance == null)
                    _instance = new iDeviceConfigManager(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName));
                return _instance;
            }
        }

        public iDeviceConfigManager(string configPath)
        {
            // The as-cast gives null for a plist whose root is an array or a single value, and ??
            // turns that into an empty table, so _devices is never null.
            _devices = (File.Exists(configPath) ? PListReadWrite.readPlist(File.ReadAllBytes(configPath)) as Dictionary<string, object> : null)
                ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// The model of a ProductType, or null when the table does not hold it.
        /// </summary>
        public iDeviceClass Query(string productType, out Dictionary<string, long> MaxMemory, out Dictionary<string, MediaFormat> mediaFormat)
        {
            // Both out tables are always created, even when null is returned, so callers can
            // iterate them without a null check.
            MaxMemory = new Dictionary<string, long>();
            mediaFormat = new Dictionary<string, MediaFormat>();
            object entry;
            // A null productType is tested first because Dictionary.TryGetValue throws on a null
            // key; an entry that is not a dictionary counts as missing.
            Dictionary<string, object> device = productType != null && _devices.TryGetValue(productType, out entry) ? entry as Dictionary<string, object> : null;
            if (device == null)
                return null;
            object value;
            if (device.TryGetValue("MaxMemory", out value) && value is Dictionary<string, object>)
            {
                foreach (KeyValuePair<string, object> memory in (Dictionary<string, object>)value)
                    MaxMemory[memory.Key] = Convert.ToInt64(memory.Value);
            }
            if (device.TryGetValue("MediaFormat", out value) && value is List<object>)
            {
                foreach (object format in (List<object>)value)
                    mediaFormat[format.ToString()] = new MediaFormat() { Name = format.ToString() };
            }
            iDeviceClass deviceClass = new iDeviceClass();
            // The friendly name is optional; without it the returned object keeps its default
            // value.
            if (device.TryGetValue("friendlyname", out value) && value != null)
                deviceClass.friendlyname = value.ToString();
            return deviceClass;
        }
    }
}
