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
    /// View model to show the datum time regions.
    /// </summary>
    public class DatumTimeRegionsViewModel : TimeRegionsViewModel<IDatumTimeRegionsModel>
    {
        #region Construction

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public DatumTimeRegionsViewModel()
        {
        }

        #endregion
    }
}
