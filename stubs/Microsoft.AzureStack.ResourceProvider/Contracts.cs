// Stands in for the Azure Stack resource-provider SDK's contracts (Microsoft.Azure.ResourceProvider.Contracts,
// .Contracts.ResourceManagement, Microsoft.AzureStack.ResourceProvider.Contracts.Subscriptions, Microsoft.AzureStack.Metrics):
// the JSON shapes that Azure Resource Manager sends to and reads from a resource provider.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.ResourceProvider.Contracts
{
    /// <summary>A name with its display text.</summary>
    public class LocalizableString
    {
        public string Value { get; set; }
        public string LocalizedValue { get; set; }
    }

    /// <summary>The list envelope ARM expects: { "value": [...], "nextLink": ... }.</summary>
    public class CollectionEntity<T>
    {
        [JsonProperty("value")] public IEnumerable<T> Value { get; set; }
        [JsonProperty("nextLink", NullValueHandling = NullValueHandling.Ignore)] public string NextLink { get; set; }
    }

    /// <summary>An entity with whether the call created it (201) or updated it (200).</summary>
    public class CreatedOrUpdatedEntity<T>
    {
        public T Value { get; set; }
        public bool IsCreated { get; set; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResourceProviderSubscriptionState { NotDefined, Registered, Warned, Suspended, Deleted, Unregistered }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum QuotaType { NotDefined, Anonymous, Explicit }

    /// <summary>ARM's subscription notification (PUT subscriptions/{id}).</summary>
    public class SubscriptionNotificationDefinition
    {
        [JsonProperty("state")] public ResourceProviderSubscriptionState State { get; set; }
        [JsonProperty("registrationDate")] public string RegistrationDate { get; set; }
        [JsonProperty("properties")] public JToken Properties { get; set; }
    }

    /// <summary>The error body ARM expects.</summary>
    public class ErrorResponseMessage
    {
        public ErrorResponseMessage() { }
        public ErrorResponseMessage(string code, string message) { Error = new ErrorDetail { Code = code, Message = message }; }
        [JsonProperty("error")] public ErrorDetail Error { get; set; }
    }

    public class ErrorDetail
    {
        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }

    public static class JsonExtensions
    {
        public static T FromJToken<T>(this JToken token) => token == null ? default(T) : token.ToObject<T>();
        public static T FromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
        public static string ToJson(this object value) => JsonConvert.SerializeObject(value);
    }

    public static class StringExtensions
    {
        public static bool EqualsInsensitively(this string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<T> CoalesceEnumerable<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();
    }

    public enum MetricUnit { Count, Bytes, Seconds, Percent, CountPerSecond, BytesPerSecond }
    public enum MetricPrimaryAggregationType { None, Average, Total, Minimum, Maximum, Last }

    public class MetricAvailability
    {
        public TimeSpan TimeGrain { get; set; }
        public TimeSpan Retention { get; set; }
    }

    public class MetricDefinition
    {
        public LocalizableString Name { get; set; }
        [JsonConverter(typeof(StringEnumConverter))] public MetricUnit Unit { get; set; }
        [JsonConverter(typeof(StringEnumConverter))] public MetricPrimaryAggregationType PrimaryAggregationType { get; set; }
        public MetricAvailability[] MetricAvailabilities { get; set; }
    }
}

namespace Microsoft.Azure.ResourceProvider.Contracts.Json
{
    internal static class NamespaceMarker { }
}

namespace Microsoft.AzureStack.Metrics
{
    /// <summary>One point of a metric series.</summary>
    public class MetricValue
    {
        public DateTime TimeStamp { get; set; }
        public double? Average { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public long? Total { get; set; }
        public long? Count { get; set; }
    }
}

namespace Microsoft.AzureStack.ResourceProvider.Contracts.Subscriptions
{
    using Microsoft.Azure.ResourceProvider.Contracts;

    /// <summary>The properties of an Azure Stack subscription notification: the offer's namespace and quotas.</summary>
    public class SubscriptionNotificationPropertiesDefinition
    {
        [JsonProperty("tenantId")] public string TenantId { get; set; }
        [JsonProperty("namespace")] public string Namespace { get; set; }
        [JsonProperty("location")] public string Location { get; set; }
        [JsonProperty("quotaType")] public QuotaType QuotaType { get; set; }
        [JsonProperty("quotaIds")] public IEnumerable<string> QuotaIds { get; set; }
        [JsonProperty("ownerId")] public string OwnerId { get; set; }
        [JsonProperty("displayName")] public string DisplayName { get; set; }
    }
}

namespace Microsoft.AzureStack.ResourceProvider.Contracts
{
    internal static class NamespaceMarker { }
}

namespace Microsoft.AzureStack.ResourceProvider.Contracts.Context
{
    internal static class NamespaceMarker { }
}

namespace Microsoft.AzureStack.Configuration
{
    using System.Configuration;

    /// <summary>Reads the provider's settings from the appSettings of the application's config file, as they are at its first use.</summary>
    public static class ConfigurationReader
    {
        private static readonly System.Collections.Specialized.NameValueCollection Settings = new System.Collections.Specialized.NameValueCollection(ConfigurationManager.AppSettings);

        public static string GetString(string name)
        {
            var value = Settings[name];
            if (value == null) throw new ConfigurationErrorsException("Missing setting '" + name + "'.");
            return value;
        }

        public static Uri GetUri(string name) => new Uri(GetString(name), UriKind.Absolute);

        public static TimeSpan GetTimeSpan(string name) => TimeSpan.Parse(GetString(name), System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement
{
    /// <summary>A provider namespace with its nested type names (e.g. Ns, [locations, quotas]).</summary>
    public class ResourceTypeName
    {
        public ResourceTypeName(string providerNamespace, IEnumerable<string> types) { Namespace = providerNamespace; Types = types.ToArray(); }
        public string Namespace { get; }
        public string[] Types { get; }
        public override string ToString() => Namespace + "/" + string.Join("/", Types);
    }

    /// <summary>The segments of a resource's name under its type (e.g. location/quotaName).</summary>
    public class ResourceName
    {
        public ResourceName(IEnumerable<string> segments) { Segments = segments.ToArray(); }
        public string[] Segments { get; }
        public override string ToString() => string.Join("/", Segments);
    }

    /// <summary>A resource id taken apart: "/subscriptions/{id}[/resourceGroups/{group}]/providers/{ns}/{type}/{name}[/{type}/{name}...]".</summary>
    public class ResourceIdentifier
    {
        public string SubscriptionId { get; private set; }
        public string ResourceGroupName { get; private set; }
        public ResourceTypeName ResourceType { get; private set; }
        public ResourceName Name { get; private set; }

        public static bool TryParse(string id, out ResourceIdentifier identifier)
        {
            identifier = null;
            var parts = (id ?? "").Trim('/').Split('/');
            var providers = Array.FindIndex(parts, p => p.Equals("providers", StringComparison.OrdinalIgnoreCase));
            if (parts.Length < 2 || !parts[0].Equals("subscriptions", StringComparison.OrdinalIgnoreCase) || providers < 2
                || (providers != 2 && !(providers == 4 && parts[2].Equals("resourceGroups", StringComparison.OrdinalIgnoreCase))))
                return false;
            var rest = parts.Skip(providers + 2).ToArray();
            if (providers + 1 >= parts.Length || rest.Length == 0 || rest.Length % 2 != 0 || parts.Any(string.IsNullOrEmpty))
                return false;
            identifier = new ResourceIdentifier
            {
                SubscriptionId = parts[1],
                ResourceGroupName = providers == 4 ? parts[3] : null,
                ResourceType = new ResourceTypeName(parts[providers + 1], rest.Where((p, i) => i % 2 == 0)),
                Name = new ResourceName(rest.Where((p, i) => i % 2 == 1)),
            };
            return true;
        }
    }

    public abstract class ResourceIdentifierBase
    {
        public string SubscriptionId { get; protected set; }
        public ResourceTypeName ResourceType { get; protected set; }
        public ResourceName ResourceName { get; protected set; }
        public abstract string Id { get; }
    }

    /// <summary>A resource addressed by subscription, provider type and name.</summary>
    public class SubscriptionWideResourceIdentifier : ResourceIdentifierBase
    {
        public static SubscriptionWideResourceIdentifier Create(string subscriptionId, ResourceTypeName resourceType, ResourceName resourceName)
            => new SubscriptionWideResourceIdentifier { SubscriptionId = subscriptionId, ResourceType = resourceType, ResourceName = resourceName };

        public override string Id => BuildId("/subscriptions/" + SubscriptionId, ResourceType, ResourceName);

        internal static string BuildId(string prefix, ResourceTypeName resourceType, ResourceName name)
        {
            // Ns [a, b] with name [x, y] becomes ".../providers/Ns/a/x/b/y".
            var id = prefix + "/providers/" + resourceType.Namespace;
            var names = name?.Segments ?? new string[0];
            for (int i = 0; i < resourceType.Types.Length; i++)
                id += "/" + resourceType.Types[i] + (i < names.Length ? "/" + names[i] : "");
            return id;
        }
    }

    /// <summary>A resource addressed by subscription, resource group, provider type and name.</summary>
    public class GroupWideResourceIdentifier : ResourceIdentifierBase
    {
        public string ResourceGroupName { get; protected set; }

        public static GroupWideResourceIdentifier Create(string subscriptionId, string resourceGroupName, ResourceTypeName resourceType, ResourceName resourceName)
            => new GroupWideResourceIdentifier { SubscriptionId = subscriptionId, ResourceGroupName = resourceGroupName, ResourceType = resourceType, ResourceName = resourceName };

        public override string Id => SubscriptionWideResourceIdentifier.BuildId("/subscriptions/" + SubscriptionId + "/resourceGroups/" + ResourceGroupName, ResourceType, ResourceName);
    }

    /// <summary>An ARM resource: id, name, type, location, tags and provider properties.</summary>
    public class ResourceDefinition<TIdentifier> where TIdentifier : ResourceIdentifierBase
    {
        public ResourceDefinition() { }

        public ResourceDefinition(TIdentifier identifier, object properties)
        {
            Id = identifier.Id;
            Name = identifier.ResourceName?.ToString();
            Type = identifier.ResourceType?.ToString();
            Properties = properties == null ? null : JToken.FromObject(properties);
        }

        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("location")] public string Location { get; set; }
        [JsonProperty("tags")] public IDictionary<string, string> Tags { get; set; }
        [JsonProperty("properties")] public JToken Properties { get; set; }
    }
}

namespace Microsoft.Azure.ResourceProvider.Routing.Entities
{
    /// <summary>The state of a long-running operation that ARM polls.</summary>
    public interface IOperationResultEntity
    {
        string Id { get; }
        string Status { get; }
    }
}
