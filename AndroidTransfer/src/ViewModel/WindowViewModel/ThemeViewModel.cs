/*
 * Empty view model deriving from ViewModelBase, with no members.
 */
namespace AndroidTransfer.ViewModel.WindowViewModel
{
    public class ThemeViewModel:ViewModelBase
    {
    }
}
