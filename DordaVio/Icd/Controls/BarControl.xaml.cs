using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// A control that shows a bar
    /// </summary>
    public partial class BarControl : BaseDashControl, IChannelConsumer, IFlashingControl
	{
        #region Constants
        public static readonly Color DefaultBackgroundColor = Colors.Black;
        public static readonly Color DefaultLabelColor = Colors.White;
        public static readonly Color DefaultTickColor = Colors.White;

        /// <summary>
        /// The default for whether to show the background
        /// </summary>
        public const bool DefaultShowBackground = true;

        /// <summary>
        /// The default for the bar orientation
        /// </summary>
        public const BarOrientation DefaultOrientation = BarOrientation.Horizontal;

        /// <summary>
        /// The default for whether to show the channel name as a part of the label
        /// </summary>
        public const bool DefaultShowName = true;

        /// <summary>
        /// The default for whether to show the channel unit as a part of the label
        /// </summary>
        public const bool DefaultShowUnit = true;

        /// <summary>
        /// The default for label format strings
        /// </summary>
        public const string DefaultLabelFormat = "$name$ ($unit$)";

        /// <summary>
        /// The default for the label font size
        /// </summary>
        public const double DefaultLabelFontSize = 12;

        /// <summary>
        /// The margin by which to draw the bar away from other elements
        /// </summary>
        private const double s_margin = 5;
        #endregion

        #region Fields
        /// <summary>
        /// Whether we have loaded already
        /// </summary>
        private bool m_loaded;

        /// <summary>
        /// The height of the control's label text block
        /// </summary>
        private double m_labelHeight;

        /// <summary>
        /// The width of the control's widest tick label text block
        /// </summary>
        private double m_tickLabelWidth;

        /// <summary>
        /// The height of the control's tallest tick label text block
        /// </summary>
        private double m_tickLabelHeight;

        /// <summary>
        /// The physical offset at which we consider the bar to start
        /// </summary>
        private const double m_minOffset = 0;

        /// <summary>
        /// The physical offset at which we consider the bar to end
        /// </summary>
        private double m_maxOffset;

        /// <summary>
        /// The offset range for the bar
        /// </summary>
        private double m_offsetRange;

        /// <summary>
        /// The offset of the bar's anchor
        /// </summary>
        private double m_anchor;

        /// <summary>
        /// The needle size
        /// </summary>
        private double m_needleSize = 10;

        /// <summary>
        /// The channel we are displaying
        /// </summary>
        private IChannel m_channel;

        /// <summary>
        /// The flash provider we are bound to
        /// </summary>
        private IFlashProvider m_flashProvider;

        /// <summary>
        /// The flash value
        /// </summary>
        private bool m_flashValue;

        /// <summary>
        /// Whether the channel is in alarm or not
        /// </summary>
        private bool m_isAlarmed;

        /// <summary>
        /// The background source
        /// </summary>
        private ColorSource m_backgroundSource;

        /// <summary>
        /// The label color source
        /// </summary>
        private ColorSource m_labelColorSource;

        /// <summary>
        /// The tick color source
        /// </summary>
        private IColorSource m_tickColorSource;

        /// <summary>
        /// The brush used to display the label
        /// </summary>
        private SolidColorBrush m_labelBrush;
        #endregion

        #region Dependency Properties
        public static DependencyProperty DesignChannelProperty = DependencyProperty.Register("DesignChannel", typeof(Channel), typeof(BarControl), new PropertyMetadata(null, OnChannelPropertyChanged));
        public static DependencyProperty ActiveChannelProperty = DependencyProperty.Register("ActiveChannel", typeof(IChannel), typeof(BarControl), new PropertyMetadata(null, OnChannelPropertyChanged));
        public static DependencyProperty BackgroundImageProperty = DependencyProperty.Register("BackgroundImage", typeof(Image), typeof(BarControl), new PropertyMetadata(null, OnBackgroundImagePropertyChanged));
        public static DependencyProperty BarImageProperty = DependencyProperty.Register("BarImage", typeof(Image), typeof(BarControl), new PropertyMetadata(null, OnBarImagePropertyChanged));
        public static DependencyProperty BackgroundSourceProperty = DependencyProperty.Register("BackgroundSource", typeof(ColorSource), typeof(BarControl), new PropertyMetadata(null, OnBackgroundSourcePropertyChanged));
        public static DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(BarOrientation), typeof(BarControl), new PropertyMetadata(DefaultOrientation, OnOrientationPropertyChanged));
        public static DependencyProperty LabelColorProperty = DependencyProperty.Register("LabelColor", typeof(Color), typeof(BarControl), new PropertyMetadata(DefaultLabelColor, OnLabelColorPropertyChanged));
        public static DependencyProperty LabelColorSourceProperty = DependencyProperty.Register("LabelColorSource", typeof(ColorSource), typeof(BarControl), new PropertyMetadata(null, OnLabelColorSourcePropertyChanged));
        public static DependencyProperty LabelFormatProperty = DependencyProperty.Register("LabelFormat", typeof(string), typeof(BarControl), new PropertyMetadata(DefaultLabelFormat, OnLabelFormatPropertyChanged));
        public static DependencyProperty LabelFontSizeProperty = DependencyProperty.Register("LabelFontSize", typeof(double), typeof(BarControl), new PropertyMetadata(DefaultLabelFontSize, OnLabelFontSizePropertyChanged));
        public static DependencyProperty LabelFontSizeOverrideProperty = DependencyProperty.Register("LabelFontSizeOverride", typeof(double), typeof(BarControl), new PropertyMetadata(DefaultLabelFontSize, OnLabelFontSizeOverridePropertyChanged));
        public static DependencyProperty UseLabelFontSizeOverrideProperty = DependencyProperty.Register("UseLabelFontSizeOverride", typeof(bool), typeof(BarControl), new PropertyMetadata(false, OnUseLabelFontSizeOverridePropertyChanged));
        public static DependencyProperty TickColorProperty = DependencyProperty.Register("TickColor", typeof(Color), typeof(BarControl), new PropertyMetadata(DefaultTickColor, OnTickColorPropertyChanged));
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(BarControl), new PropertyMetadata(string.Empty, OnDescriptionPropertyChanged));
        public static DependencyProperty BackgroundBorderStyleProperty = DependencyProperty.Register("BackgroundBorderStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnBackgroundBorderStylePropertyChanged));
        public static DependencyProperty BarBorderStyleProperty = DependencyProperty.Register("BarBorderStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnBarBorderStylePropertyChanged));
        public static DependencyProperty NeedleHorizontalRectangleStyleProperty = DependencyProperty.Register("NeedleHorizontalRectangleStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnNeedleHorizontalRectangleStylePropertyChanged));
        public static DependencyProperty NeedleVerticalRectangleStyleProperty = DependencyProperty.Register("NeedleVerticalRectangleStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnNeedleVerticalRectangleStylePropertyChanged));
        public static DependencyProperty MinorTickHorizontalRectangleStyleProperty = DependencyProperty.Register("MinorTickHorizontalRectangleStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnMinorTickHorizontalRectangleStylePropertyChanged));
        public static DependencyProperty MinorTickVerticalRectangleStyleProperty = DependencyProperty.Register("MinorTickVerticalRectangleStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnMinorTickVerticalRectangleStylePropertyChanged));
        public static DependencyProperty MajorTickHorizontalRectangleStyleProperty = DependencyProperty.Register("MajorTickHorizontalRectangleStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnMajorTickHorizontalRectangleStylePropertyChanged));
        public static DependencyProperty MajorTickVerticalRectangleStyleProperty = DependencyProperty.Register("MajorTickVerticalRectangleStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnMajorTickVerticalRectangleStylePropertyChanged));
        public static DependencyProperty LabelTextBlockStyleProperty = DependencyProperty.Register("LabelTextBlockStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnLabelTextBlockStylePropertyChanged));
        public static DependencyProperty TickLabelTextBlockStyleProperty = DependencyProperty.Register("TickLabelTextBlockStyle", typeof(Style), typeof(BarControl), new PropertyMetadata(null, OnTickLabelTextBlockStylePropertyChanged));
        public static DependencyProperty ShowNameProperty = DependencyProperty.Register("ShowName", typeof(bool), typeof(BarControl), new PropertyMetadata(DefaultShowName));
        public static DependencyProperty ShowUnitProperty = DependencyProperty.Register("ShowUnit", typeof(bool), typeof(BarControl), new PropertyMetadata(DefaultShowUnit));
        public static DependencyProperty ShowBackgroundProperty = DependencyProperty.Register("ShowBackground", typeof(bool), typeof(BarControl), new PropertyMetadata(DefaultShowBackground, OnShowBackgroundPropertyChanged));
        public static DependencyProperty LabelColorOverrideProperty = DependencyProperty.Register("LabelColorOverride", typeof(Color), typeof(BarControl), new PropertyMetadata(DefaultLabelColor));
        public static DependencyProperty UseLabelColorOverrideProperty = DependencyProperty.Register("UseLabelColorOverride", typeof(bool), typeof(BarControl), new PropertyMetadata(false));
        public static DependencyProperty TickColorOverrideProperty = DependencyProperty.Register("TickColorOverride", typeof(Color), typeof(BarControl), new PropertyMetadata(DefaultTickColor));
        public static DependencyProperty UseTickColorOverrideProperty = DependencyProperty.Register("UseTickColorOverride", typeof(bool), typeof(BarControl), new PropertyMetadata(false));
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new <see cref="BarControl"/>
        /// </summary>
        public BarControl()
        {
            // Resources are loaded before InitializeComponent, so that the style lookups by key
            // can find them.
            ResourceLoader.Load();

            InitializeComponent();

            // Clipping keeps ticks, labels and the rotated label from drawing outside the
            // control's bounds.
            ClipToBounds = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The channel used to drive the control
        /// </summary>
        [Category("Toolset - Data")]
        [Description("The channel used to drive the control")]
        public Channel DesignChannel
        {
            get { return (Channel)GetValue(DesignChannelProperty); }
            set { SetValue(DesignChannelProperty, value); }
        }

        /// <summary>
        /// The channel used to drive the control in Toolset and Toolbox
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("The channel used to drive the control in Toolset and Toolbox")]
        public IChannel ActiveChannel
        {
            get { return (IChannel)GetValue(ActiveChannelProperty); }
            set { SetValue(ActiveChannelProperty, value); }
        }

        /// <summary>
        /// The name of the channel we require setting on <see cref="ActiveChannel"/>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("The name of the channel we require setting on ActiveChannel")]
        public string ConsumedChannelName { get; set; }

        /// <summary>
        /// The consumed channel name retained from earlier versions of the control
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("This used to be set for PC-Private datasets for consumption in Lorlaria Toolbox")]
        [Obsolete("ConsumedChannelName should now be used")]
        public string DisplayChannel
        {
            get { return ConsumedChannelName; }
            set { ConsumedChannelName = value; }
        }

        /// <summary>
        /// Whether the name of the channel should be part of the label.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("LabelFormat should be used.")]
        public bool ShowName
        {
            get { return (bool)GetValue(ShowNameProperty); }
            set { SetValue(ShowNameProperty, value); }
        }

        /// <summary>
        /// Whether the unit of the channel should be part of the label.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("LabelFormat should be used.")]
        public bool ShowUnit
        {
            get { return (bool)GetValue(ShowUnitProperty); }
            set { SetValue(ShowUnitProperty, value); }
        }

        /// <summary>
        /// Whether the background of the control should be visible
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("Whether the background of the control should be visible")]
        [Obsolete("BackgroundSource should now be used")]
        public bool ShowBackground
        {
            get { return (bool)GetValue(ShowBackgroundProperty); }
            set { SetValue(ShowBackgroundProperty, value); }
        }

        /// <summary>
        /// A pre-rendered image to be shown as the background of the control
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("A pre-rendered image to be shown as the background of the control")]
        public Image BackgroundImage
        {
            get { return (Image)GetValue(BackgroundImageProperty); }
            set { SetValue(BackgroundImageProperty, value); }
        }

        /// <summary>
        /// A pre-rendered image to be shown as the bar of the control
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("A pre-rendered image to be shown as the bar of the control")]
        public Image BarImage
        {
            get { return (Image)GetValue(BarImageProperty); }
            set { SetValue(BarImageProperty, value); }
        }

        /// <summary>
        /// The orientation of the control
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The orientation of the control")]
        public BarOrientation Orientation
        {
            get { return (BarOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Whether to use the overridden label color
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden label color")]
        [Obsolete("LabelColorSource should be used")]
        public bool UseLabelColorOverride
        {
            get { return (bool)GetValue(UseLabelColorOverrideProperty); }
            set { SetValue(UseLabelColorOverrideProperty, value); }
        }

        /// <summary>
        /// The overridden label color
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The overridden label color")]
        [Obsolete("LabelColorSource should be used")]
        public Color LabelColorOverride
        {
            get { return (Color)GetValue(LabelColorOverrideProperty); }
            set { SetValue(LabelColorOverrideProperty, value); }
        }

        /// <summary>
        /// The source of the background color
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The source of the background color")]
        public ColorSource BackgroundSource
        {
            get { return (ColorSource)GetValue(BackgroundSourceProperty); }
            set { SetValue(BackgroundSourceProperty, value); }
        }

        /// <summary>
        /// The color used to display labels
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The color used to display labels")]
        public Color LabelColor
        {
            get
            {
                Color result = (Color)GetValue(LabelColorProperty);
                // A label colour source can replace the stored colour using the current channel.
                // The stored colour is passed in as its fallback.
                if (m_labelColorSource != null)
                {
                    result = m_labelColorSource.GetColor(result, m_channel);
                }

                return result;
            }
            set { SetValue(LabelColorProperty, value); }
        }

        /// <summary>
        /// The source of the label color
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The source of the label color")]
        public ColorSource LabelColorSource
        {
            get { return (ColorSource)GetValue(LabelColorSourceProperty); }
            set { SetValue(LabelColorSourceProperty, value); }
        }

        /// <summary>
        /// The label format string
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The label format string")]
        public string LabelFormat
        {
            get { return GetValue(LabelFormatProperty) as string; }
            set { SetValue(LabelFormatProperty, value); }
        }

        /// <summary>
        /// The size of the label font
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The size of the label font")]
        public double LabelFontSize
        {
            get
            {
                var result = (double)GetValue(LabelFontSizeProperty);

                // When the override flag is set, the override size replaces the normal size
                // everywhere LabelFontSize is read.
                if (UseLabelFontSizeOverride)
                {
                    result = (double)GetValue(LabelFontSizeOverrideProperty);
                }

                return result;
            }
            set { SetValue(LabelFontSizeProperty, value); }
        }

        /// <summary>
        /// The overridden size of the label font
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The overridden size of the label font")]
        public double LabelFontSizeOverride
        {
            get { return (double)GetValue(LabelFontSizeOverrideProperty); }
            set { SetValue(LabelFontSizeOverrideProperty, value); }
        }

        /// <summary>
        /// Whether to use the overridden size of the label font
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden size of the label font")]
        public bool UseLabelFontSizeOverride
        {
            get { return (bool)GetValue(UseLabelFontSizeOverrideProperty); }
            set { SetValue(UseLabelFontSizeOverrideProperty, value); }
        }

        /// <summary>
        /// The style of the background border
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style BackgroundBorderStyle
        {
            get
            {
                var result = GetValue(BackgroundBorderStyleProperty) as Style;
                if (result == null)
                {
                    // A null style falls back to the application resource of this key, which is
                    // null if the resource is missing. The other style properties follow the same
                    // pattern.
                    result = Application.Current.Resources["ControlBackgroundBorderStyle"] as Style;
                }

                return (result);
            }
            set { SetValue(BackgroundBorderStyleProperty, value); }
        }

        /// <summary>
        /// The style of the bar border
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style BarBorderStyle
        {
            get
            {
                var result = GetValue(BarBorderStyleProperty) as Style;
                if (result == null)
                {
                    result = Application.Current.Resources["BarBorderStyle"] as Style;
                }

                return (result);
            }
            set { SetValue(BarBorderStyleProperty, value); }
        }

        /// <summary>
        /// The style of the needle depending on the <see cref="Orientation"/>
        /// </summary>
        private Style NeedleStyle
        {
            // The needle, minor tick and major tick styles each have a horizontal and a vertical
            // variant. The current Orientation chooses between them.
            get { return (Orientation == BarOrientation.Horizontal) ? NeedleHorizontalRectangleStyle : NeedleVerticalRectangleStyle; }
        }

        /// <summary>
        /// The style of a horizontal bar's needle
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style NeedleHorizontalRectangleStyle
        {
            get
            {
                var result = GetValue(NeedleHorizontalRectangleStyleProperty) as Style;
                if (result == null)
                {
                    result = Application.Current.Resources["BarNeedleHorizontalRectangleStyle"] as Style;
                }

                return result;
            }
            set { SetValue(NeedleHorizontalRectangleStyleProperty, value); }
        }

        /// <summary>
        /// The style of a vertical bar's needle
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style NeedleVerticalRectangleStyle
        {
            get
            {
                var result = GetValue(NeedleVerticalRectangleStyleProperty) as Style;
                if (result == null)
                {
                    result = Application.Current.Resources["BarNeedleVerticalRectangleStyle"] as Style;
                }

                return result;
            }
            set { SetValue(NeedleVerticalRectangleStyleProperty, value); }
        }

        /// <summary>
        /// The style of the minor tick depending on the orientation
        /// </summary>
        private Style MinorTickStyle
        {
            get { return (Orientation == BarOrientation.Horizontal) ? MinorTickHorizontalRectangleStyle : MinorTickVerticalRectangleStyle; }
        }

        /// <summary>
        /// The style of a horizontal bar's minor tick
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style MinorTickHorizontalRectangleStyle
        {
            get
            {
                var result = GetValue(MinorTickHorizontalRectangleStyleProperty) as Style;
                if (result == null)
                {
                    result = Application.Current.Resources["BarMinorTickHorizontalRectangleStyle"] as Style;
                }

                return result;
            }
            set { SetValue(MinorTickHorizontalRectangleStyleProperty, value); }
        }

        /// <summary>
        /// The style of a vertical bar's minor tick
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style MinorTickVerticalRectangleStyle
        {
            get
            {
                var result = GetValue(MinorTickVerticalRectangleStyleProperty) as Style;
                if (result == null)
                {
                    result = Application.Current.Resources["BarMinorTickVerticalRectangleStyle"] as Style;
                }

                return result;
            }
            set { SetValue(MinorTickVerticalRectangleStyleProperty, value); }
        }

        /// <summary>
        /// The style of the major tick depending on the orientation
        /// </summary>
        private Style MajorTickStyle
        {
            get { return (Orientation == BarOrientation.Horizontal) ? MajorTickHorizontalRectangleStyle : MajorTickVerticalRectangleStyle; }
        }

        /// <summary>
        /// The style of a horizontal bar's major tick
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style MajorTickHorizontalRectangleStyle
        {
            get
            {
                var result = GetValue(MajorTickHorizontalRectangleStyleProperty) as Style;
                if (result == null)
                {
                    result = Application.Current.Resources["BarMajorTickHorizontalRectangleStyle"] as Style;
                }

                return result;
            }
            set { SetValue(MajorTickHorizontalRectangleStyleProperty, value); }
        }

        /// <summary>
        /// The style of a vertical bar's major tick
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style MajorTickVerticalRectangleStyle
        {
            get
            {
                var result = GetValue(MajorTickVerticalRectangleStyleProperty) as Style;
                if (result == null)
                {
                    result = Application.Current.Resources["BarMajorTickVerticalRectangleStyle"] as Style;
                }

                return result;
            }
            set { SetValue(MajorTickVerticalRectangleStyleProperty, value); }
        }

        /// <summary>
        /// The style of the channel name label text block
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style LabelTextBlockStyle
        {
            get
            {
                var result = GetValue(LabelTextBlockStyleProperty) as Style;
                if (result == null)
                {
                    result = Application.Current.Resources["LabelTextBlockStyle"] as Style;
                }

                return result;
            }
            set { SetValue(LabelTextBlockStyleProperty, value); }
        }

        /// <summary>
        /// The color used to display ticks
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The color used to display ticks")]
        public Color TickColor
        {
            get 
            {
                Color result = (Color)GetValue(TickColorProperty);
                if (m_tickColorSource != null)
                {
                    // A tick colour source can replace the stored tick colour using the current
                    // channel. The stored colour is its fallback.
                    result = m_tickColorSource.GetColor(result, m_channel);
                }

                return result;
            }
            set { SetValue(TickColorProperty, value); }
        }

        /// <summary>
        /// The source of the tick color override.
        /// </summary>
        private IColorSource TickColorSource
        {
            set
            {
                // The subscription is swapped only when the source differs, and tick colours are
                // refreshed after it changes.
                if (value != m_tickColorSource)
                {
                    if (m_tickColorSource != null)
                    {
                        m_tickColorSource.ColorSourceTypeChanged -= m_tickColorSource_ColorSourceTypeChanged;
                    }

                    m_tickColorSource = value;

                    if (m_tickColorSource != null)
                    {
                        m_tickColorSource.ColorSourceTypeChanged += m_tickColorSource_ColorSourceTypeChanged;
                    }

                    UpdateTickColors();
                }
            }
        }

        /// <summary>
        /// Whether to use the overridden tick color
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden tick color")]
        [Obsolete("TickColorSource should now be used")]
        public bool UseTickColorOverride
        {
            get { return (bool)GetValue(UseTickColorOverrideProperty); }
            set { SetValue(UseTickColorOverrideProperty, value); }
        }

        /// <summary>
        /// The overridden tick color
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The overridden tick color")]
        [Obsolete("TickColorSource should now be used")]
        public Color TickColorOverride
        {
            get { return (Color)GetValue(TickColorOverrideProperty); }
            set { SetValue(TickColorOverrideProperty, value); }
        }

        /// <summary>
        /// The style of the tick label text block
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style TickLabelTextBlockStyle
        {
            get
            {
                var result = GetValue(TickLabelTextBlockStyleProperty) as Style;
                if (result == null)
                {
                    result = Application.Current.Resources["BarTickLabelTextBlockStyle"] as Style;
                }

                return result;
            }
            set { SetValue(TickLabelTextBlockStyleProperty, value); }
        }

        /// <summary>
        /// Describes the control usage
        /// </summary>
        [Category("Toolset - Data")]
        [Description("Describes the control usage")]
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Gets all channel consumers
        /// </summary>
        public override IEnumerable<IChannelConsumer> ChannelConsumers
        {
            get
            {
                // The control lists itself first, then the base consumers, and then any colour
                // sources present, since they also consume channels.
                yield return this;

                foreach (var c in base.ChannelConsumers)
                {
                    yield return c;
                }

                if (m_backgroundSource != null)
                {
                    yield return m_backgroundSource;
                }

                if (m_labelColorSource != null)
                {
                    yield return m_labelColorSource;
                }
            }
        }

        /// <summary>
        /// The flash provider to use with the control
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IFlashProvider FlashProvider
        {
            get { return m_flashProvider; }
            set
            {
                if (value != m_flashProvider)
                {
                    if (m_flashProvider != null)
                    {
                        m_flashProvider.ValueChanged -= m_flashProvider_ValueChanged;
                    }

                    m_flashProvider = value;

                    // As with the channel, the provider is listened to only while the control is
                    // visible. When hidden or absent, the flash value is forced to false.
                    if (m_flashProvider != null && IsVisible)
                    {
                        m_flashProvider.ValueChanged += m_flashProvider_ValueChanged;
                        FlashValue = m_flashProvider.Value;
                    }
                    else
                    {
                        FlashValue = false;
                    }

                    // UpdateFlash is called even when FlashValue did not change, because the
                    // presence of a provider alone changes the opacity rule.
                    UpdateFlash();
                }
            }
        }

        /// <summary>
        /// The value of the flash control
        /// </summary>
        private bool FlashValue
        {
            get { return m_flashValue; }
            set
            {
                if (value != m_flashValue)
                {
                    m_flashValue = value;
                    UpdateFlash();
                }
            }
        }

        /// <summary>
        /// Whether the channel is in alarm or not
        /// </summary>
        private bool IsAlarmed
        {
            get { return (m_isAlarmed); }
            set
            {
                if (value != m_isAlarmed)
                {
                    m_isAlarmed = value;
                    UpdateFlash();
                }
            }
        }

        /// <summary>
        /// The channel that the control will display
        /// </summary>
        private IChannel Channel
        {
            set
            {
                // The setter returns early when given the same channel, so handlers are never
                // subscribed twice.
                if (value != m_channel)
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
                        m_channel.AnchorChanged -= m_channel_PropertyChanged;
                        m_channel.AnchorEnabledChanged -= m_channel_PropertyChanged;
                        m_channel.GradientChanged -= m_channel_PropertyChanged;
                        m_channel.InterpolateGradientChanged -= m_channel_PropertyChanged;
                        m_channel.TickColorSourceChanged -= m_channel_TickColorSourceChanged;
                        m_channel.MajorIncrementChanged -= m_channel_PropertyChanged;
                        m_channel.ShowMajorLabelsChanged -= m_channel_PropertyChanged;
                        m_channel.MinorIncrementChanged -= m_channel_PropertyChanged;
                        m_channel.ShowMinorLabelsChanged -= m_channel_PropertyChanged;
                        m_channel.TicksChanged -= m_channel_PropertyChanged;
                        m_channel.ValueChanged -= m_channel_ValueChanged;

                        // Clearing the tick colour source unhooks its event before the old channel
                        // is dropped.
                        TickColorSource = null;
                    }

                    m_channel = value;
                    // The alarm state is reset whenever the channel changes, so an alarm from the
                    // previous channel does not carry over.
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
                        m_channel.AnchorChanged += m_channel_PropertyChanged;
                        m_channel.AnchorEnabledChanged += m_channel_PropertyChanged;
                        m_channel.GradientChanged += m_channel_PropertyChanged;
                        m_channel.InterpolateGradientChanged += m_channel_PropertyChanged;
                        m_channel.TickColorSourceChanged += m_channel_TickColorSourceChanged;
                        m_channel.MajorIncrementChanged += m_channel_PropertyChanged;
                        m_channel.ShowMajorLabelsChanged += m_channel_PropertyChanged;
                        m_channel.MinorIncrementChanged += m_channel_PropertyChanged;
                        m_channel.ShowMinorLabelsChanged += m_channel_PropertyChanged;
                        m_channel.TicksChanged += m_channel_PropertyChanged;

                        // ValueChanged is wired only while the control is visible.
                        // OnIsVisibleChanged adds and removes it later, so hidden controls skip
                        // value updates.
                        if (IsVisible)
                        {
                            m_channel.ValueChanged += m_channel_ValueChanged;
                        }

                        // The tick colour source follows the channel. It is re-read by
                        // m_channel_TickColorSourceChanged when the channel replaces it.
                        TickColorSource = m_channel.TickColorSource;
                    }
                }
            }
        }

        /// <summary>
        /// The margin by which to draw the bar away from other elements
        /// </summary>
        private double BarMargin
        {
            // The margin collapses to 0 only when there is no channel label and no tick label with
            // both a width and a height. Otherwise it is 5.
            get { return (((m_labelHeight == 0) && ((m_tickLabelHeight == 0) || (m_tickLabelWidth == 0))) ? 0 : s_margin); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called when the visibility of the control changes
        /// </summary>
        protected override void OnIsVisibleChanged()
        {
            // Becoming visible resubscribes the handlers, resynchronises the flash value and
            // redraws the current value, because updates were skipped while hidden. Becoming
            // hidden must unsubscribe the same handlers to keep the subscriptions balanced.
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

        /// <summary>
        /// Called when the size of the control changes
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Call the base class.
            base.OnRenderSizeChanged(sizeInfo);

            // Before load, size changes are ignored and OnLoaded performs the first layout.
            if (m_loaded)
            {
                UpdateMaximumLabelDimensions();
                UpdateBarLayout();

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing these through their setters unhooks every event handler that the
                // control added to the provider and the channel.
                FlashProvider = null;

                Channel = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called when the control is loaded
        /// </summary>
        protected override void OnLoaded()
        {
            // m_loaded is set first because LoadSetup and the update methods below, and
            // UpdateFlash and UpdateLabelColor, do nothing until it is true.
            m_loaded = true;

            // The channel must be selected before UpdateFromSource, which reads it for the
            // gradient, label and ticks.
            LoadSetup();
            UpdateFromSource();
            UpdateBackground();
            UpdateLabelColor();
        }

        /// <summary>
        /// Load (or reload) the setup of the control
        /// </summary>
        /// <remarks>
        /// The setup is typically the values that don't change once the control has loaded
        /// </remarks>
        private void LoadSetup()
        {
            IChannel channel;

            // In design mode a default Channel is created when none is given, so the control
            // always has something to draw. At run time ActiveChannel may be null.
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
        /// Called when a channel property changes
        /// </summary>
        private void m_channel_PropertyChanged(object sender, EventArgs e)
        {
            UpdateFromSource();
        }

        /// <summary>
        /// Called when the tick color source changes.
        /// </summary>
        private void m_channel_TickColorSourceChanged(object sender, EventArgs e)
        {
            TickColorSource = m_channel.TickColorSource;
        }

        /// <summary>
        /// Called when the value changes
        /// </summary>
        private void m_channel_ValueChanged(object sender, EventArgs e)
        {
            UpdateValue();
        }

        /// <summary>
        /// Called when the value of the flash provider changes
        /// </summary>
        private void m_flashProvider_ValueChanged(object sender, EventArgs e)
        {
            FlashValue = m_flashProvider.Value;
        }

        /// <summary>
        /// Update the control from its source channel
        /// </summary>
        private void UpdateFromSource()
        {
            CreateGradientStops();

            Label.Text = (m_channel != null) ? m_channel.GetDisplayName(LabelFormat) : string.Empty;

            UpdateMaximumLabelDimensions();
            UpdateBarLayout();
        }

        /// <summary>
        /// Recalculates the widest label text block
        /// </summary>
        private void UpdateMaximumLabelDimensions()
        {
            var tickLabelTextBlockStyle = TickLabelTextBlockStyle;
            if (tickLabelTextBlockStyle == null)
            {
                throw new SystemException("tickLabelTextBlockStyle == null in UpdateMaximumLabelDimensions method of BarControl");
            }

            // One TextBlock using the tick label style and the current font size measures both the
            // channel label and the tick labels.
            var text = new TextBlock
                           {
                               Style = tickLabelTextBlockStyle,
                               FontSize = LabelFontSize
                           };

            if (Label == null)
            {
                throw new SystemException("this.Label == null in UpdateMaximumLabelDimensions method of BarControl");
            }

            // Labels
            if (Label.Text == string.Empty)
            {
                m_labelHeight = 0;
            }
            else
            {
                var labels = new List<string>
                                 {
                                     Label.Text 
                                 };

                double labelWidth = 0;
                // Only the height is kept from the channel label. Its measured width is discarded
                // because the label spans the control.
                GetTextMetrics(text, labels, ref labelWidth, ref m_labelHeight);
            }

            // Tick labels.
            if (m_channel == null)
            {
                m_tickLabelWidth = 0;
                m_tickLabelHeight = 0;
            }
            else
            {
                // Every tick label is measured, including labels on ticks later dropped by
                // AddTick, so the reserved space may exceed what is shown.
                List<string> tickLabels = m_channel.Ticks.Select(t => t.Label).ToList();
                GetTextMetrics(text, tickLabels, ref m_tickLabelWidth, ref m_tickLabelHeight);
            }
        }

        /// <summary>
        /// Re-calculates the bar dimensions.
        /// </summary>
        /// <param name="barSize">The size of the bar.</param>
        private void UpdateBarDimensions(double barSize)
        {
            // m_minOffset is 0, so the whole bar length becomes the offset range. Example: a
            // 200-wide horizontal bar gives offsets 0 to 200.
            m_maxOffset = barSize - m_minOffset;
            m_offsetRange = m_maxOffset - m_minOffset;

            if (m_channel == null)
            {
                m_anchor = 0;
            }
            else
            {
                if (m_channel.AnchorEnabled)
                {
                    // The anchor offset depends on the new range, so it is recomputed whenever the
                    // bar is resized.
                    m_anchor = GetOffsetForValue(m_channel.Anchor);
                }
                else
                {
                    // Without an anchor, the needle size is read from the current orientation's
                    // needle style by building a throwaway rectangle. If no style is found, the
                    // previous size is kept, starting at 10.
                    Style needleStyle = NeedleStyle;
                    if (needleStyle != null)
                    {
                        var needle = new Rectangle
                        {
                            Style = needleStyle
                        };

                        // Horizontal bars use the style's width and vertical bars use its height,
                        // which is the needle's extent along the bar.
                        m_needleSize = Orientation == BarOrientation.Horizontal ? needle.Width : needle.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Recalculates the layout of the control depending on the size of <see cref="Bar"/>
        /// </summary>
        private void UpdateBarLayout()
        {
            // Bar can be null before InitializeComponent has run, and layout is skipped in that
            // case.
            if (Bar != null)
            {
                var startPoint = new Point();
                var endPoint = new Point();

                double barLeft = 0;
                double barTop = 0;
                double barWidth = 0;
                double barHeight = 0;
                double barLength = 0;

                if (Orientation == BarOrientation.Horizontal)
                {
                    // The bar dimensions must be computed before the bar is positioned, because
                    // the width, anchor and needle size below all depend on them.
                    UpdateBarDimensions(ActualWidth);
                    endPoint.X = 1;

                    var widthAdjustment = BarMargin;

                    barLeft = 0;
                    // The bar starts below the channel label, with half the margin on each side.
                    barTop = m_labelHeight + (widthAdjustment / 2);
                    barWidth = m_offsetRange;
                    // The bar thickness is whatever height remains after the label row, the tick
                    // label row and the margin, but never less than 5.
                    barHeight = System.Math.Max(5, ActualHeight - widthAdjustment - m_labelHeight - m_tickLabelHeight);
                    barLength = barHeight;

                    LabelRotate.Angle = 0;
                    Label.SetValue(Canvas.TopProperty, (double)0);
                }
                else
                {
                    UpdateBarDimensions(ActualHeight);
                    startPoint.Y = 1;

                    var heightAdjustment = BarMargin;

                    // In a vertical bar, the rotated channel label and the tick label column are
                    // stacked to the left of the bar. Their widths are m_labelHeight and
                    // m_tickLabelWidth.
                    barLeft = heightAdjustment + m_labelHeight + m_tickLabelWidth;
                    barTop = 0;
                    // Example: width 100, margin 5, label 16 and tick labels 30 give a bar 49 wide
                    // starting at x=51.
                    barWidth = System.Math.Max(5, ActualWidth - heightAdjustment - m_labelHeight - m_tickLabelWidth);
                    barHeight = m_offsetRange;
                    barLength = barWidth;

                    // The channel label is rotated -90 degrees to read upward. Rotation is about
                    // its top-left corner, so it is moved to the bottom of the control to stay
                    // inside it.
                    LabelRotate.Angle = -90;
                    Label.SetValue(Canvas.TopProperty, ActualHeight);
                }

                if (BarBorder != null)
                {
                    // The border is pushed outward by its own thickness, so the bar's inner area
                    // is exactly the bar rectangle.
                    BarBorder.SetValue(Canvas.LeftProperty, barLeft - BarBorder.BorderThickness.Left);
                    BarBorder.SetValue(Canvas.TopProperty, barTop - BarBorder.BorderThickness.Top);
                    BarBorder.Width = barWidth + (BarBorder.BorderThickness.Left + BarBorder.BorderThickness.Right);
                    BarBorder.Height = barHeight + (BarBorder.BorderThickness.Top + BarBorder.BorderThickness.Bottom);
                }

                Bar.SetValue(Canvas.LeftProperty, barLeft);
                Bar.SetValue(Canvas.TopProperty, barTop);
                Bar.Width = barWidth;
                Bar.Height = barHeight;

                // The horizontal brush runs from (0,0) to (1,0), left to right. The vertical brush
                // runs from (0,1) to (0,0), bottom to top, which matches the inverted vertical
                // offsets.
                BarBrush.StartPoint = startPoint;
                BarBrush.EndPoint = endPoint;

                // Ticks are rebuilt before the value is applied, and both use the offsets just
                // computed, so they agree with the new size.
                CreateTicks(barLength, barLeft);
                UpdateValue();
            }
        }

        /// <summary>
        /// Create the gradient stops that make up the brush for <see cref="Bar"/>
        /// </summary>
        private void CreateGradientStops()
        {
            // The stops are rebuilt from scratch each time, so stops removed from the channel
            // gradient do not linger.
            BarBrush.GradientStops.Clear();

            if (m_channel != null)
            {
                if ((m_channel.Gradient != null) && m_channel.Gradient.Any())
                {
                    bool first = true;
                    Color previousColor = Colors.Black;

                    foreach (IGradientStop g in m_channel.Gradient)
                    {
                        // The alpha is fixed at 207 so that the bar is slightly translucent
                        // whatever alpha the gradient colour carries.
                        var gradientColor = new Color
                                                {
                                                    R = g.Color.R,
                                                    G = g.Color.G,
                                                    B = g.Color.B,
                                                    A = 207
                                                };

                        // Stop offsets are proportions of the channel range, so the gradient lines
                        // up with the values it marks along the bar.
                        double offsetProportion = m_channel.GetProportion(g.Value);

                        // When interpolation is off, each stop after the first is preceded by a
                        // stop in the previous colour at almost the same offset. This makes the
                        // colour change as a hard step instead of a blend.
                        if (!(first || m_channel.InterpolateGradient))
                        {
                            var lastStop = new GradientStop
                                               {
                                                   Color = previousColor,
                                                   Offset = offsetProportion - double.Epsilon
                                               };
                            BarBrush.GradientStops.Add(lastStop);
                        }

                        var stop = new GradientStop
                                        {
                                            Color = gradientColor,
                                            Offset = offsetProportion
                                        };

                        BarBrush.GradientStops.Add(stop);

                        previousColor = gradientColor;
                        first = false;
                    }
                }
                else
                {
                    // With no gradient, two stops of the same colour at 0 and 1 give a solid fill,
                    // which is still held in the shared linear brush.
                    var color = new Color
                                    {
                                        R = m_channel.Color.R,
                                        G = m_channel.Color.G,
                                        B = m_channel.Color.B,
                                        A = 207
                                    };

                    BarBrush.GradientStops.Add(new GradientStop
                                                   {
                                                       Color = color,
                                                       Offset = 0.0
                                                   });

                    BarBrush.GradientStops.Add(new GradientStop
                                                   {
                                                       Color = color,
                                                       Offset = 1
                                                   });
                }
            }
        }

        private void CreateTicks(double barSize, double barLeft)
        {
            // All tick visuals are discarded on each layout pass and rebuilt for the current size,
            // orientation and styles.
            Ticks.Children.Clear();
            if ((m_channel != null) && (m_channel.Ticks != null))
            {
                double controlWidth = ActualWidth;
                double controlHeight = ActualHeight;

                var tickLabelTextBlockStyle = TickLabelTextBlockStyle;
                if (tickLabelTextBlockStyle == null)
                {
                    throw new SystemException("tickLabelTextBlockStyle == null in CreateTicks method of BarControl");
                }

                var minorTickStyle = MinorTickStyle;
                if (minorTickStyle == null)
                {
                    throw new SystemException("minorTickStyle == null in CreateTicks method of BarControl");
                }

                var majorTickStyle = MajorTickStyle;
                if (majorTickStyle == null)
                {
                    throw new SystemException("majorTickStyle == null in CreateTicks method of BarControl");
                }

                // The three styles are checked up front and a missing one throws before any tick
                // is created, so the tick canvas is never left half built.
                var tickOverrideBrush = GetTickOverrideBrush();
                foreach (ITick tick in m_channel.Ticks)
                {
                    // Tick percentages run from 0 to 100 and are turned into a 0 to 1 proportion
                    // before being mapped to a bar offset.
                    var offset = GetOffsetForProportion(tick.Percentage / 100);
                    // The override brush is shared by every tick. Only when it is null does each
                    // tick get its own brush bound to that tick's Color.
                    object tickBrush = tickOverrideBrush;
                    if (tickBrush == null)
                    {
                        var brush = new SolidColorBrush();
                        BindingOperations.SetBinding(brush, SolidColorBrush.ColorProperty, new Binding("Color") { Source = tick });
                        tickBrush = brush;
                    }

                    bool isMajorTick = tick.TickType == TickType.Major;
                    // A tick label is added only if its tick mark fitted within the bar, so labels
                    // never appear for ticks that were clipped at the ends.
                    bool tickAdded = AddTick(tick, isMajorTick ? majorTickStyle : minorTickStyle, barLeft, barSize, offset, tickBrush);

                    if (!String.IsNullOrEmpty(tick.Label))
                    {
                        if (tickAdded)
                        {
                            AddTickLabel(tick, tickLabelTextBlockStyle, m_labelHeight, controlHeight, controlWidth, offset, tickBrush);
                        }
                    }
                }
            }
        }

        private object GetTickOverrideBrush()
        {
            object tickOverrideBrush = null;

            if (m_tickColorSource != null)
            {
                switch (m_tickColorSource.ColorSourceType)
                {
                    // A gradient source yields null here, so ticks fall back to their per-tick
                    // bound colour.
                    case ColorSourceType.Gradient:
                        // Not allowed.
                        break;

                    case ColorSourceType.Default:
                        // UnsetValue is a sentinel distinct from null. Null makes callers bind
                        // each tick to its own colour. UnsetValue passed to SetCurrentValue lets
                        // the style's fill or foreground apply.
                        tickOverrideBrush = DependencyProperty.UnsetValue;
                        break;

                    case ColorSourceType.Fixed:
                    case ColorSourceType.Channel:
                    case ColorSourceType.ChannelValue:
                        tickOverrideBrush = m_tickColorSource.Brush;
                        break;

                    default:
                        // Any colour source type not listed above throws, so a new enum member
                        // must be handled here explicitly.
                        throw new UnexpectedEnumValueException("m_tickColorSource.ColorSourceType", (int)m_tickColorSource.ColorSourceType, typeof(ColorSourceType));
                }
            }
            return tickOverrideBrush;
        }

        /// <summary>
        /// Add a tick to the bar.
        /// </summary>
        /// <param name="tick">The tick to add.</param>
        /// <param name="style">The style of the tick.</param>
        /// <param name="barLeft">The offset of the left hand side of the bar.</param>
        /// <param name="barSize">The size of the bar</param>
        /// <param name="offset">The offset of the tick on the bar.</param>
        /// <param name="tickBrush">The tick brush.</param>
        private bool AddTick(ITick tick, Style style, double barLeft, double barSize, double offset, object tickBrush)
        {
            bool result = true;

            var rectangle = new Rectangle
            {
                Style = style,
                DataContext = tick
            };

            // SetCurrentValue is used instead of SetValue so that the style can still supply the
            // fill when the brush is UnsetValue.
            rectangle.SetCurrentValue(Shape.FillProperty, tickBrush);

            double width = rectangle.Width;
            double height = rectangle.Height;

            if (Orientation == BarOrientation.Horizontal)
            {
                double left = offset - (width / 2);
                double widthAdjustment = BarMargin;

                // The tick must lie strictly inside the bar. Ticks touching or overhanging either
                // end are dropped. Example: a width of 2 at offset 0 gives left -1 and is
                // rejected.
                if ((left > 0) && ((left + width) < m_maxOffset))
                {
                    // Major ticks span the full bar thickness and minor ticks span half of it.
                    // Both are centred across the bar.
                    height = tick.TickType == TickType.Major
                                 ? barSize
                                 : barSize / 2;

                    rectangle.SetValue(Canvas.LeftProperty, left);
                    // The vertical centre of the tick is offset by the label row and half the
                    // margin, so it matches the bar's top edge set in UpdateBarLayout.
                    rectangle.SetValue(Canvas.TopProperty, (barSize / 2) - (height / 2) + m_labelHeight + (widthAdjustment / 2));
                    rectangle.Height = height;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                double top = offset - (height / 2);

                if ((top > 0) && ((top + height) < m_maxOffset))
                {
                    width = tick.TickType == TickType.Major
                            ? barSize
                            : barSize / 2;

                    // Example: a bar 20 wide at barLeft 30 puts a minor tick 10 wide at 30 + (10 -
                    // 5) = 35.
                    rectangle.SetValue(Canvas.LeftProperty, barLeft + ((barSize / 2) - (width / 2)));
                    rectangle.SetValue(Canvas.TopProperty, top);
                    rectangle.Width = width;
                }
                else
                {
                    result = false;
                }
            }

            if (result)
            {
                Ticks.Children.Add(rectangle);
            }

            return result;
        }

        /// <summary>
        /// Add a tick label to the bar.
        /// </summary>
        /// <param name="tick">The tick to add.</param>
        /// <param name="style">The style of the tick.</param>
        /// <param name="labelSize">The size of a label.</param>
        /// <param name="controlHeight">The height of the control.</param>
        /// <param name="controlWidth">The width of the control.</param>
        /// <param name="offset">The offset of the tick on the bar.</param>
        /// <param name="tickBrush">The brush to use for the tick.</param>
        private void AddTickLabel(ITick tick, Style style, double labelSize, double controlHeight, double controlWidth, double offset, object tickBrush)
        {
            var label = new TextBlock
                            {
                                Style = style,
                                DataContext = tick,
                                FontSize = LabelFontSize,
                                Text = tick.Label,
                                Width = m_tickLabelWidth,
                                Height = m_tickLabelHeight,
                            };

            label.SetCurrentValue(TextBlock.ForegroundProperty, tickBrush);

            if (Orientation == BarOrientation.Horizontal)
            {
                // In a horizontal bar the label is centred under its tick and pinned to the bottom
                // edge of the control.
                double left = offset - (m_tickLabelWidth / 2);

                label.SetValue(Canvas.LeftProperty, left);
                label.SetValue(Canvas.TopProperty, controlHeight - m_tickLabelHeight);
            }
            else
            {
                double widthAdjustment = BarMargin;

                double top = offset - (m_tickLabelHeight / 2);

                // In a vertical bar, labels sit in the column between the rotated channel label
                // and the bar, right-aligned so that they end against the bar.
                label.SetValue(Canvas.LeftProperty, labelSize + (widthAdjustment / 2));
                label.TextAlignment = TextAlignment.Right;
                label.SetValue(Canvas.TopProperty, top);
            }

            Ticks.Children.Add(label);
        }

        /// <summary>
        /// Update the control from the source value
        /// </summary>
        private void UpdateValue()
        {
            double sourceOffset;

            if (m_channel != null)
            {
                double? snappedValue = m_channel.SnappedValue;
                // When the channel has no snapped value, the source offset falls back to the
                // anchor. With an anchor this gives a zero-length fill; without one, the needle
                // sits where the anchor offset was last computed.
                sourceOffset = snappedValue.HasValue ? GetOffsetForValue(snappedValue.Value) : m_anchor;
            }
            else
            {
                // With no channel, the source offset is the far end of the bar. The branches below
                // treat a missing channel as anchored, so the fill runs from the anchor to the end
                // and the empty control shows a full bar.
                sourceOffset = m_maxOffset;
            }

            if (Orientation == BarOrientation.Horizontal)
            {
                double barHeight = Bar.Height;

                // Anchored mode fills the span between the anchor and the value, in whichever
                // direction the value lies. The clip rectangle is always built with a non-negative
                // width.
                if ((m_channel == null) || m_channel.AnchorEnabled)
                {
                    if (sourceOffset >= m_anchor)
                    {
                        // Example: anchor 40 and value offset 100 give a clip from x=40 with width
                        // 60.
                        ClipRect.Rect = new Rect(m_anchor - m_minOffset, 0, sourceOffset - m_anchor, barHeight);
                    }
                    else
                    {
                        // Example: anchor 40 and value offset 10 give a clip from x=10 with width
                        // 30, so values below the anchor fill back toward the start.
                        ClipRect.Rect = new Rect(sourceOffset - m_minOffset, 0, m_anchor - sourceOffset, barHeight);
                    }
                }
                else
                {
                    // Needle mode shows a window of m_needleSize centred on the value. It is then
                    // clamped so that it stays fully inside the bar at either end.
                    double left = (sourceOffset - m_minOffset) - (m_needleSize / 2);
                    // Example: range 200 and needle 10. A value offset of 2 gives left -3, which
                    // is clamped to 0. A value offset of 199 gives left 194, which is clamped to
                    // 190.
                    left = System.Math.Min(System.Math.Max(left, 0), m_offsetRange - m_needleSize);
                    ClipRect.Rect = new Rect(left, 0, m_needleSize, barHeight);
                }
            }
            else
            {
                double barWidth = Bar.Width;

                if ((m_channel == null) || m_channel.AnchorEnabled)
                {
                    if (sourceOffset >= m_anchor)
                    {
                        // Vertical offsets grow downward and a higher value maps to a smaller
                        // offset, so "source >= anchor" here means the value is below the anchor
                        // on screen.
                        ClipRect.Rect = new Rect(0, m_anchor - m_minOffset, barWidth, sourceOffset - m_anchor);
                    }
                    else
                    {
                        ClipRect.Rect = new Rect(0, sourceOffset - m_minOffset, barWidth, m_anchor - sourceOffset);
                    }
                }
                else
                {
                    double top = (sourceOffset - m_minOffset) - (m_needleSize / 2);
                    top = System.Math.Min(System.Math.Max(top, 0), m_offsetRange - m_needleSize);
                    ClipRect.Rect = new Rect(0, top, barWidth, m_needleSize);
                }
            }

            // The alarm state is refreshed on every value update. Its setter calls UpdateFlash
            // only when the state actually changes.
            IsAlarmed = (m_channel != null) && m_channel.GetIsAlarmed();
        }

        /// <summary>
        /// The bar is dimmed to half opacity only while a flash provider is attached, the channel
        /// is in alarm and the flash value is false. Every other combination leaves it at full
        /// opacity, so toggling the flash value makes an alarmed bar blink. The m_loaded check
        /// keeps this from touching Bar before the visual tree is ready.
        /// </summary>
        private void UpdateFlash()
        {
            if (m_loaded)
            {
                // Example: provider attached, alarmed and flash value false gives 0.5. If the
                // flash value is true, or there is no alarm, or there is no provider, the result
                // is 1.
                Bar.Opacity = (m_flashProvider == null || !m_isAlarmed || m_flashValue) ? 1 : 0.5;
            }
        }

        /// <summary>
        /// Get the offset in the bar that is equivalent to a value
        /// </summary>
        /// <param name="value">The value</param>
        private double GetOffsetForValue(double value)
        {
            double result = 0;

            if (m_channel != null)
            {
                double proportion = m_channel.GetProportion(value);
                result = GetOffsetForProportion(proportion);
            }

            return result;
        }

        /// <summary>
        /// Get the offset in the bar that is equivalent to a proportion
        /// </summary>
        /// <param name="proportion">The proportion</param>
        private double GetOffsetForProportion(double proportion)
        {
            // This returns 0 when there is no channel, regardless of the proportion passed in.
            double offset = 0;

            if (m_channel != null)
            {
                // A vertical bar is inverted so that proportion 0 sits at the bottom (offset
                // m_maxOffset) and proportion 1 at the top. Example: range 200 and proportion 0.25
                // give 50 for a horizontal bar and 150 for a vertical bar.
                offset = Orientation == BarOrientation.Horizontal ?
                    (m_minOffset + (proportion * (m_offsetRange))) :
                    (m_maxOffset - (proportion * (m_offsetRange)));
            }

            return offset;
        }

        /// <summary>
        /// Gets the maximum width and height of a given block of text
        /// </summary>
        private void GetTextMetrics(TextBlock text, List<string> strings, ref double maxWidth, ref double maxHeight)
        {
            // The results are reset to zero first, so an empty list, or one with only blank
            // strings, yields 0 by 0.
            maxWidth = 0;
            maxHeight = 0;

            foreach (string s in strings)
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    text.Text = s;
                    // The text is measured with unbounded space, so the result is its natural
                    // single-pass size with no wrapping constraint.
                    text.Measure(new Size(double.MaxValue, double.MaxValue));

                    double width = text.DesiredSize.Width;
                    double height = text.DesiredSize.Height;

                    if (width > maxWidth)
                    {
                        maxWidth = width;
                    }
                    if (height > maxHeight)
                    {
                        maxHeight = height;
                    }
                }
            }
        }

        protected override void UpdateScale()
        {
            // Scale is a percentage, so 150 gives a factor of 1.5 on both axes through the layout
            // transform.
            double scale = Scale / 100.0;
            LayoutScale.ScaleX = scale;
            LayoutScale.ScaleY = scale;
        }

        protected override void UpdateRotate()
        {
            LayoutRotate.Angle = Rotate;
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Called when the channel property changes
        /// </summary>
        private static void OnChannelPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnChannelPropertyChanged(args);
        }

        /// <summary>
        /// Called when the channel property changes
        /// </summary>
        private void OnChannelPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Channel changes before load are ignored here and picked up by OnLoaded.
            if (m_loaded)
            {
                LoadSetup();
                UpdateFromSource();
            }
        }

        /// <summary>
        /// Called when the background image property changes
        /// </summary>
        private static void OnBackgroundImagePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnBackgroundImagePropertyChanged(args);
        }

        /// <summary>
        /// Called when the background image property changes
        /// </summary>
        private void OnBackgroundImagePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (BackgroundImage != null)
            {
                // The background image is painted through LayoutRoot and drawn under both the
                // border and the bar canvas.
                LayoutRoot.Background = new ImageBrush { ImageSource = BackgroundImage.Source };
            }
            else
            {
                LayoutRoot.Background = null;
            }
        }

        /// <summary>
        /// Called when the bar image property changes
        /// </summary>
        private static void OnBarImagePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnBarImagePropertyChanged(args);
        }

        /// <summary>
        /// Called when the bar image property changes
        /// </summary>
        private void OnBarImagePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Called when the background source property changes
        /// </summary>
        private static void OnBackgroundSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnBackgroundSourcePropertyChanged(args);
        }

        /// <summary>
        /// Called when the background source property changes
        /// </summary>
        private void OnBackgroundSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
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

        /// <summary>
        /// Called when the background color source type changes
        /// </summary>
        private void m_backgroundSource_ColorSourceTypeChanged(object sender, EventArgs e)
        {
            UpdateBackground();
        }

        /// <summary>
        /// Update the background of the control
        /// </summary>
        private void UpdateBackground()
        {
            if (m_backgroundSource != null)
            {
                switch (m_backgroundSource.ColorSourceType)
                {
                    // Default shows the styled background border and clears the control
                    // background, so the border supplies the look.
                    case ColorSourceType.Default:
                        BackgroundBorder.Visibility = Visibility.Visible;
                        Background = null;
                        break;

                    case ColorSourceType.None:
                        BackgroundBorder.Visibility = Visibility.Collapsed;
                        Background = Brushes.Transparent;
                        break;

                    // Fixed and ChannelValue sources hide the border and paint the control with
                    // the source brush. Channel and Gradient are not listed and throw.
                    case ColorSourceType.Fixed:
                    case ColorSourceType.ChannelValue:
                        BackgroundBorder.Visibility = Visibility.Collapsed;
                        Background = m_backgroundSource.Brush;
                        break;

                    default:
                        throw new UnexpectedEnumValueException("m_backgroundSource.ColorSourceType", (int)m_backgroundSource.ColorSourceType, typeof(ColorSourceType));
                }
            }
            else
            {
                // Without a source, ShowBackground false hides the background. True leaves
                // whatever background was already applied.
                if (!ShowBackground)
                {
                    BackgroundBorder.Visibility = Visibility.Collapsed;
                    Background = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Called when the orientation property changes
        /// </summary>
        private static void OnOrientationPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnOrientationPropertyChanged(args);
        }

        /// <summary>
        /// Called when the orientation property changes
        /// </summary>
        private void OnOrientationPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateMaximumLabelDimensions();
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the show name property changes
        /// </summary>
        private static void OnShowNamePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnShowNamePropertyChanged(args);
        }

        /// <summary>
        /// Called when the show name property changes
        /// </summary>
        private void OnShowNamePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateFromSource();
            }
        }

        /// <summary>
        /// Called when the show unit property changes
        /// </summary>
        private static void OnShowUnitPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnShowUnitPropertyChanged(args);
        }

        /// <summary>
        /// Called when the show unit property changes
        /// </summary>
        private void OnShowUnitPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateFromSource();
            }
        }

        /// <summary>
        /// Called when the label color property changes.
        /// </summary>
        private static void OnLabelColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnLabelColorPropertyChanged(args);
        }

        /// <summary>
        /// Called when the label color property changes.
        /// </summary>
        private void OnLabelColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_labelBrush != null)
            {
                m_labelBrush.Color = LabelColor;
            }

            UpdateLabelColor();
        }

        /// <summary>
        /// Called when the label color source property changes.
        /// </summary>
        private static void OnLabelColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnLabelColorSourcePropertyChanged(args);
        }

        /// <summary>
        /// Called when the label color source property changes.
        /// </summary>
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

        /// <summary>
        /// Called when the label source color changes.
        /// </summary>
        private void m_labelColorSource_ColorChanged(object sender, EventArgs e)
        {
            UpdateLabelColor();
        }

        /// <summary>
        /// Updates the label color based on the label color source and the label color.
        /// </summary>
        private void UpdateLabelColor()
        {
            if (m_loaded)
            {
                // UnsetValue lets the label style's foreground apply. This is used for a Default
                // source, or when no source is set and LabelColor is Transparent.
                object labelColor = DependencyProperty.UnsetValue;
                if (m_labelColorSource != null)
                {
                    switch (m_labelColorSource.ColorSourceType)
                    {
                        case ColorSourceType.Default:
                            break;

                        case ColorSourceType.Fixed:
                        case ColorSourceType.Channel:
                        case ColorSourceType.ChannelValue:
                            labelColor = m_labelColorSource.Brush;
                            break;

                        // Gradient colour sources are not accepted for labels and fall through to
                        // the throw.
                        case ColorSourceType.Gradient:
                            // Not permitted.
                        default:
                            throw new UnexpectedEnumValueException("m_labelColorSource.ColorSourceType", (int)m_labelColorSource.ColorSourceType, typeof(ColorSourceType));
                    }
                }
                else
                {
                    if (LabelColor != Colors.Transparent)
                    {
                        // The label brush is created once and reused. OnLabelColorPropertyChanged
                        // updates its Color in place.
                        if (m_labelBrush == null)
                        {
                            m_labelBrush = new SolidColorBrush(LabelColor);
                        }

                        labelColor = m_labelBrush;
                    }
                }

                // SetCurrentValue keeps the Label's style able to supply the foreground when the
                // value is UnsetValue.
                Label.SetCurrentValue(TextBlock.ForegroundProperty, labelColor);
            }
        }

        /// <summary>
        /// Called when the label format property changes.
        /// </summary>
        private static void OnLabelFormatPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnLabelFormatPropertyChanged(args);
        }

        /// <summary>
        /// Called when the label format property changes.
        /// </summary>
        private void OnLabelFormatPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            UpdateFromSource();
        }

        /// <summary>
        /// Called when the label font size changes
        /// </summary>
        private static void OnLabelFontSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnLabelFontSizePropertyChanged(args);
        }

        /// <summary>
        /// Called when the label font size changes
        /// </summary>
        private void OnLabelFontSizePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The label font size is applied immediately, even before load. The label dimensions,
            // which depend on it, are remeasured only once the control is loaded.
            Label.FontSize = LabelFontSize;

            if (m_loaded)
            {
                UpdateMaximumLabelDimensions();
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the label font size override changes
        /// </summary>
        private static void OnLabelFontSizeOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnLabelFontSizeOverridePropertyChanged(args);
        }

        /// <summary>
        /// Called when the label font size override changes
        /// </summary>
        private void OnLabelFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // A change to the override size affects the label only while the override is in use.
            if (UseLabelFontSizeOverride)
            {
                Label.FontSize = LabelFontSizeOverride;

                if (m_loaded)
                {
                    UpdateMaximumLabelDimensions();
                    UpdateBarLayout();
                }
            }
        }

        /// <summary>
        /// Called when the use label font size override changes
        /// </summary>
        private static void OnUseLabelFontSizeOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnUseLabelFontSizeOverridePropertyChanged(args);
        }

        /// <summary>
        /// Called when the use label font size override changes
        /// </summary>
        private void OnUseLabelFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Label.FontSize = LabelFontSize;

            if (m_loaded)
            {
                UpdateMaximumLabelDimensions();
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the tick color property changes.
        /// </summary>
        private static void OnTickColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnTickColorPropertyChanged(args);
        }

        /// <summary>
        /// Called when the tick color property changes.
        /// </summary>
        private void OnTickColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            UpdateTickColors();
        }

        /// <summary>
        /// Called when the tick color source type changes.
        /// </summary>
        private void m_tickColorSource_ColorSourceTypeChanged(object sender, EventArgs e)
        {
            UpdateTickColors();
        }

        /// <summary>
        /// Update the colors of all tick items.
        /// </summary>
        private void UpdateTickColors()
        {
            if ((m_channel != null) && (m_channel.Ticks != null))
            {
                var tickBrush = GetTickOverrideBrush();

                // Tick colours are updated in place on the existing rectangles and labels without
                // rebuilding them. Bound brushes read the colour from each element's tick
                // DataContext.
                foreach (FrameworkElement tick in Ticks.Children)
                {
                    object brush = tickBrush;
                    if (brush == null)
                    {
                        var boundBrush = new SolidColorBrush();
                        BindingOperations.SetBinding(boundBrush, SolidColorBrush.ColorProperty, new Binding("Color") { Source = tick.DataContext });
                        brush = boundBrush;
                    }

                    var rectangle = tick as Rectangle;
                    if (rectangle != null)
                    {
                        rectangle.SetCurrentValue(Shape.FillProperty, brush);
                    }
                    else
                    {
                        var label = tick as TextBlock;
                        if (label != null)
                        {
                            label.SetCurrentValue(TextBlock.ForegroundProperty, brush);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Called when the background border style property changes
        /// </summary>
        private static void OnBackgroundBorderStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnBackgroundBorderStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the background border style property changes
        /// </summary>
        private void OnBackgroundBorderStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            BackgroundBorder.Style = BackgroundBorderStyle;
        }

        /// <summary>
        /// Called when the bar border style property changes
        /// </summary>
        private static void OnBarBorderStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnBarBorderStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the bar border style property changes
        /// </summary>
        private void OnBarBorderStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            BarBorder.Style = BarBorderStyle;
        }

        /// <summary>
        /// Called when the needle horizontal rectangle style property changes
        /// </summary>
        private static void OnNeedleHorizontalRectangleStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnNeedleHorizontalRectangleStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the needle horizontal rectangle style property changes
        /// </summary>
        private void OnNeedleHorizontalRectangleStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the needle vertical rectangle style property changes
        /// </summary>
        private static void OnNeedleVerticalRectangleStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnNeedleVerticalRectangleStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the needle vertical rectangle style property changes
        /// </summary>
        private void OnNeedleVerticalRectangleStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the minor tick horizontal rectangle style property changes
        /// </summary>
        private static void OnMinorTickHorizontalRectangleStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnMinorTickHorizontalRectangleStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the minor tick horizontal rectangle style property changes
        /// </summary>
        private void OnMinorTickHorizontalRectangleStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the minor tick vertical rectangle style property changes
        /// </summary>
        private static void OnMinorTickVerticalRectangleStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnMinorTickVerticalRectangleStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the minor tick vertical rectangle style property changes
        /// </summary>
        private void OnMinorTickVerticalRectangleStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the major tick horizontal rectangle style property changes
        /// </summary>
        private static void OnMajorTickHorizontalRectangleStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnMajorTickHorizontalRectangleStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the major tick horizontal rectangle style property changes
        /// </summary>
        private void OnMajorTickHorizontalRectangleStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the major tick vertical rectangle style property changes
        /// </summary>
        private static void OnMajorTickVerticalRectangleStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnMajorTickVerticalRectangleStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the major tick vertical rectangle style property changes
        /// </summary>
        private void OnMajorTickVerticalRectangleStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the channel name label text block style property changes
        /// </summary>
        private static void OnLabelTextBlockStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnLabelTextBlockStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the channel name label text block style property changes
        /// </summary>
        private void OnLabelTextBlockStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Label.Style = LabelTextBlockStyle;
        }

        /// <summary>
        /// Called when the tick label text block style property changes
        /// </summary>
        private static void OnTickLabelTextBlockStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnTickLabelTextBlockStylePropertyChanged(args);
        }

        /// <summary>
        /// Called when the tick label text block style property changes
        /// </summary>
        private void OnTickLabelTextBlockStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UpdateMaximumLabelDimensions();
                UpdateBarLayout();
            }
        }

        /// <summary>
        /// Called when the description property changes
        /// </summary>
        private static void OnDescriptionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BarControl)(obj)).OnDescriptionPropertyChanged(args);
        }

        /// <summary>
        /// Called when the description property changes
        /// </summary>
        private void OnDescriptionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Called when whether to show the background has changed.
        /// </summary>
        /// <param name="d">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnShowBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BarControl)(d)).OnShowBackgroundPropertyChanged(e);
        }

        /// <summary>
        /// Called when whether to show the background has changed.
        /// </summary>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnShowBackgroundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateBackground();
        }
        #endregion
    }
}
