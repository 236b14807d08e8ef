/*
 * A fixed-size dialog that lets the user pick a start and an end event name from the keys of a
 * hashtable, each shown in its own sorted drop-down list. The constructor fills both lists and
 * preselects the given names where they match exactly. OK copies the chosen texts into StartEvent
 * and EndEvent, while Cancel keeps the values passed in.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
    internal class EventPairSelection : System.Windows.Forms.Form
    {
        private string m_start;
        private string m_end;
        private System.Windows.Forms.Label m_startEventLabel;
        private System.Windows.Forms.ComboBox m_startEvent;
        private System.Windows.Forms.ComboBox m_endEvent;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Label m_endEventLabel;

        public EventPairSelection( Hashtable events, string start, string end )
        {
            InitializeComponent();

            m_start = start;
            m_end = end;

            // Each key must be a string, or the cast throws. Both lists receive the same names.
            System.Collections.IEnumerator eventName = events.Keys.GetEnumerator();
            while ( eventName.MoveNext() )
            {
                string currentParamaterName = ( string ) eventName.Current;
                m_startEvent.Items.Add( currentParamaterName );
                m_endEvent.Items.Add( currentParamaterName );
            }

            // A name with no exact match leaves that list unselected, so OK would then return its
            // empty text.
            int index = m_startEvent.FindStringExact( start );
            if ( index >= 0 )
                m_startEvent.SelectedIndex = index;

            index = m_endEvent.FindStringExact( end );
            if ( index >= 0 )
                m_endEvent.SelectedIndex = index;
        }

        public string StartEvent
        {
            get { return m_start; }
        }

        public string EndEvent
        {
            get { return m_end; }
        }

        private void InitializeComponent()
        {
            this.m_startEventLabel = new System.Windows.Forms.Label();
            this.m_startEvent = new System.Windows.Forms.ComboBox();
            this.m_endEvent = new System.Windows.Forms.ComboBox();
            this.m_endEventLabel = new System.Windows.Forms.Label();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_startEventLabel
            // 
            this.m_startEventLabel.Location = new System.Drawing.Point( 8, 16 );
            this.m_startEventLabel.Name = "m_startEventLabel";
            this.m_startEventLabel.Size = new System.Drawing.Size( 64, 21 );
            this.m_startEventLabel.TabIndex = 0;
            this.m_startEventLabel.Text = "Start Event";
            this.m_startEventLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_startEvent
            // 
            this.m_startEvent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_startEvent.Location = new System.Drawing.Point( 72, 16 );
            this.m_startEvent.Name = "m_startEvent";
            this.m_startEvent.Size = new System.Drawing.Size( 368, 21 );
            this.m_startEvent.Sorted = true;
            this.m_startEvent.TabIndex = 1;
            // 
            // m_endEvent
            // 
            this.m_endEvent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_endEvent.Location = new System.Drawing.Point( 72, 48 );
            this.m_endEvent.Name = "m_endEvent";
            this.m_endEvent.Size = new System.Drawing.Size( 368, 21 );
            this.m_endEvent.Sorted = true;
            this.m_endEvent.TabIndex = 3;
            // 
            // m_endEventLabel
            // 
            this.m_endEventLabel.Location = new System.Drawing.Point( 8, 48 );
            this.m_endEventLabel.Name = "m_endEventLabel";
            this.m_endEventLabel.Size = new System.Drawing.Size( 56, 21 );
            this.m_endEventLabel.TabIndex = 2;
            this.m_endEventLabel.Text = "End Event";
            this.m_endEventLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = ( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right) );
            this.m_okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_okButton.Location = new System.Drawing.Point( 288, 80 );
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size( 72, 23 );
            this.m_okButton.TabIndex = 5;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = ( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right) );
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_cancelButton.Location = new System.Drawing.Point( 368, 80 );
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size( 72, 23 );
            this.m_cancelButton.TabIndex = 4;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // EventPairSelection
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.ClientSize = new System.Drawing.Size( 450, 110 );
            this.Controls.Add( this.m_okButton );
            this.Controls.Add( this.m_cancelButton );
            this.Controls.Add( this.m_endEvent );
            this.Controls.Add( this.m_endEventLabel );
            this.Controls.Add( this.m_startEvent );
            this.Controls.Add( this.m_startEventLabel );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventPairSelection";
            this.Text = "Select Events";
            this.ResumeLayout( false );

        }

        private void m_okButton_Click( object sender, EventArgs e )
        {
            m_start = m_startEvent.Text;
            m_end = m_endEvent.Text;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void m_cancelButton_Click( object sender, EventArgs e )
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
