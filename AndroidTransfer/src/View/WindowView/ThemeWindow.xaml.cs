/*
 * Theme picker that lists each subfolder of the skin directory as a button. Clicking one records
 * the folder name as the current skin and loads the first file ending in "Skin.dll" from it. The
 * load merges that assembly's four resource dictionaries into the application resources and then
 * raises the theme-switch notification. The window's border shadow changes as the window gains or
 * loses focus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.WindowView
{
    public partial class ThemeWindow : Window
    {
        private static readonly string[] ThemeResourcePaths =
        {
            "SkinFont/BlackTheme.xaml",
            "SkinImage/ImageResource.xaml",
            "TempleteResource/ContactResource.xaml",
            "TempleteResource/ListViewResource.xaml"
        };

        /// <summary>
        /// Replaced with a new effect on every activation change, so the shadow never holds state
        /// between events.
        /// </summary>
        private DropShadowEffect shadowEffect;

        public ThemeWindow()
        {
            InitializeComponent();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 15;
            shadowEffect.Color = Colors.Black;
            shadowEffect.ShadowDepth = 0;
            shadowEffect.Opacity = 0.5;
            EffectBorder.Effect = shadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 20;
            shadowEffect.Color = Colors.Black;
            shadowEffect.ShadowDepth = 0.2;
            shadowEffect.Opacity = 0.3;
            EffectBorder.Effect = shadowEffect;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string skinRoot = Path.Combine(SkinManager.StartupPath, SkinManager.SkinFolder);
            if (!Directory.Exists(skinRoot))
            {
                return;
            }

            string[] skinDirectories = Directory.GetDirectories(skinRoot);
            if (skinDirectories == null || skinDirectories.Length == 0)
            {
                return;
            }

            foreach (string skinDirectory in skinDirectories)
            {
                Button button = new Button();
                button.Content = Path.GetFileName(skinDirectory);
                // The Tag keeps the full directory path; the click handler reads it back, while
                // the visible text is just the folder name.
                button.Tag = skinDirectory;
                button.Width = 100;
                button.Height = 24;
                button.Style = (Style)Application.Current.TryFindResource("CommonDetailBtnStyle");
                button.Margin = new Thickness(10, 20, 0, 0);
                button.Click += button_Click;
                ButtonPanel.Children.Add(button);
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // A button with no Tag yields an empty path. The skin name is recorded before the
            // directory check, so it changes even if loading stops early.
            string skinDirectory = button.Tag != null ? button.Tag.ToString() : "";
            SkinManager.CurrSkinName = Path.GetFileName(skinDirectory);
            if (!Directory.Exists(skinDirectory))
            {
                return;
            }

            string[] files = Directory.GetFiles(skinDirectory);
            if (files == null || files.Length == 0)
            {
                return;
            }

            // Only the first match is loaded, in the order Directory.GetFiles returns them. A
            // folder with no such file loads nothing.
            IEnumerable<string> skinDlls = files.Where(f => f.EndsWith("Skin.dll"));
            if (skinDlls.Any())
            {
                LoadThemeToProgram(skinDlls.First());
            }
        }

        private void LoadThemeToProgram(string themeDllPath)
        {
            string assemblyName = Assembly.LoadFrom(themeDllPath).GetName().Name;
            foreach (string resourcePath in ThemeResourcePaths)
            {
                Uri uri = new Uri(string.Format("/{0};component/{1}", assemblyName, resourcePath), UriKind.Relative);
                // A path that loads as something other than a ResourceDictionary is skipped. Later
                // merged dictionaries take precedence on duplicate keys, so each newly loaded
                // theme overrides those loaded before it.
                ResourceDictionary dictionary = Application.LoadComponent(uri) as ResourceDictionary;
                if (dictionary != null)
                {
                    Application.Current.Resources.MergedDictionaries.Add(dictionary);
                }
            }
            RadioNotification.getInstence().OnSwitchThemeNotification();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
