// SyncLibrary's link to an iOS device's sync service (com.apple.mobilesync), which the contact,
// calendar, note and bookmark services use. Messages are plist arrays (DeviceLink): after the
// version exchange each data class is synced in a session: the device's records are pulled, the
// computer's changes pushed, the new record ids remapped, and the session finished.
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;

namespace SyncLibrary.Parsers.Information
{
    public class MobileSyncClient
    {
        public const string EmptyParameter = "___EmptyParameterString___";
        public const string RecordEntityNameKey = "com.apple.syncservices.RecordEntityName";
        private const string ServiceName = "com.apple.mobilesync";

        private readonly Func<object, bool> send;
        private readonly Func<object> receive;
        private readonly Action close;
        private string computerAnchor;

        /// <summary>A link over any message channel: send a plist object, receive the next one.</summary>
        public MobileSyncClient(Func<object, bool> send, Func<object> receive, Action close)
        {
            this.send = send;
            this.receive = receive;
            this.close = close;
        }

        /// <summary>Starts the sync service on the device and exchanges versions; null when that fails.</summary>
        public static MobileSyncClient Open(IPhone iphone)
        {
            if (iphone == null || iphone.AMDeviceConnectOrCheck() != 0 || iphone.AMDeviceStartSession() != 0)
            {
                return null;
            }
            long service = 0;
            int ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(iphone.DeviceHandle, ServiceName, IntPtr.Zero, ref service);
            if (ret != 0 || service == 0)
            {
                LogMessager.WriteInfo("Start mobilesync service result:" + ret);
                return null;
            }
            AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(service);
            MobileSyncClient client = new MobileSyncClient(
                message => UtilityTool.SendMessage(service, message),
                () =>
                {
                    byte[] data = UtilityTool.ReceiveMessage(service);
                    return data == null ? null : PListReadWrite.readPlist(data);
                },
                () =>
                {
                    if (0 == AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(service)))
                        AppleMobileDeviceAPI.CFRelease(service);
                });
            if (!client.VersionExchange())
            {
                client.close();
                return null;
            }
            return client;
        }

        /// <summary>The device offers its DeviceLink version; the computer accepts it and waits until the device is ready.</summary>
        public bool VersionExchange()
        {
            List<object> offer = receive() as List<object>;
            if (offer == null || offer.Count < 2 || !"DLMessageVersionExchange".Equals(offer[0]))
            {
                return false;
            }
            List<object> ready = Request("DLMessageVersionExchange", "DLVersionsOk", offer[1]);
            return ready != null && "DLMessageDeviceReady".Equals(ready[0]);
        }

        /// <summary>
        /// Opens a session on a data class (com.apple.Contacts ...). False when the device refuses
        /// it, as it does for a class that iCloud syncs.
        /// </summary>
        public bool StartSession(string dataClass)
        {
            computerAnchor = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            List<object> reply = Request("SDMessageSyncDataClassWithDevice", dataClass, "---", computerAnchor, 106, EmptyParameter);
            if (reply == null || !"SDMessageSyncDataClassWithComputer".Equals(reply[0]))
            {
                LogMessager.WriteInfo(string.Format("Sync of {0} refused: {1}", dataClass, reply == null ? "no reply" : string.Join(" ", reply)));
                return false;
            }
            return true;
        }

        /// <summary>All records of the data class, by record id; null when the device cancels.</summary>
        public Dictionary<string, object> GetAllRecords(string dataClass)
        {
            Dictionary<string, object> records = new Dictionary<string, object>();
            List<object> reply = Request("SDMessageGetAllRecordsFromDevice", dataClass);
            while (reply != null && "SDMessageProcessChanges".Equals(reply[0]) && reply.Count > 3)
            {
                Dictionary<string, object> entities = reply[2] as Dictionary<string, object>;
                if (entities != null)
                {
                    foreach (KeyValuePair<string, object> entity in entities)
                    {
                        records[entity.Key] = entity.Value;
                    }
                }
                if (!(reply[3] is bool) || !(bool)reply[3])
                {
                    return records;
                }
                reply = Request("SDMessageAcknowledgeChangesFromDevice", dataClass);
            }
            return null;
        }

        /// <summary>
        /// Sends the computer's changes: new or changed records by id, deleted ones as ids mapped to
        /// null. Returns the device's ids for the new records (computer id to device id), or null
        /// when the device does not take the changes.
        /// </summary>
        public Dictionary<string, string> SendChanges(string dataClass, Dictionary<string, object> changes)
        {
            List<object> ready = Request("DLMessagePing", "Preparing to get changes for device");
            if (ready == null || !"SDMessageDeviceReadyToReceiveChanges".Equals(ready[0]))
            {
                return null;
            }
            Dictionary<string, object> entities = changes.ToDictionary(p => p.Key, p => p.Value ?? EmptyParameter);
            List<string> entityNames = changes.Values.OfType<Dictionary<string, object>>()
                .Select(r => r[RecordEntityNameKey] as string).Where(n => n != null).Distinct().ToList();
            Dictionary<string, object> actions = new Dictionary<string, object>
            {
                { "SyncDeviceLinkEntityNamesKey", entityNames },
                { "SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey", false }
            };
            List<object> reply = Request("SDMessageProcessChanges", dataClass, entities, false, actions);
            if (reply == null || !"SDMessageRemapRecordIdentifiers".Equals(reply[0]))
            {
                return null;
            }
            Dictionary<string, string> remap = new Dictionary<string, string>();
            Dictionary<string, object> mapping = reply.Count > 2 ? reply[2] as Dictionary<string, object> : null;
            if (mapping != null)
            {
                foreach (KeyValuePair<string, object> pair in mapping)
                {
                    remap[pair.Key] = pair.Value as string;
                }
            }
            return remap;
        }

        public bool FinishSession(string dataClass)
        {
            List<object> reply = Request("SDMessageFinishSessionOnDevice", dataClass, "---", computerAnchor);
            return reply != null && "SDMessageDeviceFinishedSession".Equals(reply[0]);
        }

        public void CancelSession(string dataClass, string reason)
        {
            send(new List<object> { "SDMessageCancelSession", dataClass, reason });
        }

        public void Disconnect()
        {
            try
            {
                send(new List<object> { "DLMessageDisconnect", EmptyParameter });
            }
            finally
            {
                close?.Invoke();
            }
        }

        /// <summary>Sends one message and returns the device's reply, or null when the link fails.</summary>
        private List<object> Request(params object[] message)
        {
            if (!send(message.ToList()))
            {
                return null;
            }
            List<object> reply = receive() as List<object>;
            return reply != null && reply.Count > 0 ? reply : null;
        }

        /// <summary>
        /// The device's reply to a session on a domain with a new computer anchor (the query of
        /// the anchors, "---" as the device's); null when the link fails.
        /// </summary>
        public List<object> StartQuerySessionWithDomain(string domain)
        {
            return StartSessionWithAnchor(domain, "---");
        }

        public List<object> StartInsertSessionWithDomain(string domain, string anchor)
        {
            return StartSessionWithAnchor(domain, anchor);
        }

        public List<object> StartModifySessionWithDomain(string domain, string anchor)
        {
            return StartSessionWithAnchor(domain, anchor);
        }

        public List<object> StartDeleteSessionWithDomain(string domain, string anchor)
        {
            return StartSessionWithAnchor(domain, anchor);
        }

        private List<object> StartSessionWithAnchor(string domain, string deviceAnchor)
        {
            computerAnchor = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return Request("SDMessageSyncDataClassWithDevice", domain, deviceAnchor, computerAnchor, 106, EmptyParameter);
        }

        /// <summary>
        /// Sends an XML plist message; with waitingReply the reply as plist bytes, else null.
        /// </summary>
        public byte[] SendReciveMessage(string message, bool waitingReply)
        {
            if (!send(PListReadWrite.readPlist(System.Text.Encoding.UTF8.GetBytes(message))) || !waitingReply)
            {
                return null;
            }
            object reply = receive();
            return reply == null ? null : PListReadWrite.writeBinary(reply);
        }

        /// <summary>A new computer-side record id, remapped by the device when the record is taken.</summary>
        public static string NewRecordId()
        {
            return Guid.NewGuid().ToString("N").ToUpper();
        }
    }
}
