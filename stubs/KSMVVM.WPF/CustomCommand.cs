// Stand-in for KSMVVM.WPF (the author's own MVVM library, served by no registry): only what this
// program calls.
using System;
using System.Windows.Input;

namespace KSMVVM.WPF
{
    /// <summary>
    /// A command that hands its parameter to the action and the condition. CanExecuteChanged is
    /// raised by TriggerCanExecuteChanged and whenever CommandManager suggests a requery.
    /// </summary>
    public class CustomCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;
        private EventHandler _canExecuteChanged;

        public CustomCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public CustomCommand(Action<object> execute, Func<object, bool> canExecute)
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
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void TriggerCanExecuteChanged()
        {
            var handler = _canExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
