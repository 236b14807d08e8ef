// Stand-in for Prism 4's NotificationObject (Microsoft.Practices.Prism.ViewModel, not served): the
// base of the view models, raising PropertyChanged by name or by a property expression.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>The expression must be a property access such as () => Name.</summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null) throw new ArgumentNullException("propertyExpression");
            var member = propertyExpression.Body as MemberExpression;
            if (member == null) throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            RaisePropertyChanged(member.Member.Name);
        }
    }
}
