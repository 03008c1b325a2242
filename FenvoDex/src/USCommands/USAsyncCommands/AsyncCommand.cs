using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FenvoDex.USCommands.USAsyncCommands
{
    /// <summary>
    /// Command that runs an asynchronous delegate. It cannot execute again while a run is in
    /// progress; CanExecute is re-queried through CommandManager.
    /// </summary>
    public class AsyncCommand<TResult> : ICommand
    {
        private readonly Func<CancellationToken, Task<TResult>> command;
        private readonly Func<bool> canExecuteFunc;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public AsyncCommand(Func<CancellationToken, Task<TResult>> command, Func<bool> canExecute)
        {
            this.command = command;
            this.canExecuteFunc = canExecute;
        }

        public bool IsExecuting { get; private set; }

        public bool CanExecute(object parameter)
        {
            if (IsExecuting) return false;
            if (canExecuteFunc == null) return true;
            return canExecuteFunc();
        }

        public async void Execute(object parameter)
        {
            IsExecuting = true;
            CommandManager.InvalidateRequerySuggested();
            try
            {
                // Nothing cancels a run, so the delegate gets a token that never fires.
                await command(CancellationToken.None);
            }
            finally
            {
                IsExecuting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
