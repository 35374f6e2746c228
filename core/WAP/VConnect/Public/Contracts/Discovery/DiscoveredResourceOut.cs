/*
 * Holds one discovered resource as plain properties. It is filled either empty through the
 * setters, or in one go by copying any other IDiscoveredResource field by field. Config1 to
 * Config10 are free name and value pairs, each ConfigNName labelling the value in ConfigN, so what
 * a slot means depends on the operation that filled it.
 */
using System;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    /// <summary>
    /// A discovered resource as the API returns it: the fixed fields of the stored row, without
    /// its raw data.
    /// </summary>
    public class DiscoveredResourceOut : IDiscoveredResource
    {
        /// <summary>
        /// Leaves every property at its default: zero ids, null strings and nullable values, and
        /// the zero value of each enum.
        /// </summary>
        public DiscoveredResourceOut()
        {
        }

        /// <summary>
        /// A null resource throws NullReferenceException on the first read. A property added to the
        /// interface must also be copied here, or the output keeps its default value.
        /// </summary>
        public DiscoveredResourceOut(IDiscoveredResource resource)
        {
            this.ConfigState = resource.ConfigState;
            this.DiscoveredDate = resource.DiscoveredDate;
            this.DiscoveryJobId = resource.DiscoveryJobId;
            this.DiscoveryRootResourceId = resource.DiscoveryRootResourceId;
            this.Id = resource.Id;
            this.ManagedResourceId = resource.ManagedResourceId;
            this.PlatformConnectionId = resource.PlatformConnectionId;
            this.ResourceName = resource.ResourceName;
            this.ResourceType = resource.ResourceType;
            // ResourceTypeString and PlatformConnectionTypeString are copied as they are, not
            // derived from the enum values, so they match those values only if the source kept
            // them in step.
            this.ResourceTypeString = resource.ResourceTypeString;
            this.SourceUniqueId = resource.SourceUniqueId;
            this.SourceContainer = resource.SourceContainer;
            this.SourcePath = resource.SourcePath;
            this.RuntimeState = resource.RuntimeState;
            this.ResourceSubType = resource.ResourceSubType;
            this.ResourceSku = resource.ResourceSku;
            this.ResourceVersion = resource.ResourceVersion;
            this.Location = resource.Location;
            this.Datacenter = resource.Datacenter;
            this.Cluster = resource.Cluster;
            this.TenantId = resource.TenantId;
            this.ResourceGroup = resource.ResourceGroup;
            this.Config1Name = resource.Config1Name;
            this.Config1 = resource.Config1;
            this.Config2Name = resource.Config2Name;
            this.Config2 = resource.Config2;
            this.Config3Name = resource.Config3Name;
            this.Config3 = resource.Config3;
            this.Config4Name = resource.Config4Name;
            this.Config4 = resource.Config4;
            this.Config5Name = resource.Config5Name;
            this.Config5 = resource.Config5;
            this.Config6Name = resource.Config6Name;
            this.Config6 = resource.Config6;
            this.Config7Name = resource.Config7Name;
            this.Config7 = resource.Config7;
            this.Config8Name = resource.Config8Name;
            this.Config8 = resource.Config8;
            this.Config9Name = resource.Config9Name;
            this.Config9 = resource.Config9;
            this.Config10Name = resource.Config10Name;
            this.Config10 = resource.Config10;
            this.PlatformConnectionType = resource.PlatformConnectionType;
            this.PlatformConnectionTypeString = resource.PlatformConnectionTypeString;
        }

        public ResourceConfigState ConfigState { get; set; }

        public DateTime DiscoveredDate { get; set; }

        public long? DiscoveryJobId { get; set; }

        /// <summary>
        /// For a linked resource, the Id of the resource it was discovered under;
        /// DiscoverIISWebsitesOp sets it to the website's Id on each of the website's databases.
        /// </summary>
        public long? DiscoveryRootResourceId { get; set; }

        public long Id { get; set; }

        /// <summary>
        /// Null means the resource is not managed; IsManagedResource tests only this.
        /// </summary>
        public long? ManagedResourceId { get; set; }

        public int PlatformConnectionId { get; set; }

        public string ResourceName { get; set; }

        public ResourceConfigType ResourceType { get; set; }

        public string ResourceTypeString { get; set; }

        /// <summary>
        /// The key a rediscovery uses to find the resource again on its source; for IIS websites it
        /// is the site name.
        /// </summary>
        public string SourceUniqueId { get; set; }

        public string SourceContainer { get; set; }

        public string SourcePath { get; set; }

        public ResourceRuntimeState RuntimeState { get; set; }

        public string ResourceSubType { get; set; }

        public string ResourceSku { get; set; }

        public string ResourceVersion { get; set; }

        public string Location { get; set; }

        public string Datacenter { get; set; }

        public string Cluster { get; set; }

        public string TenantId { get; set; }

        public string ResourceGroup { get; set; }

        /// <summary>
        /// For example, Fill sets Config4Name of an IIS website to 'Bindings' and Config4 to the
        /// joined binding list.
        /// </summary>
        public string Config1Name { get; set; }

        public string Config1 { get; set; }

        public string Config2Name { get; set; }

        public string Config2 { get; set; }

        public string Config3Name { get; set; }

        public string Config3 { get; set; }

        public string Config4Name { get; set; }

        public string Config4 { get; set; }

        public string Config5Name { get; set; }

        public string Config5 { get; set; }

        public string Config6Name { get; set; }

        public string Config6 { get; set; }

        public string Config7Name { get; set; }

        public string Config7 { get; set; }

        public string Config8Name { get; set; }

        public string Config8 { get; set; }

        public string Config9Name { get; set; }

        public string Config9 { get; set; }

        public string Config10Name { get; set; }

        public string Config10 { get; set; }

        public ConnectionTypeEnum PlatformConnectionType { get; set; }

        public string PlatformConnectionTypeString { get; set; }

        /// <summary>
        /// Any value counts, so an id of 0 still makes this true; only null gives false.
        /// </summary>
        public bool IsManagedResource()
        {
            return this.ManagedResourceId.HasValue;
        }
    }
}
