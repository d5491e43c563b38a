/*
 * Hosts the app document browser window and passes its view events to an AppDocBrowseViewModel
 * taken from DataContext. On load the window hands itself to the view model and asks it to load
 * documents. Closing first asks the view model to close its current app connection. Edge elements
 * whose names contain "Resize" set the cursor and raise ResizeEvent with a direction parsed from
 * the name; the resizing itself is left to subscribers. Size changes recompute the document area
 * and the loading overlay so that both fill the space under the top bar and the tool panel.
 */
using AndroidTransfer.ViewModel.WindowViewModel;
using CloudModernUI.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// AppDocBrowseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppDocBrowseWindow : ModernWindow
    {
        /// <summary>
        /// Subscribers receive the edge or corner parsed from the element name and are expected to
        /// perform the resize.
        /// </summary>
        public delegate void ResizeHanlder(AndroidTransfer.Utilities.ResizeDirection resizeDirection);
        public event ResizeHanlder ResizeEvent;
        /// <summary>
        /// Maps the eight edge and corner directions to their resize cursors. Every direction
        /// parsed from an element name needs an entry here, or the lookup throws.
        /// </summary>
        private Dictionary<Utilities.ResizeDirection, Cursor> cursors = new Dictionary<Utilities.ResizeDirection, Cursor>()
        {
            { Utilities.ResizeDirection.Top, Cursors.SizeNS },
            { Utilities.ResizeDirection.Bottom, Cursors.SizeNS },
            { Utilities.ResizeDirection.Left, Cursors.SizeWE },
            { Utilities.ResizeDirection.Right, Cursors.SizeWE },
            { Utilities.ResizeDirection.TopLeft, Cursors.SizeNWSE },
            { Utilities.ResizeDirection.BottomRight, Cursors.SizeNWSE },
            { Utilities.ResizeDirection.TopRight, Cursors.SizeNESW },
            { Utilities.ResizeDirection.BottomLeft, Cursors.SizeNESW }
        };
        public AppDocBrowseWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is no longer pressed,
            // so that exception is swallowed here.
            try
            {
                this.DragMove();
            }
            catch { }
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // The view model is optional; without one the window just closes.
            var dataContext = this.DataContext as AndroidTransfer.ViewModel.WindowViewModel.AppDocBrowseViewModel;
            if (dataContext != null)
            {
                dataContext.CloseCurrentAppConnection();
            }
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            var dataContext = this.DataContext as AppDocBrowseViewModel;
            if (dataContext != null)
            {
                // Assigned before LoadAppDocument so the view model can reach this window while it
                // loads.
                dataContext.AppDocWindow = this;
                dataContext.LoadAppDocument();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double windowWidth = e.NewSize.Width;
            double windowHeight = e.NewSize.Height;
            // Takes the new window height minus the current heights of the top border and the tool
            // panel. For example, 600 - 40 - 50 leaves 510 for the document area, and the loading
            // overlay then copies that height.
            this.documentControl.Height = windowHeight - this.topBorder.ActualHeight - this.toolPanel.ActualHeight;
            this.LoadingBorder.Width = windowWidth;
            this.LoadingBorder.Height = this.documentControl.Height;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            var resizeElement = e.OriginalSource as FrameworkElement;
            // Elements without "Resize" in their name reset the cursor to the arrow. A null source
            // changes nothing.
            if (resizeElement != null && !resizeElement.Name.Contains("Resize"))
            {
                this.Cursor = Cursors.Arrow;
            }
            else if (resizeElement != null && resizeElement.Name.Contains("Resize"))
            {
                // Strips "Resize" from the name to get the enum member, so "BottomRightResize"
                // gives BottomRight. Enum.Parse throws if what remains is not a member.
                var resizeDirection = (Utilities.ResizeDirection)Enum.Parse(typeof(Utilities.ResizeDirection), resizeElement.Name.Replace("Resize", ""));
                this.Cursor = cursors[resizeDirection];
            }
        }

        /// <summary>
        /// Reads the direction from the sender rather than the original source, so it serves any
        /// element whose name contains "Resize".
        /// </summary>
        private void BottomRightResize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var resizeElement = sender as FrameworkElement;
            if (resizeElement != null && resizeElement.Name.Contains("Resize"))
            {
                var resizeDirection = (Utilities.ResizeDirection)Enum.Parse(typeof(Utilities.ResizeDirection), resizeElement.Name.Replace("Resize", ""));
                this.Cursor = cursors[resizeDirection];
                // The event is raised only while the left button is down and at least one handler
                // is subscribed.
                if (e.LeftButton == MouseButtonState.Pressed && this.ResizeEvent != null)
                {
                    ResizeEvent(resizeDirection);
                }
            }
        }

        /// <summary>
        /// tileView passes false and gridView passes true to the same view-model switch.
        /// </summary>
        private void tileView_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is AndroidTransfer.ViewModel.WindowViewModel.AppDocBrowseViewModel)
            {
                (this.DataContext as AndroidTransfer.ViewModel.WindowViewModel.AppDocBrowseViewModel).SetSwichAppDocViewShow(false);
            }
        }

        private void gridView_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is AndroidTransfer.ViewModel.WindowViewModel.AppDocBrowseViewModel)
            {
                (this.DataContext as AndroidTransfer.ViewModel.WindowViewModel.AppDocBrowseViewModel).SetSwichAppDocViewShow(true);
            }
        }
    }
}
