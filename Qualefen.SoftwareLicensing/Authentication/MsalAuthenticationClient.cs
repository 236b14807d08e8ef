/*
 * Wraps an MSAL public client application behind IMsalAuthenticationClient and forwards token,
 * account-listing and account-removal calls straight to it. The public constructor validates the
 * configuration, builds the client from its client id, authority and redirect URI, and then blocks
 * until a file-backed token cache is registered in a per-user folder. The internal constructor
 * takes a ready client and skips cache setup. If cache persistence fails with
 * MsalCachePersistenceException, the client keeps MSAL's in-memory cache.
 */
using System;
using System.Collections.Generic;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using System.Threading.Tasks;
using System.IO;

namespace Qualefen.SoftwareLicensing.Authentication
{
    public class MsalAuthenticationClient : IMsalAuthenticationClient
    {
        /// <summary>
        /// Name of the cache file inside the folder returned by GetCacheDirectory.
        /// </summary>
        private const string s_cacheFileName = "msal_cache.dat";
        private const string s_companyName = "Qualefen";
        private const string s_productName = "SoftwareLicensing";
        private const string s_cacheFolderName = "Cache";

        /// <summary>
        /// Receives every call from the four public methods, and its UserTokenCache is the one
        /// bound to the cache file.
        /// </summary>
        private readonly IPublicClientApplication m_publicClientApp;

        public MsalAuthenticationClient(AuthenticationConfiguration configuration)
        {
            // Checked before Validate and the builder, so a null configuration fails with
            // ArgumentNullException and not a NullReferenceException.
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Validate configuration
            configuration.Validate();

            m_publicClientApp = PublicClientApplicationBuilder.Create(configuration.ClientId)
                .WithAuthority(configuration.Authority)
                .WithRedirectUri(configuration.RedirectUri)
                .Build();

            // Wait blocks the constructor until the cache is registered, so later token calls
            // already use the file. Exceptions other than MsalCachePersistenceException reach the
            // caller wrapped in an AggregateException.
            InitializeTokenCacheAsync().Wait();
        }

        /// <summary>
        /// Internal constructor for testing purposes only.
        /// </summary>
        /// <param name="publicClientApp">The mock IPublicClientApplication instance.</param>
        internal MsalAuthenticationClient(IPublicClientApplication publicClientApp)
        {
            if (publicClientApp == null)
            {
                throw new ArgumentNullException(nameof(publicClientApp));
            }
            m_publicClientApp = publicClientApp;
        }

        public async Task<AuthenticationResult> AcquireTokenInteractiveAsync(string[] scopes)
        {
            return await m_publicClientApp.AcquireTokenInteractive(scopes)
                .ExecuteAsync();
        }

        /// <summary>
        /// Errors from MSAL pass to the caller unchanged, including the exception raised when the
        /// request needs user interaction.
        /// </summary>
        public async Task<AuthenticationResult> AcquireTokenSilentAsync(string[] scopes, IAccount account)
        {
            return await m_publicClientApp.AcquireTokenSilent(scopes, account)
                .ExecuteAsync();
        }

        /// <summary>
        /// Reads the registered cache, so the result can include accounts saved by earlier runs.
        /// </summary>
        public async Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            return await m_publicClientApp.GetAccountsAsync();
        }

        public async Task RemoveAccountAsync(IAccount account)
        {
            await m_publicClientApp.RemoveAsync(account);
        }

        private async Task InitializeTokenCacheAsync()
        {
            try
            {
                // Ensure the cache directory exists
                var cacheDirectory = GetCacheDirectory();

                // Create a storage creation properties value
                var storageProperties = new StorageCreationPropertiesBuilder(s_cacheFileName, cacheDirectory)
                    .Build();

                // Create the cache helper
                var cacheHelper = await MsalCacheHelper.CreateAsync(storageProperties).ConfigureAwait(false);

                // Register the cache with the token cache
                cacheHelper.RegisterCache(m_publicClientApp.UserTokenCache);
            }
            catch (MsalCachePersistenceException)
            {
                // Don't fail initialization
                // The app will fall back to in-memory caching
            }
        }

        private string GetCacheDirectory()
        {
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Resolves to LocalApplicationData\Qualefen\SoftwareLicensing\Cache, which is per user
            // and not roaming.
            var cachePath = Path.Combine(appDataPath, s_companyName, s_productName, s_cacheFolderName);

            // CreateDirectory also creates any missing parent folders. An error from it is not
            // caught by the catch in InitializeTokenCacheAsync.
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            return cachePath;
        }
    }
}
