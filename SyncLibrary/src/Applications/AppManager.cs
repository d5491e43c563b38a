// SyncLibrary's apps of an iOS device (its callers name the namespace CalrivioPodLib.Applications):
// lists them through the installation proxy, installs an .ipa copied to the device's
// PublicStaging folder, archives an app to /ApplicationArchives/<key>.zip, and removes archives
// and apps. Progress comes from the installation proxy's PercentComplete.
using IPhoneConnector;
using SyncLibrary.Parsers.Application;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;

namespace SyncLibrary.Applications
{
    public class ApplicationEntry
    {
        public string AppKey { get; set; }
        public string AppName { get; set; }
        public string Version { get; set; }
        public string MinimumOSVersion { get; set; }
        /// <summary>Bytes of the app itself.</summary>
        public long AppSize { get; set; }
        /// <summary>Bytes of the app's documents and data.</summary>
        public long DocumentSize { get; set; }
        /// <summary>True when the app shares its documents with the computer (UIFileSharingEnabled).</summary>
        public bool AppShareOpen { get; set; }
        /// <summary>The PNG of the app's icon, once read through IPod.AppTools.</summary>
        public byte[] AppIcon { get; set; }
    }

    public class AppManager
    {
        public delegate void AppMessageHandle(string messID, params object[] parms);
        public delegate bool AppCofirmMessageHandle(string messID, params object[] parms);
        public delegate void TransSingleValueHanlder(long transValue);

        public event AppMessageHandle AppMessageEvent;
        /// <summary>Kept for the program's confirm dialog; no step here asks the user.</summary>
        public event AppCofirmMessageHandle AppCofirmMessageEvent;
        /// <summary>The percent done of the running install or archive.</summary>
        public event TransSingleValueHanlder TransSingleValueEvent;

        private const string StagingFolder = "/PublicStaging";
        private readonly IPod ipod;
        private readonly IPhone iphone;

        public AppManager(IPod ipod)
        {
            this.ipod = ipod;
            iphone = ipod.iPhoneObject;
        }

        /// <summary>The user apps, or with isSystem the system apps; null when the device gives no list.</summary>
        public List<ApplicationEntry> ParseAppList(bool isSystem)
        {
            AppInstallProxyService service = new AppInstallProxyService(iphone);
            if (!service.AppInstallProxyStatus)
            {
                return null;
            }
            Dictionary<string, object> apps = service.GetAppDetailInfo(isSystem ? "System" : "User");
            if (apps == null)
            {
                return null;
            }
            return apps.Values.OfType<Dictionary<string, object>>().Select(ToEntry).ToList();
        }

        /// <summary>Reads the user apps again, with their sizes as the device counts them now.</summary>
        public List<ApplicationEntry> LoadDeviceApps(bool isRefresh)
        {
            if (isRefresh)
            {
                iphone.RefreshAppUsage();
            }
            return ParseAppList(false);
        }

        private static ApplicationEntry ToEntry(Dictionary<string, object> app)
        {
            Func<string, string> get = key => app.ContainsKey(key) && app[key] != null ? app[key].ToString() : null;
            Func<string, long> getLong = key => { long v; return long.TryParse(get(key), out v) ? v : 0; };
            return new ApplicationEntry
            {
                AppKey = get("CFBundleIdentifier"),
                AppName = get("CFBundleDisplayName") ?? get("CFBundleName"),
                Version = get("CFBundleShortVersionString") ?? get("CFBundleVersion"),
                MinimumOSVersion = get("MinimumOSVersion"),
                AppSize = getLong("StaticDiskUsage"),
                DocumentSize = getLong("DynamicDiskUsage"),
                AppShareOpen = app.ContainsKey("UIFileSharingEnabled") && app["UIFileSharingEnabled"] is bool && (bool)app["UIFileSharingEnabled"]
            };
        }

        /// <summary>Copies the app's .ipa to the device and installs it; the copy is removed afterwards.</summary>
        public bool InstallApplication(ArchiveTypeEnum archiveType, AppModel app, bool isDeleteStaging)
        {
            if (app == null || !File.Exists(app.AppPath))
            {
                return false;
            }
            AppMessageEvent?.Invoke("MSG_App_Installing", app.AppName);
            if (!ipod.FileSystem.DirectoryExists(StagingFolder))
            {
                ipod.FileSystem.CreateDirectory(StagingFolder);
            }
            string devicePath = StagingFolder + "/" + Path.GetFileName(app.AppPath);
            ipod.FileSystem.CopyFileToDevice(app.AppPath, devicePath);
            bool result = RunInstallProxy(socket => iphone.ApplicationInstall(devicePath, socket));
            if (isDeleteStaging && ipod.FileSystem.FileExists(devicePath))
            {
                ipod.FileSystem.DeleteFile(devicePath);
            }
            LogMessager.WriteInfo(string.Format("Install application {0}: {1}", app.AppName, result));
            return result;
        }

        /// <summary>Archives the app on the device as /ApplicationArchives/&lt;AppKey&gt;.zip.</summary>
        public bool CompressSingleApp(ApplicationEntry app, ArchiveTypeEnum archiveType)
        {
            return RunInstallProxy(socket => iphone.CompressApplication(archiveType, app.AppKey, socket));
        }

        public bool RemoveAppArchive(string appKey)
        {
            return RunInstallProxy(socket => iphone.RemoveApplicationArchive(appKey, socket));
        }

        public bool RemoveApplication(string appKey, string appName, bool isShowMessage)
        {
            bool result = RunInstallProxy(socket => iphone.ApplicationUninstall(appKey, socket));
            if (isShowMessage)
            {
                AppMessageEvent?.Invoke(result ? "MSG_COM_Delete_Complete" : "MSG_COM_Delete_Failed", appName);
            }
            return result;
        }

        private bool RunInstallProxy(Func<long, bool> operation)
        {
            long socket, service;
            if (!iphone.AppStartInstallProxy(out socket, out service))
            {
                return false;
            }
            iphone.AppProxyProgreeEvent += Iphone_AppProxyProgreeEvent;
            try
            {
                return operation(socket);
            }
            finally
            {
                iphone.AppProxyProgreeEvent -= Iphone_AppProxyProgreeEvent;
                iphone.AppStopInstallProxy(service);
            }
        }

        private void Iphone_AppProxyProgreeEvent(byte[] plistdata)
        {
            try
            {
                Dictionary<string, object> progress = PListReadWrite.readPlist(plistdata) as Dictionary<string, object>;
                object percent;
                if (progress != null && progress.TryGetValue("PercentComplete", out percent))
                {
                    TransSingleValueEvent?.Invoke(Convert.ToInt64(percent));
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read app progress exception:" + ex.Message);
            }
        }
    }
}
