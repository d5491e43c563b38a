// Stands in for the Android phone's companion app: an HttpListener on 127.0.0.1 that hands each
// request "/{category}/{action}" (AdHttpRequestURLManager) to the handler registered for it.
// Handlers live in classes implementing IPhoneHandlers, found in this assembly when the server
// is made, so a new category is added by adding a file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace AndroidDevice
{
    public interface IPhoneHandlers
    {
        void Register(PhoneServer server);
    }

    public class PhoneServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Action<PhoneRequest>> handlers = new Dictionary<string, Action<PhoneRequest>>(StringComparer.OrdinalIgnoreCase);
        private Thread thread;

        public PhoneStorage Storage { get; private set; }

        /// <summary>IP:端口, as the client classes take it (ARDeviceInfo.IPAddressPort)</summary>
        public string Address { get; private set; }

        public PhoneServer(int port, string folder)
        {
            Storage = new PhoneStorage(folder);
            Address = "127.0.0.1:" + port;
            listener.Prefixes.Add("http://" + Address + "/");
            foreach (Type type in typeof(PhoneServer).Assembly.GetTypes().Where(p => typeof(IPhoneHandlers).IsAssignableFrom(p) && !p.IsAbstract))
            {
                ((IPhoneHandlers)Activator.CreateInstance(type)).Register(this);
            }
        }

        /// <summary>Registers the handler of "/{category}/{action}"</summary>
        public void Handle(string category, string action, Action<PhoneRequest> handler)
        {
            handlers[category + "/" + action] = handler;
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true, Name = "PhoneServer" };
            thread.Start();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            PhoneRequest request = new PhoneRequest(context, Storage);
            try
            {
                Action<PhoneRequest> handler;
                if (handlers.TryGetValue(request.Category + "/" + request.Action, out handler))
                {
                    lock (Storage)
                    {
                        handler(request);
                    }
                }
                else
                {
                    request.Fail(HttpStatusCode.NotFound);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                request.Fail(ex is System.IO.FileNotFoundException || ex is System.IO.DirectoryNotFoundException ? HttpStatusCode.NotFound : HttpStatusCode.InternalServerError);
            }
        }

        public void Dispose()
        {
            try
            {
                listener.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
