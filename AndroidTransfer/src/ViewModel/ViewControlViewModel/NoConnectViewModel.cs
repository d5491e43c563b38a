/*
 * Backs a view with two bindable visibility flags and a hyperlink command. Clicking the link
 * fetches the main window view model from the shared program cache and asks it to open the driver
 * install. When no main view model is cached, the click does nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    public class NoConnectViewModel : ViewModelBase
    {
        private Visibility _connectTextVisual;
        public Visibility ConnectTextVisual
        {
            get { return _connectTextVisual; }
            set
            {
                _connectTextVisual = value;
                OnPropertyChanged("ConnectTextVisual");
            }
        }

        /// <summary>
        /// Starts collapsed, so the link stays hidden until something sets it to visible.
        /// </summary>
        private Visibility _hyperlinkVisible=Visibility.Collapsed;
        public Visibility HyperlinkVisible
        {
            get { return _hyperlinkVisible; }
            set
            {
                _hyperlinkVisible = value;
                OnPropertyChanged("HyperlinkVisible");
            }
        }

        private ICommand _hyperlinkCommand;
        public ICommand HyperlinkCommand
        {
            get
            {
               // Each read of the property builds a fresh RelayCommand that ignores its parameter
               // and calls HyperlinkCommandMethod.
               return new RelayCommand
                  (
                      param => HyperlinkCommandMethod()
                  );
            }
            set
            {
                _hyperlinkCommand = value;
            }
        }
        public NoConnectViewModel()
        {
            
        }


        private void HyperlinkCommandMethod()
        {
            WindowViewModel.HomeMainViewModel mainVM= Utilities.ProgramCaches.getInstence().MainWindowVM;
            if (mainVM != null)
            {
                mainVM.OpenDriverInstall();
            }
        }
    }
}
