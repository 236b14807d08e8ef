using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Qualefen.Live.Contracts.V1;

namespace Qualefen.Live.Sdk
{
    /// <summary>
    /// Client of the Live web service. A service object holds one bearer token: obtained from the
    /// token endpoint for a client (anonymous, enough to register) or for a user, or rebuilt from a
    /// token kept earlier. Calls throw ServiceUnreachableException when the server cannot be reached
    /// and ServiceResponseException when it answers with an error.
    /// </summary>
    public sealed class Service : IDisposable
    {
        private const string s_tokenPath = "token";
        private const string s_registerPath = "api/v1/account/register";
        private const string s_profilePath = "api/v1/account/profile";
        private const string s_logoutPath = "api/v1/account/logout";
        private const string s_clipsPath = "api/v1/clips";

        private readonly HttpClient m_httpClient;

        private Service(Uri serverUri, string accessToken, DateTime accessTokenExpiresUtc)
        {
            m_httpClient = new HttpClient() { BaseAddress = serverUri };
            m_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            AccessToken = accessToken;
            AccessTokenExpiresUtc = accessTokenExpiresUtc;
        }

        public string AccessToken { get; private set; }

        public DateTime AccessTokenExpiresUtc { get; private set; }

        /// <summary>
        /// A service for the client alone, which may register users.
        /// </summary>
        public static Task<Service> CreateAnonymous(Uri serverUri, string clientId, string clientSecret)
        {
            return RequestTokenAsync(serverUri, new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", clientId },
                { "client_secret", clientSecret }
            });
        }

        /// <summary>
        /// A service signed in as the user; null when the service refuses the email and password.
        /// </summary>
        public static Task<Service> CreateFromCredentials(Uri serverUri, string clientId, string clientSecret, string email, string password)
        {
            return RequestTokenAsync(serverUri, new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "client_id", clientId },
                { "client_secret", clientSecret },
                { "username", email },
                { "password", password }
            });
        }

        /// <summary>
        /// Rebuilds a service from a kept token and its UTC expiry, written with the invariant
        /// culture; null when either is missing or unreadable, or the token has expired.
        /// </summary>
        public static Service CreateFromToken(Uri serverUri, string accessToken, string accessTokenExpiryUtc)
        {
            DateTime expiresUtc;
            if (string.IsNullOrEmpty(accessToken) ||
                !DateTime.TryParse(accessTokenExpiryUtc, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out expiresUtc) ||
                expiresUtc <= DateTime.UtcNow)
            {
                return null;
            }
            return new Service(serverUri, accessToken, expiresUtc);
        }

        public async Task RegisterAsync(RegistrationDetails registrationDetails)
        {
            if (registrationDetails == null) throw new ArgumentNullException("registrationDetails");
            await SendAsync(HttpMethod.Post, s_registerPath, registrationDetails.Translate(), CancellationToken.None);
        }

        public async Task<UserProfile> GetUserProfileAsync()
        {
            string body = await SendAsync(HttpMethod.Get, s_profilePath, null, CancellationToken.None);
            return JsonConvert.DeserializeObject<UserProfileDataContract>(body).Translate();
        }

        /// <summary>
        /// Ends the token's session on the server; the token is no use afterwards.
        /// </summary>
        public async Task LogoutAsync()
        {
            await SendAsync(HttpMethod.Post, s_logoutPath, null, CancellationToken.None);
        }

        /// <summary>
        /// Uploads the clip's details and returns the clip as the service stored it, with its PublicID.
        /// </summary>
        public async Task<Clip> UploadClipAsync(Clip clip, CancellationToken cancellationToken)
        {
            if (clip == null) throw new ArgumentNullException("clip");
            string body = await SendAsync(HttpMethod.Post, s_clipsPath, clip.Translate(), cancellationToken);
            return JsonConvert.DeserializeObject<ClipDataContract>(body).Translate();
        }

        public void Dispose()
        {
            m_httpClient.Dispose();
        }

        private async Task<string> SendAsync(HttpMethod method, string path, object content, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(method, path))
            {
                if (content != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                }
                using (HttpResponseMessage response = await SendAsync(m_httpClient, request, cancellationToken))
                {
                    string body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new ServiceResponseException(response.StatusCode, response.ReasonPhrase, body);
                    }
                    return body;
                }
            }
        }

        private static async Task<HttpResponseMessage> SendAsync(HttpClient httpClient, HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await httpClient.SendAsync(request, cancellationToken);
            }
            catch (HttpRequestException ex)
            {
                throw new ServiceUnreachableException(ex.InnerException != null ? ex.InnerException.Message : ex.Message, ex);
            }
        }

        /// <summary>
        /// Asks the token endpoint for a bearer token. An invalid_grant answer (wrong email or
        /// password) gives null.
        /// </summary>
        private static async Task<Service> RequestTokenAsync(Uri serverUri, Dictionary<string, string> form)
        {
            if (serverUri == null) throw new ArgumentNullException("serverUri");
            using (var httpClient = new HttpClient() { BaseAddress = serverUri })
            using (var request = new HttpRequestMessage(HttpMethod.Post, s_tokenPath) { Content = new FormUrlEncodedContent(form) })
            using (HttpResponseMessage response = await SendAsync(httpClient, request, CancellationToken.None))
            {
                string body = await response.Content.ReadAsStringAsync();
                JObject answer = null;
                try
                {
                    answer = JObject.Parse(body);
                }
                catch (JsonReaderException)
                {
                }
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.BadRequest && answer != null && (string)answer["error"] == "invalid_grant")
                    {
                        return null;
                    }
                    throw new ServiceResponseException(response.StatusCode, response.ReasonPhrase, body);
                }
                if (answer == null || answer["access_token"] == null || answer["expires_in"] == null)
                {
                    throw new ServiceResponseException(response.StatusCode, response.ReasonPhrase, body);
                }
                DateTime expiresUtc = DateTime.UtcNow.AddSeconds((double)answer["expires_in"]);
                return new Service(serverUri, (string)answer["access_token"], expiresUtc);
            }
        }
    }
}
