/*
 * Declares an attribute that attaches fixed display settings to a class, method or field: a named
 * color, whether a default color applies instead, a minimum and maximum display value, and an
 * autoscale flag, all set once through the constructor and exposed read-only.
 */
using System;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
    /// <summary>
    /// A target can carry only one instance, and subclasses inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class ChannelDisplayPropertiesAttribute : Attribute
    {
        public ChannelDisplayPropertiesAttribute(KnownColor color, bool useDefaultColor, double displayMinimum, double displayMaximum, bool autoscale)
        {
            Color = color;
            UseDefaultColor = useDefaultColor;
            DisplayMinimum = displayMinimum;
            DisplayMaximum = displayMaximum;
            Autoscale = autoscale;
        }

        public KnownColor Color { get; }

        public bool UseDefaultColor { get; }

        // ReSharper disable once InconsistentNaming
        public double DisplayMinimum { get; }

        // ReSharper disable once InconsistentNaming
        public double DisplayMaximum { get; }

        public bool Autoscale { get; }
    }
}
