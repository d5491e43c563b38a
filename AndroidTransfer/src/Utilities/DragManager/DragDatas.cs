/*
 * Runs a drag-and-drop out of a ListView that offers the shell one temporary file. During the
 * drag, a small borderless topmost window with an icon and a count badge follows the cursor.
 * StartDrag creates the temp file, hooks QueryContinueDrag and GiveFeedback on the list, shows the
 * window and blocks in DoDragDrop. Afterwards it closes the window, unhooks the handlers and
 * deletes the temp file. Each QueryContinueDrag callback recenters the window on the cursor
 * through Win32 MoveWindow.
 */
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolsHelper;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.DragManager
{
    public class DragDatas
    {
	    /// <summary>
	    /// Matches the Win32 POINT layout for the P/Invoke calls. The Point constructor rounds each
	    /// double with Convert.ToInt32, which rounds halves to even: 2.5 becomes 2 and 3.5 becomes
	    /// 4.
	    /// </summary>
	    public struct POINT
	    {
		    public int X;

		    public int Y;

		    public POINT(int x, int y)
		    {
			    X = x;
			    Y = y;
		    }

		    public POINT(Point pt)
		    {
			    X = Convert.ToInt32(pt.X);
			    Y = Convert.ToInt32(pt.Y);
		    }
	    }

	    private ListView _listview;

	    private Window _dragdropWindow;

	    private double _dragWinHeigth;

	    private double _dragWinWidth;

	    private static DragDatas _dragDatas;

	    /// <summary>
	    /// Full path of the file offered by the current drag; reset to empty by ClearDragData.
	    /// </summary>
	    private string _dragItemTempFileName = string.Empty;

	    [DllImport("user32.dll", EntryPoint = "ClientToScreen")]
	    internal static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

	    [DllImport("user32.dll", EntryPoint = "MoveWindow")]
	    internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

	    [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
	    internal static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

	    private DragDatas(object sender)
	    {
		    _listview = (sender as ListView);
	    }

	    /// <summary>
	    /// Returns the cached instance when one exists; otherwise it builds one around sender. That
	    /// object acts as a drag source only if sender is a ListView.
	    /// </summary>
	    public static DragDatas GetInstance(object sender)
	    {
		    if (_dragDatas != null)
		    {
			    return _dragDatas;
		    }
		    return new DragDatas(sender);
	    }

	    public void StartDrag()
	    {
		    string tempPath = Path.GetTempPath();
		    string guidText = Guid.NewGuid().ToString().Replace("-", "");
		    // The name is a fixed prefix, a GUID with its dashes removed (32 hex digits) and
		    // ".tmp", so each drag gets its own file.
		    string fileName = $"{"__ATADragNDrop__Temp__"}{guidText}.tmp";
		    _dragItemTempFileName = Path.Combine(tempPath, fileName);
		    ToolsHelperView.CreateDragItemTempFile(_dragItemTempFileName);
		    string[] dropFiles = new string[1]
		    {
			    _dragItemTempFileName
		    };
		    DataObject data = new DataObject(DataFormats.FileDrop, dropFiles);
		    // If sender was not a ListView, no drag takes place, but the temp file is still
		    // created and then deleted by ClearDragData.
		    if (_listview != null)
		    {
			    QueryContinueDragEventHandler dragSourceQueryContinueDragEventHandler = DragSource_QueryContinueDrag;
			    _listview.QueryContinueDrag += dragSourceQueryContinueDragEventHandler;
			    GiveFeedbackEventHandler dragSourceGiveFeedbackEventHandler = DragSource_GiveFeedback;
			    _listview.GiveFeedback += dragSourceGiveFeedbackEventHandler;
			    CreateDragDropWindow(_listview);
			    _dragdropWindow.Show();
			    // DoDragDrop blocks until the drop completes or is cancelled, so the cleanup below
			    // runs only after the drag has ended. Only the Move effect is offered.
			    DragDrop.DoDragDrop(_listview, data, DragDropEffects.Move);
			    DestroyDragDropWindow();
			    _listview.GiveFeedback -= dragSourceGiveFeedbackEventHandler;
			    _listview.QueryContinueDrag -= dragSourceQueryContinueDragEventHandler;
		    }
		    ClearDragData();
	    }

	    /// <summary>
	    /// Raised repeatedly while the drag is in progress, which gives a steady chance to move the
	    /// window.
	    /// </summary>
	    private void DragSource_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
	    {
		    UpdateWindowLocation();
	    }

	    /// <summary>
	    /// Forces the plain arrow cursor instead of the default drag cursors. Marking the event
	    /// handled keeps the default feedback from replacing it.
	    /// </summary>
	    private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
	    {
		    Mouse.SetCursor(Cursors.Arrow);
		    e.UseDefaultCursors = false;
		    e.Handled = true;
	    }

	    private void UpdateWindowLocation()
	    {
		    try
		    {
			    // Centers the window on the cursor. With the cursor at (500, 300) and a 56 by 56
			    // window, MoveWindow places its top-left corner at (472, 272).
			    if (_dragdropWindow != null && Win32.GetCursorPos(out Win32.POINT cursorPoint))
			    {
				    Point point = new Point((double)cursorPoint.X, (double)cursorPoint.Y);
				    Point pt = new Point(_dragdropWindow.ActualWidth, _dragdropWindow.ActualHeight);
				    POINT lpPoint = new POINT(point);
				    POINT windowSize = new POINT(pt);
				    IntPtr intPtr = new WindowInteropHelper(_dragdropWindow).Handle;
				    // The handle is still zero before the window has a native counterpart, and
				    // then the move is skipped.
				    if (intPtr != IntPtr.Zero)
				    {
					    MoveWindow(intPtr, lpPoint.X - windowSize.X / 2, lpPoint.Y - windowSize.Y / 2, windowSize.X, windowSize.Y, bRepaint: true);
				    }
			    }
		    }
		    catch (Exception ex)
		    {
			    LogMessager.WriteInfo("Draging data exception:" + ex.Message);
		    }
	    }

	    private void CreateDragDropWindow(ListView dragElement)
	    {
		    _dragdropWindow = new Window();
		    _dragdropWindow.WindowStyle = WindowStyle.None;
		    _dragdropWindow.Opacity = 0.8;
		    _dragdropWindow.AllowsTransparency = true;
		    _dragdropWindow.AllowDrop = false;
		    _dragdropWindow.Background = null;
		    _dragdropWindow.IsHitTestVisible = false;
		    _dragdropWindow.SizeToContent = SizeToContent.WidthAndHeight;
		    _dragdropWindow.Topmost = true;
		    _dragdropWindow.ShowInTaskbar = false;
		    // Once the native window exists, the layered and transparent extended styles are
		    // added. Mouse input then passes through to whatever lies under the cursor. The window
		    // is then placed at the cursor straight away.
		    _dragdropWindow.SourceInitialized += delegate
		    {
			    IntPtr handle = ((HwndSource)PresentationSource.FromVisual(_dragdropWindow)).Handle;
			    int windowLong = Win32.GetWindowLong(handle, Win32.GWL_EXSTYLE);
			    Win32.SetWindowLong(handle, Win32.GWL_EXSTYLE, windowLong | Win32.WS_EX_LAYERED | Win32.WS_EX_TRANSPARENT);
			    UpdateWindowLocation();
		    };
		    // The window is the icon width plus 20 wide (36 + 20 = 56) and the icon height plus
		    // half the badge height tall (48 + 8 = 56). The icon sits at the bottom centre, and
		    // the badge at the top left overlaps it by half its height.
		    double badgeHeight = 16.0;
		    double badgeMinWidth = 24.0;
		    double badgeMaxWidth = 40.0;
		    int fontSize = 10;
		    double iconWidth = 36.0;
		    double iconHeight = 48.0;
		    double windowWidth = iconWidth + 20.0;
		    double windowHeight = iconHeight + badgeHeight / 2.0;
		    Border rootBorder = new Border();
		    rootBorder.Width = windowWidth;
		    rootBorder.Height = windowHeight;
		    rootBorder.ClipToBounds = true;
		    Grid grid = new Grid();
		    grid.Height = windowHeight;
		    grid.Width = windowWidth;
		    Border iconBorder = new Border();
		    ImageBrush imageBrush = new ImageBrush();
		    imageBrush.ImageSource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DargImg")));
		    iconBorder.Background = imageBrush;
		    iconBorder.Width = iconWidth;
		    iconBorder.Height = iconHeight;
		    iconBorder.VerticalAlignment = VerticalAlignment.Bottom;
		    iconBorder.HorizontalAlignment = HorizontalAlignment.Center;
		    grid.Children.Add(iconBorder);
		    Border badgeBorder = new Border();
		    badgeBorder.BorderThickness = new Thickness(1.0);
		    badgeBorder.BorderBrush = new SolidColorBrush(Colors.White);
		    badgeBorder.MinWidth = badgeMinWidth;
		    badgeBorder.MaxWidth = badgeMaxWidth;
		    badgeBorder.Height = badgeHeight;
		    badgeBorder.ClipToBounds = true;
		    badgeBorder.CornerRadius = new CornerRadius(9.0);
		    badgeBorder.Background = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 252, 79, 16));
		    badgeBorder.VerticalAlignment = VerticalAlignment.Top;
		    badgeBorder.HorizontalAlignment = HorizontalAlignment.Left;
		    TextBlock textBlock = new TextBlock();
		    textBlock.Margin = new Thickness(4.0, 0.0, 4.0, 0.0);
		    textBlock.HorizontalAlignment = HorizontalAlignment.Center;
		    textBlock.VerticalAlignment = VerticalAlignment.Center;
		    // The badge shows how many items are selected, or 0 when SelectedItems is null.
		    int selectedCount = (dragElement.SelectedItems != null) ? dragElement.SelectedItems.Count : 0;
		    textBlock.Text = selectedCount.ToString();
		    textBlock.Foreground = new SolidColorBrush(Colors.White);
		    textBlock.FontSize = fontSize;
		    badgeBorder.Child = textBlock;
		    grid.Children.Add(badgeBorder);
		    rootBorder.Child = grid;
		    _dragWinWidth = windowWidth;
		    _dragWinHeigth = windowHeight;
		    _dragdropWindow.Content = rootBorder;
	    }

	    private void DestroyDragDropWindow()
	    {
		    if (_dragdropWindow != null)
		    {
			    _dragdropWindow.Close();
			    _dragdropWindow = null;
		    }
	    }

	    /// <summary>
	    /// File.Exists is false for an empty path, so a repeated call only resets the name and
	    /// clears the watchers. Failures are logged, not thrown.
	    /// </summary>
	    public void ClearDragData()
	    {
		    try
		    {
			    if (File.Exists(_dragItemTempFileName))
			    {
				    File.Delete(_dragItemTempFileName);
			    }
			    _dragItemTempFileName = string.Empty;
			    HomeMainViewModel.ClearFileWatchers();
		    }
		    catch (Exception ex)
		    {
			    LogMessager.WriteInfo("Clean drag data exception:" + ex.Message);
		    }
	    }
    }
}
