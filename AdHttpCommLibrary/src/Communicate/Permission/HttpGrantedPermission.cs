/*
 * Wraps the phone app's permission actions. Each call posts one action through the base class and
 * hands the raw reply to Raise, so PermissionResultEvent subscribers see every reply before the
 * caller gets it back, parsed or not.
 */
namespace AdHttpCommLibrary.Communicate.Permission
{
    /// <summary>
    /// 手机端App的权限: 是否已授权、是否为默认短信应用、请求设为默认短信应用
    /// </summary>
    public class HttpGrantedPermission : BaseHttpCommunicate
    {
        public delegate void PermissionResultHandler(string result);
        public event PermissionResultHandler PermissionResultEvent;

        public HttpGrantedPermission(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.Permission)
        {
        }

        /// <summary>
        /// 检查App是否已获授权; 0 为已授权, 结果码也由 PermissionResultEvent 给出
        /// </summary>
        public int CheckDevicePermisson()
        {
            int code;
            // A reply that isn't an integer, such as null or empty, becomes -1, while a reply of
            // "0" becomes 0.
            return int.TryParse(Raise(PostResult(AdHttpRequestURLManager.Check, null)), out code) ? code : -1;
        }

        public string CheckIsSetSMSImport(bool isImport)
        {
            // bool.ToString sends "True" or "False" in the name field.
            return Raise(PostResult(AdHttpRequestURLManager.SmsImport, new AdHttpRequestBody { name = isImport.ToString() }));
        }

        public string SetSMSApp()
        {
            return Raise(PostResult(AdHttpRequestURLManager.SetSmsApp, null));
        }

        private string Raise(string result)
        {
            PermissionResultEvent?.Invoke(result);
            return result;
        }
    }
}
