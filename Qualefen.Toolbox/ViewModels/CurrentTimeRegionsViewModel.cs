using Microsoft.Practices.Prism.ViewModel;
using Qualefen.Toolbox.Models;
using Microsoft.Practices.Unity;
using DordaVio.Toolbox.Integration;
using Qualefen.Toolbox.Infrastructure.Events;
using Qualefen.Toolbox.Events;
using DordaVio.Toolbox.Displays.Integration;

namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// View model to show the current time regions.
    /// </summary>
    public class CurrentTimeRegionsViewModel : TimeRegionsViewModel<ICurrentTimeRegionsModel>
    {
        #region Construction

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public CurrentTimeRegionsViewModel()
        {
        }

        #endregion
    }
}
