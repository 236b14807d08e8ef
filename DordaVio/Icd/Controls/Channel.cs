using DordaVio.Icd.ChannelSpec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// A default implementation of the IChannel interface
    /// </summary>
    public class Channel : DependencyObject, IChannel
    {
        /// <summary>
        /// Default name of the source
        /// </summary>
        public const string DefaultSource = "Channel";

        /// <summary>
        /// Default quantity
        /// </summary>
        public const Quantity DefaultQuantity = Quantity.Undefined;

        /// <summary>
        /// Default user unit value
        /// </summary>
        public static string DefaultUserUnit = string.Empty;

        /// <summary>
        /// Default channel color
        /// </summary>
        public static System.Windows.Media.Color DefaultColor = System.Windows.Media.Colors.Red;

        /// <summary>
        /// Default number of decimal places value
        /// </summary>
        public const int DefaultDecimalPlaces = 0;

        /// <summary>
        /// Default minimum display value
        /// </summary>
        public const double DefaultMinimum = 0.0;

        /// <summary>
        /// Default maximum display value
        /// </summary>
        public const double DefaultMaximum = 1000.0;

        /// <summary>
        /// Default alarm minimum value
        /// </summary>
        public const double DefaultAlarmMinimum = 0.0;

        /// <summary>
        /// Default alarm maximum value
        /// </summary>
        public const double DefaultAlarmMaximum = 900.0;

        /// <summary>
        /// Default alarm enabled value
        /// </summary>
        public const bool DefaultAlarmEnabled = true;

        /// <summary>
        /// Default anchor value
        /// </summary>
        public const double DefaultAnchor = 0.0;

        /// <summary>
        /// Default anchor enabled value
        /// </summary>
        public const bool DefaultAnchorEnabled = true;

        /// <summary>
        /// Default value indicating whether to interpolate the gradient
        /// </summary>
        public const bool DefaultInterpolateGradient = false;

        /// <summary>
        /// Default tick snap mode
        /// </summary>
        public const TickSnapMode DefaultTickSnapMode = TickSnapMode.Off;

        /// <summary>
        /// Default major increment value
        /// </summary>
        public const double DefaultMajorIncrement = 0.0;

        /// <summary>
        /// Default value indicating whether to show the major tick labels
        /// </summary>
        public const bool DefaultShowMajorLabels = true;

        /// <summary>
        /// Default minor increment value
        /// </summary>
        public const double DefaultMinorIncrement = 0.0;

        /// <summary>
        /// Default value indicating whether to show minor tick labels
        /// </summary>
        public const bool DefaultShowMinorLabels = false;

        /// <summary>
        /// Default tick precision
        /// </summary>
        public const int DefaultTickPrecision = 3;

        /// <summary>
        /// Default proportion mode
        /// </summary>
        public const ProportionMode DefaultProportionMode = ProportionMode.Linear;

        /// <summary>
        /// Default maximum number of ticks
        /// </summary>
        public const int DefaultMaxTickCount = 400;

        /// <summary>
        /// Null means no value has been set. While it is null, SnappedValue also reports null,
        /// whatever m_snappedValue holds.
        /// </summary>
        private double? m_value;
        /// <summary>
        /// Holds the result of Snap for the last non-null Value. When Value goes back to null this
        /// field keeps its old number, and the SnappedValue getter hides it.
        /// </summary>
        private double m_snappedValue;
        /// <summary>
        /// Backing delegate for the custom ValueChanged accessors. It is null exactly when no
        /// handler is attached, which is what IsConsumed reports.
        /// </summary>
        private EventHandler m_valueChanged;

        /// <summary>
        /// Create a new instance of the Channel class
        /// </summary>
        public Channel()
        {
            // Property metadata defaults of a reference type are shared by every instance. So the
            // metadata default for these collections is null, and each channel gets its own
            // collections and ColorSource here. These SetValue calls do run the property
            // callbacks, but no outside handler can be subscribed yet, so no listener is told.
            SetValue(GradientProperty, new System.Collections.ObjectModel.ObservableCollection<GradientStop>());
            SetValue(BitFieldsProperty, new System.Collections.ObjectModel.ObservableCollection<BitField>());
            // From here on TickColorSource is non-null unless a caller assigns null or clears the
            // property.
            SetValue(TickColorSourceProperty, new ColorSource());

            // The Gradient and BitFields property callbacks subscribe to the collections assigned
            // above and to the items they hold.
        }

        /// <summary>
        /// The unique name of this channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string Name { get; private set; }

        /// <summary>
        /// Triggered when the Name property is changed
        /// </summary>
        public event EventHandler NameChanged;

        /// <summary>
        /// The name of the channel that provides the values for this channel
        /// </summary>
        public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(Channel), new PropertyMetadata(DefaultSource, OnSourcePropertyChanged));
        /// <summary>
        /// The name of the channel that provides the values for this channel
        /// </summary>
        [System.ComponentModel.Description("The name of the channel that provides the values for this channel")]
        public string SourceName
        {
            // The backing dependency property is registered as Source, not SourceName. Anything
            // that finds the dependency property by its registered name must use Source.
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Triggered when the SourceName property is changed
        /// </summary>
        public event EventHandler SourceNameChanged;

        /// <summary>
        /// The quantity to use when displaying this channel
        /// </summary>
        public static DependencyProperty QuantityProperty = DependencyProperty.Register(nameof(Quantity), typeof(Quantity), typeof(Channel), new PropertyMetadata(DefaultQuantity, OnQuantityPropertyChanged));
        /// <summary>
        /// The quantity to use when displaying this channel
        /// </summary>
        [System.ComponentModel.Description("The quantity to use when displaying this channel")]
        public Quantity Quantity
        {
            get { return (Quantity)GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        /// <summary>
        /// Triggered when the Quantity property is changed
        /// </summary>
        public event EventHandler QuantityChanged;

        /// <summary>
        /// The user defined unit to use when displaying this channel
        /// </summary>
        public static DependencyProperty UserUnitProperty = DependencyProperty.Register(nameof(UserUnit), typeof(string), typeof(Channel), new PropertyMetadata(DefaultUserUnit, OnUserUnitPropertyChanged));
        /// <summary>
        /// The user defined unit to use when displaying this channel
        /// </summary>
        [System.ComponentModel.Description("The user defined unit to use when displaying this channel")]
        public string UserUnit
        {
            // The registered default is whatever DefaultUserUnit held when the static fields were
            // initialised. Static initialisers run in declaration order, so DefaultUserUnit has to
            // stay declared above UserUnitProperty or the default would be null. Assigning
            // DefaultUserUnit later does not change the registered default.
            get { return (string)GetValue(UserUnitProperty); }
            set { SetValue(UserUnitProperty, value); }
        }

        /// <summary>
        /// Triggered when the UserUnit property is changed
        /// </summary>
        public event EventHandler UserUnitChanged;

        /// <summary>
        /// Gets the unit to use when displaying values for this channel. This value
        /// is derived from the Quantity and UserUnit value.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Unit Unit { get; private set; }

        /// <summary>
        /// Triggered when the Unit is changed.
        /// </summary>
        public event EventHandler UnitChanged;

        /// <summary>
        /// The color to use when displaying this channel
        /// </summary>
        public static DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(System.Windows.Media.Color), typeof(Channel), new PropertyMetadata(DefaultColor, OnColorPropertyChanged));
        /// <summary>
        /// The color to use when displaying this channel
        /// </summary>
        [System.ComponentModel.Description("The color to use when displaying this channel")]
        public System.Windows.Media.Color Color
        {
            // Color is a struct, so the metadata keeps its own copy of DefaultColor taken during
            // static initialisation. Later assignments to DefaultColor do not change the default
            // of channels.
            get { return (System.Windows.Media.Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Triggered when the Color property is changed
        /// </summary>
        public event EventHandler ColorChanged;

        /// <summary>
        /// The number of decimal places to use when displaying this channel
        /// </summary>
        public static DependencyProperty DecimalPlacesProperty = DependencyProperty.Register(nameof(DecimalPlaces), typeof(int), typeof(Channel), new PropertyMetadata(DefaultDecimalPlaces, OnDecimalPlacesPropertyChanged));
        /// <summary>
        /// The number of decimal places to use when displaying this channel
        /// </summary>
        [System.ComponentModel.Description("The number of decimal places to use when displaying this channel")]
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        /// <summary>
        /// Triggered when the DecimalPlaces property is changed
        /// </summary>
        public event EventHandler DecimalPlacesChanged;

        /// <summary>
        /// The minimum display value for this channel
        /// </summary>
        public static DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(Channel), new PropertyMetadata(DefaultMinimum, OnMinimumPropertyChanged));
        /// <summary>
        /// The minimum display value for this channel
        /// </summary>
        [System.ComponentModel.Description("The minimum display value for this channel")]
        public double Minimum
        {
            // The registered default has to be a double to match the property type, so 0.0 works
            // and 0 would not. With a mismatched type, registration throws ArgumentException and
            // the Channel type fails to initialise.
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Triggered when the Minimum property is changed
        /// </summary>
        public event EventHandler MinimumChanged;

        /// <summary>
        /// The maximum display value for this channel
        /// </summary>
        public static DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(Channel), new PropertyMetadata(DefaultMaximum, OnMaximumPropertyChanged));
        /// <summary>
        /// The maximum display value for this channel
        /// </summary>
        [System.ComponentModel.Description("The maximum display value for this channel")]
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Triggered when the Maximum property is changed
        /// </summary>
        public event EventHandler MaximumChanged;

        /// <summary>
        /// The value that, if deceeded, causes this channel to enter the alarm state
        /// </summary>
        public static DependencyProperty AlarmMinimumProperty = DependencyProperty.Register(nameof(AlarmMinimum), typeof(double), typeof(Channel), new PropertyMetadata(DefaultAlarmMinimum, OnAlarmMinimumPropertyChanged));
        /// <summary>
        /// The value that, if deceeded, causes this channel to enter the alarm state
        /// </summary>
        [System.ComponentModel.Description("The value that, if deceeded, causes this channel to enter the alarm state")]
        public double AlarmMinimum
        {
            get { return (double)GetValue(AlarmMinimumProperty); }
            set { SetValue(AlarmMinimumProperty, value); }
        }

        /// <summary>
        /// Triggered when the AlarmMinimum property is changed
        /// </summary>
        public event EventHandler AlarmMinimumChanged;

        /// <summary>
        /// The value that, if exceeded, causes this channel to enter the alarm state
        /// </summary>
        public static DependencyProperty AlarmMaximumProperty = DependencyProperty.Register(nameof(AlarmMaximum), typeof(double), typeof(Channel), new PropertyMetadata(DefaultAlarmMaximum, OnAlarmMaximumPropertyChanged));
        /// <summary>
        /// The value that, if exceeded, causes this channel to enter the alarm state
        /// </summary>
        [System.ComponentModel.Description("The value that, if exceeded, causes this channel to enter the alarm state")]
        public double AlarmMaximum
        {
            get { return (double)GetValue(AlarmMaximumProperty); }
            set { SetValue(AlarmMaximumProperty, value); }
        }

        /// <summary>
        /// Triggered when the AlarmMaximum property is changed
        /// </summary>
        public event EventHandler AlarmMaximumChanged;

        /// <summary>
        /// The value indicating whether to use the alarm minimum and maximum values for this channel
        /// </summary>
        public static DependencyProperty AlarmEnabledProperty = DependencyProperty.Register(nameof(AlarmEnabled), typeof(bool), typeof(Channel), new PropertyMetadata(DefaultAlarmEnabled, OnAlarmEnabledPropertyChanged));
        /// <summary>
        /// The value indicating whether to use the alarm minimum and maximum values for this channel
        /// </summary>
        [System.ComponentModel.Description("The value indicating whether to use the alarm minimum and maximum values for this channel")]
        public bool AlarmEnabled
        {
            get { return (bool)GetValue(AlarmEnabledProperty); }
            set { SetValue(AlarmEnabledProperty, value); }
        }

        /// <summary>
        /// Triggered when the AlarmEnabled property is changed
        /// </summary>
        public event EventHandler AlarmEnabledChanged;

        /// <summary>
        /// The origin value to use for this channel
        /// </summary>
        public static DependencyProperty AnchorProperty = DependencyProperty.Register(nameof(Anchor), typeof(double), typeof(Channel), new PropertyMetadata(DefaultAnchor, OnAnchorPropertyChanged));
        /// <summary>
        /// The origin value to use for this channel
        /// </summary>
        [System.ComponentModel.Description("The origin value to use for this channel")]
        public double Anchor
        {
            get { return (double)GetValue(AnchorProperty); }
            set { SetValue(AnchorProperty, value); }
        }

        /// <summary>
        /// Triggered when the Anchor property is changed
        /// </summary>
        public event EventHandler AnchorChanged;

        /// <summary>
        /// The value indicating whether to use the anchor, if false, a needle is used to display the current value of the channel
        /// </summary>
        public static DependencyProperty AnchorEnabledProperty = DependencyProperty.Register(nameof(AnchorEnabled), typeof(bool), typeof(Channel), new PropertyMetadata(DefaultAnchorEnabled, OnAnchorEnabledPropertyChanged));
        /// <summary>
        /// The value indicating whether to use the anchor, if false, a needle is used to display the current value of the channel
        /// </summary>
        [System.ComponentModel.Description("The value indicating whether to use the anchor, if false, a needle is used to display the current value of the channel")]
        public bool AnchorEnabled
        {
            get { return (bool)GetValue(AnchorEnabledProperty); }
            set { SetValue(AnchorEnabledProperty, value); }
        }

        /// <summary>
        /// Triggered when the AnchorEnabled property is changed
        /// </summary>
        public event EventHandler AnchorEnabledChanged;

        /// <summary>
        /// The set of gradient stops to use for this channel
        /// </summary>
        public static DependencyProperty GradientProperty = DependencyProperty.Register(nameof(Gradient), typeof(System.Collections.ObjectModel.ObservableCollection<GradientStop>), typeof(Channel), new PropertyMetadata(null, OnGradientPropertyChanged));
        /// <summary>
        /// The set of gradient stops to use for this channel
        /// </summary>
        [System.ComponentModel.Description("The set of gradient stops to use for this channel")]
        public System.Collections.ObjectModel.ObservableCollection<GradientStop> Gradient
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<GradientStop>)GetValue(GradientProperty); }
            set { SetValue(GradientProperty, value); }
        }

        /// <summary>
        /// Triggered when the Gradient property is changed
        /// </summary>
        public event EventHandler GradientChanged;

        /// <summary>
        /// Forward a gradient stop change to the current GradientChanged subscribers
        /// </summary>
        private void GradientStop_Changed(object sender, EventArgs e)
        {
            GradientChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Perform required initialization when the Gradient property changes
        /// </summary>
        /// <param name="sender">The object requesting the change</param>
        /// <param name="e">The event's arguments</param>
        private void Gradient_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // OldItems and NewItems are null for actions that carry no items, which is why both
            // are checked. A Replace fills both lists, so the outgoing stop is detached and the
            // incoming one attached in one notification. A Move lists the same stop in both, so it
            // is detached and reattached and ends with a single subscription.
            if (e.OldItems != null)
            {
                foreach(GradientStop stop in e.OldItems)
                {
                    stop.ValueChanged -= GradientStop_Changed;
                    stop.ColorChanged -= GradientStop_Changed;
                }
            }

            // This handler only rewires stop subscriptions and raises no event of its own. Adding
            // or removing a stop is not announced through GradientChanged here.
            if (e.NewItems != null)
            {
                foreach (GradientStop stop in e.NewItems)
                {
                    stop.ValueChanged += GradientStop_Changed;
                    stop.ColorChanged += GradientStop_Changed;
                }
            }
        }

        /// <summary>
        /// The value indicating whether the gradient stops should be interpolated
        /// </summary>
        public static DependencyProperty InterpolateGradientProperty = DependencyProperty.Register(nameof(InterpolateGradient), typeof(bool), typeof(Channel), new PropertyMetadata(DefaultInterpolateGradient, OnInterpolateGradientPropertyChanged));
        /// <summary>
        /// The value indicating whether the gradient stops should be interpolated
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.Description("The value indicating whether the gradient stops should be interpolated")]
        public bool InterpolateGradient
        {
            get { return (bool)GetValue(InterpolateGradientProperty); }
            set { SetValue(InterpolateGradientProperty, value); }
        }

        /// <summary>
        /// Triggered when the InterpolateGradient property is changed
        /// </summary>
        public event EventHandler InterpolateGradientChanged;

        /// <summary>
        /// The source for the (base) color of the ticks to use for this channel
        /// </summary>
        public static DependencyProperty TickColorSourceProperty = DependencyProperty.Register(nameof(TickColorSource), typeof(ColorSource), typeof(Channel), new PropertyMetadata(null, OnTickColorSourcePropertyChanged));
        /// <summary>
        /// The source for the (base) color of the ticks to use for this channel
        /// </summary>
        IColorSource IChannel.TickColorSource => TickColorSource;

        /// <summary>
        /// The interface exposes this property as a read-only IColorSource. Assigning a new source
        /// is only possible through Channel itself.
        /// </summary>
        [System.ComponentModel.Description("The source for the color of the ticks to use for this channel")]
        public ColorSource TickColorSource
        {
            // The dependency property is typed ColorSource, so WPF rejects any other IColorSource
            // implementation with an ArgumentException on SetValue.
            get { return (ColorSource)GetValue(TickColorSourceProperty); }
            set { SetValue(TickColorSourceProperty, value); }
        }

        /// <summary>
        /// Triggered when the TickColorSource property is changed
        /// </summary>
        public event EventHandler TickColorSourceChanged;

        /// <summary>
        /// The tick snap mode to use to generate ticks for this channel
        /// </summary>
        public static DependencyProperty TickSnapModeProperty = DependencyProperty.Register(nameof(TickSnapMode), typeof(TickSnapMode), typeof(Channel), new PropertyMetadata(DefaultTickSnapMode, OnTickSnapModePropertyChanged));
        /// <summary>
        /// The tick snap mode to use to generate ticks for this channel
        /// </summary>
        [System.ComponentModel.Description("The tick snap mode")]
        public TickSnapMode TickSnapMode
        {
            get { return (TickSnapMode)GetValue(TickSnapModeProperty); }
            set { SetValue(TickSnapModeProperty, value); }
        }

        /// <summary>
        /// Triggered when the TickSnapMode property is changed
        /// </summary>
        public event EventHandler TickSnapModeChanged;

        /// <summary>
        /// The major increment to use to generate ticks for this channel
        /// </summary>
        public static DependencyProperty MajorIncrementProperty = DependencyProperty.Register(nameof(MajorIncrement), typeof(double), typeof(Channel), new PropertyMetadata(DefaultMajorIncrement, OnMajorIncrementPropertyChanged));
        /// <summary>
        /// The major increment to use to generate ticks for this channel
        /// </summary>
        [System.ComponentModel.Description("The major increment to use to generate ticks for this channel")]
        public double MajorIncrement
        {
            get { return (double)GetValue(MajorIncrementProperty); }
            set { SetValue(MajorIncrementProperty, value); }
        }

        /// <summary>
        /// Triggered when the MajorIncrement property is changed
        /// </summary>
        public event EventHandler MajorIncrementChanged;

        /// <summary>
        /// The value indicating whether to display values for the major ticks
        /// </summary>
        public static DependencyProperty ShowMajorLabelsProperty = DependencyProperty.Register(nameof(ShowMajorLabels), typeof(bool), typeof(Channel), new PropertyMetadata(DefaultShowMajorLabels, OnShowMajorLabelsPropertyChanged));
        /// <summary>
        /// The value indicating whether to display values for the major ticks
        /// </summary>
        [System.ComponentModel.Description("The value indicating whether to display values for the major ticks")]
        public bool ShowMajorLabels
        {
            get { return (bool)GetValue(ShowMajorLabelsProperty); }
            set { SetValue(ShowMajorLabelsProperty, value); }
        }

        /// <summary>
        /// Triggered when the ShowMajorLabels property is changed
        /// </summary>
        public event EventHandler ShowMajorLabelsChanged;

        /// <summary>
        /// The minor increment to use to generate ticks for this channel
        /// </summary>
        public static DependencyProperty MinorIncrementProperty = DependencyProperty.Register(nameof(MinorIncrement), typeof(double), typeof(Channel), new PropertyMetadata(DefaultMinorIncrement, OnMinorIncrementPropertyChanged));
        /// <summary>
        /// The minor increment to use to generate ticks for this channel
        /// </summary>
        [System.ComponentModel.Description("The minor increment to use to generate ticks for this channel")]
        public double MinorIncrement
        {
            get { return (double)GetValue(MinorIncrementProperty); }
            set { SetValue(MinorIncrementProperty, value); }
        }

        /// <summary>
        /// Triggered when the MinorIncrement property is changed
        /// </summary>
        public event EventHandler MinorIncrementChanged;

        /// <summary>
        /// The value indicating whether to display values for the minor ticks
        /// </summary>
        public static DependencyProperty ShowMinorLabelsProperty = DependencyProperty.Register(nameof(ShowMinorLabels), typeof(bool), typeof(Channel), new PropertyMetadata(DefaultShowMinorLabels, OnShowMinorLabelsPropertyChanged));
        /// <summary>
        /// The value indicating whether to display values for the minor ticks
        /// </summary>
        [System.ComponentModel.Description("The value indicating whether to display values for the minor ticks")]
        public bool ShowMinorLabels
        {
            get { return (bool)GetValue(ShowMinorLabelsProperty); }
            set { SetValue(ShowMinorLabelsProperty, value); }
        }

        /// <summary>
        /// Triggered when the ShowMinorLabels property is changed
        /// </summary>
        public event EventHandler ShowMinorLabelsChanged;

        /// <summary>
        /// The ticks to be displayed and snapped to when moving in a channel
        /// </summary>
        public IEnumerable<ITick> Ticks => this.GetTicks();

        /// <summary>
        /// Triggered when the Ticks property is changed
        /// </summary>
        public event EventHandler TicksChanged;

        /// <summary>
        /// The precision to use when comparing values against ticks
        /// </summary>
        public static DependencyProperty TickPrecisionProperty = DependencyProperty.Register(nameof(TickPrecision), typeof(int), typeof(Channel), new PropertyMetadata(DefaultTickPrecision, OnTickPrecisionPropertyChanged));
        /// <summary>
        /// The precision to use when comparing values against ticks
        /// </summary>
        [System.ComponentModel.Description("The precision to use when comparing values against ticks")]
        public int TickPrecision
        {
            get { return (int)GetValue(TickPrecisionProperty); }
            set { SetValue(TickPrecisionProperty, value); }
        }

        /// <summary>
        /// Triggered when the TickPrecision property is changed
        /// </summary>
        public event EventHandler TickPrecisionChanged;

        /// <summary>
        /// The maximum number of ticks allowed for a channel
        /// </summary>
        public int MaxTickCount => DefaultMaxTickCount;

        /// <summary>
        /// The proportion mode to use when spacing Tick marks over the Range list
        /// </summary>
        public static DependencyProperty ProportionModeProperty = DependencyProperty.Register(nameof(ProportionMode), typeof(ProportionMode), typeof(Channel), new PropertyMetadata(DefaultProportionMode, OnProportionModePropertyChanged));
        /// <summary>
        /// The ProportionMode to use when spacing Tick marks over the Range list
        /// </summary>
        public ProportionMode ProportionMode
        {
            get { return (ProportionMode)GetValue(ProportionModeProperty); }
            set { SetValue(ProportionModeProperty, value); }
        }

        /// <summary>
        /// Triggered when the ProportionMode property is changed
        /// </summary>
        public event EventHandler ProportionModeChanged;

        /// <summary>
        /// The set of bit fields to use for this channel
        /// </summary>
        public static DependencyProperty BitFieldsProperty = DependencyProperty.Register(nameof(BitFields), typeof(System.Collections.ObjectModel.ObservableCollection<BitField>), typeof(Channel), new PropertyMetadata(null, OnBitFieldsPropertyChanged));
        /// <summary>
        /// The set of bit fields to use for this channel
        /// </summary>
        [System.ComponentModel.Category("Toolset - Data")]
        [System.ComponentModel.Description("The set of bit fields to use for this channel")]
        public System.Collections.ObjectModel.ObservableCollection<BitField> BitFields
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<BitField>)GetValue(BitFieldsProperty); }
            set { SetValue(BitFieldsProperty, value); }
        }

        /// <summary>
        /// Perform required initialization when the BitFields property changes
        /// </summary>
        /// <param name="sender">The object requesting the change</param>
        /// <param name="e">The event's arguments</param>
        private void DefaultBitFields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Same rewiring as for gradient stops, applied to the six BitField change events used
            // here. This handler raises nothing itself, so adding or removing a bit field is not
            // reported through BitFieldsChanged here.
            if (e.OldItems != null)
            {
                foreach (BitField bitField in e.OldItems)
                {
                    bitField.BitFieldNameChanged -= BitField_Changed;
                    bitField.AbbrChanged -= BitField_Changed;
                    bitField.BitmaskChanged -= BitField_Changed;
                    bitField.DefaultColorChanged -= BitField_Changed;
                    bitField.DefaultTextChanged -= BitField_Changed;
                    bitField.EntriesChanged -= BitField_Changed;
                }
            }

            // For a Replace the old field is detached before the new one is attached. For a Move
            // the same field appears in both lists and keeps one subscription.
            if (e.NewItems != null)
            {
                foreach (BitField bitField in e.NewItems)
                {
                    bitField.BitFieldNameChanged += BitField_Changed;
                    bitField.AbbrChanged += BitField_Changed;
                    bitField.BitmaskChanged += BitField_Changed;
                    bitField.DefaultColorChanged += BitField_Changed;
                    bitField.DefaultTextChanged += BitField_Changed;
                    bitField.EntriesChanged += BitField_Changed;
                }
            }
        }

        /// <summary>
        /// Triggered when the BitFields property is changed
        /// </summary>
        public event EventHandler BitFieldsChanged;

        /// <summary>
        /// Forward a bit field change to the current BitFieldsChanged subscribers
        /// </summary>
        private void BitField_Changed(object sender, EventArgs e)
        {
            BitFieldsChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// The value of the channel
        /// </summary>
        public double? Value
        {
            get
            {
                return m_value.HasValue ? m_value : null;
            }
            set
            {
                // Value is a plain field, not a dependency property, so the change check is done
                // here with lifted nullable comparison. Null equals null, and null differs from
                // any number. NaN never equals itself, so assigning NaN again raises ValueChanged
                // every time, unlike the dependency properties, where WPF's Equals check treats
                // NaN as unchanged.
                if (value != m_value)
                {
                    m_value = value;
                    // When the new value is null, m_snappedValue is left alone and SnappedValue
                    // returns null instead.
                    if (value.HasValue)
                    {
                        // Snapping happens only when Value changes. Changing tick settings
                        // afterwards does not recompute m_snappedValue until Value is set to a
                        // different number.
                        m_snappedValue = this.Snap(value.Value);
                    }

                    // Raised after both fields are updated, so handlers read a matching Value and
                    // SnappedValue.
                    OnValueChanged();
                }
            }
        }

        /// <summary>
        /// The snappped value of this channel
        /// </summary>
        public double? SnappedValue
        {
            get
            {
                // Returns null, not the leftover snapped number, once Value has been set back to
                // null.
                return m_value.HasValue ? m_snappedValue : m_value;
            }
        }

        /// <summary>
        /// Trigger the ValueChanged event
        /// </summary>
        private void OnValueChanged()
        {
            // An event with custom add and remove accessors cannot be invoked by name, so the
            // backing delegate is invoked directly. Raising the event never changes IsConsumed.
            m_valueChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Indicates whether there are any observers attached to the object
        /// </summary>
        public bool IsConsumed => m_valueChanged != null;

        /// <summary>
        /// Triggered when the consumption state changes
        /// </summary>
        public event EventHandler IsConsumedChanged;


        /// <summary>
        /// Triggered when the Value property is changed
        /// </summary>
        public event EventHandler ValueChanged
        {
            add
            {
                // The previous state is read before the add, so only the handler that takes the
                // list from empty raises IsConsumedChanged. Further handlers, including a second
                // copy of one already attached, do not.
                var isBound = m_valueChanged != null;
                m_valueChanged += value;

                if (!isBound)
                {
                    // Raised after the handler is stored, so a listener that reads IsConsumed sees
                    // true.
                    IsConsumedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            remove
            {
                // Removing a delegate takes out one occurrence. A handler added twice keeps the
                // channel consumed until both copies are removed.
                m_valueChanged -= value;

                if(m_valueChanged == null)
                {
                    // Raised after the removal, so IsConsumed already reads false when listeners
                    // check it.
                    IsConsumedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Triggerd when the Source property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnSourceChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the SourceChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnSourceChanged(EventArgs args)
        {
            // WPF calls the property callback only when the effective value changes. Value types
            // and strings are compared with Equals, other types by reference. Assigning the
            // current value therefore raises no event. The static callbacks pass EventArgs.Empty,
            // so old and new values do not reach subscribers.
            SourceNameChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the Quantity property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnQuantityPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnQuantityChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the QuantityChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnQuantityChanged(EventArgs args)
        {
            QuantityChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the UserUnit property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnUserUnitPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnUserUnitChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the UserUnitChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnUserUnitChanged(EventArgs args)
        {
            UserUnitChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the Color property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnColorChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the ColorChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnColorChanged(EventArgs args)
        {
            ColorChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the DecimalPlaces property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnDecimalPlacesPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnDecimalPlacesChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the DecimalPlacesChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnDecimalPlacesChanged(EventArgs args)
        {
            DecimalPlacesChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the Minimum property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnMinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnMinimumChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the MinimumChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnMinimumChanged(EventArgs args)
        {
            // MinimumChanged is raised before the ValueChanged below, so ValueChanged handlers
            // already see the new Minimum.
            MinimumChanged?.Invoke(this, args);

            // The computed value can change when these ranges change.
            // The actual value does not have to change however.
            if (!m_value.HasValue)
            {
                // ValueChanged is raised here although Value stays null. SnappedValue still
                // reports null, and IsConsumed does not change.
                OnValueChanged();
            }
        }


        /// <summary>
        /// Triggerd when the Maximum property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnMaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnMaximumChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the MaximumChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnMaximumChanged(EventArgs args)
        {
            MaximumChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the AlarmMinimum property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnAlarmMinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnAlarmMinimumChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the AlarmMinimumChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnAlarmMinimumChanged(EventArgs args)
        {
            AlarmMinimumChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the AlarmMaximum property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnAlarmMaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnAlarmMaximumChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the AlarmMaximumChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnAlarmMaximumChanged(EventArgs args)
        {
            AlarmMaximumChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the AlarmEnabled property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnAlarmEnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnAlarmEnabledChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the AlarmEnabledChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnAlarmEnabledChanged(EventArgs args)
        {
            AlarmEnabledChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the Anchor property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnAnchorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnAnchorChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the AnchorChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnAnchorChanged(EventArgs args)
        {
            AnchorChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the AnchorEnabled property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnAnchorEnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnAnchorEnabledChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the AnchorEnabledChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnAnchorEnabledChanged(EventArgs args)
        {
            AnchorEnabledChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the Gradient property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnGradientPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var channel = (Channel)obj;
            Rewire<GradientStop>(args, channel.Gradient_CollectionChanged);
            channel.OnGradientChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Moves a collection handler from the old collection of a property change to the new one,
        /// passing it the old items as removed and the new items as added
        /// </summary>
        /// <param name="args">The property change's arguments</param>
        /// <param name="handler">The collection handler</param>
        private static void Rewire<T>(DependencyPropertyChangedEventArgs args, System.Collections.Specialized.NotifyCollectionChangedEventHandler handler)
        {
            var oldItems = args.OldValue as System.Collections.ObjectModel.ObservableCollection<T>;
            if (oldItems != null)
            {
                oldItems.CollectionChanged -= handler;
                handler(oldItems, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, oldItems.ToList()));
            }
            var newItems = args.NewValue as System.Collections.ObjectModel.ObservableCollection<T>;
            if (newItems != null)
            {
                newItems.CollectionChanged += handler;
                handler(newItems, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, newItems.ToList()));
            }
        }

        /// <summary>
        /// Trigger the GradientChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnGradientChanged(EventArgs args)
        {
            // Raised when the collection instance is replaced, not when its items change. The
            // assignment in the constructor also lands here, before anyone can be subscribed.
            GradientChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the InterpolateGradient property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnInterpolateGradientPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnInterpolateGradientChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the InterpolateGradientChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnInterpolateGradientChanged(EventArgs args)
        {
            InterpolateGradientChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the TickColorSource property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnTickColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnTickColorSourceChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the TickColorSourceChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnTickColorSourceChanged(EventArgs args)
        {
            // Replacing the ColorSource instance is what reaches this callback. Nothing in this
            // class listens to changes inside the ColorSource.
            TickColorSourceChanged?.Invoke(this, args);
            // Ticks holds no state in this class, since each read calls GetTicks. TicksChanged
            // tells readers to read Ticks again, and it follows the setting's own event so that
            // handlers see the new setting first.
            TicksChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the TickSnapMode property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnTickSnapModePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnTickSnapModeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the TickSnapModeChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnTickSnapModeChanged(EventArgs args)
        {
            TickSnapModeChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the MajorIncrement property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnMajorIncrementPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnMajorIncrementChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the MajorIncrementChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnMajorIncrementChanged(EventArgs args)
        {
            MajorIncrementChanged?.Invoke(this, args);
            // Raised after MajorIncrementChanged so readers of Ticks are told to read again once
            // the new increment is in place.
            TicksChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the ShowMajorLabels property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnShowMajorLabelsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnShowMajorLabelsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the ShowMajorLabelsChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnShowMajorLabelsChanged(EventArgs args)
        {
            ShowMajorLabelsChanged?.Invoke(this, args);
            // Raised after ShowMajorLabelsChanged so readers of Ticks are told to read again.
            TicksChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the MinorIncrement property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnMinorIncrementPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnMinorIncrementChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the MinorIncrementChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnMinorIncrementChanged(EventArgs args)
        {
            MinorIncrementChanged?.Invoke(this, args);
            // Raised after MinorIncrementChanged so readers of Ticks are told to read again once
            // the new increment is in place.
            TicksChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the ShowMinorLabels property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnShowMinorLabelsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnShowMinorLabelsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the ShowMinorLabelsChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnShowMinorLabelsChanged(EventArgs args)
        {
            ShowMinorLabelsChanged?.Invoke(this, args);
            // Raised after ShowMinorLabelsChanged so readers of Ticks are told to read again.
            TicksChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Triggerd when the TickPrecision property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnTickPrecisionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnTickPrecisionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the TickPrecisionChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnTickPrecisionChanged(EventArgs args)
        {
            TickPrecisionChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the ProportionMode property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnProportionModePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Channel)obj).OnProportionModeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the ProportionModeChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnProportionModeChanged(EventArgs args)
        {
            ProportionModeChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Triggerd when the BitFields property is changed
        /// </summary>
        /// <param name="obj">The object requesting the change</param>
        /// <param name="args">The event's arguments</param>
        private static void OnBitFieldsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var channel = (Channel)obj;
            Rewire<BitField>(args, channel.DefaultBitFields_CollectionChanged);
            channel.OnBitFieldsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Trigger the BitFieldsChanged event
        /// </summary>
        /// <param name="args">The event's arguments</param>
        private void OnBitFieldsChanged(EventArgs args)
        {
            // Raised when the BitFields collection instance is replaced. The constructor's
            // assignment also lands here, before anyone can be subscribed.
            BitFieldsChanged?.Invoke(this, args);
        }
    }
}
