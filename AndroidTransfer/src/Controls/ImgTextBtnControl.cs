using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Button with an image and a text; IsShowiTunesInstallButton lets its style show the
    /// "install iTunes" hint when iTunes is missing.
    /// </summary>
    public class ImgTextBtnControl : Button
    {
        public static readonly DependencyProperty IsShowiTunesInstallButtonProperty =
            DependencyProperty.Register("IsShowiTunesInstallButton", typeof(bool),
                typeof(ImgTextBtnControl), new FrameworkPropertyMetadata(false));

        public bool IsShowiTunesInstallButton
        {
            get { return (bool)this.GetValue(IsShowiTunesInstallButtonProperty); }
            set { this.SetValue(IsShowiTunesInstallButtonProperty, value); }
        }
    }
}
