using System.Linq;
using System.Windows;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// Drag and drop on the Android category pages: files dropped from Explorer are added to the
    /// phone, and items dragged out to a folder are exported there, through the page's own Add and
    /// To PC commands.
    /// </summary>
    public class FileDropHelper
    {
        private static FileDropHelper _instance;

        public static FileDropHelper CreatInstance()
        {
            if (_instance == null)
            {
                _instance = new FileDropHelper();
            }
            return _instance;
        }

        private static ARDetailBaseControlViewModel GetDetailBaseVM()
        {
            return ProgramCaches.getInstence().ARBaseView?.DataContext as ARDetailBaseControlViewModel;
        }

        /// <summary>
        /// Files (not folders) dropped on the current page are imported as if chosen in the Add dialog.
        /// </summary>
        public void ListView_Drop(DragEventArgs e)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            ARDetailBaseControlViewModel baseVM = GetDetailBaseVM();
            DetailManagerBase pageVM = baseVM?.CurrDetailView?.DataContext as DetailManagerBase;
            if (files == null || pageVM == null)
            {
                return;
            }
            files = files.Where(f => System.IO.File.Exists(f)).ToArray();
            if (files.Length == 0)
            {
                return;
            }
            pageVM.DropFilePathes = files;
            pageVM.IsDropImport = true;
            baseVM.OnAddCommand();
        }

        /// <summary>
        /// Exports the selected items of the current page to the folder they were dragged to.
        /// </summary>
        public void DropToPC(string dropPath)
        {
            ARDetailBaseControlViewModel baseVM = GetDetailBaseVM();
            DetailManagerBase pageVM = baseVM?.CurrDetailView?.DataContext as DetailManagerBase;
            if (pageVM == null || string.IsNullOrEmpty(dropPath))
            {
                return;
            }
            pageVM.IsDragExport = true;
            pageVM.DragExportFolderPath = dropPath;
            baseVM.OnToPCCommand();
        }
    }
}
