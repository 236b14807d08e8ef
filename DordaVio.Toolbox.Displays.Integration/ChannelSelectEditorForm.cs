/*
 * Shows a dialog whose single ChannelSelect control fills its client area and is bound to a
 * TbxControlHost and that host's Source. InitializeComponent builds the control from resource
 * state, then the constructor attaches the host.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays.Integration
{
	internal sealed class ChannelSelectEditorForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		private ChannelSelect m_channelSelect;

		public ChannelSelectEditorForm(TbxControlHost control)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This must follow InitializeComponent, which sets Source and Control to null;
			// assigning them earlier would be overwritten.
			m_channelSelect.Source = control.Source;
			m_channelSelect.Control = control;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on explicit disposal, not from the finalizer path.
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        #region Windows Form Designer generated code

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DordaVio.Toolbox.Displays.Integration.ChannelSelectEditorForm));
            this.m_channelSelect = new ChannelSelect();
            ((System.ComponentModel.ISupportInitialize)(this.m_channelSelect)).BeginInit();
            this.SuspendLayout();
            // 
            // m_channelSelect
            // 
            this.m_channelSelect.AutoExpandGroups = true;
            this.m_channelSelect.Control = null;
            this.m_channelSelect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_channelSelect.Location = new System.Drawing.Point(0, 0);
            this.m_channelSelect.Name = "m_channelSelect";
            this.m_channelSelect.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("m_channelSelect.OcxState")));
            this.m_channelSelect.Size = new System.Drawing.Size(337, 503);
            this.m_channelSelect.Source = null;
            this.m_channelSelect.TabIndex = 0;
            this.m_channelSelect.UseSmartFocus = false;
            // 
            // ChannelSelectEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 13F);
            this.ClientSize = new System.Drawing.Size(337, 503);
            this.Controls.Add(this.m_channelSelect);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChannelSelectEditorForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Channel Selection";
            ((System.ComponentModel.ISupportInitialize)(this.m_channelSelect)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
