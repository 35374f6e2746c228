/*
 * Carries one network's name, id, description and logical network details between SPF queries and
 * their counts.
 */
using System;


namespace SpfClient
{
    class SpfNetworkModel
    {
        public string Description { get; set; }

        public Guid id { get; set; }

        public string LogicalNetworkId { get; set; }

        public string LogicalNetworkName { get; set; }

        public string Name { get; set; }
    }
}
