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
    /// View model to show time regions.
    /// </summary>
    public abstract class TimeRegionsViewModel<TITimeRegionsModel> : NotificationObject
        where TITimeRegionsModel : class
    {
        /// <summary>
        /// Stores the currently displayed model.
        /// </summary>
        private TITimeRegionsModel m_model;

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        protected TimeRegionsViewModel()
        {
        }

        #region Properties

        /// <summary>
        /// The currently displayed time regions model.
        /// </summary>
        [Dependency]
        public TITimeRegionsModel Model
        {
            // The inherited NotificationObject raises PropertyChanged, so bound views refresh when
            // Unity or a caller sets this property.
            get
            {
                return m_model;
            }
            set
            {
                // The comparison is by reference only because TITimeRegionsModel is constrained to
                // class, so assigning the same instance again raises no notification.
                if (this.m_model != value)
                {
                    this.m_model = value;
                    this.RaisePropertyChanged(() => Model);
                }
            }
        }

        /// <summary>
        /// Stores the track map model.
        /// </summary>
        private ITrackMapModel m_trackMapModel;

        /// <summary>
        /// The track map model.
        /// </summary>
        [Dependency]
        public ITrackMapModel TrackMapModel
        {
            get
            {
                return m_trackMapModel;
            }
            set
            {
                if (this.m_trackMapModel != value)
                {
                    this.m_trackMapModel = value;
                    this.RaisePropertyChanged(() => TrackMapModel);
                }
            }
        }

        #endregion
    }
}
