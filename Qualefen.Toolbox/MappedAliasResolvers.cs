using System;
using System.Collections.Generic;
using System.Linq;
using Qualefen.Toolbox.Infrastructure;
using DordaVio;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// An <see cref="AliasResolver{T}"/> for events.
    /// </summary>
    public sealed class EventAliasResolver : AliasResolver<String>
    {
        #region Constructor

        /// <summary>
        /// Creates an <see cref="EventAliasResolver"/>.
        /// </summary>
        public EventAliasResolver()
            : base()
        { }

        #endregion // Constructor
    }

    /// <summary>
    /// An <see cref="DisplayPropertiesAliasResolver{T}"/> for metrics.
    /// </summary>
    public sealed class MetricAliasResolver : DisplayPropertiesAliasResolver<MetricDisplayProperties>
    {
        #region Static members

        /// <summary> The name of the unit property in the metric property set. </summary>
        private static readonly string s_unitPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.StandardUnit);

        /// <summary> The name of the user unit string property in the metric property set. </summary>
        private static readonly string s_userUnitPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UserUnit);

        /// <summary> The name of the decimal places property in the metric property set. </summary>
        private static readonly string s_decimalPlacesPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces);
        
        #endregion // Static members

        #region Overrides

        /// <summary>
        /// Runs after the ADM is set.
        /// </summary>
        protected override void OnADMSet()
        {
            // The base call goes first so the ADM is in place before the existing mappings are
            // written into it.
            base.OnADMSet();

            // As the ADM has just been set, populate its metric properties accordingly.
            foreach (var mapping in Values)
                ConfigureAdmProperties(mapping);
        }
        
        /// <summary>
        /// Runs after a new alias has been added that had not previously been defined.
        /// </summary>
        /// <param name="properties">The newly added properties.</param>
        protected override void OnAliasAdded(MetricDisplayProperties properties)
        {
            // The base handler runs before the ADM is updated; if no ADM is set yet,
            // ConfigureAdmProperties returns early and OnADMSet writes the mapping later.
            base.OnAliasAdded(properties);
            
            // As the mapping has been added after the ADM was set, update the meta data accordingly.
            ConfigureAdmProperties(properties);
        }

        #endregion // Overrides

        #region Private methods

        /// <summary>
        /// Configures the ADM's metric properties for a new <see cref="MetricDisplayProperties"/>.
        /// </summary>
        /// <param name="properties">The properties to configure.</param>
        private void ConfigureAdmProperties(MetricDisplayProperties properties)
        {
            // Ensure ADM has been set.
            if (ADM == null) return;

            // Get/create the metric's properties in the ADM
            var propertySet = ADM.MetricProperties[properties.Name];

            // Set the metric's unit properties.
            propertySet.SetPropertyValue(s_unitPropertyName, properties.Unit);

            // Only set the user unit string if none of the preset displayable unit schemes are in use.
            if (
                    properties.Name.Quantity == Quantity.None
            // Quantity is strictly speaking a property of a unit and this should define a unit...
            // However, it is much easier format a dimensionless value based on a bespoke quantity
            // Unit string  ?    Yes           No       
            //
            // Metric       Unit             UserUnit
            // US           UsUnit           None
            // UK           UkUnit           None
            // User         Quantity=None    UserUnit
            //
            // So obviously don't want to set UserUnit where UsUnit etc. is being used. Checking Quantity here.
                            )
                propertySet.SetPropertyValue(s_userUnitPropertyName, properties.UnitString);

            // Set its decimal places property.
            propertySet.SetPropertyValue(s_decimalPlacesPropertyName, properties.DecimalPlaces);
        }

        #endregion // Private methods
    }       
    
    /// <summary>
    /// Display properties for a metric.
    /// </summary>
    public class MetricDisplayProperties : DisplayProperties
    {
        #region Constructors       

        /// <summary>
        /// Creates an instance of this class by setting its attributes to the given values.
        /// </summary>
        /// <param name="alias">The data element's alias.</param>
        /// <param name="name">A user friendly name.</param>
        /// <param name="userUnit">A user defined unit string.</param>
        /// <param name="decimalPlaces">The number of decimal places to display values with.</param>
        /// <param name="valueComparer">A method for comparing values of the metric being aliased, where positive is better. Only relevant for preset tracks. If not yet known, set to <see cref="Comparer{T}.Default"/>.</param>
        /// <param name="highlightBest">Should the highlight best option should be turned on.</param>
        /// <param name="supportedUnitSchemes">The supported unit schemes. </param>
        /// <param name="customTimeFormat">The time format to use if this metric is a time and the <see cref="StandardMetricProperty.UserUnit"/> is one of the <see cref="SupportedUnitScheme.BuiltinTimeUnits"/>.</param>
        /// <param name="showUnitStringWithName">A value indicating whether the unit string should be shown with the name when the <see cref="StandardMetricProperty.UserUnit"/> is not a time or the <see cref="SupportedUnitScheme.BuiltinTimeUnits"/> are empty.</param>
        public MetricDisplayProperties(
            String alias,
            String name,
            String userUnit,
            Int32 decimalPlaces,
            IComparer<Double> valueComparer,
            Boolean highlightBest = true,
            SupportedUnitScheme supportedUnitSchemes = SupportedUnitScheme.All,
            TimeFormat? customTimeFormat = null,
            Boolean showUnitStringWithName = true)
            : base(alias, name, userUnit, decimalPlaces, System.Drawing.Color.Blue, valueComparer, highlightBest, false, supportedUnitSchemes, customTimeFormat, showUnitStringWithName)
        {
        }

        /// <summary>
        /// Creates an instance of this class by setting its attributes to the given values.
        /// </summary>
        /// <param name="alias">The data element's alias.</param>
        /// <param name="name">A user friendly name.</param>
        /// <param name="quantity">The quantity of the supplied units. <see cref="DordaVio.Quantity.None"/> to be user defined.</param>
        /// <param name="metricUnit">Metric unit to use, or matching unit for US derived from a metric unit. Required.</param>
        /// <param name="usUnit">US unit to use. Optional</param>
        /// <param name="ukUnit">UK unit to use. Optional</param>
        /// <param name="decimalPlaces">The number of decimal places to display values with.</param>
        /// <param name="valueComparer">A method for comparing values of the metric being aliased, where positive is better. Only relevant for preset tracks. If not yet known, set to <see cref="Comparer{T}.Default"/>.</param>
        /// <param name="highlightBest">Should the highlight best option should be turned on.</param>
        /// <param name="supportedUnitSchemes">The supported unit schemes. </param>
        /// <param name="customTimeFormat">The time format to use if this metric is a time and the <see cref="StandardMetricProperty.UserUnit"/> is one of the <see cref="SupportedUnitScheme.BuiltinTimeUnits"/>.</param>
        /// <param name="showUnitStringWithName">A value indicating whether the unit string should be shown with the name when the <see cref="StandardMetricProperty.UserUnit"/> is not a time or the <see cref="SupportedUnitScheme.BuiltinTimeUnits"/> are empty.</param>
        public MetricDisplayProperties(
            String alias,
            String name,
            Quantity quantity,
            Unit metricUnit,
            Unit usUnit,
            Unit ukUnit,
            Int32 decimalPlaces,
            IComparer<Double> valueComparer,
            Boolean highlightBest = true,
            SupportedUnitScheme supportedUnitSchemes = SupportedUnitScheme.All,
            TimeFormat? customTimeFormat = null,
            Boolean showUnitStringWithName = true)
            : base(alias, name, quantity, metricUnit, usUnit, ukUnit, decimalPlaces, System.Drawing.Color.Blue, valueComparer, highlightBest, false, supportedUnitSchemes, customTimeFormat, showUnitStringWithName)
        {
        }

        #endregion // Constructors       
    }
}
