/*
 * Tests that an XML file loaded against schemas built from annotated abstract classes can be read
 * and edited through objects that a factory binds to its elements. Edits are expected to flow both
 * ways between the object and the document. Load builds and compiles a schema set from Rig's XML
 * attributes, then loads the text into an XmlRichDocument whose validation handler rethrows. Root
 * puts a navigator on the document element, which the factory turns into a bound object. Other
 * tests cover filtered element lists using an XPath function supplied through a context event,
 * enum name conversion, and the row order of a virtual grid.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Windows.Forms;
using DordaVio.Xml;
using Xunit;

namespace DordaVio.Tests
{
    public class XmlBindingTests
    {
        /// <summary>
        /// Used by the types' XML attributes and by every test document, so the documents' elements
        /// carry the names the generated schema and the bound types expect.
        /// </summary>
        public const string Ns = "urn:dordavio-test";

        /// <summary>
        /// Abstract with abstract members: the tests get instances only from
        /// XPathReaderWriterFactory.CreateReaderWriter, and those instances read and write each
        /// member through the bound XML node, as its attributes map it.
        /// </summary>
        [XmlRoot("rig", Namespace = Ns)]
        public abstract class Rig
        {
            [XmlAttribute("name")]
            public abstract string Name { get; set; }

            /// <summary>
            /// The first test expects Rate to read 10 when the rate attribute is absent from the
            /// element.
            /// </summary>
            [XmlAttribute("rate"), DefaultValue(10)]
            public abstract int Rate { get; set; }

            /// <summary>
            /// Each sensor child element is expected to show as one list item; with only a getter,
            /// the tests change the list in place through RemoveAt, AddNew and the indexer.
            /// </summary>
            [XmlElement("sensor", Namespace = Ns)]
            public abstract BindingList<Sensor> Sensors { get; }
        }

        [XmlRoot("sensor", Namespace = Ns)]
        public abstract class Sensor
        {
            [XmlAttribute("id")]
            public abstract string Id { get; set; }

            /// <summary>
            /// Label is the element's text content, e.g. "speed" for &lt;sensor
            /// id='b'&gt;speed&lt;/sensor&gt;.
            /// </summary>
            [XmlText]
            public abstract string Label { get; set; }
        }

        private static XmlRichDocument Load(string xml)
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            foreach (XmlSchema schema in XmlSchemaGenerator.BuildSchemasFromTypes(new[] { typeof(Rig) }))
                schemas.Add(schema);
            // The added schemas are compiled into one set before the document is given it for
            // validation.
            schemas.Compile();
            XmlRichDocument document = new XmlRichDocument(schemas, new NameTable());
            // Rethrowing each validation event's exception makes Load fail on any document that
            // breaks the generated schema, instead of loading it with warnings.
            document.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)), (s, e) => throw e.Exception);
            return document;
        }

        private static XPathNavigator Root(XmlRichDocument document)
        {
            XPathNavigator navigator = document.CreateNavigator();
            // Moves from the root node to the document element (rig); the factory binds to this
            // element. Each call returns a new navigator, so moving one does not move another.
            navigator.MoveToChild(XPathNodeType.Element);
            return navigator;
        }

        [Fact]
        public void FileIsReadEditedAndSavedThroughBoundObjects()
        {
            XmlRichDocument document = Load("<rig xmlns='" + Ns + "' name='bench'><sensor id='a'>rpm</sensor><sensor id='b'>speed</sensor></rig>");
            XPathReaderWriterFactory factory = new XPathReaderWriterFactory(typeof(Rig));
            Rig rig = (Rig)factory.CreateReaderWriter(Root(document));

            Assert.Equal("bench", rig.Name);
            Assert.Equal(10, rig.Rate);
            Assert.Equal(new[] { "a", "b" }, rig.Sensors.Select(s => s.Id));
            Assert.Equal("speed", rig.Sensors[1].Label);

            rig.Rate = 25;
            rig.Sensors.RemoveAt(0);
            Sensor added = rig.Sensors.AddNew();
            added.Id = "c";
            added.Label = "brake";

            MemoryStream saved = new MemoryStream();
            document.Save(saved);
            XElement root = XElement.Parse(Encoding.UTF8.GetString(saved.ToArray()).TrimStart('\uFEFF'));
            XNamespace ns = Ns;
            Assert.Equal("25", (string)root.Attribute("rate"));
            // Sensor a was removed, b kept, and the item from AddNew appended after b as <sensor
            // id='c'>brake</sensor>.
            Assert.Equal(new[] { "b:speed", "c:brake" }, root.Elements(ns + "sensor").Select(e => (string)e.Attribute("id") + ":" + e.Value));
            // Binding the same element again must return the existing object, not a new one bound
            // to the same node.
            Assert.Same(rig, factory.CreateReaderWriter(Root(document)));
        }

        [Fact]
        public void ChangesMadeInTheDocumentReachTheBoundObjects()
        {
            XmlRichDocument document = Load("<rig xmlns='" + Ns + "' name='bench' rate='5'/>");
            XPathReaderWriterFactory factory = new XPathReaderWriterFactory(typeof(Rig));
            Rig rig = (Rig)factory.CreateReaderWriter(Root(document));
            var changed = new System.Collections.Generic.List<string>();
            ((INotifyPropertyChanged)rig).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Empty(rig.Sensors);

            XPathNavigator rate = Root(document);
            // Unprefixed attributes have no namespace even under a default xmlns, so the empty
            // namespace URI is needed to find rate.
            rate.MoveToAttribute("rate", "");
            rate.SetValue("6");
            // Both edits go through navigators on the document, not through rig; the asserts
            // expect rig to read them, raise PropertyChanged for Rate and leave the document
            // dirty.
            Root(document).AppendChild("<sensor xmlns='" + Ns + "' id='x'>oil</sensor>");

            Assert.Equal(6, rig.Rate);
            Assert.Contains("Rate", changed);
            Assert.Equal("oil", Assert.Single(rig.Sensors).Label);
            Assert.True(document.IsDirty);
        }
        [Fact]
        public void ElementListsSelectDerivedElementsAndFilterOnAttributes()
        {
            XmlRichDocument document = Load("<rig xmlns='" + Ns + "' name='bench'><sensor id='a'>rpm</sensor><sensor id='b'>speed</sensor></rig>");
            XPathReaderWriterFactory factory = new XPathReaderWriterFactory(typeof(Rig));
            // Built over the document's schema set, so derivedElement can look up schema types;
            // "t" maps to Ns for the function's qualified names.
            ExtensibleXsltContext context = new ExtensibleXsltContext(document.Schemas);
            context.AddNamespace("t", Ns);
            // Supplies the function only for the name derivedElement; any other name resolves to
            // null.
            context.ResolveExternalFunction += (s, e) => e.Function = e.Name == "derivedElement" ? new DerivedElementFunction() : null;

            XmlElementList<Sensor> sensors = new XmlElementList<Sensor>(Root(document), factory, context);
            Assert.Equal(2, sensors.Count);
            // Filters on the Id property, mapped from the id attribute; the test expects a filter
            // on Label, mapped from element text, to be rejected with ArgumentException.
            sensors.Filter = "Id='b'";
            Assert.Equal("speed", Assert.IsAssignableFrom<Sensor>(Assert.Single(sensors.Cast<object>())).Label);
            sensors.RemoveFilter();
            Assert.Throws<System.ArgumentException>(() => sensors.Filter = "Label='rpm'");
        }

        [Fact]
        public void DerivedElementDoesNotMatchAnotherAnonymousType()
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            // Two global elements a and b, each with its own anonymous empty complex type.
            schemas.Add(XmlSchema.Read(new StringReader("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='" + Ns + "'>" +
                "<xs:element name='a'><xs:complexType/></xs:element><xs:element name='b'><xs:complexType/></xs:element></xs:schema>"), null));
            schemas.Compile();
            ExtensibleXsltContext context = new ExtensibleXsltContext(schemas);
            context.AddNamespace("t", Ns);
            context.ResolveExternalFunction += (s, e) => e.Function = e.Name == "derivedElement" ? new DerivedElementFunction() : null;
            XPathExpression expression = XPathExpression.Compile("//*[derivedElement('t:a')]");
            // The context must be set before selecting, so the t prefix and derivedElement
            // resolve.
            expression.SetContext(context);

            XPathNavigator document = new XPathDocument(new StringReader("<a xmlns='" + Ns + "'><b/></a>")).CreateNavigator();
            // Only a matches: b's anonymous type counts as a different type, even though both
            // types are empty.
            Assert.Equal(new[] { "a" }, document.Select(expression).Cast<XPathNavigator>().Select(n => n.LocalName));
        }

        [Fact]
        public void SettingAListItemToNullEmptiesItsElement()
        {
            XmlRichDocument document = Load("<rig xmlns='" + Ns + "' name='bench'><sensor id='a'>rpm</sensor><sensor id='b'>speed</sensor></rig>");
            Rig rig = (Rig)new XPathReaderWriterFactory(typeof(Rig)).CreateReaderWriter(Root(document));

            // Setting an item to null is expected to keep the element and the list count (2) but
            // remove the item's data, so Id reads null.
            rig.Sensors[0] = null;
            rig.Sensors[1] = null;

            Assert.Equal(2, rig.Sensors.Count);
            Assert.All(rig.Sensors, s => Assert.Null(s.Id));
        }

        /// <summary>
        /// Off has XmlEnum without a name, so its XML name stays "Off"; On is written as "on".
        /// </summary>
        public enum Mode { [XmlEnum] Off, [XmlEnum("on")] On }

        [Fact]
        public void EnumMembersWithoutAnXmlEnumNameKeepTheirOwnName()
        {
            XmlEnumConverter converter = new XmlEnumConverter(typeof(Mode));
            Assert.Equal("Off", converter.ToString(Mode.Off));
            Assert.Equal(Mode.On, converter.Parse("on"));
            Assert.Equal(new[] { "Off", "on" }, XmlEnum.GetNames(typeof(Mode)));

            // AttributeTargets is a flags enum, so a combined value converts to member names
            // joined by ", ", and that text parses back to the same value.
            XmlEnumConverter flags = new XmlEnumConverter(typeof(System.AttributeTargets));
            Assert.Equal("Class, Method", flags.ConvertTo(System.AttributeTargets.Class | System.AttributeTargets.Method, typeof(string)));
            Assert.Equal(System.AttributeTargets.Class | System.AttributeTargets.Method, flags.ConvertFrom("Class, Method"));
        }

        public class NamedRow : DataGridViewItemHandler
        {
            public string Name
            {
                // GetAttribute returns "" for a missing attribute; that is mapped to null, so a
                // row without n has no name.
                get { string name = Navigator.GetAttribute("n", ""); return name.Length == 0 ? null : name; }
            }
        }

        [Fact]
        public void GridRowsSortWithMissingValues()
        {
            using (DataGridView grid = new DataGridView { VirtualMode = true, AllowUserToAddRows = false })
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Name" });
                DataGridViewHandler<NamedRow> handler = new DataGridViewHandler<NamedRow>(grid, null,
                    XPathExpression.Compile("/r/i"), XPathExpression.Compile("ancestor::i"));

                // Setting Navigator fills the grid with one row for each i element the first
                // expression selects.
                handler.Navigator = new XPathDocument(new StringReader("<r><i n='b'/><i/><i n='a'/></r>")).CreateNavigator();

                // Rows are expected to come out sorted by Name, not in document order (b, none,
                // a); the nameless row sorts first and its cell shows "".
                Assert.Equal(new object[] { "", "a", "b" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
            }
        }
    }
}
