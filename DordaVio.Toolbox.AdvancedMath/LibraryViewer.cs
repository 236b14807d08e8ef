/*
 * Runs a modal dialog with two tabs for managing assembly files kept in the application data
 * directory: checked "libraries", whose paths and use flags are stored in the shared settings, and
 * "dependencies", which are any other files in that directory. Adding copies the chosen file into
 * the directory and lists it, and removing deletes the file and drops its entry. Every add, remove
 * or check toggle sets a single changed flag. When OK is pressed with that flag set, the settings
 * are rebuilt from the library list and a restart is advised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DordaVio.Toolbox.AdvancedMath.Properties;

namespace DordaVio.Toolbox.AdvancedMath
{
	internal class LibraryViewer : Form
	{
		private IContainer components;

		private Button okButton;

		private Button m_addButton;

		private Button m_removeButton;

		private ListView m_libraryView;

		private PropertyGrid m_libraryProperty;

		private Label label1;

		private Label label2;

		private TabControl m_libraryViewer;

		private TabPage m_libraryTab;

		private TabPage m_depedencyTab;

		private Label label3;

		private PropertyGrid m_dependencyProperties;

		private Label label4;

		private ListView m_dependencyView;

		private Button m_removeDependencyButton;

		private Button m_addDependencyButton;

		/// <summary>
		/// Settings object shared through the manager's single instance; UpdateSettings writes the
		/// library list back into it.
		/// </summary>
		private readonly AdvancedMathManager m_advancedMathManager = AdvancedMathManager.GetSingleInstance();

		/// <summary>
		/// True once a file was copied or deleted or a check box toggled; OK only rewrites settings
		/// when it is set.
		/// </summary>
		private bool m_librariesChanged;

		public LibraryViewer()
		{
			// The wait cursor covers the directory scan and list filling, then the previous cursor
			// is restored.
			var current = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			InitializeComponent();
			PopulateDependencyView();
			PopulateLibraryView();
			Cursor.Current = current;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Reset after the form appears so flags raised while the lists were filled (adding
			// checked items can raise ItemChecked) are not mistaken for user edits.
			m_librariesChanged = false;
		}

		private void PopulateLibraryView()
		{
			// Width -2 makes the single column size itself to fit, since the header is hidden.
			m_libraryView.Columns.Add("Library", -2, HorizontalAlignment.Left);
			var libraries = m_advancedMathManager.Settings.Libraries;
			foreach (LibraryProperties item in libraries)
			{
				// The list shows only the file name; the full source path is kept in Tag and is
				// what later steps compare, delete and save.
				var fileInfo = new FileInfo(item.Source);
				var listViewItem = new ListViewItem(fileInfo.Name)
				{
					Tag = item.Source,
					Checked = item.Use
				};
				m_libraryView.Items.Add(listViewItem);
			}
			if (m_libraryView.Items.Count > 0)
			{
				m_libraryView.Items[0].Selected = true;
			}
		}

		private void PopulateDependencyView()
		{
			m_dependencyView.Columns.Add("Dependency", -2, HorizontalAlignment.Left);
			// Collects every library path so the directory scan can tell libraries from
			// dependencies.
			var librarySources = new List<string>();
			var libraries = m_advancedMathManager.Settings.Libraries;
			foreach (LibraryProperties library in libraries)
			{
				librarySources.Add(library.Source);
			}
			var files = Directory.GetFiles(ApplicationDataLocation.ApplicationDataDirectory);
			foreach (var file in files)
			{
				// Exact string comparison: a file counts as a library only if its full path
				// matches a stored Source character for character.
				if (!librarySources.Contains(file))
				{
					var fileInfo = new FileInfo(file);
					var listViewItem = new ListViewItem(fileInfo.Name)
					{
						Tag = file
					};
					m_dependencyView.Items.Add(listViewItem);
				}
			}
			if (m_dependencyView.Items.Count > 0)
			{
				m_dependencyView.Items[0].Selected = true;
			}
		}

		private void UpdateSettings()
		{
			// The settings list is rebuilt from scratch, so it ends up with exactly the items
			// shown, in the view's ascending sort order, each with its current check state.
			m_advancedMathManager.Settings.ClearLibraries();
			foreach (ListViewItem item in m_libraryView.Items)
			{
				var check = item.Checked;
				var source = item.Tag as string;
				var library = new LibraryProperties(source, check);
				m_advancedMathManager.Settings.AddLibrary(library);
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			if (m_librariesChanged)
			{
				UpdateSettings();
				MessageBox.Show("The library and/or dependency file(s) have changed, Toolbox should be restarted for these changes to take effect.", "Libraries Changed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			Close();
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void m_addButton_Click(object sender, EventArgs e)
		{
			using (var openFileDialog = new OpenFileDialog
            {
                ShowReadOnly = true,
                Filter = "Library files (*.dll)|*.dll"
			})
			{
				if (openFileDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				var fileInfo = new FileInfo(openFileDialog.FileName);
				// The directory string is concatenated with the file name without a separator, so
				// it must already end with one for the copy to land inside the directory.
				var targetPath = new StringBuilder(ApplicationDataLocation.ApplicationDataDirectory);
				targetPath.Append(fileInfo.Name);
				Assembly assembly = null;
				try
				{
					// Reflection-only loading reads the assembly's metadata without running it; on
					// failure a message is shown and assembly stays null, so nothing further
					// happens.
					assembly = Assembly.ReflectionOnlyLoadFrom(openFileDialog.FileName);
				}
				catch (FileNotFoundException)
				{
					MessageBox.Show("The library could not be loaded.", "Add Library", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				catch (FileLoadException)
				{
					MessageBox.Show("The library is not a valid assembly.", "Add Library", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				catch (BadImageFormatException)
				{
					MessageBox.Show("The library is not a valid assembly.", "Add Library", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				if (!(assembly == null))
				{
					var assemblyName = new AssemblyName(assembly.FullName);
					// The two named assemblies are refused as libraries and get the message in the
					// else branch.
					if (assemblyName != null && assemblyName.Name != "DordaVio.Toolbox" && assemblyName.Name != "DordaVio.DataAnalysis")
					{
						var add = true;
						ListViewItem removedItem = null;
						// Duplicates are detected by the target path in the data directory, not by
						// the source path the user picked.
						foreach (ListViewItem item in m_libraryView.Items)
						{
							var itemPath = item.Tag as string;
							if (itemPath != targetPath.ToString())
							{
								continue;
							}
							var question = new StringBuilder("The specified library already exists, do you want to overwrite it?");
							var dialogResult = MessageBox.Show(question.ToString(), "Replace Library File", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
							if (dialogResult == DialogResult.No)
							{
								add = false;
							}
							else
							{
								// The old entry is taken out now but kept in removedItem so it can
								// be put back if the copy below fails.
								m_libraryView.Items.Remove(item);
								removedItem = item;
							}
							break;
						}
						if (add)
						{
							var copied = false;
							// The data directory is created on demand; if creation fails,
							// directoryExists stays false and the copy is skipped.
							var directoryExists = Directory.Exists(ApplicationDataLocation.ApplicationDataDirectory);
							if (!directoryExists)
							{
								try
								{
									Directory.CreateDirectory(ApplicationDataLocation.ApplicationDataDirectory);
									directoryExists = true;
								}
								catch (IOException)
								{
								}
								catch (UnauthorizedAccessException)
								{
								}
							}
							if (directoryExists)
							{
								try
								{
									// Overwrite is true, so a confirmed replacement replaces the
									// existing file in place.
									File.Copy(openFileDialog.FileName, targetPath.ToString(), true);
									m_librariesChanged = true;
									copied = true;
								}
								catch (IOException)
								{
								}
								catch (UnauthorizedAccessException)
								{
								}
								catch (NotSupportedException)
								{
								}
							}
							if (copied)
							{
								var listViewItem = new ListViewItem(fileInfo.Name)
								{
									Tag = targetPath.ToString(),
									Checked = true,
									Selected = true
								};
								// Clearing other selections leaves the new item as the only one
								// selected, so the property grid switches to it.
								foreach (ListViewItem otherItem in m_libraryView.Items)
								{
									otherItem.Selected = false;
								}
								m_libraryView.Items.Add(listViewItem);
							}
							else
							{
								// Restores the entry removed for replacement, since its file was
								// not overwritten.
								if (removedItem != null)
								{
									m_libraryView.Items.Add(removedItem);
								}
								MessageBox.Show("This assembly could not be imported", "Add Library", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
						}
					}
					else
					{
						MessageBox.Show("This assembly can not be added as a library.", "Add Library", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
		}

		private void m_removeButton_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in m_libraryView.SelectedItems)
			{
				var removed = false;
				var path = item.Tag as string;
				// A path that no longer exists on disk counts as removed, so its stale entry is
				// simply dropped.
				if (File.Exists(path))
				{
					try
					{
						// The read-only attribute is cleared first because File.Delete fails on
						// read-only files.
						File.SetAttributes(path, FileAttributes.Normal);
						File.Delete(path);
						m_librariesChanged = true;
						removed = true;
					}
					catch (IOException)
					{
					}
					catch (NotSupportedException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
				else
				{
					removed = true;
				}
				// On failure the item stays listed and a message names the path; the loop goes on
				// with the next selected item.
				if (removed)
				{
					m_libraryView.Items.Remove(item);
					continue;
				}
				var message = new StringBuilder("File ");
				message.Append(path);
				message.Append(" could not be removed");
				MessageBox.Show(message.ToString(), "Delete Library", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void m_libraryView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Properties are shown only for a single selection; none or several clear the grid.
			if (m_libraryView.SelectedItems.Count == 1)
			{
				var libraryFileProperty = new LibraryFileProperty(m_libraryView.SelectedItems[0].Tag as string);
				m_libraryProperty.SelectedObject = libraryFileProperty;
			}
			else
			{
				m_libraryProperty.SelectedObject = null;
			}
		}

		private void m_libraryView_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			// Any check toggle counts as a change, even toggling back to the original state.
			m_librariesChanged = true;
		}

		private void m_dependencyView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_dependencyView.SelectedItems.Count == 1)
			{
				var libraryFileProperty = new LibraryFileProperty(m_dependencyView.SelectedItems[0].Tag as string);
				m_dependencyProperties.SelectedObject = libraryFileProperty;
			}
			else
			{
				m_dependencyProperties.SelectedObject = null;
			}
		}

		/// <summary>
		/// Mirrors the library add flow, but any file type is allowed, no assembly check is done,
		/// and items carry no check state since dependencies are not stored in settings.
		/// </summary>
		private void m_addDependencyButton_Click(object sender, EventArgs e)
		{
			using (var openFileDialog = new OpenFileDialog
            {
                ShowReadOnly = true,
                Filter = "Assemblies(*.dll)|*.dll|All files (*.*)|*.*"
			})
			{
				if (openFileDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				var fileInfo = new FileInfo(openFileDialog.FileName);
				var targetPath = new StringBuilder(ApplicationDataLocation.ApplicationDataDirectory);
				targetPath.Append(fileInfo.Name);
				var add = true;
				ListViewItem removedItem = null;
				// Looks for an entry with the same target path; choosing No cancels the add.
				foreach (ListViewItem item in m_dependencyView.Items)
				{
					var itemPath = item.Tag as string;
					if (itemPath != targetPath.ToString())
					{
						continue;
					}
					var question = new StringBuilder("The specified file already exists, do you want to overwrite it?");
					var dialogResult = MessageBox.Show(question.ToString(), "Replace Dependent File", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					if (dialogResult == DialogResult.No)
					{
						add = false;
					}
					else
					{
						m_dependencyView.Items.Remove(item);
						removedItem = item;
					}
					break;
				}
				// Reached only when the user declined to overwrite an existing file.
				if (!add)
				{
					MessageBox.Show("This dependent file could not be copied", "Add Library", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				var copied = false;
				var directoryExists = Directory.Exists(ApplicationDataLocation.ApplicationDataDirectory);
				if (!directoryExists)
				{
					try
					{
						Directory.CreateDirectory(ApplicationDataLocation.ApplicationDataDirectory);
						directoryExists = true;
					}
					catch (IOException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
				if (directoryExists)
				{
					try
					{
						File.Copy(openFileDialog.FileName, targetPath.ToString(), true);
						m_librariesChanged = true;
						copied = true;
					}
					catch (IOException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
					catch (NotSupportedException)
					{
					}
				}
				if (copied)
				{
					// Dependency items are identified only by their path in the data directory.
					var listViewItem = new ListViewItem(fileInfo.Name)
					{
						Tag = targetPath.ToString(),
						Selected = true
					};
					foreach (ListViewItem otherItem in m_dependencyView.Items)
					{
						otherItem.Selected = false;
					}
					m_dependencyView.Items.Add(listViewItem);
				}
				else
				{
					// Puts back the entry that was removed for replacement, because the file was
					// not copied over it.
					if (removedItem != null)
					{
						m_dependencyView.Items.Add(removedItem);
					}
					MessageBox.Show("This dependent file could not be imported", "Add Library", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		private void m_removeDependencyButton_Click(object sender, EventArgs e)
		{
			// Same delete rules as the library tab: clear read-only, delete, treat a missing file
			// as removed, and report failures.
			foreach (ListViewItem item in m_dependencyView.SelectedItems)
			{
				var removed = false;
				var path = item.Tag as string;
				if (File.Exists(path))
				{
					try
					{
						File.SetAttributes(path, FileAttributes.Normal);
						File.Delete(path);
						m_librariesChanged = true;
						removed = true;
					}
					catch (IOException)
					{
					}
					catch (NotSupportedException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
				else
				{
					removed = true;
				}
				if (removed)
				{
					m_dependencyView.Items.Remove(item);
					continue;
				}
				var message = new StringBuilder("File ");
				message.Append(path);
				message.Append(" could not be removed");
				MessageBox.Show(message.ToString(), "Delete Library", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Releases designer-created components before the base form disposes its controls.
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: only the library list has check boxes, and both lists sort ascending by
		/// name, so new items appear in sorted position rather than at the end.
		/// </summary>
		private void InitializeComponent()
		{
            this.okButton = new System.Windows.Forms.Button();
            this.m_libraryView = new System.Windows.Forms.ListView();
            this.m_libraryProperty = new System.Windows.Forms.PropertyGrid();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_libraryViewer = new System.Windows.Forms.TabControl();
            this.m_libraryTab = new System.Windows.Forms.TabPage();
            this.m_removeButton = new System.Windows.Forms.Button();
            this.m_addButton = new System.Windows.Forms.Button();
            this.m_depedencyTab = new System.Windows.Forms.TabPage();
            this.m_dependencyProperties = new System.Windows.Forms.PropertyGrid();
            this.m_dependencyView = new System.Windows.Forms.ListView();
            this.m_removeDependencyButton = new System.Windows.Forms.Button();
            this.m_addDependencyButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_libraryViewer.SuspendLayout();
            this.m_libraryTab.SuspendLayout();
            this.m_depedencyTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(445, 367);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // m_libraryView
            // 
            this.m_libraryView.CheckBoxes = true;
            this.m_libraryView.FullRowSelect = true;
            this.m_libraryView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_libraryView.HideSelection = false;
            this.m_libraryView.LabelWrap = false;
            this.m_libraryView.Location = new System.Drawing.Point(6, 19);
            this.m_libraryView.Name = "m_libraryView";
            this.m_libraryView.Size = new System.Drawing.Size(455, 148);
            this.m_libraryView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_libraryView.TabIndex = 0;
            this.m_libraryView.UseCompatibleStateImageBehavior = false;
            this.m_libraryView.View = System.Windows.Forms.View.Details;
            this.m_libraryView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.m_libraryView_ItemChecked);
            this.m_libraryView.SelectedIndexChanged += new System.EventHandler(this.m_libraryView_SelectedIndexChanged);
            // 
            // m_libraryProperty
            // 
            this.m_libraryProperty.HelpVisible = false;
            this.m_libraryProperty.Location = new System.Drawing.Point(6, 186);
            this.m_libraryProperty.Name = "m_libraryProperty";
            this.m_libraryProperty.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.m_libraryProperty.Size = new System.Drawing.Size(455, 131);
            this.m_libraryProperty.TabIndex = 1;
            this.m_libraryProperty.ToolbarVisible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(274, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Define and select the libraries used in Pi Advanced Math";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 170);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Library Properties";
            // 
            // m_libraryViewer
            // 
            this.m_libraryViewer.Controls.Add(this.m_libraryTab);
            this.m_libraryViewer.Controls.Add(this.m_depedencyTab);
            this.m_libraryViewer.Location = new System.Drawing.Point(12, 12);
            this.m_libraryViewer.Name = "m_libraryViewer";
            this.m_libraryViewer.SelectedIndex = 0;
            this.m_libraryViewer.Size = new System.Drawing.Size(508, 349);
            this.m_libraryViewer.TabIndex = 0;
            // 
            // m_libraryTab
            // 
            this.m_libraryTab.Controls.Add(this.m_libraryProperty);
            this.m_libraryTab.Controls.Add(this.m_libraryView);
            this.m_libraryTab.Controls.Add(this.label1);
            this.m_libraryTab.Controls.Add(this.m_removeButton);
            this.m_libraryTab.Controls.Add(this.m_addButton);
            this.m_libraryTab.Controls.Add(this.label2);
            this.m_libraryTab.Location = new System.Drawing.Point(4, 22);
            this.m_libraryTab.Name = "m_libraryTab";
            this.m_libraryTab.Padding = new System.Windows.Forms.Padding(3);
            this.m_libraryTab.Size = new System.Drawing.Size(500, 323);
            this.m_libraryTab.TabIndex = 0;
            this.m_libraryTab.Text = "Libraries";
            this.m_libraryTab.UseVisualStyleBackColor = true;
            // 
            // m_removeButton
            // 
            this.m_removeButton.Image = global::DordaVio.Toolbox.AdvancedMath.Properties.Resources.Remove;
            this.m_removeButton.Location = new System.Drawing.Point(467, 48);
            this.m_removeButton.Name = "m_removeButton";
            this.m_removeButton.Size = new System.Drawing.Size(27, 23);
            this.m_removeButton.TabIndex = 3;
            this.m_removeButton.UseVisualStyleBackColor = true;
            this.m_removeButton.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // m_addButton
            // 
            this.m_addButton.Image = global::DordaVio.Toolbox.AdvancedMath.Properties.Resources.Add;
            this.m_addButton.Location = new System.Drawing.Point(467, 19);
            this.m_addButton.Name = "m_addButton";
            this.m_addButton.Size = new System.Drawing.Size(27, 23);
            this.m_addButton.TabIndex = 2;
            this.m_addButton.UseVisualStyleBackColor = true;
            this.m_addButton.Click += new System.EventHandler(this.m_addButton_Click);
            // 
            // m_depedencyTab
            // 
            this.m_depedencyTab.Controls.Add(this.m_dependencyProperties);
            this.m_depedencyTab.Controls.Add(this.m_dependencyView);
            this.m_depedencyTab.Controls.Add(this.m_removeDependencyButton);
            this.m_depedencyTab.Controls.Add(this.m_addDependencyButton);
            this.m_depedencyTab.Controls.Add(this.label3);
            this.m_depedencyTab.Controls.Add(this.label4);
            this.m_depedencyTab.Location = new System.Drawing.Point(4, 22);
            this.m_depedencyTab.Name = "m_depedencyTab";
            this.m_depedencyTab.Padding = new System.Windows.Forms.Padding(3);
            this.m_depedencyTab.Size = new System.Drawing.Size(500, 323);
            this.m_depedencyTab.TabIndex = 1;
            this.m_depedencyTab.Text = "Dependencies";
            this.m_depedencyTab.UseVisualStyleBackColor = true;
            // 
            // m_dependencyProperties
            // 
            this.m_dependencyProperties.HelpVisible = false;
            this.m_dependencyProperties.Location = new System.Drawing.Point(6, 186);
            this.m_dependencyProperties.Name = "m_dependencyProperties";
            this.m_dependencyProperties.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.m_dependencyProperties.Size = new System.Drawing.Size(455, 131);
            this.m_dependencyProperties.TabIndex = 11;
            this.m_dependencyProperties.ToolbarVisible = false;
            // 
            // m_dependencyView
            // 
            this.m_dependencyView.FullRowSelect = true;
            this.m_dependencyView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_dependencyView.HideSelection = false;
            this.m_dependencyView.LabelWrap = false;
            this.m_dependencyView.Location = new System.Drawing.Point(6, 19);
            this.m_dependencyView.Name = "m_dependencyView";
            this.m_dependencyView.Size = new System.Drawing.Size(455, 148);
            this.m_dependencyView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_dependencyView.TabIndex = 10;
            this.m_dependencyView.UseCompatibleStateImageBehavior = false;
            this.m_dependencyView.View = System.Windows.Forms.View.Details;
            this.m_dependencyView.SelectedIndexChanged += new System.EventHandler(this.m_dependencyView_SelectedIndexChanged);
            // 
            // m_removeDependencyButton
            // 
            this.m_removeDependencyButton.Image = global::DordaVio.Toolbox.AdvancedMath.Properties.Resources.Remove;
            this.m_removeDependencyButton.Location = new System.Drawing.Point(467, 48);
            this.m_removeDependencyButton.Name = "m_removeDependencyButton";
            this.m_removeDependencyButton.Size = new System.Drawing.Size(27, 23);
            this.m_removeDependencyButton.TabIndex = 15;
            this.m_removeDependencyButton.UseVisualStyleBackColor = true;
            this.m_removeDependencyButton.Click += new System.EventHandler(this.m_removeDependencyButton_Click);
            // 
            // m_addDependencyButton
            // 
            this.m_addDependencyButton.Image = global::DordaVio.Toolbox.AdvancedMath.Properties.Resources.Add;
            this.m_addDependencyButton.Location = new System.Drawing.Point(467, 19);
            this.m_addDependencyButton.Name = "m_addDependencyButton";
            this.m_addDependencyButton.Size = new System.Drawing.Size(27, 23);
            this.m_addDependencyButton.TabIndex = 14;
            this.m_addDependencyButton.UseVisualStyleBackColor = true;
            this.m_addDependencyButton.Click += new System.EventHandler(this.m_addDependencyButton_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(306, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Define and select the dependencies used in Pi Advanced Math";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 170);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(118, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Dependency Properties";
            // 
            // LibraryViewer
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(532, 402);
            this.Controls.Add(this.m_libraryViewer);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LibraryViewer";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Library Viewer";
            this.m_libraryViewer.ResumeLayout(false);
            this.m_libraryTab.ResumeLayout(false);
            this.m_libraryTab.PerformLayout();
            this.m_depedencyTab.ResumeLayout(false);
            this.m_depedencyTab.PerformLayout();
            this.ResumeLayout(false);

		}

		/// <summary>
		/// Read-only view of one file handed to a PropertyGrid; DisplayName attributes set the
		/// captions shown, and the properties appear alphabetically because the grids sort that
		/// way.
		/// </summary>
		private class LibraryFileProperty
		{
			private readonly FileInfo m_fileInfo;

			private readonly FileVersionInfo m_fileVersionInfo;

			public string Name => m_fileInfo.Name;

			public string Directory => m_fileInfo.DirectoryName;

			[DisplayName("Full Name")]
			public string FullName => m_fileInfo.FullName;

			[DisplayName("Read Only")]
			public bool IsReadOnly => m_fileInfo.IsReadOnly;

			public bool Exists => m_fileInfo.Exists;

			[DisplayName("Company Name")]
			public string CompanyName
			{
				get
				{
					// Version data is only read when the file existed at construction, so a
					// missing file shows empty strings here.
					if (m_fileVersionInfo == null)
					{
						return "";
					}
					return m_fileVersionInfo.CompanyName;
				}
			}

			[DisplayName("File Version")]
			public string FileVersion
			{
				get
				{
					if (m_fileVersionInfo == null)
					{
						return "";
					}
					return m_fileVersionInfo.FileVersion;
				}
			}

			public string Comments
			{
				get
				{
					if (m_fileVersionInfo == null)
					{
						return "";
					}
					return m_fileVersionInfo.Comments;
				}
			}

			public LibraryFileProperty(string fileName)
			{
				m_fileInfo = new FileInfo(fileName);
				// FileVersionInfo is looked up only for an existing file; otherwise it stays null
				// and the version properties return empty strings.
				if (m_fileInfo.Exists)
				{
					m_fileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
				}
			}
		}
	}
}
