/*
 * A named group of updates for one component, exposed for data binding through IListSource and
 * enumeration over a single observable collection. Add and Remove reject null. Changing
 * IgnoreUpdates notifies the group's own listeners and then asks the parent to raise its
 * AnyAvailable change. That matters because the parent's AnyAvailable can depend on this flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    public class AvailableUpdateGroup : IAvailableUpdateGroup, IListSource, IEnumerable, INotifyPropertyChanged
    {
        private static readonly PropertyChangedEventArgs s_ignoreUpdatesPropertyChanged = new PropertyChangedEventArgs("IgnoreUpdates");
        private readonly GroupedAvailableUpdates m_parent;
        /// <summary>
        /// The same instance is returned by Updates, GetList and GetEnumerator.
        /// </summary>
        protected readonly ObservableCollection<IAvailableUpdate> m_updates = new ObservableCollection<IAvailableUpdate>();
        private bool m_ignoreUpdates;

        public AvailableUpdateGroup(GroupedAvailableUpdates parent)
        {
            // A parent is required because OnIgnoreUpdatesChanged calls back into it.
            this.m_parent = parent ?? throw new ArgumentNullException("parent");
        }

        public AvailableUpdateGroup(GroupedAvailableUpdates parent, string name, bool allowSideBySideInstallation, bool requiresApplicationRestart)
            : this(parent)
        {
            this.Name = name;
            this.AllowSideBySideInstallation = allowSideBySideInstallation;
            this.RequiresApplicationRestart = requiresApplicationRestart;
        }

        public string Name { get; }
        public bool AllowSideBySideInstallation { get; }
        public bool RequiresApplicationRestart { get; }

        public bool IgnoreUpdates
        {
            get { return this.m_ignoreUpdates; }
            set
            {
                if (value != this.m_ignoreUpdates)
                {
                    this.m_ignoreUpdates = value;
                    this.OnIgnoreUpdatesChanged();
                } // if ()
            }
        }
        public event EventHandler IgnoreUpdatesChanged;
        private void OnIgnoreUpdatesChanged()
        {
            this.OnPropertyChanged(AvailableUpdateGroup.s_ignoreUpdatesPropertyChanged);
            this.IgnoreUpdatesChanged?.Invoke(this, EventArgs.Empty);
            // The parent is told last, after the group's own listeners have seen the new value.
            this.m_parent.RaiseAnyAvailableChanged();
        }

        public IEnumerable<IAvailableUpdate> Updates
        {
            get { return this.m_updates; }
        }

        public bool ContainsListCollection => true;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Does not check for duplicates, so adding the same update twice keeps two entries.
        /// </summary>
        public virtual void Add(IAvailableUpdate update)
        {
            if (update == null)
            {
                throw new ArgumentNullException("update");
            } // if ()
            this.m_updates.Add(update);
        }

        public virtual bool Remove(IAvailableUpdate update)
        {
            if (update == null)
            {
                throw new ArgumentNullException("update");
            } // if ()
            // Returns false when the update is not in the group.
            return this.m_updates.Remove(update);
        }

        public IList GetList()
        {
            return this.m_updates;
        }

        public IEnumerator GetEnumerator()
        {
            return this.m_updates.GetEnumerator();
        }
    }
}
