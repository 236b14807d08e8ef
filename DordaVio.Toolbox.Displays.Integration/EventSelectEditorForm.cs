/*
 * Dialog holding one docked EventSelect page. The constructor points the page at the host's Source
 * and the host itself after InitializeComponent, because the designer code resets both to null.
 */
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.Displays.Integration
{
    internal sealed class EventSelectEditorForm : Form
    {
        /// <summary>
        /// Disposed together with the form when it has been set.
        /// </summary>
        private Container components;
        private EventSelect m_eventSelect;

        public EventSelectEditorForm(TbxControlHost control)
        {
            InitializeComponent();
            this.m_eventSelect.Source = control.Source;
            this.m_eventSelect.Control = control;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
                components = null;
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ResourceManager resources = new ResourceManager(typeof(EventSelectEditorForm));
            this.m_eventSelect = new EventSelect();
            ((ISupportInitialize)(this.m_eventSelect)).BeginInit();
            this.SuspendLayout();
            // 
            // m_eventSelect
            // 
            this.m_eventSelect.AutoExpandGroups = true;
            this.m_eventSelect.Control = null;
            this.m_eventSelect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_eventSelect.Location = new System.Drawing.Point(0, 0);
            this.m_eventSelect.Name = "m_eventSelect";
            this.m_eventSelect.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("m_eventSelect.OcxState")));
            this.m_eventSelect.Size = new System.Drawing.Size(337, 503);
            this.m_eventSelect.Source = null;
            this.m_eventSelect.TabIndex = 0;
            this.m_eventSelect.UseSmartFocus = false;
            // 
            // EventSelectEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 13F);
            this.ClientSize = new System.Drawing.Size(337, 503);
            this.Controls.Add(this.m_eventSelect);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventSelectEditorForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Event Selection";
            ((ISupportInitialize)(this.m_eventSelect)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
