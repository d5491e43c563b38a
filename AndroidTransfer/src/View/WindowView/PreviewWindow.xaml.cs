/*
 * Shows a small window while a file preview loads: a spinning indicator and a tip with the
 * shortened file name and a percentage. SetFailedMessage switches it to a failure message with a
 * retry button, and UpdateProgress refreshes the percentage. The retry button returns the window
 * to the loading state and raises RetryEvent so the owner can start again. The
 * isShowFailedAnimation flag makes the next content-size change animate the window height once.
 */
using AndroidTransfer.Utilities;
using CloudModernUI.Windows;
using CloudModernUI.Windows.Controls;
using ToolsHelper.SysLog;
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Expression.Drawing;
using AndroidTransfer.ViewModel;
namespace AndroidTransfer.View.WindowView
{
	public partial class PreviewWindow : ModernWindow, IComponentConnector
	{
		private string fileName = "";
		private bool isShowFailedAnimation;
		public event Action<string> RetryEvent;
		public PreviewWindow(string fileName)
		{
			InitializeComponent();
			// Names longer than 40 characters become the first 14 characters, "..." and the last
			// 20, so a 50-character name shows as 14 + 3 + 20 = 37 characters.
			if (fileName.Length > 40)
			{
				fileName = fileName.Substring(0, 14) + "..." + fileName.Substring(fileName.Length - 20, 20);
			}
			this.fileName = fileName;
            P_Tip.Text = string.Format(LanguageResManager.GetResourceValue("preview_subtitle"), fileName, "00.00");
		}
		private void topCloseBtn_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			SetPreviewMessage();
		}
		public void SetPreviewMessage()
		{
			P_Animation.Visibility = Visibility.Visible;
			P_Retry.Visibility = Visibility.Collapsed;
            P_Tip.Text = string.Format(LanguageResManager.GetResourceValue("preview_subtitle"), fileName, "00.00");
            P_Title.Text = LanguageResManager.GetResourceValue("preview_title");
			DoubleAnimation animation = new DoubleAnimation
			{
				To = 360.0,
				Duration = TimeSpan.FromSeconds(2.0),
				RepeatBehavior = RepeatBehavior.Forever
			};
			// Rotates to 360 degrees over two seconds and repeats until SetFailedMessage replaces
			// the animation with null.
			P_Animation_RT.BeginAnimation(RotateTransform.AngleProperty, animation);
		}
		public void SetFailedMessage(string key)
		{
			isShowFailedAnimation = true;
			P_Title.Text = LanguageResManager.GetResourceValue("preview_title_failed");
            P_Tip.Text = LanguageResManager.GetResourceValue(key);
			P_Animation.Visibility = Visibility.Collapsed;
			P_Retry.Visibility = Visibility.Visible;
			P_Animation_RT.BeginAnimation(RotateTransform.AngleProperty, null);
		}
		public void UpdateProgress(double p)
		{
            // Formats p with at least two integer digits and exactly two decimals, so 5.5 shows as
            // "05.50".
            P_Tip.Text = string.Format(LanguageResManager.GetResourceValue("preview_subtitle"), fileName, p.ToString("00.00"));
		}
		private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Only a size change after a state switch is animated. The flag is cleared first, so
			// the height animates just once, over 200 ms, to the panel's new height.
			if (isShowFailedAnimation)
			{
				isShowFailedAnimation = false;
				DoubleAnimation animation = new DoubleAnimation
				{
					To = e.NewSize.Height,
					Duration = TimeSpan.FromMilliseconds(200.0)
				};
				BeginAnimation(ModernWindow.HeightProperty, animation);
			}
		}
		private void OkBtn_Click(object sender, RoutedEventArgs e)
		{
			isShowFailedAnimation = true;
			SetPreviewMessage();
			// Raises RetryEvent with the fixed argument "s" after the window is back in its
			// loading state.
			this.RetryEvent?.Invoke("s");
		}
		private void ModernWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
		}
		private void Grid_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				base.DragMove();
			}
		}
	}
}
