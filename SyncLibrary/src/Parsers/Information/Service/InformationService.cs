// SyncLibrary's common part of the information services: the sync link of the IPod in devicePod,
// one session per query or change, and the reading and writing of record fields.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncLibrary.Parsers.Information.Service
{
    public abstract class InformationService
    {
        private MobileSyncClient client;
        private Dictionary<string, object> records;

        /// <summary>The data class of the device, e.g. "com.apple.Contacts".</summary>
        protected abstract string DataClass { get; }

        public IPod devicePod { get; set; }

        /// <summary>Set while an insert runs to stop it before the next item.</summary>
        public bool isSkip;

        /// <summary>Opens the link over a channel other than the IPod's (the caller's own link).</summary>
        public void OpenService(MobileSyncClient link)
        {
            client = link;
            records = null;
        }

        protected bool OpenService()
        {
            CloseService();
            client = MobileSyncClient.Open(devicePod == null ? null : devicePod.iPhoneObject);
            return client != null;
        }

        protected void CloseService()
        {
            if (client != null)
            {
                client.Disconnect();
            }
            client = null;
            records = null;
        }

        /// <summary>True when the device refuses a session on the data class (iCloud syncs it) or cannot be reached.</summary>
        protected bool IsSyncRefused()
        {
            bool opened = client == null && OpenService();
            if (client == null)
            {
                return true;
            }
            bool refused = !client.StartSession(DataClass);
            if (!refused)
            {
                client.CancelSession(DataClass, "Checked the data class only");
            }
            if (opened)
            {
                CloseService();
            }
            return refused;
        }

        /// <summary>The device's records of the data class by id (read once while the link is open), or null.</summary>
        protected Dictionary<string, object> PullRecords()
        {
            if (records == null && client != null && client.StartSession(DataClass))
            {
                records = client.GetAllRecords(DataClass);
                if (records != null)
                {
                    client.FinishSession(DataClass);
                }
            }
            return records;
        }

        /// <summary>The records of one entity kind, by id.</summary>
        protected IEnumerable<KeyValuePair<string, Dictionary<string, object>>> PullRecords(string entityName)
        {
            Dictionary<string, object> all = PullRecords();
            if (all == null)
            {
                return null;
            }
            return all.Where(p => p.Value is Dictionary<string, object> && EntityName(p.Value) == entityName)
                .Select(p => new KeyValuePair<string, Dictionary<string, object>>(p.Key, (Dictionary<string, object>)p.Value))
                .ToList();
        }

        /// <summary>
        /// Sends new, changed (records by id) and deleted (ids mapped to null) records in one
        /// session. Returns the device's ids of new records by the ids given here, or null.
        /// </summary>
        protected Dictionary<string, string> PushChanges(Dictionary<string, object> changes)
        {
            if (client == null || changes.Count == 0 || !client.StartSession(DataClass))
            {
                return null;
            }
            records = null;
            if (client.GetAllRecords(DataClass) == null)
            {
                return null;
            }
            Dictionary<string, string> remap = client.SendChanges(DataClass, changes);
            if (remap != null)
            {
                client.FinishSession(DataClass);
            }
            return remap;
        }

        /// <summary>
        /// Puts the records of each item into one change set and sends it; returns PushChanges' ids.
        /// An insert passes inserted: isSkip then stops it before the next item, and the items put in are added to inserted.
        /// </summary>
        protected Dictionary<string, string> PushRecords<T>(IEnumerable<T> items, Action<Dictionary<string, object>, T> addRecords, List<T> inserted = null)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();
            if (inserted != null)
            {
                isSkip = false;
            }
            foreach (T item in items)
            {
                if (inserted != null)
                {
                    if (isSkip)
                    {
                        break;
                    }
                    inserted.Add(item);
                }
                addRecords(changes, item);
            }
            return PushChanges(changes);
        }

        /// <summary>The device's id for a record sent under id, or id itself when it kept it.</summary>
        protected static string Remapped(Dictionary<string, string> remap, string id)
        {
            string deviceId;
            return remap != null && id != null && remap.TryGetValue(id, out deviceId) && deviceId != null ? deviceId : id;
        }

        protected static Dictionary<string, object> NewRecord(string entityName)
        {
            return new Dictionary<string, object> { { MobileSyncClient.RecordEntityNameKey, entityName } };
        }

        /// <summary>Sets a field; a null value is left out of the record.</summary>
        protected static void Set(Dictionary<string, object> record, string field, object value)
        {
            if (value != null)
            {
                record[field] = value;
            }
        }

        protected static string EntityName(object record)
        {
            return GetString(record as Dictionary<string, object>, MobileSyncClient.RecordEntityNameKey);
        }

        protected static string GetString(Dictionary<string, object> record, string field)
        {
            object value;
            return record != null && record.TryGetValue(field, out value) && value != null && !(value is List<object>) ? value.ToString() : null;
        }

        protected static DateTime? GetDate(Dictionary<string, object> record, string field)
        {
            object value;
            return record != null && record.TryGetValue(field, out value) && value is DateTime ? (DateTime?)((DateTime)value).ToLocalTime() : null;
        }

        protected static bool GetBool(Dictionary<string, object> record, string field)
        {
            object value;
            return record != null && record.TryGetValue(field, out value) && value is bool && (bool)value;
        }

        /// <summary>The ids a relation field (contact, calendar, parent) points at.</summary>
        protected static List<string> GetLinks(Dictionary<string, object> record, string field)
        {
            object value;
            if (record == null || !record.TryGetValue(field, out value))
            {
                return new List<string>();
            }
            List<object> list = value as List<object>;
            return list != null ? list.Select(o => o.ToString()).ToList() : new List<string> { value.ToString() };
        }
    }
}
