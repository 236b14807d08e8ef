/*
 * A standalone form that hosts the script editor control under File, Build and Help menus, with a
 * status line underneath. The constructor restores the window bounds and state saved in settings
 * and shows the compiler errors held by the shared AdvancedMathManager. Closing the form writes
 * the bounds and state back. Rebuild saves every view, reloads the manager, passes its new errors
 * to the editor and reports success or failure with a time stamp. Dirty-state events from the
 * editor mark the title with an asterisk, and closing with unsaved changes asks whether to save,
 * discard or cancel.
 */
using DordaVio.DataAnalysis;
using DordaVio.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
	/// <summary>
	/// Advanced Math Editor standalone form implementation
	/// </summary>
	internal class AdvancedMathEditor : Form
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public AdvancedMathEditor()
		{
			Cursor previousCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			// InitializeComponent must come before UpdateApplicationTitle, because the title
			// checks m_scriptEditor, which InitializeComponent creates.
			InitializeComponent();
			UpdateApplicationTitle();

			// set the editor icon
			Icon = new Icon(GetType(), "script C#.ico");
			// This overrides the ShowIcon = false set in InitializeComponent.
			ShowIcon = true;

			// set form size
			try
			{
				// If IsScreenPositionValid rejects the saved rectangle, only X is moved to the
				// left edge of the primary working area. Y, width and height are kept as saved.
				Rectangle formSize = Properties.Settings.Default.ScriptEditorFormDimensions;

				// if the form doesnt fit on the screen then reset it to the left corner
				if (!FormUtils.IsScreenPositionValid(formSize))
				{
					formSize.X = Screen.PrimaryScreen.WorkingArea.Left;
				}
				WindowState = Properties.Settings.Default.ScriptEditorFormState;
				// Manual placement is needed for DesktopBounds to take effect instead of the
				// designer's CenterParent start position.
				StartPosition = FormStartPosition.Manual;
				DesktopBounds = formSize;
				Refresh();
			}
			catch (NullReferenceException)
			{
				// mono compatible - there is a bug that causes this exception but doesnt cause harm to the application.
			}

			// initial script editor setup
			if (m_scriptEditor != null)
			{
				m_scriptEditor.InitialCsControlSetup();
			}

			// setup help
			m_helpProvider.SetHelpNavigator(this, HelpNavigator.Topic);
			// The topic is looked up in the help file set as HelpNamespace in InitializeComponent.
			// Both F1 and the Help menu open it.
			m_helpProvider.SetHelpKeyword(this, "Topics\\AdvancedMathEditor_Scripts.htm");

			// get the advanced math manager
			AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();
			// Errors left from the manager's last build are shown as soon as the editor opens,
			// before any rebuild.
			m_scriptEditor.UpdateCompilerErrors(manager.CompilerErrors);

			// restore cursor
			Cursor.Current = previousCursor;
		}

		#endregion

		#region Methods

		/// <summary>
		/// <para>Raises the <see cref="Form.Closing"/> event.</para>
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// save the form size
			Properties.Settings.Default.ScriptEditorFormState = WindowState;
			// The state is saved first and then reset to Normal, so that Bounds records the
			// restored size. For example, a maximized window saves Maximized plus its normal
			// rectangle, and the constructor later applies both.
			WindowState = FormWindowState.Normal;
			Properties.Settings.Default.ScriptEditorFormDimensions = Bounds;
			Properties.Settings.Default.Save();

			base.OnClosing(e);
		}

		/// <summary>
		/// <para>File|Save menu event handler</para>
		/// </summary>
		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (m_scriptEditor != null)
			{
				m_scriptEditor.Save();
			}
		}

		/// <summary>
		/// <para>File|Save All menu event handler</para>
		/// </summary>
		private void saveAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveAllViews();
		}

		/// <summary>
		/// <para>Calls whenever saveAllToolStripMenuItem is pressed.</para>
		/// </summary>
		private void SaveAllViews()
		{
			if (m_scriptEditor != null)
			{
				m_scriptEditor.SaveAll();
			}
		}

		/// <summary>
		/// <para>File|Exit menu event handler</para>
		/// </summary>
		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// <para>Build|Rebuild menu event handler</para>
		/// </summary>
		private void rebuildToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (m_scriptEditor != null)
			{
				m_currentStatus.Text = "Build started";
				// Saving comes before Reload, so the rebuild runs only after every open view has
				// been written.
				SaveAllViews();
				AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();
				manager.Reload();
				m_scriptEditor.UpdateCompilerErrors(manager.CompilerErrors);
				// HasErrors decides which status message is shown, and the current local time is
				// appended in long time format.
				if (manager.CompilerErrors.HasErrors)
				{
					m_currentStatus.Text = String.Format("Build failed @ {0}", DateTime.Now.ToLongTimeString());
				}
				else
				{
					m_currentStatus.Text = String.Format("Build succeeded @ {0}", DateTime.Now.ToLongTimeString());
				}
			}
		}

		/// <summary>
		/// <para>Handles the form closing event.</para>
		/// </summary>
		/// <param name="e">Parameters relevant to the event.</param>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Choosing Yes saves and then closes, and No closes without saving. Only Cancel sets
			// e.Cancel, which keeps the form open.
			if (m_scriptEditor != null && m_scriptEditor.IsDirty())
			{
				DialogResult result = MessageBox.Show("Save changes before closing?", "Contoso Advanced Math Script Editor", MessageBoxButtons.YesNoCancel);
				if (result == DialogResult.Yes)
				{
					SaveAllViews();
				}
				else if (result == DialogResult.Cancel)
				{
					e.Cancel = true;
				}
			}
		}
		
		/// <summary>
		/// <para>Handles the form dirty changed event.</para>
		/// </summary>
		/// <param name="sender">Sender object (descriptor).</param>
		/// <param name="e">Event arguments</param>
		private void m_scriptEditor_EditorDirtyStateChanged(object sender, EventArgs e)
		{
			UpdateApplicationTitle();
		}

		/// <summary>
		/// <para>Updates the application title with a * or not, depending on the dirty state of the tab with focus.</para>
		/// </summary>
		private void UpdateApplicationTitle()
		{
			// The title is reset to its base text before the asterisk is added, so repeated dirty
			// events never stack asterisks.
			Text = "Contoso Advanced Math Script Editor";
			if (m_scriptEditor != null && m_scriptEditor.IsDirty())
			{
				StringBuilder sb = new StringBuilder(Text);
				sb.Append("*");
				Text = sb.ToString();
			}
		}

		/// <summary>
		/// <para>Insert a new folder in the Advanced Math Channels</para>
		/// </summary>
		private void addFolderToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (m_scriptEditor != null)
			{
				m_scriptEditor.AddFolder();
			}
		}

		/// <summary>
		/// <para>Insert a new file in the Advanced Math Channels</para>
		/// </summary>
		private void addFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (m_scriptEditor != null)
			{
				m_scriptEditor.AddFile();
			}
		}

		/// <summary>
		/// <para>Enables the add menu items when the menu bar is activated</para>
		/// </summary>
		private void m_menuBar_MenuActivate(object sender, EventArgs e)
		{
			// Both flags default to false, so the New items stay disabled when there is no editor.
			bool fileEnableFlag = false;
			bool folderEnableFlag = false;
			if (m_scriptEditor != null)
			{
				fileEnableFlag = m_scriptEditor.CanAddFile();
				folderEnableFlag = m_scriptEditor.CanAddFolder();
			}
			// Enablement is recomputed each time the menu bar is activated, so it follows the
			// editor's current state.
			addFileToolStripMenuItem.Enabled = fileEnableFlag;
			addFolderToolStripMenuItem.Enabled = folderEnableFlag;
		}

		private void editorHelpToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Raising HelpRequested lets the HelpProvider open the topic set in the constructor,
			// just as F1 does. The Point passed is empty.
			OnHelpRequested(new HelpEventArgs(new Point()));
		}

		/// <summary>
		/// <para>Releases the components of the form.</para>
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Designer

		/// <summary>
		/// The script editor is anchored on all four sides, so it fills the space between the menu
		/// bar and the status strip when the form is resized.
		/// </summary>
		private void InitializeComponent()
		{
			fileToolStripMenuItem = new ToolStripMenuItem();
			addToolStripMenuItem = new ToolStripMenuItem();
			addFileToolStripMenuItem = new ToolStripMenuItem();
			addFolderToolStripMenuItem = new ToolStripMenuItem();
			saveToolStripMenuItem = new ToolStripMenuItem();
			saveAllToolStripMenuItem = new ToolStripMenuItem();
			exitToolStripMenuItem = new ToolStripMenuItem();
			buildToolStripMenuItem = new ToolStripMenuItem();
			rebuildToolStripMenuItem = new ToolStripMenuItem();
			helpToolStripMenuItem = new ToolStripMenuItem();
			editorHelpToolStripMenuItem = new ToolStripMenuItem();
			m_menuBar = new MenuStrip();
			m_statusStrip = new StatusStrip();
			m_currentStatus = new ToolStripStatusLabel();
			m_scriptEditor = new ScriptEditor();
			m_helpProvider = new HelpProvider();
			m_menuBar.SuspendLayout();
			m_statusStrip.SuspendLayout();
			SuspendLayout();
			// 
			// fileToolStripMenuItem
			// 
			fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { addToolStripMenuItem, saveToolStripMenuItem, saveAllToolStripMenuItem, exitToolStripMenuItem });
			fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			fileToolStripMenuItem.Size = new Size(35, 20);
			fileToolStripMenuItem.Text = "&File";
			// 
			// addToolStripMenuItem
			// 
			addToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { addFileToolStripMenuItem, addFolderToolStripMenuItem });
			addToolStripMenuItem.Name = "addToolStripMenuItem";
			addToolStripMenuItem.Size = new Size(233, 22);
			addToolStripMenuItem.Text = "&New";
			// 
			// addFileToolStripMenuItem
			// 
			addFileToolStripMenuItem.Name = "addFileToolStripMenuItem";
			addFileToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.N;
			addFileToolStripMenuItem.Size = new Size(155, 22);
			addFileToolStripMenuItem.Text = "&File";
			addFileToolStripMenuItem.Click += new EventHandler(addFileToolStripMenuItem_Click);
			// 
			// addFolderToolStripMenuItem
			// 
			addFolderToolStripMenuItem.Name = "addFolderToolStripMenuItem";
			addFolderToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.O;
			addFolderToolStripMenuItem.Size = new Size(155, 22);
			addFolderToolStripMenuItem.Text = "F&older";
			addFolderToolStripMenuItem.Click += new EventHandler(addFolderToolStripMenuItem_Click);
			// 
			// saveToolStripMenuItem
			// 
			saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			saveToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.S;
			saveToolStripMenuItem.Size = new Size(233, 22);
			saveToolStripMenuItem.Text = "&Save";
			saveToolStripMenuItem.Click += new EventHandler(saveToolStripMenuItem_Click);
			// 
			// saveAllToolStripMenuItem
			// 
			saveAllToolStripMenuItem.Name = "saveAllToolStripMenuItem";
			saveAllToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.Shift | Keys.S;
			saveAllToolStripMenuItem.Size = new Size(233, 22);
			saveAllToolStripMenuItem.Text = "Save A&ll";
			saveAllToolStripMenuItem.Click += new EventHandler(saveAllToolStripMenuItem_Click);
			// 
			// exitToolStripMenuItem
			// 
			exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			exitToolStripMenuItem.Size = new Size(233, 22);
			exitToolStripMenuItem.Text = "&Close and Return to Contoso Toolbox";
			exitToolStripMenuItem.Click += new EventHandler(exitToolStripMenuItem_Click);
			// 
			// buildToolStripMenuItem
			// 
			buildToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { rebuildToolStripMenuItem });
			buildToolStripMenuItem.Name = "buildToolStripMenuItem";
			buildToolStripMenuItem.Size = new Size(41, 20);
			buildToolStripMenuItem.Text = "&Build";
			// 
			// rebuildToolStripMenuItem
			// 
			rebuildToolStripMenuItem.Name = "rebuildToolStripMenuItem";
			rebuildToolStripMenuItem.ShortcutKeys = Keys.F5;
			rebuildToolStripMenuItem.Size = new Size(152, 22);
			rebuildToolStripMenuItem.Text = "&Rebuild";
			rebuildToolStripMenuItem.Click += new EventHandler(rebuildToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { editorHelpToolStripMenuItem });
			helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			helpToolStripMenuItem.Size = new Size(40, 20);
			helpToolStripMenuItem.Text = "&Help";
			// 
			// editorHelpToolStripMenuItem
			// 
			editorHelpToolStripMenuItem.Name = "editorHelpToolStripMenuItem";
			editorHelpToolStripMenuItem.Size = new Size(207, 22);
			editorHelpToolStripMenuItem.Text = "Contoso Advanced Math &Help...";
			editorHelpToolStripMenuItem.Click += new EventHandler(editorHelpToolStripMenuItem_Click);
			// 
			// m_menuBar
			// 
			m_menuBar.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, buildToolStripMenuItem, helpToolStripMenuItem });
			m_menuBar.Location = new Point(0, 0);
			m_menuBar.Name = "m_menuBar";
			m_menuBar.RenderMode = ToolStripRenderMode.System;
			m_menuBar.Size = new Size(898, 24);
			m_menuBar.TabIndex = 0;
			m_menuBar.Text = "m_menuBar";
			m_menuBar.MenuActivate += new EventHandler(m_menuBar_MenuActivate);
			// 
			// m_statusStrip
			// 
			m_statusStrip.Items.AddRange(new ToolStripItem[] { m_currentStatus });
			m_statusStrip.Location = new Point(0, 607);
			m_statusStrip.Name = "m_statusStrip";
			m_statusStrip.Size = new Size(898, 22);
			m_statusStrip.TabIndex = 1;
			m_statusStrip.Text = "statusStrip1";
			// 
			// m_currentStatus
			// 
			m_currentStatus.Name = "m_currentStatus";
			m_currentStatus.Size = new Size(0, 17);
			// 
			// m_scriptEditor
			// 
			m_scriptEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_scriptEditor.Location = new Point(0, 24);
			m_scriptEditor.Name = "m_scriptEditor";
			m_scriptEditor.Size = new Size(898, 581);
			m_scriptEditor.TabIndex = 2;
			m_scriptEditor.EditorDirtyStateChanged += new EventHandler(m_scriptEditor_EditorDirtyStateChanged);
			// 
			// m_helpProvider
			// 
			m_helpProvider.HelpNamespace = "AdvancedMath.chm";
			// 
			// AdvancedMathEditor
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(898, 629);
			Controls.Add(m_menuBar);
			Controls.Add(m_statusStrip);
			Controls.Add(m_scriptEditor);
			MainMenuStrip = m_menuBar;
			MinimizeBox = false;
			Name = "AdvancedMathEditor";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Contoso Advanced Math Editor";
			m_menuBar.ResumeLayout(false);
			m_menuBar.PerformLayout();
			m_statusStrip.ResumeLayout(false);
			m_statusStrip.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		#region Private data members

		private IContainer components;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem saveToolStripMenuItem;
		private ToolStripMenuItem saveAllToolStripMenuItem;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem buildToolStripMenuItem;
		private ToolStripMenuItem rebuildToolStripMenuItem;
		private ToolStripMenuItem helpToolStripMenuItem;
		private ToolStripMenuItem editorHelpToolStripMenuItem;
		private MenuStrip m_menuBar;
		private StatusStrip m_statusStrip;
		/// <summary>
		/// Every File and Build command is passed on to this control, and each handler checks it
		/// for null first.
		/// </summary>
		private ScriptEditor m_scriptEditor;
		private ToolStripStatusLabel m_currentStatus;
		private ToolStripMenuItem addToolStripMenuItem;
		private ToolStripMenuItem addFolderToolStripMenuItem;
		private ToolStripMenuItem addFileToolStripMenuItem;
		private HelpProvider m_helpProvider;

		#endregion
	}
}
