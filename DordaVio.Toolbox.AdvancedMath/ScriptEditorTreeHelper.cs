/*
 * Builds and edits the script tree for the script editor. GenerateSource turns the settings'
 * folder list into one "Scripts" root whose children are folder nodes, each holding that folder's
 * top-level .cs files. The other methods change files and folders on disk. Adding or removing a
 * folder updates both the tree and the shared manager's settings, while creating, deleting or
 * moving a file only touches the disk and hands back a node or flag for the caller to place in the
 * tree. Failures caught here are shown in a message box rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Syncfusion.UI.Xaml.TreeView.Engine;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal class ScriptEditorTreeHelper
    {
        /// <summary>
        /// Assembly file names joined with the application base directory in GetIntellisenseItems,
        /// so the editor offers completion for these assemblies.
        /// </summary>
        static readonly string s_dordaVio = "DordaVio.dll";
        static readonly string s_dordaVioDataAnalysis = "DordaVio.DataAnalysis.dll";
        static readonly string s_dordaVioToolbox = "DordaVio.Toolbox.dll";
        /// <summary>
        /// Icons loaded once from this assembly's resources through relative component URIs, and
        /// shared by every folder and file node this helper creates.
        /// </summary>
        readonly ImageSource m_folderIcon;
        readonly ImageSource m_csharpIcon;
        /// <summary>
        /// Obtained once when the helper is built; every settings read and change here goes through
        /// this instance.
        /// </summary>
        readonly AdvancedMathManager m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
        public ScriptEditorTreeHelper()
        {
            m_folderIcon = new BitmapImage(new Uri("/DordaVio.Toolbox.AdvancedMath;component/Resources/Folder.ico", UriKind.Relative));
            m_csharpIcon = new BitmapImage(new Uri("/DordaVio.Toolbox.AdvancedMath;component/Resources/C_File.ico", UriKind.Relative));
        }

        /// <summary>
        /// Adds the files .
        /// </summary>
        /// <param name="treeNode">The tree node selected.</param>
        internal TreeNodeContent AddFile(TreeViewNode treeNode)
        {
            // Stays null when no node is selected or no folder can be found for the selected node.
            TreeNodeContent newFile = null;

            if (treeNode != null)
            {
                TreeNodeContent currentNode = (TreeNodeContent)treeNode.Content;

                FolderProperties folderProperties = null;

                // A selected file adds its new sibling to its parent folder; any other node is
                // used as the folder itself. A node whose Properties is not FolderProperties, such
                // as a placeholder for a missing folder, gives null and no file is created.
                if (currentNode.Properties is FileProperties)
                {
                    if (treeNode.ParentNode != null)
                    {
                        folderProperties = (treeNode.ParentNode.Content as TreeNodeContent).Properties as FolderProperties;
                    }
                }
                else
                {
                    folderProperties = currentNode.Properties as FolderProperties;
                }

                if (folderProperties != null)
                {
                    newFile = AddNewFile(folderProperties);
                }
            }

            return newFile;
        }

        /// <summary>
        /// Adds the folder.
        /// </summary>
        /// <param name="fileManager">The node the folder is added to.</param>
        internal void AddFolder(TreeNodeContent fileManager)
        {
            // The dialog starts at the desktop and lets the user make a new folder from inside it.
            System.Windows.Forms.FolderBrowserDialog openFileDlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Please select a folder to add.",
                ShowNewFolderButton = true,
                RootFolder = Environment.SpecialFolder.Desktop
            };

            // Launch FolderBrowserDialog by calling ShowDialog method
            System.Windows.Forms.DialogResult result = openFileDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                DirectoryInfo di = new DirectoryInfo(openFileDlg.SelectedPath);

                // The folder is named after its last path segment, so C:\Work\Solvers is named
                // Solvers.
                FolderProperties folderProperties = new FolderProperties(di.Name, di.FullName);
                // Settings are updated before the node is built, and the tree node is added
                // whatever that call did.
                m_advancedMathManager.Settings.AddFolder(folderProperties);

                AddFolderWithFiles(fileManager, folderProperties, di);
            }
        }


        /// <summary>
        /// Deletes the file that is currently selected in the treeView.
        /// </summary>
        /// <param name="selectedNode">The selected node.</param>
        internal bool DeleteFile(TreeNodeContent selectedNode)
        {
            string fileName = selectedNode.ItemName;
            bool fileDeleted = false;
            // Nothing is deleted for a node without a name, and the user must confirm first;
            // removing the tree node is left to the caller when true comes back.
            if (fileName != null)
            {
                string messageBoxText = string.Format("Are you sure you wish to permanently delete {0}?", fileName);
                string caption = "Error Detected in Input";
                string exceptionMessage = string.Empty;

                if (MessageBox.Show(messageBoxText, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // File.Delete does not throw for a file that is already gone, so that case
                    // also returns true. Only the three listed exception types are caught and
                    // shown; any other exception reaches the caller.
                    try
                    {
                        File.Delete(selectedNode.Path);
                        fileDeleted = true;
                    }
                    catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is UnauthorizedAccessException )
                    {
                        exceptionMessage = (ex).Message;
                    }

                    if (!fileDeleted)
                    {
                        StringBuilder failToRemoveMessage = new StringBuilder("Failed to remove the file.");
                        failToRemoveMessage.Append(fileName);
                        failToRemoveMessage.AppendLine();
                        failToRemoveMessage.Append(exceptionMessage);
                        MessageBox.Show(failToRemoveMessage.ToString(), "Failed to remove file.");
                    }
                }
            }

            return fileDeleted;
        }

        /// <summary>
        /// Removes the folder from the tree and the settings.
        /// </summary>
        /// <param name="root">The root of the tree.</param>
        /// <param name="folderToBeRemoved">The folder to be removed.</param>
        internal void RemoveFolder(ObservableCollection<TreeNodeContent> root, TreeNodeContent folderToBeRemoved)
        {
            // The folder is looked for only among the children of the first top-level node, which
            // GenerateSource makes the Scripts root. Matching is by reference, and the settings
            // change only if the node was found.
            bool result = root[0].SubFiles.Remove(folderToBeRemoved);
            if (result)
            {
                m_advancedMathManager.Settings.RemoveFolder(folderToBeRemoved.Properties as FolderProperties);
            }
            else
            {
                MessageBox.Show("Failed to remove " + folderToBeRemoved.ItemName + ".", "Script Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Moves the file from one directory to a new directory and updates tree to represent this.
        /// </summary>
        /// <param name="selectedFile">The selected file.</param>
        /// <param name="source">The source.</param>
        /// <param name="destination">The destination.</param>
        /// <param name="fileProps">The file props.</param>
        /// <returns>The updated clone of the file that has been moved.</returns>
        internal TreeNodeContent PerformFileMove(TreeNodeContent selectedFile, string source, string destination, FileProperties fileProps)
        {
            TreeNodeContent cloneFile = null;
            // Returns null when no properties are given or the move fails; on success the passed
            // FileProperties object is changed in place to the new path and name.
            if (fileProps != null)
            {
                bool fileMovedSuccessfully = false;
                string exceptionMessage = string.Empty;
                try
                {
                    // File.Move throws when the destination already exists, so an existing file is
                    // never overwritten here.
                    File.Move(source, destination);
                    fileMovedSuccessfully = true;
                }
                catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException || ex is NotSupportedException)
                {
                    exceptionMessage = (ex).Message;
                }

                if (fileMovedSuccessfully)
                {
                    fileProps.Source = destination;

                    FileInfo fileInfo = new FileInfo(destination);

                    fileProps.Name = fileInfo.Name;

                    // The returned node is a new object. ItemName is copied from the selected node
                    // rather than taken from the destination, so a move to a different file name
                    // keeps the old display name while Properties.Name holds the new one.
                    cloneFile = new TreeNodeContent
                    {
                        ImageIcon = selectedFile.ImageIcon,
                        ItemName = selectedFile.ItemName,
                        Path = destination,
                        ItemType = selectedFile.ItemType,
                        Properties = fileProps
                    };
                }
                else
                {
                    string message = "Failed to move the file " + source + ".\n" + exceptionMessage;
                    MessageBox.Show(message, "Script Editor");
                }
            }

            return cloneFile;
        }

        /// <summary>
        /// Builds a fresh tree on each call; the order of the settings' Folders list sets the order
        /// of the folder nodes.
        /// </summary>
        internal ObservableCollection<TreeNodeContent> GenerateSource()
        {
            ObservableCollection<TreeNodeContent> fullTreeRoot = new ObservableCollection<TreeNodeContent>();

            TreeNodeContent root = new TreeNodeContent
            {
                ItemName = "Scripts",
                Properties = new RootProperties("Scripts"),
                ItemType = TreeNodeItemType.RootFolder,
                ImageIcon = m_folderIcon
            };

            fullTreeRoot.Add(root);

            foreach (FolderProperties folderProperties in m_advancedMathManager.Settings.Folders)
            {
                DirectoryInfo di = null;
                // A path the DirectoryInfo constructor rejects, such as null or one with invalid
                // characters, is skipped with no node and no message.
                try
                {
                    di = new DirectoryInfo(folderProperties.Source);
                }
                catch (Exception ex) when (ex is ArgumentNullException || ex is SecurityException || ex is ArgumentException || ex is PathTooLongException) { }

                if (di != null)
                {
                    if (di.Exists)
                    {
                        AddFolderWithFiles(root, folderProperties, di);
                    }
                    else
                    {
                        // A configured folder that no longer exists still shows up, as a plain
                        // node with no ItemType or Properties set, so AddFile on it creates
                        // nothing.
                        TreeNodeContent folder = new TreeNodeContent
                        {
                            ItemName = di.Name,
                            Path = di.FullName,
                            ImageIcon = m_folderIcon
                        };

                        root.SubFiles.Add(folder);
                    }
                }
            }

            return fullTreeRoot;
        }

        internal List<CustomIntellisenseItem> GetIntellisenseItems()
        {
            // The list starts with two framework assemblies found through
            // IntellisenseAssemblyLoader and the three application assemblies beside the
            // executable; user libraries follow.
            string applicationDirectory = AppDomain.CurrentDomain.BaseDirectory;

            List<string> resources = new List<string>
            {
                IntellisenseAssemblyLoader.GetAssemblyStringsForSpecifiedAssemblies("System.Xml"),
                IntellisenseAssemblyLoader.GetAssemblyStringsForSpecifiedAssemblies("System.Windows.Forms"),
                Path.Combine(applicationDirectory, s_dordaVio), 
                Path.Combine(applicationDirectory, s_dordaVioDataAnalysis), 
                Path.Combine(applicationDirectory, s_dordaVioToolbox)
            };

            foreach (LibraryProperties lp in m_advancedMathManager.Settings.Libraries)
            {
                // Only libraries switched on by Use are added, and by their ShadowSource path
                // rather than their Source.
                if (lp.Use)
                {
                    resources.Add(lp.ShadowSource);
                }
            }

            return IntellisenseAssemblyLoader.LoadIntellisenseItems(resources);
        }

        private TreeNodeContent AddNewFile(FolderProperties folderProperties)
        {
            // Picks the first free name in the order NewScript1.cs, NewScript2.cs, and so on. A
            // folder holding NewScript1.cs and NewScript2.cs gets NewScript3.cs. Only top-level
            // .cs files are checked, with an ordinal comparison that ignores letter case.
            TreeNodeContent newFile = null;
            DirectoryInfo di = new DirectoryInfo(folderProperties.Source);
            // This listing sits outside the try below, so a missing folder's exception reaches the
            // caller.
            FileInfo[] fileInfoArray = di.GetFiles("*.cs", SearchOption.TopDirectoryOnly);

            string newFileName = null;
            for (int i = 1; i != int.MaxValue; i++)
            {
                newFileName = string.Format("NewScript{0}.cs", i.ToString());
                bool nameExists = false;

                foreach (FileInfo fileInfo in fileInfoArray)
                {
                    if (string.Equals(fileInfo.Name, newFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        nameExists = true;
                        break;
                    }
                }

                //Checking fileInfoArray.Length ensures we will add an initial script to empty folders.
                if (!nameExists || fileInfoArray.Length == 0)
                {
                    break;
                }
            }

            if (newFileName != null)
            {
                string filePathName = folderProperties.Source + "\\" + newFileName;

                bool failedToCreateFile = true;
                string exceptionMessage = string.Empty;
                try
                {
                    // File.CreateText overwrites any existing file of that name; the new script
                    // holds the four using lines and nothing else.
                    using (StreamWriter sw = File.CreateText(filePathName))
                    {
                        sw.WriteLine("using DordaVio;");
                        sw.WriteLine("using DordaVio.DataAnalysis;");
                        sw.WriteLine("using System;");
                        sw.WriteLine("using System.ComponentModel;");
                        sw.Close();
                    }

                    failedToCreateFile = false;
                    // The node is built only after the file is written, so a failed write returns
                    // null.
                    newFile = new TreeNodeContent
                    {
                        ItemName = newFileName,
                        Path = filePathName,
                        ImageIcon = m_csharpIcon,
                        Properties = new FileProperties(newFileName, filePathName),
                        ItemType = TreeNodeItemType.File
                    };
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is ArgumentException || ex is PathTooLongException || ex is DirectoryNotFoundException || ex is NotSupportedException)
                {
                    exceptionMessage = (ex).Message;
                }

                if (failedToCreateFile)
                {
                    StringBuilder failToRemoveMessage = new StringBuilder("Failed to create the file.");
                    failToRemoveMessage.Append(filePathName);
                    failToRemoveMessage.AppendLine();
                    failToRemoveMessage.Append(exceptionMessage);
                    MessageBox.Show(failToRemoveMessage.ToString(), "Failed to create file.");
                }
            }

            return newFile;
        }

        /// <summary>
        /// Builds one folder node with a child for each top-level .cs file and attaches it under
        /// root.
        /// </summary>
        private void AddFolderWithFiles(TreeNodeContent root, FolderProperties folderProperties, DirectoryInfo di)
        {
            try
            {
                // Files are listed before the folder node is added, so a listing failure leaves
                // the tree unchanged and only shows a message; exceptions other than the two
                // caught types reach the caller.
                FileInfo[] fileInfoArray = di.GetFiles("*.cs", SearchOption.TopDirectoryOnly);
                TreeNodeContent folder = new TreeNodeContent
                {
                    ItemName = di.Name,
                    Path = di.FullName,
                    ItemType = TreeNodeItemType.Folder,
                    ImageIcon = m_folderIcon,
                    Properties = folderProperties
                };

                root.SubFiles.Add(folder);

                foreach (FileInfo fileInfo in fileInfoArray)
                {
                    FileProperties fileProperties = new FileProperties()
                    {
                        Name = fileInfo.Name,
                        Source = fileInfo.FullName
                    };

                    TreeNodeContent file = new TreeNodeContent
                    {
                        ItemName = fileInfo.Name,
                        Path = fileInfo.FullName,
                        ImageIcon = m_csharpIcon,
                        ItemType = TreeNodeItemType.File,
                        Properties = fileProperties
                    };

                    folder.SubFiles.Add(file);
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is DirectoryNotFoundException)
            {
                StringBuilder failToRemoveMessage = new StringBuilder("Failed to add folder.");
                failToRemoveMessage.Append(di.FullName);
                failToRemoveMessage.AppendLine();
                failToRemoveMessage.Append(ex.Message);
                MessageBox.Show(failToRemoveMessage.ToString(), "Failed to add folder.");
            }
        }
    }
}
