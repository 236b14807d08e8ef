// Stand-in for Behavior and Behavior<T> of the Microsoft.Xaml.Behaviors.Wpf package (not served
// by the package feed): a behavior is attached to one element, and OnAttached/OnDetaching hook
// and unhook it.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : DependencyObject
    {
        private readonly Type m_associatedType;

        internal Behavior(Type associatedType)
        {
            m_associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches this behavior to an element of the type it is made for.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject != null && !m_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The behavior cannot be attached to a " + dependencyObject.GetType().Name + ".");

            AssociatedObject = dependencyObject;
            if (dependencyObject != null)
                OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject != null)
                OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
