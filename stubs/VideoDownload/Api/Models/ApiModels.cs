// Stands in for VideoDownload.Api.Models of the absent VideoDownload library: the network check and
// the names of the trial-limit settings that the program keeps in its config file.
using System.Net.NetworkInformation;

namespace VideoDownload.Api.Models
{
    public enum IsFrirstTimeEnum
    {
        First_Time = 1
    }

    /// <summary>Keys of the trial-limit values in the program's config file (the names are what is written).</summary>
    public enum MessageConfigEnum
    {
        RunTime,
        IsTimeLimit,
        LimitDays,
        LimitItems,
        FreeDays,
        FreeItems,
        IsExpiredForever,
        UsingTimesCount
    }

    public class VerifyInternet
    {
        public static VerifyInternet CreateInstence()
        {
            return new VerifyInternet();
        }

        /// <summary>True when a network interface other than loopback is up.</summary>
        public bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }

    /// <summary>
    /// Hands the browser cookies to the analytics service on the first start. Analytics is a vendor
    /// web service that is not rebuilt: this stand-in sends nothing.
    /// </summary>
    public class CookieHelper
    {
        public void SubmitBrowseCookies()
        {
        }
    }
}
