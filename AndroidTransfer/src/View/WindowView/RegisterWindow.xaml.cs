/*
 * Runs the licence-key activation dialog. ActiveSoftwareDate validates the entered key through
 * RegisterManage and, for a valid key not yet activated, registers it online on a worker thread.
 * The input, waiting, failed and success states are each applied through the application
 * dispatcher, so the worker can set them. On success the program is marked registered, the main
 * window's buy button is hidden and the dialog closes.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.ActivityTool;
using CloudModernUI.Windows;
using CloudModernUI.Windows.Controls;
using ToolsHelper;
using AESManager = ToolsHelper.AESManager;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.ViewModel;
using AndroidTransfer.Utilities.URLManager;
namespace AndroidTransfer.View.WindowView
{
	public partial class RegisterWindow : ModernWindow, IComponentConnector
	{
		private Storyboard rotateStoryboard;
		/// <summary>
		/// Set to true only by SetRegSuccess, so the caller can learn after closing whether
		/// activation succeeded.
		/// </summary>
		public bool IsRegisterResult;
		/// <summary>
		/// While true, each completed one-second rotation restarts itself. StopRenderTransform
		/// clears it to end the loop.
		/// </summary>
		public bool isTransform = true;
		public RegisterWindow()
		{
			InitializeComponent();
			SetRegPanel();
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}
		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			base.DragMove();
		}
		private void topCloseBtn_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		private void okBtn_Click(object sender, RoutedEventArgs e)
		{
			ActiveSoftwareDate();
		}
		private void tryRegBtn_Click(object sender, RoutedEventArgs e)
		{
			SetRegPanel();
		}
		private void ActiveSoftwareDate()
		{
			bool result = false;
			SetRegWaiting();
			// The trimmed key decides the path. An empty key gives the generic failure, an invalid
			// key shows the "incorrect" error, a valid key with Activiate 0 goes online, and any
			// other Activiate value fails.
			string key = txtRegisterKey.Text.Trim();
			if (!string.IsNullOrEmpty(key))
			{
				if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.BaseDirectory))
				{
					AESManager.KeyState keyState = RegisterManage.CheckRegKey(key);
					if (!keyState.Valid)
					{
						string registerError = LanguageResManager.GetResourceValue("activate_error_discorrect");
						SetRegFailed(registerError);
						LogMessager.WriteInfo("Licence Location Checking Error.");
						// For an invalid key that contains a dash and is longer than 20
						// characters, a web page built from the key is also opened.
						if (key.Contains("-") && key.Length > 20)
						{
							ToolsHelperView.OpenWebPage(AndroidTransfer.Utilities.URLManager.URLManagerHelper.GetInstance().GetIllegalCodeURL(key));
						}
					}
					else
					{
						string promptString = "";
						if (keyState.Activiate == 0)
						{
							if (RegisterManage.VerifyInternetConnected())
							{
								// The web call runs on a named worker thread so the UI stays
								// responsive. It touches the UI only through SetRegSuccess or
								// SetRegFailed, which dispatch to the UI thread.
								Thread thread = new Thread(delegate()
								{
									SoftwareInfo.RegCodeText = key;
									int ret = RegisterManage.WebRegisterProduct(keyState, key);
									// A return of 0 means success. Any other value fails with
									// RegisterManage.ResultMessage, and -2 also opens the page
									// built from the key.
									int registered = (ret == 0) ? 1 : 0;
									result = (registered != 0);
									SoftwareInfo.IsRegister = result;
									promptString = RegisterManage.ResultMessage;
									if (result)
									{
										LogMessager.WriteInfo("Register software success, from registerWindows!");
										SetRegSuccess();
									}
									else
									{
										SetRegFailed(promptString);
									}
									if (ret == -2)
									{
										ToolsHelperView.OpenWebPage(AndroidTransfer.Utilities.URLManager.URLManagerHelper.GetInstance().GetIllegalCodeURL(key));
									}
								})
								{
									Name = "WebRegisterThread"
								};
								thread.Start();
							}
							else
							{
								promptString = LanguageResManager.GetResourceValue("activate_error_disinternet");
								SetRegFailed(promptString);
							}
						}
						else
						{
							SetRegFailed(LanguageResManager.GetResourceValue("Register_failed_id"));
						}
					}
				}
				else
				{
					SetRegFailed(LanguageResManager.GetResourceValue("Register_failed_id"));
				}
			}
			else
			{
				SetRegFailed(LanguageResManager.GetResourceValue("Register_failed_id"));
			}
		}
		private void SetRegPanel()
		{
			// Does nothing without a current Application. The synchronous Dispatcher.Invoke
			// applies the change before returning.
			if (Application.Current != null)
			{
				Application.Current.Dispatcher.Invoke(delegate
				{
					PromptGrid.Visibility = Visibility.Hidden;
					errorDock.Visibility = Visibility.Collapsed;
					regWait.Visibility = Visibility.Collapsed;
				});
			}
		}
		private void SetRegWaiting()
		{
			if (Application.Current != null)
			{
				Application.Current.Dispatcher.Invoke(delegate
				{
					StartRenderTransform();
					isTransform = true;
					LoadingImge.Visibility = Visibility.Visible;
					PromptGrid.Visibility = Visibility.Visible;
					regWait.Visibility = Visibility.Visible;
					errorDock.Visibility = Visibility.Collapsed;
					// Both buttons stay disabled until SetRegFailed or SetRegSuccess re-enables
					// them, so no second activation can start meanwhile.
					okBtn.IsEnabled = false;
					cancelBtn.IsEnabled = false;
				});
			}
		}
		private void SetRegSuccess()
		{
			if (Application.Current != null)
			{
				Application.Current.Dispatcher.Invoke(delegate
				{
					SoftwareInfo.IsRegister = true;
					ActivityHelp.getInstence().IsShowActivity = false;
					IsRegisterResult = true;
					okBtn.IsEnabled = true;
					cancelBtn.IsEnabled = true;
					ProgramCaches instence = ProgramCaches.getInstence();
					MainWindow mainWindowObject = instence.MainWindowObject;
					HomeMainViewModel mainWindowVM = instence.MainWindowVM;
					// The buy button is hidden and the dialog closed only when both the cached
					// main window and its view model exist. Otherwise the dialog stays open with
					// the registered flags already set.
					if (mainWindowObject != null && mainWindowVM != null)
					{
						mainWindowObject.BuyBtn.Visibility = Visibility.Collapsed;
						Close();
					}
				});
			}
		}
		private void SetRegFailed(string registerError)
		{
			if (Application.Current != null)
			{
				Application.Current.Dispatcher.Invoke(delegate
				{
					errorDock.Visibility = Visibility.Visible;
					PromptGrid.Visibility = Visibility.Visible;
					regWait.Visibility = Visibility.Collapsed;
					errorTxt.Text = registerError;
					errorTxt.ToolTip = registerError;
					okBtn.IsEnabled = true;
					cancelBtn.IsEnabled = true;
				});
			}
		}
		public void StartRenderTransform()
		{
			// Built once and reused: a 0-to-360-degree turn of LoadingImge's RenderTransform angle
			// over one second. FillBehavior.Stop resets the angle when the turn ends.
			if (rotateStoryboard == null)
			{
				rotateStoryboard = new Storyboard();
				DoubleAnimation doubleAnimation = new DoubleAnimation(0.0, 360.0, new Duration(TimeSpan.FromSeconds(1.0)));
				Storyboard.SetTarget(doubleAnimation, LoadingImge);
				Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("RenderTransform.Angle"));
				rotateStoryboard.Children.Add(doubleAnimation);
				rotateStoryboard.Completed += rotateStoryboard_Completed;
				rotateStoryboard.FillBehavior = FillBehavior.Stop;
			}
			LoadingImge.BeginStoryboard(rotateStoryboard, HandoffBehavior.SnapshotAndReplace, isControllable: true);
		}
		private void rotateStoryboard_Completed(object sender, EventArgs e)
		{
			if (isTransform)
			{
				StartRenderTransform();
			}
		}
		public void StopRenderTransform()
		{
			isTransform = false;
			// Detaches the Completed handler and drops the storyboard, so the next
			// StartRenderTransform builds a fresh one.
			if (rotateStoryboard != null)
			{
				rotateStoryboard.Pause();
				rotateStoryboard.Remove(LoadingImge);
				rotateStoryboard.Completed -= rotateStoryboard_Completed;
				rotateStoryboard = new Storyboard();
				rotateStoryboard = null;
			}
			LoadingImge.Visibility = Visibility.Collapsed;
			GC.Collect();
		}
		private void cancelBtn_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		private void txtRegisterKey_GotFocus(object sender, RoutedEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			txtRegisterKey.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
			txtRegisterKey.BorderBrush = LanguageResManager.GetBrushValue("TextboxFocusedBorderBrush");
			// Focusing the key box clears its text and switches to the focused colours.
			// TextBox_LostFocus restores the other colours only if the box is left empty.
			textBox.Text = "";
		}
		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty((sender as TextBox).Text))
			{
				txtRegisterKey.BorderBrush = LanguageResManager.GetBrushValue("ExplainFontColor");
				txtRegisterKey.Foreground = LanguageResManager.GetBrushValue("ToolBtnBorderBrush");
			}
		}
		private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
		}
		private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Whenever the command's can-execute check runs, non-empty clipboard text replaces the
			// box content. Newlines, carriage returns, tabs and spaces are removed and the text is
			// upper-cased, so " ab-12\r\n" becomes "AB-12", and the caret is placed at the end.
			string text = Clipboard.GetText();
			TextBox textBox;
			if ((textBox = (sender as TextBox)) != null && !string.IsNullOrEmpty(text))
			{
				text = text.Replace("\n", "");
				text = text.Replace("\r", "");
				text = text.Replace("\t", "");
				text = text.Replace(" ", "");
				textBox.Text = text.ToUpper();
				textBox.CaretIndex = textBox.Text.Length;
			}
			// Handled is always set, so the can-execute query stops here.
			e.Handled = true;
		}
       
    }
}
