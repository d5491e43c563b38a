using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.ViewControl
{
    /// <summary>
    /// GuideControl.xaml Interaction logic
    /// </summary>
    public partial class GuideControl : UserControl
    {
        public GuideControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes the guide overlay through the main window; nothing happens when no main
            // window object is cached.
            ProgramCaches.getInstence().MainWindowObject?.GuidePageContorl(false);
        }
    }
}
