using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.WindowViewModel;
using Microsoft.Win32;
using ToolsHelper.GoogleTracing;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.BrowserTool
{
    /// <summary>
    /// A web browser installed on this PC, as registered under Clients\StartMenuInternet.
    /// </summary>
    public class BrowserInfo
    {
        public string Name { get; set; }

        public string ExePath { get; set; }

        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// Knows the browsers installed on this PC and opens the buy page in the one the user picks;
    /// also reports the user's clicks on the buy and ad screens as usage events.
    /// </summary>
    public class BrowserManager
    {
        private static BrowserManager _instence;

        public static BrowserManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new BrowserManager();
            }
            return _instence;
        }

        public List<BrowserInfo> LocalBrowsers { get; } = new List<BrowserInfo>();

        /// <summary>
        /// Reads the installed browsers from the registry (machine and user hives).
        /// </summary>
        public void GetLocalBrowsers()
        {
            this.LocalBrowsers.Clear();
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                try
                {
                    using (RegistryKey clients = root.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
                    {
                        if (clients == null)
                        {
                            continue;
                        }
                        foreach (string name in clients.GetSubKeyNames())
                        {
                            using (RegistryKey command = clients.OpenSubKey(name + @"\shell\open\command"))
                            using (RegistryKey browser = clients.OpenSubKey(name))
                            {
                                string exePath = (command?.GetValue(null) as string)?.Trim('"', ' ');
                                string displayName = browser?.GetValue(null) as string;
                                if (!string.IsNullOrEmpty(exePath) && !this.LocalBrowsers.Any(b => string.Equals(b.ExePath, exePath, StringComparison.OrdinalIgnoreCase)))
                                {
                                    this.LocalBrowsers.Add(new BrowserInfo { Name = string.IsNullOrEmpty(displayName) ? name : displayName, ExePath = exePath });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Read local browsers failed:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Opens the buy page: with more than one browser the user picks one first, otherwise the
        /// default browser is used.
        /// </summary>
        public void OpenBrowseWindow()
        {
            if (this.LocalBrowsers.Count > 1 && Application.Current != null)
            {
                ChooseBrowserWindow window = new ChooseBrowserWindow { DataContext = new ChooseBrowserViewModel() };
                if (ProgramCaches.getInstence().MainWindowObject != null)
                {
                    window.Owner = ProgramCaches.getInstence().MainWindowObject;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                window.ShowDialog();
            }
            else
            {
                ToolsHelperView.OpenWebPage(LanguageResManager.GetSoftwordBuyUrl());
            }
        }

        /// <summary>
        /// Sends a user action on the buy and ad screens as a usage event (the value is not sent).
        /// </summary>
        public static void SubmitUserBehiver(string category, string action, string label = "", string value = "")
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(category, action, label);
        }
    }
}
