/*
 * Code-behind for the export settings panel; it only loads its markup.
 */
using System.Windows.Controls;

namespace AndroidTransfer.View.WindowView.Setting
{
    public partial class ExportUC : UserControl
    {
        public ExportUC()
        {
            InitializeComponent();
        }
    }
}
