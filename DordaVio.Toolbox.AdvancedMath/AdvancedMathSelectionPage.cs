/*
 * Shows a checkbox list for choosing which names to export. Callers fill the list through
 * AdvancedMathNames, the user ticks entries, and AdvancedMathToExport reads back the ticked ones.
 * IsDisplayed reports whether the list has anything to show, so the list must be filled before
 * that is asked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal class AdvancedMathSelectionPage : UserControl, IToolboxWizardPage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView m_exportSelection;
        private System.Windows.Forms.Label m_label;

        public AdvancedMathSelectionPage(string label)
        {
            InitializeComponent();
            m_label.Text = label;
            // A width of -2 asks the ListView to size this single column to its header.
            m_exportSelection.Columns.Add("Selection", -2, HorizontalAlignment.Left);
        }

        public List<string> AdvancedMathNames
        {
            set
            {
                // Setting the property replaces the earlier contents rather than adding to them,
                // and every item starts unchecked, so any earlier ticks are lost.
                m_exportSelection.Items.Clear();
                foreach (var functionName in value)
                {
                    var newItem = new ListViewItem(functionName);
                    newItem.Tag = functionName;
                    newItem.Checked = false;
                    m_exportSelection.Items.Add(newItem);
                }
            }
        }

        /// <summary>
        /// Builds a new list on each read from the Text of the checked items, in display order. The
        /// list sorts ascending, so the order may differ from the order the names were passed in.
        /// The result is empty when nothing is ticked.
        /// </summary>
        public List<string> AdvancedMathToExport
        {
            get
            {
                var ret = new List<string>();
                foreach (ListViewItem item in m_exportSelection.Items)
                {
                    if (item.Checked)
                    {
                        ret.Add(item.Text);
                    }
                }
                return ret;
            }
        }

        public void SetActive()
        {
        }

        /// <summary>
        /// Returns false when no names were ever set or an empty list was set.
        /// </summary>
        public bool IsDisplayed()
        {
            return m_exportSelection.Items.Count > 0;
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
            m_exportSelection = new System.Windows.Forms.ListView();
            m_label = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // m_exportSelection
            // 
            m_exportSelection.CheckBoxes = true;
            m_exportSelection.FullRowSelect = true;
            m_exportSelection.LabelWrap = false;
            m_exportSelection.Location = new System.Drawing.Point(56, 40);
            m_exportSelection.Name = "m_exportSelection";
            m_exportSelection.Size = new System.Drawing.Size(382, 177);
            m_exportSelection.Sorting = System.Windows.Forms.SortOrder.Ascending;
            m_exportSelection.TabIndex = 0;
            m_exportSelection.UseCompatibleStateImageBehavior = false;
            m_exportSelection.View = System.Windows.Forms.View.Details;
            // 
            // m_label
            // 
            m_label.AutoSize = true;
            m_label.Location = new System.Drawing.Point(37, 16);
            m_label.Name = "m_label";
            m_label.Size = new System.Drawing.Size(421, 13);
            m_label.TabIndex = 1;
            m_label.Text = "Use the list below to select the Vantor Advanced Math Channels the you would like to " + "export";
            // 
            // AdvancedMathSelectionPage
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            Controls.Add(m_label);
            Controls.Add(m_exportSelection);
            Name = "AdvancedMathSelectionPage";
            Size = new System.Drawing.Size(501, 258);
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion
    }
}
