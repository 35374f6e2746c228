// Stands in for Microsoft.Azure.Management.WebSites (AutoRest): App Service plans (server farms), web sites
// with their configuration, app settings, connection strings and host-name bindings, and certificates, kept as
// resources of the in-memory Resource Manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Management.Resources;
using Microsoft.Azure.Management.WebSites.Models;
using Microsoft.Rest;
using Microsoft.Rest.Azure;

namespace Microsoft.Azure.Management.WebSites.Models
{
    public enum DatabaseServerType { MySql, SQLServer, SQLAzure, Custom }
    public enum HostNameType { Verified, Managed }
    public enum SslState { Disabled, SniEnabled, IpBasedEnabled }

    public abstract class WebResource { public string Id { get; set; } public string Name { get; set; } public string Location { get; set; } public string Type { get; set; } public IDictionary<string, string> Tags { get; set; } }

    public class SkuDescription { public SkuDescription() { } public SkuDescription(string name, string tier, string size, string family, int? capacity) { Name = name; Tier = tier; Size = size; Family = family; Capacity = capacity; } public string Name { get; set; } public string Tier { get; set; } public string Size { get; set; } public string Family { get; set; } public int? Capacity { get; set; } }
    public class ServerFarmWithRichSku : WebResource { public SkuDescription Sku { get; set; } public string ServerFarmWithRichSkuName { get; set; } public int? NumberOfSites { get; set; } }
    public class ServerFarmCollection { public IList<ServerFarmWithRichSku> Value { get; set; } = new List<ServerFarmWithRichSku>(); public string NextLink { get; set; } }

    public class HostNameSslState { public string Name { get; set; } public SslState? SslState { get; set; } public string Thumbprint { get; set; } public bool? ToUpdate { get; set; } }

    public class Site : WebResource
    {
        public string ServerFarmId { get; set; }
        public string State { get; set; }
        public IList<string> HostNames { get; set; }
        public IList<string> EnabledHostNames { get; set; }
        public string DefaultHostName { get; set; }
        public IList<HostNameSslState> HostNameSslStates { get; set; }
        public SiteConfig SiteConfig { get; set; }
        public string SiteName { get; set; }
        public string ResourceGroup { get; set; }
        public string RepositorySiteName { get; set; }
        public string OutboundIpAddresses { get; set; }
        public bool? ClientAffinityEnabled { get; set; }
        public bool? ClientCertEnabled { get; set; }
        public int? ContainerSize { get; set; }
    }

    public class VirtualApplication { public string VirtualPath { get; set; } public string PhysicalPath { get; set; } public bool? PreloadEnabled { get; set; } }

    public class SiteConfig : WebResource
    {
        public bool? AlwaysOn { get; set; }
        public string ScmType { get; set; }
        public string NetFrameworkVersion { get; set; }
        public string PhpVersion { get; set; }
        public string JavaVersion { get; set; }
        public string PythonVersion { get; set; }
        public bool? Use32BitWorkerProcess { get; set; }
        public bool? WebSocketsEnabled { get; set; }
        public IList<string> DefaultDocuments { get; set; }
        public IList<VirtualApplication> VirtualApplications { get; set; }
    }

    public class StringDictionary : WebResource { public IDictionary<string, string> Properties { get; set; } = new Dictionary<string, string>(); }
    public class ConnStringValueTypePair { public ConnStringValueTypePair() { } public ConnStringValueTypePair(DatabaseServerType type, string value) { Type = type; Value = value; } public string Value { get; set; } public DatabaseServerType Type { get; set; } }
    public class ConnectionStringDictionary : WebResource { public IDictionary<string, ConnStringValueTypePair> Properties { get; set; } = new Dictionary<string, ConnStringValueTypePair>(); }
    public class HostNameBinding : WebResource { public string SiteName { get; set; } public HostNameType? HostNameType { get; set; } public string DomainId { get; set; } }
    public class CsmPublishingProfileOptions { public string Format { get; set; } }
    public class Certificate : WebResource { public string Thumbprint { get; set; } public string SubjectName { get; set; } public IList<string> HostNames { get; set; } }
    public class CertificateCollection { public IList<Certificate> Value { get; set; } = new List<Certificate>(); public string NextLink { get; set; } }
}

namespace Microsoft.Azure.Management.Websites.Models { internal static class NamespaceMarker { } }
namespace Microsoft.Azure.Management.Websites { internal static class NamespaceMarker { } }

namespace Microsoft.Azure.Management.WebSites
{
    public class WebSiteManagementClient : IDisposable
    {
        /// <summary>
        /// The credentials argument is ignored here. The public client uses it to authenticate each
        /// HTTP request to Azure Resource Manager, but this stub only reads and writes the
        /// in-memory resource store.
        /// </summary>
        public WebSiteManagementClient(ServiceClientCredentials credentials)
        {
            ServerFarms = new ServerFarmsOperations(this);
            Sites = new SitesOperations(this);
            Certificates = new CertificatesOperations(this);
        }

        public string SubscriptionId { get; set; }
        public ServerFarmsOperations ServerFarms { get; }
        public SitesOperations Sites { get; }
        public CertificatesOperations Certificates { get; }
        /// <summary>
        /// Dispose does nothing in this stub. The public client disposes its HTTP client and
        /// handlers here.
        /// </summary>
        public void Dispose() { }

        internal const string FarmType = "Microsoft.Web/serverfarms";
        internal const string SiteType = "Microsoft.Web/sites";
        internal const string ConfigType = "Microsoft.Web/sites/config";
        internal const string BindingType = "Microsoft.Web/sites/hostNameBindings";
        internal const string CertificateType = "Microsoft.Web/certificates";
        internal ArmSubscription S => ArmSubscription.For(SubscriptionId);

        internal T Read<T>(string group, string type, string name)
        {
            try { return ArmStore.Read<T>(ArmStore.Find(S, group, type, name)); }
            catch (Hyak.Common.CloudException) { throw new CloudException("Resource " + type + "/" + name + " not found.") { Response = new HttpResponseMessageWrapper(new HttpResponseMessage(HttpStatusCode.NotFound), null) }; }
        }

        internal T Write<T>(string group, string type, string name, WebResource model)
        {
            ArmStore.Write(S, group, type, name, model.Location, model.Tags, model);
            return ArmStore.Read<T>(ArmStore.Find(S, group, type, name));
        }

        /// <summary>
        /// The response is built locally and its status is always OK. RequestId is a fresh GUID
        /// rather than the request id the service returns in its response headers, and no real
        /// request message is attached.
        /// </summary>
        internal static AzureOperationResponse<T> Response<T>(T body)
            => new AzureOperationResponse<T> { Body = body, Response = new HttpResponseMessage(HttpStatusCode.OK), RequestId = Guid.NewGuid().ToString() };
    }

    public class ServerFarmsOperations
    {
        private readonly WebSiteManagementClient c;
        internal ServerFarmsOperations(WebSiteManagementClient c) { this.c = c; }

        public Task<AzureOperationResponse<ServerFarmWithRichSku>> GetServerFarmWithHttpMessagesAsync(string resourceGroupName, string name, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) return Task.FromResult(WebSiteManagementClient.Response(c.Read<ServerFarmWithRichSku>(resourceGroupName, WebSiteManagementClient.FarmType, name)));
        }

        public ServerFarmWithRichSku CreateOrUpdateServerFarm(string resourceGroupName, string name, ServerFarmWithRichSku serverFarmEnvelope)
        {
            lock (c.S)
            {
                serverFarmEnvelope.ServerFarmWithRichSkuName = name;
                return c.Write<ServerFarmWithRichSku>(resourceGroupName, WebSiteManagementClient.FarmType, name, serverFarmEnvelope);
            }
        }

        public ServerFarmCollection GetServerFarms(string resourceGroupName)
        {
            lock (c.S)
            {
                c.S.Group(resourceGroupName);
                return new ServerFarmCollection
                {
                    Value = c.S.Resources.Where(r => string.Equals(r.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase) && r.Resource.Type == WebSiteManagementClient.FarmType)
                        .Select(r => ArmStore.Read<ServerFarmWithRichSku>(r.Resource)).ToList()
                };
            }
        }

        /// <summary>Removes the plan; a plan that still has sites is refused, as App Service does.</summary>
        public Task DeleteServerFarmAsync(string resourceGroupName, string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S)
            {
                var farm = c.Read<ServerFarmWithRichSku>(resourceGroupName, WebSiteManagementClient.FarmType, name);
                if (c.S.Resources.Any(r => r.Resource.Type == WebSiteManagementClient.SiteType && ArmStore.Read<Site>(r.Resource).ServerFarmId == farm.Id))
                    throw new CloudException("Server farm '" + name + "' cannot be deleted because it has web app(s) assigned to it.") { Response = new HttpResponseMessageWrapper(new HttpResponseMessage(HttpStatusCode.Conflict), null) };
                c.S.Resources.RemoveAll(r => r.Resource.Id == farm.Id);
                return Task.FromResult(0);
            }
        }
    }

    public class SitesOperations
    {
        private readonly WebSiteManagementClient c;
        internal SitesOperations(WebSiteManagementClient c) { this.c = c; }

        private Site Site(string group, string name) => c.Read<Site>(group, WebSiteManagementClient.SiteType, name);

        private T Part<T>(string group, string site, string part) where T : WebResource, new()
        {
            var owner = Site(group, site);
            try { return c.Read<T>(group, WebSiteManagementClient.ConfigType, site + "/" + part); }
            catch (CloudException) { return new T { Name = part, Location = owner.Location }; }
        }

        private T SavePart<T>(string group, string site, string part, T value) where T : WebResource
        {
            Site(group, site);
            return c.Write<T>(group, WebSiteManagementClient.ConfigType, site + "/" + part, value);
        }

        public Site GetSite(string resourceGroupName, string name) { lock (c.S) return Site(resourceGroupName, name); }
        public Task<Site> GetSiteAsync(string resourceGroupName, string name, CancellationToken cancellationToken = default(CancellationToken)) => Task.FromResult(GetSite(resourceGroupName, name));

        public Task<Site> CreateOrUpdateSiteAsync(string resourceGroupName, string name, Site siteEnvelope, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S)
            {
                if (siteEnvelope.ServerFarmId != null && !c.S.Resources.Any(r => r.Resource.Id.Equals(siteEnvelope.ServerFarmId, StringComparison.OrdinalIgnoreCase)))
                    throw new CloudException("Server farm " + siteEnvelope.ServerFarmId + " not found.") { Response = new HttpResponseMessageWrapper(new HttpResponseMessage(HttpStatusCode.NotFound), null) };
                var host = name.ToLowerInvariant() + ".azurewebsites.net";
                siteEnvelope.State = "Running";
                siteEnvelope.DefaultHostName = host;
                siteEnvelope.HostNames = siteEnvelope.HostNames ?? new List<string> { host };
                siteEnvelope.EnabledHostNames = siteEnvelope.EnabledHostNames ?? new List<string> { host, name.ToLowerInvariant() + ".scm.azurewebsites.net" };
                return Task.FromResult(c.Write<Site>(resourceGroupName, WebSiteManagementClient.SiteType, name, siteEnvelope));
            }
        }

        public Task DeleteSiteAsync(string resourceGroupName, string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S)
            {
                var site = Site(resourceGroupName, name);
                c.S.Resources.RemoveAll(r => r.Resource.Id == site.Id || r.Resource.Name.StartsWith(name + "/", StringComparison.OrdinalIgnoreCase) && r.Resource.Type.StartsWith(WebSiteManagementClient.SiteType + "/"));
                return Task.FromResult(0);
            }
        }

        public Task<AzureOperationResponse<SiteConfig>> GetSiteConfigWithHttpMessagesAsync(string resourceGroupName, string name, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) return Task.FromResult(WebSiteManagementClient.Response(Part<SiteConfig>(resourceGroupName, name, "web")));
        }

        public Task<AzureOperationResponse<SiteConfig>> UpdateSiteConfigWithHttpMessagesAsync(string resourceGroupName, string name, SiteConfig siteConfig, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) return Task.FromResult(WebSiteManagementClient.Response(SavePart(resourceGroupName, name, "web", siteConfig)));
        }

        public Task<AzureOperationResponse<StringDictionary>> ListSiteAppSettingsWithHttpMessagesAsync(string resourceGroupName, string name, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) return Task.FromResult(WebSiteManagementClient.Response(Part<StringDictionary>(resourceGroupName, name, "appsettings")));
        }

        public Task<AzureOperationResponse<StringDictionary>> UpdateSiteAppSettingsWithHttpMessagesAsync(string resourceGroupName, string name, StringDictionary appSettings, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) return Task.FromResult(WebSiteManagementClient.Response(SavePart(resourceGroupName, name, "appsettings", appSettings)));
        }

        public Task<AzureOperationResponse<ConnectionStringDictionary>> ListSiteConnectionStringsWithHttpMessagesAsync(string resourceGroupName, string name, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) return Task.FromResult(WebSiteManagementClient.Response(Part<ConnectionStringDictionary>(resourceGroupName, name, "connectionstrings")));
        }

        public Task<AzureOperationResponse<ConnectionStringDictionary>> UpdateSiteConnectionStringsWithHttpMessagesAsync(string resourceGroupName, string name, ConnectionStringDictionary connectionStrings, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) return Task.FromResult(WebSiteManagementClient.Response(SavePart(resourceGroupName, name, "connectionstrings", connectionStrings)));
        }

        public async Task<ConnectionStringDictionary> UpdateSiteConnectionStringsAsync(string resourceGroupName, string name, ConnectionStringDictionary connectionStrings, CancellationToken cancellationToken = default(CancellationToken))
            => (await UpdateSiteConnectionStringsWithHttpMessagesAsync(resourceGroupName, name, connectionStrings)).Body;

        public Task<HostNameBinding> CreateOrUpdateSiteHostNameBindingAsync(string resourceGroupName, string name, string hostName, HostNameBinding hostNameBinding, CancellationToken cancellationToken = default(CancellationToken))
        {
            // This stub makes no domain ownership check, so any host name is accepted, bound and
            // added to the site's host names. App Service refuses to bind a custom host name until
            // its DNS records (a CNAME or a TXT verification record) point at the app.
            lock (c.S)
            {
                var site = Site(resourceGroupName, name);
                var binding = c.Write<HostNameBinding>(resourceGroupName, WebSiteManagementClient.BindingType, name + "/" + hostName, hostNameBinding);
                if (!site.HostNames.Contains(hostName, StringComparer.OrdinalIgnoreCase))
                {
                    site.HostNames.Add(hostName);
                    site.EnabledHostNames?.Add(hostName);
                    c.Write<Site>(resourceGroupName, WebSiteManagementClient.SiteType, name, site);
                }
                return Task.FromResult(binding);
            }
        }

        /// <summary>The site's Web Deploy publishing profile (publish URL and the site's own generated credentials).</summary>
        public Task<Stream> ListSitePublishingProfileXmlAsync(string resourceGroupName, string name, CsmPublishingProfileOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The options argument and its Format are ignored, and the XML holds only a Web Deploy
            // profile. The real service also returns FTP publishing profiles and honours the
            // requested format.
            lock (c.S)
            {
                var site = Site(resourceGroupName, name);
                var credentials = Part<StringDictionary>(resourceGroupName, name, "publishingcredentials");
                if (!credentials.Properties.ContainsKey("password"))
                {
                    credentials.Properties["userName"] = "$" + name;
                    credentials.Properties["password"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                    SavePart(resourceGroupName, name, "publishingcredentials", credentials);
                }
                var xml = "<publishData><publishProfile profileName=\"" + name + " - Web Deploy\" publishMethod=\"MSDeploy\" publishUrl=\"" + name.ToLowerInvariant() + ".scm.azurewebsites.net:443\" msdeploySite=\"" + name
                    + "\" userName=\"" + credentials.Properties["userName"] + "\" userPWD=\"" + credentials.Properties["password"] + "\" destinationAppUrl=\"http://" + site.DefaultHostName + "\" /></publishData>";
                return Task.FromResult<Stream>(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            }
        }
    }

    public class CertificatesOperations
    {
        private readonly WebSiteManagementClient c;
        internal CertificatesOperations(WebSiteManagementClient c) { this.c = c; }

        public Task<AzureOperationResponse<CertificateCollection>> GetCertificatesWithHttpMessagesAsync(string resourceGroupName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Every certificate in the group comes back in one collection whose NextLink is null,
            // so there is never a further page to fetch.
            lock (c.S)
            {
                c.S.Group(resourceGroupName);
                var certificates = c.S.Resources.Where(r => string.Equals(r.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase) && r.Resource.Type == WebSiteManagementClient.CertificateType)
                    .Select(r => ArmStore.Read<Certificate>(r.Resource)).ToList();
                return Task.FromResult(WebSiteManagementClient.Response(new CertificateCollection { Value = certificates }));
            }
        }
    }
}
