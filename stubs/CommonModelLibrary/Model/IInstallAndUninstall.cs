// Stands in for CommonModelLibrary.Model.IInstallAndUninstall of the absent CommonModelLibrary:
// a page that can install and uninstall apps (the toolbar calls it without knowing the page).
namespace CommonModelLibrary.Model
{
    public interface IInstallAndUninstall
    {
        void InstallApp<T>(T appObject);
        void UnInstallApp<T>(T appObject);
    }
}
