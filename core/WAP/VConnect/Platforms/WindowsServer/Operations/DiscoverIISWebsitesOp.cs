/*
 * Run loads the platform connection and reads all its websites in one call. For each website it
 * stores a new discovered resource, then one linked resource per database found in it. GetWebsites
 * and Fill are static, so single-website rediscovery reuses the same read and the same field
 * mapping.
 */
using System;
using System.Collections.Generic;
using CompatCheckAndMigrate.DataContracts;
using CompatCheckAndMigrate.Helpers;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;
using SelbeLix.WAP.VConnect.Platforms.SqlServer;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Platforms.WindowsServer.Operations
{
    /// <summary>
    /// Reads the IIS websites of a Windows Server connection's computer and records each one as a
    /// discovered resource of the discovery job, with the databases of its connection strings linked
    /// to it.
    /// </summary>
    public class DiscoverIISWebsitesOp : DiscoveryOperationBase
    {
        public DiscoverIISWebsitesOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public int PlatformConnectionId { get; set; }

        /// <summary>
        /// Gives e.g. 'DiscoverIISWebsitesOp.7' for job 7.
        /// </summary>
        public override string OpDescription => $"{nameof(DiscoverIISWebsitesOp)}.{DiscoveryJobId}";

        public override string Run(long discoveryJobId, IVConnectOpsProviderRepository context)
        {
            var platformConnection = context.GetPlatformConnection(PlatformConnectionId);
            var websites = GetWebsites(platformConnection);
            foreach (var website in websites)
            {
                var resource = new DiscoveredResourceData
                {
                    DiscoveryJobId = discoveryJobId,
                    PlatformConnectionId = platformConnection.ConnectionId,
                    PlatformConnectionType = platformConnection.ConnectionType,
                    ResourceType = ResourceConfigType.IISWebsite,
                    ResourceName = website.Name,
                    SourceUniqueId = website.Name,
                    SourceContainer = new WindowsServerConnection(platformConnection).ComputerName
                };
                Fill(resource, website);
                // The stored row's Id is needed below, so the website must be added before its
                // databases are linked.
                var stored = context.AddDiscoveredResource(resource);
                foreach (var database in website.Databases)
                {
                    // Each database becomes a resource of the same job and connection, with its
                    // DiscoveryRootResourceId pointing at the website's row.
                    var linked = DiscoverSqlServerDatabasesOp.ToDiscoveredResource(database, platformConnection, discoveryJobId);
                    linked.DiscoveryRootResourceId = stored.Id;
                    context.AddDiscoveredLinkedResource(stored.Id, linked);
                }
            }
            return $"Discovered {websites.Count} IIS websites.";
        }

        /// <summary>
        /// The websites of the connection's computer, read under the connection's account.
        /// </summary>
        public static List<IISWebsite> GetWebsites(IConnectionData platformConnection)
        {
            // Only Windows Server connections are accepted; any other type throws with the
            // connection's name and id, before any credentials are used.
            if (platformConnection.ConnectionType != ConnectionTypeEnum.WindowsServer)
            {
                throw new Exception($"Incompatible ConnectionType: {platformConnection.ConnectionType} for IIS website discovery. Connection: '{platformConnection.ConnectionName}' ({platformConnection.ConnectionId})");
            }
            var connection = new WindowsServerConnection(platformConnection);
            // The returned List is fully built inside the using block, so the whole read runs
            // under the connection's account, and the impersonation ends once it returns.
            using (Impersonator.ImpersonateUser(connection.UserName, connection.Password))
            {
                return IISWebsiteHelper.GetWebsites(connection.ComputerName);
            }
        }

        /// <summary>
        /// Sets what a (re)discovery reads from the website: platform, framework, bindings and the
        /// website itself as the resource's data.
        /// </summary>
        public static void Fill(IDiscoveredResourceData resource, IISWebsite website)
        {
            // Every discovered or rediscovered website is marked found and running; the actual
            // site state is not read here.
            resource.ConfigState = ResourceConfigState.DiscoveryFound;
            resource.DiscoveredDate = DateTime.UtcNow;
            resource.RuntimeState = ResourceRuntimeState.Running;
            resource.SourcePath = website.PhysicalPath;
            resource.ResourceGroup = website.AppPoolName;
            resource.Config1Name = DiscoveryConstants.IIS.Platform;
            resource.Config1 = DiscoveryConstants.IIS.IISWebServer;
            resource.Config2Name = DiscoveryConstants.IIS.Framework;
            // Config2 is null for a null or empty runtime version, while Config3 keeps that value
            // as it is.
            resource.Config2 = string.IsNullOrEmpty(website.ManagedRuntimeVersion) ? null : DiscoveryConstants.IIS.DotNet;
            resource.Config3Name = DiscoveryConstants.IIS.FrameworkVersion;
            resource.Config3 = website.ManagedRuntimeVersion;
            resource.Config4Name = "Bindings";
            resource.Config4 = string.Join(", ", website.Bindings);
            // The whole website is kept compressed, so later steps such as the assessment can read
            // it back without contacting the server.
            resource.ResourceData = website.JsonSerializeAndCompress();
        }
    }
}
