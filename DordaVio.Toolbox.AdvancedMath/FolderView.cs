/*
 * Shows script folders and their top-level .cs files as a tree above a property grid. The user can
 * add or remove folders and create, open, rename, move or delete files. The folder list lives in
 * the shared AdvancedMathManager settings. Most changes to folders or files end by calling
 * RefreshControl, which discards the whole tree and rebuilds it from those settings and the disk;
 * a Select helper then restores the selection by path, name or former index. Each node's Tag holds
 * a RootProperties, FolderProperties or FileProperties object, handlers branch on that type, and
 * outside code hears of changes through the four public events.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using DordaVio.Forms;
using System.Text;

namespace DordaVio.Toolbox.AdvancedMath
{
  /// <summary>
  /// RefreshControl fixes the tree shape: Nodes[0] is the single root, its children are folders,
  /// and their children are files. Every Select helper indexes Nodes[0] and relies on this shape.
  /// </summary>
  class FolderView : UserControl
  {
    #region Events
    /// <summary>
    /// Raised after a file was renamed in place or moved to another folder, with a
    /// MoveFileEventArgs holding the new and old full paths.
    /// </summary>
    public event EventHandler MoveFile;
    /// <summary>
    /// Raised with a FileEventArgs carrying the deleted file's full path, only on the branch
    /// reached after File.Delete returned.
    /// </summary>
    public event EventHandler RemoveFile;
    /// <summary>
    /// Raised with the new file's full path after its starter contents were written and before the
    /// tree is rebuilt.
    /// </summary>
    public event EventHandler NewFile;

    /// <summary>
    /// Carries no data; handlers read SelectedFileName, which is null when the chosen node is the
    /// root or a folder.
    /// </summary>
    public event EventHandler FileNodeSelected;
    #endregion

    #region Members
    /// <summary>
    /// Shared by the tree under the keys folder, folderNA and file, and cleared and refilled on
    /// every RefreshControl.
    /// </summary>
    ImageList m_imagelist;
    private System.ComponentModel.IContainer components;
    private SplitContainer splitContainer1;
    private TreeView m_scriptFileExplorer;
    private ContextMenu rootContextMenu;
    private MenuItem menuItemAddFolder;
    private ContextMenu folderContextMenu;
    private MenuItem menuItemNewFile;
    private ContextMenu fileContextMenu;
    private MenuItem menuItemDelete;
    private MenuItem menuItemRename;
    private PropertyGridEx m_scriptExplorerPropertyViewer;
    private MenuItem menuItemRemoveFolder;
    private MenuItem menuItemOpen;
    private MenuItem menuItemMove;
    /// <summary>
    /// Singleton whose Settings.Folders is what the tree is rebuilt from; AddFolder, RemoveFolder
    /// and UpdateSettings change it.
    /// </summary>
    private AdvancedMathManager m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
    #endregion

    public FolderView()
    {
      // Must run first, because RefreshControl fills m_scriptFileExplorer and assigns the context
      // menus that InitializeComponent creates.
      InitializeComponent();

      m_imagelist = new ImageList();
      m_imagelist.ImageSize = new Size(16, 16);
      m_imagelist.ColorDepth = ColorDepth.Depth32Bit;
      m_imagelist.TransparentColor = Color.Transparent;

      RefreshControl();
    }

    #region Properties
    /// <summary>
    /// Full path of the selected file, or null when the root or a folder is selected. A node must
    /// be selected, since SelectedNode.Tag is read without a null check.
    /// </summary>
    public string SelectedFileName
    {
      get
      {
        string name = null;
        FileProperties props = m_scriptFileExplorer.SelectedNode.Tag as FileProperties;
        if (props != null)
        {
          name = props.Source;
        }
        return name;
      }
    }

    /// <summary>
    /// Null for root and folder nodes; like SelectedFileName, it needs a selected node.
    /// </summary>
    private FileProperties SelectedFileProperty
    {
      get
      {
        return m_scriptFileExplorer.SelectedNode.Tag as FileProperties;
      }
    }
    #endregion

    #region Helper functions
    /// <summary>
    /// Rebuilds the tree from scratch, so every earlier TreeNode and FileProperties object is
    /// discarded. Callers that want to keep a selection must record it before calling and restore
    /// it afterwards. BeginUpdate and EndUpdate stop the control from repainting while nodes are
    /// added.
    /// </summary>
    private void RefreshControl()
    {
      m_scriptFileExplorer.BeginUpdate();
      m_scriptFileExplorer.Nodes.Clear();

      // Images are read from resources embedded with this type on each rebuild.
      Icon folderIcon = new System.Drawing.Icon(this.GetType(), "Folder.ico");
      Bitmap folderNAIcon = new Bitmap(this.GetType(), "FolderNA.PNG");
      Bitmap fileIcon = new Bitmap(this.GetType(), "C#File.png");

      m_imagelist.Images.Clear();
      m_imagelist.Images.Add("folder", folderIcon);
      m_imagelist.Images.Add("folderNA", folderNAIcon);
      m_imagelist.Images.Add("file", fileIcon);
      m_scriptFileExplorer.ImageList = m_imagelist;

      // The root is added before any folder, so it is always Nodes[0].
      RootProperties rootProps = new RootProperties("Scripts");
      TreeNode rootNode = new TreeNode();
      rootNode.Text = "Scripts";
      rootNode.Tag = rootProps;
      rootNode.ContextMenu = rootContextMenu;
      rootNode.ImageKey = "folder";
      rootNode.SelectedImageKey = "folder";
      m_scriptFileExplorer.Nodes.Add(rootNode);

      foreach (FolderProperties folderProps in m_advancedMathManager.Settings.Folders)
      {
        DirectoryInfo folder = null;
        // A path that cannot form a DirectoryInfo (null, invalid, too long or denied) leaves
        // folder null, so that folder gets no node and is absent from the tree.
        try
        {
          folder = new DirectoryInfo(folderProps.Source);
        }
        catch (ArgumentNullException)
        {
        }
        catch (System.Security.SecurityException)
        {
        }
        catch (ArgumentException)
        {
        }
        catch (PathTooLongException)
        {
        }

        FileInfo[] files = null;

        if (folder != null)
        {
          if (folder.Exists)
          {
            // Only *.cs files directly in the folder are listed; subfolders are not scanned.
            files = folder.GetFiles("*.cs", SearchOption.TopDirectoryOnly);
            TreeNode folderNode = new TreeNode();
            folderNode.Text = folder.Name;
            folderNode.Tag = folderProps;
            folderNode.ContextMenu = folderContextMenu;
            folderNode.ImageKey = "folder";
            folderNode.SelectedImageKey = "folder";
            rootNode.Nodes.Add(folderNode);
            foreach (FileInfo fInfo in files)
            {
              FileProperties fileProps = new FileProperties(fInfo.Name, fInfo.FullName);
              TreeNode fileNode = new TreeNode();
              fileNode.Text = fInfo.Name;
              fileNode.Tag = fileProps;
              fileNode.ContextMenu = fileContextMenu;
              fileNode.ImageKey = "file";
              fileNode.SelectedImageKey = "file";
              folderNode.Nodes.Add(fileNode);
            }
          }
          else
          {
            // A configured folder that no longer exists still gets a node. It shows the folderNA
            // image, has no context menu and no children, but can still be selected and shown in
            // the grid.
            TreeNode folderNode = new TreeNode();
            folderNode.Text = folder.Name;
            folderNode.Tag = folderProps;
            folderNode.ImageKey = "folderNA";
            folderNode.SelectedImageKey = "folderNA";
            rootNode.Nodes.Add(folderNode);
          }
        }
      }

      m_scriptFileExplorer.ExpandAll();
      m_scriptFileExplorer.EndUpdate();
    }

    /// <summary>
    /// Selects the folder node whose Source equals directory by exact, case-sensitive string
    /// comparison. If none matches, the selection is left unchanged.
    /// </summary>
    private void SelectFolderNode(string directory)
    {
      TreeNode rootNode = m_scriptFileExplorer.Nodes[0];
      foreach(TreeNode node in rootNode.Nodes)
      {
        FolderProperties folderProps = node.Tag as FolderProperties;
        if(folderProps != null)
        {
          if(folderProps.Source == directory)
          {
            m_scriptFileExplorer.SelectedNode = node;
            m_scriptFileExplorer.Refresh();
            return;
          }
        }
      }
    }

    /// <summary>
    /// Selects the folder at index, clamped to the last folder, or the root when no folders remain.
    /// Example: after removing the third of three folders, index 2 with nodeCount 2 becomes 1, the
    /// new last folder.
    /// </summary>
    private void SelectFolderNode(int index)
    {
      TreeNode rootNode = m_scriptFileExplorer.Nodes[0];
      int nodeCount = rootNode.Nodes.Count;
      if (nodeCount > 0)
      {
        if (nodeCount <= index)
          index = nodeCount - 1;
        m_scriptFileExplorer.SelectedNode = rootNode.Nodes[index];
      }
      else
      {
        m_scriptFileExplorer.SelectedNode = rootNode;
      }
      m_scriptFileExplorer.Refresh();
    }

    /// <summary>
    /// Finds the folder by exact Source match, then the file by its displayed name. The search
    /// stops at the first matching folder even when the file is not in it.
    /// </summary>
    private void SelectFileNode(string folder, string fileName)
    {
      TreeNode rootNode = m_scriptFileExplorer.Nodes[0];
      foreach (TreeNode folderNode in rootNode.Nodes)
      {
        FolderProperties folderProps = folderNode.Tag as FolderProperties;
        if (folderProps != null)
        {
          if (folderProps.Source == folder)
          {
            foreach (TreeNode fileNode in folderNode.Nodes)
            {
              if (fileNode.Text == fileName)
              {
                m_scriptFileExplorer.SelectedNode = fileNode;
                m_scriptFileExplorer.Refresh();
                return;
              }
            }
            return;
          }
        }
      }
    }

    /// <summary>
    /// Selects the file at index in the folder whose Source equals folder, clamped to the last
    /// file, or the folder itself when it is empty. Example: deleting the last of four files passes
    /// index 3; the folder now has 3 files, so index 2 is selected.
    /// </summary>
    private void SelectFileNode(string folder, int index)
    {
      TreeNode rootNode = m_scriptFileExplorer.Nodes[0];
      
      foreach (TreeNode folderNode in rootNode.Nodes)
      {
        FolderProperties folderProps = folderNode.Tag as FolderProperties;
        if (folderProps != null)
        {
          if (folderProps.Source == folder)
          {
            int nodeCount = folderNode.Nodes.Count;
            if (nodeCount > 0)
            {
              if (nodeCount <= index)
                index = nodeCount - 1;
              m_scriptFileExplorer.SelectedNode = folderNode.Nodes[index];
            }
            else
            {
              m_scriptFileExplorer.SelectedNode = folderNode;
            }
          }
        }
      }
      m_scriptFileExplorer.Refresh();
    }

    /// <summary>
    /// Creates the first unused NewScriptN.cs in the folder, writes starter using lines, raises
    /// NewFile, then rebuilds the tree with the new file selected. A null folder, which is what the
    /// root node's Tag yields, does nothing.
    /// </summary>
    private void AddNewFile(FolderProperties folderProperties)
    {
      if (folderProperties != null)
      {
        DirectoryInfo folder = new DirectoryInfo(folderProperties.Source);
        FileInfo[] files = folder.GetFiles("*.cs", SearchOption.TopDirectoryOnly);
        string filename = null;

        // Tries NewScript1.cs, NewScript2.cs and so on against the files read above, ignoring
        // case. Example: with NewScript1.cs and newscript2.cs present, i=1 and i=2 match and i=3
        // gives NewScript3.cs.
        for (int i = 1; i != Int32.MaxValue; ++i)
        {
          filename = string.Format("NewScript{0}.cs", i.ToString());
          bool found = false;

          foreach (FileInfo f in files)
          {
            if (string.Equals(f.Name, filename, StringComparison.OrdinalIgnoreCase))
            {
              found = true;
              break;
            }
          }
          // files.Length == 0 also ends the search, so an empty folder takes NewScript1.cs on the
          // first pass.
          if (!found || files.Length == 0)
            break;
        }

        if (filename != null)
        {
          string filepath = folderProperties.Source + "\\" + filename;
          bool isError = true;
          string errMessage = "";

          try
          {
            // File.CreateText overwrites an existing file, but the loop above already picked a
            // name that was absent when the folder was read.
            using (StreamWriter sw = File.CreateText(filepath))
            {
              sw.WriteLine("using DordaVio;");
              sw.WriteLine("using DordaVio.DataAnalysis;");
              sw.WriteLine("using System;");
              sw.WriteLine("using System.ComponentModel;");
              sw.Close();
            }
            // NewFile fires before the rebuild, so handlers run while the old tree is still shown.
            FileEventArgs e = new FileEventArgs(filepath);
            if (NewFile != null)
              NewFile(this, e);

            this.RefreshControl();
            // The rebuild discarded the old nodes, so the new file is found again by folder path
            // and name.
            this.SelectFileNode(folderProperties.Source, filename);
            // Reached only when writing, raising the event and rebuilding all completed. Any of
            // the caught exceptions leaves isError true and shows the message below.
            isError = false;
          }
          catch (UnauthorizedAccessException ex)
          {
            errMessage = ex.Message;
          }
          catch (ArgumentException ex)
          {
            errMessage = ex.Message;
          }
          catch (PathTooLongException ex)
          {
            errMessage = ex.Message;
          }
          catch(DirectoryNotFoundException ex)
          {
            errMessage = ex.Message;
          }
          catch (NotSupportedException ex)
          {
            errMessage = ex.Message;
          }
          if (isError)
          {
            StringBuilder sb = new StringBuilder("Failed to create the file ");
            sb.Append(filepath);
            sb.AppendLine();
            sb.Append(errMessage);
            MessageBox.Show(sb.ToString(), "Failed to create file");
          }
        }
      }
    }
    #endregion
    #region Events
    /// <summary>
    /// Fires for a double-click on any node, including the root and folders.
    /// </summary>
    private void m_scriptFileExplorer_DoubleClick(object sender, EventArgs e)
    {
      if(FileNodeSelected != null)
      {
        FileNodeSelected(this, new EventArgs());
      }
    }

    private void menuItemNewFile_Click(object sender, System.EventArgs e)
    {
      // The folder menu is attached only to folder nodes that exist on disk, so the Tag here is a
      // FolderProperties.
      AddNewFile(m_scriptFileExplorer.SelectedNode.Tag as FolderProperties);
    }

    private void m_scriptFileExplorer_AfterSelect(object sender, TreeViewEventArgs e)
    {
      // The grid edits the Tag object itself, so changes made there land on the node's properties
      // object.
      m_scriptExplorerPropertyViewer.SelectedObject = m_scriptFileExplorer.SelectedNode.Tag;
    }
    #endregion

    #region AddFolder
    /// <summary>
    /// Adds the picked folder to the shared settings, rebuilds the tree and selects the new folder
    /// by its full path. Cancelling the dialog changes nothing.
    /// </summary>
    public void AddFolder()
    {
      FolderBrowserDialog folderDlg = new FolderBrowserDialog();
      folderDlg.Description = "Please select a folder to add.";
      folderDlg.ShowNewFolderButton = true;
      folderDlg.RootFolder = Environment.SpecialFolder.Desktop;

      if(folderDlg.ShowDialog() == DialogResult.OK)
      {
        DirectoryInfo folder = new DirectoryInfo(folderDlg.SelectedPath);
        FolderProperties folderProps = new FolderProperties(folder.Name, folder.FullName);

        m_advancedMathManager.Settings.AddFolder(folderProps);

        RefreshControl();
        SelectFolderNode(folder.FullName);
      }
    }
    #endregion

    #region AddFile

    /// <summary>
    /// Adds a new script to the selected folder, or to the parent folder when a file is selected.
    /// With the root or nothing selected, no file is created.
    /// </summary>
    public void AddFile()
    {
      if(m_scriptFileExplorer.SelectedNode != null)
      {
        FolderProperties folderProps = null;
        FileProperties fileProps = m_scriptFileExplorer.SelectedNode.Tag as FileProperties;
       
        if(fileProps != null)
        {
          if(m_scriptFileExplorer.SelectedNode.Parent != null)
          {
            folderProps = m_scriptFileExplorer.SelectedNode.Parent.Tag as FolderProperties;          
          }
        }
        else 
        {
          folderProps = m_scriptFileExplorer.SelectedNode.Tag as FolderProperties;
        }
        AddNewFile(folderProps);
      }
    }

    /// <summary>
    /// True only for folder and file nodes, the cases in which AddFile finds a folder.
    /// </summary>
    public bool CanAddFile()
    {
      return m_scriptFileExplorer.SelectedNode != null && (m_scriptFileExplorer.SelectedNode.Tag is FolderProperties || m_scriptFileExplorer.SelectedNode.Tag is FileProperties);
    }
    #endregion

    private void menuItemAddFolder_Click(object sender, EventArgs e)
    {
      AddFolder();
    }

    /// <summary>
    /// Asks for confirmation, deletes the selected file, then either raises RemoveFile or shows the
    /// error. It then rebuilds the tree and selects the file now at the same position in that
    /// folder. Nothing happens for a non-file node or a No answer.
    /// </summary>
    private void DeleteSelectedFile()
    {
      string filepath = SelectedFileName;
      if (filepath != null)
      {
        string text = string.Format("Are you sure you wish to permanently delete {0}?", filepath);
        string caption = "Error Detected in Input";
        string errMessage = "";
        if (MessageBox.Show(text, caption, MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
          bool isError = false;
          // Built before the delete so the folder path is still available for reselecting after
          // the rebuild.
          FileInfo f = new FileInfo(filepath);
          try
          {
            File.Delete(filepath);
            // Set only after File.Delete returns, so in this method a true isError marks the
            // success branch that raises RemoveFile.
            isError = true;
          }
          catch (IOException ex)
          {
            errMessage = ex.Message;
          }
          catch (NotSupportedException ex)
          {
            errMessage = ex.Message;
          }
          catch (UnauthorizedAccessException ex)
          {
            errMessage = ex.Message;
          }
          if (isError)
          {
            FileEventArgs args = new FileEventArgs(filepath);
            if (RemoveFile != null)
              RemoveFile(this, args);
          }
          else
          {
            StringBuilder sb = new StringBuilder("Failed to remove the file ");
            sb.Append(filepath);
            sb.AppendLine();
            sb.Append(errMessage);
            MessageBox.Show(sb.ToString(), "Failed to remove file");
          }
          // The index is taken before RefreshControl, which replaces every node; the rebuild runs
          // whether or not the delete succeeded.
          int selIndex = m_scriptFileExplorer.SelectedNode.Index;
          RefreshControl();
          SelectFileNode(f.DirectoryName, selIndex);
        }
      }
    }

    private void menuItemDelete_Click(object sender, EventArgs e)
    {
      DeleteSelectedFile();
    }

    /// <summary>
    /// Right-click moves the selection to the clicked node, so context-menu handlers, which read
    /// SelectedNode, act on that node.
    /// </summary>
    private void m_scriptFileExplorer_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if(e.Button == MouseButtons.Right)
      {
        m_scriptFileExplorer.SelectedNode = e.Node;
      }
    }

    /// <summary>
    /// Removes the folder from the settings only; files on disk are untouched. The same position is
    /// then reselected, which SelectFolderNode clamps to the previous folder or the root.
    /// </summary>
    private void menuItemRemoveFolder_Click(object sender, EventArgs e)
    {
      if (m_scriptFileExplorer.SelectedNode.Tag is FolderProperties)
      {
        FolderProperties folderProps = m_scriptFileExplorer.SelectedNode.Tag as FolderProperties;
        if (folderProps != null)
        {
          m_advancedMathManager.Settings.RemoveFolder(folderProps);
          int selIndex = m_scriptFileExplorer.SelectedNode.Index;
          this.RefreshControl();
          SelectFolderNode(selIndex);
        }
      }
    }

    /// <summary>
    /// Renames the file on disk when a label edit ends. e.Label is null when the edit was cancelled
    /// or left unchanged, and then nothing is renamed.
    /// </summary>
    private void m_scriptFileExplorer_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
      string label = e.Label;
      if (label != null)
      {
        try
        {
          FileInfo newFileName = new FileInfo(e.Label);
          bool changeExtension = false;
          if (newFileName.Extension.CompareTo(".cs") != 0)
          {
            label += ".cs";
            changeExtension = true;
          }

          FileProperties fileProps = e.Node.Tag as FileProperties;
          if (fileProps != null)
          {
            string origFilePath = fileProps.Source;
            FileInfo origFile = new FileInfo(origFilePath);
            // The new name stays in the file's original folder.
            string movedFilePath = System.IO.Path.Combine(origFile.DirectoryName, label);
            string errMessage = "";
            try
            {
              File.Move(origFilePath, movedFilePath);
            }
            catch (IOException ex)
            {
              errMessage = ex.Message;
            }
            catch (UnauthorizedAccessException ex)
            {
              StringBuilder sb = new StringBuilder(ex.Message);
              sb.Append("\nMake sure the disk is not full or write-protected and that the file is not currently in use by another application.");
              errMessage = sb.ToString();
            }
            catch (NotSupportedException ex)
            {
              errMessage = ex.Message;
            }
            // An empty message means File.Move did not throw.
            if (errMessage.Length <= 0)
            {
              fileProps.Source = movedFilePath;
              FileInfo newFile = new FileInfo(movedFilePath);
              fileProps.Name = newFile.Name;
              MoveFileEventArgs args = new MoveFileEventArgs(movedFilePath, origFilePath);

              if (MoveFile != null)
                MoveFile(this, args);

              // When an extension was appended, the typed text is cancelled and the node text set
              // to the full name, so the tree matches the disk. Otherwise the typed label is
              // accepted as is.
              if (changeExtension)
              {
                e.CancelEdit = true;
                e.Node.EndEdit(false);
                e.Node.Text = label;
                this.Refresh();
              }
              else
              {
                e.Node.EndEdit(false);
              }
            }
            else
            {
              // The edit is cancelled and reopened so the user can try another name.
              e.CancelEdit = true;
              string msg = "Failed to rename the file " + origFilePath + "\n" + errMessage;
              MessageBox.Show(msg, "Failed to rename file");
              e.Node.BeginEdit();
            }
          }
          else
          {
            // Reached for a node without FileProperties; the edit is rejected and reopened.
            e.CancelEdit = true;
            MessageBox.Show("Invalid file name, file must have a .cs extension", "Failed to rename file");
            e.Node.BeginEdit();
          }
        }
        catch (Exception ex)
        {
          // Invalid characters in the label make FileInfo or Path.Combine throw, which lands here
          // and reopens the edit.
          e.CancelEdit = true;
          string msg = ex.Message;
          MessageBox.Show(msg, "Failed to rename file");
          e.Node.BeginEdit();
        }
      }
      // Refreshed on every path, so the grid shows the updated Name and Source after a rename.
      this.m_scriptExplorerPropertyViewer.Refresh();
    }

    /// <summary>
    /// Ends editing at once on root and folder nodes, so only file names can be edited in place.
    /// </summary>
    private void m_scriptFileExplorer_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
      if(!(e.Node.Tag is FileProperties))
      {
        e.Node.EndEdit(true);
      }
    }

    private void menuItemRename_Click(object sender, EventArgs e)
    {
      m_scriptFileExplorer.SelectedNode.BeginEdit();
    }

    /// <summary>
    /// Any value changed in the grid is handed to the settings through UpdateSettings.
    /// </summary>
    private void propertyGridEx1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
    {
      m_advancedMathManager.Settings.UpdateSettings();
    }

    private void menuItemOpen_Click(object sender, EventArgs e)
    {
      if (FileNodeSelected != null)
      {
        FileNodeSelected(this, new EventArgs());
      }
    }

    /// <summary>
    /// Lets the user pick one of the configured folders and moves the selected file there under the
    /// same name.
    /// </summary>
    private void menuItemMove_Click(object sender, EventArgs e)
    {
      MoveFileBrowser browser = new MoveFileBrowser(m_advancedMathManager.Settings.Folders);
      if(browser.ShowDialog() == DialogResult.OK)
      {    
        string origFilePath = SelectedFileName;
        FileInfo fileInfo = new FileInfo(origFilePath);
        if (fileInfo != null)
        {
          string destFilePath = browser.SelectedFolder + "\\" + fileInfo.Name;
          PerformFileMove(origFilePath, destFilePath, this.SelectedFileProperty);
        }
      }
    }

    /// <summary>
    /// Moves the file on disk. On success it updates fileProps, raises MoveFile with the new and
    /// old paths and rebuilds the tree; otherwise it shows the error and leaves the tree alone. A
    /// null fileProps does nothing.
    /// </summary>
    private void PerformFileMove(string source, string destination, FileProperties fileProps)
    {
      if (fileProps != null)
      {
        bool isError = false;
        string errMessage = "";
        try
        {
          File.Move(source, destination);
          // Set only when File.Move returns, so a true isError here is the success path.
          isError = true;
        }
        catch (IOException ex)
        {
          errMessage = ex.Message;
        }
        catch (ArgumentException ex)
        {
          errMessage = ex.Message;
        }
        catch (UnauthorizedAccessException ex)
        {
          errMessage = ex.Message;
        }
        catch (NotSupportedException ex)
        {
          errMessage = ex.Message;
        }
        if (isError)
        {
          fileProps.Source = destination;
          FileInfo file = new FileInfo(destination);
          fileProps.Name = file.Name;
          MoveFileEventArgs args = new MoveFileEventArgs(destination, source);

          if (MoveFile != null)
            MoveFile(this, args);
          // No Select helper follows this rebuild, unlike the other paths that call
          // RefreshControl.
          this.RefreshControl();
        }
        else
        {
          string msg = "Failed to move the file " + source + "\n" + errMessage;
          MessageBox.Show(msg, "Failed to move file");
        }
      }
    }

    /// <summary>
    /// Delete and Return act only on a file node that is not being edited, so those keys keep their
    /// normal meaning inside the label editor. F2 starts an edit on a file node.
    /// </summary>
    private void m_scriptFileExplorer_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Delete:
          if (m_scriptFileExplorer.SelectedNode != null && m_scriptFileExplorer.SelectedNode.IsEditing == false)
          {
            FileProperties fileProps = this.SelectedFileProperty;
            if (fileProps != null)
            {
              this.DeleteSelectedFile();
            }
          }
          break;

        case Keys.F2:
          {
            FileProperties fileProps = this.SelectedFileProperty;
            if (fileProps != null)
            {
              m_scriptFileExplorer.SelectedNode.BeginEdit();
            }
          }
          break;

        case Keys.Return:
          {
            if (m_scriptFileExplorer.SelectedNode != null && m_scriptFileExplorer.SelectedNode.IsEditing == false)
            {
              FileProperties fileProps = this.SelectedFileProperty;
              if (fileProps != null && (this.FileNodeSelected != null))
              {
                this.FileNodeSelected(this, new EventArgs());
              }
            }
          }
          break;
      }
    }

    #region Property classes

    /// <summary>
    /// Tag and grid object for a file node: Name is the file name and Source the full path.
    /// ReadOnly shows both as read-only in the grid, while code still sets them after a rename or
    /// move.
    /// </summary>
    [Serializable]
    public class FileProperties
    {
      string m_name;
      string m_source;

      public FileProperties()
      {
        m_name = "";
        m_source = "";
      }

      public FileProperties(string name, string source)
      {
        m_name = name;
        m_source = source;
      }

      [ReadOnly(true)]
      public string Name
      {
        get
        {
          return m_name;
        }
        set
        {
          m_name = value;
        }
      }

      [ReadOnly(true)]
      public string Source
      {
        get
        {
          return m_source;
        }
        set
        {
          m_source = value;
        }
      }
    }

    /// <summary>
    /// Tag for the root node; it exposes only its name to the property grid.
    /// </summary>
    public class RootProperties
    {
      string m_name;
      public RootProperties(string name)
      {
        m_name = name;
      }

      public string Name
      {
        get
        {
          return m_name;
        }
      }
    }

    #endregion

    #region FileEventArgs
    /// <summary>
    /// Event data for MoveFile, holding the new and original full paths.
    /// </summary>
    public class MoveFileEventArgs : EventArgs
    {
      string m_newFileName;
      string m_orginalFileName;

      public MoveFileEventArgs(string newFileName, string originalFileName)
      {
        m_newFileName = newFileName;
        m_orginalFileName = originalFileName;
      }

      public string OriginalFileName
      {
        get
        {
          return m_orginalFileName;
        }
      }

      public string NewFileName
      {
        get
        {
          return m_newFileName;
        }
      }
    }

    /// <summary>
    /// Event data for NewFile and RemoveFile, holding the affected file's full path.
    /// </summary>
    public class FileEventArgs : EventArgs
    {
      string m_fileName;

      public FileEventArgs(string fileName)
      {
        m_fileName = fileName;
      }

      public string FileName
      {
        get
        {
          return m_fileName;
        }
      }
    }
    #endregion

    #region Windows Implemetation
    /// <summary>
    /// Disposes the designer component container when disposing, then the base control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a horizontal split with the tree on top and the property grid below, creates the
    /// three context menus and their items, and wires every handler used in this class. The Ins,
    /// Del and F2 shortcuts are set on the file menu items but not displayed.
    /// </summary>
    private void InitializeComponent()
    {
      splitContainer1 = new System.Windows.Forms.SplitContainer();
      m_scriptFileExplorer = new System.Windows.Forms.TreeView();
      m_scriptExplorerPropertyViewer = new DordaVio.Forms.PropertyGridEx();
      rootContextMenu = new System.Windows.Forms.ContextMenu();
      menuItemAddFolder = new System.Windows.Forms.MenuItem();
      folderContextMenu = new System.Windows.Forms.ContextMenu();
      menuItemNewFile = new System.Windows.Forms.MenuItem();
      menuItemRemoveFolder = new System.Windows.Forms.MenuItem();
      fileContextMenu = new System.Windows.Forms.ContextMenu();
      menuItemOpen = new System.Windows.Forms.MenuItem();
      menuItemDelete = new System.Windows.Forms.MenuItem();
      menuItemRename = new System.Windows.Forms.MenuItem();
      menuItemMove = new System.Windows.Forms.MenuItem();
      splitContainer1.Panel1.SuspendLayout();
      splitContainer1.Panel2.SuspendLayout();
      splitContainer1.SuspendLayout();
      SuspendLayout();
      // 
      // splitContainer1
      // 
      splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      splitContainer1.Location = new System.Drawing.Point(0, 0);
      splitContainer1.Name = "splitContainer1";
      splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splitContainer1.Panel1
      // 
      splitContainer1.Panel1.Controls.Add(m_scriptFileExplorer);
      // 
      // splitContainer1.Panel2
      // 
      splitContainer1.Panel2.Controls.Add(m_scriptExplorerPropertyViewer);
      splitContainer1.Size = new System.Drawing.Size(240, 345);
      splitContainer1.SplitterDistance = 222;
      splitContainer1.TabIndex = 0;
      // 
      // m_scriptFileExplorer
      // 
      m_scriptFileExplorer.AllowDrop = true;
      m_scriptFileExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
      m_scriptFileExplorer.LabelEdit = true;
      m_scriptFileExplorer.Location = new System.Drawing.Point(0, 0);
      m_scriptFileExplorer.Name = "m_scriptFileExplorer";
      m_scriptFileExplorer.Size = new System.Drawing.Size(240, 222);
      m_scriptFileExplorer.TabIndex = 0;
      m_scriptFileExplorer.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(m_scriptFileExplorer_PreviewKeyDown);
      m_scriptFileExplorer.DoubleClick += new System.EventHandler(m_scriptFileExplorer_DoubleClick);
      m_scriptFileExplorer.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(m_scriptFileExplorer_AfterLabelEdit);
      m_scriptFileExplorer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(m_scriptFileExplorer_AfterSelect);
      m_scriptFileExplorer.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(m_scriptFileExplorer_NodeMouseClick);
      m_scriptFileExplorer.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(m_scriptFileExplorer_BeforeLabelEdit);
      // 
      // m_scriptExplorerPropertyViewer
      // 
      m_scriptExplorerPropertyViewer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
            | System.Windows.Forms.AnchorStyles.Left
            | System.Windows.Forms.AnchorStyles.Right;
      m_scriptExplorerPropertyViewer.ExpandAllProperties = false;
      m_scriptExplorerPropertyViewer.HelpVisible = false;
      m_scriptExplorerPropertyViewer.Location = new System.Drawing.Point(0, 2);
      m_scriptExplorerPropertyViewer.Name = "m_scriptExplorerPropertyViewer";
      m_scriptExplorerPropertyViewer.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
      m_scriptExplorerPropertyViewer.Size = new System.Drawing.Size(240, 117);
      m_scriptExplorerPropertyViewer.TabIndex = 0;
      m_scriptExplorerPropertyViewer.ToolbarVisible = false;
      m_scriptExplorerPropertyViewer.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridEx1_PropertyValueChanged);
      // 
      // rootContextMenu
      // 
      rootContextMenu.MenuItems.AddRange(new MenuItem[]
        {
        menuItemAddFolder
        });
      // 
      // menuItemAddFolder
      // 
      menuItemAddFolder.Index = 0;
      menuItemAddFolder.Text = "Add Folder";
      menuItemAddFolder.Click += new System.EventHandler(menuItemAddFolder_Click);
      // 
      // folderContextMenu
      // 
      folderContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
        {
        menuItemNewFile,
        menuItemRemoveFolder
        });
      // 
      // menuItemNewFile
      // 
      menuItemNewFile.Index = 0;
      menuItemNewFile.Text = "New File";
      menuItemNewFile.Click += new System.EventHandler(this.menuItemNewFile_Click);
      // 
      // menuItemRemoveFolder
      // 
      menuItemRemoveFolder.Index = 1;
      menuItemRemoveFolder.Text = "Remove Folder";
      menuItemRemoveFolder.Click += new System.EventHandler(this.menuItemRemoveFolder_Click);
      // 
      // fileContextMenu
      // 
      fileContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
        {
        menuItemOpen,
        menuItemDelete,
        menuItemRename,
        menuItemMove
        });
      // 
      // menuItemOpen
      // 
      menuItemOpen.Index = 0;
      menuItemOpen.Shortcut = Shortcut.Ins;
      menuItemOpen.ShowShortcut = false;
      menuItemOpen.Text = "Open";
      menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
      // 
      // menuItemDelete
      // 
      menuItemDelete.Index = 1;
      menuItemDelete.Shortcut = Shortcut.Del;
      menuItemDelete.ShowShortcut = false;
      menuItemDelete.Text = "Delete";
      menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
      // 
      // menuItemRename
      // 
      menuItemRename.Index = 2;
      menuItemRename.Shortcut = Shortcut.F2;
      menuItemRename.ShowShortcut = false;
      menuItemRename.Text = "Rename";
      menuItemRename.Click += new System.EventHandler(this.menuItemRename_Click);
      // 
      // menuItemMove
      // 
      menuItemMove.Index = 3;
      menuItemMove.Text = "Move";
      menuItemMove.Click += new System.EventHandler(this.menuItemMove_Click);
      // 
      // FolderView
      // 
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      Controls.Add(splitContainer1);
      Name = "FolderView";
      Size = new System.Drawing.Size(240, 345);
      splitContainer1.Panel1.ResumeLayout(false);
      splitContainer1.Panel2.ResumeLayout(false);
      splitContainer1.ResumeLayout(false);
      ResumeLayout(false);
    }
    #endregion
  }
}
