// Stand-in for the Windows Azure Pack admin API contracts (Microsoft.WindowsAzure.Server.AdminManagement):
// admin subscriptions, provisioning info, plan lists and resource-provider registrations, as plain data classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.WindowsAzure.Server.Management;

namespace Microsoft.WindowsAzure.Server.AdminManagement
{
    public enum NotificationState { New = 0, Suspended = 1 }
    public enum AuthenticationMode { None = 0, Basic = 1, Windows = 2 }

    [DataContract]
    public class AdminSubscription : Subscription
    {
        [DataMember] public string AccountAdminLivePuid { get; set; }
        [DataMember] public string ServiceAdminLivePuid { get; set; }
        [DataMember] public string FriendlyName { get; set; }
        [DataMember] public string OfferFriendlyName { get; set; }
        // The add-ons the subscription holds, from the store's add-ons
        public IList<PlanAddOn> AddOns { get { return AddOnReferences.Where(r => WapStore.AddOns.ContainsKey(r.AddOnId)).Select(r => WapStore.AddOns[r.AddOnId]).ToList(); } }
    }

    [DataContract]
    public class AzureProvisioningInfo
    {
        [DataMember] public Guid SubscriptionId { get; set; }
        [DataMember] public string FriendlyName { get; set; }
        [DataMember] public string PlanId { get; set; }
        [DataMember] public string AccountAdminLiveEmailId { get; set; }
        [DataMember] public string AccountAdminLivePuid { get; set; }
        [DataMember] public string ServiceAdminLiveEmailId { get; set; }
        [DataMember] public string ServiceAdminLivePuid { get; set; }
    }

    public class PlanList : List<Plan>
    {
        public PlanList() { }
        public PlanList(IEnumerable<Plan> plans) : base(plans) { }
    }

    public class PlanAddOnList : List<PlanAddOn>
    {
        public PlanAddOnList() { }
        public PlanAddOnList(IEnumerable<PlanAddOn> addOns) : base(addOns) { }
    }

    [DataContract]
    public class ResourceProviderEndpoint
    {
        public ResourceProviderEndpoint() { }
        public ResourceProviderEndpoint(string forwardingAddress) { ForwardingAddress = new Uri(forwardingAddress); }
        [DataMember] public Uri ForwardingAddress { get; set; }
        [DataMember] public AuthenticationMode AuthenticationMode { get; set; }
        [DataMember] public string AuthenticationUsername { get; set; }
        [DataMember] public string AuthenticationPassword { get; set; }
    }

    [DataContract] public class AdminEndpoint : ResourceProviderEndpoint { public AdminEndpoint() { } public AdminEndpoint(string a) : base(a) { } }
    [DataContract] public class NotificationEndpoint : ResourceProviderEndpoint { public NotificationEndpoint() { } public NotificationEndpoint(string a) : base(a) { } }
    [DataContract] public class UsageEndpoint : ResourceProviderEndpoint { public UsageEndpoint() { } public UsageEndpoint(string a) : base(a) { } }

    [DataContract]
    public class TenantEndpoint : ResourceProviderEndpoint
    {
        public TenantEndpoint() { }
        public TenantEndpoint(string a) : base(a) { }
        [DataMember] public string SourceUriTemplate { get; set; }
        [DataMember] public string TargetUriTemplate { get; set; }
    }

    [DataContract]
    public class ResourceProvider
    {
        public ResourceProvider() { }
        public ResourceProvider(string name, string displayName, string description) { Name = name; DisplayName = displayName; Description = description; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string InstanceId { get; set; }
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public bool PassThroughEnabled { get; set; }
        [DataMember] public bool AllowAnonymousAccess { get; set; }
        [DataMember] public int MaxQuotaUpdateBatchSize { get; set; }
        [DataMember] public TimeSpan SubscriptionStatusPollingInterval { get; set; }
        [DataMember] public AdminEndpoint AdminEndpoint { get; set; }
        [DataMember] public TenantEndpoint TenantEndpoint { get; set; }
        [DataMember] public NotificationEndpoint NotificationEndpoint { get; set; }
        [DataMember] public UsageEndpoint UsageEndpoint { get; set; }
    }

    [DataContract]
    public class ResourceProviderReference
    {
        [DataMember] public string ServiceName { get; set; }
        [DataMember] public string ServiceInstanceId { get; set; }
    }

    public class ResourceProviderVerificationTest
    {
        public Uri TestUri { get; set; }
        public bool IsAdmin { get; set; }
    }

    public class ResourceProviderVerificationTestList : List<ResourceProviderVerificationTest> { }

    public class ResourceProviderVerificationTestResult
    {
        public Uri TestUri { get; set; }
        public bool Succeeded { get; set; }
        public string Message { get; set; }
        public System.Net.HttpStatusCode ResponseStatusCode { get; set; }
    }

    public class ResourceProviderVerificationResult
    {
        public ResourceProviderVerificationResult() { DetailedResults = new List<ResourceProviderVerificationTestResult>(); }
        public bool HasFailures { get; set; }
        public List<ResourceProviderVerificationTestResult> DetailedResults { get; set; }
    }
}
