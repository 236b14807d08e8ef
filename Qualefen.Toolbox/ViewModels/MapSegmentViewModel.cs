namespace Qualefen.Toolbox.ViewModels
{
    #region Using Directives

    using System;

    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Practices.Unity;

    using Qualefen.Infrastructure;
    using Qualefen.Toolbox.Infrastructure;
    using Qualefen.Toolbox.Models;
    using DordaVio;
    using DordaVio.DataAnalysis;

    #endregion

    /// <summary>
    /// Represents a segment on a track map in the view model layer.
    /// </summary>
    public class MapSegmentViewModel : NotificationObject, ISelectable, IDisposable
    {
        #region Member Variables

        private Unit m_displayUnit;
        private IUnitSchemeManager m_unitSchemeManager;

        #endregion // Member Variables

        /// <summary>
        /// Constructs an instance of the <see cref="MapSegmentViewModel"/> type.
        /// </summary>
        public MapSegmentViewModel(MapSegmentModel segment)
        {
            // The segment is dereferenced immediately, so a null argument throws
            // NullReferenceException.
            this.MapSegment = segment;
            this.MapSegment.LengthChanged += this.MapSegment_LengthChanged;
            this.MapSegment.IsSelectedChanged += this.MapSegment_IsSelectedChanged;

            // Without an application container, m_unitSchemeManager stays null and m_displayUnit
            // keeps its default value, so no unit-scheme updates are received.
            IUnityContainer applicationContainer = PrismUnityContainer.Instance;
            if (applicationContainer != null)
            {
                this.m_unitSchemeManager = applicationContainer.Resolve<IUnitSchemeManager>();
                this.m_unitSchemeManager.UnitSchemeChanged += this.unitSchemeManager_UnitSchemeChanged;
                // Sets the initial display unit and raises both length properties.
                this.UpdateSegmentLengthInDisplayUnits();
            }
        }

        #region IDisposable

        /// <summary>
        /// Releases this object's resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when the object is being disposed.
        /// </summary>
        /// <param name="disposing">Indicates whether both managed and unmanaged resources are being disposed or only
        /// unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.m_unitSchemeManager != null)
            {
                this.m_unitSchemeManager.UnitSchemeChanged -= this.unitSchemeManager_UnitSchemeChanged;
            }

            if (this.MapSegment != null)
            {
                this.MapSegment.LengthChanged -= this.MapSegment_LengthChanged;
                this.MapSegment.IsSelectedChanged -= this.MapSegment_IsSelectedChanged;
                // Nulling the segment makes every property that reads MapSegment throw after
                // disposal.
                this.MapSegment = null;
            }
        }

        #endregion // IDisposable

        /// <summary>
        /// Gets the map segment being represented by this view-model.
        /// </summary>
        public MapSegmentModel MapSegment { get; private set; }

        #region IsStraight

        /// <summary>
        /// Gets or sets a <see cref="Boolean"/> value indicating whether this map segment is a straight or not.
        /// </summary>
        public bool IsStraight
        {
            get
            {
                return this.MapSegment.Type == MapSegmentType.Straight;
            }

            set
            {
                // Write and notify only on a real change. Assigning false to a type that is
                // neither Straight nor Corner does nothing, because the guard sees no change.
                if (value != this.IsStraight)
                {
                    if (value)
                    {
                        this.MapSegment.Type = MapSegmentType.Straight;
                    }
                    else
                    {
                        this.MapSegment.Type = MapSegmentType.Corner;
                    }

                    this.RaisePropertyChanged(() => this.IsStraight);
                }
            }
        }

        #endregion // IsStraight

        /// <summary>
        /// Called when the unit scheme is changed so that the length of the segment can be re-calculated.
        /// </summary>
        private void unitSchemeManager_UnitSchemeChanged(object sender, EventArgs e)
        {
            this.UpdateSegmentLengthInDisplayUnits();
        }

        /// <summary>
        /// Updates the property representing the segment length in display units, based on the current unit scheme.
        /// </summary>
        private void UpdateSegmentLengthInDisplayUnits()
        {
            // Determine which display unit to use
            switch (this.m_unitSchemeManager.UnitScheme)
            {
                // Both imperial schemes display lengths in feet.
                case UnitScheme.ImperialInternational:
                case UnitScheme.ImperialStrict:
                    this.m_displayUnit = Unit.Feet;
                    break;
                case UnitScheme.Metric:
                    this.m_displayUnit = Unit.Metre;
                    break;
                case UnitScheme.Unknown:
                default:
                    // An Unknown or unlisted scheme throws from the constructor or the event
                    // handler, leaving the unit and notifications unchanged.
                    throw new UnexpectedEnumValueException("unitSchemeManager.UnitScheme", (int)this.m_unitSchemeManager.UnitScheme, typeof(UnitScheme));
            }

            this.RaisePropertyChanged(() => this.SegmentLengthDisplayUnitAbbreviation);
            this.RaisePropertyChanged(() => this.SegmentLengthInDisplayUnits);
        }

        #region SegmentLengthInDisplayUnits

        /// <summary>
        /// Gets an number representing the segment length expressed in display units.
        /// </summary>
        public double SegmentLengthInDisplayUnits
        {
            get
            {
                // The map distance is treated as feet in the conversion below. For example,
                // 328.084 ft becomes 100 m under the Metric scheme and stays 328.084 under an
                // imperial scheme.
                double segmentLength = this.MapSegment.Map.GpsMapDistanceToDistance(this.MapSegment.Length);
                return UnitsDatabase.Instance.Convert(segmentLength, Quantity.Length, Unit.Feet, this.m_displayUnit);
            }
        }

        #endregion // SegmentLengthInDisplayUnits

        #region SegmentLengthDisplayUnitAbbreviation

        /// <summary>
        /// Gets the abbreviation of the selected segment length display unit.
        /// </summary>
        public string SegmentLengthDisplayUnitAbbreviation
        {
            get
            {
                return UnitsDatabase.Instance.UnitAbbr(Quantity.Length, this.m_displayUnit);
            }
        }

        #endregion // SegmentLengthDisplayUnitAbbreviation

        #region ISelectable Implementation

        /// <summary>
        /// Occurs when the segment is selected or deselected.
        /// </summary>
        public event EventHandler IsSelectedChanged;

        /// <summary>
        /// Gets or sets a <see cref="Boolean"/> value indicating whether the segment represented by this
        /// view-model is selected or not.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.MapSegment.IsSelected;
            }

            set
            {
                this.MapSegment.IsSelected = value;
            }
        }

        #endregion // ISelectable Implementation

        #region Event Handlers

        private void MapSegment_IsSelectedChanged(object sender, EventArgs e)
        {
            // Forwarded with this view-model as sender, so listeners see the view-model rather
            // than the model.
            this.RaisePropertyChanged(() => this.IsSelected);

            if (this.IsSelectedChanged != null)
            {
                this.IsSelectedChanged(this, e);
            }
        }

        private void MapSegment_LengthChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => this.SegmentLengthInDisplayUnits);
        }

        #endregion // Event Handlers
    }
}
