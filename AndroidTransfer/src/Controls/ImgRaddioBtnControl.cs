using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Image radio button of the navigation; IsShowDot shows the "new" dot its style draws.
    /// </summary>
    public class ImgRaddioBtnControl : RadioButton
    {
        public static readonly DependencyProperty IsShowDotProperty =
            DependencyProperty.Register("IsShowDot", typeof(Visibility),
                typeof(ImgRaddioBtnControl), new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility IsShowDot
        {
            get { return (Visibility)this.GetValue(IsShowDotProperty); }
            set { this.SetValue(IsShowDotProperty, value); }
        }
    }
}
