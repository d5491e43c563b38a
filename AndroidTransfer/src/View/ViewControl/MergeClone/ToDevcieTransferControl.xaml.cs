/*
 * Hosts the paged view of a transfer to a device: pages are wrapped in ContentControl hosts inside
 * contentGrid and swapped with a one-second slide, while the outgoing page is hidden at once and
 * removed when the slide completes. The back and next buttons are disabled for the length of each
 * slide and re-enabled by the slide's Completed handler, so navigation cannot start a second slide
 * on top of a running one. Loading subscribes to device disconnect notices, disables page and skin
 * controls on the main view model, and picks a culture-specific free-trial image. Unregistering
 * and restoring main-window state happen together in CloseTransferWindows. Separate looping
 * storyboards nudge the back and next buttons, and a circular counter ticks down once per second.
 */
namespace AndroidTransfer.View.ViewControl.MergeClone
{
	using AndroidTransfer.Controls;
	using AndroidTransfer.Utilities;
	using AndroidTransfer.ViewModel.WindowViewModel;
	using System.Windows.Media.Imaging;
	using ToolsHelper.SysLog;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Media.Animation;
	using System.Windows.Threading;

	public partial class ToDevcieTransferControl : UserControl
	{
		/// <summary>
		/// Fade-in of freetryImg; cleared by its Completed handler so a finished storyboard is not
		/// kept.
		/// </summary>
		private Storyboard _freeTryStoryboard;
		/// <summary>
		/// Slide of the incoming page; non-null only while a slide is running, which is what its
		/// Completed handler checks before doing any cleanup.
		/// </summary>
		private Storyboard _leftSlideStoryboard;
		private Storyboard _opacityStoryboard;
		/// <summary>
		/// Endless bobbing of BtnLeftBack; null whenever the loop is not running.
		/// </summary>
		private Storyboard _moveStoryboard;
		/// <summary>
		/// Endless bobbing of BtnRightNext; the mouse handlers pause and resume it only while it is
		/// non-null.
		/// </summary>
		private Storyboard _moveRightStoryboard;
		
		private DispatcherTimer _timer;
		/// <summary>
		/// Reused for every tick of the countdown, so its settings and Completed handler carry over
		/// from one second to the next.
		/// </summary>
		private DoubleAnimation _circleRoundAnimation;
		/// <summary>
		/// Seconds left on the countdown; each completed one-second animation takes one off, so
		/// from 10 the cancel button turns on after ten ticks.
		/// </summary>
		private int _limitCount = 10;

		public ToDevcieTransferControl()
		{
			this._timer = new DispatcherTimer();
			this._circleRoundAnimation = new DoubleAnimation();
			this.InitializeComponent();
		}

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			double width = e.NewSize.Width;
			double height = e.NewSize.Height;

			// Keeps the panel, grid and current page at the control's full size so the width used
			// as the slide offset matches what is on screen.
			this.transferPanel.Height = height;
			this.transferPanel.Width = width;
			this.topPanel.Width = width;

			this.contentGrid.Height = height;
			this.contentGrid.Width = width;

			if (this.contentGrid.Children != null && this.contentGrid.Children.Count > 0)
			{
				// Only the first child is resized; while a slide is running, the incoming page
				// keeps the size it was given when it was created.
				if (this.contentGrid.Children[0] is ContentControl)
				{
					ContentControl temp = this.contentGrid.Children[0] as ContentControl;
					temp.Width = width;
					temp.Height = height;
				}
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.LoadFreeTryImage();

			// Paired with the unsubscribe in CloseTransferWindows; the handler stays attached to
			// the singleton until that method runs.
			RadioNotification.getInstence().DisconnectDeviceEvent 
				+= new RadioNotification.DisconnectDeviceHandler(this.radioNotification_toDevice_DisconnectDeviceEvent);

			HomeMainViewModel homeMainViewModel = ProgramCaches.getInstence().MainWindowVM;
			if (homeMainViewModel != null)
			{
				homeMainViewModel.IsPageBtnEnable = false;
				homeMainViewModel.IsSkinMenuEnabled = false;
			}

			// Unregistered copies hide the top panel before entering the harassment view.
			if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
			{
				this.topPanel.Visibility = Visibility.Hidden;
				this.EnterHarassmentView();
			}
		}

		public void EnterHarassmentView()
		{
		}

		private void harassmentControl_RegisterCompleteEvent()
		{
			if (ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
			{
				this.BtnRightNext.Visibility = Visibility.Visible;
			}
		}

		private void OpenWaitNumber()
		{
			// FillBehavior.Stop lets Percentage fall back after each one-second pass, so
			// restarting from 0 to 100 draws a fresh sweep each tick.
			this._circleRoundAnimation.From = 0;
			this._circleRoundAnimation.To = 100;
			this._circleRoundAnimation.Duration = TimeSpan.FromSeconds(1);
			this._circleRoundAnimation.FillBehavior = FillBehavior.Stop;
			this._circleRoundAnimation.Completed += this.OnCircleRoundAnimation_Completed;
			this.CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, this._circleRoundAnimation);
		}

		private void OnCircleRoundAnimation_Completed(object sender, EventArgs e)
		{
			this._limitCount--;
			this.TxtCountNumber.Text = this._limitCount.ToString();
			// Restarting the same animation here is what turns one second into a loop; at zero the
			// handler is detached so no further ticks run.
			if (this._limitCount > 0)
			{
				this.CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, this._circleRoundAnimation);
			}
			else
			{
				this.btnCancel.IsEnabled = true;
				this._circleRoundAnimation.Completed -= this.OnCircleRoundAnimation_Completed;
			}
		}

		private void radioNotification_toDevice_DisconnectDeviceEvent(string serialNumber)
		{
			if (string.IsNullOrEmpty(serialNumber))
			{
				return;
			}
			if (Application.Current == null)
			{
				return;
			}
			// Invoke blocks until the delegate has run on the UI thread.
			Application.Current.Dispatcher.Invoke
				(
					new Action
						(
							delegate()
							{
								
							}
						)
				);
		}

		/// <summary>
		/// A first call with an empty grid finds no old page and only adds the new one; if the
		/// first child is not a ContentControl, nothing is added at all.
		/// </summary>
		public void CreateNextContentControlToView(UserControl userControl, bool isSwitch)
		{
			ContentControl oldContentControl = null;
			if (this.contentGrid.Children != null
				&& this.contentGrid.Children.Count > 0)
			{
				if (this.contentGrid.Children[0] is ContentControl)
				{
					oldContentControl = this.contentGrid.Children[0] as ContentControl;
				}
				else
				{
					return;
				}
			}

			ContentControl newContentControl = new ContentControl();
			newContentControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			newContentControl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			// ActualWidth gives the laid-out width, and for a switch it also sets the start
			// offset: with a width of 800 the page begins at left margin 800 and slides to 0.
			newContentControl.Width = this.transferPanel.ActualWidth;
			newContentControl.Height = this.transferPanel.ActualHeight;
			newContentControl.Content = userControl;
			// Without a switch the new page is added at margin 0 and the old page stays in the
			// grid.
			if (isSwitch)
			{
				newContentControl.Margin = new Thickness(newContentControl.Width, 0, 0, 0);
			}
			this.contentGrid.Children.Add(newContentControl);
			if (isSwitch)
			{
				this.BtnLeftBack.IsEnabled = false;
				this.BtnRightNext.IsEnabled = false;
				this.StartSwitchControlView(newContentControl, oldContentControl);
			}
		}

		/// <summary>
		/// Mirror of the forward switch: the page starts one width to the left (margin -Width) and
		/// slides right to 0, and the buttons are disabled before any checks.
		/// </summary>
		public void CreateBackContentControlToView(UserControl userControl)
		{
			this.BtnLeftBack.IsEnabled = false;
			this.BtnRightNext.IsEnabled = false;
			ContentControl oldContentControl = null;
			if (this.contentGrid.Children != null
				&& this.contentGrid.Children.Count > 0)
			{
				if (this.contentGrid.Children[0] is ContentControl)
				{
					oldContentControl = this.contentGrid.Children[0] as ContentControl;
				}
				else
				{
					return;
				}
			}

			ContentControl newContentControl = new ContentControl();
			newContentControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			newContentControl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			newContentControl.Width = this.transferPanel.Width;
			newContentControl.Height = this.transferPanel.Height;
			newContentControl.Content = userControl;
			newContentControl.Margin = new Thickness(-newContentControl.Width, 0, 0, 0);
			this.contentGrid.Children.Add(newContentControl);
			this.StartSwitchControlView(newContentControl, oldContentControl);
		}

		/// <summary>
		/// Takes the page to slide in and the page to hide; the hide is immediate (opacity 0), not
		/// animated.
		/// </summary>
		private void StartSwitchControlView(ContentControl slideControl, ContentControl opacityControl)
		{
			if (opacityControl != null)
			{
				opacityControl.Opacity = 0;
			}
			this._leftSlideStoryboard = new Storyboard();
			ThicknessAnimationUsingKeyFrames slideAnimation = new ThicknessAnimationUsingKeyFrames();
			EasingThicknessKeyFrame slideKeyFrame = new EasingThicknessKeyFrame();
			// One key frame at one second, easing out with power 3, so the page moves fast at
			// first and settles onto margin 0.
			slideKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
			slideKeyFrame.Value = new Thickness(0, 0, 0, 0);
			slideKeyFrame.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
			slideAnimation.KeyFrames.Add(slideKeyFrame);
			Storyboard.SetTarget(slideAnimation, slideControl);
			Storyboard.SetTargetProperty(slideAnimation, new PropertyPath(FrameworkElement.MarginProperty));
			this._leftSlideStoryboard.Children.Add(slideAnimation);
			this._leftSlideStoryboard.Completed += this.OnLeftSlideStoryboard_Completed;
			// isControllable true lets the Completed handler call Stop on the storyboard.
			slideControl.BeginStoryboard(this._leftSlideStoryboard, HandoffBehavior.SnapshotAndReplace, true);
		}

		private void OnLeftSlideStoryboard_Completed(object sender, EventArgs e)
		{
			// The null check and reset make the cleanup run once per slide even if Completed is
			// raised again.
			if (this._leftSlideStoryboard != null)
			{
				this._leftSlideStoryboard.Completed -= this.OnLeftSlideStoryboard_Completed;
				this._leftSlideStoryboard.Stop();
				this._leftSlideStoryboard = null;
				if (this._opacityStoryboard != null)
				{
					this._opacityStoryboard.Stop();
					this._opacityStoryboard = null;
				}
				if (this.contentGrid.Children != null
					&& this.contentGrid.Children.Count > 0)
				{
					// The outgoing page is at index 0 because the incoming one was appended after
					// it, so removing the first child leaves only the new page.
					this.contentGrid.Children.RemoveAt(0);
				}
				// Re-enables the buttons that CreateNextContentControlToView or
				// CreateBackContentControlToView disabled.
				this.BtnLeftBack.IsEnabled = true;
				this.BtnRightNext.IsEnabled = true;
			}
		}

		/// <summary>
		/// Loops the back button's left margin between its value and 20 over one second each way
		/// (AutoReverse with RepeatBehavior.Forever) until CloseMoveLeftButton stops it.
		/// </summary>
		public void StartMoveLeftButton()
		{
			this._moveStoryboard = new Storyboard();
			ThicknessAnimationUsingKeyFrames slideAnimation = new ThicknessAnimationUsingKeyFrames();
			EasingThicknessKeyFrame slideKeyFrame = new EasingThicknessKeyFrame();
			slideKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
			slideKeyFrame.Value = new Thickness(20, 0, 0, 0);
			slideKeyFrame.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
			slideAnimation.KeyFrames.Add(slideKeyFrame);
			Storyboard.SetTarget(slideAnimation, this.BtnLeftBack);
			Storyboard.SetTargetProperty(slideAnimation, new PropertyPath(FrameworkElement.MarginProperty));
			this._moveStoryboard.RepeatBehavior = RepeatBehavior.Forever;
			this._moveStoryboard.AutoReverse = true;
			this._moveStoryboard.Children.Add(slideAnimation);
			// Controllable so CloseMoveLeftButton can Stop and Remove it on the same element.
			this.BtnLeftBack.BeginStoryboard(this._moveStoryboard, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
		}
		
		public void StartMoveRightButton()
		{
			this._moveRightStoryboard = new Storyboard();
			ThicknessAnimationUsingKeyFrames slideAnimation = new ThicknessAnimationUsingKeyFrames();
			EasingThicknessKeyFrame slideKeyFrame = new EasingThicknessKeyFrame();
			slideKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1));
			// Same loop as the back button, but on the right margin, so this button moves the
			// other way.
			slideKeyFrame.Value = new Thickness(0, 0, 20, 0);
			slideKeyFrame.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };
			slideAnimation.KeyFrames.Add(slideKeyFrame);
			Storyboard.SetTarget(slideAnimation, this.BtnRightNext);
			Storyboard.SetTargetProperty(slideAnimation, new PropertyPath(FrameworkElement.MarginProperty));
			this._moveRightStoryboard.RepeatBehavior = RepeatBehavior.Forever;
			this._moveRightStoryboard.AutoReverse = true;
			this._moveRightStoryboard.Children.Add(slideAnimation);
			this.BtnRightNext.BeginStoryboard(this._moveRightStoryboard, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
		}
		
		public void CloseMoveLeftButton()
		{
			if (this._moveStoryboard != null)
			{
				this._moveStoryboard.Stop();
				// Remove drops the animation's hold on Margin so the button goes back to its own
				// value; calling this when no loop is running does nothing.
				this._moveStoryboard.Remove(this.BtnLeftBack);
				this._moveStoryboard = null;
			}
		}

		public void CloseMoveRightButton()
		{
			if (this._moveRightStoryboard != null)
			{
				this._moveRightStoryboard.Stop();
				this._moveRightStoryboard.Remove(this.BtnRightNext);
				this._moveRightStoryboard = null;
			}
		}
		
		private void BtnRightNext_MouseEnter(object sender, MouseEventArgs e)
		{
			if (this._moveRightStoryboard != null)
			{
				// Pausing on hover keeps the button still under the pointer; MouseLeave resumes
				// from the same point.
				this._moveRightStoryboard.Pause(this.BtnRightNext);
			}
		}

		private void BtnRightNext_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this._moveRightStoryboard != null)
			{
				this._moveRightStoryboard.Resume(this.BtnRightNext);
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
		}

		private void CloseTransferWindows()
		{
			// Removing a new delegate with the same target and method detaches the one added in
			// UserControl_Loaded.
			RadioNotification.getInstence().DisconnectDeviceEvent
				-= new RadioNotification.DisconnectDeviceHandler(this.radioNotification_toDevice_DisconnectDeviceEvent);
			ToolsHelper.SysLog.LogMessager.WriteInfo("ToDevcieTransferControl CloseTransferWindows method.");

			ProgramCaches programCaches = ProgramCaches.getInstence();

			MainWindow mainWindow = programCaches.MainWindowObject;
			if (mainWindow != null)
			{
				mainWindow.CloseTransferControlView(false, false);
			}
			// Cleared after the view is closed; the page buttons are then turned back on for the
			// main window.
			programCaches.IsTransfering = false;

			HomeMainViewModel homeMainViewModel = programCaches.MainWindowVM;
			if (homeMainViewModel != null)
			{
				homeMainViewModel.IsPageBtnEnable = true;
			}
		}

		private void displayFreeTryAnimation()
		{
			this._freeTryStoryboard = new Storyboard();
			// Animates opacity to 1 from its current value over 0.4 seconds.
			DoubleAnimation moveAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.4)));
			Storyboard.SetTarget(moveAnimation, this.freetryImg);
			Storyboard.SetTargetProperty(moveAnimation, new PropertyPath(UserControl.OpacityProperty));
			this._freeTryStoryboard.Children.Add(moveAnimation);
			this._freeTryStoryboard.Completed += this.OnFreeTryStoryboard_Completed;
			// With FillBehavior.Stop the opacity would fall back to its base value, so the
			// Completed handler sets it to 1 explicitly.
			this._freeTryStoryboard.FillBehavior = FillBehavior.Stop;
			this.freetryImg.BeginStoryboard(this._freeTryStoryboard, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
		}

		private void OnFreeTryStoryboard_Completed(object sender, EventArgs e)
		{
			if (this._freeTryStoryboard != null)
			{
				this._freeTryStoryboard.Completed -= this.OnFreeTryStoryboard_Completed;
				// Stop and Remove on freetryImg free the property, and then the local value of 1
				// takes effect.
				this._freeTryStoryboard.Stop(this.freetryImg);
				this._freeTryStoryboard.Remove(this.freetryImg);
				this._freeTryStoryboard = null;
				this.freetryImg.Opacity = 1;
			}
		}

		private void LoadFreeTryImage()
		{
			if (Application.Current == null)
			{
				return;
			}
			// Invoke runs the image choice synchronously on the UI thread.
			Application.Current.Dispatcher.Invoke
				(
					new Action
						(
							delegate()
							{
								string culture = LanguageResManager.Culture;

								// Substring tests on the culture name are checked in order and the
								// first match wins, so "ja-JP" picks the JP image; any culture
								// with none of these codes falls back to the EN image.
								if (culture.Contains("ja"))
								{
									this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryJPImg")));
								}
								else if (culture.Contains("fr"))
								{
									this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryFRImg")));
								}
								else if (culture.Contains("de"))
								{
									this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryDEImg")));
								}
								else if (culture.Contains("ar"))
								{
									this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryARImg")));
								}
								else if (culture.Contains("zh"))
								{
									this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryZHImg")));
								}
								else if (culture.Contains("es"))
								{
									this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTrySPImg")));
								}
								else
								{
									this.freetryImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("FreeTryENImg")));
								}
							}
						)
				);
		}
	}
}
