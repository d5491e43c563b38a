/*
 * Keeps the program's settings in a small INI file, reading or rewriting the whole file on every
 * access. ReadValue scans lines while tracking the current section header and returns the first
 * matching key. WriteValue loads all lines, replaces the key in place or inserts it after the last
 * non-blank line of its section, and writes the file back. Both hold the same static lock as
 * getInstence, so calls from threads of this process do not interleave. The typed helpers for
 * window, skin, skipped version and cookie keys all go through these two methods, with numbers
 * written and parsed in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ToolsHelper.INIFile
{
    /// <summary>
    /// The program's INI file (Config.ini in the application data folder): window size and view,
    /// skin name, the skipped tip and the browse-cookie submit state. Sections hold "key=value" lines.
    /// </summary>
    public class INIFileTool
    {
        /// <summary>
        /// Members are used as key names through ToString, so renaming one changes the key looked
        /// up in existing files.
        /// </summary>
        public enum BrowseCookiesKeyList
        {
            SubmitCount,
            CookieValue,
            IsFirstTime
        }

        private const string WindowSection = "Window";
        private const string SkinSection = "Skin";
        private const string CookieSection = "BrowseCookies";

        private static INIFileTool _instence;
        private static readonly object _lock = new object();

        public string IniFilePath { get; set; }

        /// <summary>
        /// Filled by GetWindowSizeInfo: 1 when the window was left maximised, else the last size.
        /// </summary>
        public int IsFullSize { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }

        /// <summary>
        /// The path is fixed on the first call; IniFilePath stays settable, so the shared instance
        /// can later be pointed at another file.
        /// </summary>
        public static INIFileTool getInstence()
        {
            lock (_lock)
            {
                if (_instence == null)
                    _instence = new INIFileTool { IniFilePath = Path.Combine(Tools.GetAPPDATAPath(), "Config.ini") };
                return _instence;
            }
        }

        public string GetSkinName()
        {
            return ReadValue(SkinSection, "SkinName");
        }

        public void WirteSkinName(string skinName)
        {
            WriteValue(SkinSection, "SkinName", skinName);
        }

        /// <summary>
        /// Writes the default size and a normal state where the file has none yet.
        /// </summary>
        public void CreateWindowDefaultINIConfig(double width, double height)
        {
            // The history size starts equal to the default size, and IsFullSize 0 means the window
            // is not maximised.
            foreach (var pair in new[] { new KeyValuePair<string, double>("WindowWidth", width), new KeyValuePair<string, double>("WindowHeight", height),
                new KeyValuePair<string, double>("HistoryWidth", width), new KeyValuePair<string, double>("HistoryHeight", height), new KeyValuePair<string, double>("IsFullSize", 0) })
            {
                // Only empty values are filled, so a size saved by an earlier run survives; a key
                // stored with an empty value is filled too.
                if (string.IsNullOrEmpty(ReadValue(WindowSection, pair.Key)))
                    WriteValue(WindowSection, pair.Key, pair.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public void GetWindowSizeInfo()
        {
            // Missing or unparseable values read as 0, so a fresh file gives a size of 0 until
            // CreateWindowDefaultINIConfig has run; the int cast truncates, so "1.0" gives 1.
            IsFullSize = (int)ReadNumber(WindowSection, "IsFullSize");
            WindowWidth = ReadNumber(WindowSection, "WindowWidth");
            WindowHeight = ReadNumber(WindowSection, "WindowHeight");
        }

        /// <summary>
        /// Keeps the size (or state) the window had before it was maximised or restored.
        /// </summary>
        public void WriteWindowHistorySize(string key, double value)
        {
            // The invariant culture keeps a dot as decimal separator, so a value written under a
            // comma locale still parses in ReadNumber.
            WriteValue(WindowSection, key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void WriteWindowResizeToConfig(double width, double height)
        {
            WriteValue(WindowSection, "WindowWidth", width.ToString(System.Globalization.CultureInfo.InvariantCulture));
            WriteValue(WindowSection, "WindowHeight", height.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public int GetViewState()
        {
            return (int)ReadNumber(WindowSection, "ViewState");
        }

        public void WriteViewState(int state)
        {
            WriteValue(WindowSection, "ViewState", state.ToString());
        }

        public string GetSkipVersion()
        {
            return ReadValue(WindowSection, "SkipVersion");
        }

        public void WirteSkipVersion(string value)
        {
            WriteValue(WindowSection, "SkipVersion", value);
        }

        /// <summary>
        /// The key is normally the ToString name of a BrowseCookiesKeyList member.
        /// </summary>
        public string GetBrowseCookieValue(string key)
        {
            return ReadValue(CookieSection, key);
        }

        public void WriteBrowseCookieSubmitCount(int count)
        {
            WriteValue(CookieSection, BrowseCookiesKeyList.SubmitCount.ToString(), count.ToString());
        }

        public void WriteIsFirstTimeStatus(int status)
        {
            WriteValue(CookieSection, BrowseCookiesKeyList.IsFirstTime.ToString(), status.ToString());
        }

        private double ReadNumber(string section, string key)
        {
            double value;
            // NumberStyles.Float allows a sign, an exponent and surrounding spaces but no
            // thousands separator; "1024.5" gives 1024.5 and "" gives 0.
            return double.TryParse(ReadValue(section, key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// The value of key in section; "" when the file, section or key is missing.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            // The lock is re-entrant, so helpers that read and then write, such as
            // CreateWindowDefaultINIConfig, do not deadlock.
            lock (_lock)
            {
                try
                {
                    if (!File.Exists(IniFilePath))
                        return "";
                    string current = null;
                    foreach (string raw in File.ReadAllLines(IniFilePath, Encoding.UTF8))
                    {
                        string line = raw.Trim();
                        // Every header line resets the current section, so keys after a later
                        // header are never taken as part of the earlier one.
                        if (line.StartsWith("[") && line.EndsWith("]"))
                            current = line.Substring(1, line.Length - 2).Trim();
                        else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                        {
                            // Only the first '=' splits the line, so a value may contain '=':
                            // "a=b=c" gives key "a" and value "b=c".
                            int index = line.IndexOf('=');
                            if (string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                                return line.Substring(index + 1).Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and fall through to "", so reading never throws to the
                    // caller.
                    LogMessager.WriteInfo("Read ini failed: " + ex.Message);
                }
                return "";
            }
        }

        /// <summary>
        /// Sets key in section, adding the section or key where missing; other lines stay as they are.
        /// </summary>
        public void WriteValue(string section, string key, string value)
        {
            lock (_lock)
            {
                try
                {
                    // The whole file is held in memory and written back, so comments, blank lines
                    // and other sections are kept verbatim.
                    List<string> lines = File.Exists(IniFilePath) ? new List<string>(File.ReadAllLines(IniFilePath, Encoding.UTF8)) : new List<string>();
                    string current = null;
                    // sectionEnd marks the index just after the wanted header or its last
                    // non-blank line, where a new key goes; -1 means the section was not found. If
                    // the section occurs twice, the later occurrence sets it.
                    int sectionEnd = -1;
                    for (int i = 0; i < lines.Count; i++)
                    {
                        string line = lines[i].Trim();
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            current = line.Substring(1, line.Length - 2).Trim();
                            if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                                sectionEnd = i + 1;
                            continue;
                        }
                        if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                            continue;
                        // Blank lines do not move the insertion point, so a new key lands right
                        // after the last entry instead of after trailing blank lines.
                        if (line.Length > 0)
                            sectionEnd = i + 1;
                        int index = line.IndexOf('=');
                        // index > 0 skips lines without '=' and lines that start with it.
                        if (index > 0 && string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        {
                            // The replaced line loses its spacing and takes the key's casing as
                            // passed in.
                            lines[i] = key + "=" + value;
                            File.WriteAllLines(IniFilePath, lines, Encoding.UTF8);
                            return;
                        }
                    }
                    if (sectionEnd < 0)
                    {
                        // A missing section is appended at the end of the file; an empty file
                        // becomes "[Skin]" followed by "SkinName=x".
                        lines.Add("[" + section + "]");
                        sectionEnd = lines.Count;
                    }
                    lines.Insert(sectionEnd, key + "=" + value);
                    // The folder is created here for the first write to a new file; the in-place
                    // replace above only runs after the file was read, so its folder exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(IniFilePath));
                    File.WriteAllLines(IniFilePath, lines, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    // Write failures are only logged, so the caller cannot tell whether the value
                    // was stored.
                    LogMessager.WriteInfo("Write ini failed: " + ex.Message);
                }
            }
        }
    }
}
