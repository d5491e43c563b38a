/*
 * Code-behind of the share result view. It only loads its markup.
 */
using System.Windows.Controls;

namespace ElsaRo.View.ContentViews
{
    public partial class ShareResultView : UserControl
    {
        public ShareResultView()
        {
            InitializeComponent();
        }
    }
}
