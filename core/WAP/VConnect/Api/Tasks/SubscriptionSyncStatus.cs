/*
 * Pairs a subscription identifier with its last access time and last sync time.
 */
using System;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    internal class SubscriptionSyncStatus
    {
        public String SubscriptionId { get; set; }

        public DateTime LastAccessTime { get; set; }

        public DateTime LastSyncTime { get; set; }
    }
}
