using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;

namespace DordaVio.Forms
{
    /// <summary>
    /// Saves a designer's root component and its child controls as XML, and loads such XML back
    /// into a designer host. Each component is a Component element with its type, assembly, name
    /// and the designer's selection rules; its serializable properties are Property elements
    /// holding the property converter's invariant text; child controls nest in z-order.
    /// </summary>
    public class WorkspaceXml
    {
        private const string s_componentElement = "Component";
        private const string s_propertyElement = "Property";

        private readonly Dictionary<Control, string> m_selectionRules = new Dictionary<Control, string>();
        private XmlDocument m_document;

        /// <summary>
        /// Resolves the stored type and assembly names on load; when null, or when it returns null,
        /// the assembly-qualified name is resolved directly.
        /// </summary>
        public SerializationBinder DeserializationBinder { get; set; }

        public IDesignerHost DesignerHost { get; set; }

        /// <summary>
        /// The selection rules text of each control read by the last LoadFromString, such as
        /// "Locked, Visible".
        /// </summary>
        public Dictionary<Control, string> SelectionRules
        {
            get { return m_selectionRules; }
        }

        public void SerializeComponent(IComponent component)
        {
            m_document = new XmlDocument();
            m_document.AppendChild(WriteComponent(component));
        }

        public void SaveToString(out string xmlstring)
        {
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (XmlWriter xml = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                {
                    m_document.Save(xml);
                }

                xmlstring = writer.ToString();
            }
        }

        /// <summary>
        /// Creates the components the XML describes in DesignerHost; the first becomes the root.
        /// </summary>
        public void LoadFromString(string xmlstring)
        {
            m_selectionRules.Clear();
            XmlDocument document = new XmlDocument();
            document.LoadXml(xmlstring);
            ReadComponent(document.DocumentElement, null);
        }

        private XmlElement WriteComponent(IComponent component)
        {
            Type type = component.GetType();
            XmlElement element = m_document.CreateElement(s_componentElement);
            element.SetAttribute("type", type.FullName);
            element.SetAttribute("assembly", type.Assembly.FullName);
            element.SetAttribute("name", component.Site.Name);

            ControlDesigner designer = DesignerHost.GetDesigner(component) as ControlDesigner;
            if (designer != null)
            {
                element.SetAttribute("selectionRules", designer.SelectionRules.ToString());
            }

            // Design-time-only properties (Locked among them) are not saved; the selection rules
            // carry the lock.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(component))
            {
                TypeConverter converter = property.Converter;
                if (property.Name != "Name" && !property.DesignTimeOnly && !property.IsReadOnly &&
                    property.SerializationVisibility == DesignerSerializationVisibility.Visible &&
                    property.ShouldSerializeValue(component) &&
                    converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
                {
                    XmlElement propertyElement = m_document.CreateElement(s_propertyElement);
                    propertyElement.SetAttribute("name", property.Name);
                    propertyElement.InnerText = converter.ConvertToString(null, CultureInfo.InvariantCulture, property.GetValue(component));
                    element.AppendChild(propertyElement);
                }
            }

            Control control = component as Control;
            if (control != null)
            {
                foreach (Control child in control.Controls)
                {
                    // Only controls sited in this designer belong to the layout; a control's own
                    // inner controls are rebuilt by the control itself.
                    if (child.Site != null && child.Site.Container == DesignerHost.Container)
                    {
                        element.AppendChild(WriteComponent(child));
                    }
                }
            }

            return element;
        }

        private void ReadComponent(XmlElement element, Control parent)
        {
            Type type = ResolveType(element.GetAttribute("assembly"), element.GetAttribute("type"));
            string name = element.GetAttribute("name");
            IComponent component = string.IsNullOrEmpty(name) ? DesignerHost.CreateComponent(type) : DesignerHost.CreateComponent(type, name);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(component);

            foreach (XmlElement propertyElement in element.SelectNodes(s_propertyElement))
            {
                PropertyDescriptor property = properties.Find(propertyElement.GetAttribute("name"), false);
                if (property != null && !property.IsReadOnly)
                {
                    property.SetValue(component, property.Converter.ConvertFromString(null, CultureInfo.InvariantCulture, propertyElement.InnerText));
                }
            }

            Control control = component as Control;
            if (control != null)
            {
                if (element.HasAttribute("selectionRules"))
                {
                    m_selectionRules[control] = element.GetAttribute("selectionRules");
                }

                if (parent != null)
                {
                    parent.Controls.Add(control);
                }

                foreach (XmlElement child in element.SelectNodes(s_componentElement))
                {
                    ReadComponent(child, control);
                }
            }
        }

        private Type ResolveType(string assemblyName, string typeName)
        {
            Type type = DeserializationBinder != null ? DeserializationBinder.BindToType(assemblyName, typeName) : null;
            return type ?? Type.GetType(typeName + ", " + assemblyName, true);
        }
    }
}
