/*
 * On each refresh, rebuilds one group model per group of the service's grouped update list. It
 * flattens the groups' updates into AllUpdates for the base class and passes no filter.
 */
using Qualefen.Infrastructure.ApplicationUpdates;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Qualefen.UI.ApplicationUpdates
{
    /// <summary>
    /// Lists the updates of a grouped updates service, one group per component.
    /// </summary>
    public class GroupedUpdatesServiceViewModel : UpdatesServiceViewModel
    {
        private readonly ObservableCollection<UpdateGroupViewModel> m_groups = new ObservableCollection<UpdateGroupViewModel>();

        public GroupedUpdatesServiceViewModel(IGroupedUpdatesService service)
            : base(service, null)
        {
        }

        public override IEnumerable Items => m_groups;

        protected override IEnumerable<UpdateViewModel> AllUpdates => m_groups.SelectMany(g => g.Updates);

        protected override void OnRefresh()
        {
            // Old groups are disposed before the list is cleared, because once cleared they can no
            // longer be reached from here.
            foreach (var group in m_groups)
            {
                group.Dispose();
            }
            m_groups.Clear();

            foreach (var group in ((IGroupedUpdatesService)Service).GroupedUpdates.Groups)
            {
                m_groups.Add(new UpdateGroupViewModel(this, group));
            }
        }
    }
}
