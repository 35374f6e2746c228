// Stand-in for the Windows Azure Pack service management contracts (Microsoft.WindowsAzure.Server.Management):
// plans, add-ons, subscriptions, users, quotas and resource providers, as plain data classes.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;

namespace Microsoft.WindowsAzure.Server.Management
{
    public enum PlanState { Private = 0, Enabled = 1, Public = 1, Decommissioned = 2 }
    public enum QuotaConfigurationState { NotConfigured = 0, Configured = 1 }
    public enum QuotaSyncState { InSync = 0, Syncing = 1, OutOfSync = 2 }
    public enum SubscriptionState { Active = 0, Enabled = 0, Suspended = 1, Disabled = 1, Deleted = 2 }
    public enum SubscriptionLifecycleState { Provisioned = 0, Provisioning = 1, Deprovisioning = 2, Deprovisioned = 3, OutOfSync = 4 }
    public enum UserState { Active = 0, Enabled = 0, Suspended = 1, Deleted = 2 }

    [DataContract]
    public class ServiceQuotaSetting
    {
        [DataMember] public string Key { get; set; }
        [DataMember] public string Value { get; set; }
        /// <summary>The setting's name, as quota validators read it: the Key.</summary>
        public string QuotaName { get { return Key; } set { Key = value; } }
    }

    [DataContract]
    public class ServiceQuota
    {
        public ServiceQuota() { Settings = new List<ServiceQuotaSetting>(); }
        [DataMember] public string ServiceName { get; set; }
        [DataMember] public string ServiceInstanceId { get; set; }
        [DataMember] public string ServiceDisplayName { get; set; }
        [DataMember] public IList<ServiceQuotaSetting> Settings { get; set; }
    }

    [DataContract]
    public class Plan
    {
        public Plan() { ServiceQuotas = new List<ServiceQuota>(); AddOns = new List<PlanAddOn>(); }
        [DataMember] public string Id { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public PlanState State { get; set; }
        [DataMember] public string InvitationCode { get; set; }
        [DataMember] public int SubscriptionCount { get; set; }
        [DataMember] public int MaxSubscriptionsPerAccount { get; set; }
        [DataMember] public QuotaConfigurationState ConfigState { get; set; }
        [DataMember] public QuotaSyncState QuotaSyncState { get; set; }
        [DataMember] public IList<ServiceQuota> ServiceQuotas { get; set; }
        [DataMember] public IList<PlanAddOn> AddOns { get; set; }
    }

    [DataContract]
    public class PlanAddOn
    {
        public PlanAddOn() { ServiceQuotas = new List<ServiceQuota>(); }
        [DataMember] public string Id { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public PlanState State { get; set; }
        [DataMember] public int MaxOccurrencesPerPlan { get; set; }
        [DataMember] public QuotaConfigurationState ConfigState { get; set; }
        [DataMember] public QuotaSyncState QuotaSyncState { get; set; }
        [DataMember] public IList<ServiceQuota> ServiceQuotas { get; set; }
    }

    [DataContract]
    public class PlanAddOnReference
    {
        [DataMember] public string AddOnId { get; set; }
        [DataMember] public string AddOnInstanceId { get; set; }
        [DataMember] public DateTime? AcquisitionTime { get; set; }
    }

    [DataContract]
    public class SubscriptionService
    {
        public SubscriptionService() { BaseQuotaSettings = new List<ServiceQuotaSetting>(); }
        [DataMember] public string Type { get; set; }
        [DataMember] public string InstanceId { get; set; }
        [DataMember] public QuotaSyncState QuotaSyncState { get; set; }
        [DataMember] public IList<ServiceQuotaSetting> BaseQuotaSettings { get; set; }
    }

    [DataContract]
    public class ServiceUsageSummary
    {
        public ServiceUsageSummary() { Usages = new List<Usage>(); }
        [DataMember] public string ServiceName { get; set; }
        [DataMember] public string ServiceDisplayName { get; set; }
        [DataMember] public bool RetrievedSuccessfully { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
        [DataMember] public IList<Usage> Usages { get; set; }
    }

    [DataContract]
    public class Subscription
    {
        public Subscription() { Services = new List<SubscriptionService>(); AddOnReferences = new List<PlanAddOnReference>(); CoAdminNames = new List<string>(); }
        [DataMember] public string SubscriptionID { get; set; }
        [DataMember] public string SubscriptionName { get; set; }
        [DataMember] public string PlanId { get; set; }
        [DataMember] public string AccountAdminLiveEmailId { get; set; }
        [DataMember] public string ServiceAdminLiveEmailId { get; set; }
        [DataMember] public SubscriptionState State { get; set; }
        [DataMember] public SubscriptionLifecycleState LifecycleState { get; set; }
        [DataMember] public QuotaSyncState QuotaSyncState { get; set; }
        [DataMember] public DateTime Created { get; set; }
        [DataMember] public IList<string> CoAdminNames { get; set; }
        [DataMember] public IList<SubscriptionService> Services { get; set; }
        [DataMember] public IList<PlanAddOnReference> AddOnReferences { get; set; }
    }

    [DataContract]
    public class User
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public UserState State { get; set; }
        [DataMember] public DateTime CreatedTime { get; set; }
        [DataMember] public IList<string> SubscriptionIds { get; set; }
    }

    [DataContract]
    public class Usage
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string GroupDisplayName { get; set; }
        [DataMember] public string UnitDisplayName { get; set; }
        [DataMember] public double CurrentValue { get; set; }
        [DataMember] public double Limit { get; set; }
        [DataMember] public string Unit { get; set; }
    }

    /// <summary>An error answer of the service management API.</summary>
    public class ManagementClientException : Exception
    {
        public ManagementClientException(HttpStatusCode statusCode, string message) : base(message) { StatusCode = statusCode; }
        public HttpStatusCode StatusCode { get; private set; }
    }
}
