/*
 * Forwards CanExecute and Execute to whichever command is set as the backing command, and raises
 * its own CanExecuteChanged whenever that command raises one. Setting a new backing command moves
 * the subscription from the old command to the new one and raises CanExecuteChanged once, so bound
 * controls check again. With no backing command the proxy cannot execute, and Execute does
 * nothing.
 */
using System;
using System.Windows.Input;

namespace Inventory.Program
{
    /// <summary>
    /// A command that stands for whatever BackingCommand is set to, so the window's menu can bind
    /// once while the page behind it changes.
    /// </summary>
    public sealed class ProxyCommand : ICommand
    {
        private ICommand _backingCommand;

        /// <summary>
        /// Held here because CommandManager keeps its handlers only weakly.
        /// </summary>
        private readonly EventHandler _relay;

        public ProxyCommand()
        {
            // Created once, so the delegate that BackingCommand adds and removes stays reachable
            // for as long as the proxy does.
            _relay = this.BackingCommand_CanExecuteChanged;
        }

        public event EventHandler CanExecuteChanged;

        public ICommand BackingCommand
        {
            get { return _backingCommand; }
            set
            {
                // Setting the same command again changes nothing and raises no event.
                if (_backingCommand == value)
                {
                    return;
                }

                if (_backingCommand != null)
                {
                    _backingCommand.CanExecuteChanged -= _relay;
                }

                _backingCommand = value;

                if (_backingCommand != null)
                {
                    _backingCommand.CanExecuteChanged += _relay;
                }

                this.OnCanExecuteChanged();
            }
        }

        public bool CanExecute(object parameter)
        {
            return _backingCommand != null && _backingCommand.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            if (_backingCommand != null)
            {
                _backingCommand.Execute(parameter);
            }
        }

        private void BackingCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            this.OnCanExecuteChanged();
        }

        private void OnCanExecuteChanged()
        {
            var handler = this.CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
