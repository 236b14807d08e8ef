/*
 * Holds the updates as an observable list of groups, each group with its own updates. Collection
 * change notices, list binding and enumeration all pass straight through to that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Qualefen.Infrastructure.ApplicationUpdates
{

	public abstract class GroupedAvailableUpdates : AvailableUpdates, IGroupedAvailableUpdates
	{

		protected readonly ObservableCollection<IAvailableUpdateGroup> m_groups = new ObservableCollection<IAvailableUpdateGroup>();

		protected GroupedAvailableUpdates(string logSource, ILogWriter logWriter)
			: base(logSource, logWriter)
		{
		}

		/// <summary>
		/// Ignored groups don't count. For example, one ignored group with two updates plus one
		/// empty group gives false.
		/// </summary>
		public override bool AnyAvailable => m_groups.Where(g => !g.IgnoreUpdates).SelectMany(e => e.Updates).Any();

		public IEnumerable<IAvailableUpdateGroup> Groups => m_groups;

		#region AvailableUpdates pass thrus

		public override event NotifyCollectionChangedEventHandler CollectionChanged
		{
			add
			{
				m_groups.CollectionChanged += value;
			}

			remove
			{
				m_groups.CollectionChanged -= value;
			}
		}

		public override IList GetList() => m_groups;

		public override void Clear() => m_groups.Clear();

		public override IEnumerator GetEnumerator() => m_groups.GetEnumerator();

		public override void Remove(IAvailableUpdate update)
		{
			// Queued onto the dispatcher so the observable list is only changed on that thread.
			if (!s_dispatcher.CheckAccess())
			{
				s_dispatcher.BeginInvoke((Action)(() => Remove(update)));

				return;
			}

			if (!IsDisposed)
			{
				// SingleOrDefault throws if the same update is in more than one group.
				IAvailableUpdateGroup groupToRemove = m_groups.SingleOrDefault(g => g.Updates.Contains(update));

				if (groupToRemove != null && groupToRemove.Remove(update))
				{
					// A group left empty is dropped. The notice goes out only when an update was
					// actually removed.
					if (!groupToRemove.Updates.Any())
						m_groups.Remove(groupToRemove);

					OnAvailableUpdatesChanged();
				}
			}
		}

		#endregion

		internal void RaiseAnyAvailableChanged() => OnAvailableUpdatesChanged();
	}
}
