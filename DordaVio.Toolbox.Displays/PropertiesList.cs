using System.Collections.ObjectModel;
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using System.Drawing;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An abstract page displaying properties of selected items.
    /// </summary>
    public abstract partial class PropertiesList : UserControl
    {
        /// <summary>
        /// Built from the page font in the constructor and used only by the label's Paint handler.
        /// </summary>
        readonly Font m_noPropertiesFont;
        readonly StringFormat m_stringFormat;
        ObservableCollection<string> m_selectedItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesList"/> class.
        /// </summary>
        public PropertiesList()
        {
            // Must be set before InitializeComponent and before the font below, because both build
            // their bold 10-point font from this font's family.
            Font = SystemFonts.MenuFont;

            // Created here because the colour update methods iterate this list without a null
            // check, so it must stay non-null for them.
            PropertyControls = new List<Control>();
            m_noPropertiesFont = new Font(Font.FontFamily, 10F, FontStyle.Bold);
            m_stringFormat = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter
            };

            // Subscribed in the constructor, so every change made through SelectedItems is seen.
            m_selectedItems = new ObservableCollection<string>();
            m_selectedItems.CollectionChanged += m_selectedItems_CollectionChanged;
            
            InitializeComponent();

            // Must be assigned before the visibility update below, which calls Show or Hide on it.
            NoPropertyControl = m_noPropertiesLabel;

            ColorScheme.BackColorChanged += ColorScheme_BackColorChanged;
            ColorScheme.ForeColorChanged += ColorScheme_ForeColorChanged;
            ColorScheme.HighlightColorChanged += ColorScheme_HighlightColorChanged;
            ColorScheme.HighlightTextColorChanged += ColorScheme_HighlightTextColorChanged;
            ColorScheme.BorderColorChanged += ColorScheme_BorderColorChanged;
            ColorScheme.MenuColorChanged += ColorScheme_MenuColorChanged;

            // No items are selected yet, so the page starts by showing only the no-properties
            // label.
            UpdatePropertyControlsVisibility(false);
        }
        
        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public ObservableCollection<string> SelectedItems
        {
            // Get-only. Callers change the contents, and the subscribed instance is only assigned
            // in the constructor.
            get { return m_selectedItems; }
        }

        /// <summary>
        /// Gets or sets the property controls.
        /// </summary>
        /// <value>The property controls.</value>
        protected List<Control> PropertyControls
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the no property control.
        /// </summary>
        /// <value>The no property control.</value>
        Control NoPropertyControl
        {
            get;
            set;
        }

        /// <summary>
        /// Updates the property controls visibility.
        /// </summary>
        /// <param name="showProperties">if set to <c>true</c> [show properties].</param>
        protected void UpdatePropertyControlsVisibility(bool showProperties)
        {
            // With a null list only the no-properties control is shown. Otherwise
            // NoPropertyControl is used without a check, so it must be non-null.
            if (PropertyControls != null)
            {
                foreach (Control control in PropertyControls)
                {
                    if (showProperties)
                    {
                        control.Show();
                    }
                    else
                    {
                        control.Hide();
                    }
                }

                if (showProperties)
                {
                    NoPropertyControl.Hide();
                }
                else
                {
                    NoPropertyControl.Show();
                }
            }
            else if (NoPropertyControl != null)
            {
                NoPropertyControl.Show();
            }
        }

        /// <summary>
        /// Responds to a <see cref="ColorScheme.BackColorChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ColorScheme_BackColorChanged(object sender, System.EventArgs e)
        {
            UpdateBackColor();
        }

        /// <summary>
        /// Responds to a <see cref="ColorScheme.ForeColorChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void ColorScheme_ForeColorChanged(object sender, System.EventArgs e)
        {
            UpdateForeColor();
        }

        /// <summary>
        /// Responds to a <see cref="ColorScheme.HighlightColorChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void ColorScheme_HighlightColorChanged(object sender, System.EventArgs e)
        {
            UpdateHighlightColor();
        }

        /// <summary>
        /// Responds to a <see cref="ColorScheme.HighlightTextColorChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void ColorScheme_HighlightTextColorChanged(object sender, System.EventArgs e)
        {
            UpdateHighlightTextColor();
        }

        /// <summary>
        /// Responds to a <see cref="ColorScheme.BorderColorChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void ColorScheme_BorderColorChanged(object sender, System.EventArgs e)
        {
            UpdateBorderColor();
        }

        /// <summary>
        /// Responds to a <see cref="ColorScheme.MenuColorChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void ColorScheme_MenuColorChanged(object sender, System.EventArgs e)
        {
            UpdateMenuColor();
        }

        /// <summary>
        /// Handles the Paint event of the no properties label.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.PaintEventArgs"/> instance containing the event data.</param>
        private void m_noPropertiesLabel_Paint(object sender, PaintEventArgs e)
        {
            // The text is drawn here with m_noPropertiesFont and m_stringFormat. It is centred
            // both ways and trimmed with an ellipsis when the label is too small.
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                 
            // Draw the text.
            using (Brush br = new SolidBrush(ColorScheme.GrayTextColor))
            {
                // ColorScheme.GrayTextColor is read at each paint, so this text keeps the grey
                // scheme colour even after UpdateForeColor overwrites the label's ForeColor.
                e.Graphics.DrawString("No Properties", m_noPropertiesFont, br, m_noPropertiesLabel.DisplayRectangle, m_stringFormat);
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the m_selectedItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        void m_selectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace or reset lands here. Properties are refreshed before the
            // controls are shown, so they do not appear with stale values. Emptying the selection
            // skips the refresh.
            if (m_selectedItems.Any())
            {
                UpdateSelectedItemProperties();
                UpdatePropertyControlsVisibility(true);
            }
            else
            {
                UpdatePropertyControlsVisibility(false);
            }
        }

        /// <summary>
        /// Updates the properties shown for the selected items.
        /// </summary>
        internal abstract void UpdateSelectedItemProperties();

        /// <summary>
        /// Updates the back color.
        /// </summary>
        protected void UpdateBackColor()
        {
            Color backColor = ColorScheme.BackColor;
            BackColor = backColor;

            // Controls holds only direct children, including the no-properties label. The second
            // loop also reaches property controls nested deeper, and controls in both get the
            // colour twice.
            foreach (Control label in Controls)
                label.BackColor = backColor;

            foreach (Control control in PropertyControls)
                control.BackColor = backColor;
        }

        /// <summary>
        /// Updates the fore color.
        /// </summary>
        protected void UpdateForeColor()
        {
            Color foreColor = ColorScheme.ForeColor;
            ForeColor = foreColor;

            foreach(Control label in Controls)
                label.ForeColor = foreColor;

            foreach (Control control in PropertyControls)
                control.ForeColor = foreColor;
        }

        /// <summary>
        /// Updates the highlight color of the controls on this page.
        /// </summary>
        protected void UpdateHighlightColor()
        {
            Color highlightColor = ColorScheme.HighlightColor;

            foreach (Control control in PropertyControls)
            {
                // Only ExplorerBarComboBox and ColorPicker take a highlight colour. Other property
                // controls are left as they are.
                ExplorerBarComboBox comboBox = control as ExplorerBarComboBox;
                if (comboBox != null)
                {
                    comboBox.HighlightColor = highlightColor;
                }
                else
                {
                    ColorPicker colorPicker = control as ColorPicker;
                    if (colorPicker != null)
                        colorPicker.HighlightColor = highlightColor;
                }
            }
        }

        /// <summary>
        /// Updates the highlight text color of the controls on this page.
        /// </summary>
        protected void UpdateHighlightTextColor()
        {
            Color highlightTextColor = ColorScheme.HighlightTextColor;

            foreach (Control control in PropertyControls)
            {
                ExplorerBarComboBox comboBox = control as ExplorerBarComboBox;
                if (comboBox != null)
                {
                    comboBox.HighlightTextColor = highlightTextColor;
                }
                else
                {
                    ColorPicker colorPicker = control as ColorPicker;
                    if (colorPicker != null)
                        colorPicker.HighlightTextColor = highlightTextColor;
                }
            }
        }

        /// <summary>
        /// Updates the border color of the controls on this page.
        /// </summary>
        protected void UpdateBorderColor()
        {
            Color borderColor = ColorScheme.BorderColor;

            foreach (Control control in PropertyControls)
            {
                ExplorerBarComboBox comboBox = control as ExplorerBarComboBox;
                if (comboBox != null)
                {
                    comboBox.BorderColor = borderColor;
                }
                else
                {
                    ColorPicker colorPicker = control as ColorPicker;
                    if (colorPicker != null)
                        colorPicker.BorderColor = borderColor;
                }
            }
        }

        /// <summary>
        /// Updates the menu color of the controls on this page.
        /// </summary>
        protected void UpdateMenuColor()
        {
            Color menuColor = ColorScheme.MenuColor;

            foreach (Control control in PropertyControls)
            {
                // Only ColorPicker takes a menu colour.
                ColorPicker colorPicker = control as ColorPicker;
                if (colorPicker != null)
                    colorPicker.MenuColor = menuColor;
            }
        }
    }
}
