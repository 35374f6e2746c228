/*
 * Extends the portal call context with a list of billing subscription ids, set by whoever builds
 * the context.
 */
using Microsoft.Azure.Portal.ExtensionCore;
using Microsoft.WindowsAzure.Server.Management;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;

namespace SelbeLix.WAP.Billing.TenantExtension.Controllers
{
    public class BillingExpCallContext : ExpCallContext
    {
        public List<string> BillingSubscriptionIds { get; set; }
    }
}
