/*
 * Wraps the Azure management SDKs for SQL, resource groups and template deployments, compute,
 * networking, storage and App Service behind one object built from a service principal and a
 * subscription id. Two credential paths feed the clients. GetTokenCredential keeps a bearer token
 * for ten minutes and serves the subscription, resource, compute and network clients, while
 * GetServiceCreds keeps one Rest login per instance and serves the SQL, storage and web clients.
 * Most operations open a fresh client, make one or a few calls and dispose it, so the only state
 * an instance carries between calls is its two cached credentials. The VM size cache and the token
 * lock are static, so every instance in the process shares them, and many lookups turn a not-found
 * reply into null rather than an exception.
 */
using SelbeLix.WAP.VConnect.ApiClient;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure;
using Microsoft.Azure.Management.Compute;
using Microsoft.Azure.Management.Compute.Models;
using Microsoft.Azure.Management.Network;
using Microsoft.Azure.Management.Network.Models;
using Microsoft.Azure.Management.Resources;
using Microsoft.Azure.Management.Resources.Models;
using Microsoft.Azure.Management.Sql.Fluent;
using Microsoft.Azure.Management.Sql.Fluent.Models;
using Microsoft.Azure.Management.Storage;
using Microsoft.Azure.Management.Storage.Models;
using Microsoft.Azure.Management.WebSites;
using Microsoft.Azure.Management.WebSites.Models;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Rest.Azure;
using Microsoft.Rest.Azure.Authentication;
using Newtonsoft.Json;
using Microsoft.Azure.Management.Sql.Fluent.Models;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using Microsoft.Azure.Storage.DataMovement;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.Management.Compute.Models;
using System.Collections.Concurrent;
using Hyak.Common;
using Microsoft.Azure.Subscriptions.Models;
using Microsoft.Azure.Management.Sql.Fluent;
using System.IO;
using Microsoft.Azure.Subscriptions;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System.Net;
using Microsoft.Azure;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
  public class ArmHelper
  {
    /// <summary>
    /// Tag keys for resource groups. CreateOrUpdateNetwork stamps the subscription, user and
    /// created-by keys on any group it has to create, and GetResourceGroupsTask can filter groups
    /// by a tag name and value such as these.
    /// </summary>
    public const string RgwapTenantIdTagName = "WAPSubscriptionId";
    public const string RgwapTenantUserTagName = "WAPUserId";
    public const string RgwapTenantResourceGroupId = "WAPResourceGroupId";
    public const string RgwapCreatedByServiceTagName = "CreatedBy";
    /// <summary>
    /// The service-principal id and secret are passed unchanged to both the ADAL token request and
    /// the Rest silent login. Nothing here checks them, so bad values surface only on the first
    /// Azure call.
    /// </summary>
    private readonly string _applicationId;
    private readonly string _password;
    /// <summary>
    /// Both login paths use this tenant, and when no authority is given, GetTokenAsync builds its
    /// default authority from it.
    /// </summary>
    private readonly string _tenantId;
    /// <summary>
    /// These optional resource and authority overrides apply to the token path only. Null or empty
    /// values fall back to the defaults inside GetTokenAsync, and a resourceUrl passed to
    /// GetTokenCredential takes precedence over the stored one.
    /// </summary>
    private readonly string _resourceUrl;
    private readonly string _authority;
    /// <summary>
    /// When true, GetTokenCredential fetches and stores a new token on every call and GetTokenAsync
    /// clears the ADAL cache first, so the ten-minute reuse is switched off.
    /// </summary>
    private readonly bool _isNoCache;
    /// <summary>
    /// The reuse window is measured from when the credential was stored here, using local
    /// DateTime.Now, and not from the token's own expiry as reported by Azure.
    /// </summary>
    private readonly TimeSpan TokenExpiryTime = TimeSpan.FromMinutes(10);
    private TokenCloudCredentials _tokenCreds;
    /// <summary>
    /// MinValue plus ten minutes is still far in the past, so the age test alone would also force a
    /// fetch on the first call.
    /// </summary>
    private DateTime _tokenObtainedTime = DateTime.MinValue;
    /// <summary>
    /// DeleteResource uses this ARM API version when the caller passes none.
    /// </summary>
    public const string azureResourceManagementApiVersion = "2016-09-01";
    /// <summary>
    /// GetServiceCreds sets this lazily and never resets it, so the same login object backs every
    /// SQL, storage and web client this instance creates.
    /// </summary>
    private Microsoft.Rest.ServiceClientCredentials _serviceClientCredentials = null;
    /// <summary>
    /// The lock is static, so token swaps in all ArmHelper instances serialize on this one object,
    /// even though each instance keeps its own token fields.
    /// </summary>
    private static object _tokenUpdateLock = new object();
    /// <summary>
    /// GetVmSize fills this from whichever location first misses. Entries are never removed or
    /// refreshed for the life of the process.
    /// </summary>
    private static Dictionary<string, VirtualMachineSize> _vMSizeCache = new Dictionary<string, VirtualMachineSize>();
    /// <summary>
    /// This lock guards the merge into the size cache, while the first ContainsKey check in
    /// GetVmSize runs outside it.
    /// </summary>
    private static object _vmSizeCacheUpdateLock = new object();

    /// <summary>
    /// Unlike GetSqlServer below, any failure here propagates to the caller as an exception,
    /// including a missing server.
    /// </summary>
    public virtual async Task<ServerInner> GetDataBaseServer(string resourceGroupName, string serverName)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        return await sqlMgmtClient.Servers.GetAsync(resourceGroupName, serverName);
      }
    }

    /// <summary>
    /// Returns the rules from a single list call for one server. Failures propagate without being
    /// translated.
    /// </summary>
    public virtual async Task<IEnumerable<FirewallRuleInner>> GetSqlServerFirewallRules(string resourceGroupName, string serverName)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        return await sqlMgmtClient.FirewallRules.ListByServerAsync(resourceGroupName, serverName);
      }
    }

    /// <summary>
    /// This is create-or-update, so an existing server with this name is updated instead of causing
    /// an error. The administrator password goes into the request body as given.
    /// </summary>
    public virtual async Task<ServerInner> CreateOrUpdateDataBaseServer(string resourceGroupName, string location, string serverName, string serverAdmin, string serverAdminPassword)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        return await sqlMgmtClient.Servers.CreateOrUpdateAsync(
          resourceGroupName,
          serverName,
          new ServerInner
          {
            Location = location,
            AdministratorLogin = serverAdmin,
            AdministratorLoginPassword = serverAdminPassword
          });
      }
    }

    /// <summary>
    /// Rules are keyed by name within the server, so reusing a name updates that rule's range. The
    /// start and end addresses are passed through without any check on their order or format.
    /// </summary>
    public virtual async Task<FirewallRuleInner>CreateOrUpdateFirewallRule(string resourceGroupName, string serverName, string firewallRuleName, string startIpAddress, string endIpAddress)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        return await sqlMgmtClient.FirewallRules.CreateOrUpdateAsync(
          resourceGroupName,
          serverName,
          firewallRuleName,
          new FirewallRuleInner
          {
            StartIpAddress = startIpAddress,
            EndIpAddress = endIpAddress
          });
      }
    }

    /// <summary>
    /// Pool and per-database DTU limits are passed straight through. Nothing here checks that the
    /// minimum is at or below the maximum, or that the values suit the edition, so a mismatch comes
    /// back as a service error.
    /// </summary>
    public virtual async Task<ElasticPoolInner> CreateOrUpdateElasticDatabasePool(string resourceGroupName, string serverName, string poolName, string poolEdition, int poolDtus, int databaseMinDtus, int databaseMaxDtus)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        return await sqlMgmtClient.ElasticPools.CreateOrUpdateAsync(
          resourceGroupName: resourceGroupName,
          serverName: serverName,
          elasticPoolName: poolName,
          parameters: new ElasticPoolInner
          {
            Edition = poolEdition,
            Dtu = poolDtus,
            DatabaseDtuMin = databaseMinDtus,
            DatabaseDtuMax = databaseMaxDtus
          });
      }
    }

    /// <summary>
    /// Removes the pool by name. Errors propagate unchanged.
    /// </summary>
    public virtual async Task DeleteElasticDatabasePool(string resourceGroupName, string serverName, string poolName)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        await sqlMgmtClient.ElasticPools.DeleteAsync(
          resourceGroupName: resourceGroupName,
          serverName: serverName,
          elasticPoolName: poolName);
      }
    }

    /// <summary>
    /// Both poolName and edition are copied into the request as given, so a caller may leave either
    /// one null, and edition is null by default.
    /// </summary>
    public virtual async Task<DatabaseInner> CreateOrUpdateDatabase(string resourceGroupName, string location, string serverName, string databaseName, string poolName, string edition = null)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        return await sqlMgmtClient.Databases.CreateOrUpdateAsync(
          resourceGroupName,
          serverName,
          databaseName,
          new DatabaseInner()
          {
            Location = location,
            ElasticPoolName = poolName,
            Edition = edition
          });
      }
    }

    /// <summary>
    /// No status is swallowed here, unlike the web-site and server-farm deletes further down; any
    /// exception propagates.
    /// </summary>
    public virtual async Task DeleteSqlServer(string resourceGroupName, string serverName)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        await sqlMgmtClient.Servers.DeleteAsync(
          resourceGroupName,
          serverName);
      }
    }

    /// <summary>
    /// Removes one firewall rule by name, and any exception propagates to the caller.
    /// </summary>
    public virtual async Task DeleteSqlServerFirewallRule(string resourceGroupName, string serverName, string ruleName)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        await sqlMgmtClient.FirewallRules.DeleteAsync(
          resourceGroupName,
          serverName,
          ruleName);
      }
    }

    /// <summary>
    /// Removes one database by name, and any exception propagates to the caller.
    /// </summary>
    public virtual async Task DeleteSqlDatabase(string resourceGroupName, string serverName, string databaseName)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        await sqlMgmtClient.Databases.DeleteAsync(
          resourceGroupName,
          serverName,
          databaseName);
      }
    }

    /// <summary>
    /// The caller owns the returned client and must dispose it, as each SQL method here does with a
    /// using block. The subscription comes from this instance.
    /// </summary>
    public async Task<SqlManagementClient> GetSqlClient()
    {
      return new SqlManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId };
    }

    /// <summary>
    /// Returns only the first page the service hands back; its NextPageLink is not followed here.
    /// </summary>
    public virtual async Task<IPage<ServerInner>> GetSqlServers(string resourceGroupName)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        return await sqlMgmtClient.Servers.ListByResourceGroupAsync(resourceGroupName);
      }
    }

    /// <summary>
    /// Any exception becomes null, not only not-found, so a credential or network failure looks the
    /// same to the caller as a missing server.
    /// </summary>
    public virtual async Task<ServerInner> GetSqlServer(string resourceGroupName, string serverName)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        try
        {
          return await sqlMgmtClient.Servers.GetAsync(resourceGroupName, serverName);
        }
        catch (Exception)
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Returns the databases of one server from a single list call.
    /// </summary>
    public virtual async Task<IEnumerable<DatabaseInner>> GetSqlDatabases(string resourceGroupName, string serverName)
    {
      using (SqlManagementClient sqlMgmtClient = await GetSqlClient())
      {
        return await sqlMgmtClient.Databases.ListByServerAsync(resourceGroupName, serverName);
      }
    }

    /// <summary>
    /// The constructor sets this once. It is then stamped on every management client and every
    /// token credential this instance builds.
    /// </summary>
    public string SubscriptionId { get; private set; }

    #region "Constructor and Init"

    /// <summary>
    /// Returns a cached size by name only; the cache is static and keyed by size name alone, so a
    /// size listed for one location is served for every location once cached.
    /// </summary>
    public async Task<VirtualMachineSize> GetVmSize(string location, string name)
    {
      // check cache
      if (_vMSizeCache.ContainsKey(name))
        return _vMSizeCache[name];

      //No Cache - get all sizes from azure and cache it
      List<VirtualMachineSize> _sizes = new List<VirtualMachineSize>();
      // The size list for the location is fetched before the lock is taken, so two callers that
      // miss at the same time both call Azure; only the merge below is serialized.
      using (var client = await GetComputeManagementClient())
      {
        // Every size returned for the location is kept, so one miss fills the cache for every name
        // in that list, not only the one asked for.
        var sizes = await client.VirtualMachineSizes.ListAsync(location);
        _sizes.AddRange(sizes);
      }

      //seems to be that everynode tries to update the dictionary
      //lets they load sizes from Azure & then serialize to refresh the cache
      lock (_vmSizeCacheUpdateLock)
      {
        //if someone updated the cache then return the size
        if (_vMSizeCache.ContainsKey(name))
          return _vMSizeCache[name];

        //update dictionary
        foreach (var size in _sizes)
        {
          // Guards against duplicate keys when two callers merge the same size list, since
          // Dictionary.Add throws on a duplicate name.
          if (!_vMSizeCache.ContainsKey(size.Name))
          {
            // Entries already present are kept, so the first location that supplies a name decides
            // the cached object.
            _vMSizeCache.Add(size.Name, size);
          }
        }

        // A name that is still absent after the merge is not stored as a miss, so every later call
        // for it goes to Azure again.
        if (_vMSizeCache.ContainsKey(name))
          return _vMSizeCache[name];
      }
      // Null means the name is not among the sizes Azure returned for this location.
      return null;
    }

    /// <summary>
    /// No local age check applies on this path: the object from the first login is kept for the
    /// life of the instance, unlike the ten-minute token below.
    /// </summary>
    protected virtual async Task<Microsoft.Rest.ServiceClientCredentials> GetServiceCreds()
    {
      // The credential is built once per instance and reused for every later call; the null check
      // is not locked, so two first callers may both log in.
      return _serviceClientCredentials ?? (_serviceClientCredentials = await ApplicationTokenProvider.LoginSilentAsync(_tenantId, _applicationId, _password));
    }

    /// <summary>
    /// With caching on and a fresh token stored, the resourceUrl argument is ignored and the stored
    /// credential comes back unchanged, whatever resource it was issued for.
    /// </summary>
    public async Task<TokenCloudCredentials> GetTokenCredential(string resourceUrl = null)
    {
      // The token is refreshed when caching is off, none exists yet, or it is older than ten
      // minutes. For example, a token obtained at 09:00 is reused until 09:10 and fetched again
      // after that.
      if (_isNoCache || _tokenCreds == null || _tokenObtainedTime + TokenExpiryTime < DateTime.Now)
      {
        // When both the argument and the stored resourceUrl are null, GetTokenAsync applies its
        // own default resource.
        var token = await GetTokenAsync(_applicationId, _password, _tenantId, resourceUrl ?? _resourceUrl, _authority, _isNoCache);
        // The token is fetched outside the lock, and the lock only guards the swap of the stored
        // credential.
        lock (_tokenUpdateLock)
        {
          //Second thread to verify that another thread hasn't updated the token 
          if (_isNoCache || _tokenCreds == null || _tokenObtainedTime + TokenExpiryTime < DateTime.Now)
          {
            _tokenObtainedTime = DateTime.Now;
            // The credential always carries SubscriptionId, whatever resourceUrl was asked for.
            // With caching on, a token for a different resource is kept only if none is stored or
            // the stored one has expired.
            _tokenCreds = new TokenCloudCredentials(SubscriptionId, token);
          }
        }
      }
      // This returns the shared field rather than a local. When two callers race with caching off,
      // each may receive whichever credential was stored last.
      return _tokenCreds;
    }

    /// <summary>
    /// Only stores its arguments. No token or login is requested until the first operation needs
    /// one, so a bad secret shows up there rather than here.
    /// </summary>
    public ArmHelper(string applicationId, string password, string subscriptionId, string tenantId, string resourceUrl = null, string authority = null, bool isNoCache = false)
    {
      _applicationId = applicationId;
      _password = password;
      SubscriptionId = subscriptionId;
      _tenantId = tenantId;
      _resourceUrl = resourceUrl;
      _authority = authority;
      _isNoCache = isNoCache;
    }
    #endregion
    /// <summary>
    /// Returns the existing group when found; otherwise creates it. Errors other than not-found or
    /// no-content are rethrown.
    /// </summary>
    public async Task<Microsoft.Azure.AzureOperationResponse> CreateResourceGroupIfNotExists(string resourceGroupName, string location)
    {
      // Both paths return the response as the base AzureOperationResponse type: the lookup's when
      // the group exists, and the create call's otherwise.
      using (ResourceManagementClient resourceManagementClient = await GetResourceManagementClient())
      {
        try
        {
          // A successful lookup returns at once, so an existing group's location is never compared
          // with the one asked for.
          var resourceGroup = await resourceManagementClient.ResourceGroups.GetAsync(resourceGroupName);
          if (resourceGroup != null)
            return resourceGroup;
        }
        catch (Hyak.Common.CloudException hce)
        {
          // if resource group doesn't exist, create it
          if (hce.IsFatal()) throw;
          // NoContent is treated like NotFound, so either reply falls through to the create below;
          // every other status, such as a forbidden reply, is rethrown.
          if (hce.Response.StatusCode != System.Net.HttpStatusCode.NotFound && hce.Response.StatusCode != System.Net.HttpStatusCode.NoContent)
          {
            throw;
          }
        }
        catch (Microsoft.Rest.Azure.CloudException ce)
        {
          // if resource group doesn't exist, create it
          if (ce.IsFatal()) throw;
          if (ce.Response.StatusCode != System.Net.HttpStatusCode.NotFound && ce.Response.StatusCode != System.Net.HttpStatusCode.NoContent)
          {
            throw;
          }
        }

        // The group is reached here only after a lookup miss; it is created with no tags.
        var resourceGroup1 = await resourceManagementClient.ResourceGroups.CreateOrUpdateAsync(
           resourceGroupName,
           new Microsoft.Azure.Management.Resources.Models.ResourceGroup
           {
             Location = location
           });

        return resourceGroup1;
      }
    }

    /// <summary>
    /// Locations come from the subscription endpoint for SubscriptionId and are cut down to name
    /// and display name. The Select is deferred, but it runs over a list already received, so
    /// enumerating it makes no further calls.
    /// </summary>
    public async Task<IEnumerable<AzureLocation>> ListLocations()
    {
      var subClient = await GetSubscriptionClient();
      var locations = await subClient.Subscriptions.ListLocationsAsync(SubscriptionId);
      var retValue = locations.Locations.Select(l => new AzureLocation
      {
        Name = l.Name,
        DisplayName = l.DisplayName
      });
      return retValue;
    }

    /// <summary>
    /// The returned client is not disposed here; the caller owns it.
    /// </summary>
    public async Task<SubscriptionClient> GetSubscriptionClient()
    {
      var creds = await GetTokenCredential();
      return new SubscriptionClient(creds);
    }

    /// <summary>
    /// The caller owns the returned client and must dispose it. It shares the cached cloud token.
    /// </summary>
    public async Task<ResourceManagementClient> GetResourceManagementClient()
    {
      return new ResourceManagementClient(await GetTokenCredential());
    }

    public async Task<ComputeManagementClient> GetComputeManagementClient()
    {
      // The compute client takes the raw bearer string from the cached token credential, so it
      // shares the ten-minute refresh rule.
      return new ComputeManagementClient(new Microsoft.Rest.TokenCredentials((await GetTokenCredential()).Token)) { SubscriptionId = SubscriptionId };
    }

    /// <summary>
    /// The network client takes the cloud token credential directly, so it follows the ten-minute
    /// refresh rule. The caller must dispose it.
    /// </summary>
    public async Task<NetworkResourceProviderClient> GetNetworkManagementClient()
    {
      return new NetworkResourceProviderClient(await GetTokenCredential());
    }

    public async Task<StorageManagementClient> GetStorageManagementClient()
    {
      // Storage, SQL and web clients use the service-principal login instead of the token cache.
      return new StorageManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId };
    }

    /// <summary>
    /// Reads one deployment by name through a fresh client on the cached token. GetDeployment
    /// further down makes the same call through GetResourceManagementClient.
    /// </summary>
    public async Task<DeploymentGetResult> GetTemplateDeployment(string resourceGroupName, string deploymentName)
    {
      using (ResourceManagementClient templateDeploymentClient = new ResourceManagementClient(await GetTokenCredential()))
      {
        return await templateDeploymentClient.Deployments.GetAsync(resourceGroupName, deploymentName);
      }
    }

    /// <summary>
    /// This is the instance form of the static overload below, and it supplies the cached token
    /// credential.
    /// </summary>
    public async Task<DeploymentOperationsCreateResult> CreateTemplateDeploymentJson(string templateJson, string parametersJson, string resourceGroupName, string deploymentName)
    {
      var deploymentResult = await CreateTemplateDeploymentJson(await GetTokenCredential(), templateJson, parametersJson, resourceGroupName, deploymentName);
      return deploymentResult;
    }

    public async Task<ResourceGroupExtended> GetResourceGroup(string resourceGroupName)
    {
      using (ResourceManagementClient templateDeploymentClient = new ResourceManagementClient(await GetTokenCredential()))
      {
        try
        {
          var result = await templateDeploymentClient.ResourceGroups.GetAsync(resourceGroupName);
          return result.ResourceGroup;
        }
        catch (Hyak.Common.CloudException ce)
        {
          // A missing group yields null instead of an exception; any other cloud error propagates.
          if ((ce.Response != null) && (ce.Response.StatusCode == System.Net.HttpStatusCode.NotFound))
          {
            return null;
          }
          throw;
        }
      }
    }

    /// <summary>
    /// Filters groups by one tag name and value. When top is set, it caps how many groups the
    /// single returned page holds.
    /// </summary>
    public async Task<ResourceGroupListResult> GetResourceGroupsTask(string tagName, string tagValue, int? top = null)
    {
      using (ResourceManagementClient templateDeploymentClient = new ResourceManagementClient(await GetTokenCredential()))
      {
        try
        {
          var result = await templateDeploymentClient.ResourceGroups.ListAsync(new ResourceGroupListParameters
          {
            TagName = tagName,
            TagValue = tagValue,
            Top = top
          });
          return result;
        }
        catch (Hyak.Common.CloudException ce)
        {
          if ((ce.Response != null) && (ce.Response.StatusCode == System.Net.HttpStatusCode.NotFound))
          {
            return null;
          }
          throw;
        }
      }
    }

    /// <summary>
    /// Lists the groups in the subscription with no filter. NotFound becomes null.
    /// </summary>
    public async Task<ResourceGroupListResult> GetResourceGroupsTask()
    {
      using (ResourceManagementClient templateDeploymentClient = new ResourceManagementClient(await GetTokenCredential()))
      {
        try
        {
          var result = await templateDeploymentClient.ResourceGroups.ListAsync(null);
          return result;
        }
        catch (Hyak.Common.CloudException ce)
        {
          if ((ce.Response != null) && (ce.Response.StatusCode == System.Net.HttpStatusCode.NotFound))
          {
            return null;
          }
          throw;
        }
      }
    }

    /// <summary>
    /// A null resourceType lists resources of every type in the group. Only the first page is
    /// returned; pass its NextLink to GetResourcesNextTask to read the rest.
    /// </summary>
    public async Task<ResourceListResult> GetResourcesTask(string resourceGroupName, string resourceType = null, int? top = null)
    {
      using (ResourceManagementClient templateDeploymentClient = new ResourceManagementClient(await GetTokenCredential()))
      {
        return await templateDeploymentClient.Resources.ListAsync(new ResourceListParameters
        {
          ResourceGroupName = resourceGroupName,
          ResourceType = resourceType,
          Top = top
        });
      }
    }

    /// <summary>
    /// Follows a next-page link returned by GetResourcesTask or by an earlier call to this method.
    /// </summary>
    public async Task<ResourceListResult> GetResourcesNextTask(string nextLink)
    {
      using (ResourceManagementClient templateDeploymentClient = new ResourceManagementClient(await GetTokenCredential()))
      {
        return await templateDeploymentClient.Resources.ListNextAsync(nextLink);
      }
    }

    public async Task<Microsoft.Azure.AzureOperationResponse> DeleteResource(string resourceGroupName, string resourceName, string resourceType, string apiVersion = azureResourceManagementApiVersion)
    {
      using (ResourceManagementClient resourceManagementClient = await GetResourceManagementClient())
      {
        // The type string carries the provider namespace and type together, for example
        // "Microsoft.Network/publicIPAddresses".
        ResourceIdentity resourceEntity = new ResourceIdentity(resourceName, resourceType, apiVersion);

        return await resourceManagementClient.Resources.DeleteAsync(resourceGroupName, resourceEntity);
      }
    }

    /// <summary>
    /// This is create-or-update, so an existing group with this name is updated with these tags and
    /// this location rather than refused. Only the group object is returned, not the status.
    /// </summary>
    public async Task<ResourceGroupExtended> CreateResourceGroup(string resourceGroupName, IDictionary<string, string> tags, string location)
    {
      var resourceGroup = new ResourceGroup
      {
        Location = location,
        Tags = tags
      };
      using (ResourceManagementClient resourceManagementClient = new ResourceManagementClient(await GetTokenCredential()))
      {
        var resourceGroupResult = await resourceManagementClient.ResourceGroups.CreateOrUpdateAsync(resourceGroupName, resourceGroup);
        return resourceGroupResult.ResourceGroup;
      }
    }

    /// <summary>
    /// Several WAP power verbs share one Azure action: "off", "suspend" and "standbyGuest" all
    /// power off, "reset" and "rebootGuest" both restart, and "shutdownGuest" deallocates. Matching
    /// ignores case, and any other verb throws.
    /// </summary>
    public async Task<Microsoft.Rest.Azure.AzureOperationResponse<OperationStatusResponse>> VirtualMachineOp(string resourceGroupName, string vmName, string operation)
    {
      // One compute client serves whichever branch matches. A null operation throws
      // NullReferenceException at the first Equals, before any call reaches Azure.
      using (ComputeManagementClient client = await GetComputeManagementClient())
      {
        if (operation.Equals("on", StringComparison.OrdinalIgnoreCase))
        {
          // These calls, unlike the Begin form used for shutdownGuest, wait for Azure to finish
          // the operation before returning its status response.
          return await client.VirtualMachines.StartWithHttpMessagesAsync(resourceGroupName, vmName);
        }
        else if (operation.Equals("off", StringComparison.OrdinalIgnoreCase))
        {
          // Power off stops the VM but keeps its compute allocated in Azure, unlike the deallocate
          // that shutdownGuest uses.
          return await client.VirtualMachines.PowerOffWithHttpMessagesAsync(resourceGroupName, vmName);
        }
        else if (operation.Equals("suspend", StringComparison.OrdinalIgnoreCase))
        {
          return await client.VirtualMachines.PowerOffWithHttpMessagesAsync(resourceGroupName, vmName);
        }
        else if (operation.Equals("reset", StringComparison.OrdinalIgnoreCase))
        {
          return await client.VirtualMachines.RestartWithHttpMessagesAsync(resourceGroupName, vmName);
        }
        else if (operation.Equals("rebootGuest", StringComparison.OrdinalIgnoreCase))
        {
          return await client.VirtualMachines.RestartWithHttpMessagesAsync(resourceGroupName, vmName);
        }
        else if (operation.Equals("shutdownGuest", StringComparison.OrdinalIgnoreCase))
        {
          // This only begins the deallocation and returns without waiting for it to finish.
          return await client.VirtualMachines.BeginDeallocateWithHttpMessagesAsync(resourceGroupName, vmName);
        }
        else if (operation.Equals("standbyGuest", StringComparison.OrdinalIgnoreCase))
        {
          return await client.VirtualMachines.PowerOffWithHttpMessagesAsync(resourceGroupName, vmName);
        }
        // The message echoes the verb exactly as it was passed.
        throw new SelbeLixOpError("Invaild/Unknown power operation : " + operation);
      }
    }

    /// <summary>
    /// Deletes the VM first, then tries to remove its NICs and any resources tagged associatedVM
    /// with this VM's name. Disk URIs are collected but not acted on here.
    /// </summary>
    public async Task<Microsoft.Rest.Azure.AzureOperationResponse<OperationStatusResponse>> DeleteVirtualMachine(string resourceGroupName, string vmName, string apiVersion = "2015-06-15")
    {
      var disks = new List<string>();
      var networkInterfaces = new List<string>();
      Microsoft.Rest.Azure.AzureOperationResponse<OperationStatusResponse> response;
      // One compute client covers the read and the VM delete. The cleanup below opens
      // resource-management clients instead.
      using (ComputeManagementClient client = await GetComputeManagementClient())
      {
        // The VM is read before deletion, because its NIC ids and disk URIs cannot be read once it
        // is gone.
        var vm = await client.VirtualMachines.GetAsync(resourceGroupName, vmName, InstanceViewTypes.InstanceView);
        // A VM with no network profile or storage profile throws here, before anything has been
        // deleted.
        var nics = vm.NetworkProfile.NetworkInterfaces;
        networkInterfaces.AddRange(nics.Select(n => n.Id));
        var f = vm.StorageProfile.DataDisks;
        // Only disks that have a Vhd URI are collected; managed disks have none and are skipped.
        disks.AddRange(f.Where(d => d.Vhd != null).Select(d => d.Vhd.Uri));
        var osDisk = vm.StorageProfile.OsDisk;
        if (osDisk.Vhd != null)
          disks.Add(osDisk.Vhd.Uri);
        // This waits for the VM deletion to finish. Azure does not remove a NIC that is still
        // attached to a VM, which is why the NIC cleanup comes after this call.
        response = await client.VirtualMachines.DeleteWithHttpMessagesAsync(resourceGroupName, vmName);
      }

      //Attempt(Not Guranteed) to clean the network interfaces
      foreach (var nic in networkInterfaces)
      {
        // A failure for one NIC is swallowed, so the loop still tries the rest.
        try
        {
          using (ResourceManagementClient rg = await GetResourceManagementClient())
          {
            // The NIC is deleted in the VM's resource group, not in the group named inside its id;
            // only its name, type and namespace are taken from the id.
            var re = GetResourceEntity(nic, apiVersion);
            var x = await rg.Resources.DeleteAsync(resourceGroupName, re);
            // Any status other than 202 Accepted is logged but not retried.
            if(x.StatusCode!=System.Net.HttpStatusCode.Accepted)
              EventLogLogger.LogError("Not able to delete the attached network interface");
          }
        }
        catch (Exception)
        {
        }
      }

      // The tag lookup runs even when some NIC deletions failed.
      using (ResourceManagementClient rg = await GetResourceManagementClient())
      {
        //filter with VM tag
        var res = await rg.Resources.ListAsync(new ResourceListParameters
        {
          ResourceGroupName = resourceGroupName,
          TagName = "associatedVM",
          TagValue = vmName
        });
        // Only the first page of tagged resources is handled, because its NextLink is not
        // followed.
        foreach (var r in res.Resources)
        {
          try
          {
            // Every tagged resource is deleted with the same API version, whatever its type.
            var resEntity = GetResourceEntity(r.Id, apiVersion);
            var x = await rg.Resources.DeleteAsync(resourceGroupName, resEntity);
            if (x.StatusCode != System.Net.HttpStatusCode.Accepted)
              EventLogLogger.LogError("Not able to delete the attached resource {0}", resEntity.ResourceType);
          }
          catch (Exception)
          {
          }
        }
      }

      // Returns the VM delete response only. Cleanup failures are logged or swallowed and do not
      // change it.
      return response;
    }

    /// <summary>
    /// Builds an identity from the last three segments of an ARM id. For example,
    /// ".../providers/Microsoft.Network/networkInterfaces/nic1" gives name "nic1", type
    /// "networkInterfaces" and namespace "Microsoft.Network". This needs at least three segments
    /// and does not handle child resources.
    /// </summary>
    private ResourceIdentity GetResourceEntity(string resourceInfo, string apiVersion)
    {
      // Split keeps empty parts, so an id that ends in a slash gives an empty name and shifts the
      // type and namespace by one segment.
      var splitIndexes = resourceInfo.Split("/".ToCharArray());
      var l = splitIndexes.Length;
      return new ResourceIdentity
      {
        ResourceName = splitIndexes[l - 1],
        ResourceType = splitIndexes[l - 2],
        ResourceProviderNamespace = splitIndexes[l - 3],
        ResourceProviderApiVersion = apiVersion
      };
    }

    /// <summary>
    /// Deleting a group also deletes every resource inside it.
    /// </summary>
    public async Task<Microsoft.Azure.AzureOperationResponse> DeleteResourceGroup(string resourceGroupName)
    {
      using (ResourceManagementClient resourceManagementClient = await GetResourceManagementClient())
      {
        return await resourceManagementClient.ResourceGroups.DeleteAsync(resourceGroupName);
      }
    }

    /// <summary>
    /// Makes the same call as GetTemplateDeployment, but through the shared client factory.
    /// </summary>
    public async Task<DeploymentGetResult> GetDeployment(string resourceGroupName, string deploymentName)
    {
      using (var client = await GetResourceManagementClient())
      {
        return await client.Deployments.GetAsync(resourceGroupName, deploymentName);
      }
    }

    public async Task<DeploymentOperationsListResult> GetDeploymentSteps(string resourceGroupName, string deploymentName)
    {
      using (var client = await GetResourceManagementClient())
      {
        var queryParams = new DeploymentOperationsListParameters();
        // Only the first 100 deployment operations are returned; no next page is followed.
        queryParams.Top = 100;
        return await client.DeploymentOperations.ListAsync(resourceGroupName, deploymentName, queryParams);
      }
    }

    public async Task<DeploymentListResult> GetDeployments(string resourceGroupName)
    {
      using (var client = await GetResourceManagementClient())
      {
        var queryParams = new DeploymentListParameters();
        // Only the 10 most recent deployments are asked for.
        queryParams.Top = 10;
        return await client.Deployments.ListAsync(resourceGroupName, queryParams);
      }
    }

    /// <summary>
    /// Because it is static, this can run with a credential that is not tied to any instance. The
    /// template and parameters are JSON text placed into the request unchanged.
    /// </summary>
    public static async Task<DeploymentOperationsCreateResult> CreateTemplateDeploymentJson(TokenCloudCredentials credential, string templateJson, string parametersJson, string resourceGroupName, string deploymentName)
    {
      var deployment = new Microsoft.Azure.Management.Resources.Models.Deployment();
      deployment.Properties = new DeploymentProperties();
      // Incremental mode leaves resources in the group that are absent from the template
      // untouched.
      deployment.Properties.Mode = DeploymentMode.Incremental;
      deployment.Properties.Template = templateJson;
      deployment.Properties.Parameters = parametersJson;
      using (ResourceManagementClient templateDeploymentClient = new ResourceManagementClient(credential))
      {
        // Create-or-update, so reusing a deployment name in the group is an update rather than an
        // error.
        return await templateDeploymentClient.Deployments.CreateOrUpdateAsync(resourceGroupName, deploymentName, deployment);
      }
    }


    /// <summary>
    /// This is the instance form of the validation below, and it uses the cached token credential.
    /// </summary>
    public async Task<DeploymentValidateResponse> ValidateTemplateDeploymentJson(string templateJson, string parametersJson, string resourceGroupName, string deploymentName)
    {
      return await ValidateTemplateDeploymentJson(await GetTokenCredential(), templateJson, parametersJson, resourceGroupName, deploymentName);
    }

    /// <summary>
    /// Builds the same incremental deployment body as the create path but only asks Azure to
    /// validate it; nothing is deployed.
    /// </summary>
    public static async Task<DeploymentValidateResponse> ValidateTemplateDeploymentJson(TokenCloudCredentials credential, string templateJson, string parametersJson, string resourceGroupName, string deploymentName)
    {
      var deployment = new Microsoft.Azure.Management.Resources.Models.Deployment
      {
        Properties = new DeploymentProperties
        {
          Mode = DeploymentMode.Incremental,
          Template = templateJson,
          Parameters = parametersJson
        }
      };
      using (ResourceManagementClient templateDeploymentClient = new ResourceManagementClient(credential))
      {
        return await templateDeploymentClient.Deployments.ValidateAsync(resourceGroupName, deploymentName, deployment);
      }
    }

    /// <summary>
    /// Works like CreateTemplateDeploymentJson, except that the template and parameters are read
    /// from file paths and then sent the same way.
    /// </summary>
    public static async Task<DeploymentOperationsCreateResult> CreateTemplateDeployment(TokenCloudCredentials credential, string templateFilePath, string parametersFilePath, string resourceGroupName, string deploymentName)
    {
      // Both files are read in full before the request; a missing file throws before any call is
      // made to Azure.
      string templateJson = File.ReadAllText(templateFilePath);
      string parametersJson = File.ReadAllText(parametersFilePath);
      var deployment = new Microsoft.Azure.Management.Resources.Models.Deployment();
      deployment.Properties = new DeploymentProperties();
      deployment.Properties.Mode = DeploymentMode.Incremental;
      deployment.Properties.Template = templateJson;
      deployment.Properties.Parameters = parametersJson;
      using (ResourceManagementClient templateDeploymentClient = new ResourceManagementClient(credential))
      {
        return await templateDeploymentClient.Deployments.CreateOrUpdateAsync(resourceGroupName, deploymentName, deployment);
      }
    }

    /// <summary>
    /// Lists VMs across the whole subscription. Only the page returned by the first call is copied,
    /// because NextPageLink is not followed.
    /// </summary>
    public async Task<List<VirtualMachine>> GetAllVirtualMachines()
    {
      List<VirtualMachine> vms = new List<VirtualMachine>();
      using (ComputeManagementClient client = await GetComputeManagementClient())
      {
        var vmPaged = await client.VirtualMachines.ListAllAsync();
        vms.AddRange(vmPaged);
      }
      return vms;
    }

    public async Task<List<VMInfoOut>> GetVirtualMachines(string wapSubscriptionId, string rgName)
    {
      List<VMInfoOut> _vms = new List<VMInfoOut>();
      using (ComputeManagementClient client = await GetComputeManagementClient())
      {
        // One detailed GET is made per VM, plus the network lookups, run one after another, so
        // cost grows with the VM count.
        var vmPaged = await client.VirtualMachines.ListAsync(rgName);
        foreach (var vm in vmPaged)
        {
          // A VM deleted between the list and this lookup comes back null, so the result list can
          // hold null entries.
          _vms.Add(await GetVirtualMachineInfoOut(rgName, vm.Name, wapSubscriptionId));
        }
      }
      return _vms;
    }


    public async Task UpdateVirtualMachineSize(string wapSubscriptionId, string resourceGroupName, string location, string vmName, string size)
    {
      using (ComputeManagementClient client = await GetComputeManagementClient())
      {
        // The size string is passed through unchanged.
        var sizeType = GetVMSizeType(size);
        // The current VM is read and sent back whole, with only its size changed.
        var vm = await client.VirtualMachines.GetAsync(resourceGroupName, vmName);
        // Only the size field changes on the fetched model, and every other property is sent back
        // as it was read.
        vm.HardwareProfile.VmSize = sizeType;
        await client.VirtualMachines.CreateOrUpdateAsync(resourceGroupName, vmName, vm);
      }
    }

    /// <summary>
    /// Returns the size string unchanged, so callers must pass a size name that Azure accepts for
    /// the VM's location.
    /// </summary>
    private string GetVMSizeType(string size)
    {
      return size;
    }

    public async Task<VMInfoOut> GetVirtualMachineInfoOut(string resourceGroupName, string vmName, string wapSubscriptionId = null)
    {
      // This credential is unused; the client below gets its own.
      var creds = new Microsoft.Rest.TokenCredentials((await GetTokenCredential()).Token);
      using (ComputeManagementClient client = await GetComputeManagementClient())
      {
        VirtualMachine vm = null;
        try
        {
          // The instance view is requested because the overload below reads the power state from
          // its statuses.
          vm = await client.VirtualMachines.GetAsync(resourceGroupName, vmName, InstanceViewTypes.InstanceView);
        }
        catch (Microsoft.Rest.Azure.CloudException ce)
        {
          // A missing VM yields null; other cloud errors propagate.
          if ((ce.Response != null) && (ce.Response.StatusCode == System.Net.HttpStatusCode.NotFound))
          {
            return null;
          }
          throw;
        }
        // Hands the fetched model to the overload, which adds disk and address details.
        return await GetVirtualMachineInfoOut(vm, resourceGroupName, wapSubscriptionId);
      }
    }

    /// <summary>
    /// The VM must have been fetched with the instance view expanded, and it must report a
    /// powerstate status; otherwise this throws on null.
    /// </summary>
    public async Task<VMInfoOut> GetVirtualMachineInfoOut(VirtualMachine vm, string resourceGroupName, string wapSubscriptionId = null)
    {
      // The first status whose code starts with "powerstate" is used, so provisioning statuses
      // that come before it are skipped.
      var instanceViewState = vm.InstanceView.Statuses.FirstOrDefault(st => st.Code.StartsWith("powerstate", StringComparison.OrdinalIgnoreCase));
      // Running means exactly "PowerState/running"; the stopped, deallocated and transitional
      // states all count as not running.
      var IsRunning = instanceViewState.Code.Equals("PowerState/running", StringComparison.OrdinalIgnoreCase);
      // For example, "PowerState/deallocated" becomes Stopped through GetAzureVmRuntimeState, and
      // IsRunning is false.
      var runtimeState = GetAzureVmRuntimeState(instanceViewState.Code.ToString());
      var osType = "";
      var guestFamily = "";
      var disks = new List<VMRuntimeDeviceInfo>();
      var ipAddress = "";
      // The VM size name is recorded here as the ComputeInstanceName custom property, and again
      // below as Config1.
      var hardwareProfile = vm.HardwareProfile.VmSize;
      var customProps = new Dictionary<string, string>() { { "ComputeInstanceName", hardwareProfile } };

      if (vm.StorageProfile != null)
      {
        if (vm.StorageProfile.ImageReference != null)
        {
          // Disk details are gathered only for VMs created from an image reference; for the others
          // the disk list stays empty and the OS fields stay blank.
          guestFamily = vm.StorageProfile.OsDisk.OsType.ToString();
          // Example: Offer "OfferA" and Sku "SkuB" give "OfferA SkuB" as the guest full name.
          osType = vm.StorageProfile.ImageReference.Offer + " " + vm.StorageProfile.ImageReference.Sku;
          // The OS disk size must be set, because .Value throws on a null.
          var osDiskSize = vm.StorageProfile.OsDisk.DiskSizeGB.Value;
          var information = new Dictionary<string, string>() { { "Size (GB)", osDiskSize.ToString() } };

          var osDisk = new VMRuntimeDeviceInfo
          {
            Name = vm.StorageProfile.OsDisk.Name,
            Type = "OSDisk",
            Information = information
          };
          disks.Add(osDisk);

          foreach (var dd in vm.StorageProfile.DataDisks)
          {
            // DiskSizeGB is nullable here. An unset size becomes an empty string instead of
            // throwing, unlike the OS disk size above.
            var dataDiskSize = dd.DiskSizeGB.ToString();
            var dataDiskInformation = new Dictionary<string, string>() { { "Size (GB)", dataDiskSize } };

            var disk = new VMRuntimeDeviceInfo
            {
              Name = dd.Name,
              Type = "DataDisk",
              Information = dataDiskInformation
            };
            disks.Add(disk);
          }
        }

      }

      //Collect IP (No Cache)
      ipAddress = "";
      // Addresses are read live from the network API on every call, and nothing is kept between
      // calls.
      var ipAddresses = new List<string>();
      // The network client uses the cached cloud token credential, not the compute client's bearer
      // string.
      var creds = await GetTokenCredential();
      using (NetworkResourceProviderClient nClient = new NetworkResourceProviderClient(creds))
      {
        foreach (var ni in vm.NetworkProfile.NetworkInterfaces)
        {
          if (!string.IsNullOrEmpty(ni.Id))
          {
            // The NIC name is taken as the text after the last slash of its id, and it is looked
            // up in the VM's own resource group.
            int index = ni.Id.LastIndexOf("/") + 1;
            // LastIndexOf returns -1 when the id has no slash, which makes index 0, so the NIC is
            // skipped.
            if (index > 0)
            {
              var nic = ni.Id.Substring(index);
              // One GET per NIC, each awaited in turn, so lookups add up with the NIC count.
              var nicGetResponse = await nClient.NetworkInterfaces.GetAsync(resourceGroupName, nic);
              foreach (var np in nicGetResponse.NetworkInterface.IpConfigurations)
              {
                // Empty private addresses are skipped.
                if (!string.IsNullOrEmpty(np.PrivateIpAddress))
                {
                  ipAddresses.Add(np.PrivateIpAddress);
                }

                if (np.PublicIpAddress != null)
                {
                  // The public IP is also looked up by the last segment of its id, in the VM's
                  // resource group.
                  int pIndex = np.PublicIpAddress.Id.LastIndexOf("/") + 1;
                  if (pIndex > 0)
                  {
                    var pName = np.PublicIpAddress.Id.Substring(pIndex);
                    var publicIPResponse = await nClient.PublicIpAddresses.GetAsync(resourceGroupName, pName);
                    if (publicIPResponse.PublicIpAddress != null)
                    {
                      // A public IP resource that has no address assigned adds null, which
                      // string.Join renders as an empty entry.
                      ipAddresses.Add(publicIPResponse.PublicIpAddress.IpAddress);
                    }
                  }
                }
              }
            }
          }
        }
      }

      // Example: one private and one public address give the two joined by a comma and a space. A
      // VM with no NICs gives an empty string.
      ipAddress = string.Join(", ", ipAddresses);

      // Display power state, tools status, disk count and the connection flags are fixed values;
      // only power state, guest state and readiness follow the VM. GuestFamily maps "Windows" to
      // windowsGuest, and any other OS type maps to linux, including the blank left for VMs with
      // no image reference.
      return new VMInfoOut
      {
        ComputerName = vm.Name,
        ConfigStatus = ResourceConfigOperationStatus.Succeeded,
        VMName = vm.Name,
        RuntimePowerState = runtimeState,
        RuntimePowerStateDisplay = (int)ResourceRuntimeState.Running,
        SubscriptionId = wapSubscriptionId,
        IpAddress = ipAddress,
        GuestFullName = osType,
        GuestFamily = guestFamily == "Windows" ? "windowsGuest" : "linux",
        GuestGuestState = IsRunning ? "running" : "notRunning",
        GuestOperationsReady = IsRunning,
        IsHostAllowPowerOnOperations = true,
        IsRuntimeDataValid = true,
        IsShowRDPConnect = true,
        ToolsStatus = VirtualMachineToolsStatus.toolsOk,
        VMRuntimeHostName = vm.Name,
        NumDisks = 1,
        LastUpdatedTime = DateTime.UtcNow,
        RuntimeDevices = disks,
        CustomProperties = customProps,
        UniqueId = vm.Id,
        ResourceGroupName = resourceGroupName,
        Location = vm.Location,
        Config1 = vm.HardwareProfile?.VmSize
      };
    }

    /// <summary>
    /// Blocks on the async token call; this can deadlock on a thread that has a synchronization
    /// context.
    /// </summary>
    public static string GetToken(string applicationId, string password, string tenantId, string resourceUrl = null, string authority = null)
    {
      // The defaults are the public Azure management resource and an authority on the Windows
      // login host built from the tenant id.
      if (string.IsNullOrEmpty(resourceUrl))
        resourceUrl = "https://management.azure.com/";
      if (string.IsNullOrEmpty(authority))
        authority = $"https://login.windows.net/{tenantId}";
      var clientCred = new ClientCredential(applicationId, password);
      var context = new AuthenticationContext(authority);
      // Blocking on Result wraps any failure in an AggregateException instead of the original
      // exception type.
      var result = context.AcquireTokenAsync(resourceUrl, clientCred).Result;
      if (null == result)
      {
        throw new InvalidOperationException("Failed to obtain the JWT token");
      }
      string tokenFromAzure = result.AccessToken;
      return tokenFromAzure;
    }

    /// <summary>
    /// GetTokenCredential uses this async variant. A new AuthenticationContext is built on every
    /// call.
    /// </summary>
    public static async Task<string> GetTokenAsync(string applicationId, string password, string tenantId, string resourceUrl = null, string authority = null, bool isNoCache = false)
    {
      if (string.IsNullOrEmpty(resourceUrl))
        resourceUrl = "https://management.azure.com/";
      if (string.IsNullOrEmpty(authority))
        authority = $"https://login.windows.net/{tenantId}";

      var clientCred = new ClientCredential(applicationId, password);
      var context = new AuthenticationContext(authority);
      if (isNoCache)
      {
        // Clearing the cache forces a new token from the authority instead of a cached one.
        context.TokenCache.Clear();
      }

      // Acquires an app-only token with the client id and secret, so no user sign-in is involved.
      var result = await context.AcquireTokenAsync(resourceUrl, clientCred);
      if (null == result)
      {
        throw new InvalidOperationException("Failed to obtain the JWT token");
      }
      // Only the access token string is returned; the expiry and the other result fields are
      // dropped.
      string tokenFromAzure = result.AccessToken;
      return tokenFromAzure;
    }

    /// <summary>
    /// Matching ignores case; any other powerstate, such as starting or stopping, maps to Unknown.
    /// </summary>
    private static ResourceRuntimeState GetAzureVmRuntimeState(string vmStatus)
    {
      switch (vmStatus.ToLowerInvariant())
      {
        case "powerstate/running": return ResourceRuntimeState.Running;
        case "powerstate/stopped":
        // Stopped and deallocated both map to Stopped, so callers cannot tell them apart from this
        // value.
        case "powerstate/deallocated": return ResourceRuntimeState.Stopped;
        case "powerstate/deallocating": return ResourceRuntimeState.Deallocating;
        default: return ResourceRuntimeState.Unknown;
      }
    }

    public async Task<OperationResultOut> CreateOrUpdateNetwork(AzureNetworkInfo input, string location, Dictionary<string, string> tags)
    {
      using (NetworkResourceProviderClient client = await GetNetworkManagementClient())
      {
        OperationResultOut result = null;
        var resourceGroupName = input.ResourceGroupName;
        // The resource group is created on demand and tagged with the WAP subscription, the user
        // and the creating service.
        var resource = await GetResourceGroup(resourceGroupName);
        // The group has to exist before a network can be created in it, so the lookup and any
        // creation come first.
        if (resource == null)
        {
          var headerTags = new Dictionary<string, string>
                    {
                        { RgwapTenantIdTagName, input.WAPSubscriptionId },
                        { RgwapTenantUserTagName, input.WAPUserId },
                        { RgwapCreatedByServiceTagName, "VConnect" }
                    };
          // These group tags are separate from the tags argument, which goes on the network only.
          await CreateResourceGroup(resourceGroupName, headerTags, location);
        }

        var resourceNetwork = UpdateAzureNetworkProperties(input);
        // The tags argument replaces whatever UpdateAzureNetworkProperties left, and the location
        // comes from the caller rather than from the input.
        resourceNetwork.Tags = tags;
        resourceNetwork.Location = location;
        try
        {
          // This is create-or-update on the network name, so an existing network of that name gets
          // this address space and this single subnet.
          await client.VirtualNetworks.CreateOrUpdateAsync(resourceGroupName, resourceNetwork.Name, resourceNetwork);
          result = new OperationResultOut { IsSuccess = true };
        }
        catch (Microsoft.Rest.Azure.CloudException ce)
        {
          // Only Rest cloud errors become a failed result; any other exception propagates.
          result = new OperationResultOut { IsSuccess = false, ErrorMessage = ce.Message, ErrorDetails = ce.StackTrace.ToString() };
        }

        return result;
      }
    }

    /// <summary>
    /// Only one address prefix and one subnet are supported.
    /// </summary>
    private VirtualNetwork UpdateAzureNetworkProperties(AzureNetworkInfo input)
    {
      var prefixes = new List<string>();
      // AddressSpace is taken as one prefix string in CIDR form and becomes the only prefix.
      prefixes.Add(input.AddressSpace);
      var AddressSpace = new AddressSpace()
      {
        AddressPrefixes = prefixes
      };

      IList<Subnet> subnets = new List<Subnet>();
      // The subnet prefix comes from the Subnets field, which is read as a single prefix string.
      Subnet subnet = new Subnet()
      {
        Name = input.SubnetName,
        AddressPrefix = input.Subnets
      };
      subnets.Add(subnet);

      VirtualNetwork network = new VirtualNetwork()
      {
        Name = input.Name,
        AddressSpace = AddressSpace,
        Subnets = subnets
      };

      return network;
    }

    public async Task<List<VirtualNetwork>> GetNetworks(string resourceGroup = null)
    {
      VirtualNetworkListResponse response = null;
      List<VirtualNetwork> networks = new List<VirtualNetwork>();
      using (NetworkResourceProviderClient client = await GetNetworkManagementClient())
      {
        // A null or empty group lists the networks across the whole subscription.
        if (string.IsNullOrEmpty(resourceGroup))
        {
          response = await client.VirtualNetworks.ListAllAsync();
        }
        else
        {
          response = await client.VirtualNetworks.ListAsync(resourceGroup);
        }
        // A status other than 200 yields an empty list, not an error.
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
          return response.VirtualNetworks.ToList<VirtualNetwork>();
        }
      }
      // This is reached only when the status was not OK, and it returns the empty list.
      return networks;
    }

    public AzureNetworkInfo ConstructNetwork(VirtualNetwork network)
    {
      var id = network.Id;
      // Index 4 of a split ARM id is the resource group, as in
      // "/subscriptions/{sub}/resourceGroups/{rg}/...". The network must have at least one subnet,
      // or this throws.
      var array = id.Split("/".ToArray());
      // The leading slash produces an empty first element, so
      // "/subscriptions/s/resourceGroups/rg1/..." splits into "", "subscriptions", "s",
      // "resourceGroups", "rg1", and index 4 is "rg1".
      var rg = array[4];
      return new AzureNetworkInfo()
      {
        Id = id,
        Name = network.Name,
        ResourceGroupName = rg,
        SubnetName = network.Subnets.FirstOrDefault().Name
      };
    }

    public async Task<OperationResultOut> CreateOrUpdateResources(AzureResourceIn resource)
    {
      OperationResultOut result = null;
      using (ResourceManagementClient resourceManagementClient = await GetResourceManagementClient())
      {
        try
        {
          // The API version is chosen by resource type; any type not listed falls back to the
          // network version.
          string apiVersion = "";
          switch (resource.ResourceType)
          {
            case "Microsoft.Compute/virtualMachines":
              apiVersion = "2016-08-30";
              break;
            case "Microsoft.Network/publicIPAddresses":
            case "Microsoft.Network/virtualNetworks":
            case "Microsoft.Network/loadBalancers":
              apiVersion = "2016-08-01";
              break;
            case "Microsoft.Storage/storageAccounts":
              apiVersion = "2016-12-01";
              break;
            case "Microsoft.Sql/servers/databases":
              apiVersion = "2017-03-01-preview";
              break;
            default:
              apiVersion = "2016-08-01";
              break;
          }
          // The identity combines the resource name from the input with its type and the API
          // version chosen above.
          var re = new ResourceIdentity(resource.Name, resource.ResourceType, apiVersion);
          // Location is the last hyphen-separated part of the resource group name, lower-cased.
          // For example, "tenant-app-WestUS" gives "westus", and a name with no hyphen gives the
          // whole name lower-cased. Only tags and location are sent, with no other properties.
          var gr = new GenericResource
          {
            Tags = resource.Tags,
            Location = resource.ResourceGroup.Split('-').Last().ToLowerInvariant()
          };
          // The response is not inspected; reaching the next line without an exception counts as
          // success.
          var a = await resourceManagementClient.Resources.CreateOrUpdateAsync(resource.ResourceGroup, re, gr);
          result = new OperationResultOut { IsSuccess = true };
        }
        catch (Exception ex)
        {
          // Every exception is turned into a failed result, so callers must check IsSuccess.
          result = new OperationResultOut { IsSuccess = false, ErrorMessage = ex.Message, ErrorDetails = ex.StackTrace.ToString() };
        }
      }
      return result;
    }

    /// <summary>
    /// Lists the accounts in one group through the Rest storage client, using the service-principal
    /// login.
    /// </summary>
    public async Task<IEnumerable<StorageAccount>> GetStorageAccountsTask(string resourceGroup)
    {
      using (StorageManagementClient storageManagementClient = await GetStorageManagementClient())
      {
        try
        {
          return await storageManagementClient.StorageAccounts.ListByResourceGroupAsync(resourceGroup);
        }
        catch (Hyak.Common.CloudException ce)
        {
          if ((ce.Response != null) && (ce.Response.StatusCode == System.Net.HttpStatusCode.NotFound))
          {
            return null;
          }
          throw;
        }
      }
    }

    /// <summary>
    /// Lists the blob containers of one storage account.
    /// </summary>
    public async Task<ListContainerItems> GetStorageContainersTask(string resourceGroupName, string storageAccountName)
    {
      using (StorageManagementClient storageManagementClient = await GetStorageManagementClient())
      {
        try
        {
          return await storageManagementClient.BlobContainers.ListAsync(resourceGroupName, storageAccountName);
        }
        catch (Hyak.Common.CloudException ce)
        {
          if ((ce.Response != null) && (ce.Response.StatusCode == System.Net.HttpStatusCode.NotFound))
          {
            return null;
          }
          throw;
        }
      }
    }

    /// <summary>
    /// The check is made on the account name alone, because storage account names are unique across
    /// Azure, so the group argument plays no part.
    /// </summary>
    public async Task<bool> CheckStorageAccountNameAvailability(string resourceGroupName, string storageAccountName)
    {
      using (StorageManagementClient storageClient = await GetStorageManagementClient())
      {
        try
        {
          var result = await storageClient.StorageAccounts.CheckNameAvailabilityAsync(storageAccountName);
          // Any error, and a NameAvailable of null, is reported as unavailable.
          return result.NameAvailable.Value;
        }
        catch (Exception)
        {
          return false;
        }
      }
    }

    public async Task<StorageAccount> GetStorageAccount(string resourceGroupName, string storageAccountName)
    {
      using (StorageManagementClient storageClient = await GetStorageManagementClient())
      {
        try
        {
          // Reads the account's properties. NotFound becomes null, and other cloud errors
          // propagate.
          var result = await storageClient.StorageAccounts.GetPropertiesAsync(resourceGroupName, storageAccountName);
          return result;
        }
        catch (Microsoft.Rest.Azure.CloudException ce)
        {
          if (ce.Response != null && ce.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
          {
            return null;
          }
          throw;
        }
      }
    }

    public async Task<StorageAccountListKeysResult> GetStorageAccountKeys(string resourceGroupName, string storageAccountName)
    {
      using (StorageManagementClient storageClient = await GetStorageManagementClient())
      {
        try
        {
          // The keys are returned in full, and ConstructStorageAccountConnectionString can turn
          // one of them into a connection string.
          var result = await storageClient.StorageAccounts.ListKeysAsync(resourceGroupName, storageAccountName);
          return result;
        }
        catch (Microsoft.Rest.Azure.CloudException ce)
        {
          if (ce.Response != null && ce.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
          {
            return null;
          }
          throw;
        }
      }
    }

    public Microsoft.Azure.Storage.Blob.BlobType GetBlobType(string blobType)
    {
      // Matching is exact and case sensitive, so "page" or "PageBlob" throws.
      switch (blobType)
      {
        case "Page": return BlobType.PageBlob;
        case "Append": return BlobType.AppendBlob;
        case "Block": return BlobType.BlockBlob;
        default:
          throw new Exception("Blob type not supported.");
      }
    }

    public CloudBlobDirectory GetBlobDirectory(CloudStorageAccount storageAccount, string containerName, string relativeAddress = "")
    {
      // A relativeAddress of "" means the container root.
      var client = storageAccount.CreateCloudBlobClient();
      var reference = client.GetContainerReference(containerName);
      // Blocks until the container exists, creating it if needed.
      reference.CreateIfNotExistsAsync().Wait();
      // A blob directory is only a name prefix, so nothing is created for the directory itself.
      var directoryReference = reference.GetDirectoryReference(relativeAddress);
      return directoryReference;
    }

    public DirectoryTransferContext GetDirectoryTransferContext(TransferCheckpoint checkpoint, Action<TransferStatus> progressHandler = null)
    {
      // The checkpoint is handed to the context, so a directory transfer can resume from where
      // that checkpoint left off.
      DirectoryTransferContext directoryTransferContext = new DirectoryTransferContext(checkpoint);
      if (progressHandler != null)
        directoryTransferContext.ProgressHandler = new Progress<TransferStatus>(progressHandler);
      return directoryTransferContext;
    }

    public string ConstructStorageAccountConnectionString(string storageAccountName, string accountKey)
    {
      // The account key is embedded as given, HTTPS is fixed as the protocol, and the default
      // endpoint suffix applies.
      return string.Format("DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}", storageAccountName, accountKey);
    }

    public async Task<StorageAccount> CreateStorageAccount(string resourceGroupName, string location, string storageAccountName, string skuName, string accountKind, string accessTier)
    {
      using (StorageManagementClient storageClient = await GetStorageManagementClient())
      {
        try
        {
          // skuName is passed through as text, for example "Standard_LRS".
          var testAccountSkusParam = new Microsoft.Azure.Management.Storage.Models.Sku { Name = skuName };
          StorageAccountCreateParameters testAccountParams = new StorageAccountCreateParameters()
          {
            Kind = accountKind,
            Sku = testAccountSkusParam,
            Location = location
          };
          // The kind is compared exactly, so "Storage" skips the tier while "storage" would get
          // one.
          if (accountKind != "Storage")
          {
            AccessTier vTier;
            // An access tier that cannot be parsed falls back to the enum's default value without
            // an error. The "Storage" kind is sent with no tier at all.
            Enum.TryParse(accessTier, out vTier);
            testAccountParams.AccessTier = vTier;
          }
          var result = await storageClient.StorageAccounts.CreateAsync(resourceGroupName, storageAccountName, testAccountParams);
          return result;
        }
        catch (Exception)
        {
          throw;
        }
      }
    }

    public async Task<BlobContainer> GetStorageContainer(string resourceGroupName, string storageAccountName, string containerName)
    {
      using (StorageManagementClient storageClient = await GetStorageManagementClient())
      {
        try
        {
          // Reads one container. NotFound becomes null, and other cloud errors propagate.
          var result = await storageClient.BlobContainers.GetAsync(resourceGroupName, storageAccountName, containerName);
          return result;
        }
        catch (Microsoft.Rest.Azure.CloudException ce)
        {
          if (ce.Response != null && ce.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
          {
            return null;
          }
          throw;
        }
      }
    }

    public async Task<BlobContainer> CreateStorageContainer(string resourceGroupName, string storageAccountName, string containerName)
    {
      using (StorageManagementClient storageClient = await GetStorageManagementClient())
      {
        try
        {
          // Creates the container with default settings, and the catch below rethrows any failure
          // unchanged.
          var result = await storageClient.BlobContainers.CreateAsync(resourceGroupName, storageAccountName, containerName);
          return result;
        }
        catch (Exception)
        {
          throw;
        }
      }
    }

    public async Task<IList<NetworkSecurityGroup>> GetNetworkSecurityGroups()
    {
      using (var client = await GetNetworkManagementClient())
      {
        // ListAllAsync covers the whole subscription, not a single group.
        var allNetworkSecurityGroups = await client.NetworkSecurityGroups.ListAllAsync();
        return allNetworkSecurityGroups.NetworkSecurityGroups;
      }
    }

    public async Task<ServerFarmWithRichSku> CreateServerFarmIfNotExists(string resourceGroupName, string serverFarmName, string location, SkuDescription sku = null)
    {
      // The web client runs on the service-principal login. A lookup miss falls through to
      // creation.
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        AzureOperationResponse<ServerFarmWithRichSku> serverFarmResponse = null;
        try
        {
          // A farm that already exists is returned without any change to its SKU or location.
          serverFarmResponse = await webClient.ServerFarms.GetServerFarmWithHttpMessagesAsync(resourceGroupName, serverFarmName);
        }
        catch (Hyak.Common.CloudException e)
        {
          if (e.IsFatal()) throw;
          // NoContent is treated as a miss as well; any other status is rethrown.
          if (e.Response.StatusCode != HttpStatusCode.NotFound && e.Response.StatusCode != HttpStatusCode.NoContent)
          {
            throw;
          }
        }
        catch (Microsoft.Rest.Azure.CloudException e)
        {
          if (e.IsFatal()) throw;
          if (e.Response.StatusCode != System.Net.HttpStatusCode.NotFound && e.Response.StatusCode != System.Net.HttpStatusCode.NoContent)
          {
            throw;
          }
        }

        // A farm that was found returns here, so the SKU argument is ignored for it.
        if (serverFarmResponse != null)
        {
          return serverFarmResponse.Body;
        }

        if (sku == null)
        {
          // When no SKU is given, one Standard S1 instance is used.
          sku = new SkuDescription()
          {
            Name = "S1",
            Capacity = 1,
            Tier = "Standard"
          };
        }
        // This is a synchronous call inside an async method, so it blocks the thread until the
        // farm is created.
        return webClient.ServerFarms.CreateOrUpdateServerFarm(resourceGroupName, serverFarmName, new ServerFarmWithRichSku
        {
          Location = location,
          Sku = sku
        });

      }
    }

    public async Task DeleteServerFarm(string resourceGroupName, string serverFarmName)
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        try
        {
          await webClient.ServerFarms.DeleteServerFarmAsync(resourceGroupName, serverFarmName);
        }
        catch (Hyak.Common.CloudException e)
        {
          if (e.IsFatal()) throw;
          if (e.Response.StatusCode != HttpStatusCode.NotFound && e.Response.StatusCode != HttpStatusCode.NoContent)
          {
            throw;
          }
          // A farm that is already gone counts as deleted.
          return;
        }
        catch (Microsoft.Rest.Azure.CloudException e)
        {
          if (e.IsFatal()) throw;
          if (e.Response.StatusCode != System.Net.HttpStatusCode.NotFound && e.Response.StatusCode != System.Net.HttpStatusCode.NoContent)
          {
            throw;
          }
          return;
        }
      }
    }

    /// <summary>
    /// This is a synchronous call on an async path, so the calling thread blocks until the list
    /// returns.
    /// </summary>
    public async Task<ServerFarmCollection> GetServerFarms(string resourceGroupName)
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        return webClient.ServerFarms.GetServerFarms(resourceGroupName);
      }
    }

    public async Task<Site> CreateWebSite(string resourceGroupName, string serverFarmName, string location, string siteName, string hostName = null, string connectionStringName = null, string connectionString = null, DatabaseServerType connectionStringType = DatabaseServerType.Custom, string certThumbprint = null)
    {
      // The steps run in order: plan, site, connection string, certificate setting, host binding.
      // A failure in a later step leaves the earlier ones in place.
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        // The plan is created if it does not exist, using the default S1 SKU.
        var serverForm = await CreateServerFarmIfNotExists(resourceGroupName, serverFarmName, location);
        // The site is attached to the plan through the plan's resource id.
        var serverFarmId = serverForm.Id;

        var newWebsiteProps = new Site()
        {
          Location = location,
          ServerFarmId = serverFarmId
        };

        // The site gets the caller's location, while an existing plan is reused as found, whatever
        // its location.
        var site = await webClient.Sites.CreateOrUpdateSiteAsync(resourceGroupName, siteName, newWebsiteProps);

        //Add Connection String
        if (!string.IsNullOrEmpty(connectionString))
        {
          var connectionStrings = new ConnectionStringDictionary
          {
            Location = location,
            Properties = new Dictionary<string, ConnStringValueTypePair>()
          };
          // Without a name, the string is stored under "DefaultConnectionString". This replaces
          // the site's whole connection-string set with this one entry.
          connectionStrings.Properties.Add(connectionStringName ?? "DefaultConnectionString",
              new ConnStringValueTypePair()
              {
                Type = connectionStringType,
                Value = connectionString
              });
          await webClient.Sites.UpdateSiteConnectionStringsAsync(resourceGroupName, siteName, connectionStrings);
        }

        //Add Cert Thumprint to AppSettings
        if (!string.IsNullOrEmpty(certThumbprint))
        {
          // The current settings are read first, so the certificate key is added to them instead
          // of replacing them.
          var appSettingResponse = await webClient.Sites.ListSiteAppSettingsWithHttpMessagesAsync(resourceGroupName, siteName);
          var appSettings = appSettingResponse.Body;
          // Add throws if the setting already exists; on a newly created site it is not expected
          // to.
          appSettings.Properties.Add("WEBSITE_LOAD_CERTIFICATES", certThumbprint);
          await webClient.Sites.UpdateSiteAppSettingsWithHttpMessagesAsync(resourceGroupName, siteName, appSettings);
        }

        //Add HostName
        if (!string.IsNullOrEmpty(hostName))
        {
          // The site name doubles as the subdomain, so the bound host is "{siteName}.{hostName}".
          await UpdateWebSiteHostNameBinding(resourceGroupName, location, siteName, hostName, siteName, webClient);
          // The site is read again, synchronously, so the returned object reflects the new host
          // name binding.
          site = webClient.Sites.GetSite(resourceGroupName, siteName);
        }

        return site;
      }
    }

    /// <summary>
    /// The publishing profile stream is read to its end and returned as text, with default options
    /// passed.
    /// </summary>
    public async Task<string> DownloadWebSitePublishXml(string resourceGroupName, string sitName)
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        var publishXml = await webClient.Sites.ListSitePublishingProfileXmlAsync(resourceGroupName, sitName, new CsmPublishingProfileOptions());
        return await new StreamReader(publishXml).ReadToEndAsync();
      }
    }

    /// <summary>
    /// A site that is already gone, reported as NotFound or NoContent, counts as deleted.
    /// </summary>
    public async Task DeleteWebsite(string resourceGroupName, string sitName)
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        try
        {
          await webClient.Sites.DeleteSiteAsync(resourceGroupName, sitName);
        }
        catch (Hyak.Common.CloudException e)
        {
          if (e.IsFatal()) throw;
          if (e.Response.StatusCode != HttpStatusCode.NotFound && e.Response.StatusCode != HttpStatusCode.NoContent)
          {
            throw;
          }
          return;
        }
        catch (Microsoft.Rest.Azure.CloudException e)
        {
          if (e.IsFatal()) throw;
          if (e.Response.StatusCode != HttpStatusCode.NotFound && e.Response.StatusCode != HttpStatusCode.NoContent)
          {
            throw;
          }
          return;
        }
      }
    }
    /// <summary>
    /// The whole SiteConfig object passed in is sent as the site's configuration, with no read of
    /// the current one first.
    /// </summary>
    public async Task<AzureOperationResponse<SiteConfig>> UpdateWebSiteConfig(string resourceGroupName, string siteName, SiteConfig siteConfig)
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        return await webClient.Sites.UpdateSiteConfigWithHttpMessagesAsync(resourceGroupName, siteName, siteConfig);
      }
    }

    public async Task<AzureOperationResponse<SiteConfig>> UpdateWebSiteVirtualApp(string resourceGroupName, string siteName, string virtualAppName, string physicalDir)
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        //Query
        var siteConfigResp = await webClient.Sites.GetSiteConfigWithHttpMessagesAsync(resourceGroupName, siteName);
        var siteConfig = siteConfigResp.Body;
        // A null list is replaced with an empty one, so the Any check and the Add below work.
        if (siteConfig.VirtualApplications == null)
        {
          siteConfig.VirtualApplications = new List<VirtualApplication>();
        }

        // A virtual path already present, compared without regard to case, is left unchanged,
        // including its physical path.
        if (!siteConfig.VirtualApplications.Any(v => v.VirtualPath.Equals(virtualAppName, StringComparison.InvariantCultureIgnoreCase)))
        {
          siteConfig.VirtualApplications.Add(new VirtualApplication
          {
            PhysicalPath = physicalDir,
            VirtualPath = virtualAppName,
            PreloadEnabled = false
          });
        }

        // The full config read above is sent back with only the one addition, so other settings
        // keep their current values.
        return await webClient.Sites.UpdateSiteConfigWithHttpMessagesAsync(resourceGroupName, siteName, siteConfig);
      }
    }

    /// <summary>
    /// Read-modify-write in which only ScmType changes, defaulting to "LocalGit".
    /// </summary>
    public async Task<AzureOperationResponse<SiteConfig>> UpdatedWebSiteScm(string resourceGroupName, string siteName, string scmType = "LocalGit")
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        //Query
        var siteConfigResp = await webClient.Sites.GetSiteConfigWithHttpMessagesAsync(resourceGroupName, siteName);
        var siteConfig = siteConfigResp.Body;
        siteConfig.ScmType = scmType;

        return await webClient.Sites.UpdateSiteConfigWithHttpMessagesAsync(resourceGroupName, siteName, siteConfig);
      }
    }

    /// <summary>
    /// Uses the same read-modify-write pattern to change only AlwaysOn, which defaults to true.
    /// </summary>
    public async Task<AzureOperationResponse<SiteConfig>> UpdateWebSiteAlwaysOn(string resourceGroupName, string siteName, bool isAlwaysOn = true)
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        //Query
        var siteConfigResp = await webClient.Sites.GetSiteConfigWithHttpMessagesAsync(resourceGroupName, siteName);
        var siteConfig = siteConfigResp.Body;
        siteConfig.AlwaysOn = isAlwaysOn;

        return await webClient.Sites.UpdateSiteConfigWithHttpMessagesAsync(resourceGroupName, siteName, siteConfig);
      }
    }

    public async Task<AzureOperationResponse<StringDictionary>> UpdateWebSiteAppSetting(string resourceGroupName, string siteName, string name, string value)
    {
      // Wraps one name and value in a dictionary and hands it to the merging overload below.
      return await UpdateWebSiteAppSetting(resourceGroupName, siteName, new Dictionary<string, string>() { { name, value } });
    }

    public async Task<AzureOperationResponse<StringDictionary>> UpdateWebSiteAppSetting(string resourceGroupName, string siteName, Dictionary<string, string> appSettings)
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        // The current settings are read first, and the whole merged set is then written back in
        // one update.
        var appsettingResp = await webClient.Sites.ListSiteAppSettingsWithHttpMessagesAsync(resourceGroupName, siteName);
        var siteAppSettings = appsettingResp.Body;
        foreach (var setting in appSettings)
        {
          // Settings are merged into the site's current values; existing keys not named here are
          // kept.
          if (siteAppSettings.Properties.ContainsKey(setting.Key))
          {
            // An existing key gets the new value, and new keys are added below.
            siteAppSettings.Properties[setting.Key] = setting.Value;
          }
          else
          {
            siteAppSettings.Properties.Add(setting.Key, setting.Value);
          }
        }
        return await webClient.Sites.UpdateSiteAppSettingsWithHttpMessagesAsync(resourceGroupName, siteName, siteAppSettings);
      }
    }

    public async Task<AzureOperationResponse<StringDictionary>>
      UpdateWebSiteAppSettingCertLoad(string resourceGroupName, string siteName, string certThumbprint)
    {
      // Goes through the merging overload, so an existing WEBSITE_LOAD_CERTIFICATES value is
      // replaced, unlike the plain Add in CreateWebSite.
      return await UpdateWebSiteAppSetting(resourceGroupName, siteName, "WEBSITE_LOAD_CERTIFICATES", certThumbprint);
    }

    public async Task<AzureOperationResponse<ConnectionStringDictionary>> UpdateWebsiteConnectionStrings(string resourceGroupName, string siteName, ConnectionStringDictionary appConnectionStrings)
    {
      using (var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId })
      {
        // The current connection strings are read first, so entries not named in the input are
        // kept.
        var appsettingResp = await webClient.Sites.ListSiteConnectionStringsWithHttpMessagesAsync(resourceGroupName, siteName);
        var siteConnectionStrings = appsettingResp.Body;
        // Each non-empty entry replaces any current one with the same key, and its type is copied
        // along with its value.
        foreach (var setting in appConnectionStrings.Properties)
        {
          // Entries with an empty value are skipped rather than cleared.
          if (!string.IsNullOrEmpty(setting.Value.Value))
            siteConnectionStrings.Properties[setting.Key] = new ConnStringValueTypePair { Value = setting.Value.Value, Type = setting.Value.Type };
        }
        // The merged set, including untouched entries, is written back in one update.
        return await webClient.Sites.UpdateSiteConnectionStringsWithHttpMessagesAsync(resourceGroupName, siteName, siteConnectionStrings);
      }
    }

    public async Task<HostNameBinding> UpdateWebSiteHostNameBinding(string resourceGroupName, string location, string siteName, string domainName, string siteSubdomainName)
    {
      // This client is not disposed.
      var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId };
      return await UpdateWebSiteHostNameBinding(resourceGroupName, location, siteName, domainName, siteSubdomainName, webClient);
    }

    public async Task<HostNameBinding> UpdateWebSiteHostNameBinding(string resourceGroupName, string location, string siteName, string domainName, string siteSubdomainName, WebSiteManagementClient webClient)
    {
      // Up to three attempts are made, 30 seconds apart; the third failure, or a fatal one, is
      // rethrown. For example, failures at 0 s and 30 s are followed by a last try at about 60 s.
      for (int i = 0; i < 3; i++)
      {
        try
        {
          // Only the subdomain is lower-cased and the domain is used as given, so subdomain "Shop"
          // with domain "d" binds "shop.d".
          return await webClient.Sites.CreateOrUpdateSiteHostNameBindingAsync(resourceGroupName, siteName,
            $"{siteSubdomainName.ToLower()}.{domainName}",
            new HostNameBinding
            {
              Location = location,
              Name = $"{siteName}/{siteSubdomainName.ToLower()}.{domainName}",
              HostNameType = HostNameType.Verified,
              SiteName = siteName,
              Type = "Microsoft.Web/sites/hostNameBindings"
            });
        }
        catch (Microsoft.Rest.Azure.CloudException e)
        {
          // Each failure is logged before the retry decision is made.
          EventLogLogger.LogError(e.ToString());
          // i > 1 holds only on the third pass, when i is 2, so the first two non-fatal failures
          // wait and retry.
          if (e.IsFatal() || i > 1)
          {
            throw;
          }
          // Only Rest cloud exceptions reach this delay; any other exception type leaves the loop
          // at once.
          await Task.Delay(TimeSpan.FromSeconds(30));
        }
      }
      return null;
    }

    public async Task<Site> UpdateWebSiteSsl(string resourceGroupName, string siteName, string domainName, string siteSubdomainName, string certificateThumbprint)
    {
      var webClient = new WebSiteManagementClient(await GetServiceCreds()) { SubscriptionId = SubscriptionId };
      // Blocks on the certificate list. The thumbprint is matched without regard to case.
      var certificateCollection = webClient.Certificates.GetCertificatesWithHttpMessagesAsync(resourceGroupName).Result.Body;
      var cert = certificateCollection.Value.FirstOrDefault(t => t.Thumbprint.Equals(certificateThumbprint, StringComparison.InvariantCultureIgnoreCase));
      if (cert == null)
      {
        // The method stops here when no certificate in the group has the thumbprint, before the
        // site is read.
        throw new Exception(string.Format("Required Certificate with Thumbprint '{0}' Not Found", certificateThumbprint));
      }
      var site = await webClient.Sites.GetSiteAsync(resourceGroupName, siteName);
      // A null list is replaced with an empty one, so the lookup and the Add below work.
      if (site.HostNameSslStates == null)
      {
        site.HostNameSslStates = new List<HostNameSslState>();
      }
      // Example: subdomain "Shop" and domain "d" give "shop.d".
      var hostName = string.Format("{0}.{1}", siteSubdomainName.ToLower(), domainName);
      // The host name is matched exactly, with the subdomain lower-cased, as "{sub}.{domain}".
      var currState = site.HostNameSslStates.FirstOrDefault(h => h.Name == hostName);

      if (currState != null)
      {
        // An existing entry for the host keeps its place and gets the new thumbprint and SNI
        // state.
        currState.Thumbprint = cert.Thumbprint;
        currState.SslState = SslState.SniEnabled;
        // ToUpdate marks the state so the site update applies the SNI binding.
        currState.ToUpdate = true;
      }
      else
      {
        site.HostNameSslStates.Add(new HostNameSslState { Name = hostName, Thumbprint = cert.Thumbprint, SslState = SslState.SniEnabled, ToUpdate = true });
      }

      // The whole site, including its SSL states, is sent back through create-or-update.
      return await webClient.Sites.CreateOrUpdateSiteAsync(resourceGroupName, siteName, site);
    }
  }
}
