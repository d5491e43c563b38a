namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface
{
    /// <summary>
    /// Category page that the tool bar can refresh and delete from; Delete answers whether it ran.
    /// </summary>
    public interface IRefreshAndDel
    {
        void Refresh();

        bool Delete();
    }
}
