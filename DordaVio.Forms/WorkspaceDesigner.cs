/*
 * Embeds a Windows Forms design surface in a user control, together with a toolbox, a property
 * grid, a status bar, a main menu and a right-click popup menu. The constructor builds the layout,
 * the menu image strip and both menus. It then calls InitializeDesigner, which creates the
 * DesignSurface and registers naming, option, menu, toolbox and serialization services on its
 * host. InitializeDesigner also loads the workspace from an XML string, or creates a fresh root of
 * the host type, and hooks selection and component-change events. Those events feed the property
 * grid and a dirty flag, and Save turns the root back into XML only while that flag is set. Menu
 * clicks are passed to the menu command service as standard commands, and Dispose takes down each
 * hook, the message filter and the surface in turn.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;

namespace DordaVio.Forms
{
    /// <summary>
    /// Owns the design surface, toolbox and key message filter it creates, and releases them in
    /// Dispose. The IWorkspaceDesignerHost given to the constructor supplies three things: the root
    /// type to create, the property values copied onto a new root, and the type at which parent
    /// walks and command enabling stop.
    /// </summary>
    public class WorkspaceDesigner : System.Windows.Forms.UserControl, IDisposable
    {
        /// <summary>
        /// Written to the status bar on the first application idle after construction; see
        /// UpdateStaticUIElements.
        /// </summary>
        private static readonly string DEFAULT_STATUSBAR_MESSAGE = "For Help, press F1";
        /// <summary>
        /// Number of items BuildPopMenu places in the popup: two z-order items, a separator, Cut,
        /// Copy, Paste, Delete, a separator, Properties, a separator and Lock Controls, 11 in all.
        /// Items at this index and beyond are the per-opening parent entries that m_popup_Opening
        /// appends and m_popup_Closing strips, so adding or removing a fixed popup item means
        /// changing this count.
        /// </summary>
        private static readonly int MENUPOPUP_FIXED_ITEM_COUNT = 11;

        /// <summary>
        /// Raised by Help &gt; How Do I, which F1 also triggers; the control shows no help of its
        /// own, so without a subscriber the item does nothing.
        /// </summary>
        [Description("Occurs when help is requested"), Category("Behavior")]
        public event EventHandler EditorHelpRequested;

        /// <summary>
        /// Raised by Help &gt; About; nothing happens without a subscriber.
        /// </summary>
        [Description("Occurs when help about is selected"), Category("Behavior")]
        public event EventHandler EditorHelpAboutRequested;

        /// <summary>
        /// Created in InitializeDesigner and disposed in Dispose after the toolbox that was built
        /// over it.
        /// </summary>
        private DesignSurface m_surface = null;
        /// <summary>
        /// Built from the controls XML and also registered as the host's IToolboxService, so it
        /// must stay alive as long as the surface does.
        /// </summary>
        private ToolboxControl m_toolbox = null;

        /// <summary>
        /// Taken from the designer host. Its SelectionChanged event drives the property grid, and
        /// the menu handlers read it to enable items. It is null before InitializeDesigner and
        /// after Dispose, which is why most handlers test it first.
        /// </summary>
        private ISelectionService m_selection = null;
        /// <summary>
        /// Every menu and popup click reaches the designer through GlobalInvoke on this service; it
        /// also receives m_popup as the designer's context menu.
        /// </summary>
        private MenuService m_menuservice = null;

        /// <summary>
        /// Host of m_surface; it supplies the root component and receives every service this
        /// control adds.
        /// </summary>
        private IDesignerHost m_host = null;

        /// <summary>
        /// Kept so Dispose can detach the same five handlers that InitializeDesigner attached.
        /// </summary>
        private IComponentChangeService m_componentchange = null;
        private NameCreationService m_nameservice = null;
        private DesignerSerializationService m_designerservice = null;
        private ContextMenuStrip m_popup = null;
        /// <summary>
        /// Application-wide message filter; added at the end of InitializeDesigner and removed in
        /// Dispose.
        /// </summary>
        private KeyMessageFilter m_filter = null;

        /// <summary>
        /// Set to true by every add, remove, rename or change event, and reset to false at the end
        /// of InitializeDesigner so that loading does not count as an edit. Save reads it but never
        /// clears it; the owner clears it through the Dirty setter.
        /// </summary>
        private bool m_designerDirty = false;

        /// <summary>
        /// Supplies HostType, ConfigureList and ConfigureSource; fixed for the life of the control.
        /// </summary>
        private readonly IWorkspaceDesignerHost m_designerhost;

        /// <summary>
        /// Starts true so that the first idle writes the status bar text; after that it is false
        /// and later idles do nothing.
        /// </summary>
        private bool m_dirtyUi = true;
        /// <summary>
        /// Records the static Idle subscription so that Dispose removes it once, even if Dispose
        /// runs more than once.
        /// </summary>
        private bool m_appIdleHookedUp = false;

        private ToolStripMenuItem m_menuPopupZOrderBTF;
        private ToolStripMenuItem m_menuPopupZOrderSTB;
        private ToolStripSeparator m_menuPopupSeparator1;
        private ToolStripSeparator m_menuPopupSeparator2;
        private ToolStripMenuItem m_menuPopupDelete;
        private ToolStripMenuItem m_menuPopupCut;
        private ToolStripMenuItem m_menuPopupCopy;
        private ToolStripMenuItem m_menuPopupPaste;
        private ToolStripSeparator m_menuPopupSeparator3;
        private ToolStripMenuItem m_menuPopupProperties;
        private ToolStripSeparator m_menuPopupSeparator4;
        private ToolStripMenuItem m_menuPopupLocked;

        private ToolStripMenuItem m_menuHelp;
        private ToolStripMenuItem m_menuHelpContext;
        private ToolStripSeparator m_menuHelpSeparator1;
        private ToolStripMenuItem m_menuHelpAbout;

        private ToolStripSeparator m_menuSeparator1;
        private ToolStripSeparator m_menuSeparator2;
        private ToolStripSeparator m_menuSeparator3;
        private ToolStripSeparator m_menuSeparator4;
        private ToolStripSeparator m_menuSeparator5;
        private ToolStripSeparator m_menuSeparator6;
        private ToolStripSeparator m_menuSeparator7;

        private ToolStripMenuItem m_menuEdit;
        private ToolStripMenuItem m_menuEditUndo;
        private ToolStripMenuItem m_menuEditRedo;
        private ToolStripMenuItem m_menuEditCut;
        private ToolStripMenuItem m_menuEditCopy;
        private ToolStripMenuItem m_menuEditPaste;
        private ToolStripMenuItem m_menuEditDelete;
        private ToolStripMenuItem m_menuEditSelectAll;
        private ToolStripMenuItem m_menuEditExit;

        private ToolStripMenuItem m_menuLayout;
        private ToolStripMenuItem m_menuLayoutAlign;
        private ToolStripMenuItem m_menuLayoutAlignLefts;
        private ToolStripMenuItem m_menuLayoutAlignRights;
        private ToolStripMenuItem m_menuLayoutAlignTops;
        private ToolStripMenuItem m_menuLayoutAlignBottoms;
        private ToolStripMenuItem m_menuLayoutAlignMiddles;
        private ToolStripMenuItem m_menuLayoutAlignCenters;

        private ToolStripMenuItem m_menuLayoutCenter;
        private ToolStripMenuItem m_menuLayoutCenterHoriz;
        private ToolStripMenuItem m_menuLayoutCenterVert;

        private ToolStripMenuItem m_menuLayoutSizeTo;
        private ToolStripMenuItem m_menuLayoutSizeToControl;
        private ToolStripMenuItem m_menuLayoutSizeToControlW;
        private ToolStripMenuItem m_menuLayoutSizeToControlH;

        private ToolStripMenuItem m_menuLayoutZOrder;
        private ToolStripMenuItem m_menuLayoutZOrderBTF;
        private ToolStripMenuItem m_menuLayoutZOrderSTB;
        private ToolStripMenuItem m_menuLayoutTabOrder;
        private ToolStripMenuItem m_menuLayoutLocked;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.SplitContainer workspaceViewSplitter;
        private System.Windows.Forms.SplitContainer propertyGridSplitter;
        private System.Windows.Forms.PropertyGrid propertyGrid;
        /// <summary>
        /// Shared by loading and saving. Its binder is set in the constructor before loading, and
        /// during loading it fills SelectionRules, which InitialiseSelectionRules reads afterwards.
        /// </summary>
        private readonly WorkspaceXml m_componentSerializer = new WorkspaceXml();
        private ToolStripContainer MainToolStrip;
        private MenuStrip MainMenu;
        private ImageList menuImageList;
        private StatusBar designerStatusBar;

        /// <summary>
        /// Same as the four-argument constructor with a null deserialization binder.
        /// </summary>
        public WorkspaceDesigner
                    (string loadxml,
                     IWorkspaceDesignerHost target,
                     string controlsxml)
                    : this(loadxml, target, controlsxml, null)
        {
        }

        public WorkspaceDesigner
                    (string loadxml,
                     IWorkspaceDesignerHost target,
                     string controlsxml,
                     SerializationBinder deserializationBinder )
        {
            this.m_designerhost = target;
            // Set before InitializeDesigner calls LoadFromString, so type resolution during
            // loading goes through this binder; a null binder is passed through as it is.
            m_componentSerializer.DeserializationBinder = deserializationBinder;
            // Must run first, because it creates menuImageList and MainMenu, which the image strip
            // and BuildMenuItems then fill.
            InitializeComponent();

            // Application.Idle is static and holds a reference to this control until it is
            // removed, so the flag lets Dispose detach it.
            Application.Idle += new EventHandler(Application_Idle);
            m_appIdleHookedUp = true;

            // Reads the embedded bitmap by a resource name relative to this type's namespace.
            // AddStrip cuts it into 16 by 16 images, the ImageSize set in InitializeComponent, and
            // every image index used by the Build methods is a position in this strip.
            Bitmap bmp = new Bitmap(GetType(), "Resources.Bitmaps.Designer16.bmp");
            this.menuImageList.Images.AddStrip(bmp);

            // Both menus are built after the image strip, because they read images from it, and
            // before InitializeDesigner, because that method hands m_popup to the MenuService.
            BuildMenuItems();
            BuildPopMenu();
            InitializeDesigner(loadxml, controlsxml);
        }

        /// <summary>
        /// Tears down in a set order: the idle hook first, then the selection and component-change
        /// handlers, then the message filter, then the root's child controls, then the toolbox and
        /// surface, and finally the designer-generated components. These steps do not depend on the
        /// disposing flag, and each field is nulled so that a second call skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_appIdleHookedUp)
            {
                // A fresh delegate removes the earlier one because delegate equality compares
                // target and method.
                Application.Idle -= new EventHandler(Application_Idle);
                m_appIdleHookedUp = false;
            }

            // Detached before the root's children are deleted below, so that deletion does not
            // push selection changes into the property grid.
            if (m_selection != null)
            {
                m_selection.SelectionChanged -= new EventHandler(m_selection_SelectionChanged);
                m_selection = null;
            }
            // Detached before the deletion below, so that removing the root's children neither
            // sets m_designerDirty nor refreshes the grid.
            if (m_componentchange != null)
            {
                m_componentchange.ComponentAdding -= new ComponentEventHandler(m_componentchange_ComponentAdding);
                m_componentchange.ComponentAdded -= new ComponentEventHandler(m_componentchange_ComponentChange);
                m_componentchange.ComponentRemoved -= new ComponentEventHandler(m_componentchange_ComponentChange);
                m_componentchange.ComponentRename -= new ComponentRenameEventHandler(m_componentchange_ComponentRename);
                m_componentchange.ComponentChanged -= new ComponentChangedEventHandler(m_componentchange_ComponentChanged);
                m_componentchange = null;
            }

            if (m_filter != null)
            {
                // The filter is registered for the whole application; leaving it would keep
                // routing messages to a disposed control.
                Application.RemoveMessageFilter(m_filter);
                m_filter = null;
            }

            if (m_host != null)
            {
                // Delete any components on the rootcomponent
                Control root = m_host.RootComponent as Control;

                // Only the root's direct children are selected; controls nested deeper are reached
                // only through their selected parents. With no children, or if either service is
                // missing, nothing is deleted here.
                if (root != null && root.Controls != null && root.Controls.Count > 0)
                {
                    ISelectionService selservice = m_host.GetService(typeof(ISelectionService)) as ISelectionService;
                    IMenuCommandService menuservice = m_host.GetService(typeof(IMenuCommandService)) as IMenuCommandService;

                    if (selservice != null && menuservice != null)
                    {
                        // The child controls are deleted by selecting them and invoking the
                        // designer's Delete command, so removal goes through the designer rather
                        // than through Controls.Remove.
                        selservice.SetSelectedComponents(root.Controls);
                        menuservice.GlobalInvoke(StandardCommands.Delete);
                    }
                }
            }
            if (m_toolbox != null)
            {
                // Disposed before the surface it was created over.
                m_toolbox.Dispose();
                m_toolbox = null;
            }

            if (m_surface != null)
            {
                m_surface.Dispose();
                m_surface = null;
            }

            if (disposing)
            {
                // The components container holds menuImageList, among other things.
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
            }
            base.Dispose(disposing);
        }

        public IWorkspaceDesignerHost DesignerHostTarget
        {
            get { return m_designerhost; }
        }

        /// <summary>
        /// The owner can clear this after storing the XML from Save, since Save leaves it set.
        /// </summary>
        public bool Dirty
        {
            get { return m_designerDirty; }
            set { m_designerDirty = value; }
        }

        /// <summary>
        /// Gives other classes in the assembly direct access to the grid that shows the current
        /// selection.
        /// </summary>
        internal PropertyGrid PropertyGrid
        {
            get { return propertyGrid; }
        }
        /// <summary>
        /// Returns null when nothing has changed since loading or since the owner last cleared
        /// Dirty; a null result therefore means there is nothing to store. Otherwise the root
        /// component is serialized through the shared WorkspaceXml and returned as a string.
        /// DesignerHost is assigned on every call so that the serializer reads from the current
        /// host.
        /// </summary>
        public void Save(out string xmlstring)
        {
            string output = null;

            if (Dirty)
            {
                IComponent c = m_host.RootComponent;
                m_componentSerializer.DesignerHost = m_host;
                m_componentSerializer.SerializeComponent(c);
                m_componentSerializer.SaveToString(out output);
            }
            xmlstring = output;
        }

        #region Menu stuff

        /// <summary>
        /// The order of the AddRange call at the end fixes item positions, and
        /// MENUPOPUP_FIXED_ITEM_COUNT must equal the number added there. Each popup item uses the
        /// same Click handler as its main-menu counterpart, so both run the same designer command.
        /// </summary>
        private void BuildPopMenu()
        {
            this.m_menuPopupZOrderBTF = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuPopupZOrderSTB = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuPopupSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuPopupSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuPopupDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuPopupCut = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuPopupCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuPopupPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuPopupSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuPopupProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuPopupSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuPopupLocked = new System.Windows.Forms.ToolStripMenuItem();

            this.m_menuPopupZOrderBTF.ToolTipText = "Bring the selection to the front of the z-order";
            this.m_menuPopupZOrderBTF.Text = "&Bring to Front";

            this.m_menuPopupZOrderSTB.ToolTipText = "Send the selection to the back of the z-order";
            this.m_menuPopupZOrderSTB.Text = "&Send to Back";

            this.m_menuPopupDelete.ToolTipText = "Delete the selection";
            this.m_menuPopupDelete.Text = "&Delete";

            this.m_menuPopupCut.ToolTipText = "Cut the selection and place it on the clipboard";
            this.m_menuPopupCut.Text = "Cu&t";

            this.m_menuPopupCopy.ToolTipText = "Copy the selection and place it on the clipboard";
            this.m_menuPopupCopy.Text = "&Copy";

            this.m_menuPopupPaste.ToolTipText = "Insert clipboard contents";
            this.m_menuPopupPaste.Text = "&Paste";

            this.m_menuPopupProperties.ToolTipText = "View properties for the selection";
            this.m_menuPopupProperties.Text = "P&roperties";

            this.m_menuPopupLocked.ToolTipText = "Lock the selection to prevent moving or resizing";
            this.m_menuPopupLocked.Text = "&Lock Controls";
            this.m_menuPopupLocked.Checked = false;

            // Positions in the strip loaded by the constructor; each popup item uses the same
            // index as its main-menu counterpart, for example 17 for both Cut items.
            m_menuPopupZOrderBTF.Image = menuImageList.Images[6];
            m_menuPopupZOrderSTB.Image = menuImageList.Images[7];
            m_menuPopupCut.Image = menuImageList.Images[17];
            m_menuPopupCopy.Image = menuImageList.Images[18];
            m_menuPopupPaste.Image = menuImageList.Images[19];
            m_menuPopupDelete.Image = menuImageList.Images[16];
            m_menuPopupProperties.Image = menuImageList.Images[23];
            m_menuPopupLocked.Image = menuImageList.Images[8];

            m_menuPopupZOrderBTF.Click += new System.EventHandler(this.menuLayoutZOrderBTF_Click);
            m_menuPopupZOrderSTB.Click += new System.EventHandler(this.menuLayoutZOrderSTB_Click);
            m_menuPopupCut.Click += new System.EventHandler(this.menuEditCut_Click);
            m_menuPopupPaste.Click += new System.EventHandler(this.menuEditPaste_Click);
            m_menuPopupCopy.Click += new System.EventHandler(this.menuEditCopy_Click);
            m_menuPopupProperties.Click += new System.EventHandler(this.menuPopupProperties_Click);
            m_menuPopupDelete.Click += new System.EventHandler(this.menuEditDelete_Click);
            m_menuPopupLocked.Click += new System.EventHandler(this.menuPopupLocked_Click);

            // Opening appends the parent-selection entries and enables items; Closing removes
            // everything past the fixed items.
            m_popup = new ContextMenuStrip();
            this.m_popup.Opening += new System.ComponentModel.CancelEventHandler(this.m_popup_Opening);
            this.m_popup.Closing += new ToolStripDropDownClosingEventHandler(this.m_popup_Closing);
            // These 11 items occupy indexes 0 to 10; index 11 onward holds only the dynamic
            // entries.
            this.m_popup.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuPopupZOrderBTF,
            this.m_menuPopupZOrderSTB,
            this.m_menuPopupSeparator1,
            this.m_menuPopupCut,
            this.m_menuPopupCopy,
            this.m_menuPopupPaste,
            this.m_menuPopupDelete,
            this.m_menuPopupSeparator3,
            this.m_menuPopupProperties,
            this.m_menuPopupSeparator4,
            this.m_menuPopupLocked});
        }

        /// <summary>
        /// Fills MainMenu with the Edit, Layout and Help menus, sets their texts, shortcuts and
        /// images from the strip, and attaches Click handlers. It also attaches DropDownOpening
        /// handlers, which recompute Enabled and Checked whenever a menu opens rather than on every
        /// selection change.
        /// </summary>
        private void BuildMenuItems()
        {
            this.m_menuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuEditUndo = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuEditRedo = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuEditCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuEditCut = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuEditPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuEditDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuEditSelectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuEditExit = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayout = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutAlign = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutAlignLefts = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutAlignRights = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutAlignTops = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutAlignBottoms = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutAlignMiddles = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutAlignCenters = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutCenter = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutCenterHoriz = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutCenterVert = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutSizeTo = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutSizeToControl = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutSizeToControlH = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutSizeToControlW = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutZOrder = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutZOrderBTF = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutZOrderSTB = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutTabOrder = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuLayoutLocked = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuHelpContext = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuHelpSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();

            // Top-level menu order: Edit, Layout, Help.
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuEdit,
            this.m_menuLayout,
            this.m_menuHelp});

            this.m_menuHelp.Text = "&Help";

            this.m_menuHelpContext.Text = "&How Do I";
            this.m_menuHelpContext.ShortcutKeyDisplayString = "F1";
            // Pressing F1 clicks this item, which raises EditorHelpRequested; the status bar's
            // default text points at this key.
            this.m_menuHelpContext.ShortcutKeys = Keys.F1;
            this.m_menuHelpContext.ToolTipText = "Display help for the editor";
            this.m_menuHelpAbout.Text = "&About";
            this.m_menuHelpAbout.ToolTipText = "Display program information,version number and copyright";

            this.m_menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuHelpContext,
            this.m_menuHelpSeparator1,
            this.m_menuHelpAbout});

            this.m_menuEdit.Text = "&Edit";
            this.m_menuEditUndo.ToolTipText = "Undo last action";
            this.m_menuEditUndo.ShortcutKeyDisplayString = "Ctrl+Z";
            this.m_menuEditUndo.ShortcutKeys = Keys.Z | Keys.Control;
            this.m_menuEditUndo.Text = "&Undo";
            this.m_menuEditRedo.ToolTipText = "Redo last action";
            this.m_menuEditRedo.ShortcutKeyDisplayString = "Ctrl+Y";
            this.m_menuEditRedo.ShortcutKeys = Keys.Y | Keys.Control;
            this.m_menuEditRedo.Text = "&Redo";

            this.m_menuEditCut.ToolTipText = "Cut the selection and place it on the clipboard";
            this.m_menuEditCut.ShortcutKeyDisplayString = "Ctrl+X";
            this.m_menuEditCut.ShortcutKeys = Keys.X | Keys.Control;
            this.m_menuEditCut.Text = "Cu&t";
            this.m_menuEditCopy.ToolTipText = "Copy the selection and place it on the clipboard";
            this.m_menuEditCopy.ShortcutKeyDisplayString = "Ctrl+C";
            this.m_menuEditCopy.ShortcutKeys = Keys.C | Keys.Control;
            this.m_menuEditCopy.Text = "&Copy";
            this.m_menuEditPaste.ToolTipText = "Insert clipboard contents";
            this.m_menuEditPaste.ShortcutKeyDisplayString = "Ctrl+V";
            this.m_menuEditPaste.ShortcutKeys = Keys.V | Keys.Control;
            this.m_menuEditPaste.Text = "&Paste";
            this.m_menuEditDelete.ToolTipText = "Delete the selection";
            // Only a display string is given and no ShortcutKeys, so this item does not bind the
            // Delete key itself.
            this.m_menuEditDelete.ShortcutKeyDisplayString = "Del";
            this.m_menuEditDelete.Text = "&Delete";
            this.m_menuEditSelectAll.ToolTipText = "Select all items";
            this.m_menuEditSelectAll.ShortcutKeyDisplayString = "Ctrl+A";
            this.m_menuEditSelectAll.ShortcutKeys = Keys.A | Keys.Control;
            this.m_menuEditSelectAll.Text = "&Select All";
            this.m_menuEditExit.ToolTipText = "Close the editor";
            this.m_menuEditExit.Text = "E&xit";

            // menuEdit_DropDownOpening finds items by reference, not by position, so the order
            // here can change without affecting enabling.
            this.m_menuEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuEditCut,
            this.m_menuEditCopy,
            this.m_menuEditPaste,
            this.m_menuSeparator6,
            this.m_menuEditDelete,
            this.m_menuEditSelectAll,
            this.m_menuSeparator1,
            this.m_menuEditExit});

            this.m_menuLayout.Text = "&Layout";
            this.m_menuLayoutAlign.ToolTipText = "Align the selection within the designer";
            this.m_menuLayoutAlign.Text = "&Align";
            this.m_menuLayoutAlignLefts.ToolTipText = "Align left edges";
            this.m_menuLayoutAlignLefts.Text = "&Lefts";
            this.m_menuLayoutAlignCenters.ToolTipText = "Align centers";
            this.m_menuLayoutAlignCenters.Text = "&Centers";
            this.m_menuLayoutAlignRights.ToolTipText = "Align right edges";
            this.m_menuLayoutAlignRights.Text = "&Rights";
            this.m_menuLayoutAlignTops.ToolTipText = "Align top edges";
            this.m_menuLayoutAlignTops.Text = "&Tops";
            this.m_menuLayoutAlignMiddles.ToolTipText = "Align middle points";
            this.m_menuLayoutAlignMiddles.Text = "&Middles";
            this.m_menuLayoutAlignBottoms.ToolTipText = "Align bottom edges";
            this.m_menuLayoutAlignBottoms.Text = "&Bottoms";

            // All six align items are enabled only when more than one component is selected; see
            // menuLayoutAlign_DropDownOpening.
            this.m_menuLayoutAlign.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuLayoutAlignLefts,
            this.m_menuLayoutAlignCenters,
            this.m_menuLayoutAlignRights,
            this.m_menuSeparator2,
            this.m_menuLayoutAlignTops,
            this.m_menuLayoutAlignMiddles,
            this.m_menuLayoutAlignBottoms});

            this.m_menuLayoutCenter.ToolTipText = "Center the selection within the editor";
            this.m_menuLayoutCenter.Text = "&Center in Editor";

            this.m_menuLayoutCenter.ToolTipText = "Center the selection within the editor";
            this.m_menuLayoutCenter.Text = "&Center in Editor";
            this.m_menuLayoutCenterHoriz.Text = "&Horizontally";

            this.m_menuLayoutCenter.ToolTipText = "Center the selection within the editor";
            this.m_menuLayoutCenter.Text = "&Center in Editor";
            this.m_menuLayoutCenterVert.Text = "&Vertically";

            this.m_menuLayoutCenter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuLayoutCenterHoriz,
            this.m_menuLayoutCenterVert});

            this.m_menuLayoutSizeTo.ToolTipText = "Resize the selection";
            this.m_menuLayoutSizeTo.Text = "&Make Same Size";
            this.m_menuLayoutSizeToControlW.ToolTipText = "Make the selections the same width";
            this.m_menuLayoutSizeToControlW.Text = "&Width";
            this.m_menuLayoutSizeToControlH.ToolTipText = "Make the selections the same height";
            this.m_menuLayoutSizeToControlH.Text = "&Height";
            this.m_menuLayoutSizeToControl.ToolTipText = "Make the selections the same size";
            this.m_menuLayoutSizeToControl.Text = "&Both";

            this.m_menuLayoutSizeTo.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuLayoutSizeToControlW,
            this.m_menuLayoutSizeToControlH,
            this.m_menuLayoutSizeToControl});

            this.m_menuLayoutZOrder.ToolTipText = "Order the selection";
            this.m_menuLayoutZOrder.Text = "&Order";
            this.m_menuLayoutZOrderBTF.ToolTipText = "Bring the selection to the front of the z-order";
            this.m_menuLayoutZOrderBTF.Text = "&Bring to Front";
            this.m_menuLayoutZOrderSTB.ToolTipText = "Send the selection to the back of the z-order";
            this.m_menuLayoutZOrderSTB.Text = "&Send to Back";

            this.m_menuLayoutZOrder.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuLayoutZOrderBTF,
            this.m_menuLayoutZOrderSTB});

            this.m_menuLayoutTabOrder.ToolTipText = "View the tab order for all controls";
            this.m_menuLayoutTabOrder.Text = "&Tab Order";
            this.m_menuLayoutTabOrder.Checked = false;

            this.m_menuLayoutLocked.ToolTipText = "Lock the selection to prevent moving or resizing";
            this.m_menuLayoutLocked.Text = "&Lock Controls";

            // Align, Center, Size and Order submenus, then Tab Order and Lock Controls, with
            // separators between the groups.
            this.m_menuLayout.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuLayoutAlign,
            this.m_menuLayoutCenter,
            this.m_menuLayoutSizeTo,
            this.m_menuLayoutZOrder,
            this.m_menuSeparator3,
            this.m_menuLayoutTabOrder,
            this.m_menuSeparator7,
            this.m_menuLayoutLocked});

            // Positions in the image strip; the popup uses the same indexes for its matching
            // items.
            m_menuEditCut.Image = menuImageList.Images[17];
            m_menuEditCopy.Image = menuImageList.Images[18];
            m_menuEditPaste.Image = menuImageList.Images[19];
            m_menuEditDelete.Image = menuImageList.Images[16];
            m_menuLayoutAlignCenters.Image = menuImageList.Images[0];
            m_menuLayoutAlignLefts.Image = menuImageList.Images[1];
            m_menuLayoutAlignMiddles.Image = menuImageList.Images[2];
            m_menuLayoutAlignRights.Image = menuImageList.Images[3];
            m_menuLayoutAlignBottoms.Image = menuImageList.Images[15];
            m_menuLayoutAlignTops.Image = menuImageList.Images[5];
            m_menuLayoutCenterHoriz.Image = menuImageList.Images[12];
            m_menuLayoutCenterVert.Image = menuImageList.Images[13];
            m_menuLayoutSizeToControl.Image = menuImageList.Images[10];
            m_menuLayoutSizeToControlH.Image = menuImageList.Images[9];
            m_menuLayoutSizeToControlW.Image = menuImageList.Images[11];
            m_menuLayoutZOrderBTF.Image = menuImageList.Images[6];
            m_menuLayoutZOrderSTB.Image = menuImageList.Images[7];
            m_menuLayoutTabOrder.Image = menuImageList.Images[14];
            m_menuLayoutLocked.Image = menuImageList.Images[8];
            m_menuHelpContext.Image = menuImageList.Images[22];

            // Handles enabling for Edit items when the menu opens.
            m_menuEdit.DropDownOpening += new System.EventHandler(this.menuEdit_DropDownOpening);
            m_menuEditUndo.Click += new System.EventHandler(this.menuEditUndo_Click);
            m_menuEditRedo.Click += new System.EventHandler(this.menuEditRedo_Click);
            m_menuEditCopy.Click += new System.EventHandler(this.menuEditCopy_Click);
            m_menuEditCut.Click += new System.EventHandler(this.menuEditCut_Click);
            m_menuEditPaste.Click += new System.EventHandler(this.menuEditPaste_Click);
            m_menuEditDelete.Click += new System.EventHandler(this.menuEditDelete_Click);
            m_menuEditSelectAll.Click += new System.EventHandler(this.menuEditSelectAll_Click);
            m_menuEditExit.Click += new System.EventHandler(this.menuEditExit_Click);

            // Refreshes the Lock Controls check mark from the selection each time the Layout menu
            // opens.
            m_menuLayout.DropDownOpening += new System.EventHandler(this.menuLayout_DropDownOpening);
            m_menuLayoutAlign.DropDownOpening += new System.EventHandler(this.menuLayoutAlign_DropDownOpening);
            m_menuLayoutAlignLefts.Click += new System.EventHandler(this.menuLayoutAlignLefts_Click);
            m_menuLayoutAlignRights.Click += new System.EventHandler(this.menuLayoutAlignRights_Click);
            m_menuLayoutAlignTops.Click += new System.EventHandler(this.menuLayoutAlignTops_Click);
            m_menuLayoutAlignBottoms.Click += new System.EventHandler(this.menuLayoutAlignBottoms_Click);
            m_menuLayoutAlignMiddles.Click += new System.EventHandler(this.menuLayoutAlignMiddles_Click);
            m_menuLayoutAlignCenters.Click += new System.EventHandler(this.menuLayoutAlignCenters_Click);
            m_menuLayoutCenter.DropDownOpening += new System.EventHandler(this.menuLayoutCenter_DropDownOpening);
            m_menuLayoutCenterHoriz.Click += new System.EventHandler(this.menuLayoutCenterHoriz_Click);
            m_menuLayoutCenterVert.Click += new System.EventHandler(this.menuLayoutCenterVert_Click);
            m_menuLayoutSizeTo.DropDownOpening += new System.EventHandler(this.menuLayoutSizeTo_DropDownOpening);
            m_menuLayoutSizeToControl.Click += new System.EventHandler(this.menuLayoutSizeToControl_Click);
            m_menuLayoutSizeToControlH.Click += new System.EventHandler(this.menuLayoutSizeToControlH_Click);
            m_menuLayoutSizeToControlW.Click += new System.EventHandler(this.menuLayoutSizeToControlW_Click);
            m_menuLayoutZOrder.DropDownOpening += new System.EventHandler(this.menuLayoutZOrder_DropDownOpening);
            m_menuLayoutZOrderBTF.Click += new System.EventHandler(this.menuLayoutZOrderBTF_Click);
            m_menuLayoutZOrderSTB.Click += new System.EventHandler(this.menuLayoutZOrderSTB_Click);
            m_menuLayoutTabOrder.Click += new System.EventHandler(this.menuLayoutTabOrder_Click);
            m_menuLayoutLocked.Click += new System.EventHandler(this.menuLayoutLocked_Click);

            m_menuHelpContext.Click += new System.EventHandler(this.menuHelpContext_Click);
            m_menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
        }

        #endregion Menu stuff

        #region Context Menu event handlers

        /// <summary>
        /// Adds c's ancestors to cs, nearest first, stopping at a null parent or at the first
        /// parent whose exact runtime type equals HostType; that parent is left out. For a button
        /// in a panel inside a group box on the root, cs ends up as panel then group box. cs is
        /// passed by ref, but the same collection is only added to, never replaced.
        /// </summary>
        private void GatherParents(ref Collection<Control> cs, Control c)
        {
            if (c.Parent != null && c.Parent.GetType() != m_designerhost.HostType)
            {
                cs.Add(c.Parent);
                GatherParents(ref cs, c.Parent);
            }
        }

        /// <summary>
        /// Runs before each popup display. It appends selection shortcuts for the primary
        /// selection's ancestors, then sets Enabled or Checked on every menu item. Paste follows
        /// the clipboard, Lock follows the selection's Locked values, and the rest need a non-root
        /// selection.
        /// </summary>
        private void m_popup_Opening(object sender, CancelEventArgs e)
        {
            if (m_selection != null)
            {
                // Parent entries are added only when the primary selection is a Control other than
                // the root type; with the root itself selected, only the fixed items are shown.
                if (m_selection.PrimarySelection.GetType() != m_designerhost.HostType &&
                    m_selection.PrimarySelection is Control)
                {
                    Control c = m_selection.PrimarySelection as Control;
                    Collection<Control> parents = new Collection<Control>();
                    GatherParents(ref parents, c);

                    // A separator is added on every opening; it sits at index 11 and is removed
                    // again by m_popup_Closing.
                    ToolStripSeparator separator = new ToolStripSeparator();
                    m_popup.Items.Add(separator);

                    if (parents.Count > 0)
                    {
                        foreach (Control p in parents)
                        {
                            ToolStripMenuItem parent = new ToolStripMenuItem();
                            parent.ToolTipText = "Activate this parent";
                            parent.Text = "Select '" + p.Name + "'";
                            parent.Click += new System.EventHandler(this.menuPopup_SelectParent_Click);
                            // The control travels in Tag so that menuPopup_SelectParent_Click can
                            // select it without a name lookup.
                            parent.Tag = p;

                            m_popup.Items.Add(parent);
                        }
                    }
                    // Always added last, and always targets the root component, whatever parents
                    // were found.
                    ToolStripMenuItem root = new ToolStripMenuItem();
                    root.ToolTipText = "Activate this parent";
                    root.Text = "Select 'Design Surface'";
                    root.Click += new System.EventHandler(this.menuPopup_SelectParent_Click);
                    root.Tag = m_host.RootComponent;
                    m_popup.Items.Add(root);
                }
                // This loop also covers the parent entries just added; they reach the last branch
                // and are enabled because a non-root control is selected.
                foreach (ToolStripItem ot in m_popup.Items)
                {
                    // Only items whose exact type is ToolStripMenuItem are handled, so separators
                    // are skipped.
                    if (ot.GetType() == typeof(ToolStripMenuItem))
                    {
                        ToolStripMenuItem t = ot as ToolStripMenuItem;

                        if (t == m_menuPopupPaste)
                        {
                            // Clipboard.GetDataObject throws ExternalException when the clipboard
                            // cannot be opened; the exception is swallowed, ido stays null and
                            // Paste keeps whatever Enabled state it had before.
                            IDataObject ido = null;
                            try
                            {
                                ido = Clipboard.GetDataObject();
                            }
                            catch (ExternalException)
                            {
                            }
                            if (ido != null)
                            {
                                // Paste is enabled only when the clipboard holds data in this
                                // named format; text or images on the clipboard leave it disabled.
                                string fmt = "CF_DESIGNERCOMPONENTS_V2";
                                t.Enabled = ido.GetDataPresent(fmt);
                            }
                        }
                        else if (t == m_menuPopupLocked)
                        {
                            // With nothing selected, Lock keeps its previous Enabled and Checked
                            // state.
                            if (m_selection.SelectionCount > 0)
                            {
                                t.Enabled = true;
                                object[] comps;
                                bool state = false;

                                comps = new object[m_selection.SelectionCount];
                                // Copied into an array sized from SelectionCount, so the loop
                                // works on a snapshot of the selection.
                                m_selection.GetSelectedComponents().CopyTo(comps, 0);
                                // There is no 'Locked' control state, so check it's state
                                foreach (object component in comps)
                                {
                                    // Locked is a design-time property found through
                                    // TypeDescriptor rather than a member of Control; components
                                    // without it are skipped.
                                    PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);

                                    if (pdc != null)
                                    {
                                        PropertyDescriptor prop = pdc.Find("Locked", true);

                                        if (prop != null)
                                        {
                                            // The property value is cast to bool, so a Locked
                                            // property must be boolean.
                                            if ((bool)prop.GetValue(component))
                                            {
                                                state = true;
                                            }
                                        }
                                    }
                                }
                                // Checked is true if any selected component is locked; for example
                                // one locked button and one unlocked label gives a checked item.
                                t.Checked = state;
                            }
                        }
                        else
                        {
                            // Bring to Front, Send to Back, Cut, Copy, Delete and Properties need
                            // at least one selected component, and the primary selection must not
                            // be the root type.
                            t.Enabled = (m_selection.SelectionCount > 0 &&
                                        m_selection.PrimarySelection.GetType() != m_designerhost.HostType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the item at index 11 until only the fixed items are left. For example, a button
        /// in a panel on the root adds a separator, a panel entry and a root entry, giving 14
        /// items, and three removals bring the count back to 11.
        /// </summary>
        private void m_popup_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            while (m_popup.Items.Count > MENUPOPUP_FIXED_ITEM_COUNT)
            {
                m_popup.Items.Remove(m_popup.Items[MENUPOPUP_FIXED_ITEM_COUNT]);
            }
        }

        /// <summary>
        /// Replaces the whole selection with the single component stored in the clicked item's Tag,
        /// which is either an ancestor control or the root component.
        /// </summary>
        private void menuPopup_SelectParent_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;

            Collection<object> s = new Collection<object>();
            s.Add(tsmi.Tag);
            m_selection.SetSelectedComponents(s);
        }

        private void menuPopupProperties_Click(object sender, System.EventArgs e)
        {
            // Shows only the primary selection, replacing any multi-selection the grid was
            // showing.
            propertyGrid.SelectedObject = m_selection.PrimarySelection;
            // If the selected grid item has children, the first child is selected, so that
            // keyboard focus lands on a property row.
            if (propertyGrid.SelectedGridItem.GridItems.Count > 0)
            {
                propertyGrid.SelectedGridItem.GridItems[0].Select();
            }
            propertyGrid.Focus();
        }

        /// <summary>
        /// Applies one Locked value to each selected component that has the property. A component
        /// that is already locked is unlocked. An unlocked one gets the opposite of the popup's
        /// check mark, which m_popup_Opening set to true if any selected component was locked.
        /// Example: with a locked A and an unlocked B the mark is checked, so A becomes false and B
        /// becomes false, and both end up unlocked. With none locked the mark is clear and all
        /// become locked.
        /// </summary>
        private void menuPopupLocked_Click(object sender, System.EventArgs e)
        {
            if (m_selection != null)
            {
                object[] comps;

                comps = new object[m_selection.SelectionCount];
                // Snapshot of the selection, because setting properties can raise change events
                // while the loop runs.
                m_selection.GetSelectedComponents().CopyTo(comps, 0);

                // There is no 'Locked' control objects - but we need to find
                // the state of the propertys and toggle it...
                foreach (object component in comps)
                {
                    // Find the object's properties
                    PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);

                    if (pdc != null)
                    {
                        PropertyDescriptor prop = pdc.Find("Locked", true);

                        if (prop != null)
                        {
                            bool propState = (bool)prop.GetValue(component);

                            bool value = false;
                            if (m_selection.SelectionCount > 0)
                            {
                                if (propState == true)
                                {
                                    value = propState ? false : true;
                                }
                                else
                                {
                                    // The check mark stands for the whole selection, so a mixed
                                    // selection is unlocked rather than each component being
                                    // flipped on its own.
                                    value = m_menuPopupLocked.Checked ? false : true;
                                }
                            }
                            else
                            {
                                value = propState ? false : true;
                            }
                            prop.SetValue(component, value);
                        }
                    }
                }
            }
        }

        #endregion Context Menu event handlers

        #region Menu event handlers

        /// <summary>
        /// Sets each Edit item's state when the menu opens. Exit and Select All are left enabled.
        /// Paste follows the clipboard format. Every other item needs a selection whose primary
        /// item is not the root type.
        /// </summary>
        private void menuEdit_DropDownOpening(object sender, System.EventArgs e)
        {
            if (m_selection != null)
            {
                foreach (ToolStripItem ot in m_menuEdit.DropDownItems)
                {
                    if (ot.GetType() == typeof(ToolStripMenuItem))
                    {
                        ToolStripMenuItem t = ot as ToolStripMenuItem;

                        // Exit and Select All are never disabled here; Paste is handled separately
                        // in the next branch.
                        if (t != m_menuEditExit && t != m_menuEditSelectAll && t != m_menuEditPaste)
                        {
                            t.Enabled = (m_selection.SelectionCount > 0 &&
                                         m_selection.PrimarySelection.GetType() != m_designerhost.HostType);
                        }
                        else if (t == m_menuEditPaste)
                        {
                            // If opening the clipboard throws ExternalException, Paste keeps its
                            // previous state, as in the popup.
                            IDataObject ido = null;
                            try
                            {
                                ido = Clipboard.GetDataObject();
                            }
                            catch (ExternalException)
                            {
                            }
                            if (ido != null)
                            {
                                string fmt = "CF_DESIGNERCOMPONENTS_V2";
                                t.Enabled = ido.GetDataPresent(fmt);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets Lock Controls checked when any selected component has Locked set to true, with the
        /// same rule as the popup. With an empty selection the previous check state is kept.
        /// </summary>
        private void menuLayout_DropDownOpening(object sender, System.EventArgs e)
        {
            if (m_selection.SelectionCount > 0)
            {
                object[] comps;
                bool state = false;

                comps = new object[m_selection.SelectionCount];
                m_selection.GetSelectedComponents().CopyTo(comps, 0);
                // There is no 'Locked' control state, so check it's state
                foreach (object component in comps)
                {
                    PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);

                    if (pdc != null)
                    {
                        PropertyDescriptor prop = pdc.Find("Locked", true);

                        if (prop != null)
                        {
                            if ((bool)prop.GetValue(component))
                            {
                                state = true;
                            }
                        }
                    }
                }
                m_menuLayoutLocked.Checked = state;
            }
        }

        /// <summary>
        /// Bring to Front and Send to Back are enabled only when more than one component is
        /// selected; with exactly one selected they stay disabled.
        /// </summary>
        private void menuLayoutZOrder_DropDownOpening(object sender, System.EventArgs e)
        {
            if (m_selection != null)
            {
                foreach (ToolStripMenuItem ot in m_menuLayoutZOrder.DropDownItems)
                {
                    ot.Enabled = m_selection.SelectionCount > 1 ? true : false;
                }
            }
        }

        /// <summary>
        /// Centering items need more than one selected component.
        /// </summary>
        private void menuLayoutCenter_DropDownOpening(object sender, System.EventArgs e)
        {
            if (m_selection != null)
            {
                foreach (ToolStripMenuItem ot in m_menuLayoutCenter.DropDownItems)
                {
                    ot.Enabled = m_selection.SelectionCount > 1 ? true : false;
                }
            }
        }

        /// <summary>
        /// Make Same Size items need more than one selected component, since sizes are matched
        /// against another control.
        /// </summary>
        private void menuLayoutSizeTo_DropDownOpening(object sender, System.EventArgs e)
        {
            if (m_selection != null)
            {
                foreach (ToolStripMenuItem ot in m_menuLayoutSizeTo.DropDownItems)
                {
                    ot.Enabled = m_selection.SelectionCount > 1 ? true : false;
                }
            }
        }

        /// <summary>
        /// Align items need more than one selected component. This loop reads ToolStripItem, so the
        /// separator in this submenu is toggled too.
        /// </summary>
        private void menuLayoutAlign_DropDownOpening(object sender, System.EventArgs e)
        {
            if (m_selection != null)
            {
                foreach (ToolStripItem ot in m_menuLayoutAlign.DropDownItems)
                {
                    ot.Enabled = m_selection.SelectionCount > 1 ? true : false;
                }
            }
        }

        /// <summary>
        /// The check mark flips on each click before the TabOrder command runs, so it tracks clicks
        /// rather than asking the designer whether tab-order mode is on.
        /// </summary>
        private void menuLayoutTabOrder_Click(object sender, System.EventArgs e)
        {
            m_menuLayoutTabOrder.Checked = m_menuLayoutTabOrder.Checked ? false : true;
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.TabOrder);
            }
        }

        /// <summary>
        /// Same rule as menuPopupLocked_Click, but the check mark comes from the Layout menu. A
        /// locked component is unlocked, and an unlocked one gets the opposite of the mark set in
        /// menuLayout_DropDownOpening, so a mixed selection ends up fully unlocked.
        /// </summary>
        private void menuLayoutLocked_Click(object sender, System.EventArgs e)
        {
            if (m_selection != null)
            {
                object[] comps;

                comps = new object[m_selection.SelectionCount];
                m_selection.GetSelectedComponents().CopyTo(comps, 0);

                // There is no 'Locked' control properties - but we need to find
                // the state of the propertys and toggle it...
                foreach (object component in comps)
                {
                    // Find the object's properties
                    PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);

                    if (pdc != null)
                    {
                        PropertyDescriptor prop = pdc.Find("Locked", true);

                        if (prop != null)
                        {
                            bool propState = (bool)prop.GetValue(component);

                            bool value = false;
                            if (m_selection.SelectionCount > 0)
                            {
                                if (propState == true)
                                {
                                    value = propState ? false : true;
                                }
                                else
                                {
                                    // The Layout menu's mark was set when the menu opened; if the
                                    // selection changed since then without the menu being
                                    // reopened, the old mark is used.
                                    value = m_menuLayoutLocked.Checked ? false : true;
                                }
                            }
                            else
                            {
                                value = propState ? false : true;
                            }
                            prop.SetValue(component, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The layout and edit handlers from here on each pass one standard command ID to the menu
        /// service and do nothing when the service has not been created.
        /// </summary>
        private void menuLayoutZOrderSTB_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.SendToBack);
            }
        }

        private void menuLayoutZOrderBTF_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.BringToFront);
            }
        }

        private void menuLayoutSizeToControlW_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.SizeToControlWidth);
            }
        }

        private void menuLayoutSizeToControlH_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.SizeToControlHeight);
            }
        }

        private void menuLayoutSizeToControl_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.SizeToControl);
            }
        }

        private void menuLayoutCenterVert_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.CenterVertically);
            }
        }

        private void menuLayoutCenterHoriz_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.CenterHorizontally);
            }
        }

        private void menuLayoutAlignToGrid_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.AlignToGrid);
            }
        }

        /// <summary>
        /// The Centers item invokes AlignVerticalCenters, and the Middles item below invokes
        /// AlignHorizontalCenters.
        /// </summary>
        private void menuLayoutAlignCenters_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.AlignVerticalCenters);
            }
        }

        private void menuLayoutAlignMiddles_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.AlignHorizontalCenters);
            }
        }

        private void menuLayoutAlignBottoms_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.AlignBottom);
            }
        }

        private void menuLayoutAlignTops_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.AlignTop);
            }
        }

        private void menuLayoutAlignRights_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.AlignRight);
            }
        }

        private void menuLayoutAlignLefts_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.AlignLeft);
            }
        }

        private void menuEditSelectAll_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.SelectAll);
            }
        }

        /// <summary>
        /// Shared by Edit &gt; Delete and the popup's Delete.
        /// </summary>
        private void menuEditDelete_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.Delete);
            }
        }

        /// <summary>
        /// Shared by Edit &gt; Paste and the popup's Paste; its enabled state comes from the
        /// clipboard check in the opening handlers.
        /// </summary>
        private void menuEditPaste_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.Paste);
            }
        }

        private void menuEditCut_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.Cut);
            }
        }

        private void menuEditCopy_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.Copy);
            }
        }

        private void menuEditRedo_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.Redo);
            }
        }

        private void menuEditUndo_Click(object sender, System.EventArgs e)
        {
            if (m_menuservice != null)
            {
                m_menuservice.GlobalInvoke(StandardCommands.Undo);
            }
        }

        private void menuEditExit_Click(object sender, System.EventArgs e)
        {
            // Closes the editor by setting the containing form's DialogResult to OK, which ends a
            // form shown with ShowDialog; nothing is saved here, and the owner calls Save
            // afterwards.
            ParentForm.DialogResult = DialogResult.OK;
        }

        private void menuHelpAbout_Click(object sender, System.EventArgs e)
        {
            // Raised only when someone has subscribed, with this control as the sender.
            if (EditorHelpAboutRequested != null)
            {
                EditorHelpAboutRequested(this, new EventArgs());
            }
        }

        private void menuHelpContext_Click(object sender, System.EventArgs e)
        {
            // Raised only when someone has subscribed; triggered by both the menu item and the F1
            // shortcut.
            if (EditorHelpRequested != null)
            {
                EditorHelpRequested(this, new EventArgs());
            }
        }

        #endregion Menu event handlers

        #region Designer

        /// <summary>
        /// Called on every application idle, but it does work only once, because m_dirtyUi is
        /// cleared after the first write.
        /// </summary>
        private void UpdateStaticUIElements()
        {
            if (m_dirtyUi == true)
            {
                designerStatusBar.Text = DEFAULT_STATUSBAR_MESSAGE;
                m_dirtyUi = false;
            }
        }

        /// <summary>
        /// Order matters here. The host and services must exist before loading. The root must exist
        /// before the toolbox is created. The dirty flag is reset only after every load-time change
        /// event has fired. Activate runs last. An empty xmlstring creates a new root of HostType;
        /// otherwise the XML supplies the root and its children.
        /// </summary>
        private void InitializeDesigner(string xmlstring, string controlsxml)
        {
            // Create a designer surface...
            // from here all the designers should work automagically
            m_surface = new DesignSurface();

            if (m_surface != null)
            {
                // Grab the host
                m_host = m_surface.GetService(typeof(IDesignerHost)) as IDesignerHost;

                // Setup the selection change event
                m_selection = m_host.GetService(typeof(ISelectionService)) as ISelectionService;
                // Keeps the property grid in step with the designer's selection from here on.
                m_selection.SelectionChanged += new EventHandler(m_selection_SelectionChanged);

                // Setup the name service ourselves
                m_nameservice = new NameCreationService();
                INameCreationService namesvc = m_nameservice;
                // The name service is added before any component is created, so both the loaded
                // components and the new root are named through it.
                m_host.AddService(typeof(INameCreationService), namesvc);

                // Setup designer options
                WindowsFormsDesignerOptionService dos = new WindowsFormsDesignerOptionService();
                // Turns on smart tags through the option service's property descriptors, then
                // registers the service on the host.
                dos.Options.Properties.Find("UseSmartTags", true).SetValue(dos, true);

                m_host.AddService(typeof(DesignerOptionService), dos);
                // Setup the component change event

                m_componentchange = m_host.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                // Without this service no component events arrive and m_designerDirty never
                // becomes true, so Save would always return null.
                if (m_componentchange != null)
                {
                    m_componentchange.ComponentAdding += new ComponentEventHandler(m_componentchange_ComponentAdding);
                    m_componentchange.ComponentAdded += new ComponentEventHandler(m_componentchange_ComponentChange);
                    m_componentchange.ComponentRemoved += new ComponentEventHandler(m_componentchange_ComponentChange);
                    m_componentchange.ComponentRename += new ComponentRenameEventHandler(m_componentchange_ComponentRename);
                    m_componentchange.ComponentChanged += new ComponentChangedEventHandler(m_componentchange_ComponentChanged);
                }

                // Setup the menu service
                m_menuservice = new MenuService();
                // The popup built in BuildPopMenu becomes the menu service's context menu; this is
                // why BuildPopMenu must run before this method.
                m_menuservice.Contextmenu = m_popup;
                IMenuCommandService menusvc = m_menuservice;
                m_host.AddService(typeof(IMenuCommandService), menusvc);

                // Setup Load and Save
                if (!string.IsNullOrEmpty(xmlstring))
                {
                    // Loading fires component add and change events, which set m_designerDirty;
                    // the flag is cleared further down.
                    m_componentSerializer.DesignerHost = m_host;
                    m_componentSerializer.LoadFromString(xmlstring);
                }

                // Get the designer host maintained by the active editor
                IWorkspaceDesignerHost designerhost = this.DesignerHostTarget;

                if (designerhost != null)
                {
                    // Create the RootComponent
                    // Root components should be created before the toolbox is loaded
                    // otherwise the serializer doesn't get hooked into the correct instance!!
                    // Also you need to make sure the InitializeComponent() method in the instance
                    // has the following line:
                    // this.Name = "[classname]" - setting the Name propery in the designer
                    // doesn't affect the original object - weird!!

                    if (string.IsNullOrEmpty(xmlstring))
                    {
                        // A new host type is created only when no XML was loaded; the first
                        // component added to a designer host becomes its root component.
                        m_host.CreateComponent(designerhost.HostType);
                    }

                    object uc = null;
                    // The base host object is useful as a parent.
                    uc = m_host.RootComponent;
                    // With no host target, or no root after loading, neither the default size nor
                    // the configured property values are applied.
                    if (uc != null)
                    {
                        // Under the config we need to reset the designer size else we won't save the workspace!
                        if (string.IsNullOrEmpty(xmlstring))
                        {
                            ((Control)uc).Size = new Size(1024, 768);
                        }
                        // Root's properties, looked up once and reused for every configured value
                        // below.
                        PropertyDescriptorCollection ucprops = TypeDescriptor.GetProperties(uc);

                        foreach (PropertyDescriptor pd in designerhost.ConfigureList)
                        {
                            // Get the property value from the 'new' object
                            object value = pd.GetValue(designerhost.ConfigureSource);
                            // Because we don't know the type of object that MSDesigner chucked at us
                            // we create another descriptor from own ObjectBase and look it up
                            // in the MSDesigner object - else you'll get errors
                            // Matched by name, ignoring case, through Find's second argument.
                            PropertyDescriptor localpd = ucprops.Find(pd.Name, true);
                            // Configured properties with no matching name on the root are skipped
                            // silently.
                            if (localpd != null)
                            {
                                localpd.SetValue(uc, value);
                            }
                        }
                        // Add to the property switch
                        propertyGrid.SelectedObject = uc;
                    }
                }

                // Setup the designer views...
                // We need to get the top level control container, so we use
                // the "View" class...
                Control designerview = m_surface.View as Control;
                designerview.BackColor = SystemColors.InactiveBorder;
                if (designerview != null)
                {
                    // Add the designer view to our 'surface'
                    workspaceViewSplitter.Panel1.Controls.Add(designerview);
                    designerview.Dock = DockStyle.Fill;
                    designerview.Focus();
                }

                // Add the toolbox
                m_toolbox = new ToolboxControl(m_surface, controlsxml);
                // The toolbox goes in the upper panel of the horizontally split container; the
                // property grid sits in the lower panel.
                propertyGridSplitter.Panel1.Controls.Add(m_toolbox);
                m_toolbox.Dock = DockStyle.Fill;

                IToolboxService toolboxservice = m_toolbox;
                m_host.AddService(typeof(IToolboxService), toolboxservice);

                // Setup the serialization service
                m_designerservice = new DesignerSerializationService(m_host);
                IDesignerSerializationService designersvc = m_designerservice;
                m_host.AddService(typeof(IDesignerSerializationService), designersvc);
                // Registered under the abstract ComponentSerializationService type, so lookups by
                // that type find the CodeDom-based implementation.
                m_host.AddService(typeof(ComponentSerializationService), new CodeDomComponentSerializationService(m_host));

                // Setup key handling...
                // We also capture messages from the editor surface
                // so that we can implement dummy key events for get/tab focus
                // events
                m_filter = new KeyMessageFilter(m_surface, this);
                // Added to the whole application; Dispose must remove it, or it keeps seeing
                // messages after this control is gone.
                Application.AddMessageFilter(m_filter);

                // Runs after loading, because the serializer fills SelectionRules while reading
                // the XML.
                InitialiseSelectionRules();

                // Discards the dirty marks set by loading, by creating the root and by copying
                // configured properties, so that an untouched workspace saves as null.
                m_designerDirty = false;
                m_host.Activate();
            }
        }

        /// <summary>
        /// Restores locks recorded in the loaded XML. Each component whose SelectionRules entry
        /// contains "Locked" gets its Locked design property set to true. Components without an
        /// entry, or with an entry that does not contain "Locked", are left as they are, and when
        /// nothing was loaded the rules are empty and nothing changes.
        /// </summary>
        private void InitialiseSelectionRules()
        {
            if (m_surface != null && m_componentSerializer != null)
            {
                // The components are copied into an array first, so setting Locked cannot disturb
                // the container while it is being enumerated.
                IComponent[] ic = new IComponent[m_surface.ComponentContainer.Components.Count];
                m_surface.ComponentContainer.Components.CopyTo(ic, 0);
                foreach (IComponent c in ic)
                {
                    string s;
                    // The Count test skips the dictionary lookup entirely when the loaded XML
                    // recorded no rules.
                    if (c is Control &&
                        m_componentSerializer.SelectionRules.Count > 0 &&
                        m_componentSerializer.SelectionRules.TryGetValue((Control)c, out s))
                    {
                        if (!string.IsNullOrEmpty(s) && s.Contains("Locked"))
                        {
                            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(c);
                            // The lookup ignores case, matching the lock handlers; components
                            // without a Locked property are skipped.
                            PropertyDescriptor prop = pdc.Find("Locked", true);
                            if (prop != null)
                            {
                                prop.SetValue(c, true);
                            }
                        }
                    }
                }
            }
        }

        #endregion Designer

        #region Event handlers

        private void Application_Idle(object sender, EventArgs e)
        {
            // Update any clipboard and other statuses

            // Because of embedding this control in a form we don't get
            // application level idle messages
            // Hook the Idle message from the application
            UpdateStaticUIElements();
        }

        /// <summary>
        /// Mirrors the designer selection into the grid. An empty selection clears it, and any
        /// other selection is shown as a multi-object selection, so only properties shared by all
        /// selected components appear.
        /// </summary>
        private void m_selection_SelectionChanged(object sender, EventArgs e)
        {
            if (m_selection != null)
            {
                if (m_selection.SelectionCount == 0)
                {
                    // Returns early so that an empty array is never handed to SelectedObjects.
                    propertyGrid.SelectedObject = null;
                    return;
                }
                object[] comps;

                comps = new object[m_selection.SelectionCount];
                // Copied into an array because SelectedObjects takes an object array and the
                // service returns a collection.
                m_selection.GetSelectedComponents().CopyTo(comps, 0);
                propertyGrid.SelectedObjects = comps;
            }
        }

        private void m_componentchange_ComponentRename(object sender, ComponentRenameEventArgs e)
        {
            // A rename counts as an edit and makes the next Save produce XML.
            m_designerDirty = true;
        }

        private void m_componentchange_ComponentChange(object sender, ComponentEventArgs e)
        {
            // Shared by ComponentAdded and ComponentRemoved; both mark the workspace as changed.
            m_designerDirty = true;
        }

        private void m_componentchange_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            m_designerDirty = true;
            // Refreshes the grid so that values changed on the surface, for example by dragging,
            // show at once.
            propertyGrid.Refresh();
        }

        // Ensure all new controls are created using the global font
        private void m_componentchange_ComponentAdding(object sender, ComponentEventArgs e)
        {
            // Acts on the root component's font rather than on the component being added. If the
            // root font is not measured in points, it is replaced with 8-point Arial, and new
            // child controls that do not set their own Font take it from the root through the
            // ambient Font property.
            Control c = m_host.RootComponent as Control;
            if (c != null)
            {
                if (c.Font.Unit != GraphicsUnit.Point)
                {
                    c.Font = new Font("Arial", 8F, GraphicsUnit.Point);
                }
            }
        }

        #endregion Event handlers

        #region Component Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MainToolStrip = new System.Windows.Forms.ToolStripContainer();
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.workspaceViewSplitter = new System.Windows.Forms.SplitContainer();
            this.propertyGridSplitter = new System.Windows.Forms.SplitContainer();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.menuImageList = new System.Windows.Forms.ImageList(this.components);
            this.designerStatusBar = new System.Windows.Forms.StatusBar();
            this.MainToolStrip.TopToolStripPanel.SuspendLayout();
            this.MainToolStrip.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.workspaceViewSplitter.Panel2.SuspendLayout();
            this.workspaceViewSplitter.SuspendLayout();
            this.propertyGridSplitter.Panel2.SuspendLayout();
            this.propertyGridSplitter.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainToolStrip
            // 
            // 
            // MainToolStrip.ContentPanel
            // 
            this.MainToolStrip.ContentPanel.Size = new System.Drawing.Size(1145, 2);
            this.MainToolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.MainToolStrip.LeftToolStripPanelVisible = false;
            this.MainToolStrip.Location = new System.Drawing.Point(0, 0);
            this.MainToolStrip.Name = "MainToolStrip";
            this.MainToolStrip.RightToolStripPanelVisible = false;
            this.MainToolStrip.Size = new System.Drawing.Size(1145, 26);
            this.MainToolStrip.TabIndex = 0;
            this.MainToolStrip.Text = "toolStripContainer1";
            // 
            // MainToolStrip.TopToolStripPanel
            // 
            this.MainToolStrip.TopToolStripPanel.Controls.Add(this.MainMenu);
            // 
            // MainMenu
            // 
            this.MainMenu.Dock = System.Windows.Forms.DockStyle.None;
            this.MainMenu.Location = new System.Drawing.Point(0, 0);
            this.MainMenu.Name = "MainMenu";
            this.MainMenu.Size = new System.Drawing.Size(1145, 24);
            this.MainMenu.TabIndex = 10;
            this.MainMenu.Text = "Main Menu";
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.workspaceViewSplitter);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 26);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(1145, 655);
            this.mainPanel.TabIndex = 1;
            this.mainPanel.TabStop = true;
            // 
            // workspaceViewSplitter
            // 
            this.workspaceViewSplitter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.workspaceViewSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.workspaceViewSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.workspaceViewSplitter.Location = new System.Drawing.Point(0, 0);
            this.workspaceViewSplitter.Name = "workspaceViewSplitter";
            // 
            // workspaceViewSplitter.Panel2
            // 
            this.workspaceViewSplitter.Panel2.Controls.Add(this.propertyGridSplitter);
            this.workspaceViewSplitter.Size = new System.Drawing.Size(1145, 655);
            this.workspaceViewSplitter.SplitterDistance = 911;
            this.workspaceViewSplitter.SplitterWidth = 3;
            this.workspaceViewSplitter.TabIndex = 0;
            this.workspaceViewSplitter.Text = "splitContainer1";
            // 
            // propertyGridSplitter
            // 
            this.propertyGridSplitter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.propertyGridSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridSplitter.Location = new System.Drawing.Point(0, 0);
            this.propertyGridSplitter.Name = "propertyGridSplitter";
            this.propertyGridSplitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // propertyGridSplitter.Panel2
            // 
            this.propertyGridSplitter.Panel2.Controls.Add(this.propertyGrid);
            this.propertyGridSplitter.Size = new System.Drawing.Size(231, 655);
            this.propertyGridSplitter.SplitterDistance = 297;
            this.propertyGridSplitter.SplitterWidth = 3;
            this.propertyGridSplitter.TabIndex = 0;
            this.propertyGridSplitter.Text = "splitContainer2";
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(229, 353);
            this.propertyGrid.TabIndex = 1;
            // 
            // menuImageList
            // 
            this.menuImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.menuImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.menuImageList.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // designerStatusBar
            // 
            this.designerStatusBar.Location = new System.Drawing.Point(0, 681);
            this.designerStatusBar.Name = "designerStatusBar";
            this.designerStatusBar.Size = new System.Drawing.Size(1145, 19);
            this.designerStatusBar.TabIndex = 12;
            // 
            // WorkspaceDesigner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.MainToolStrip);
            this.Controls.Add(this.designerStatusBar);
            this.Name = "WorkspaceDesigner";
            this.Size = new System.Drawing.Size(1145, 700);
            this.MainToolStrip.TopToolStripPanel.ResumeLayout(false);
            this.MainToolStrip.TopToolStripPanel.PerformLayout();
            this.MainToolStrip.ResumeLayout(false);
            this.MainToolStrip.PerformLayout();
            this.mainPanel.ResumeLayout(false);
            this.workspaceViewSplitter.Panel2.ResumeLayout(false);
            this.workspaceViewSplitter.ResumeLayout(false);
            this.propertyGridSplitter.Panel2.ResumeLayout(false);
            this.propertyGridSplitter.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion Component Designer generated code
    }
}
