/*
 * Code-behind for the language settings panel; it only loads its markup.
 */
using System.Windows.Controls;

namespace AndroidTransfer.View.WindowView.Setting
{
    public partial class LanguageUC : UserControl
    {
        public LanguageUC()
        {
            InitializeComponent();
        }
    }
}
