/*
 * A wizard page that lists only the import entries marked as duplicates and lets the user choose,
 * for each one, whether to rename, overwrite or skip it. Assigning AdvancedMathDescriptions
 * rebuilds the grid and stores each ImportHelper in its row's Tag. Edits to the grid are written
 * back to that helper in CellValueChanged. The dirty-state handler commits combo box picks at
 * once, so an action change takes effect without leaving the cell. IsDisplayed makes the page
 * appear only when there is at least one duplicate row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
	internal class AdvancedMathDuplicatePage : UserControl, IToolboxWizardPage
	{
		#region Constructors

		/// <summary>
		/// <para>Create a new AdvancedMathDuplicatePage.</para>
		/// <para>Configure here the constructor and layout of the duplicates table.</para>
		/// </summary>
		/// <param name="label">The label for the list of duplicates.</param>
		public AdvancedMathDuplicatePage(string label)
		{
			// InitializeComponent must run first because it creates m_label and
			// m_duplicateSelection, which the lines below use.
			InitializeComponent();

			m_label.Text = label;

			DataGridViewTextBoxColumn colAMCName = new DataGridViewTextBoxColumn();
			colAMCName.Name = "Original Name";
			colAMCName.ReadOnly = true;
			colAMCName.SortMode = DataGridViewColumnSortMode.NotSortable;

			DataGridViewComboBoxColumn colImportAction = new DataGridViewComboBoxColumn();
			colImportAction.Name = "Action";

			DataGridViewTextBoxColumn colRenameAs = new DataGridViewTextBoxColumn();
			colRenameAs.Name = "New Name";
			colRenameAs.SortMode = DataGridViewColumnSortMode.NotSortable;

			// The order in which columns are added fixes their indices: 0 is the original name, 1
			// the action and 2 the new name. The event handlers look cells up by these indices, so
			// reordering the columns breaks them.
			m_duplicateSelection.Columns.Add(colAMCName);
			m_duplicateSelection.Columns.Add(colImportAction);
			m_duplicateSelection.Columns.Add(colRenameAs);

			// With the dirty-state handler in place, a combo box pick fires CellValueChanged
			// immediately instead of waiting until the cell loses focus.
			m_duplicateSelection.CurrentCellDirtyStateChanged += new EventHandler(m_duplicateSelection_CurrentCellDirtyStateChanged);
			m_duplicateSelection.CellValueChanged += new DataGridViewCellEventHandler(m_duplicateSelection_CellValueChanged);
		}

		#endregion

		#region Properties

		/// <summary>
		/// <para>Sets the list of descriptions and their actions for the user to decide on.</para>
		/// </summary>
		public List<ImportHelper> AdvancedMathDescriptions
		{
			set
			{
				// Clearing first means a second assignment replaces the rows instead of adding to
				// them. Entries that are not duplicates get no row, so an input with no duplicates
				// leaves the grid empty and IsDisplayed returns false.
				m_duplicateSelection.Rows.Clear();
				foreach (ImportHelper importHelper in value)
				{
					if (importHelper.IsDuplicate)
					{
						DataGridViewRow row = new DataGridViewRow();
						// The Tag is how the handlers find the helper to update, so the user's
						// choices change the caller's ImportHelper objects directly.
						row.Tag = importHelper;
						DataGridViewTextBoxCell cellName = new DataGridViewTextBoxCell();
						cellName.Value = importHelper.MathDescription.Name;
						row.Cells.Add(cellName);

						DataGridViewComboBoxCell cellAction = new DataGridViewComboBoxCell();
						cellAction.Items.Add(ImportActionConverter.EnumToString(ImportAction.Rename));
						cellAction.Items.Add(ImportActionConverter.EnumToString(ImportAction.Overwrite));
						cellAction.Items.Add(ImportActionConverter.EnumToString(ImportAction.DoNotImport));
						// The cell stores display strings. Its Value must equal one of the three
						// items added above, and the handler turns it back into an enum with
						// StringToEnum.
						cellAction.Value = ImportActionConverter.EnumToString(importHelper.Action);
						row.Cells.Add(cellAction);

						DataGridViewTextBoxCell cellRename = new DataGridViewTextBoxCell();
						cellRename.Value = importHelper.NewName;
						row.Cells.Add(cellRename);

						m_duplicateSelection.Rows.Add(row);
					}
				}
			}
		}

		#endregion

		#region IToolboxWizardPage Members

		public void SetActive()
		{
			// nothing to do
		}

		public bool IsDisplayed()
		{
			return m_duplicateSelection.Rows.Count > 0;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// <para>Dynamically update the new name column to match the import action.</para>
		/// <para>Update the import helper for each selection.</para>
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The data associated with the event.</param>
		private void m_duplicateSelection_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// A RowIndex of -1 is the header row, which has no helper to update.
			if (e.RowIndex > -1)
			{
				if (e.ColumnIndex == 1)
				{
					ImportHelper importHelper = m_duplicateSelection.Rows[e.RowIndex].Tag as ImportHelper;

					string cellValue = m_duplicateSelection.Rows[e.RowIndex].Cells[1].Value.ToString();

					if (cellValue == ImportActionConverter.EnumToString(ImportAction.Overwrite) ||
						cellValue == ImportActionConverter.EnumToString(ImportAction.DoNotImport))
					{
						// Setting this value raises CellValueChanged for column 2. That branch
						// acts only when the action is Rename, so the blank is not written into
						// NewName and the earlier rename survives.
						m_duplicateSelection.Rows[e.RowIndex].Cells[2].Value = String.Empty;
						m_duplicateSelection.Rows[e.RowIndex].Cells[2].ReadOnly = true;
					}
					else
					{
						m_duplicateSelection.Rows[e.RowIndex].Cells[2].ReadOnly = false;
						// When the user switches back to Rename, the cell is unlocked and refilled
						// from the helper's stored NewName.
						m_duplicateSelection.Rows[e.RowIndex].Cells[2].Value = importHelper.NewName;
					}

					if (importHelper != null)
					{
						importHelper.Action = ImportActionConverter.StringToEnum(cellValue);
					}
				}
				else if (e.ColumnIndex == 2)
				{
					// A new name is accepted only while the action is Rename. It must be non-null,
					// not DBNull, and different from the original name. For example, typing the
					// original name "Speed" again puts the helper's previous NewName back into the
					// cell.
					string cellValue = m_duplicateSelection.Rows[e.RowIndex].Cells[1].Value.ToString();
					if (cellValue == ImportActionConverter.EnumToString(ImportAction.Rename))
					{
						ImportHelper importHelper = m_duplicateSelection.Rows[e.RowIndex].Tag as ImportHelper;

						// do not allow a missing or unchanged 'rename as'
						object newName = m_duplicateSelection.Rows[e.RowIndex].Cells[2].Value;
						if (importHelper != null)
						{
							if (newName != null && !Convert.IsDBNull(newName) && importHelper.MathDescription.Name != newName.ToString())
							{
								importHelper.NewName = newName.ToString();
							}
							else
							{
								// reset the rename as cell to the current rename
								m_duplicateSelection.Rows[e.RowIndex].Cells[2].Value = importHelper.NewName;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// <para>Update the event handler to detect combo box changes ASAP rather than on a CellValueChanged event.</para>
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The data associated with the event.</param>
		private void m_duplicateSelection_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			// Only the action column is committed early. Text columns keep the normal
			// commit-on-leave behaviour.
			if (m_duplicateSelection.CurrentCell.ColumnIndex == 1)
			{
				m_duplicateSelection.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}
		}

		#endregion

		#region Designer

		/// <summary>
		/// <para>Releases the components of the page.</para>
		/// </summary>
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
			m_label = new Label();
			m_duplicateSelection = new DataGridView();
			((ISupportInitialize)m_duplicateSelection).BeginInit();
			SuspendLayout();
			// 
			// m_label
			// 
			m_label.AutoSize = true;
			m_label.Location = new Point(37, 16);
			m_label.Name = "m_label";
			m_label.Size = new Size(354, 13);
			m_label.TabIndex = 1;
			m_label.Text = "Use the list below to resolve duplicate Advanced Math Channels to import";
			// 
			// m_duplicateSelection
			// 
			m_duplicateSelection.AllowUserToAddRows = false;
			m_duplicateSelection.AllowUserToDeleteRows = false;
			m_duplicateSelection.AllowUserToResizeRows = false;
			m_duplicateSelection.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			m_duplicateSelection.BackgroundColor = Color.White;
			m_duplicateSelection.BorderStyle = BorderStyle.None;
			m_duplicateSelection.CellBorderStyle = DataGridViewCellBorderStyle.None;
			m_duplicateSelection.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			m_duplicateSelection.Location = new Point(55, 48);
			m_duplicateSelection.MultiSelect = false;
			m_duplicateSelection.Name = "m_duplicateSelection";
			m_duplicateSelection.RowHeadersVisible = false;
			m_duplicateSelection.ScrollBars = ScrollBars.Vertical;
			m_duplicateSelection.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			m_duplicateSelection.ShowEditingIcon = false;
			m_duplicateSelection.ShowRowErrors = false;
			m_duplicateSelection.Size = new Size(391, 183);
			m_duplicateSelection.TabIndex = 2;
			// 
			// AdvancedMathDuplicatePage
			// 
			AutoScaleMode = AutoScaleMode.Inherit;
			Controls.Add(m_duplicateSelection);
			Controls.Add(m_label);
			Name = "AdvancedMathDuplicatePage";
			Size = new Size(501, 258);
			((ISupportInitialize)m_duplicateSelection).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		#region Private data members

		private IContainer components;
		private Label m_label;
		/// <summary>
		/// This grid's row Tags hold the ImportHelper that each row edits.
		/// </summary>
		private DataGridView m_duplicateSelection;

		#endregion
	}
}
