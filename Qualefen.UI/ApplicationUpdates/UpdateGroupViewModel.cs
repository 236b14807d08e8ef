/*
 * Wraps one update group for the view by building an UpdateViewModel for each update the group
 * holds when it is constructed. It also forwards the group's IgnoreUpdatesChanged event to the
 * owning service view model's Refresh. Dispose detaches that handler; until then the group's event
 * keeps this object reachable.
 */
using System;
using System.Collections.ObjectModel;

namespace Qualefen.UI.ApplicationUpdates
{
    public class UpdateGroupViewModel : IDisposable
    {
        private readonly GroupedUpdatesServiceViewModel m_service;

        public ObservableCollection<UpdateViewModel> Updates { get; } = new ObservableCollection<UpdateViewModel>();

        public UpdateGroupViewModel(GroupedUpdatesServiceViewModel service, Qualefen.Infrastructure.ApplicationUpdates.IAvailableUpdateGroup group)
        {
            m_service = service ?? throw new ArgumentNullException(nameof(service));

            Group = group ?? throw new ArgumentNullException(nameof(group));
            group.IgnoreUpdatesChanged += Group_IgnoreUpdatesChanged;

            // The list is filled only here, so it is a snapshot of group.Updates at construction.
            foreach (var update in group.Updates)
            {
                Updates.Add(new UpdateViewModel(service, this, update));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Group.IgnoreUpdatesChanged -= Group_IgnoreUpdatesChanged;
            }
        }

        public Qualefen.Infrastructure.ApplicationUpdates.IAvailableUpdateGroup Group { get; }

        private void Group_IgnoreUpdatesChanged(object sender, EventArgs e)
        {
            // Any change to the group's ignore setting runs a full service Refresh: OnRefresh,
            // filter reapplication and command recalculation.
            m_service.Refresh();
        }
    }
}
