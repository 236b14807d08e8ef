using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.Wrappers;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// Responsible for performing automatic license updates on the server side.
    /// No user interaction is possible.
    /// </summary>
    public class AutomaticLicenseUpdateHelper : IAutomaticLicenseUpdateHelper, IDisposable
    {
        private readonly IHttpClientWrapper m_httpClient;
        private readonly INetworkServerProvider m_networkServerProvider;
        private readonly IServerEntitlementsProvider m_serverEntitlementsProvider;
        private readonly INativeWrapper m_nativeWrapper;
        private readonly ISettingsProvider m_settingsProvider;
        private readonly Qualefen.SoftwareLicensing.Interfaces.IC2VUploadService m_c2vUploadService;

        private const string s_updateFilesDirectory = @"C:\Northwind Systems\Software Licensing Configurator\Update Files\";
        private const string s_updateFilesExtension = ".c2v";

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomaticLicenseUpdateHelper"/> class.
        /// </summary>
        /// <param name="c2vUploadService">The C2V upload service wrapper.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="c2vUploadService"/> is null.</exception>
        public AutomaticLicenseUpdateHelper(IC2VUploadService c2vUploadService)
        {
            if (c2vUploadService == null)
            {
                throw new ArgumentNullException(nameof(c2vUploadService));
            }

            // This constructor builds its own concrete dependencies and takes only the upload
            // service from the caller.
            m_httpClient = new HttpClientWrapper(null);
            m_networkServerProvider = new NetworkServerProvider();
            m_serverEntitlementsProvider = new ServerEntitlementsProvider();
            m_nativeWrapper = new NativeWrapper();
            m_settingsProvider = new SettingsProvider();
            m_c2vUploadService = c2vUploadService;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomaticLicenseUpdateHelper"/> class.
        /// </summary>
        public AutomaticLicenseUpdateHelper(IHttpClientWrapper httpClient, INetworkServerProvider networkServerProvider, IServerEntitlementsProvider serverEntitlementsProvider, INativeWrapper nativeWrapper, ISettingsProvider settingsProvider, IC2VUploadService c2vUploadService)
        {
            // Each dependency is checked here, so every later call can use the fields without a
            // null check.
            m_httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            m_networkServerProvider = networkServerProvider ?? throw new ArgumentNullException(nameof(networkServerProvider));
            m_serverEntitlementsProvider = serverEntitlementsProvider ?? throw new ArgumentNullException(nameof(serverEntitlementsProvider));
            m_nativeWrapper = nativeWrapper ?? throw new ArgumentNullException(nameof(nativeWrapper));
            m_settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            m_c2vUploadService = c2vUploadService ?? throw new ArgumentNullException(nameof(c2vUploadService));
        }

        /// <inheritdoc/>
        public event EventHandler<LogMessageEventArgs> LogMessage;

        /// <inheritdoc/>
        public event EventHandler<ErrorMessageEventArgs> ErrorMessage;

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The disposing flag is only ever true, because there is no finalizer; only the HTTP
        /// client is released, and only when its wrapper is disposable.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_httpClient is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <inheritdoc/>
        public async Task<bool> UpdateLicenses(CancellationToken cancellationToken = default(CancellationToken))
        {
            var allLicensesUpdated = false;

            try
            {
                // Cancellation is checked before and after gathering, so a cancel between the two
                // phases applies no updates.
                cancellationToken.ThrowIfCancellationRequested();

                var pendingUpdates = await GetPendingLicenseUpdates(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                cancellationToken.ThrowIfCancellationRequested();

                // OperationCanceledException and any non-HTTP exception pass through to the
                // caller; only HttpRequestException is swallowed here.
                allLicensesUpdated = await PerformLicenseUpdatesAsync(pendingUpdates, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (HttpRequestException)
            {
                // Ignore network connection issues.
            }

            // This is false when no update pass finished, including after a network failure. It is
            // true when the pass found no updates, because the loop never runs.
            return allLicensesUpdated;
        }

        /// <summary>
        /// Gets any pending software license updates.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns><see cref="List{T}"/> collection of update information.</returns>
        private async Task<IEnumerable<string>> GetPendingLicenseUpdates(CancellationToken cancellationToken)
        {
            LogMessage?.Invoke(this, new LogMessageEventArgs("Retrieving pending license updates"));

            var pendingUpdates = new List<string>();

            // When there is no localhost server, the method returns an empty list and nothing is
            // queried.
            var server = m_networkServerProvider.GetLocalhostServer();

            if (server != null)
            {
                // The out value is discarded, so the provider's secondary result is not used here.
                var entitlements = m_serverEntitlementsProvider.GetEntitlements(server.Server, retryOnFailure: true, out _);

                // A failed query answers null, which counts as no entitlements.
                LogMessage?.Invoke(this, new LogMessageEventArgs($"Found {entitlements?.Count() ?? 0} entitlements"));

                if (entitlements != null && entitlements.Any())
                {
                    foreach (var entitlement in entitlements)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        try
                        {
                            var updatedC2V = await ProcessEntitlement(entitlement, server, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                            if (updatedC2V != null)
                            {
                                LogMessage?.Invoke(this, new LogMessageEventArgs($"Found update for entitlement: {entitlement.Id}"));
                                pendingUpdates.Add(updatedC2V);
                            }
                        }
                        catch (HttpRequestException ex)
                        {
                            ErrorMessage?.Invoke(this, new ErrorMessageEventArgs($"Failed to process entitlement. ({ex.Message})"));
                            throw;
                        }
                        catch (OperationCanceledException)
                        {
                            LogMessage?.Invoke(this, new LogMessageEventArgs("Canceled processing entitlement updates"));
                            throw;
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage?.Invoke(this, new ErrorMessageEventArgs($"Failed to process entitlement. ({ex.Message})"));
                        }
                    }
                }
            }

            return pendingUpdates;
        }

        /// <summary>
        /// Processes an entitlement by retrieving C2V info from local container and sending to server.
        /// </summary>
        private async Task<string> ProcessEntitlement(LicenseContainer entitlement, NetworkServer server, CancellationToken cancellationToken)
        {
            // Null means the container is current or the server did not answer with success.
            string updateInfo = null;

            // First retrieve the C2V information from the local license container.
            var containerInfo = m_nativeWrapper.GetUpdateInformation(entitlement.Id);

            if (!string.IsNullOrEmpty(containerInfo))
            {
                // Send the C2V information to the Software Licensing server
                // and ask for an updated license. If the server responds with
                // updated license information, we apply it to the local license
                // container. Otherwise, the local container is already up to date.
                using (var content = new StringContent(containerInfo, Encoding.UTF8, "application/xml"))
                {
                    var serverUrl = $"{m_settingsProvider.ServerUrl}activation/target.ws";

                    using (var response = await m_httpClient.PostAsync(serverUrl, content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
                    {
                        // A non-success status is treated the same as "no update" and is not
                        // reported.
                        if (response.IsSuccessStatusCode)
                        {
                            var responseXml = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

                            // The server's exact plain-text sentinel is compared with case and
                            // whitespace significant; any other body counts as update XML.
                            if (responseXml != "No pending update.")
                            {
                                updateInfo = responseXml;
                            }
                        }
                    }
                }
            }
            else
            {
                // The exception type is used as a signal, and the text is passed as the parameter
                // name. The caller catches it in the general handler and continues.
                throw new ArgumentNullException($"Failed to retrieve C2V information for: {entitlement.Id}");
            }

            return updateInfo;
        }

        /// <summary>
        /// Performs all license updates necessary on the client.
        /// </summary>
        /// <param name="licenseUpdates">Gathered update information</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="OperationCanceledException">Thrown when the operation is cancelled.</exception>
        private async Task<bool> PerformLicenseUpdatesAsync(IEnumerable<string> licenseUpdates, CancellationToken cancellationToken)
        {
            // The sequence is enumerated twice, once here and once in the loop, which is only
            // consistent for a materialized collection such as the List built earlier.
            var totalUpdates = licenseUpdates.Count();
            var allLicensesUpdated = true;
            var currentUpdate = 0;

            LogMessage?.Invoke(this, new LogMessageEventArgs($"Found {totalUpdates} updates."));

            foreach (var update in licenseUpdates)
            {
                cancellationToken.ThrowIfCancellationRequested();
                currentUpdate++;

                try
                {
                    LogMessage?.Invoke(this, new LogMessageEventArgs($"Updating license {currentUpdate} of {totalUpdates}..."));

                    var updateResponse = m_nativeWrapper.Update(update);

                    // An empty receipt means there is nothing to upload or save, so the update
                    // still counts as successful.
                    if (!string.IsNullOrEmpty(updateResponse))
                    {
                        await ProcessUpdateResponseAsync(updateResponse).ConfigureAwait(continueOnCapturedContext: false);
                    }
                }
                catch (LicensingException ex)
                {
                    ErrorMessage?.Invoke(this, new ErrorMessageEventArgs($"Failed to update license: {ex.Status}"));

                    // The update was already applied (65), so nothing was missing.
                    if (ex.Status != Status.UpdateAlreadyAdded)
                    {
                        allLicensesUpdated = false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage?.Invoke(this, new ErrorMessageEventArgs($"Failed to update license: {ex.Message}"));
                    allLicensesUpdated = false;
                }
            }

            return allLicensesUpdated;
        }

        /// <summary>
        /// Processes the update response by uploading to C2V service or falling back to file save.
        /// </summary>
        /// <param name="updateResponse">The update response from the native wrapper.</param>
        /// <exception cref="ArgumentException">Thrown when the update response does not contain a valid Hasp ID.</exception>
        private async System.Threading.Tasks.Task ProcessUpdateResponseAsync(string updateResponse)
        {
            LogMessage?.Invoke(this, new LogMessageEventArgs("Uploading C2V data to EMS server..."));
            
            // The file fallback happens only when the service returns false; an exception from the
            // upload skips the save entirely.
            var uploadSuccess = await m_c2vUploadService.UploadC2VAsync(updateResponse).ConfigureAwait(false);
            
            if (uploadSuccess)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs("Successfully uploaded C2V data to EMS server."));
            }
            else
            {
                ErrorMessage?.Invoke(this, new ErrorMessageEventArgs("Failed to upload C2V data to EMS server. Falling back to file save."));
                SaveUpdateInfoToFile(updateResponse);
            }
        }

        /// <summary>
        /// Saves the update information to the update files directory.
        /// </summary>
        /// <param name="updateInfo">The updated license information.</param>
        /// <exception cref="ArgumentException">Thrown when the update information does not contain a valid Hasp ID.</exception>
        private void SaveUpdateInfoToFile(string updateInfo)
        {
            // Malformed XML throws XmlException here, before the directory is created.
            var hasp = ParseHaspId(updateInfo);

            if (!string.IsNullOrEmpty(hasp))
            {
                if (!System.IO.Directory.Exists(s_updateFilesDirectory))
                {
                    System.IO.Directory.CreateDirectory(s_updateFilesDirectory);
                }

                // The timestamp has one-second resolution, so two receipts for the same hasp in
                // one second share a name, and the later one overwrites the earlier.
                var fileName = $"Update_{hasp}_{DateTime.Now:yyyyMMdd_HHmmss}{s_updateFilesExtension}";
                var fullPath = System.IO.Path.Combine(s_updateFilesDirectory, fileName);

                try
                {
                    // Parsing and saving again normalizes the document, rather than writing the
                    // raw string.
                    var xmlDoc = System.Xml.Linq.XDocument.Parse(updateInfo);

                    // Create UTF-8 encoding without BOM
                    var utf8WithoutBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

                    // A false append flag truncates any existing file of the same name.
                    using (var streamWriter = new System.IO.StreamWriter(fullPath, false, utf8WithoutBom))
                    {
                        xmlDoc.Save(streamWriter);
                    }

                    LogMessage?.Invoke(this, new LogMessageEventArgs($"Saved update info to {fullPath}"));
                }
                catch (Exception ex)
                {
                    ErrorMessage?.Invoke(this, new ErrorMessageEventArgs($"Failed to save update info: {ex.Message}"));
                    throw;
                }
            }
            else
            {
                ErrorMessage?.Invoke(this, new ErrorMessageEventArgs("Failed to parse Hasp ID from update information."));
                throw new ArgumentException("Update information does not contain a valid Hasp ID.");
            }
        }

        /// <summary>
        /// Parses the Hasp ID from the given update information.
        /// </summary>
        /// <param name="updateInfo">The updated license information.</param>
        /// <returns>Parsed Hasp ID.</returns>
        private static string ParseHaspId(string updateInfo)
        {
            var hasp = string.Empty;

            var xml = XDocument.Parse(updateInfo);
            // Only the first hasp element anywhere in the document is used. An empty string result
            // means no usable id.
            var haspElm = xml.Descendants("hasp").FirstOrDefault();

            if (haspElm != null && haspElm.Attribute("id") != null)
            {
                hasp = haspElm.Attribute("id").Value;
            }

            return hasp;
        }
    }
}
