/*
 * Gives derived column layout types a helper that returns a GridViewColumn's locally set double
 * for a property. It returns null when the property is unset or not a double, and throws on a null
 * column.
 */
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.AttachBehavior.ListViewColumnLayout
{
    public abstract class LayoutColumn
    {
        protected static double? GetColumnWidth(GridViewColumn column, DependencyProperty dp)
        {
            if (column == null)
                throw new System.ArgumentNullException("column");
            object value = column.ReadLocalValue(dp);
            if (value != null && value.GetType() == typeof(double))
                return (double)value;
            return null;
        }
    }
}
