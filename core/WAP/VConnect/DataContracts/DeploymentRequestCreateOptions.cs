/*
 * Gathers the choices a client needs to build a deployment request for one subscription. These are
 * its connections, custom form parameters, VM template definitions and options, and the compute
 * instances and datastores grouped by string key.
 */
using SelbeLix.WAP.Common;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Collections.Generic;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class DeploymentRequestCreateOptions
    {
        public string SubscriptionId { get; set; }

        public List<SubscriptionConnectionInfo> SubscriptionConnections { get; set; }
        public List<ParamVal> CustomParameters { get; set; }    // Custom parameter specific to request forms
        public List<VMTemplateDef> VMTemplateDefs { get; set; }
        public Dictionary<string, List<ComputeInstanceOut>> ComputeInstances { get; set; }
        public List<OptionValue> VMTemplates { get; set; }
        public Dictionary<string, List<string>> ConnectionDataStores { get; set; }

        public DeploymentRequestCreateOptions()
        {
            // Only VMTemplates starts non-null; the other collections stay null until assigned.
            VMTemplates = new List<OptionValue>();
        }
    }
}
