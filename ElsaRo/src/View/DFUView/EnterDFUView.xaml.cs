/*
 * Lets the host start the DFU guide through the view. The call does nothing unless the data
 * context is an EnterDFUViewModel.
 */
using System.Windows.Controls;
using ElsaRo.ViewModel.DFUViewViewModel;

namespace ElsaRo.View.DFUView
{
    public partial class EnterDFUView : UserControl
    {
        public EnterDFUView()
        {
            InitializeComponent();
        }

        public void StartEnterDFU()
        {
            if (DataContext is EnterDFUViewModel)
            {
                (DataContext as EnterDFUViewModel).StartEnterDFU();
            }
        }
    }
}
