// Stands in for Microsoft.Azure.Management.Resources 2.x (Hyak) and Microsoft.Azure.Subscriptions. There is no Azure
// here: each subscription gets an in-memory Resource Manager that keeps the resource groups, the resources that
// template deployments declare, and the deployments with their operations, and answers from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Hyak.Common;
using Microsoft.Azure.Management.Resources.Models;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Management.Resources.Models
{
    public class ResourceGroup { public string Location { get; set; } public IDictionary<string, string> Tags { get; set; } }
    public class ResourceGroupProperties { public string ProvisioningState { get; set; } }

    public class ResourceGroupExtended : ResourceGroup
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public ResourceGroupProperties Properties { get; set; }
        public string ProvisioningState { get; set; }
    }

    public class ResourceGroupGetResult : AzureOperationResponse { public ResourceGroupExtended ResourceGroup { get; set; } }
    public class ResourceGroupCreateOrUpdateResult : AzureOperationResponse { public ResourceGroupExtended ResourceGroup { get; set; } }
    public class ResourceGroupListParameters { public string TagName { get; set; } public string TagValue { get; set; } public int? Top { get; set; } }
    public class ResourceGroupListResult : AzureOperationResponse { public IList<ResourceGroupExtended> ResourceGroups { get; set; } = new List<ResourceGroupExtended>(); public string NextLink { get; set; } }

    public class GenericResourceExtended
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }
        public IDictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();
        public string Properties { get; set; }
        public string ProvisioningState { get; set; }
    }

    public class GenericResource
    {
        public string Location { get; set; }
        public IDictionary<string, string> Tags { get; set; }
        public string Properties { get; set; }
    }

    public class ResourceCreateOrUpdateResult : AzureOperationResponse { public GenericResourceExtended Resource { get; set; } }

    public class ResourceListParameters
    {
        public string ResourceGroupName { get; set; }
        public string ResourceType { get; set; }
        public string TagName { get; set; }
        public string TagValue { get; set; }
        public int? Top { get; set; }
    }

    public class ResourceListResult : AzureOperationResponse { public IList<GenericResourceExtended> Resources { get; set; } = new List<GenericResourceExtended>(); public string NextLink { get; set; } }

    public class ResourceIdentity
    {
        public ResourceIdentity() { }
        public ResourceIdentity(string resourceName, string resourceType, string apiVersion)
        {
            ResourceName = resourceName;
            ResourceType = resourceType;
            ResourceProviderApiVersion = apiVersion;
        }

        public string ResourceName { get; set; }
        public string ResourceType { get; set; }
        public string ResourceProviderNamespace { get; set; }
        public string ResourceProviderApiVersion { get; set; }
        public string ParentResourcePath { get; set; }
    }

    public enum DeploymentMode { Incremental, Complete }

    public class DeploymentProperties
    {
        public DeploymentMode Mode { get; set; }
        public string Template { get; set; }
        public string Parameters { get; set; }
    }

    public class Deployment { public DeploymentProperties Properties { get; set; } }

    public class DeploymentPropertiesExtended
    {
        public string ProvisioningState { get; set; }
        public string CorrelationId { get; set; }
        public DateTime Timestamp { get; set; }
        public string Outputs { get; set; }
        public DeploymentMode Mode { get; set; }
        public string Template { get; set; }
        public string Parameters { get; set; }
    }

    public class DeploymentExtended
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DeploymentPropertiesExtended Properties { get; set; }
    }

    public class DeploymentGetResult : AzureOperationResponse { public DeploymentExtended Deployment { get; set; } }
    public class DeploymentOperationsCreateResult : AzureOperationResponse { public DeploymentExtended Deployment { get; set; } }
    public class DeploymentListParameters { public int? Top { get; set; } public string ProvisioningState { get; set; } }
    public class DeploymentListResult : AzureOperationResponse { public IList<DeploymentExtended> Deployments { get; set; } = new List<DeploymentExtended>(); public string NextLink { get; set; } }

    public class ResourceManagementErrorWithDetails
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string Target { get; set; }
        public IList<ResourceManagementErrorWithDetails> Details { get; set; } = new List<ResourceManagementErrorWithDetails>();
        public override string ToString() => Code + ": " + Message;
    }

    public class DeploymentValidateResponse : AzureOperationResponse
    {
        public bool IsValid { get; set; }
        public ResourceManagementErrorWithDetails Error { get; set; }
        public DeploymentPropertiesExtended Properties { get; set; }
    }

    public class TargetResource { public string Id { get; set; } public string ResourceName { get; set; } public string ResourceType { get; set; } }

    public class DeploymentOperationProperties
    {
        public string ProvisioningState { get; set; }
        public string StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public DateTime Timestamp { get; set; }
        public TargetResource TargetResource { get; set; }
    }

    public class DeploymentOperation { public string Id { get; set; } public string OperationId { get; set; } public DeploymentOperationProperties Properties { get; set; } }
    public class DeploymentOperationsListParameters { public int? Top { get; set; } }
    public class DeploymentOperationsListResult : AzureOperationResponse { public IList<DeploymentOperation> Operations { get; set; } = new List<DeploymentOperation>(); public string NextLink { get; set; } }
}

namespace Microsoft.Azure.Management.Resources
{
    /// <summary>What Resource Manager holds for one subscription.</summary>
    internal sealed class ArmSubscription
    {
        private static readonly Dictionary<string, ArmSubscription> Subscriptions = new Dictionary<string, ArmSubscription>(StringComparer.OrdinalIgnoreCase);

        public static ArmSubscription For(string subscriptionId)
        {
            lock (Subscriptions)
            {
                if (!Subscriptions.TryGetValue(subscriptionId ?? "", out var s)) Subscriptions[subscriptionId ?? ""] = s = new ArmSubscription { Id = subscriptionId };
                return s;
            }
        }

        public string Id;
        public readonly Dictionary<string, ResourceGroupExtended> Groups = new Dictionary<string, ResourceGroupExtended>(StringComparer.OrdinalIgnoreCase);
        public readonly List<(string Group, GenericResourceExtended Resource)> Resources = new List<(string, GenericResourceExtended)>();
        public readonly List<(string Group, DeploymentExtended Deployment, List<DeploymentOperation> Operations)> Deployments = new List<(string, DeploymentExtended, List<DeploymentOperation>)>();

        public ResourceGroupExtended Group(string name)
            => Groups.TryGetValue(name ?? "", out var g) ? g : throw new CloudException("ResourceGroupNotFound", "Resource group '" + name + "' could not be found.", HttpStatusCode.NotFound);
    }

    public class ResourceManagementClient : IDisposable
    {
        /// <summary>
        /// Every client built with the same subscription id shares one in-memory store from
        /// ArmSubscription.For, and no request leaves the process. The real client sends each call
        /// to Azure Resource Manager over HTTP.
        /// </summary>
        public ResourceManagementClient(SubscriptionCloudCredentials credentials)
        {
            var subscription = ArmSubscription.For(credentials.SubscriptionId);
            ResourceGroups = new ResourceGroupOperations(subscription);
            Resources = new ResourceOperations(subscription);
            Deployments = new DeploymentOperations(subscription);
            DeploymentOperations = new DeploymentOperationOperations(subscription);
        }

        public ResourceGroupOperations ResourceGroups { get; }
        public ResourceOperations Resources { get; }
        public DeploymentOperations Deployments { get; }
        public DeploymentOperationOperations DeploymentOperations { get; }

        /// <summary>
        /// Does nothing here; the real client releases its HTTP pipeline when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class ArmOperations
    {
        internal readonly ArmSubscription Subscription;
        internal ArmOperations(ArmSubscription subscription) { Subscription = subscription; }
        /// <summary>
        /// The work runs at once under the subscription lock and an already finished task is
        /// returned, so the cancellation tokens the operations take are never read. The status code
        /// is the one passed in, not one read from a response.
        /// </summary>
        internal Task<T> Answer<T>(Func<T> work, HttpStatusCode status = HttpStatusCode.OK) where T : AzureOperationResponse
        {
            lock (Subscription)
            {
                var response = work();
                response.StatusCode = status;
                return Task.FromResult(response);
            }
        }
    }

    public class ResourceGroupOperations : ArmOperations
    {
        internal ResourceGroupOperations(ArmSubscription subscription) : base(subscription) { }

        public Task<ResourceGroupGetResult> GetAsync(string resourceGroupName, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() => new ResourceGroupGetResult { ResourceGroup = Subscription.Group(resourceGroupName) });

        /// <summary>
        /// The status is always Created here, even when the group already existed; Resource Manager
        /// answers OK when an existing group is updated.
        /// </summary>
        public Task<ResourceGroupCreateOrUpdateResult> CreateOrUpdateAsync(string resourceGroupName, ResourceGroup parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                if (!Subscription.Groups.TryGetValue(resourceGroupName, out var group))
                {
                    Subscription.Groups[resourceGroupName] = group = new ResourceGroupExtended
                    {
                        Id = "/subscriptions/" + Subscription.Id + "/resourceGroups/" + resourceGroupName,
                        Name = resourceGroupName,
                        ProvisioningState = "Succeeded",
                        Properties = new ResourceGroupProperties { ProvisioningState = "Succeeded" },
                    };
                }
                group.Location = parameters.Location;
                group.Tags = parameters.Tags != null ? new Dictionary<string, string>(parameters.Tags) : group.Tags ?? new Dictionary<string, string>();
                return new ResourceGroupCreateOrUpdateResult { ResourceGroup = group };
            }, HttpStatusCode.Created);

        public Task<AzureOperationResponse> DeleteAsync(string resourceGroupName, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                Subscription.Group(resourceGroupName);
                Subscription.Groups.Remove(resourceGroupName);
                Subscription.Resources.RemoveAll(r => string.Equals(r.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase));
                Subscription.Deployments.RemoveAll(d => string.Equals(d.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase));
                return new AzureOperationResponse();
            });

        public Task<ResourceGroupListResult> ListAsync(ResourceGroupListParameters parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                IEnumerable<ResourceGroupExtended> groups = Subscription.Groups.Values;
                if (parameters?.TagName != null)
                    groups = groups.Where(g => g.Tags != null && g.Tags.TryGetValue(parameters.TagName, out var v) && (parameters.TagValue == null || v == parameters.TagValue));
                if (parameters?.Top != null) groups = groups.Take(parameters.Top.Value);
                return new ResourceGroupListResult { ResourceGroups = groups.ToList() };
            });
    }

    public class ResourceOperations : ArmOperations
    {
        internal ResourceOperations(ArmSubscription subscription) : base(subscription) { }

        public Task<ResourceListResult> ListAsync(ResourceListParameters parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                if (parameters?.ResourceGroupName != null) Subscription.Group(parameters.ResourceGroupName);
                var resources = Subscription.Resources
                    .Where(r => parameters?.ResourceGroupName == null || string.Equals(r.Group, parameters.ResourceGroupName, StringComparison.OrdinalIgnoreCase))
                    .Select(r => r.Resource)
                    .Where(r => parameters?.ResourceType == null || string.Equals(r.Type, parameters.ResourceType, StringComparison.OrdinalIgnoreCase))
                    .Where(r => parameters?.TagName == null || (r.Tags.TryGetValue(parameters.TagName, out var v) && (parameters.TagValue == null || v == parameters.TagValue)));
                if (parameters?.Top != null) resources = resources.Take(parameters.Top.Value);
                return new ResourceListResult { Resources = resources.ToList() };
            });

        /// <summary>All pages are answered at once, so there is never a next page.</summary>
        public Task<ResourceListResult> ListNextAsync(string nextLink, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() => new ResourceListResult());

        public Task<ResourceCreateOrUpdateResult> CreateOrUpdateAsync(string resourceGroupName, ResourceIdentity identity, GenericResource parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                var group = Subscription.Group(resourceGroupName);
                // ParentResourcePath and ResourceProviderApiVersion are not used, so a child
                // resource gets an id directly under the group. The real client puts the parent
                // path into the request URI.
                var type = identity.ResourceProviderNamespace != null ? identity.ResourceProviderNamespace + "/" + identity.ResourceType : identity.ResourceType;
                var resource = new GenericResourceExtended
                {
                    Id = group.Id + "/providers/" + type + "/" + identity.ResourceName,
                    Name = identity.ResourceName,
                    Type = type,
                    Location = parameters.Location ?? group.Location,
                    Tags = parameters.Tags != null ? new Dictionary<string, string>(parameters.Tags) : new Dictionary<string, string>(),
                    Properties = parameters.Properties,
                    ProvisioningState = "Succeeded",
                };
                Subscription.Resources.RemoveAll(r => r.Resource.Id.Equals(resource.Id, StringComparison.OrdinalIgnoreCase));
                Subscription.Resources.Add((resourceGroupName, resource));
                return new ResourceCreateOrUpdateResult { Resource = resource };
            });

        public Task<AzureOperationResponse> DeleteAsync(string resourceGroupName, ResourceIdentity identity, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                Subscription.Group(resourceGroupName);
                // Matching is by group, name and a type suffix, ignoring the namespace and parent
                // path. One call can therefore remove several resources of different providers
                // that share the name and the type ending.
                var removed = Subscription.Resources.RemoveAll(r => string.Equals(r.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(r.Resource.Name, identity.ResourceName, StringComparison.OrdinalIgnoreCase)
                    && r.Resource.Type.EndsWith(identity.ResourceType ?? "", StringComparison.OrdinalIgnoreCase));
                if (removed == 0) throw new CloudException("ResourceNotFound", "The resource '" + identity.ResourceName + "' was not found.", HttpStatusCode.NotFound);
                return new AzureOperationResponse();
            }, HttpStatusCode.Accepted);
    }

    public class DeploymentOperations : ArmOperations
    {
        internal DeploymentOperations(ArmSubscription subscription) : base(subscription) { }

        private (string Group, DeploymentExtended Deployment, List<DeploymentOperation> Operations) Find(string group, string name)
        {
            Subscription.Group(group);
            var found = Subscription.Deployments.FirstOrDefault(d => string.Equals(d.Group, group, StringComparison.OrdinalIgnoreCase) && string.Equals(d.Deployment.Name, name, StringComparison.OrdinalIgnoreCase));
            if (found.Deployment == null) throw new CloudException("DeploymentNotFound", "Deployment '" + name + "' could not be found.", HttpStatusCode.NotFound);
            return found;
        }

        internal (string Group, DeploymentExtended Deployment, List<DeploymentOperation> Operations) FindDeployment(string group, string name) => Find(group, name);

        public Task<DeploymentGetResult> GetAsync(string resourceGroupName, string deploymentName, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() => new DeploymentGetResult { Deployment = Find(resourceGroupName, deploymentName).Deployment });

        public Task<DeploymentListResult> ListAsync(string resourceGroupName, DeploymentListParameters parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                Subscription.Group(resourceGroupName);
                var deployments = Subscription.Deployments.Where(d => string.Equals(d.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase)).Select(d => d.Deployment)
                    .Where(d => parameters?.ProvisioningState == null || d.Properties.ProvisioningState == parameters.ProvisioningState)
                    .OrderByDescending(d => d.Properties.Timestamp);
                return new DeploymentListResult { Deployments = (parameters?.Top != null ? deployments.Take(parameters.Top.Value) : deployments).ToList() };
            });

        public Task<DeploymentValidateResponse> ValidateAsync(string resourceGroupName, string deploymentName, Deployment parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                Subscription.Group(resourceGroupName);
                // Validation here only parses the template and parameters as JSON and looks for a
                // resources array. Resource Manager also checks expressions, parameter types,
                // resource types and locations.
                var error = TemplateDeployer.Check(parameters?.Properties);
                return new DeploymentValidateResponse { IsValid = error == null, Error = error };
            });

        /// <summary>Deploys the template: every resource it declares is put into the group, then the deployment is "Succeeded".</summary>
        public Task<DeploymentOperationsCreateResult> CreateOrUpdateAsync(string resourceGroupName, string deploymentName, Deployment parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                var group = Subscription.Group(resourceGroupName);
                var error = TemplateDeployer.Check(parameters?.Properties);
                if (error != null) throw new CloudException(error.Code, error.Message, HttpStatusCode.BadRequest);
                Subscription.Deployments.RemoveAll(d => string.Equals(d.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase) && string.Equals(d.Deployment.Name, deploymentName, StringComparison.OrdinalIgnoreCase));
                // Mode is stored but not acted on: unlike Resource Manager, Complete mode does not
                // remove the group's resources that the template leaves out. The deployment also
                // finishes within this call instead of being accepted and run later.
                var deployment = TemplateDeployer.Deploy(Subscription, group, deploymentName, parameters.Properties, out var operations);
                Subscription.Deployments.Add((resourceGroupName, deployment, operations));
                return new DeploymentOperationsCreateResult { Deployment = deployment };
            }, HttpStatusCode.Created);
    }

    public class DeploymentOperationOperations : ArmOperations
    {
        internal DeploymentOperationOperations(ArmSubscription subscription) : base(subscription) { }

        public Task<DeploymentOperationsListResult> ListAsync(string resourceGroupName, string deploymentName, DeploymentOperationsListParameters parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Answer(() =>
            {
                var operations = new DeploymentOperations(Subscription).FindDeployment(resourceGroupName, deploymentName).Operations;
                return new DeploymentOperationsListResult { Operations = (parameters?.Top != null ? operations.Take(parameters.Top.Value) : operations).ToList() };
            });
    }

    /// <summary>Reads an ARM template: its resources (parameter, variable and resourceId references resolved) and outputs.</summary>
    internal static class TemplateDeployer
    {
        public static ResourceManagementErrorWithDetails Check(DeploymentProperties properties)
        {
            try
            {
                var template = JObject.Parse(properties?.Template ?? "");
                if (!(template["resources"] is JArray)) return new ResourceManagementErrorWithDetails { Code = "InvalidTemplate", Message = "The template has no 'resources' array." };
                if (!string.IsNullOrEmpty(properties.Parameters)) JObject.Parse(properties.Parameters);
                return null;
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                return new ResourceManagementErrorWithDetails { Code = "InvalidTemplate", Message = "The template or its parameters are not valid JSON: " + ex.Message };
            }
        }

        /// <summary>Replaces every string value of the token that is an expression the resolver knows.</summary>
        private static JToken ResolveAll(JToken token, Func<JToken, JToken> resolve)
        {
            foreach (var value in token.SelectTokens("..*").OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
                value.Replace(resolve(value).DeepClone());
            return token;
        }

        public static DeploymentExtended Deploy(ArmSubscription subscription, ResourceGroupExtended group, string name, DeploymentProperties properties, out List<DeploymentOperation> operations)
        {
            var template = JObject.Parse(properties.Template);
            var parameterValues = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in (template["parameters"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                if (p.Value["defaultValue"] != null) parameterValues[p.Name] = p.Value["defaultValue"];
            if (!string.IsNullOrEmpty(properties.Parameters))
            {
                var given = JObject.Parse(properties.Parameters);
                var values = given["parameters"] as JObject ?? given;
                foreach (var p in values.Properties()) parameterValues[p.Name] = p.Value is JObject o && o["value"] != null ? o["value"] : p.Value;
            }
            var variables = (template["variables"] as JObject) ?? new JObject();
            Func<JToken, JToken> resolve = null;
            resolve = token =>
            {
                var text = token?.Type == JTokenType.String ? (string)token : null;
                if (text == null || !text.StartsWith("[") || !text.EndsWith("]")) return token;
                // Only whole-string expressions of three forms are resolved: resourceId with
                // exactly two quoted arguments, parameters('x') and variables('x'). Any other
                // template function, nested call or concatenation stays as literal text, where
                // Resource Manager would evaluate it.
                var id = System.Text.RegularExpressions.Regex.Match(text, @"^\[resourceId\('([^']+)',\s*'([^']+)'\)\]$");
                if (id.Success) return group.Id + "/providers/" + id.Groups[1].Value + "/" + id.Groups[2].Value;
                var m = System.Text.RegularExpressions.Regex.Match(text, @"^\[(parameters|variables)\('([^']+)'\)\]$");
                if (!m.Success) return token;
                // A parameter with neither a given value nor a defaultValue is left as its
                // expression text here; Resource Manager rejects a deployment that lacks a
                // required parameter value.
                return m.Groups[1].Value == "parameters"
                    ? (parameterValues.TryGetValue(m.Groups[2].Value, out var v) ? v : token)
                    : resolve(variables[m.Groups[2].Value] ?? token);
            };

            operations = new List<DeploymentOperation>();
            var now = DateTime.UtcNow;
            // dependsOn, copy loops, conditions and apiVersion are not read; each object in the
            // resources array gives exactly one resource, in array order.
            foreach (var resource in ((JArray)template["resources"]).OfType<JObject>())
            {
                var type = (string)resolve(resource["type"]);
                var resourceName = (string)resolve(resource["name"]);
                var tags = (resource["tags"] as JObject)?.Properties().ToDictionary(p => p.Name, p => (string)resolve(p.Value)) ?? new Dictionary<string, string>();
                var created = new GenericResourceExtended
                {
                    Id = group.Id + "/providers/" + type + "/" + resourceName,
                    Name = resourceName,
                    Type = type,
                    Location = (string)resolve(resource["location"]) ?? group.Location,
                    Tags = tags,
                    Properties = resource["properties"] == null ? null : ResolveAll(resource["properties"].DeepClone(), resolve).ToString(Newtonsoft.Json.Formatting.None),
                    ProvisioningState = "Succeeded",
                };
                subscription.Resources.RemoveAll(r => r.Resource.Id == created.Id);
                subscription.Resources.Add((group.Name, created));
                operations.Add(new DeploymentOperation
                {
                    Id = group.Id + "/deployments/" + name + "/operations/" + operations.Count,
                    OperationId = Guid.NewGuid().ToString("N"),
                    Properties = new DeploymentOperationProperties
                    {
                        ProvisioningState = "Succeeded", StatusCode = "OK", Timestamp = now,
                        TargetResource = new TargetResource { Id = created.Id, ResourceName = resourceName, ResourceType = type },
                    },
                });
            }

            var outputs = new JObject();
            foreach (var o in (template["outputs"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                outputs[o.Name] = new JObject { ["type"] = o.Value["type"], ["value"] = resolve(o.Value["value"]) };

            return new DeploymentExtended
            {
                Id = group.Id + "/providers/Microsoft.Resources/deployments/" + name,
                Name = name,
                Properties = new DeploymentPropertiesExtended
                {
                    ProvisioningState = "Succeeded", CorrelationId = Guid.NewGuid().ToString(), Timestamp = now,
                    Outputs = outputs.ToString(Newtonsoft.Json.Formatting.None), Mode = properties.Mode, Template = properties.Template, Parameters = properties.Parameters,
                },
            };
        }
    }
}

namespace Microsoft.Azure.Subscriptions.Models
{
    public class Location { public string Id { get; set; } public string Name { get; set; } public string DisplayName { get; set; } }
    public class LocationListResult : AzureOperationResponse { public IList<Location> Locations { get; set; } = new List<Location>(); }
}

namespace Microsoft.Azure.Subscriptions
{
    using Microsoft.Azure.Management.Resources;
    using Microsoft.Azure.Subscriptions.Models;

    public class SubscriptionClient : IDisposable
    {
        /// <summary>
        /// The credentials are not used and the client keeps no state; ListLocationsAsync reads the
        /// shared in-memory store for whatever subscription id it is given.
        /// </summary>
        public SubscriptionClient(SubscriptionCloudCredentials credentials) { Subscriptions = new SubscriptionOperations(); }
        public SubscriptionOperations Subscriptions { get; }
        public void Dispose() { }
    }

    public class SubscriptionOperations
    {
        /// <summary>The locations the subscription's resource groups are in (the stand-in knows no others).</summary>
        public Task<LocationListResult> ListLocationsAsync(string subscriptionId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var subscription = ArmSubscription.For(subscriptionId);
            lock (subscription)
            {
                var locations = subscription.Groups.Values.Select(g => g.Location).Where(l => l != null).Distinct(StringComparer.OrdinalIgnoreCase)
                    .Select(l => new Location { Id = "/subscriptions/" + subscriptionId + "/locations/" + l, Name = l, DisplayName = l }).ToList();
                return Task.FromResult(new LocationListResult { Locations = locations, StatusCode = HttpStatusCode.OK });
            }
        }
    }
}
