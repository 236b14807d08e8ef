/*
 * Closes the generic outing-management navigation command over UpdatesView and hands it the region
 * manager and main view navigation; it adds no members of its own.
 */
#region Using directives

using Qualefen.Toolbox.Views;
using Microsoft.Practices.Prism.Regions;
using Qualefen.Toolbox.ViewModels;

#endregion

namespace Qualefen.Toolbox.Commands {
    /// <summary>
    /// Shows UpdatesView in the outing management region.
    /// </summary>
    public class NavigateToUpdatesUICommand : NavigateToOutingManagementViewCommand<UpdatesView> {

        public NavigateToUpdatesUICommand(IRegionManager regionManager, IMainViewNavigation mainViewNavigation)
            : base(regionManager, mainViewNavigation) {
        }
    }
}
