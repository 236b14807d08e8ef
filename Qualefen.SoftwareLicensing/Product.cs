using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using SafeNet.Sentinel;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// Represents a licensed product within a container.
    /// </summary>
    [DebuggerDisplay("Product: '{Name}' - {Features.Count} features")]
    public class Product
    {
        private string m_error;

        private Product(string id, LicenseContainer container)
        {
            Id = id;
            Container = container;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Gets the container holding this product.
        /// </summary>
        public LicenseContainer Container { get; private set; }

        public List<Feature> Features { get; } = new List<Feature>();

        /// <summary>
        /// A product has expired when all its features have, so one with no features counts as
        /// expired, as an empty container does.
        /// </summary>
        public bool HasExpired
        {
            get { return Features.All(feature => feature.HasExpired); }
        }

        public bool IsDetachable { get; private set; }

        /// <summary>
        /// Seats that can still be loaned: the fewest seats of the product's network features, or 0
        /// when all its features are node locked.
        /// </summary>
        public int CurrentFreeSeats
        {
            get
            {
                var networkFeatures = Features.Where(feature => !feature.IsNodeLocked).ToList();
                return networkFeatures.Any() ? networkFeatures.Min(feature => feature.Seats) : 0;
            }
        }

        /// <summary>
        /// Gets the problem found with this product's licence, or null.
        /// </summary>
        public string Error
        {
            get { return m_error; }
            private set
            {
                if (m_error != value)
                {
                    m_error = value;
                    ErrorChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ErrorChanged;

        /// <summary>
        /// Creates an instance from the HASP licensing API response; null when the id is missing.
        /// </summary>
        internal static Product CreateFromResponse(XElement xml, LicenseContainer container)
        {
            Product product = null;

            XAttribute idAttr = xml.Attribute("id");

            if (idAttr != null && !string.IsNullOrWhiteSpace(idAttr.Value))
            {
                product = new Product(idAttr.Value, container);
                product.Name = (string)xml.Attribute("name");
                product.IsDetachable = (string)xml.Attribute("detachable") == "true";

                if ((string)xml.Attribute("fingerprint_change") == "true")
                {
                    product.Error = Status.HardwareModified.ToErrorText();
                }

                foreach (XElement featureXml in xml.Elements("feature"))
                {
                    var feature = Feature.CreateFromResponse(featureXml);

                    if (feature != null)
                    {
                        product.Features.Add(feature);
                    }
                }
            }

            return product;
        }

        /// <summary>
        /// Creates an instance from the HASP administration API response; null when the id is missing.
        /// </summary>
        internal static Product CreateFromAdminResponse(XElement xml, LicenseContainer container, AdminApi api)
        {
            Product product = null;

            XElement idElm = xml.Element("productid");

            if (idElm != null && !string.IsNullOrWhiteSpace(idElm.Value))
            {
                product = new Product(idElm.Value, container);
                product.Name = (string)xml.Element("productname");
                // The admin API encodes booleans as "1".
                product.IsDetachable = (string)xml.Element("detachable") == "1";

                if ((string)xml.Element("cloned") == "1")
                {
                    product.Error = Status.CloneDetected.ToErrorText();
                }

                string requestXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                    "<haspscope>" +
                                    $"\t<hasp id=\"{container.Id}\">" +
                                    $"\t\t<product id=\"{product.Id}\" />" +
                                    "\t</hasp>" +
                                    "</haspscope>";

                string queryXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                  "<admin>" +
                                  "\t<feature>" +
                                  "\t\t<element name=\"featurename\" />" +
                                  "\t\t<element name=\"exp_date\" />" +
                                  "\t\t<element name=\"localnettext\" />" +
                                  "\t\t<element name=\"loginlimit\" />" +
                                  "\t\t<element name=\"unusable\" />" +
                                  "\t</feature>" +
                                  "</admin>";

                string responseXml = null;

                // Any other status leaves the product with no features, so it reports itself expired.
                if (api.adminGet(requestXml, queryXml, ref responseXml) == AdminStatus.HASP_STATUS_OK)
                {
                    foreach (XElement featureXml in XDocument.Parse(responseXml).Descendants("feature"))
                    {
                        var feature = Feature.CreateFromAdminResponse(featureXml);

                        if (feature != null)
                        {
                            product.Features.Add(feature);
                        }
                    }
                }
            }

            return product;
        }
    }
}
