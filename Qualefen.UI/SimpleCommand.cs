using System;
using System.Windows.Input;

namespace Qualefen.UI
{
    /// <summary>
    /// A command that runs an action and asks a predicate whether it can run. Its owner raises
    /// CanExecuteChanged through RaiseCanExecuteChanged; unless automatic requery is disabled,
    /// WPF's CommandManager also asks again whenever it suggests a requery.
    /// </summary>
    public class SimpleCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;
        private readonly Func<T, bool> m_canExecute;
        private readonly bool m_isAutomaticRequeryDisabled;
        private EventHandler m_canExecuteChanged;

        public SimpleCommand(Action<T> execute, Func<T, bool> canExecute = null, bool isAutomaticRequeryDisabled = false)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_canExecute = canExecute;
            m_isAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                m_canExecuteChanged += value;
                if (!m_isAutomaticRequeryDisabled)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                m_canExecuteChanged -= value;
                if (!m_isAutomaticRequeryDisabled)
                    CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            m_execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            m_canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A <see cref="SimpleCommand{T}"/> that takes no parameter.
    /// </summary>
    public class SimpleCommand : SimpleCommand<object>
    {
        public SimpleCommand(Action execute, Func<bool> canExecute = null, bool isAutomaticRequeryDisabled = false)
            : base(parameter => execute(), canExecute == null ? null : new Func<object, bool>(parameter => canExecute()), isAutomaticRequeryDisabled)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }
    }
}
