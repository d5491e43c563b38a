using System;
using System.Reflection;
using System.Windows;
using ToolsHelper.SysLog;

namespace AndroidTransfer
{
    /// <summary>
    /// Current skin of the program. A skin is an assembly (*Skin.dll, under the Skin folder beside
    /// the program or in the skin cache) whose resource dictionaries replace the built-in ones;
    /// CurrAssemblyName is the assembly the skinnable animations are loaded from.
    /// </summary>
    public static class SkinManager
    {
        public const string SkinFolder = "Skin";

        public const string DefSkinName = "Default";

        private static readonly string[] SkinResourcePaths =
        {
            "SkinFont/BlackTheme.xaml",
            "SkinImage/ImageResource.xaml",
            "TempleteResource/ContactResource.xaml",
            "TempleteResource/ListViewResource.xaml"
        };

        public static string StartupPath { get; set; }

        public static string CurrSkinName { get; set; } = DefSkinName;

        public static string CurrAssemblyName { get; set; } = typeof(SkinManager).Assembly.GetName().Name;

        /// <summary>
        /// Loads the skin assembly and merges its dictionaries into the application resources.
        /// Returns 0 on success, 1 when the skin could not be loaded.
        /// </summary>
        public static int LoadSkinResourceData(string skinDllPath)
        {
            try
            {
                string assemblyName = Assembly.LoadFrom(skinDllPath).GetName().Name;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (string resourcePath in SkinResourcePaths)
                    {
                        Uri uri = new Uri(string.Format("/{0};component/{1}", assemblyName, resourcePath), UriKind.Relative);
                        ResourceDictionary dictionary = Application.LoadComponent(uri) as ResourceDictionary;
                        if (dictionary != null)
                        {
                            Application.Current.Resources.MergedDictionaries.Add(dictionary);
                        }
                    }
                }));
                CurrAssemblyName = assemblyName;
                return 0;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Load skin failed:" + ex.Message);
                return 1;
            }
        }
    }
}
