/*
 * ICommand whose behaviour is assigned after construction through DoExecute and DoCanExecute. With
 * no predicate it reports not executable, and bound controls re-check only when
 * RaiseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;
namespace FenvoDex.USCommon
{
    public class USCommandBase :  ICommand
    {
        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter)
        {
            return DoCanExecute?.Invoke(parameter) ?? false;
        }

        public void Execute(object? parameter)
        {
            DoExecute?.Invoke(parameter);
        }
        public Action<object>? DoExecute { get; set; }
        public Func<object, bool>? DoCanExecute { get; set; }
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
