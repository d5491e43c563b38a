using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// The addresses an affiliate build replaces.
    /// </summary>
    public enum ReplaceEnum
    {
        UpdateURL
    }

    /// <summary>
    /// An affiliate (partner) build ships an affiliate.plist beside the program; its keys, named
    /// after ReplaceEnum, replace the standard addresses.
    /// </summary>
    public static class AffiliateManage
    {
        private static Dictionary<string, object> _affiliateDic;

        private static Dictionary<string, object> AffiliateDic
        {
            get
            {
                if (_affiliateDic == null)
                {
                    _affiliateDic = new Dictionary<string, object>();
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "affiliate.plist");
                    try
                    {
                        if (File.Exists(path) && PListReadWrite.readPlist(path) is Dictionary<string, object> dic)
                        {
                            _affiliateDic = dic;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Read affiliate.plist failed:" + ex.Message);
                    }
                }
                return _affiliateDic;
            }
        }

        public static bool IsAffiliate
        {
            get { return AffiliateDic.Count > 0; }
        }

        /// <summary>The affiliate's address for the key, or "" when it sets none.</summary>
        public static string GetAffiliateReplaceURL(ReplaceEnum key)
        {
            object value;
            return AffiliateDic.TryGetValue(key.ToString(), out value) && value != null ? value.ToString() : "";
        }
    }
}
