// Stands in for CloudManagerment.Model.UMSConfigMamager of the absent CloudManagerment library:
// keeps the signed-in account (token, profile, remembered password) in a JSON file under
// the program's application-data folder (beside its other settings, in Configue), so the next
// start can sign in again without asking.
using Newtonsoft.Json;
using System.IO;
using ToolsHelper.Tool;

namespace CloudManagerment.Model
{
    public class UMSConfigMamager
    {
        private static UMSConfigMamager instance;
        private static readonly object lockObj = new object();

        private readonly string ConfigPath = Path.Combine(Tools.GetAPPDATAPath(), "Configue", "UMSUser.json");

        private UMSConfigMamager()
        {
        }

        public static UMSConfigMamager GetInstance()
        {
            lock (lockObj)
            {
                return instance ?? (instance = new UMSConfigMamager());
            }
        }

        /// <summary>Writes the account; without rememberPassword the password is left out of the file.</summary>
        public void RecordUserInfo(UserInfo info, bool rememberPassword)
        {
            if (info == null)
            {
                return;
            }
            UserInfo record = new UserInfo { LoginInfo = info.LoginInfo, Password = rememberPassword ? info.Password : null };
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(record));
        }

        public UserInfo ReadUserInfo()
        {
            try
            {
                return File.Exists(ConfigPath) ? JsonConvert.DeserializeObject<UserInfo>(File.ReadAllText(ConfigPath)) : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public void CleanUserInfo()
        {
            if (File.Exists(ConfigPath))
            {
                File.Delete(ConfigPath);
            }
        }
    }
}
