/*
 * Index 0 of the list is always the Pointer string and every later entry is a ToolboxItem, so
 * reading the selection with an "as" cast yields null for the pointer and the item otherwise.
 * SetSelectedToolboxItem(null) and SelectedToolboxItemUsed both return to index 0. A drag starts
 * from the list's mouse events and wraps the picked item through SerializeToolboxItem.
 * DeserializeToolboxItem unwraps it again, falling back to the registered creators by data format.
 * The category and host overloads ignore those arguments and forward to the single-category
 * versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Linq;
using System.Xml;

namespace DordaVio.Forms
{
    /// <summary>
    /// The designer's toolbox: a list of the controls named by the controls XML, headed by the
    /// pointer. A control picked here is drawn on the design surface, or dragged onto it.
    /// The controls XML is a root element whose child elements each name a control by its
    /// assembly-qualified type in a "type" attribute.
    /// </summary>
    public class ToolboxControl : UserControl, IToolboxService
    {
        private const string s_category = "Controls";
        private const string s_pointer = "Pointer";

        private readonly DesignSurface m_surface;
        private readonly ListBox m_list = new ListBox();
        /// <summary>
        /// One creator per data format; adding another for the same format replaces it.
        /// </summary>
        private readonly Dictionary<string, ToolboxItemCreatorCallback> m_creators = new Dictionary<string, ToolboxItemCreatorCallback>();
        /// <summary>
        /// Where the left button went down in the list, the origin for the drag threshold in
        /// List_MouseMove.
        /// </summary>
        private Point m_dragStart;

        public ToolboxControl(DesignSurface surface, string controlsxml)
        {
            m_surface = surface;
            m_list.Dock = DockStyle.Fill;
            m_list.IntegralHeight = false;
            // The pointer entry goes in before any XML item so it sits at index 0, which the
            // selection methods rely on.
            m_list.Items.Add(s_pointer);
            m_list.SelectedIndex = 0;
            m_list.MouseDown += (sender, e) => m_dragStart = e.Location;
            m_list.MouseMove += List_MouseMove;
            Controls.Add(m_list);

            if (!string.IsNullOrEmpty(controlsxml))
            {
                XmlDocument document = new XmlDocument();
                // Malformed XML, or a type attribute that Type.GetType cannot resolve
                // (throwOnError is true), throws out of the constructor.
                document.LoadXml(controlsxml);
                // Only element children are read; text, comments and other nodes between them are
                // skipped.
                foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    AddToolboxItem(new ToolboxItem(Type.GetType(element.GetAttribute("type"), true)));
                }
            }
        }

        public CategoryNameCollection CategoryNames
        {
            get { return new CategoryNameCollection(new[] { s_category }); }
        }

        public string SelectedCategory
        {
            get { return s_category; }
            // The one category cannot be changed, so assignments are ignored.
            set { }
        }

        public void AddCreator(ToolboxItemCreatorCallback creator, string format)
        {
            m_creators[format] = creator;
        }

        public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host)
        {
            AddCreator(creator, format);
        }

        public void RemoveCreator(string format)
        {
            m_creators.Remove(format);
        }

        public void RemoveCreator(string format, IDesignerHost host)
        {
            RemoveCreator(format);
        }

        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host)
        {
            AddToolboxItem(toolboxItem);
        }

        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host)
        {
            AddToolboxItem(toolboxItem);
        }

        public void AddToolboxItem(ToolboxItem toolboxItem)
        {
            m_list.Items.Add(toolboxItem);
        }

        public void AddToolboxItem(ToolboxItem toolboxItem, string category)
        {
            AddToolboxItem(toolboxItem);
        }

        public void RemoveToolboxItem(ToolboxItem toolboxItem)
        {
            m_list.Items.Remove(toolboxItem);
        }

        public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
        {
            RemoveToolboxItem(toolboxItem);
        }

        public ToolboxItemCollection GetToolboxItems()
        {
            // OfType skips the Pointer string, so the collection holds only the ToolboxItems, in
            // list order.
            return new ToolboxItemCollection(m_list.Items.OfType<ToolboxItem>().ToArray());
        }

        public ToolboxItemCollection GetToolboxItems(IDesignerHost host)
        {
            return GetToolboxItems();
        }

        public ToolboxItemCollection GetToolboxItems(string category)
        {
            return GetToolboxItems();
        }

        public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host)
        {
            return GetToolboxItems();
        }

        /// <summary>
        /// The picked control, or null while the pointer is picked.
        /// </summary>
        public ToolboxItem GetSelectedToolboxItem()
        {
            return m_list.SelectedItem as ToolboxItem;
        }

        public ToolboxItem GetSelectedToolboxItem(IDesignerHost host)
        {
            return GetSelectedToolboxItem();
        }

        public void SetSelectedToolboxItem(ToolboxItem toolboxItem)
        {
            if (toolboxItem == null)
            {
                // Null picks the pointer rather than clearing the selection.
                m_list.SelectedIndex = 0;
            }
            else
            {
                m_list.SelectedItem = toolboxItem;
            }
        }

        /// <summary>
        /// Once a control has been drawn, the pointer is picked again.
        /// </summary>
        public void SelectedToolboxItemUsed()
        {
            m_list.SelectedIndex = 0;
        }

        public object SerializeToolboxItem(ToolboxItem toolboxItem)
        {
            // The item goes into a DataObject, the payload of the drag in List_MouseMove;
            // DeserializeToolboxItem unwraps it through the ToolboxItem format.
            return new DataObject(toolboxItem);
        }

        public ToolboxItem DeserializeToolboxItem(object serializedObject)
        {
            IDataObject data = serializedObject as IDataObject;
            // Anything that is not an IDataObject is not a toolbox item, so null is returned.
            if (data == null)
            {
                return null;
            }

            if (data.GetDataPresent(typeof(ToolboxItem)))
            {
                return (ToolboxItem)data.GetData(typeof(ToolboxItem));
            }

            // When several creator formats are present, the one reached first in the dictionary's
            // enumeration order builds the item.
            foreach (KeyValuePair<string, ToolboxItemCreatorCallback> creator in m_creators)
            {
                if (data.GetDataPresent(creator.Key))
                {
                    return creator.Value(data, creator.Key);
                }
            }

            return null;
        }

        public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host)
        {
            return DeserializeToolboxItem(serializedObject);
        }

        public bool IsToolboxItem(object serializedObject)
        {
            // Answers by fully deserializing, so a creator callback may run just to test the data.
            return DeserializeToolboxItem(serializedObject) != null;
        }

        public bool IsToolboxItem(object serializedObject, IDesignerHost host)
        {
            return IsToolboxItem(serializedObject);
        }

        public bool IsSupported(object serializedObject, ICollection filterAttributes)
        {
            // filterAttributes are ignored; any data that deserializes is supported.
            return IsToolboxItem(serializedObject);
        }

        public bool IsSupported(object serializedObject, IDesignerHost host)
        {
            return IsToolboxItem(serializedObject);
        }

        /// <summary>
        /// Shows the drawing cursor over the surface while a control is picked.
        /// </summary>
        public bool SetCursor()
        {
            if (GetSelectedToolboxItem() == null)
            {
                // False leaves the cursor to the caller while the pointer is picked.
                return false;
            }

            Cursor.Current = Cursors.Cross;
            return true;
        }

        public void Refresh()
        {
            m_list.Refresh();
        }

        private void List_MouseMove(object sender, MouseEventArgs e)
        {
            ToolboxItem item = GetSelectedToolboxItem();
            // A drag begins only with the left button held on a picked control and once the mouse
            // has left the system drag rectangle around m_dragStart; with a drag width of 4, a
            // press at x=10 starts a drag at x=15 (5 > 4) but not at x=14.
            if (e.Button == MouseButtons.Left && item != null &&
                (Math.Abs(e.X - m_dragStart.X) > SystemInformation.DragSize.Width || Math.Abs(e.Y - m_dragStart.Y) > SystemInformation.DragSize.Height))
            {
                // DoDragDrop does not return until the drop ends; only a copy effect is offered.
                m_list.DoDragDrop(SerializeToolboxItem(item), DragDropEffects.Copy);
            }
        }
    }
}
