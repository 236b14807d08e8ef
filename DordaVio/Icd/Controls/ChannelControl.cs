using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Interaction logic for ChannelControl.xaml
    /// </summary>
    public partial class ChannelControl : BaseDashControl, IChannelConsumer, IFlashingControl
    {
        public static readonly Color DefaultAlarmColor = Colors.Red;
        public static readonly Color DefaultBackgroundColor = Colors.Black;
        public static readonly Color DefaultLabelColor = Colors.White;
        public static readonly Color DefaultValueColor = Colors.White;

        public const Boolean DefaultShowBackground = true;
        public const Boolean DefaultShowName = true;
        public const Boolean DefaultShowUnit = true;

        private IChannel m_channel = null;
        private IFlashProvider m_flashProvider = null;
        private Boolean m_flashValue = false;
        private Boolean m_isAlarmed = false;

        private readonly SolidColorBrush m_alarmBrush;
        private readonly SolidColorBrush m_valueBrush;

        public const Double DefaultLabelFontSize = 12;
        public const String DefaultLabelFormat = "$name$ ($unit$)";
        public const Double DefaultValueFontSize = 21;
        public const HorizontalAlignment DefaultValueHorizontalAlignment = HorizontalAlignment.Right;
        public const VerticalAlignment DefaultValueVerticalAlignment = VerticalAlignment.Bottom;
        public const HorizontalAlignment DefaultLabelHorizontalAlignment = HorizontalAlignment.Left;
        public const VerticalAlignment DefaultLabelVerticalAlignment = VerticalAlignment.Top;

        private ColorSource m_alarmColorSource;
        private ColorSource m_backgroundSource;
        private ColorSource m_labelColorSource;
        private ColorSource m_valueColorSource;
        private SolidColorBrush m_labelBrush;

        private Boolean m_loaded = false;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelControl"/> class.
        /// </summary>
        public ChannelControl()
        {
            // Load the resources.
            ResourceLoader.Load();

            // Initialise the component.
            InitializeComponent();

            // The brushes are created here, after InitializeComponent, so they start from the
            // registered defaults: red for alarm and, since ValueColor defaults to Transparent, a
            // transparent value brush until ValueColor is set. With no value colour source,
            // ValueColor and AlarmColor return the stored colour unchanged.
            m_alarmBrush = new SolidColorBrush(this.AlarmColor);
            m_valueBrush = new SolidColorBrush(this.ValueColor);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // The flash provider and channel setters remove this control's handlers, so the
                // provider and channel no longer keep it alive after disposal.
                FlashProvider = null;
                Channel = null;
            }

            base.Dispose(disposing);
        }

        #endregion Constructors

        #region Properties

        [Category("Toolset - Data")]
        [Description("The channel used to drive the control")]
        public Channel DesignChannel
        {
            get { return (Channel)GetValue(DesignChannelProperty); }
            set { SetValue(DesignChannelProperty, value); }
        }
        public static DependencyProperty DesignChannelProperty = DependencyProperty.Register("DesignChannel", typeof(Channel), typeof(ChannelControl), new PropertyMetadata(null, OnSourcePropertyChanged));

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("The channel used to drive the control in Toolset and Toolbox")]
        public IChannel ActiveChannel
        {
            get { return (IChannel)GetValue(ActiveChannelProperty); }
            set { SetValue(ActiveChannelProperty, value); }
        }
        public static DependencyProperty ActiveChannelProperty = DependencyProperty.Register("ActiveChannel", typeof(IChannel), typeof(ChannelControl), new PropertyMetadata(null, OnSourcePropertyChanged));

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("The name of the channel we require setting on ActiveChannel")]
        public String ConsumedChannelName
        {
            get;
            set;
        }

        public IFlashProvider FlashProvider
        {
            get { return this.m_flashProvider; }
            set
            {
                if (value != this.m_flashProvider)
                {
                    // Disable the current flash provider if there is one.
                    if (this.m_flashProvider != null)
                        this.m_flashProvider.ValueChanged -= new EventHandler(this.m_flashProvider_ValueChanged);

                    // Update the flash provider.
                    this.m_flashProvider = value;

                    // Update whether the control is flashing.
                    if (this.m_flashProvider != null && this.IsVisible)
                    {
                        this.m_flashProvider.ValueChanged += new EventHandler(this.m_flashProvider_ValueChanged);
                        this.FlashValue = this.m_flashProvider.Value;
                    }
                    else
                        this.FlashValue = false;

                    // Update the value color.
                    this.UpdateValueColor();
                }
            }
        }

        private Boolean FlashValue
        {
            get { return m_flashValue; }
            set
            {
                // Repaints only on a real change, so a flash provider raising the same value again
                // costs nothing.
                if (value != m_flashValue)
                {
                    m_flashValue = value;

                    UpdateValueColor();                    
                }
            }
        }

        private Boolean IsAlarmed
        {
            get { return m_isAlarmed; }
            set
            {
                if (value != m_isAlarmed)
                {
                    m_isAlarmed = value;

                    UpdateValueColor();                    
                }
            }
        }

        private IChannel Channel
        {
            set
            {
                // Setting the same channel again is ignored, which keeps the handlers from being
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
                        m_channel.BitFieldsChanged -= m_channel_PropertyChanged;
                        m_channel.GradientChanged -= m_channel_PropertyChanged;
                        m_channel.InterpolateGradientChanged -= m_channel_PropertyChanged;
                        m_channel.ValueChanged -= m_channel_ValueChanged;
                    }

                    // The old channel's handlers are removed before the field is replaced, so
                    // events from an old channel never reach this control. Removing ValueChanged
                    // when it was never added, because the control was hidden, does nothing.
                    m_channel = value;

                    // A new channel starts unalarmed. The next UpdateValue works out its real
                    // state.
                    this.IsAlarmed = false;
                    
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
                        m_channel.BitFieldsChanged += m_channel_PropertyChanged;
                        m_channel.GradientChanged += m_channel_PropertyChanged;
                        m_channel.InterpolateGradientChanged += m_channel_PropertyChanged;
                        // ValueChanged is only subscribed while the control is visible;
                        // OnIsVisibleChanged adds and removes it as visibility changes. The
                        // property and format events stay subscribed whatever the visibility, so
                        // label changes are still applied while hidden.
                        if (this.IsVisible)
                            m_channel.ValueChanged += m_channel_ValueChanged;
                    }
                }
            }
        }

        [Category("Toolset  - Layout")]
        [Description("The color used to display alarms")]
        public Color AlarmColor
        {
            get
            {
                Color color = (Color)GetValue(AlarmColorProperty);
                // When a source is set, the stored colour is passed in as a fallback and the
                // source decides the result for the current channel, which may be null.
                if(m_alarmColorSource != null)
                {
                    color = m_alarmColorSource.GetColor(color, m_channel);
                }
                return color;
            }
            set
            {
                SetValue(AlarmColorProperty, value);
            }
        }
        public static DependencyProperty AlarmColorProperty = DependencyProperty.Register("AlarmColor", typeof(Color), typeof(ChannelControl), new PropertyMetadata(DefaultAlarmColor, OnAlarmColorPropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The source of the alarm color")]
        public ColorSource AlarmColorSource
        {
            get { return (ColorSource)GetValue(AlarmColorSourceProperty); }
            set { SetValue(AlarmColorSourceProperty, value); }
        }
        public static DependencyProperty AlarmColorSourceProperty = DependencyProperty.Register("AlarmColorSource", typeof(ColorSource), typeof(ChannelControl), new PropertyMetadata(null, OnAlarmColorSourcePropertyChanged));


        [Category("Toolset  - Layout")]
        [Description("The color used to display labels")]
        public Color LabelColor
        {
            get 
            {
                Color color = (Color)GetValue(LabelColorProperty);
                if (m_labelColorSource != null)
                {
                    color = m_labelColorSource.GetColor(color, m_channel);
                }
                return color;
            }
            set
            {
                SetValue(LabelColorProperty, value);
            }
        }
        public static DependencyProperty LabelColorProperty = DependencyProperty.Register("LabelColor", typeof(Color), typeof(ChannelControl), new PropertyMetadata(DefaultLabelColor, OnLabelColorPropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The source of the label color")]
        public ColorSource LabelColorSource
        {
            get { return (ColorSource)GetValue(LabelColorSourceProperty); }
            set { SetValue(LabelColorSourceProperty, value); }
        }
        public static DependencyProperty LabelColorSourceProperty = DependencyProperty.Register("LabelColorSource", typeof(ColorSource), typeof(ChannelControl), new PropertyMetadata(null, OnLabelColorSourcePropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The size of the label font")]
        public Double LabelFontSize
        {
            get
            {
                Double labelFontSize = (Double)GetValue(LabelFontSizeProperty);
                // With the override flag set, the override size replaces the stored size
                // completely. Both default to DefaultLabelFontSize, so turning the flag on changes
                // nothing until an override is given.
                if(UseLabelFontSizeOverride)
                {
                    labelFontSize = (Double)GetValue(LabelFontSizeOverrideProperty);
                }
                return labelFontSize;
            }
            set
            {
                SetValue(LabelFontSizeProperty, value);
            }
        }
        public static DependencyProperty LabelFontSizeProperty = DependencyProperty.Register("LabelFontSize", typeof(Double), typeof(ChannelControl), new PropertyMetadata(DefaultLabelFontSize, OnLabelFontSizePropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The overridden size of the label font")]
        public Double LabelFontSizeOverride
        {
            get { return (Double)GetValue(LabelFontSizeOverrideProperty); }
            set { SetValue(LabelFontSizeOverrideProperty, value); }
        }
        public static DependencyProperty LabelFontSizeOverrideProperty = DependencyProperty.Register("LabelFontSizeOverride", typeof(Double), typeof(ChannelControl), new PropertyMetadata(DefaultLabelFontSize, OnLabelFontSizeOverridePropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden size of the label font")]
        public Boolean UseLabelFontSizeOverride
        {
            get { return (Boolean)GetValue(UseLabelFontSizeOverrideProperty); }
            set { SetValue(UseLabelFontSizeOverrideProperty, value); }
        }
        public static DependencyProperty UseLabelFontSizeOverrideProperty = DependencyProperty.Register("UseLabelFontSizeOverride", typeof(Boolean), typeof(ChannelControl), new PropertyMetadata(false, OnUseLabelFontSizeOverridePropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The horizontal label alignment")]
        public HorizontalAlignment LabelHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(LabelHorizontalAlignmentProperty); }
            set { SetValue(LabelHorizontalAlignmentProperty, value); }
        }
        public static DependencyProperty LabelHorizontalAlignmentProperty = DependencyProperty.Register("LabelHorizontalAlignment", typeof(HorizontalAlignment), typeof(ChannelControl), new PropertyMetadata(DefaultLabelHorizontalAlignment, OnLabelHorizontalAlignmentPropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The vertical label alignment")]
        public VerticalAlignment LabelVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(LabelVerticalAlignmentProperty); }
            set { SetValue(LabelVerticalAlignmentProperty, value); }
        }
        public static DependencyProperty LabelVerticalAlignmentProperty = DependencyProperty.Register("LabelVerticalAlignment", typeof(VerticalAlignment), typeof(ChannelControl), new PropertyMetadata(DefaultLabelVerticalAlignment, OnLabelVerticalAlignmentPropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The label format string")]
        public string LabelFormat
        {
            get { return GetValue(LabelFormatProperty) as string; }
            set { SetValue(LabelFormatProperty, value); }
        }
        public static DependencyProperty LabelFormatProperty = DependencyProperty.Register("LabelFormat", typeof(String), typeof(ChannelControl), new PropertyMetadata(DefaultLabelFormat, OnLabelFormatPropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The source of the background color")]
        public ColorSource BackgroundSource
        {
            get { return (ColorSource)GetValue(BackgroundSourceProperty); }
            set { SetValue(BackgroundSourceProperty, value); }
        }
        public static DependencyProperty BackgroundSourceProperty = DependencyProperty.Register("BackgroundSource", typeof(ColorSource), typeof(ChannelControl), new PropertyMetadata(null, OnBackgroundSourcePropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The color used to display values")]
        public Color ValueColor
        {
            get 
            {
                Color color = (Color)GetValue(ValueColorProperty);
                if (m_valueColorSource != null)
                {
                    color = m_valueColorSource.GetColor(color, m_channel);
                }
                return color;
            }
            set
            {
                SetValue(ValueColorProperty, value);
            }
        }
        public static DependencyProperty ValueColorProperty = DependencyProperty.Register("ValueColor", typeof(Color), typeof(ChannelControl), new PropertyMetadata(Colors.Transparent, OnValueColorPropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The source of the value color")]
        public ColorSource ValueColorSource
        {
            get { return (ColorSource)GetValue(ValueColorSourceProperty); }
            set { SetValue(ValueColorSourceProperty, value); }
        }
        public static DependencyProperty ValueColorSourceProperty = DependencyProperty.Register("ValueColorSource", typeof(ColorSource), typeof(ChannelControl), new PropertyMetadata(null, OnValueColorSourcePropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The size of the value font")]
        public Double ValueFontSize
        {
            get
            {
                Double valueFontSize = (Double)GetValue(ValueFontSizeProperty);
                // Same rule as the label: the override replaces ValueFontSize only while
                // UseValueFontSizeOverride is true.
                if (UseValueFontSizeOverride)
                {
                    valueFontSize = (Double)GetValue(ValueFontSizeOverrideProperty);
                }
                return valueFontSize;
            }
            set
            {
                SetValue(ValueFontSizeProperty, value);
            }
        }
        public static DependencyProperty ValueFontSizeProperty = DependencyProperty.Register("ValueFontSize", typeof(Double), typeof(ChannelControl), new PropertyMetadata(DefaultValueFontSize, OnValueFontSizePropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The overridden size of the value font")]
        public Double ValueFontSizeOverride
        {
            get { return (Double)GetValue(ValueFontSizeOverrideProperty); }
            set { SetValue(ValueFontSizeOverrideProperty, value); }
        }
        public static DependencyProperty ValueFontSizeOverrideProperty = DependencyProperty.Register("ValueFontSizeOverride", typeof(Double), typeof(ChannelControl), new PropertyMetadata(DefaultValueFontSize, OnValueFontSizeOverridePropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden size of the value font")]
        public Boolean UseValueFontSizeOverride
        {
            get { return (Boolean)GetValue(UseValueFontSizeOverrideProperty); }
            set { SetValue(UseValueFontSizeOverrideProperty, value); }
        }
        public static DependencyProperty UseValueFontSizeOverrideProperty = DependencyProperty.Register("UseValueFontSizeOverride", typeof(Boolean), typeof(ChannelControl), new PropertyMetadata(false, OnUseValueFontSizeOverridePropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The horizontal value alignment")]
        public HorizontalAlignment ValueHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(ValueHorizontalAlignmentProperty); }
            set { SetValue(ValueHorizontalAlignmentProperty, value); }
        }
        public static DependencyProperty ValueHorizontalAlignmentProperty = DependencyProperty.Register("ValueHorizontalAlignment", typeof(HorizontalAlignment), typeof(ChannelControl), new PropertyMetadata(DefaultValueHorizontalAlignment, OnValueHorizontalAlignmentPropertyChanged));

        [Category("Toolset  - Layout")]
        [Description("The vertical value alignment")]
        public VerticalAlignment ValueVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(ValueVerticalAlignmentProperty); }
            set { SetValue(ValueVerticalAlignmentProperty, value); }
        }
        public static DependencyProperty ValueVerticalAlignmentProperty = DependencyProperty.Register("ValueVerticalAlignment", typeof(VerticalAlignment), typeof(ChannelControl), new PropertyMetadata(DefaultValueVerticalAlignment, OnValueVerticalAlignmentPropertyChanged));

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("The custom content")]
        public UIElement CustomContent
        {
            get { return (UIElement)GetValue(CustomContentProperty); }
            set { SetValue(CustomContentProperty, value); }
        }
        public static DependencyProperty CustomContentProperty = DependencyProperty.Register("CustomContent", typeof(UIElement), typeof(ChannelControl), new PropertyMetadata(null, OnCustomContentPropertyChanged));

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style BackgroundBorderStyle
        {
            get
            {
                Style style = GetValue(BackgroundBorderStyleProperty) as Style;
                // When no style is stored, the style comes from the application resources under
                // this key. The result is null when the key is missing.
                if (style == null)
                {
                    style = System.Windows.Application.Current.Resources["ControlBackgroundBorderStyle"] as Style;
                }
                return style;
            }
            set
            {
                SetValue(BackgroundBorderStyleProperty, value);
            }
        }
        public static DependencyProperty BackgroundBorderStyleProperty = DependencyProperty.Register("BackgroundBorderStyle", typeof(Style), typeof(ChannelControl), new PropertyMetadata(null, OnBackgroundBorderStylePropertyChanged));

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style ValueTextBlockStyle
        {
            get
            {
                Style style = GetValue(ValueTextBlockStyleProperty) as Style;
                if (style == null)
                {
                    style = System.Windows.Application.Current.Resources["ValueTextBlockStyle"] as Style;
                }
                return style;
            }
            set
            {
                SetValue(ValueTextBlockStyleProperty, value);
            }
        }
        public static DependencyProperty ValueTextBlockStyleProperty = DependencyProperty.Register("ValueTextBlockStyle", typeof(Style), typeof(ChannelControl), new PropertyMetadata(null, OnValueTextBlockStylePropertyChanged));
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style LabelTextBlockStyle
        {
            get
            {
                Style style = GetValue(LabelTextBlockStyleProperty) as Style;
                if (style == null)
                {
                    style = System.Windows.Application.Current.Resources["LabelTextBlockStyle"] as Style;
                }
                return style;
            }
            set
            {
                SetValue(LabelTextBlockStyleProperty, value);
            }
        }
        public static DependencyProperty LabelTextBlockStyleProperty = DependencyProperty.Register("LabelTextBlockStyle", typeof(Style), typeof(ChannelControl), new PropertyMetadata(null, OnLabelTextBlockStylePropertyChanged));
        
        [Category("Toolset - Data")]
        [Description("Describes the control usage")]
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(String), typeof(ChannelControl), new PropertyMetadata(String.Empty, OnDescriptionPropertyChanged));

        #endregion Properties

        #region Overrides

        /// <summary>
        /// Gets the channel consumers.
        /// </summary>
        /// <value>The channel consumers.</value>
        public override IEnumerable<IChannelConsumer> ChannelConsumers
        {
            get
            {
                // The control itself comes first in the consumers list.
                yield return this;
                foreach (IChannelConsumer channelConsumer in base.ChannelConsumers)
                    yield return channelConsumer;
                // After the control itself and the base consumers come the colour sources that are
                // set, so each one can also be given a channel. A null source is skipped.
                if (m_alarmColorSource != null)
                {
                    yield return m_alarmColorSource;
                }
                if(m_backgroundSource != null)
                {
                    yield return m_backgroundSource;
                }
                if(m_labelColorSource != null)
                {
                    yield return m_labelColorSource;
                }
                if(m_valueColorSource != null)
                {
                    yield return m_valueColorSource;
                }
           }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.UpdateFromSource();
            this.UpdateBackground();
        }

        /// <summary>
        /// Called when [is visible changed].
        /// </summary>
        protected override void OnIsVisibleChanged()
        {
            // Showing the control subscribes to channel and flash events and pulls the current
            // value and flash state, since changes that happened while it was hidden were never
            // seen. Hiding it unsubscribes, so hidden controls do no work per value.
            if (this.IsVisible)
            {
                if (m_channel != null)
                    m_channel.ValueChanged += m_channel_ValueChanged;

                if (m_flashProvider != null)
                {
                    m_flashProvider.ValueChanged += m_flashProvider_ValueChanged;
                    // The flash state is read at once so the first repaint after showing the
                    // control is in the right phase.
                    this.FlashValue = m_flashProvider.Value;
                }

                this.UpdateValue();
            }
            else
            {
                if (m_channel != null)
                    m_channel.ValueChanged -= m_channel_ValueChanged;

                if (m_flashProvider != null)
                    m_flashProvider.ValueChanged -= m_flashProvider_ValueChanged;
            }
        }

        /// <summary>
        /// Called after the Loaded event occurs.
        /// </summary>
        protected override void OnLoaded()
        {
            // m_loaded must be set first: LoadSetup and the colour updates that follow do nothing
            // until it is true.
            this.m_loaded = true;
            // The channel is bound here, not in the constructor, because ActiveChannel and
            // DesignChannel may only be set after construction.
            this.LoadSetup();
            this.UpdateFromSource();
            this.UpdateLabelColor();
            this.UpdateValueColor();
        }

        /// <summary>
        /// Loads the setup.
        /// </summary>
        private void LoadSetup()
        {
            IChannel channel = null;
            // In the designer a blank Channel is created when none is set, so the control has
            // something to show. At run time the channel comes only from ActiveChannel, and a null
            // ActiveChannel leaves the control empty.
            if (DesignTimeHelpers.IsInDesignMode)
            {
                if(DesignChannel == null)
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
        /// Handles the PropertyChanged event of the m_channel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_channel_PropertyChanged(Object sender, EventArgs e)
        {
            this.UpdateFromSource();
        }

        /// <summary>
        /// Handles the ValueChanged event of the m_channel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_channel_ValueChanged(Object sender, EventArgs e)
        {
            this.UpdateValue();
        }

        /// <summary>
        /// Handles the ValueChanged event of the m_flashProvider control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_flashProvider_ValueChanged(Object sender, EventArgs e)
        {
            this.FlashValue = this.m_flashProvider.Value;
        }

        /// <summary>
        /// Updates from source.
        /// </summary>
        private void UpdateFromSource()
        {
            // Set the label text.
            this.Label.Text = this.m_channel != null ? this.m_channel.GetDisplayName(this.LabelFormat) : String.Empty;

            // Update the channel value.
            this.UpdateValue();
        }

        /// <summary>
        /// Updates the value.
        /// </summary>
        private void UpdateValue()
        {
            // Set the channel text.
            String value = "-";
            // With no channel the value shows "-" and the alarm state is cleared.
            if (m_channel != null)
            {
                value = m_channel.GetDisplayValue();
            }
            this.ChannelText.Text = value;


            // Update whether this channel is alarmed.
            this.IsAlarmed = m_channel != null && m_channel.GetIsAlarmed();

            // If we are using a gradient, we need to update the value color
            if (m_valueColorSource?.ColorSourceType == ColorSourceType.Gradient)
            {
                UpdateValueColor();
            }
        }

        /// <summary>
        /// Updates the value color.
        /// </summary>
        private void UpdateValueColor()
        {
            // Nothing is written before OnLoaded sets m_loaded, so colour changes made while the
            // control is being built are applied once, in OnLoaded.
            if(m_loaded)
            {
                object foregroundBrush = DependencyProperty.UnsetValue;

                // Update the value color.
                if (this.FlashProvider != null && this.m_isAlarmed && this.m_flashValue)
                {
                    this.m_alarmBrush.Color = this.AlarmColor;
                    foregroundBrush = this.m_alarmBrush;
                }
                else
                {
                    if (m_valueColorSource != null)
                    {
                        switch(m_valueColorSource.ColorSourceType)
                        {
                            case ColorSourceType.Default:
                                break;
                            case ColorSourceType.Fixed:
                            case ColorSourceType.Channel:
                            case ColorSourceType.ChannelValue:
                                foregroundBrush = m_valueColorSource.Brush;
                                break;
                            // A gradient colour depends on the current channel value, so the
                            // shared value brush is recoloured on every call rather than handing
                            // out the source's own brush. UpdateValue calls back here on each
                            // value change for this case.
                            case ColorSourceType.Gradient:
                                m_valueBrush.Color = this.ValueColor;
                                foregroundBrush = m_valueBrush;
                                break;
                            default:
                                // Any ColorSourceType not listed above throws, including None,
                                // which only the background handles. A new enum member must be
                                // added here as well.
                                throw new UnexpectedEnumValueException("m_valueColorSource.ColorSourceType", (Int32)m_valueColorSource.ColorSourceType, typeof(ColorSourceType));
                        }
                    }
                    else
                    {
                        // A Transparent ValueColor means no value colour was chosen, so the
                        // TextBlock keeps its style foreground instead of being drawn invisible.
                        if (this.ValueColor != Colors.Transparent)
                        {
                            foregroundBrush = this.m_valueBrush;
                        }
                    }
                }

                // SetCurrentValue keeps any binding or style on the TextBlock's Foreground intact.
                // Passing UnsetValue clears the current value so the TextBlock falls back to its
                // style or inherited foreground.
                ChannelText.SetCurrentValue(TextBlock.ForegroundProperty, foregroundBrush);
            }
        }

        /// <summary>
        /// Updates the scale.
        /// </summary>
        protected override void UpdateScale()
        {
            // Scale is given as a percentage: a Scale of 150 gives a factor of 1.5 on both axes.
            Double scale = this.Scale / 100;
            this.LayoutScale.ScaleX = scale;
            this.LayoutScale.ScaleY = scale;
        }

        /// <summary>
        /// Updates the rotate.
        /// </summary>
        protected override void UpdateRotate()
        {
            this.LayoutRotate.Angle = this.Rotate;
        }

        #endregion Overrides

        #region  DependencyProperty

        /// <summary>
        /// Called when [ channel ID changed ].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnSourcePropertyChanged(args);
        }
        /// <summary>
        /// Called when [ source channel changed ].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Source changes before load are ignored; OnLoaded picks up whatever channel is set by
            // then.
            if(this.m_loaded)
            { 
                this.LoadSetup();
                this.UpdateFromSource();
            }
        }


        /// <summary>
        /// Called when [font size property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnFontSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnFontSizePropertyChanged(args);
        }
        /// <summary>
        /// Called when [font size changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnFontSizePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.ChannelText.FontSize = this.FontSize;
        }

        /// <summary>
        /// Called when [show name property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnShowNamePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnShowNamePropertyChanged(args);
        }
        /// <summary>
        /// Called when [show name changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnShowNamePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if(m_loaded)
            { 
                this.UpdateFromSource();
            }
        }
                
         /// <summary>
        /// Called when [show unit property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnShowUnitPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnShowUnitPropertyChanged(args);
        }
        /// <summary>
        /// Called when [show unit changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnShowUnitPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if(m_loaded)
            { 
                this.UpdateFromSource();
            }
        }

        /// <summary>
        /// Called when [label horizontal alignment property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnLabelHorizontalAlignmentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnLabelHorizontalAlignmentPropertyChanged(args);
        }
        /// <summary>
        /// Called when [label horizontal alignment changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnLabelHorizontalAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.Label.HorizontalAlignment = this.LabelHorizontalAlignment;
        }

        /// <summary>
        /// Called when [label vertical alignment property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnLabelVerticalAlignmentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnLabelVerticalAlignmentPropertyChanged(args);
        }
        /// <summary>
        /// Called when [label vertical alignment changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnLabelVerticalAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.Label.VerticalAlignment = this.LabelVerticalAlignment;
        }

        /// <summary>
        /// Called when [value horizontal alignment property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnValueHorizontalAlignmentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnValueHorizontalAlignmentPropertyChanged(args);
        }
        /// <summary>
        /// Called when [value horizontal alignment changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnValueHorizontalAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.ChannelText.HorizontalAlignment = this.ValueHorizontalAlignment;
        }

        /// <summary>
        /// Called when [value vertical alignment property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnValueVerticalAlignmentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnValueVerticalAlignmentPropertyChanged(args);
        }
        /// <summary>
        /// Called when [value vertical alignment changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnValueVerticalAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.ChannelText.VerticalAlignment = this.ValueVerticalAlignment;
        }

        /// <summary>
        /// Called when [background source property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnBackgroundSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnBackgroundSourcePropertyChanged(args);
        }
        /// <summary>
        /// Called when [background source property changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnBackgroundSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The old source's handler is removed before the field changes, so a replaced source
            // can no longer trigger a background update.
            if(m_backgroundSource != null)
            {
                m_backgroundSource.ColorSourceTypeChanged -= m_backgroundSource_ColorSourceTypeChanged;
            }

            m_backgroundSource = BackgroundSource;

            if(m_backgroundSource != null)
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
            // A BackgroundSource, when set, always decides the background. The obsolete
            // ShowBackground flag is read only when no source is set.
            if(m_backgroundSource != null)
            {
                 switch(m_backgroundSource.ColorSourceType)
                {
                    // Default shows the styled border and clears the local Background so the
                    // inherited or styled value applies.
                    case ColorSourceType.Default:
                        this.BackgroundBorder.Visibility = (Visibility.Visible);
                        this.Background = null;
                        break;
                    // None hides the border and makes the background Transparent rather than null,
                    // so the area still takes mouse hits.
                    case ColorSourceType.None:
                        this.BackgroundBorder.Visibility = Visibility.Collapsed;
                        this.Background = Brushes.Transparent;
                        break;
                    case ColorSourceType.Fixed:
                    case ColorSourceType.Channel:
                    case ColorSourceType.ChannelValue:
                        this.BackgroundBorder.Visibility = Visibility.Collapsed;
                        this.Background = m_backgroundSource.Brush;
                        break;
                    // A gradient is not supported as a background, and neither is any other
                    // unlisted value; both throw.
                    case ColorSourceType.Gradient:
                    default:
                        throw new UnexpectedEnumValueException("m_backgroundSource.ColorSourceType", (Int32)m_backgroundSource.ColorSourceType, typeof(ColorSourceType));
                }
            }
            else
            {
                Boolean showBackground = (Boolean) GetValue(ShowBackgroundProperty);
                // Only the false case is handled. Turning ShowBackground back on does not restore
                // the border here.
                if(!showBackground)
                {
                    this.BackgroundBorder.Visibility = Visibility.Collapsed;
                    this.Background = Brushes.Transparent;
                }    
            }
        }

        /// <summary>
        /// Called when [alarm color property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnAlarmColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnAlarmColorPropertyChanged(args);
        }
        /// <summary>
        /// Called when [alarm color changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnAlarmColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.UpdateValueColor();
        }


        /// <summary>
        /// Called when [alarm color source property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnAlarmColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnAlarmColorSourcePropertyChanged(args);
        }
        /// <summary>
        /// Called when [alarm color source changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnAlarmColorSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if(m_alarmColorSource != null)
            {
                m_alarmColorSource.ColorChanged -= m_alarmColorSource_ColorChanged;
            }

            m_alarmColorSource = AlarmColorSource;
            
            if(m_alarmColorSource != null)
            {
                m_alarmColorSource.ColorChanged += m_alarmColorSource_ColorChanged;
            }

            // Changing the alarm colour source repaints at once. m_alarmBrush is recoloured from
            // AlarmColor whenever it is applied.
            this.UpdateValueColor();
        }

        private void m_alarmColorSource_ColorChanged(object sender, EventArgs e)
        {
            UpdateValueColor();
        }

        private void m_alarmColorSource_ChannelChanged(object sender, EventArgs e)
        {
            UpdateValueColor();
        }

        /// <summary>
        /// Called when [label color property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnLabelColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnLabelColorPropertyChanged(args);
        }
        /// <summary>
        /// Called when [label color changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnLabelColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Update the label color.
            if (m_labelBrush != null)
            {
                // The cached label brush is recoloured in place, so the TextBlock that already
                // uses it updates without a new assignment.
                m_labelBrush.Color = this.LabelColor;
            }
            this.UpdateLabelColor();
        }

        /// <summary>
        /// Called when [label color source changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnLabelColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnLabelColorSourcePropertyChanged(args);
        }
        /// <summary>
        /// Called when [label color source changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnLabelColorSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if(m_labelColorSource != null)
            {
                m_labelColorSource.ColorChanged -= m_labelColorSource_ColorChanged;
            }

            m_labelColorSource = LabelColorSource;
            
            if(m_labelColorSource != null)
            {
                m_labelColorSource.ColorChanged += m_labelColorSource_ColorChanged;
            }

            this.UpdateLabelColor();
        }

        private void m_labelColorSource_ColorChanged(object sender, EventArgs e)
        {
            UpdateLabelColor();
        }

        /// <summary>
        /// Updates the label color.
        /// </summary>
        private void UpdateLabelColor()
        {
            if(m_loaded)
            { 
                object foregroundBrush = DependencyProperty.UnsetValue;
                if(m_labelColorSource != null)
                {
                    switch(m_labelColorSource.ColorSourceType)
                    {
                        case ColorSourceType.Default:
                            break;
                        case ColorSourceType.Fixed:
                        case ColorSourceType.Channel:
                        case ColorSourceType.ChannelValue:
                            foregroundBrush = m_labelColorSource.Brush;
                            break;
                        // A gradient is not supported for labels, and neither is any other
                        // unlisted value; both throw.
                        case ColorSourceType.Gradient:
                        default:
                            throw new UnexpectedEnumValueException("m_labelColorSource.ColorSourceType", (Int32)m_labelColorSource.ColorSourceType, typeof(ColorSourceType));
                    }
                }
                else
                {
                    // As with the value, a Transparent LabelColor means the style foreground is
                    // kept.
                    if (this.LabelColor != Colors.Transparent)
                    {
                        // The label brush is created lazily on first use and reused afterwards.
                        if (m_labelBrush == null)
                        {
                            this.m_labelBrush = new SolidColorBrush(this.LabelColor);
                        }
                        foregroundBrush = this.m_labelBrush;
                    }
                }

                Label.SetCurrentValue(TextBlock.ForegroundProperty, foregroundBrush);
            }
        }

        /// <summary>
        /// Called when [label format changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnLabelFormatPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnLabelFormatPropertyChanged(args);
        }
        /// <summary>
        /// Called when [label format changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnLabelFormatPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.UpdateFromSource();
        }

        /// <summary>
        /// Called when [label font size property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnLabelFontSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnLabelFontSizePropertyChanged(args);
        }
        /// <summary>
        /// Called when [label font size changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnLabelFontSizePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.Label.FontSize = this.LabelFontSize;
        }

        /// <summary>
        /// Called when [label font size override property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnLabelFontSizeOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnLabelFontSizeOverridePropertyChanged(args);
        }
        /// <summary>
        /// Called when [label font size override changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnLabelFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Changing the override size only takes effect while the flag is on; otherwise the
            // plain LabelFontSize stays applied.
            if(this.UseLabelFontSizeOverride)
            {
                this.Label.FontSize = this.LabelFontSizeOverride;
            }
        }

        /// <summary>
        /// Called when [use label font size override property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnUseLabelFontSizeOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnUseLabelFontSizeOverridePropertyChanged(args);
        }
        /// <summary>
        /// Called when [use label font size override changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnUseLabelFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Switching the flag reapplies the effective size through the LabelFontSize getter,
            // which picks the override or the stored size.
            this.Label.FontSize = this.LabelFontSize;
        }

        /// <summary>
        /// Called when [value color property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnValueColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnValueColorPropertyChanged(args);
        }
        /// <summary>
        /// Called when [value color changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnValueColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Update the value color.
            if (m_valueBrush != null)
            {
                // Recolouring the shared brush in place updates the value text at once whenever
                // that brush is applied.
                m_valueBrush.Color = this.ValueColor;
            }
            this.UpdateValueColor();
        }

        /// <summary>
        /// Called when [value color source changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnValueColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnValueColorSourcePropertyChanged(args);
        }
        /// <summary>
        /// Called when [value color source changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnValueColorSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if(m_valueColorSource != null)
            {
                m_valueColorSource.ColorChanged -= m_valueColorSource_ColorChanged;
            }

            m_valueColorSource = ValueColorSource;
            
            if(m_valueColorSource != null)
            {
                m_valueColorSource.ColorChanged += m_valueColorSource_ColorChanged;
            }

            this.UpdateValueColor();
        }

        private void m_valueColorSource_ColorChanged(object sender, EventArgs e)
        {
            UpdateValueColor();
        }

        /// <summary>
        /// Called when [value color override property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnValueColorOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnValueColorOverridePropertyChanged(args);
        }
        /// <summary>
        /// Called when [value color override changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnValueColorOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.UpdateValueColor();
        }

        /// <summary>
        /// Called when [use value color override property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnUseValueColorOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnUseValueColorOverridePropertyChanged(args);
        }
        /// <summary>
        /// Called when [use value color override changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnUseValueColorOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // This handler is not registered on any property shown here. When called, it sets a
            // local Foreground that UpdateValueColor's SetCurrentValue would later replace.
            this.ChannelText.Foreground = new SolidColorBrush(this.ValueColor);
        }

        /// <summary>
        /// Called when [value font size property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnValueFontSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnValueFontSizePropertyChanged(args);
        }
        /// <summary>
        /// Called when [value font size changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnValueFontSizePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.ChannelText.FontSize = this.ValueFontSize;
        }

        /// <summary>
        /// Called when [value font size override property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnValueFontSizeOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnValueFontSizeOverridePropertyChanged(args);
        }
        /// <summary>
        /// Called when [value font size override changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnValueFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Changing the override size only takes effect while the flag is on.
            if(this.UseValueFontSizeOverride)
            { 
                this.ChannelText.FontSize = this.ValueFontSizeOverride;
            }
        }

        /// <summary>
        /// Called when [use value font size override property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnUseValueFontSizeOverridePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnUseValueFontSizeOverridePropertyChanged(args);
        }
        /// <summary>
        /// Called when [use value font size override changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnUseValueFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Switching the flag reapplies the effective size through the ValueFontSize getter.
            this.ChannelText.FontSize = this.ValueFontSize;
        }
        
        /// <summary>
        /// Called when [custom content property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnCustomContentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnCustomContentPropertyChanged(args);
        }
        /// <summary>
        /// Called when [custom content changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnCustomContentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Setting CustomContent replaces every child of LayoutRoot, including the built-in
            // background border, label and value blocks. Clearing it to null leaves the grid
            // empty.
            this.LayoutRoot.Children.Clear();
            UIElement content = args.NewValue as UIElement;
            if (content != null)
            {
                this.LayoutRoot.Children.Add(content);
            }
        }

        /// <summary>
        /// Called when [background border style property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnBackgroundBorderStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnBackgroundBorderStylePropertyChanged(args);
        }
        /// <summary>
        /// Called when [background border style changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnBackgroundBorderStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.BackgroundBorder.Style = this.BackgroundBorderStyle;
        }


        /// <summary>
        /// Called when [value text block style property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnValueTextBlockStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnValueTextBlockStylePropertyChanged(args);
        }
        /// <summary>
        /// Called when [value text block style changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnValueTextBlockStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.ChannelText.Style = this.ValueTextBlockStyle;
        }

        /// <summary>
        /// Called when [label text block style property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnLabelTextBlockStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnLabelTextBlockStylePropertyChanged(args);
        }
        /// <summary>
        /// Called when [label text block style changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnLabelTextBlockStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            this.Label.Style = this.LabelTextBlockStyle;
        }


        /// <summary>
        /// Called when [description property changed].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnDescriptionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ChannelControl)obj).OnDescriptionPropertyChanged(args);
        }
        /// <summary>
        /// Called when [description changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnDescriptionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
        }
        #endregion DependencyProperty

        #region Backwards Compatability

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("ConsumedChannelName should now be used")]
        [Description("This used to be set for PC-Private datasets for consumption in Lorlaria Toolbox")]
        public String DisplayChannel
        {
            // This obsolete name only forwards to ConsumedChannelName and has no storage of its
            // own.
            get { return ConsumedChannelName; }
            set { ConsumedChannelName = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("LabelFormat should be used.")]
        public Boolean ShowName
        {
            get { return (Boolean)GetValue(ShowNameProperty); }
            set { SetValue(ShowNameProperty, value); }
        }
        /// <summary>
        /// ShowName and ShowUnit have no change callbacks in their metadata, so setting them does
        /// not refresh the label.
        /// </summary>
        public static DependencyProperty ShowNameProperty = DependencyProperty.Register("ShowName", typeof(Boolean), typeof(ChannelControl), new PropertyMetadata(true));

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("LabelFormat should be used.")]
        public Boolean ShowUnit
        {
            get { return (Boolean)GetValue(ShowUnitProperty); }
            set { SetValue(ShowUnitProperty, value); }
        }
        public static DependencyProperty ShowUnitProperty = DependencyProperty.Register("ShowUnit", typeof(Boolean), typeof(ChannelControl), new PropertyMetadata(true));

        [Category("Toolset  - Layout")]
        [Description("Whether the background of the control should be visible")]
        [Obsolete("BackgroundSource should now be used")]
        public Boolean ShowBackground
        {
            get { return (Boolean)GetValue(ShowBackgroundProperty); }
            set { SetValue(ShowBackgroundProperty, value); }
        }
        /// <summary>
        /// Changing the obsolete ShowBackground flag goes through UpdateBackground, which ignores
        /// it whenever a BackgroundSource is set.
        /// </summary>
        public static DependencyProperty ShowBackgroundProperty = DependencyProperty.Register("ShowBackground", typeof(Boolean), typeof(ChannelControl), new PropertyMetadata(true, OnShowBackgroundPropertyChanged));


        /// <summary>
        /// Called when [show background property changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnShowBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChannelControl)d).OnShowBackgroundPropertyChanged(e);
        }

        /// <summary>
        /// Called when [show background property changed].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnShowBackgroundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateBackground();
        }

        [Category("Toolset  - Layout")]
        [Description("The overridden alarm color")]
        [Obsolete("AlarmColorSource should be used")]
        public Color AlarmColorOverride
        {
            get { return (Color)GetValue(AlarmColorOverrideProperty); }
            set { SetValue(AlarmColorOverrideProperty, value); }
        }
        /// <summary>
        /// These obsolete override properties keep their values for older layouts but have no
        /// callbacks, and none of the colour logic shown here reads them.
        /// </summary>
        public static DependencyProperty AlarmColorOverrideProperty = DependencyProperty.Register("AlarmColorOverride", typeof(Color), typeof(ChannelControl), new PropertyMetadata(DefaultAlarmColor));

        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden alarm color")]
        [Obsolete("AlarmColorSource should be used")]
        public Boolean UseAlarmColorOverride
        {
            get { return (Boolean)GetValue(UseAlarmColorOverrideProperty); }
            set { SetValue(UseAlarmColorOverrideProperty, value); }
        }
        public static DependencyProperty UseAlarmColorOverrideProperty = DependencyProperty.Register("UseAlarmColorOverride", typeof(Boolean), typeof(ChannelControl), new PropertyMetadata(false));
     

        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden label color")]
        [Obsolete("LabelColorSource should be used")]
        public Boolean UseLabelColorOverride
        {
            get { return (Boolean)GetValue(UseLabelColorOverrideProperty); }
            set { SetValue(UseLabelColorOverrideProperty, value); }
        }
        public static DependencyProperty UseLabelColorOverrideProperty = DependencyProperty.Register("UseLabelColorOverride", typeof(Boolean), typeof(ChannelControl), new PropertyMetadata(false));


        [Category("Toolset  - Layout")]
        [Description("The overridden label color")]
        [Obsolete("LabelColorSource should be used")]
        public Color LabelColorOverride
        {
            get { return (Color)GetValue(LabelColorOverrideProperty); }
            set { SetValue(LabelColorOverrideProperty, value); }
        }
        public static DependencyProperty LabelColorOverrideProperty = DependencyProperty.Register("LabelColorOverride", typeof(Color), typeof(ChannelControl), new PropertyMetadata(DefaultLabelColor));


        [Category("Toolset  - Layout")]
        [Description("The overridden value color")]
        [Obsolete("ValueColorSource should be used")]
        public Color ValueColorOverride
        {
            get { return (Color)GetValue(ValueColorOverrideProperty); }
            set { SetValue(ValueColorOverrideProperty, value); }
        }
        public static DependencyProperty ValueColorOverrideProperty = DependencyProperty.Register("ValueColorOverride", typeof(Color), typeof(ChannelControl), new PropertyMetadata(DefaultValueColor));

        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden value color")]
        [Obsolete("ValueColorSource should be used")]
        public Boolean UseValueColorOverride
        {
            get { return (Boolean)GetValue(UseValueColorOverrideProperty); }
            set { SetValue(UseValueColorOverrideProperty, value); }
        }
        public static DependencyProperty UseValueColorOverrideProperty = DependencyProperty.Register("UseValueColorOverride", typeof(Boolean), typeof(ChannelControl), new PropertyMetadata(false));

        #endregion Backwards Compatability
    }
}
