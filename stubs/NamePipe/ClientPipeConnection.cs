// Stands in for the absent NamePipe library: the client end of the named pipe over which the
// program talks to its download helper process (the helper is a host program, not rebuilt).
// Each Connect opens the pipe; a message is its UTF-8 bytes after a 4-byte little-endian length.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace NamePipe
{
    public interface IInterProcessConnection : IDisposable
    {
        void Connect();
        void Close();
        string Read();
        void Write(string text);
    }

    /// <summary>What the download helper reports for a download request.</summary>
    public enum StatueEnum
    {
        Waiting,
        Success,
        Failed,
        NetworkOrNotAllowAccess,
        ServerRespondError,
        BadRequest,
        StartError,
        NoDownLoadDLL
    }

    public class ClientPipeConnection : IInterProcessConnection
    {
        private readonly string pipeName;
        private readonly string serverName;
        private NamedPipeClientStream stream;

        private const int ConnectTimeOut = 5000;

        public ClientPipeConnection(string pipeName, string serverName)
        {
            this.pipeName = pipeName;
            this.serverName = serverName;
        }

        public void Connect()
        {
            Close();
            stream = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut);
            stream.Connect(ConnectTimeOut);
        }

        public void Write(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? "");
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        public string Read()
        {
            int length = BitConverter.ToInt32(ReadExactly(4), 0);
            return Encoding.UTF8.GetString(ReadExactly(length));
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read == 0)
                {
                    throw new EndOfStreamException("The pipe " + pipeName + " was closed.");
                }
                done += read;
            }
            return buffer;
        }

        public void Close()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
