/*
 * Draws a WPF dial gauge on a fixed 300-unit square layout centred on (150,150): a needle, tick
 * marks, tick labels, a text label, an optional arc that follows the needle and optional arcs over
 * the alarm ranges, all scaled to the control's size. LoadSetup picks the channel from
 * DesignChannel in design mode or ActiveChannel at run time and hands it to the private Channel
 * setter, which subscribes to its events. Those events then drive UpdateFromSource, CreateTicks,
 * UpdateValue and the arc builders. OnLoaded sets m_loaded and builds everything once, and many
 * handlers do nothing until that flag is set. Each colour is a stored colour, optionally passed
 * through a colour source, and is pushed onto named elements with SetCurrentValue;
 * DependencyProperty.UnsetValue hands the property back to the element's style.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Interaction logic for DialControl.xaml
    /// </summary>
    public partial class DialControl : BaseDashControl, IChannelConsumer, IFlashingControl
    {
        /// <summary>
        /// Centre of the 300-unit layout square. The radial gradient brushes of the needle arc and
        /// the alarm arcs are centred here, so their gradient offsets are fractions of s_dialRadius
        /// measured from this point.
        /// </summary>
        private static readonly Point s_centerPoint = new Point(150, 150);

        #region Public fields

        public static readonly Color DefaultAlarmColor = Colors.Red;
        public static readonly Color DefaultBackgroundColor = Colors.Black;
        public static readonly Color DefaultLabelColor = Colors.White;
        public static readonly Color DefaultNeedleColor = Colors.Red;
        /// <summary>
        /// Default label box in layout units: left 70, top 100, 160 wide and 50 high. The box spans
        /// x 70 to 230, so it is centred horizontally on the dial centre at 150.
        /// </summary>
        public static readonly Rect DefaultLabelRect = new Rect(70, 100, 160, 50);
        public static readonly Color DefaultTickColor = Colors.White;

        #endregion

        #region Default static fields

        public const bool DefaultShowBackground = true;

        /// <summary>
        /// Provides a default for the display mode
        /// </summary>
        public const DialMode DefaultMode = DialMode.Circle;

        /// <summary>
        /// Provides a default setting for <see cref="RotateLabels"/>
        /// </summary>
        public const bool DefaultRotateLabels = false;

        /// <summary>
        /// Provides a default setting for <see cref="ShowName"/>
        /// </summary>
        public const bool DefaultShowName = true;

        /// <summary>
        /// Provides a default setting for <see cref="ShowUnit"/>
        /// </summary>
        public const bool DefaultShowUnit = false;

        /// <summary>
        /// Provides a default setting for <see cref="OuterTickRadius"/>
        /// </summary>
        public const double DefaultOuterTickRadius = 132.5;

        /// <summary>
        /// Provides a default setting for <see cref="TickLabelRadius"/>
        /// </summary>
        public const double DefaultTickLabelRadius = 105;

        /// <summary>
        /// Provides a default setting for <see cref="OuterNeedleRadius"/>
        /// </summary>
        public const double DefaultOuterNeedleRadius = 141.25;

        /// <summary>
        /// Provides a default setting for <see cref="NeedleLength"/>
        /// </summary>
        public const double DefaultNeedleLength = 137.5;

        /// <summary>
        /// Provides a default setting for <see cref="OuterNeedleWidth"/>
        /// </summary>
        public const double DefaultOuterNeedleWidth = 6;

        /// <summary>
        /// Provides a default setting for <see cref="InnerNeedleWidth"/>
        /// </summary>
        public const double DefaultInnerNeedleWidth = 6;

        /// <summary>
        /// LabelText setting based on the original Channel.GetDisplayName output
        /// </summary>
        public const string DefaultLabelFormat = "$name$";

        /// <summary>
        /// Provides a default setting for <see cref="LabelFontSize"/>
        /// </summary>
        public const double DefaultLabelFontSize = 12.0;

        /// <summary>
        /// Provides a default setting for <see cref="LabelTextAlignment"/>
        /// </summary>
        public const TextAlignment DefaultLabelTextAlignment = TextAlignment.Center;

        /// <summary>
        /// Provides a default setting for <see cref="LabelTextWrapping"/>
        /// </summary>
        public const TextWrapping DefaultLabelTextWrapping = TextWrapping.Wrap;

        /// <summary>
        /// Default angle, in degrees, for the channel's minimum value. An angle of 0 points
        /// straight up and positive angles turn clockwise, so -180 points straight down.
        /// </summary>
        public const double DefaultMinAngle = -180;

        /// <summary>
        /// Default angle for the maximum value: 90 points right. With the default of -180 the dial
        /// sweeps 270 degrees clockwise from the bottom, through the left and the top, to the
        /// right. The half-moon clamp in the MaxAngle getter also uses this value.
        /// </summary>
        public const double DefaultMaxAngle = 90;

        public const bool DefaultShowAlarmArcs = false;

        public const bool DefaultShowNeedleArc = false;

        /// <summary>
        /// Tick labels on minor ticks use this fraction of LabelFontSize. For example, a 12.0 label
        /// size gives minor tick labels a size of 9.6.
        /// </summary>
        private const double MinorTickFontSizeScale = 0.8;

        /// <summary>
        /// Multiplies degrees to get radians for Math.Sin and Math.Cos; 90 degrees becomes about
        /// 1.5708.
        /// </summary>
        private const double s_degreesToRadians = Math.PI / 180;

        /// <summary>
        /// Half of the 300-unit layout square. GetPointOnArc places arc end points on a circle of
        /// this radius, and the gradient stops divide tick radii by it to get offsets from 0 to 1.
        /// </summary>
        private const double s_dialRadius = 150;

        #endregion

        #region Dependency properties

        /// <summary>
        /// The channel the control shows at run time. It shares its change callback with
        /// DesignChannel, and both only take effect after the control has loaded.
        /// </summary>
        public static DependencyProperty ActiveChannelProperty =
            DependencyProperty.Register("ActiveChannel", typeof(IChannel),
                typeof(DialControl), new PropertyMetadata(null, OnChannelPropertyChanged));

        public static DependencyProperty AlarmColorProperty = DependencyProperty.Register(
            "AlarmColor", typeof(Color), typeof(DialControl), 
            new PropertyMetadata(DefaultAlarmColor, OnAlarmColorPropertyChanged));

        public static DependencyProperty AlarmColorSourceProperty = DependencyProperty.Register(
            "AlarmColorSource", typeof(ColorSource), typeof(DialControl),
            new PropertyMetadata(null, OnAlarmColorSourcePropertyChanged));

        public static DependencyProperty BackgroundSourceProperty = DependencyProperty.Register(
            "BackgroundSource", typeof(ColorSource), typeof(DialControl),
            new PropertyMetadata(null, OnBackgroundSourcePropertyChanged));

        public static DependencyProperty CircleBorderEllipseStyleProperty =
            DependencyProperty.Register("CircleBorderEllipseStyle", typeof(Style),
            typeof(DialControl),
            new PropertyMetadata(null, OnCircleBorderEllipseStylePropertyChanged));

        public static DependencyProperty CircleFillEllipseStyleProperty =
            DependencyProperty.Register("CircleFillEllipseStyle", typeof(Style),
            typeof(DialControl),
            new PropertyMetadata(null, OnCircleFillEllipseStylePropertyChanged));

        public static DependencyProperty CustomContentProperty = DependencyProperty.Register(
            "CustomContent", typeof(UIElement), typeof(DialControl),
            new PropertyMetadata(null, OnCustomContentChanged));

        /// <summary>
        /// Design-mode needle definition. CustomXamlReader.Load reads it only when
        /// DesignTimeHelpers.IsInDesignMode is true; at run time CustomNeedleXaml is used instead.
        /// </summary>
        public static DependencyProperty CustomNeedleProperty = DependencyProperty.Register(
            "CustomNeedle", typeof(string), typeof(DialControl),
            new PropertyMetadata("", OnCustomNeedlePropertyChanged));

        /// <summary>
        /// Run-time needle definition, parsed with CustomXamlReader.Parse only outside design mode.
        /// A null parse result puts the built-in pivot and needle back.
        /// </summary>
        public static DependencyProperty CustomNeedleXamlProperty =
            DependencyProperty.Register("CustomNeedleXaml", typeof(string),
            typeof(DialControl),
            new PropertyMetadata(string.Empty, OnCustomNeedleXamlPropertyChanged));

        public static System.Windows.DependencyProperty DescriptionProperty = System.Windows.DependencyProperty.Register(
            "Description", typeof(string), typeof(DialControl),
            new System.Windows.PropertyMetadata(string.Empty, OnDescriptionPropertyChanged));

        public static DependencyProperty DesignChannelProperty =
            DependencyProperty.Register("DesignChannel", typeof(Channel),
                typeof(DialControl), new PropertyMetadata(null, OnChannelPropertyChanged));

        public static DependencyProperty DialImageProperty = DependencyProperty.Register(
            "DialImage", typeof(Image), typeof(DialControl),
            new PropertyMetadata(null, OnDialImagePropertyChanged));

        public static DependencyProperty HalfMoonUpperBorderPathStyleProperty =
            DependencyProperty.Register("HalfMoonUpperBorderPathStyle", typeof(Style),
                typeof(DialControl),
                new PropertyMetadata(null, OnHalfMoonUpperBorderPathStylePropertyChanged));

        public static DependencyProperty HalfMoonUpperFillPathStyleProperty =
            DependencyProperty.Register("HalfMoonUpperFillPathStyle", typeof(Style),
                typeof(DialControl),
                new PropertyMetadata(null, OnHalfMoonUpperFillPathStylePropertyChanged));

        /// <summary>
        /// The default 6.0 here matches DefaultInnerNeedleWidth. Any change to this width only
        /// rebuilds the needle polygon, and only after the control has loaded.
        /// </summary>
        public static DependencyProperty InnerNeedleWidthProperty = DependencyProperty.Register(
            "InnerNeedleWidth", typeof(double), typeof(DialControl),
            new PropertyMetadata(6.0, OnNeedleLayoutPropertyChanged));

        public static DependencyProperty LabelColorProperty = DependencyProperty.Register(
            "LabelColor", typeof(Color), typeof(DialControl),
            new PropertyMetadata(DefaultLabelColor, OnLabelColorPropertyChanged));

        public static DependencyProperty LabelColorSourceProperty = DependencyProperty.Register(
            "LabelColorSource", typeof(ColorSource), typeof(DialControl),
            new PropertyMetadata(null, OnLabelColorSourcePropertyChanged));

        public static DependencyProperty LabelFormatProperty = DependencyProperty.Register(
            "LabelFormat", typeof(string), typeof(DialControl),
            new PropertyMetadata(DefaultLabelFormat, OnLabelFormatPropertyChanged));

        public static DependencyProperty LabelFontSizeProperty = DependencyProperty.Register(
            "LabelFontSize", typeof(double), typeof(DialControl),
            new PropertyMetadata(DefaultLabelFontSize, OnLabelFontSizePropertyChanged));

        /// <summary>
        /// Used in place of LabelFontSize only while UseLabelFontSizeOverride is true, and that
        /// switch is applied in the LabelFontSize getter.
        /// </summary>
        public static DependencyProperty LabelFontSizeOverrideProperty = DependencyProperty.Register(
            "LabelFontSizeOverride", typeof(double), typeof(DialControl),
            new PropertyMetadata(DefaultLabelFontSize, OnLabelFontSizeOverridePropertyChanged));

        public static DependencyProperty LabelPositionProperty = DependencyProperty.Register(
            "LabelPosition", typeof(Rect), typeof(DialControl),
            new PropertyMetadata(DefaultLabelRect, OnLabelPositionPropertyChanged));

        public static DependencyProperty LabelTextAlignmentProperty = DependencyProperty.Register(
            "LabelTextAlignment", typeof(TextAlignment), typeof(DialControl),
            new PropertyMetadata(TextAlignment.Center, OnLabelTextAlignmentPropertyChanged));

        public static DependencyProperty LabelTextBlockStyleProperty = DependencyProperty.Register(
            "LabelTextBlockStyle", typeof(System.Windows.Style), typeof(DialControl),
            new PropertyMetadata(null, OnLabelTextBlockStylePropertyChanged));

        public static DependencyProperty LabelTextWrappingProperty = DependencyProperty.Register(
            "LabelTextWrapping", typeof(TextWrapping), typeof(DialControl),
            new PropertyMetadata(TextWrapping.Wrap, OnLabelTextWrappingPropertyChanged));

        public static DependencyProperty MajorTickRectangleStyleProperty =
            DependencyProperty.Register("MajorTickRectangleStyle", typeof(Style), typeof(DialControl),
                new PropertyMetadata(null, OnMajorTickRectangleStylePropertyChanged));

        /// <summary>
        /// Changing either angle limit rebuilds the alarm arcs, the needle arc, the ticks and the
        /// needle angle through OnTickPropertyChanged.
        /// </summary>
        public static DependencyProperty MaxAngleProperty = DependencyProperty.Register(
            "MaxAngle", typeof(double), typeof(DialControl),
            new PropertyMetadata(DefaultMaxAngle, OnTickPropertyChanged));

        public static DependencyProperty MinAngleProperty = DependencyProperty.Register(
            "MinAngle", typeof(double), typeof(DialControl),
            new PropertyMetadata(DefaultMinAngle, OnTickPropertyChanged));

        public static DependencyProperty MinorTickRectangleStyleProperty =
            DependencyProperty.Register("MinorTickRectangleStyle", typeof(Style), typeof(DialControl),
                new PropertyMetadata(null, OnMinorTickRectangleStylePropertyChanged));

        /// <summary>
        /// Mode chooses between the full circle and the half-moon background. It also clamps the
        /// MinAngle and MaxAngle getters whenever it is not Circle.
        /// </summary>
        public static DependencyProperty ModeProperty = DependencyProperty.Register(
            "Mode", typeof(DialMode), typeof(DialControl),
            new PropertyMetadata(DefaultMode, OnModePropertyChanged));

        public static DependencyProperty NeedleColorProperty = DependencyProperty.Register(
            "NeedleColor", typeof(Color), typeof(DialControl),
            new PropertyMetadata(DefaultNeedleColor, OnNeedleColorPropertyChanged));

        public static DependencyProperty NeedleColorSourceProperty = DependencyProperty.Register(
            "NeedleColorSource", typeof(ColorSource), typeof(DialControl),
            new PropertyMetadata(null, OnNeedleColorSourcePropertyChanged));

        public static DependencyProperty NeedleLengthProperty = DependencyProperty.Register(
            "NeedleLength", typeof(double), typeof(DialControl),
            new PropertyMetadata(DefaultNeedleLength, OnNeedleLayoutPropertyChanged));

        public static DependencyProperty OuterNeedleRadiusProperty = DependencyProperty.Register(
            "OuterNeedleRadius", typeof(double), typeof(DialControl),
            new PropertyMetadata(DefaultOuterNeedleRadius, OnNeedleLayoutPropertyChanged));

        public static DependencyProperty OuterNeedleWidthProperty = DependencyProperty.Register(
            "OuterNeedleWidth", typeof(double), typeof(DialControl),
            new PropertyMetadata(6.0, OnNeedleLayoutPropertyChanged));

        public static DependencyProperty OuterTickRadiusProperty = DependencyProperty.Register(
            "OuterTickRadius", typeof(double), typeof(DialControl),
            new PropertyMetadata(DefaultOuterTickRadius, OnTickPropertyChanged));

        /// <summary>
        /// RotateLabels uses the tick rebuild callback because the tick labels are positioned in
        /// CreateTicks.
        /// </summary>
        public static DependencyProperty RotateLabelsProperty = DependencyProperty.Register(
            "RotateLabels", typeof(bool), typeof(DialControl),
            new PropertyMetadata(DefaultRotateLabels, OnTickPropertyChanged));

        /// <summary>
        /// Turning alarm arcs on or off rebuilds both alarm arcs at once. The handler runs without
        /// checking m_loaded.
        /// </summary>
        public static DependencyProperty ShowAlarmArcsProperty = DependencyProperty.Register(
            "ShowAlarmArcs", typeof(bool), typeof(DialControl),
            new PropertyMetadata(false, OnShowAlarmArcsPropertyChanged));

        public static DependencyProperty ShowNeedleArcProperty = DependencyProperty.Register(
            "ShowNeedleArc", typeof(bool), typeof(DialControl),
            new PropertyMetadata(false, OnShowNeedleArcPropertyChanged));

        public static DependencyProperty TickColorProperty = DependencyProperty.Register(
            "TickColor", typeof(Color), typeof(DialControl),
            new PropertyMetadata(DefaultTickColor, OnTickColorPropertyChanged));

        public static DependencyProperty TickLabelRadiusProperty = DependencyProperty.Register(
            "TickLabelRadius", typeof(double), typeof(DialControl),
            new PropertyMetadata(DefaultTickLabelRadius, OnTickPropertyChanged));

        public static DependencyProperty TickLabelTextBlockStyleProperty = DependencyProperty.Register(
            "TickLabelTextBlockStyle", typeof(System.Windows.Style), typeof(DialControl),
            new PropertyMetadata(null, OnTickLabelTextBlockStylePropertyChanged));

        public static DependencyProperty UseLabelFontSizeOverrideProperty =
            DependencyProperty.Register("UseLabelFontSizeOverride", typeof(bool),
            typeof(DialControl),
            new PropertyMetadata(false, OnUseLabelFontSizeOverridePropertyChanged));

        public static DependencyProperty ShowNameProperty = DependencyProperty.Register("ShowName",
            typeof(bool), typeof(DialControl), new PropertyMetadata(true));

        public static DependencyProperty ShowUnitProperty = DependencyProperty.Register("ShowUnit",
            typeof(bool), typeof(DialControl), new PropertyMetadata(false));

        /// <summary>
        /// Only read by UpdateBackground, and only when no BackgroundSource is set.
        /// </summary>
        public static DependencyProperty ShowBackgroundProperty = DependencyProperty.Register("ShowBackground",
            typeof(bool), typeof(DialControl),
            new PropertyMetadata(true, OnShowBackgroundPropertyChanged));

        public static DependencyProperty LabelColorOverrideProperty =
            DependencyProperty.Register("LabelColorOverride", typeof(Color),
            typeof(DialControl), new PropertyMetadata(DefaultLabelColor));

        public static DependencyProperty UseLabelColorOverrideProperty =
            DependencyProperty.Register("UseLabelColorOverride", typeof(bool),
            typeof(DialControl), new PropertyMetadata(false));

        public static DependencyProperty AlarmColorOverrideProperty =
            DependencyProperty.Register("AlarmColorOverride", typeof(Color),
            typeof(DialControl), new PropertyMetadata(DefaultAlarmColor));

        public static DependencyProperty UseAlarmColorOverrideProperty =
            DependencyProperty.Register("UseAlarmColorOverride", typeof(bool),
            typeof(DialControl), new PropertyMetadata(false));

        #endregion

        #region Private fields

        /// <summary>
        /// Brush shared by the needle fill. With the built-in needle the control owns it. With a
        /// custom needle it is the needle's own "NeedleFill" resource, and it is null if that
        /// resource is missing or is not a SolidColorBrush.
        /// </summary>
        private SolidColorBrush m_needleFillBrush;
        /// <summary>
        /// Brush painted on the pivot while the control is alarmed and the flash state is on. Its
        /// colour is refreshed from AlarmColor before each use.
        /// </summary>
        private SolidColorBrush m_pivotAlarmBrush;
        /// <summary>
        /// True while NeedleCanvas holds a custom needle in place of Pivot and Needle. While it is
        /// true, UpdatePivotColor does nothing and UpdateNeedleColor recolours the custom needle's
        /// brush instead of filling Needle.
        /// </summary>
        private bool m_usingCustomNeedle;
        /// <summary>
        /// The custom needle's original "NeedleFill" colour, or DefaultNeedleColor if it had none.
        /// UpdateNeedleColor restores this colour when it has no solid brush to copy from.
        /// </summary>
        private Color m_customNeedleFillColor;

        /// <summary>
        /// The channel in use. It is written only through the Channel setter so that event
        /// subscriptions follow it, and every method that reads it checks for null.
        /// </summary>
        private IChannel m_channel;

        private IFlashProvider m_flashProvider;
        private bool m_flashValue;
        private bool m_isAlarmed;
        /// <summary>
        /// Set once in OnLoaded. Until then most change handlers skip rebuilding, because OnLoaded
        /// does the full build itself.
        /// </summary>
        private bool m_loaded;
        private ColorSource m_alarmColorSource;
        private ColorSource m_backgroundSource;
        private ColorSource m_labelColorSource;
        private ColorSource m_needleColorSource;
        /// <summary>
        /// The tick colour source. It comes from the channel's TickColorSource, not from a
        /// dependency property, and is swapped through the private TickColorSource setter.
        /// </summary>
        private IColorSource m_tickColorSource;
        /// <summary>
        /// Created on the first UpdateLabelColor call that has no label colour source and a colour
        /// that is not transparent. It is then kept and recoloured by OnLabelColorPropertyChanged.
        /// </summary>
        private SolidColorBrush m_labelBrush;
        /// <summary>
        /// Created once by CreateNeedleArc. Its gradient stops are rewritten by UpdateNeedleArcFill
        /// each time the needle moves or the tick colour changes.
        /// </summary>
        private RadialGradientBrush m_needleArcFill;
        /// <summary>
        /// Start point of the needle arc, at MinAngle on the outer circle. RenderArc compares new
        /// end points with it to avoid an arc whose end points coincide.
        /// </summary>
        private Point m_needleArcFillStart;
        /// <summary>
        /// A single gradient brush shared by the maximum and minimum alarm arcs. It is created by
        /// the first UpdateAlarmArcFill call that sees alarms shown and enabled.
        /// </summary>
        private RadialGradientBrush m_alarmArcFill;

        #endregion

        #region Constructors and destructors

        public DialControl()
        {
            // This call must come first, because the named elements used below and by every update
            // method are created here.
            InitializeComponent();

            // Both brushes take the colour the getters return at this moment. Later changes reach
            // them through the colour and source handlers, which write into these same brush
            // objects.
            m_pivotAlarmBrush = new SolidColorBrush(AlarmColor);
            m_needleFillBrush = new SolidColorBrush(NeedleColor);
        }

        /// <summary>
        /// Called to dispose of the object.
        /// </summary>
        /// <param name="disposing">True if the object is being disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both setters remove this control's handlers from the old provider and the old
                // channel, so disposing ends the event subscriptions.
                FlashProvider = null;
                Channel = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Public members

        [Category("Toolset - Data")]
        [Description("The channel used to drive the control")]
        public Channel DesignChannel
        {
            get { return (Channel)GetValue(DesignChannelProperty); }
            set { SetValue(DesignChannelProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("The channel used to drive the control in Toolset and Toolbox")]
        public IChannel ActiveChannel
        {
            get { return (IChannel)GetValue(ActiveChannelProperty); }
            set { SetValue(ActiveChannelProperty, value); }
        }

        [Obsolete("ConsumedChannelName should now be used")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("This used to be set for PC-Private datasets for consumption in Toolbox")]
        public string DisplayChannel
        {
            // Forwards to ConsumedChannelName, so the old and the new name always hold the same
            // value.
            get { return ConsumedChannelName; }
            set { ConsumedChannelName = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("The name of the channel we require setting on ActiveChannel")]
        public string ConsumedChannelName { get; set; }

        public IFlashProvider FlashProvider
        {
            get { return m_flashProvider; }
            set
            {
                // Only a different instance does anything. The old provider loses its handler even
                // when the new value is null.
                if (!ReferenceEquals(value, m_flashProvider))
                {
                    if (m_flashProvider != null)
                    {
                        m_flashProvider.ValueChanged -= m_flashProvider_ValueChanged;
                    }

                    m_flashProvider = value;

                    // Subscribes only while the control is visible. Otherwise the flash state is
                    // forced off and OnIsVisibleChanged subscribes once the control is shown.
                    if (m_flashProvider != null && IsVisible)
                    {
                        m_flashProvider.ValueChanged += m_flashProvider_ValueChanged;
                        FlashValue = m_flashProvider.Value;
                    }
                    else
                    {
                        FlashValue = false;
                    }

                    // Called even when FlashValue did not change, because UpdatePivotColor also
                    // checks whether a provider is present at all.
                    UpdatePivotColor();
                }
            }
        }

        #endregion

        #region Private members

        private bool FlashValue
        {
            get { return m_flashValue; }
            set
            {
                // The pivot is repainted only when the flash state actually flips, so repeated
                // equal values from the provider cost nothing.
                if (value != m_flashValue)
                {
                    m_flashValue = value;
                    UpdatePivotColor();
                }
            }
        }

        private bool IsAlarmed
        {
            get { return m_isAlarmed; }
            set
            {
                // Like FlashValue, only a real change repaints the pivot. UpdateValue writes this
                // property on every value update.
                if (value != m_isAlarmed)
                {
                    m_isAlarmed = value;
                    UpdatePivotColor();
                }
            }
        }

        /// <summary>
        /// Write-only property. It moves every channel event subscription from the old channel to
        /// the new one, and reads go through m_channel.
        /// </summary>
        private IChannel Channel
        {
            set
            {
                if (!ReferenceEquals(value, m_channel))
                {
                    if (m_channel != null)
                    {
                        m_channel.NameChanged -= m_channel_PropertyChanged;
                        m_channel.SourceNameChanged -= m_channel_PropertyChanged;
                        m_channel.QuantityChanged -= m_channel_PropertyChanged;
                        m_channel.UserUnitChanged -= m_channel_PropertyChanged;
                        m_channel.UnitChanged -= m_channel_PropertyChanged;
                        m_channel.ColorChanged -= m_channel_PropertyChanged;
                        m_channel.DecimalPlacesChanged -= m_channel_PropertyChanged;
                        m_channel.MaximumChanged -= m_channel_PropertyChanged;
                        m_channel.MinimumChanged -= m_channel_PropertyChanged;
                        m_channel.GradientChanged -= m_channel_PropertyChanged;
                        m_channel.InterpolateGradientChanged -= m_channel_PropertyChanged;
                        m_channel.TickColorSourceChanged -= m_channel_TickColorSourceChanged;
                        m_channel.MajorIncrementChanged -= m_channel_PropertyChanged;
                        m_channel.ShowMajorLabelsChanged -= m_channel_PropertyChanged;
                        m_channel.MinorIncrementChanged -= m_channel_PropertyChanged;
                        m_channel.ShowMinorLabelsChanged -= m_channel_PropertyChanged;
                        m_channel.TicksChanged -= m_channel_PropertyChanged;
                        m_channel.ValueChanged -= m_channel_ValueChanged;
                        m_channel.AlarmEnabledChanged -= m_channel_AlarmEnabledChanged;
                        m_channel.AlarmMaximumChanged -= m_channel_AlarmMaximumChanged;
                        m_channel.AlarmMinimumChanged -= m_channel_AlarmMinimumChanged;
                        // Clearing the tick colour source also detaches its handlers and refreshes
                        // the tick colours, before the new channel supplies its own source.
                        TickColorSource = null;
                    }

                    m_channel = value;
                    // Clears any alarm from the previous channel. The next UpdateValue works out
                    // the alarm state for the new channel.
                    IsAlarmed = false;

                    if (m_channel != null)
                    {
                        m_channel.NameChanged += m_channel_PropertyChanged;
                        m_channel.SourceNameChanged += m_channel_PropertyChanged;
                        m_channel.QuantityChanged += m_channel_PropertyChanged;
                        m_channel.UserUnitChanged += m_channel_PropertyChanged;
                        m_channel.UnitChanged += m_channel_PropertyChanged;
                        m_channel.ColorChanged += m_channel_PropertyChanged;
                        m_channel.DecimalPlacesChanged += m_channel_PropertyChanged;
                        m_channel.MaximumChanged += m_channel_PropertyChanged;
                        m_channel.MinimumChanged += m_channel_PropertyChanged;
                        m_channel.GradientChanged += m_channel_PropertyChanged;
                        m_channel.InterpolateGradientChanged += m_channel_PropertyChanged;
                        m_channel.TickColorSourceChanged += m_channel_TickColorSourceChanged;
                        m_channel.MajorIncrementChanged += m_channel_PropertyChanged;
                        m_channel.ShowMajorLabelsChanged += m_channel_PropertyChanged;
                        m_channel.MinorIncrementChanged += m_channel_PropertyChanged;
                        m_channel.ShowMinorLabelsChanged += m_channel_PropertyChanged;
                        m_channel.TicksChanged += m_channel_PropertyChanged;
                        m_channel.AlarmEnabledChanged += m_channel_AlarmEnabledChanged;
                        m_channel.AlarmMaximumChanged += m_channel_AlarmMaximumChanged;
                        m_channel.AlarmMinimumChanged += m_channel_AlarmMinimumChanged;

                        // ValueChanged is hooked only while visible; OnIsVisibleChanged adds and
                        // removes it as visibility changes. The other channel events stay hooked
                        // while hidden.
                        if (IsVisible)
                        {
                            m_channel.ValueChanged += m_channel_ValueChanged;
                        }

                        // fire the event to set the needle color
                        TickColorSource = m_channel.TickColorSource;
                    }
                }
            }
        }

        [Obsolete("LabelFormat should be used.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShowName
        {
            get { return (bool)GetValue(ShowNameProperty); }
            set { SetValue(ShowNameProperty, value); }
        }

        [Obsolete("LabelFormat should be used.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShowUnit
        {
            get { return (bool)GetValue(ShowUnitProperty); }
            set { SetValue(ShowUnitProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("Whether the background of the control should be visible")]
        [Obsolete("BackgroundSource should now be used")]
        public bool ShowBackground
        {
            // Obsolete switch. BackgroundSource takes priority, and this value is consulted only
            // when no background source is set.
            get { return (bool)GetValue(ShowBackgroundProperty); }
            set { SetValue(ShowBackgroundProperty, value); }
        }

        /// <summary>
        /// Retrieves a reference to the style applied to the
        /// border ellipse.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style CircleBorderEllipseStyle
        {
            get
            {
                // When the property is unset, the style comes from the application resource
                // "DialCircleBorderEllipseStyle". The result is null if that resource is missing
                // or is not a Style. The other style getters below follow the same pattern with
                // their own keys.
                Style circleBorderEllipseStyle = GetValue(CircleBorderEllipseStyleProperty) as Style;

                if (circleBorderEllipseStyle == null)
                {
                    circleBorderEllipseStyle = Application.Current.Resources["DialCircleBorderEllipseStyle"] as Style;
                }

                return circleBorderEllipseStyle;
            }
            set
            {
                SetValue(CircleBorderEllipseStyleProperty, value);
            }
        }

        [Category("Toolset  - Layout")]
        [Description("Whether the value arc of the control should be visible")]
        public bool ShowAlarmArcs
        {
            get { return (bool)GetValue(ShowAlarmArcsProperty); }
            set { SetValue(ShowAlarmArcsProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("Whether the value arc of the control should be visible")]
        public bool ShowNeedleArc
        {
            get { return (bool)GetValue(ShowNeedleArcProperty); }
            set { SetValue(ShowNeedleArcProperty, value); }
        }

        /// <summary>
        /// Retrieves a reference to the style applied to the
        /// fill ellipse.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style CircleFillEllipseStyle
        {
            get
            {
                Style circleFillEllipseStyle = GetValue(CircleFillEllipseStyleProperty) as Style;

                if (circleFillEllipseStyle == null)
                {
                    circleFillEllipseStyle = Application.Current.Resources["DialCircleFillEllipseStyle"] as Style;
                }

                return circleFillEllipseStyle;
            }
            set
            {
                SetValue(CircleFillEllipseStyleProperty, value);
            }
        }

        /// <summary>
        /// Retrieves a reference to the style applied to the
        /// border path.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style HalfMoonUpperBorderPathStyle
        {
            get
            {
                Style halfMoonUpperBorderPathStyle = GetValue(HalfMoonUpperBorderPathStyleProperty) as Style;

                if (halfMoonUpperBorderPathStyle == null)
                {
                    halfMoonUpperBorderPathStyle = Application.Current.Resources["DialHalfMoonUpperBorderPathStyle"] as Style;
                }

                return halfMoonUpperBorderPathStyle;
            }
            set
            {
                SetValue(HalfMoonUpperBorderPathStyleProperty, value);
            }
        }

        /// <summary>
        /// Retrieves a reference to the style applied to the
        /// fill path.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style HalfMoonUpperFillPathStyle
        {
            get
            {
                Style halfMoonUpperFillPathStyle = GetValue(HalfMoonUpperFillPathStyleProperty) as Style;

                if (halfMoonUpperFillPathStyle == null)
                {
                    halfMoonUpperFillPathStyle = Application.Current.Resources["DialHalfMoonUpperFillPathStyle"] as Style;
                }

                return halfMoonUpperFillPathStyle;
            }
            set
            {
                SetValue(HalfMoonUpperFillPathStyleProperty, value);
            }
        }

        /// <summary>
        /// Retrieves a reference to the style applied to the
        /// path.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style MinorTickRectangleStyle
        {
            get
            {
                Style minorTickRectangleStyle = GetValue(MinorTickRectangleStyleProperty) as Style;

                if (minorTickRectangleStyle == null)
                {
                    // CreateTicks throws if this getter returns null. UpdateAlarmArcFill and
                    // UpdateNeedleArcFill also read it to find the tick height.
                    minorTickRectangleStyle = Application.Current.Resources["DialMinorTickRectangleStyle"] as Style;
                }

                return minorTickRectangleStyle;
            }
            set
            {
                SetValue(MinorTickRectangleStyleProperty, value);
            }
        }

        /// <summary>
        /// Retrieves a reference to the style applied to the
        /// path.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style MajorTickRectangleStyle
        {
            get
            {
                Style majorTickRectangleStyle = GetValue(MajorTickRectangleStyleProperty) as Style;

                if (majorTickRectangleStyle == null)
                {
                    majorTickRectangleStyle = Application.Current.Resources["DialMajorTickRectangleStyle"] as Style;
                }

                return majorTickRectangleStyle;
            }
            set
            {
                SetValue(MajorTickRectangleStyleProperty, value);
            }
        }

        /// <summary>
        /// Retrieves a reference to the style applied to the
        /// label broadcast.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style LabelTextBlockStyle
        {
            get
            {
                Style labelTextBlockStyle = GetValue(LabelTextBlockStyleProperty) as Style;

                if (labelTextBlockStyle == null)
                {
                    labelTextBlockStyle = Application.Current.Resources["LabelTextBlockStyle"] as Style;
                }

                return labelTextBlockStyle;
            }
            set
            {
                SetValue(LabelTextBlockStyleProperty, value);
            }
        }

        /// <summary>
        /// Retrieves a reference to the style applied to the
        /// tick label broadcast.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style TickLabelTextBlockStyle
        {
            get
            {
                Style tickLabelTextBlockStyle = GetValue(TickLabelTextBlockStyleProperty) as Style;

                if (tickLabelTextBlockStyle == null)
                {
                    tickLabelTextBlockStyle = Application.Current.Resources["DialTickLabelTextBlockStyle"] as Style;
                }

                return tickLabelTextBlockStyle;
            }
            set
            {
                SetValue(TickLabelTextBlockStyleProperty, value);
            }
        }

        [Category("Toolset - Data")]
        [Description("Describes the control usage")]
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        #endregion

        #region IChannelConsumer Members

        [Category("Toolset  - Layout")]
        [Description("A pre-rendered image to be shown as the background of the control")]
        public Image DialImage
        {
            get { return (Image)GetValue(DialImageProperty); }
            set { SetValue(DialImageProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("An element to be shown as the needle of the control")]
        public string CustomNeedle
        {
            get { return (string)GetValue(CustomNeedleProperty); }
            set { SetValue(CustomNeedleProperty, value); }
         }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("The xaml for the custom needle, supplied by Toolset")]
        public string CustomNeedleXaml
        {
            get { return GetValue(CustomNeedleXamlProperty) as string; }
            set { SetValue(CustomNeedleXamlProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The angle to be used for the minimum value")]
        public double MinAngle
        {
            get
            {
                // Outside Circle mode the minimum angle is clamped to at least -90, the left edge
                // of the half moon. For example, a stored -180 reads as -90. The stored value is
                // kept, so switching back to Circle restores -180.
                double minAngle = (double)GetValue(MinAngleProperty);
                if (Mode != DialMode.Circle)
                {
                    minAngle = Math.Max(-90, minAngle);
                }
                return minAngle;
            }
            set { SetValue(MinAngleProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The angle to be used for the maximum value")]
        public double MaxAngle
        {
            get
            {
                double maxAngle = (double)GetValue(MaxAngleProperty);
                if (Mode != DialMode.Circle)
                {
                    // Outside Circle mode the maximum angle is capped at 90, the right edge, so
                    // half-moon dials sweep at most from -90 to 90 through the top.
                    maxAngle = Math.Min(DefaultMaxAngle, maxAngle);
                }

                return maxAngle;
            }
            set { SetValue(MaxAngleProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The source of the background color")]
        public ColorSource BackgroundSource
        {
            get { return (ColorSource)GetValue(BackgroundSourceProperty); }
            set { SetValue(BackgroundSourceProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("Whether labels should be rotated to follow the curve of the dial")]
        public bool RotateLabels
        {
            get { return (bool)GetValue(RotateLabelsProperty); }
            set { SetValue(RotateLabelsProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The layout mode for the control")]
        public DialMode Mode
        {
            get { return (DialMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("Content to be embedded within the control")]
        public UIElement CustomContent
        {
            get { return (UIElement)GetValue(CustomContentProperty); }
            set { SetValue(CustomContentProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The color used to display alarms")]
        public Color AlarmColor
        {
            get
            {
                // The stored colour is passed to the alarm colour source together with the
                // channel, so the result can depend on the channel. Without a source the stored
                // colour is returned unchanged.
                var alarmColor = (Color)GetValue(AlarmColorProperty);

                if (m_alarmColorSource != null)
                {
                    alarmColor = m_alarmColorSource.GetColor(alarmColor, m_channel);
                }

                return alarmColor;
            }

            set { SetValue(AlarmColorProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The source of the alarm color")]
        public ColorSource AlarmColorSource
        {
            get { return (ColorSource)GetValue(AlarmColorSourceProperty); }
            set { SetValue(AlarmColorSourceProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The color used to display labels")]
        public Color LabelColor
        {
            get 
            {
                Color labelColor = (Color)GetValue(LabelColorProperty);

                if (m_labelColorSource != null)
                {
                    labelColor = m_labelColorSource.GetColor(labelColor, m_channel);
                }

                return labelColor;
            }
            set { SetValue(LabelColorProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The source of the label color")]
        public ColorSource LabelColorSource
        {
            get { return (ColorSource)GetValue(LabelColorSourceProperty); }
            set { SetValue(LabelColorSourceProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The label format string")]
        public string LabelFormat
        {
            get { return GetValue(LabelFormatProperty) as string; }
            set { SetValue(LabelFormatProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The size of the label font")]
        public double LabelFontSize
        {
            get
            {
                // The setter writes only LabelFontSize. The override value is returned only while
                // UseLabelFontSizeOverride is true, so tick label sizes in CreateTicks follow
                // whichever value applies.
                var labelFontSize = (double)GetValue(LabelFontSizeProperty);

                if (UseLabelFontSizeOverride)
                {
                    labelFontSize = (double)GetValue(LabelFontSizeOverrideProperty);
                }

                return labelFontSize;
            }
            set { SetValue(LabelFontSizeProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The overridden size of the label font")]
        public double LabelFontSizeOverride
        {
            get { return (double)GetValue(LabelFontSizeOverrideProperty); }
            set { SetValue(LabelFontSizeOverrideProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden size of the label font")]
        public bool UseLabelFontSizeOverride
        {
            get { return (bool)GetValue(UseLabelFontSizeOverrideProperty); }
            set { SetValue(UseLabelFontSizeOverrideProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The overridden alarm color")]
        [Obsolete("AlarmColorSource should be used")]
        public Color AlarmColorOverride
        {
            get { return (Color)GetValue(AlarmColorOverrideProperty); }
            set { SetValue(AlarmColorOverrideProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden alarm color")]
        [Obsolete("AlarmColorSource should be used")]
        public bool UseAlarmColorOverride
        {
            get { return (bool)GetValue(UseAlarmColorOverrideProperty); }
            set { SetValue(UseAlarmColorOverrideProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden label color")]
        [Obsolete("LabelColorSource should be used")]
        public bool UseLabelColorOverride
        {
            get { return (bool)GetValue(UseLabelColorOverrideProperty); }
            set { SetValue(UseLabelColorOverrideProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The overridden label color")]
        [Obsolete("LabelColorSource should be used")]
        public Color LabelColorOverride
        {
            get { return (Color)GetValue(LabelColorOverrideProperty); }
            set { SetValue(LabelColorOverrideProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The needle color")]
        public Color NeedleColor
        {
            get
            {
                // Same resolution as AlarmColor, using the needle colour source. UpdateNeedleColor
                // reads this getter to recolour the shared needle brush for Gradient sources.
                var needleColor = (Color)GetValue(NeedleColorProperty);

                if (m_needleColorSource != null)
                {
                    needleColor = m_needleColorSource.GetColor(needleColor, m_channel);
                }

                return needleColor;
            }
            set { SetValue(NeedleColorProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The source of the needle color")]
        public ColorSource NeedleColorSource
        {
            get { return (ColorSource)GetValue(NeedleColorSourceProperty); }
            set { SetValue(NeedleColorSourceProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The color used to display ticks")]
        public Color TickColor
        {
            get 
            {
                // Uses the channel-supplied tick colour source. UpdateNeedleArcFill falls back to
                // the TickBrush resource when the result is transparent.
                var tickColor = (Color)GetValue(TickColorProperty);

                if (m_tickColorSource != null)
                {
                    tickColor = m_tickColorSource.GetColor(tickColor, m_channel);
                }

                return tickColor;
            }
            set { SetValue(TickColorProperty, value); }
        }

        private IColorSource TickColorSource
        {
            set
            {
                // Only a different instance is processed. Both events are moved to the new source,
                // and UpdateTickColors then reapplies the brushes to the existing ticks and the
                // needle arc.
                if (!ReferenceEquals(m_tickColorSource, value))
                {
                    if (m_tickColorSource != null)
                    {
                        m_tickColorSource.ColorChanged -= m_tickColorSource_ColorChanged;
                        m_tickColorSource.ColorSourceTypeChanged -= m_tickColorSource_ColorSourceTypeChanged;
                    }
                    
                    m_tickColorSource = value;

                    if (m_tickColorSource != null)
                    {
                        m_tickColorSource.ColorChanged += m_tickColorSource_ColorChanged;
                        m_tickColorSource.ColorSourceTypeChanged += m_tickColorSource_ColorSourceTypeChanged;
                    }

                    UpdateTickColors();
                }
            }
        }

        [Category("Toolset  - Layout")]
        [Description("The radius of the tick labels")]
        public double TickLabelRadius
        {
            get { return (double)GetValue(TickLabelRadiusProperty); }
            set { SetValue(TickLabelRadiusProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The outer radius of the tick marks")]
        public double OuterTickRadius
        {
            get { return (double)GetValue(OuterTickRadiusProperty); }
            set { SetValue(OuterTickRadiusProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The outer radius of the needle")]
        public double OuterNeedleRadius
        {
            get { return (double)GetValue(OuterNeedleRadiusProperty); }
            set { SetValue(OuterNeedleRadiusProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The needle length")]
        public double NeedleLength
        {
            get { return (double)GetValue(NeedleLengthProperty); }
            set { SetValue(NeedleLengthProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The outer needle width")]
        public double OuterNeedleWidth
        {
            get { return (double)GetValue(OuterNeedleWidthProperty); }
            set { SetValue(OuterNeedleWidthProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The inner needle width")]
        public double InnerNeedleWidth
        {
            get { return (double)GetValue(InnerNeedleWidthProperty); }
            set { SetValue(InnerNeedleWidthProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The position of the label")]
        public Rect LabelPosition
        {
            get { return (Rect)GetValue(LabelPositionProperty); }
            set { SetValue(LabelPositionProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The label text alignment")]
        public TextAlignment LabelTextAlignment
        {
            get { return (TextAlignment)GetValue(LabelTextAlignmentProperty); }
            set { SetValue(LabelTextAlignmentProperty, value); }
        }

        [Category("Toolset  - Layout")]
        [Description("The label text wrapping")]
        public TextWrapping LabelTextWrapping
        {
            get { return (TextWrapping)GetValue(LabelTextWrappingProperty); }
            set { SetValue(LabelTextWrappingProperty, value); }
        }

        #endregion

        #region IChannelConsumer overrides

        /// <summary>
        /// The control yields itself, then the base consumers, then each colour source that is set.
        /// It is an iterator, so the fields are read at enumeration time. The tick colour source is
        /// not listed because it belongs to the channel.
        /// </summary>
        public override IEnumerable<IChannelConsumer> ChannelConsumers
        {
            get
            {
                yield return this;

                foreach(IChannelConsumer consumer in base.ChannelConsumers)
                {
                    yield return consumer;
                }
                
                if (m_alarmColorSource != null)
                {
                    yield return m_alarmColorSource;
                }

                if (m_backgroundSource != null)
                {
                    yield return m_backgroundSource;
                }

                if (m_labelColorSource != null)
                {
                    yield return m_labelColorSource;
                }

                if (m_needleColorSource != null)
                {
                    yield return m_needleColorSource;
                }
            }
        }

        protected override void OnIsVisibleChanged()
        {
            // Value and flash events are hooked only while visible. On becoming visible the flash
            // state is read fresh and UpdateValue moves the needle to the current value, because
            // changes made while hidden were not followed.
            if (IsVisible)
            {
                if (m_channel != null)
                {
                    m_channel.ValueChanged += m_channel_ValueChanged;
                }
                if (m_flashProvider != null)
                {
                    m_flashProvider.ValueChanged += m_flashProvider_ValueChanged;
                    FlashValue = m_flashProvider.Value;
                }
                UpdateValue();
            }
            else
            {
                if (m_channel != null)
                {
                    m_channel.ValueChanged -= m_channel_ValueChanged;
                }
                if (m_flashProvider != null)
                {
                    m_flashProvider.ValueChanged -= m_flashProvider_ValueChanged;
                }
            }
        }

        protected override void OnLoaded()
        {
            // The flag is set before anything else so that guarded helpers such as
            // UpdateNeedleColor, UpdateLabelColor and UpdatePivotColor do their work during this
            // build.
            m_loaded = true;

            // The channel has to be attached before the label, the arcs and the ticks are built,
            // because they all read m_channel.
            LoadSetup();
            UpdateFromSource();
            // The needle arc is built with the current needle angle. UpdateValue at the end then
            // sets the real angle and redraws the arc.
            CreateNeedleArc();
            CreateAlarmMaximumArc();
            CreateAlarmMinimumArc();
            CreateTicks();
            UpdateNeedleLayout();
            UpdateLabelColor();
            UpdateNeedleColor();
            UpdatePivotColor();
            // Runs last so the needle, the needle arc and the alarm state reflect the channel's
            // current value after every element exists.
            UpdateValue();
        }

        private void CreateNeedleArc()
        {
            // Without a channel, or with ShowNeedleArc off, the arc is only collapsed; its
            // geometry and brush are kept.
            if (ShowNeedleArc && m_channel != null)
            {
                NeedleArc.Fill = Brushes.Transparent;
                m_needleArcFillStart = GetPointOnArc(MinAngle);
                NeedleArcFigure.StartPoint = m_needleArcFillStart;
                // The sweep follows the sign of the range. For example, MinAngle 90 with MaxAngle
                // -180 sweeps counter-clockwise, and RenderArc relies on this direction when it
                // decides IsLargeArc.
                NeedleArcSegment.SweepDirection = MinAngle <= MaxAngle ? 
                    SweepDirection.Clockwise : SweepDirection.Counterclockwise;

                if (m_needleArcFill == null)
                {
                    // Absolute mapping means the centre and radii are layout units, so the
                    // gradient offsets line up with the tick radii divided by 150.
                    m_needleArcFill = new RadialGradientBrush
                    {
                        Center = s_centerPoint,
                        GradientOrigin = s_centerPoint,
                        RadiusX = s_dialRadius,
                        RadiusY = s_dialRadius,
                        MappingMode = BrushMappingMode.Absolute
                    };
                }

                RenderArc(NeedleRotate.Angle);
                NeedleArc.Fill = m_needleArcFill;
                NeedleArc.Visibility = Visibility.Visible;
            }
            else
            {
                NeedleArc.Visibility = Visibility.Collapsed;
            }
        }

        private void CreateAlarmMaximumArc()
        {
            // An AlarmMaximum equal to double.MaxValue is treated as having no upper limit, and
            // then no arc is drawn.
            if (ShowAlarmArcs && m_channel != null && m_channel.AlarmEnabled &&
                m_channel.AlarmMaximum != double.MaxValue)
            {
                // The arc runs from the alarm limit's angle to MaxAngle. For example, if
                // GetProportion gives 0.8 with the default angles, the start is -180 + 0.8 * 270 =
                // 36 degrees, so the arc spans 36 to 90 degrees, 54 degrees clockwise, and is not
                // a large arc.
                double angleStart = GetAngleForValue(m_channel.AlarmMaximum);
                double angleEnd = MaxAngle;

                bool clockwise = angleStart <= angleEnd;
                Point start = GetPointOnArc(angleStart);
                // Pad the end point to account for rounding that might be done for the
                // start point. The end point can never exactly equal the start point.
                Point end = GetPointOnArc(angleEnd);
                // Example: MinAngle -180 with MaxAngle 180 puts both ends at (150,300). The end
                // point is then moved 0.01 to the right so that a near-full circle is still drawn.
                if (Math.Round(start.X) == Math.Round(end.X) && Math.Round(start.Y) == Math.Round(end.Y))
                {
                    end.X = start.X + 0.01;
                }

                AlarmMaximumArc.Fill = Brushes.Transparent;
                AlarmMaximumArcFigure.StartPoint = start;
                AlarmMaximumArcSegment.Point = end;
                AlarmMaximumArcSegment.SweepDirection = clockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                // A span of more than 180 degrees in the sweep direction needs the large-arc flag,
                // because otherwise the segment takes the shorter way between the same two points.
                AlarmMaximumArcSegment.IsLargeArc = clockwise ? angleEnd - angleStart > 180 : angleStart - angleEnd > 180;
                // The fill is rebuilt here because alarm colour and tick geometry may have changed
                // since the last build. Both alarm arcs share this one brush.
                UpdateAlarmArcFill();
                AlarmMaximumArc.Fill = m_alarmArcFill;
                AlarmMaximumArc.Visibility = Visibility.Visible;
            }
            else
            {
                AlarmMaximumArc.Visibility = Visibility.Collapsed;
            }
        }

        private void CreateAlarmMinimumArc()
        {
            if (ShowAlarmArcs && m_channel != null && m_channel.AlarmEnabled &&
                m_channel.AlarmMinimum != double.MinValue)
            {
                // The minimum arc runs the other way round: from MinAngle up to the alarm
                // minimum's angle. An AlarmMinimum equal to double.MinValue means no lower limit
                // and no arc.
                double angleStart = MinAngle;
                double angleEnd = GetAngleForValue(m_channel.AlarmMinimum);

                bool clockwise = angleStart <= angleEnd;
                Point start = GetPointOnArc(angleStart);
                // Pad the end point to account for rounding that might be done for the
                // start point. The end point can never exactly equal the start point.
                Point end = GetPointOnArc(angleEnd);
                if (Math.Round(start.X) == Math.Round(end.X) && Math.Round(start.Y) == Math.Round(end.Y))
                {
                    end.X = start.X + 0.01;
                }

                AlarmMinimumArc.Fill = Brushes.Transparent;
                AlarmMinimumArcFigure.StartPoint = start;
                AlarmMinimumArcSegment.Point = end;
                AlarmMinimumArcSegment.SweepDirection = clockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                AlarmMinimumArcSegment.IsLargeArc = clockwise ? angleEnd - angleStart > 180 : angleStart - angleEnd > 180;
                UpdateAlarmArcFill();
                AlarmMinimumArc.Fill = m_alarmArcFill;
                AlarmMinimumArc.Visibility = Visibility.Visible;
            }
            else
            {
                AlarmMinimumArc.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Moves only the end of the needle arc; the start and the sweep direction were fixed by
        /// CreateNeedleArc. When ShowNeedleArc is off it does nothing at all.
        /// </summary>
        private void RenderArc(double angle)
        {
            if (ShowNeedleArc)
            {
                Point end = GetPointOnArc(angle);

                // Pad the end point to account for rounding that might be done for the
                // start point. The end point can never exactly equal the start point.
                if (Math.Round(m_needleArcFillStart.X) == Math.Round(end.X) &&
                    Math.Round(m_needleArcFillStart.Y) == Math.Round(end.Y))
                {
                    end.X = m_needleArcFillStart.X + 0.01;
                }

                NeedleArcSegment.Point = end;
                // Example: with MinAngle -180 and a clockwise sweep, a needle at 30 degrees gives
                // 30 - (-180) = 210, which is more than 180, so the large arc is used.
                NeedleArcSegment.IsLargeArc = NeedleArcSegment.SweepDirection == SweepDirection.Clockwise ?
                    angle - MinAngle > 180 : MinAngle - angle > 180;
                UpdateNeedleArcFill();
            }
        }

        private static Point GetPointOnArc(double angle)
        {
            // Subtracting 90 turns the dial convention (0 is up, clockwise is positive) into
            // standard angles where 0 points right and y grows downward. Angle 0 gives (150,0), 90
            // gives (300,150) and -180 gives (150,300).
            double angleInRadians = (angle - DefaultMaxAngle) * s_degreesToRadians;
            // Points lie on the outer edge of the layout square. The visible band of each arc
            // comes from the radial gradient stops, not from this radius.
            double x = s_dialRadius * Math.Cos(angleInRadians) + s_dialRadius;
            double y = s_dialRadius * Math.Sin(angleInRadians) + s_dialRadius;
            return new Point(x, y);
        }

        private void UpdateAlarmArcFill()
        {
            // Does nothing unless alarm arcs are shown, a channel is set and its alarms are
            // enabled, so m_alarmArcFill stays null until then.
            if (ShowAlarmArcs && m_channel != null && m_channel.AlarmEnabled)
            {
                if (m_alarmArcFill == null)
                {
                    m_alarmArcFill = new RadialGradientBrush
                    {
                        Center = s_centerPoint,
                        GradientOrigin = s_centerPoint,
                        RadiusX = s_dialRadius,
                        RadiusY = s_dialRadius,
                        MappingMode = BrushMappingMode.Absolute
                    };
                }

                var gradients = m_alarmArcFill.GradientStops;
                gradients.Clear();

                // A throwaway Rectangle is given the minor tick style only to read the Height that
                // the style sets. A Height of 0 is replaced by 10.
                var tickStyle = new Rectangle { Style = MinorTickRectangleStyle };

                double tickHeight = tickStyle.Height != 0 ? tickStyle.Height : 10; // default to 10
                // Example with the defaults, OuterTickRadius 132.5 and a tick height of 10: the
                // band runs from 122.5 / 150 ≈ 0.817 to 132.5 / 150 ≈ 0.883 of the radius.
                double alarmOffsetStart = (OuterTickRadius - tickHeight) / s_dialRadius;
                double alarmOffsetEnd = OuterTickRadius / s_dialRadius;
                var alarmColor = AlarmColor;
                var alarmColorTransparent = alarmColor;
                alarmColorTransparent.A = 0;
                // The colour is transparent up to the inner edge, fades in to full alarm colour at
                // the outer tick radius, and then drops straight back to transparent one epsilon
                // later, giving a hard outer edge.
                gradients.Add(new GradientStop(alarmColorTransparent, alarmOffsetStart));
                gradients.Add(new GradientStop(alarmColor, alarmOffsetEnd));
                gradients.Add(new GradientStop(alarmColorTransparent, alarmOffsetEnd + double.Epsilon));
            }
        }

        private void UpdateNeedleArcFill()
        {
            // Does nothing until CreateNeedleArc has created the brush. Tick colour changes that
            // arrive earlier are picked up when the arc is first built.
            if (m_needleArcFill != null)
            {
                var gradients = m_needleArcFill.GradientStops;
                gradients.Clear();

                var tickStyle = new Rectangle { Style = MinorTickRectangleStyle };

                double tickHeight = tickStyle.Height != 0 ? tickStyle.Height : 10; // default to 10
                double pivotOffset = (OuterTickRadius - tickHeight) / s_dialRadius;
                double tickOffset = OuterTickRadius / s_dialRadius;
                // Half the outer tick offset; with the defaults, 0.883 / 2 ≈ 0.442. Nothing is
                // drawn inside this radius.
                double middle = tickOffset / 2;
                var tickColor = TickColor;

                // A transparent tick colour or a Default tick source means the ticks take their
                // look from the style. The gradient then uses the application's TickBrush colour,
                // or white if that resource is missing or there is no application.
                if (tickColor == Colors.Transparent || m_tickColorSource?.ColorSourceType == ColorSourceType.Default)
                {
                    SolidColorBrush brush = null;
                    if (Application.Current != null)
                    {
                        brush = Application.Current.Resources["TickBrush"] as SolidColorBrush;
                    }

                    tickColor = brush?.Color ?? DefaultTickColor;
                }

                var tickColorOuter = tickColor;
                var tickColorInner = tickColor;
                var tickColorTransparent = tickColor;
                // 0.5 * 255 = 127.5 is truncated to 127 by the byte cast, so just outside the tick
                // band the colour has about half opacity.
                tickColorOuter.A = (byte)(0.5 * 255);
                tickColorInner.A = 207;
                tickColorTransparent.A = 0;
                // The result, outward from the centre: transparent up to the middle, fading to
                // alpha 207 just inside the tick band, full colour across the band, about half
                // opacity just outside it, and transparent at the outer edge.
                gradients.Add(new GradientStop(tickColorTransparent, middle));
                gradients.Add(new GradientStop(tickColorInner, pivotOffset - double.Epsilon));
                gradients.Add(new GradientStop(tickColor, pivotOffset));
                gradients.Add(new GradientStop(tickColor, tickOffset));
                gradients.Add(new GradientStop(tickColorOuter, tickOffset + double.Epsilon));
                gradients.Add(new GradientStop(tickColorTransparent, 1));
            }
        }
        
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The layout scale depends on ActualWidth and ActualHeight, so it is recalculated
            // whenever the rendered size changes.
            UpdateScale();
        }

        #endregion

        #region Private methods

        private void LoadSetup()
        {
            IChannel channel = null;

            // In the designer a blank Channel is created when none is set, so that there is
            // something to draw. Assigning DesignChannel raises its change callback.
            if (DesignTimeHelpers.IsInDesignMode)
            {
                if (DesignChannel == null)
                {
                    DesignChannel = new Channel();
                }

                channel = DesignChannel;
            }
            else
            {
                channel = ActiveChannel;
            }

            Channel = channel;
        }

        /// <summary>
        /// Shared handler for every channel change that affects display: naming, units, range,
        /// gradient, increments and ticks. It rebuilds the label text, the ticks and the needle
        /// position.
        /// </summary>
        private void m_channel_PropertyChanged(object sender, EventArgs e)
        {
            UpdateFromSource();
            CreateTicks();
            UpdateValue();
        }

        private void m_channel_TickColorSourceChanged(object sender, EventArgs e)
        {
            // The channel replaced its tick colour source, so the new one is hooked up and the
            // tick colours are reapplied.
            TickColorSource = m_channel.TickColorSource;
        }

        private void m_channel_ValueChanged(object sender, EventArgs e)
        {
            UpdateValue();
        }

        /// <summary>
        /// Enabling or disabling alarms can show or hide both arcs, so both are rebuilt. Limit
        /// changes rebuild only the arc that is affected.
        /// </summary>
        private void m_channel_AlarmEnabledChanged(object sender, EventArgs e)
        {
            CreateAlarmMaximumArc();
            CreateAlarmMinimumArc();
        }

        private void m_channel_AlarmMaximumChanged(object sender, EventArgs e)
        {
            CreateAlarmMaximumArc();
        }

        private void m_channel_AlarmMinimumChanged(object sender, EventArgs e)
        {
            CreateAlarmMinimumArc();
        }

        private void m_flashProvider_ValueChanged(object sender, EventArgs e)
        {
            FlashValue = m_flashProvider.Value;
        }

        private void UpdateFromSource()
        {
            if (m_channel != null)
            {
                // The label text comes from the channel's GetDisplayName using LabelFormat; the
                // default format is "$name$". With no channel the label is blank.
                Label.Text = m_channel.GetDisplayName(LabelFormat);
            }
            else
            {
                Label.Text = string.Empty;
            }
        }

        /// <summary>
        /// Invoked when an application has called the <see cref="M:System.Windows.Controls.Control.OnApplyTemplate" /> method of the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Before loading, OnLoaded does the first build, so a template applied earlier needs
            // no work here.
            if (m_loaded)
            {
                CreateTicks();
                UpdateValue();
            }
        }

        private void CreateTicks()
        {
            // Ticks holds both the tick rectangles and their labels, so clearing it removes the
            // whole previous tick set. Nothing is added when there is no channel or the channel
            // has no ticks.
            Ticks.Children.Clear();
            if (m_channel?.Ticks?.Any() == true)
            {
                // Worked out once and shared by every tick. A null result means each tick gets its
                // own brush bound to that tick's Color.
                object overrideBrush = GetTickOverrideBrush();
                var labelFontSize = LabelFontSize;
                var tickLabelFontSize = LabelFontSize * MinorTickFontSizeScale;

                foreach (var tick in m_channel.Ticks)
                {
                    // Percentage is converted to a 0 to 1 proportion. For example, 50 percent with
                    // the default angles gives -180 + 0.5 * 270 = -45 degrees.
                    double angle = GetAngleForProportion(tick.Percentage / 100);
                    var tickStyle = tick.TickType == TickType.Major ? MajorTickRectangleStyle : MinorTickRectangleStyle;

                    if (tickStyle == null)
                    {
                        throw new SystemException("tickStyle == null in CreateTicks method of DialControl");
                    }

                    object tickBrush;
                    if (overrideBrush != null)
                    {
                        tickBrush = overrideBrush;
                    }
                    else
                    {
                        tickBrush = new SolidColorBrush();
                        // The per-tick brush follows the tick's Color through data binding, so
                        // later colour changes on a tick recolour it without a rebuild.
                        BindingOperations.SetBinding((SolidColorBrush)tickBrush, SolidColorBrush.ColorProperty,
                            new Binding("Color") { Source = tick });
                    }

                    var tickRectangle = new Rectangle
                    {
                        Style = tickStyle,
                        DataContext = tick
                    };
                    // With a Default tick source the shared value is
                    // DependencyProperty.UnsetValue, which leaves the Fill to the tick style.
                    tickRectangle.SetCurrentValue(Shape.FillProperty, tickBrush);
                    tickRectangle.RenderTransform = new TransformGroup
                    {
                        Children = new TransformCollection
                        {
                                new TranslateTransform
                                {
                                    // The rectangle is first shifted up to the tick radius and
                                    // then rotated by the tick angle; TransformGroup applies its
                                    // children in order. With the defaults, a 10-high tick is
                                    // shifted by -(132.5 - 5) = -127.5.
                                    X = 0,
                                    // The half width pixel adjustment ensures that tick marks straddle the OuterTickRadius
                                    Y = -(OuterTickRadius - (tickRectangle.Height / 2))
                                },
                                new RotateTransform { Angle = angle }
                            }
                    };
                    Ticks.Children.Add(tickRectangle);

                    if (!string.IsNullOrEmpty(tick.Label))
                    {
                        var tickLabelStyle = TickLabelTextBlockStyle;

                        if (tickLabelStyle == null)
                        {
                            throw new SystemException("tickLabelTextBlockStyle == null in CreateTicks method of DialControl");
                        }

                        var tickLabel = new TextBlock
                        {
                            Style = tickLabelStyle,
                            DataContext = tick,
                            FontSize = tick.TickType == TickType.Major ? labelFontSize : tickLabelFontSize,
                            Text = tick.Label,
                        };
                        tickLabel.SetCurrentValue(TextBlock.ForegroundProperty, tickBrush);

                        // Measuring with unbounded space gives the text's natural size. Fixing
                        // Width and Height to it makes the centring arithmetic below exact.
                        tickLabel.Measure(new Size(double.MaxValue, double.MaxValue));
                        tickLabel.Width = tickLabel.DesiredSize.Width;
                        tickLabel.Height = tickLabel.DesiredSize.Height;

                        if (RotateLabels)
                        {
                            // For rotated labels, the label is first centred on the dial centre,
                            // then moved up by TickLabelRadius and turned by the tick angle so the
                            // text follows the curve.
                            tickLabel.SetValue(Canvas.TopProperty, s_dialRadius - tickLabel.Height / 2);
                            tickLabel.SetValue(Canvas.LeftProperty, s_dialRadius - tickLabel.Width / 2);
                            tickLabel.RenderTransform = new TransformGroup
                            {
                                Children = new TransformCollection
                                {
                                    new TranslateTransform { X = 0, Y = -TickLabelRadius },
                                    new RotateTransform { Angle = angle }
                                }
                            };
                        }
                        else
                        {
                            // For upright labels, the label's centre is placed on the circle at
                            // the tick angle. For example, at 90 degrees with a radius of 105 the
                            // centre lands at (255,150); at 0 degrees it lands at (150,45).
                            double left = s_dialRadius + Math.Sin(angle * s_degreesToRadians) * TickLabelRadius - tickLabel.Width / 2;
                            double top = s_dialRadius - Math.Cos(angle * s_degreesToRadians) * TickLabelRadius - tickLabel.Height / 2;
                            tickLabel.SetValue(Canvas.TopProperty, top);
                            tickLabel.SetValue(Canvas.LeftProperty, left);
                        }

                        Ticks.Children.Add(tickLabel);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the one brush to share across all ticks. It returns null when there is no source
        /// or the source is Gradient, UnsetValue for Default so the style decides, the source's
        /// Brush for Fixed, Channel or ChannelValue, and throws for any other type.
        /// </summary>
        private object GetTickOverrideBrush()
        {
            // If the color source is null or a gradient, we want to bind
            // to each tick's color (and not use a shared brush).
            object tickOverrideBrush = null;

            if (m_tickColorSource != null)
            {
                switch (m_tickColorSource.ColorSourceType)
                {
                    case ColorSourceType.Gradient:
                        break;
                    case ColorSourceType.Default:
                        tickOverrideBrush = DependencyProperty.UnsetValue;
                        break;
                    case ColorSourceType.Fixed:
                    case ColorSourceType.Channel:
                    case ColorSourceType.ChannelValue:
                        tickOverrideBrush = m_tickColorSource.Brush;
                        break;
                    default:
                        throw new UnexpectedEnumValueException("m_tickColorSource.ColorSourceType",
                            (int)m_tickColorSource.ColorSourceType, typeof(ColorSourceType));
                }
            }

            return tickOverrideBrush;
        }

        private void UpdateNeedleLayout()
        {
            // The needle polygon is drawn pointing straight up from near the top edge towards the
            // centre. OuterNeedleWidth sets the width at the outer end and InnerNeedleWidth the
            // width at the centre end. With the defaults it runs from y 8.75 to 146.25 and is 6
            // wide at both ends, on x 147 to 153.
            double needleStart = s_dialRadius - OuterNeedleRadius;
            double needleEnd = needleStart + NeedleLength;
            double outerStart = s_dialRadius - (OuterNeedleWidth / 2);
            double outerEnd = outerStart + OuterNeedleWidth;
            double innerStart = s_dialRadius - (InnerNeedleWidth / 2);
            double innerEnd = innerStart + InnerNeedleWidth;

            Needle.Points.Clear();
            Needle.Points.Add(new Point(outerStart, needleStart));
            Needle.Points.Add(new Point(outerEnd, needleStart));
            Needle.Points.Add(new Point(innerEnd, needleEnd));
            Needle.Points.Add(new Point(innerStart, needleEnd));
        }

        private void UpdateValue()
        {
            // The channel can be null on load
            double? value = m_channel?.SnappedValue;
            // With no channel the needle rests at MinAngle. Otherwise the channel's SnappedValue
            // is mapped to an angle, and the needle arc is redrawn to match.
            double angle = value != null ? GetAngleForValue(value.Value) : MinAngle;
            NeedleRotate.Angle = angle;
            RenderArc(angle);

            // Only a Gradient needle source depends on the value, so only then is the needle
            // recoloured on each update.
            if (m_needleColorSource?.ColorSourceType == ColorSourceType.Gradient)
            {
                UpdateNeedleColor();
            }

            // With no channel the alarm state is cleared. Because IsAlarmed only acts on a change,
            // the pivot is repainted only when the alarm state flips.
            IsAlarmed = m_channel?.GetIsAlarmed() ?? false;
        }

        private void UpdatePivotColor()
        {
            // Loaded is required so that the overidden method "ApplyTemplate" is called prior to this being called.
            if (m_loaded && !m_usingCustomNeedle)
            {
                // UnsetValue gives the pivot fill back to its style. The alarm brush is used only
                // when a flash provider exists, the flash is on and the channel is alarmed, so the
                // pivot blinks in step with the provider while in alarm.
                var brush = DependencyProperty.UnsetValue;
                if (m_flashProvider != null && m_flashValue && m_isAlarmed)
                {
                    //We can only flash between the TickBrush and the Custom AlarmBrush. Not anything customizable
                    m_pivotAlarmBrush.Color = AlarmColor;
                    brush = m_pivotAlarmBrush;
                }
                Pivot.SetCurrentValue(Shape.FillProperty, brush);
            }
        }

        private double GetAngleForValue(double value)
        {
            // Callers must make sure m_channel is not null. The channel turns the value into a
            // proportion, which GetAngleForProportion then maps onto the sweep.
            double proportion = m_channel.GetProportion(value);
            return GetAngleForProportion(proportion);
        }

        private double GetAngleForProportion(double proportion)
        {
            double angle = MinAngle;
            
            // A channel whose value range is zero pins every tick and the needle to MinAngle.
            // Otherwise the mapping is linear: for example, 0.25 with the defaults gives -180 +
            // 0.25 * 270 = -112.5.
            if (m_channel.GetValueRange() != 0)
            {
                angle = MinAngle + (proportion * (MaxAngle - MinAngle));
            }
 
            return angle;
        }

        protected override void UpdateScale()
        {
            double layoutRootWidth = LayoutRoot.Width;
            double actualWidth = ActualWidth;
            double actualHeight = ActualHeight;
            // The dial is square, so the shorter side sets its size, scaled by Scale percent. For
            // example, a 400 by 200 control at Scale 100 gives a size of 200.
            double size = actualWidth < actualHeight 
                ? actualWidth * (Scale / 100)
                : actualHeight * (Scale / 100);
            // Continuing the example, and assuming LayoutRoot.Width is 300: the left margin is
            // (300 - 400) / -2 = 50 and the top margin is (300 - 200) / -2 = -50.
            var margin = new Thickness(
                (layoutRootWidth - actualWidth) / -2,
                (layoutRootWidth - actualHeight) / -2,
                0,
                0
                );

            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    // Left alignment moves the dial by half the unused width. In the example, (400
                    // - 200) / 2 = 100 is subtracted, so the left margin goes from 50 to -50;
                    // Right alignment adds 100 instead, giving 150.
                    margin.Left -= (actualWidth-size)/2;
                    break;
                case HorizontalAlignment.Right:
                    margin.Left += (actualWidth - size) / 2;
                    break;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
                default:
                    break;
            }
            switch (VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    margin.Top -= (actualHeight - size) / 2;
                    break;
                case VerticalAlignment.Bottom:
                    margin.Top += (actualHeight - size) / 2;
                    break;
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch:
                default:
                    break;
            }

            // Scales the whole layout from its own width down to the computed size. In the
            // example, 200 / 300 ≈ 0.667 on both axes.
            var ratio = size / layoutRootWidth;
            LayoutScale.ScaleX = ratio;
            LayoutScale.ScaleY = ratio;
            LayoutRoot.Margin = margin;
       }

        protected override void UpdateRotate()
        {
            LayoutRotate.Angle = Rotate;
        }

        #endregion

        #region Property change handlers

        private static void OnChannelPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnChannelPropertyChanged(args);
        }

        private void OnChannelPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Before loading, a channel change is only stored, because OnLoaded calls LoadSetup
            // itself. After loading the channel is re-attached and the label, ticks and needle are
            // rebuilt.
            if (m_loaded)
            {
                LoadSetup();
                UpdateFromSource();
                CreateTicks();
                UpdateValue();
            }
        }

        private static void OnDialImagePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnDialImagePropertyChanged(args);
        }

        private void OnDialImagePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // A null DialImage leaves LayoutRoot.Background as it was. Only a non-null image
            // replaces it.
            if (DialImage != null)
            {
                LayoutRoot.Background = new ImageBrush { ImageSource = DialImage.Source };
            }
        }

        private static void OnCustomNeedlePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnCustomNeedlePropertyChanged(args);
        }

        private void OnCustomNeedlePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // CustomNeedle is applied only in the designer. At run time this change does nothing,
            // and CustomNeedleXaml is the one that counts.
            if (DesignTimeHelpers.IsInDesignMode)
            {
                ApplyCustomNeedle(CustomXamlReader.Load(CustomNeedle));
            }
        }

        private static void OnCustomNeedleXamlPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnCustomNeedleXamlPropertyChanged(args);
        }

        private void OnCustomNeedleXamlPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (!DesignTimeHelpers.IsInDesignMode)
            {
                ApplyCustomNeedle(CustomXamlReader.Parse(CustomNeedleXaml));
            }
        }

        private static void OnTickColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnTickColorPropertyChanged(args);
        }

        private void OnTickColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            UpdateTickColors();
        }

        /// <summary>
        /// Only the needle arc gradient copies the tick colour into its stops, so only it needs
        /// rebuilding when the colour changes.
        /// </summary>
        private void m_tickColorSource_ColorChanged(object sender, EventArgs e)
        {
            UpdateNeedleArcFill();
        }

        private void m_tickColorSource_ColorSourceTypeChanged(object sender, EventArgs e)
        {
            UpdateTickColors();
        }

        /// <summary>
        /// Re-applies brushes to the tick elements that already exist without rebuilding them, so
        /// positions and labels stay as they are. It does nothing without a channel.
        /// </summary>
        private void UpdateTickColors()
        {
            if (m_channel != null)
            {
                if (m_channel.Ticks != null)
                {
                    // If the color source is null or a gradient, we want to bind
                    // to each tick's color (and not use a shared brush).
                    object overrideBrush = GetTickOverrideBrush();

                    foreach (var element in Ticks.Children)
                    {
                        object brush = null;

                        // A shared override brush, including UnsetValue for Default, goes to every
                        // child. Otherwise each child gets a new brush bound to the Color of its
                        // tick, which CreateTicks stored as the DataContext.
                        if (overrideBrush != null)
                        {
                            brush = overrideBrush;
                        }
                        else if (m_tickColorSource?.ColorSourceType != ColorSourceType.Default)
                        {
                            brush = new SolidColorBrush();
                            BindingOperations.SetBinding((SolidColorBrush)brush, 
                                SolidColorBrush.ColorProperty,
                                new Binding("Color")
                                {
                                    Source = ((FrameworkElement)element).DataContext
                                });
                        }

                        var tickRectangle = element as Rectangle;

                        // Tick rectangles take the brush as Fill and tick labels take it as
                        // Foreground, so marks and text always share the same colour.
                        if (tickRectangle != null)
                        {
                            tickRectangle.SetCurrentValue(Shape.FillProperty, brush);
                        }
                        else
                        {
                            var tickTextBlock = element as TextBlock;

                            if (tickTextBlock != null)
                            {
                                tickTextBlock.SetCurrentValue(TextBlock.ForegroundProperty, brush);
                            }
                        }
                    }
                }

                UpdateNeedleArcFill();
            }
        }

        private static void OnTickPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnTickPropertyChanged(args);
        }

        /// <summary>
        /// Angles, radii and label rotation all affect geometry, so the arcs, ticks and needle are
        /// rebuilt. CreateNeedleArc runs before UpdateValue so that the arc start is updated before
        /// the end is redrawn.
        /// </summary>
        private void OnTickPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                CreateAlarmMaximumArc();
                CreateAlarmMinimumArc();
                CreateNeedleArc();
                CreateTicks();
                UpdateValue();
            }
        }

        private static void OnNeedleColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnNeedleColorPropertyChanged(args);
        }

        private void OnNeedleColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The shared brush is recoloured in place, so everything already filled with it
            // updates immediately. UpdateNeedleColor then decides which brush the needle should
            // use.
            if (m_needleFillBrush != null)
            {
                m_needleFillBrush.Color = NeedleColor;
            }

            UpdateNeedleColor();
        }

        private static void OnNeedleColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnNeedleColorSourcePropertyChanged(args);
        }

        private void OnNeedleColorSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Only ColorSourceTypeChanged is hooked, because the type decides which brush
            // UpdateNeedleColor picks.
            if (m_needleColorSource != null)
            {
                m_needleColorSource.ColorSourceTypeChanged -= m_needleColorSource_ColorSourceTypeChanged;
            }

            m_needleColorSource = NeedleColorSource;

            if (m_needleColorSource != null)
            {
                m_needleColorSource.ColorSourceTypeChanged += m_needleColorSource_ColorSourceTypeChanged;
            }

            UpdateNeedleColor();
        }

        private void m_needleColorSource_ColorSourceTypeChanged(object sender, EventArgs e)
        {
            UpdateNeedleColor();
        }

        private void UpdateNeedleColor()
        {
            if (m_loaded)
            {
                // Starts at UnsetValue, which gives the needle's look back to its style. That is
                // kept for a Default source, or when there is no source and NeedleColor is
                // transparent.
                object brush = DependencyProperty.UnsetValue;

                if (m_needleColorSource != null)
                {
                    switch (m_needleColorSource.ColorSourceType)
                    {
                        case ColorSourceType.Default:
                            break;
                        case ColorSourceType.Fixed:
                        case ColorSourceType.Channel:
                        case ColorSourceType.ChannelValue:
                            brush = m_needleColorSource.Brush;
                            break;
                        case ColorSourceType.Gradient:
                            // For a Gradient source, NeedleColor asks the source for a colour from
                            // the current channel value. That colour is written into the shared
                            // brush, so the needle changes colour as the value moves.
                            if (m_needleFillBrush != null)
                            {
                                m_needleFillBrush.Color = NeedleColor; // trigger gradient
                            }
                            brush = m_needleFillBrush;
                            break;
                        default:
                            throw new UnexpectedEnumValueException("m_needleColorSource.ColorSourceType",
                                (int)m_needleColorSource.ColorSourceType, typeof(ColorSourceType));
                    }
                }
                else if (NeedleColor != Colors.Transparent)
                {
                    brush = m_needleFillBrush;
                }

                // The built-in needle gets the chosen brush directly. A custom needle keeps its
                // own brush, and only that brush's colour is changed.
                if (!m_usingCustomNeedle)
                {
                    Needle.SetCurrentValue(Shape.FillProperty, brush);
                }
                else if (m_needleFillBrush != null)
                {
                    // A chosen SolidColorBrush has its colour copied across. For anything else,
                    // including UnsetValue, the custom needle gets back its original NeedleFill
                    // colour.
                    m_needleFillBrush.Color = (brush as SolidColorBrush)?.Color ?? m_customNeedleFillColor;
                }
            }
        }

        private static void OnNeedleLayoutPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnNeedleLayoutPropertyChanged(args);
        }

        private void OnNeedleLayoutPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateNeedleLayout();
            }
        }

        private static void OnModePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnModePropertyChanged(args);
        }

        private void OnModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The background is updated even before loading, since it only switches shapes. Ticks
            // and the value need a rebuild because the angle getters clamp differently in each
            // mode.
            UpdateBackground();

            if (m_loaded)
            {
                CreateTicks();
                UpdateValue();
            }
        }

        private static void OnCustomContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnCustomContentChanged(args);

        }

        private void OnCustomContentChanged(DependencyPropertyChangedEventArgs args)
        {
            // CustomContentCanvas holds at most one custom element: the previous one is removed
            // before the new one, if any, is added.
            CustomContentCanvas.Children.Clear();
                
            if(CustomContent != null)
            {
                CustomContentCanvas.Children.Add(CustomContent);    
            }
        }

        private static void OnBackgroundSourcePropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnBackgroundSourcePropertyChanged(args);
        }

        private void OnBackgroundSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The handler is moved from the old source to the new one, so only the current
            // background source can trigger UpdateBackground.
            if (m_backgroundSource != null)
            {
                m_backgroundSource.ColorSourceTypeChanged -= m_backgroundSource_ColorSourceTypeChanged;
            }

            m_backgroundSource = BackgroundSource;

            if (m_backgroundSource != null)
            {
                m_backgroundSource.ColorSourceTypeChanged += m_backgroundSource_ColorSourceTypeChanged;
            }

            UpdateBackground();
        }

        private void m_backgroundSource_ColorSourceTypeChanged(object sender, EventArgs e)
        {
            UpdateBackground();
        }

        private void UpdateBackground()
        {
            // A background source takes priority over the obsolete ShowBackground. With no source
            // and ShowBackground true, the background elements are left as they are.
            if (m_backgroundSource != null)
            {
                bool isCircleMode = Mode == DialMode.Circle;

                switch (m_backgroundSource.ColorSourceType)
                {
                        // default behavior is to allow the resource manager to set
                        // the colors which is hand over to the style via a dynamic
                        // resource.
                    case ColorSourceType.Default:
                        // The Default case uses the style path: each shape's Fill is cleared so
                        // its style supplies the colour, and only the circle pair or the half-moon
                        // pair is shown, according to Mode.
                        CircleBorder.Visibility = isCircleMode ? Visibility.Visible : Visibility.Collapsed;
                        CircleFill.Fill = null;
                        CircleFill.Style = CircleFillEllipseStyle;
                        CircleFill.Visibility = isCircleMode ? Visibility.Visible : Visibility.Collapsed;
                        HalfMoonUpperBorder.Visibility = isCircleMode ? Visibility.Collapsed : Visibility.Visible;
                        HalfMoonUpperFill.Fill = null;
                        HalfMoonUpperFill.Style = HalfMoonUpperFillPathStyle;
                        HalfMoonUpperFill.Visibility = isCircleMode ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    case ColorSourceType.None:
                        // The None case hides all four background shapes whatever the mode.
                        CircleBorder.Visibility = Visibility.Collapsed;
                        CircleFill.Visibility = Visibility.Collapsed;
                        HalfMoonUpperBorder.Visibility = Visibility.Collapsed;
                        HalfMoonUpperFill.Visibility = Visibility.Collapsed;
                        break;
                    case ColorSourceType.Fixed:
                    case ColorSourceType.Channel:
                    case ColorSourceType.ChannelValue:
                    case ColorSourceType.Gradient:
                        // For a colour from the source, the borders are hidden and the styles
                        // removed, so the source's brush shows unstyled. Both fills get the brush,
                        // but only the one for the current mode is visible.
                        CircleBorder.Visibility = Visibility.Collapsed;
                        CircleFill.Style = null;
                        CircleFill.Visibility = isCircleMode ? Visibility.Visible : Visibility.Collapsed;
                        HalfMoonUpperBorder.Visibility = Visibility.Collapsed;
                        HalfMoonUpperFill.Style = null;
                        HalfMoonUpperFill.Visibility = isCircleMode ? Visibility.Collapsed : Visibility.Visible;
                        CircleFill.Fill = m_backgroundSource.Brush;
                        HalfMoonUpperFill.Fill = m_backgroundSource.Brush;
                        break;
                    default:
                        throw new UnexpectedEnumValueException("m_backgroundSource.ColorSourceType",
                            (int)m_backgroundSource.ColorSourceType, typeof(ColorSourceType));
                }
            }
            else if (!(bool)GetValue(ShowBackgroundProperty))
            {
                // With no source and ShowBackground false, every background shape is hidden and
                // the control's own Background is made transparent.
                CircleBorder.Visibility = Visibility.Collapsed;
                CircleFill.Visibility = Visibility.Collapsed;
                HalfMoonUpperBorder.Visibility = Visibility.Collapsed;
                HalfMoonUpperFill.Visibility = Visibility.Collapsed;
                Background = Brushes.Transparent;
            }
        }

        private static void OnAlarmColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnAlarmColorPropertyChanged(args);
        }

        private void OnAlarmColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The brush is recoloured in place so that a pivot already showing the alarm brush
            // picks up the new colour straight away.
            if (m_pivotAlarmBrush != null)
            {
                m_pivotAlarmBrush.Color = AlarmColor;
            }

            UpdatePivotColor();
        }

        private static void OnAlarmColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnAlarmColorSourcePropertyChanged(args);
        }

        /// <summary>
        /// Only ColorChanged is hooked for alarm sources. Each swap recolours the pivot brush,
        /// because the AlarmColor getter now goes through the new source.
        /// </summary>
        private void OnAlarmColorSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_alarmColorSource != null)
            {
                m_alarmColorSource.ColorChanged -= m_alarmColorSource_ColorChanged;
            }

            m_alarmColorSource = AlarmColorSource;

            if (m_alarmColorSource != null)
            {
                m_alarmColorSource.ColorChanged += m_alarmColorSource_ColorChanged;
            }

            if (m_pivotAlarmBrush != null)
            {
                m_pivotAlarmBrush.Color = AlarmColor;
            }

            UpdatePivotColor();
        }

        /// <summary>
        /// A change of source colour affects the pivot and the alarm arc band, so both are
        /// refreshed. The arc fill is rewritten in the shared brush and reaches both arcs.
        /// </summary>
        private void m_alarmColorSource_ColorChanged(object sender, EventArgs e)
        {
            if (m_pivotAlarmBrush != null)
            {
                m_pivotAlarmBrush.Color = AlarmColor;
            }

            UpdatePivotColor();
            UpdateAlarmArcFill();
        }

        private static void OnLabelColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnLabelColorPropertyChanged(args);
        }

        private void OnLabelColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The label brush only exists after UpdateLabelColor has created it, so before then
            // there is nothing to recolour here.
            if (m_labelBrush != null)
            {
                m_labelBrush.Color = LabelColor;
            }

            UpdateLabelColor();
        }

        private static void OnLabelColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnLabelColorSourcePropertyChanged(args);
        }

        private void OnLabelColorSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_labelColorSource != null)
            {
                m_labelColorSource.ColorChanged -= m_labelColorSource_ColorChanged;
            }

            m_labelColorSource = LabelColorSource;

            if (m_labelColorSource != null)
            {
                m_labelColorSource.ColorChanged += m_labelColorSource_ColorChanged;
            }

            UpdateLabelColor();
        }

        private void m_labelColorSource_ColorChanged(object sender, EventArgs e)
        {
            UpdateLabelColor();
        }

        private void UpdateLabelColor()
        {
            if (m_loaded)
            {
                // Starts at UnsetValue, which leaves the label foreground to its style. That is
                // kept for a Default source, or when there is no source and LabelColor is
                // transparent.
                object brush = DependencyProperty.UnsetValue;

                if (m_labelColorSource != null)
                {
                    switch (m_labelColorSource.ColorSourceType)
                    {
                        case ColorSourceType.Default:
                            break;
                        case ColorSourceType.Fixed:
                        case ColorSourceType.Channel:
                        case ColorSourceType.ChannelValue:
                            brush = m_labelColorSource.Brush;
                            break;
                        // Gradient is not supported for labels: a Gradient source, or an unknown
                        // type, throws here.
                        case ColorSourceType.Gradient:
                        default:
                            throw new UnexpectedEnumValueException("m_labelColorSource.ColorSourceType",
                                (int)m_labelColorSource.ColorSourceType, typeof(ColorSourceType));
                    }
                }
                else if (LabelColor != Colors.Transparent)
                {
                    if (m_labelBrush == null)
                    {
                        m_labelBrush = new SolidColorBrush(LabelColor);
                    }

                    brush = m_labelBrush;
                }

                Label.SetCurrentValue(TextBlock.ForegroundProperty, brush);
            }
        }

        private static void OnLabelFormatPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnLabelFormatPropertyChanged(args);
        }

        private void OnLabelFormatPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Rebuilds only the label text; it also works before loading, because Label exists
            // once InitializeComponent has run.
            UpdateFromSource();
        }

        private static void OnLabelFontSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnLabelFontSizePropertyChanged(args);
        }

        private void OnLabelFontSizePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Goes through the LabelFontSize getter, so an active override still wins. Ticks are
            // rebuilt because tick label sizes come from the same value.
            Label.FontSize = LabelFontSize;
            if (m_loaded)
            {
                CreateTicks();
            }
        }

        private static void OnLabelFontSizeOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnLabelFontSizeOverridePropertyChanged(args);
        }

        private void OnLabelFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // An override value that changes while the override is off is ignored until
            // UseLabelFontSizeOverride is turned on.
            if (UseLabelFontSizeOverride)
            {
                Label.FontSize = LabelFontSizeOverride;

                if (m_loaded)
                {
                    CreateTicks();
                }
            }
        }

        private static void OnUseLabelFontSizeOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnUseLabelFontSizeOverridePropertyChanged(args);
        }

        private void OnUseLabelFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Switching the override on or off goes through the getter, so Label shows whichever
            // size now applies, and the tick labels follow after loading.
            Label.FontSize = LabelFontSize;
            if (m_loaded)
            {
                CreateTicks();
            }
        }

        private static void OnLabelPositionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnLabelPositionPropertyChanged(args);
        }

        private void OnLabelPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The label box is set from the Rect as Canvas.Left, Canvas.Top, Width and Height, all
            // in layout units. With the default rect it is 160 by 50 at (70,100).
            Label.SetValue(Canvas.LeftProperty, LabelPosition.Left);
            Label.SetValue(Canvas.TopProperty, LabelPosition.Top);
            Label.Width = LabelPosition.Width;
            Label.Height = LabelPosition.Height;
        }

        private static void OnLabelTextAlignmentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnLabelTextAlignmentPropertyChanged(args);
        }

        private void OnLabelTextAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Label.TextAlignment = LabelTextAlignment;
        }

        private static void OnLabelTextWrappingPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnLabelTextWrappingPropertyChanged(args);
        }

        private void OnLabelTextWrappingPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Label.TextWrapping = LabelTextWrapping;
        }

        private static void OnCircleBorderEllipseStylePropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs args)
        {
            var control = (DialControl)obj;
            control.OnCircleBorderEllipseStylePropertyChanged(args);
        }

        private void OnCircleBorderEllipseStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            CircleBorder.Style = CircleBorderEllipseStyle;
        }

        private static void OnCircleFillEllipseStylePropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs args)
        {
            var control = (DialControl)obj;
            control.OnCircleFillEllipseStylePropertyChanged(args);
        }

        private void OnCircleFillEllipseStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Fill styles are applied only by UpdateBackground, because it alone knows whether the
            // Default path uses the style or a colour source removes it.
            UpdateBackground();
        }

        private static void OnHalfMoonUpperBorderPathStylePropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs args)
        {
            var control = (DialControl)obj;
            control.OnHalfMoonUpperBorderPathStylePropertyChanged(args);
        }

        private void OnHalfMoonUpperBorderPathStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            HalfMoonUpperBorder.Style = HalfMoonUpperBorderPathStyle;
        }

        private static void OnHalfMoonUpperFillPathStylePropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs args)
        {
            var control = (DialControl)obj;
            control.OnHalfMoonUpperFillPathStylePropertyChanged(args);
        }

        private void OnHalfMoonUpperFillPathStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            UpdateBackground();
        }

        private static void OnMinorTickRectangleStylePropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs args)
        {
            var control = (DialControl)obj;
            control.OnMinorTickRectangleStylePropertyChanged(args);
        }

        private void OnMinorTickRectangleStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The minor tick height sets the thickness of the alarm band, so the alarm arcs are
            // rebuilt together with the ticks.
            if (m_loaded)
            {
                CreateAlarmMaximumArc();
                CreateAlarmMinimumArc();
                CreateTicks();
            }
        }

        private static void OnMajorTickRectangleStylePropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs args)
        {
            var control = (DialControl)obj;
            control.OnMajorTickRectangleStylePropertyChanged(args);
        }

        private void OnMajorTickRectangleStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                CreateTicks();
            }
        }

        private static void OnLabelTextBlockStylePropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs args)
        {
            var control = (DialControl)obj;
            control.OnLabelTextBlockStylePropertyChanged(args);
        }

        private void OnLabelTextBlockStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Label.Style = LabelTextBlockStyle;
        }

        private static void OnTickLabelTextBlockStylePropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs args)
        {
            var control = (DialControl)obj;
            control.OnTickLabelTextBlockStylePropertyChanged(args);
        }

        private void OnTickLabelTextBlockStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                CreateTicks();
            }
        }

        private static void OnDescriptionPropertyChanged(DependencyObject obj, 
            DependencyPropertyChangedEventArgs args)
        {
            var channelDialControl = (DialControl)obj;
            channelDialControl.OnDescriptionPropertyChanged(args);
        }

        private void OnDescriptionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
        }

        private static void OnShowAlarmArcsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnShowAlarmArcsPropertyChanged(args);
        }

        private void OnShowAlarmArcsPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            CreateAlarmMaximumArc();
            CreateAlarmMinimumArc();
        }

        private static void OnShowNeedleArcPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var display = (DialControl)obj;
            display.OnShowNeedleArcPropertyChanged(args);
        }

        private void OnShowNeedleArcPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            CreateNeedleArc();
        }

        private static void OnShowBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DialControl)d;
            control.OnShowBackgroundPropertyChanged(e);
        }

        private void OnShowBackgroundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateBackground();
        }

        #endregion

        private void ApplyCustomNeedle(FrameworkElement needle)
        {
            // Clears both the old custom needle and the built-in Pivot and Needle. Exactly one of
            // the two sets is then added back.
            NeedleCanvas.Children.Clear();
            m_needleFillBrush = null;

            if (needle != null)
            {
                m_usingCustomNeedle = true;
                NeedleCanvas.Children.Add(needle);
                // The custom needle's colour is controlled through its "NeedleFill" resource. If
                // that resource is missing or is not a SolidColorBrush, the brush is null and the
                // remembered colour falls back to DefaultNeedleColor.
                m_needleFillBrush = needle.Resources["NeedleFill"] as SolidColorBrush;
                m_customNeedleFillColor = m_needleFillBrush?.Color ?? DefaultNeedleColor;
            }
            else
            {
                // A null needle, for example when the parse returns nothing, puts the built-in
                // Pivot and Needle back with a new brush in NeedleColor, and pivot and needle
                // fills are updated again.
                m_usingCustomNeedle = false;
                NeedleCanvas.Children.Add(Pivot);
                NeedleCanvas.Children.Add(Needle);
                m_needleFillBrush = new SolidColorBrush(NeedleColor);
            }

            // Re-applies the needle colour to whichever needle is now in place. It does nothing
            // before loading, and OnLoaded calls it again anyway.
            UpdateNeedleColor();
       }
    }
}
