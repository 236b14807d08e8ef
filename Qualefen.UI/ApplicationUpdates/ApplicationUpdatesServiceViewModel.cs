/*
 * On each refresh, rebuilds one row per entry of the service's flat update list. It gives the base
 * class a filter that hides rows by the beta and major-version settings, which the filter reads
 * anew on each call.
 */
using Qualefen.Infrastructure.ApplicationUpdates;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Qualefen.UI.ApplicationUpdates
{
    /// <summary>
    /// Lists the releases of an application updates service. Beta releases are shown only while
    /// AllowBetaVersions is set, and releases of another major version only while
    /// AllowCheckToFindMajorVersions is set.
    /// </summary>
    public class ApplicationUpdatesServiceViewModel : UpdatesServiceViewModel
    {
        private readonly ObservableCollection<UpdateViewModel> m_updates = new ObservableCollection<UpdateViewModel>();

        /// <summary>
        /// The filter casts every item to UpdateViewModel, so Items must hold only that type.
        /// </summary>
        public ApplicationUpdatesServiceViewModel(ApplicationUpdatesService service)
            : base(service, item => IsShown(((UpdateViewModel)item).Update as IAvailableVersionedUpdate, service))
        {
        }

        public override IEnumerable Items => m_updates;

        protected override IEnumerable<UpdateViewModel> AllUpdates => m_updates;

        protected override void OnRefresh()
        {
            m_updates.Clear();
            foreach (var update in ((IFlatListAvailableUpdates)Service.Updates).Entries)
            {
                m_updates.Add(new UpdateViewModel(this, update));
            }
        }

        private static bool IsShown(IAvailableVersionedUpdate update, ApplicationUpdatesService service)
        {
            // An update that is not versioned is always shown. For example, with betas off and a
            // current version of 3.x, a 3.2 beta is hidden and a 4.0 release shows only while
            // major versions are allowed.
            return update == null ||
                ((ApplicationUpdateSettings.Instance.AllowBetaVersions || !update.IsBeta) &&
                 (ApplicationUpdateSettings.Instance.AllowCheckToFindMajorVersions || update.Version.Major == service.CurrentApplicationVersion.Major));
        }
    }
}
