/*
 * Per-ListView record of the header sorted last and its adorner, used to remove or flip them next
 * time.
 */
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.AttachBehavior.ListViewSort
{
    public class SortInfo
    {
        public GridViewColumnHeader LastSortColumn
        {
            get;
            set;
        }

        public UIElementAdorner CurrentAdorner
        {
            get;
            set;
        }



    }
}
