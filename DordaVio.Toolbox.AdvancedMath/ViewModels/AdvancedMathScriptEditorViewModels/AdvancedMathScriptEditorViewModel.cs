/*
 * Acts as the view model of a script editor window and exposes commands that the view binds to.
 * Most commands are forwarded to a ScriptEditorTreeViewModel and its SyntaxEditorViewModel. The
 * tree is created in the constructor and disposed along with this object. Closing goes through
 * SaveModifiedFiles, which asks about each dirty tab before the window is closed. IsFolderSelected
 * is seeded from the tree when the tree is assigned, and it raises PropertyChanged on its own
 * changes.
 */
using Qualefen.UI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels
{
    public class AdvancedMathScriptEditorViewModel : IDisposable, INotifyPropertyChanged
    {
        private ScriptEditorTreeViewModel m_treeViewModel;
        private bool m_isFolderSelected;

        internal AdvancedMathScriptEditorViewModel()
        {
            NewFileCommand = new SimpleCommand(CreateNewFile);
            NewFolderCommand = new SimpleCommand(CreateNewFolder);
            SaveCommand = new SimpleCommand(SaveFile);
            SaveAllCommand = new SimpleCommand(SaveAllFiles);
            // CloseCommand takes the window as its parameter, so the view must pass its own Window
            // as the command parameter.
            CloseCommand = new SimpleCommand<Window>(CloseWindow);
            RebuildCommand = new SimpleCommand(Rebuild);
            HelpCommand = new SimpleCommand(ShowHelp);

            TreeViewModel = new ScriptEditorTreeViewModel();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the managed path does work here: the tree created in the constructor is
                // disposed when Dispose is called explicitly.
                TreeViewModel.Dispose();
            }
        }

        public bool IsFolderSelected 
        {
            get
            {
                return m_isFolderSelected;
            }
            set
            {
                if (m_isFolderSelected != value)
                {
                    m_isFolderSelected = value;
                    OnPropertyChanged("IsFolderSelected");
                }
            }
        }

        public SimpleCommand NewFileCommand
        {
            get;
        }

        public SimpleCommand NewFolderCommand
        {
            get;
        }

        public SimpleCommand SaveCommand
        {
            get;
        }

        public SimpleCommand SaveAllCommand
        {
            get;
        }

        public SimpleCommand<Window> CloseCommand
        {
            get;
        }

        public SimpleCommand RebuildCommand
        {
            get;
        }

        public SimpleCommand HelpCommand
        {
            get;
        }

        public ScriptEditorTreeViewModel TreeViewModel
        {
            get
            {
                return m_treeViewModel;
            }
            private set
            {
                if (m_treeViewModel != value)
                {
                    m_treeViewModel = value;
                    // The folder flag is copied from the tree only once, at assignment. Later
                    // selection changes in the tree reach IsFolderSelected only through its public
                    // setter.
                    IsFolderSelected = m_treeViewModel.IsSubFolderOrFileSelected;
                    OnPropertyChanged("TreeViewModel");
                }
            }
        }            

        internal void CreateNewFile()
        {
            m_treeViewModel.AddNewFile();
        }

        internal void CreateNewFolder()
        {
            m_treeViewModel.AddFolder();
        }

        internal void SaveFile()
        {
            TreeViewModel.SyntaxEditorViewModel.SaveFile();
        }

        internal void SaveAllFiles()
        {
            TreeViewModel.SyntaxEditorViewModel.SaveAll();
        }

        /// <summary>
        /// Asks about each dirty tab in turn. Yes saves that file, No leaves it unsaved and moves
        /// on, and Cancel stops the loop at once. The returned value is the last answer given, or
        /// Yes when no tab is dirty. For example, with two dirty tabs answered Yes and then No, the
        /// first is saved and No is returned.
        /// </summary>
        internal MessageBoxResult SaveModifiedFiles()
        {
            MessageBoxResult result = MessageBoxResult.Yes;

            // The query is lazy, so IsDirty is checked tab by tab as the loop advances rather than
            // all at once beforehand.
            var modifiedFiles = TreeViewModel.SyntaxEditorViewModel.TabItems.Where(x => x.IsDirty);

            foreach (EditorFileViewModel modifiedFile in modifiedFiles)
            {
                string message = "The file " + modifiedFile.OriginalHeader + " has changed, do you wish to save the changes?";

                result = System.Windows.MessageBox.Show(message, "Advanced Math Script Editor", MessageBoxButton.YesNoCancel);

                if (result == MessageBoxResult.Yes)
                {
                    TreeViewModel.SyntaxEditorViewModel.SaveFile(modifiedFile);
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    break;
                }
            }

            return result;
        }

        private void CloseWindow(Window window)
        {
            // The window stays open if the user answers Cancel.
            if (SaveModifiedFiles() == MessageBoxResult.Cancel)
            {
                return;
            }
            // Any answer other than Cancel closes the window, including No.
            window.Close();
        }

        internal void Rebuild()
        {
            TreeViewModel.SyntaxEditorViewModel.Rebuild();
        }

        private void ShowHelp()
        {
            // Opens one topic page inside the compiled help file, with no owner window.
            Help.ShowHelp(null, "AdvancedMath.chm", HelpNavigator.Topic, "Topics\\AdvancedMathEditor_Scripts.htm");
        }        

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
