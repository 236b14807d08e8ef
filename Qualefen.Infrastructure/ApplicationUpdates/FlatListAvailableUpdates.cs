/*
 * Keeps updates in one observable list instead of groups. AnyAvailable is true whenever the list
 * is non-empty. Handlers added to CollectionChanged are attached straight to m_entries, so they
 * see its own change events. Remove always runs on the shared dispatcher thread.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    public abstract class FlatListAvailableUpdates : AvailableUpdates, IFlatListAvailableUpdates, IListSource
    {
        protected readonly ObservableCollection<IAvailableUpdate> m_entries = new ObservableCollection<IAvailableUpdate>();

        protected FlatListAvailableUpdates(string logSource, ILogWriter logWriter)
            : base(logSource, logWriter)
        {
        }

        public override bool AnyAvailable
        {
            get { return this.m_entries.Any(); }
        }

        public IEnumerable<IAvailableUpdate> Entries
        {
            get { return this.m_entries; }
        }

        /// <summary>
        /// Handlers are attached directly to m_entries, so the sender they receive is the
        /// collection itself.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { this.m_entries.CollectionChanged += value; }
            remove { this.m_entries.CollectionChanged -= value; }
        }

        public override IList GetList()
        {
            return this.m_entries;
        }

        /// <summary>
        /// Unlike Remove, this neither switches to the dispatcher nor raises
        /// OnAvailableUpdatesChanged.
        /// </summary>
        public override void Clear()
        {
            this.m_entries.Clear();
        }

        public override IEnumerator GetEnumerator()
        {
            return this.m_entries.GetEnumerator();
        }

        /// <summary>
        /// Called off the dispatcher thread, it posts itself asynchronously and re-enters, this
        /// time through the CheckAccess branch. After disposal the removal is skipped.
        /// </summary>
        public override void Remove(IAvailableUpdate update)
        {
            if (s_dispatcher.CheckAccess())
            {
                if (!this.IsDisposed)
                {
                    this.m_entries.Remove(update);
                    this.OnAvailableUpdatesChanged();
                }
            }
            else
            {
                s_dispatcher.BeginInvoke((System.Action)(() =>
                {
                    this.Remove(update);
                }));
            }
        }
    }
}
