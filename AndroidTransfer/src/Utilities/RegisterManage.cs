/*
 * Validates product registration keys and records activation state in a plist config file at
 * SoftwareInfo.CalrivioConfigPath, through three paths: online, local and temporary activation.
 * CheckRegKey decodes a key with ActivateKey by trying character pairs in turn, then rejects
 * decoded fields that are out of range. WebRegisterProduct checks the key's version and date
 * limits, sends a JSON payload with a machine identifier to the validation service and, on
 * success, stores the encrypted key in the config. VerifyWebSoftwareRegister,
 * VerifyLocalSoftwareRegister and VerifyTemporaryRegisterProduct later read that config back to
 * decide whether the product counts as registered. The static ResultMessage is shared by all these
 * methods and holds the localized text of the last outcome, so callers should read it right after
 * the call that set it.
 */
using ToolsHelper.Plist;
using IMBaseLibrary;
using ToolsHelper.SysLog;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Management;
using System.Runtime.InteropServices;
using ToolsHelper.AESManager;
using ToolsHelper.RegisterInfo;

namespace AndroidTransfer.Utilities
{
    public static class RegisterManage
    {
        #region

        /// <summary>
        /// Localized message from the most recent registration step. ActivityDetection,
        /// WebRegisterProduct, MatchVerifyResult and MatchOnlineVerifyResult overwrite it, and
        /// nothing clears it, so it keeps an earlier text when a later path sets none.
        /// </summary>
        public static string ResultMessage = "";

        /// <summary>
        /// Results of WebRegisterProduct other than success (0).
        /// </summary>
        public enum Errorcode
        {
            Failed = -1,
            DeviceLimited = -2
        }

        /// <summary>
        /// wininet call used only by VerifyInternetConnected; the flags it writes back are not
        /// read.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(ref   int   dwFlag, int dwReserved);

        /// <summary>
        /// Decodes regKey by trying the pairs A/D, then F/B, then D/E, stopping at the first pair
        /// that gives a valid state. If all three fail, the D/E result is returned. An exception is
        /// logged and leaves the freshly constructed KeyState in place. A decoded state that is
        /// valid is then still rejected when one of its fields is over its allowed maximum.
        /// </summary>
        public static KeyState CheckRegKey(string regKey)
        {
            KeyState keyState = new KeyState();
            try
            {
                // Called before any key verification, as it is again before
                // SoftwareInfo.ProgramAppName is read in WebRegisterProduct.
                Model.AgentsCustom.CreateInstence();
                char v_char1 = 'A';//(char)65;
                char v_char2 = 'D';//(char)68;
                ActivateKey keyverification = new ActivateKey();
                keyState = keyverification.VerifyKey(v_char1, v_char2, regKey);
                // Each fallback pair is tried only when the previous pair gave an invalid state.
                if (!keyState.Valid)
                {
                    v_char1 = 'F';
                    v_char2 = 'B';
                    keyState = keyverification.VerifyKey(v_char1, v_char2, regKey);
                    if (!keyState.Valid)
                    {
                        v_char1 = 'D';
                        v_char2 = 'E';
                        keyState = keyverification.VerifyKey(v_char1, v_char2, regKey);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            // Upper limits: Activiate 2, License 3, Quota 9 (the last code QuotaConvert maps),
            // Timelimitation and Versiolimitation 1, Duration 8. For example, a key that decodes
            // with Quota 10 is returned with Valid false. Only the first field over its limit is
            // checked, and lower bounds are not checked.
            if (keyState.Valid)
            {
                if (keyState.Activiate > 2)
                {
                    keyState.Valid = false;
                }
                else if (keyState.License > 3)
                {
                    keyState.Valid = false;
                }
                else if (keyState.Quota > 9)
                {
                    keyState.Valid = false;
                }
                else if (keyState.Timelimitation > 1)
                {
                    keyState.Valid = false;
                }
                else if (keyState.Versiolimitation > 1)
                {
                    keyState.Valid = false;
                }
                else if (keyState.Duration > 8)
                {
                    keyState.Valid = false;
                }
            }
            return keyState;
        }

        /// <summary>
        /// Register product by web.
        /// </summary>
        /// <param name="keyState"></param>
        /// <param name="RegisterKey"></param>
        /// <returns></returns>
        public static int WebRegisterProduct(KeyState keyState, String RegisterKey)
        {
            int Activiate = keyState.Activiate;
            int License = keyState.License;
            // The key's quota code becomes an activation count: code 5 becomes 10, and code 9
            // becomes int.MaxValue.
            int Quota = QuotaConvert(keyState.Quota);
            int Duration = keyState.Duration;
            int Timelimitation = keyState.Timelimitation;
            int Versiolimitation = keyState.Versiolimitation;
            int Version1 = keyState.Version1;
            int Version2 = keyState.Version2;
            int Version3 = keyState.Version3;
            int Year = keyState.Year;
            int Month = keyState.Month;
            int Day = keyState.Day;

            // Machine identifier sent as machinecode. It comes from the C: volume serial or the
            // Windows ProductId and is empty when both lookups fail.
            string CPUID = GetComputerCpuID();

            // A limitation value of 0 means the limit applies. These flags drive the checks in
            // ActivityDetection and are sent as the text True or False.
            bool bTimelimitation = Timelimitation == 0 ? true : false;
            bool bVersiolimitation = Versiolimitation == 0 ? true : false;

            StringBuilder softVersion = new StringBuilder();
            // Key version is built as Version1.Version2.Version3, for example 2.1.0. The date is
            // built as Year-Month-Day 00:00:00 without zero padding, a form DateTime.Parse in
            // ActivityDetection reads back.
            softVersion.Append(Version1 + "." + Version2 + "." + Version3);
            StringBuilder keyDate = new StringBuilder();
            keyDate.Append(Year + "-" + Month + "-" + Day + " 00:00:00");
            // The local version and date checks run before any network call. On failure the method
            // returns -2 (Errorcode.DeviceLimited) without contacting the service, and
            // ResultMessage ends up as Register_failed_id.
            if (!ActivityDetection(keyState, softVersion.ToString(), keyDate.ToString()))
            {
                ResultMessage = LanguageResManager.GetResourceValue("Register_failed_id");
                return -2;
            }
            // The request body is built as JSON text by hand. allowactivecount is the only
            // unquoted number, every other value is a quoted string, and localtime is last with no
            // trailing comma.
            StringBuilder data = new StringBuilder();
            data.Append("{");
            data.Append(string.Format("\"licence\":\"{0}\",", RegisterKey));
            data.Append(string.Format("\"allowactivecount\":{0},", Quota));
            data.Append(string.Format("\"allowlastactivedate\":\"{0}\",", keyDate));
            data.Append(string.Format("\"limititunesversion\":\"{0}\",", ""));
            data.Append(string.Format("\"limitiosversion\":\"{0}\",", ""));
            data.Append(string.Format("\"duedate\":\"{0}\",", Duration));
            data.Append(string.Format("\"machinecode\":\"{0}\",", CPUID));
            data.Append(string.Format("\"licensetype\":\"{0}\",", License));
            // When the version limit applies, the key's own version is sent; otherwise the running
            // product's Product_Version resource is sent.
            if (bVersiolimitation)
                data.Append(string.Format("\"productversion\":\"{0}\",", softVersion));
            else
            {
                string regversion = LanguageResManager.GetResourceValue("Product_Version");
                data.Append(string.Format("\"productversion\":\"{0}\",", regversion));
            }
            data.Append(string.Format("\"activatetype\":\"{0}\",", Activiate));
            data.Append(string.Format("\"timelimitation\":\"{0}\",", bTimelimitation));
            data.Append(string.Format("\"versionlimitation\":\"{0}\",", bVersiolimitation));
            Model.AgentsCustom.CreateInstence();
            data.Append(string.Format("\"productname\":\"{0}\",", SoftwareInfo.ProgramAppName));
            data.Append(string.Format("\"producttype\":\"{0}\",", "Family"));
            data.Append(string.Format("\"runtime\":\"{0}\",", "Windows"));
            data.Append(string.Format("\"localtime\":\"{0}\"", System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss")));
            data.Append("}");

            string result = "";
            try
            {
                // Any exception from creating the client or calling it leaves result empty, which
                // MatchVerifyResult treats as failure.
                var proxy = new verifyonline.calrivio_validationPortClient();
                LogMessager.WriteInfo("------------Online Activate--------------");
                LogMessager.WriteInfo("ComputerId:" + CPUID.ToString());
                // The key is masked in the log; only whether one was given is recorded.
                LogMessager.WriteInfo("RegisterKey:" + (string.IsNullOrEmpty(RegisterKey) ? "" : "***"));
                result = proxy.Activate_lience(data.ToString());
                LogMessager.WriteInfo("Result:" + result.ToString());
                LogMessager.WriteInfo("------------Online Activate--------------");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("online Activate failed!Exception:" + ex.Message);
                ResultMessage = LanguageResManager.GetResourceValue("Register_failed_id");
                result = "";
            }

            string code = "";
            string countryCode = "";
            if (!string.IsNullOrEmpty(result))
            {
                // A reply such as 000&X is split on '&': the first part becomes the status code
                // and the second is saved as ActivationCode. Any other reply is used whole as the
                // status code, and countryCode stays empty.
                if (result.StartsWith("000&"))
                {
                    var device = result.Split('&');
                    if (device != null && device.Count() > 0)
                    {
                        code = device[0];
                        countryCode = device[1];
                    }
                }
                else
                {
                    code = result;
                }
            }
            // ok is true only for the code 000. MatchVerifyResult also sets ResultMessage, except
            // when code is empty.
            bool ok = MatchVerifyResult(code);
            SoftwareInfo.getInstence().ProgramBaseInfo.AppName.ToString();
            //Save the register to local for activate.
            if (ok && System.IO.File.Exists(SoftwareInfo.CalrivioConfigPath))
            {
                // Stored AES-encrypted; VerifyWebSoftwareRegister, VerifyTemporaryRegisterProduct
                // and VerifyAESLocalSoftwareRegister decrypt it with BaseAES.
                var regKey = BaseAES.EncryptData(RegisterKey);
                object value = null;
                Dictionary<string, object> dic = null;
                try
                {
                    value = PListReadWrite.readPlist(SoftwareInfo.CalrivioConfigPath);
                    // Entries are updated in the existing dictionary, so other keys in the plist
                    // are kept when it is written back.
                    if (value != null && value is Dictionary<string, object>)
                    {
                        dic = value as Dictionary<string, object>;

                        //Save Register Key
                        if (dic.ContainsKey("RegisterKey"))
                        {
                            dic["RegisterKey"] = regKey;
                        }
                        else
                        {
                            dic.Add("RegisterKey", regKey);
                        }

                        //Save Activate Type
                        if (dic.ContainsKey("Activate"))
                        {
                            dic["Activate"] = Activiate;
                        }
                        else
                        {
                            dic.Add("Activate", Activiate);
                        }

                        //Save Activate Code
                        if (dic.ContainsKey("ActivationCode"))
                        {
                            dic["ActivationCode"] = countryCode;
                        }
                        else
                        {
                            dic.Add("ActivationCode", countryCode);
                        }

                        PListReadWrite.writeBinary(dic, SoftwareInfo.CalrivioConfigPath);
                    }
                    else
                    {
                        // If the file does not hold a dictionary, it is deleted and rewritten with
                        // only the three activation entries. If deletion fails, nothing is saved.
                        if (ToolsHelper.Tool.Tools.TryDeleteFile(SoftwareInfo.CalrivioConfigPath))
                        {
                            dic = new Dictionary<string, object>();
                            dic.Add("RegisterKey", regKey);
                            dic.Add("Activate", Activiate);
                            dic.Add("ActivationCode", countryCode);
                            PListReadWrite.writeBinary(dic, SoftwareInfo.CalrivioConfigPath);
                        }
                        else
                        {
                            LogMessager.WriteInfo("Try delete plist path failed!");
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A failure while saving is only logged; the return value still follows the
                    // online result.
                    LogMessager.WriteInfo("Verify is Web Register Exception:" + ex.Message);
                }
            }
            // Returns 0 for success and -1 for any service failure. -2 comes only from the local
            // check earlier.
            if (!ok)
            {
                return -1; //Registration failed. 
            }
            else
            {
                return 0; //Registration success.
            }
        }

        /// <summary>
        /// Checks a decoded key against the running product. With Versiolimitation 0, the product
        /// version must not be newer than the key version: product 2.1.0 against key 2.0.5 fails.
        /// With Timelimitation 0, the key date must not be earlier than the current time. The first
        /// failure sets ResultMessage and returns false.
        /// </summary>
        private static bool ActivityDetection(KeyState keyState, string keyVerson, string keyDate)
        {
            bool keyOk = true;

            // new Version throws on a malformed string. It is not caught here or in
            // WebRegisterProduct, so it reaches the caller of WebRegisterProduct.
            Version softVersion = new Version(LanguageResManager.GetResourceValue("Product_Version"));
            Version keyVersion = new Version(keyVerson);

            if (keyState.Versiolimitation == 0 && softVersion > keyVersion)
            {
                keyOk = false;
                ResultMessage = LanguageResManager.GetResourceValue("activate_error_expired");
                return keyOk;
            }

            if (keyState.Timelimitation == 0)
            {
                // A web server's Date header is preferred over the local clock; DateTime.Now is
                // used only when no server answers.
                var date = GetHttpWebDate();
                if (date == null || !date.HasValue)
                {
                    date = System.DateTime.Now;
                }
                DateTime kdate = DateTime.Parse(keyDate);

                // Comparing the tick counts is the same as comparing the two DateTime values.
                // Because the key date is at 00:00:00, a key dated today already fails once that
                // day has started.
                TimeSpan a = new TimeSpan(kdate.Ticks);
                TimeSpan t = new TimeSpan(date.Value.Ticks);

                if (a < t)
                {
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_11");
                    keyOk = false;
                }
            }
            return keyOk;
        }

        /// <summary>
        /// Requests each site in order and returns the first response's Date header parsed with
        /// Convert.ToDateTime. A site whose request or parse throws is skipped, and null is
        /// returned when every site fails or none sends a Date header.
        /// </summary>
        public static DateTime? GetHttpWebDate()
        {
            DateTime? date = null;

            string[] urls = { "http://www.apple.com", "http://www.microsoft.com/", "http://www.bing.com", "http://www.google.com" };
            if (urls != null && urls.Count() > 0)
            {
                for (int i = 0; i < urls.Count(); i++)
                {
                    try
                    {
                        HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(urls[i]));
                        HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        WebHeaderCollection headers = httpWebResponse.Headers;
                        if (headers != null && headers.Count > 0)
                        {
                            string weekDay = headers.Get("Date");
                            if (!string.IsNullOrEmpty(weekDay))
                            {
                                date = Convert.ToDateTime(weekDay);
                                break;
                            }
                        }
                    }
                    catch
                    {
                        date = null;
                    }
                }
            }
            return date;
        }

        /// <summary>
        /// Verify online is ok.
        /// </summary>
        /// <returns></returns>
        public static bool VerifyWebSoftwareRegister()
        {
            LogMessager.WriteInfo("Verify web isRegister.");
            // Returns true only when the config holds a stored key, the key decrypts to a
            // non-empty code, a machine identifier is available, and the service answers 000 or
            // one of 007 to 010.
            bool isRegister = false;
            string configPath = SoftwareInfo.CalrivioConfigPath;
            if (System.IO.File.Exists(configPath))
            {
                try
                {
                    string registerKey = "";
                    string regCode = "";
                    object value = null;
                    Dictionary<string, object> dic = null;
                    try
                    {
                        value = PListReadWrite.readPlist(configPath);
                        if (value != null && value is Dictionary<string, object>)
                        {
                            dic = value as Dictionary<string, object>;
                            if (dic.ContainsKey("RegisterKey"))
                            {
                                registerKey = dic["RegisterKey"].ToString();
                            }
                            else
                            {
                                registerKey = "";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Verify is Web Register Exception:" + ex.Message);
                    }

                    if (!string.IsNullOrEmpty(registerKey))
                    {
                        // Reverses the BaseAES.EncryptData done by WebRegisterProduct and
                        // TemporaryRegisterProduct.
                        regCode = BaseAES.DecryptData(registerKey);
                    }
                    else
                    {
                        regCode = "";
                    }

                    if (!string.IsNullOrEmpty(regCode))
                    {
                        string computerId = GetComputerCpuID();
                        if (!string.IsNullOrEmpty(computerId))
                        {
                            try
                            {
                                verifyonline.calrivio_validationPortClient proxy = new verifyonline.calrivio_validationPortClient();
                                int resultCode = MatchOnlineVerifyResult(proxy.validation_licence(regCode, computerId));
                                // MatchOnlineVerifyResult returns -4 for codes 007 to 010, and
                                // that is accepted like success. Any other result blanks the
                                // stored RegisterKey, so later calls return false without
                                // contacting the service.
                                if (resultCode == 0 || resultCode == -4)
                                {
                                    isRegister = true;
                                }
                                else
                                {
                                    if (System.IO.File.Exists(configPath))
                                    {
                                        if (dic.ContainsKey("RegisterKey"))
                                        {
                                            dic["RegisterKey"] = "";
                                        }
                                        else
                                        {
                                            dic.Add("RegisterKey", "");
                                        }
                                        PListReadWrite.writeBinary(dic, configPath);
                                    }
                                }
                            }
                            catch
                            {
                                // An exception from the service returns false but leaves the
                                // stored key untouched, unlike an explicit rejection.
                                isRegister = false;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    isRegister = false;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
            return isRegister;
        }



        #region Local Register

        /// <summary>
        /// Local Activate Product.
        /// </summary>
        /// <param name="keystate"></param>
        /// <param name="RegisterKey"></param>
        /// <returns></returns>
        public static bool LocalRegisterProduct(KeyState keystate, String RegisterKey)
        {
            // Saves a valid key in plain text, split into two config entries: the first 12
            // characters under S_N_1 and the rest under S_N_2. A 20-character key gives parts of
            // 12 and 8. VerifyLocalSoftwareRegister joins them back.
            bool isOk = false;

            if (!string.IsNullOrEmpty(RegisterKey))
            {
                try
                {
                    if (keystate.Valid)
                    {
                        string path = SoftwareInfo.CalrivioConfigPath;
                        if (System.IO.File.Exists(path))
                        {
                            object value = null;
                            // A key shorter than 12 characters makes Substring throw here. That is
                            // outside the inner try, so the outer catch logs it and false is
                            // returned.
                            string sNumber1 = RegisterKey.Substring(0, 12);
                            string sNumber2 = RegisterKey.Substring(12, RegisterKey.Length - 12);
                            try
                            {
                                value = PListReadWrite.readPlist(path);
                                if (value != null && value is Dictionary<string, object>)
                                {
                                    Dictionary<string, object> dic = value as Dictionary<string, object>;

                                    //sNumber1 Save Register Key 1
                                    if (dic.ContainsKey("S_N_1"))
                                    {
                                        dic["S_N_1"] = sNumber1;
                                    }
                                    else
                                    {
                                        dic.Add("S_N_1", sNumber1);
                                    }

                                    //sNumber2 Save Register Key 2
                                    if (dic.ContainsKey("S_N_2"))
                                    {
                                        dic["S_N_2"] = sNumber2;
                                    }
                                    else
                                    {
                                        dic.Add("S_N_2", sNumber2);
                                    }

                                    PListReadWrite.writeBinary(dic, path);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Loacal Write Config  Exception:" + ex.Message);
                            }
                        }

                        // The result and SoftwareInfo.IsRegister follow keystate.Valid even when
                        // the config file is missing or the write failed.
                        isOk = keystate.Valid;
                        SoftwareInfo.IsRegister = isOk;
                    }
                }
                catch (System.Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
            return isOk;
        }

        /// <summary>
        /// Verify local Register is ok.
        /// </summary>
        /// <returns></returns>
        public static bool VerifyLocalSoftwareRegister()
        {
            LogMessager.WriteInfo("Verify local isRegister.");
            // Only the A/D and F/B pairs are tried here, and the range limits applied by
            // CheckRegKey are not rechecked.
            char v_char1 = 'A';//(char)65;
            char v_char2 = 'D';//(char)68;
            bool isRegister = false;
            string path = SoftwareInfo.CalrivioConfigPath;
            LogMessager.WriteInfo("Register Path:" + path);
            if (System.IO.File.Exists(path))
            {
                object value = null;
                string regSN = "";
                try
                {
                    // This second existence check repeats the outer one.
                    if (System.IO.File.Exists(path))
                    {
                        value = PListReadWrite.readPlist(path);
                    }
                    if (value != null && value is Dictionary<string, object>)
                    {
                        Dictionary<string, object> dic = value as Dictionary<string, object>;

                        //sNumber1
                        if (dic.ContainsKey("S_N_1"))
                        {
                            regSN = dic["S_N_1"].ToString();
                        }
                        //sNumber2
                        if (dic.ContainsKey("S_N_2"))
                        {
                            // Concatenating S_N_1 and S_N_2 reverses the split made by
                            // LocalRegisterProduct.
                            regSN += dic["S_N_2"].ToString();
                        }
                    }

                    if (!string.IsNullOrEmpty(regSN))
                    {
                        ActivateKey keyverification = new ActivateKey();
                        KeyState keyState = keyverification.VerifyKey(v_char1, v_char2, regSN);
                        if (!keyState.Valid)
                        {
                            v_char1 = 'F';
                            v_char2 = 'B';
                            keyState = keyverification.VerifyKey(v_char1, v_char2, regSN);
                        }

                        // The reassembled key is published to SoftwareInfo.RegCodeText whether or
                        // not it verifies.
                        SoftwareInfo.RegCodeText = regSN;
                        isRegister = keyState.Valid;
                    }
                    else
                    {
                        LogMessager.WriteInfo("Config File Save SeriesNumber Is Null.");
                    }

                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Read Config Exception:" + ex.Message);
                }
            }
            else
            {
                LogMessager.WriteInfo("calriVio Config File Is Exist.");
            }
            return isRegister;
        }



        #endregion


        #region Temporary register

        /// <summary>
        /// Temporary Register Product.
        /// </summary>
        /// <param name="keyState"></param>
        /// <param name="RegisterKey"></param>
        /// <returns></returns>
        public static bool TemporaryRegisterProduct(KeyState keyState, String RegisterKey)
        {
            // Records a temporary activation in the existing config dictionary: the encrypted key,
            // the activation type, the encrypted current time, and TemporaryRegister set to 1. A
            // stored TemporaryRegister of 2 counts as expired: a confirm window is shown and false
            // is returned without saving. When the file is missing or not a dictionary, nothing is
            // written, yet a valid key still returns true.
            bool isOk = false;
            if (keyState.Valid)
            {
                int Activiate = keyState.Activiate;
                string regCode = BaseAES.EncryptData(RegisterKey);
                string path = SoftwareInfo.CalrivioConfigPath;

                // The time is formatted in the current culture's default DateTime format before
                // encryption.
                string regTimes = System.DateTime.Now.ToString();
                if (!string.IsNullOrEmpty(regTimes))
                {
                    regTimes = BaseAES.EncryptData(regTimes);
                }
                else
                {
                    regTimes = "";
                }

                object value = null;
                string TemporaryRegister = "";
                try
                {
                    if (System.IO.File.Exists(path))
                    {
                        value = PListReadWrite.readPlist(path);
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Read Photo Config Exception:" + ex.Message);
                }


                if (value != null && value is Dictionary<string, object>)
                {

                    Dictionary<string, object> dic = value as Dictionary<string, object>;
                    if (dic == null)
                    {
                        dic.Add("RegisterKey", regCode);
                        dic.Add("Activate", Activiate);
                        dic.Add("regTimes", regTimes);
                        dic.Add("TemporaryRegister", 1);
                    }

                    try
                    {
                        if (dic.ContainsKey("TemporaryRegister"))
                        {
                            // The value is compared as text, so an integer 2 and the string "2"
                            // both count as expired.
                            TemporaryRegister = dic["TemporaryRegister"].ToString();
                        }

                        //Check is expired.
                        if (TemporaryRegister.Equals("2"))
                        {
                            ToolsHelperView.OpenConfirmWindow("The temporary activation is expired. Please connect the network to process the online activation.",
                                ButtonType.Ok, false, "", ImageType.Alert);
                            return false;
                        }

                        //Save Register Key
                        if (dic.ContainsKey("RegisterKey"))
                        {
                            dic["RegisterKey"] = regCode;
                        }
                        else
                        {
                            dic.Add("RegisterKey", regCode);
                        }

                        //Save Activate Type
                        if (dic.ContainsKey("Activate"))
                        {
                            dic["Activate"] = Activiate;
                        }
                        else
                        {
                            dic.Add("Activate", Activiate);
                        }

                        //Save Register time
                        if (dic.ContainsKey("regTimes"))
                        {
                            dic["regTimes"] = regTimes;
                        }
                        else
                        {
                            dic.Add("regTimes", regTimes);
                        }

                        //Save TemporaryRegister
                        if (dic.ContainsKey("TemporaryRegister"))
                        {
                            dic["TemporaryRegister"] = 1;
                        }
                        else
                        {
                            dic.Add("TemporaryRegister", 1);
                        }

                        PListReadWrite.writeBinary(dic, path);
                    }
                    catch
                    {
                        isOk = false;
                    }
                }
                // The return follows keyState.Valid even when the write above threw.
                isOk = keyState.Valid;
            }
            return isOk;
        }

        /// <summary>
        /// Verify temporary register product is ok.
        /// </summary>
        /// <returns></returns>
        public static bool VerifyTemporaryRegisterProduct()
        {
            // Promotes a stored temporary activation to an online one. It decrypts the stored key,
            // rechecks it with CheckRegKey and calls WebRegisterProduct, which also rewrites the
            // config on success. Returns true only when WebRegisterProduct returns 0; a missing
            // file, empty key, invalid key or exception gives false.
            bool isOk = false;
            object value = null;
            string regCode = "";
            try
            {
                string path = SoftwareInfo.CalrivioConfigPath;
                if (System.IO.File.Exists(path))
                {
                    value = PListReadWrite.readPlist(path);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read Photo Config Exception:" + ex.Message);
            }
            if (value != null && value is Dictionary<string, object>)
            {

                Dictionary<string, object> dic = value as Dictionary<string, object>;
                if (dic == null)
                {
                    return false;
                }

                try
                {
                    if (dic.ContainsKey("RegisterKey"))
                    {
                        regCode = dic["RegisterKey"].ToString();
                    }

                    if (!string.IsNullOrEmpty(regCode))
                    {
                        regCode = BaseAES.DecryptData(regCode);
                    }
                    else
                    {
                        regCode = "";
                    }

                    if (!string.IsNullOrEmpty(regCode))
                    {
                        KeyState keyState = CheckRegKey(regCode);
                        if (keyState.Valid)
                        {
                            if (WebRegisterProduct(keyState, regCode) == 0)
                            {
                                isOk = true;
                            }
                            else
                            {
                                isOk = false;
                            }
                        }
                        else
                        {
                            isOk = false;
                        }
                    }
                }
                catch
                {
                    isOk = false;
                }
            }
            return isOk;
        }



        /// <summary>
        /// Verify regCode is match.
        /// </summary>
        /// <param name="regCode"></param>
        /// <returns></returns>
        public static bool VerifyAESLocalSoftwareRegister(string regCode)
        {
            // Compares the stored key with regCode after decrypting both with BaseAES, so regCode
            // must be passed in the encrypted form the config holds. Returns false when no key is
            // stored or the decrypted values differ.
            bool isOK = false;
            object value = null;
            string RegisterKey = "";
            try
            {
                value = PListReadWrite.readPlist(SoftwareInfo.CalrivioConfigPath);
                if (value != null && value is Dictionary<string, object>)
                {
                    Dictionary<string, object> dic = value as Dictionary<string, object>;
                    if (dic == null)
                    {
                        return false;
                    }
                    if (dic.ContainsKey("RegisterKey"))
                    {
                        try
                        {
                            RegisterKey = dic["RegisterKey"].ToString();
                        }
                        catch
                        {
                            RegisterKey = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read Photo Config Exception:" + ex.Message);
            }

            if (!string.IsNullOrEmpty(RegisterKey))
            {
                RegisterKey = BaseAES.DecryptData(RegisterKey);
            }
            else
            {
                RegisterKey = "";
            }

            if (!string.IsNullOrEmpty(RegisterKey))
            {
                string regTemp = BaseAES.DecryptData(regCode);
                if (RegisterKey.Equals(regTemp))
                {
                    isOK = true;
                }
                else
                {
                    isOK = false;
                }
            }
            return isOK;
        }

        #endregion



        public static string GetRoamingCatalogue()
        {
            // Delegates to the shared tools helper for the application-data folder path.
            return ToolsHelper.Tool.Tools.GetAPPDATAPath();
        }

        /// <summary>
        /// Convert the key quota value to the allowed activation count.
        /// 0-1, 1-2, 2-3, 3-4, 4-5, 5-10, 6-20, 7-60, 8-100, 9-Unlimited
        /// </summary>
        /// <param name="quotaValue"></param>
        /// <returns></returns>
        public static int QuotaConvert(int quotaValue)
        {
            // Codes outside 0 to 9 map to 0. For example, -1 or 12 gives 0 activations.
            // CheckRegKey already rejects a Quota above 9.
            int reslut = 0;
            switch (quotaValue)
            {
                case 0:
                    reslut = 1;
                    break;
                case 1:
                    reslut = 2;
                    break;
                case 2:
                    reslut = 3;
                    break;
                case 3:
                    reslut = 4;
                    break;
                case 4:
                    reslut = 5;
                    break;
                case 5:
                    reslut = 10;
                    break;
                case 6:
                    reslut = 20;
                    break;
                case 7:
                    reslut = 60;
                    break;
                case 8:
                    reslut = 100;
                    break;
                case 9:
                    reslut = int.MaxValue;
                    break;
                default:
                    reslut = 0;
                    break;
            }
            return reslut;
        }


        /// <summary>
        /// Get computer id.
        /// </summary>
        /// <returns></returns>
        public static string GetComputerCpuID()
        {
            // The identifier is the C: drive's volume serial number read through WMI. When WMI
            // throws or gives an empty value, it falls back to the Windows ProductId in the
            // registry, and an empty string is the result when both fail. The same value is sent
            // as machinecode on activation and passed to validation_licence, so it must stay
            // stable on one machine.
            string reslut = "";
            try
            {
                ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"c:\"");
                reslut = disk.Properties["VolumeSerialNumber"].Value.ToString().Trim();
            }
            catch (System.Exception discExp1)
            {
                LogMessager.WriteInfo("Get computer id failed, message:" + discExp1.Message);
                reslut = "";
            }

            if (string.IsNullOrEmpty(reslut))
            {
                try
                {
                    // The registry key path
                    string path = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                    // The keyname for the information we are trying to get
                    string keyname = "ProductId";
                    // Getting the data using the static function
                    reslut = (string)Registry.GetValue(path, keyname, "");
                }
                catch (System.Exception discExp2)
                {
                    reslut = "";
                    LogMessager.WriteInfo(string.Format("GetComputerCpuID method,Registry.GetValue Message:{0},Stack:{1}", discExp2.Message, discExp2.StackTrace));
                }
            }
            return reslut;
        }

        /// <summary>
        /// Match verification code result.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private static bool MatchVerifyResult(string result)
        {
            // Maps an activation reply code to a localized ResultMessage; only 000 counts as
            // success. Codes 006 to 011 share one message with the code inserted, so 009 yields
            // the registerFailed text formatted with 009. An empty code returns false without
            // touching ResultMessage, leaving any text set in WebRegisterProduct's catch.
            LogMessager.WriteInfo(string.Format("-------online Activate Result:{0}-------", result));
            bool reslut = false;
            if (string.IsNullOrEmpty(result))
            {
                return reslut;
            }

            switch (result)
            {
                case "000":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_success");// success
                    reslut = true;
                    break;
                case "001":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_deactived");
                    break;
                case "002":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_expired");
                    break;
                case "003":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_overPC"); //OverPCLimit
                    break;
                case "006":
                case "007":
                case "008":
                case "009":
                case "010":
                case "011":
                    ResultMessage = string.Format(LanguageResManager.GetResourceValue("activate_error_registerFailed"), result);
                    break;
                case "012":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_timeOutofPeriod");
                    break;
                default:
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_unknown");
                    break;
            }
            return reslut;
        }

        /// <summary>
        /// Match online verify result is ok.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private static int MatchOnlineVerifyResult(string result)
        {
            // Maps a validation reply to a number: 0 for success, -2 for deactivated, -3 for
            // expired, -4 for 007 to 010, -5 for 016, and -1 for empty or unknown. Before
            // matching, every reply is sent as a user-action analytics event, with the label Null
            // for an empty reply.
            LogMessager.WriteInfo(string.Format("-------online Activate Verify Result:{0}-------", result));
            int reslut = -1;
            string name = "Verify Code Result Is {0}";
            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(
                    ToolsHelper.GoogleTracing.CategoryEnum.useraction
                    , ToolsHelper.GoogleTracing.EventAction.OnlineVerifyResult
                    , string.Format(name, (string.IsNullOrEmpty(result) ? "Null" : result))
                    , false);

            if (string.IsNullOrEmpty(result))
            {
                ResultMessage = LanguageResManager.GetResourceValue("activate_error_unknown");
                return -1;
            }

            switch (result)
            {
                case "000":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_success");// success
                    reslut = 0;
                    break;
                case "001":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_deactived");
                    reslut = -2;
                    break;
                case "002":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_expired");
                    reslut = -3;
                    break;
                case "007":
                case "008":
                case "009":
                case "010":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_onlineFailed");
                    reslut = -4;
                    break;
                case "016":
                    ResultMessage = string.Format(LanguageResManager.GetResourceValue("activate_error_registerFailed"), result);
                    reslut = -5;
                    break;
                default:
                    reslut = -1;
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_unknown");
                    break;
            }
            return reslut;
        }

        /// <summary>
        /// Verifies internet connected is ok.
        /// </summary>
        /// <returns></returns>
        public static bool VerifyInternetConnected()
        {
            // Returns the wininet answer as it is. This reports whether the system has a
            // connection, not whether any particular server is reachable.
            int dwFlag = 0;
            if (InternetGetConnectedState(ref dwFlag, 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }


}
