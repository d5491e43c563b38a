using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Image button; its look comes from the style set on it. DownLoadProgressVisibility shows or hides
    /// the download progress mark that the style draws over the image.
    /// </summary>
    public class ImageBtnControl : Button
    {
        public static readonly DependencyProperty DownLoadProgressVisibilityProperty =
            DependencyProperty.Register("DownLoadProgressVisibility", typeof(Visibility),
                typeof(ImageBtnControl), new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility DownLoadProgressVisibility
        {
            get { return (Visibility)this.GetValue(DownLoadProgressVisibilityProperty); }
            set { this.SetValue(DownLoadProgressVisibilityProperty, value); }
        }
    }
}
