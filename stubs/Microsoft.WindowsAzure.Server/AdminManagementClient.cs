// Stand-in for the Windows Azure Pack admin API client (Microsoft.WindowsAzure.Server.AdminManagement.AdminManagementClient).
// No WAP service management API can be had here: the client answers from WapStore, the store stand-in that keeps
// the plans, add-ons, users, subscriptions and resource providers that calls (or a test's setup) put there.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Management.Models;
using Microsoft.WindowsAzure.Server.Management;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.Server.AdminManagement
{
    public class AdminManagementClient : IDisposable
    {
        /// <summary>
        /// In this stub, baseEndpoint and handler are only stored and never used to send a request.
        /// The real client sends each call over HTTP through handler to the admin API at
        /// baseEndpoint.
        /// </summary>
        public AdminManagementClient(Uri baseEndpoint, HttpMessageHandler handler)
        {
            BaseEndpoint = baseEndpoint;
            Handler = handler;
        }

        public Uri BaseEndpoint { get; private set; }
        public HttpMessageHandler Handler { get; private set; }

        // Plans and add-ons
        public Task<Plan> CreatePlanAsync(Plan plan)
        {
            return WapStore.Answer(() =>
            {
                if (string.IsNullOrEmpty(plan.Id)) plan.Id = Guid.NewGuid().ToString("N");
                return WapStore.Plans[plan.Id] = plan;
            }, true);
        }

        public Task<Plan> GetPlanAsync(string planId) { return WapStore.Answer(() => WapStore.Find(WapStore.Plans, planId, "Plan")); }

        /// <summary>All plans, private ones too; callers pick by State.</summary>
        public Task<PlanList> ListPlansAsync(bool includeDetails)
        {
            return WapStore.Answer(() => new PlanList(WapStore.Plans.Values));
        }

        public Task<PlanAddOn> CreateAddOnAsync(PlanAddOn addOn)
        {
            return WapStore.Answer(() =>
            {
                if (string.IsNullOrEmpty(addOn.Id)) addOn.Id = Guid.NewGuid().ToString("N");
                return WapStore.AddOns[addOn.Id] = addOn;
            }, true);
        }

        public Task<PlanAddOn> GetAddOnAsync(string addOnId) { return WapStore.Answer(() => WapStore.Find(WapStore.AddOns, addOnId, "Add-on")); }

        /// <summary>All add-ons, private ones too; callers pick by State.</summary>
        public Task<PlanAddOnList> ListAddOnsAsync(bool includeDetails)
        {
            return WapStore.Answer(() => new PlanAddOnList(WapStore.AddOns.Values));
        }

        // Users
        public Task<User> GetUserAsync(string userName) { return WapStore.Answer(() => WapStore.Find(WapStore.Users, userName, "User")); }

        public Task<User> CreateUserAsync(User user)
        {
            return WapStore.Answer(() =>
            {
                if (WapStore.Users.ContainsKey(user.Name))
                    throw new ManagementClientException(HttpStatusCode.Conflict, "User '" + user.Name + "' already exists.");
                user.CreatedTime = DateTime.UtcNow;
                return WapStore.Users[user.Name] = user;
            }, true);
        }

        public Task<QueryResult<User>> ListUsersAsync(Query query)
        {
            return WapStore.Answer(() => WapStore.Page(WapStore.Users.Values, query, u => new[] { u.Name, u.Email }));
        }

        // Subscriptions
        public Task<AdminSubscription> ProvisionSubscriptionAsync(AzureProvisioningInfo info)
        {
            return WapStore.Answer(() =>
            {
                var plan = WapStore.Find(WapStore.Plans, info.PlanId, "Plan");
                var id = (info.SubscriptionId == Guid.Empty ? Guid.NewGuid() : info.SubscriptionId).ToString();
                var sub = new AdminSubscription
                {
                    SubscriptionID = id,
                    SubscriptionName = info.FriendlyName ?? plan.DisplayName,
                    FriendlyName = info.FriendlyName,
                    OfferFriendlyName = plan.DisplayName,
                    PlanId = plan.Id,
                    AccountAdminLiveEmailId = info.AccountAdminLiveEmailId,
                    AccountAdminLivePuid = info.AccountAdminLivePuid,
                    ServiceAdminLiveEmailId = info.ServiceAdminLiveEmailId,
                    ServiceAdminLivePuid = info.ServiceAdminLivePuid,
                    State = SubscriptionState.Active,
                    LifecycleState = SubscriptionLifecycleState.Provisioned,
                    Created = DateTime.UtcNow,
                    Services = plan.ServiceQuotas.Select(q => new SubscriptionService
                    {
                        Type = q.ServiceName,
                        InstanceId = q.ServiceInstanceId,
                        BaseQuotaSettings = q.Settings.Select(s => new ServiceQuotaSetting { Key = s.Key, Value = s.Value }).ToList()
                    }).ToList()
                };
                plan.SubscriptionCount++;
                return WapStore.Subscriptions[id] = sub;
            }, true);
        }

        public Task<AdminSubscription> GetSubscriptionAsync(string subscriptionId)
        {
            return WapStore.Answer(() => WapStore.Find(WapStore.Subscriptions, subscriptionId, "Subscription"));
        }

        // WAP re-applies the subscription's quotas to its services; here they are in sync at once.
        public Task<AdminSubscription> SyncSubscriptionAsync(string subscriptionId)
        {
            return WapStore.Answer(() =>
            {
                var sub = WapStore.Find(WapStore.Subscriptions, subscriptionId, "Subscription");
                sub.QuotaSyncState = QuotaSyncState.InSync;
                return sub;
            }, true);
        }

        public Task<QueryResult<AdminSubscription>> ListSubscriptionsAsync(Query query)
        {
            return WapStore.Answer(() => WapStore.Page(WapStore.Subscriptions.Values, query,
                s => new[] { s.SubscriptionID, s.SubscriptionName, s.AccountAdminLiveEmailId, s.PlanId }));
        }

        public Task<AdminSubscription> EnableSubscriptionAsync(string subscriptionId) { return SetState(subscriptionId, SubscriptionState.Active); }

        public Task<AdminSubscription> DisableSubscriptionAsync(string subscriptionId) { return SetState(subscriptionId, SubscriptionState.Suspended); }

        public Task<AdminSubscription> DeprovisionSubscriptionAsync(string subscriptionId, bool deleteResources)
        {
            return WapStore.Answer(() =>
            {
                var sub = WapStore.Find(WapStore.Subscriptions, subscriptionId, "Subscription");
                WapStore.Subscriptions.Remove(subscriptionId);
                sub.State = SubscriptionState.Deleted;
                sub.LifecycleState = SubscriptionLifecycleState.Deprovisioned;
                return sub;
            }, true);
        }

        public Task<PlanAddOnReference> SubscribeToAddOn(string subscriptionId, PlanAddOnReference addOnReference)
        {
            return WapStore.Answer(() =>
            {
                var sub = WapStore.Find(WapStore.Subscriptions, subscriptionId, "Subscription");
                WapStore.Find(WapStore.AddOns, addOnReference.AddOnId, "Add-on");
                var added = new PlanAddOnReference { AddOnId = addOnReference.AddOnId, AddOnInstanceId = Guid.NewGuid().ToString(), AcquisitionTime = DateTime.UtcNow };
                sub.AddOnReferences.Add(added);
                WapStore.AddOnEvents.Add(JObject.FromObject(new
                {
                    Method = "POST",
                    EntityParentId = subscriptionId,
                    NotificationEventTimeCreated = added.AcquisitionTime,
                    EventId = WapStore.AddOnEvents.Count + 1,
                    Entity = new { added.AddOnId, added.AddOnInstanceId, AcquisitionTime = added.AcquisitionTime.Value.ToString("o") }
                }));
                return added;
            }, true);
        }

        /// <summary>Usage of each service of the subscription against its quota settings (see WapStore.UsagesFor).</summary>
        public Task<List<ServiceUsageSummary>> ListUsageSummariesAsync(string subscriptionId)
        {
            return WapStore.Answer(() => WapStore.Find(WapStore.Subscriptions, subscriptionId, "Subscription").Services
                .Select(s => new ServiceUsageSummary
                {
                    ServiceName = s.Type,
                    ServiceDisplayName = s.Type,
                    RetrievedSuccessfully = true,
                    Usages = WapStore.UsagesFor(subscriptionId, s.Type)
                }).ToList());
        }

        // Resource providers
        public Task<List<ResourceProvider>> ListResourceProvidersAsync(bool includeHidden)
        {
            return WapStore.Answer(() => WapStore.ResourceProviders.Values.ToList());
        }

        public Task<ResourceProvider> GetResourceProviderAsync(string name, string instanceId)
        {
            return WapStore.Answer(() =>
            {
                var rp = WapStore.ResourceProviders.Values.FirstOrDefault(r => r.Name == name
                    && (instanceId == Guid.Empty.ToString() || r.InstanceId == instanceId));
                if (rp == null) throw new ManagementClientException(HttpStatusCode.NotFound, "Resource provider '" + name + "' not found.");
                return rp;
            });
        }

        public Task<ResourceProvider> CreateResourceProviderAsync(ResourceProvider rp)
        {
            return WapStore.Answer(() =>
            {
                if (WapStore.ResourceProviders.Values.Any(r => r.Name == rp.Name))
                    throw new ManagementClientException(HttpStatusCode.Conflict, "Resource provider '" + rp.Name + "' already exists.");
                rp.InstanceId = Guid.NewGuid().ToString();
                return WapStore.ResourceProviders[rp.InstanceId] = rp;
            }, true);
        }

        public Task<ResourceProvider> UpdateResourceProviderAsync(string name, string instanceId, ResourceProvider rp, bool canUpdateReservedDomain)
        {
            return WapStore.Answer(() =>
            {
                WapStore.Find(WapStore.ResourceProviders, instanceId, "Resource provider");
                rp.Name = name;
                rp.InstanceId = instanceId;
                return WapStore.ResourceProviders[instanceId] = rp;
            }, true);
        }

        public Task DeleteResourceProviderAsync(string name, string instanceId)
        {
            return WapStore.Answer(() => WapStore.ResourceProviders.Remove(WapStore.Find(WapStore.ResourceProviders, instanceId, "Resource provider").InstanceId), true);
        }

        /// <summary>Calls each test address with the admin endpoint's Basic credentials, as WAP does before registering a provider.</summary>
        public async Task<ResourceProviderVerificationResult> VerifyResourceProviderAsync(ResourceProvider rp, ResourceProviderVerificationTestList tests)
        {
            var result = new ResourceProviderVerificationResult();
            foreach (var test in tests)
            {
                var ep = test.IsAdmin ? (ResourceProviderEndpoint)rp.AdminEndpoint : rp.TenantEndpoint;
                var r = new ResourceProviderVerificationTestResult { TestUri = test.TestUri };
                try
                {
                    using (var http = new HttpClient())
                    {
                        if (ep != null && ep.AuthenticationMode == AuthenticationMode.Basic)
                            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                                Convert.ToBase64String(Encoding.UTF8.GetBytes(ep.AuthenticationUsername + ":" + ep.AuthenticationPassword)));
                        var response = await http.GetAsync(test.TestUri).ConfigureAwait(false);
                        r.Succeeded = response.IsSuccessStatusCode;
                        r.Message = response.StatusCode.ToString();
                        r.ResponseStatusCode = response.StatusCode;
                    }
                }
                catch (Exception ex)
                {
                    r.Message = ex.Message;
                }
                result.DetailedResults.Add(r);
            }
            result.HasFailures = result.DetailedResults.Any(d => !d.Succeeded);
            return result;
        }

        Task<AdminSubscription> SetState(string subscriptionId, SubscriptionState state)
        {
            return WapStore.Answer(() =>
            {
                var sub = WapStore.Find(WapStore.Subscriptions, subscriptionId, "Subscription");
                sub.State = state;
                return sub;
            }, true);
        }

        public void Dispose() { }
    }
}
