/*
 * Wraps a delegate pair as a WPF ICommand. Execute forwards the parameter to the action, and
 * CanExecute is true when no predicate was given. Change notifications go through
 * CommandManager.RequerySuggested, so WPF re-queries the command on its own.
 */
using System;
using System.Windows.Input;

namespace CalriTia
{
    public class RelayCommand : ICommand
    {
        private Action<object> execute;
        private Func<object, bool> canExecute;
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }


        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
