using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace AndroidTransfer.Utilities
{

    public class DownloaderSocket
    {
        /// <summary>
        /// Filled by SendDownloadCommand through a ref call to ModuleHelper before each send, so a
        /// value set through DownloadURL can be replaced at that point.
        /// </summary>
        private string _downloadURL = "";
        private string _downloadFileName = "";
        /// <summary>
        /// Created lazily by getInstence; every caller of getInstence shares this one object, with
        /// its port, URL and event subscribers.
        /// </summary>
        private static DownloaderSocket _instence;
        /// <summary>
        /// Listening socket. CloseSocketConnect closes and nulls it, which makes a blocked Accept
        /// in WatchConnecting throw and ends that loop.
        /// </summary>
        private Socket _socketwatch;
        private string _ip = "";
        /// <summary>
        /// Starting port. CycleCheckPort may raise it in steps of 10 before binding, so read Port
        /// after StartMonitorMsg returns true to learn the port actually bound.
        /// </summary>
        private int _port = 10208;
        /// <summary>
        /// Both loops check this flag only between blocking calls, so setting it false does not
        /// interrupt an Accept or Receive that is already waiting; a loop stops after its next call
        /// returns.
        /// </summary>
        private bool _isListenConnect = true;

        public static DownloaderSocket getInstence()
        {
            if (_instence == null)
            {
                _instence = new DownloaderSocket();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        public string DownloadURL
        {
            get { return _downloadURL; }
            set { _downloadURL = value; }
        }

        public string DownloadFileName
        {
            get { return _downloadFileName; }
            set { _downloadFileName = value; }
        }
        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public bool IsListenConnect
        {
            get { return _isListenConnect; }
            set { _isListenConnect = value; }
        }


        //download error event
        public event DownloadErrorHanlder DownloadErrorEvent;
        public delegate void DownloadErrorHanlder(string message);

        //download success event
        public event DownloadSuccessHanlder DownloadSuccessEvent;
        /// <summary>
        /// Passes the helper's socket so a handler can reply on it, for example with
        /// SendMsgToClient.
        /// </summary>
        public delegate void DownloadSuccessHanlder(Socket socket);

        //decompress failure or success
        public event DecompressMessageHanlder DecompressMessageEvent;
        public delegate void DecompressMessageHanlder(string message);

        //download progress
        public event DownloadProgressHanlder DownloadProgressEvent;
        /// <summary>
        /// progress is the number parsed after "progress:" and speed the integer after "speed:" in
        /// a helper message.
        /// </summary>
        public delegate void DownloadProgressHanlder(double progress, int speed);

        /// <summary>
        /// Each On* method raises its event on the calling thread. For helper messages that is a
        /// receiveMessage background thread, so handlers that touch the UI must marshal to it.
        /// </summary>
        private void OnDownloadErrorMsg(string message)
        {
            if (DownloadErrorEvent != null)
            {
                DownloadErrorEvent(message);
            }
        }

        private void OnDownloadProgress(double progress, int speed)
        {
            if (DownloadProgressEvent != null)
            {
                DownloadProgressEvent(progress, speed);
            }
        }

        private void OnDownloadSuccessMsg(Socket socket)
        {
            if (DownloadSuccessEvent != null)
            {
                DownloadSuccessEvent(socket);
            }
        }

        private void OnDecompressMsg(string message)
        {
            if (DecompressMessageEvent != null)
            {
                this.DecompressMessageEvent(message);
            }
        }

        /// <summary>
        /// Checks the system's active TCP listeners for an endpoint on this port on any local
        /// address. If the query throws, the port is reported as not in use.
        /// </summary>
        private bool PortInUse(int port)
        {
            bool inUse = false;
            try
            {
                IPEndPoint[] ipEndPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
                if (ipEndPoints != null)
                {
                    foreach (IPEndPoint endPoint in ipEndPoints)
                    {
                        if (endPoint.Port == port)
                        {
                            inUse = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                inUse = false;
            }
            return inUse;
        }

        /// <summary>
        /// Checks at most five ports from _port upward in steps of 10 and stops at the first one no
        /// listener holds. Example: with 10208 and 10218 taken, it checks 10228, finds it free and
        /// leaves _port at 10228. If all five checked ports are taken, the last step still adds 10,
        /// leaving 10258.
        /// </summary>
        private void CycleCheckPort()
        {
            for (int i = 0; i < 5; i++)
            {
                var result = PortInUse(_port);
                if (result == false)
                {
                    break;
                }
                _port += 10;
            }
        }

        /// <summary>
        /// Returns the first IPv4 address of this host that passes IsRightIP and is not 127.0.0.1.
        /// If no address qualifies, First throws on the empty list and the catch returns the empty
        /// string.
        /// </summary>
        private string GetLocalIPs()
        {
            string ipaddr = "";
            try
            {
                IPHostEntry ips = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                if (ips.AddressList != null && ips.AddressList.Count() > 0)
                {
                    List<string> strIPList = new List<string>();
                    foreach (IPAddress item in ips.AddressList)
                    {
                        var ipText = item.ToString();
                        if (IsRightIP(ipText) && item.AddressFamily == AddressFamily.InterNetwork && ipText != "127.0.0.1")
                        {
                            strIPList.Add(ipText);
                        }
                    }
                    ipaddr = strIPList.First();
                }
            }
            catch (Exception ex)
            {
            }
            return ipaddr;
        }

        private bool IsRightIP(string strIPadd)
        {
            if (Regex.IsMatch(strIPadd, @"[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}"))
            {
                string[] ipsplit = strIPadd.Split('.');
                if (ipsplit.Length == 4 || ipsplit.Length == 6)
                {
                    if (int.Parse(ipsplit[0]) < 256 && int.Parse(ipsplit[1]) < 256 &
                        int.Parse(ipsplit[2]) < 256 & int.Parse(ipsplit[3]) < 256)
                        return true;
                    else
                        return false; ;
                }
                else
                {
                    return (false);
                }
            }
            else
            {
                return (false);
            }
        }

        /// <summary>
        /// Returns true once the listener is bound and the accept thread is running, and false if
        /// any step throws, for example when the bind fails. The bind is to loopback, so only local
        /// processes can connect. It sets _isListenConnect to true, so calling it again after a
        /// stop lets the new loops run.
        /// </summary>
        public bool StartMonitorMsg()
        {
            bool isSuccess = false;
            try
            {
                CycleCheckPort();
                // Overwrites any value set through Ip; the bind below reads it back through the Ip
                // property.
                _ip = "127.0.0.1";
                //socket
                _socketwatch = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                //bind
                IPEndPoint point = new IPEndPoint(IPAddress.Parse(Ip), _port);
                _socketwatch.Bind(point);
                //listen
                _socketwatch.Listen(20);
                //watch connecting
                ThreadStart childref = new ThreadStart(WatchConnecting);
                Thread childThread = new Thread(childref);
                // Marked as background so the accept loop does not keep the process alive on exit.
                childThread.IsBackground = true;
                childThread.Start();

                isSuccess = true;
                _isListenConnect = true;
            }
            catch (Exception ex)
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Accepts one client at a time and reads its first message on this thread, so a second
        /// helper waits in the backlog until the first one's handshake read returns. A match starts
        /// a reader thread and sends the command, and the loop goes back to accepting.
        /// </summary>
        private void WatchConnecting()
        {
            Socket suckclient = null;
            while (true)
            {
                if (!_isListenConnect)
                {
                    if (suckclient != null && suckclient.Connected)
                    {
                        suckclient.Close();
                    }
                    break;
                }
                try
                {
                    // Blocks until a client connects. When CloseSocketConnect closes the listener,
                    // this throws and the loop ends.
                    suckclient = _socketwatch.Accept();
                }
                catch (Exception ex)
                {
                    if (suckclient != null)
                    {
                        suckclient.Close();
                    }
                    break;
                }
                if (suckclient != null)
                {
                    if (suckclient.Connected)
                    {
                        // The whole handshake must arrive in this first Receive and equal
                        // "connected_success" exactly, with no extra bytes or trailing newline.
                        byte[] result = new byte[1024 * 1024];

                        try
                        {
                            int receiveNumber = suckclient.Receive(result);
                            if (receiveNumber > 0)
                            {
                                string receivedText = Encoding.UTF8.GetString(result, 0, receiveNumber);
                                if (!string.IsNullOrEmpty(receivedText) && receivedText == "connected_success")
                                {
                                    // The reader thread starts before the command is sent, so a
                                    // quick reply is already being read.
                                    ParameterizedThreadStart childref = new ParameterizedThreadStart(receiveMessage);
                                    Thread childThread = new Thread(childref);
                                    childThread.IsBackground = true;
                                    childThread.Start(suckclient);

                                    //send the download command to Client
                                    SendDownloadCommand(suckclient);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed handshake read closes only this client; the accept loop
                            // keeps serving later helpers.
                            suckclient.Close();
                            continue;
                        }
                    }
                }
            }
        }

        //send the download command to Client              

        private void SendDownloadCommand(Socket socket)
        {
            // Runs after the handshake and again on each RequestError or DonwloadError, so every
            // retry re-reads the URL and name from ModuleHelper.
            if (socket != null)
            {
                ModuleDownload.ModuleHelper.getInstence().GetRequestURL(ref _downloadURL, ref _downloadFileName);

                // Format is "URL:\" followed by the URL, a bar and the file name; with URL U and
                // name F the helper receives URL:\U|F.
                var strMsgTo = "URL:\\" + _downloadURL + "|" + _downloadFileName;
                SendMsgToClient(socket, strMsgTo);
            }
        }

        /// <summary>
        /// Each Receive is split at the DownloadMsgEnum names, and each piece is handled as one
        /// message. A read of 0 bytes means the helper closed the connection, and the loop ends.
        /// </summary>
        private void receiveMessage(object socketclientpara)
        {
            Socket socketclient = socketclientpara as Socket;
            while (true)
            {
                if (!_isListenConnect)
                {
                    break;
                }
                // A fresh 1 MiB buffer for each read; text longer than that arrives over two reads
                // and is parsed as separate pieces.
                byte[] result = new byte[1024 * 1024];
                try
                {
                    int receiveNumber = socketclient.Receive(result);
                    if (receiveNumber <= 0)
                    {
                        socketclient.Close();
                        break;
                    }
                    string receivedText = Encoding.UTF8.GetString(result, 0, receiveNumber);
                    // Messages carry no separator, so two sent close together can arrive in one
                    // Receive; the text is split at each message name and each piece is handled.
                    foreach (string strData in Regex.Split(receivedText, "(" + string.Join("|", Enum.GetNames(typeof(DownloadMsgEnum))) + ")"))
                    {
                        // The split pattern is a capture group, so the names themselves come back
                        // as pieces, and the text between them, such as a progress line, comes
                        // back as its own piece. Empty strings appear between adjacent names and
                        // are skipped here.
                        if (!string.IsNullOrEmpty(strData))
                        {
                            if (strData == DownloadMsgEnum.Success.ToString())
                            {
                                OnDownloadSuccessMsg(socketclient);
                            }
                            else if (strData == DownloadMsgEnum.DecompressSuccess.ToString() ||
                                     strData == DownloadMsgEnum.DecompressError.ToString())
                            {
                                OnDecompressMsg(strData);
                            }
                            else if (strData == DownloadMsgEnum.RequestError.ToString() ||
                                     strData == DownloadMsgEnum.DonwloadError.ToString())
                            {
                                // A request or download error is logged and answered by resending
                                // the download command on the same socket; no error event is
                                // raised for it.
                                ToolsHelper.SysLog.LogMessager.WriteInfo("Download file error:" + strData);
                                SendDownloadCommand(socketclient);
                            }
                            else
                            {
                                // Any piece that is neither a known name nor a progress line
                                // counts as a download error and goes to DownloadErrorEvent.
                                bool isDownloadError = true;
                                if (strData.Contains("-") && strData.Contains("progress:"))
                                {
                                    isDownloadError = false;
                                    // Example trace: "x-progress:45.5 speed:320" splits at "-"
                                    // into "x" and "progress:45.5 speed:320". The last part splits
                                    // at spaces into two tokens, giving progress 45.5 and speed
                                    // 320. A missing speed token leaves speed at 0.
                                    string[] progressArray = strData.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (progressArray != null && progressArray.Count() > 0)
                                    {
                                        string[] progressAndSpeed = progressArray.Last().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                        if (progressAndSpeed != null && progressAndSpeed.Count() > 0)
                                        {
                                            try
                                            {
                                                double dProgress = 0;
                                                int iSpeed = 0;
                                                foreach (var item in progressAndSpeed)
                                                {
                                                    if (item.Contains("progress:"))
                                                    {
                                                        dProgress = Convert.ToDouble(item.Replace("progress:", ""));
                                                    }
                                                    else if (item.Contains("speed:"))
                                                    {
                                                        iSpeed = Convert.ToInt32(item.Replace("speed:", ""));
                                                    }
                                                }
                                                OnDownloadProgress(dProgress, iSpeed);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A value that fails to convert is only logged;
                                                // isDownloadError is already false, so no error
                                                // event is raised for that piece.
                                                ToolsHelper.SysLog.LogMessager.WriteInfo("convert progress exception:" + ex.Message);
                                            }
                                        }

                                    }
                                }
                                if (isDownloadError)
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("Download file error:" + strData);
                                    OnDownloadErrorMsg(strData);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A socket failure, or an exception thrown by an event handler called above,
                    // ends this reader and closes the client; the accept loop is not affected.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Service receive sockect exception:" + ex.Message);
                    socketclient.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Sends the UTF-8 bytes with no terminator or length prefix. If the socket is not
        /// connected, nothing is sent, and a failed send is swallowed, so the caller gets no result
        /// either way.
        /// </summary>
        public void SendMsgToClient(Socket socket, string message)
        {
            try
            {
                if (socket != null && socket.Connected)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(message);
                    socket.Send(buffer);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Closes only the listener and leaves _isListenConnect unchanged; client sockets stay open
        /// until their reader thread ends. A second call does nothing, because the field is null
        /// after the first.
        /// </summary>
        public void CloseSocketConnect()
        {
            try
            {
                if (_socketwatch != null)
                {
                    _socketwatch.Close();
                    _socketwatch.Dispose();
                    _socketwatch = null;
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
