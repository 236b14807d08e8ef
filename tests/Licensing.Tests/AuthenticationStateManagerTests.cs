/*
 * Drives AuthenticationStateManager through a fake MSAL client whose interactive and silent token
 * calls each test can swap, and records every state the manager reports. Create wires the manager
 * to the fake and a silent logger. Each test then calls sign-in, sign-out, session restore or
 * token requests and compares the recorded state sequence, the current account and the token
 * returned. Silent renewal fails by default, which shows how the manager falls back when a cached
 * account cannot be renewed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Qualefen.SoftwareLicensing.Authentication;
using Xunit;

namespace Licensing.Tests
{
    public class AuthenticationStateManagerTests
    {
        /// <summary>
        /// A fixed identity, so tests can check the username the manager exposes after sign-in.
        /// </summary>
        sealed class Account : IAccount
        {
            public string Username => "user@example.com";
            public string Environment => "login.example.com";
            public AccountId HomeAccountId => new AccountId("id");
        }

        sealed class FakeClient : IMsalAuthenticationClient
        {
            /// <summary>
            /// By default sign-in yields a token valid for an hour, far enough off that a token
            /// request returns it without renewal.
            /// </summary>
            public Func<AuthenticationResult> Interactive = () => Result(DateTimeOffset.UtcNow.AddHours(1));
            /// <summary>
            /// Silent renewal fails the way MSAL does when user interaction is needed, unless a
            /// test replaces it.
            /// </summary>
            public Func<AuthenticationResult> Silent = () => throw new MsalUiRequiredException("invalid_grant", "sign in");
            public List<IAccount> Accounts = new List<IAccount>();
            /// <summary>
            /// Counts RemoveAccountAsync calls, so sign-out can be checked to drop the cached
            /// account exactly once.
            /// </summary>
            public int Removed;

            /// <summary>
            /// Task.Run runs the delegate on a pool thread, so an exception it throws surfaces as a
            /// faulted task.
            /// </summary>
            public Task<AuthenticationResult> AcquireTokenInteractiveAsync(string[] scopes) => Task.Run(Interactive);
            public Task<AuthenticationResult> AcquireTokenSilentAsync(string[] scopes, IAccount account) => Task.Run(Silent);
            public Task<IEnumerable<IAccount>> GetAccountsAsync() => Task.FromResult<IEnumerable<IAccount>>(Accounts);
            public Task RemoveAccountAsync(IAccount account) { Removed++; return Task.CompletedTask; }
        }

        sealed class Logger : Qualefen.SoftwareLicensing.Interfaces.ILicenseUpdateLogger
        {
            public void LogDebug(string source, string message) { }
            public void LogInformation(string source, string message) { }
            public void LogWarning(string source, string message) { }
            public void LogError(string source, string message) { }
        }

        static AuthenticationResult Result(DateTimeOffset expiresOn) =>
            new AuthenticationResult("token", false, "id", expiresOn, expiresOn, "tenant", new Account(), null, new[] { "scope" }, Guid.NewGuid());

        static AuthenticationStateManager Create(FakeClient client, List<AuthenticationState> states)
        {
            // Built without a synchronization context, so the state events are raised at once.
            var previous = SynchronizationContext.Current;
            // The context is cleared only while the constructor runs; finally puts the caller's
            // context back even if construction throws.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                var configuration = new AuthenticationConfiguration { ClientId = "client", Authority = "https://login.example.com/tenant", RedirectUri = "http://localhost", Scopes = new[] { "scope" } };
                var manager = new AuthenticationStateManager(configuration, client, new Logger());
                // Each new state is appended in order, because the tests compare whole sequences.
                manager.StateChanged += (sender, e) => states.Add(e.NewState);
                return manager;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public async Task SignInAndSignOutMoveThroughTheStates()
        {
            var states = new List<AuthenticationState>();
            var client = new FakeClient();
            var manager = Create(client, states);

            await manager.SignInAsync();
            Assert.True(manager.IsAuthenticated);
            Assert.Equal("user@example.com", manager.CurrentAccount.Username);
            // The sign-in token is returned as is; a silent call would have thrown with the
            // default delegate.
            Assert.Equal("token", (await manager.GetAccessTokenAsync()).AccessToken);

            await manager.SignOutAsync();

            // Sign-out goes straight to Unauthenticated, with no state reported in between.
            Assert.Equal(new[] { AuthenticationState.Authenticating, AuthenticationState.Authenticated, AuthenticationState.Unauthenticated }, states.ToArray());
            Assert.Null(manager.CurrentAccount);
            Assert.Equal(1, client.Removed);
        }

        [Fact]
        public async Task CancelledSignInEndsUnauthenticated()
        {
            var states = new List<AuthenticationState>();
            // This MSAL error code is expected to come out of SignInAsync as
            // AuthenticationCancelledException.
            var client = new FakeClient { Interactive = () => throw new MsalClientException("authentication_canceled", "cancelled") };
            var manager = Create(client, states);

            await Assert.ThrowsAsync<AuthenticationCancelledException>(() => manager.SignInAsync());

            // A cancelled sign-in still passes through Authenticating before it returns to
            // Unauthenticated.
            Assert.Equal(new[] { AuthenticationState.Authenticating, AuthenticationState.Unauthenticated }, states.ToArray());
            Assert.False(manager.IsAuthenticated);
        }

        [Fact]
        public async Task RestoredSessionWhoseTokenCannotBeRenewedFallsBackToUnauthenticated()
        {
            var states = new List<AuthenticationState>();
            var client = new FakeClient();
            // A cached account lets TryRestoreSessionAsync succeed without any token call.
            client.Accounts.Add(new Account());
            var manager = Create(client, states);

            Assert.True(await manager.TryRestoreSessionAsync());
            Assert.True(manager.IsAuthenticated);

            // The default silent delegate throws MsalUiRequiredException; the manager returns null
            // and drops to Unauthenticated rather than throwing.
            Assert.Null(await manager.GetAccessTokenAsync());

            // Restoring reports Authenticated directly, with no Authenticating before it.
            Assert.Equal(new[] { AuthenticationState.Authenticated, AuthenticationState.Unauthenticated }, states.ToArray());
        }

        [Fact]
        public async Task ExpiringTokenIsRenewedSilently()
        {
            var states = new List<AuthenticationState>();
            // A token one minute from expiry is treated as due, so the next request goes through
            // the silent path and gets "renewed".
            var client = new FakeClient { Interactive = () => Result(DateTimeOffset.UtcNow.AddMinutes(1)) };
            client.Silent = () => new AuthenticationResult("renewed", false, "id", DateTimeOffset.UtcNow.AddHours(1), DateTimeOffset.UtcNow.AddHours(1), "tenant", new Account(), null, new[] { "scope" }, Guid.NewGuid());
            var manager = Create(client, states);

            await manager.SignInAsync();

            Assert.Equal("renewed", (await manager.GetAccessTokenAsync()).AccessToken);
            Assert.True(manager.IsAuthenticated);
        }

        [Fact]
        public void IncompleteConfigurationIsRejected()
        {
            // Only ClientId is set; without the authority, redirect URI and scopes the constructor
            // throws.
            Assert.Throws<InvalidOperationException>(() => new AuthenticationStateManager(new AuthenticationConfiguration { ClientId = "client" }, new FakeClient(), new Logger()));
        }
    }
}
