// Stands in for CloudManagerment.CloudManager of the absent CloudManagerment library: the client of
// the vendor's account service (sign in and out, create, profile, avatar, e-mail, password,
// third-party sign-in, coupons, licence move, support ticket). The service is not rebuilt: it is
// reached at the URL of the "UMSServiceUrl" app setting; with no URL set every call fails with
// LastErrors saying so. Requests are JSON over HTTP with the token as a Bearer header; a failed
// request leaves the HTTP status name in LastErrorCode (e.g. "PaymentRequired") and the service's
// message in LastErrors. The licence calls (AutoRegister, ReplaceLicence) always refuse. The
// remembered password is kept encrypted with ToolsHelper's AESManage, which the caller decrypts.
using CloudManagerment.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using ToolsHelper.AESManager;

namespace CloudManagerment
{
    public static class CloudManager
    {
        public static UserInfo UserRealInfo { get; set; }
        public static string LastErrors { get; private set; }
        public static string LastErrorCode { get; private set; }

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private static string BaseUrl
        {
            get
            {
                string url = ConfigurationManager.AppSettings["UMSServiceUrl"];
                return string.IsNullOrEmpty(url) ? null : url.TrimEnd('/');
            }
        }

        private static string Token
        {
            get { return UserRealInfo?.LoginInfo?.token; }
        }

        /// <summary>Sends one request; returns the "data" of the answer, or null with LastErrors set.</summary>
        internal static JToken Request(string method, string path, object body, string token = null)
        {
            LastErrors = "";
            LastErrorCode = null;
            if (BaseUrl == null)
            {
                LastErrors = "The account service URL (UMSServiceUrl) is not set.";
                return null;
            }
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), BaseUrl + path);
                if (!string.IsNullOrEmpty(token ?? Token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token ?? Token);
                }
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                using (HttpResponseMessage response = client.SendAsync(request).Result)
                {
                    string text = response.Content.ReadAsStringAsync().Result;
                    JObject json = null;
                    try { json = string.IsNullOrEmpty(text) ? null : JObject.Parse(text); } catch (JsonException) { }
                    if (!response.IsSuccessStatusCode)
                    {
                        LastErrorCode = response.StatusCode.ToString();
                        LastErrors = (string)json?["message"] ?? response.ReasonPhrase;
                        return null;
                    }
                    return json?["data"] ?? new JObject();
                }
            }
            catch (Exception ex)
            {
                Exception inner = ex is AggregateException ? ex.InnerException : ex;
                LastErrors = inner.Message;
                return null;
            }
        }

        private static bool SetLogin(JToken data, string password, bool isRememberMe)
        {
            if (data == null)
            {
                return false;
            }
            SetLoginInfo(data.ToObject<LoginInfo>());
            UserRealInfo.Password = AESManage.AESEncrypt(password, true);
            UMSConfigMamager.GetInstance().RecordUserInfo(UserRealInfo, isRememberMe);
            return true;
        }

        public static void SetLoginInfo(LoginInfo info)
        {
            UserRealInfo = new UserInfo { LoginInfo = info };
        }

        public static bool Login(string email, string password, bool isRememberMe)
        {
            return SetLogin(Request("POST", "/login", new { email, password }), password, isRememberMe);
        }

        /// <summary>Signs in again with the token recorded by the last sign-in.</summary>
        public static bool AutoLogin()
        {
            UserInfo recorded = UMSConfigMamager.GetInstance().ReadUserInfo();
            if (recorded?.LoginInfo?.token == null)
            {
                return false;
            }
            JToken data = Request("GET", "/user", null, recorded.LoginInfo.token);
            if (data == null)
            {
                UserRealInfo = recorded;
                return false;
            }
            LoginInfo info = data.ToObject<LoginInfo>();
            info.token = info.token ?? recorded.LoginInfo.token;
            UserRealInfo = new UserInfo { LoginInfo = info, Password = recorded.Password };
            return true;
        }

        /// <summary>Creates an account for a licence key on this machine. A licence call: this stand-in
        /// always refuses it (null, with LastErrors set).</summary>
        public static LoginInfo AutoRegister(string key, string mac, string quota)
        {
            LastErrors = "The licence service is not available.";
            return null;
        }

        public static bool CreateAccount(string email, string password, string confirmPassword, bool isRememberMe)
        {
            if (password != confirmPassword)
            {
                LastErrors = "The passwords do not match.";
                return false;
            }
            return SetLogin(Request("POST", "/register", new { email, password }), password, isRememberMe);
        }

        public static bool SignOut()
        {
            bool ok = Request("POST", "/logout", null) != null;
            if (ok)
            {
                UserRealInfo = null;
                UMSConfigMamager.GetInstance().CleanUserInfo();
            }
            return ok;
        }

        /// <summary>Reloads the profile (and the avatar) of the signed-in account.</summary>
        public static bool UpdateUserInfo()
        {
            if (Token == null)
            {
                return false;
            }
            JToken data = Request("GET", "/user", null);
            if (data == null)
            {
                return false;
            }
            LoginInfo info = data.ToObject<LoginInfo>();
            info.token = info.token ?? Token;
            UserRealInfo.LoginInfo = info;
            UpdateUserImage();
            return true;
        }

        public static bool UpdateUserImage()
        {
            string avatar = UserRealInfo?.LoginInfo?.avatar;
            if (string.IsNullOrEmpty(avatar))
            {
                return false;
            }
            try
            {
                UserRealInfo.image = client.GetByteArrayAsync(avatar).Result;
                return true;
            }
            catch (Exception ex)
            {
                LastErrors = (ex.InnerException ?? ex).Message;
                return false;
            }
        }

        public static bool ModifyInfo(string nickname)
        {
            bool ok = Request("PUT", "/user", new { nickname }) != null;
            if (ok)
            {
                UserRealInfo.LoginInfo.nickname = nickname;
            }
            return ok;
        }

        public static bool ModifyAvatar(string imagePath)
        {
            byte[] image = File.ReadAllBytes(imagePath);
            bool ok = Request("PUT", "/user/avatar", new { image = Convert.ToBase64String(image), name = Path.GetFileName(imagePath) }) != null;
            if (ok)
            {
                UserRealInfo.image = image;
            }
            return ok;
        }

        public static bool ModifyEmail(string email)
        {
            bool ok = Request("PUT", "/user/email", new { email }) != null;
            if (ok)
            {
                UserRealInfo.LoginInfo.email = email;
            }
            return ok;
        }

        public static bool ModifyPasswd(string oldPassword, string newPassword)
        {
            return Request("PUT", "/user/password", new { old_password = oldPassword, password = newPassword }) != null;
        }

        public static bool ResetPwdBySendEmail(string email)
        {
            return Request("POST", "/password/reset", new { email }) != null;
        }

        /// <summary>Asks the service to send the activation mail again.</summary>
        public static bool ActiveEmail()
        {
            return Request("POST", "/user/email/activate", null) != null;
        }

        /// <summary>Moves a licence key from the account of oldEmail to the signed-in account. A licence
        /// call: this stand-in always refuses it.</summary>
        public static bool ReplaceLicence(string key, string oldEmail)
        {
            LastErrors = "The licence service is not available.";
            return false;
        }

        public static List<CouponInfo> GetCoupon(string token)
        {
            return Request("GET", "/coupons", null, token)?.ToObject<List<CouponInfo>>();
        }

        /// <summary>Opens the service's support-ticket page for the signed-in account in the browser.</summary>
        public static bool OpenTicket()
        {
            if (BaseUrl == null || Token == null)
            {
                LastErrors = BaseUrl == null ? "The account service URL (UMSServiceUrl) is not set." : "Not signed in.";
                return false;
            }
            Process.Start(BaseUrl + "/ticket?token=" + Uri.EscapeDataString(Token));
            return true;
        }

        /// <summary>Finishes a third-party sign-in that had no account: links it to a new e-mail account.</summary>
        public static bool OauthThirdAccount(ThirdAccountInfo account, string email, string password)
        {
            if (account == null)
            {
                LastErrors = "No third-party sign-in is pending.";
                return false;
            }
            return SetLogin(Request("POST", "/oauth/register", new { account.service, account.oauth_token, email, password }), password, true);
        }

        public static bool UnBindThirdAccount(string service)
        {
            bool ok = Request("DELETE", "/oauth/" + Uri.EscapeDataString(service), null) != null;
            if (ok && UserRealInfo?.LoginInfo?.oauths != null)
            {
                UserRealInfo.LoginInfo.oauths.RemoveAll(p => p.service == service);
            }
            return ok;
        }

        /// <summary>Signs in with google, facebook or twitter in the browser; the result goes to the registered action.</summary>
        public static void ThirdpartyLogin(string service, bool openBrowser)
        {
            CouldEventManager.RunBrowserSignIn(BaseUrl, "/oauth/" + Uri.EscapeDataString(service), null, openBrowser);
        }

        /// <summary>Links google, facebook or twitter to the signed-in account in the browser.</summary>
        public static void BindThirdAccount(string service, bool openBrowser)
        {
            CouldEventManager.RunBrowserSignIn(BaseUrl, "/oauth/" + Uri.EscapeDataString(service), Token, openBrowser);
        }

        /// <summary>Called with the answer of the browser sign-in: a token signs in, otherwise the pending third-party account is returned.</summary>
        internal static int CompleteBrowserSignIn(System.Collections.Specialized.NameValueCollection query, out ThirdAccountInfo account)
        {
            account = null;
            if (!string.IsNullOrEmpty(query["error"]))
            {
                LastErrors = query["error"];
                return -1;
            }
            if (!string.IsNullOrEmpty(query["token"]))
            {
                UserInfo old = UserRealInfo;
                SetLoginInfo(new LoginInfo { token = query["token"] });
                if (!UpdateUserInfo())
                {
                    UserRealInfo = old;
                    return -1;
                }
                UMSConfigMamager.GetInstance().RecordUserInfo(UserRealInfo, false);
                return 0;
            }
            account = new ThirdAccountInfo { service = query["service"], oauth_token = query["oauth_token"] };
            return 1;
        }
    }
}
