// Stands in for the Android phone's companion app: device information (from device.json, made on
// first use), its storage (the stand-in's folder) and the app's permission state (state.json);
// both files lie beside the records, out of the phone's files.
using System.IO;
using System.Linq;
using AdHttpCommLibrary.Communicate;
using CommonModelLibrary.Model;
using Newtonsoft.Json;

namespace AndroidDevice.Handlers
{
    public class DeviceHandlers : IPhoneHandlers
    {
        public class PermissionState
        {
            public bool granted = true;
            public bool smsApp;
        }

        public void Register(PhoneServer server)
        {
            server.Handle(AdHttpRequestURLManager.Device, AdHttpRequestURLManager.Info, r =>
            {
                string file = r.Storage.OwnFile("device.json");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, JsonConvert.SerializeObject(new DeviceBaseInfo { deviceName = "AndroidDevice", deviceModel = "AndroidDevice", deviceBrand = "Android", androidVersion = "9" }, Formatting.Indented));
                }
                r.ReplyBytes(File.ReadAllBytes(file));
            });
            // The first entry is the whole phone (its size), the next its internal storage, as the file manager lists them.
            server.Handle(AdHttpRequestURLManager.Device, AdHttpRequestURLManager.Storage, r =>
            {
                DriveInfo drive = new DriveInfo(r.Storage.Root);
                r.Reply(new[] { "ALL", "INTERNAL" }.Select(p => new StorageModel
                {
                    rootPath = PhoneStorage.StoragePath, storageKind = p, totalSize = drive.TotalSize, available = drive.AvailableFreeSpace
                }).ToList());
            });

            string category = AdHttpRequestURLManager.Permission;
            server.Handle(category, AdHttpRequestURLManager.Check, r => r.Reply(Load(r).granted ? BaseHttpCommunicate.Success : "0003"));
            // Asked before an import (name "True"), a phone shows its user the request to make the
            // app the default SMS app; the stand-in's user accepts.
            server.Handle(category, AdHttpRequestURLManager.SmsImport, r =>
            {
                if (r.Args.name == bool.TrueString)
                {
                    SetSmsApp(r);
                }
                r.Reply(Load(r).smsApp ? BaseHttpCommunicate.Success : "0004");
            });
            server.Handle(category, AdHttpRequestURLManager.SetSmsApp, r =>
            {
                SetSmsApp(r);
                r.Reply(BaseHttpCommunicate.Success);
            });
            server.Handle(category, AdHttpRequestURLManager.Setting, r => r.Reply(BaseHttpCommunicate.Success));
        }

        private static void SetSmsApp(PhoneRequest r)
        {
            PermissionState state = Load(r);
            state.smsApp = true;
            File.WriteAllText(r.Storage.OwnFile("state.json"), JsonConvert.SerializeObject(state));
        }

        private static PermissionState Load(PhoneRequest r)
        {
            string file = r.Storage.OwnFile("state.json");
            return File.Exists(file) ? JsonConvert.DeserializeObject<PermissionState>(File.ReadAllText(file)) : new PermissionState();
        }
    }
}
