/*
 * Portal-registered outbound notification rule that inherits all fields from NotificationRuleOut
 * and starts with an empty RuleParams dictionary instead of null.
 */
using SelbeLix.WAP.Billing.Common.Alerts;
using Microsoft.Portal.TypeMetadata;
using System.Collections.Generic;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(NotificationRuleOutModel),
    "BillingExtension.DataModels")]
    public sealed class NotificationRuleOutModel : NotificationRuleOut
    {
        public NotificationRuleOutModel()
        {
            RuleParams = new Dictionary<string, string>();
        }
    }
}
