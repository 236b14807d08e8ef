using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace Qualefen.SoftwareLicensing.Authentication
{
    /// <summary>
    /// Defines the contract for acquiring and managing MSAL tokens and accounts.
    /// </summary>
    public interface IMsalAuthenticationClient
    {
        /// <summary>
        /// Acquires a token interactively for the given scopes.
        /// </summary>
        Task<AuthenticationResult> AcquireTokenInteractiveAsync(string[] scopes);

        /// <summary>
        /// Acquires a token silently for the given scopes and account.
        /// </summary>
        Task<AuthenticationResult> AcquireTokenSilentAsync(string[] scopes, IAccount account);

        /// <summary>
        /// Gets the accounts known to the token cache.
        /// </summary>
        Task<IEnumerable<IAccount>> GetAccountsAsync();

        /// <summary>
        /// Removes the given account from the token cache.
        /// </summary>
        Task RemoveAccountAsync(IAccount account);
    }
}
