/*
 * The constructor fills Libraries from the manager's settings and Dependencies from the remaining
 * files of the data folder, and selects the first of each. Add and remove actions change the disk
 * and the lists together. Every successful copy or deletion, like every toggle of a library's
 * IsSelected, sets one shared changed flag. OK reads that flag to decide whether to rebuild the
 * settings; Dispose unhooks the toggle handlers, so it belongs after the view is done.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;
using DordaVio.Toolbox.AdvancedMath.ViewModels;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// View model for the library viewer. Libraries are the settings' libraries; dependencies are
    /// the other files in the library data folder. Adding copies a file into that folder and
    /// removing deletes it at once; only the library list and the Use flags (IsSelected) wait for
    /// OK, and they are written only when something changed.
    /// </summary>
    public class LibraryViewerHelper : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The shared manager instance; its Settings hold the library list that the constructor
        /// reads and OK rewrites.
        /// </summary>
        private readonly AdvancedMathManager m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
        private LibraryFileProperty m_selectedLibrary;
        private LibraryFileProperty m_selectedDependency;
        /// <summary>
        /// Set by CopyToDataDirectory, DeleteFile and Library_IsSelectedChanged, cleared only by OK
        /// after it has written the settings.
        /// </summary>
        private bool m_librariesChanged;

        public LibraryViewerHelper()
        {
            foreach (LibraryProperties item in m_advancedMathManager.Settings.Libraries)
            {
                // Entries keep the settings' order and Use flags.
                Libraries.Add(CreateLibrary(item.Source, item.Use));
            }
            SelectedLibrary = Libraries.FirstOrDefault();

            // The data folder need not exist yet; with none there are no dependencies to list.
            if (Directory.Exists(ApplicationDataLocation.ApplicationDataDirectory))
            {
                foreach (var file in Directory.GetFiles(ApplicationDataLocation.ApplicationDataDirectory))
                {
                    // A file is taken as a dependency unless some library's Source equals its full
                    // path exactly, as an ordinal, case-sensitive string comparison.
                    if (!m_advancedMathManager.Settings.Libraries.Any(l => l.Source == file))
                    {
                        Dependencies.Add(new LibraryFileProperty(file));
                    }
                }
            }
            // Null when the folder is missing or holds no dependency.
            SelectedDependency = Dependencies.FirstOrDefault();
        }

        public ObservableCollection<LibraryFileProperty> Libraries { get; } = new ObservableCollection<LibraryFileProperty>();

        public ObservableCollection<LibraryFileProperty> Dependencies { get; } = new ObservableCollection<LibraryFileProperty>();

        public LibraryFileProperty SelectedLibrary
        {
            get { return m_selectedLibrary; }
            set
            {
                // Only a different value raises PropertyChanged.
                if (m_selectedLibrary != value)
                {
                    m_selectedLibrary = value;
                    OnPropertyChanged("SelectedLibrary");
                }
            }
        }

        public LibraryFileProperty SelectedDependency
        {
            get { return m_selectedDependency; }
            set
            {
                if (m_selectedDependency != value)
                {
                    m_selectedDependency = value;
                    OnPropertyChanged("SelectedDependency");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void AddLibrary()
        {
            var openFileDialog = new OpenFileDialog { ShowReadOnly = true, Filter = "Library files (*.dll)|*.dll" };
            // ShowDialog returns a nullable bool; cancel (false) and no result (null) both end
            // here.
            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }
            // The target is the data folder string plus the file name, so the folder string must
            // end in a separator: a folder string of Data\ and a picked Lib.dll give Data\Lib.dll.
            string target = ApplicationDataLocation.ApplicationDataDirectory + Path.GetFileName(openFileDialog.FileName);
            Assembly assembly = null;
            try
            {
                // Loaded reflection-only, just to read its name.
                assembly = Assembly.ReflectionOnlyLoadFrom(openFileDialog.FileName);
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("The library could not be loaded.", "Add Library", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (FileLoadException)
            {
                MessageBox.Show("The library is not a valid assembly.", "Add Library", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (BadImageFormatException)
            {
                MessageBox.Show("The library is not a valid assembly.", "Add Library", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Each catch above has shown its message and left assembly null, so this single return
            // covers every load failure.
            if (assembly == null)
            {
                return;
            }
            var assemblyName = new AssemblyName(assembly.FullName);
            // These two assembly names are refused outright; the check uses the simple name, so
            // any version or public key matches.
            if (assemblyName.Name == "DordaVio.Toolbox" || assemblyName.Name == "DordaVio.DataAnalysis")
            {
                MessageBox.Show("This assembly can not be added as a library.", "Add Library", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // A library already at the target path is taken out before copying so the new entry
            // replaces it; if the copy fails it is appended again, at the end of the list.
            var existing = Libraries.FirstOrDefault(l => l.FullName == target);
            if (existing != null)
            {
                if (MessageBox.Show("The specified library already exists, do you want to overwrite it?", "Replace Library File", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                Libraries.Remove(existing);
            }
            if (CopyToDataDirectory(openFileDialog.FileName, target))
            {
                // A newly added library starts with Use set.
                var library = CreateLibrary(target, true);
                Libraries.Add(library);
                SelectedLibrary = library;
            }
            else
            {
                if (existing != null)
                {
                    Libraries.Add(existing);
                }
                MessageBox.Show("This assembly could not be imported", "Add Library", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        internal void RemoveLibrary()
        {
            // The file is deleted first; the list entry goes only if deletion succeeded or the
            // file was already gone, and DeleteFile has shown its own message otherwise.
            if (SelectedLibrary != null && DeleteFile(SelectedLibrary.FullName))
            {
                Libraries.Remove(SelectedLibrary);
                // Selection moves to the first remaining entry, or null when the list is empty.
                SelectedLibrary = Libraries.FirstOrDefault();
            }
        }

        internal void AddDependency()
        {
            var openFileDialog = new OpenFileDialog { ShowReadOnly = true, Filter = "Assemblies(*.dll)|*.dll|All files (*.*)|*.*" };
            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }
            // Same target rule as AddLibrary, but any file is accepted: nothing is loaded or
            // checked.
            string target = ApplicationDataLocation.ApplicationDataDirectory + Path.GetFileName(openFileDialog.FileName);
            var existing = Dependencies.FirstOrDefault(d => d.FullName == target);
            if (existing != null)
            {
                if (MessageBox.Show("The specified file already exists, do you want to overwrite it?", "Replace Dependent File", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    MessageBox.Show("This dependent file could not be copied", "Add Library", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                Dependencies.Remove(existing);
            }
            if (CopyToDataDirectory(openFileDialog.FileName, target))
            {
                var dependency = new LibraryFileProperty(target);
                Dependencies.Add(dependency);
                SelectedDependency = dependency;
            }
            else
            {
                // As in AddLibrary, a replaced entry returns at the end of the list when the copy
                // fails.
                if (existing != null)
                {
                    Dependencies.Add(existing);
                }
                MessageBox.Show("This dependent file could not be imported", "Add Library", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        internal void RemoveDependency()
        {
            if (SelectedDependency != null && DeleteFile(SelectedDependency.FullName))
            {
                Dependencies.Remove(SelectedDependency);
                SelectedDependency = Dependencies.FirstOrDefault();
            }
        }

        /// <summary>
        /// Rebuilds the settings' library list from the view, unchecked libraries with Use false,
        /// when anything changed.
        /// </summary>
        internal void OK()
        {
            // Without any change the settings stay as they are and no message appears.
            if (m_librariesChanged)
            {
                // The list is rebuilt in the view's order, so the settings follow the order shown,
                // with each IsSelected written as Use.
                m_advancedMathManager.Settings.ClearLibraries();
                foreach (LibraryFileProperty library in Libraries)
                {
                    m_advancedMathManager.Settings.AddLibrary(new LibraryProperties(library.FullName, library.IsSelected));
                }
                // Cleared so a second OK with no new changes does nothing.
                m_librariesChanged = false;
                MessageBox.Show("The library and/or dependency file(s) have changed, Toolbox should be restarted for these changes to take effect.", "Libraries Changed", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        public void Dispose()
        {
            // Unhooks every library still in the list so the handlers no longer point at this
            // helper.
            foreach (LibraryFileProperty library in Libraries)
            {
                library.IsSelectedChanged -= Library_IsSelectedChanged;
            }
        }

        private LibraryFileProperty CreateLibrary(string source, bool use)
        {
            var library = new LibraryFileProperty(source) { IsSelected = use };
            // Hooked after the initializer set IsSelected, so loading or adding a library does not
            // set the changed flag; only later toggles do.
            library.IsSelectedChanged += Library_IsSelectedChanged;
            return library;
        }

        private void Library_IsSelectedChanged(object sender, EventArgs e)
        {
            m_librariesChanged = true;
        }

        private bool CopyToDataDirectory(string source, string target)
        {
            try
            {
                // CreateDirectory does nothing when the folder exists, and creates it when the
                // constructor found none.
                Directory.CreateDirectory(ApplicationDataLocation.ApplicationDataDirectory);
                // Overwrites an existing file of the same name, which the callers have already
                // confirmed with the user.
                File.Copy(source, target, true);
                // Reached only after the copy succeeded, so a failed copy leaves the flag as it
                // was.
                m_librariesChanged = true;
                return true;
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
            // Only the three caught kinds end here; the caller shows the message and restores any
            // replaced entry.
            return false;
        }

        /// <summary>
        /// A file that is already gone counts as removed.
        /// </summary>
        private bool DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    // Clearing the read-only attribute first lets File.Delete remove a read-only
                    // file, which it would otherwise refuse with UnauthorizedAccessException.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                    m_librariesChanged = true;
                }
                catch (IOException)
                {
                    MessageBox.Show("File " + path + " could not be removed", "Delete Library", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                catch (NotSupportedException)
                {
                    MessageBox.Show("File " + path + " could not be removed", "Delete Library", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    MessageBox.Show("File " + path + " could not be removed", "Delete Library", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
