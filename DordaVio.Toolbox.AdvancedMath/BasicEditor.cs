/*
 * Hosts three BasicFunctionView instances on Channels, Events and Metrics tabs, each tab tagged
 * with its BasicViewType. The constructor builds the tabs and then selects the one matching the
 * requested view. OK and Apply ask every view to apply its changes, while Cancel only closes. The
 * help keyword follows the selected tab, and Ctrl+Tab pressed on a button cycles through the tabs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal class BasicEditor : System.Windows.Forms.Form
    {
        public BasicEditor(DordaVio.DataAnalysis.ADM adm, BasicViewType viewType)
        {
            // Shows the wait cursor while the dialog is built and restores the saved cursor as the
            // last step.
            Cursor cursor = Cursor.Current;
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Loads the icon from an embedded resource looked up relative to this type's
            // namespace.
            Icon = new Icon(GetType(), "script form.ico");
            ShowIcon = true;

            m_adm = adm;

            InitializeDialog();
            // Sets the general topic first; ChangeView replaces it with the tab-specific topic
            // when viewType matches a tab.
            m_helpProvider.SetHelpNavigator(this, HelpNavigator.Topic);
            m_helpProvider.SetHelpKeyword(this, "Topics\\AdvancedMath_Basic.htm");
            ChangeView(viewType);
            Cursor.Current = cursor;
        }

        /// <summary>
        /// Each tab's Tag holds its BasicViewType, and ChangeView, the BasicViewType property and
        /// the tab-change handler all cast Tag back. Any tab added here must therefore carry one.
        /// Each view is the first and only control on its tab, which Apply relies on through
        /// Controls[0].
        /// </summary>
        private void InitializeDialog()
        {
            BasicFunctionView channelView =
                new BasicFunctionView(BasicViewType.Channels);
            channelView.Dock = DockStyle.Fill;
            BasicFunctionView eventView =
                new BasicFunctionView(BasicViewType.Events);
            eventView.Dock = DockStyle.Fill;
            BasicFunctionView metricView =
                new BasicFunctionView(BasicViewType.Metrics);
            metricView.Dock = DockStyle.Fill;

            TabPage channelTab = new TabPage("Channels");
            channelTab.Tag = BasicViewType.Channels;
            channelTab.Controls.Add(channelView);
            m_functionsViewer.TabPages.Add(channelTab);

            TabPage eventTab = new TabPage("Events");
            eventTab.Tag = BasicViewType.Events;
            eventTab.Controls.Add(eventView);
            m_functionsViewer.TabPages.Add(eventTab);

            TabPage metricTab = new TabPage("Metrics");
            metricTab.Tag = BasicViewType.Metrics;
            metricTab.Controls.Add(metricView);
            m_functionsViewer.TabPages.Add(metricTab);
        }

        private void buttonCancel_Click(object sender,
            System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Applies before closing; the button also carries DialogResult.OK for callers using
        /// ShowDialog.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            Apply();
            Close();
        }

        private void buttonApply_Click(object sender, System.EventArgs e)
        {
            Apply();
        }

        /// <summary>
        /// If no tab matches, the selection and the general help topic stay as they were.
        /// </summary>
        private void ChangeView(BasicViewType viewType)
        {
            foreach (TabPage tab in m_functionsViewer.TabPages)
            {
                BasicViewType controlView = (BasicViewType)tab.Tag;
                if (controlView == viewType)
                {
                    SetHelpFile(controlView);
                    m_functionsViewer.SelectedTab = tab;
                    break;
                }
            }
        }

        /// <summary>
        /// Applies every tab, not only the visible one, in tab order. A tab whose first control is
        /// not a BasicFunctionView is skipped.
        /// </summary>
        private void Apply()
        {
            foreach (TabPage tab in m_functionsViewer.TabPages)
            {
                if (tab.Controls.Count > 0)
                {
                    BasicFunctionView view = tab.Controls[0] as BasicFunctionView;
                    if (view != null)
                    {
                        view.Apply();
                    }
                }
            }
        }

        /// <summary>
        /// Gives the view of the selected tab, so a caller can read which tab the user left open.
        /// It needs SelectedTab to be non-null.
        /// </summary>
        public BasicViewType BasicViewType
        {
            get { return (BasicViewType)m_functionsViewer.SelectedTab.Tag; }
        }

        /// <summary>
        /// A value outside the three cases leaves the current keyword unchanged.
        /// </summary>
        private void SetHelpFile(BasicViewType viewType)
        {
            switch (viewType)
            {
                case BasicViewType.Channels:
                    {
                        m_helpProvider.SetHelpKeyword(this, "Topics\\AdvancedMathEditor_Channels.htm");
                        break;
                    }
                case BasicViewType.Events:
                    {
                        m_helpProvider.SetHelpKeyword(this, "Topics\\AdvancedMathEditor_Events.htm");
                        break;
                    }
                case BasicViewType.Metrics:
                    {
                        m_helpProvider.SetHelpKeyword(this, "Topics\\AdvancedMathEditor_Metrics.htm");
                        break;
                    }
            }
        }

        /// <summary>
        /// Raising HelpRequested lets the HelpProvider open AdvancedMath.chm at the keyword for the
        /// current tab.
        /// </summary>
        private void m_buttonHelp_Click(object sender, EventArgs e)
        {
            this.OnHelpRequested(new HelpEventArgs(new Point()));
        }

        private void m_functionsViewer_SelectedIndexChanged(object sender, EventArgs e)
        {
            BasicViewType viewType = (BasicViewType)m_functionsViewer.SelectedTab.Tag;
            SetHelpFile(viewType);
        }

        /// <summary>
        /// Moves focus to the tab control first, then steps the selection with wrap-around. With
        /// three tabs, Ctrl+Shift+Tab on index 0 gives -1, which becomes 2, and Ctrl+Tab on index 2
        /// gives 3, which becomes 0.
        /// </summary>
        private void button_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.Tab)
            {
                m_functionsViewer.Focus();
                int next;
                if (e.Shift)
                {
                    next = m_functionsViewer.SelectedIndex - 1;
                }
                else
                {
                    next = m_functionsViewer.SelectedIndex + 1;
                }
                if (next < 0)
                {
                    next = m_functionsViewer.TabCount - 1;
                }
                else if (next == m_functionsViewer.TabCount)
                {
                    next = 0;
                }
                m_functionsViewer.SelectedIndex = next;
            }
        }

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

        private void InitializeComponent()
        {
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonApply = new System.Windows.Forms.Button();
            this.m_buttonHelp = new System.Windows.Forms.Button();
            this.m_functionsViewer = new System.Windows.Forms.TabControl();
            this.m_helpProvider = new System.Windows.Forms.HelpProvider();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(430, 451);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            this.buttonOK.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button_KeyDown);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(511, 451);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.buttonCancel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button_KeyDown);
            // 
            // buttonApply
            // 
            this.buttonApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApply.Location = new System.Drawing.Point(592, 451);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(75, 23);
            this.buttonApply.TabIndex = 5;
            this.buttonApply.Text = "&Apply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            this.buttonApply.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button_KeyDown);
            // 
            // m_buttonHelp
            // 
            this.m_buttonHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonHelp.Location = new System.Drawing.Point(673, 451);
            this.m_buttonHelp.Name = "m_buttonHelp";
            this.m_buttonHelp.Size = new System.Drawing.Size(75, 23);
            this.m_buttonHelp.TabIndex = 6;
            this.m_buttonHelp.Text = "Help";
            this.m_buttonHelp.UseVisualStyleBackColor = true;
            this.m_buttonHelp.Click += new System.EventHandler(this.m_buttonHelp_Click);
            this.m_buttonHelp.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button_KeyDown);
            // 
            // m_functionsViewer
            // 
            this.m_functionsViewer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_functionsViewer.Location = new System.Drawing.Point(12, 12);
            this.m_functionsViewer.MinimumSize = new System.Drawing.Size(690, 396);
            this.m_functionsViewer.Name = "m_functionsViewer";
            this.m_functionsViewer.SelectedIndex = 0;
            this.m_functionsViewer.Size = new System.Drawing.Size(736, 433);
            this.m_functionsViewer.TabIndex = 8;
            this.m_functionsViewer.SelectedIndexChanged += new System.EventHandler(this.m_functionsViewer_SelectedIndexChanged);
            // 
            // m_helpProvider
            // 
            this.m_helpProvider.HelpNamespace = "AdvancedMath.chm";
            //
            // BasicEditor
            //
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(760, 486);
            this.Controls.Add(this.m_functionsViewer);
            this.Controls.Add(this.m_buttonHelp);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(727, 520);
            this.Name = "BasicEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Vantor Advanced Math Management";
            this.ResumeLayout(false);

        }

        private ADM m_adm;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Button m_buttonHelp;
        private System.Windows.Forms.TabControl m_functionsViewer;
        private System.Windows.Forms.HelpProvider m_helpProvider;
    }
}
