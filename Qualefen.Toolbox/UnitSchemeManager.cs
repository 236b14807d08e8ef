/*
 * Holds the unit scheme the application uses, falling back to one worked out from the current
 * culture and region, and tells listeners when a different scheme is set.
 */
using System;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    public class UnitSchemeManager : IUnitSchemeManager
    {
        #region Fields
        private UnitScheme m_unitScheme;
        #endregion //Fields

        #region Properties
        public UnitScheme UnitScheme
        {
            get { 
                // A stored value of Undetectable is swapped for the detected scheme on read; this
                // swap does not raise UnitSchemeChanged.
                if (m_unitScheme == UnitScheme.Undetectable) 
                    m_unitScheme = DetectedUnitScheme;
                return m_unitScheme; }
            set
            {
                // Setting the scheme already held raises no event, so listeners only hear of real
                // changes.
                if (value != m_unitScheme)
                {
                    m_unitScheme = value;
                    RaiseUnitSchemeChanged();
                }
            }
        }

        public event EventHandler UnitSchemeChanged;
        protected void RaiseUnitSchemeChanged()
        {
            // Skips raising when no handler is attached.
            if (UnitSchemeChanged != null)
                UnitSchemeChanged(this, System.EventArgs.Empty);
        }
        #endregion //Properties

        /// <summary>
        /// Uses the various regional and localisation settings of the system to detect the unit scheme being used.
        /// The bulk of it is thrashed out in http://stackoverflow.com/questions/4527127/determine-system-unit.
        /// </summary>
        public UnitScheme DetectedUnitScheme
        {
            get
            {
                UnitScheme unitScheme;

                // Culture names are checked first, so en-GB gives UK and en-US gives Imperial; any
                // other culture falls to the region, where metric regions give Metric and the rest
                // Imperial.
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "en-GB")
                    unitScheme = UnitScheme.UK;
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "en-US")
                    unitScheme = UnitScheme.Imperial;
                else
                    if (System.Globalization.RegionInfo.CurrentRegion.IsMetric)
                        unitScheme = UnitScheme.Metric;
                    else
                        unitScheme = System.Globalization.RegionInfo.CurrentRegion.IsMetric ? UnitScheme.Metric : UnitScheme.Imperial;

                return unitScheme;
            }
        }
    }
}
