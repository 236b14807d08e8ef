using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace DordaVio.Toolbox.Controls.Utility
{
    /// <summary>
    /// Base of the view models: raises <see cref="PropertyChanged"/> for the properties they set,
    /// and keeps one error text per property for the views (<see cref="INotifyDataErrorInfo"/>).
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, string> m_errors = new Dictionary<string, string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Whether any property has an error; derived classes add the errors of what they hold.
        /// </summary>
        public virtual bool HasErrors
        {
            get { return m_errors.Count > 0; }
        }

        /// <summary>
        /// The error of the named property, or of every property for a null or empty name.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return new List<string>(m_errors.Values);
            }
            string error;
            return m_errors.TryGetValue(propertyName, out error) ? new[] { error } : new string[0];
        }

        protected void SetPropertyError(string propertyName, string error)
        {
            string current;
            if (!m_errors.TryGetValue(propertyName, out current) || current != error)
            {
                m_errors[propertyName] = error;
                OnErrorsChanged(propertyName);
            }
        }

        protected void ClearPropertyError(string propertyName)
        {
            if (m_errors.Remove(propertyName))
            {
                OnErrorsChanged(propertyName);
            }
        }

        protected virtual void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Takes the arguments as given, so a view model can raise one cached instance each time.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A view model that lets go of what it listens to when disposed, in <see cref="Dispose(bool)"/>.
    /// </summary>
    public abstract class DisposableNotifyPropertyChangedBase : NotifyPropertyChangedBase, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
