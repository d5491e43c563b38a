/*
 * Keeps one shared instance that turns a key into a page link by looking it up in a private string
 * dictionary. GetCulturePageUrl formats the stored value with a short domain code from
 * GetCultureDomain, unless IsAffiliate is set. GetProductAssignUrl returns the stored value
 * unchanged. Both lookups return an empty string while the dictionary is empty or the key is null
 * or empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Transfer;
using ToolsHelper.SysLog;
using AndroidTransfer.Utilities;
using System.Xml.Serialization;
using AndroidTransfer.Utilities.ActivityTool;
using AndroidTransfer.View.WindowView;


namespace AndroidTransfer.Model
{
    public class AgentsCustom
    {
        public bool IsAffiliate
        {
            get { return _isAffiliate; }
            set { _isAffiliate = value; }
        }

        public bool IsFamily
        {
            get { return _isFamily; }
            set { _isFamily = value; }
        }



        /// <summary>
        /// Both flags start false, so GetCulturePageUrl formats links unless a caller sets
        /// IsAffiliate.
        /// </summary>
        private bool _isAffiliate = false;
        private bool _isFamily = false;

        /// <summary>
        /// Keys are page names. Values are link templates, and GetCulturePageUrl passes them to
        /// string.Format with the domain code as argument {0}.
        /// </summary>
        private Dictionary<string, string> dictObject = new Dictionary<string, string>();
        private static AgentsCustom _instence;

        public AgentsCustom()
        {

        }

        /// <summary>
        /// The first call creates the instance and later calls return the same one. The public
        /// constructor can still create separate instances that do not share this one's dictionary.
        /// </summary>
        public static AgentsCustom CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new AgentsCustom();
                return _instence;
            }
            return _instence;
        }

        public void InitAgentsCustom()
        {
        }

        /// <summary>
        /// An empty string comes back for a missing key name or an empty dictionary, but null comes
        /// back for a key that is not in the dictionary, so callers must handle both.
        /// </summary>
        public string GetCulturePageUrl(string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return "";
            }
            if (dictObject == null || dictObject.Count == 0)
            {
                return "";
            }
            if (dictObject.ContainsKey(keyName))
            {
                if (IsAffiliate)
                {
                    return dictObject[keyName];
                }
                string url = dictObject[keyName];
                string domain = GetCultureDomain();
                // For example, with culture "ja-JP" a "{0}" in the template becomes "jp". A
                // template with "{1}" or unmatched braces makes string.Format throw
                // FormatException.
                return string.Format(url, domain);
            }
            return null;
        }

        /// <summary>
        /// 获取产品特定链接
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public string GetProductAssignUrl(string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return "";
            }
            if (dictObject == null || dictObject.Count == 0)
            {
                return "";
            }
            if (dictObject.ContainsKey(keyName))
            {
                return dictObject[keyName];
            }
            return "";
        }

        /// <summary>
        /// The comparisons are exact and case-sensitive, so only these four culture strings map to
        /// a specific code. Any other culture, including null, yields "com".
        /// </summary>
        public string GetCultureDomain()
        {
            string domain = "";
            //现在暂时只做分销商的言语区分对应domain链接
            string culture = LanguageResManager.Culture;
            if (culture == "fr-FR")
            {
                domain = "fr";
            }
            else if (culture == "ja-JP")
            {
                domain = "jp";
            }
            else if (culture == "de-DE")
            {
                domain = "de";
            }
            else if (culture == "es_MX")
            {
                domain = "es";
            }
            else
            {
                domain = "com";
            }
            return domain;
        }
    }

}
