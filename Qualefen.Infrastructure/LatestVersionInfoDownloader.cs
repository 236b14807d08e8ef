using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Qualefen.Infrastructure {

    /// <summary>
    /// Downloads the latest version information.
    /// </summary>
    public class LatestVersionInfoDownloader {

        private WebClient m_webClient;

        /// <summary>
        /// Asynchronously downloads the latest version info from the manifest at the specified URL.
        /// </summary>
        /// <param name="versionInfoUrl">The version info URL.</param>
        /// <param name="onCompleted">The action to run upon successful completion of the download and parsing of the manifest.</param>
        /// <param name="onError">The action to run when an error occurs while downloading or parsing the manifest.</param>
        public void DownloadAsync(string versionInfoUrl, Action<VersionInfo> onCompleted, Action<Exception> onError) {
            // A malformed string throws from the Uri constructor here, synchronously, before any
            // callback runs.
            DownloadAsync(new Uri(versionInfoUrl), onCompleted, onError);
        }

        /// <summary>
        /// Asynchronously downloads the latest version info from the manifest at the specified URL.
        /// </summary>
        /// <param name="versionInfoUrl">The version info URL.</param>
        /// <param name="onCompleted">The action to run upon successful completion of the download and parsing of the manifest.</param>
        /// <param name="onError">The action to run when an error occurs while downloading or parsing the manifest.</param>
        public async void DownloadAsync(Uri versionInfoUrl, Action<VersionInfo> onCompleted, Action<Exception> onError) {
            // Since this method is async void, exceptions not caught here cannot be observed by
            // the caller.
            VersionInfo latestVersionInfo = null;
            string xmlString = null;
            Exception exception = null;

            // The field keeps the client so CancelDownload can reach it; once the using block ends
            // it still points at the disposed client.
            using(m_webClient = new WebClient()) {
                try {
                    // A cancelled download surfaces here as a WebException, so cancellation is
                    // reported through onError rather than onCompleted.
                    xmlString = await m_webClient.DownloadStringTaskAsync(versionInfoUrl);
                }
                catch(WebException x) {
                    exception = x;
                }
            }

            if(exception == null) {
                if(!string.IsNullOrEmpty(xmlString)) {
                    try {

                        //grab all of the info and create a version info class to report back
                        var versionInfo =
                            (from info in XDocument.Parse(xmlString).Descendants("VersionInfo")
                            select new {
                                // A missing element makes Element return null and the Value read
                                // throws NullReferenceException, which is caught below and
                                // reported as an error.
                                Major = info.Element("Major").Value,
                                Minor = info.Element("Minor").Value,
                                Build = info.Element("Build").Value,
                                Revision = info.Element("Revision").Value,
                                Description = info.Element("Description").Value,
                                DownloadUrl = info.Element("DownloadUrl").Value
                            }).First();

                        latestVersionInfo = new VersionInfo();
                        latestVersionInfo.Version = Version.Parse(string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", versionInfo.Major, versionInfo.Minor, versionInfo.Build, versionInfo.Revision));
                        latestVersionInfo.Description = versionInfo.Description;
                        latestVersionInfo.DownloadUrl = versionInfo.DownloadUrl;
                    }
                    catch(XmlException x) {
                        exception = x;
                    }
                    catch(FormatException x) {
                        exception = x;
                    }
                    catch(NullReferenceException x) {
                        exception = x;
                    }
                    catch(InvalidOperationException x) {
                        exception = x;
                    }

                    // onCompleted runs only when no exception was caught; the first VersionInfo
                    // element wins if several exist, and none makes First throw an
                    // InvalidOperationException, which is caught above and reported as an error.
                    if(exception == null) {
                        onCompleted.Invoke(latestVersionInfo);
                    }
                }
                else {
                    // A null or empty response counts as an error rather than as having no newer
                    // version.
                    exception = new InvalidOperationException("The update information file is empty.");
                }
            }

            if(exception != null) {
                onError.Invoke(exception);
            }
        }

        /// <summary>
        /// Cancels the download.
        /// </summary>
        public void CancelDownload() {
            // Does nothing before the first download starts.
            if(m_webClient != null) {
                m_webClient.CancelAsync();
            }
        }
    }
}
