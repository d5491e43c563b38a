/*
 * The two kinds of menu entry: a folder or a single item.
 */
namespace AndroidTransfer.Utilities
{
    public enum MenuItemType
    {
        folder,
        item
    }
}
