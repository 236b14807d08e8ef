using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Qualefen.UI;
using DordaVio.Toolbox.AdvancedMath.Views.AdvancedMathScriptEditorControls;
using Syncfusion.UI.Xaml.TreeView;
using Syncfusion.UI.Xaml.TreeView.Engine;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels
{
    /// <summary>
    /// tree view view model
    /// </summary>
    public class ScriptEditorTreeViewModel:INotifyPropertyChanged, IDisposable
    {
        #region Constructor
        /// <summary>
        /// Wires every tree and context-menu command, then loads the tree. Field initialisers have
        /// already created the helper and fetched the manager singleton, so both can be used here.
        /// </summary>
        internal ScriptEditorTreeViewModel()
        {
            AddFolderCommand = new SimpleCommand(AddFolder);
            AddNewFileCommand = new SimpleCommand(AddNewFile);
            RemoveFolderCommand = new SimpleCommand(RemoveFolder);
            OpenFileCommand = new SimpleCommand(OpenFile);
            DeleteFileCommand = new SimpleCommand(DeleteFile);
            RenameFileCommand = new SimpleCommand(RenameFile);
            MoveFileCommand = new SimpleCommand(MoveFile);
            SetSelectedNameIsEditedCommand = new SimpleCommand<TreeViewItemEndEditEventArgs>(SetSelectedNameIsEdited);
            ShowItemContextMenuCommand = new SimpleCommand<ItemContextMenuOpeningEventArgs>(ShowItemContextMenu);
            OpenSelectedItemOnDoubleTapCommand = new SimpleCommand<ItemDoubleTappedEventArgs>(OpenSelectedFile);
            SelectItemOnSingleTapCommand = new SimpleCommand<ItemTappedEventArgs>(SelectFile);
            SyntaxEditorViewModel = new SyntaxEditorViewModel();
            // Fetched once and shared by every EditorFileViewModel this class creates, in OpenFile
            // and SetUnderline.
            m_allIntellisenseItems = m_scriptEditorTreeHelper.GetIntellisenseItems();
            // This replaces the empty collection from the initialiser. The rest of the class
            // relies on NodeCollection[0] being the single root whose SubFiles are folders, each
            // holding files: three levels, matching context-menu levels 0, 1 and 2.
            NodeCollection = m_scriptEditorTreeHelper.GenerateSource();
        }
        #endregion

        #region Properties
        /// <summary>
        /// item source for tree view
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<TreeNodeContent> NodeCollection { get; set; } = new System.Collections.ObjectModel.ObservableCollection<TreeNodeContent>();

        /// <summary>
        /// boolean determining if a sub folder or file is selected
        /// </summary>
        public bool IsSubFolderOrFileSelected
        {
            get { return m_isFolderSelected; }
            set
            {
                if (m_isFolderSelected != value)
                {
                    m_isFolderSelected = value;
                    OnPropertyChanged("IsSubFolderOrFileSelected");
                }
            }
        }

        /// <summary>
        /// simple command to add folder
        /// </summary>
        public SimpleCommand AddFolderCommand { get; }

        /// <summary>
        /// simple command to add new file
        /// </summary>
        public SimpleCommand AddNewFileCommand { get; }

        /// <summary>
        /// simple command to remove folder
        /// </summary>
        public SimpleCommand RemoveFolderCommand { get; }

        /// <summary>
        /// simple command to open file
        /// </summary>
        public SimpleCommand OpenFileCommand { get; }

        /// <summary>
        /// simple command to delete file
        /// </summary>
        public SimpleCommand DeleteFileCommand { get; }

        /// <summary>
        /// simple command to rename file
        /// </summary>
        public SimpleCommand RenameFileCommand { get; }

        /// <summary>
        /// simple command to move file
        /// </summary>
        public SimpleCommand MoveFileCommand { get; }

        /// <summary>
        /// simple command to show item context menu
        /// </summary>
        public SimpleCommand<ItemContextMenuOpeningEventArgs> ShowItemContextMenuCommand { get; }

        /// <summary>
        /// simple command to set selected name is edited
        /// </summary>
        public SimpleCommand<TreeViewItemEndEditEventArgs> SetSelectedNameIsEditedCommand { get; }

        /// <summary>
        /// simple command to open selected item on double tap
        /// </summary>
        public SimpleCommand<ItemDoubleTappedEventArgs> OpenSelectedItemOnDoubleTapCommand { get; }

        /// <summary>
        /// simple command to select an item on single tap
        /// </summary>
        public SimpleCommand<ItemTappedEventArgs> SelectItemOnSingleTapCommand { get; }

        /// <summary>
        /// tree node content
        /// </summary>
        public TreeNodeContent SelectedItem
        {
            get
            {
                return m_selectedItem;
            }
            set
            {
                if (m_selectedItem != value)
                {
                    m_selectedItem = value;

                    // Setting null leaves IsSubFolderOrFileSelected at its previous value.
                    if (m_selectedItem != null)
                    {
                        // Only a Folder gives false; every other item type gives true.
                        if (m_selectedItem.ItemType == TreeNodeItemType.Folder)
                        {
                            IsSubFolderOrFileSelected = false;
                        }
                        else
                        {
                            IsSubFolderOrFileSelected = true;
                        }
                    }

                    // Raised for null too, so bindings see the selection being cleared.
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// syntax editor view model
        /// </summary>
        public SyntaxEditorViewModel SyntaxEditorViewModel
        {
            get
            {
                return m_syntaxEditorViewModel;
            }
            set
            {
                if (m_syntaxEditorViewModel != value)
                {
                    m_syntaxEditorViewModel = value;
                    OnPropertyChanged("SyntaxEditorViewModel");
                }
            }
        }

        /// <summary>
        /// selected error
        /// </summary>
        public Error SelectedError
        {
            get
            {
                return m_selectedError;
            }

            set
            {
                // Re-selecting the same error does nothing. If the error's file is already open in
                // a tab, that tab is selected and underlined, but only if its View exists.
                // Otherwise the file is looked up two levels below the root and opened through
                // SetUnderline. Both lookups compare paths exactly, so they must match the
                // first-letter-upper-cased FileName that LoadErrors builds.
                if (m_selectedError != value)
                {
                    // update the selected error
                    m_selectedError = value;

                    // if not null
                    if (m_selectedError != null)
                    {
                        // search current tab items for file
                        EditorFileViewModel tabItem = SyntaxEditorViewModel.TabItems.FirstOrDefault(x => x.DocumentSource == m_selectedError.FileName);

                        // if not found
                        if (tabItem == null)
                        {
                            // search for the item
                            SelectedItem = NodeCollection[0].SubFiles.SelectMany(content => content.SubFiles).FirstOrDefault(x => x.Path == m_selectedError.FileName);

                            // if not null
                            if (SelectedItem != null)
                            {
                                // set underline
                                SetUnderline(m_selectedError);
                            }
                        }
                        // else not null
                        else if (tabItem.View != null)
                        {
                            // set selected item
                            SyntaxEditorViewModel.SelectedItem = tabItem;

                            // underline error
                            tabItem.View.UnderlineError(m_selectedError);
                        }
                    }
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// add new folder
        /// </summary>
        internal void AddFolder()
        {
            // Always adds under the root, whatever node is selected.
            m_scriptEditorTreeHelper.AddFolder(NodeCollection[0]);
        }

        /// <summary>
        /// add new file to folder
        /// </summary>
        internal void AddNewFile()
        {
            // if selected node is not null
            if (m_selectedNode != null)
            {
                // add the file
                TreeNodeContent file = m_scriptEditorTreeHelper.AddFile(m_selectedNode);

                // if not null
                if (file != null)
                {
                    // subscribe to name updated event
                    file.NameUpdated += file_NameUpdated;

                    // loop through each of the nodes
                    foreach (TreeNodeContent nodeCollectionItem in NodeCollection[0].SubFiles)
                    {
                        // determine node type
                        if (((TreeNodeContent)m_selectedNode.Content).ItemType == TreeNodeItemType.File)
                        {
                            // if the node collection item is not the parent node
                            if (nodeCollectionItem != m_selectedNode.ParentNode.Content)
                            {
                                // hop out of iteration
                                continue;
                            }

                            // else add the tree node content to the list
                            nodeCollectionItem.SubFiles.Add(file);

                            // set the selected file to be the added file
                            SelectedItem = file;

                            // get out of the iteration
                            break;
                        }

                        // if node collection item is the same as the selected node
                        if (nodeCollectionItem == m_selectedNode.Content)
                        {
                            // add the tree node content to the list
                            nodeCollectionItem.SubFiles.Add(file);

                            // set the selected file to be the added file
                            SelectedItem = file;

                            // get out of the iteration
                            break;
                        }
                    }

                    // open the file
                    OpenFile();
                }
            }
        }

        /// <summary>
        /// update the settings when required
        /// </summary>
        internal void UpdateSettings()
        {
            // cast to folder properties
            var folderPropertyItem = SelectedItem.Properties as FolderProperties;

            // if not null
            if (folderPropertyItem != null)
            {
                // loop through the collected settings re: folders
                foreach (FolderProperties folder in m_advancedMathManager.Settings.Folders)
                {
                    // if selected folders are the same
                    if (folder.Source == folderPropertyItem.Source)
                    {
                        // update the props
                        folder.FolderUse = folderPropertyItem.FolderUse;
                        // FolderUse and Build are the only properties copied back. The settings
                        // entry is matched by Source, and the break means only the first match is
                        // updated.
                        folder.Build = folderPropertyItem.Build;
                        break;
                    }
                }
            }

            // refresh settings
            m_advancedMathManager.Settings.UpdateSettings();
        }

        /// <summary>
        /// remove folder in tree view
        /// </summary>
        private void RemoveFolder()
        {
            // get the selected folder
            TreeNodeContent selectedFolder = (TreeNodeContent)m_selectedNode.Content;

            // loop through each item in folder
            foreach (TreeNodeContent folder in selectedFolder.SubFiles)
            {
                // remove from syntax editor view model
                SyntaxEditorViewModel.DeleteFile(folder.Path);
            }

            // perform removal
            m_scriptEditorTreeHelper.RemoveFolder(NodeCollection, (TreeNodeContent)m_selectedNode.Content);
        }

        /// <summary>
        /// open file
        /// </summary>
        private void OpenFile()
        {
            // generate the new editorfile
            EditorFileViewModel newFile = new EditorFileViewModel(SelectedItem.ItemName, SelectedItem.Path, m_allIntellisenseItems);

            // open the editorviewmodel file
            SyntaxEditorViewModel.OpenFile(newFile);
        }

        /// <summary>
        /// delete file
        /// </summary>
        private void DeleteFile()
        {
            // dereference name changed event
            TreeNodeContent item = (TreeNodeContent)m_selectedNode.Content;
            // The handler is detached before the helper deletes the node, so the removed node no
            // longer drives tab renames.
            item.NameUpdated -= file_NameUpdated;

            // delete file
            if (m_scriptEditorTreeHelper.DeleteFile(item))
            {
                // remove from shown items
                SyntaxEditorViewModel.DeleteFile(SelectedItem.Path);

                // loop through each file
                foreach (TreeNodeContent file in NodeCollection[0].SubFiles)
                {
                    // if parent found
                    if (file.SubFiles.Contains(SelectedItem))
                    {
                        // Only the first folder that holds the selected item is changed, because
                        // both branches below return.
                        file.SubFiles.Remove(SelectedItem);

                        // update selected item
                        if (file.SubFiles.Count != 0)
                        {
                            // Selection moves to the last remaining file in the same folder, e.g.
                            // with three files left it becomes index 2.
                            SelectedItem = file.SubFiles[file.SubFiles.Count - 1];
                            return;
                        }
                        // Once the folder is empty, the folder itself becomes the selection.
                        SelectedItem = (TreeNodeContent)m_selectedNode.ParentNode.Content;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// rename file
        /// </summary>
        private void RenameFile()
        {
            // if they are not the same change selected item
            if (SelectedItem != m_selectedNode.Content)
            {
                // Aligns SelectedItem with the node the menu was opened on before editing begins.
                SelectedItem = (TreeNodeContent)m_selectedNode.Content;
            }

            // key event args for f2
            KeyEventArgs e = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.F2)
            {
                RoutedEvent = Keyboard.KeyDownEvent
            };

            // process the input
            InputManager.Current.ProcessInput(e);
        }

        /// <summary>
        /// move a file
        /// </summary>
        private void MoveFile()
        {
            // create move file view model
            MoveFileViewModel moveFileVM = new MoveFileViewModel();

            // loop through avaliable items
            foreach (TreeNodeContent folder in NodeCollection[0].SubFiles)
            {
                // if not the same
                if (folder != (m_selectedNode.ParentNode.Content as TreeNodeContent))
                {
                    // The file's current folder is left out, so the dialog offers only other
                    // folders as destinations.
                    moveFileVM.NodeCollection.Add(folder);
                }
            }

            // generate the control
            MoveFileWindow moveFileWindow = new MoveFileWindow(moveFileVM);
            // ShowDialog returns bool?. Only an explicit true continues, while false or null
            // leaves tree and tabs untouched. After a move the new node gains the handler and the
            // old node loses it and leaves its folder. Every folder whose ItemName equals the
            // chosen one receives the file. The open tab is then retargeted from the old path to
            // the new one.
            var resultOfDialog = moveFileWindow.ShowDialog();

            // if result is ok
            if (resultOfDialog != null && resultOfDialog.GetValueOrDefault())
            {
                // get the selected item
                TreeNodeContent selectedItem = SelectedItem;

                // perform the move
                TreeNodeContent moveResult = m_scriptEditorTreeHelper.PerformFileMove(selectedItem, selectedItem.Path, System.IO.Path.Combine(moveFileVM.SelectedItem.Path, selectedItem.ItemName), (FileProperties)SelectedItem.Properties);

                // if not null
                if (moveResult != null)
                {
                    // subscribe to nameupdated event
                    moveResult.NameUpdated += file_NameUpdated;

                    // set the selected item
                    SelectedItem = moveResult;

                    // loop through items to collect the folder to move to and the parent folder
                    foreach (TreeNodeContent folder in NodeCollection[0].SubFiles)
                    {
                        // if folder name is the same
                        if (folder.ItemName == moveFileVM.SelectedItem.ItemName)
                        {
                            // add to directory
                            folder.SubFiles.Add(SelectedItem);
                        }
                        
                        // else if contains old path
                        else if (folder.SubFiles.Contains(selectedItem))
                        {
                            // dereference
                            selectedItem.NameUpdated -= file_NameUpdated;

                            // remove from directory
                            folder.SubFiles.Remove(selectedItem);
                        }
                    }

                    // update syntax editor
                    SyntaxEditorViewModel.UpdateFileName(SelectedItem.ItemName, selectedItem.Path, SelectedItem.Path);
                }
            }
        }

        /// <summary>
        /// creating context menu items
        /// </summary>
        private void ShowItemContextMenu(ItemContextMenuOpeningEventArgs e)
        {
            // update selected node
            m_selectedNode = e.MenuInfo.Node;

            // set selected item
            SelectedItem = (TreeNodeContent)m_selectedNode.Content;

            // get level of node
            int level = e.MenuInfo.Node.Level;

            // loop through the items to allocate visibility
            switch (level)
            {
                // root folders
                case 0:
                    {
                        // Menu indexes are positions in ContextMenu.Items, so reordering the menu
                        // means updating the s_includedMenuItemsLevel arrays. Every item is cast
                        // to MenuItem, so a Separator or other element there would throw
                        // InvalidCastException.
                        for (int i = 0; i < e.ContextMenu.Items.Count; i++)
                        {
                            // set visibility
                            SetMenuItemsVisibility(s_includedMenuItemsLevel0, i, (System.Windows.Controls.MenuItem)e.ContextMenu.Items[i]);
                        }

                        return;
                    }

                // folders
                case 1:
                    {
                        // Level 1 nodes are the folders under the root.
                        for (int i = 0; i < e.ContextMenu.Items.Count; i++)
                        {
                            // set visibility
                            SetMenuItemsVisibility(s_includedMenuItemsLevel1, i, (System.Windows.Controls.MenuItem)e.ContextMenu.Items[i]);
                        }

                        return;
                    }

                // files
                case 2:
                    {
                        // Level 2 nodes are the files.
                        for (int i = 0; i < e.ContextMenu.Items.Count; i++)
                        {
                            // set visibility
                            SetMenuItemsVisibility(s_includedMenuItemsLevel2, i, (System.Windows.Controls.MenuItem)e.ContextMenu.Items[i]);
                        }
                        return;
                    }

                // Nodes deeper than level 2 leave the menu visibility unchanged.
                default:
                    return;
            }
        }

        /// <summary>
        /// underline error
        /// </summary>
        /// <param name="error"></param>
        private void SetUnderline(Error error)
        {
            // create the file
            EditorFileViewModel newFile = new EditorFileViewModel(System.IO.Path.GetFileName(error.FileName), error.FileName, m_allIntellisenseItems);

            // add the file to the editor
            SyntaxEditorViewModel.TabItems.Add(newFile);

            // set the selected error
            newFile.SelectedError = SelectedError;
            
            // generate the file
            SyntaxEditorViewModel.OpenFile(newFile);
        }

        /// <summary>
        /// select tree view item
        /// </summary>
        private void SelectFile(object eventArgs)
        {
            // cast item tapped event args
            ItemTappedEventArgs scriptEditorItemTapped = eventArgs as ItemTappedEventArgs;

            // if not null
            if (scriptEditorItemTapped != null)
            {
                // update the node
                m_selectedNode = scriptEditorItemTapped.Node;
            }
        }

        /// <summary>
        /// open the selected file in the text editor
        /// </summary>
        /// <param name="eventArgs"></param>
        private void OpenSelectedFile(object eventArgs)
        {
            // cast item tapped event args
            ItemDoubleTappedEventArgs scriptEditorItemTapped = eventArgs as ItemDoubleTappedEventArgs;

            // if not null
            if (scriptEditorItemTapped != null)
            {
                // check that it is a file
                if (((TreeNodeContent)scriptEditorItemTapped.Node.Content).ItemType == TreeNodeItemType.File)
                {
                    // open the file
                    OpenFile();
                }
            }
        }

        /// <summary>
        /// sets selected name as edited
        /// </summary>
        /// <param name="eventArgs"></param>
        private void SetSelectedNameIsEdited(object eventArgs)
        {
            // cast treeviewitemendeditevents to node content
            var scriptEditorItemEndEdit = (TreeViewItemEditEventArgs)eventArgs;
            // The node content must be a TreeNodeContent, or this cast throws.
            var node = (TreeNodeContent)scriptEditorItemEndEdit.Node.Content;
            // This class only ever sets the flag to true; it is never reset here.
            node.IsNameEdited = true;
        }

        /// <summary>
        /// sets the visibility of the menu items
        /// </summary>
        /// <param name="includedMenuItems"></param>
        /// <param name="item"></param>
        /// <param name="menuItem"></param>
        private void SetMenuItemsVisibility(int[] includedMenuItems, int item, System.Windows.Controls.MenuItem menuItem)
        {
            // determine visibility of items
            if (includedMenuItems.Contains(item))
            {
                // Menu items are collapsed rather than hidden, so excluded entries take no space
                // in the menu.
                menuItem.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                menuItem.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// called when name updated event fires
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void file_NameUpdated(object sender, TreeNodeContent e)
        {
            // The node is passed as the event argument, carrying both OldPath and Path.
            // UpdateFileName does nothing when no tab has OldPath.
            SyntaxEditorViewModel.UpdateFileName(e.ItemName, e.OldPath, e.Path);
        }

        /// <summary>
        /// invokes inotifypropertychanged event
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke means having no subscribers is not an error.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// called when view is loaded
        /// </summary>
        internal void ControlLoaded()
        {
            // loop through the root nodes
            foreach (TreeNodeContent rootNode in NodeCollection.SelectMany(content => content.SubFiles).SelectMany(subContent => subContent.SubFiles))
            {
                // subscribe to the name updated element
                rootNode.NameUpdated += file_NameUpdated;

                // check if last session it was open
                if (m_advancedMathManager.Settings.OpenFiles.ContainsKey(rootNode.Path))
                {
                    // set the selected item
                    SelectedItem = rootNode;

                    // open the file
                    OpenFile();
                }
            }
        }

        /// <summary>
        /// dispose event
        /// </summary>
        public void Dispose()
        {
            // Detaches NameUpdated from every file node two levels below the roots. This is the
            // same set ControlLoaded subscribes, plus any files added or moved in since.
            Dispose(true);
            // Dispose(bool) releases only managed event handlers, so there is nothing for a
            // finaliser to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// performs disposiion
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // if dispoisng
            if (disposing)
            {
                // loop through event handlers
                foreach (TreeNodeContent rootNode in NodeCollection.SelectMany(content => content.SubFiles).SelectMany(subContent => subContent.SubFiles))
                {
                    // dereference
                    rootNode.NameUpdated -= file_NameUpdated;
                }
            }
        }

        #endregion

        #region Fields
        /// <summary>
        /// Level 0, the root, shows menu item 0 only.
        /// </summary>
        private static readonly int[] s_includedMenuItemsLevel0 = new int[] { 0};
        /// <summary>
        /// Level 1, a folder, shows menu items 1 and 2.
        /// </summary>
        private static readonly int[] s_includedMenuItemsLevel1 = new int[] { 1, 2};
        /// <summary>
        /// Level 2, a file, shows menu items 3 to 6.
        /// </summary>
        private static readonly int[] s_includedMenuItemsLevel2 = new int[] { 3, 4, 5, 6};

        private readonly ScriptEditorTreeHelper m_scriptEditorTreeHelper = new ScriptEditorTreeHelper();
        /// <summary>
        /// This is the same singleton SyntaxEditorViewModel uses, so OpenFiles entries written
        /// there are the ones ControlLoaded reads.
        /// </summary>
        private readonly AdvancedMathManager m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
        private bool m_isFolderSelected;
        private TreeNodeContent m_selectedItem;
        /// <summary>
        /// The node last tapped or right-clicked. It can differ from SelectedItem, and the add,
        /// delete, rename, move and remove commands act on it.
        /// </summary>
        private TreeViewNode m_selectedNode;
        private SyntaxEditorViewModel m_syntaxEditorViewModel;
        private Error m_selectedError;
        private readonly List<CustomIntellisenseItem> m_allIntellisenseItems;
        #endregion

        #region Events
        /// <summary>
        /// property changed handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
