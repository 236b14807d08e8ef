using System.Collections.Generic;
using System.ComponentModel;

namespace Qualefen.SoftwareLicensing.Configuration
{
    /// <summary>
    /// A notification object holding one error text per property, shown by bindings that validate
    /// on data errors.
    /// </summary>
    public abstract class ErrorNotificationObject : NotificationObject, IDataErrorInfo
    {
        private readonly Dictionary<string, string> m_errors = new Dictionary<string, string>();

        public bool HasErrors => m_errors.Count > 0;

        /// <summary>Gets the error of a property, or null.</summary>
        public string this[string propertyName]
        {
            get { return m_errors.TryGetValue(propertyName, out string error) ? error : null; }
        }

        string IDataErrorInfo.Error => null;

        protected void AddError(string propertyName, string error)
        {
            if (this[propertyName] != error)
            {
                m_errors[propertyName] = error;
                OnErrorsChanged(propertyName);
            }
        }

        protected void ClearError(string propertyName)
        {
            if (m_errors.Remove(propertyName))
            {
                OnErrorsChanged(propertyName);
            }
        }

        private void OnErrorsChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(HasErrors));
        }
    }
}
