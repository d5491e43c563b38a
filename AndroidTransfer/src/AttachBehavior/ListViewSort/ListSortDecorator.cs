/*
 * Control that is placed over a column header to show sort direction. The static constructor keys
 * its default style to this type, so its look comes from a style for ListSortDecorator.
 * SortDirection, default Ascending, is the value that style can use.
 */
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;

namespace AndroidTransfer.AttachBehavior.ListViewSort
{
    public class ListSortDecorator : Control
    {
        static ListSortDecorator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ListSortDecorator), new FrameworkPropertyMetadata(typeof(ListSortDecorator)));
        }

        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection", typeof(ListSortDirection), typeof(ListSortDecorator));

        public ListSortDirection SortDirection
        {
            get { return (ListSortDirection)this.GetValue(SortDirectionProperty); }
            set { this.SetValue(SortDirectionProperty, value); }
        }


    }

}
