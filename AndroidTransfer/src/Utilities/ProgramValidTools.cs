/*
 * Decides at startup whether the program starts a fresh trial or continues one. It keeps the trial
 * limits (limit days and items, remaining days and items, expiry) in AES-encrypted values of an
 * INI config file. VerifyProgramValid drives the flow: if no readable run time is stored, it seeds
 * default limits and writes them; otherwise it reloads them through ReadConfigFileData, which
 * calls ComputerFreeDays when the trial is time-limited. The properties on the one shared instance
 * are then read by OpenRegisterWindow and the import-checking methods, which cut incoming lists to
 * the free allowance, or to 1000 for registered users. Once limits are settled, it marks cached
 * data as ready and, unless ProgramCaches.isWindowsStore is set, starts an update check whose
 * completion re-enables the update menu.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Properties;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using DeviceRecoverDLL;
using SyncLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolsHelper.GoogleTracing;
using ToolsHelper.INIFile;
using ToolsHelper.AESManager;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using VideoDownload.Api.Models;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// 处理软件
    /// 1.试用相关的东西
    /// 2.update相关的东西
    /// 3.reg相关的东西
    /// </summary>
    public class ProgramValidTools
    {
        #region Fields

        #region update对象
        /// <summary>
        /// Held from AutoUpdateProgramConfig until its completion handler, which detaches from it
        /// and uses it to show the update window.
        /// </summary>
        private UpdateViewModel _updateVm;
        #endregion

        //计算的时间标志
        private int ComputeFreeDays;
        //是否永久过期
        private bool _isExpiredForever;
        private bool _initialUse;/*判断是否是第一次使用*/
        private bool _isTimeLimit;
        private int _limitDays;
        private int _limitItems;
        /// <summary>
        /// Set false on the fresh-trial path of VerifyProgramValid and true on the reload path.
        /// </summary>
        private bool _isStartupLitmit;//判断白金版是否是超出限制了
        /// <summary>
        /// Remaining trial days, derived by ComputerFreeDays as LimitDays minus elapsed whole days
        /// and clamped at 0.
        /// </summary>
        private int _freeDays;
        /// <summary>
        /// Remaining free items; the Check* methods cut free users' input to this count, and
        /// RecordTransFreeCount persists new values.
        /// </summary>
        private int _freeItems;
        /// <summary>
        /// Set by each Check* method: true only when a free user's input was cut down to FreeItems.
        /// </summary>
        private bool _isExceedLimit;
        /// <summary>
        /// True once remaining days (time-limited mode) or remaining items (item-limited mode)
        /// reach 0 or less.
        /// </summary>
        private bool _isExpired;
        //使用次数计数器
        private Int32 _usingTimesCount;
        /// <summary>
        /// Empty until VerifyProgramValid or CheckReadWebTimeOrlocalTime sets it from
        /// SoftwareInfo.CalrivioConfigPath; other writers fall back to
        /// ToolsHelperView.GetSoftwareConfigFile when it is still empty.
        /// </summary>
        private string _configIniPath = "";
        private string _sectionName = "";
        #endregion

        #region properties
        public string ConfigIniPath
        {
            get { return _configIniPath; }
            set { _configIniPath = value; }
        }

        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }

        public bool IsExpiredForever
        {
            get { return _isExpiredForever; }
            set { _isExpiredForever = value; }
        }

        public bool InitialUse
        {
            get { return _initialUse; }
            set { _initialUse = value; }
        }

        public bool IsTimeLimit
        {
            get { return _isTimeLimit; }
            set { _isTimeLimit = value; }
        }

        public int LimitDays
        {
            get { return _limitDays; }
            set { _limitDays = value; }
        }

        public int LimitItems
        {
            get { return _limitItems; }
            set { _limitItems = value; }
        }

        public bool IsStartupLitmit
        {
            get { return _isStartupLitmit; }
            set { _isStartupLitmit = value; }
        }

        public int FreeDays
        {
            get { return _freeDays; }
            set { _freeDays = value; }
        }

        public int FreeItems
        {
            get { return _freeItems; }
            set { _freeItems = value; }
        }

        public bool IsExceedLimit
        {
            get { return _isExceedLimit; }
            set { _isExceedLimit = value; }
        }

        public bool IsExpired
        {
            get { return _isExpired; }
            set { _isExpired = value; }
        }

        public int UsingTimesCount
        {
            get { return _usingTimesCount; }
            set { _usingTimesCount = value; }
        }

        #endregion

        #region fileds
        /// <summary>
        /// Start of the trial period; replaced by the stored run time when one parses, or by the
        /// newly recorded time on a fresh trial, and ComputerFreeDays measures elapsed days from
        /// it.
        /// </summary>
        private DateTime firstUseTime = DateTime.Now;
        /// <summary>
        /// A/B group flag, read from or assigned to the config file by CheckReadWebTimeOrlocalTime.
        /// </summary>
        private bool isBTest;
        #endregion
        #region properties
        public bool IsBTest
        {
            get { return isBTest; }
            set { isBTest = value; }
        }
        #endregion

        #region Singleton
        private static ProgramValidTools _instance = null;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call,
        /// so all callers share these trial fields.
        /// </summary>
        public static ProgramValidTools getInstance()
        {
            if (_instance == null)
            {
                _instance = new ProgramValidTools();
                return _instance;
            }
            return _instance;
        }

        #endregion

        /// <summary>
        /// 记录是否首次使用
        /// </summary>
        /// <param name="isfirstTime"></param>
        private void SubmitCookieToGA(bool isfirstTime)
        {
            // On the very first launch this sends a one-off "First Test" analytics action and
            // submits browse cookies. On later launches the shown code only advances the stored
            // SubmitCount, which climbs to at most 3, and only while a cookie value is stored.
            if (isfirstTime)
            {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum._DefaultValue_, "First Test", "1");
            
                CookieHelper CookieTools = new CookieHelper();
                CookieTools.SubmitBrowseCookies();
            }
            else      //提交cookie到GA
            {
                INIFileTool INITool = INIFileTool.getInstence();
                string SubmitCount = INITool.GetBrowseCookieValue(INIFileTool.BrowseCookiesKeyList.SubmitCount.ToString());
                if (!string.IsNullOrEmpty(SubmitCount))
                {
                    string CookieValue = INITool.GetBrowseCookieValue(INIFileTool.BrowseCookiesKeyList.CookieValue.ToString());
                    int submitCount = -1;
                    try
                    {
                        submitCount = Convert.ToInt32(SubmitCount);

                    }
                    catch (Exception ccx)
                    {
                        // An unparsable count is treated as 1, so it is still incremented, to 2.
                        submitCount = 1;
                  
                    }

                    // Example: a stored count of 2 with a cookie present writes 3; a stored count
                    // of 3 or more is left as it is.
                    if (submitCount < 3 && !string.IsNullOrEmpty(CookieValue))
                    {
                        submitCount++;
                        //只能提交3次
                        INITool.WriteBrowseCookieSubmitCount(submitCount);
                    }
                }
            }
        }
        #region 判断程序是否有效
        /// <summary>
        /// 验证程序是否有效
        /// </summary>
        public void VerifyProgramValid()
        {
            //配置ini文件
            INIFileTool iniTool = INIFileTool.getInstence();
            // The settings flag is flipped to false and saved at once, so only one launch per
            // settings store ever sees true, even if the rest of this run fails.
            bool isfirstTime = false;
            //判断程序是否是第一次使用
            if (Settings.Default.IsFirstUse == true)
            {
                isfirstTime = Settings.Default.IsFirstUse;//获取是否是第一次启动
                //第一次使用后设置成false
                Settings.Default.IsFirstUse = false;
                Settings.Default.Save();
            }
            SubmitCookieToGA(isfirstTime);//记录是否第一次提交cookie值给GA使用权限分析。

            // Every later read and write in this class goes to this file.
            ConfigIniPath = SoftwareInfo.CalrivioConfigPath;
            SoftwareInfo ficeSoftInfo = SoftwareInfo.getInstence();
            SectionName = ficeSoftInfo.ProgramBaseInfo.AppName.ToString();
            //读取网络时间和本地时间进行处理
            if (CheckReadWebTimeOrlocalTime())
            {
                #region 第一次使用程序

                // Reached when no readable run time is stored, which starts a fresh trial. The
                // remote limit file is requested only when the settings flag also said first
                // launch; otherwise SetProgramUseLimit takes whatever ProgramLimitHelper holds,
                // falling back to 5 days and 30 items.
                if (isfirstTime)//判断是否是第一次使用程序，是，请求updateinfo.txt文件，获取普通用户的限制信息。
                {
                    AutoUpdate au = AutoUpdate.getInstence();
                    string uriPath = LanguageResManager.GetResourceValue("Anytrans_LimitUpdateFile_Url");
                    au.GetLimitUpdateInfo(uriPath);//获取限制配置文件
                    iniTool.WriteIsFirstTimeStatus((int)IsFrirstTimeEnum.First_Time);
                }

                InitialUse = true;
                IsStartupLitmit = false;
                SetProgramUseLimit(true);//给程序一个初始试用日期和次数

                // The recorded time becomes firstUseTime, so ComputerFreeDays below measures 0
                // elapsed days and FreeDays equals LimitDays. The encrypted copy written as
                // RunTime is what sends the next launch down the reload path.
                DateTime rundatetime = ReadTimeAlsoRecordTime();
                firstUseTime = rundatetime;
                string EncryRunTime = EncryptDateTime(rundatetime);
                // If encryption yields an empty string, nothing is written, and the next launch is
                // treated as a fresh trial again.
                if (!string.IsNullOrEmpty(EncryRunTime))
                {
                    CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.RunTime.ToString(), EncryRunTime);
                }
                else
                {
                    LogMessager.WriteInfo("Encrypt Run DateTime Is Error.");
                }

                //给一个有效期的时间配置
                string temp = AESManage.AESEncrypt("false", true);
                // A fresh trial always starts with the permanent-expiry marker reset to "false".
                if (!string.IsNullOrEmpty(temp))
                {
                    CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.IsExpiredForever.ToString(), temp);
                }

                //免费天数的读取方式，有特定的需求
                if (Android.ProgramLimitHelper.getInstence().LimitUpdateStatus == UpdateStatueEnum.Success)
                {

                    //如果后台请求到数据了，挂载多媒体在转换次数之后，马上就生效了
                    Settings.Default.MediaDownloadCount = Android.ProgramLimitHelper.getInstence().LimitMediaCount;
                    // Days are computed only when the remote limit data arrived; otherwise
                    // FreeDays keeps the value set by SetProgramUseLimit until
                    // WriteInitialUseLimitInfo stores it.
                    Settings.Default.Save();

                    //走试用,那么第一次启动程序的时候，，会计算一次掉用的天数
                    ComputerFreeDays();//计算天数
                }

                //让客户端优先写进去，防止，程序过期之后的时候，
                WriteInitialUseLimitInfo();

                #endregion
            }
            else
            {
                #region 第二次启动程序
                // On this path all limits come from the config file and none are reset.
                InitialUse = false;
                IsStartupLitmit = true;

                ReadConfigFileData();//读取配置文件

                #endregion
            }
            //对获取网络数据，以获取ini缓存文件数据信息结束
            ProgramCaches.getInstence().IsGetDataEnd = true;

            //Windows10 上面不更新程序
            if (!ProgramCaches.isWindowsStore)
            {
                //进行程序自动更新
                AutoUpdateProgramConfig();
            }
        }

        #region 读取ini项目配置文件数据
        /// <summary>
        /// 读取ini项目配置文件数据 
        /// </summary>
        public void ReadConfigFileData()
        {
            #region 判断程序是否是有时间限制的
            // IsTimeLimit is stored as plain "True"/"False" text, unlike the encrypted limit
            // values. A missing or unparsable value means time-limited.
            string val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.IsTimeLimit.ToString());
            try
            {
                if (!string.IsNullOrEmpty(val))
                {
                    IsTimeLimit = Convert.ToBoolean(val);
                }
                else
                {
                    IsTimeLimit = true;
                }
            }
            catch (Exception e)
            {
                IsTimeLimit = true;
            }
            #endregion

            #region 获取限制天数
            // A missing value or a failed decrypt or parse falls back to 5 days.
            val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.LimitDays.ToString());
            try
            {
                if (!string.IsNullOrEmpty(val))
                {
                    string temp = AESManage.AESDecrypt(val, true);
                    LimitDays = Convert.ToInt32(temp);
                }
                else
                {
                    LimitDays = 5;
                }
            }
            catch (Exception e)
            {
                LimitDays = 5;
            }
            #endregion

            #region 哪种试用状态，今天是不是最后一天试用

            // Any decrypted value other than "false" counts as permanently expired and zeroes
            // FreeItems and LimitDays. ComputerFreeDays later forces FreeDays to 0 in that case,
            // and an empty decryption leaves IsExpiredForever as it was.
            val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.IsExpiredForever.ToString());
            try
            {
                if (!string.IsNullOrEmpty(val))
                {
                    string temp = AESManage.AESDecrypt(val, true);

                    if (!string.IsNullOrEmpty(temp))
                    {
                        IsExpiredForever = (temp == "false" ? false : true);
                        if (IsExpiredForever)
                        {
                            //今天是最后一天
                            FreeItems = 0;
                            LimitDays = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                IsExpiredForever = false;
            }

            #endregion

            #region 限制挂载多媒体次数

            // A missing value or a failed decrypt or parse falls back to 30 items.
            val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.LimitItems.ToString());
            try
            {
                if (!string.IsNullOrEmpty(val))
                {
                    string temp = AESManage.AESDecrypt(val, true);
                    LimitItems = Convert.ToInt32(temp);
                }
                else
                {
                    LimitItems = 30;
                }
            }
            catch (Exception e)
            {
                LimitItems = 30;
            }

            #endregion
            // Time-limited mode derives remaining days and items in ComputerFreeDays; item-limited
            // mode reads only the remaining item count.
            if (IsTimeLimit)//需要限制使用多少天
            {
                ComputerFreeDays();
            }
            else                 //换限制需要传输话的文件数量               30次转换的媒体次数
            {
                // A missing value keeps the current FreeItems, and a failed decrypt sets it to 0;
                // either way, expiry is then decided by whether the count is above 0.
                val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.FreeItems.ToString());
                try
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        string temp = AESManage.AESDecrypt(val, true);
                        FreeItems = Convert.ToInt32(temp);
                    }
                }
                catch (Exception e)
                {
                    FreeItems = 0;
                }
                if (FreeItems <= 0)
                {
                    IsExpired = true;
                }
                else
                {
                    IsExpired = false;
                }
            }



            #region 使用Start按钮计数
            // Stored as plain text, not encrypted; a missing value keeps the current count.
            val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.UsingTimesCount.ToString());
            if (!string.IsNullOrEmpty(val))
            {
                UsingTimesCount = Convert.ToInt32(val);
            }
            #endregion
        }
        #endregion

        #region 计算免费天数
        /// <summary>
        /// 计算免费天数
        /// </summary>
        private void ComputerFreeDays()
        {
            try
            {
                // ComputeFreeDays is 0 until the first full computation in this run and 1
                // afterwards, so elapsed days are measured once per run. Later calls take the else
                // branch and only reload FreeDays and FreeItems from the file.
                if (ComputeFreeDays == 0)
                {
                    string val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.FreeDays.ToString());
                    int lastCacheDays = 0;
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            lastCacheDays = Convert.ToInt32(AESManage.AESDecrypt(val, true));
                        }
                    }
                    catch (Exception x)
                    {
                        lastCacheDays = 0;
                    }

                    DateTime nowTime = DateTime.Now;//现在的时间出个时间差

                    // Duration makes the difference absolute, so a clock set earlier than
                    // firstUseTime still counts as elapsed time. Days truncates: 2 days 23 hours
                    // gives 2.
                    TimeSpan ts1 = new TimeSpan(nowTime.Ticks);
                    TimeSpan ts2 = new TimeSpan(firstUseTime.Ticks);
                    TimeSpan ts = ts1.Subtract(ts2).Duration();
                    int days = ts.Days;
                    // Example: LimitDays 5 and a first use 3 days ago give FreeDays 2; 6 days ago
                    // gives -1, which is clamped to 0 below.
                    FreeDays = LimitDays - days;
                    if (IsExpiredForever)
                    {
                        FreeDays = 0;
                    }

                    // On expiry the permanent marker "true" is stored, so ReadConfigFileData on
                    // later launches zeroes the limits and keeps FreeDays at 0.
                    if (FreeDays <= 0)
                    {
                        FreeDays = 0;
                        IsExpired = true;

                        string plainTextRight = AESManage.AESEncrypt("true", true);
                        if (!string.IsNullOrEmpty(plainTextRight))
                        {
                            CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.IsExpiredForever.ToString(), plainTextRight);
                        }
                    }

                    // When the stored remaining-day count was positive and differs from the new
                    // one, the item allowance is refilled to LimitItems. Example: stored 3, now 2,
                    // LimitItems 30 gives FreeItems 30. A stored 0, a missing value or an
                    // unchanged count keeps the stored FreeItems instead.
                    if (lastCacheDays != FreeDays && lastCacheDays > 0)
                    {
                        FreeItems = LimitItems;
                        string temp = AESManage.AESEncrypt(FreeItems.ToString(), true);
                        CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.FreeItems.ToString(), temp);
                    }
                    else
                    {
                        val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.FreeItems.ToString());
                        try
                        {
                            if (!string.IsNullOrEmpty(val))
                            {
                                string temp = AESManage.AESDecrypt(val, true);
                                FreeItems = Convert.ToInt32(temp);
                            }
                        }
                        catch (Exception e)
                        {
                            FreeItems = 0;
                        }
                    }

                    //写试用期期限
                    string temp1 = AESManage.AESEncrypt(FreeDays.ToString(), true);
                    // Written back so that the next computation compares against today's value.
                    CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.FreeDays.ToString(), temp1);
                    ComputeFreeDays = 1;
                }
                else
                {
                    // Cached path: expiry follows the stored day count. A missing value leaves
                    // FreeDays and IsExpired unchanged, and a failed decrypt means not expired
                    // with 0 days.
                    string val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.FreeDays.ToString());
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            string temp = AESManage.AESDecrypt(val, true);
                            FreeDays = Convert.ToInt32(temp);

                            if (FreeDays <= 0)
                            {
                                IsExpired = true;
                            }
                            else
                            {
                                IsExpired = false;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        IsExpired = false;
                        FreeDays = 0;
                    }

                    string val1 = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.FreeItems.ToString());
                    try
                    {
                        if (!string.IsNullOrEmpty(val1))
                        {
                            string temp = AESManage.AESDecrypt(val1, true);
                            FreeItems = Convert.ToInt32(temp);
                        }
                    }
                    catch (Exception ex)
                    {
                        FreeItems = 0;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any other failure falls back to the full LimitDays and logs the stack trace.
                FreeDays = LimitDays;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }
        #endregion

        #region 加密时间
        /// <summary>
        /// 加密时间
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        private string EncryptDateTime(DateTime dateTime)
        {
            // DateTime.ToString uses the current culture's format. CheckReadWebTimeOrlocalTime
            // parses it back with Convert.ToDateTime, and a failed parse there starts a fresh
            // trial.
            return AESManage.AESEncrypt(dateTime.ToString(), true);
        }
        #endregion

        #region 读取网络时间或读取本地机器时间判断  读取本地时间
        /// <summary>
        /// 读取网络时间或读取本地机器时间判断
        /// </summary>
        /// <returns>true:代表读取网络时间,flase:代表读取本地机器时间</returns>
        private bool CheckReadWebTimeOrlocalTime()
        {
            // Lets this run even when VerifyProgramValid has not yet set the path.
            if (string.IsNullOrEmpty(ConfigIniPath))
            {
                ConfigIniPath = SoftwareInfo.CalrivioConfigPath;
            }

            #region 读取保留的时间数据-判断是否过期
            string cacheRuntime = "";

            // A missing file or an empty RunTime value leaves cacheRuntime empty.
            if (System.IO.File.Exists(ConfigIniPath))
            {
                string val = CommonTools.GetConfigValue(ConfigIniPath, MessageConfigEnum.RunTime.ToString());
                if (!string.IsNullOrEmpty(val))
                {
                    cacheRuntime = val;
                }
            }

            #region A/B 测试
            // TryParse sets isBTest to false when it fails, so a group is assigned only once: true
            // when the current millisecond is even. The choice is stored as plain text so later
            // launches read the same group. This runs before the early return, so a first launch
            // is assigned too.
            if (!bool.TryParse(CommonTools.GetConfigValue(ConfigIniPath,"IsBTest"),out isBTest))
            {
                DateTime now = DateTime.Now;
                if (now.Millisecond % 2 == 0)
                {
                    IsBTest = true;
                }
                CommonTools.WriteConfigValue(ConfigIniPath, "IsBTest", isBTest.ToString());
            }

            #endregion
            // Despite the summary, true here means a fresh trial: no stored run time, an empty
            // decryption, or an unparsable date.
            if (string.IsNullOrEmpty(cacheRuntime))
            {
                //第一次使用,肯定为空
                return true;
            }
            #endregion

            string temp = AESManage.AESDecrypt(cacheRuntime, true);
            if (string.IsNullOrEmpty(temp))
            {
                //第一次使用,肯定为空
                return true;
            }

            // Returns false only when the stored run time decrypts and parses; firstUseTime then
            // holds that time for ComputerFreeDays.
            bool isFirstTime = false;
            try
            {
                firstUseTime = Convert.ToDateTime(temp);
            }
            catch (Exception ex)
            {
                isFirstTime = true;
            }
            return isFirstTime;
        }
        #endregion

        #region 读取时间并返回出时间和记录读到的时间
        /// <summary>
        /// 读取时间并返回出时间和记录读到的时间
        /// </summary>
        /// <returns></returns>
        private DateTime ReadTimeAlsoRecordTime()
        {
            // Every branch returns a local DateTime.Now value. Network time is requested only when
            // VerifyInternet reports a connection, its result is checked only for HasValue, and
            // exceptions are logged.
            VerifyInternet vi = VerifyInternet.CreateInstence();//检验网络
            //判断是否连接网络
            DateTime rundatetime = DateTime.Now;
            if (vi.IsConnected())
            {
                try
                {
                    DateTime? HttpRundatetime = ReadServiceTime.GetHttpWebDate();//读取网络时间
                  
                    if (!HttpRundatetime.HasValue)
                    {
                        rundatetime = DateTime.Now;
                    }
                }
                catch (Exception ex)
                {
                    rundatetime = DateTime.Now;
                    //记录日志
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);

                }
            }
            else
            {
                LogMessager.WriteInfo("Verify internet isconnected:false");
                rundatetime = DateTime.Now;
            }
            return rundatetime;
        }
        #endregion

        #region 格林威治时间转换本地时间
        /// <summary>
        /// 格林威治时间转换本地时间
        /// </summary>
        /// <param name="greenWishTime"></param>
        /// <returns></returns>
        private DateTime GreenwishTimeConvertLocalTime(DateTime greenWishTime)
        {
            // Adds the local UTC offset in effect at that instant; for example, at UTC+8, 00:00
            // becomes 08:00.
            TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(greenWishTime);
            return greenWishTime + utcOffset;
        }
        #endregion

        #endregion
        #region 后台更新程序通知客户端是否需要更新
        /// <summary>
        /// 自动检查更新
        /// </summary>
        public void AutoUpdateProgramConfig()
        {
            // The update menu stays disabled from here until updateVm_UpdateCompleteEvent runs.
            // Each call creates a new UpdateViewModel, and the field then refers to the newest
            // one.
            ProgramCaches PC = ProgramCaches.getInstence();
            if (PC.MainWindowVM != null)
            {
                PC.MainWindowVM.UpdateMenuEnabled = false;
            }

            _updateVm = new UpdateViewModel();
            _updateVm.UpdateCompleteEvent += updateVm_UpdateCompleteEvent;//订阅更新完成的事件
            _updateVm.AutoGetSoftwareUpdateInfo();//自动获取软件的更新
        }

        /// <summary>
        /// Re-enables the update menu and detaches itself, so each view model reports completion to
        /// this handler only once.
        /// </summary>
        private void updateVm_UpdateCompleteEvent(bool state)
        {
            ProgramCaches PC = ProgramCaches.getInstence();
            if (PC.MainWindowVM != null)
            {
                PC.MainWindowVM.UpdateMenuEnabled = true;
            }

            _updateVm.UpdateCompleteEvent -= updateVm_UpdateCompleteEvent;
            LogMessager.WriteInfo("Auto update program config info completed.");

            // Only when state is true: if an application exists, it switches to the UI thread with
            // a synchronous Dispatcher.Invoke. It shows the update window when the main window
            // object exists; otherwise it records the result in ProgramCaches.IsUpdateMsg.
            if (state)
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ProgramCaches pCache = ProgramCaches.getInstence();
                        if (pCache.MainWindowObject != null && state)
                        {
                            if (_updateVm != null)
                            {
                                _updateVm.ShowUpdateWindow();//显示更新程序
                            }
                        }
                        else
                        {
                            pCache.IsUpdateMsg = true;
                        }
                    }));
                }
            }
        }
        #endregion

        #region 处理试用相关的问题

        #region 初始化配置文件信息
        /// <summary>
        /// 初始化配置文件信息
        /// </summary>
        private void WriteInitialUseLimitInfo()
        {
            // Writes the limits currently held in the properties. VerifyProgramValid calls it last
            // on the fresh-trial path, after SetProgramUseLimit and ComputerFreeDays, so the file
            // holds the starting values.
            if (string.IsNullOrEmpty(ConfigIniPath))
            {
                ConfigIniPath = ToolsHelperView.GetSoftwareConfigFile();
            }

            // SectionName is set only when no path was found; the writes below still go to
            // ConfigIniPath.
            if (string.IsNullOrEmpty(ConfigIniPath))
            {
                SoftwareInfo ficeSoftInfo = SoftwareInfo.getInstence();
                SectionName = ficeSoftInfo.ProgramBaseInfo.AppName.ToString();
            }


            CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.IsTimeLimit.ToString(), IsTimeLimit.ToString());

            //写入限制天数
            //加密字符串－－解密字符串
            string temp = AESManage.AESEncrypt(LimitDays.ToString(), true);
            // If encryption yields an empty string, the default 5 days is encrypted instead; the
            // item values below fall back to 30 the same way.
            if (string.IsNullOrEmpty(temp))
            {
                temp = AESManage.AESEncrypt("5", true);
            }
            CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.LimitDays.ToString(), temp);

            //写入免费使用文件个数
            string temp1 = AESManage.AESEncrypt(LimitItems.ToString(), true);
            if (string.IsNullOrEmpty(temp1))
            {
                temp1 = AESManage.AESEncrypt("30", true);
            }
            CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.LimitItems.ToString(), temp1);

            // Remaining days are stored only in time-limited mode; item-limited mode keeps only
            // the item count.
            if (IsTimeLimit)
            {
                string tempDays = AESManage.AESEncrypt(FreeDays.ToString(), true);
                if (string.IsNullOrEmpty(tempDays))
                {
                    tempDays = AESManage.AESEncrypt("5", true);
                }
                CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.FreeDays.ToString(), tempDays);
            }

            string temp2 = AESManage.AESEncrypt(FreeItems.ToString(), true);
            if (string.IsNullOrEmpty(temp2))
            {
                temp2 = AESManage.AESEncrypt("30", true);
            }
            CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.FreeItems.ToString(), temp2);

            // Resets the permanent-expiry marker to "false"; if encryption yields an empty string,
            // the field is set false and the empty value is still written.
            string temp3 = AESManage.AESEncrypt("false", true);
            if (string.IsNullOrEmpty(temp3))
            {
                _isExpiredForever = false;
            }
            CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.IsExpiredForever.ToString(), temp3);
        }
        #endregion

        #region 设置程序是试用多久
        /// <summary>
        /// When isDefault is true, the limits come from ProgramLimitHelper, with 5 days and 30
        /// items when it reports 0 or less, and the remaining values are set to the full limits.
        /// Example: helper days 7 and count 0 give 7 days and 30 items. When false, the remaining
        /// values are refilled from the current limits, with days refilled only in time-limited
        /// mode.
        /// </summary>
        private void SetProgramUseLimit(bool isDefault)
        {
            if (isDefault)
            {
                IsTimeLimit = true;
                //读取限制天数
                LimitDays = Android.ProgramLimitHelper.getInstence().LimitDays > 0 ? Android.ProgramLimitHelper.getInstence().LimitDays : 5;
                //限制次数使用
                LimitItems = Android.ProgramLimitHelper.getInstence().LimitCount > 0 ? Android.ProgramLimitHelper.getInstence().LimitCount : 30;
                FreeDays = LimitDays;
                FreeItems = LimitItems;
            }
            else
            {

                if (IsTimeLimit)
                {
                    FreeDays = LimitDays;
                }
                FreeItems = LimitItems;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns true for a registered program, or for an unregistered one with trial left: days
        /// in time-limited mode, items otherwise. It re-reads the config file first, so IsExpired
        /// reflects the stored state on every call.
        /// </summary>
        public bool OpenRegisterWindow(TimingEnum timingEnum)
        {
            bool isOpenRegisterWindow = false;
            ProgramCaches pCache = ProgramCaches.getInstence();
            if (!SoftwareInfo.IsRegister)
            {
                ReadConfigFileData();
                if (IsTimeLimit)
                {
                    if (FreeDays > 0)
                    {
                        IsExpired = false;
                        isOpenRegisterWindow = true;
                    }
                    else
                    {
                        IsExpired = true;
                    }
                }
                else
                {
                    if (FreeItems > 0)
                    {
                        IsExpired = false;
                        isOpenRegisterWindow = true;
                    }
                    else
                    {
                        IsExpired = true;
                    }
                }
            }
            else
            {
                isOpenRegisterWindow = true;
                LogMessager.WriteInfo("Program Register:true");
            }

            return isOpenRegisterWindow;
        }

        /// <summary>
        /// 通用的导入数量限制处理方法
        /// </summary>
        /// <param name="fileArray"></param>
        /// <returns></returns>
        public string[] CheckImportDeviceData(string[] fileArray)
        {
            // Free users get at most FreeItems entries: 50 files with FreeItems 30 return the
            // first 30 and set IsExceedLimit. Registered users get at most 1000, and IsExceedLimit
            // is always false for them. Input within the limit is returned as the same array.
            string[] fa = null;
            if (!SoftwareInfo.IsRegister)     //免费用户
            {
                if (fileArray.Count() > FreeItems)
                {
                    //显示对应的转换效果，必须在传递数据的循环之外
                    IsExceedLimit = true;
                    return fileArray.ToList().GetRange(0, FreeItems).ToArray();
                }
                else
                {
                    IsExceedLimit = false;
                    return fileArray;
                }

            }
            else      //注册用户，开始传输数据的最多数量为1000条
            {
                if (fileArray.Length > 1000)
                {
                    fa = fileArray.ToList().GetRange(0, 1000).ToArray();
                }
                else
                {
                    fa = fileArray;
                }

                IsExceedLimit = false;
                return fa;

            }
        }
        /// <summary>
        /// Import file to device 导入数据到Apple 设备的时候使用的方法
        /// </summary>
        /// <param name="ImportAppleFiles"></param>
        /// <returns></returns>
        public List<AndroidTransfer.Model.ImportAppleFileModel> CheckImportDeviceData(List<AndroidTransfer.Model.ImportAppleFileModel> ImportAppleFiles)
        {
            // Works like the array version, except that SoftwareInfo.IsFreeProgram() also skips
            // the free-item cap and falls through to the 1000-item cap.
            List<AndroidTransfer.Model.ImportAppleFileModel> fileArray = null;
            //免费用户
            if (!SoftwareInfo.IsRegister && !SoftwareInfo.IsFreeProgram())
            {
                if (ImportAppleFiles.Count() > FreeItems)
                {
                    List<AndroidTransfer.Model.ImportAppleFileModel> tempList = new List<AndroidTransfer.Model.ImportAppleFileModel>();
                    // Copies the first FreeItems entries in list order into a new list; the input
                    // list is not changed.
                    for (int index = 0; index < FreeItems; index++)
                    {
                        tempList.Add(ImportAppleFiles[index]);
                    }
                    IsExceedLimit = true;
                    return tempList;
                }
                else
                {
                    IsExceedLimit = false;
                    return ImportAppleFiles;
                }
            }
            else
            {
                if (ImportAppleFiles.Count > 1000)
                {
                    fileArray = ImportAppleFiles.ToList().GetRange(0, 1000);
                }
                else
                {
                    fileArray = ImportAppleFiles;
                }

                IsExceedLimit = false;
                return fileArray;
            }
        }
        #region Alter import dictionary data using limit count
        /// <summary>
        /// Counts entries across all lists and compares the total with FreeItems for free users, or
        /// with 1000 for registered ones. When over, it copies keys and entries in enumeration
        /// order into a new dictionary until the running count passes the limit. The key being
        /// filled when it stops keeps a partial list, and later keys are left out. Only free users
        /// get IsExceedLimit true.
        /// </summary>
        public Dictionary<string, List<string>> CheckImportDictionaryData(Dictionary<string, List<string>> importData)
        {
            Dictionary<string, List<string>> retDictionary = null;

            if (!SoftwareInfo.IsRegister)//免费用户
            {
                int itemsCount = 0;
                foreach (var item in importData)
                {
                    // Null lists add nothing to the count.
                    if (item.Value != null)
                    {
                        itemsCount += item.Value.Count;
                    }
                }

                if (itemsCount > FreeItems)
                {
                    Dictionary<string, List<string>> dcLimitData = new Dictionary<string, List<string>>();
                    int count = 0;
                    foreach (var item in importData)
                    {
                        // Stops before later keys once the inner loop has passed the limit.
                        if (count > FreeItems)
                        {
                            break;
                        }

                        List<string> tempList = new List<string>();
                        if (item.Value != null)
                        {
                            foreach (var item1 in item.Value)
                            {
                                if (count > FreeItems)
                                {
                                    break;
                                }
                                tempList.Add(item1);

                                count++;
                            }
                        }
                        dcLimitData.Add(item.Key, tempList);
                    }

                    IsExceedLimit = true;
                    return dcLimitData;
                }
                else
                {
                    IsExceedLimit = false;
                    return importData;
                }
            }
            else//注册用户
            {
                int itemsCount = 0;
                foreach (var item in importData)
                {
                    if (item.Value != null)
                    {
                        itemsCount += item.Value.Count;
                    }
                }
                // Registered users are capped with the same copying walk, but IsExceedLimit stays
                // false.
                if (itemsCount > 1000)
                {
                    Dictionary<string, List<string>> dcLimitData = new Dictionary<string, List<string>>();
                    int count = 0;
                    foreach (var item in importData)
                    {
                        if (count > 1000)
                        {
                            break;
                        }

                        List<string> tempList = new List<string>();
                        if (item.Value != null)
                        {
                            foreach (var item1 in item.Value)
                            {
                                if (count > 1000)
                                {
                                    break;
                                }
                                tempList.Add(item1);

                                count++;
                            }
                        }
                        dcLimitData.Add(item.Key, tempList);
                    }

                    retDictionary = dcLimitData;
                }
                else
                {
                    retDictionary = importData;
                }

                IsExceedLimit = false;
                return retDictionary;
            }
        }
        #endregion

        /// <summary>
        /// 记录安卓转换免费使用次数，写文件
        /// </summary>
        public void RecordTransFreeCount(int freeItems)
        {
            // Stores the given remaining-item count, with a negative value clamped to 0. It then
            // re-reads the whole config through ReadConfigFileData so the properties match the
            // file. Nothing is written when no path resolves or the file does not exist.
            if (string.IsNullOrEmpty(ConfigIniPath))
            {
                ConfigIniPath = ToolsHelperView.GetSoftwareConfigFile();
            }

            if (string.IsNullOrEmpty(ConfigIniPath))
            {
                SoftwareInfo ficeSoftInfo = SoftwareInfo.getInstence();
                SectionName = ficeSoftInfo.ProgramBaseInfo.AppName.ToString();
            }

            if (!string.IsNullOrEmpty(ConfigIniPath) && System.IO.File.Exists(ConfigIniPath))
            {
                try
                {
                    if (freeItems < 0)
                    {
                        freeItems = 0;
                    }
                    string temp3 = AESManage.AESEncrypt(freeItems.ToString(), true);
                    CommonTools.WriteConfigValue(ConfigIniPath, MessageConfigEnum.FreeItems.ToString(), temp3);
                    ReadConfigFileData();
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
        }
    }
}
