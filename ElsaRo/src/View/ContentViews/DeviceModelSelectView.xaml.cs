/*
 * Code-behind of the model selection view. It only loads its markup.
 */
using System.Windows.Controls;

namespace ElsaRo.View.ContentViews
{
    public partial class DeviceModelSelectView : UserControl
    {
        public DeviceModelSelectView()
        {
            InitializeComponent();
        }
    }
}
