/*
 * Adds a persistence view to the resource group contract: collections of tags and VM configs, its
 * subscription, and a row-version byte array.
 */
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups
{
    public interface IResourceGroupData : IResourceGroupInfo
    {
        ICollection<ResourceGroupTagData> Tags { get; set; }
        ICollection<VMConfigData> VMConfigs { get; set; }
        SubscriptionData Subscription { get; set; }

        // Row version
        byte[] RowVersion { get; set; }
    }
}
