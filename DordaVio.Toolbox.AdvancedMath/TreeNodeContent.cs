/*
 * Holds one node of the script tree: its display name, path, icon, kind, attached properties
 * object and child nodes. Most of these raise PropertyChanged on change, so a bound tree view
 * refreshes. Setting ItemName normally just stores the value. When IsNameEdited has been set
 * first, the assignment instead renames the underlying .cs file on disk through
 * UpdateNodeAfterEdited, and the new name is kept only if that rename succeeds. A successful
 * rename raises NameUpdated with the node itself as argument, and OldPath and OldName let
 * listeners see where the file was.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Represents the node details for the FileManager treeView
    /// </summary>
    public class TreeNodeContent : INotifyPropertyChanged
    {
        #region Properties & private Attributes

        /// <summary>
        /// Not change-notified; set when the node is built.
        /// </summary>
        public TreeNodeItemType ItemType { get; set; }

        private string m_fileName;
        private ImageSource m_imageIcon;
        private string m_path;
        /// <summary>
        /// Path before the latest rename attempt; a failed rename restores Path from it.
        /// </summary>
        private string m_oldPath;
        /// <summary>
        /// ScriptEditorTreeHelper sets this to FileProperties for files, FolderProperties for
        /// folders and RootProperties for the root; renaming works only with FileProperties.
        /// </summary>
        private object m_properties;
        public string Path
        {
            get { return m_path; }
            set
            {
                if (m_path != value)
                {
                    m_path = value;
                    OnPropertyChanged("Path");
                }
            }
        }

        private ObservableCollection<TreeNodeContent> m_subFiles = new ObservableCollection<TreeNodeContent>();

        public string OldPath
        {
            get { return m_oldPath; }
            set
            {
                if (m_oldPath != value)
                {
                    m_oldPath = value;
                    OnPropertyChanged("OldPath");
                }
            }
        }
        /// <summary>
        /// Name before the latest edited rename, recorded even when that rename fails.
        /// </summary>
        public string OldName { get; private set; }

        public string ItemName
        {
            get { return m_fileName; }
            set
            {
                // With IsNameEdited set, the new name, with ".cs" added where the rename added it,
                // is kept only if the file on disk was renamed; on failure the old name stays.
                // IsNameEdited is cleared either way, so later sets just store the value.
                if (m_fileName != value)
                {
                    if (IsNameEdited)
                    {
                        // OldPath and OldName are recorded before the rename is tried and are kept
                        // whether or not it succeeds.
                        OldPath = Path;
                        OldName = m_fileName;
                        if (UpdateNodeAfterEdited(this, ref value))
                        {
                            m_fileName = value;
                            OnPropertyChanged("ItemName");

                            OnNameUpdated(); // Raise the event.
                        }

                        IsNameEdited = false;
                    }
                    else
                    {
                        m_fileName = value;
                        OnPropertyChanged("ItemName");
                    }
                }
            }
        }        

        /// <summary>
        /// Replacing the whole collection notifies the tree, while items added to it are reported
        /// by the collection itself.
        /// </summary>
        public ObservableCollection<TreeNodeContent> SubFiles
        {
            get
            {
                return m_subFiles;
            }
            set
            {
                if (m_subFiles != value)
                {
                    m_subFiles = value;
                    OnPropertyChanged("SubFiles");
                }
            }
        }

        public ImageSource ImageIcon
        {
            get
            {
                return m_imageIcon;
            }
            set
            {
                if (m_imageIcon != value)
                {
                    m_imageIcon = value;
                    OnPropertyChanged("ImageIcon");
                }
            }
        }

        /// <summary>
        /// Must be set to true just before ItemName is assigned for that assignment to rename the
        /// file; not change-notified.
        /// </summary>
        public bool IsNameEdited
        {
            get;
            set;
        }

        public object Properties
        {
            get
            {
                return m_properties;
            }
            set
            {
                if (m_properties != value)
                {
                    m_properties = value;
                    OnPropertyChanged("Properties");
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised only after a rename succeeds, with the node as both sender and argument.
        /// </summary>
        public event EventHandler<TreeNodeContent> NameUpdated; // Our Main Event
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Updates the node (value inside) after the node has been edited inside the treeview.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="newName">The name typed; on success, the name the file was given.</param>
        private bool UpdateNodeAfterEdited(TreeNodeContent e, ref string newName)
        {
            TreeNodeContent treeNode = e;

            string fileName = newName;

            // A null name leaves this true without touching the disk, so the setter then stores
            // null.
            bool success = true;

            // Do not accept null names.
            if(fileName != null)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    bool appendedExtension = false;
                    // Any other extension gets .cs added, so Solver becomes Solver.cs and
                    // notes.txt becomes notes.txt.cs. The comparison is case-sensitive, so .CS
                    // also gets .cs added.
                    if (fileInfo.Extension.CompareTo(".cs") != 0)
                    {
                        fileName += ".cs";
                        appendedExtension = true;
                    }
                    FileProperties fileProperties = treeNode.Properties as FileProperties;
                    if (fileProperties != null)
                    {
                        string newNodeName = fileProperties.Source;

                        FileInfo fi = new FileInfo(newNodeName);
                        var directoryPath = fi.DirectoryName;
                        // The file stays in the directory of its current Source and only its name
                        // changes, so C:\Scripts\A.cs renamed to B becomes C:\Scripts\B.cs.
                        string newPath = System.IO.Path.Combine(directoryPath, fileName);

                        OldPath = m_path;
                        // Path changes through its field here, so no PropertyChanged is raised for
                        // Path during a rename.
                        m_path = newPath;

                        string exceptionMessage = "";
                        try
                        {
                            FileInfo file = new FileInfo(newNodeName);
                            // MoveTo throws IOException when a file with the new name already
                            // exists, and that message is shown below.
                            file.MoveTo(newPath);
                        }
                        catch (IOException ioException)
                        {
                            exceptionMessage = ioException.Message;
                        }
                        catch (UnauthorizedAccessException unauthorized)
                        {
                            StringBuilder errorMessage = new StringBuilder(unauthorized.Message);
                            errorMessage.Append("\nMake sure the disk is not full or write-protected and that the file is not currently in use by another application.");
                            exceptionMessage = errorMessage.ToString();
                        }
                        catch (NotSupportedException notSupported)
                        {
                            exceptionMessage = notSupported.Message;
                        }

                        // An empty message means the move succeeded.
                        if (exceptionMessage.Length <= 0)
                        {
                            fileProperties.Source = newPath;

                            FileInfo movedFile = new FileInfo(newPath);

                            fileProperties.Name = movedFile.Name;
                            if (appendedExtension)
                            {
                                // Handed back so the ItemName setter stores the ".cs" name.
                                newName = fileName;
                            }
                        }
                        else
                        {
                            success = false;
                            // Path goes back to the value saved before the move.
                            m_path = OldPath;

                            string message = "Failed to rename the file " + newNodeName + "\n" + exceptionMessage;
                            MessageBox.Show(message, "Failed to rename file");
                        }
                    }
                    else
                    {
                        // Nodes without FileProperties, such as folders and the root, can never be
                        // renamed through ItemName.
                        success = false;

                        MessageBox.Show("Invalid file name, file must have a .cs extension", "Failed to rename file");
                    }
                }
                catch (Exception exception) // Need to catch other exceptions too.
                {
                    // Reached for anything else, such as invalid characters rejected by the
                    // FileInfo constructor, which is reported as a failed rename.
                    success = false;

                    string errorMessage = exception.Message;
                    MessageBox.Show(errorMessage, "Failed to rename file");
                }
            }

            return success;
        }

        private void OnNameUpdated()
        {
            NameUpdated?.Invoke(this, this);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
