/*
 * Code-behind of the analysis view. It only loads its markup.
 */
using System.Windows.Controls;

namespace ElsaRo.View.ContentViews
{
    public partial class AnalysisView : UserControl
    {
        public AnalysisView()
        {
            InitializeComponent();
        }
    }
}
