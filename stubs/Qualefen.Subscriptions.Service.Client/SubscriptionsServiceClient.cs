// Stand-in for the client of the subscription service, whose library and server cannot be had.
// It sends nothing: the signed-in user has no subscription, and every request that would issue,
// move, activate or record a licence is refused.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Qualefen.Subscriptions.Service.Client
{
    public interface ISubscriptionsServiceClient
    {
        Task<SubscriptionDetailsResponse> GetSubscriptionDetailsAsync();
        Task<BillingIssuesResponse> CheckForBillingIssuesAsync();
        Task<ProtectionKeyRetrievalResponse> GetProtectionKeyIdAsync(int entitlementId);
        Task ActivateProtectionKeyAsync(ActivateProtectionKeyRequest request);
        Task<TransferProductKeyResponse> TransferProductKeyAsync(TransferProductKeyRequest request);
        Task<GetBillingPortalLinkResponse> GetBillingPortalLinkAsync(GetBillingPortalLinkRequest request);
        Task<ProcessMigrationLoginResponse> ProcessMigrationLoginAsync(ProcessMigrationLoginRequest request);
        Task UploadC2VAsync(UploadC2VRequest request);
    }

    public class SubscriptionsServiceClient : ISubscriptionsServiceClient
    {
        public SubscriptionsServiceClient(HttpClient httpClient)
        {
        }

        /// <summary>
        /// Answers at once with an empty Subscriptions list, never null, so callers find no
        /// subscription rather than an error.
        /// </summary>
        public Task<SubscriptionDetailsResponse> GetSubscriptionDetailsAsync() =>
            Task.FromResult(new SubscriptionDetailsResponse { Subscriptions = new List<SubscriptionDetailsItem>() });

        public Task<BillingIssuesResponse> CheckForBillingIssuesAsync() => Refuse<BillingIssuesResponse>();

        public Task<ProtectionKeyRetrievalResponse> GetProtectionKeyIdAsync(int entitlementId) => Refuse<ProtectionKeyRetrievalResponse>();

        public Task ActivateProtectionKeyAsync(ActivateProtectionKeyRequest request) => Refuse<object>();

        public Task<TransferProductKeyResponse> TransferProductKeyAsync(TransferProductKeyRequest request) => Refuse<TransferProductKeyResponse>();

        public Task<GetBillingPortalLinkResponse> GetBillingPortalLinkAsync(GetBillingPortalLinkRequest request) => Refuse<GetBillingPortalLinkResponse>();

        public Task<ProcessMigrationLoginResponse> ProcessMigrationLoginAsync(ProcessMigrationLoginRequest request) => Refuse<ProcessMigrationLoginResponse>();

        public Task UploadC2VAsync(UploadC2VRequest request) => Refuse<object>();

        /// <summary>
        /// Returns a task already faulted with InvalidOperationException: the call itself does not
        /// throw, but awaiting it does, and the generic task also serves the members that return a
        /// plain Task.
        /// </summary>
        static Task<T> Refuse<T>()
        {
            var refusal = new TaskCompletionSource<T>();
            refusal.SetException(new InvalidOperationException("The subscription service refused the request."));
            return refusal.Task;
        }
    }

    public class SubscriptionDetailsResponse
    {
        public List<SubscriptionDetailsItem> Subscriptions { get; set; }
    }

    public class SubscriptionDetailsItem
    {
        public string Id { get; set; }
        public string ProductName { get; set; }
        public string Status { get; set; }
        public bool? AutoRenew { get; set; }
        public System.DateTimeOffset? ExpiryDate { get; set; }
        public List<LicenseDetailsItem> Licenses { get; set; }
    }

    public class LicenseDetailsItem
    {
        public int? EntitlementId { get; set; }
        public string ProtectionKeyId { get; set; }
        public string ProductKey { get; set; }
    }

    public class BillingIssuesResponse
    {
        public bool HasIssues { get; set; }
    }

    public class ProtectionKeyRetrievalResponse
    {
        public string ProtectionKeyId { get; set; }
    }

    public class ActivateProtectionKeyRequest
    {
        public string ProtectionKeyId { get; set; }
        public string SubscriptionId { get; set; }
    }

    public class TransferProductKeyRequest
    {
        public string SubscriptionId { get; set; }
    }

    public class TransferProductKeyResponse
    {
        public string ProductKey { get; set; }
    }

    public class GetBillingPortalLinkRequest
    {
        public string ReturnUrl { get; set; }
    }

    public class GetBillingPortalLinkResponse
    {
        public string Url { get; set; }
    }

    public class ProcessMigrationLoginRequest
    {
        public string SubscriptionId { get; set; }
    }

    public class ProcessMigrationLoginResponse
    {
        public int? QueuedUpdatesProcessed { get; set; }
    }

    public class UploadC2VRequest
    {
        public string C2V { get; set; }
    }
}
