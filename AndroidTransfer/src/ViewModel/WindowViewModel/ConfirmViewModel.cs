using System.Windows;
using System.Windows.Input;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// The question of a ConfirmWindow: its text, which buttons it shows (from the ButtonType) and
    /// the answer. ConfirmResult stays false unless the positive button (or Enter) closes the window.
    /// </summary>
    public class ConfirmViewModel : ViewModelBase
    {
        /// <summary>Set by the window when it is loaded; the buttons close it.</summary>
        public ConfirmWindow ConfirmInstence;

        public ConfirmViewModel(string message, ButtonType buttonType, bool isStop)
            : this(message, buttonType, ImageType.Alert, isStop)
        {
        }

        public ConfirmViewModel(string message, ButtonType buttonType, ImageType imageType, bool isStop)
        {
            Message = message;
            switch (buttonType)
            {
                case ButtonType.Ok:
                case ButtonType.OkTryWiFi:
                    YesBtnText = LanguageResManager.GetResourceValue("Button_Ok");
                    NoBtnVisual = Visibility.Collapsed;
                    break;
                case ButtonType.YesNO:
                    YesBtnText = LanguageResManager.GetResourceValue("Button_Yes");
                    NoBtnText = LanguageResManager.GetResourceValue("Button_No");
                    break;
                default:
                    YesBtnText = LanguageResManager.GetResourceValue("Button_Ok");
                    NoBtnText = LanguageResManager.GetResourceValue("Button_No");
                    break;
            }
        }

        public string Message { get; private set; }

        public string YesBtnText { get; private set; }

        public string NoBtnText { get; private set; }

        private Visibility _yesBtnVisual = Visibility.Visible;
        public Visibility YesBtnVisual
        {
            get { return _yesBtnVisual; }
            set { _yesBtnVisual = value; this.OnPropertyChanged("YesBtnVisual"); }
        }

        private Visibility _noBtnVisual = Visibility.Visible;
        public Visibility NoBtnVisual
        {
            get { return _noBtnVisual; }
            set { _noBtnVisual = value; this.OnPropertyChanged("NoBtnVisual"); }
        }

        /// <summary>The answer: true when the positive button closed the window.</summary>
        public bool ConfirmResult { get; set; }

        /// <summary>The window's "delete the files too" box, where it shows one.</summary>
        public bool IsDeleteFile { get; set; }

        public ICommand YesCommand
        {
            get { return new RelayCommand(p => Answer(true)); }
        }

        public ICommand NoCommand
        {
            get { return new RelayCommand(p => Answer(false)); }
        }

        private void Answer(bool result)
        {
            ConfirmResult = result;
            ConfirmInstence?.Close();
        }
    }
}
