// Stands in for the Android phone's storage: a folder on this PC is the phone's "/" (the files),
// also reached as its internal storage "/storage/emulated/0", with the companion app's records
// (contacts, messages, ...) and the stand-in's own device.json and state.json under ".records".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace AndroidDevice
{
    public class PhoneStorage
    {
        public const string RecordFolder = ".records";

        public string Root { get; private set; }

        public PhoneStorage(string folder)
        {
            Root = Path.GetFullPath(folder);
            Directory.CreateDirectory(Root);
        }

        /// <summary>The internal storage as the phone names it; the stand-in's root is that storage.</summary>
        public const string StoragePath = "/storage/emulated/0";

        /// <summary>Phone path ("/DCIM/Camera/a.jpg", or under StoragePath) to the file on this PC; paths outside the root are refused.</summary>
        public string Resolve(string phonePath)
        {
            phonePath = phonePath ?? string.Empty;
            if (phonePath == StoragePath || phonePath.StartsWith(StoragePath + "/"))
            {
                phonePath = phonePath.Substring(StoragePath.Length);
            }
            string full = Path.GetFullPath(Path.Combine(Root, phonePath.TrimStart('/', '\\')));
            if (!full.StartsWith(Root, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException(phonePath);
            }
            return full;
        }

        public string ToPhonePath(string fullPath)
        {
            return "/" + fullPath.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>Files under a phone folder, hidden folders (".name") below it left out</summary>
        public IEnumerable<string> Files(string phoneFolder)
        {
            string folder = Resolve(phoneFolder);
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(p => !p.Substring(folder.Length).Split(Path.DirectorySeparatorChar).Any(s => s.StartsWith(".")))
                .OrderBy(p => p, StringComparer.Ordinal);
        }

        /// <summary>A file of the stand-in's own (device.json, state.json), kept beside the records, out of the phone's files</summary>
        public string OwnFile(string name)
        {
            Directory.CreateDirectory(Path.Combine(Root, RecordFolder));
            return Path.Combine(Root, RecordFolder, name);
        }

        public List<T> LoadRecords<T>(string category)
        {
            string file = Path.Combine(Root, RecordFolder, category + ".json");
            return File.Exists(file) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(file)) ?? new List<T>() : new List<T>();
        }

        public void SaveRecords<T>(string category, List<T> records)
        {
            Directory.CreateDirectory(Path.Combine(Root, RecordFolder));
            File.WriteAllText(Path.Combine(Root, RecordFolder, category + ".json"), JsonConvert.SerializeObject(records, Formatting.Indented));
        }

        /// <summary>Next free number for a new record id</summary>
        public int NextId(IEnumerable<string> ids)
        {
            int id;
            return ids.Select(p => int.TryParse(p, out id) ? id : 0).DefaultIfEmpty(0).Max() + 1;
        }

        public static long ToMillis(DateTime time)
        {
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
