/*
 * Wraps an action and an optional predicate as a WPF ICommand. Execute passes its parameter to the
 * action, and CanExecute asks the predicate, allowing execution when no predicate was given.
 */
using System;
using System.Windows.Input;

namespace FenvoDex.USCommon
{
    public class DelegateCommand : ICommand
    {
        private Action<object>? executeAction;
        private Func<object, bool>? canExecuteFunc;

        public event EventHandler? CanExecuteChanged;

        public DelegateCommand(Action<object>? execute) : this(execute, null) { }
        public DelegateCommand(Action<object>? execute, Func<object, bool>? canExecute)
        {
            // A null execute leaves both delegates unset, so the command reports itself executable
            // but does nothing.
            if (execute == null) return;
            this.executeAction = execute;
            this.canExecuteFunc = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            if (canExecuteFunc == null) return true;       
            return canExecuteFunc(parameter);
        }

        public void Execute(object parameter)
        {
            if (executeAction == null) return;
            executeAction(parameter);
        }
    }
}
