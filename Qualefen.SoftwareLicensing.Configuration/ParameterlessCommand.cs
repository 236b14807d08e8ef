/*
 * Wraps an action as a WPF command whose enabled state is one flag. View models set
 * IsExecuteDisabled as their state changes, and the setter raises CanExecuteChanged so bound
 * controls query CanExecute again.
 */
using System;
using System.Windows.Input;

namespace Qualefen.SoftwareLicensing.Configuration
{
    /// <summary>
    /// A command without a parameter, enabled unless <see cref="IsExecuteDisabled"/> is set.
    /// </summary>
    public class ParameterlessCommand : ICommand
    {
        private readonly Action m_execute;
        private bool m_isExecuteDisabled;

        public ParameterlessCommand(Action execute)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public bool IsExecuteDisabled
        {
            get { return m_isExecuteDisabled; }
            set
            {
                // The event is raised only on a real change, so repeated updates, such as each
                // IsBusy set, do not make bound controls query again.
                if (m_isExecuteDisabled != value)
                {
                    m_isExecuteDisabled = value;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => !IsExecuteDisabled;

        public void Execute(object parameter) => m_execute();
    }
}
