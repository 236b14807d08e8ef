 using System;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{

    partial class Wizard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
	        this.m_currentPage = new Crownwood.DotNetMagic.Controls.TabControl();
	        this.m_cancelButton = new System.Windows.Forms.Button();
	        this.m_helpButton = new System.Windows.Forms.Button();
	        this.m_nextButton = new System.Windows.Forms.Button();
	        this.m_backButton = new System.Windows.Forms.Button();
	        this.m_helpProvider = new System.Windows.Forms.HelpProvider();
	        this.m_lblHighlightEtchingLine = new System.Windows.Forms.Label();
	        this.m_lblShadowEtchingLine = new System.Windows.Forms.Label();
	        this.SuspendLayout();
	        // 
	        // m_currentPage
	        // 
	        this.m_currentPage.HideTabsMode = Crownwood.DotNetMagic.Controls.HideTabsModes.HideAlways;
	        this.m_currentPage.Location = new System.Drawing.Point(0, 0);
	        this.m_currentPage.Name = "m_currentPage";
	        this.m_currentPage.OfficeDockSides = false;
	        this.m_currentPage.ShowDropSelect = false;
	        this.m_currentPage.Size = new System.Drawing.Size(501, 312);
	        this.m_currentPage.TabIndex = 0;
	        this.m_currentPage.TextTips = true;
	        // 
	        // m_cancelButton
	        // 
	        this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	        this.m_cancelButton.Location = new System.Drawing.Point(333, 318);
	        this.m_cancelButton.Name = "m_cancelButton";
	        this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
	        this.m_cancelButton.TabIndex = 3;
	        this.m_cancelButton.Text = "Cancel";
	        this.m_cancelButton.UseVisualStyleBackColor = true;
	        this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
	        // 
	        // m_helpButton
	        // 
	        this.m_helpButton.Location = new System.Drawing.Point(414, 318);
	        this.m_helpButton.Name = "m_helpButton";
	        this.m_helpButton.Size = new System.Drawing.Size(75, 23);
	        this.m_helpButton.TabIndex = 4;
	        this.m_helpButton.Text = "Help";
	        this.m_helpButton.UseVisualStyleBackColor = true;
	        this.m_helpButton.Click += new System.EventHandler(this.m_helpButton_Click);
	        // 
	        // m_nextButton
	        // 
	        this.m_nextButton.Location = new System.Drawing.Point(252, 318);
	        this.m_nextButton.Name = "m_nextButton";
	        this.m_nextButton.Size = new System.Drawing.Size(75, 23);
	        this.m_nextButton.TabIndex = 2;
	        this.m_nextButton.Text = "Next >";
	        this.m_nextButton.UseVisualStyleBackColor = true;
	        this.m_nextButton.Click += new System.EventHandler(this.m_nextButton_Click);
	        // 
	        // m_backButton
	        // 
	        this.m_backButton.Location = new System.Drawing.Point(171, 318);
	        this.m_backButton.Name = "m_backButton";
	        this.m_backButton.Size = new System.Drawing.Size(75, 23);
	        this.m_backButton.TabIndex = 1;
	        this.m_backButton.Text = "< Back";
	        this.m_backButton.UseVisualStyleBackColor = true;
	        this.m_backButton.Click += new System.EventHandler(this.m_backButton_Click);
	        // 
	        // m_helpProvider
	        // 
	        this.m_helpProvider.HelpNamespace = "AdvancedMath.chm";
	        // 
	        // m_lblHighlightEtchingLine
	        // 
	        this.m_lblHighlightEtchingLine.BackColor = System.Drawing.SystemColors.ButtonHighlight;
	        this.m_lblHighlightEtchingLine.Location = new System.Drawing.Point(0, 312);
	        this.m_lblHighlightEtchingLine.Name = "m_lblHighlightEtchingLine";
	        this.m_lblHighlightEtchingLine.Size = new System.Drawing.Size(501, 1);
	        this.m_lblHighlightEtchingLine.TabIndex = 5;
	        // 
	        // m_lblShadowEtchingLine
	        // 
	        this.m_lblShadowEtchingLine.BackColor = System.Drawing.SystemColors.ButtonShadow;
	        this.m_lblShadowEtchingLine.Location = new System.Drawing.Point(0, 311);
	        this.m_lblShadowEtchingLine.Name = "m_lblShadowEtchingLine";
	        this.m_lblShadowEtchingLine.Size = new System.Drawing.Size(501, 1);
	        this.m_lblShadowEtchingLine.TabIndex = 6;
	        // 
	        // Wizard
	        // 
	        this.AcceptButton = this.m_nextButton;
	        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	        this.CancelButton = this.m_cancelButton;
	        this.ClientSize = new System.Drawing.Size(501, 353);
	        this.Controls.Add(this.m_lblShadowEtchingLine);
	        this.Controls.Add(this.m_lblHighlightEtchingLine);
	        this.Controls.Add(this.m_backButton);
	        this.Controls.Add(this.m_nextButton);
	        this.Controls.Add(this.m_helpButton);
	        this.Controls.Add(this.m_cancelButton);
	        this.Controls.Add(this.m_currentPage);
	        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
	        this.MaximizeBox = false;
	        this.MinimizeBox = false;
	        this.Name = "Wizard";
	        this.ShowIcon = false;
	        this.ShowInTaskbar = false;
	        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
	        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
	        this.ResumeLayout(false);

        }

        #endregion

        private Crownwood.DotNetMagic.Controls.TabControl m_currentPage;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_helpButton;
        private System.Windows.Forms.Button m_nextButton;
        private System.Windows.Forms.Button m_backButton;
        private System.Windows.Forms.HelpProvider m_helpProvider;
        private System.Windows.Forms.Label m_lblHighlightEtchingLine;
        private System.Windows.Forms.Label m_lblShadowEtchingLine;


    }
}
