/*
 * Connects the App category to the shared transfer base: it installs an apk from the PC by upload,
 * uninstalls by package name, and maps HttpAppModel to the id, name, path and size the base
 * export, thumbnail and delete code need.
 */
using System.Collections;
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.Apk
{
    /// <summary>
    /// 手机应用: 查询、图标、导出安装包、安装、卸载
    /// </summary>
    public class HttpApp : BaseHttpCommunicate
    {
        public HttpApp(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.App)
        {
        }

        /// <summary>
        /// 安装电脑上的 apk
        /// </summary>
        public string InstallApk(string apkPath)
        {
            // A null folder adds no path query, so only the escaped file name goes in the URL. A
            // missing local file returns RequestFailed without any request.
            return UploadFile(AdHttpRequestURLManager.Install, apkPath, null);
        }

        /// <summary>
        /// 卸载应用 (包名)
        /// </summary>
        public string Delete(string packageName)
        {
            // The base Delete treats a string as a ready id, so the package name is sent
            // unchanged.
            return Delete(new[] { packageName });
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpAppModel app = item as HttpAppModel;
            // A null app name falls back to the package name. The .apk suffix gives the exported
            // file its extension.
            return app == null ? null : new ItemInfo { Id = app.pname, Name = (app.appname ?? app.pname) + ".apk", Path = app.scrPath, Size = app.size };
        }
    }
}
