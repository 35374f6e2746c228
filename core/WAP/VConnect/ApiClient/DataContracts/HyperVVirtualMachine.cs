/*
 * Describes a Hyper-V virtual machine; the lower-case id and VMName are read-only aliases of Id
 * and Name, so they change only when those are set.
 */
using System;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class HyperVVirtualMachine
    {
        public string id { get { return Id; } }

        public String Id { get; set; }

        public string Name { get; set; }

        public string VMName { get { return Name; } }

        public string SubscriptionId { get; set; }

        public string Path { get; set; }
        
        public string Status { get; set; }
    }
}
