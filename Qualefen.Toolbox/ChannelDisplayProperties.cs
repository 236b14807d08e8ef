/*
 * Concrete DisplayProperties for channels that only forwards to the two base constructors. Neither
 * constructor exposes supportedUnitSchemes or customTimeFormat, so every instance keeps the base
 * defaults: SupportedUnitScheme.All and no custom time format.
 */
#region Using directives

using DordaVio;
using DordaVio.DataAnalysis;
using System;
using System.Collections.Generic;
using System.Drawing;

#endregion

namespace Qualefen.Toolbox {
    public class ChannelDisplayProperties : DisplayProperties {


        /// <summary>
        /// Free-text unit form. The later arguments are passed by name because the base signature
        /// has the two unexposed parameters before showUnitStringWithName.
        /// </summary>
        public ChannelDisplayProperties(string alias, string name, string userUnit
            , int decimalPlaces, Color color, IComparer<double> valueComparer = null, bool highlightBest = true
            , bool valuesAreDeltas = false, bool showUnitStringWithName = true, Range displayRange = null, Range metricDisplayRange = null, Range usDisplayRange = null, Range ukDisplayRange = null) :
            base(alias, name, userUnit, decimalPlaces, color, valueComparer, highlightBest, valuesAreDeltas, showUnitStringWithName:showUnitStringWithName, displayRange: displayRange, 
            metricDisplayRange: metricDisplayRange, usDisplayRange: usDisplayRange, ukDisplayRange: ukDisplayRange) { }

        /// <summary>
        /// Quantity-based form, so UnitString can come from the units database for the scheme in
        /// use.
        /// </summary>
        public ChannelDisplayProperties(string alias, string name, Quantity quantity, Unit metricUnit, Unit usUnit, Unit ukUnit, int decimalPlaces, Color color,
            IComparer<double> valueComparer = null, bool highlightBest = true, bool valuesAreDeltas = false, bool showUnitStringWithName = true, 
            Range displayRange = null, Range metricDisplayRange = null, Range usDisplayRange = null, Range ukDisplayRange = null) :
            base(alias, name, quantity, metricUnit, usUnit, ukUnit, decimalPlaces, color, valueComparer, highlightBest, valuesAreDeltas, showUnitStringWithName: showUnitStringWithName, 
            displayRange: displayRange, metricDisplayRange: metricDisplayRange, usDisplayRange: usDisplayRange, ukDisplayRange: ukDisplayRange) { }

        

    }
}
