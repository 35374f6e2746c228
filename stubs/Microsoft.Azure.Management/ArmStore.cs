// Part of the stand-in for the older Azure management libraries: reads and writes the in-memory Resource
// Manager's resources as the typed models of the Compute and Network clients.
using System;
using System.Linq;
using System.Net;
using Hyak.Common;
using Microsoft.Azure.Management.Resources.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Management.Resources
{
    internal static class ArmStore
    {
        /// <summary>Moves the members of nested "properties" objects up, as the typed models carry them.</summary>
        public static JToken Flatten(JToken token)
        {
            if (token is JArray array) return new JArray(array.Select(Flatten));
            if (!(token is JObject obj)) return token;
            var flat = new JObject();
            foreach (var p in obj.Properties())
            {
                if (p.Name == "properties" && p.Value is JObject inner)
                    foreach (var ip in ((JObject)Flatten(inner)).Properties()) flat[ip.Name] = ip.Value;
                else flat[p.Name] = Flatten(p.Value);
            }
            return flat;
        }

        public static GenericResourceExtended Find(ArmSubscription s, string group, string type, string name)
        {
            s.Group(group);
            var found = s.Resources.FirstOrDefault(r => string.Equals(r.Group, group, StringComparison.OrdinalIgnoreCase)
                && string.Equals(r.Resource.Type, type, StringComparison.OrdinalIgnoreCase)
                && string.Equals(r.Resource.Name, name, StringComparison.OrdinalIgnoreCase)).Resource;
            return found ?? throw new CloudException("ResourceNotFound", "The Resource '" + type + "/" + name + "' under resource group '" + group + "' was not found.", HttpStatusCode.NotFound);
        }

        /// <summary>The resource as model T: id, name, location and tags with its flattened properties.</summary>
        public static T Read<T>(GenericResourceExtended resource)
        {
            var json = string.IsNullOrEmpty(resource.Properties) ? new JObject() : (JObject)Flatten(JObject.Parse(resource.Properties));
            json["id"] = resource.Id;
            json["name"] = resource.Name;
            json["location"] = resource.Location;
            json["tags"] = JObject.FromObject(resource.Tags ?? new System.Collections.Generic.Dictionary<string, string>());
            // A value the template left as an unresolved expression is skipped rather than failing the read.
            return json.ToObject<T>(JsonSerializer.Create(new JsonSerializerSettings { Error = (o, e) => e.ErrorContext.Handled = true }));
        }

        public static GenericResourceExtended Write(ArmSubscription s, string group, string type, string name, string location,
            System.Collections.Generic.IDictionary<string, string> tags, object model)
        {
            var g = s.Group(group);
            var props = JObject.FromObject(model, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            foreach (var key in new[] { "Id", "Name", "Location", "Tags" }) props.Remove(key);
            var resource = new GenericResourceExtended
            {
                Id = g.Id + "/providers/" + type + "/" + name,
                Name = name,
                Type = type,
                Location = location ?? g.Location,
                Tags = tags != null ? new System.Collections.Generic.Dictionary<string, string>(tags) : new System.Collections.Generic.Dictionary<string, string>(),
                Properties = props.ToString(Formatting.None),
                ProvisioningState = "Succeeded",
            };
            s.Resources.RemoveAll(r => r.Resource.Id.Equals(resource.Id, StringComparison.OrdinalIgnoreCase));
            s.Resources.Add((group, resource));
            return resource;
        }
    }
}
