/*
 * Sort order of a list: Ascending or Descending.
 */
namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
