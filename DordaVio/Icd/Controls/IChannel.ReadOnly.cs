using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Read-only description of one data channel for display controls. Almost every property has
    /// its own change event, which consumers subscribe to rather than polling.
    /// </summary>
    public interface IChannel
    {
        #region Properties

        #region Name

        /// <summary>
        /// Gets the display name of the channel.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }
        /// <summary>
        /// Each event here belongs to the property directly above it and carries plain EventArgs.
        /// Handlers must read the property again to get the new value.
        /// </summary>
        event EventHandler NameChanged;

        #endregion

        #region SourceName

        /// <summary>
        /// Gets the name of the GPIO, CANbus or PUMA channel of which this channel represents.
        /// </summary>
        /// <value>
        /// The name of the source.
        /// </value>
        string SourceName { get; }
        event EventHandler SourceNameChanged;

        #endregion

        #region Quantity

        /// <summary>
        /// Gets the quantitty.
        /// </summary>
        /// <value>
        /// The size of the quantity.
        /// </value>
        Quantity Quantity { get; }
        event EventHandler QuantityChanged;

        #endregion

        #region UserUnit

        /// <summary>
        /// Gets the user unit.
        /// </summary>
        /// <value>
        /// The user unit.
        /// </value>
        string UserUnit { get; }
        event EventHandler UserUnitChanged;

        #endregion

        #region Unit

        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        Unit Unit { get; }
        event EventHandler UnitChanged;

        #endregion

        #region Color

        /// <summary>
        /// Gets the color to display the channel value with.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        Color Color { get; }
        event EventHandler ColorChanged;

        #endregion

        #region DecimalPlaces

        /// <summary>
        /// The number of decimal places to display in numerical displays.
        /// </summary>
        /// <value>
        /// The decimal places.
        /// </value>
        int DecimalPlaces { get; }
        /// <summary>
        /// Used by numerical displays as the count of digits after the decimal point.
        /// </summary>
        event EventHandler DecimalPlacesChanged;

        #endregion

        #region Minimum

        /// <summary>
        /// Gets the minimum channel value.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        double Minimum { get; }
        event EventHandler MinimumChanged;

        #endregion

        #region Maximum

        /// <summary>
        /// Gets the maximum channel value.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        double Maximum { get; }
        /// <summary>
        /// Minimum and Maximum are separate values with separate events. A consumer needing both
        /// must handle either event.
        /// </summary>
        event EventHandler MaximumChanged;

        #endregion

        #region AlarmMinimum

        /// <summary>
        /// Gets the minimum alarm value.
        /// </summary>
        /// <value>
        /// The alarm minimum.
        /// </value>
        double AlarmMinimum { get; }
        event EventHandler AlarmMinimumChanged;

        #endregion

        #region AlarmMaximum

        /// <summary>
        /// Gets the maximum alarm value.
        /// </summary>
        /// <value>
        /// The alarm maximum.
        /// </value>
        double AlarmMaximum { get; }
        /// <summary>
        /// AlarmMinimum and AlarmMaximum are declared independently of AlarmEnabled. Consumers
        /// check AlarmEnabled themselves.
        /// </summary>
        event EventHandler AlarmMaximumChanged;

        #endregion

        #region AlarmEnabled

        /// <summary>
        /// Gets a value indicating whether the alarm is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if the alarm is enabled; otherwise, <c>false</c>.
        /// </value>
        bool AlarmEnabled { get; }
        event EventHandler AlarmEnabledChanged;

        #endregion

        #region Anchor

        /// <summary>
        /// Gets the anchor value.
        /// </summary>
        /// <value>
        /// The anchor.
        /// </value>
        double Anchor { get; }
        /// <summary>
        /// Anchor is paired with AnchorEnabled in the same way as the alarm limits.
        /// </summary>
        event EventHandler AnchorChanged;

        #endregion

        #region AnchorEnabled

        /// <summary>
        /// Gets a value indicating whether the anchor is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if the anchor is enabled; otherwise, <c>false</c>.
        /// </value>
        bool AnchorEnabled { get; }
        event EventHandler AnchorEnabledChanged;

        #endregion

        #region TickColorSource

        /// <summary>
        /// Gets the tick color source.
        /// </summary>
        /// <value>
        /// The tick color source.
        /// </value>
        IColorSource TickColorSource { get; }
        /// <summary>
        /// This is the IColorSource interface type, not the TickColorSource enum of the same name.
        /// </summary>
        event EventHandler TickColorSourceChanged;

        #endregion

        #region TickSnapMode

        /// <summary>
        /// Gets the tick snap mode.
        /// </summary>
        /// <value>
        /// The tick snap mode.
        /// </value>
        TickSnapMode TickSnapMode { get; }
        /// <summary>
        /// Selects how SnappedValue relates to Value: Off, Closest, Floor or Ceiling.
        /// </summary>
        event EventHandler TickSnapModeChanged;

        #endregion

        #region MajorIncrement

        /// <summary>
        /// Gets the bullet major increment.
        /// </summary>
        /// <value>
        /// The amount of increment.
        /// </value>
        double MajorIncrement { get; }
        event EventHandler MajorIncrementChanged;

        #endregion

        #region ShowMajorLabels

        /// <summary>
        /// Gets a value indicating whether showing major labels is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show major labels is enabled; otherwise, <c>false</c>.
        /// </value>
        bool ShowMajorLabels { get; }
        event EventHandler ShowMajorLabelsChanged;

        #endregion

        #region MinorIncrement

        /// <summary>
        /// Gets the bullet minor increment.
        /// </summary>
        /// <value>
        /// The amount of increment.
        /// </value>
        double MinorIncrement { get; }
        event EventHandler MinorIncrementChanged;

        #endregion

        #region ShowMinorLabels

        /// <summary>
        /// Gets a value indicating whether showing minor labels is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show minor labels is enabled; otherwise, <c>false</c>.
        /// </value>
        bool ShowMinorLabels { get; }
        event EventHandler ShowMinorLabelsChanged;

        #endregion

        #region Ticks

        /// <summary>
        /// Gets the ticks.
        /// </summary>
        /// <value>
        /// The ticks.
        /// </value>
        IEnumerable<ITick> Ticks { get; }
        /// <summary>
        /// Ticks is a plain enumerable; TicksChanged is the only signal that it has changed.
        /// </summary>
        event EventHandler TicksChanged;

        #endregion

        #region TickPrecision

        /// <summary>
        /// Gets or sets the tick precision.
        /// </summary>
        /// <value>
        /// The precision.
        /// </value>
        int TickPrecision { get; set; }
        /// <summary>
        /// TickPrecision is the only setter besides Value in this interface. MaxTickCount below has
        /// no change event.
        /// </summary>
        event EventHandler TickPrecisionChanged;

        #endregion

        /// <summary>
        /// Gets the maximum tick count.
        /// </summary>
        /// <value>
        /// The maximum tick count.
        /// </value>
        int MaxTickCount { get; }

        #region ProportionMode

        /// <summary>
        /// Gets the proportion mode.
        /// </summary>
        /// <value>
        /// The proportion mode.
        /// </value>
        ProportionMode ProportionMode { get; }
        event EventHandler ProportionModeChanged;

        #endregion

        #region Gradient

        /// <summary>
        /// Gets the gradient.
        /// </summary>
        /// <value>
        /// The gradient.
        /// </value>
        ObservableCollection<ChannelSpec.GradientStop> Gradient { get; }
        /// <summary>
        /// Gradient is an ObservableCollection with a separate GradientChanged event. Item changes
        /// and whole-collection changes can arrive by different routes.
        /// </summary>
        event EventHandler GradientChanged;

        #endregion

        #region InterpolateGradient

        /// <summary>
        /// Gets a value indicating whether to interpolate the color gradient.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the gradient is interpolated; otherwise, <c>false</c>.
        /// </value>
        bool InterpolateGradient { get; }
        event EventHandler InterpolateGradientChanged;

        #endregion

        #region BitFields

        /// <summary>
        /// Gets the bit fields.
        /// </summary>
        /// <value>
        /// The bit fields.
        /// </value>
        ObservableCollection<BitField> BitFields { get; }
        /// <summary>
        /// BitFields likewise has both collection notifications and its own event.
        /// </summary>
        event EventHandler BitFieldsChanged;

        #endregion

        #region Value

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        double? Value { get; set; }

        #endregion

        /// <summary>
        /// Gets the value snapped to ticks.
        /// </summary>
        /// <value>
        /// The snapped value.
        /// </value>
        double? SnappedValue { get; }
        /// <summary>
        /// Value and SnappedValue have no events of their own; ValueChanged is the only value event
        /// declared. Both are nullable.
        /// </summary>
        event EventHandler ValueChanged;

        #region IsConsumed

        /// <summary>
        /// Gets a value indicating whether this instance is consumed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is consumed; otherwise, <c>false</c>.
        /// </value>
        bool IsConsumed { get; }
        /// <summary>
        /// Reports whether anything currently consumes this channel.
        /// </summary>
        event EventHandler IsConsumedChanged;

        #endregion

        #endregion
    }
}
