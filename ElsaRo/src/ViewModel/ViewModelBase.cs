/*
 * Base for the view models: raising PropertyChanged with a property's name refreshes the WPF
 * bindings to it.
 */
using System.ComponentModel;

namespace ElsaRo.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
