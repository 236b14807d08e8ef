/*
 * Applies channel alias display settings to the current ADM. When ADM is set, it takes ADM's
 * CommonChannels and reapplies every stored alias; aliases added later are applied immediately.
 * Applying an alias does two independent things. It maps seven fixed alias strings onto
 * CommonChannels slots, and it writes colour, unit, decimal places and an optional display range
 * into that channel's property set. Clearing ADM drops the CommonChannels reference, and both
 * steps are skipped while their targets are null.
 */
using DordaVio;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox
{
    public class ChannelAliasResolver:DisplayPropertiesAliasResolver<ChannelDisplayProperties>
    {
        public ChannelAliasResolver()
        {
        }

        /// <summary>
        /// The base call runs first, then ADM's CommonChannels is captured before the stored
        /// aliases are applied.
        /// </summary>
        protected override void OnADMSet()
        {
            base.OnADMSet();

            m_commonChannels = ADM.CommonChannels;
   
            // Aliases that were added before an ADM existed get their settings applied here.
            foreach(ChannelDisplayProperties properties in Values)
            {
                ConfigureAdmProperties(properties);
            }
        }

        protected override void OnADMCleared()
        {
            base.OnADMCleared();

            // Nulling this stops later aliases from writing into the previous model's common
            // channels.
            m_commonChannels = null;
        }

        protected override void OnAliasAdded(ChannelDisplayProperties properties)
        {
            base.OnAliasAdded(properties);

            ConfigureAdmProperties(properties);
        }

        private void ConfigureAdmProperties(ChannelDisplayProperties properties)
        {
            if(m_commonChannels != null)
            {
                // The match is exact and case-sensitive. For example, alias "Speed" on channel X
                // sets CommonChannels.Speed to X. Any other alias leaves CommonChannels unchanged.
                switch(properties.Alias)
                {
                    case s_altitude:
                        m_commonChannels.Altitude = properties.Name;
                        break;
                    case s_correctedDistance:
                        m_commonChannels.CorrectedDistance = properties.Name;
                        break;
                    case s_distance:
                        m_commonChannels.Distance = properties.Name;
                        break;
                    case s_latitude:
                        m_commonChannels.Latitude = properties.Name;
                        break;
                    case s_longitude:
                        m_commonChannels.Longitude = properties.Name;
                        break;
                    case s_mapPositionD:
                        m_commonChannels.MapPositionD = properties.Name;
                        break;
                    case s_speed:
                        m_commonChannels.Speed = properties.Name;
                        break;
                }
            }

            if (ADM != null)
            {
                // Channel properties       
                PropertySet propertySet = ADM.ChannelProperties[properties.Name];
                propertySet.SetPropertyValue(s_colorPropertyName, properties.Color);
                propertySet.SetPropertyValue(s_unitPropertyName, properties.Unit);

                // Need to label in custom units
                if (properties.Name.Quantity == Quantity.Unknown)
                {
                    propertySet.SetPropertyValue(s_userUnitPropertyName, properties.UnitString);
                }

                propertySet.SetPropertyValue(s_decimalPlacesPropertyName, properties.DecimalPlaces);

                // Without a display range, the autoscale and min/max properties are not touched.
                if (properties.DisplayRange != null)
                {
                    SetDisplayLimits(propertySet, properties.DisplayRange.Minimum, properties.DisplayRange.Maximum);
                }
            }
        }

        /// <summary>
        /// Turns autoscale off, then writes the fixed limits. For example, a range of 0 to 300
        /// stores minimum 0 and maximum 300.
        /// </summary>
        private static void SetDisplayLimits(PropertySet propertySet, double minimum, double maximum)
        {
            propertySet.SetPropertyValue(s_autoscalePropertyName, false);
            propertySet.SetPropertyValue(s_displayMinimumPropertyName, minimum);
            propertySet.SetPropertyValue(s_displayMaximumPropertyName, maximum);
        }

        /// <summary>
        /// Standard property display names are looked up once per type. They serve as the keys for
        /// SetPropertyValue.
        /// </summary>
        private static readonly string s_autoscalePropertyName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Autoscale);
        private static readonly string s_colorPropertyName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Color);
        private static readonly string s_decimalPlacesPropertyName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DecimalPlaces);
        private static readonly string s_displayMaximumPropertyName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DisplayMaximum);
        private static readonly string s_displayMinimumPropertyName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DisplayMinimum);
        private static readonly string s_unitPropertyName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Units);
        private static readonly string s_userUnitPropertyName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.UserUnits);

        /// <summary>
        /// These alias strings must match ChannelDisplayProperties.Alias exactly to fill a
        /// CommonChannels slot.
        /// </summary>
        private const string s_altitude = "Altitude";
        private const string s_correctedDistance = "Corrected Distance";
        private const string s_distance = "Distance";
        private const string s_latitude = "Latitude";
        private const string s_longitude = "Longitude";
        private const string s_mapPositionD = "Map Position D";
        private const string s_speed = "Speed";

        /// <summary>
        /// Non-null only between OnADMSet and OnADMCleared.
        /// </summary>
        private CommonChannels m_commonChannels;
    }
}
