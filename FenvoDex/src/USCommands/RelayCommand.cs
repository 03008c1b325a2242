/*
 * Adapts an execute delegate and a parameterless predicate to ICommand. A null predicate leaves
 * the command always enabled, and a null action makes Execute do nothing.
 */
using System;
using System.Windows.Input;

namespace FenvoDex.USCommands
{
    /// <summary>
    /// Command built from fixed delegates, as USCommon.DelegateCommand, with a parameterless
    /// CanExecute that WPF re-queries through CommandManager.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> executeAction;
        private readonly Func<bool> canExecuteFunc;

        /// <summary>
        /// Availability changes reach WPF only through CommandManager.RequerySuggested; the command
        /// never raises them itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action<object> execute, Func<bool> canExecute)
        {
            this.executeAction = execute;
            this.canExecuteFunc = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The command parameter never reaches the predicate.
            if (canExecuteFunc == null) return true;
            return canExecuteFunc();
        }

        public void Execute(object parameter)
        {
            if (executeAction == null) return;
            executeAction(parameter);
        }
    }
}
