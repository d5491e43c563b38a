// Stands in for CloudManagerment.Model of the absent CloudManagerment library: the account data
// the account service returns (lower-case JSON fields) and what the client keeps of it.
using System.Collections.Generic;

namespace CloudManagerment.Model
{
    public class OauthInfo
    {
        public string service { get; set; }
        public string nickname { get; set; }
    }

    public class LoginInfo
    {
        public string token { get; set; }
        public string email { get; set; }
        public string nickname { get; set; }
        public string avatar { get; set; }
        public bool is_active { get; set; }
        public bool is_default_password { get; set; }
        public List<OauthInfo> oauths { get; set; }
    }

    public class UserInfo
    {
        public LoginInfo LoginInfo { get; set; }
        /// <summary>The avatar image bytes, fetched from LoginInfo.avatar.</summary>
        public byte[] image { get; set; }
        /// <summary>The remembered password, encrypted (AESManage.AESEncrypt, machine scope).</summary>
        public string Password { get; set; }
    }

    /// <summary>A third-party (google, facebook, twitter) sign-in that has no account yet.</summary>
    public class ThirdAccountInfo
    {
        public string service { get; set; }
        public string oauth_token { get; set; }
    }

    /// <summary>A coupon of the account; the program only counts them.</summary>
    public class CouponInfo
    {
    }
}
