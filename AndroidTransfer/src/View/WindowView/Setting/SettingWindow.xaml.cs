/*
 * A settings dialog with two tabs, language and export, each backed by its own view model created
 * in Loaded. Checking a tab's radio button fades the current panel out, fades the other in and
 * slides an underline beneath the chosen tab. Save applies the language and then the export
 * settings and closes the window. Restore-defaults only resets both view models and leaves the
 * window open. The save and default handlers skip any panel whose DataContext is not the expected
 * view model, so they do nothing for that panel until Loaded has run.
 */
namespace AndroidTransfer.View.WindowView.Setting
{
    using AndroidTransfer.Utilities;
    using AndroidTransfer.ViewModel.WindowViewModel;
    using CloudModernUI.Windows.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using ToolsHelper;

    public partial class SettingWindow : ModernWindow
    {
        public SettingWindow()
        {
            InitializeComponent();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while XAML is still setting the initially checked button; without
            // this guard the switch animation would run before the window is shown.
            if (!(IsLoaded))
            {
                return;
            }
            // The tag is lower-cased, so "Language" and "language" both match; any other tag does
            // nothing.
            string tag = ((sender as RadioButton).Tag).ToString().ToLower();
            switch (tag)
            {
                case "language":
                    BottomLineAnimation(true);
                    break;
                case "export":
                    BottomLineAnimation(false);
                    break;
            }
        }

        private void BottomLineAnimation(bool isLanguage)
        {
            // Panels are chosen as a pair: for isLanguage true, export fades out and language
            // fades in, and the reverse for false.
            UserControl hiddenPanel = isLanguage ? (UserControl)Export_Panel : Language_Panel;
            UserControl displayPanel = isLanguage ? (UserControl)Language_Panel : Export_Panel;

            QuadraticEase easing = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            QuadraticEase displayEase = new QuadraticEase() { EasingMode = EasingMode.EaseIn };
            // A 150 ms fade-out to opacity 0. Visibility is swapped only in Completed, so both
            // panels never take up layout space at once.
            var storyboard = new DoubleAnimation
                (0, TimeSpan.FromMilliseconds(150));
            storyboard.EasingFunction = easing;
            storyboard.Completed += delegate
            {
                hiddenPanel.Visibility = Visibility.Collapsed;
                displayPanel.Visibility = Visibility.Visible;
                DoubleAnimation storyboard2 = new DoubleAnimation
                    (1, TimeSpan.FromMilliseconds(300));
                storyboard2.EasingFunction = displayEase;
                displayPanel.BeginAnimation(OpacityProperty, storyboard2);
            };
            hiddenPanel.BeginAnimation(OpacityProperty, storyboard);

            Thickness thickness = new Thickness();
            if (isLanguage)
            {
                thickness = new Thickness(0, 0, 0, 0);
            }
            else
            {
                // Moves the underline 140 px right, under the export tab; a 0 margin puts it under
                // the language tab.
                thickness = new Thickness(140, 0, 0, 0);
            }
            SineEase ease = new SineEase() { EasingMode = EasingMode.EaseInOut };
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation();
            // Starting from the current Margin lets a quick second click reverse the slide
            // smoothly from mid-way.
            thicknessAnimation.From = this.SlideBorder.Margin;
            thicknessAnimation.To = thickness;
            thicknessAnimation.EasingFunction = ease;
            thicknessAnimation.Duration = TimeSpan.FromMilliseconds(450);
            SlideBorder.BeginAnimation(MarginProperty, thicknessAnimation);
        }

        private void SaveDefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            // Resetting defaults neither saves nor closes; Save must still be pressed.
            LanguageViewModel lviewModel = Language_Panel.DataContext as LanguageViewModel;
            if (lviewModel != null)
            {
                lviewModel.DefaultValue();
            }
            SettingViewModel sviewModel = Export_Panel.DataContext as SettingViewModel;
            if (sviewModel != null)
            {
                sviewModel.DefaultValue();
            }
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            LanguageViewModel lviewModel = Language_Panel.DataContext as LanguageViewModel;
            if (lviewModel != null)
            {
                // The view model applies the language first, then listeners are notified, and then
                // the resulting culture is stored in the registered software info.
                lviewModel.UpdateSoftWareLang();
                RadioNotification.getInstence().OnUpdateLanguageNotification();
                ToolsHelper.RegisterInfo.SoftwareInfo.CurrentLang = LanguageResManager.Culture;
            }
            SettingViewModel sviewModel = Export_Panel.DataContext as SettingViewModel;
            if (sviewModel != null)
            {
                sviewModel.SaveSetting();
            }
            this.Close();
        }

        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SettingViewModel viewModel = new SettingViewModel();
            // Export settings are loaded through ReadSetting on each load; the language view model
            // gets no read call.
            viewModel.ReadSetting();
            Export_Panel.DataContext = viewModel;
            LanguageViewModel lviewModel = new LanguageViewModel();
            Language_Panel.DataContext = lviewModel;
        }
    }
    
}
