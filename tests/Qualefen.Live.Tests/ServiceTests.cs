/*
 * Drives the Service client against a live service run by m_server on a free loopback port,
 * started anew for each test. Each test first registers a user through an anonymous service, then
 * signs in with credentials or a kept token. The tests check profile reads, clip upload, logout,
 * and the failures: a wrong password gives null, registering an address a second time in another
 * case is a conflict, and a port with nothing listening is unreachable.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.Live.Sdk;
using QualefenLiveService;
using Xunit;

namespace Qualefen.Live.Tests
{
    public class ServiceTests : IDisposable
    {
        private const string s_clientId = "toolbox";
        private const string s_clientSecret = "secret";

        private readonly Uri m_serverUri;
        private readonly LiveServiceStandIn m_server;

        public ServiceTests()
        {
            // The base URI must end with a slash; the port comes from FreePort.
            m_serverUri = new Uri(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", FreePort()));
            m_server = new LiveServiceStandIn(m_serverUri.ToString());
        }

        public void Dispose()
        {
            m_server.Dispose();
        }

        /// <summary>
        /// The listener is stopped before returning, so the port is free at that moment but not
        /// reserved.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task RegisterAsync(string email, string password)
        {
            // The anonymous service is only used to register and is disposed before any sign-in.
            using (var anonymous = await Service.CreateAnonymous(m_serverUri, s_clientId, s_clientSecret))
            {
                await anonymous.RegisterAsync(new RegistrationDetails { Email = email, FirstName = "Ada", LastName = "Lovelace", Password = password, ConfirmPassword = password });
            }
        }

        [Fact]
        public async Task ASignedInUserReadsTheProfileUploadsAClipAndLogsOut()
        {
            await RegisterAsync("ada@example.org", "pw1");

            using (var service = await Service.CreateFromCredentials(m_serverUri, s_clientId, s_clientSecret, "ada@example.org", "pw1"))
            {
                UserProfile profile = await service.GetUserProfileAsync();
                Assert.Equal("Ada", profile.FirstName);
                Assert.Equal("Lovelace", profile.LastName);

                var recorded = new DateTimeOffset(2024, 5, 1, 10, 30, 0, TimeSpan.FromHours(1));
                // A +01:00 offset and 83.5 seconds check that the upload keeps the offset and
                // fractional seconds.
                Clip uploaded = await service.UploadClipAsync(new Clip { Location = "Loop", TimeRecorded = recorded, VideoID = "v1", Duration = TimeSpan.FromSeconds(83.5), MaxSpeedSi = 61.2 }, CancellationToken.None);
                Assert.False(string.IsNullOrEmpty(uploaded.PublicID));
                Assert.Equal(TimeSpan.FromSeconds(83.5), uploaded.Duration);
                Assert.Equal(recorded, uploaded.TimeRecorded);
                Assert.Equal(61.2, uploaded.MaxSpeedSi);

                await service.LogoutAsync();
                // After logout the same service's token is refused with 401.
                var ex = await Assert.ThrowsAsync<ServiceResponseException>(() => service.GetUserProfileAsync());
                Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
            }
        }

        [Fact]
        public async Task AKeptTokenSignsInAgainUntilItExpires()
        {
            await RegisterAsync("bob@example.org", "pw2");
            string token, expiry;
            using (var service = await Service.CreateFromCredentials(m_serverUri, s_clientId, s_clientSecret, "bob@example.org", "pw2"))
            {
                token = service.AccessToken;
                // The expiry is kept as invariant-culture text, as CreateFromToken takes it as a
                // string.
                expiry = service.AccessTokenExpiresUtc.ToString(CultureInfo.InvariantCulture);
            }

            using (var service = Service.CreateFromToken(m_serverUri, token, expiry))
            {
                // RegisterAsync always sends the same first name, so a profile read with the kept
                // token shows it.
                Assert.Equal("Ada", (await service.GetUserProfileAsync()).FirstName);
            }
            // An expiry a minute in the past, or an empty one, gives no service.
            Assert.Null(Service.CreateFromToken(m_serverUri, token, DateTime.UtcNow.AddMinutes(-1).ToString(CultureInfo.InvariantCulture)));
            Assert.Null(Service.CreateFromToken(m_serverUri, token, string.Empty));
        }

        [Fact]
        public async Task AWrongPasswordGivesNoService()
        {
            await RegisterAsync("cy@example.org", "right");

            Assert.Null(await Service.CreateFromCredentials(m_serverUri, s_clientId, s_clientSecret, "cy@example.org", "wrong"));
        }

        [Fact]
        public async Task RegisteringAnEmailTwiceIsAnError()
        {
            await RegisterAsync("dee@example.org", "pw");

            // The address differs only in case from the first registration, yet is refused with
            // 409.
            var ex = await Assert.ThrowsAsync<ServiceResponseException>(() => RegisterAsync("DEE@example.org", "other"));
            Assert.Equal(HttpStatusCode.Conflict, ex.StatusCode);
        }

        [Fact]
        public async Task AServerThatIsNotThereIsUnreachable()
        {
            // FreePort's listener has already stopped, so nothing answers on this port.
            var nowhere = new Uri(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", FreePort()));

            await Assert.ThrowsAsync<ServiceUnreachableException>(() => Service.CreateFromCredentials(nowhere, s_clientId, s_clientSecret, "a@b.c", "pw"));
        }
    }
}
