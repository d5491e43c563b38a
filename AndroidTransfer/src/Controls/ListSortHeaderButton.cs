using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Column header button of the lists; SortDirectionVal holds the name of its current SortDirection
    /// (empty while the column is not sorted), which its style shows as an arrow.
    /// </summary>
    public class ListSortHeaderButton : Button
    {
        public static readonly DependencyProperty SortDirectionValProperty =
            DependencyProperty.Register("SortDirectionVal", typeof(string),
                typeof(ListSortHeaderButton), new FrameworkPropertyMetadata(""));

        public string SortDirectionVal
        {
            get { return (string)this.GetValue(SortDirectionValProperty); }
            set { this.SetValue(SortDirectionValProperty, value); }
        }
    }
}
