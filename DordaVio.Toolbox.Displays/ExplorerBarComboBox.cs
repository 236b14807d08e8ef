/*
 * A combo box built from a label that shows the current choice and a small flat button that draws
 * a glyph in the Marlett font. The option list sits in a bordered panel that is never one of the
 * control's own children. Opening the list creates a borderless floating Form at screen
 * coordinates and moves the panel into it. Closing the list removes the panel, closes that form
 * and gives focus back to the button. Every open and close goes through IsDroppedDown, which acts
 * only when its value changes. Picking a row by click or Enter sets SelectedItem, which raises
 * SelectedItemChanged only when the item reference differs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    ///  Combobox for the explorer bar.
    ///  Contains a label (unexpanded) for active selection, and a button "down arrow".
    ///  Clicking on the button, the label, or calling expand via more categories invokes
    ///  reparenting of the listbox of options into a parent floating form (as .NET will
    ///  clip drop down menus to the client bounds). The form is disposed after the drop 
    ///  menu is closed.
    /// </summary>
    public class ExplorerBarComboBox : UserControl
    {
        /// <summary>
        /// List box whose selection follows the mouse, so the row under the pointer is drawn with
        /// the Selected state. Outside any row, IndexFromPoint gives -1, which clears the
        /// selection.
        /// </summary>
        private class HoverSelectListBox : ListBox
        {
            public HoverSelectListBox()
            {
                // Double buffering keeps the repaint that comes with each hover-driven selection
                // change from flickering.
                DoubleBuffered = true;
                BorderStyle = BorderStyle.None;
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                this.SelectedIndex = this.IndexFromPoint(e.Location);
                base.OnMouseMove(e);
            }
        }

        private Label m_label;
        private Button m_buttonIcon;
        /// <summary>
        /// Set by the button's MouseEnter and MouseLeave handlers, and read by its Paint handler to
        /// choose the glyph colour.
        /// </summary>
        private bool m_isMouseOverButton;

        private HoverSelectListBox m_listBox;
        /// <summary>
        /// The panel's one-pixel padding shows its grey back colour as a border around the list. It
        /// is only ever parented to the drop-down form.
        /// </summary>
        private Panel m_borderPanel;
        /// <summary>
        /// Backing value for SelectedItem. It can differ from m_listBox.SelectedItem, because
        /// hovering moves the list's selection without committing it.
        /// </summary>
        private object m_selectedItem;
        /// <summary>
        /// Backing value for IsDroppedDown. While it is true, m_dropDownForm holds m_borderPanel.
        /// </summary>
        private bool m_isDroppedDown;


        /// <summary>
        /// Created on each open and set back to null on close, so it is non-null only while the
        /// list is shown.
        /// </summary>
        private Form m_dropDownForm;
        private Color m_highlightColor;
        private Color m_highlightTextColor;
        private Color m_borderColor;

        private readonly Font s_font = new Font("Marlett", 12);
        private readonly char s_marrletDownArrow = '6';
        /// <summary>
        /// Assigned in the constructor; it centres the button glyph both ways in the button's
        /// rectangle.
        /// </summary>
        private readonly StringFormat s_iconStringFormat;

        private static Color s_greyListBorder = Color.FromArgb(100, 100, 100);

        #region Constructors
        public ExplorerBarComboBox()
        {
            m_label = new Label();
            m_buttonIcon = new Button();
            m_listBox = new HoverSelectListBox();
            m_borderPanel = new Panel();
            // Layout is suspended while the children are docked and added, then resumed once at
            // the end.
            this.SuspendLayout();
            {
                // The button is pinned at 17x17 by both Size and MaximumSize and docked to the
                // right edge.
                m_buttonIcon.Dock = DockStyle.Right;
                m_buttonIcon.FlatStyle = FlatStyle.Flat;
                m_buttonIcon.FlatAppearance.BorderSize = 1;
                var buttonSize = new System.Drawing.Size(17, 17);
                m_buttonIcon.Size = buttonSize;
                m_buttonIcon.MaximumSize = buttonSize;
                m_buttonIcon.Padding = new Padding(0);
                m_buttonIcon.MouseEnter += m_buttonIcon_MouseEnter;
                m_buttonIcon.MouseLeave += m_buttonIcon_MouseLeave;
                m_buttonIcon.Click += m_buttonIcon_Click;
                m_buttonIcon.Paint += m_buttonIcon_Paint;

                m_label.Dock = DockStyle.Top;
                m_label.AutoSize = false;
                // Fixed height of 18 (s_labelOnlyHeight) inside a control that is 19 pixels high
                // by default.
                m_label.Height = s_labelOnlyHeight;
                m_label.TextAlign = ContentAlignment.MiddleLeft;
                m_label.AutoEllipsis = true;
                m_label.Padding = new Padding(0);
                m_label.Margin = new Padding(0);
                m_label.DoubleClick += m_label_DoubleClick;

                m_listBox.Dock = DockStyle.Fill;
                m_listBox.Padding = new Padding(0);
                m_listBox.Margin = new Padding(0);
                // The list fills the border panel, so its real height comes from the drop-down
                // form's height set in OpenListBox.
                m_listBox.Height = 0;
                // OpenListBox multiplies this row height of 16 by the item count to size the
                // drop-down form.
                m_listBox.ItemHeight = 16;
                // Owner draw fixed makes m_listBox_DrawItem paint every row using this control's
                // colours.
                m_listBox.DrawMode = DrawMode.OwnerDrawFixed;
                m_listBox.MouseClick += m_listBox_MouseClick;
                m_listBox.KeyDown += m_listBox_KeyDown;
                m_listBox.DrawItem += m_listBox_DrawItem;

                m_borderPanel.Dock = DockStyle.Fill;
                m_borderPanel.Padding = new Padding(1);
                m_borderPanel.Margin = new Padding(0);
                m_borderPanel.Height = 0;
                m_borderPanel.BackColor = s_greyListBorder;
                m_borderPanel.ForeColor = s_greyListBorder;
                m_borderPanel.Controls.Add(m_listBox);

                // The button is added after the label, so WinForms docks it first, and the label's
                // Top dock takes the width left of the button.
                Controls.Add(m_label);
                Controls.Add(m_buttonIcon);
                Size = new System.Drawing.Size(156, 19);
                Padding = new Padding(0);

                // Losing focus or any visibility change closes the list. A double-click on the
                // control itself opens it, just as a double-click on the label does.
                LostFocus += ExplorerBarComboBox_LostFocus;
                VisibleChanged += ExplorerBarComboBox_VisibleChanged;
                DoubleClick += m_label_DoubleClick;

                s_iconStringFormat = new StringFormat()
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisCharacter
                };
            }
            this.ResumeLayout();
            // The initial colours go only to the label and button. The list takes its colours
            // through DrawItem, and the form is given them when it opens.
            UpdateBackColor();
            UpdateForeColor();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Combobox items to select from
        /// </summary>
        public ListBox.ObjectCollection Items
        {
            // This is the list box's own collection. The drop-down height is computed from its
            // Count each time the list opens.
            get { return m_listBox.Items; }
        }

        /// <summary>
        ///  Selection to display in the combobox 
        /// </summary>
        public object SelectedItem
        {
            get { return m_selectedItem; }
            set
            {
                // A null value becomes an empty string, so Text and the label never hold null.
                string currentText = value != null ? value.ToString() : null;
                currentText = currentText ?? string.Empty;

                this.Text = currentText;
                // This compares object references, so an equal but distinct object, such as a
                // second boxed 5, counts as a change and raises the event.
                if (value != m_selectedItem)
                {
                    m_selectedItem = value;
                    m_label.Text = currentText;
                    // Keeps the list's selection in step when the item is set from code.
                    m_listBox.SelectedItem = value;

                    OnSelectedItemChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        ///  Selection changed event.
        /// </summary>
        public event EventHandler SelectedItemChanged;
        private void OnSelectedItemChanged(EventArgs e)
        {
            if (SelectedItemChanged != null)
                SelectedItemChanged(this, e);
        }

        /// <summary>
        ///  Drop down arrow pressed, opens the content panel at the correct location on the screen.
        ///  Calling opens will avoid the problem of dropping down partially off screen
        ///  with line clipping due to windows forms
        /// </summary>
        public bool IsDroppedDown
        {
            get { return m_isDroppedDown; }
            set
            {
                // Setting the same value again does nothing, so repeated opens never create a
                // second form.
                if (value != m_isDroppedDown)
                {
                    m_isDroppedDown = value;

                    UpdateDisplayListBox();
                }
            }
        }

        /// <summary>
        /// Background of the highlighted list row, and the button's background while the mouse is
        /// over it.
        /// </summary>
        public Color HighlightColor
        {
            get { return m_highlightColor; }
            set
            {
                // Update colors
                if (value != m_highlightColor)
                {
                    m_highlightColor = value;

                    // update mouse over color of the arrow
                    m_buttonIcon.FlatAppearance.MouseOverBackColor = m_highlightColor;

                    // update colors of control.
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Text colour of the highlighted list row, and the glyph colour while the mouse is over
        /// the button.
        /// </summary>
        public Color HighlightTextColor
        {
            get { return m_highlightTextColor; }
            set
            {
                // Update colors
                if (value != m_highlightTextColor)
                {
                    m_highlightTextColor = value;

                    // update colors of control.
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Sets only the arrow button's flat border. The list border always uses s_greyListBorder.
        /// </summary>
        public Color BorderColor
        {
            get { return m_borderColor; }
            set
            {
                // Update colors
                if (value != m_borderColor)
                {
                    m_borderColor = value;

                    // update border color of the arrow
                    m_buttonIcon.FlatAppearance.BorderColor = m_borderColor;

                    // update colors of control.
                    this.Refresh();
                }
            }
        }
        #endregion

        #region Event Handlers
        private void m_listBox_MouseClick(object sender, MouseEventArgs e)
        {
            // Hover has already moved the list's selection to the row under the pointer. A click
            // below the last row gives -1, which closes the list with the selection unchanged.
            if (m_listBox.IndexFromPoint(e.Location) != -1)
            {
                m_label.Text = m_listBox.SelectedItem?.ToString()?? string.Empty;
                this.SelectedItem = m_listBox.SelectedItem;
            }
            IsDroppedDown = false;
        }

        /// <summary>
        /// Shared by the label's and the control's DoubleClick. It only opens the list and never
        /// toggles it.
        /// </summary>
        private void m_label_DoubleClick(object sender, EventArgs e)
        {
            IsDroppedDown = true;
        }

        private void m_listBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter with a row selected commits that row and closes the list. Enter with nothing
            // selected leaves the list open, and other keys keep the ListBox's default handling,
            // such as arrow-key movement.
            if (e.KeyCode == Keys.Return && m_listBox.SelectedItem != null)
            {
                m_label.Text = m_listBox.SelectedItem?.ToString() ?? string.Empty;
                this.SelectedItem = m_listBox.SelectedItem;
                IsDroppedDown = false;
            }
        }
        private void m_listBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // An index of -1 is passed when there is nothing to draw, as with an empty list.
            if (e.Index >= 0)
            {
                var backgroundColor = this.BackColor;
                var foreGroundColor = this.ForeColor;

                // Because the selection follows hover, this branch highlights the row under the
                // mouse.
                if (e.State.HasFlag(DrawItemState.Selected))
                {
                    backgroundColor = this.HighlightColor;
                    foreGroundColor = HighlightTextColor;
                }
                using (var backgroundBrush = new SolidBrush(backgroundColor))
                {
                    e.Graphics.FillRectangle(backgroundBrush, e.Bounds);
                }
                using (var foreGroundBrush = new SolidBrush(foreGroundColor))
                {
                    e.Graphics.DrawString(
                     m_listBox.Items[e.Index].ToString(),
                     e.Font,
                     foreGroundBrush,
                     e.Bounds,
                     System.Drawing.StringFormat.GenericDefault);
                }
            }
        }

        private void m_buttonIcon_Paint(object sender, PaintEventArgs e)
        {
            // The one-pixel shift to the right is applied to the rectangle passed to DrawString.
            var rect = m_buttonIcon.DisplayRectangle;
            // manual adjustment to center marrlet down arrow in center of box
            rect.X += 1;
            using (var brush = new SolidBrush(
                m_isMouseOverButton
                ? HighlightTextColor
                : this.ForeColor))
            {
                e.Graphics.DrawString(s_marrletDownArrow.ToString(),
                    s_font,
                    brush,
                    rect,
                    s_iconStringFormat);
            }
        }
        private void m_buttonIcon_Click(object sender, EventArgs e)
        {
            // Each click toggles the list, so a second click on the button closes it.
            IsDroppedDown = !IsDroppedDown;
        }

        private void m_buttonIcon_MouseEnter(object sender, EventArgs e)
        {
            m_isMouseOverButton = true;
        }

        private void m_buttonIcon_MouseLeave(object sender, EventArgs e)
        {
            m_isMouseOverButton = false;
        }

        private void ExplorerBarComboBox_LostFocus(object sender, EventArgs e)
        {
            IsDroppedDown = false;
        }
        /// <summary>
        /// Fires on both show and hide, so a form still floating when the control is hidden gets
        /// closed.
        /// </summary>
        private void ExplorerBarComboBox_VisibleChanged(object sender, EventArgs e)
        {
            IsDroppedDown = false;
        }
        #endregion
        #region Overrides
        protected override void OnBackColorChanged(EventArgs e)
        {
            // The base call runs first so BackColor already holds the new value when it is copied
            // to the children.
            base.OnBackColorChanged(e);
            UpdateBackColor();
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            UpdateForeColor();
        }
        #endregion

        #region Private Methods
        private void UpdateDisplayListBox()
        {
            if (m_isDroppedDown)
            {
                OpenListBox();
            }
            else
            {
                CloseListBox();
            }
            // Repaints after any open or close so that the control redraws.
            this.Refresh();
        }

        private void OpenListBox()
        {
            // adjust to dropdown
            Point locationOnForm = new Point(this.Left, this.Top);
            // Left and Top are in the parent's client coordinates, so the parent converts them to
            // screen coordinates. This needs Parent to be non-null.
            locationOnForm = this.Parent.PointToScreen(locationOnForm);

            // work out height for the number of items
            var formHeight = (m_listBox.ItemHeight * m_listBox.Items.Count) + 2;
            var workingArea = Screen.FromControl(this).WorkingArea;
            // Tests whether the control and the list below it both fit in the working area. For
            // example, a control at y=1000 with height 19 and a list of 82 reaches 1101; if the
            // working area ends at 1040, the list is placed at 1000-82 = 918, above the control.
            bool isFullyContained = workingArea.Contains(new Rectangle(locationOnForm, new Size(this.Width, this.Height + formHeight)));
            if (isFullyContained)
            {
                // anchor top
                locationOnForm.Y += this.Height;
            }
            else
            {
                // anchor bottom
                locationOnForm.Y -= formHeight;
            }

            // create form
            m_dropDownForm = new Form()
            {
                ShowInTaskbar = false,
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                BackColor = this.BackColor,
                ForeColor = this.ForeColor,
                Top = locationOnForm.Y,
                Left = locationOnForm.X,
                Width = this.Width,
            };
            // Docked with Fill, the panel takes the form's whole client area.
            m_dropDownForm.Controls.Add(m_borderPanel);
            m_dropDownForm.Height = formHeight;
            // Shown modelessly with no owner form.
            m_dropDownForm.Show();
        }

        private void CloseListBox()
        {
            if (m_dropDownForm != null)
            {
                // The panel is taken out first, because Close disposes a modeless form along with
                // its child controls, and the panel and list are reused on the next open.
                m_dropDownForm.Controls.Remove(m_borderPanel);
                m_dropDownForm.Close();
                m_dropDownForm = null;
            }
            // Focus moves to the button even when no form was open.
            m_buttonIcon.Focus();
        }
        const int s_labelOnlyHeight = 18;
        private void UpdateBackColor()
        {
            // Covers only direct children, the label and the button. The border panel and list are
            // not in Controls.
            foreach (Control childControl in Controls)
            {
                childControl.BackColor = BackColor;
            }
        }

        private void UpdateForeColor()
        {
            foreach (Control childControl in Controls)
            {
                childControl.ForeColor = ForeColor;
            }
        }
        #endregion
    }
}
