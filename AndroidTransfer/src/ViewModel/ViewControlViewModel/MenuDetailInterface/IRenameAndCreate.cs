namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface
{
    /// <summary>
    /// File page whose tool bar can rename the selected item and create a folder.
    /// </summary>
    public interface IRenameAndCreate
    {
        void RenameFile();

        void CreateDir();
    }
}
