using ElsaRo.ViewModel;
using ElsaRo.ViewModel.ContentViewsViewModel;

namespace ElsaRo.Utilities
{
    /// <summary>
    /// The main window, its view model and the state the screens share.
    /// </summary>
    public class MainWindowManager
    {
        private static MainWindowManager _instence;

        public static MainWindowManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new MainWindowManager();
            }
            return _instence;
        }

        public MainWindow MainWindowObject { get; set; }

        public MainWindowViewModel MainWindowVM { get; set; }

        public DeviceViewViewModel DeviceViewViewModel { get; set; }

        /// <summary>
        /// The backup folder the analysis reads.
        /// </summary>
        public string AnalysisBackupPath { get; set; }
    }
}
