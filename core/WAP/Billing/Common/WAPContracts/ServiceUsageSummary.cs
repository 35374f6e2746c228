/*
 * Summarizes one service's usage: its names, whether retrieval succeeded (with an error message if
 * not), and a list of Usage entries, in DataMember order 0 to 4.
 */
namespace SelbeLix.WAP.Billing.Common.WAPContracts
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Microsoft.WindowsAzure.Server.Management;

    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class ServiceUsageSummary
    {
        public ServiceUsageSummary()
        {
            // The empty list serves instances built in code, since deserialization bypasses
            // constructors.
            Usages = new List<Usage>();
        }

        [DataMember(Order = 0)]
        public string ServiceName { get; set; }

        [DataMember(Order = 1)]
        public string ServiceDisplayName { get; set; }

        [DataMember(Order = 2)]
        public bool RetrievedSuccessfully { get; set; }

        [DataMember(Order = 3)]
        public string ErrorMessage { get; set; }

        [DataMember(Order = 4)]
        public IList<Usage> Usages { get; set; }
    }
}
