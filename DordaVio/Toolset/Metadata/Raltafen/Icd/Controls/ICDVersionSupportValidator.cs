using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls
{
  /// <summary>
  /// A class that Validates the ICD Version confirming the Toolbox version and current version are in sync.
  /// </summary>
  public class ICDVersionSupportValidator
  {
    private const string s_icdVersionsElement = "ICDVersions";
    private const string s_icdVersionElement = "ICDVersion";
    private const string s_minimumVersionAttribute = "minimumVersion";
    private const string s_maximumVersionAttribute = "maximumVersion";
    private const string s_installedByElement = "InstalledBy";
    private const string s_diagnosticNewLine = "\r\n\r\n";
    private const string s_xmlLink = "https://downloads.example/Software/Toolbox/ICDToolboxVersions.xml";

    /// <summary>
    /// Validate asynchronously the version of the ICD with the version of the toolbox installed.
    /// </summary>
    /// <param name="currentToolboxVersion">The version of the toolbox currently installed.</param>
    /// <param name="icdBlobVersion">The version of the ICD opened</param>
    /// <returns>Boolean that informs the user if the toolbox and ICD are compatible.</returns>
    public async Task<bool> ValidateSupportedVersions(System.Version currentToolboxVersion, System.Version icdBlobVersion)
    {
      var result = false;
      // A null document means the download failed; LoadXmlDocument has already put the error text
      // in Message.
      var xmlDocument = await LoadXmlDocument();
      if (xmlDocument == null)
      {
        // With no version table available, the ICD version is compared against this assembly's own
        // version, only to decide whether to add a warning.
        var intialAddInVersion = typeof(ICDVersionSupportValidator).Assembly.GetName().Version;
        if (icdBlobVersion < intialAddInVersion)
        {
          Message += string
            .Format("Warning: The ICD version - {0} is older than the current assembly version - {1}. Connecting to the Internet may provide additional guidance.", icdBlobVersion, intialAddInVersion);
        }

        // Without the table the result is always false, whether or not a warning was added.
        return result;
      }

      // Entries are scanned in document order. The first entry whose ICD range matches and whose
      // toolbox check passes ends the scan, whichever way it decides.
      foreach (var icdVersion in xmlDocument.Element(s_icdVersionsElement).Elements(s_icdVersionElement))
      {
        var minimumVersion = new System.Version(icdVersion.Attribute(s_minimumVersionAttribute).Value);
        // The maximumVersion attribute must be present. An empty value means the range has no
        // upper bound.
        System.Version maximumVersion = string.IsNullOrEmpty(icdVersion.Attribute(s_maximumVersionAttribute).Value) ? null : new System.Version(icdVersion.Attribute(s_maximumVersionAttribute).Value);

        if (!IsICDVersionInRange(icdBlobVersion, minimumVersion, maximumVersion))
        {
          continue;
        }

        var minimumToolboxVersions = GetMinimumToolboxVersions(icdVersion);
        // On failure a message naming the first listed minimum is appended, and the scan moves on
        // to the next entry.
        if (!IsCurrentToolboxVersionValid(currentToolboxVersion, minimumToolboxVersions))
        {
          continue;
        }

        // Example: with minimums 2.2 and 4.1 and a current version of 3.5, no Major matches and 3
        // is not above 4, so curVersion is the highest lower minimum, 2.2.
        var curVersion = GetMatchingToolboxVersion(currentToolboxVersion, minimumToolboxVersions);

        // Minor is compared only when the Majors are the same. curVersion is not null here,
        // because the current version meets at least one listed minimum.
        if (curVersion != null && (curVersion.Major < currentToolboxVersion.Major || curVersion.Minor <= currentToolboxVersion.Minor))
        {
          result = true;
          break;
        }
        Message += string.Format("Please use Toolbox Version: {0} or higher. {1}", curVersion, s_diagnosticNewLine);
        break;
      }

      return result;
    }

    /// <summary>
    /// An asynchronous method that downloads the toolbox versions file and parses it into an XDocument.
    /// </summary>
    /// <returns>An XDocument with the downloaded content, or null if the download failed.</returns>
    private async Task<XDocument> LoadXmlDocument()
    {
      using (var client = new HttpClient())
      {
        try
        {
          // HttpRequestException covers a non-success status raised by EnsureSuccessStatusCode;
          // content that is not well-formed XML is reported the same way.
          var response = await client.GetAsync(s_xmlLink);
          response.EnsureSuccessStatusCode();

          return XDocument.Parse(await response.Content.ReadAsStringAsync());
        }
        catch (System.Exception ex) when (ex is HttpRequestException || ex is System.Xml.XmlException)
        {
          // This assigns rather than appends, so it replaces any text already in Message.
          Message = "Error downloading XML: " + ex.Message + " \r\n\r\n";
          return null;
        }
      }
    }

    /// <summary>
    /// Confirms the Specified version falls within the minimum and maximum versions.
    /// </summary>
    /// <param name="version">The version to confirm inclusion.</param>
    /// <param name="minVersion">The minimum version in the range.</param>
    /// <param name="maxVersion">the maximum version in the range.</param>
    /// <returns>Boolean, "true" if the specified version is within the range of  the minimum and maximum Version.</returns>
    private static bool IsICDVersionInRange(System.Version version, System.Version minVersion, System.Version maxVersion)
    {
      // Major and Minor are compared as one ordered pair, and Build and Revision are ignored. With
      // min 1.2 and max 3.4, version 2.5 is in range.
      var majorMinor = new System.Version(version.Major, version.Minor);
      return majorMinor >= new System.Version(minVersion.Major, minVersion.Minor) &&
        (maxVersion == null || majorMinor <= new System.Version(maxVersion.Major, maxVersion.Minor));
    }

    /// <summary>
    /// A method that returns a list of minimum toolbox versions.
    /// </summary>
    /// <param name="icdVersionElement">The element to pull the minimum version from.</param>
    /// <returns>List of minimum versions.</returns>
    private List<System.Version> GetMinimumToolboxVersions(XElement icdVersionElement)
    {
      // Every InstalledBy element needs a minimumVersion attribute. File order is kept, which
      // matters for the later First() and Last() calls.
      return icdVersionElement.Elements(s_installedByElement)
             .Select(installedByNode => new System.Version(installedByNode.Attribute(s_minimumVersionAttribute).Value))
             .ToList();
    }

    /// <summary>
    /// Validates if the current version installed is compatible with the ICD.
    /// </summary>
    /// <param name="currentVersion">The version installed.</param>
    /// <param name="minimumVersions">The minimum versions read in the file.</param>
    /// <returns>Boolean, "true" if compatible.</returns>
    private bool IsCurrentToolboxVersionValid(System.Version currentVersion, List<System.Version> minimumVersions)
    {
      // Meeting any one listed minimum is enough. An entry with no InstalledBy children reaches
      // First() on an empty list, which throws.
      if (minimumVersions.Any(minRequired => currentVersion >= minRequired))
      {
        return true;
      }

      Message += string.Format("Please use Toolbox Version: {0} or higher. {1}", minimumVersions.First(), s_diagnosticNewLine);
      return false;
    }

    /// <summary>
    /// A method that gets the current toolbox version.
    /// </summary>
    /// <param name="currentVersion">The minimum version required by the ICD.</param>
    /// <param name="minimumVersions">The list of versions supported.</param>
    /// <returns>System.Version that is the recommended version.</returns>
    private System.Version GetMatchingToolboxVersion(
      System.Version currentVersion,
      List<System.Version> minimumVersions)
    {
      // The first listed minimum with the same Major as the current version wins.
      var matchingVersion = minimumVersions.Where(
        minRequired => currentVersion.Major == minRequired.Major).FirstOrDefault();
      // The list is non-empty here because IsCurrentToolboxVersionValid has already passed. A
      // current Major above every listed Major falls back to the last entry.
      if (matchingVersion == null && currentVersion.Major > minimumVersions.Last().Major)
      {
        matchingVersion = minimumVersions.Last();
      }
      else if (matchingVersion == null)
      {
        matchingVersion = minimumVersions.Where(minRequired => minRequired.Major < currentVersion.Major).Max();
      }

      return matchingVersion;
    }

    /// <summary>
    /// Gets the message collected during validation.
    /// </summary>
    public string Message { get; private set; } = string.Empty;
  }
}
