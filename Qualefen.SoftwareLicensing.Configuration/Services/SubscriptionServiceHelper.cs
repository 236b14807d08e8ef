/*
 * Wraps calls to a remote subscription service and the license activation on this machine, so that
 * each async public method catches failures and returns a ServiceResult marked as success,
 * authentication error, network error or unexpected error. Most public methods log, then run a
 * private worker inside the retry policy. Each worker asks the client factory for a client
 * authenticated through the shared authentication state manager and sends one request; exceptions
 * that escape the policy are mapped by the catch blocks and the two Handle helpers.
 * GetUserSubscriptionsAsync stores its response as the only mutable state, which
 * GetSubscriptionDetails reads and ClearCache drops, so details can only be found after a
 * successful fetch. Activation chains several steps: take the first license, decide whether it
 * already holds a protection key, possibly confirm with the user and fetch a key by transfer, then
 * hand the key to the license updater.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Authentication;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.Services;
using Qualefen.SoftwareLicensing.SubscriptionService;
using Qualefen.SoftwareLicensing.Wrappers;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;
using System.Linq;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Helper class for making API calls to the subscription service.
    /// </summary>
    public class SubscriptionServiceHelper
    {
        /// <summary>
        /// Required. It builds a new authenticated client for every service request. Client
        /// creation sits inside each worker delegate, so every run of a delegate by the retry
        /// policy gets its own client.
        /// </summary>
        private readonly ISubscriptionServiceClientFactory m_clientFactory;
        /// <summary>
        /// Only passed on to the client factory on each call. The helper never reads it directly.
        /// </summary>
        private readonly AuthenticationStateManager m_authenticationStateManager;
        /// <summary>
        /// Receives every log line, tagged with s_source. The same instance is handed to the
        /// default RetryPolicy and to the confirmation dialog view model.
        /// </summary>
        private readonly ILicenseUpdateLogger m_logger;
        /// <summary>
        /// Runs each service worker under an operation name such as "GetUserSubscriptions". When
        /// none is supplied, the constructor builds a RetryPolicy that shares this class's logger.
        /// </summary>
        private readonly IRetryPolicy m_retryPolicy;
        /// <summary>
        /// Performs the activation on this machine from a product key. It falls back to a new
        /// LicenseUpdaterWrapper when the caller passes none.
        /// </summary>
        private readonly ILicenseUpdater m_licenseUpdater;

        // Cache of the subscription data retrieved from the service
        private SubscriptionDetailsResponse? m_cachedSubscriptions;

        /// <summary>
        /// Source tag passed as the first argument of every log call in this class, so all of its
        /// entries share one label.
        /// </summary>
        private const string s_source = "SubscriptionServiceHelper";

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionServiceHelper"/> class.
        /// </summary>
        /// <param name="clientFactory">The subscription service client factory.</param>
        /// <param name="authenticationStateManager">The authentication state manager.</param>
        /// <param name="logger">The logger instance.</param>
        /// <param name="retryPolicy">The retry policy instance (optional, will create default if not provided).</param>
        /// <param name="licenseUpdater">The license updater instance (optional, will create default if not provided).</param>
        public SubscriptionServiceHelper(
            ISubscriptionServiceClientFactory clientFactory,
            AuthenticationStateManager authenticationStateManager,
            ILicenseUpdateLogger logger,
            IRetryPolicy retryPolicy = null,
            ILicenseUpdater licenseUpdater = null)
        {
            // The first three dependencies are required, and a null throws ArgumentNullException
            // at once. The last two are optional and are replaced by defaults instead of being
            // rejected.
            m_clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            m_authenticationStateManager = authenticationStateManager ?? throw new ArgumentNullException(nameof(authenticationStateManager));
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_retryPolicy = retryPolicy ?? new RetryPolicy(logger);
            m_licenseUpdater = licenseUpdater ?? new LicenseUpdaterWrapper();
        }

        /// <summary>
        /// Retrieves subscriptions for the currently logged-in user.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation containing the subscriptions result.</returns>
        public async Task<ServiceResult<SubscriptionDetailsResponse>> GetUserSubscriptionsAsync()
        {
            // The catch order matters: specific exception types come first and the final Exception
            // catch takes everything else, so any new specific catch must sit above it.
            try
            {
                m_logger.LogInformation(s_source, "Retrieving subscriptions for logged-in user.");

                // On success, GetSubscriptionsAsync has already replaced the cache before the
                // result comes back here. A thrown exception or a null list leaves any earlier
                // cache untouched.
                return await m_retryPolicy.ExecuteAsync(
                    async () => await GetSubscriptionsAsync(),
                    "GetUserSubscriptions");
            }
            catch (ApiException apiException)
            {
                // HandleApiException chooses the result category from the exception's flags and
                // passes on its user-friendly message, not the raw one.
                return HandleApiException<SubscriptionDetailsResponse>(apiException, "retrieving subscriptions");
            }
            catch (InvalidOperationException authException)
            {
                // Any InvalidOperationException that leaves the retry policy, whatever raised it,
                // is reported as an authentication error carrying its raw message.
                m_logger.LogError(s_source, $"Authentication error while retrieving subscriptions: {authException.Message}");
                return ServiceResult<SubscriptionDetailsResponse>.AuthenticationError(authException.Message);
            }
            catch (HttpRequestException httpException)
            {
                return HandleNetworkException<SubscriptionDetailsResponse>(httpException, "retrieving subscriptions");
            }
            catch (TaskCanceledException timeoutException)
            {
                m_logger.LogError(s_source, $"Request timeout while retrieving subscriptions: {timeoutException.Message}");
                // A cancelled task is reported as a network error with the same timeout text that
                // GetUserFriendlyWebExceptionMessage returns for WebExceptionStatus.Timeout.
                return ServiceResult<SubscriptionDetailsResponse>.NetworkError(ConfigurationResources.NetworkError_Timeout);
            }
            catch (Exception ex)
            {
                // Fallback for every other exception type. The raw exception message becomes the
                // user-facing error text.
                m_logger.LogError(s_source, $"Unexpected error while retrieving subscriptions: {ex.Message}");
                return ServiceResult<SubscriptionDetailsResponse>.UnexpectedError(ex.Message);
            }
        }

        /// <summary>
        /// Checks for billing issues for the currently logged-in user.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation containing the billing issues result.</returns>
        public async Task<ServiceResult<bool>> CheckForBillingIssuesAsync()
        {
            try
            {
                m_logger.LogInformation(s_source, "Checking for billing issues for logged-in user.");

                // Uses the same exception mapping as GetUserSubscriptionsAsync. A success result
                // carries false both when the service reports no issues and when it returns no
                // response at all.
                return await m_retryPolicy.ExecuteAsync(
                    async () => await CheckBillingIssuesAsync(),
                    "CheckForBillingIssues");
            }
            catch (ApiException apiException)
            {
                return HandleApiException<bool>(apiException, "checking billing issues");
            }
            catch (InvalidOperationException authException)
            {
                m_logger.LogError(s_source, $"Authentication error while checking billing issues: {authException.Message}");
                return ServiceResult<bool>.AuthenticationError(authException.Message);
            }
            catch (HttpRequestException httpException)
            {
                return HandleNetworkException<bool>(httpException, "checking billing issues");
            }
            catch (TaskCanceledException timeoutException)
            {
                m_logger.LogError(s_source, $"Request timeout while checking billing issues: {timeoutException.Message}");
                return ServiceResult<bool>.NetworkError(ConfigurationResources.NetworkError_Timeout);
            }
            catch (Exception ex)
            {
                m_logger.LogError(s_source, $"Unexpected error while checking billing issues: {ex.Message}");
                return ServiceResult<bool>.UnexpectedError(ex.Message);
            }
        }

        /// <summary>
        /// Gets subscription details for a specific subscription ID from cached subscriptions.
        /// </summary>
        /// <param name="subscriptionId">The subscription ID to retrieve details for.</param>
        /// <returns>The subscription details, or null if not found or cache is empty.</returns>
        public SubscriptionDetailsItem? GetSubscriptionDetails(string subscriptionId)
        {
            // Reads only the cache and makes no service call. The result stays null when the cache
            // is empty, its list is null, or no entry's Id equals subscriptionId.
            SubscriptionDetailsItem? result = null;

            if (m_cachedSubscriptions?.Subscriptions != null)
            {
                // String == is an exact, case-sensitive comparison. With duplicate IDs, the first
                // entry in list order wins, and a null subscriptionId matches only an entry whose
                // Id is also null.
                result = m_cachedSubscriptions.Subscriptions.FirstOrDefault(s => s.Id == subscriptionId);

                if (result != null)
                {
                    m_logger.LogInformation(s_source, $"Retrieved details for subscription: {result.ProductName} (Expires: {result.ExpiryDate})");
                }
                else
                {
                    m_logger.LogWarning(s_source, $"Subscription with ID '{subscriptionId}' not found in cached subscriptions.");
                }
            }
            else
            {
                // Also reached after ClearCache, or when no fetch has yet returned a response with
                // a non-null subscription list.
                m_logger.LogWarning(s_source, "No cached subscriptions available. Call GetUserSubscriptionsAsync first.");
            }

            return result;
        }

        /// <summary>
        /// Updates a license's protection key ID in the subscription service.
        /// </summary>
        /// <param name="subscriptionId">The subscription ID.</param>
        /// <param name="entitlementId">The entitlement ID of the license to update.</param>
        /// <param name="protectionKeyId">The protection key ID to assign to the license.</param>
        /// <returns>A task that represents the asynchronous operation containing the update result.</returns>
        public async Task<ServiceResult<bool>> UpdateLicenseProtectionKeyIdAsync(
            string subscriptionId,
            int entitlementId,
            string protectionKeyId)
        {
            try
            {
                m_logger.LogInformation(s_source, $"Updating protection key ID for license (Entitlement ID: {entitlementId}) in subscription: {subscriptionId}");

                // entitlementId only shapes the log and error text. The request built by
                // UpdateProtectionKeyIdAsync carries just the subscription ID and the protection
                // key ID.
                return await m_retryPolicy.ExecuteAsync(
                    async () => await UpdateProtectionKeyIdAsync(subscriptionId, entitlementId, protectionKeyId),
                    "UpdateLicenseProtectionKeyId");
            }
            catch (ApiException apiException)
            {
                return HandleApiException<bool>(apiException, $"updating protection key ID for entitlement {entitlementId}");
            }
            catch (InvalidOperationException authException)
            {
                m_logger.LogError(s_source, $"Authentication error while updating protection key ID: {authException.Message}");
                return ServiceResult<bool>.AuthenticationError(authException.Message);
            }
            catch (HttpRequestException httpException)
            {
                return HandleNetworkException<bool>(httpException, "updating protection key ID");
            }
            catch (TaskCanceledException timeoutException)
            {
                m_logger.LogError(s_source, $"Request timeout while updating protection key ID: {timeoutException.Message}");
                return ServiceResult<bool>.NetworkError(ConfigurationResources.NetworkError_Timeout);
            }
            catch (Exception ex)
            {
                m_logger.LogError(s_source, $"Unexpected error updating protection key ID: {ex.Message}");
                return ServiceResult<bool>.UnexpectedError(ex.Message);
            }
        }

        /// <summary>
        /// Clears the cached subscription data.
        /// </summary>
        public void ClearCache()
        {
            // After this, GetSubscriptionDetails returns null for every ID until
            // GetUserSubscriptionsAsync succeeds again with a non-null list.
            m_cachedSubscriptions = null;
            m_logger.LogInformation(s_source, "Subscription cache cleared.");
        }

        /// <summary>
        /// Performs the complete subscription license activation workflow.
        /// </summary>
        /// <param name="subscription">The subscription to activate.</param>
        /// <param name="onProgress">Callback for progress updates.</param>
        /// <param name="onError">Callback for error handling.</param>
        /// <returns>A task that represents the asynchronous operation containing the activation result.</returns>
        public async Task<ServiceResult<string>> ActivateSubscriptionLicenseAsync(
            SubscriptionViewModel subscription,
            Action<string> onProgress,
            Action<string> onError)
        {
            try
            {
                // ProductName is read before anything else, so a null subscription throws here and
                // ends in the catch-all below as an unexpected error.
                m_logger.LogInformation(s_source, $"Starting complete activation workflow for '{subscription.ProductName}')");

                // Only the first license is considered. A null Licenses list, an empty list or a
                // null first entry all take the else branch, while a null Subscription property
                // throws and is caught below.
                var license = subscription.Subscription.Licenses?.FirstOrDefault();
                if (license != null)
                {
                    // First, request protection key from SubscriptionService
                    var protectionKeyResult = await GetProductKeyForActivation(subscription, license);
                    // There are three outcomes from the key step. Success with a key moves on to
                    // local activation. Success with a null or empty key is the cancel signal,
                    // because in GetProductKeyForActivation only the declined dialog returns
                    // success without a key. Any failure is handed back unchanged.
                    if (protectionKeyResult.IsSuccess && !string.IsNullOrEmpty(protectionKeyResult.Data))
                    {
                        // Then, perform local license activation
                        return await ActivateProductKeyOnLocalMachine(subscription.ProductName, protectionKeyResult.Data, onProgress, onError);
                    }
                    else if (protectionKeyResult.IsSuccess && string.IsNullOrEmpty(protectionKeyResult.Data))
                    {
                        // User cancelled the activation
                        m_logger.LogInformation(s_source, "Activation cancelled by user.");
                        // Success with null data tells the caller the user declined. Callers must
                        // look at Data as well as IsSuccess to see what happened.
                        return ServiceResult<string>.Success(null); 
                    }
                    else
                    {
                        // Protection key retrieval failed
                        return protectionKeyResult;
                    }
                }
                else
                {
                    var error = "Cannot activate license: no license available in subscription.";
                    m_logger.LogError(s_source, error);
                    // The caller receives only this shorter message. The longer text above goes to
                    // the log.
                    return ServiceResult<string>.UnexpectedError("No license available in subscription.");
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown by the key lookup, the confirmation dialog or the
                // license updater, and returns the raw message prefixed with "Unexpected error:".
                m_logger.LogError(s_source, $"Unexpected error during complete activation workflow: {ex.Message}");
                return ServiceResult<string>.UnexpectedError($"Unexpected error: {ex.Message}");
            }
        }

        /// <summary>
        /// Retrieves a URL that, when visited, allows the user to manage their subscription payment method.
        /// </summary>
        /// <param name="returnUrl">The URL the user will be returned to once action is completed.</param>
        /// <returns>A task containing the management URI, or an error result.</returns>
        public async Task<ServiceResult<string>> GetSubscriptionManagementUrl(string returnUrl)
        {
            // Declared outside the try so the checks after it can read it. This request does not
            // run through the retry policy, and every exception, including network and
            // authentication ones, becomes an unexpected error here.
            GetBillingPortalLinkResponse? response = null;
            try
            {
                var request = new GetBillingPortalLinkRequest()
                {
                    ReturnUrl = returnUrl,
                };

                // A new authenticated client per call, as in the other service methods.
                var httpClient = await m_clientFactory.CreateAuthenticatedClientAsync(m_authenticationStateManager);
                response = await httpClient.GetBillingPortalLinkAsync(request);
            }
            catch (Exception ex)
            {
                m_logger.LogError(s_source, $"Unexpected error retrieving subscription management URL: {ex.Message}");
                return ServiceResult<string>.UnexpectedError(ex.Message);
            }

            // A response with a null or empty Url counts as a failure even though the call itself
            // returned normally.
            if (response is null || string.IsNullOrEmpty(response.Url))
            {
                m_logger.LogError(s_source, "Failed to retrieve subscription management URL: response was null or empty.");
                return ServiceResult<string>.UnexpectedError("Failed to retrieve subscription management URL.");
            }

            m_logger.LogInformation(s_source, "Successfully retrieved subscription management URL.");
            return ServiceResult<string>.Success(response.Url);
        }

        /// <summary>
        /// Chooses where the product key comes from. The flag is true when the license has a
        /// protection key, known locally or reported by the service; the user must then confirm,
        /// and a new key is fetched by transfer. Otherwise the product key already on the license
        /// object is used. Example: ProtectionKeyId empty, the service reports none, ProductKey
        /// set: no dialog, success with that key.
        /// </summary>
        private async Task<ServiceResult<string>> GetProductKeyForActivation(SubscriptionViewModel subscription, LicenseDetailsItem license)
        {
            // Determine if this is a new license or an existing activation
            bool isNewLicenseInstall = await IsLicenseAlreadyActivatedElsewhereAsync(license);

            // If the license already has a protection key ID, then we need to:
            // - Confirm the user really wants to activate
            // - Transfer the license to this machine.
            if (isNewLicenseInstall)
            {
                // Built with the helper's logger. Only a true result from ShowDialog goes on to
                // the transfer; any other result is treated as a cancel.
                var confirmationViewModel = new SubscriptionActivationConfirmationViewModel(m_logger);

                if (confirmationViewModel.ShowDialog())
                {
                    m_logger.LogInformation(s_source, "License has existing ProtectionKeyId. Requesting License transfer to current machine.");
                    // Goes through the public transfer method, so it gets the retry policy and the
                    // exception mapping. Its worker returns success only with a non-empty product
                    // key.
                    var result = await RequestLicenseTransferToCurrentMachine(subscription);
                    if (result.IsSuccess)
                    {
                        m_logger.LogInformation(s_source, "Successfully retrieved product key from API for license transfer.");
                    }
                    else
                    {
                        m_logger.LogError(s_source, "Failed to retrieve product key from API: " + result.ErrorMessage);
                    }

                    return result;
                }
                else
                {
                    m_logger.LogInformation(s_source, "User cancelled license transfer confirmation dialog.");
                    // Null data on a success result is exactly what
                    // ActivateSubscriptionLicenseAsync reads as a user cancel.
                    return ServiceResult<string>.Success(null); // User cancelled
                }
            }
            else
            {
                // Use the ProductKey already fetched and cached from the GetUserSubscriptionsAsync
                var productKey = license.ProductKey;
                // No service call on this path. The key is whatever the license object passed in
                // already carries, and a null or empty key becomes an unexpected error.
                if (!string.IsNullOrEmpty(productKey))
                {
                    return ServiceResult<string>.Success(productKey);
                }

                var error = "Cannot activate license: product key is not available.";
                m_logger.LogError(s_source, error);
                return ServiceResult<string>.UnexpectedError("Product key is not available.");
            }
        }

        /// <summary>
        /// Returns true when a protection key ID is known for the license. A non-empty local
        /// ProtectionKeyId answers at once with no service call. Otherwise, if an entitlement ID
        /// exists, the service is asked once, outside the retry policy. Example: ProtectionKeyId
        /// empty and EntitlementId null: no lookup, result false.
        /// </summary>
        private async Task<bool> IsLicenseAlreadyActivatedElsewhereAsync(LicenseDetailsItem license)
        {
            bool isActivatedElsewhere = !string.IsNullOrEmpty(license.ProtectionKeyId);

            if (!isActivatedElsewhere)
            {
                if (license.EntitlementId.HasValue)
                {
                    try
                    {
                        ProtectionKeyRetrievalResponse? protectionKeyResponse = await GetProtectionKeyId(license.EntitlementId.Value);
                        if (!string.IsNullOrEmpty(protectionKeyResponse?.ProtectionKeyId))
                        {
                            // Side effect: the fetched ID is written back onto the license object,
                            // so a later check on the same object answers locally.
                            license.ProtectionKeyId = protectionKeyResponse.ProtectionKeyId;
                            m_logger.LogInformation(s_source, $"License entitlement {license.EntitlementId} has an existing protection key in EMS.");
                            isActivatedElsewhere = true;
                        }
                        else
                        {
                            m_logger.LogInformation(s_source, $"No protection key is currently set in EMS for entitlement {license.EntitlementId}.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed lookup is logged as a warning and swallowed, leaving the result
                        // false. Activation then goes on with the license's own product key rather
                        // than the transfer path.
                        m_logger.LogWarning(s_source, $"Unable to verify EMS activation status for entitlement {license.EntitlementId}: {ex.Message}");
                    }
                }
                else
                {
                    m_logger.LogInformation(s_source, "No protection key is set locally and entitlement ID is not available for EMS verification.");
                }
            }

            return isActivatedElsewhere;
        }

        private async Task<ServiceResult<string>> ActivateProductKeyOnLocalMachine(
            string productName,
            string productKey,
            Action<string> onProgress,
            Action<string> onError)
        {
            // Only the updater's result tuple decides the outcome here.
            var (success, errorMessage) = await ActivateLicenseOnLocalMachine(onProgress, onError, productKey);

            if (success)
            {
                m_logger.LogInformation(s_source, "Successfully activated license for '" + productName + "' on local machine.");
                // On success, the tuple's second element is handed to the caller as the result
                // data.
                return ServiceResult<string>.Success(errorMessage);
            }
            else
            {
                m_logger.LogError(s_source, "Failed to activate license for '" + productName + "' on local machine.");
                // On failure, the updater's message is dropped and the caller gets this fixed
                // text.
                return ServiceResult<string>.UnexpectedError("License activation failed.");
            }
        }

        private async Task<(bool success, string? errorMessage)> ActivateLicenseOnLocalMachine(
            Action<string> onProgress,
            Action<string> onError,
            string productKey)
        {
            // Perform the actual license activation using the license updater
            m_logger.LogInformation(s_source, "Activating license on local machine with product key.");

            // The updater receives the key, a delegate that calls ActivateProductAsync on the
            // activation object the updater supplies, with the updater's cancellation token, and
            // both callbacks. This class neither creates that object nor owns the token.
            return await m_licenseUpdater.UpdateLicenseAsync(
                productKey,
                (activation, cancellationToken) => activation.ActivateProductAsync(cancellationToken),
                onProgress,
                onError);
        }

        /// <summary>
        /// Releases the license of a subscription from the current machine so it can be activated elsewhere.
        /// </summary>
        /// <param name="subscription">The subscription whose license is deactivated.</param>
        /// <returns>A task containing the result of the deactivation.</returns>
        public async Task<ServiceResult<bool>> DeactivateLicenseFromCurrentMachineAsync(SubscriptionViewModel subscription)
        {
            try
            {
                // ActiveLicense is dereferenced in this log line before the retry policy runs. If
                // it is null, the resulting NullReferenceException falls through to the final
                // catch.
                m_logger.LogInformation(s_source, $"Deactivating license, Protection Key: " + subscription.ActiveLicense!.ProtectionKeyId + ") for subscription: " + subscription.ProductName);

                return await m_retryPolicy.ExecuteAsync(
                    async () => await DeactivateLicenseAsync(subscription),
                    "DeactivateLicenseFromCurrentMachine");
            }
            catch (ApiException apiException)
            {
                // ActiveEntitlementId appears only in the error text. The worker identifies the
                // subscription by its ID.
                return HandleApiException<bool>(apiException, $"deactivating license for entitlement {subscription.ActiveEntitlementId}");
            }
            catch (InvalidOperationException authException)
            {
                m_logger.LogError(s_source, $"Authentication error while deactivating license: {authException.Message}");
                return ServiceResult<bool>.AuthenticationError(authException.Message);
            }
            catch (HttpRequestException httpException)
            {
                return HandleNetworkException<bool>(httpException, "deactivating license");
            }
            catch (TaskCanceledException timeoutException)
            {
                m_logger.LogError(s_source, $"Request timeout while deactivating license: {timeoutException.Message}");
                return ServiceResult<bool>.NetworkError(ConfigurationResources.NetworkError_Timeout);
            }
            catch (LicensingException licEx)
            {
                m_logger.LogError(s_source, $"Licensing error while deactivating license: {licEx.Message} (Status: {licEx.Status})");
                // Only this method maps LicensingException. Its Status is turned into readable
                // text by StatusExtensions.ToErrorText for the returned message.
                return ServiceResult<bool>.UnexpectedError($"License deactivation failed: {StatusExtensions.ToErrorText(licEx.Status)}");
            }
            catch (Exception ex)
            {
                m_logger.LogError(s_source, $"Unexpected error deactivating license: {ex.Message}");
                return ServiceResult<bool>.UnexpectedError(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves the protection key ID recorded for an entitlement.
        /// </summary>
        /// <param name="entitlementId">The entitlement ID.</param>
        /// <returns>The protection key response.</returns>
        internal async Task<ProtectionKeyRetrievalResponse?> GetProtectionKeyId(int entitlementId)
        {
            // There is no try and no retry here, so exceptions reach the caller.
            // IsLicenseAlreadyActivatedElsewhereAsync, its caller in this class, catches and logs
            // them. Being internal, it can also be called from elsewhere in the assembly.
            var httpClient = await m_clientFactory.CreateAuthenticatedClientAsync(m_authenticationStateManager);
            var response = await httpClient.GetProtectionKeyIdAsync(entitlementId);
            return response;
        }

        private async Task<ServiceResult<bool>> UpdateProtectionKeyIdAsync(
            string subscriptionId,
            int entitlementId,
            string protectionKeyId)
        {
            // The request holds only these two IDs. The entitlement ID passed to this method is
            // not sent.
            var request = new ActivateProtectionKeyRequest()
            {
                ProtectionKeyId = protectionKeyId,
                SubscriptionId = subscriptionId,
            };
            var httpClient = await m_clientFactory.CreateAuthenticatedClientAsync(m_authenticationStateManager);
            await httpClient.ActivateProtectionKeyAsync(request);

            // Success is returned once the call completes without throwing. Any response content
            // is not read.
            return ServiceResult<bool>.Success(true);
        }

        /// <summary>
        /// Requests a license be transferred to the current machine.
        /// </summary>
        /// <param name="subscription">The subscription to transfer.</param>
        /// <returns>A task containing the result of the transfer operation.</returns>
        public async Task<ServiceResult<string>> RequestLicenseTransferToCurrentMachine(SubscriptionViewModel subscription)
        {
            try
            {
                m_logger.LogInformation(s_source, "Retrieving product key for " + subscription.ProductName);

                // Public, and also used by the activation flow after the user confirms. The
                // worker's outcome, or the mapped exception, is returned to the caller.
                return await m_retryPolicy.ExecuteAsync(
                    async () => await RequestActivationOnCurrentMachineAsync(subscription),
                    "RequestActivationOnCurrentMachine");
            }
            catch (ApiException apiException)
            {
                return HandleApiException<string>(apiException, "activating license for " + subscription.ProductName);
            }
            catch (InvalidOperationException authException)
            {
                m_logger.LogError(s_source, $"Authentication error while activating license: {authException.Message}");
                return ServiceResult<string>.AuthenticationError(authException.Message);
            }
            catch (HttpRequestException httpException)
            {
                return HandleNetworkException<string>(httpException, "activating license");
            }
            catch (TaskCanceledException timeoutException)
            {
                m_logger.LogError(s_source, $"Request timeout while activating license: {timeoutException.Message}");
                return ServiceResult<string>.NetworkError(ConfigurationResources.NetworkError_Timeout);
            }
            catch (Exception ex)
            {
                m_logger.LogError(s_source, $"Unexpected error activating license: {ex.Message}");
                return ServiceResult<string>.UnexpectedError(ex.Message);
            }
        }

        private async Task<ServiceResult<string>> RequestActivationOnCurrentMachineAsync(SubscriptionViewModel subscription)
        {
            // The null-forgiving operator suppresses only the compiler warning. A null
            // Subscription still throws NullReferenceException, which the caller maps to an
            // unexpected error.
            var request = new TransferProductKeyRequest()
            {
                SubscriptionId = subscription.Subscription!.Id,
            };

            var httpClient = await m_clientFactory.CreateAuthenticatedClientAsync(m_authenticationStateManager);
            var response = await httpClient.TransferProductKeyAsync(request);

            // A null response and an empty key are separate failures with different messages. Both
            // are unexpected errors, not network errors.
            if (response is not null)
            {
                if (!string.IsNullOrEmpty(response.ProductKey))
                {
                    m_logger.LogInformation(s_source, "Retrieved product key for " + subscription.ProductName + ".");
                    return ServiceResult<string>.Success(response.ProductKey);
                }
                else
                {
                    m_logger.LogError(s_source, "Product key transfer response contained empty product key for " + subscription.ProductName + ".");
                    return ServiceResult<string>.UnexpectedError("Product key transfer failed: empty product key received.");
                }
            }
            else
            {
                m_logger.LogError(s_source, "Product key transfer response was null for " + subscription.ProductName + ".");
                return ServiceResult<string>.UnexpectedError("Product key transfer failed: no response from server.");
            }
        }

        private async Task<ServiceResult<bool>> DeactivateLicenseAsync(SubscriptionViewModel subscription)
        {
            var request = new TransferProductKeyRequest()
            {
                SubscriptionId = subscription.Subscription!.Id,
            };

            var httpClient = await m_clientFactory.CreateAuthenticatedClientAsync(m_authenticationStateManager);
            // Sends the same TransferProductKeyRequest through TransferProductKeyAsync as the
            // transfer path. Any non-null response counts as a successful deactivation, and its
            // content is not examined.
            var response = await httpClient.TransferProductKeyAsync(request);

            if (response is not null)
            {
                m_logger.LogInformation(s_source, "Successfully deactivated license for " + subscription.ProductName + ". License can now be activated elsewhere.");
                return ServiceResult<bool>.Success(true);
            }
            else
            {
                m_logger.LogError(s_source, "License deactivation response was null for " + subscription.ProductName + ".");
                return ServiceResult<bool>.UnexpectedError("License deactivation failed: no response from server.");
            }
        }

        private async Task<ServiceResult<SubscriptionDetailsResponse>> GetSubscriptionsAsync()
        {
            var httpClient = await m_clientFactory.CreateAuthenticatedClientAsync(m_authenticationStateManager);
            var response = await httpClient.GetSubscriptionDetailsAsync();

            // Only a response with a non-null Subscriptions list is cached. Example: the list
            // holds 3 items: the log shows 3, the cache is replaced, and success is returned.
            if (response?.Subscriptions != null)
            {
                m_logger.LogInformation(s_source, $"Successfully retrieved {response.Subscriptions.Count} subscription(s).");
                CacheSubscriptions(response);
                return ServiceResult<SubscriptionDetailsResponse>.Success(response);
            }

            m_logger.LogWarning(s_source, "Subscription details response was null or contained no subscriptions.");
            // A null response, or one with a null list, still returns success and leaves the cache
            // unchanged. Data may then be null, so callers must check it before use.
            return ServiceResult<SubscriptionDetailsResponse>.Success(response!);
        }

        private async Task<ServiceResult<bool>> CheckBillingIssuesAsync()
        {
            var httpClient = await m_clientFactory.CreateAuthenticatedClientAsync(m_authenticationStateManager);
            var response = await httpClient.CheckForBillingIssuesAsync();
            // A null response is read as "no issues" instead of as a failure.
            var hasIssues = response?.HasIssues ?? false;

            m_logger.LogInformation(s_source, $"Billing issues check completed. Has issues: {hasIssues}");
            return ServiceResult<bool>.Success(hasIssues);
        }

        /// <summary>
        /// Authentication is tested first, so an exception flagged as both authentication and
        /// transient is reported as an authentication error. The raw message and status code go
        /// only to the log.
        /// </summary>
        private ServiceResult<T> HandleApiException<T>(ApiException apiException, string operation)
        {
            m_logger.LogError(s_source, $"API error while {operation}: {apiException.Message} (Status: {apiException.StatusCode})");

            if (apiException.IsAuthenticationError)
            {
                return ServiceResult<T>.AuthenticationError(apiException.UserFriendlyMessage);
            }
            else if (apiException.IsTransient)
            {
                return ServiceResult<T>.NetworkError(apiException.UserFriendlyMessage);
            }
            else
            {
                return ServiceResult<T>.UnexpectedError(apiException.UserFriendlyMessage);
            }
        }

        private ServiceResult<T> HandleNetworkException<T>(HttpRequestException httpException, string operation)
        {
            // General text used when the inner exception is not a WebException.
            var userMessage = ConfigurationResources.NetworkError_General;
            
            // Only a WebException that is the direct inner exception gets a status-specific
            // message. Deeper nesting and other inner types keep the general text.
            if (httpException.InnerException is WebException webException)
            {
                userMessage = GetUserFriendlyWebExceptionMessage(webException);
                m_logger.LogError(s_source, $"Network error while {operation}: {userMessage} (WebException: {webException.Status})");
            }
            else
            {
                m_logger.LogError(s_source, $"Network error while {operation}: {httpException.Message}");
            }
            
            return ServiceResult<T>.NetworkError(userMessage);
        }

        private string GetUserFriendlyWebExceptionMessage(WebException webException)
        {
            // Six statuses map to their own resource strings. The four listed with default, and
            // every other status, fall through to NetworkError_Default, with the exception's
            // message filled into {0}. Example: TrustFailure gives NetworkError_TrustFailure;
            // ProtocolError gives the default text with the message.
            switch (webException.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                    return ConfigurationResources.NetworkError_ConnectFailure;

                case WebExceptionStatus.NameResolutionFailure:
                    return ConfigurationResources.NetworkError_NameResolutionFailure;

                case WebExceptionStatus.Timeout:
                    return ConfigurationResources.NetworkError_Timeout;

                case WebExceptionStatus.SendFailure:
                    return ConfigurationResources.NetworkError_SendFailure;

                case WebExceptionStatus.ReceiveFailure:
                    return ConfigurationResources.NetworkError_ReceiveFailure;

                case WebExceptionStatus.TrustFailure:
                    return ConfigurationResources.NetworkError_TrustFailure;

                case WebExceptionStatus.PipelineFailure:
                case WebExceptionStatus.RequestCanceled:
                case WebExceptionStatus.ProtocolError:
                case WebExceptionStatus.ConnectionClosed:
                default:
                    return string.Format(ConfigurationResources.NetworkError_Default, webException.Message);
            }
        }

        private void CacheSubscriptions(SubscriptionDetailsResponse subscriptionDetails)
        {
            // Replaces the whole cache by reference. Entries from an earlier fetch are not merged
            // in.
            m_cachedSubscriptions = subscriptionDetails;
            m_logger.LogInformation(s_source, "Subscription details cached successfully.");
        }

        /// <summary>
        /// Processes migration login for a subscription, bringing any pending migration changes up to date.
        /// </summary>
        /// <param name="subscriptionId">The subscription ID.</param>
        /// <returns>A task that represents the asynchronous operation containing the migration login result.</returns>
        public async Task<ServiceResult<ProcessMigrationLoginResponse>> ProcessMigrationLoginAsync(string subscriptionId)
        {
            m_logger.LogInformation(s_source, "Processing migration login for subscription: " + subscriptionId);

            try
            {
                // In this method, each catch logs a warning first. The Handle helpers then log an
                // error as well, so API and network failures are logged twice.
                var result = await m_retryPolicy.ExecuteAsync(
                    async () => await ProcessMigrationLoginInternalAsync(subscriptionId),
                    "ProcessMigrationLogin");

                if (result.IsSuccess)
                {
                    // The count is logged as 0 when Data is null.
                    m_logger.LogInformation(s_source, $"Migration login processed for subscription {subscriptionId}. Queued updates processed: {result.Data?.QueuedUpdatesProcessed ?? 0}");
                }

                return result;
            }
            catch (ApiException apiException)
            {
                m_logger.LogWarning(s_source, $"API error during migration login for subscription {subscriptionId}: {apiException.Message}");
                return HandleApiException<ProcessMigrationLoginResponse>(apiException, $"processing migration login for subscription {subscriptionId}");
            }
            catch (InvalidOperationException authException)
            {
                m_logger.LogWarning(s_source, $"Authentication error during migration login for subscription {subscriptionId}: {authException.Message}");
                return ServiceResult<ProcessMigrationLoginResponse>.AuthenticationError(authException.Message);
            }
            catch (HttpRequestException httpException)
            {
                m_logger.LogWarning(s_source, $"Network error during migration login for subscription {subscriptionId}: {httpException.Message}");
                return HandleNetworkException<ProcessMigrationLoginResponse>(httpException, $"processing migration login for subscription {subscriptionId}");
            }
            catch (TaskCanceledException timeoutException)
            {
                m_logger.LogWarning(s_source, $"Request timeout during migration login for subscription {subscriptionId}: {timeoutException.Message}");
                return ServiceResult<ProcessMigrationLoginResponse>.NetworkError(ConfigurationResources.NetworkError_Timeout);
            }
            catch (Exception ex)
            {
                m_logger.LogWarning(s_source, $"Unexpected error during migration login for subscription {subscriptionId}: {ex.Message}");
                return ServiceResult<ProcessMigrationLoginResponse>.UnexpectedError(ex.Message);
            }
        }

        private async Task<ServiceResult<ProcessMigrationLoginResponse>> ProcessMigrationLoginInternalAsync(string subscriptionId)
        {
            var request = new ProcessMigrationLoginRequest()
            {
                SubscriptionId = subscriptionId,
            };

            var httpClient = await m_clientFactory.CreateAuthenticatedClientAsync(m_authenticationStateManager);
            var response = await httpClient.ProcessMigrationLoginAsync(request);

            // Any non-null response counts as success, and its content is passed through
            // unchecked.
            if (response is not null)
            {
                return ServiceResult<ProcessMigrationLoginResponse>.Success(response);
            }
            else
            {
                m_logger.LogWarning(s_source, "Migration login response was null for subscription " + subscriptionId + ".");
                return ServiceResult<ProcessMigrationLoginResponse>.UnexpectedError("Migration login failed: no response from server.");
            }
        }
    }
}
