/*
 * The three setup views: HarassmentView, SelectMenuView and TransferView.
 */
namespace AndroidTransfer.Utilities
{
    public enum SetupViewEnum
    {
        HarassmentView,
        SelectMenuView,
        TransferView
    }
}
