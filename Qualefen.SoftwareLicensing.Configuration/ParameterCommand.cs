using System;
using System.Globalization;
using System.Windows.Input;

namespace Qualefen.SoftwareLicensing.Configuration
{
    /// <summary>
    /// A command taking a parameter of type T. Unless <see cref="CanAlwaysExecute"/> is set it can
    /// run only with a parameter of that type; a text parameter from XAML is converted to T.
    /// </summary>
    public class ParameterCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;

        public ParameterCommand(Action<T> execute)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public bool CanAlwaysExecute { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => CanAlwaysExecute || parameter is T;

        public void Execute(object parameter)
        {
            if (parameter is string text && typeof(T) != typeof(string))
            {
                m_execute((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            }
            else
            {
                m_execute(parameter is T value ? value : default(T));
            }
        }
    }
}
