using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AndroidDevice;

namespace AdHttpCommLibrary.Tests
{
    /// <summary>A stand-in phone on a free port with its own temp folder.</summary>
    public sealed class StandInPhone : IDisposable
    {
        public PhoneServer Server { get; }
        public string Folder { get; }
        public string Address => Server.Address;

        public StandInPhone()
        {
            Folder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            // Port 0 lets the system choose a free port; the probe is stopped before the server
            // binds that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new PhoneServer(port, Folder);
            Server.Start();
        }

        public string PhoneFile(string phonePath, string content)
        {
            // The file is written at the local path the server's storage gives for the phone path,
            // so the server finds it there.
            string path = Server.Storage.Resolve(phonePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            Server.Dispose();
            // A failed delete leaves the temp folder behind instead of failing the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
