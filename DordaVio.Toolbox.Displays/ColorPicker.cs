/*
 * A Windows Forms control for picking a colour: a collapsed row shows the current colour in a
 * bordered strip, with a default button and an expand button beside it. Expanding grows the
 * control and shows a 5 by 8 grid of swatches plus a More Colors button that opens the standard
 * ColorDialog. Every path that picks a colour (swatch click or Enter, default button, dialog OK)
 * goes through the SelectedColor and UseDefaultColor setters, which repaint and raise change
 * events. Open and close are driven by the Expanded flag: OpenColorPicker saves the collapsed
 * position, width and docking in fields, and CloseColorPicker restores them from those fields.
 * ProcessCmdKey turns the arrow keys into grid navigation among the nested ColorSwatch controls
 * and the More Colors button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Colours are stored in private fields rather than in the base control, so ForeColor and
    /// BackColor are overridden and pushed to the child controls by UpdateForeColor and
    /// UpdateBackColor.
    /// </summary>
    internal class ColorPicker : UserControl
    {
        #region Private Fields

        /// <summary>
        /// When true, the selected colour strip is painted with a cross-hatch instead of a plain
        /// colour; assigning SelectedColor resets it to false.
        /// </summary>
        private Boolean m_isDifferentSelectedValues;

        /// <summary>
        /// Backing field for ShowButtons, which shows or hides the default and expand buttons
        /// together.
        /// </summary>
        private Boolean m_ShowButtons;
        private Panel m_selectedColorPanel;
        private Button m_defaultButton;
        private Button m_expandButton;
        private Panel m_borderPanel;
        private TableLayoutPanel m_buttonPanel;
        private Panel m_expandedPanel;
        private Label m_divider;
        private Button m_moreColorsButton;
        private FlowLayoutPanel m_colorsPanel;
        private Color m_foreColor;
        private Color m_backColor;
        private Color m_highlightColor;
        private Color m_highlightTextColor;
        private Color m_borderColor;
        private Color m_menuColor;
        private Color m_selectedColor;
        private Color m_defaultColor;
        private Boolean m_usedDefaultColor;

        /// <summary>
        /// Hover flags set by the MouseEnter and MouseLeave handlers; the two button Paint handlers
        /// read them to pick HighlightTextColor or ForeColor for the glyph.
        /// </summary>
        private Boolean m_isMouseOverDefaultButton;
        private Boolean m_isMouseOverExpandButton;
        private Boolean m_expanded;

        /// <summary>
        /// Collapsed geometry captured by OpenColorPicker just before it enlarges the control, and
        /// read back by CloseColorPicker to restore it.
        /// </summary>
        private Int32 m_previousLeftPosition;
        private Int32 m_previousWidth;
        private DockStyle m_previousDockStyle;
        private AnchorStyles m_previousAnchorStyle;

        /// <summary>
        /// Full expanded size; the height 144 equals the 19 pixel button row plus the 125 pixel
        /// expanded panel placed at Top 19.
        /// </summary>
        private readonly Size s_expandedSize = new Size(226, 144);
        private readonly Font s_crossFont = new Font("Marlett", 11);
        private readonly Char s_marrletCross = 'r';
        private readonly Font s_dotFont = new Font("Marlett", 2.5f);
        private readonly Char s_marrletDot = 'h';
        private readonly StringFormat s_defaultStringFormat;
        private readonly StringFormat s_expandStringFormat;
        /// <summary>
        /// Swatches per grid row; with 40 colours this gives 5 rows, and ProcessCmdKey uses it as
        /// the step for Up and Down.
        /// </summary>
        private const Int32 s_colorSwatchesColumns = 8;

        /// <summary>
        /// Swatches in the same order as s_colors, so a swatch's list index is its grid position
        /// (row times 8 plus column) for keyboard navigation.
        /// </summary>
        private List<ColorSwatch> m_colorSwatches = new List<ColorSwatch>();
        /// <summary>
        /// Listed row by row, eight per row, in the order the FlowLayoutPanel lays the swatches
        /// out.
        /// </summary>
        private static readonly Color[] s_colors = new Color[]
        {
            Color.Firebrick, Color.Sienna, Color.DarkGoldenrod, Color.ForestGreen, Color.LightSeaGreen, Color.DarkSlateBlue, Color.DarkMagenta, Color.Black,
            Color.Red, Color.DarkOrange, Color.Yellow, Color.Lime, Color.Aqua, Color.Blue, Color.DarkViolet, Color.DarkSlateGray,
            Color.IndianRed, Color.Peru, Color.GreenYellow, Color.LimeGreen, Color.Turquoise, Color.RoyalBlue, Color.MediumOrchid, Color.DarkGray,
            Color.LightCoral, Color.BurlyWood, Color.Khaki, Color.PaleGreen, Color.PaleTurquoise, Color.SkyBlue, Color.Plum, Color.Gainsboro,
            Color.Pink, Color.Bisque, Color.LemonChiffon, Color.LightGreen, Color.LightCyan, Color.LightBlue, Color.Thistle, Color.White
        };

        #endregion

        #region Public Fields

        /// <summary>
        /// Builds the whole control tree once: the strip and two buttons in a three-column table,
        /// then a hidden expanded panel with the swatch grid, a divider and the More Colors button.
        /// </summary>
        public ColorPicker()
        {
            // Needed before the base BackColor can be set to Color.Transparent further down.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            m_selectedColorPanel = new Panel();
            m_defaultButton = new Button();
            m_expandButton = new Button();
            m_borderPanel = new Panel();
            m_buttonPanel = new TableLayoutPanel();

            m_divider = new Label();
            m_expandedPanel = new Panel();
            m_moreColorsButton = new Button();

            m_colorsPanel = new FlowLayoutPanel();

            // Layout stays suspended while all child sizes and positions are set, and resumes once
            // near the end.
            SuspendLayout();

            //  selectedColorPanel config
            m_selectedColorPanel.Name = "m_selectedColorPanel";
            m_selectedColorPanel.Dock = DockStyle.Fill;
            m_selectedColorPanel.Margin = new Padding(0);
            m_selectedColorPanel.BorderStyle = BorderStyle.None;
            // A maximum height of 15 inside the 17 pixel border panel with 1 pixel padding leaves
            // a 1 pixel black frame around the colour strip.
            m_selectedColorPanel.MaximumSize = new Size(0, 15);
            m_selectedColorPanel.DoubleClick += selectedColorPanel_doubleClick;
            m_selectedColorPanel.Click += selectedColorPanel_click;
            m_selectedColorPanel.Paint += selectedColorPanel_paint;

            m_borderPanel.Name = "m_borderPanel";
            m_borderPanel.Dock = DockStyle.Top;
            m_borderPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            m_borderPanel.MaximumSize = new Size(0, 17);
            m_borderPanel.Padding = new Padding(1);
            m_borderPanel.Margin = new Padding(1, 1, 0, 1);
            m_borderPanel.BackColor = Color.Black;
            m_borderPanel.ForeColor = Color.Black;
            m_borderPanel.Controls.Add(m_selectedColorPanel);

            //  defaultColorButton config
            m_defaultButton.Name = "m_defaultButton";
            m_defaultButton.Dock = DockStyle.Right;
            m_defaultButton.FlatStyle = FlatStyle.Flat;
            m_defaultButton.FlatAppearance.BorderSize = 1;
            m_defaultButton.Margin = new Padding(1);
            Size buttonSize = new Size(17, 17);
            m_defaultButton.Size = buttonSize;
            m_defaultButton.MinimumSize = buttonSize;
            m_defaultButton.MaximumSize = buttonSize;
            m_defaultButton.MouseEnter += m_defaultButton_MouseEnter;
            m_defaultButton.MouseLeave += m_defaultButton_MouseLeave;
            m_defaultButton.Click += m_defaultButton_Click;
            m_defaultButton.Paint += m_defaultButton_Paint;

            //  expandColorPickerButton config
            m_expandButton.Name = "m_expandColorPickerButton";
            m_expandButton.FlatStyle = FlatStyle.Flat;
            m_expandButton.FlatAppearance.BorderSize = 1;
            m_expandButton.Margin = new Padding(1);
            Size expandButtonSize = new Size(17, 17);
            m_expandButton.Size = expandButtonSize;
            m_expandButton.MinimumSize = expandButtonSize;
            m_expandButton.MaximumSize = expandButtonSize;
            m_expandButton.MouseEnter += m_expandButton_MouseEnter;
            m_expandButton.MouseLeave += m_expandButton_MouseLeave;
            m_expandButton.Click += m_expandButton_Click;
            m_expandButton.Paint += m_expandButton_Paint;

            //  buttonPanel config
            m_buttonPanel.Name = "m_buttonPanel";
            m_buttonPanel.Dock = DockStyle.Top;
            m_buttonPanel.Padding = new Padding(0);
            m_buttonPanel.Margin = new Padding(0, 0, 0, 1);
            // The table starts at the full 226 width; column 0 takes all remaining space and
            // columns 1 and 2 auto-size to the fixed 17 by 17 buttons.
            m_buttonPanel.Size = new Size(226, 19);
            m_buttonPanel.BackColor = Color.Yellow;

            m_buttonPanel.Controls.Add(m_borderPanel, 0, 0);
            m_buttonPanel.Controls.Add(m_defaultButton, 1, 0);
            m_buttonPanel.Controls.Add(m_expandButton, 2, 0);

            m_buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            m_buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            m_buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            m_buttonPanel.RowCount = 0;

            //  colorsPanel config
            m_colorsPanel.Name = "m_colorsPanel";
            m_colorsPanel.Top = 1;
            m_colorsPanel.Left = 1;
            m_colorsPanel.Anchor = AnchorStyles.None;
            m_colorsPanel.Dock = DockStyle.None;
            m_colorsPanel.Margin = new Padding(2, 1, 2, 1);
            m_colorsPanel.Padding = new Padding(0);
            // 144 by 90 fits exactly 8 columns by 5 rows of 18 by 18 swatches, so the
            // FlowLayoutPanel wraps after every eighth swatch.
            Size colorsPanelSize = new Size(144, 90);
            m_colorsPanel.Size = colorsPanelSize;
            m_colorsPanel.MinimumSize = colorsPanelSize;
            m_colorsPanel.MaximumSize = colorsPanelSize;

            // Swatches are created here so they are already in the panel and in m_colorSwatches
            // before any colour property is set.
            CreateColorSwatches();

            m_colorsPanel.Hide();

            //  divider config
            m_divider.Name = "m_divider";
            Size dividerSize = new Size(140, 1);
            m_divider.Size = dividerSize;
            m_divider.MinimumSize = dividerSize;
            m_divider.MaximumSize = dividerSize;
            // The divider sits at 95, just below the 90 pixel grid that starts at Top 1, and the
            // More Colors button follows at 100.
            m_divider.Top += 95;
            m_divider.Left += 4;
            m_divider.Margin = new Padding(4);
            m_divider.Text = String.Empty;
            m_divider.BorderStyle = BorderStyle.Fixed3D;
            m_divider.AutoSize = false;
            m_divider.Hide();

            //  moreColorsButton config
            m_moreColorsButton.Name = "m_moreColorsButton";
            Size moreColorsButtonSize = new Size(140, 19);
            m_moreColorsButton.Top += 100;
            m_moreColorsButton.Left += 4;
            m_moreColorsButton.Size = moreColorsButtonSize;
            m_moreColorsButton.MinimumSize = dividerSize;
            m_moreColorsButton.MaximumSize = moreColorsButtonSize;
            m_moreColorsButton.FlatStyle = FlatStyle.Flat;
            m_moreColorsButton.FlatAppearance.BorderSize = 0;
            m_moreColorsButton.Text = "More Colors...";
            m_moreColorsButton.Hide();
            m_moreColorsButton.MouseClick += m_moreColorsButton_MouseClick;
            m_moreColorsButton.GotFocus += m_moreColorsButton_GotFocus;
            m_moreColorsButton.LostFocus += m_moreColorsButton_LostFocus;
            m_moreColorsButton.KeyDown += m_moreColorsButton_KeyDown;

            //  expandedPanel config
            m_expandedPanel.Name = "m_expandedPanel";
            // Fixed 148 pixel width: the 144 pixel grid plus its margins and border;
            // OpenColorPicker compares the control width against this value.
            m_expandedPanel.Dock = DockStyle.Bottom;
            m_expandedPanel.Anchor = AnchorStyles.Right;
            m_expandedPanel.BorderStyle = BorderStyle.FixedSingle;
            m_expandedPanel.Margin = new Padding(1, 2, 1, 1);
            Size expandedPanelSize = new Size(148, 125);
            m_expandedPanel.Size = expandedPanelSize;
            m_expandedPanel.MinimumSize = expandedPanelSize;
            m_expandedPanel.MaximumSize = expandedPanelSize;
            m_expandedPanel.Top += 19;
            m_expandedPanel.Controls.Add(m_colorsPanel);
            m_expandedPanel.Controls.Add(m_divider);
            m_expandedPanel.Controls.Add(m_moreColorsButton);
            m_expandedPanel.Hide();
            
            //  colorPicker config
            Size = s_expandedSize;
            // The base colours are made transparent, while the overridden BackColor and ForeColor
            // return the private fields.
            base.BackColor = Color.Transparent;
            base.ForeColor = Color.Transparent;
            Controls.Add(m_buttonPanel);
            Controls.Add(m_expandedPanel);
            Click += ColorPickerClick;
            VisibleChanged += ColorPicker_VisibleChanged;
            Enter += ColorPicker_Enter;
            Leave += ColorPicker_Leave;

            // These formats are set up after the children are added; the Paint handlers that use
            // them only run after the constructor has finished.
            s_defaultStringFormat = new StringFormat()
                                   {
                                       Alignment = StringAlignment.Center,
                                       LineAlignment = StringAlignment.Center,
                                       Trimming = StringTrimming.EllipsisCharacter
                                   };

            s_expandStringFormat = new StringFormat()
                                   {
                                       Alignment = StringAlignment.Center,
                                       LineAlignment = StringAlignment.Far
                                   };

            // The default and expand buttons start hidden; ShowButtons shows them when the control
            // is entered or the strip is clicked.
            ResumeLayout();

            m_defaultButton.Hide();
            m_expandButton.Hide();

            // Pushes the initial field values to the children and the swatches, so they start from
            // this control's colours and not from their own defaults.
            UpdateBackColor();
            UpdateForeColor();
        }

        /// <summary>
        /// Setting a new colour moves the selection highlight from the old matching swatch to the
        /// new one, paints the strip, clears the mixed-values hatch and raises
        /// SelectedColorChanged.
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                return m_selectedColor;
            }
            set
            {
                // System.Drawing Color equality also compares whether a colour is named, so a
                // named colour and an ARGB colour with the same channels count as different and
                // trigger an update.
                if (value != m_selectedColor)
                {
                    // Swatches are matched by Color.Name, so only a colour whose name equals a
                    // swatch's name selects it; a colour from the dialog whose name differs from
                    // every swatch leaves none selected.
                    ColorSwatch currColorSwatch = m_colorSwatches.Where(s => s.SwatchColor.Name.Equals(m_selectedColor.Name)).FirstOrDefault();
                    if (currColorSwatch != null)
                        currColorSwatch.IsSelected = false;
                    m_selectedColor = value;
                    m_selectedColorPanel.BackColor = m_selectedColor;
                    ColorSwatch newColorSwatch = m_colorSwatches.Where(s => s.SwatchColor.Name.Equals(m_selectedColor.Name)).FirstOrDefault();
                    if (newColorSwatch != null)
                        newColorSwatch.IsSelected = true;
                    // An explicit choice ends the mixed state, and this runs before the event so
                    // handlers see the flag already cleared.
                    IsDifferentSelectedValues = false;
                    Refresh();
                    OnSelectedColorChanged(EventArgs.Empty);
                }
            }
        }
        public event EventHandler SelectedColorChanged;
        private void OnSelectedColorChanged(EventArgs e)
        {
            if (SelectedColorChanged != null)
                SelectedColorChanged(this, e);
        }

        /// <summary>
        /// Tracks whether the current colour came from the default button (true) or from a swatch
        /// or the dialog (false); it changes after SelectedColor in each of those handlers.
        /// </summary>
        public Boolean UseDefaultColor
        {
            get
            {
                return m_usedDefaultColor;
            }
            set
            {
                if (value != m_usedDefaultColor)
                {
                    m_usedDefaultColor = value;
                    Refresh();
                    OnUseDefaultColorChanged(EventArgs.Empty);
                }
            }
        }
        public event EventHandler UseDefaultColorChanged;
        private void OnUseDefaultColorChanged(EventArgs e)
        {
            if (UseDefaultColorChanged != null)
                UseDefaultColorChanged(this, e);
        }

        public Color DefaultColor
        {
            get
            {
                return m_defaultColor;
            }
            set
            {
                if (value != m_defaultColor)
                {
                    m_defaultColor = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Puts the strip into a mixed state, drawn as a cross-hatch by selectedColorPanel_paint,
        /// until SelectedColor is next changed.
        /// </summary>
        public Boolean IsDifferentSelectedValues
        {
            get
            {
                return m_isDifferentSelectedValues;
            }
            set
            {
                if (value != m_isDifferentSelectedValues)
                {
                    m_isDifferentSelectedValues = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Copies the highlight to the hover colour of the three buttons and to every swatch;
        /// swatches use it for the selected, focused and hovered frames.
        /// </summary>
        public Color HighlightColor
        {
            get
            {
                return m_highlightColor;
            }
            set
            {
                if (value != m_highlightColor)
                {
                    m_highlightColor = value;
                    m_defaultButton.FlatAppearance.MouseOverBackColor = m_highlightColor;
                    m_expandButton.FlatAppearance.MouseOverBackColor = m_highlightColor;
                    m_moreColorsButton.FlatAppearance.MouseOverBackColor = m_highlightColor;
                    foreach (ColorSwatch swatch in m_colorsPanel.Controls)
                    {
                        swatch.HighlightColor = m_highlightColor;
                    }
                    Refresh();
                }
            }
        }

        public Color HighlightTextColor
        {
            get
            {
                return m_highlightTextColor;
            }
            set
            {
                if (value != m_highlightTextColor)
                {
                    m_highlightTextColor = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// UpdateForeColor runs only when the value actually changes, and then passes it down to
        /// the children and swatches.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return m_foreColor;
            }
            set
            {
                if (value != m_foreColor)
                {
                    m_foreColor = value;
                    UpdateForeColor();
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Same pattern as ForeColor: store, push through UpdateBackColor, repaint.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return m_backColor;
            }
            set
            {
                if (value != m_backColor)
                {
                    m_backColor = value;
                    UpdateBackColor();
                    Refresh();
                }
            }
        }

        public Color BorderColor
        {
            get
            {
                return m_borderColor;
            }
            set
            {
                if (value != m_borderColor)
                {
                    m_borderColor = value;
                    m_defaultButton.FlatAppearance.BorderColor = m_borderColor;
                    m_expandButton.FlatAppearance.BorderColor = m_borderColor;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// MenuColor fills the button row and the expanded panel; UpdateBackColor skips the
        /// expanded panel so this colour survives a later BackColor change.
        /// </summary>
        public Color MenuColor
        {
            get
            {
                return m_menuColor;
            }
            set
            {
                if (value != m_menuColor)
                {
                    m_menuColor = value;
                    m_buttonPanel.BackColor = m_menuColor;
                    m_expandedPanel.BackColor = m_menuColor;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// The setter calls UpdateDisplayMiniColorPicker only on an actual change; CloseColorPicker
        /// clears m_expanded directly, so a later Expanded = false is a no-op.
        /// </summary>
        public Boolean Expanded
        {
            get
            {
                return m_expanded;
            }
            set
            {
                if (value != m_expanded)
                {
                    m_expanded = value;
                    UpdateDisplayMiniColorPicker();
                }
            }
        }

        /// <summary>
        /// Unlike the other setters this has no change check, so every assignment repaints even if
        /// the value is unchanged.
        /// </summary>
        private Boolean ShowButtons
        {
            get
            {
                return m_ShowButtons;
            }
            set
            {
                m_ShowButtons = value;
                if (m_ShowButtons)
                {
                    m_defaultButton.Show();
                    m_expandButton.Show();
                }
                else
                {
                    m_defaultButton.Hide();
                    m_expandButton.Hide();
                }
                Refresh();
            }
        }
        #endregion

        /// <summary>
        /// Skipping background painting leaves the parts not covered by child controls unpainted by
        /// this control.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //do nothing
        }

        /// <summary>
        /// Arrow keys move focus through the swatch grid by list index; leaving the grid at any
        /// edge lands on the More Colors button, and arrows on that button jump back to a grid
        /// corner.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            var currControl = ActiveControl;
            ColorSwatch colorSwatch = ActiveControl as ColorSwatch;
            Boolean isHandled = false;
            switch (keyData)
            {
                case Keys.Up:
                    if (colorSwatch != null)
                    {
                        // Up moves one row, that is 8 places, back; from index 3, 3 - 8 = -5 is
                        // off the grid, so focus goes to More Colors.
                        Int32 currIndex = m_colorSwatches.IndexOf(colorSwatch);
                        Int32 prevIndex = currIndex - s_colorSwatchesColumns;
                        if (prevIndex >= 0)
                            m_colorSwatches[prevIndex].Focus();
                        else
                        {
                            m_moreColorsButton.Select();
                            m_moreColorsButton.Focus();
                        }
                    }
                    else if (currControl == m_moreColorsButton)
                    {
                        // From More Colors, Up and Left go to the last swatch, index 39, and Down
                        // and Right go to index 0.
                        m_colorSwatches[s_colors.Count()-1].Focus();
                    }
                    isHandled = true;
                    break;
                case Keys.Down:
                    if (colorSwatch != null)
                    {
                        // From index 35, 35 + 8 = 43 is not below the 40 colours, so focus goes to
                        // More Colors.
                        Int32 currIndex = m_colorSwatches.IndexOf(colorSwatch);
                        Int32 nextIndex = currIndex + s_colorSwatchesColumns;
                        if (nextIndex < s_colors.Count())
                            m_colorSwatches[nextIndex].Focus();
                        else 
                        {
                            m_moreColorsButton.Select();
                            m_moreColorsButton.Focus();
                        }
                    }
                    else if (currControl == m_moreColorsButton)
                    {
                        m_colorSwatches[0].Focus();
                    }
                    isHandled = true;
                    break;
                case Keys.Left:
                    if (colorSwatch != null)
                    {
                        Int32 currIndex = m_colorSwatches.IndexOf(colorSwatch);
                        // Left runs through the list order, so from column 0 of a row it moves to
                        // the last column of the row above; only index 0 goes to More Colors.
                        Int32 prevIndex = currIndex - 1;
                        if (prevIndex >= 0)
                            m_colorSwatches[prevIndex].Focus();
                        else
                        {
                            m_moreColorsButton.Select();
                            m_moreColorsButton.Focus();
                        }
                    }
                    else if (currControl == m_moreColorsButton)
                    {
                        m_colorSwatches[s_colors.Count() - 1].Focus();
                    }
                    isHandled = true;
                    break;
                case Keys.Right:
                    if (colorSwatch != null)
                    {
                        Int32 currIndex = m_colorSwatches.IndexOf(colorSwatch);
                        // Right from index 39 gives 40, which is off the end, so focus goes to
                        // More Colors.
                        Int32 nextIndex = currIndex + 1;
                        if (nextIndex < s_colors.Count())
                            m_colorSwatches[nextIndex].Focus();
                        else
                        {
                            m_moreColorsButton.Select();
                            m_moreColorsButton.Focus();
                        }
                    }
                    else if (currControl == m_moreColorsButton)
                    {
                        m_colorSwatches[0].Focus();
                    }
                    isHandled = true;
                    break;
            }
            // Each of the four arrow keys is reported as handled even when neither a swatch nor
            // the More Colors button is active, so the base class only sees other keys.
            if (!isHandled)
                return base.ProcessCmdKey(ref msg, keyData);
            else
                return isHandled;
        }

        /// <summary>
        /// Applies BackColor to the direct children except the expanded panel, then to the
        /// grandchildren inside the button row and the expanded panel, except the colour strip and
        /// its border panel, which keep the selected colour and the black frame.
        /// </summary>
        private void UpdateBackColor()
        {
            foreach (Control control in Controls)
            {
                if (control != m_expandedPanel)  //to always update MenuColor above this condition.
                    control.BackColor = BackColor;
                if (control == m_buttonPanel || control == m_expandedPanel)
                {
                    foreach (Control buttonPanelControl in control.Controls)
                        if (buttonPanelControl != m_selectedColorPanel && buttonPanelControl != m_borderPanel)
                            buttonPanelControl.BackColor = BackColor;
                }
            }
            // Each swatch gets the colour and an explicit UpdateBackColor call, which also runs
            // when the assignment does not change the swatch's BackColor and so raises no change
            // event.
            foreach (ColorSwatch colorSwatch in m_colorSwatches)
            {
                colorSwatch.BackColor = BackColor;
                colorSwatch.UpdateBackColor();
            }
        }

        /// <summary>
        /// Same traversal as UpdateBackColor, but both the button row and the expanded panel are
        /// skipped at the first level; the strip and border panel are again excluded.
        /// </summary>
        private void UpdateForeColor()
        {
            foreach (Control control in Controls)
            {
                if (control != m_buttonPanel && control != m_expandedPanel)  //to always update MenuColor above this condition.
                    control.ForeColor = ForeColor;
                if (control == m_buttonPanel || control == m_expandedPanel)
                {
                    foreach (Control buttonPanelControl in control.Controls)
                        if (buttonPanelControl != m_selectedColorPanel && buttonPanelControl != m_borderPanel)
                            buttonPanelControl.ForeColor = ForeColor;
                }
            }
            foreach (ColorSwatch colorSwatch in m_colorSwatches)
            {
                colorSwatch.ForeColor = ForeColor;
                colorSwatch.UpdateForeColor();
            }
        }

        /// <summary>
        /// Maps the Expanded flag to opening or closing the grid, followed by a repaint.
        /// </summary>
        private void UpdateDisplayMiniColorPicker()
        {
            if (m_expanded)
            {
                OpenColorPicker();
            }
            else
            {
                CloseColorPicker();
            }
            Refresh();
        }

        /// <summary>
        /// Public, so it can also be called directly; it saves the collapsed geometry before
        /// enlarging, and CloseColorPicker relies on those saved values.
        /// </summary>
        public void OpenColorPicker()
        {
            // Only the height grows, to 144; the width is changed below only when the control is
            // narrower than the expanded panel.
            Size = new Size(Size.Width, s_expandedSize.Height);
            m_expandedPanel.Left = Width - m_expandedPanel.Width;
            m_previousLeftPosition = Left;
            m_previousWidth = Width;
            m_previousDockStyle = m_buttonPanel.Dock;
            m_previousAnchorStyle = m_buttonPanel.Anchor;
            // Example: a control 100 wide at Left 300 moves to Left 252 and becomes 148 wide,
            // while the button row is set to 100 wide at Left 48, so it stays at the same place on
            // screen and the panel grows to the left.
            if (Width < m_expandedPanel.Width)
            {
                m_buttonPanel.Dock = DockStyle.None;
                m_buttonPanel.Anchor = AnchorStyles.None;
                m_buttonPanel.Hide();
                // This is computed from the current Width, so it must run before Width is changed
                // on the next line.
                Left -= m_expandedPanel.Width - Width;
                Width = m_expandedPanel.Width;
                m_buttonPanel.Width = m_previousWidth;
                m_buttonPanel.MaximumSize = m_buttonPanel.Size;
                m_buttonPanel.Left = m_expandedPanel.Width - m_previousWidth;
                m_buttonPanel.Show();
            }
            m_expandedPanel.Show();
            m_colorsPanel.Show();
            foreach (Control control in m_colorsPanel.Controls)
                control.Show();
            m_divider.Show();
            m_moreColorsButton.Show();
            // Focus starts on index 7, the last swatch of the first row, the one nearest the
            // expand button at the right edge.
            m_colorsPanel.Select();
            m_colorSwatches[s_colorSwatchesColumns - 1].Focus();

            Refresh();
        }

        /// <summary>
        /// Hides the grid, restores the Left and width saved by OpenColorPicker, sets the height
        /// back to the 19 pixel row, and restores the button row's docking and anchoring.
        /// </summary>
        public void CloseColorPicker()
        {
            m_colorsPanel.Hide();
            foreach (Control control in m_colorsPanel.Controls)
                control.Hide();
            m_divider.Hide();
            m_moreColorsButton.Hide();
            Left = m_previousLeftPosition;
            // The collapsed height is fixed at 19, the height of the button row, not the height
            // the control had before it opened.
            Size = new Size(m_previousWidth, 19);
            m_expandedPanel.Hide();
            m_buttonPanel.Hide();
            m_buttonPanel.Dock = m_previousDockStyle;
            m_buttonPanel.Anchor = m_previousAnchorStyle;
            // Clears the width cap that OpenColorPicker set on the button row, so docking can
            // resize it again.
            m_buttonPanel.MaximumSize = new Size(0, 0);
            m_buttonPanel.Show();
            m_buttonPanel.Refresh();
            Refresh();
            // Clears the flag directly instead of through Expanded, so a swatch calling this
            // method does not run the open or close logic a second time.
            m_expanded = false;
        }

        #region Private Methods

        /// <summary>
        /// Creates one swatch per palette colour, in palette order, adding each one both to the
        /// flow panel and to the index list used for navigation and selection.
        /// </summary>
        private void CreateColorSwatches()
        {
            foreach (Color color in s_colors)
            {
                ColorSwatch colorSwatch = new ColorSwatch(color, this);
                m_colorsPanel.Controls.Add(colorSwatch);
                m_colorSwatches.Add(colorSwatch);
            }
        }

        /// <summary>
        /// A click on the control itself collapses it and brings it in front of its siblings.
        /// </summary>
        private void ColorPickerClick(Object sender, EventArgs e)
        {
            Expanded = false;
            BringToFront();
        }

        /// <summary>
        /// Double-clicking the colour strip is how the mouse opens the grid, besides the expand
        /// button.
        /// </summary>
        private void selectedColorPanel_doubleClick(Object sender, EventArgs e)
        {
            Expanded = true;
        }

        /// <summary>
        /// A single click shows the buttons and keeps the grid collapsed; a double-click then opens
        /// it through the handler above.
        /// </summary>
        private void selectedColorPanel_click(Object sender, EventArgs e)
        {
            Focus();  //to un-focus dropdown containing colorpicker
            ShowButtons = true;
            Expanded = false;
        }

        /// <summary>
        /// In the mixed state two hatches are drawn: the first in ForeColor on BackColor, the
        /// second over it on a transparent background, giving a cross-hatch.
        /// </summary>
        private void selectedColorPanel_paint(Object sender, PaintEventArgs e)
        {
            if (IsDifferentSelectedValues)
            {
                using (Brush forwardDiagBrush = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.ForwardDiagonal, ForeColor, BackColor))
                {
                    e.Graphics.FillRectangle(forwardDiagBrush, m_selectedColorPanel.DisplayRectangle);
                }
                using (Brush backwardDiagBrush = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal, ForeColor, Color.Transparent))
                {
                    e.Graphics.FillRectangle(backwardDiagBrush, m_selectedColorPanel.DisplayRectangle);
                }
            }
        }

        private void m_colorButton_click(Object sender, EventArgs e)
        {
            Expanded = false;
        }

        private void m_defaultButton_MouseEnter(Object sender, EventArgs e)
        {
            m_isMouseOverDefaultButton = true;
        }

        private void m_defaultButton_MouseLeave(Object sender, EventArgs e)
        {
            m_isMouseOverDefaultButton = false;
        }

        /// <summary>
        /// Draws the field's Marlett glyph, centred one pixel lower, in the highlight text colour
        /// while the mouse is over the button.
        /// </summary>
        private void m_defaultButton_Paint(Object sender, PaintEventArgs e)
        {
            Rectangle rect = m_defaultButton.DisplayRectangle;
            rect.Y++;
            using (Brush brush = new SolidBrush(m_isMouseOverDefaultButton ? HighlightTextColor : ForeColor))
                e.Graphics.DrawString(s_marrletCross.ToString(), s_crossFont, brush, rect, s_defaultStringFormat);
        }

        /// <summary>
        /// SelectedColor is set before UseDefaultColor, so SelectedColorChanged handlers still see
        /// the previous UseDefaultColor value.
        /// </summary>
        private void m_defaultButton_Click(Object sender, EventArgs e)
        {
            SelectedColor = DefaultColor;
            UseDefaultColor = true;
            Expanded = false;
        }

        private void m_expandButton_MouseEnter(Object sender, EventArgs e)
        {
            m_isMouseOverExpandButton = true;
        }

        private void m_expandButton_MouseLeave(Object sender, EventArgs e)
        {
            m_isMouseOverExpandButton = false;
        }

        /// <summary>
        /// Draws three copies of the dot glyph, aligned to the bottom of a rectangle moved one
        /// pixel up and left.
        /// </summary>
        private void m_expandButton_Paint(Object sender, PaintEventArgs e)
        {
            Rectangle rect = m_expandButton.DisplayRectangle;
            rect.X--;
            rect.Y--;
            using (Brush brush = new SolidBrush(m_isMouseOverExpandButton ? HighlightTextColor : ForeColor))
                e.Graphics.DrawString((new String(s_marrletDot, 3)), s_dotFont, brush, rect, s_expandStringFormat);
        }

        /// <summary>
        /// Toggles the grid open or closed.
        /// </summary>
        private void m_expandButton_Click(Object sender, EventArgs e)
        {
            Expanded = !Expanded;
        }

        private void m_moreColorsButton_MouseClick(Object sender, MouseEventArgs e)
        {
            OpenMainColorPicker();
        }

        /// <summary>
        /// Focus on More Colors is shown by filling it with the highlight colour; LostFocus puts
        /// back the control's BackColor.
        /// </summary>
        private void m_moreColorsButton_GotFocus(Object sender, EventArgs e)
        {
            Button button = ((Button)sender);
            button.BackColor = HighlightColor;
        }

        private void m_moreColorsButton_LostFocus(Object sender, EventArgs e)
        {
            Button button = ((Button)sender);
            button.BackColor = BackColor;
        }

        /// <summary>
        /// Enter opens the dialog the same way a mouse click does.
        /// </summary>
        private void m_moreColorsButton_KeyDown(Object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                OpenMainColorPicker();
            }
        }

        /// <summary>
        /// Opens ColorDialog with the custom colour section expanded, starting at the current
        /// colour; only OK applies the result and marks it as not the default.
        /// </summary>
        private void OpenMainColorPicker()
        {
            ColorDialog colorDialog = new ColorDialog();
            colorDialog.AllowFullOpen = true;
            colorDialog.FullOpen = true;
            colorDialog.ShowHelp = false;
            colorDialog.Color = SelectedColor;
            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                SelectedColor = colorDialog.Color;
                UseDefaultColor = false;
            }
        }

        #endregion

        /// <summary>
        /// Entering the control shows the buttons, keeps it collapsed and brings it in front of its
        /// siblings.
        /// </summary>
        private void ColorPicker_Enter(Object sender, EventArgs e)
        {
            ShowButtons = true;
            Expanded = false;
            BringToFront();
        }

        /// <summary>
        /// Leaving hides the buttons and collapses the grid, which restores the saved geometry if
        /// it was open.
        /// </summary>
        private void ColorPicker_Leave(Object sender, EventArgs e)
        {
            ShowButtons = false;
            Expanded = false;
        }

        /// <summary>
        /// Any change in visibility collapses the control.
        /// </summary>
        private void ColorPicker_VisibleChanged(Object sender, EventArgs e)
        {
            Expanded = false;
        }

        /// <summary>
        /// One grid cell: an 18 by 18 panel holding a 16 by 16 flat button of the swatch colour,
        /// offset by one pixel so the panel shows as a 1 pixel frame that takes the highlight
        /// colour when selected, focused or hovered.
        /// </summary>
        class ColorSwatch : Control
        {
            private static Size s_panelSize = new Size(18, 18);
            private static Size s_buttonSize = new Size(16, 16);
            private Button m_button;
            private Panel m_panel;
            private Boolean m_isSelected;
            private Color m_highlightColor;
            private ColorPicker m_colorPicker;
            private ToolTip m_colorTooltip;

            /// <summary>
            /// Keeps a reference to the owning picker so a click or Enter can set its colour and
            /// close it.
            /// </summary>
            public ColorSwatch(Color color, ColorPicker colorPicker)
            {
                SwatchColor = color;
                m_colorPicker = colorPicker;
                
                m_panel = new Panel();
                m_button = new Button();
                m_colorTooltip = new ToolTip();

                SuspendLayout();

                //panel config
                m_panel.Size = s_panelSize;
                m_panel.MinimumSize = s_panelSize;
                m_panel.MaximumSize = s_panelSize;
                m_panel.Padding = new Padding(0);
                m_panel.Margin = new Padding(0);

                //button config
                m_button.BackColor = color;
                m_button.FlatStyle = FlatStyle.Flat;
                // Pressing the button keeps its own colour instead of the flat style's pressed
                // colour.
                m_button.FlatAppearance.MouseDownBackColor = m_button.BackColor;
                // The 2 pixel border is normally painted in BackColor and switches to
                // HighlightColor on hover or focus.
                m_button.FlatAppearance.BorderSize = 2;
                m_button.Margin = new Padding(0);
                m_button.Size = s_buttonSize;
                m_button.MinimumSize = s_buttonSize;
                m_button.MaximumSize = s_buttonSize;
                m_button.Dock = DockStyle.None;
                m_button.Anchor = AnchorStyles.None;
                m_button.MouseEnter += m_button_MouseEnter;
                m_button.MouseLeave += m_button_MouseLeave;
                m_button.MouseClick += m_button_MouseClick;
                m_panel.Controls.Add(m_button);

                //button panel placement config
                m_button.Top++;
                // Together with the Top increment above, this centres the 16 pixel button inside
                // the 18 pixel panel.
                m_button.Left++;
            
                //tooltip config
                m_colorTooltip.OwnerDraw = true;
                // Owner drawing with the default background, border and text draws lets the
                // tooltip use the colours set in UpdateBackColor and UpdateForeColor; the tooltip
                // shows the colour's Name.
                m_colorTooltip.Draw += m_colorTooltip_Draw;
                m_colorTooltip.SetToolTip(m_button, SwatchColor.Name);

                //this config
                Controls.Add(m_panel);
                // Fixed at 18 by 18 with no margin, so eight swatches fill the 144 pixel row.
                Size = s_panelSize;
                MinimumSize = s_panelSize;
                MaximumSize = s_panelSize;
                Padding = new Padding(0);
                Margin = new Padding(0);
                // Named after its colour's Name, the same value SelectedColor uses to find the
                // matching swatch.
                Name = color.Name;
                KeyDown += ColorSwatch_KeyDown;

                ResumeLayout();
            }

            public Color SwatchColor { get; private set; }

            /// <summary>
            /// A selected swatch keeps its panel in the highlight colour; clearing the selection
            /// returns the panel to BackColor.
            /// </summary>
            public Boolean IsSelected
            {
                get
                {
                    return m_isSelected;
                }
                set
                {
                    if (value != m_isSelected)
                    {
                        m_isSelected = value;
                        m_panel.BackColor = IsSelected ? m_highlightColor : BackColor;
                        Refresh();
                    }
                }
            }

            /// <summary>
            /// A new highlight is applied at once only to a selected swatch; other swatches pick it
            /// up the next time they are hovered or focused.
            /// </summary>
            public Color HighlightColor
            {
                get
                {
                    return m_highlightColor;
                }
                set
                {
                    if (value != m_highlightColor)
                    {
                        m_highlightColor = value;
                        if (IsSelected)
                            m_panel.BackColor = m_highlightColor;
                        Refresh();
                    }
                }
            }

            /// <summary>
            /// Runs only when BackColor differs from the button border colour; an empty colour is
            /// not copied to the border or the tooltip, but the panel is still updated unless the
            /// swatch is selected.
            /// </summary>
            public void UpdateBackColor()
            {
                if (BackColor != m_button.FlatAppearance.BorderColor)
                {
                    if (!BackColor.IsEmpty)
                    {
                        m_button.FlatAppearance.BorderColor = BackColor;
                        m_colorTooltip.BackColor = BackColor;
                    }
                    if (!IsSelected)
                        m_panel.BackColor = BackColor;
                    Refresh();
                }
            }

            /// <summary>
            /// Copies a non-empty ForeColor to the tooltip text colour and repaints when it
            /// differs.
            /// </summary>
            public void UpdateForeColor()
            {
                if (ForeColor != m_colorTooltip.ForeColor)
                {
                    if (!ForeColor.IsEmpty)
                        m_colorTooltip.ForeColor = ForeColor;
                    Refresh();
                }
            }

            /// <summary>
            /// Every BackColor change, including the ambient one from the parent, passes through
            /// UpdateBackColor.
            /// </summary>
            protected override void OnBackColorChanged(EventArgs e)
            {
                base.OnBackColorChanged(e);
                UpdateBackColor();
            }

            /// <summary>
            /// Focus uses the same frame and border highlight as hovering, so keyboard navigation
            /// is visible.
            /// </summary>
            protected override void OnGotFocus(EventArgs e)
            {
                base.OnGotFocus(e);
                m_button.FlatAppearance.BorderColor = HighlightColor;
                m_panel.BackColor = HighlightColor;
            }

            /// <summary>
            /// Leaving focus restores the border, but the panel keeps its highlight if the swatch
            /// is selected.
            /// </summary>
            protected override void OnLostFocus(EventArgs e)
            {
                base.OnLostFocus(e);
                m_button.FlatAppearance.BorderColor = BackColor;
                if (!IsSelected)
                    m_panel.BackColor = BackColor;
            }

            protected override void OnForeColorChanged(EventArgs e)
            {
                base.OnForeColorChanged(e);
                UpdateForeColor();
            }

            /// <summary>
            /// Hovering also moves focus to this swatch, so arrow keys then start from the swatch
            /// under the mouse.
            /// </summary>
            private void m_button_MouseEnter(Object sender, EventArgs e)
            {
                m_button.FlatAppearance.BorderColor = HighlightColor;
                m_panel.BackColor = HighlightColor;
                Focus();
                Refresh();
            }

            /// <summary>
            /// Restores the border and, unless selected, the panel; focus stays on the swatch.
            /// </summary>
            private void m_button_MouseLeave(Object sender, EventArgs e)
            {
                m_button.FlatAppearance.BorderColor = BackColor;
                if (!IsSelected)
                    m_panel.BackColor = BackColor;
                Refresh();
            }

            /// <summary>
            /// Sets the picker's colour, then UseDefaultColor, then closes the picker directly
            /// through CloseColorPicker.
            /// </summary>
            private void m_button_MouseClick(Object sender, EventArgs e)
            {
                m_colorPicker.SelectedColor = SwatchColor;
                m_colorPicker.UseDefaultColor = false;
                m_colorPicker.CloseColorPicker();
            }

            /// <summary>
            /// The keyboard version of a click, using the same three steps in the same order.
            /// </summary>
            private void ColorSwatch_KeyDown(Object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    m_colorPicker.SelectedColor = SwatchColor;
                    m_colorPicker.UseDefaultColor = false;
                    m_colorPicker.CloseColorPicker();
                }
            }

            /// <summary>
            /// Uses the stock background, border and text drawing, so the owner-drawn tooltip looks
            /// standard apart from its colours.
            /// </summary>
            private void m_colorTooltip_Draw(Object sender, DrawToolTipEventArgs e)
            {
                e.DrawBackground();
                e.DrawBorder();
                e.DrawText();
            }
        }
    }
}
