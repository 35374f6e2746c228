/*
 * Portal-registered inbound notification rule that inherits all fields from NotificationRuleIn and
 * starts with an empty RuleParams dictionary instead of null.
 */
using SelbeLix.WAP.Billing.Common.Alerts;
using Microsoft.Portal.TypeMetadata;
using System.Collections.Generic;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(NotificationRuleInModel),
    "BillingExtension.DataModels")]
    public sealed class NotificationRuleInModel : NotificationRuleIn
    {
        public NotificationRuleInModel()
        {
            RuleParams = new Dictionary<string, string>();
        }
    }
}
