/*
 * Provides a color combo box whose SelectedColor is kept within its AvailableColors list of name
 * and color pairs. If no list is set by the time the template is applied, it falls back to every
 * static color property of the WPF Colors class. After the list changes or the template is
 * applied, a SelectedColor missing from the list is replaced by the first entry, and an empty list
 * resets it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// Interaction logic for ColorPickerComboBox.xaml
    /// </summary>
    public partial class ColorPickerComboBox
    {
        public ColorPickerComboBox()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Called here as well because the property-changed callback runs only when the value
            // changes, so an initial list still needs its selection checked.
            if (AvailableColors == null)
            {
                AvailableColors = s_namedColours;
            }
            OnAvailableColorsChanged();
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default, so a replacement made by OnAvailableColorsChanged flows back
        /// to a bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor",
                                         typeof(Color),
                                         typeof(ColorPickerComboBox),
                                         new FrameworkPropertyMetadata(default(Color), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IEnumerable<KeyValuePair<string, Color>> AvailableColors
        {
            get { return (IEnumerable<KeyValuePair<string, Color>>)GetValue(AvailableColorsProperty); }
            set { SetValue(AvailableColorsProperty, value); }
        }

        public static readonly DependencyProperty AvailableColorsProperty =
            DependencyProperty.Register("AvailableColors",
                                         typeof(IEnumerable<KeyValuePair<string, Color>>),
                                         typeof(ColorPickerComboBox),
                                         new FrameworkPropertyMetadata(s_namedColours, OnAvailableColorsChanged));

        private static void OnAvailableColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPickerComboBox)d).OnAvailableColorsChanged();
        }

        /// <summary>
        /// Built by reflection: each static property of Colors supplies its name and the Color it
        /// returns, read with a null target.
        /// </summary>
        private static readonly List<KeyValuePair<string, Color>> s_namedColours = typeof(Colors)
            .GetRuntimeProperties()
            .Select(c => new KeyValuePair<string, Color>(c.Name, (Color)c.GetValue(null)))
            .ToList();

        /// <summary>
        /// Example: list [Red, Blue] with SelectedColor Blue keeps Blue; with Green it becomes Red;
        /// a null or empty list sets every channel to zero.
        /// </summary>
        private void OnAvailableColorsChanged()
        {
            if (AvailableColors?.Any() == true)
            {
                var selectedColorFound = false;
                foreach (var kvp in AvailableColors)
                {
                    if (kvp.Value == SelectedColor)
                    {
                        selectedColorFound = true;
                        break;
                    }
                }

                if (!selectedColorFound)
                {
                    SelectedColor = AvailableColors.First().Value;
                }
            }
            else
            {
                SelectedColor = default(Color);
            }
        }
    }
}
