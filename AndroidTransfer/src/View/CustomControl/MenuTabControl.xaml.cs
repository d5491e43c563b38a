/*
 * Code-behind for the tab menu control; it only loads the content defined in its XAML.
 */
using System.Windows.Controls;

namespace AndroidTransfer.View.CustomControl
{
    /// <summary>
    /// MenuTabControl.xaml 的交互逻辑
    /// </summary>
    public partial class MenuTabControl : UserControl
    {
        public MenuTabControl()
        {
            InitializeComponent();
        }
    }
}
