using System.Collections.Generic;

namespace AdHttpCommLibrary.Communicate
{
    /// <summary>
    /// 手机端助手App的请求地址与请求体格式(唯一一处)。
    /// 地址模板中 {0} 为设备的 IP:端口 (ARDeviceInfo.IPAddressPort)。
    /// 每个地址为 http://{0}/{分类}/{动作}; 请求体和应答体为 JSON (Newtonsoft.Json)。
    /// </summary>
    public partial class AdHttpRequestURLManager
    {
        private static AdHttpRequestURLManager instance;

        public static AdHttpRequestURLManager getInstance()
        {
            if (instance == null)
            {
                instance = new AdHttpRequestURLManager();
            }
            return instance;
        }

        public const string UrlTemplate = "http://{0}/{1}/{2}";

        // 分类
        public const string Contact = "contact";
        public const string Sms = "sms";
        public const string Calendar = "calendar";
        public const string CallLog = "calllog";
        public const string Photo = "photo";
        public const string Audio = "audio";
        public const string Video = "video";
        public const string Ringtone = "ringtone";
        public const string Document = "document";
        public const string Book = "book";
        public const string App = "app";
        public const string Permission = "permission";
        public const string Device = "device";

        // 动作
        public const string Query = "query";          // 列表 (POST AdHttpRequestBody 可选)
        public const string List = "list";            // 分页列表: path/albumId, start, count
        public const string Albums = "albums";        // 相册/专辑列表
        public const string Download = "download";    // 下载文件: path
        public const string Thumbnail = "thumbnail";  // 缩略图: path
        public const string Upload = "upload";        // 上传文件: 请求体为文件内容, 参数在查询串 (path, name, distinct)
        public const string Import = "import";        // 导入记录: JSON 数组, 查询串 distinct
        public const string Edit = "edit";            // 修改记录: JSON 数组
        public const string Delete = "delete";        // 删除: ids
        public const string Erase = "erase";          // 清空分类 (克隆手机前)
        public const string Search = "search";        // 按文件管理的类别 (all, document, image, audio, video, zip) 或扩展名查找: name, start, count
        public const string CreateFolder = "createfolder"; // path, name
        public const string Rename = "rename";        // path, target
        public const string Move = "move";            // path, target
        public const string Hide = "hide";            // ids
        public const string Show = "show";            // ids
        public const string DeleteHide = "deletehide";// ids
        public const string CreateAlbum = "createalbum"; // name
        public const string Install = "install";      // 上传 apk 并安装
        public const string Check = "check";          // 权限检查
        public const string SmsImport = "smsimport";  // 是否为默认短信应用
        public const string SetSmsApp = "setsmsapp";  // 请求设为默认短信应用
        public const string SdCard = "sdcard";        // SD卡写权限
        public const string Setting = "setting";      // 打开App设置界面
        public const string Info = "info";            // 设备信息 (DeviceBaseInfo)
        public const string Storage = "storage";      // 存储列表 (List<StorageModel>): 第一项为整机, 其后为内部存储与SD卡

        /// <summary>
        /// 生成请求地址
        /// </summary>
        public string GetURL(string ipAddressPort, string category, string action)
        {
            return string.Format(UrlTemplate, ipAddressPort, category, action);
        }
    }

    /// <summary>
    /// 请求体 (JSON)。各动作只用到其中的部分字段。
    /// </summary>
    public class AdHttpRequestBody
    {
        public string path { get; set; }
        public string target { get; set; }
        public string name { get; set; }
        public string albumId { get; set; }
        public int start { get; set; }
        public int count { get; set; }
        public bool sdCard { get; set; }
        public List<string> ids { get; set; }
    }
}
