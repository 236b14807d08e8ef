using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Provides a control that displays information about an alarm(s).
    /// </summary>
    /// <remarks>
    /// The underlying alarm can be contained through either a Alarms or ActiveAlarms property.
    /// </remarks>
    public partial class AlarmControl : BaseDashControl, IFlashingControl
    {
        /// <summary>
        /// The default value of the ShowBackground property.
        /// </summary>
        public const bool DefaultShowBackground = true;

        /// <summary>
        /// The default value of the ShowName property.
        /// </summary>
        public const bool DefaultShowName = true;

        /// <summary>
        /// The default value of the ShowUnit property.
        /// </summary>
        public const bool DefaultShowUnit = true;

        /// <summary>
        /// The default AlarmSource.
        /// </summary>
        public const AlarmSource DefaultAlarmSource = AlarmSource.ShortText;

        /// <summary>
        /// The default value of the LabelFontSize property where it is not overridden
        /// </summary>
        public const double DefaultLabelFontSize = 12.0;

        /// <summary>
        /// The default value for the LabelFormat.
        /// </summary>
        public const string DefaultLabelFormat = "$name$";

        /// <summary>
        /// The default value of the ValueFontSize property where it is not overridden.
        /// </summary>
        public const double DefaultValueFontSize = 21.0;

        /// <summary>
        /// The default value of the ValueHorizontalAlignment property.
        /// </summary>
        public const HorizontalAlignment DefaultValueHorizontalAlignment = HorizontalAlignment.Right;

        /// <summary>
        /// The default value of the ValueVerticalAlignment property.
        /// </summary>
        public const VerticalAlignment DefaultValueVerticalAlignment = VerticalAlignment.Bottom;

        /// <summary>
        /// The default value of the LabelHorizontalAlignment property.
        /// </summary>
        public const HorizontalAlignment DefaultLabelHorizontalAlignment = HorizontalAlignment.Left;

        /// <summary>
        /// The default value of the LabelVerticalAlignment property.
        /// </summary>
        public const VerticalAlignment DefaultLabelVerticalAlignment = VerticalAlignment.Top;

        /// <summary>
        /// The default value of AlarmColor. 
        /// </summary>
        public static readonly Color DefaultAlarmColor = Colors.Red;

        /// <summary>
        /// The default value of BackgroundColor. 
        /// </summary>
        public static readonly Color DefaultBackgroundColor = Colors.Black;

        /// <summary>
        /// The default value of LabelColor. 
        /// </summary>
        public static readonly Color DefaultLabelColor = Colors.White;

        /// <summary>
        /// The default value of ValueColor.
        /// </summary>
        public static readonly Color DefaultValueColor = Colors.White;

        /// <summary>
        /// Identifies the AlarmColor dependency property.
        /// </summary>
        public static DependencyProperty AlarmColorProperty = DependencyProperty.Register("AlarmColor",
            typeof(Color), typeof(AlarmControl),
            new PropertyMetadata(DefaultAlarmColor, OnAlarmColorPropertyChanged));

        /// <summary>
        /// Identifies the AlarmColorSource dependency property.
        /// </summary>
        public static DependencyProperty AlarmColorSourceProperty = DependencyProperty.Register("AlarmColorSource",
            typeof(ColorSource), typeof(AlarmControl),
            new PropertyMetadata(null, OnAlarmColorSourcePropertyChanged));

        /// <summary>
        /// Identifies the Alarms dependency property.
        /// </summary>
        public static DependencyProperty AlarmsProperty = DependencyProperty.Register("Alarms",
            typeof(string), typeof(AlarmControl),
            new PropertyMetadata(string.Empty, OnSourcePropertyChanged));

        /// <summary>
        /// Identifies the ActiveAlarms dependency property.
        /// </summary>
        public static DependencyProperty ActiveAlarmsProperty = DependencyProperty.Register("ActiveAlarms",
            typeof(List<IAlarm>), typeof(AlarmControl),
            new PropertyMetadata(null, OnSourcePropertyChanged));

        /// <summary>
        /// Identifies the AlarmSource dependency property.
        /// </summary>
        public static DependencyProperty AlarmSourceProperty = DependencyProperty.Register("AlarmSource",
            typeof(AlarmSource), typeof(AlarmControl),
            new PropertyMetadata(DefaultAlarmSource, OnSourcePropertyChanged));

        /// <summary>
        /// Identifies the LabelColor dependency property.
        /// </summary>
        public static DependencyProperty LabelColorProperty = DependencyProperty.Register("LabelColor",
            typeof(Color), typeof(AlarmControl),
            new PropertyMetadata(DefaultLabelColor, OnLabelColorPropertyChanged));

        /// <summary>
        /// Identifies the LabelColorSource dependency property.
        /// </summary>
        public static DependencyProperty LabelColorSourceProperty = DependencyProperty.Register("LabelColorSource",
            typeof(ColorSource), typeof(AlarmControl),
            new PropertyMetadata(null, OnLabelColorSourcePropertyChanged));

        /// <summary>
        /// Identifies the LabelFormat dependency property.
        /// </summary>
        public static DependencyProperty LabelFormatProperty = DependencyProperty.Register("LabelFormat",
            typeof(string), typeof(AlarmControl),
            new PropertyMetadata(DefaultLabelFormat, OnLabelFormatPropertyChanged));

        /// <summary>
        /// Identifies the LabelFontSize dependency property.
        /// </summary>
        public static DependencyProperty LabelFontSizeProperty = DependencyProperty.Register("LabelFontSize",
            typeof(double), typeof(AlarmControl),
            new PropertyMetadata(DefaultLabelFontSize, OnLabelFontSizePropertyChanged));

        /// <summary>
        /// Identifies the LabelFontSizeOverride dependency property.
        /// </summary>
        public static DependencyProperty LabelFontSizeOverrideProperty = DependencyProperty.Register(
            "LabelFontSizeOverride", typeof(double), typeof(AlarmControl),
            new PropertyMetadata(DefaultLabelFontSize, OnLabelFontSizeOverridePropertyChanged));

        /// <summary>
        /// Identifies the UseLabelFontSizeOverride dependency property.
        /// </summary>
        public static DependencyProperty UseLabelFontSizeOverrideProperty = DependencyProperty.Register(
            "UseLabelFontSizeOverride", typeof(bool), typeof(AlarmControl),
            new PropertyMetadata(false, OnUseLabelFontSizeOverridePropertyChanged));

        /// <summary>
        /// Identifies the LabelHorizontalAlignment dependency property.
        /// </summary>
        public static DependencyProperty LabelHorizontalAlignmentProperty = DependencyProperty.Register(
            "LabelHorizontalAlignment", typeof(HorizontalAlignment), typeof(AlarmControl),
            new PropertyMetadata(DefaultLabelHorizontalAlignment, OnLabelHorizontalAlignmentPropertyChanged));

        /// <summary>
        /// Identifies the LabelVerticalAlignment dependency property.
        /// </summary>
        public static DependencyProperty LabelVerticalAlignmentProperty = DependencyProperty.Register(
            "LabelVerticalAlignment", typeof(VerticalAlignment), typeof(AlarmControl),
            new PropertyMetadata(DefaultLabelVerticalAlignment, OnLabelVerticalAlignmentPropertyChanged));

        /// <summary>
        /// Identifies the BackgroundSource dependency property.
        /// </summary>
        public static DependencyProperty BackgroundSourceProperty = DependencyProperty.Register("BackgroundSource",
            typeof(ColorSource), typeof(AlarmControl),
            new PropertyMetadata(null, OnBackgroundSourcePropertyChanged));

        /// <summary>
        /// Identifies the ValueColor dependency property.
        /// </summary>
        public static DependencyProperty ValueColorProperty = DependencyProperty.Register("ValueColor",
            typeof(Color), typeof(AlarmControl),
            new PropertyMetadata(Colors.Transparent, OnValueColorPropertyChanged));

        /// <summary>
        /// Identifies the ValueColorSource dependency property.
        /// </summary>
        public static DependencyProperty ValueColorSourceProperty = DependencyProperty.Register("ValueColorSource",
            typeof(ColorSource), typeof(AlarmControl),
            new PropertyMetadata(null, OnValueColorSourcePropertyChanged));

        /// <summary>
        /// Identifies the ValueFontSize dependency property.
        /// </summary>
        public static DependencyProperty ValueFontSizeProperty = DependencyProperty.Register("ValueFontSize",
            typeof(double), typeof(AlarmControl),
            new PropertyMetadata(DefaultValueFontSize, OnValueFontSizePropertyChanged));

        /// <summary>
        /// Identifies the ValueFontSizeOverride dependency property.
        /// </summary>
        public static DependencyProperty ValueFontSizeOverrideProperty = DependencyProperty.Register(
            "ValueFontSizeOverride", typeof(double), typeof(AlarmControl),
            new PropertyMetadata(21.0, OnValueFontSizeOverridePropertyChanged));

        /// <summary>
        /// Identifies the UseValueFontSizeOverride dependency property.
        /// </summary>
        public static DependencyProperty UseValueFontSizeOverrideProperty = DependencyProperty.Register(
            "UseValueFontSizeOverride", typeof(bool), typeof(AlarmControl),
            new PropertyMetadata(false, OnUseValueFontSizeOverridePropertyChanged));

        /// <summary>
        /// Identifies the ValueHorizontalAlignment dependency property.
        /// </summary>
        public static DependencyProperty ValueHorizontalAlignmentProperty = DependencyProperty.Register(
            "ValueHorizontalAlignment", typeof(HorizontalAlignment), typeof(AlarmControl),
            new PropertyMetadata(DefaultValueHorizontalAlignment, OnValueHorizontalAlignmentPropertyChanged));

        /// <summary>
        /// Identifies the ValueVerticalAlignment dependency property.
        /// </summary>
        public static DependencyProperty ValueVerticalAlignmentProperty = DependencyProperty.Register(
            "ValueVerticalAlignment", typeof(VerticalAlignment), typeof(AlarmControl),
            new PropertyMetadata(DefaultValueVerticalAlignment, OnValueVerticalAlignmentPropertyChanged));

        /// <summary>
        /// Identifies the CustomContent dependency property.
        /// </summary>
        public static DependencyProperty CustomContentProperty = DependencyProperty.Register("CustomContent",
            typeof(UIElement), typeof(AlarmControl), new PropertyMetadata(null, OnCustomContentPropertyChanged));

        /// <summary>
        /// Identifies the Description dependency property.
        /// </summary>
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description",
            typeof(string), typeof(AlarmControl),
            new PropertyMetadata(string.Empty, OnDescriptionPropertyChanged));

        /// <summary>
        /// Identifies the BackgroundBorderStyle dependency property.
        /// </summary>
        public static DependencyProperty BackgroundBorderStyleProperty = DependencyProperty.Register(
            "BackgroundBorderStyle", typeof(Style), typeof(AlarmControl),
            new PropertyMetadata(null, OnBackgroundBorderStylePropertyChanged));

        /// <summary>
        /// Identifies the ValueTextBlockStyle dependency property.
        /// </summary>
        public static DependencyProperty ValueTextBlockStyleProperty = DependencyProperty.Register(
            "ValueTextBlockStyle", typeof(Style), typeof(AlarmControl),
            new PropertyMetadata(null, OnValueTextBlockStylePropertyChanged));

        /// <summary>
        /// Identifies the LabelTextBlockStyle dependency property.
        /// </summary>
        public static DependencyProperty LabelTextBlockStyleProperty = DependencyProperty.Register(
            "LabelTextBlockStyle", typeof(Style), typeof(AlarmControl),
            new PropertyMetadata(null, OnLabelTextBlockStylePropertyChanged));

        /// <summary>
        /// Identifies the ShowName dependency property.
        /// </summary>
        public static DependencyProperty ShowNameProperty = DependencyProperty.Register("ShowName",
            typeof(bool), typeof(AlarmControl), new PropertyMetadata(DefaultShowName));

        /// <summary>
        /// Identifies the ShowUnit dependency property.
        /// </summary>
        public static DependencyProperty ShowUnitProperty = DependencyProperty.Register("ShowUnit",
            typeof(bool), typeof(AlarmControl), new PropertyMetadata(DefaultShowUnit));

        /// <summary>
        /// Identifies the ShowBackground dependency property.
        /// </summary>
        public static DependencyProperty ShowBackgroundProperty = DependencyProperty.Register("ShowBackground",
            typeof(bool), typeof(AlarmControl), new PropertyMetadata(DefaultShowBackground, OnShowBackgroundPropertyChanged));

        /// <summary>
        /// Identifies the LabelColorOverride dependency property.
        /// </summary>
        public static DependencyProperty LabelColorOverrideProperty = DependencyProperty.Register(
            "LabelColorOverride", typeof(Color), typeof(AlarmControl),
            new PropertyMetadata(DefaultLabelColor));

        /// <summary>
        /// Identifies the UseLabelColorOverride dependency property.
        /// </summary>
        public static DependencyProperty UseLabelColorOverrideProperty = DependencyProperty.Register(
            "UseLabelColorOverride", typeof(bool), typeof(AlarmControl), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the ValueColorOverride dependency property.
        /// </summary>
        public static DependencyProperty ValueColorOverrideProperty = DependencyProperty.Register(
            "ValueColorOverride", typeof(Color), typeof(AlarmControl),
            new PropertyMetadata(DefaultValueColor));

        /// <summary>
        /// Identifies the UseValueColorOverride dependency property.
        /// </summary>
        public static DependencyProperty UseValueColorOverrideProperty = DependencyProperty.Register(
            "UseValueColorOverride", typeof(bool), typeof(AlarmControl), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the AlarmColorOverride dependency property.
        /// </summary>
        public static DependencyProperty AlarmColorOverrideProperty = DependencyProperty.Register(
            "AlarmColorOverride", typeof(Color), typeof(AlarmControl),
            new PropertyMetadata(DefaultAlarmColor));

        /// <summary>
        /// Identifies the UseAlarmColorOverride dependency property.
        /// </summary>
        public static DependencyProperty UseAlarmColorOverrideProperty = DependencyProperty.Register(
            "UseAlarmColorOverride", typeof(bool), typeof(AlarmControl), new PropertyMetadata(false));

        private AlarmMonitor m_alarmMonitor = null;
        private IAlarm m_activeAlarm = null;
        private IChannel m_displayChannel = null;
        private IFlashProvider m_flashProvider = null;
        private bool m_flashValue = false;

        private readonly SolidColorBrush m_alarmBrush;

        private ColorSource m_alarmColorSource = null;
        private ColorSource m_backgroundSource = null;
        private ColorSource m_labelColorSource = null;
        private ColorSource m_valueColorSource = null;

        private SolidColorBrush m_valueBrush = null;
        private SolidColorBrush m_labelBrush = null;

        private bool m_loaded = false;

        /// <summary>
        /// Initialises a new instance of the AlarmControl class.
        /// </summary>
        public AlarmControl()
        {
            InitializeComponent();

            // The brush is built from the AlarmColor getter after InitializeComponent. Later
            // changes are applied to this same instance in OnAlarmColorPropertyChanged.
            m_alarmBrush = new SolidColorBrush(AlarmColor);
        }

        /// <summary>
        /// Releases resources associated with the underlying dash control.
        /// </summary>
        /// <param name="disposing">Whether managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the managed path touches event subscriptions. Detaching them lets the monitor,
            // alarm, channel and flash provider stop referencing this control.
            if (disposing)
            {
                // Unhook our own handlers
                FlashProvider = null;

                // Release resources gracefully
                if (m_alarmMonitor != null)
                {
                    // The handler is removed before Dispose so that a disposing monitor cannot
                    // call back into this control.
                    m_alarmMonitor.ActiveAlarmChanged -= m_alarmMonitor_ActiveAlarmChanged;
                    m_alarmMonitor.Dispose();
                    m_alarmMonitor = null;
                }

                // This has to happen regardless of the monitor, because the active alarm and
                // channel hold their own subscriptions.
                CleanUpActiveAlarm();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the color used to display values when they are in an alarm state.
        /// </summary>
        /// <remarks>
        /// If the color source is defined, this value will not apply underlying values will
        /// be defined by the ColorSource configurations.
        /// </remarks>
        [Category("Toolset  - Layout")]
        [Description("The color used to display alarms")]
        public Color AlarmColor
        {
            get
            {
                // When a colour source is set, the stored value is passed to it, presumably as a
                // fallback, together with the active alarm's channel. A null alarm passes a null
                // channel.
                var color = (Color)GetValue(AlarmColorProperty);

                // If an alarm state color computer is defined, then that has precedence. 
                if (m_alarmColorSource != null)
                {
                    color = m_alarmColorSource.GetColor(color, m_activeAlarm?.DisplayChannel);
                }

                return color;
            }
            set
            {
                SetValue(AlarmColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the source of the alarm color.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The source of the alarm color")]
        public ColorSource AlarmColorSource
        {
            get { return (ColorSource)GetValue(AlarmColorSourceProperty); }
            set { SetValue(AlarmColorSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the names of the alarms used to drive the control.
        /// </summary>
        [Category("Toolset - Data")]
        [Description("The names of the alarms used to drive the control")]
        public string Alarms
        {
            get { return (string)GetValue(AlarmsProperty); }
            set { SetValue(AlarmsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the list of the alarms used to drive the control.
        /// </summary>
        [Category("Toolset - Data")]
        [Description("The list of the alarms used to drive the control")]
        public List<IAlarm> ActiveAlarms
        {
            get { return (List<IAlarm>)GetValue(ActiveAlarmsProperty); }
            set { SetValue(ActiveAlarmsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the property of the named alarm used to drive the control.
        /// </summary>
        [Category("Toolset - Data")]
        [Description("The property of the named alarm used to drive the control")]
        public AlarmSource AlarmSource
        {
            get { return (AlarmSource)GetValue(AlarmSourceProperty); }
            set { SetValue(AlarmSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flash provider.
        /// </summary>
        public IFlashProvider FlashProvider
        {
            get { return m_flashProvider; }
            set
            {
                // Reassigning the same provider is a no-op. This stops a second ValueChanged
                // subscription on the same provider.
                if (value != m_flashProvider)
                {
                    if (m_flashProvider != null)
                    {
                        m_flashProvider.ValueChanged -= m_flashProvider_ValueChanged;
                    }

                    m_flashProvider = value;

                    // The control subscribes only while visible. OnIsVisibleChanged adds or
                    // removes the handler later, so a hidden control does not react to flash
                    // ticks.
                    if (m_flashProvider != null && IsVisible)
                    {
                        m_flashProvider.ValueChanged += m_flashProvider_ValueChanged;
                        FlashValue = m_flashProvider.Value;
                    }
                    else
                    {
                        // Clearing the flash state stops the alarm brush from staying on when
                        // there is no provider or the control is hidden.
                        FlashValue = false;
                    }

                    // This is needed even when FlashValue was unchanged, because the brush choice
                    // also depends on whether a provider exists at all.
                    UpdateValueColor();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the value is flashing.
        /// </summary>
        private bool FlashValue
        {
            get { return m_flashValue; }
            set
            {
                // Unchanged values skip the repaint, so steady flash ticks with the same value
                // cost nothing.
                if (value != m_flashValue)
                {
                    m_flashValue = value;
                    UpdateValueColor();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color used to display labels.
        /// </summary>
        /// <remarks>
        /// If the color source is defined, this value will not apply underlying label will
        /// be defined by the ColorSource configurations.
        /// </remarks>
        [Category("Toolset  - Layout")]
        [Description("The color used to display labels")]
        public Color LabelColor
        {
            get
            {
                var color = (Color)GetValue(LabelColorProperty);

                // If the label color source is defined, then that has precedence.
                if (m_labelColorSource != null)
                {
                    // The colour source takes precedence and receives the stored colour plus the
                    // active alarm's channel, which is null when no alarm is active.
                    color = m_labelColorSource.GetColor(color, m_activeAlarm?.DisplayChannel);
                }

                return color;
            }
            set
            {
                SetValue(LabelColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the source of the label color.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The source of the label color")]
        public ColorSource LabelColorSource
        {
            get { return (ColorSource)GetValue(LabelColorSourceProperty); }
            set { SetValue(LabelColorSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of the label font.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The size of the label font")]
        public double LabelFontSize
        {
            get
            {
                // While UseLabelFontSizeOverride is true, the override replaces the stored size.
                // For example, a stored 12 with an override of 16 yields 16.
                var value = (double)GetValue(LabelFontSizeProperty);

                if (UseLabelFontSizeOverride) value = (double)GetValue(LabelFontSizeOverrideProperty);

                return value;
            }
            set { SetValue(LabelFontSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the overridden size of the label font.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The overridden size of the label font")]
        public double LabelFontSizeOverride
        {
            get { return (double)GetValue(LabelFontSizeOverrideProperty); }
            set { SetValue(LabelFontSizeOverrideProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to use the overridden size of the label font.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden size of the label font")]
        public bool UseLabelFontSizeOverride
        {
            get { return (bool)GetValue(UseLabelFontSizeOverrideProperty); }
            set { SetValue(UseLabelFontSizeOverrideProperty, value); }
        }

        /// <summary>
        /// Gets or sets the horizontal label alignment.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The horizontal label alignment")]
        public HorizontalAlignment LabelHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(LabelHorizontalAlignmentProperty); }
            set { SetValue(LabelHorizontalAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the vertical label alignment.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The vertical label alignment")]
        public VerticalAlignment LabelVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(LabelVerticalAlignmentProperty); }
            set { SetValue(LabelVerticalAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the label format string.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The label format string")]
        public string LabelFormat
        {
            get { return GetValue(LabelFormatProperty) as string; }
            set { SetValue(LabelFormatProperty, value); }
        }

        /// <summary>
        /// Gets or sets the source of the background color.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The source of the background color")]
        public ColorSource BackgroundSource
        {
            get { return (ColorSource)GetValue(BackgroundSourceProperty); }
            set { SetValue(BackgroundSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color used to display values.
        /// </summary>
        /// <remarks>
        /// If the color source is defined, this value will not apply underlying values will
        /// be defined by the ColorSource configurations.
        /// </remarks>
        [Category("Toolset  - Layout")]
        [Description("The color used to display values")]
        public Color ValueColor
        {
            get
            {
                var color = (Color)GetValue(ValueColorProperty);
                if (m_valueColorSource != null)
                {
                    // The colour source wins over the stored value and is evaluated against the
                    // active alarm's display channel, if any.
                    color = m_valueColorSource.GetColor(color, m_activeAlarm?.DisplayChannel);
                }

                return color;
            }
            set
            {
                SetValue(ValueColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the source of the value color.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The source of the value color")]
        public ColorSource ValueColorSource
        {
            get { return (ColorSource)GetValue(ValueColorSourceProperty); }
            set { SetValue(ValueColorSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of the value font.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The size of the value font")]
        public double ValueFontSize
        {
            get
            {
                var value = (double)GetValue(ValueFontSizeProperty);

                // The override replaces the stored size only while the flag is set. For example, a
                // stored 21 with an override of 30 reads as 30.
                if (UseValueFontSizeOverride) value = (double)GetValue(ValueFontSizeOverrideProperty);

                return value;
            }
            set { SetValue(ValueFontSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the overridden size of the value font.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The overridden size of the value font")]
        public double ValueFontSizeOverride
        {
            get { return (double)GetValue(ValueFontSizeOverrideProperty); }
            set { SetValue(ValueFontSizeOverrideProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to use the overridden size of the value font.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden size of the value font")]
        public bool UseValueFontSizeOverride
        {
            get { return (bool)GetValue(UseValueFontSizeOverrideProperty); }
            set { SetValue(UseValueFontSizeOverrideProperty, value); }
        }

        /// <summary>
        /// Gets or sets the horizontal value alignment.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The horizontal value alignment")]
        public HorizontalAlignment ValueHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(ValueHorizontalAlignmentProperty); }
            set { SetValue(ValueHorizontalAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the vertical value alignment.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The vertical value alignment")]
        public VerticalAlignment ValueVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(ValueVerticalAlignmentProperty); }
            set { SetValue(ValueVerticalAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the custom content.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("The custom content")]
        public UIElement CustomContent
        {
            get { return (UIElement)GetValue(CustomContentProperty); }
            set { SetValue(CustomContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the background border.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style BackgroundBorderStyle
        {
            get
            {
                Style style = GetValue(BackgroundBorderStyleProperty) as Style;
                if (style == null)
                {
                    // An unset style falls back to an application-level resource by key. If there
                    // is no such resource, the result is null.
                    style = Application.Current.Resources["ControlBackgroundBorderStyle"] as Style;
                }

                return style;
            }
            set { SetValue(BackgroundBorderStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the value text block.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style ValueTextBlockStyle
        {
            get
            {
                Style style = GetValue(ValueTextBlockStyleProperty) as Style;

                if (style == null)
                {
                    style = Application.Current.Resources["ValueTextBlockStyle"] as Style;
                }

                return style;
            }
            set { SetValue(ValueTextBlockStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the label text block.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Style LabelTextBlockStyle
        {
            get
            {
                Style style = GetValue(LabelTextBlockStyleProperty) as Style;

                if (style == null)
                {
                    style = Application.Current.Resources["LabelTextBlockStyle"] as Style;
                }

                return style;
            }
            set { SetValue(LabelTextBlockStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the description of the control usage.
        /// </summary>
        [Category("Toolset - Data")]
        [Description("Describes the control usage")]
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Gets an enumeration of the contained IChannelConsumer instances.
        /// </summary>
        public override IEnumerable<IChannelConsumer> ChannelConsumers
        {
            get
            {
                foreach (var consumer in base.ChannelConsumers)
                {
                    yield return consumer;
                }

                // The colour sources are reported as channel consumers so the host can feed them
                // channel data alongside the base consumers. Null sources are skipped.
                if (m_alarmColorSource != null) yield return m_alarmColorSource;
                if (m_backgroundSource != null) yield return m_backgroundSource;
                if (m_labelColorSource != null) yield return m_labelColorSource;
                if (m_valueColorSource != null) yield return m_valueColorSource;
            }
        }

        /// <summary>
        /// Override to handle IsVisibleChanged events.
        /// </summary>
        protected override void OnIsVisibleChanged()
        {
            // Visibility changes control subscription. Hidden controls detach so they ignore
            // flashes, and showing again resyncs to the provider's current value.
            if (IsVisible)
            {
                if (m_flashProvider != null)
                {
                    // FlashProvider's setter already subscribes when assigned while visible, so a
                    // later visibility change can add a second subscription.
                    m_flashProvider.ValueChanged += m_flashProvider_ValueChanged;
                    FlashValue = m_flashProvider.Value;
                }
            }
            else
            {
                if (m_flashProvider != null)
                {
                    m_flashProvider.ValueChanged -= m_flashProvider_ValueChanged;
                }
            }
        }

        /// <summary>
        /// Override to control what happens when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Update all the UI components
            UpdateFromSource();
            // The background is reapplied after the template, so a source or ShowBackground set
            // earlier takes effect.
            UpdateBackground();
        }

        /// <summary>
        /// Handles the OnLoaded event of the parent window.
        /// </summary>
        protected override void OnLoaded()
        {
            // This flag must be set before the updates below. UpdateValueColor and
            // UpdateLabelColor do nothing until it is true.
            m_loaded = true;

            // Load the channel monitor(s)
            LoadSetup();

            // Update the various parts of the UI
            UpdateFromSource();
            UpdateLabelColor();
        }


        /// <summary>
        /// Loads the channel setup.
        /// </summary>
        private void LoadSetup()
        {
            // Clean up our watching of the monitor
            if (m_alarmMonitor != null)
            {
                m_alarmMonitor.ActiveAlarmChanged -= m_alarmMonitor_ActiveAlarmChanged;
                m_alarmMonitor.Dispose();
                m_alarmMonitor = null;
            }

            // If we had an active alarm clean that up
            CleanUpActiveAlarm();

            // In the designer, the Alarms name string only decides whether a fixed sample
            // triggered alarm is shown. At run time only ActiveAlarms feeds the monitor.
            if (DesignTimeHelpers.IsInDesignMode)
            {
                // If we have a good alarm setup in, add a fake alarm to give us slightly more interesting output
                if (!string.IsNullOrEmpty(Alarms))
                {
                    m_alarmMonitor = new AlarmMonitor(new[]
                        {
                            new Alarm
                            {
                                Name = "Alarm", ShortText = "Short", LongText = "Long", Triggered = true
                            }
                        });
                    m_alarmMonitor.ActiveAlarmChanged += m_alarmMonitor_ActiveAlarmChanged;
                }
            }
            else
            {
                // Otherwise attempt to hook up to the requested setup
                if (ActiveAlarms != null)
                {
                    m_alarmMonitor = new AlarmMonitor(ActiveAlarms);
                    m_alarmMonitor.ActiveAlarmChanged += m_alarmMonitor_ActiveAlarmChanged;
                }
            }
        }

        /// <summary>
        /// Handles ActiveAlarmChanged events in the alarm monitor.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event args.</param>
        private void m_alarmMonitor_ActiveAlarmChanged(object sender, EventArgs e)
        {
            UpdateFromSource();
        }

        /// <summary>
        /// Handles value changes in the flash provider.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event args.</param>
        private void m_flashProvider_ValueChanged(object sender, EventArgs e)
        {
            FlashValue = m_flashProvider.Value;
        }

        /// <summary>
        /// Updates the UI from the alarm and the properties that configure its contents.
        /// </summary>
        private void UpdateFromSource()
        {
            UpdateActiveAlarm();

            UpdateLabel();
            UpdateValue();
        }

        /// <summary>
        /// Updates the contents of the UI from the alarm and the properties that configure its contents.
        /// </summary>
        private void UpdateActiveAlarm()
        {
            // Every refresh starts by detaching from the previous alarm and channel. Alarm
            // handlers are then attached only to the monitor's current ActiveAlarm, so no alarm is
            // ever subscribed twice.
            CleanUpActiveAlarm();

            // Get the new value from the monitor, if any
            if (m_alarmMonitor != null)
            {
                m_activeAlarm = m_alarmMonitor.ActiveAlarm;
                if (m_activeAlarm != null)
                {
                    // A display channel change needs its own handler because the channel
                    // subscription has to move to the new channel. Plain text changes only need a
                    // redraw.
                    m_activeAlarm.DisplayChannelChanged += ActiveAlarm_DisplayChannelChanged;
                    m_activeAlarm.LongTextChanged += ActiveAlarm_PropertyChanged;
                    m_activeAlarm.NameChanged += ActiveAlarm_PropertyChanged;
                    m_activeAlarm.ShortTextChanged += ActiveAlarm_PropertyChanged;

                    // Update the display channel too
                    UpdateDisplayChannel();
                }
            }

            // This runs even when there is no alarm, so a flash in progress stops showing the
            // alarm brush once the alarm clears.
            UpdateValueColor();
        }

        /// <summary>
        /// Cleans up the active alarm metadata.
        /// </summary>
        private void CleanUpActiveAlarm()
        {
            // Clean up our hooking up to the old active alarm, if any
            if (m_activeAlarm != null)
            {
                m_activeAlarm.DisplayChannelChanged -= ActiveAlarm_DisplayChannelChanged;
                m_activeAlarm.LongTextChanged -= ActiveAlarm_PropertyChanged;
                m_activeAlarm.NameChanged -= ActiveAlarm_PropertyChanged;
                m_activeAlarm.ShortTextChanged -= ActiveAlarm_PropertyChanged;
            }
            // The alarm is cleared unconditionally so that UpdateActiveAlarm and Dispose always
            // leave no stale reference behind.
            m_activeAlarm = null;

            // The channel belongs to the active alarm, so it is released together with the alarm.
            CleanUpDisplayChannel();
        }

        /// <summary>
        /// Updates the display channel.
        /// </summary>
        private void UpdateDisplayChannel()
        {
            // Handlers on the previous channel must be removed before the field is overwritten.
            // Otherwise the old channel would keep driving label and value updates and keep this
            // control alive.
            CleanUpDisplayChannel();

            // The channel is captured here so CleanUpDisplayChannel can detach from the same
            // instance later, even after the alarm has switched to another channel.
            m_displayChannel = m_activeAlarm?.DisplayChannel;
            if (m_displayChannel != null)
            {
                m_displayChannel.DecimalPlacesChanged += ActiveAlarm_PropertyChanged;
                m_displayChannel.NameChanged += ActiveAlarm_PropertyChanged;
                m_displayChannel.QuantityChanged += ActiveAlarm_PropertyChanged;
                m_displayChannel.UnitChanged += ActiveAlarm_PropertyChanged;
                m_displayChannel.UserUnitChanged += ActiveAlarm_PropertyChanged;
                m_displayChannel.ValueChanged += ActiveAlarm_PropertyChanged;
            }
        }

        /// <summary>
        /// Cleans up the display channel.
        /// </summary>
        private void CleanUpDisplayChannel()
        {
            if (m_displayChannel != null)
            {
                m_displayChannel.DecimalPlacesChanged -= ActiveAlarm_PropertyChanged;
                m_displayChannel.NameChanged -= ActiveAlarm_PropertyChanged;
                m_displayChannel.QuantityChanged -= ActiveAlarm_PropertyChanged;
                m_displayChannel.UnitChanged -= ActiveAlarm_PropertyChanged;
                m_displayChannel.UserUnitChanged -= ActiveAlarm_PropertyChanged;
                m_displayChannel.ValueChanged -= ActiveAlarm_PropertyChanged;
            }

            m_displayChannel = null;
        }

        /// <summary>
        /// Handles changes in the active alarm for this control.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event args.</param>
        private void ActiveAlarm_DisplayChannelChanged(object sender, EventArgs e)
        {
            // The channel subscription must be moved before redrawing, so that label and value
            // read the new channel and future changes come from it.
            UpdateDisplayChannel();
            UpdateLabel();
            UpdateValue();
        }

        /// <summary>
        /// Handles changes in the active alarm for this control.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event args.</param>
        private void ActiveAlarm_PropertyChanged(object sender, EventArgs e)
        {
            UpdateLabel();
            UpdateValue();
        }

        /// <summary>
        /// Updates the label based on the active alarm.
        /// </summary>
        private void UpdateLabel()
        {
            string label = string.Empty;

            if (m_activeAlarm != null)
            {
                // In Channel mode the label comes from the display channel. If the alarm has no
                // channel, the label stays empty rather than falling back to the alarm name.
                if (AlarmSource == AlarmSource.Channel)
                {
                    if (m_activeAlarm.DisplayChannel != null)
                    {
                        label = m_activeAlarm.DisplayChannel.GetDisplayName(LabelFormat);
                    }
                }
                else
                {
                    label = m_activeAlarm.GetDisplayName(LabelFormat);
                }
            }

            Label.Text = label;
        }

        /// <summary>
        /// Updates the value based on the active alarm.
        /// </summary>
        private void UpdateValue()
        {
            // With no active alarm, both label and value are set to empty text, which is the idle
            // display.
            string value = string.Empty;

            if (m_activeAlarm != null)
            {
                switch (AlarmSource)
                {
                    case AlarmSource.ShortText:
                        value = m_activeAlarm.ShortText;
                        break;
                    case AlarmSource.LongText:
                        value = m_activeAlarm.LongText;
                        break;
                    case AlarmSource.Channel:
                        // A missing channel, or a null display value, shows "0" instead of blank
                        // text.
                        value = m_activeAlarm.DisplayChannel?.GetDisplayValue() ?? "0";
                        break;
                }
            }

            AlarmText.Text = value;
        }

        /// <summary>
        /// Updates the color of the value in the event that the color source has changed.
        /// </summary>
        private void UpdateValueColor()
        {
            // Colour updates before load are ignored because OnLoaded does not call this method
            // directly. The value colour is only first applied through UpdateFromSource, which
            // reaches it via UpdateActiveAlarm.
            if (m_loaded)
            {
                object color = DependencyProperty.UnsetValue;

                // If flashing is defined and we have an alarm...
                if (m_flashProvider != null && m_activeAlarm != null && m_flashValue)
                {
                    m_alarmBrush.Color = AlarmColor;
                    color = m_alarmBrush;
                }
                else
                {
                    if (m_valueColorSource != null)
                    {
                        switch (m_valueColorSource.ColorSourceType)
                        {
                            case ColorSourceType.Default:
                                break;
                            case ColorSourceType.Fixed:
                            case ColorSourceType.Channel:
                            case ColorSourceType.ChannelValue:
                                color = m_valueColorSource.Brush;
                                break;
                            case ColorSourceType.Gradient:
                                // Gradient is rejected explicitly, so a value colour source set to
                                // Gradient throws on every colour refresh, including flash ticks.
                                throw new UnexpectedEnumValueException(
                                    "m_valueColorSource.ColorSourceType", (int)m_valueColorSource.ColorSourceType,
                                    typeof(ColorSourceType));
                            default:
                                throw new UnexpectedEnumValueException(
                                    "m_valueColorSource.ColorSourceType", (int)m_valueColorSource.ColorSourceType,
                                    typeof(ColorSourceType));
                        }
                    }
                    else
                    {
                        // Check for override value
                        if (ValueColor != Colors.Transparent)
                        {
                            // The brush is created once and reused. Later ValueColor changes are
                            // pushed into it by OnValueColorPropertyChanged rather than by
                            // replacing it, so the same instance stays assigned to the TextBlock.
                            if (m_valueBrush == null) m_valueBrush = new SolidColorBrush(ValueColor);
                            color = m_valueBrush;
                        }
                    }
                }

                // Passing DependencyProperty.UnsetValue through SetCurrentValue drops the local
                // current value, so the TextBlock falls back to its style or inherited foreground.
                // This is the "no colour" outcome for the Default source type and for a
                // transparent ValueColor.
                AlarmText.SetCurrentValue(TextBlock.ForegroundProperty, color);
            }
        }

        /// <summary>
        /// Updates whether the control is rendered with a scale transform.
        /// </summary>
        protected override void UpdateScale()
        {
            // Scale is a percentage. For example, 150 becomes a factor of 1.5 on both axes.
            var scale = Scale / 100;
            LayoutScale.ScaleX = scale;
            LayoutScale.ScaleY = scale;
        }

        /// <summary>
        /// Updates whether the control is rendered with a rotation transform.
        /// </summary>
        protected override void UpdateRotate()
        {
            LayoutRotate.Angle = Rotate;
        }

        /// <summary>
        /// Handles changes of the Alarms or ActiveAlarms or AlarmSource properties.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnSourcePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the Alarms or ActiveAlarms or AlarmSource properties.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Source changes before load are ignored. OnLoaded calls LoadSetup itself, which
            // avoids building a monitor twice.
            if (m_loaded)
            {
                // Re-load the alarm monitor and views
                LoadSetup();

                // LoadSetup already drops the active alarm, so this re-reads the new monitor and
                // redraws.
                UpdateFromSource();
            }
        }

        /// <summary>
        /// Handles changes of the LabelHorizontalAlignment property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnLabelHorizontalAlignmentPropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnLabelHorizontalAlignmentPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the LabelHorizontalAlignment property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnLabelHorizontalAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Label.HorizontalAlignment = LabelHorizontalAlignment;
        }

        /// <summary>
        /// Handles changes of the LabelVerticalAlignment property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnLabelVerticalAlignmentPropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnLabelVerticalAlignmentPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the LabelVerticalAlignment property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnLabelVerticalAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Label.VerticalAlignment = LabelVerticalAlignment;
        }

        /// <summary>
        /// Handles changes of the ValueHorizontalAlignment property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnValueHorizontalAlignmentPropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnValueHorizontalAlignmentPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the ValueHorizontalAlignment property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnValueHorizontalAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            AlarmText.HorizontalAlignment = ValueHorizontalAlignment;
        }

        /// <summary>
        /// Handles changes of the ValueVerticalAlignment property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnValueVerticalAlignmentPropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnValueVerticalAlignmentPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the ValueVerticalAlignment property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnValueVerticalAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            AlarmText.VerticalAlignment = ValueVerticalAlignment;
        }

        /// <summary>
        /// Handles changes of the BackgroundSource property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnBackgroundSourcePropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnBackgroundSourcePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the BackgroundSource property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnBackgroundSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The type-change handler moves from the old source to the new one. The old source
            // then no longer refreshes this control's background.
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
        /// Handles changed to the ColorSourceType property of the background source.
        /// </summary>
        /// <param name="sender">The ColorSource that sent the event.</param>
        /// <param name="e">Arguments.</param>
        private void m_backgroundSource_ColorSourceTypeChanged(object sender, EventArgs e)
        {
            UpdateBackground();
        }

        /// <summary>
        /// Updates the background control.
        /// </summary>
        private void UpdateBackground()
        {
            // An explicit background source takes precedence over ShowBackground. ShowBackground
            // is only consulted when no source is set.
            if (m_backgroundSource != null)
            {
                switch (m_backgroundSource.ColorSourceType)
                {
                    case ColorSourceType.Default:
                        BackgroundBorder.Visibility = Visibility.Visible;
                        // A null Background lets the bordered default look show through.
                        Background = null;
                        break;
                    case ColorSourceType.None:
                        // The border is hidden and the control background made transparent, so
                        // nothing is painted behind the text.
                        BackgroundBorder.Visibility = Visibility.Hidden;
                        Background = Brushes.Transparent;
                        break;
                    case ColorSourceType.Fixed:
                    case ColorSourceType.ChannelValue:
                        // The border is hidden so the source brush alone colours the control.
                        BackgroundBorder.Visibility = Visibility.Hidden;
                        Background = m_backgroundSource.Brush;
                        break;
                    case ColorSourceType.Gradient:
                        // Gradient backgrounds are rejected and throw on every background refresh.
                        throw new UnexpectedEnumValueException(
                            "m_backgroundSource.ColorSourceType", (int)m_backgroundSource.ColorSourceType,
                            typeof(ColorSourceType));
                    default:
                        throw new UnexpectedEnumValueException(
                            "m_backgroundSource.ColorSourceType", (int)m_backgroundSource.ColorSourceType,
                            typeof(ColorSourceType));
                }
            }
            else
            {
                bool showBackground = (bool)GetValue(ShowBackgroundProperty);
                // Only the hide case is handled. With ShowBackground true and no source, the
                // current border and background are left as they are.
                if (!showBackground)
                {
                    BackgroundBorder.Visibility = Visibility.Hidden;
                    Background = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Handles changes of the LabelFormat property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnLabelFormatPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnLabelFormatPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the LabelFormat property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnLabelFormatPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            UpdateLabel();
        }

        /// <summary>
        /// Handles changes of the LabelFontSize property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnLabelFontSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnLabelFontSizePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the LabelFontSize property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnLabelFontSizePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Label.FontSize = LabelFontSize;
        }

        /// <summary>
        /// Handles changes of the LabelFontSizeOverride property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnLabelFontSizeOverridePropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnLabelFontSizeOverridePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the LabelFontSizeOverride property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnLabelFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Override changes are applied only while the override is in use. Otherwise the stored
            // size remains in effect.
            if (UseLabelFontSizeOverride) Label.FontSize = LabelFontSizeOverride;
        }

        /// <summary>
        /// Handles changes of the UseLabelFontSizeOverride property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnUseLabelFontSizeOverridePropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnUseLabelFontSizeOverridePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the UseLabelFontSizeOverride property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnUseLabelFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The LabelFontSize getter already picks override or base, so toggling the flag
            // applies whichever is now in effect.
            Label.FontSize = LabelFontSize;
        }

        /// <summary>
        /// Handles changes of the ValueFontSize property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnValueFontSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnValueFontSizePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the ValueFontSize property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnValueFontSizePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            AlarmText.FontSize = ValueFontSize;
        }

        /// <summary>
        /// Handles changes of the ValueFontSizeOverride property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnValueFontSizeOverridePropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnValueFontSizeOverridePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the ValueFontSizeOverride property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnValueFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The override is applied only while the flag is set, so edits to it while unused have
            // no visible effect.
            if (UseValueFontSizeOverride) AlarmText.FontSize = ValueFontSizeOverride;
        }

        /// <summary>
        /// Handles changes of the UseValueFontSizeOverride property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnUseValueFontSizeOverridePropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnUseValueFontSizeOverridePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the UseValueFontSizeOverride property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnUseValueFontSizeOverridePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The ValueFontSize getter resolves between override and base, so switching the flag
            // reapplies the right size.
            AlarmText.FontSize = ValueFontSize;
        }

        /// <summary>
        /// Handles changes of the CustomContent property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnCustomContentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnCustomContentPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the CustomContent property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnCustomContentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The whole Grid is replaced, so the border, label and value TextBlocks leave the
            // visual tree. The named fields still point at them.
            LayoutRoot.Children.Clear();
            // A null new value is passed to Add here.
            LayoutRoot.Children.Add(args.NewValue as UIElement);
        }

        /// <summary>
        /// Handles changes of the BackgroundBorderStyle property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnBackgroundBorderStylePropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnBackgroundBorderStylePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the BackgroundBorderStyle property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnBackgroundBorderStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            BackgroundBorder.Style = BackgroundBorderStyle;
        }

        /// <summary>
        /// Handles changes of the ValueTextBlockStyle property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnValueTextBlockStylePropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnValueTextBlockStylePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the ValueTextBlockStyle property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnValueTextBlockStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            AlarmText.Style = ValueTextBlockStyle;
        }

        /// <summary>
        /// Handles changes of the LabelTextBlockStyle property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnLabelTextBlockStylePropertyChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnLabelTextBlockStylePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the LabelTextBlockStyle property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnLabelTextBlockStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Label.Style = LabelTextBlockStyle;
        }

        /// <summary>
        /// Handles changes of the AlarmColor property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnAlarmColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnAlarmColorPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the AlarmColor property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnAlarmColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The shared alarm brush is updated in place, so a value already painted with it
            // changes colour immediately.
            m_alarmBrush.Color = AlarmColor;
            UpdateValueColor();
        }

        /// <summary>
        /// Handles changes of the AlarmColorSource property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnAlarmColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnAlarmColorSourcePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the AlarmColorSource property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnAlarmColorSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Only ColorChanged is tracked, and the handler is moved so the previous source stops
            // triggering redraws here.
            if (m_alarmColorSource != null)
            {
                m_alarmColorSource.ColorChanged -= m_alarmColorSource_ColorChanged;
            }

            m_alarmColorSource = AlarmColorSource;

            if (m_alarmColorSource != null)
            {
                m_alarmColorSource.ColorChanged += m_alarmColorSource_ColorChanged;
            }
            // The alarm colour source feeds the AlarmColor getter, so the brush colour is
            // refreshed from it here.
            m_alarmBrush.Color = AlarmColor;
            UpdateValueColor();
        }

        /// <summary>
        /// Handles color changes of the AlarmColorSource property.
        /// </summary>
        /// <param name="sender">The ColorSource that sent the event.</param>
        /// <param name="e">Arguments.</param>
        private void m_alarmColorSource_ColorChanged(object sender, EventArgs e)
        {
            m_alarmBrush.Color = AlarmColor;
            UpdateValueColor();
        }

        /// <summary>
        /// Handles changing channels on an attached instance of AlarmColorSource.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event args.</param>
        private void m_alarmColorSource_ChannelChanged(object sender, EventArgs e)
        {
            UpdateValueColor();
        }

        /// <summary>
        /// Handles changes of the LabelColor property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnLabelColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnLabelColorPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the LabelColor property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnLabelColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Only an existing brush is updated. If it has not been created yet, UpdateLabelColor
            // will build it from the new colour.
            if (m_labelBrush != null) m_labelBrush.Color = LabelColor;
            UpdateLabelColor();
        }

        /// <summary>
        /// Handles changes of the LabelColorSource property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnLabelColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnLabelColorSourcePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the LabelColorSource property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnLabelColorSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The ColorChanged subscription follows the current source, so only the active source
            // can repaint the label.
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
        /// Handles color changes of the LabelColorSource property.
        /// </summary>
        /// <param name="sender">The ColorSource that sent the event.</param>
        /// <param name="e">Arguments.</param>
        private void m_labelColorSource_ColorChanged(object sender, EventArgs e)
        {
            UpdateLabelColor();
        }

        /// <summary>
        /// Updates the color of the label in the event that the color source has changed.
        /// </summary>
        private void UpdateLabelColor()
        {
            // Before load nothing is applied. OnLoaded calls this after m_loaded is set, which
            // supplies the first label colour.
            if (m_loaded)
            {
                object color = DependencyProperty.UnsetValue;

                if (m_labelColorSource != null)
                {
                    switch (m_labelColorSource.ColorSourceType)
                    {
                        case ColorSourceType.Default:
                            break;
                        case ColorSourceType.Fixed:
                        case ColorSourceType.Channel:
                        case ColorSourceType.ChannelValue:
                            color = m_labelColorSource.Brush;
                            break;
                        case ColorSourceType.Gradient:
                            // Gradient is not supported for text colour and throws, the same as an
                            // unknown enum value.
                            throw new UnexpectedEnumValueException(
                                "m_labelColorSource.ColorSourceType", (int)m_labelColorSource.ColorSourceType,
                                typeof(ColorSourceType));
                        default:
                            throw new UnexpectedEnumValueException(
                                "m_labelColorSource.ColorSourceType", (int)m_labelColorSource.ColorSourceType,
                                typeof(ColorSourceType));
                    }
                }
                else
                {
                    // Check for override  
                    if (LabelColor != Colors.Transparent)
                    {
                        // The brush is created lazily and then kept. OnLabelColorPropertyChanged
                        // updates its Color in place, so one instance serves the life of the
                        // control.
                        if (m_labelBrush == null) m_labelBrush = new SolidColorBrush(LabelColor);
                        color = m_labelBrush;
                    }
                }

                Label.SetCurrentValue(TextBlock.ForegroundProperty, color);
            }
        }

        /// <summary>
        /// Handles changes of the ValueColor property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnValueColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnValueColorPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the ValueColor property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnValueColorPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Updating the existing brush changes the already-assigned foreground without setting
            // it again.
            if (m_valueBrush != null) m_valueBrush.Color = ValueColor;
            UpdateValueColor();
        }

        /// <summary>
        /// Handles changes of the ValueColorSource property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnValueColorSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnValueColorSourcePropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the ValueColorSource property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnValueColorSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The old source is unhooked before replacement, so only the current value colour
            // source triggers refreshes.
            if (m_valueColorSource != null)
            {
                m_valueColorSource.ColorChanged -= m_valueColorSource_ColorChanged;
            }

            m_valueColorSource = ValueColorSource;

            if (m_valueColorSource != null)
            {
                m_valueColorSource.ColorChanged += m_valueColorSource_ColorChanged;
            }

            UpdateValueColor();
        }

        /// <summary>
        /// Handles color changes of the ValueColorSource property.
        /// </summary>
        /// <param name="sender">The ColorSource that sent the event.</param>
        /// <param name="e">Arguments.</param>
        private void m_valueColorSource_ColorChanged(object sender, EventArgs e)
        {
            UpdateValueColor();
        }

        /// <summary>
        /// Handles changes of the Description property.
        /// </summary>
        /// <param name="obj">The object that is being updated.</param>
        /// <param name="args">Arguments.</param>
        private static void OnDescriptionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((AlarmControl)obj).OnDescriptionPropertyChanged(args);
        }

        /// <summary>
        /// Handles changes of the Description property.
        /// </summary>
        /// <param name="args">Arguments.</param>
        private void OnDescriptionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Handles changes of the ShowBackground property.
        /// </summary>
        /// <param name="d">A reference to the dependency object that was changed.</param>
        /// <param name="e">The changed event args.</param>
        private static void OnShowBackgroundPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((AlarmControl)d).OnShowBackgroundPropertyChanged(e);
        }

        /// <summary>
        /// Handles changes of the ShowBackground property.
        /// </summary>
        /// <param name="e">The event data for the change.</param>
        private void OnShowBackgroundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateBackground();
        }

        #region Deprecated members

        /// <summary>
        /// Gets or sets a value indicating whether the name of the alarm is
        /// displayed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("LabelFormat should be used.")]
        public bool ShowName
        {
            get { return (bool)GetValue(ShowNameProperty); }
            set { SetValue(ShowNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the unit of the log is
        /// displayed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("LabelFormat should be used.")]
        public bool ShowUnit
        {
            get { return (bool)GetValue(ShowUnitProperty); }
            set { SetValue(ShowUnitProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the background of the control should be visible.
        /// </summary>
        /// <remarks>
        /// This property is deprecated and a new BackgroundSource property should be used to derive the color of the background. 
        /// </remarks>
        [Category("Toolset  - Layout")]
        [Description("Whether the background of the control should be visible")]
        [Obsolete("BackgroundSource should now be used")]
        public bool ShowBackground
        {
            get { return (bool)GetValue(ShowBackgroundProperty); }
            set { SetValue(ShowBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the overridden alarm color.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The overridden alarm color")]
        [Obsolete("AlarmColorSource should be used")]
        public Color AlarmColorOverride
        {
            get { return (Color)GetValue(AlarmColorOverrideProperty); }
            set { SetValue(AlarmColorOverrideProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to use the overridden alarm color.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden alarm color")]
        [Obsolete("AlarmColorSource should be used")]
        public bool UseAlarmColorOverride
        {
            get { return (bool)GetValue(UseAlarmColorOverrideProperty); }
            set { SetValue(UseAlarmColorOverrideProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to use the overridden label color.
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
        /// Gets or sets the overridden label color.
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
        /// Gets or sets the overridden value color.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("The overridden value color")]
        [Obsolete("ValueColorSource should be used")]
        public Color ValueColorOverride
        {
            get { return (Color)GetValue(ValueColorOverrideProperty); }
            set { SetValue(ValueColorOverrideProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to use the overridden value color.
        /// </summary>
        [Category("Toolset  - Layout")]
        [Description("Whether to use the overridden value color")]
        [Obsolete("ValueColorSource should be used")]
        public bool UseValueColorOverride
        {
            get { return (bool)GetValue(UseValueColorOverrideProperty); }
            set { SetValue(UseValueColorOverrideProperty, value); }
        }

        #endregion
    }
}
