/*
 * Wraps a parameterless action as an ICommand for binding. The command parameter is ignored
 * throughout, and Execute checks the guard again, so a call made while the command is disabled
 * does nothing.
 */
using System;
using System.Windows.Input;

namespace Qualefen.BootstrapperApplication
{
    /// <summary>
    /// A command that runs an action, optionally guarded by a can-execute test. The owner calls
    /// RaiseCanExecuteChanged when the test's answer may have changed.
    /// </summary>
    public sealed class SimpleCommand : ICommand
    {
        private readonly Action m_execute;
        private readonly Func<bool> m_canExecute;

        public SimpleCommand(Action execute)
            : this(execute, null)
        {
        }

        public SimpleCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            m_execute = execute;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // A null guard means the command is always enabled.
            return m_canExecute == null || m_canExecute();
        }

        public void Execute(object parameter)
        {
            // The guard is checked here as well because Execute can be called directly without
            // asking CanExecute first.
            if (CanExecute(parameter))
            {
                m_execute();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            // The local copy keeps an unsubscribe between the null test and the call from causing
            // a null reference.
            EventHandler handler = this.CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
