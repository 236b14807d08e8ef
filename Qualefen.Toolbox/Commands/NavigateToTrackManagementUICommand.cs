/*
 * Fixes the outing-area navigation command to TracksView, so executing it navigates the region to
 * "TracksView" and shows the area when hidden.
 */
#region Using directives

using Qualefen.Toolbox.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.ViewModels;

#endregion

namespace Qualefen.Toolbox.Commands {
    public class NavigateToTrackManagementUICommand : NavigateToOutingManagementViewCommand<TracksView> {

        public NavigateToTrackManagementUICommand(IRegionManager regionManager, IMainViewNavigation mainViewNavigation)
            : base(regionManager, mainViewNavigation) {
        }
    }
}
