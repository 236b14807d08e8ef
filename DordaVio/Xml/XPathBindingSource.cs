/*
 * Extends every Control subclass on a form with an XPathBindings collection and wires those
 * entries to Windows Forms data binding over an XML navigator. While designer code initializes the
 * component, the per-control lists fill up. EndInit then attaches each non-empty entry as a
 * Binding on an internal BindingSource, whose data source is an XPathTypeDescriptor holding all
 * bindings and the namespace manager. Assigning DataSource hands the navigator to that descriptor,
 * refills combo boxes from schema enumerations and resets the bindings. Editable navigators also
 * trigger resets when nodes near the data source change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;

namespace DordaVio.Xml
{
    [ProvideProperty("XPathBindings", typeof(Control))]
    public class XPathBindingSource : Component, IExtenderProvider, ISupportInitialize
    {
        /// <summary>
        /// Shared by every generated Binding; each binding names its value through a distinct
        /// BindingId data member.
        /// </summary>
        private readonly BindingSource m_bindingSource;
        private XPathNavigator m_dataSource;
        /// <summary>
        /// The same navigator seen as editable, or null; only this form raises node change events.
        /// </summary>
        private IXPathNavigatorEdit m_dataSourceEdit;
        /// <summary>
        /// Per-control lists as the designer edits them, empty entries included.
        /// </summary>
        private readonly Dictionary<Control, List<XPathBinding>> m_controlBindings;
        /// <summary>
        /// Flattened list of the non-empty bindings attached in EndInit; the descriptor and
        /// UpdateControls both work from it.
        /// </summary>
        private readonly List<XPathBinding> m_allBindings;

        private List<XmlNamespace> m_namespaces;
        private XmlNamespaceManager m_namespaceManager;

        public XPathBindingSource()
        {
            m_bindingSource = new BindingSource();
            m_controlBindings = new Dictionary<Control, List<XPathBinding>>();
            m_allBindings = new List<XPathBinding>();

            this.Namespaces = new List<XmlNamespace>();
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public XPathNavigator DataSource
        {
            get { return m_dataSource; }
            set
            {
                // Detaching from the previous navigator first keeps edits to a replaced document
                // from resetting these bindings.
                if (m_dataSourceEdit != null)
                {
                    m_dataSourceEdit.NodeChanged -= new NodeChangedEventHandler(m_dataSourceEdit_NodeChanged);
                    m_dataSourceEdit.NodeInserted -= new NodeChangedEventHandler(m_dataSourceEdit_NodeChanged);
                    m_dataSourceEdit.NodeRemoved -= new NodeChangedEventHandler(m_dataSourceEdit_NodeChanged);
                }

                m_dataSource = value;
                m_dataSourceEdit = value as IXPathNavigatorEdit;

                if (m_dataSourceEdit != null)
                {
                    m_dataSourceEdit.NodeChanged += new NodeChangedEventHandler(m_dataSourceEdit_NodeChanged);
                    m_dataSourceEdit.NodeInserted += new NodeChangedEventHandler(m_dataSourceEdit_NodeChanged);
                    m_dataSourceEdit.NodeRemoved += new NodeChangedEventHandler(m_dataSourceEdit_NodeChanged);
                }

                // Only EndInit assigns this descriptor, so this setter needs EndInit to have run
                // first.
                XPathTypeDescriptor obj = (XPathTypeDescriptor)m_bindingSource.DataSource;
                obj.DataSource = m_dataSource;

                // Items are refilled before the reset, so each combo already holds its choices
                // when the reset pushes values to controls.
                UpdateControls();

                m_bindingSource.ResetBindings(false);
            }
        }

        /* IExtenderProvider */

        bool IExtenderProvider.CanExtend(object control)
        {
            // IsSubclassOf is strict, so an instance whose exact type is Control is not extended,
            // only derived controls.
            return (control.GetType().IsSubclassOf(typeof(Control)));
        }

        [Category("Data")]
        [Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<XPathBinding> GetXPathBindings(Control control)
        {
            List<XPathBinding> bindings;

            // Creating and storing the list on first request gives the designer's collection
            // editor the same instance that EndInit later reads.
            if (!m_controlBindings.TryGetValue(control, out bindings))
            {
                bindings = new List<XPathBinding>();
                m_controlBindings.Add(control, bindings);
            }

            return bindings;
        }

        [Category("Data")]
        [Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public void SetXPathBindings(Control control, List<XPathBinding> value)
        {
            m_controlBindings[control] = value;
        }

        [Category("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public List<XmlNamespace> Namespaces
        {
            get { return m_namespaces; }
            set
            {
                m_namespaces = value;
            }
        }

        /* ISupportInitialize */

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
            // Each binding's Control is set here because BindingId needs the control name.
            foreach (KeyValuePair<Control, List<XPathBinding>> pair in m_controlBindings)
            {
                List<XPathBinding> bindings = pair.Value;

                foreach (XPathBinding binding in bindings)
                {
                    Control control = pair.Key;

                    if (!binding.IsEmpty)
                    {
                        binding.Control = control;

                        Binding b = new Binding(binding.BoundProperty, m_bindingSource, binding.BindingId);
                        b.DataSourceUpdateMode = binding.UpdateMode;
                        // Any non-null format string, even an empty one, turns formatting on.
                        if (binding.FormatString != null)
                        {
                            b.FormattingEnabled = true;
                            b.FormatInfo = new Formatter();
                        }
                        control.DataBindings.Add(b);
                        m_allBindings.Add(binding);
                    }
                }
            }

            // Built after the loop, so the descriptor receives every attached binding at once.
            m_bindingSource.DataSource = new XPathTypeDescriptor(m_allBindings);

            // Prefixes declared in Namespaces let binding expressions use prefixed names;
            // UpdateControls compiles against this manager.
            m_namespaceManager = new XmlNamespaceManager(new NameTable());
            if (m_namespaces != null)
            {
                foreach (XmlNamespace ns in m_namespaces)
                {
                    m_namespaceManager.AddNamespace(ns.Prefix, ns.NamespaceUri);
                }
            }

            if (m_bindingSource.DataSource != null)
            {
                ((XPathTypeDescriptor)m_bindingSource.DataSource).Namespaces = m_namespaceManager;
            }
        }

        private void m_dataSourceEdit_NodeChanged(object sender, NodeChangedEventArgs e)
        {
            XPathNavigator navigator = e.Node;

            // Resets only for changes at the data source node, at one of its ancestors or inside
            // its subtree; an edit in an unrelated sibling branch is ignored. Changed, inserted
            // and removed nodes all pass through here.
            if (navigator != null && m_dataSource != null)
            {
                if (navigator.IsSamePosition(m_dataSource) ||
                    navigator.IsDescendant(m_dataSource) ||
                    m_dataSource.IsDescendant(navigator))
                {
                    if (m_bindingSource != null)
                    {
                        m_bindingSource.ResetBindings(false);
                    }
                }
            }
        }

        private void UpdateControls()
        {
            foreach (XPathBinding binding in m_allBindings)
            {
                // Only Text bindings with AutoFillItems on a ComboBox or a subclass get items;
                // other bindings are left alone.
                if (binding.AutoFillItems && binding.BoundProperty == "Text")
                {
                    Control control = binding.Control;
                    Type type = control.GetType();

                    bool isComboBox =
                      type.IsSubclassOf(typeof(ComboBox)) ||
                      type == typeof(ComboBox);

                    if (!binding.IsEmpty && isComboBox)
                    {
                        ComboBox combo = control as ComboBox;
                        // Items are cleared even when no data source is set or the expression is
                        // not a node set, which leaves the combo empty.
                        combo.Items.Clear();

                        XPathExpression expression = XPathExpression.Compile(binding.XPath);
                        expression.SetContext(m_namespaceManager);
                        // Expressions returning a number, string or boolean have no node to read a
                        // schema type from, so they add nothing.
                        if (expression.ReturnType == XPathResultType.NodeSet)
                        {
                            if (m_dataSource != null)
                            {
                                // Only the first matching node supplies the schema type.
                                XPathNavigator propertyTarget = m_dataSource.SelectSingleNode(expression);
                                combo.Items.AddRange(GetStandardValues(propertyTarget));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads allowed values from the node's schema type; e.g. a simple type restricting
        /// xs:string with enumeration facets "open" and "closed" returns {"open", "closed"}. A null
        /// navigator, missing schema info, a complex type, or a list or union type yields an empty
        /// array, and other facets such as maxLength are skipped.
        /// </summary>
        private string[] GetStandardValues(XPathNavigator navigator)
        {
            List<string> items = new List<string>();
            if (navigator != null)
            {
                IXmlSchemaInfo info = navigator.SchemaInfo;
                if (info != null)
                {
                    XmlSchemaSimpleType simpleType = info.SchemaType as XmlSchemaSimpleType;
                    if (simpleType != null)
                    {
                        XmlSchemaSimpleTypeRestriction restriction = simpleType.Content as XmlSchemaSimpleTypeRestriction;
                        if (restriction != null)
                        {
                            foreach (XmlSchemaObject item in restriction.Facets)
                            {
                                XmlSchemaEnumerationFacet enumeration = item as XmlSchemaEnumerationFacet;
                                if (enumeration != null)
                                {
                                    items.Add(enumeration.Value);
                                }
                            }
                        }
                    }
                }
            }
            return items.ToArray();
        }

        private class Formatter : IFormatProvider, ICustomFormatter
        {
            public object GetFormat(Type formatType)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
    }
}
