/*
 * Lays out a wizard page frame: a white heading strip holding a bold page name, a description and
 * a picture, above a host panel where SetControl places the page's actual content.
 */
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal class BasePage : UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_pageName;
        private System.Windows.Forms.Label m_pageDescription;
        private System.Windows.Forms.Panel m_headingsPanel;
        private System.Windows.Forms.Panel m_controlHost;
        private System.Windows.Forms.PictureBox m_wizardPicture;

        public BasePage(string pageName, string pageDescription)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            //set name/description text
            //
            m_pageName.Text = pageName;
            m_pageDescription.Text = pageDescription;
        }

        /// <summary>
        /// Adds the control without removing earlier ones or docking it. The host panel is 501x258,
        /// the same size as AdvancedMathSelectionPage, so that page fits without resizing.
        /// </summary>
        public void SetControl(Control control)
        {
            m_controlHost.Controls.Add(control);
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_pageName = new System.Windows.Forms.Label();
            this.m_pageDescription = new System.Windows.Forms.Label();
            this.m_headingsPanel = new System.Windows.Forms.Panel();
            this.m_wizardPicture = new System.Windows.Forms.PictureBox();
            this.m_controlHost = new System.Windows.Forms.Panel();
            this.m_headingsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_wizardPicture)).BeginInit();
            this.SuspendLayout();
            //
            // m_pageName
            //
            this.m_pageName.BackColor = System.Drawing.Color.White;
            this.m_pageName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_pageName.Location = new System.Drawing.Point(20, 12);
            this.m_pageName.Name = "m_pageName";
            this.m_pageName.Size = new System.Drawing.Size(328, 23);
            this.m_pageName.TabIndex = 1;
            this.m_pageName.Text = "Some Page";
            //
            // m_pageDescription
            //
            this.m_pageDescription.BackColor = System.Drawing.Color.White;
            this.m_pageDescription.Location = new System.Drawing.Point(44, 27);
            this.m_pageDescription.Name = "m_pageDescription";
            this.m_pageDescription.Size = new System.Drawing.Size(388, 32);
            this.m_pageDescription.TabIndex = 2;
            this.m_pageDescription.Text = "A description of this page";
            //
            // m_headingsPanel
            //
            this.m_headingsPanel.BackColor = System.Drawing.Color.White;
            this.m_headingsPanel.Controls.Add(this.m_wizardPicture);
            this.m_headingsPanel.Location = new System.Drawing.Point(0, 0);
            this.m_headingsPanel.Name = "m_headingsPanel";
            this.m_headingsPanel.Size = new System.Drawing.Size(501, 60);
            this.m_headingsPanel.TabIndex = 3;
            //
            // m_wizardPicture
            //
            this.m_wizardPicture.Image = ((System.Drawing.Image)(DordaVio.Toolbox.AdvancedMath.Properties.Resources.wiz_header));
            this.m_wizardPicture.Location = new System.Drawing.Point(447, 4);
            this.m_wizardPicture.Name = "m_wizardPicture";
            this.m_wizardPicture.Size = new System.Drawing.Size(51, 56);
            this.m_wizardPicture.TabIndex = 0;
            this.m_wizardPicture.TabStop = false;
            //
            // m_controlHost
            //
            this.m_controlHost.Location = new System.Drawing.Point(0, 60);
            this.m_controlHost.Name = "m_controlHost";
            this.m_controlHost.Size = new System.Drawing.Size(501, 258);
            this.m_controlHost.TabIndex = 4;
            //
            // BasePage
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.m_controlHost);
            this.Controls.Add(this.m_pageDescription);
            this.Controls.Add(this.m_pageName);
            this.Controls.Add(this.m_headingsPanel);
            this.Name = "BasePage";
            this.Size = new System.Drawing.Size(501, 318);
            this.m_headingsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_wizardPicture)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
