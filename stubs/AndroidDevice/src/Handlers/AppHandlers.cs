// Stands in for the Android phone's companion app: installed apps are the .apk files in the
// stand-in's ".apps" folder, named by package; install (or an upload, as the app pages' imports
// send it) copies an uploaded apk there, uninstall removes it.
using System.IO;
using System.Linq;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Model;

namespace AndroidDevice.Handlers
{
    public class AppHandlers : IPhoneHandlers
    {
        public const string AppFolder = "/.apps";

        public void Register(PhoneServer server)
        {
            string category = AdHttpRequestURLManager.App;
            server.Handle(category, AdHttpRequestURLManager.Query, r =>
            {
                string dir = r.Storage.Resolve(AppFolder);
                r.Reply(!Directory.Exists(dir) ? new HttpAppModel[0] : Directory.GetFiles(dir, "*.apk").OrderBy(p => p).Select(p => new HttpAppModel
                {
                    pname = Path.GetFileNameWithoutExtension(p),
                    appname = Path.GetFileNameWithoutExtension(p),
                    scrPath = r.Storage.ToPhonePath(p),
                    size = new FileInfo(p).Length
                }).ToArray());
            });
            System.Action<PhoneRequest> install = r =>
            {
                string dir = r.Storage.Resolve(AppFolder);
                Directory.CreateDirectory(dir);
                File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(r.Query("name"))), r.Body);
                r.Reply(BaseHttpCommunicate.Success);
            };
            server.Handle(category, AdHttpRequestURLManager.Install, install);
            server.Handle(category, AdHttpRequestURLManager.Upload, install);
            server.Handle(category, AdHttpRequestURLManager.Delete, r =>
            {
                var deleted = (r.Args.ids ?? new System.Collections.Generic.List<string>())
                    .Where(p => File.Exists(r.Storage.Resolve(AppFolder + "/" + p + ".apk"))).ToList();
                deleted.ForEach(p => File.Delete(r.Storage.Resolve(AppFolder + "/" + p + ".apk")));
                r.Reply(deleted);
            });
            server.Handle(category, AdHttpRequestURLManager.Download, r => r.ReplyFile(r.Storage.Resolve(r.Args.path)));
        }
    }
}
