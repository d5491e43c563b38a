/*
 * Plain data holders that AnalyzeConfig fills. ConfigModel holds a server key and a server list.
 * UpdateDataModel holds version strings, an auto-update flag and one LanguageModel per language
 * text entry. Every string starts empty and every list starts non-null and empty, so parsers can
 * Add without checks; the setters still accept null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AndroidTransfer.Model
{
    /// <summary>
    /// 更新内容数据保存的地方
    /// </summary>
    public class ConfigModel
    {
        /// <summary>
        /// The parser appends items in plist order, so index 0 is the first listed server.
        /// </summary>
        private List<string> _serverList = new List<string>();
        private string _serverKey = "";

        public List<string> ServerList
        {
            get { return _serverList; }
            set { _serverList = value; }
        }

        public string ServerKey
        {
            get { return _serverKey; }
            set { _serverKey = value; }
        }
    }

    public class UpdateDataModel
    {
        private string _build = "";
        private string _iosVersion = "";
        private string _iTunesVersion = "";
        private string _supportMinVersion = "";
        private string _version = "";
        /// <summary>
        /// Starts true, and AnalyzeConfig also uses true when the plist value is null.
        /// </summary>
        private bool _isAuto = true;
        /// <summary>
        /// Gets one entry per non-empty dictionary in the plist "text" list.
        /// </summary>
        private List<LanguageModel> _languageList = new List<LanguageModel>();

        public string Build
        {
            get { return _build; }
            set { _build = value; }
        }

        public string IosVersion
        {
            get { return _iosVersion; }
            set { _iosVersion = value; }
        }

        public string ITunesVersion
        {
            get { return _iTunesVersion; }
            set { _iTunesVersion = value; }
        }

        public string SupportMinVersion
        {
            get { return _supportMinVersion; }
            set { _supportMinVersion = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public bool IsAuto
        {
            get { return _isAuto; }
            set { _isAuto = value; }
        }

        public List<LanguageModel> LanguageList
        {
            get { return _languageList; }
            set { _languageList = value; }
        }
    }

    public class LanguageModel
    {
        private string _language = "";
        private string _url = "";
        /// <summary>
        /// Lines are appended in plist order, one string per list element.
        /// </summary>
        private List<string> _textList = new List<string>();
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public List<string> TextList
        {
            get { return _textList; }
            set { _textList = value; }
        }
    }

}
