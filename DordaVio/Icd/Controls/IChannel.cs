using DordaVio.Icd.ChannelSpec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Common interface to Channel data
    /// </summary>
    public interface IChannel 
    {
        /// <summary>
        /// Triggered when the consumption state changes
        /// </summary>
        event EventHandler IsConsumedChanged;

        /// <summary>
        /// The unique name of this channel.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Triggered when the Name property is changed
        /// </summary>
        event EventHandler NameChanged;

        /// <summary>
        /// The name of the channel that provides the values for this channel
        /// </summary>
        [Description("The name of the channel that provides the values for this channel")]
        string SourceName { get; set; }

        /// <summary>
        /// Triggered when the SourceName property is changed
        /// </summary>
        event EventHandler SourceNameChanged;

        /// <summary>
        /// The quantity to use when displaying this channel
        /// </summary>
        [Description("The quantity to use when displaying this channel")]
        Quantity Quantity { get; set; }

        /// <summary>
        /// Triggered when the Quantity property is changed
        /// </summary>
        event EventHandler QuantityChanged;

        /// <summary>
        /// The user defined unit to use when displaying this channel
        /// </summary>
        [Description("The user defined unit to use when displaying this channel")]
        string UserUnit { get; set; }

        /// <summary>
        /// Triggered when the UserUnit property is changed
        /// </summary>
        event EventHandler UserUnitChanged;

        /// <summary>
        /// Gets the unit to use when displaying values for this channel. This value
        /// is derived from the Quantity and UserUnit value.
        /// </summary>
        Unit Unit { get; }

        /// <summary>
        /// Triggered when the Unit is changed.
        /// </summary>
        event EventHandler UnitChanged;

        /// <summary>
        /// The color to use when displaying this channel
        /// </summary>
        [Description("The color to use when displaying this channel")]
        System.Windows.Media.Color Color { get; set; }

        /// <summary>
        /// Triggered when the Color property is changed
        /// </summary>
        event EventHandler ColorChanged;

        /// <summary>
        /// The number of decimal places to use when displaying this channel
        /// </summary>
        [Description("The number of decimal places to use when displaying this channel")]
        int DecimalPlaces { get; set; }

        /// <summary>
        /// Triggered when the DecimalPlaces property is changed
        /// </summary>
        event EventHandler DecimalPlacesChanged;

        /// <summary>
        /// The minimum display value for this channel
        /// </summary>
        [Description("The minimum display value for this channel")]
        double Minimum { get; set; }

        /// <summary>
        /// Triggered when the Minimum property is changed
        /// </summary>
        event EventHandler MinimumChanged;

        /// <summary>
        /// The maximum display value for this channel
        /// </summary>
        [Description("The maximum display value for this channel")]
        double Maximum { get; set; }

        /// <summary>
        /// Triggered when the Maximum property is changed
        /// </summary>
        event EventHandler MaximumChanged;

        /// <summary>
        /// The value that, if deceeded, causes this channel to enter the alarm state
        /// </summary>
        [Description("The value that, if deceeded, causes this channel to enter the alarm state")]
        double AlarmMinimum { get; set; }

        /// <summary>
        /// Triggered when the AlarmMinimum property is changed
        /// </summary>
        event EventHandler AlarmMinimumChanged;

        /// <summary>
        /// The value that, if exceeded, causes this channel to enter the alarm state
        /// </summary>
        [Description("The value that, if exceeded, causes this channel to enter the alarm state")]
        double AlarmMaximum { get; set; }

        /// <summary>
        /// Triggered when the AlarmMaximum property is changed
        /// </summary>
        event EventHandler AlarmMaximumChanged;

        /// <summary>
        /// The value indicating whether to use the alarm minimum and maximum values for this channel
        /// </summary>
        [Description("The value indicating whether to use the alarm minimum and maximum values for this channel")]
        bool AlarmEnabled { get; set; }

        /// <summary>
        /// Triggered when the AlarmEnabled property is changed
        /// </summary>
        event EventHandler AlarmEnabledChanged;

        /// <summary>
        /// The origin value to use for this channel
        /// </summary>
        [Description("The origin value to use for this channel")]
        double Anchor { get; set; }

        /// <summary>
        /// Triggered when the Anchor property is changed
        /// </summary>
        event EventHandler AnchorChanged;

        /// <summary>
        /// The value indicating whether to use the anchor, if false, a needle is used to display the current value of the channel
        /// </summary>
        [Description("The value indicating whether to use the anchor, if false, a needle is used to display the current value of the channel")]
        bool AnchorEnabled { get; set; }

        /// <summary>
        /// Triggered when the AnchorEnabled property is changed
        /// </summary>
        event EventHandler AnchorEnabledChanged;

        /// <summary>
        /// The set of gradient stops to use for this channel
        /// </summary>
        [Description("The set of gradient stops to use for this channel")]
        System.Collections.ObjectModel.ObservableCollection<GradientStop> Gradient { get; set; }

        /// <summary>
        /// Triggered when the Gradient property is changed
        /// </summary>
        event EventHandler GradientChanged;

        /// <summary>
        /// The value indicating whether the gradient stops should be interpolated
        /// </summary>
        [Description("The value indicating whether the gradient stops should be interpolated")]
        [DefaultValue(true)]
        bool InterpolateGradient { get; set; }

        /// <summary>
        /// Triggered when the InterpolateGradient property is changed
        /// </summary>
        event EventHandler InterpolateGradientChanged;

        /// <summary>
        /// The source for the (base) color of the ticks to use for this channel
        /// </summary>
        [Description("The source for the (base) color of the ticks to use for this channel")]
        IColorSource TickColorSource { get; }

        /// <summary>
        /// Triggered when the TickColorSource property is changed
        /// </summary>
        event EventHandler TickColorSourceChanged;

        /// <summary>
        /// The tick snap mode to use to generate ticks for this channel
        /// </summary>
        [Description("The tick snap mode")]
        TickSnapMode TickSnapMode { get; set; }

        /// <summary>
        /// Triggered when the TickSnapMode property is changed
        /// </summary>
        event EventHandler TickSnapModeChanged;

        /// <summary>
        /// The major increment to use to generate ticks for this channel
        /// </summary>
        [Description("The major increment to use to generate ticks for this channel")]
        double MajorIncrement { get; set; }

        /// <summary>
        /// Triggered when the MajorIncrement property is changed
        /// </summary>
        event EventHandler MajorIncrementChanged;

        /// <summary>
        /// The value indicating whether to display values for the major ticks
        /// </summary>
        [Description("The value indicating whether to display values for the major ticks")]
        bool ShowMajorLabels { get; set; }

        /// <summary>
        /// Triggered when the ShowMajorLabels property is changed
        /// </summary>
        event EventHandler ShowMajorLabelsChanged;

        /// <summary>
        /// The minor increment to use to generate ticks for this channel
        /// </summary>
        [Description("The minor increment to use to generate ticks for this channel")]
        double MinorIncrement { get; set; }

        /// <summary>
        /// Triggered when the MinorIncrement property is changed
        /// </summary>
        event EventHandler MinorIncrementChanged;

        /// <summary>
        /// The value indicating whether to display values for the minor ticks
        /// </summary>
        [Description("The value indicating whether to display values for the minor ticks")]
        bool ShowMinorLabels { get; set; }

        /// <summary>
        /// Triggered when the ShowMinorLabels property is changed
        /// </summary>
        event EventHandler ShowMinorLabelsChanged;

        /// <summary>
        /// The ticks to be displayed and snapped to when moving in a channel
        /// </summary>
        IEnumerable<ITick> Ticks { get; }

        /// <summary>
        /// Triggered when the Ticks property is changed
        /// </summary>
        event EventHandler TicksChanged;

        /// <summary>
        /// The precision to use when comparing values against ticks
        /// </summary>
        [Description("The precision to use when comparing values against ticks")]
        int TickPrecision { get; set; }

        /// <summary>
        /// Triggered when the TickPrecision property is changed
        /// </summary>
        event EventHandler TickPrecisionChanged;

        /// <summary>
        /// The maximum number of ticks allowed for a channel
        /// </summary>
        [Browsable(false)]
        int MaxTickCount { get; }

        /// <summary>
        /// The ProportionMode to use when spacing Tick marks over the Range list
        /// </summary>
        [Description("The ProportionMode to use when spacing Tick marks over the Range list")]
        ProportionMode ProportionMode { get; set; }

        /// <summary>
        /// Triggered when the ProportionMode property is changed
        /// </summary>
        event EventHandler ProportionModeChanged;

        /// <summary>
        /// The set of bit fields to use for this channel
        /// </summary>
        [Category("Toolset - Data")]
        [Description("The set of bit fields to use for this channel")]
        System.Collections.ObjectModel.ObservableCollection<BitField> BitFields { get; set; }

        /// <summary>
        /// Triggered when the BitFields property is changed
        /// </summary>
        event EventHandler BitFieldsChanged;

        /// <summary>
        /// The value of the channel
        /// </summary>
        double? Value { get; set; }

        /// <summary>
        /// Triggered when the Value property is changed
        /// </summary>
        event EventHandler ValueChanged;
    }
}
