/*
 * Holds the data offered when creating a resource template: a subscription id and its connections,
 * VM template definitions, operation templates, VM template options, and a dictionary of string
 * lists.
 */
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTemplateCreateOptions
    {
        public string SubscriptionId { get; set; }
        public List<SubscriptionConnectionInfo> SubscriptionConnections { get; set; }

        public List<VMTemplateDef> VMTemplateDefs { get; set; }
        public List<OperationsTemplateOut> OperationTemplates { get; set; }
        public List<OptionValue> VMTemplates { get; set; }

        public Dictionary<string, List<string>> ConnectionDataStores { get; set; }

        public ResourceTemplateCreateOptions()
        {
            // Only VMTemplates starts as an empty list, while the other lists and the dictionary
            // stay null until set.
            VMTemplates = new List<OptionValue>();
        }
    }
}
