using System;
using System.IO;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.Live.Sdk;

namespace Qualefen.Toolbox.Accounts
{
    /// <summary>
    /// Qualefen Live account login credentials.
    /// </summary>
    internal sealed class QualefenLiveAccountCredentials : AccountCredentials
    {
        #region Public Constructor

        /// <summary>
        /// Creates an instance of the QualefenLiveAccountCredentials object.
        /// </summary>
        /// <param name="server">The server address.</param>
        public QualefenLiveAccountCredentials(Uri server)
        {
            // Both the cached-token path and the credential path connect to this server.
            m_server = server;
        }

        #endregion // Public Constructor

        #region Public Properties

        /// <summary>
        /// The account service.
        /// </summary>
        public Service Service { get; private set; }

        #endregion // Public Properties

        #region Load Method

        /// <summary>
        /// Loads the account credentials.
        /// </summary>
        /// <param name="reader">A binary reader.</param>
        public override void Load(BinaryReader reader)
        {
            // The version is read first because Save writes it first. All fields must be read in
            // the same order Save writes them.
            var version = reader.ReadInt32();
            if (version != s_currentVersion)
            {
                // Ensure that data is in correct format, if not throw an exception as we
                // want to ensure that this is a controlled (and not silent) failure if
                // stored data changes size or layout.
                throw new InvalidOperationException("Invalid persistence version");
            }

            UserName = reader.ReadString();
            m_accessToken = reader.ReadString();
            m_accessTokenExpires = reader.ReadString();

            // Save writes a null token as an empty string, so an account that was logged out, or
            // never logged in, reloads as LoggedOut.
            if (!string.IsNullOrEmpty(m_accessToken))
            {
                Service = Service.CreateFromToken(m_server, m_accessToken, m_accessTokenExpires);
                // If the stored token cannot produce a service, the status is LoggingIn rather
                // than LoggedOut. The user name and token are kept, so the next LogInAsync with
                // the same name retries the token before it asks for credentials.
                Status = (Service != null) ? AccountStatus.LoggedIn : AccountStatus.LoggingIn;
            }
            else
            {
                Status = AccountStatus.LoggedOut;
            }
        }

        #endregion // Load Method

        #region Save Method

        /// <summary>
        /// Saves the account credentials.
        /// </summary>
        /// <param name="writer">A binary writer.</param>
        public override void Save(BinaryWriter writer)
        {
            // The write order must match the read order in Load. If the layout changes,
            // s_currentVersion must change too, so that older data is rejected.
            writer.Write(s_currentVersion);
            // Nulls are written as empty strings because BinaryWriter.Write(string) throws on
            // null.
            writer.Write(UserName ?? string.Empty);
            writer.Write(m_accessToken ?? string.Empty);
            writer.Write(m_accessTokenExpires ?? string.Empty);
        }

        #endregion // Save Method

        #region LogInAsync Method

        /// <summary>
        /// Attempts to log into Qualefen Live.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        /// <param name="cancellationToken">A CancellationToken to cancel the login.</param>
        /// <returns>A Task object.</returns>
        public override async Task LogInAsync(string userName, SecureString password, CancellationToken cancellationToken)
        {
            // An empty user name is rejected as well as a null one.
            if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("userName");

            // Update the state
            Status = AccountStatus.LoggingIn;

            // Dispose any existing service
            if (Service != null)
            {
                // The previous service is released before any new attempt, so a failed login
                // leaves Service null.
                Service.Dispose();
                Service = null;
            }

            try
            {
                // Check for a cached token
                if (userName != UserName)
                {
                    // Cached token not available, so try to obtain a new one from the service
                    var passwordAsString = new NetworkCredential(string.Empty, password).Password;
                    // NetworkCredential turns the SecureString into a plain string, because the
                    // service call takes the password as text.
                    Service = await Service.CreateFromCredentials(m_server, s_clientId, s_clientSecret, userName, passwordAsString);
                    if (Service != null)
                    {
                        // Login successful, update relevant fields
                        UserName = userName;
                        m_accessToken = Service.AccessToken;
                        // The expiry is formatted with the invariant culture, so the persisted
                        // text does not depend on the current culture.
                        m_accessTokenExpires = Service.AccessTokenExpiresUtc.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        Status = AccountStatus.LoggedIn;
                    }
                    else
                    {
                        // Login failed, update relevant fields
                        m_accessToken = null;
                        UserName = null;
                        Status = AccountStatus.LoginFailedInvalidCredentials;
                    }
                }
                else
                {
                    // Create the service
                    Service = Service.CreateFromToken(m_server, m_accessToken, m_accessTokenExpires);
                    if (Service != null)
                    {
                        // Login successful
                        Status = AccountStatus.LoggedIn;
                    }
                    else
                    {
                        // No cached token could be used, so try to obtain a new one from the service
                        m_accessToken = null;
                        // Clearing UserName makes the recursive call take the credential branch,
                        // because userName is non-empty and can no longer equal UserName. This
                        // limits it to one retry.
                        UserName = null;
                        await LogInAsync(userName, password, cancellationToken);
                    }
                }
                ServiceErrorMessage = string.Empty;
            }
            catch (ServiceUnreachableException ex)
            {
                // Login failed, update relevant fields
                m_accessToken = null;
                UserName = null;
                Status = AccountStatus.LoginFailedServerUnreachable;
                // Any failure clears the cached name and token, so the next login always goes to
                // the service with credentials.
                ServiceErrorMessage = ex.Message;
            }
            catch (ServiceResponseException ex)
            {
                // Login failed, update relevant fields
                m_accessToken = null;
                UserName = null;
                Status = AccountStatus.LoginFailedServiceError;
                ServiceErrorMessage = string.Format("{0} - {1}", ex.ReasonPhrase, ex.Details);
            }
        }

        #endregion // LogInAsync Method

        #region LogOutAsync Method

        /// <summary>
        /// Logs out of Qualefen Live.
        /// </summary>
        /// <returns>A Task object.</returns>
        public override async Task LogOutAsync()
        {
            // Transition to logged out state
            if (Service != null)
            {
                // Send a logged out message to the service
                try
                {
                    // Only ServiceResponseException is ignored. Any other exception from the
                    // logout call propagates and leaves the service, token and status unchanged.
                    await Service.LogoutAsync();
                }
                catch (ServiceResponseException)
                {
                    // Suppress service response exceptions - we don't mind if this call fails
                }

                // Release the service
                Service.Dispose();
                Service = null;
            }
            // The local login state is cleared even when no service existed, for example after a
            // failed load.
            m_accessToken = null;
            UserName = null;
            Status = AccountStatus.LoggedOut;
        }

        #endregion // LogOutAsync Method

        #region Fields

        private const int s_currentVersion = 1;

        private const string s_clientId = "YOUR_CLIENT_ID";
        private const string s_clientSecret = "YOUR_CLIENT_SECRET";

        private readonly Uri m_server;
        /// <summary>
        /// These start empty, so saving before any login writes empty values and reloads as
        /// LoggedOut.
        /// </summary>
        private string m_accessToken = string.Empty;
        private string m_accessTokenExpires = string.Empty;

        #endregion // Fields
    }
}
