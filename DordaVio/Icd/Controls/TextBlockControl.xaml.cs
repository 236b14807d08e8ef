/*
 * Shows one text by mirroring this control's font, colour, alignment and text properties onto the
 * TextBlock that forms its content. Nothing reaches the TextBlock until OnLoaded captures it and
 * sets m_loaded. UpdateTextBlock then pushes every value in one pass, and after that each
 * property's change callback pushes only its own value. When a property is bound to a source whose
 * matching "...Set" flag reads false, the TextBlock's current value is written into that source
 * instead. An optional ColorSource can supply the foreground brush; the control listens to its
 * ColorChanged event and lists it among its channel consumers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Interaction logic for TextBlockControl.xaml
    /// </summary>
    public partial class TextBlockControl : BaseDashControl
    {
        #region Constants

        /// <summary>
        /// Seeds FontSizeProperty's metadata; each Default value below likewise becomes the default
        /// of its dependency property.
        /// </summary>
        public const double DefaultFontSize = 24.0;
        /// <summary>
        /// Also offered to a bound source in UpdateTextBlock when the TextBlock's brush is not a
        /// SolidColorBrush.
        /// </summary>
        public static readonly Color DefaultForeground = Colors.White;
        public const TextAlignment DefaultTextAlignment = TextAlignment.Center;
        public const string DefaultText = "Text";
        public static readonly FontWeight DefaultFontWeight = FontWeights.Normal;
        public static readonly FontStyle DefaultFontStyle = FontStyles.Normal;

        /// <summary>
        /// Public list of ten weights from Thin to ExtraBlack; this class never checks FontWeight
        /// against it, so other weights are still accepted.
        /// </summary>
        public static readonly List<FontWeight> SupportedFontWeights = new List<FontWeight>
        {
            FontWeights.Thin,
            FontWeights.ExtraLight,
            FontWeights.Light,
            FontWeights.Normal,
            FontWeights.Medium,
            FontWeights.SemiBold,
            FontWeights.Bold,
            FontWeights.ExtraBold,
            FontWeights.Black,
            FontWeights.ExtraBlack,
        };

        /// <summary>
        /// Only Normal and Italic are listed; as with the weights, FontStyle is not restricted to
        /// them in this class.
        /// </summary>
        public static readonly List<FontStyle> SupportedFontStyles = new List<FontStyle>
        {
            FontStyles.Normal,
            FontStyles.Italic,
        };

        #endregion

        #region Static fields

        /// <summary>
        /// Identifies the <see cref="FontSize" /> dependency property.
        /// </summary>
        public static DependencyProperty FontSizeProperty = DependencyProperty.Register(
            "FontSize",
            typeof(double),
            typeof(TextBlockControl),
            new PropertyMetadata(DefaultFontSize, OnFontSizePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Foreground" /> dependency property.
        /// </summary>
        public static DependencyProperty ForegroundProperty = DependencyProperty.Register(
            "Foreground",
            typeof(Color),
            typeof(TextBlockControl),
            new PropertyMetadata(DefaultForeground, OnForegroundPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ForegroundSource" /> dependency property.
        /// </summary>
        public static DependencyProperty ForegroundSourceProperty = DependencyProperty.Register(
            "ForegroundSource",
            typeof(ColorSource),
            typeof(TextBlockControl),
            new PropertyMetadata(null, OnForegroundSourcePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="TextAlignment" /> dependency property.
        /// </summary>
        public static DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            "TextAlignment",
            typeof(TextAlignment),
            typeof(TextBlockControl),
            new PropertyMetadata(DefaultTextAlignment, OnTextAlignmentPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Text" /> dependency property.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(TextBlockControl),
            new PropertyMetadata(DefaultText, OnTextPropertyChanged));

        /// <summary>Identifies the <see cref="Description" /> dependency property.</summary>
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register(
            "Description",
            typeof(string),
            typeof(TextBlockControl),
            new PropertyMetadata(string.Empty, OnDescriptionPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="FontWeight" /> dependency property.
        /// </summary>
        public static DependencyProperty FontWeightProperty = DependencyProperty.Register(
            "FontWeight",
            typeof(FontWeight),
            typeof(TextBlockControl),
            new PropertyMetadata(DefaultFontWeight, OnFontWeightPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="FontStyle" /> dependency property.
        /// </summary>
        public static DependencyProperty FontStyleProperty = DependencyProperty.Register(
            "FontStyle",
            typeof(FontStyle),
            typeof(TextBlockControl),
            new PropertyMetadata(DefaultFontStyle, OnFontStylePropertyChanged));

        #endregion

        #region Private fields

        /// <summary>
        /// Whether the control is loaded.
        /// </summary>
        private bool m_loaded;

        /// <summary>
        /// The <see cref="TextBlock" /> element that is wrapped.
        /// </summary>
        private TextBlock m_textBlock;
        /// <summary>
        /// Copy of ForegroundSource, kept so the ColorChanged handler can be detached from the old
        /// source when the property changes; null while no source is set.
        /// </summary>
        private ColorSource m_foregroundSource;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBlockControl" /> class.
        /// </summary>
        public TextBlockControl()
        {
            // The design-time theme is merged before InitializeComponent builds the XAML, so
            // resources it looks up are already present.
            ResourceLoader.Load();

            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ToolsetLabel::Toolset::BinaryMap::FontSize::Caption.
        /// </summary>
        /// <value>
        /// The font size.
        /// </value>
        [System.ComponentModel.Category(Categories.Layout)]
        [System.ComponentModel.Description("The font size")]
        public double FontSize
        {
            get
            {
                return (double)GetValue(FontSizeProperty);
            }
            set
            {
                SetValue(FontSizeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ToolsetLabel::Toolset::BinaryMap::Foreground::Caption.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        [System.ComponentModel.Category(Categories.Layout)]
        [System.ComponentModel.Description("The color used to display the text")]
        public Color Foreground
        {
            get
            {
                // The stored colour is only the input. With a source set, it and a null channel go
                // to GetColor and that result is returned, so this getter can differ from what the
                // setter stored.
                var color = (Color)GetValue(ForegroundProperty);

                if (m_foregroundSource != null)
                {
                    IChannel channel = null;
                    color = m_foregroundSource.GetColor(color, channel);
                }

                return color;
            }
            set
            {
                SetValue(ForegroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ToolsetLabel::Toolset::BinaryMap::Foreground::Caption.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        [System.ComponentModel.Category(Categories.Layout)]
        [System.ComponentModel.Description("The source of the foreground color")]
        public ColorSource ForegroundSource
        {
            get
            {
                // Returns the raw source object; the Foreground getter is what applies it.
                return (ColorSource)GetValue(ForegroundSourceProperty);
            }
            set
            {
                SetValue(ForegroundSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets ToolsetLabel::Toolset::BinaryMap::TextAlignment::Caption.
        /// </summary>
        /// <value>
        /// The text alignment.
        /// </value>
        [System.ComponentModel.Category(Categories.Layout)]
        [System.ComponentModel.Description("The text alignment")]
        public TextAlignment TextAlignment
        {
            get
            {
                return (TextAlignment)GetValue(TextAlignmentProperty);
            }
            set
            {
                SetValue(TextAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets ToolsetLabel::Toolset::BinaryMap::Text::Caption.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        [System.ComponentModel.Category(Categories.Layout)]
        [System.ComponentModel.Description("The text to display")]
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets ToolsetLabel::Toolset::BinaryMap::Description::Caption.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [System.ComponentModel.Category(Categories.Data)]
        [System.ComponentModel.Description("Describes the control usage")]
        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ToolsetLabel::Toolset::LEDBar::FontWeight::Caption.
        /// </summary>
        /// <value>
        /// The font weight.
        /// </value>
        [System.ComponentModel.Category(Categories.Layout)]
        [System.ComponentModel.Description("The font weight")]
        public FontWeight FontWeight
        {
            get
            {
                return (FontWeight)GetValue(FontWeightProperty);
            }
            set
            {
                SetValue(FontWeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ToolsetLabel::Toolset::LEDBar::FontStyle::Caption.
        /// </summary>
        /// <value>
        /// The FontStyle.
        /// </value>
        [System.ComponentModel.Category(Categories.Layout)]
        [System.ComponentModel.Description("The font style")]
        public FontStyle FontStyle
        {
            get
            {
                return (FontStyle)GetValue(FontStyleProperty);
            }
            set
            {
                SetValue(FontStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets the channel consumers.
        /// </summary>
        /// <value>
        /// The channel consumers.
        /// </value>
        public override IEnumerable<IChannelConsumer> ChannelConsumers
        {
            get
            {
                // Base consumers are yielded first, then the foreground source. Because this is an
                // iterator, m_foregroundSource is read when enumeration reaches it, not when the
                // property is read.
                foreach (var c in base.ChannelConsumers)
                {
                    yield return c;
                }

                // A missing source is skipped, so this step never adds a null entry.
                if (m_foregroundSource != null)
                {
                    yield return m_foregroundSource;
                }
            }
        }
        #endregion

        #region Control implementation

        /// <summary>
        /// Left empty, so visibility changes do not refresh the TextBlock.
        /// </summary>
        protected override void OnIsVisibleChanged()
        {
        }

        protected override void OnLoaded()
        {
            // The cast throws if Content is any non-null object other than a TextBlock.
            m_textBlock = (TextBlock)Content;
            // Must be set before UpdateTextBlock, which does nothing while m_loaded is false.
            m_loaded = true;

            UpdateTextBlock();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // The base handling runs first, before the new content is captured.
            base.OnContentChanged(oldContent, newContent);

            // Content swapped in later is captured again and, if the control is already loaded,
            // receives every current value at once.
            m_textBlock = (TextBlock)newContent;
            UpdateTextBlock();
        }

        private void UpdateTextBlock()
        {
            // Before OnLoaded, m_textBlock is not captured, so values wait and are applied in one
            // pass once loading sets the flag.
            if (m_loaded)
            {
                // NOTE: We should probably not set these if the direct part elements are bound.
                if (!UpdateSetupElementIfNotSet(FontSizeProperty, m_textBlock.FontSize))
                {
                    // Reached only when the helper returned false, meaning no unset bound source
                    // took the TextBlock's value; the control's own value then wins. Each block
                    // below follows the same pattern.
                    m_textBlock.FontSize = FontSize;
                }

                // A null or non-solid brush has no single colour, so DefaultForeground is what the
                // bound source receives in that case.
                var solidColorBrush = m_textBlock.Foreground as SolidColorBrush;
                if (!UpdateSetupElementIfNotSet(ForegroundProperty, solidColorBrush != null ? solidColorBrush.Color : DefaultForeground))
                {
                    // Goes through UpdateForeground rather than a plain colour, so that a
                    // ForegroundSource, if any, still decides the brush.
                    UpdateForeground();
                }

                if (!UpdateSetupElementIfNotSet(TextAlignmentProperty, m_textBlock.TextAlignment))
                {
                    m_textBlock.TextAlignment = TextAlignment;
                }

                if (!UpdateSetupElementIfNotSet(TextProperty, m_textBlock.Text))
                {
                    m_textBlock.Text = Text;
                }

                if (!UpdateSetupElementIfNotSet(FontWeightProperty, m_textBlock.FontWeight))
                {
                    m_textBlock.FontWeight = FontWeight;
                }

                if (!UpdateSetupElementIfNotSet(FontStyleProperty, m_textBlock.FontStyle))
                {
                    m_textBlock.FontStyle = FontStyle;
                }
            }
        }

        /// <summary>
        /// Found issue with DynamicTextListItem, where Control.Content is last child while the user sees the first child.
        /// Was also failing for "ForegroundSource = {Binding ColorSource1}" on GenericColorSource, since it wasn't checking Set.
        /// </summary>
        private bool UpdateSetupElementIfNotSet(DependencyProperty property, object value)
        {
            // Returns true only when this property is locally bound, the binding has resolved its
            // source object, and that object has a property named after the bound one plus "Set"
            // that reads false. The value is then written into the bound source property by
            // reflection. Example: Text bound to a source's Caption while CaptionSet is false
            // makes Caption take the TextBlock's current text, and the caller skips pushing Text.
            var result = false;

            // ReadLocalValue yields the BindingExpression for a bound property; plain local
            // values, other expression kinds and UnsetValue all become null here and give false.
            var expression = ReadLocalValue(property) as BindingExpression;
            // A binding that has not resolved a source object yet also gives false.
            if (expression?.ResolvedSource != null)
            {
                var resolvedSource = expression.ResolvedSource;
                var resolvedSourceType = resolvedSource.GetType();

                // The flag is looked up by name on the source's runtime type; for example,
                // FontSize becomes FontSizeSet.
                var setProperty = resolvedSourceType.GetProperty(expression.ResolvedSourcePropertyName + "Set");
                // A missing Set property, or one reading true, leaves result false so the caller
                // pushes the control's value. The cast requires the Set property to be a bool.
                if (setProperty != null && (bool)setProperty.GetValue(resolvedSource) == false)
                {
                    result = true;

                    // NOTE: We cannot use SetValue or SetCurrentValue to set the value. Using
                    // SetCurrentValue makes WPF discard some other binding.
                    var p = resolvedSourceType.GetProperty(expression.ResolvedSourcePropertyName);
                    // PropertyInfo.SetValue throws unless value fits the bound source property's
                    // type.
                    p.SetValue(resolvedSource, value);
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the scale.
        /// </summary>
        protected override void UpdateScale()
        {
            // Scale is a percentage: 150 becomes 1.5 on both axes, so the text grows without
            // changing its aspect ratio, and 0 collapses it.
            var scaleMultiplier = Scale / 100.0;
            LayoutScale.ScaleX = scaleMultiplier;
            LayoutScale.ScaleY = scaleMultiplier;
        }

        /// <summary>
        /// Updates the rotate.
        /// </summary>
        protected override void UpdateRotate()
        {
            // Rotate is copied unchanged, with no conversion or clamping.
            LayoutRotate.Angle = Rotate;
        }

        #endregion

        #region Dependency properties

        #region FontSize

        /// <summary>
        /// Static dependency property callbacks receive the sender as a DependencyObject; each one
        /// below casts it back and forwards to the instance handler.
        /// </summary>
        private static void OnFontSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((TextBlockControl)obj).OnFontSizePropertyChanged(args);
        }

        private void OnFontSizePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Skipped before load; UpdateTextBlock applies FontSize then.
            if (m_loaded)
            {
                m_textBlock.FontSize = FontSize;
            }
        }

        #endregion

        #region Foreground

        private static void OnForegroundPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((TextBlockControl)obj).OnForegroundPropertyChanged(args);
        }

        private void OnForegroundPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // No m_loaded check is needed here because UpdateForeground makes it itself.
            UpdateForeground();
        }

        #endregion
        #region ForegroundSource

        private static void OnForegroundSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((TextBlockControl)obj).OnForegroundSourcePropertyChanged(args);
        }

        private void OnForegroundSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Detaching first stops the old source from repainting this control after it is
            // replaced.
            if (m_foregroundSource != null)
            {
                m_foregroundSource.ColorChanged -= m_foregroundSource_ColorChanged;
            }

            // Reads back the new property value, which is null when the source is cleared.
            m_foregroundSource = ForegroundSource;
            if (m_foregroundSource != null)
            {
                m_foregroundSource.ColorChanged += m_foregroundSource_ColorChanged;
            }

            // Repaints even when only the source changed, since the brush depends on the source's
            // type.
            UpdateForeground();
        }

        private void m_foregroundSource_ColorChanged(object sender, EventArgs e)
        {
            // Any colour change in the current source repaints the text.
            UpdateForeground();
        }

        /// <summary>
        /// With no source, a solid brush of the Foreground colour is passed; a Default source passes
        /// DependencyProperty.UnsetValue. Fixed and both channel types pass the source's Brush.
        /// SetCurrentValue, unlike SetValue, leaves any binding on the TextBlock's Foreground in place.
        /// </summary>
        private void UpdateForeground()
        {
            if (m_loaded)
            {
                // Used as is only when no source is set; a source either replaces it below or
                // throws.
                object brush = new SolidColorBrush(Foreground);
                if (m_foregroundSource != null)
                {
                    switch (m_foregroundSource.ColorSourceType)
                    {
                        default:
                            // Any ColorSourceType besides the four handled ones throws rather than
                            // keeping the solid brush.
                            throw new UnexpectedEnumValueException("m_foregroundSource.ColorSourceType", (int)m_foregroundSource.ColorSourceType, typeof(ColorSourceType));
                        case ColorSourceType.Default:
                            brush = DependencyProperty.UnsetValue;
                            break;
                        case ColorSourceType.Fixed:
                        case ColorSourceType.Channel:
                        case ColorSourceType.ChannelValue:
                            // Fixed and both channel kinds supply a ready brush, so the colour
                            // computed by the Foreground getter is not used in these cases.
                            brush = m_foregroundSource.Brush;
                            break;
                    }
                }
                m_textBlock.SetCurrentValue(TextBlock.ForegroundProperty, brush);
            }
        }

        #endregion

        #region TextAlignment

        private static void OnTextAlignmentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((TextBlockControl)obj).OnTextAlignmentPropertyChanged(args);
        }

        private void OnTextAlignmentPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                // Alignment, like the other font and text properties, reaches the TextBlock only
                // once it is captured.
                m_textBlock.TextAlignment = TextAlignment;
            }
        }

        #endregion

        #region Text

        private static void OnTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((TextBlockControl)obj).OnTextPropertyChanged(args);
        }

        private void OnTextPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                // Before load the new text is only stored; OnLoaded applies it.
                m_textBlock.Text = Text;
            }
        }

        #endregion

        #region Description

        private static void OnDescriptionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((TextBlockControl)obj).OnDescriptionPropertyChanged(args);
        }

        private void OnDescriptionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
        }

        #endregion

        #region FontWeight

        private static void OnFontWeightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((TextBlockControl)obj).OnFontWeightPropertyChanged(args);
        }

        private void OnFontWeightPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                // Weight and style are pushed one at a time here, unlike the single pass in
                // UpdateTextBlock.
                m_textBlock.FontWeight = FontWeight;
            }
        }

        #endregion

        #region FontStyle

        private static void OnFontStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((TextBlockControl)obj).OnFontStylePropertyChanged(args);
        }

        private void OnFontStylePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                // Uses the same load guard as the other font properties.
                m_textBlock.FontStyle = FontStyle;
            }
        }

        #endregion

        #endregion
    }
}
