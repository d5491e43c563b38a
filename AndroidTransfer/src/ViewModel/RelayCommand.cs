/*
 * Adapts a pair of delegates to ICommand so a view model can bind commands to lambdas. Execute
 * forwards to the action and CanExecute asks the optional predicate. CanExecuteChanged is wired
 * straight to CommandManager.RequerySuggested, so WPF re-queries the state on its own input events
 * and this class never raises the event itself.
 */
using System;
using System.Windows.Input;

namespace AndroidTransfer.ViewModel
{
    /// <summary>
    /// ICommand that hands Execute and CanExecute to delegates; CanExecute is re-queried with the WPF CommandManager.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // The action is required up front so Execute never has to check it; the predicate may
            // be null.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this._execute = execute;
            this._canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return this._canExecute == null || this._canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }
    }
}
