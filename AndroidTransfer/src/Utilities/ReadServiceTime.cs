/*
 * Reads the current UTC time from the network, compares it with the local clock, and can set the
 * Windows clock through kernel32. GetTime queries a host over the daytime protocol on TCP port 13
 * through GetNISTTime, which records the local UTC moment in LastSysTime just before it reads the
 * reply. WindowsClockIncorrect then compares the two times with SecondsDifference against a
 * 15-second threshold. GetHttpWebDate is a separate path that takes the Date header from the first
 * web server that answers. SetWindowsClock copies a DateTime into the SYSTEMTIME structure for the
 * native SetSystemTime call.
 */
namespace AndroidTransfer.Utilities
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.IO;

    public class ReadServiceTime
    {

        /// <summary>
        /// 最后一次系统时间
        /// </summary>
        public static DateTime LastSysTime;
        /// <summary>
        /// 响应时间误差
        /// </summary>
        private const int THRESHOLD_SECONDS = 15;
        /// <summary>
        /// SYSTEMTIME struct, TimeZone independent
        /// </summary>
        public struct SYSTEMTIME {
            /// <summary>
            /// The field order matches the Win32 SYSTEMTIME layout that the extern calls marshal by
            /// reference, so reordering the fields would corrupt every value passed.
            /// </summary>
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }
        /// <summary>
        /// Get Coordinated Universal Time. (GMT +0)
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError=true)]
        private static extern int GetSystemTime(ref SYSTEMTIME stru);

        /// <summary>
        /// Set Coordinated Universal Time. (GMT +0)
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError=true)]
        private static extern int SetSystemTime(ref SYSTEMTIME stru);

        private static string[] Servers = new string[] { 
        "129.6.15.28", 
        "129.6.15.29", 
        "132.163.4.101", 
        "132.163.4.102", 
        "132.163.4.103", 
        "128.138.140.44", 
        "192.43.244.18", 
        "131.107.1.10", 
        "66.243.43.21", 
        "216.200.93.8", 
        "208.184.49.9", 
        "207.126.98.204", 
        "205.188.185.33" };

        /// <summary>
        /// Reset to empty at the start of each GetTime call and set only when a host returns a
        /// usable time. GetTime tests it to decide whether to fall back to the local clock.
        /// </summary>
        public static string LastHost = "";

        public static DateTime GetTime()
        {
            string host = null;
            DateTime LastSysDateTime = new DateTime();
            LastHost = "";
            // Stops at the first reply that parses to a time later than DateTime.MinValue, which
            // is the failure value of GetNISTTime.
            foreach (string tryHost in Servers)
            {
                host = tryHost;
                host = "www.apple.com";
                LastSysDateTime = GetNISTTime(host);
                if (LastSysDateTime > DateTime.MinValue)
                {
                    LastHost = host;
                    break;
                }
            }
            // When no host answers, the local UTC clock is returned. LastSysTime keeps the value
            // from the last connection that opened, or DateTime.MinValue if none ever did.
            if (string.IsNullOrEmpty(LastHost))
            {
                LastSysDateTime = DateTime.UtcNow;
            }
            return LastSysDateTime;
        }
        
        public static DateTime? GetHttpWebDate()
        {
            DateTime? curTime = null;
            string[] httpServers = { "http://www.apple.com", "http://www.microsoft.com/", "http://www.bing.com", "http://www.google.com" };
            if (httpServers != null && httpServers.Count() > 0)
            {
                // Tries each URL in order. A failed request or an unparseable header resets
                // curTime to null and moves on to the next URL, so null is returned only when none
                // succeeds.
                for (int i = 0; i < httpServers.Count(); i++)
                {
                    try
                    {
                        using (HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(new Uri(httpServers[i]))).GetResponse())
                        {
                            WebHeaderCollection responseHeaders = response.Headers;
                            if (responseHeaders != null && responseHeaders.Count > 0)
                            {
                                string encodedUsernameAndPassword = responseHeaders.Get("Date");
                                if (!string.IsNullOrEmpty(encodedUsernameAndPassword))
                                {
                                    // The first non-empty Date header ends the loop. A response
                                    // without that header lets the loop continue.
                                    curTime = Convert.ToDateTime(encodedUsernameAndPassword);
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        curTime = null;
                    }
                }
            }
            return curTime;
        }

        public static int SecondsDifference(DateTime dt1, DateTime dt2)
        {
            TimeSpan ts = dt1.Subtract(dt2);
            // Only the hours, minutes and seconds parts of the span are summed. For example, a
            // span of 1 h 2 min 5 s gives 3600 + 120 + 5 = 3725.
            return ts.Seconds + ts.Minutes * 60 + ts.Hours * 3600;
        }

        /// <summary>
        /// 判断系统时间是否异常
        /// </summary>
        public static bool WindowsClockIncorrect()
        {
            // GetTime is evaluated before LastSysTime is read, so the comparison uses the
            // timestamp taken during that same network query.
            int res = SecondsDifference(GetTime(), LastSysTime);
            // A gap of 20 seconds in either direction returns true; a gap of exactly 15 returns
            // false.
            if (Math.Abs(res) > THRESHOLD_SECONDS)
            {
                return true;
            }
            return false;
        }

        private static DateTime GetNISTTime(string host)
        {
            string reply = null;
            try
            {
                // Any failure to connect or read returns DateTime.MinValue, which GetTime treats
                // as no answer from this host.
                var cl = new TcpClient(host, 13);
                NetworkStream ns = cl.GetStream();
                var sr = new StreamReader(ns);
                // Taken after the connection opens and before the reply is read, so it
                // approximates the local UTC moment that the server's answer refers to.
                LastSysTime = DateTime.UtcNow;
                reply = sr.ReadToEnd();
                sr.Close();
            }
            catch (SocketException)
            {
                return DateTime.MinValue;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
            // A reply shorter than 47 characters can't hold the tag checked next, which runs from
            // index 38 through index 46.
            if (reply == null || reply.Length < 47)
            {
                return DateTime.MinValue;
            }
            string utc = reply.Substring(38, 9);
            if (utc != "UTC(NIST)")
            {
                return DateTime.MinValue;
            }
            // A reply is accepted only when the character at index 30 is "0"; any other character
            // there rejects it.
            string status = reply.Substring(30, 1);
            if (status != "0")
            {
                return DateTime.MinValue;
            }

            // Fields are read at fixed offsets: the day number at 1 to 5, the two-digit year at 7,
            // then month, day, hour, minute and second every three characters from 10. A
            // non-numeric field makes int.Parse throw outside the try above, and the exception
            // reaches the caller.
            int mjd = int.Parse(reply.Substring(1, 5));
            int yr = int.Parse(reply.Substring(7, 2));
            int mo = int.Parse(reply.Substring(10, 2));
            int dy = int.Parse(reply.Substring(13, 2));
            int hr = int.Parse(reply.Substring(16, 2));
            int mm = int.Parse(reply.Substring(19, 2));
            int sc = int.Parse(reply.Substring(22, 2));
            // The day number picks the century. A day number of 60000 with year field 23 gives
            // 2023, while 50000 with year 95 gives 1995; day numbers below 15020 are rejected.
            if (mjd < 15020)
            {
                return DateTime.MinValue;
            }
            if (mjd > 51544)
            {
                yr = yr + 2000;
            }
            else
            {
                yr = yr + 1900;
            }
            // The fields are UTC values but the result has DateTimeKind.Unspecified. An
            // out-of-range field, such as month 13, throws ArgumentOutOfRangeException to the
            // caller.
            return new DateTime(yr, mo, dy, hr, mm, sc);
        }

        /// <summary>
        /// Set Windows Time
        /// </summary>
        public static void SetWindowsClock(DateTime dt)
        {
            // SetSystemTime reads these fields as UTC, so dt must already be in UTC. Its return
            // value is ignored here.
            SYSTEMTIME st = new SYSTEMTIME( );
            st.wYear = (short)dt.Year;
            st.wMonth = (short)dt.Month;
            st.wDay = (short)dt.Day;
            st.wDayOfWeek = (short)dt.DayOfWeek;
            st.wHour = (short)dt.Hour;
            st.wMinute = (short)dt.Minute;
            st.wSecond = (short)dt.Second;
            st.wMilliseconds = (short)dt.Millisecond;
            SetSystemTime(ref st);
        }
    }
}
