/*
 * A WPF templated control that lets the user choose a font family, color, size and typeface and
 * shows the choice in a preview text box. Six dependency properties hold the public state, and the
 * four font properties and the color bind two-way by default. Their change callbacks push new
 * values into whichever template parts exist, and the parts' event handlers write user choices
 * back into those properties and restyle the preview. Each template part is optional, so every use
 * of one is guarded by a null check. A value written back by a handler re-enters the matching
 * callback, and the loop stops because a dependency property runs its callback only when the value
 * actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Qualefen.UI.Controls.FontPicker;

namespace Qualefen.UI.Controls
{
    /// <summary>
    /// The names declared here must match named elements in the control's template for
    /// OnApplyTemplate to find them; a missing part, or one of the wrong type, leaves its field
    /// null through the as cast.
    /// </summary>
    [TemplatePart(Name = PART_FontFamilyListBox, Type = typeof(ListBox))]
    [TemplatePart(Name = PART_FontColorComboBox, Type = typeof(ComboBox))]
    [TemplatePart(Name = PART_FontSizeListBox, Type = typeof(ListBox))]
    [TemplatePart(Name = PART_FontSizeTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_FontTypeFacesListBox, Type = typeof(ListBox))]
    [TemplatePart(Name = PART_PreviewTextBox, Type = typeof(TextBox))]
    public class FontPickerControl : Control
    {
        /// <summary>
        /// Read-only view over the palette built in the constructor, used as the color combo box's
        /// items source.
        /// </summary>
        private readonly ReadOnlyCollection<FontColor> m_fontColors;

        /// <summary>
        /// When false, the size text box is disabled, so the user can only pick from the fixed size
        /// list.
        /// </summary>
        public static readonly DependencyProperty AllowArbitraryFontSizesProperty =
            DependencyProperty.Register("AllowArbitraryFontSizes", typeof(bool), typeof(FontPickerControl),
                new PropertyMetadata(true, OnAllowArbitraryFontSizesChanged));

        public static readonly DependencyProperty SelectedFontFamilyProperty =
            DependencyProperty.Register("SelectedFontFamily", typeof(FontFamily), typeof(FontPickerControl),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnSelectedFontFamilyChanged));

        /// <summary>
        /// Color is exchanged as a string rather than a Color; the callback parses it with
        /// ColorConverter, so forms such as a color name or "#FF0000" are accepted, and the control
        /// writes back the string form of a brush.
        /// </summary>
        public static readonly DependencyProperty SelectedFontColorProperty =
            DependencyProperty.Register("SelectedFontColor", typeof(string), typeof(FontPickerControl),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnSelectedFontColorChanged));

        /// <summary>
        /// Stored as a double but handled as an int everywhere else: callbacks truncate it, so 10.5
        /// shows as 10 in the text box.
        /// </summary>
        public static readonly DependencyProperty SelectedFontSizeProperty =
            DependencyProperty.Register("SelectedFontSize", typeof(double), typeof(FontPickerControl),
                                        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnSelectedFontSizeChanged));

        /// <summary>
        /// Style and weight share one callback, because only the pair together identifies an entry
        /// in m_availableTypeFaces.
        /// </summary>
        public static readonly DependencyProperty SelectedFontStyleProperty =
            DependencyProperty.Register("SelectedFontStyle", typeof(FontStyle), typeof(FontPickerControl),
                                        new FrameworkPropertyMetadata(FontStyles.Normal, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnSelectedTypefaceChanged));

        public static readonly DependencyProperty SelectedFontWeightProperty =
            DependencyProperty.Register("SelectedFontWeight", typeof(FontWeight), typeof(FontPickerControl),
                                        new FrameworkPropertyMetadata(FontWeights.Normal, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnSelectedTypefaceChanged));

        /// <summary>
        /// Starts as the palette entry named Black and is used to preselect the combo box when the
        /// template is applied.
        /// </summary>
        private FontColor m_selectedFontColor;
        /// <summary>
        /// Set while the typeface list handler writes style and then weight, so the shared property
        /// callback skips its sync until both are in place.
        /// </summary>
        private bool m_isInternalTypeFaceUpdate;
        /// <summary>
        /// Installed system families sorted by their string form, captured once when the instance
        /// is created.
        /// </summary>
        private readonly List<FontFamily> m_availableFonts =
            Fonts.SystemFontFamilies.OrderBy(font => font.ToString()).ToList();

        /// <summary>
        /// Only these combinations can be selected; a style and weight pair outside them is never
        /// reflected in the list or the preview.
        /// </summary>
        private readonly List<FamilyTypeface> m_availableTypeFaces = new List<FamilyTypeface>();
        /// <summary>
        /// Starts as a regular face that is not one of the m_availableTypeFaces entries;
        /// SyncFontTypeface replaces it with the matching list entry.
        /// </summary>
        private FamilyTypeface m_selectedFontTypeFace = new FamilyTypeface();
        /// <summary>
        /// Items source of the size list; SyncFontSize finds a size's position here and uses that
        /// same index into the list's Items.
        /// </summary>
        private readonly int[] m_defaultFontSizes = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72, 96 };

        private const string PART_FontFamilyListBox = "PART_FontFamilyListBox";
        private const string PART_FontColorComboBox = "PART_FontColorComboBox";
        private const string PART_FontSizeListBox = "PART_FontSizeListBox";
        private const string PART_FontSizeTextBox = "PART_FontSizeTextBox";
        private const string PART_FontTypeFacesListBox = "PART_FontTypeFacesListBox";
        private const string PART_PreviewTextBox = "PART_PreviewTextBox";

        private ListBox m_partFontFamilyListBox;
        private ComboBox m_partFontColorComboBox;
        private ListBox m_partFontSizeListBox;
        private TextBox m_partFontSizeTextBox;
        private ListBox m_partFontTypeFacesListBox;
        private TextBox m_partPreviewTextBox;

        static FontPickerControl()
        {
            // Pointing the default style key at this type makes the theme style for this control,
            // and the template holding the parts, apply.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FontPickerControl),
                                                     new FrameworkPropertyMetadata(typeof(FontPickerControl)));
        }

        public FontPickerControl()
        {
            var colors = new AvailableColors();
            m_fontColors = new ReadOnlyCollection<FontColor>(colors);

            m_selectedFontColor = colors.GetFontColorByName("Black");

            // Order here is display order: regular, bold, italic, bold italic and black.
            m_availableTypeFaces.Add(new FamilyTypeface());
            m_availableTypeFaces.Add(new FamilyTypeface { Weight = FontWeights.Bold });
            m_availableTypeFaces.Add(new FamilyTypeface { Style = FontStyles.Italic });
            m_availableTypeFaces.Add(new FamilyTypeface { Style = FontStyles.Italic, Weight = FontWeights.Bold });
            m_availableTypeFaces.Add(new FamilyTypeface { Weight = FontWeights.Black });
        }

        public bool AllowArbitraryFontSizes
        {
            get => (bool)GetValue(AllowArbitraryFontSizesProperty);
            set => SetValue(AllowArbitraryFontSizesProperty, value);
        }

        public FontFamily SelectedFontFamily
        {
            get => (FontFamily)GetValue(SelectedFontFamilyProperty);
            set => SetValue(SelectedFontFamilyProperty, value);
        }

        public string SelectedFontColor
        {
            get => (string)GetValue(SelectedFontColorProperty);
            set => SetValue(SelectedFontColorProperty, value);
        }

        public double SelectedFontSize
        {
            get => (double)GetValue(SelectedFontSizeProperty);
            set => SetValue(SelectedFontSizeProperty, value);
        }

        public FontStyle SelectedFontStyle
        {
            get => (FontStyle)GetValue(SelectedFontStyleProperty);
            set => SetValue(SelectedFontStyleProperty, value);
        }

        public FontWeight SelectedFontWeight
        {
            get => (FontWeight)GetValue(SelectedFontWeightProperty);
            set => SetValue(SelectedFontWeightProperty, value);
        }

        /// <summary>
        /// Looks up each part, gives it its items source, subscribes its handlers and mirrors the
        /// current property values into it. The list handlers are attached before the initial
        /// selection, so that selection already raises SelectionChanged and styles the preview,
        /// which is why the preview box is fetched first.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_partPreviewTextBox = GetTemplateChild(PART_PreviewTextBox) as TextBox;

            // Initialize the font name list box
            m_partFontFamilyListBox = GetTemplateChild(PART_FontFamilyListBox) as ListBox;
            if (m_partFontFamilyListBox != null)
            {
                m_partFontFamilyListBox.ItemsSource = m_availableFonts;
                m_partFontFamilyListBox.SelectionChanged += FontFamilyListBox_SelectionChanged;

                //Initialize selection
                m_partFontFamilyListBox.SelectedItem = SelectedFontFamily;
                m_partFontFamilyListBox.ScrollIntoView(m_partFontFamilyListBox.SelectedItem);
            }

            // Initialize font color combo box
            m_partFontColorComboBox = GetTemplateChild(PART_FontColorComboBox) as ComboBox;
            if (m_partFontColorComboBox != null)
            {
                m_partFontColorComboBox.ItemsSource = m_fontColors;
                m_partFontColorComboBox.SelectionChanged += FontColorComboBox_SelectionChanged;

                //Initialize selection
                var selectedFontColorIndex = AvailableColors.GetFontColorIndex(m_selectedFontColor);
                // Setting SelectedIndex after subscribing runs the combo handler, so the preview
                // gets its initial color and SelectedFontColor receives the brush string.
                m_partFontColorComboBox.SelectedIndex = selectedFontColorIndex;
                m_partFontColorComboBox.BringIntoView();
            }

            // Initialize font size list box
            m_partFontSizeListBox = GetTemplateChild(PART_FontSizeListBox) as ListBox;
            if (m_partFontSizeListBox != null)
            {
                m_partFontSizeListBox.ItemsSource = m_defaultFontSizes;
                m_partFontSizeListBox.SelectionChanged += FontSizeListBox_SelectionChanged;
                // Cast to int because the list items are boxed ints and a boxed double never
                // equals them; a size outside the list, such as the default 0, matches no item.
                m_partFontSizeListBox.SelectedItem = (int)SelectedFontSize;
                m_partFontSizeListBox.ScrollIntoView(m_partFontSizeListBox.SelectedItem);
            }

            // Initialize font size textbox
            m_partFontSizeTextBox = GetTemplateChild(PART_FontSizeTextBox) as TextBox;
            if (m_partFontSizeTextBox != null)
            {
                //Initialize selection
                m_partFontSizeTextBox.IsEnabled = AllowArbitraryFontSizes;
                // Text is written before TextChanged is subscribed, so this initial value does not
                // write back into SelectedFontSize.
                m_partFontSizeTextBox.Text = ((int)SelectedFontSize).ToString(CultureInfo.InvariantCulture);

                m_partFontSizeTextBox.TextChanged += FontSizeTextBox_TextChanged;
                m_partFontSizeTextBox.PreviewTextInput += FontSizeTextBox_PreviewTextInput;
                m_partFontSizeTextBox.LostFocus += FontSizeTextBox_LostFocus;

                // Pasting does not go through PreviewTextInput, so pasted text needs its own digit
                // check.
                DataObject.AddPastingHandler(m_partFontSizeTextBox, FontSizeTextBox_Pasting);

                SyncFontSize((int)SelectedFontSize);
            }

            // Initialize typeface list-box:
            m_partFontTypeFacesListBox = GetTemplateChild(PART_FontTypeFacesListBox) as ListBox;
            if (m_partFontTypeFacesListBox != null)
            {
                m_partFontTypeFacesListBox.ItemsSource = m_availableTypeFaces;
                m_partFontTypeFacesListBox.SelectionChanged += FontTypeFacesListBox_SelectionChanged;

                //Initialize selection
                m_partFontTypeFacesListBox.SelectedItem = m_selectedFontTypeFace;
                m_partFontTypeFacesListBox.ScrollIntoView(m_partFontTypeFacesListBox.SelectedItem);
            }
        }

        // Dependency property change handlers ====/

        static void OnAllowArbitraryFontSizesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontPickerControl) d).OnAllowArbitraryFontSizesChanged(e);
        }

        /// <summary>
        /// Only the text box is switched; the size list stays usable and SelectedFontSize can still
        /// be set to any value from code.
        /// </summary>
        void OnAllowArbitraryFontSizesChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            if (m_partFontSizeTextBox != null)
                m_partFontSizeTextBox.IsEnabled = (bool)e.NewValue;
        }

        static void OnSelectedFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontPickerControl) d).OnSelectedFontFamilyChanged(e);
        }

        void OnSelectedFontFamilyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            if (m_partFontFamilyListBox != null)
            {
                var family = (FontFamily) e.NewValue;
                // Selecting the family raises the list's SelectionChanged, which writes the same
                // family back without a further callback and restyles the preview.
                m_partFontFamilyListBox.SelectedItem = family;
            }
        }

        static void OnSelectedFontColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontPickerControl) d).OnSelectedFontColorChanged(e);
        }

        void OnSelectedFontColorChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            if (e.NewValue is string fontColorName)
            {
                // Parses the name or hex string into a Color, maps it to a palette entry through
                // AvailableColors and selects that entry's index. When the index changes, the
                // combo handler writes the brush string back to SelectedFontColor.
                var fontColor = (Color)ColorConverter.ConvertFromString(fontColorName);
                var foundFontColor = AvailableColors.GetFontColor(fontColor);
                m_selectedFontColor = foundFontColor;

                if (m_partFontColorComboBox != null)
                {
                    var fontIndex = AvailableColors.GetFontColorIndex(foundFontColor);
                    m_partFontColorComboBox.SelectedIndex = fontIndex;
                    m_partFontColorComboBox.BringIntoView();
                }
            }
        }

        static void OnSelectedFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontPickerControl) d).OnSelectedFontSizeChanged(e);
        }

        void OnSelectedFontSizeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            // Truncates toward zero, e.g. 14.7 becomes 14, before mirroring the value into the
            // parts.
            var fontSize = (int) (double) e.NewValue;
            if (m_partFontSizeTextBox != null)
            {
                m_partFontSizeTextBox.Text = fontSize.ToString(CultureInfo.InvariantCulture);
            }

            // SyncFontSize, which also sets the preview size, runs only when the size list part
            // exists.
            if (m_partFontSizeListBox != null)
            {
                SyncFontSize(fontSize);
            }
        }

        static void OnSelectedTypefaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontPickerControl) d).OnSelectedTypefaceChanged(e);
        }

        void OnSelectedTypefaceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            // Skipped during the typeface list handler's two writes. A sync after the style alone
            // would pair it with the old weight. Going from regular to bold italic, for example,
            // would first match plain italic and select it, raising the list's SelectionChanged
            // again.
            if (!m_isInternalTypeFaceUpdate)
            {
                SyncFontTypeface();
            }
        }

        // Control events ===/

        void FontFamilyListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_partFontFamilyListBox != null)
            {
                // Writes the list choice to SelectedFontFamily; the preview changes only for a
                // non-null selection.
                SelectedFontFamily = (FontFamily) m_partFontFamilyListBox.SelectedItem;
                if (SelectedFontFamily != null && m_partPreviewTextBox != null)
                {
                    m_partPreviewTextBox.FontFamily = SelectedFontFamily;
                }
            }
        }

        void FontColorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_partFontColorComboBox != null)
            {
                // The chosen entry's brush colors the preview, and its ToString form becomes the
                // SelectedFontColor string that OnSelectedFontColorChanged parses back.
                var fontColor = ((FontColor) m_partFontColorComboBox.SelectedItem).Brush;
                SelectedFontColor = fontColor.ToString();

                if (m_partPreviewTextBox != null)
                {
                    m_partPreviewTextBox.Foreground = fontColor;
                }
            }
        }

        void FontSizeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored. SyncFontSize clears the selection for sizes outside the
            // list, e.g. a typed 13, and this check keeps that typed text from being replaced.
            if (m_partFontSizeListBox != null && m_partFontSizeListBox.SelectedItem != null)
            {
                SelectedFontSize = (int) m_partFontSizeListBox.SelectedItem;
                if (m_partFontSizeTextBox != null)
                {
                    m_partFontSizeTextBox.Text = ((int)m_partFontSizeListBox.SelectedItem).ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        void FontSizeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // int.TryParse rejects an empty box and numbers too large for an int, such as eleven
            // nines, leaving the size unchanged; the input and paste handlers keep non-digits out.
            if (m_partFontSizeTextBox != null && int.TryParse(m_partFontSizeTextBox.Text, out var fontSize))
            {
                // The property callback runs only when the value changes, so the explicit
                // SyncFontSize below still updates the list and preview when the property already
                // held this size.
                SelectedFontSize = fontSize;
                if (m_partFontSizeTextBox != null)
                {
                    SyncFontSize(fontSize);
                }
            }
        }

        void FontTypeFacesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_partFontTypeFacesListBox != null)
            {
                var selectedTypeFace = (FamilyTypeface) m_partFontTypeFacesListBox.SelectedItem;
                if (selectedTypeFace != null)
                {
                    // The flag brackets the two property writes so the shared callback does not
                    // sync between them; SyncFontTypeface then runs once with both values in
                    // place.
                    m_isInternalTypeFaceUpdate = true;
                    SelectedFontStyle = selectedTypeFace.Style;
                    SelectedFontWeight = selectedTypeFace.Weight;
                    m_isInternalTypeFaceUpdate = false;

                    SyncFontTypeface();
                }
            }
        }

        // Private members ===/

        private void SyncFontSize(int fontSize)
        {
            // Finds fontSize's index in m_defaultFontSizes, applies the size to the preview, then
            // selects and scrolls to the list item at that index. For example, 14 is at index 5; a
            // size outside the table, e.g. 13, clears the list selection instead.
            var fontFound = false;
            var i = 0;
            foreach (var size in m_defaultFontSizes)
            {
                if (fontSize == size)
                {
                    fontFound = true;
                    break;
                }

                i++;
            }

            // The preview only takes sizes the FontSize property's validator accepts, so 0 or a
            // negative size is skipped instead of raising an exception when assigned.
            if (m_partPreviewTextBox != null && Control.FontSizeProperty.IsValidValue((double)fontSize))
            {
                m_partPreviewTextBox.FontSize = fontSize;
            }

            if (m_partFontSizeListBox == null)
            {
                return;
            }

            if (fontFound)
            {
                m_partFontSizeListBox.SelectedItem = m_partFontSizeListBox.Items[i];
                m_partFontSizeListBox.ScrollIntoView(m_partFontSizeListBox.SelectedItem);
            }
            else
            {
                m_partFontSizeListBox.SelectedItem = null;
            }
        }

        private void SyncFontTypeface()
        {
            if (m_selectedFontTypeFace != null)
            {
                // Takes the first entry whose weight and style equal SelectedFontWeight and
                // SelectedFontStyle. With no match, e.g. italic black, the previous entry stays
                // selected and the preview keeps its old style while the properties hold the new
                // pair.
                foreach (var typeface in m_availableTypeFaces)
                {
                    var foundTypeFace = typeface;
                    if (foundTypeFace != null &&
                        foundTypeFace.Weight == SelectedFontWeight &&
                        foundTypeFace.Style == SelectedFontStyle)
                    {
                        m_selectedFontTypeFace = foundTypeFace;

                        if (m_partPreviewTextBox != null)
                        {
                            m_partPreviewTextBox.FontStyle = foundTypeFace.Style;
                            m_partPreviewTextBox.FontWeight = foundTypeFace.Weight;
                        }

                        break;
                    }
                }

                if (m_partFontTypeFacesListBox != null)
                {
                    // Selecting an entry that differs from the list's current one raises the
                    // list's SelectionChanged, which writes the same style and weight back.
                    m_partFontTypeFacesListBox.SelectedItem = m_selectedFontTypeFace;
                }
            }
        }

        private void FontSizeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text; only digits and control characters
            // get through.
            e.Handled = !TextBoxTextAllowed(e.Text);
        }

        private void FontSizeTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // A single non-digit in the pasted string cancels the whole paste.
                if (!TextBoxTextAllowed((string) e.DataObject.GetData(typeof(string))))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                // Non-text clipboard data, such as an image, is always refused.
                e.CancelCommand();
            }
        }

        private static bool TextBoxTextAllowed(string text)
        {
            var result = false;
            if (!string.IsNullOrEmpty(text))
            {
                // Null or empty text yields false; otherwise every character must be a digit or
                // control character, so "24" passes and "2.5" fails on the dot.
                result = Array.TrueForAll(text.ToCharArray(), c => char.IsDigit(c) || char.IsControl(c));
            }

            return result;
        }

        void FontSizeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            // An empty box would otherwise stay empty, since TextChanged ignores text that
            // int.TryParse cannot read; on leaving, the current SelectedFontSize is written back,
            // e.g. "12".
            if (textBox != null && string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = SelectedFontSize.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
