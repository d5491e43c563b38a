using System.Windows;
using System.Windows.Media.Imaging;
using SqliteDAO.Model;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>An attachment of a message in the conversation shown: its file, kind and picture.</summary>
    public class AttachmentViewModel : ViewModelBase
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public AttachmentType AttType { get; set; }
        public BitmapSource AttachmentSource { get; set; }
        public Thickness ImageMargin { get; set; }
        public HorizontalAlignment HorizontalImage { get; set; }
    }
}
