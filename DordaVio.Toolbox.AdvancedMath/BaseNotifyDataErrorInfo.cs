using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Provides a basic implementation of <see cref="INotifyDataErrorInfo"/> to allow its features
    /// to be easily added to view models that need them.
    /// </summary>
    public class BaseNotifyDataErrorInfo : INotifyDataErrorInfo
    {
        /// <summary>
        /// Raised when <see cref="INotifyDataErrorInfo.ErrorsChanged"/> changes.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Dictionary to hold the errors.
        /// </summary>
        private readonly Dictionary<string, List<string>> m_errors = new Dictionary<string, List<string>>();

        /// <summary>
        /// Get the errors for a given property.
        /// </summary>
        /// <param name="propertyName">Name of the property to get errors for.</param>
        /// <returns>A list of string error messages or null.</returns>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // A null result means "no errors" to INotifyDataErrorInfo consumers. It is returned
            // for a null or empty name and for a property that has no entry.
            var propertyNameForErrors = string.Empty;

            if (string.IsNullOrEmpty(propertyName) || !m_errors.ContainsKey(propertyName))
            {
                return null;
            }

            propertyNameForErrors = propertyName;
            // This returns the stored list itself, so later AddError calls for this property show
            // up in it.
            return m_errors[propertyNameForErrors];
        }

        public bool HasErrors
        {
            // True while any property still has an entry. ClearErrors removes the key, which lets
            // this drop back to false.
            get { return m_errors.Count > 0; }
        }

        /// <summary>
        /// Add an error to the list of errors.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="error">Error message.</param>
        protected void AddError(string propertyName, string error)
        {
            if (!m_errors.ContainsKey(propertyName))
            {
                m_errors[propertyName] = new List<string>();
            }

            // A message that is already recorded is not added twice, but ErrorsChanged is still
            // raised below.
            if (!m_errors[propertyName].Contains(error))
            {
                m_errors[propertyName].Add(error);
            }

            OnErrorsChanged(propertyName);
        }

        /// <summary>
        /// Clear all of the errors.
        /// </summary>
        /// <param name="propertyName">Name of the property to clear.</param>
        protected void ClearErrors(string propertyName)
        {
            if (m_errors.ContainsKey(propertyName))
            {
                m_errors.Remove(propertyName);
            }

            // Raised even when the property had no errors, so listeners re-query after every
            // clear.
            OnErrorsChanged(propertyName);
        }

        /// <summary>
        /// Raise the <see cref="ErrorsChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property to raise this event for.</param>
        protected void OnErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }
}
