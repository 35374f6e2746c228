using System;
using System.Linq;
using System.Web;

namespace SelbeLix.WAP.PortalCommon.VConnect
{
    /// <summary>
    /// The subscriptions a tenant portal request is made for: the portal sends the selected subscription ids
    /// with the request as "subscriptionIds" (repeated, "subscriptionIds[]", or comma-separated).
    /// </summary>
    public static class PartnerUtil
    {
        public static string[] GetSubscriptionIdsForCurrentRequest()
        {
            var request = HttpContext.Current.Request;
            var values = request.Params.GetValues("subscriptionIds") ?? request.Params.GetValues("subscriptionIds[]") ?? new string[0];
            return values.SelectMany(v => v.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(v => v.Trim()).Where(v => v.Length > 0).Distinct().ToArray();
        }
    }
}
