/*
 * ICommand over a delegate, with an optional can-execute test. CanExecuteChanged is raised only
 * by RaiseCanExecuteChanged (no WPF CommandManager, so view models stay free of WPF).
 */
using System;
using System.Windows.Input;

namespace FAT.Application.Models
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        private readonly Func<object, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
