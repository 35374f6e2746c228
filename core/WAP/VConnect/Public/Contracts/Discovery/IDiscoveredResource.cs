using System;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    /// <summary>
    /// A resource found by a discovery job on a platform connection.
    /// </summary>
    public interface IDiscoveredResource
    {   
        /// <summary>
        /// Determines whether the resource is managed by VConnect.
        /// </summary>
        /// <returns><c>true</c> if the resource is managed by VConnect, otherwise <c>false</c>.</returns>
        bool IsManagedResource();

        ResourceConfigState ConfigState { get; set; }

        DateTime DiscoveredDate { get; set; }

        /// <summary>
        /// Null when the resource was not found by a recorded job.
        /// </summary>
        long? DiscoveryJobId { get; set; }

        /// <summary>
        /// Nullable; set to the root resource of the discovery tree when one exists.
        /// </summary>
        long? DiscoveryRootResourceId { get; set; }

        long Id { get; set; }

        /// <summary>
        /// Nullable; holds the managed resource id when one is linked.
        /// </summary>
        long? ManagedResourceId { get; set; }

        int PlatformConnectionId { get; set; }

        string ResourceName { get; set; }

        ResourceConfigType ResourceType { get; set; }

        /// <summary>
        /// Text form kept alongside the enum value; the two should agree.
        /// </summary>
        string ResourceTypeString { get; set; }

        /// <summary>
        /// Identifier of the resource on its source platform.
        /// </summary>
        string SourceUniqueId { get; set; }

        string SourceContainer { get; set; }

        string SourcePath { get; set; } 

        ResourceRuntimeState RuntimeState { get; set; }

        /// <summary>
        /// Defines the specific type of the resource within its <see cref="ResourceType"/>.
        /// </summary>
        /// <remarks>
        /// Example sub types for ResourceTypes: 
        /// 1) SQL:: (SQLServer, SQLDatabase, SQLVM) 
        /// 2) WapWebsite: (WebSite, 
        /// 3) WapServer: (Mongodb, MySql, SqlServer)
        /// 4) VM::  (WindowsServer, LinuxServer)
        /// </remarks>
        string ResourceSubType { get; set; }

        string ResourceSku { get; set; }

        /// <summary>
        /// The version of the resource (usually platform version). 
        /// Examples:
        /// <list type="bullet">
        /// <item><description>VM: ubuntu version</description></item>
        /// <item><description>Web site: IIS version</description></item>
        /// <item><description>SQL DBs: DB version</description></item>
        /// </list>
        /// </summary>
        string ResourceVersion { get; set; }

        string Location { get; set; }

        string Datacenter { get; set; }

        string Cluster { get; set; }

        /// <summary>
        /// Used for connection type azure
        /// </summary>
        string TenantId { get; set; }

        string ResourceGroup { get; set; }

        /// <summary>
        /// Specific config values for each <see cref="ResourceType"/>.
        /// </summary>
        /// <example>
        /// For <see cref="ResourceType" value="WapWebSite"/> these configs include reference resources of sites/servers.
        /// For Vm it includes Cores, Memory, DiskInfo, RM configs etc.
        /// </example>
        string Config1Name { get; set; }

        /// <summary>
        /// Each ConfigN holds the value whose key is in ConfigNName; the pairs are fixed at ten
        /// slots, so a type with more values must combine them.
        /// </summary>
        string Config1 { get; set; }

        string Config2Name { get; set; }

        string Config2 { get; set; }

        string Config3Name { get; set; }

        string Config3 { get; set; }

        string Config4Name { get; set; }

        string Config4 { get; set; }

        string Config5Name { get; set; }

        string Config5 { get; set; }

        string Config6Name { get; set; }

        string Config6 { get; set; }

        string Config7Name { get; set; }

        string Config7 { get; set; }

        string Config8Name { get; set; }

        string Config8 { get; set; }

        string Config9Name { get; set; }

        string Config9 { get; set; }

        string Config10Name { get; set; }

        string Config10 { get; set; }

        /// <summary>
        /// Enum and text forms of the connection type; keep both in step.
        /// </summary>
        ConnectionTypeEnum PlatformConnectionType { get; set; }

        string PlatformConnectionTypeString { get; set; }
    }
}
