/*
 * Attached properties that add click-to-sort to a ListView with a GridView. HeaderSort on the
 * ListView hooks header clicks. IsSort and SortField on each GridViewColumn choose which columns
 * sort and by which property path. DefaultSortName on the ListView sorts one column when the view
 * loads. Each sort clears the previous SortDescriptions, moves a ListSortDecorator adorner onto
 * the clicked header, and stores that header and adorner in the view's SortInfo, so only one
 * column is sorted at a time. The static fields below are shared by all list views.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;

namespace AndroidTransfer.AttachBehavior.ListViewSort
{
    public class ListViewBehavior
    {
        /// <summary>
        /// Direction chosen by the latest sort on any list view; each sort writes it before reading
        /// it.
        /// </summary>
        private static ListSortDirection listsort = ListSortDirection.Descending;
        #region HeaderSort 点击表头升降序

        /// <summary>
        /// Lets the recursive header search stop once the default column is found; listView_Loaded
        /// sets it back to true before each search.
        /// </summary>
        private static bool isForEach = true;
        /// <summary>
        /// The list view whose Loaded event started the current default-sort search; DefaultSort
        /// acts on it.
        /// </summary>
        private static ListView listview = null;
        private static string defaultSortName = "";
        public static readonly DependencyProperty HeaderSortProperty = DependencyProperty.RegisterAttached(
            "HeaderSort",
            typeof(bool),
            typeof(ListViewBehavior), new UIPropertyMetadata(OnHeaderSortPropertyChanged));

        public static bool GetHeaderSort(DependencyObject obj)
        {
            return (bool)obj.GetValue(HeaderSortProperty);
        }

        public static void SetHeaderSort(DependencyObject obj, bool value)
        {
            obj.SetValue(HeaderSortProperty, value);
        }

        /// <summary>
        /// The key stays internal so only this class can set SortInfo; readers go through its
        /// DependencyProperty.
        /// </summary>
        internal static readonly DependencyPropertyKey SortInfoProperty = DependencyProperty.RegisterAttachedReadOnly(
            "SortInfo",
            typeof(SortInfo),
            typeof(ListViewBehavior), new PropertyMetadata());

        public static SortInfo GetSortInfo(DependencyObject obj)
        {
            return (SortInfo)obj.GetValue(SortInfoProperty.DependencyProperty);
        }

        internal static void SetSortInfo(DependencyObject obj, SortInfo value)
        {
            obj.SetValue(SortInfoProperty, value);
        }

        /// <summary>
        /// Set on a GridViewColumn. It gives the property path used in the SortDescription and is
        /// the name compared against DefaultSortName.
        /// </summary>
        public static readonly DependencyProperty SortFieldProperty = DependencyProperty.RegisterAttached(
            "SortField", typeof(string),
            typeof(ListViewBehavior));
        public static string GetSortField(DependencyObject obj)
        {
            return (string)obj.GetValue(SortFieldProperty);
        }

        public static void SetSortField(DependencyObject obj, string value)
        {
            obj.SetValue(SortFieldProperty, value);
        }

        /// <summary>
        /// Header clicks sort a column only when this is true on it; unset gives false.
        /// </summary>
        public static readonly DependencyProperty IsSortProperty = DependencyProperty.RegisterAttached(
            "IsSort", typeof(bool),
            typeof(ListViewBehavior));

        public static bool GetIsSort(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSortProperty);
        }

        /// <summary>
        /// Takes text and converts it with Convert.ToBoolean, so "true" or "False" work in any
        /// case, null gives false, and any other text throws FormatException.
        /// </summary>
        public static void SetIsSort(DependencyObject obj, string value)
        {
            obj.SetValue(IsSortProperty, Convert.ToBoolean(value));
        }

        /// <summary>
        /// Clicks from GridViewColumnHeader, a ButtonBase, bubble up to the ListView, so one
        /// handler there serves every header. Setting the property on anything else throws.
        /// </summary>
        private static void OnHeaderSortPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var listView = sender as System.Windows.Controls.ListView;
            if (listView == null)
            {
                throw new InvalidOperationException("HeaderSort Property can only be set on a ListView");
            }
            listView.Loaded += new RoutedEventHandler(listView_Loaded);
            if ((bool)e.NewValue)
            {
                listView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnListViewHeaderClick));
            }
            else
            {
                listView.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnListViewHeaderClick));
            }
        }

        /// <summary>
        /// Matched without regard to case against each column's SortField when the list view loads.
        /// </summary>
        public static readonly DependencyProperty DefaultSortNameProperty = DependencyProperty.RegisterAttached(
            "DefaultSortName", typeof(string), typeof(ListViewBehavior));
        public static string GetDefaultSortName(DependencyObject obj)
        {
            return (string)obj.GetValue(DefaultSortNameProperty);
        }

        public static void SetDefaultSortName(DependencyObject obj, string value)
        {
            obj.SetValue(DefaultSortNameProperty, value);
        }

        /// <summary>
        /// Walks up visual parents until it reaches a GridViewColumnHeader; returns null if none is
        /// found.
        /// </summary>
        private static GridViewColumnHeader FindColumn(DependencyObject element)
        {
            while (element != null)
            {
                if (element is GridViewColumnHeader)
                {
                    return element as GridViewColumnHeader;
                }
                element = VisualTreeHelper.GetParent(element);
            }
            return null;

        }

        /// <summary>
        /// Depth-first walk of the list view's visual tree. At each Thumb it takes the enclosing
        /// header and compares that column's SortField with defaultSortName, ignoring case; for
        /// example, "Name" matches "name". A match clears isForEach and sorts that column.
        /// </summary>
        private static void GetViewHeader(DependencyObject start)
        {
            if (isForEach)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(start); i++)
                {
                    // A match deep in the recursion returns only from the inner call, so the outer
                    // loops check the flag here to stop as well.
                    if (!isForEach)
                        break;
                    DependencyObject depObj = VisualTreeHelper.GetChild(start, i) as Visual;
                    if (depObj is System.Windows.Controls.Primitives.Thumb)
                    {
                        var gverCol = FindColumn(depObj);
                        string colName = gverCol.Column.GetValue(SortFieldProperty) as string;
                        if (string.IsNullOrEmpty(colName) == false && colName.ToLower() == defaultSortName.ToLower())
                        {
                            isForEach = false;
                            DefaultSort(gverCol);
                            return;
                        }
                    }
                    GetViewHeader(depObj);
                }
            }
        }

        /// <summary>
        /// Same steps as a header click but without the IsSort check, so the default column sorts
        /// even when IsSort is not set on it, and the same header keeps its direction.
        /// </summary>
        private static void DefaultSort(GridViewColumnHeader gridViewColumn)
        {
            if (listview != null)
            {
                var col = gridViewColumn;


                SortInfo sortinfo = listview.GetValue(SortInfoProperty.DependencyProperty) as SortInfo;
                if (sortinfo != null)
                {
                    // Taking the old adorner off its header and clearing the sort keeps a single
                    // sorted column and a single indicator.
                    AdornerLayer.GetAdornerLayer(sortinfo.LastSortColumn).Remove(sortinfo.CurrentAdorner);
                    listview.Items.SortDescriptions.Clear();
                }
                else
                {
                    sortinfo = new SortInfo();
                }
                // Same header again keeps the existing decorator's direction. A new header gets a
                // fresh adorner starting ascending. For example, the first sort on a column gives
                // Ascending and a repeated default sort keeps it.
                if (sortinfo.LastSortColumn == col)
                {
                    listsort = (sortinfo.CurrentAdorner.Child as ListSortDecorator).SortDirection;
                    (sortinfo.CurrentAdorner.Child as ListSortDecorator).SortDirection = listsort;
                }
                else
                {
                    sortinfo.CurrentAdorner = new UIElementAdorner(col, new ListSortDecorator() { });
                    listsort = ListSortDirection.Ascending;
                }

                sortinfo.LastSortColumn = col;

                listview.SetValue(SortInfoProperty, sortinfo);
                // The adorner goes on the new header's layer, since a header that changed has a
                // different layer from the one cleared above.
                AdornerLayer.GetAdornerLayer(col).Add(sortinfo.CurrentAdorner);

                SortDescription sd = new SortDescription
                {
                    Direction = (sortinfo.CurrentAdorner.Child as ListSortDecorator).SortDirection,
                    PropertyName = (col.Column.GetValue(SortFieldProperty) as string) ?? (col.Column.Header as string)
                };
                listview.Items.SortDescriptions.Add(sd);
            }
        }

        /// <summary>
        /// Runs only when DefaultSortName is set. It loads the shared static fields for this list
        /// view, then searches its tree, so the default sort is applied again each time the view
        /// loads.
        /// </summary>
        private static void listView_Loaded(object sender, RoutedEventArgs e)
        {
            ListView listView = sender as ListView;
            string name = listView.GetValue(DefaultSortNameProperty) as string;
            if (!string.IsNullOrEmpty(name))
            {
                defaultSortName = name;
                isForEach = true;
                listview = listView;
                GetViewHeader(listView);
            }
        }

        /// <summary>
        /// The handler is attached on the ListView, so sender is the view and OriginalSource is the
        /// clicked header. Clicks from other buttons give no header and are ignored. Repeated
        /// clicks on one header go Ascending, Descending, Ascending, and switching to another
        /// header starts again at Ascending. Any exception is logged and not rethrown.
        /// </summary>
        private static void OnListViewHeaderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var lView = sender as ListView;
                var col = e.OriginalSource as GridViewColumnHeader;
                if (col != null)
                {
                    object iseable = col.Column.GetValue(IsSortProperty);
                    if (iseable != null && (bool)iseable == true)
                    {
                        SortInfo sortinfo = lView.GetValue(SortInfoProperty.DependencyProperty) as SortInfo;
                        if (sortinfo != null)
                        {
                            AdornerLayer.GetAdornerLayer(sortinfo.LastSortColumn).Remove(sortinfo.CurrentAdorner);
                            lView.Items.SortDescriptions.Clear();
                        }
                        else
                        {
                            sortinfo = new SortInfo();
                        }
                        if (sortinfo.LastSortColumn == col)
                        {
                            // A new ListSortDecorator starts at Ascending, so the first click on a
                            // header shows Ascending and this line flips it on the next one.
                            listsort = (sortinfo.CurrentAdorner.Child as ListSortDecorator).SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                            (sortinfo.CurrentAdorner.Child as ListSortDecorator).SortDirection = listsort;
                        }
                        else
                        {
                            sortinfo.CurrentAdorner = new UIElementAdorner(col, new ListSortDecorator() { });
                            listsort = ListSortDirection.Ascending;
                        }

                        sortinfo.LastSortColumn = col;

                        lView.SetValue(SortInfoProperty, sortinfo);
                        AdornerLayer.GetAdornerLayer(col).Add(sortinfo.CurrentAdorner);

                        // The sort uses SortField when set, otherwise the header text. A header
                        // that is not a string gives a null property name.
                        SortDescription sd = new SortDescription
                        {
                            Direction = (sortinfo.CurrentAdorner.Child as ListSortDecorator).SortDirection,
                            PropertyName = (col.Column.GetValue(SortFieldProperty) as string) ?? (col.Column.Header as string)
                        };
                        lView.Items.SortDescriptions.Add(sd);
                    }
                }
            }
            catch (Exception exp)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(exp.ToString());
            }

        }

        #endregion
    }
}
