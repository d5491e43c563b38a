/*
 * Shows a dialog about a portable device, titled with a device family (iPhone, iPad or iPod touch)
 * taken from the IPodFamily value given at construction. The window can be dragged with the mouse
 * and closed by either of two buttons. A third button opens the Windows Device Manager console.
 */
using AndroidTransfer.Utilities;
using CloudModernUI.Windows;
using CloudModernUI.Windows.Controls;
using SyncLibrary;
using system = System;
using sysWindow = System.Windows;
using ToolsHelper.SysLog;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AndroidTransfer.ViewModel;
namespace AndroidTransfer.View.WindowView
{
	public partial class PortableDeviceWindow : ModernWindow, IComponentConnector
	{
		/// <summary>
		/// Default family used by the parameterless constructor; Window_Loaded maps it by its enum
		/// name like any other value.
		/// </summary>
		private IPodFamily _ipodFamily = (IPodFamily)2001;
		public PortableDeviceWindow()
		{
			InitializeComponent();
		}
		public PortableDeviceWindow(IPodFamily ipodFamily)
		{
			_ipodFamily = ipodFamily;
			InitializeComponent();
		}
		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			base.DragMove();
		}
		private void topCloseBtn_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			string familyName = "";
			// Matches on the enum member's name. A name containing "iPhone" gives "iPhone",
			// otherwise one containing "iPad" gives "iPad", and every other name falls back to
			// "iPod touch". iPhone is tested first, so a name holding both words counts as iPhone.
			familyName = ((!_ipodFamily.ToString().Contains("iPhone")) ? ((!_ipodFamily.ToString().Contains("iPad")) ? "iPod touch" : "iPad") : "iPhone");
            titleTxt.Text = string.Format(LanguageResManager.GetResourceValue("PortableDevice_Title_1"), familyName);
		}
		private void OkBtn_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		private void WrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps SetupTwoPanel's height equal to the new height of the panel that raised the
			// event.
			SetupTwoPanel.Height = e.NewSize.Height;
		}
		private void OpenPortableBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ToolsHelperView.OpenWebPage("C:\\WINDOWS\\system32\\devmgmt.msc");
			}
			catch (Exception ex)
			{
				// A failure to launch the console is only logged, so the dialog stays open and no
				// error reaches the user.
				LogMessager.WriteInfo("Open device manager panel exception:" + ex.Message);
			}
		}
	}
}
