/*
 * Generates XML schemas for a set of types with the XmlSerializer importer and exporter, then
 * adjusts the result. CreateSchemasFromTypes exports each type and recurses into its complex base
 * types and the element types of its public properties. It also attaches substitution groups and
 * documentation taken from attributes to the type's root element. BuildSchemasFromTypes then
 * rewrites every complex type in every schema: abstract flags are cleared, local elements sharing
 * a name with a top-level element become references to it, and xs:any wildcards use lax
 * processing. LoadEmbeddedSchema separately reads a schema stored as an assembly resource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

namespace DordaVio.Xml
{
    public static class XmlSchemaGenerator
    {
        public static XmlSchemas BuildSchemasFromTypes(Type[] types)
        {
            XmlSchemas schemas = new XmlSchemas();
            XmlReflectionImporter importer = new XmlReflectionImporter();
            XmlSchemaExporter exporter = new XmlSchemaExporter(schemas);
            List<Type> includedTypes = new List<Type>();
            // Fills and returns the same schemas instance; includedTypes keeps property and base
            // types from being visited twice, which also stops reference cycles between types from
            // recursing forever.
            schemas = CreateSchemasFromTypes(types, schemas, importer, exporter, includedTypes);

            foreach (XmlSchema currentSchema in schemas)
            {
                // Top-level elements of this schema by name; Dictionary.Add throws if two share a
                // name.
                Dictionary<string, XmlSchemaElement> elements = new Dictionary<string, XmlSchemaElement>();
                foreach (XmlSchemaObject obj in currentSchema.Items)
                {
                    XmlSchemaElement ele = obj as XmlSchemaElement;
                    if (ele != null)
                    {
                        elements.Add(ele.Name, ele);
                    }
                }
                foreach (XmlSchemaObject obj in currentSchema.Items)
                {
                    XmlSchemaComplexType type = obj as XmlSchemaComplexType;
                    if (type != null)
                    {
                        // Every complex type is made concrete, including ones the exporter marked
                        // abstract.
                        type.IsAbstract = false;

                        XmlSchemaSequence seq = null;

                        // A derived type keeps its own members in the extension's particle; a type
                        // without a base has the sequence directly as its particle.
                        XmlSchemaComplexContent content = type.ContentModel as XmlSchemaComplexContent;
                        if (content != null)
                        {
                            XmlSchemaComplexContentExtension extension = content.Content as XmlSchemaComplexContentExtension;
                            if (extension != null)
                            {
                                seq = extension.Particle as XmlSchemaSequence;
                            }
                        }
                        else if (type.Particle != null)
                        {
                            seq = type.Particle as XmlSchemaSequence;
                        }

                        if (seq != null)
                        {
                            for (int i = 0, iCount = seq.Items.Count; i < iCount; i++)
                            {
                                XmlSchemaElement ele = seq.Items[i] as XmlSchemaElement;
                                if (ele != null && ele.Name != null)
                                {
                                    XmlSchemaElement replacement;
                                    // E.g. a local element "Address" with minOccurs 0 beside a
                                    // top-level element "Address": the local declaration becomes
                                    // ref="Address" in the schema's target namespace, keeping
                                    // minOccurs 0 and maxOccurs, and its type now comes from the
                                    // global element.
                                    if (elements.TryGetValue(ele.Name, out replacement))
                                    {
                                        // Occurrence limits are read first because the new element
                                        // starts with default values.
                                        decimal maxOccurs = ele.MaxOccurs;
                                        decimal minOccurs = ele.MinOccurs;

                                        ele = new XmlSchemaElement();
                                        // Replaced by index, which is why the loop uses a counter
                                        // rather than foreach.
                                        seq.Items[i] = ele;

                                        ele.RefName = new XmlQualifiedName(replacement.Name, currentSchema.TargetNamespace);
                                        ele.MaxOccurs = maxOccurs;
                                        ele.MinOccurs = minOccurs;
                                    }
                                }

                                XmlSchemaAny any = seq.Items[i] as XmlSchemaAny;
                                if (any != null)
                                {
                                    // Lax makes validators check wildcard content only where a
                                    // matching declaration exists.
                                    any.ProcessContents = XmlSchemaContentProcessing.Lax;
                                }
                            }
                        }
                    }
                }
            }

            return schemas;
        }

        private static XmlSchemas CreateSchemasFromTypes(Type[] types, XmlSchemas schemas, XmlReflectionImporter importer, XmlSchemaExporter exporter, List<Type> includedTypes)
        {
            foreach (Type type in types)
            {
                XmlTypeMapping mapping = importer.ImportTypeMapping(type);
                // The exporter writes into the shared schemas collection given to its constructor,
                // so the namespace lookups below find the exported elements.
                exporter.ExportTypeMapping(mapping);

                // The group attribute is looked up with inheritance, while XmlRoot must sit on the
                // type itself; only the first group attribute is used.
                XmlSubstitutionGroupAttribute[] groups = (XmlSubstitutionGroupAttribute[])type.GetCustomAttributes(typeof(XmlSubstitutionGroupAttribute), true);
                if (groups.Length > 0)
                {
                    XmlSubstitutionGroupAttribute group = groups[0];

                    XmlQualifiedName qname = new XmlQualifiedName(group.ElementName, group.Namespace);

                    XmlRootAttribute[] roots = (XmlRootAttribute[])type.GetCustomAttributes(typeof(XmlRootAttribute), false);
                    if (roots.Length > 0)
                    {
                        string xns = roots[0].Namespace;
                        string name = roots[0].ElementName;

                        // The schema is chosen by the root's namespace and the element by the
                        // root's element name; if no top-level element matches, nothing changes.
                        XmlSchema schema = schemas[xns];
                        XmlSchemaElement ele = null;

                        foreach (XmlSchemaObject obj in schema.Items)
                        {
                            XmlSchemaElement crntEle = obj as XmlSchemaElement;
                            if (crntEle != null && crntEle.Name == name)
                            {
                                ele = crntEle;
                                break;
                            }
                        }

                        if (ele != null)
                        {
                            ele.SubstitutionGroup = qname;
                        }
                    }
                }

                if (type.BaseType != null)
                {
                    // Climbing stops at object and at bases already included or not complex.
                    if (!includedTypes.Contains(type.BaseType) &&
                        IsComplexType(type.BaseType))
                    {
                        includedTypes.Add(type.BaseType);

                        CreateSchemasFromTypes(new Type[] { type.BaseType }, schemas, importer, exporter, includedTypes);
                    }
                }

                // The text is stored as a single text node inside xs:annotation/xs:documentation
                // on the root element, found the same way as for substitution groups.
                XmlAnnotationAttribute[] annotations = (XmlAnnotationAttribute[])type.GetCustomAttributes(typeof(XmlAnnotationAttribute), true);
                if (annotations.Length > 0)
                {
                    XmlAnnotationAttribute annotation = annotations[0];

                    XmlRootAttribute[] roots = (XmlRootAttribute[])type.GetCustomAttributes(typeof(XmlRootAttribute), false);
                    if (roots.Length > 0)
                    {
                        string xns = roots[0].Namespace;
                        string name = roots[0].ElementName;
                        XmlSchema schema = schemas[xns];

                        XmlSchemaElement ele = null;

                        foreach (XmlSchemaObject obj in schema.Items)
                        {
                            XmlSchemaElement crntEle = obj as XmlSchemaElement;
                            if (crntEle != null && crntEle.Name == name)
                            {
                                ele = crntEle;
                                break;
                            }
                        }

                        if (ele != null)
                        {
                            XmlSchemaAnnotation schemaAnnotation = new XmlSchemaAnnotation();
                            XmlSchemaDocumentation doc = new XmlSchemaDocumentation();
                            XmlDocument xmlDoc = new XmlDocument();
                            doc.Markup = new XmlNode[] { xmlDoc.CreateTextNode(annotation.DocumentationText) };
                            schemaAnnotation.Items.Add(doc);

                            ele.Annotation = schemaAnnotation;
                        }
                    }
                }


                // Property types are gathered first and exported in one recursive call after the
                // loop; XmlIgnore properties and simple types are skipped.
                List<Type> types2 = new List<Type>();
                PropertyInfo[] properties = type.GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    Type t = GetPropertyType(property);
                    XmlIgnoreAttribute attribute = Attribute.GetCustomAttribute(property, typeof(XmlIgnoreAttribute)) as XmlIgnoreAttribute;

                    if (IsComplexType(t) && !includedTypes.Contains(t) && attribute == null)
                    {
                        types2.Add(t);
                        includedTypes.Add(t);
                    }
                }

                if (types2.Count > 0)
                {
                    CreateSchemasFromTypes(types2.ToArray(), schemas, importer, exporter, includedTypes);
                }
            }

            return schemas;
        }

        /// <summary>
        /// Unwraps List&lt;T&gt;, BindingList&lt;T&gt; and arrays to their element type, e.g.
        /// List&lt;Order&gt; and Order[] both give Order; other generics such as
        /// Dictionary&lt;K,V&gt; come back unchanged.
        /// </summary>
        private static Type GetPropertyType(PropertyInfo property)
        {
            Type type = property.PropertyType;

            Type t = type;
            if (type.IsGenericType)
            {
                Type gt = type.GetGenericTypeDefinition();
                if (gt == typeof(BindingList<>) || gt == typeof(List<>))
                {
                    t = type.GetGenericArguments()[0];
                }
            }
            else if (type.IsArray)
            {
                t = type.GetElementType();
            }
            return t;
        }

        /// <summary>
        /// True for TypeCode.Object apart from object, ValueType and Array; e.g. string, int,
        /// DateTime and enums are simple, while classes and structs such as Guid are complex.
        /// </summary>
        private static bool IsComplexType(Type type)
        {
            TypeCode tc = Type.GetTypeCode(type);
            if (tc == TypeCode.Object &&
                type != typeof(object) &&
                type != typeof(ValueType) &&
                type != typeof(Array))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The resource name is scoped by the type's namespace, e.g. a type in namespace A.B with
        /// name "Order.xsd" reads "A.B.Order.xsd"; with a null handler, schema errors are thrown as
        /// exceptions.
        /// </summary>
        public static XmlSchema LoadEmbeddedSchema(Type type, string name)
        {
            Assembly assembly = type.Assembly;
            Stream stream = assembly.GetManifestResourceStream(type, name);
            return XmlSchema.Read(stream, null);
        }
    }
}
