/*
 * Hosts a tabbed C# script editor beside a folder tree and a compiler-error grid, and keeps the
 * list of open files and the active one in the shared AdvancedMathManager settings. On
 * construction it reopens every file listed in Settings.OpenFiles, then subscribes to tab
 * selection so the active flag follows the selected tab. Files reach the tabs from folder-tree
 * events and from double-clicks on error rows. Each tab stores its full path in Tag and its
 * CsControl in Control. Edits and saves recompute a trailing "*" on the tab title and raise
 * EditorDirtyStateChanged when that marker flips; closing or removing a tab raises it every time.
 */
using Crownwood.DotNetMagic.Controls;
using DordaVio.Forms;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;
using TabControl = Crownwood.DotNetMagic.Controls.TabControl;
using TabPage = Crownwood.DotNetMagic.Controls.TabPage;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal partial class ScriptEditor : UserControl
    {
        /// <summary>
        /// Settings from this shared instance are read and written directly: OpenFiles maps each
        /// open path to whether its tab is the selected one, and Libraries supplies extra
        /// assemblies for every editor.
        /// </summary>
        private AdvancedMathManager m_advancedMathManger = AdvancedMathManager.GetSingleInstance();
        private Icon m_warningIcon = null;
        private Icon m_errorIcon = null;
        /// <summary>
        /// Shown on tabs whose file is read-only; built in the constructor from an embedded bitmap.
        /// </summary>
        private Icon m_lockIcon = null;

        /// <summary>
        /// Raised when a tab's dirty marker flips, once per Save or SaveAll if any marker flipped,
        /// and whenever a tab is closed or removed.
        /// </summary>
        public event EventHandler EditorDirtyStateChanged;

        #region "Public Interface"

        public ScriptEditor()
        : base()
        {
            InitializeComponent();

            m_csControlTabs.ShowDropSelect = true;


            // Magenta pixels in the embedded bitmap become transparent before the bitmap is turned
            // into the read-only tab icon.
            Bitmap bmpLock = new Bitmap(this.GetType(), "smallLock.bmp");
            bmpLock.MakeTransparent(Color.Magenta);
            m_lockIcon = Icon.FromHandle(bmpLock.GetHicon());
            m_warningIcon = SystemIcons.Warning;
            m_errorIcon = SystemIcons.Error;

            // Runs after the icons are created, because reopening a read-only file assigns the
            // lock icon to its tab.
            InititalizeTabs();
        }

        private void InititalizeTabs()
        {
            // Each stored path is reopened with its stored flag as the tab's Selected value.
            // RememberFile finds every key already present, so the dictionary is not changed while
            // it is being enumerated. Paths that no longer exist are skipped but stay in the
            // settings.
            foreach (KeyValuePair<string, bool> openFile in m_advancedMathManger.Settings.OpenFiles)
            {
                OpenCSharpFile(openFile.Key, openFile.Value);
            }

            // Subscribed only after the reopen loop, so tabs added there do not run this handler
            // and rewrite the stored flags.
            m_csControlTabs.SelectionChanged += new SelectTabHandler(m_csControlTabs_SelectionChanged);
        }


        /// <summary>
        /// Writes only the selected tab, then raises the event if saving removed its '*'.
        /// </summary>
        public void Save()
        {
            TabPage currentTab = m_csControlTabs.SelectedTab;
            if (currentTab != null)
            {
                SaveFile(currentTab);

                if (UpdateDirtyState(currentTab))
                {
                    OnEditorDirty(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Saves every tab but raises EditorDirtyStateChanged at most once, after the loop, if any
        /// tab's marker changed.
        /// </summary>
        public void SaveAll()
        {
            bool dirtyStateChanged = false;
            foreach (TabPage tab in m_csControlTabs.TabPages)
            {
                SaveFile(tab);

                if (UpdateDirtyState(tab))
                {
                    dirtyStateChanged = true;
                }
            }

            if (dirtyStateChanged)
            {
                OnEditorDirty(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds a throwaway editor and registers the fixed and library assemblies on it; the
        /// control is not kept afterwards.
        /// </summary>
        public void InitialCsControlSetup()
        {
            CsControl emptyTemplate = new CsControl();
            RegisterAssemblies(emptyTemplate);
        }

        #region Save Management

        /// <summary>
        /// Writes the editor text to the path in the tab's Tag, but only if that file still exists,
        /// so a missing file is not recreated. Access, I/O and security failures return early and
        /// leave the editor dirty. Only a successful write calls MarkClean.
        /// </summary>
        private void SaveFile(TabPage tab)
        {
            if (tab != null)
            {
                string fileName = (string)tab.Tag;
                if (File.Exists(fileName))
                {
                    try
                    {
                        System.IO.File.WriteAllText(fileName, ((CsControl)tab.Control).EditorText);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return;
                    }
                    catch (IOException)
                    {
                        return;
                    }
                    catch (SecurityException)
                    {
                        return;
                    }

                    CsControl csControl = tab.Control as CsControl;
                    if (csControl != null)
                    {
                        csControl.MarkClean();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any tab's CsControl reports unsaved changes, and false when no
        /// tabs are open.
        /// </summary>
        public bool IsDirty()
        {
            bool isDirty = false;

            foreach (TabPage tab in m_csControlTabs.TabPages)
            {
                CsControl csControl = tab.Control as CsControl;
                if ((csControl != null) && (csControl.IsDirty()))
                {
                    isDirty = true;
                    break;
                }
            }

            return isDirty;
        }

        #endregion
        #region Error Management

        /// <summary>
        /// Replaces the grid contents with one row per compiler diagnostic; null just clears the
        /// grid. Each row keeps its CompilerError in Tag for the double-click handler.
        /// </summary>
        public void UpdateCompilerErrors(CompilerErrorCollection compilerErrors)
        {
            m_buildErrorsGrid.Rows.Clear();

            if (compilerErrors != null)
            {
                foreach (CompilerError error in compilerErrors)
                {
                    int index = m_buildErrorsGrid.Rows.Add();
                    DataGridViewRow newRow = m_buildErrorsGrid.Rows[index];
                    DataGridViewImageCell severityCell = newRow.Cells[m_severityColumn.Index] as DataGridViewImageCell;
                    severityCell.Value = error.IsWarning ? m_warningIcon : m_errorIcon;

                    // Read after Add, so the count is this row's 1-based position: the third error
                    // gets 3. This records the compiler's order for the Default Order column.
                    newRow.Cells[m_defaultOrderColumn.Index].Value = m_buildErrorsGrid.Rows.Count;
                    newRow.Cells[m_sourceColumn.Index].Value = error.FileName;
                    newRow.Cells[m_messageColumn.Index].Value = error.ErrorText;
                    newRow.Cells[m_lineColumn.Index].Value = error.Line;
                    newRow.Cells[m_columnColumn.Index].Value = error.Column;
                    newRow.Tag = error;
                }
            }
        }
        #endregion

        #region Add Folder|File
        public void AddFolder()
        {
            m_folderView.AddFolder();
        }

        public void AddFile()
        {
            m_folderView.AddFile();
        }

        public bool CanAddFile()
        {
            return m_folderView.CanAddFile();
        }

        /// <summary>
        /// Adding a folder is refused while keyboard focus is anywhere inside the editor tabs, and
        /// allowed otherwise.
        /// </summary>
        public bool CanAddFolder()
        {
            if (m_csControlTabs.ContainsFocus)
            {
                return false;
            }

            return true;
        }
        #endregion
        #endregion

        #region "Editor Management"

        /// <summary>
        /// Adds a path with the flag false; an existing entry keeps its current flag.
        /// </summary>
        private void RememberFile(string fileName)
        {
            if (!m_advancedMathManger.Settings.OpenFiles.Keys.Contains(fileName))
            {
                m_advancedMathManger.Settings.OpenFiles.Add(fileName, false);
            }
        }

        private void ForgetFile(string fileName)
        {
            m_advancedMathManger.Settings.OpenFiles.Remove(fileName);
        }

        /// <summary>
        /// Returns the editor for the path, opening a new tab if needed, or null when the file does
        /// not exist or reading it throws an access or security exception. An already open file is
        /// only selected and focused. A new tab gets a fresh editor with the registered assemblies
        /// and the file text, plus read-only mode and the lock icon if the file is read-only, and
        /// activeTab sets its Selected state.
        /// </summary>
        private CsControl OpenCSharpFile(string fileName, bool activeTab)
        {
            CsControl csControl = null;
            if ( File.Exists(fileName))
            {
                bool fileAlreadyOpen = false;

                foreach (TabPage tabPage in m_csControlTabs.TabPages)
                {
                    // Both paths are lowercased before comparing, so C:\A.cs and c:\a.cs count as
                    // the same open file.
                    string cTabFileName = fileName.ToLower();
                    string gTabFileName = (string)tabPage.Tag;
                    gTabFileName = gTabFileName.ToLower();

                    if (cTabFileName.CompareTo(gTabFileName) == 0)
                    {
                        m_csControlTabs.SelectedTab = tabPage;
                        csControl = tabPage.Control as CsControl;

                        m_csControlTabs.Focus();
                        tabPage.Focus();
                        fileAlreadyOpen = true;
                        break;
                    }
                }
                if (!fileAlreadyOpen)
                {
                    try
                    {
                        FileInfo f = new FileInfo(fileName);

                        using (StreamReader streamReader = File.OpenText(fileName))
                        {
                            string fileText = streamReader.ReadToEnd();

                            CsControl newCsControl = new CsControl();
                            RegisterAssemblies(newCsControl);
                            newCsControl.EditorText = fileText;

                            TabPage newTabPage = new TabPage();
                            newTabPage.Control = newCsControl;

                            if (f.IsReadOnly)
                            {
                                newCsControl.Readonly = true;
                                newTabPage.Icon = m_lockIcon;
                            }

                            FileInfo fInfo = new FileInfo(fileName);
                            newTabPage.Title = fInfo.Name;
                            newTabPage.Tag = fileName;
                            newTabPage.Selected = activeTab;

                            // Recorded with the flag false; the SelectionChanged handler sets it
                            // true if this tab becomes selected.
                            RememberFile(fileName);

                            m_csControlTabs.TabPages.Add(newTabPage);
                            streamReader.Close();
                            csControl = newCsControl;
                            // Subscribed after EditorText is filled, so loading the file does not
                            // run CsTextChanged.
                            newCsControl.CsTextChanged += new EventHandler(CsTextChanged);
                        }

                    }
                    catch (UnauthorizedAccessException)
                    {
                        //Do nothing
                    }
                    catch (SecurityException)
                    {
                        //Do nothing
                    }
                }
            }
            return csControl;
        }

        /// <summary>
        /// Each editor gets five fixed assembly names, plus every library whose Use flag is set and
        /// whose shadow-copy file exists, loaded from that shadow path. A shadow file that is not a
        /// loadable assembly is skipped.
        /// </summary>
        private void RegisterAssemblies(CsControl csControl)
        {
            csControl.RegisterAssembly("DordaVio");
            csControl.RegisterAssembly("DordaVio.Toolbox");
            csControl.RegisterAssembly("DordaVio.DataAnalysis");
            csControl.RegisterAssembly("System.Windows.Forms");
            csControl.RegisterAssembly("System.Xml");

            List<string> libraryNames = new List<string>();
            foreach (LibraryProperties library in m_advancedMathManger.Settings.Libraries)
            {
                if (library.Use)
                {
                    FileInfo shadowCopy = new FileInfo(library.ShadowSource);
                    if (shadowCopy.Exists)
                    {
                        try
                        {
                            Assembly libraryAssembly = Assembly.LoadFile(library.ShadowSource);
                            csControl.RegisterAssembly(libraryAssembly);
                        }
                        catch (BadImageFormatException)
                        {
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Removes the first tab whose path matches case-insensitively, without saving or
        /// prompting, then raises the dirty event.
        /// </summary>
        private void CloseCSharpFile(string fileName)
        {
            foreach (TabPage tabPage in m_csControlTabs.TabPages)
            {
                string cTabFileName = fileName.ToLower();
                string gTabFileName = (string)tabPage.Tag;
                gTabFileName = gTabFileName.ToLower();

                if (cTabFileName.CompareTo(gTabFileName) == 0)
                {
                    // The loop stops right after the removal, because the tab collection it is
                    // enumerating has just changed.
                    m_csControlTabs.TabPages.Remove(tabPage);
                    OnEditorDirty(EventArgs.Empty);
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the true flag in OpenFiles from the previously selected tab's path to the newly
        /// selected one.
        /// </summary>
        private void m_csControlTabs_SelectionChanged(TabControl control, TabPage oldPage, TabPage newPage)
        {
            if (oldPage != null)
            {
                string fileName = oldPage.Tag as string;
                m_advancedMathManger.Settings.OpenFiles[fileName] = false;
            }

            if (newPage != null)
            {
                string fileName = newPage.Tag as string;
                m_advancedMathManger.Settings.OpenFiles[fileName] = true;
            }
        }

        /// <summary>
        /// Acts on the selected tab. Cancel keeps the tab open, No discards the changes, and Yes
        /// writes the text only if the file still exists. If the write fails the tab stays open.
        /// </summary>
        private void m_csControlTabs_ClosePressed(object sender, EventArgs e)
        {
            if (m_csControlTabs.SelectedTab != null)
            {
                bool removeTab = true;
                string fileName = m_csControlTabs.SelectedTab.Tag as string;
                CsControl tabControl = m_csControlTabs.SelectedTab.Control as CsControl;

                if ((tabControl != null) && (tabControl.IsDirty()))
                {
                    string msgText = "The file " + fileName + " has changed, do you wish to save the changes?";
                    DialogResult saveResults = MessageBox.Show(msgText, "Save File", MessageBoxButtons.YesNoCancel);
                    if (saveResults != DialogResult.Cancel)
                    {
                        if (saveResults == DialogResult.Yes)
                        {
                            try
                            {
                                if (File.Exists(fileName))
                                {
                                    File.WriteAllText(fileName, tabControl.EditorText);
                                }
                            }
                            catch (IOException)
                            {
                                removeTab = false;
                            }
                            catch (UnauthorizedAccessException)
                            {
                                removeTab = false;
                            }
                            catch (SecurityException)
                            {
                                removeTab = false;
                            }
                        }
                    }
                    else
                    {
                        removeTab = false;
                    }
                }

                if (removeTab)
                {
                    // Removal also drops the path from OpenFiles, so the file is not reopened with
                    // the editor next time. The event is raised even if nothing was dirty.
                    m_csControlTabs.TabPages.Remove(m_csControlTabs.SelectedTab);
                    ForgetFile(fileName);
                    OnEditorDirty(EventArgs.Empty);
                }
            }
        }
        #endregion
        #region "Grid Management"

        /// <summary>
        /// Opens and activates the file named by the row's CompilerError and moves the caret there,
        /// restoring the previous cursor afterwards.
        /// </summary>
        private void m_resultsGrid_DoubleClick(object sender, DataGridViewCellEventArgs e)
        {

            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            // A double-click on the header row has RowIndex -1 and is ignored.
            if (e.RowIndex >= 0)
            {
                DataGridViewRow row = m_buildErrorsGrid.Rows[e.RowIndex];
                if (row != null)
                {
                    CompilerError error = row.Tag as CompilerError;
                    if (error != null)
                    {
                        CsControl csControl = OpenCSharpFile(error.FileName, true);
                        if (csControl != null)
                        {
                            csControl.MoveTo(error.Column - 1, error.Line - 1);
                        }
                    }
                }
            }

            Cursor.Current = cursor;
        }
        #endregion

        #region "Folder Management"

        /// <summary>
        /// Opens the file chosen in the tree, or brings its tab forward if it is already open; an
        /// empty selection does nothing.
        /// </summary>
        private void m_folderView_FileNodeSelected(object sender, EventArgs e)
        {
            string fileName = m_folderView.SelectedFileName;
            if (!string.IsNullOrEmpty(fileName))
            {
                Cursor cursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                OpenCSharpFile(fileName, true);

                Cursor.Current = cursor;
            }
        }

        /// <summary>
        /// Retargets the tab of a moved file: the title becomes the new file name and Tag the new
        /// full path. The match here is exact and case-sensitive, unlike the lowercased lookups in
        /// OpenCSharpFile and CloseCSharpFile.
        /// </summary>
        private void m_folderView_MoveFile(object sender, EventArgs e)
        {

            FolderView.MoveFileEventArgs moveFileEventArgs = e as FolderView.MoveFileEventArgs;
            if (moveFileEventArgs != null)
            {
                foreach (TabPage tabPage in m_csControlTabs.TabPages)
                {
                    string currentFileName = (string)tabPage.Tag;
                    if (moveFileEventArgs.OriginalFileName.CompareTo(currentFileName) == 0)
                    {
                        FileInfo appFile = new FileInfo(moveFileEventArgs.NewFileName);
                        tabPage.Title = appFile.Name;
                        tabPage.Tag = moveFileEventArgs.NewFileName;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A newly created file is opened straight away as the active tab.
        /// </summary>
        private void m_folderView_NewFile(object sender, EventArgs e)
        {
            FolderView.FileEventArgs fileEventArgs = e as FolderView.FileEventArgs;
            if (fileEventArgs != null)
            {
                OpenCSharpFile(fileEventArgs.FileName, true);
            }
        }

        /// <summary>
        /// A file removed in the tree has its tab closed without a save prompt.
        /// </summary>
        private void m_folderView_RemoveFile(object sender, EventArgs e)
        {
            FolderView.FileEventArgs fileEventArgs = e as FolderView.FileEventArgs;
            if (fileEventArgs != null)
            {
                CloseCSharpFile(fileEventArgs.FileName);
            }
        }
        #endregion

        #region "File Management"

        /// <summary>
        /// Only the selected tab is checked, whichever editor raised the change.
        /// </summary>
        private void CsTextChanged(object sender, EventArgs e)
        {
            if (UpdateDirtyState(m_csControlTabs.SelectedTab))
            {
                OnEditorDirty(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds or removes the trailing '*' on the title to match CsControl.IsDirty, and returns
        /// true only when the title changed. For example, Main.cs becomes Main.cs* on the first
        /// edit and returns true; later edits return false; after a save it turns back to Main.cs
        /// and returns true again. Removal drops the last character, which relies on the marker
        /// always being appended at the end.
        /// </summary>
        private bool UpdateDirtyState(TabPage tabPage)
        {
            bool dirtyStateChanged = false;
            if (tabPage != null)
            {
                CsControl csControl = tabPage.Control as CsControl;
                if (csControl != null)
                {
                    if (csControl.IsDirty())
                    {
                        if (!tabPage.Title.Contains("*"))
                        {
                            StringBuilder sb = new StringBuilder(tabPage.Title);
                            sb.Append("*");
                            tabPage.Title = sb.ToString();
                            dirtyStateChanged = true;
                        }
                    }
                    else
                    {
                        if (tabPage.Title.Contains("*"))
                        {
                            string cleanTitle = tabPage.Title.Remove(tabPage.Title.Length - 1);
                            tabPage.Title = cleanTitle;
                            dirtyStateChanged = true;
                        }
                    }
                }
            }

            return dirtyStateChanged;
        }

        /// <summary>
        /// Raises EditorDirtyStateChanged with this control as sender; nothing happens when no
        /// handler is attached.
        /// </summary>
        private void OnEditorDirty(EventArgs e)
        {
            if (EditorDirtyStateChanged != null)
            {
                EditorDirtyStateChanged(this, e);
            }
        }
        #endregion
    }
}
