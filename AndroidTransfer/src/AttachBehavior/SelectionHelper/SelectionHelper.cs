/*
 * Hooks three preview mouse handlers onto a ListBox, and ListView derives from it. A press stores
 * a start point in an attached property, or null when it hit an item or a scroll bar. A move then
 * either flags an item drag or recomputes the selection from the rectangle between the start and
 * the pointer. Release clears both. The start point is kept per list, while _isStartDragItem is
 * one static flag shared by all lists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace AndroidTransfer.AttachBehavior.SelectionHelper
{
    /// <summary>
    /// Drag-to-select for a list (EnableSelection on a ListBox or ListView): pressing on empty space
    /// and dragging selects every item the dragged rectangle touches. Pressing on an item and
    /// dragging moves the items instead (_isStartDragItem is set until the button is released), and
    /// the list ignores selection changes meanwhile.
    /// </summary>
    public static class SelectionHelper
    {
        /// <summary>True while items are being dragged out of a list.</summary>
        public static bool _isStartDragItem;

        public static readonly DependencyProperty EnableSelectionProperty =
            DependencyProperty.RegisterAttached("EnableSelection", typeof(bool), typeof(SelectionHelper),
                new PropertyMetadata(false, OnEnableSelectionChanged));

        /// <summary>
        /// Each list keeps its own start point here, and null means no band selection is running.
        /// </summary>
        private static readonly DependencyProperty StartPointProperty =
            DependencyProperty.RegisterAttached("StartPoint", typeof(Point?), typeof(SelectionHelper), new PropertyMetadata(null));

        public static bool GetEnableSelection(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableSelectionProperty);
        }

        public static void SetEnableSelection(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableSelectionProperty, value);
        }

        private static void OnEnableSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox list = d as ListBox;
            if (list == null)
            {
                return;
            }
            // Unhooking first stops the handlers from being added twice when the property is set
            // to true again, and leaves them off for false.
            list.PreviewMouseLeftButtonDown -= List_MouseDown;
            list.PreviewMouseMove -= List_MouseMove;
            list.PreviewMouseLeftButtonUp -= List_MouseUp;
            if ((bool)e.NewValue)
            {
                list.PreviewMouseLeftButtonDown += List_MouseDown;
                list.PreviewMouseMove += List_MouseMove;
                list.PreviewMouseLeftButtonUp += List_MouseUp;
            }
        }

        private static void List_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBox list = (ListBox)sender;
            // ContainerFromElement walks up from the clicked element to its item container, so a
            // click on text inside an item counts as a click on the item.
            bool onItem = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) != null;
            bool onScrollBar = FindParent<ScrollBar>(e.OriginalSource as DependencyObject) != null;
            // Presses on items and on scroll bars both store null, and List_MouseMove then treats
            // both as item drags.
            list.SetValue(StartPointProperty, onItem || onScrollBar ? (Point?)null : e.GetPosition(list));
            _isStartDragItem = false;
        }

        private static void List_MouseMove(object sender, MouseEventArgs e)
        {
            ListBox list = (ListBox)sender;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point? start = (Point?)list.GetValue(StartPointProperty);
            if (start == null)
            {
                // The press was on an item: the items are being dragged.
                _isStartDragItem = true;
                return;
            }
            // Rect accepts its two corners in any order, so dragging up or to the left works too.
            Rect band = new Rect(start.Value, e.GetPosition(list));
            if (list.SelectionMode == SelectionMode.Single)
            {
                return;
            }
            foreach (object item in list.Items)
            {
                // Items with no generated or visible container are skipped, so items outside the
                // generated range keep their current selection state.
                FrameworkElement container = list.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                if (container == null || !container.IsVisible)
                {
                    continue;
                }
                // Converts the item bounds into list coordinates, the same space the band uses.
                Rect bounds = container.TransformToAncestor(list).TransformBounds(new Rect(0, 0, container.ActualWidth, container.ActualHeight));
                // Touching is enough: a band from (0,0) to (10,10) selects an item that spans
                // (5,5) to (100,30).
                bool touched = band.IntersectsWith(bounds);
                if (touched && !list.SelectedItems.Contains(item))
                {
                    list.SelectedItems.Add(item);
                }
                else if (!touched && list.SelectedItems.Contains(item))
                {
                    list.SelectedItems.Remove(item);
                }
            }
        }

        private static void List_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ((ListBox)sender).SetValue(StartPointProperty, null);
            _isStartDragItem = false;
        }

        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && !(child is T))
            {
                // Visual elements climb the visual tree, and other elements, such as text runs,
                // climb the logical tree.
                child = child is Visual ? VisualTreeHelper.GetParent(child) : LogicalTreeHelper.GetParent(child);
            }
            return child as T;
        }
    }
}
