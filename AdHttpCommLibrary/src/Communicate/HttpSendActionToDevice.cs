/*
 * Builds a one-off base client under the Permission category only to post the Setting action, and
 * returns its reply code.
 */
namespace AdHttpCommLibrary.Communicate
{
    /// <summary>
    /// 让手机端App执行界面动作
    /// </summary>
    public class HttpSendActionToDevice
    {
        /// <summary>
        /// 在手机上打开App的权限设置界面
        /// </summary>
        public static string SendSwitchAPPSettingView(string ipAddressPort)
        {
            return new BaseHttpCommunicate(ipAddressPort, AdHttpRequestURLManager.Permission).OpenSetting();
        }
    }
}
