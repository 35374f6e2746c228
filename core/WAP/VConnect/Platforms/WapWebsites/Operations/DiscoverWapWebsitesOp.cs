/*
 * Discovers the websites of one WAP Websites platform connection and records each site, plus each
 * of its connection strings, as discovered resources for a discovery job. The cloud ids come
 * either from the connection's configured cloud id or from a lookup that also returns an ADFS
 * token. For each cloud, an admin client lists the systems and their sites, and a cloud client
 * fetches each site's details. Each site is stored first, and the Id returned by the repository
 * links its connection-string records to it. Remote and repository exceptions are not caught here,
 * so any failure ends the whole run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Jobs.Extensions;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.DataContracts.WapWebsites;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Web.Hosting.Administration;
using Microsoft.Web.Hosting.Administration.Client;
using Wap.ApiClient.Websites;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites.Operations
{
    public class DiscoverWapWebsitesOp : DiscoveryOperationBase
    {
        public override string OpDescription
        {
            get
            {
                return "DiscoverWapWebsitesOp - " + DiscoveryJobId;
            }
        }
        public int PlatformConnectionId { get; set; }

        public DiscoverWapWebsitesOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override string Run(long discoveryJobId, IVConnectOpsProviderRepository context)
        {
            var discoveredCount = RunAndUpdateDiscovery(discoveryJobId, PlatformConnectionId, context);

            return string.Format("Discovered: '{0}' Wap Websites.", discoveredCount);
        }

        /// <summary>
        /// Returns the number of sites recorded. Connection strings add linked resources but do not
        /// raise the count.
        /// </summary>
        public static int RunAndUpdateDiscovery(long discoveryJobId, int platformConnectionId, IVConnectOpsProviderRepository context)
        {
            var pc = context.GetPlatformConnection(platformConnectionId);

			// The type check runs before any ADFS or admin endpoint call, so a wrong connection
			// type fails fast.
			if (pc.ConnectionType != ConnectionTypeEnum.WapWebsites)
			{
				throw new Exception(string.Format("RunAndUpdateDiscovery: Platform Connection Type: '{0}' Not Supported for Discovery by '{1}'. Connection: '{2} ({3})'",
				                                  pc.ConnectionType, nameof(DiscoverWapWebsitesOp), pc.ConnectionName, pc.ConnectionId));
			}
			WapWebsitesConnection connection = new WapWebsitesConnection(pc);

			var cloudIds = new List<string>();
			string token = null;
			// A configured cloud id limits discovery to that one cloud, and only a token is
			// requested. Otherwise one call returns both the token and every cloud id it can see.
			if (!string.IsNullOrEmpty(connection.WebsitesCloudId))
			{
				cloudIds.Add(connection.WebsitesCloudId);
				token = WebsitesHelper.GetAdfsToken(connection.AdfsAuthEndpointUrl, connection.Domain, connection.UserName, connection.Password);
			}
			else
			{
				var discoveredCloudIds = WebsitesHelper.GetAdfsTokenAndCloudIds(connection.AdminEndpointUrl, connection.AdfsAuthEndpointUrl, connection.Domain, connection.UserName, connection.Password, out token);
				cloudIds.AddRange(discoveredCloudIds);
			}

			var discoveredCount = 0;
			foreach (var cloudId in cloudIds)
			{
				// Both clients for a cloud share the single token obtained above.
				var adminClient = WebsitesHelper.CreateWebAdminClient(connection.AdminEndpointUrl, cloudId, token);
				var systems = adminClient.GetSystems();
				var cloudClient = WebsitesHelper.CreateWebCloudClient(connection.AdminEndpointUrl, cloudId, token);

				foreach (var wSystem in systems)
				{
					var sites = adminClient.GetSystemSites(wSystem.Name);
					foreach (var site in sites.Values)
					{
						// Each of these five calls is a separate remote request per site. A null
						// publishing profile is stored as null rather than failing on OuterXml.
						var publishXml = cloudClient.GetPublishingProfileXml(site.Subscription, site.WebSpace, site.Name);
						var appSettings = cloudClient.GetSiteAppSettings(site.Subscription, site.WebSpace, site.Name);
						var connectionStrings = cloudClient.GetSiteConnectionStrings(site.Subscription, site.WebSpace, site.Name);
						var config = cloudClient.GetSiteConfig(site.Subscription, site.WebSpace, site.Name);

						var metadata = cloudClient.GetSiteMetadata(site.Subscription, site.WebSpace, site.Name);

						// Bundles everything fetched for the site into one object, which is stored
						// as ResourceData.
						var discoveryInfo = new WapWebsiteDiscoveryInfo
						{
							SubscriptionId = site.Subscription, CloudId = cloudId, Website = site, PublishXml = publishXml != null ? publishXml.OuterXml : null,
							SiteConfig = config, AppSettings = appSettings, Metadata = metadata , ConnectionStrings = connectionStrings
						};
						var discoveryInfoData = discoveryInfo.JsonSerializeAndCompress();

						// SourceContainer joins the site's hierarchy with slashes. For example,
						// cloud "c1", system "s1", owner "o", subscription "sub" and webspace "ws"
						// give "c1/s1/o/sub/ws". The Config1 to Config4 slots pair each name with
						// its value.
						IDiscoveredResourceData discoveredResource = new DiscoveredResourceData
						{
							DiscoveryJobId = discoveryJobId,
							ConfigState = ResourceConfigState.DiscoveryFound,
							DiscoveredDate = DateTime.UtcNow,
							PlatformConnectionId = platformConnectionId,
							ResourceName = site.Name,
							RuntimeState = GetState(site),

							ResourceType = ResourceConfigType.WapWebsite,
							SourceUniqueId = site.Name,
							SourceContainer = $"{cloudId}/{wSystem.Name}/{site.Owner}/{site.Subscription}/{site.WebSpace}",
							SourcePath = $"{site.UNCPath}",
							ResourceData = discoveryInfoData,
							ResourceSubType = site.SiteMode,
							ResourceVersion = site.ComputeMode?.ToString(),
							ResourceSku = site.SKU,
							Cluster = wSystem.Name,
							Datacenter = cloudId,
							Config1Name = "NumberOfWorkers", Config2Name = "ComputeMode", Config3Name = "SiteMode", Config4Name = "Sku",
							Config1 = site.NumberOfWorkers?.ToString(), Config2 = site.ComputeMode?.ToString(), Config3 = site.SiteMode, Config4 = site.SKU,
							ResourceGroup = site.ResourceGroup,
							PlatformConnectionType = pc.ConnectionType,
							TenantId = site.Subscription,
							Location = wSystem.Location
						};
						// The returned record is kept because its Id is what links the
						// connection-string resources below.
						discoveredResource = context.AddDiscoveredResource(discoveredResource);
						// pull all of the connection string information
						if (connectionStrings != null && connectionStrings.Count > 0)
						{
							foreach (var conn in connectionStrings)
							{
	                            var connectionDiscoveryDataData = conn.JsonSerializeAndCompress();

								// Connection-string records take the runtime state of their owning
								// site, not a state of their own.
								IDiscoveredResourceData connectionDiscoveredResourceData = new DiscoveredResourceData
	                            {
	                                DiscoveryJobId = discoveryJobId,
	                                ConfigState = ResourceConfigState.DiscoveryFound,
	                                DiscoveredDate = DateTime.UtcNow,
	                                PlatformConnectionId = platformConnectionId,
	                                ResourceName = conn.Name,
	                                RuntimeState = GetState(site),
	                                ResourceData = connectionDiscoveryDataData,
	                                ResourceSubType = conn.Type.ToString(),
	                                PlatformConnectionType = pc.ConnectionType,
	                                DiscoveryRootResourceId = discoveredResource.Id
								};

	                            // SQL Server and SQL Azure strings are parsed to fill the source
	                            // and config fields. MySql and all other types get only a resource
	                            // type.
	                            if (conn.Type == DatabaseServerType.SQLServer ||
	                                conn.Type == DatabaseServerType.SQLAzure)
	                            {
	                                // use SQL Server
	                                connectionDiscoveredResourceData.ResourceType = ResourceConfigType.SqlServer;
	                                // SqlConnectionStringBuilder throws on a malformed string.
	                                // Nothing catches that here, so it stops the whole discovery.
	                                var csBuilder = new SqlConnectionStringBuilder(conn.ConnectionString);

									// The unique id is lowercased so that differently cased server
									// or database names match. For example, "Data
									// Source=DB1;Initial Catalog=Shop" gives "db1/shop", while
									// SourcePath keeps the original case.
									connectionDiscoveredResourceData.SourceUniqueId = $"{csBuilder.DataSource?.ToLower()}/{csBuilder.InitialCatalog?.ToLower()}";
									connectionDiscoveredResourceData.SourceContainer = $"{csBuilder.DataSource}";
									connectionDiscoveredResourceData.SourcePath = $"{csBuilder.DataSource}/{csBuilder.InitialCatalog}/{csBuilder.UserID}";
									connectionDiscoveredResourceData.Config1Name = "ServerName";
									connectionDiscoveredResourceData.Config2Name = "DatabaseName";
									connectionDiscoveredResourceData.Config3Name = "UserId";
									connectionDiscoveredResourceData.Config1 = csBuilder.DataSource;
									connectionDiscoveredResourceData.Config2 = csBuilder.InitialCatalog;
									connectionDiscoveredResourceData.Config3 = csBuilder.UserID;
	                            }
	                            else if (conn.Type == DatabaseServerType.MySql)
	                            {
	                                connectionDiscoveredResourceData.ResourceType = ResourceConfigType.MySqlDatabase;
	                            }
	                            else
	                            {
	                                connectionDiscoveredResourceData.ResourceType = ResourceConfigType.WapWebsitesConnString;
	                            }
	                            // The link is made to the site record's Id, so it depends on the
	                            // earlier AddDiscoveredResource call.
	                            context.AddDiscoveredLinkedResource(discoveredResource.Id, connectionDiscoveredResourceData);
	                        }
                        }

						discoveredCount++;
					}
				}
			}

            return discoveredCount;
        }

        /// <summary>
        /// Matching ignores case, so "Running" and "RUNNING" both count as running. A null state or
        /// any other value, such as "Stopped" or an empty string, maps to Stopped.
        /// </summary>
        private static ResourceRuntimeState GetState(SiteWithDetails site)
        {
            var state = site.State?.ToLower();
            if (state == "running")
            {
                return ResourceRuntimeState.Running;
            }
            return ResourceRuntimeState.Stopped;
        }
    }
}
