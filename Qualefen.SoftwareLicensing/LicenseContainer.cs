using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using SafeNet.Sentinel;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// Represents a software licensing container.
    /// </summary>
    [DebuggerDisplay("Container: '{Id}' - {Products.Count} products")]
    public class LicenseContainer
    {
        /// <summary>
        /// The collection of products within this container.
        /// </summary>
        private List<Product> m_products = new List<Product>();

        /// <summary>
        /// Prevents a default instance of the <see cref="LicenseContainer"/> class from being created.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="server">The server in the format "@[hostname]".</param>
        private LicenseContainer(string id, string server)
        {
            this.Id = id;
            this.Server = server;
        }

        /// <summary>
        /// Gets the container identifier.
        /// </summary>
        public string Id
        {
            get; private set;
        }

        /// <summary>
        /// Gets the container server.
        /// </summary>
        internal string Server
        {
            get; private set;
        }

        /// <summary>
        /// Indicates whether the license container has expired.
        /// </summary>
        public bool HasExpired
        {
            get
            {
                // All() is true for an empty product list, so a container with no products reports
                // itself as expired.
                return Products.All(product => product.HasExpired);
            }
        }

        /// <summary>
        /// Gets the products within this container.
        /// </summary>
        public List<Product> Products
        {
            get
            {
                return m_products;
            }
        }

        /// <summary>
        /// Indicates whether this container can be detached from this machine.
        /// </summary>
        public bool IsDetachable
        {
            get; private set;
        }

        /// <summary>
        /// Indicates whether this container is currently attached to this machine.
        /// </summary>
        public bool IsAttached
        {
            get; private set;
        }

        /// <summary>
        /// Creates an instance from the HASP licensing API response.
        /// </summary>
        /// <param name="xml">The XML content of a container.</param>
        /// <param name="server">The server in the format "@[hostname]".</param>
        /// <returns>The <see cref="LicenseContainer"/> instance.</returns>
        internal static LicenseContainer CreateFromResponse(XElement xml, string server)
        {
            LicenseContainer container = null;

            XAttribute idAttr = xml.Attribute("id");

            // A missing or blank id yields null instead of a container, so callers must check for
            // null.
            if (idAttr != null && !string.IsNullOrWhiteSpace(idAttr.Value))
            {
                container = new LicenseContainer(idAttr.Value, server);

                XAttribute detachAttr = xml.Attribute("detachable");

                if (detachAttr != null)
                {
                    // The comparison is exact and case-sensitive, so "True" or "1" read as false.
                    // A missing attribute leaves the default of false.
                    container.IsDetachable = (detachAttr.Value == "true") ? true : false;
                }

                XAttribute attachedAttr = xml.Attribute("attached");

                if (attachedAttr != null)
                {
                    container.IsAttached = (attachedAttr.Value == "true") ? true : false;
                }

                // Descendants finds product elements at any depth, not only direct children.
                IEnumerable<XElement> products = xml.Descendants("product");

                foreach (XElement productXml in products)
                {
                    var product = Product.CreateFromResponse(productXml, container);

                    if (product != null)
                    {
                        container.Products.Add(product);
                    }
                }
            }

            return container;
        }

        /// <summary>
        /// Creates an instance from the HASP administration API response.
        /// </summary>
        /// <param name="xml">The XML content of a container scope response.</param>
        /// <param name="server">The server in the format "@[hostname]".</param>
        /// <param name="api">API object instance.</param>
        /// <returns>The <see cref="LicenseContainer"/> instance.</returns>
        internal static LicenseContainer CreateFromAdminResponse(XElement xml, string server, AdminApi api)
        {
            LicenseContainer container = null;

            XElement idElm = xml.Element("haspid");

            if (idElm != null && !string.IsNullOrWhiteSpace(idElm.Value))
            {
                container = new LicenseContainer(idElm.Value, server);

                XElement detachElm = xml.Element("detachable");

                if (detachElm != null)
                {
                    // The admin API encodes booleans as "1", unlike the "true" used in the
                    // licensing API response.
                    container.IsDetachable = (detachElm.Value == "1") ? true : false;
                }

                XElement commuterElm = xml.Element("iscommuter");

                if (commuterElm != null)
                {
                    // IsAttached is set from the iscommuter flag here, not from an attached flag.
                    container.IsAttached = (commuterElm.Value == "1") ? true : false;
                }

                XElement productsElm = xml.Element("has_products");

                // Products are queried only when has_products is exactly "1"; otherwise the
                // container keeps an empty list and reports itself expired.
                if (productsElm != null && productsElm.Value == "1")
                {
                    // The container id is placed into the scope XML without escaping.
                    string requestXml = $"<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                        $"<haspscope>" +
                                        $"\t<hasp id=\"{container.Id}\" />" +
                                        $"</haspscope>";

                    string queryXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                      "<admin>" +
                                      "\t<product>" +
                                      "\t\t<element name=\"productid\" />" +
                                      "\t\t<element name=\"productname\" />" +
                                      "\t\t<element name=\"detachable\" />" +
                                      "\t\t<element name=\"cloned\" />" +
                                      "\t</product>" +
                                      "</admin>";

                    string responseXml = null;
                    AdminStatus adminStatus = api.adminGet(requestXml, queryXml, ref responseXml);

                    // Any status other than HASP_STATUS_OK silently leaves the container with no
                    // products.
                    if (adminStatus == AdminStatus.HASP_STATUS_OK)
                    {
                        IEnumerable<XElement> products = XDocument.Parse(responseXml).Descendants("product");

                        foreach (XElement productXml in products)
                        {
                            var product = Product.CreateFromAdminResponse(productXml, container, api);
                            
                            if (product != null)
                            {
                                container.Products.Add(product);
                            }
                        }
                    }
                }
            }

            return container;
        }
    }
}
