using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Authentication
{
    /// <summary>
    /// Manages the authentication state and token lifecycle
    /// </summary>
    public sealed class AuthenticationStateManager : IDisposable
    {
        /// <summary>
        /// Minutes before ExpiresOn at which a cached token counts as expiring; with 5, a token
        /// expiring at 10:04 is refreshed when checked at 10:00.
        /// </summary>
        private const int s_tokenExpiryBufferMinutes = 5;
        /// <summary>
        /// MSAL error code raised when the user closes or cancels the interactive sign-in prompt;
        /// only this code is mapped to AuthenticationCancelledException.
        /// </summary>
        private const string s_authenticationCanceledErrorCode = "authentication_canceled";
        
        /// <summary>
        /// Guards m_currentState, m_currentAccount and m_lastAuthenticationResult. Awaited MSAL
        /// calls and StateChanged handlers always run outside it, so handlers may read the
        /// properties without deadlocking.
        /// </summary>
        private readonly object m_stateLock;
        private readonly AuthenticationConfiguration m_configuration;
        private readonly IMsalAuthenticationClient m_authenticationClient;
        private readonly ILicenseUpdateLogger m_logger;
        /// <summary>
        /// Context of the constructing thread, or null when built off a UI thread; StateChanged is
        /// posted here so handlers run where the manager was created.
        /// </summary>
        private readonly SynchronizationContext m_synchronizationContext;
        
        private AuthenticationState m_currentState;
        private IAccount m_currentAccount;
        private AuthenticationResult m_lastAuthenticationResult;
        private bool m_disposed;

        /// <summary>
        /// Event raised when the authentication state changes
        /// </summary>
        public event EventHandler<AuthenticationStateChangedEventArgs> StateChanged;

        private const string s_source = "AuthenticationStateManager";

        /// <summary>
        /// Initializes a new instance of the AuthenticationStateManager class
        /// </summary>
        /// <param name="configuration">Authentication configuration</param>
        /// <param name="logger">Logger for authentication events from License Updater</param>
        public AuthenticationStateManager(AuthenticationConfiguration configuration, ILicenseUpdateLogger logger)
            : this(configuration, null, logger) { }

        /// <summary>
        /// Initializes a new instance of the AuthenticationStateManager class (for testing with custom client)
        /// </summary>
        /// <param name="configuration">Authentication configuration</param>
        /// <param name="authenticationClient">MSAL authentication client (injected for testing)</param>
        /// <param name="logger">Logger for authentication events from License Updater</param>
        public AuthenticationStateManager(AuthenticationConfiguration configuration, IMsalAuthenticationClient authenticationClient, ILicenseUpdateLogger logger)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            
            m_configuration = configuration;
            // Validation runs before the MSAL client is built, so a bad configuration fails here
            // and not on the first sign-in.
            m_configuration.Validate();
            
            m_logger = logger;
            m_stateLock = new object();
            m_currentState = AuthenticationState.Unauthenticated;
            // Captured once at construction; creating the manager on a worker thread leaves this
            // null and events are then raised on whichever thread changes the state.
            m_synchronizationContext = SynchronizationContext.Current;
            
            // Use custom client if provided (for testing), otherwise create MSAL client
            if (authenticationClient != null)
            {
                m_authenticationClient = authenticationClient;
            }
            else
            {
                m_authenticationClient = new MsalAuthenticationClient(m_configuration);
            }
        }


        /// <summary>
        /// Gets the current authentication state
        /// </summary>
        public AuthenticationState CurrentState
        {
            get
            {
                lock (m_stateLock)
                {
                    return m_currentState;
                }
            }
        }

        /// <summary>
        /// Gets the current authenticated account information
        /// </summary>
        public IAccount CurrentAccount
        {
            get
            {
                lock (m_stateLock)
                {
                    return m_currentAccount;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user is currently authenticated
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                lock (m_stateLock)
                {
                    return m_currentState == AuthenticationState.Authenticated;
                }
            }
        }
        
        /// <summary>
        /// Gets the customer portal URL for sign-up links
        /// </summary>
        public string CustomerPortalUrl => m_configuration.CustomerPortalUrl;

        /// <summary>
        /// Initiates an interactive authentication flow
        /// </summary>
        /// <returns>Authentication result</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed</exception>
        /// <exception cref="AuthenticationCancelledException">Thrown when the user cancels the operation</exception>
        public async Task<AuthenticationResult> SignInAsync()
        {
            if (m_disposed) throw new ObjectDisposedException(s_source);

            m_logger.LogInformation(s_source, "Starting interactive sign-in process.");
            // Listeners see Authenticating before the prompt opens; every catch below resets to
            // Unauthenticated, so the state never stays Authenticating after a failure.
            SetState(AuthenticationState.Authenticating);

            try
            {
                var result = await m_authenticationClient.AcquireTokenInteractiveAsync(m_configuration.Scopes);
                // Account and result are written together under the lock so readers never see an
                // account paired with another account's token.
                lock (m_stateLock)
                {
                    m_currentAccount = result.Account;
                    m_lastAuthenticationResult = result;
                }
                // State changes only after the result is stored, so a handler reacting to
                // Authenticated can already read CurrentAccount.
                SetState(AuthenticationState.Authenticated);

                m_logger.LogInformation(s_source, $"Sign-in successful for user: {result.Account.Username}");

                return result;
            }
            catch (MsalClientException ex) when (ex.ErrorCode == s_authenticationCanceledErrorCode)
            {
                SetState(AuthenticationState.Unauthenticated);
                m_logger.LogInformation(s_source, "Sign-in canceled by user.");
                throw new AuthenticationCancelledException("User canceled the authentication process.", ex);
            }
            catch (MsalServiceException ex)
            {
                SetState(AuthenticationState.Unauthenticated);
                m_logger.LogError(s_source, $"Sign-in failed due to service error: {ex.Message}");
                throw;
            }
            catch (MsalException ex)
            {
                SetState(AuthenticationState.Unauthenticated);
                m_logger.LogError(s_source, $"Sign-in failed: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                SetState(AuthenticationState.Unauthenticated);
                m_logger.LogError(s_source, $"Unexpected error during sign-in: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Attempts silent authentication, falling back to interactive if needed
        /// </summary>
        /// <returns>Authentication result</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed</exception>
        public async Task<AuthenticationResult> AuthenticateAsync()
        {
            if (m_disposed) throw new ObjectDisposedException(s_source);

            // First try silent authentication
            var result = await AcquireTokenSilentlyAsync();
            
            if (result != null)
            {
                m_logger.LogInformation(s_source, "Authentication succeeded using cached tokens.");
                return result;
            }
            
            // If silent fails, fall back to interactive
            m_logger.LogInformation(s_source, "No valid cached tokens found. Prompting user for interactive login.");
            // Reached only when the silent attempt returned null; exceptions from the silent path
            // other than MsalUiRequiredException propagate and do not open the prompt.
            return await SignInAsync();
        }

        /// <summary>
        /// Attempts to acquire token silently without user interaction
        /// </summary>
        /// <returns>Authentication result if successful, null if user interaction required</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed</exception>
        public async Task<AuthenticationResult> AcquireTokenSilentlyAsync()
        {
            if (m_disposed) throw new ObjectDisposedException(s_source);

            AuthenticationResult result = null;
            IAccount account = null;
            
            lock (m_stateLock)
            {
                // Copied under the lock and used outside it, because the lock cannot be held
                // across the awaits below.
                account = m_currentAccount;
            }

            // If no current account, try to get from cache
            if (account == null)
            {
                // With several cached accounts the first one returned is used; an empty or null
                // list falls through to Unauthenticated.
                var accounts = await m_authenticationClient.GetAccountsAsync();
                if (accounts != null && accounts.Any())
                {
                    account = accounts.FirstOrDefault();
                }
            }

            if (account != null)
            {
                try
                {
                    result = await m_authenticationClient.AcquireTokenSilentAsync(m_configuration.Scopes, account);
                    lock (m_stateLock)
                    {
                        // The account from the result replaces the one passed in, so the stored
                        // account matches the token just issued.
                        m_currentAccount = result.Account;
                        m_lastAuthenticationResult = result;
                    }
                    SetState(AuthenticationState.Authenticated);
                }
                catch (MsalUiRequiredException)
                {
                    // User interaction is required
                    SetState(AuthenticationState.Unauthenticated);
                    result = null;
                }
            }
            else
            {
                SetState(AuthenticationState.Unauthenticated);
            }

            return result;
        }

        /// <summary>
        /// Attempts to restore a previously authenticated session
        /// </summary>
        /// <returns>True if a valid session was restored, false otherwise</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed</exception>
        public async Task<bool> TryRestoreSessionAsync()
        {
            if (m_disposed) throw new ObjectDisposedException(s_source);

            bool sessionRestored = false;

            // Get all cached accounts
            var accounts = await m_authenticationClient.GetAccountsAsync();
            // Null-conditional because the client may return a null list; only the first cached
            // account is restored.
            var account = accounts?.FirstOrDefault();
            
            if (account != null)
            {
                lock (m_stateLock)
                {
                    m_currentAccount = account;
                }
                
                // Update state to indicate we have an account available
                SetState(AuthenticationState.Authenticated);
                
                sessionRestored = true;
                m_logger.LogInformation(s_source, $"Session restored for user: {account.Username}");
                
                // Don't attempt silent token acquisition here - the cached refresh token
                // in Credentials may have expired. Token acquisition will be attempted
                // when needed (e.g., when CAPI calls AuthenticateAsync).
            }

            if (!sessionRestored)
            {
                SetState(AuthenticationState.Unauthenticated);
                m_logger.LogInformation(s_source, "No valid session to restore");
            }

            return sessionRestored;
        }

        /// <summary>
        /// Signs out and clears the authentication state
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed</exception>
        public async Task SignOutAsync()
        {
            if (m_disposed) throw new ObjectDisposedException(s_source);

            IAccount account;
            lock (m_stateLock)
            {
                account = m_currentAccount;
            }

            if (account != null)
            {
                m_logger.LogInformation(s_source, $"Signing out user: {account.Username}");

                try
                {
                    // If removal throws, the finally block still clears the local account and
                    // state before the exception reaches the caller.
                    await m_authenticationClient.RemoveAccountAsync(account);

                    m_logger.LogInformation(s_source, "Sign-out successful. All tokens have been cleared from cache and Credential Manager.");
                }
                catch (Exception ex)
                {
                    m_logger.LogError(s_source, $"Error during sign-out: {ex.Message}");
                    throw;
                }
                finally
                {
                    // Runs on success and failure alike, so after a sign-out attempt the manager
                    // always reports Unauthenticated with no account or token.
                    lock (m_stateLock)
                    {
                        m_currentAccount = null;
                        m_lastAuthenticationResult = null;
                    }
                    SetState(AuthenticationState.Unauthenticated);
                }
            }
            else
            {
                m_logger.LogInformation(s_source, "Sign-out called but no user was signed in.");
                // Called even with no account so a state left as Authenticated or Authenticating
                // is reset.
                SetState(AuthenticationState.Unauthenticated);
            }
        }

        /// <summary>
        /// Sets the authentication state and raises the StateChanged event if the state has changed
        /// </summary>
        /// <param name="newState">New authentication state</param>
        private void SetState(AuthenticationState newState)
        {
            AuthenticationState oldState;
            bool stateChanged;
            
            lock (m_stateLock)
            {
                // Only a real change raises StateChanged; setting the same state twice is silent,
                // e.g. repeated failed refreshes do not raise duplicate Unauthenticated events.
                stateChanged = m_currentState != newState;
                if (stateChanged)
                {
                    oldState = m_currentState;
                    m_currentState = newState;
                }
                else
                {
                    oldState = m_currentState;
                }
            }
            
            if (stateChanged)
            {
                // Raised outside the lock so handlers that call back into this object cannot
                // deadlock.
                OnStateChanged(new AuthenticationStateChangedEventArgs(oldState, newState));
            }
        }

        /// <summary>
        /// Raises the StateChanged event
        /// </summary>
        /// <param name="e">Event arguments</param>
        private void OnStateChanged(AuthenticationStateChangedEventArgs e)
        {
            // Copying the delegate first keeps a concurrent unsubscribe from making the invoke
            // below hit null.
            var handler = StateChanged;
            if (handler != null)
            {
                // Marshal the event to the UI thread if SynchronizationContext is available
                if (m_synchronizationContext != null)
                {
                    // Post is asynchronous: the handler runs later, and CurrentState may already
                    // differ from e's new state by then.
                    m_synchronizationContext.Post(_ => handler(this, e), null);
                }
                else
                {
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// Gets an access token asynchronously
        /// </summary>
        /// <returns>Authentication result containing the token</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed</exception>
        public async Task<AuthenticationResult> GetAccessTokenAsync()
        {
            if (m_disposed) throw new ObjectDisposedException(s_source);

            AuthenticationResult result;
            
            lock (m_stateLock)
            {
                // Only the last stored result is reused; a result from another account is never
                // looked up here.
                result = m_lastAuthenticationResult;
            }
            
            // Returns null when no account is cached or user interaction is needed; the caller
            // must then call SignInAsync or AuthenticateAsync.
            if (result == null)
            {
                // No cached result, try silent authentication
                m_logger.LogInformation(s_source, "No cached access token. Attempting silent authentication.");
                result = await AcquireTokenSilentlyAsync();
            }
            else if (IsResultExpiredOrExpiring(result))
            {
                // Token is expired or expiring soon, refresh it
                m_logger.LogInformation(s_source, "Access token is expired or expiring soon. Attempting automatic refresh.");
                // A still-valid token is returned without calling MSAL; only expired or expiring
                // tokens trigger a silent refresh.
                result = await RefreshTokenAsync();
            }
            
            return result;
        }

        /// <summary>
        /// Refreshes the access token silently
        /// </summary>
        /// <returns>Updated authentication result</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the object has been disposed</exception>
        public async Task<AuthenticationResult> RefreshTokenAsync()
        {
            if (m_disposed) throw new ObjectDisposedException(s_source);

            // Try silent authentication to refresh the token
            var result = await AcquireTokenSilentlyAsync();
            
            if (result != null)
            {
                m_logger.LogInformation(s_source, "Access token refreshed successfully.");
            }
            else
            {
                m_logger.LogWarning(s_source, "Token refresh failed. User interaction required for re-authentication.");
                // AcquireTokenSilentlyAsync has normally set this already; repeating it costs
                // nothing since SetState ignores unchanged states.
                SetState(AuthenticationState.Unauthenticated);
            }
            
            return result;
        }

        /// <summary>
        /// Checks if an authentication result is expired or about to expire
        /// </summary>
        /// <param name="authResult">Authentication result to check</param>
        /// <returns>True if expired or expiring soon, false otherwise</returns>
        private bool IsResultExpiredOrExpiring(AuthenticationResult authResult)
        {
            // A missing result is treated as expired so callers always refresh.
            if (authResult == null) return true;
            
            // Use a buffer for refreshing tokens - refresh if expiring within the buffer period
            var bufferTime = DateTimeOffset.UtcNow.AddMinutes(s_tokenExpiryBufferMinutes);
            // Compared in UTC through DateTimeOffset, so local time zone and clock-change settings
            // do not shift the check.
            var isExpiring = authResult.ExpiresOn <= bufferTime;
            
            if (isExpiring)
            {
                m_logger.LogInformation(s_source, $"Token expires at {authResult.ExpiresOn:o}. Current time with buffer: {bufferTime:o}");
            }
            
            return isExpiring;
        }

        /// <summary>
        /// Marks the authentication state manager as disposed
        /// </summary>
        public void Dispose()
        {
            // Only sets a flag checked by the public methods; the MSAL client and event
            // subscribers are not released, and a second call does nothing.
            if (m_disposed) return;
            
            m_disposed = true;
        }
    }
}
