/*
 * Implements a DataGridView editing control made of a borderless text box and a "..." button, and
 * leaves the browse action to subclasses through Browse. The grid assigns the grid and row, then
 * PrepareEditingControlForEdit copies the current cell value into the text box and records it as
 * m_previousText. Typing, a confirmed browse, or Return in the text box calls NotifyChange, which
 * flags the control as changed and marks the cell dirty only when the text differs from that
 * recorded value.
 */
using System;
using System.Windows.Forms;

namespace DordaVio.Forms
{
    abstract class DataGridViewEllipsisEditControl : UserControl, IDataGridViewEditingControl
    {
        private DataGridView m_dataGridView;
        private int m_rowIndex;
        private bool m_valueChanged;
        /// <summary>
        /// Text as it was when editing began; NotifyChange compares against it, so an edit that
        /// leaves the text equal to it is not reported.
        /// </summary>
        private string m_previousText;

        private System.ComponentModel.IContainer components;
        private Button browseButton;
        private TextBox textBox;

        public DataGridViewEllipsisEditControl()
            : base()
        {
            InitializeComponent();
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            BrowseAndUpdate();
        }

        private void BrowseAndUpdate()
        {
            string newValue = Browse(textBox.Text);
            // A null result from Browse leaves the text alone and sends no notification.
            if (newValue != null)
            {
                textBox.Text = newValue;
                NotifyChange();
            }
        }

        private void NotifyChange()
        {
            // Once set, m_valueChanged stays true until the grid resets it through
            // EditingControlValueChanged, even if the text later returns to m_previousText.
            if (textBox.Text != m_previousText)
            {
                m_valueChanged = true;
                m_dataGridView.NotifyCurrentCellDirty(true);
            }
        }

        #region IDataGridViewEditingControl

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Nothing to do here
        }

        public Cursor EditingControlCursor
        {
            get
            {
                return Cursors.IBeam;
            }
        }

        public Cursor EditingPanelCursor
        {
            get
            {
                return Cursors.IBeam;
            }
        }

        public DataGridView EditingControlDataGridView
        {
            get
            {
                return m_dataGridView;
            }
            set
            {
                m_dataGridView = value;
            }
        }

        public object EditingControlFormattedValue
        {
            get
            {
                return textBox.Text;
            }
            set
            {
                textBox.Text = value.ToString();
            }
        }

        public int EditingControlRowIndex
        {
            get
            {
                return m_rowIndex;
            }
            set
            {
                m_rowIndex = value;
            }
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return m_valueChanged;
            }
            set
            {
                m_valueChanged = value;
            }
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            bool wantsInputKey = false;

            // Masking with KeyCode drops the modifier bits, so Shift+Tab is matched as Tab.
            switch (keyData & Keys.KeyCode)
            {
                // Return in the text box commits the text but returns false, so the grid still
                // handles the key; with the button focused the control keeps the key, and
                // browseButton_KeyDown then opens the browser.
                case Keys.Return:
                    if (textBox.Focused)
                    {
                        NotifyChange();
                    }
                    else
                    {
                        wantsInputKey = true;
                    }
                    break;
                case Keys.Tab:
                case Keys.Left:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.Shift:
                case Keys.Delete:
                    wantsInputKey = true;
                    break;
            }

            return wantsInputKey;
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return textBox.Text;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            // A null cell value is shown as empty text instead of calling ToString on null.
            if (m_dataGridView.CurrentCell.Value == null)
            {
                textBox.Text = string.Empty;
            }
            else
            {
                textBox.Text = m_dataGridView.CurrentCell.Value.ToString();
            }

            if (selectAll)
            {
                textBox.SelectAll();
            }

            // Baseline for NotifyChange during this edit, taken after the text is loaded from the
            // cell.
            m_previousText = textBox.Text;
        }

        public bool RepositionEditingControlOnValueChange
        {
            get
            {
                return false;
            }
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            NotifyChange();
        }

        private void browseButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                BrowseAndUpdate();
            }
        }

        /// <summary>
        /// Subclasses return the chosen value, or null to keep the current text.
        /// </summary>
        protected abstract string Browse(string currentValue);

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.browseButton = new Button();
            this.textBox = new TextBox();
            this.SuspendLayout();
            // 
            // browseButton
            // 
            this.browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.browseButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.browseButton.FlatStyle = FlatStyle.System;
            this.browseButton.Location = new System.Drawing.Point(466, 0);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(19, 17);
            this.browseButton.TabIndex = 1;
            this.browseButton.Text = "...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new EventHandler(this.browseButton_Click);
            this.browseButton.KeyDown += new KeyEventHandler(this.browseButton_KeyDown);
            // 
            // textBox
            // 
            this.textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox.BorderStyle = BorderStyle.None;
            this.textBox.Location = new System.Drawing.Point(3, 2);
            this.textBox.Name = "textBox";
            this.textBox.Size = new System.Drawing.Size(462, 13);
            this.textBox.TabIndex = 0;
            this.textBox.TextChanged += new EventHandler(this.textBox_TextChanged);
            // 
            // DataGridViewEllipsisEditControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.browseButton);
            this.Name = "DataGridViewEllipsisEditControl";
            this.Size = new System.Drawing.Size(484, 17);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
