/*
 * Asks for a subnet for a named network on one connection, within a subscription identified by a
 * Guid.
 */
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class SpfSubnetRequestIn
    {
        public Guid SubscriptionId { get; set; }

        public int ConnectionId { get; set; }

        public string NetworkName { get; set; }

        public SpfSubnetRequestIn()
        {
        }
    }
}
