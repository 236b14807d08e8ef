/*
 * Lists the license containers that a Sentinel license manager reports for a server, and the
 * product ids in one container. GetEntitlements names the server by IP or hostname in a scope
 * query and requests container, product, feature and license-manager attributes. It repeats the
 * query until a non-embedded license manager answers, then builds a LicenseContainer from each
 * hasp element. When the query fails with empty scope results and retries are allowed, it falls
 * back to the Admin API, which keeps only local containers. LicensingException failures give null
 * plus error text, while other exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SafeNet.Sentinel;

namespace Qualefen.SoftwareLicensing
{
    public class ServerEntitlements
    {
        #region Private static members

        /// <summary>
        /// Matches four dot-separated numbers, each from 0 to 255. The pattern is unanchored, so a
        /// match anywhere in the server string counts.
        /// </summary>
        private static readonly Regex s_regexIpAddress =
            new Regex(
                @"((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)");

        /// <summary>
        /// This is the upper bound on queries in GetEntitlements. The loop runs at least once and
        /// at most this many times, with no pause between attempts.
        /// </summary>
        private const int s_serviceCommsRetryCount = 5;

        #endregion

        #region Public methods

        public static List<LicenseContainer> GetEntitlements(string server, bool retryOnFailure, out string error)
        {
            List<LicenseContainer> licenses = null;
            error = null;

            // The license_manager element gets an ip attribute when the server looks like a
            // dotted-quad address and a hostname attribute otherwise.
            string queryString = s_regexIpAddress.IsMatch(server) ? "ip" : "hostname";

            var query = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" +
                        "<haspscope>\r\n" +
                        "\t<license_manager " + queryString + "=\"" + server + "\" />\r\n" +
                        "</haspscope>";

            try
            {
                
                bool embeddedCheck = false;
                XDocument licenseRoot = null;
                int attempts = 0;

                do
                {
                    licenseRoot = XDocument.Parse(Native.GetInformation(query,
                        "<haspformat>\r\n" +
                        "\t<hasp>\r\n" +
                        "\t\t<attribute name=\"id\"/>\r\n" +
                        "\t\t<attribute name=\"detachable\" />\r\n" +
                        "\t\t<attribute name=\"attached\" />\r\n" +
                        "\t\t<product>\r\n" +
                        "\t\t\t<attribute name=\"id\"/>\r\n" +
                        "\t\t\t<attribute name=\"name\"/>\r\n" +
                        "\t\t\t<attribute name=\"detachable\" />\r\n" +
                        "\t\t\t<attribute name=\"fingerprint_change\" />\r\n" +
                        "\t\t\t<feature>\r\n" +
                        "\t\t\t\t<attribute name=\"name\"/>\r\n" +
                        "\t\t\t\t<attribute name=\"usable\" />\r\n" +
                        "\t\t\t\t<attribute name=\"license\" />\r\n" +
                        "\t\t\t\t<attribute name=\"concurrency\" />\r\n" +
                        "\t\t\t</feature>\r\n" +
                        "\t\t</product>\r\n" +
                        "\t</hasp>\r\n" +
                        "\t<license_manager>\t\t<attribute name=\"is_embedded_lm\" />\t</license_manager></haspformat>\r\n"));
                    // Check that a license manager other than the embedded one answered, as this is an indicator of the license service being up and running
                    embeddedCheck = licenseRoot.Descendants("license_manager").Attributes("is_embedded_lm")
                            .Any(attr => attr.Value == "0");
                    attempts++;

                } while (!embeddedCheck && attempts < s_serviceCommsRetryCount);

                // If all five attempts heard only from the embedded manager, the result is null
                // and error holds the service-query failure text.
                if (embeddedCheck)
                {
                    licenses = new List<LicenseContainer>();

                    foreach (var haspElement in licenseRoot.Descendants("hasp"))
                    {                        
                        // CreateFromResponse can return null, and those elements are skipped, so
                        // on this path the list may be empty but is never null.
                        var license = LicenseContainer.CreateFromResponse(haspElement, server);
                        if (license != null)
                            licenses.Add(license);
                    }
                }
                else
                {
                    licenses = null;
                    error = LicensingResources.Error_FailedToQueryLicensingService;
                }
            }
            catch (LicensingException le) when ((le.Status == Status.EmptyScopeResults) && retryOnFailure)
            {                
                // This runs only when retryOnFailure is true and the status is EmptyScopeResults.
                // The Admin API's list and error become this call's result, and error stays null
                // if that path succeeds.
                licenses  = GetEntitlementsViaAdminApi(server, ref error);
            }
            catch (LicensingException le)              
            {                
                licenses = null;
                // Any other licensing status, or an empty scope without retry permission, is
                // turned into text by ToErrorText.
                error = le.Status.ToErrorText();
            }

            return licenses;
        }

        /// <summary>
        /// Connects to the server's Admin API, then calls adminGet with a scope and a format that
        /// asks for the local, id, commuter, detachable and has-products elements of each
        /// container. On a failed connect or get it returns null and sets error to the formatted
        /// status. Otherwise it returns a list, possibly empty, of containers built from local
        /// entries.
        /// </summary>
        private static List<LicenseContainer> GetEntitlementsViaAdminApi(string server, ref string error)
        {
            List<LicenseContainer> licenses = null;

            var adminApi = new AdminApi(server);
            var status = adminApi.connect();

            if (status == AdminStatus.HASP_STATUS_OK)
            {
                string query = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope>" +
                           "\t<vendor id=\"2116265\" /></haspscope>";

                string licenseResponse = null;
                status = adminApi.adminGet(
                    query,
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><admin>" +
                    "\t<hasp>\t\t<element name=\"islocal\" />\t\t<element name=\"haspid\" />" +
                    "\t\t<element name=\"iscommuter\" />\t\t<element name=\"detachable\" />" +
                    "\t\t<element name=\"has_products\" />\t</hasp></admin>",
                    ref licenseResponse);

                if (status == AdminStatus.HASP_STATUS_OK)
                {
                    licenses = new List<LicenseContainer>();

                    //Parse the <hasp /> containers for license information
                    var licenseRoot = XDocument.Parse(licenseResponse);
                    foreach (var haspElement in licenseRoot.Descendants("hasp"))
                    {
                        // We only want local licenses
                        if (haspElement.Element("islocal").Value == "1")
                        {
                            var license = LicenseContainer.CreateFromAdminResponse(haspElement, server, adminApi);
                            if (license != null)
                                licenses.Add(license);
                        }
                    }
                }
                else
                {
                    // The failing status is formatted into the message. error is assigned only on
                    // failure, so it keeps its incoming value on success.
                    error = String.Format(CultureInfo.InvariantCulture, LicensingResources.Error_AdminApiGetFailure, status);
                }
            }
            else
            {
                error = String.Format(CultureInfo.InvariantCulture, LicensingResources.Error_FailedToConnectAdminApi, status);
            }

            return licenses;
        }

        /// <summary>
        /// Asks the license manager for the id attribute of each product under the container with
        /// the given id, skipping products that have no id. Any exception is swallowed, so a failed
        /// query returns the list as collected so far instead of reporting an error.
        /// </summary>
        public static IEnumerable<string> GetProductIdForContainer(string containerId)
        {
            var productIds = new List<string>();

            var query = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" +
                        "<haspscope>\r\n" +
                        "\t<hasp id=\"" + containerId + "\" />\r\n" +
                        "</haspscope>";

            try
            {
                var licenseRoot = XDocument.Parse(Native.GetInformation(query,
                    "<haspformat>\r\n" +
                    "\t<product>\r\n" +
                    "\t\t<attribute name=\"id\"/>\r\n" +
                    "\t</product>\r\n" +
                    "</haspformat>\r\n"));
                foreach (var productElement in licenseRoot.Descendants("product"))
                {
                    var idAttribute = productElement.Attribute("id");
                    if (idAttribute != null)
                    {
                        productIds.Add(idAttribute.Value);
                    }
                }
            }
            catch
            {
            }

            return productIds;
        }

        #endregion
    }
}
