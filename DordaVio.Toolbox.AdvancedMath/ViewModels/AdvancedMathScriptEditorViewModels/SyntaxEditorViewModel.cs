using System;
using Syncfusion.Windows.Tools.Controls;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Qualefen.UI;
using DordaVio.Toolbox.Controls.Controls;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels
{
    /// <summary>
    /// syntax editor viewmodel
    /// </summary>
    public class SyntaxEditorViewModel:NotifyPropertyChangedBase
    {
        #region Constructor
        /// <summary>
        /// Loading errors here shows results of any build done before the editor opened.
        /// SelectedItem is still null, so no underlining happens yet.
        /// </summary>
        internal SyntaxEditorViewModel()
        {
            CloseCommand = new SimpleCommand<CloseTabEventArgs>(CloseTab);
            LoadErrors();
        }
        #endregion

        #region Properties
        /// <summary>
        /// tab items collection
        /// </summary>
        public ObservableCollection<EditorFileViewModel> TabItems
        {
            get { return m_tabItems; }
            set
            {
                if (m_tabItems != value)
                {
                    m_tabItems = value;
                    OnPropertyChanged("TabItems");
                }

            }
        }

        /// <summary>
        /// close simple command
        /// </summary>
        public SimpleCommand<CloseTabEventArgs> CloseCommand { get; }

        /// <summary>
        /// collection of errors
        /// </summary>
        public ObservableCollection<Error> Errors
        {
            get { return m_errors; }
            set
            {
                if (m_errors != value)
                {
                    m_errors = value;
                    OnPropertyChanged("Errors");
                }

            }
        }

        /// <summary>
        /// selecteditem for tabvieww
        /// </summary>
        public EditorFileViewModel SelectedItem
        {
            get { return m_selectedItem; }
            set
            {
                if (m_selectedItem != value)
                {
                    m_selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }

            }
        }

        /// <summary>
        /// build status
        /// </summary>
        public string BuildStatus
        {
            get { return m_buildStatus; }
            set
            {
                if (m_buildStatus != value)
                {
                    m_buildStatus = value;
                    OnPropertyChanged("BuildStatus");
                }

            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// open the specified file in the tab
        /// </summary>
        /// <param name="editorFile"></param>
        internal void OpenFile(EditorFileViewModel editorFile)
        {
            // search for existing
            EditorFileViewModel existingFile = TabItems.FirstOrDefault(x => x.DocumentSource == editorFile.DocumentSource);

            // if not null
            if (existingFile != null)
            {
                // select the filw
                SelectedItem = existingFile;
                
                // clear errors
                SelectedItem.Errors.Clear();

                // get the document source
                string documentSource = SelectedItem.DocumentSource;

                // add the error
                foreach (var item in Errors.Where(x => x.FileName == documentSource))
                {
                    // An existing tab's error list is rebuilt from the latest build each time it
                    // is reopened, which replaces stale entries.
                    SelectedItem.Errors.Add(item);
                    SelectedItem.SelectedError = existingFile.SelectedError;
                }
            }
            else
            {
                // add to the tab items
                TabItems.Add(editorFile);

                // open the file
                SelectedItem = editorFile;
                
                // get the document source
                string documentSource = SelectedItem.DocumentSource;
                
                // clear errors
                SelectedItem.Errors.Clear();

                // add the error
                SelectedItem.Errors.AddRange(Errors.Where(x => x.FileName == documentSource));

                // The first error in a newly opened file is preselected; with no errors
                // SelectedError is left unset.
                Error error = Errors.FirstOrDefault(x => x.FileName == editorFile.DocumentSource);
                if (error != null)
                {
                    editorFile.SelectedError = error;
                }
            }

            // remember the file
            RememberFile(SelectedItem.DocumentSource);
        }

        /// <summary>
        /// close tab event in tabview
        /// </summary>
        /// <param name="e"></param>
        private void CloseTab(CloseTabEventArgs e)
        {
            // cast the tab
            if (e.TargetTabItem.Content is EditorFileViewModel target)
            {
                // if it has unsaved changed
                if (target.IsDirty)
                {
                    // setup message and display unsaved changed message dialog - 2 options for save or discard
                    string message = "The file " + target.Header.Substring(0, target.Header.Length - 1) + " has changed, do you wish to save the changes?";
                    // The dialog offers no cancel, so the file is forgotten whichever is chosen,
                    // and No discards the edits. A dirty header ends in '*', which the message
                    // strips, e.g. "a.cs*" shows as "a.cs".
                    var result = MessageBox.Show(message, "Advanced Math Script Editor", MessageBoxButton.YesNo);

                    // if yes
                    if (result == MessageBoxResult.Yes)
                    {
                        // save and close
                        this.SaveFile(target);
                    }
                }

                // forget the file
                this.ForgetFile(target.DocumentSource);
            }
        }

        /// <summary>
        /// updates the tab name and the overall path
        /// </summary>
        internal void UpdateFileName(string newFileName, string oldFilePath, string newFilePath)
        {
            // If no tab is open on the old path, nothing changes.
            if (TabItems.Any(x => x.DocumentSource == oldFilePath))
            {
                // get the file
                EditorFileViewModel editorFile = TabItems.FirstOrDefault(x => x.DocumentSource == oldFilePath);

                // if it has unsaved changes
                if (editorFile.IsDirty)
                {
                    // update
                    editorFile.Header = newFileName + "*";
                    // Content is read before DocumentSource changes and written back after it.
                    // This keeps unsaved edits even if changing the source reloads the document.
                    string documentContent = editorFile.DocumentContent;

                    editorFile.DocumentSource = newFilePath;
                    editorFile.DocumentContent = documentContent;
                }
                else
                {
                    // update
                    editorFile.Header = newFileName;
                    // A clean tab is simply retargeted, and its header carries no '*'.
                    editorFile.DocumentSource = newFilePath;
                }
            }
        }

        /// <summary>
        /// deletes the file
        /// </summary>
        /// <param name="path"></param>
        internal void DeleteFile(string path)
        {
            // With no matching tab, FirstOrDefault gives null, and removing null returns false
            // without throwing.
            TabItems.Remove(TabItems.FirstOrDefault(x => x.DocumentSource == path));
        }

        /// <summary>
        /// save the selected editor file
        /// </summary>
        internal void SaveFile()
        {
            // save the file
            SaveFile(SelectedItem);
        }

        /// <summary>
        /// save editor file
        /// </summary>
        /// <param name="file"></param>
        internal void SaveFile(EditorFileViewModel file)
        {
            // resave the file 
            if (file != null && File.Exists(file.DocumentSource))
            {
                // save using file path and content
                File.WriteAllText(file.DocumentSource, file.DocumentContent);

                // check if there is a wildcard header if it is save it
                if (file.IsDirty && file.Header[file.Header.Length - 1] == '*')
                {
                    // Reached only when the path exists on disk. A tab whose path is missing is
                    // not written and stays dirty. Strips the dirty marker, e.g. "calc.cs*"
                    // becomes "calc.cs".
                    file.Header = file.Header.Substring(0, file.Header.Length - 1);
                }

                // return the file to non dirty state
                file.IsDirty = false;
                
            }
        }

        /// <summary>
        /// save all
        /// </summary>
        internal void SaveAll()
        {
            // loop through all items - call save file
            foreach (EditorFileViewModel item in TabItems)
            {
                // Clean tabs are skipped, so their files are not rewritten.
                if (item.IsDirty)
                {
                    SaveFile(item);
                }
            }
        }

        /// <summary>
        /// remember the file that is open, so it might need opening if it was open in last session
        /// </summary>
        /// <param name="fileName"></param>
        private void RememberFile(string fileName)
        {
            // The guard stops Add from throwing on a duplicate key. Each recorded path is stored
            // with false.
            if (!m_metricManager.Settings.OpenFiles.ContainsKey(fileName))
            {
                m_metricManager.Settings.OpenFiles.Add(fileName, false);
            }
        }

        /// <summary>
        /// forget the file as its been closed
        /// </summary>
        /// <param name="fileName"></param>
        private void ForgetFile(string fileName)
        {
            // Removing a path that was never recorded is a no-op for a dictionary.
            m_metricManager.Settings.OpenFiles.Remove(fileName);
        }

        /// <summary>
        /// build the script files in the active directory
        /// </summary>
        internal void Rebuild()
        {
            // Saving first makes the build see the text currently in the tabs.
            SaveAll();

            // build the script
            m_metricManager.Reload();

            // Must follow Reload so the list reflects the new CompilerErrors.
            LoadErrors();

            // HasErrors ignores warnings, so a build with only warnings reports success.
            if (m_metricManager.CompilerErrors.HasErrors)
            {
                // The T format is the current culture's long time pattern, so the status shows
                // only the time of day.
                BuildStatus = string.Format("Build failed @ {0:T}", DateTime.Now);
            }
            else
            {
                BuildStatus = string.Format("Build succeeded @ {0:T}", DateTime.Now);
            }
        }

        /// <summary>
        /// load errors
        /// </summary>
        private void LoadErrors()
        {
            // define the variable to collect the instance of the error
            int errorNumber = 0;

            // The same collection instance is cleared and refilled, so existing bindings keep
            // working.
            Errors.Clear();
            // cycle through all the error results
            foreach (System.CodeDom.Compiler.CompilerError error in m_metricManager.CompilerErrors)
            {
                // create error type
                BitmapSource errorLevel;

                // is it a warning
                if (error.IsWarning)
                {
                    errorLevel = s_warningIcon.ConvertIcon();
                }
                else
                {
                    errorLevel = s_errorIcon.ConvertIcon();
                }

                // make good the file name
                string fileName = string.Empty;
                if (error.FileName.Length > 1)
                {
                    // Upper-cases only the first character, e.g. "c:\s\a.cs" becomes "C:\s\a.cs".
                    // Error lookups then compare this exactly against tab and node paths.
                    fileName = char.ToUpper(error.FileName[0]) + error.FileName.Substring(1);
                }
                else
                {                    
                    // Covers names of length 0 or 1; an empty name stays empty.
                    fileName = error.FileName.ToUpper();
                }

                // add the item to the collection
                Error errorToAdd = new Error(errorLevel, ++errorNumber, error.ErrorText, fileName, error.Line, error.Column);

                // Numbering starts at 1 and follows compiler order, with warnings included.
                Errors.Add(errorToAdd);
            }

            if (SelectedItem != null)
            {
                // Old underlines are cleared before redrawing, so errors fixed by the rebuild
                // disappear.
                SelectedItem.View.RemoveErrorUnderline();
            }


            if (Errors.Any() && SelectedItem != null)
            {
                // Only the active tab is underlined now. Other tabs get their error lists rebuilt
                // when they are reopened through OpenFile.
                foreach (Error file in Errors.Where(x => x.FileName == SelectedItem.DocumentSource))
                {
                    SelectedItem.View.UnderlineError(file);
                }

                // The first error in the active file becomes its selected error.
                Error result = Errors.FirstOrDefault(x => x.FileName == SelectedItem.DocumentSource);
                if (result != null)
                {
                    SelectedItem.SelectedError = result;
                }
            }
        }
        #endregion

        #region Fields
        private string m_buildStatus;

        private static readonly System.Drawing.Icon s_warningIcon = System.Drawing.SystemIcons.Warning;
        private static readonly System.Drawing.Icon s_errorIcon = System.Drawing.SystemIcons.Error;
        /// <summary>
        /// This is the same singleton the tree view model uses, so both share Settings.OpenFiles.
        /// </summary>
        private readonly AdvancedMathManager m_metricManager = AdvancedMathManager.GetSingleInstance();
        private EditorFileViewModel m_selectedItem;
        private ObservableCollection<Error> m_errors = new ObservableCollection<Error>();
        private ObservableCollection<EditorFileViewModel> m_tabItems = new ObservableCollection<EditorFileViewModel>();
        #endregion
    }
}
