// Stands in for CloudModernUI.Windows.Controls.ModernWindow of the absent CloudModernUI library:
// the borderless window that the program's windows derive from. Each window draws its own
// title bar and close button and moves itself with DragMove, so the frame is taken away here.
using System.Windows;

namespace CloudModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
        public ModernWindow()
        {
            this.WindowStyle = WindowStyle.None;
        }
    }
}
