/*
 * Fetches a small XML description of the newest track library over HTTP, parses it into a
 * TrackLibraryVersionInfo and reports the outcome through caller-supplied callbacks instead of a
 * return value. The string overload only builds a Uri and forwards to the Uri overload. That
 * overload downloads the text, checks that it is not empty, reads three child elements of the root
 * and converts them. A parsed result goes to onCompleted, while a caught download failure, parse
 * failure or empty text goes to onError.
 */
using System;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// This class assumes that any errors generated while downloading or
    /// parsing the XML are safe to ignore since most probably caused by an
    /// Internet connection failure or text file corruption that isn't fatal.
    /// </summary>
    public class LatestTrackLibraryVersionInfoDownloader
    {
        // Download and Parse

        public void DownloadAsync(
            string trackLibraryVersionInfoUrl,
            Action<TrackLibraryVersionInfo> onCompleted,
            Action<Exception> onError)
        {
            // The Uri is built before the download starts, so a malformed URL string throws here
            // to the caller rather than reaching onError.
            DownloadAsync(new Uri(trackLibraryVersionInfoUrl), onCompleted, onError);
        }

        public async void DownloadAsync(
            Uri officialTrackLibraryVersionUrl,
            Action<TrackLibraryVersionInfo> onCompleted,
            Action<Exception> onError)
        {
            TrackLibraryVersionInfo trackLibraryVersionInfo = null;
            string updateText = null;
            // Holds the first failure from either stage; parsing and onCompleted run only while it
            // is still null, so a download error is neither parsed nor reported twice.
            Exception downloadAndParseException = null;

            // Download update text

            using (m_webClient = new WebClient())
            {
                try
                {
                    // Only WebException is caught here; any other exception from the download is
                    // not routed to onError.
                    updateText = await m_webClient.DownloadStringTaskAsync(officialTrackLibraryVersionUrl);
                }
                catch (WebException exception)
                {
                    downloadAndParseException = exception;
                }
            }

            if (downloadAndParseException == null)
            {
                if (!String.IsNullOrEmpty(updateText))
                {
                    // Parse update text

                    try
                    {
                        var xDocument = XDocument.Parse(updateText);
                        // Element looks only at the root, so the root itself must be named
                        // TracksInfo; any other root, or a missing child below, gives null and
                        // then the NullReferenceException caught further down.
                        var trackInfoElement = xDocument.Element(s_tracksInfoElementName);

                        var versionText = trackInfoElement.Element(s_versionElementName).Value;
                        var minimumToolboxVersionText = trackInfoElement.Element(s_minimumToolboxElementName).Value;
                        var downloadUrl = trackInfoElement.Element(s_downloadUrlElementName).Value;

                        // Expected values are, for example, an integer such as 12 for Version and
                        // a dotted version such as 2.1.0 for MinimumToolboxVersion, while
                        // DownloadUrl is kept as text.
                        trackLibraryVersionInfo = new TrackLibraryVersionInfo
                        {
                            Version = Int32.Parse(versionText),
                            MinimumToolboxVersion = Version.Parse(minimumToolboxVersionText),
                            DownloadUrl = downloadUrl
                        };
                    }
                    catch (XmlException exception)
                    {
                        // The caught types cover malformed XML, badly formatted numbers, a missing
                        // element, invalid Version arguments and numbers too large for their type.
                        downloadAndParseException = exception;
                    }
                    catch (FormatException exception)
                    {
                        downloadAndParseException = exception;
                    }
                    catch (NullReferenceException exception)
                    {
                        downloadAndParseException = exception;
                    }
                    catch (ArgumentException exception)
                    {
                        downloadAndParseException = exception;
                    }
                    catch (OverflowException exception)
                    {
                        downloadAndParseException = exception;
                    }

                    // Raise trigger

                    if (downloadAndParseException == null)
                    {
                        // onCompleted runs outside the try block, so an exception it throws is not
                        // turned into an onError call.
                        onCompleted(trackLibraryVersionInfo);
                    }
                }
                else
                {
                    downloadAndParseException = new InvalidOperationException("The update information file is empty");
                }
            }

            // Invoke error action

            if (downloadAndParseException != null)
            {
                onError(downloadAndParseException);
            }
        }

        public void CancelDownload()
        {
            // Does nothing if no download has been started yet.
            if (m_webClient != null)
            {
                m_webClient.CancelAsync();
            }
        }

        /// <summary>
        /// Names built from plain strings carry no namespace and are matched case-sensitively.
        /// </summary>
        static readonly string s_tracksInfoElementName = "TracksInfo";
        static readonly string s_versionElementName = "Version";
        static readonly string s_minimumToolboxElementName = "MinimumToolboxVersion";
        static readonly string s_downloadUrlElementName = "DownloadUrl";

        /// <summary>
        /// Replaced by each DownloadAsync call, so CancelDownload acts on the client of the most
        /// recent download.
        /// </summary>
        WebClient m_webClient;
    }
}
