using DordaVio.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    partial class BasicFunctionView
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_basicPropertyGrid = new DordaVio.Forms.PropertyGridEx();
            this.m_basicName = new System.Windows.Forms.TextBox();
            this.m_mathDescriptionExplorer = new Crownwood.DotNetMagic.Controls.TreeControl();
            this.m_basicfunctionNameCombo = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_buttonRemove = new System.Windows.Forms.Button();
            this.m_buttonCopy = new System.Windows.Forms.Button();
            this.m_buttonAdd = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(296, 42);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(60, 13);
            this.label3.TabIndex = 17;
            this.label3.Text = "&Parameters";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(296, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "&Name";
            // 
            // m_basicPropertyGrid
            // 
            this.m_basicPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_basicPropertyGrid.ExpandAllProperties = false;
            this.m_basicPropertyGrid.Location = new System.Drawing.Point(299, 58);
            this.m_basicPropertyGrid.Name = "m_basicPropertyGrid";
            this.m_basicPropertyGrid.Size = new System.Drawing.Size(434, 335);
            this.m_basicPropertyGrid.TabIndex = 18;
            this.m_basicPropertyGrid.ToolbarVisible = false;
            this.m_basicPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridEx1_PropertyValueChanged);
            // 
            // m_basicName
            // 
            this.m_basicName.Location = new System.Drawing.Point(299, 19);
            this.m_basicName.MaxLength = 31;
            this.m_basicName.Name = "m_basicName";
            this.m_basicName.Size = new System.Drawing.Size(214, 20);
            this.m_basicName.TabIndex = 14;
            this.m_basicName.Validated += new System.EventHandler(this.m_basicName_Validated);
            this.m_basicName.Validating += new System.ComponentModel.CancelEventHandler(this.m_basicName_Validating);
            // 
            // m_mathDescriptionExplorer
            // 
            this.m_mathDescriptionExplorer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_mathDescriptionExplorer.AutoEdit = false;
            this.m_mathDescriptionExplorer.BoxDrawStyle = Crownwood.DotNetMagic.Controls.DrawStyle.Default;
            this.m_mathDescriptionExplorer.FocusNode = null;
            this.m_mathDescriptionExplorer.HotBackColor = System.Drawing.Color.Empty;
            this.m_mathDescriptionExplorer.HotForeColor = System.Drawing.Color.Empty;
            this.m_mathDescriptionExplorer.Location = new System.Drawing.Point(3, 3);
            this.m_mathDescriptionExplorer.Name = "m_mathDescriptionExplorer";
            this.m_mathDescriptionExplorer.SelectedNode = null;
            this.m_mathDescriptionExplorer.SelectedNoFocusBackColor = System.Drawing.SystemColors.Control;
            this.m_mathDescriptionExplorer.SelectMode = Crownwood.DotNetMagic.Controls.SelectMode.Multiple;
            this.m_mathDescriptionExplorer.Size = new System.Drawing.Size(262, 390);
            this.m_mathDescriptionExplorer.TabIndex = 0;
            this.m_mathDescriptionExplorer.Text = "m_mathDescriptionExplorer";
            this.m_mathDescriptionExplorer.AfterDeselect += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.m_mathDescriptionExplorer_AfterDeselect);
            this.m_mathDescriptionExplorer.AfterSelect += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.m_mathDescriptionExplorer_AfterSelect);
            // 
            // m_basicfunctionNameCombo
            // 
            this.m_basicfunctionNameCombo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_basicfunctionNameCombo.FormattingEnabled = true;
            this.m_basicfunctionNameCombo.Location = new System.Drawing.Point(519, 19);
            this.m_basicfunctionNameCombo.Name = "m_basicfunctionNameCombo";
            this.m_basicfunctionNameCombo.Size = new System.Drawing.Size(214, 21);
            this.m_basicfunctionNameCombo.Sorted = true;
            this.m_basicfunctionNameCombo.TabIndex = 16;
            this.m_basicfunctionNameCombo.SelectedValueChanged += new System.EventHandler(this.m_basicfunctionNameCombo_SelectedValueChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(516, 3);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "&Function";
            // 
            // m_buttonRemove
            // 
            this.m_buttonRemove.Image = global::DordaVio.Toolbox.AdvancedMath.Properties.Resources.Remove;
            this.m_buttonRemove.Location = new System.Drawing.Point(271, 32);
            this.m_buttonRemove.Name = "m_buttonRemove";
            this.m_buttonRemove.Size = new System.Drawing.Size(22, 23);
            this.m_buttonRemove.TabIndex = 2;
            this.m_buttonRemove.UseVisualStyleBackColor = true;
            this.m_buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // m_buttonCopy
            // 
            this.m_buttonCopy.Image = global::DordaVio.Toolbox.AdvancedMath.Properties.Resources.icon_copy;
            this.m_buttonCopy.Location = new System.Drawing.Point(271, 61);
            this.m_buttonCopy.Name = "m_buttonCopy";
            this.m_buttonCopy.Size = new System.Drawing.Size(22, 23);
            this.m_buttonCopy.TabIndex = 3;
            this.m_buttonCopy.UseVisualStyleBackColor = true;
            this.m_buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
            // 
            // m_buttonAdd
            // 
            this.m_buttonAdd.Image = global::DordaVio.Toolbox.AdvancedMath.Properties.Resources.Add;
            this.m_buttonAdd.Location = new System.Drawing.Point(271, 3);
            this.m_buttonAdd.Name = "m_buttonAdd";
            this.m_buttonAdd.Size = new System.Drawing.Size(22, 23);
            this.m_buttonAdd.TabIndex = 1;
            this.m_buttonAdd.UseVisualStyleBackColor = true;
            this.m_buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // BasicFunctionView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.m_mathDescriptionExplorer);
            this.Controls.Add(this.m_buttonAdd);
            this.Controls.Add(this.m_buttonRemove);
            this.Controls.Add(this.m_buttonCopy);
            this.Controls.Add(this.m_basicName);
            this.Controls.Add(this.m_basicfunctionNameCombo);
            this.Controls.Add(this.m_basicPropertyGrid);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(687, 396);
            this.Name = "BasicFunctionView";
            this.Size = new System.Drawing.Size(736, 396);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private PropertyGridEx m_basicPropertyGrid;
        private System.Windows.Forms.TextBox m_basicName;
        private System.Windows.Forms.Button m_buttonAdd;
        private System.Windows.Forms.Button m_buttonCopy;
        private System.Windows.Forms.Button m_buttonRemove;
        private Crownwood.DotNetMagic.Controls.TreeControl m_mathDescriptionExplorer;
        private System.Windows.Forms.ComboBox m_basicfunctionNameCombo;
        private System.Windows.Forms.Label label4;
    }
}
