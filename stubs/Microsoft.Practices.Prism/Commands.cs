// Stand-in for Prism 4's commands (Microsoft.Practices.Prism.Commands, not served): the delegate
// commands the Toolbox and the KML to GPX converter build.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action m_executeMethod;
        private readonly Func<bool> m_canExecuteMethod;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            if (executeMethod == null) throw new ArgumentNullException("executeMethod");
            if (canExecuteMethod == null) throw new ArgumentNullException("canExecuteMethod");
            m_executeMethod = executeMethod;
            m_canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute() { return m_canExecuteMethod(); }

        public void Execute() { m_executeMethod(); }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) { return CanExecute(); }

        void ICommand.Execute(object parameter) { Execute(); }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> m_executeMethod;

        /// <summary>
        /// Unlike Prism 4, there is no overload taking a can-execute delegate, and T is not checked
        /// to be a reference or nullable type.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod)
        {
            if (executeMethod == null) throw new ArgumentNullException("executeMethod");
            m_executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always true here, where Prism 4 asks its can-execute delegate.
        /// </summary>
        public bool CanExecute(T parameter) { return true; }

        public void Execute(T parameter) { m_executeMethod(parameter); }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) { return CanExecute((T)parameter); }

        void ICommand.Execute(object parameter) { Execute((T)parameter); }
    }
}
