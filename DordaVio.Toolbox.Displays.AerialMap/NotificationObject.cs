using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace DordaVio.Toolbox.Displays.AerialMap
{
    #region NotificationObject

    /// <summary>
    /// This object can notify that the object is changed.
    /// </summary>
    public class NotificationObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Protected, so only derived types create instances.
        /// </summary>
        protected NotificationObject()
        {
        }

        /// <summary>
        /// Called when property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Call the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of changed property.</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Call the PropertyChanged event.
        /// </summary>
        /// <param name="propertyNames">Names of changed property.</param>
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            // One event is raised per name, in the given order; nothing is raised without
            // subscribers.
            if (PropertyChanged != null)
                foreach (var propertyName in propertyNames)
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Call the PropertyChanged event.
        /// </summary>
        /// <typeparam name="T">Type of changed property.</typeparam>
        /// <param name="propertyExpression">Property expression like '() => Property'.</param>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (PropertyChanged != null)
            {
                // The lambda body must be a member access such as () => Property; any other form
                // throws InvalidCastException. The raised name follows renames of the property.
                var propertyName = ((MemberExpression)propertyExpression.Body).Member.Name;
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Call the PropertyChanged event.
        /// </summary>
        /// <param name="e">Parameter of PropertyChanged event.</param>
        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, e);
        }
    }
    #endregion
}
