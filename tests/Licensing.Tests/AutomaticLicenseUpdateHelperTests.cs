/*
 * Checks AutomaticLicenseUpdateHelper's update round: it posts a container's update information to
 * the licence server, applies the answer through the native layer and uploads the receipt that
 * results. Fakes stand in for the HTTP server, the licence manager (one container, id 99) and the
 * native layer, while the receipt upload goes through a C2VUploadService built from the library's
 * own client factory. UpdateLicenses is expected to report true when there is nothing to apply,
 * when the receipt upload is refused, or when the update was already added, and false when the key
 * is not found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Qualefen.SoftwareLicensing;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.SubscriptionService;
using Xunit;

namespace Licensing.Tests
{
    public class AutomaticLicenseUpdateHelperTests
    {
        /// <summary>
        /// Refused receipts are kept under this fixed folder; the test reads from it and then
        /// deletes it.
        /// </summary>
        const string UpdateFilesDirectory = @"C:\Northwind Systems\Software Licensing Configurator\Update Files\";

        sealed class Logger : ILicenseUpdateLogger
        {
            public List<string> Errors = new List<string>();
            public void LogDebug(string source, string message) { }
            public void LogInformation(string source, string message) { }
            public void LogWarning(string source, string message) { }
            public void LogError(string source, string message) => Errors.Add(message);
        }

        sealed class Server : IHttpClientWrapper
        {
            /// <summary>
            /// By default the answer is an empty update, which the helper passes to the native
            /// layer unchanged.
            /// </summary>
            public string Answer = "<v2c />";
            public List<string> Requests = new List<string>();

            public async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken = default)
            {
                // Each request is recorded as the URI, a space, then the posted body, so one
                // string matches both.
                Requests.Add(requestUri + " " + await content.ReadAsStringAsync());
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(Answer) };
            }
        }

        sealed class LicenceManager : INetworkServerProvider, IServerEntitlementsProvider, ISettingsProvider
        {
            public NetworkServer GetLocalhostServer() => NetworkServer.LocalhostServer;

            public IEnumerable<LicenseContainer> GetEntitlements(string server, bool retryOnFailure, out string error)
            {
                error = null;
                // One container, id 99, built from a minimal licensing response; every update in
                // these tests targets it.
                return new[] { LicenseContainer.CreateFromResponse(XElement.Parse("<hasp id='99' />"), server) };
            }

            public IEnumerable<string> GetProductIdForContainer(string containerId) => new string[0];

            /// <summary>
            /// The update request goes to this base plus "activation/target.ws".
            /// </summary>
            public string ServerUrl => "http://localhost/ems/";
        }

        sealed class Native : INativeWrapper
        {
            /// <summary>
            /// By default, applying an update returns a key description for container 99, which
            /// becomes the receipt.
            /// </summary>
            public Func<string, string> Apply = update => "<hasp_info><hasp id='99' /></hasp_info>";
            public List<string> Applied = new List<string>();

            public string GetUpdateInformation(string entitlementId) => "<c2v id='" + entitlementId + "' />";

            public string Update(string updateInfo)
            {
                Applied.Add(updateInfo);
                return Apply(updateInfo);
            }
        }

        static AutomaticLicenseUpdateHelper Create(Server server, Native native, Logger logger)
        {
            var manager = new LicenceManager();
            var upload = new C2VUploadService(new SubscriptionServiceClientFactory(new HttpClientFactory(logger), logger), logger);
            // One licence manager fake fills three roles; the arguments follow the order of the
            // constructor's parameters.
            return new AutomaticLicenseUpdateHelper(server, manager, manager, native, manager, upload);
        }

        [Fact]
        public async Task ReceiptRefusedByTheSubscriptionServiceIsKeptInTheUpdateFolder()
        {
            var server = new Server();
            var native = new Native();
            var logger = new Logger();

            try
            {
                // The result is true although the receipt upload is refused; the refusal is only
                // logged.
                Assert.True(await Create(server, native, logger).UpdateLicenses());

                Assert.Equal(new[] { "http://localhost/ems/activation/target.ws <c2v id='99' />" }, server.Requests.ToArray());
                Assert.Equal(new[] { "<v2c />" }, native.Applied.ToArray());
                Assert.Contains(logger.Errors, error => error.Contains("refused"));
                // The refused receipt is saved as exactly one Update_99_*.c2v file.
                var receipt = Assert.Single(Directory.GetFiles(UpdateFilesDirectory, "Update_99_*.c2v"));
                Assert.Equal("99", XDocument.Parse(File.ReadAllText(receipt)).Root.Element("hasp").Attribute("id").Value);
            }
            finally
            {
                if (Directory.Exists(UpdateFilesDirectory))
                {
                    // The folder is removed even after a failed assertion, so the next run starts
                    // without it.
                    Directory.Delete(UpdateFilesDirectory, true);
                }
            }
        }

        [Fact]
        public async Task NothingIsAppliedWhenTheServerHasNoPendingUpdate()
        {
            var native = new Native();

            // A plain-text answer in place of an update means nothing reaches the native layer,
            // and the round still succeeds.
            Assert.True(await Create(new Server { Answer = "No pending update." }, native, new Logger()).UpdateLicenses());

            Assert.Empty(native.Applied);
        }

        [Fact]
        public async Task RefusedLicenceQueryFindsNoUpdate()
        {
            var logger = new Logger();
            var upload = new C2VUploadService(new SubscriptionServiceClientFactory(new HttpClientFactory(logger), logger), logger);

            var log = new List<string>();

            // Built from the upload service alone, the helper finds no entitlements here, reports
            // "Found 0 entitlements" through LogMessage and still returns true.
            using (var helper = new AutomaticLicenseUpdateHelper(upload))
            {
                helper.LogMessage += (sender, e) => log.Add(e.Message);

                Assert.True(await helper.UpdateLicenses());
            }

            Assert.Contains("Found 0 entitlements", log);
        }

        [Theory]
        [InlineData(Status.UpdateAlreadyAdded, true)]
        [InlineData(Status.HaspNotFound, false)]
        public async Task RefusedUpdateFailsUnlessItWasAlreadyApplied(Status status, bool expected)
        {
            // UpdateAlreadyAdded counts as success, since the key already holds the update;
            // HaspNotFound fails the round.
            var native = new Native { Apply = update => throw new LicensingException(status) };

            Assert.Equal(expected, await Create(new Server(), native, new Logger()).UpdateLicenses());
        }
    }
}
