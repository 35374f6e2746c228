// Stand-in for the Windows Azure Pack service management store: what the admin and tenant client stand-ins
// create, read and change lives here, in memory. When the appSetting "WapStandIn.StoreFile" (or the environment
// variable WAP_STANDIN_STORE) names a JSON file, the store is read from it at start and written back after each
// change, so a tool run, the agent and a test or README example see the same plans, users and subscriptions.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Management.Models;
using Microsoft.WindowsAzure.Server.AdminManagement;

namespace Microsoft.WindowsAzure.Server.Management
{
    public static class WapStore
    {
        public static readonly object Sync = new object();
        public static readonly Dictionary<string, Plan> Plans = new Dictionary<string, Plan>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, PlanAddOn> AddOns = new Dictionary<string, PlanAddOn>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, User> Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, AdminSubscription> Subscriptions = new Dictionary<string, AdminSubscription>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, ResourceProvider> ResourceProviders = new Dictionary<string, ResourceProvider>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Usage records the usage service hands out (each with an EventId), as a test or example puts them.</summary>
        public static readonly List<JObject> UsageRecords = new List<JObject>();
        /// <summary>Subscription add-on events, one per add-on subscribed through the admin client.</summary>
        public static readonly List<JObject> AddOnEvents = new List<JObject>();

        static readonly string StoreFile = ConfigurationManager.AppSettings["WapStandIn.StoreFile"] ?? Environment.GetEnvironmentVariable("WAP_STANDIN_STORE");

        static WapStore()
        {
            if (string.IsNullOrEmpty(StoreFile) || !File.Exists(StoreFile)) return;
            var saved = JsonConvert.DeserializeObject<Snapshot>(File.ReadAllText(StoreFile));
            Fill(Plans, saved.Plans); Fill(AddOns, saved.AddOns); Fill(Users, saved.Users);
            Fill(Subscriptions, saved.Subscriptions); Fill(ResourceProviders, saved.ResourceProviders);
            if (saved.UsageRecords != null) UsageRecords.AddRange(saved.UsageRecords);
            if (saved.AddOnEvents != null) AddOnEvents.AddRange(saved.AddOnEvents);
        }

        /// <summary>Writes the store to its file, when one is configured. Call with Sync held.</summary>
        public static void Save()
        {
            if (string.IsNullOrEmpty(StoreFile)) return;
            var snapshot = new Snapshot { Plans = Plans, AddOns = AddOns, Users = Users, Subscriptions = Subscriptions, ResourceProviders = ResourceProviders, UsageRecords = UsageRecords, AddOnEvents = AddOnEvents };
            File.WriteAllText(StoreFile, JsonConvert.SerializeObject(snapshot, Formatting.Indented));
        }

        /// <summary>Runs a call against the store under its lock; a failure comes back as a faulted task, as from a
        /// remote call. A change is written to the store file.</summary>
        internal static Task<T> Answer<T>(Func<T> call, bool change = false)
        {
            var done = new TaskCompletionSource<T>();
            lock (Sync)
            {
                try
                {
                    var result = call();
                    if (change) Save();
                    done.SetResult(result);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }
            return done.Task;
        }

        static void Fill<T>(Dictionary<string, T> target, Dictionary<string, T> source)
        {
            if (source != null) foreach (var kv in source) target[kv.Key] = kv.Value;
        }

        class Snapshot
        {
            public Dictionary<string, Plan> Plans { get; set; }
            public Dictionary<string, PlanAddOn> AddOns { get; set; }
            public Dictionary<string, User> Users { get; set; }
            public Dictionary<string, AdminSubscription> Subscriptions { get; set; }
            public Dictionary<string, ResourceProvider> ResourceProviders { get; set; }
            public List<JObject> UsageRecords { get; set; }
            public List<JObject> AddOnEvents { get; set; }
        }

        internal static T Find<T>(Dictionary<string, T> items, string key, string what)
        {
            T item;
            if (key == null || !items.TryGetValue(key, out item))
                throw new ManagementClientException(HttpStatusCode.NotFound, what + " '" + key + "' not found.");
            return item;
        }

        /// <summary>Filter (text contained in any of the given fields), sort by the named property, then skip/take.</summary>
        internal static QueryResult<T> Page<T>(IEnumerable<T> all, Query query, Func<T, string[]> fields)
        {
            var list = all.ToList();
            var result = new QueryResult<T> { totalCount = list.Count };
            IEnumerable<T> q = list;
            if (query != null && !string.IsNullOrEmpty(query.Filter))
                q = q.Where(i => fields(i).Any(f => f != null && f.IndexOf(query.Filter, StringComparison.OrdinalIgnoreCase) >= 0));
            if (query != null && !string.IsNullOrEmpty(query.SortProperty))
            {
                var prop = typeof(T).GetProperty(query.SortProperty);
                if (prop != null)
                {
                    bool desc = query.SortDirection != null && query.SortDirection.StartsWith("desc", StringComparison.OrdinalIgnoreCase);
                    q = desc ? q.OrderByDescending(i => prop.GetValue(i, null)) : q.OrderBy(i => prop.GetValue(i, null));
                }
            }
            var filtered = q.ToList();
            result.filteredTotalCount = filtered.Count;
            result.items = filtered.Skip(query?.Skip ?? 0).Take(query?.Take ?? int.MaxValue).ToList();
            return result;
        }

        /// <summary>Per quota setting of a service: the limit from the subscription's plan and add-ons, the current value
        /// as the number of add-ons of that service the subscription holds.</summary>
        internal static IList<Usage> UsagesFor(string subscriptionId, string serviceName)
        {
            var sub = Subscriptions[subscriptionId];
            var service = sub.Services.First(s => s.Type == serviceName);
            var addOnQuotas = sub.AddOnReferences.Where(r => AddOns.ContainsKey(r.AddOnId))
                .SelectMany(r => AddOns[r.AddOnId].ServiceQuotas.Where(q => q.ServiceName == serviceName)).ToList();
            return service.BaseQuotaSettings.Select(s =>
            {
                double limit;
                double.TryParse(s.Value, out limit);
                return new Usage { Name = s.Key, DisplayName = s.Key, Limit = limit, CurrentValue = addOnQuotas.Count(q => q.Settings.Any(x => x.Key == s.Key)) };
            }).ToList();
        }
    }
}
