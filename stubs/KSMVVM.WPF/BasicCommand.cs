// Stand-in for KSMVVM.WPF (the author's own MVVM library, served by no registry): only what this
// program calls.
using System;
using System.Windows.Input;

namespace KSMVVM.WPF
{
    /// <summary>
    /// A command over an action and an optional condition; the command parameter is ignored. WPF
    /// asks again whether it can run whenever CommandManager suggests a requery.
    /// </summary>
    public class BasicCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public BasicCommand(Action execute)
            : this(execute, null)
        {
        }

        public BasicCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
