/*
 * Serves an admin view listing the names of the product features the billing client reports as
 * enabled, collected by blocking on the client's asynchronous call.
 */
using SelbeLix.WAP.Billing.ExtensionCore.Client;
using System.Web.Mvc;

namespace SelbeLix.WAP.Billing.AdminExtension.Controllers
{
    public sealed class SelbeLixBillingAdminSettingsController : Controller
    {
        public ActionResult GetUandBProductFeatures()
        {
            var data = GetProductFeaturesSynchronously();
            return View(data);
        }

        private System.Collections.Generic.IEnumerable<string> GetProductFeaturesSynchronously()
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            var data = ClientFactory.SelbeLixBillingClient.GetProductFeatures().Result;
            if (data == null || data.EnabledFeatures == null)
            {
                // A missing response or feature list yields an empty list rather than null, so the
                // view always gets a sequence.
                return names;
            }

            foreach (var feature in data.EnabledFeatures)
            {
                names.Add(feature.Name);
            }

            return names;
        }

    }
}
