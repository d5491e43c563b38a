using System.Windows;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// The result of a transfer: its title, detail and the items that were skipped or failed.
    /// Its DataContext is a ResultViewModel.
    /// </summary>
    public partial class ResultWindow : Window
    {
        public delegate void ResizeHanlder(AndroidTransfer.Utilities.ResizeDirection resizeDirection);
        public event ResizeHanlder ResizeEvent;

        public ResultWindow()
        {
            InitializeComponent();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
