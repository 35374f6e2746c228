/*
 * A link from a resource to a parent id, stamped with its update time, who linked it and its
 * LinkMode.
 */
using System;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    public interface IDiscoveredLinkedResourceData
    {
        long LinkedResourceId { get; set; }

        long ParentId { get; set; }

        DateTime UpdatedDate { get; set; }

        LinkMode Mode { get; set; }

        string LinkedBy { get; set; }
    }
}
