/*
 * Holds how one quantity is displayed: its alias and name, one unit and one display range per unit
 * scheme (metric, US, UK), decimal places, colour, and ranking options. Unit, DisplayRange,
 * UnitString and IsSupported are worked out on each read from the scheme of the manager given to
 * SetUnitSchemeManager. Until that call, they fall back to the US unit and range, treat every
 * scheme as supported, and give no database abbreviation.
 */
using Qualefen.Toolbox.Infrastructure;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Qualefen.Toolbox {
    public abstract class DisplayProperties {
        /// <summary>
        /// Stays null until SetUnitSchemeManager is called, which selects the fallback paths in the
        /// scheme-dependent properties.
        /// </summary>
        private IUnitSchemeManager m_unitSchemeManager;
        /// <summary>
        /// Holds either the free-text unit or a time-format string, once it has been computed.
        /// </summary>
        private string m_unitString;

        #region Constructors

        /// <summary>
        /// For a free-text unit: all units are SI and the given string is returned as
        /// UnitString unchanged.
        /// </summary>
        protected DisplayProperties(string alias, string name, string userUnit, int decimalPlaces, Color color, 
            IComparer<double> valueComparer = null, bool highlightBest = true, bool valuesAreDeltas = false,
            SupportedUnitScheme supportedUnitSchemes = SupportedUnitScheme.All, TimeFormat? customTimeFormat = null,
            bool showUnitStringWithName = true,
            Range displayRange = null, Range metricDisplayRange = null, Range usDisplayRange = null, Range ukDisplayRange = null)
            : this(alias, name, Quantity.Unknown, Unit.SI, Unit.SI, Unit.SI, decimalPlaces, color, valueComparer, highlightBest,
            valuesAreDeltas, supportedUnitSchemes, customTimeFormat, showUnitStringWithName, displayRange, metricDisplayRange, usDisplayRange, ukDisplayRange) {

            // Assigned after the chained constructor runs. That constructor is passed
            // Quantity.Unknown, so UnitString never computes a value and returns this text
            // unchanged, even when it is null or empty.
            m_unitString = userUnit;
        }

        protected DisplayProperties(string alias, string name, Quantity quantity, Unit metricUnit, Unit usUnit, Unit ukUnit, int decimalPlaces, Color color,
            IComparer<double> valueComparer = null, bool highlightBest = true, bool valuesAreDeltas = false, 
            SupportedUnitScheme supportedUnitSchemes = SupportedUnitScheme.All, TimeFormat? customTimeFormat = null,
            bool showUnitStringWithName = true, 
            Range displayRange = null, Range metricDisplayRange = null, Range usDisplayRange = null, Range ukDisplayRange = null) {

            Alias = alias;
            Name = new QuantifiedName(name, quantity);
            MetricUnit = metricUnit;
            USUnit = usUnit;
            UKUnit = ukUnit;
            Color = color;
            ValueComparer = valueComparer;
            DecimalPlaces = decimalPlaces;
            ValuesAreDeltas = valuesAreDeltas;
            SupportedUnitSchemes = supportedUnitSchemes;
            CustomTimeFormat = customTimeFormat;
            ShowUnitStringWithName = showUnitStringWithName;

            // Each scheme's range falls back to the shared displayRange. For example, a null
            // metricDisplayRange with displayRange R gives MetricDisplayRange R; if both are null,
            // the range stays null.
            MetricDisplayRange = metricDisplayRange ?? displayRange;
            USDisplayRange = usDisplayRange ?? displayRange;
            UKDisplayRange = ukDisplayRange ?? displayRange;

            HighlightBestValue = highlightBest;
        }

        #endregion Constructors

        /// <summary>
        /// Replaces any earlier manager, so later reads follow the new manager's scheme.
        /// </summary>
        public void SetUnitSchemeManager(IUnitSchemeManager unitSchemeManager) {
            if (unitSchemeManager == null) {
                throw new ArgumentNullException("unitSchemeManager");
            }

            m_unitSchemeManager = unitSchemeManager;
        }

        #region Public properties

        /// <summary>
        /// Gets the alias for the quantity.
        /// </summary>
        public string Alias { get; private set; }
        /// <summary>
        /// Gets the full name for the quantity.
        /// </summary>
        public QuantifiedName Name { get; private set; }
        /// <summary>
        /// Gets the unit for the current unit scheme.
        /// </summary>
        public Unit Unit {
            get {
                // The US unit is the result whenever no manager has been set.
                Unit ret = USUnit;

                if (m_unitSchemeManager != null) {
                    switch (m_unitSchemeManager.UnitScheme) {
                        case UnitScheme.SI:
                            ret = MetricUnit;
                            break;
                        case UnitScheme.US:
                            ret = USUnit;
                            break;
                        case UnitScheme.UK:
                            ret = UKUnit;
                            break;
                        default:
                            // Any other scheme value throws instead of falling back.
                            throw new UnexpectedEnumValueException("m_unitSchemeManager.UnitScheme", (int)m_unitSchemeManager.UnitScheme, typeof(UnitScheme));
                    }
                }

                return ret;
            }
        }

        public Unit MetricUnit { get; private set; }
        public Unit USUnit { get; private set; }
        public Unit UKUnit { get; private set; }

        /// <summary>
        /// Gets the user-friendly string to use for the quantity unit.
        /// </summary>
        public string UnitString {
            get {
                // Free-text and time-format strings are cached in m_unitString; the units database
                // abbreviation is looked up on each read so that it follows the current scheme.
                if (string.IsNullOrEmpty(m_unitString) && Name.Quantity != Quantity.Unknown) {
                    // A custom time format takes precedence over the database. Its string is
                    // cached, which stays valid because CustomTimeFormat has no public setter.
                    if (CustomTimeFormat != null) {
                        switch (CustomTimeFormat.Value) {
                            case TimeFormat.SS:
                                m_unitString = "s";
                                break;
                            case TimeFormat.MM_SS:
                                m_unitString = "m:ss";
                                break;
                            case TimeFormat.HH_MM_SS:
                                m_unitString = "h:mm:ss";
                                break;

                            default:
                                throw new UnexpectedEnumValueException("CustomTimeFormat.Value", (int)CustomTimeFormat.Value, typeof(TimeFormat));
                        }
                    } else if(m_unitSchemeManager != null) {
                        // With no manager and no time format, control falls through and returns
                        // m_unitString as it is.
                        return UnitsDatabase.Instance.UnitAbbr(Name.Quantity, Unit);
                    }
                }
                

                return m_unitString;
            }
        }

        public bool ShowUnitStringWithName { get; private set; }

        /// <summary>
        /// Gets a string combining the Name and UnitString for this quantity.
        /// </summary>
        public string NameAndUnit {
            get {
                string ret = Name.Name;
                // For example, name "Speed" with UnitString "km/h" gives "Speed (km/h)". With an
                // empty unit, or with ShowUnitStringWithName false, the result is just "Speed".
                if (ShowUnitStringWithName && !string.IsNullOrEmpty(UnitString)) {
                    ret += " (" + UnitString + ")";
                }

                return ret;
            }
        }
        /// <summary>
        /// A flags value that IsSupported tests against each scheme with a bitwise AND.
        /// </summary>
        public SupportedUnitScheme SupportedUnitSchemes { get; private set; }
        /// <summary>
        /// Gets the number of decimal places for the quantity.
        /// </summary>
        public int DecimalPlaces { get; private set; }

        /// <summary>
        /// Gets the display color for the quantity.
        /// </summary>
        public Color Color { get; private set; }

        public bool ValuesAreDeltas { get; private set; }

        public TimeFormat? CustomTimeFormat { get; private set; }


        /// <summary>
        /// Gets the comparer used to rank values of the quantity.
        /// </summary>
        public IComparer<double> ValueComparer { get; private set; }

        /// <summary>
        /// Gets whether the best value should be highlighted.
        /// </summary>
        public bool HighlightBestValue { get; private set; }

        /// <summary>
        /// Returns true when no manager is set. Unlike Unit, an unlisted scheme value leaves it
        /// true rather than throwing.
        /// </summary>
        public bool IsSupported {
            get {
                bool ret = true;
                if (m_unitSchemeManager != null) {
                    switch (m_unitSchemeManager.UnitScheme) {
                        case UnitScheme.SI:
                            ret = (SupportedUnitSchemes & SupportedUnitScheme.Metric) != 0;
                            break;
                        case UnitScheme.US:
                            ret = (SupportedUnitSchemes & SupportedUnitScheme.US) != 0;
                            break;
                        case UnitScheme.UK:
                            ret = (SupportedUnitSchemes & SupportedUnitScheme.UK) != 0;
                            break;
                    }
                }

                return ret;
            }
        }

        public Range DisplayRange {
            get {
                // Uses the same US fallback and the same scheme switch as Unit.
                Range ret = USDisplayRange;

                if (m_unitSchemeManager != null) {
                    switch (m_unitSchemeManager.UnitScheme) {
                        case UnitScheme.SI:
                            ret = MetricDisplayRange;
                            break;
                        case UnitScheme.US:
                            ret = USDisplayRange;
                            break;
                        case UnitScheme.UK:
                            ret = UKDisplayRange;
                            break;
                        default:
                            throw new UnexpectedEnumValueException("m_unitSchemeManager.UnitScheme", (int)m_unitSchemeManager.UnitScheme, typeof(UnitScheme));
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// These may be null; they are filled from displayRange as set up in the constructor.
        /// </summary>
        public Range MetricDisplayRange { get; private set; }
        public Range USDisplayRange { get; private set; }
        public Range UKDisplayRange { get; private set; }
        #endregion Public properties
    }
}
