namespace Qualefen.BootstrapperApplication
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Provides access to static data used by the bootstrapper application.
    /// </summary>
    public static class BootstrapperApplicationData
    {
        /// <summary>
        /// Name of the file to provide as data to the bootstrapper application executable.
        /// </summary>
        private const string s_bootstrapperApplicationDataFileName = "BootstrapperApplicationData.xml";

        /// <summary>
        /// XML namespace used in the data.
        /// </summary>
        private const string s_xmlNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        /// <summary>
        /// Contains whether an attempt has already been made to load the data.
        /// </summary>
        private static bool s_haveLoadedData = false;

        /// <summary>
        /// Stores the system prerequisites and primary packages.
        /// </summary>
        private static readonly Dictionary<string, string> s_displayNames = new Dictionary<string, string>();

        /// <summary>
        /// List of conditions to evaluate at launch.
        /// </summary>
        private static readonly List<LaunchCondition> s_launchConditions = new List<LaunchCondition>();

        /// <summary>
        /// Gets the display name for the specified package id.
        /// </summary>
        /// <param name="id">Package id to retrieve.</param>
        /// <returns>String display name.</returns>
        public static string GetDisplayName(string id)
        {
            // Every public accessor loads data first, so callers never see empty collections just
            // because nothing was loaded yet.
            LoadData();

            string displayName = string.Empty;

            if (!string.IsNullOrEmpty(id))
            {
                // An unknown id leaves displayName null, because TryGetValue writes the default. A
                // null or empty id returns string.Empty instead.
                s_displayNames.TryGetValue(id, out displayName);
            }

            return displayName;
        }

        /// <summary>
        /// Gets all conditions to evaluate at launch.
        /// </summary>
        public static IEnumerable<LaunchCondition> LaunchConditions
        {
            get
            {
                LoadData();
                return s_launchConditions;
            }
        }

        /// <summary>
        /// Loads bootstrapper application data.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We don't care why we failed to load the data, we just know it failed.")]
        private static void LoadData()
        {
            if (!s_haveLoadedData)
            {
                // The data file is expected next to this assembly, not in the current working
                // directory.
                string bootstrapperApplicationDataPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), s_bootstrapperApplicationDataFileName);
                if (File.Exists(bootstrapperApplicationDataPath))
                {
                    try
                    {
                        using (FileStream file = new FileStream(bootstrapperApplicationDataPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // DTDs are ignored and no resolver is set, so external entities in the
                            // data file are not fetched.
                            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                            using (XmlReader reader = XmlReader.Create(file, settings))
                            {
                                XPathDocument document = new XPathDocument(reader);
                                XPathNavigator navigator = document.CreateNavigator();
                                XmlNamespaceManager nsManager = new XmlNamespaceManager(navigator.NameTable);
                                nsManager.AddNamespace("ns", s_xmlNamespace);

                                foreach (XPathNavigator conditionNode in navigator.Select("/ns:BootstrapperApplicationData/ns:WixBalCondition", nsManager))
                                {
                                    string condition = GetAttribute(conditionNode, "Condition");
                                    string message = GetAttribute(conditionNode, "Message");
                                    // Entries missing either the condition or the message are
                                    // skipped rather than added as partial conditions.
                                    if (!string.IsNullOrEmpty(condition) && !string.IsNullOrEmpty(message))
                                    {
                                        s_launchConditions.Add(new LaunchCondition { Condition = condition, FailureMessage = message });
                                    }
                                }

                                foreach (XPathNavigator propertiesNode in navigator.Select("/ns:BootstrapperApplicationData/ns:WixPackageProperties", nsManager))
                                {
                                    string package = GetAttribute(propertiesNode, "Package");
                                    string displayName = GetAttribute(propertiesNode, "DisplayName");
                                    if (!string.IsNullOrEmpty(package) && !string.IsNullOrEmpty(displayName))
                                    {
                                        // Add throws on a duplicate package id. The catch then
                                        // abandons the rest of the file, keeping any entries
                                        // already added, and both collections stay partly filled.
                                        s_displayNames.Add(package, displayName);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Nothing to do here, being unable to load the data document is handled elsewhere.
                    }
                }

                // The flag is set even when the file is missing or fails to parse, so loading is
                // attempted only once per process and failures are not retried.
                s_haveLoadedData = true;
            }
        }

        /// <summary>
        /// Returns the attribute value or null if there is no attribute with the specified name.
        /// </summary>
        /// <param name="node">Node to query for attribute.</param>
        /// <param name="attributeName">Name of the attribute to query.</param>
        /// <returns>Attribute value or null if the attribute is not defined.</returns>
        private static string GetAttribute(XPathNavigator node, string attributeName)
        {
            // Attribute names are queried without a namespace prefix, matching attributes that
            // have no namespace.
            XPathNavigator attribute = node.SelectSingleNode("@" + attributeName);
            if (null == attribute)
            {
                return null;
            }

            return attribute.Value;
        }
    }
}
