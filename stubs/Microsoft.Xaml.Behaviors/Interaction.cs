// Stand-in for Interaction and BehaviorCollection of the Microsoft.Xaml.Behaviors.Wpf package (not
// served by the package feed): the attached Interaction.Behaviors collection through which XAML
// attaches behaviors to an element.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        private static readonly DependencyProperty ShadowBehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(ShadowBehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    /// <summary>
    /// The behaviors of one element; adding a behavior attaches it, removing it detaches it.
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject m_owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            m_owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(m_owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(m_owner);
        }

        protected override void ClearItems()
        {
            foreach (Behavior behavior in this)
                behavior.Detach();
            base.ClearItems();
        }
    }
}
