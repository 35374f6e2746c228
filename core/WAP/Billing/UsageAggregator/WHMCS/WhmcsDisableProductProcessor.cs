using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.WHMCS;
using SelbeLix.WAP.Billing.Common.WHMCS.DataContracts;
using Microsoft.WindowsAzure.Server.Management;


namespace SelbeLix.WAP.Billing.UsageAggregator.WHMCS
{
    /// <summary>
    /// Moves a client product that the billing system reports as disabled into the same state in
    /// the portal, then records that state in the product notes.
    /// </summary>
    internal sealed class WhmcsDisableProductProcessor
    {
        readonly WHMCSRestClient client;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;


        public WhmcsDisableProductProcessor(WHMCSRestClient client, ISelbeLixBillingRepositoryFactory repoFactory)
        {
            this.client = client;
            _repoFactory = repoFactory;
        }

        public async Task Process(ClientProduct cp)
        {
            string disabledStatus = SubscriptionState.Disabled.ToString();

            // The status group also captures the closing parenthesis, so the match is trimmed and
            // the ")" stripped before it is compared with "Disabled".
            Regex statusMarkerRegex = new Regex(@".*\(WAPSubscriptionIDStatus:(?<status>\w*\)).*", RegexOptions.None, TimeSpan.FromSeconds(5));
            try
            {
                Match m = statusMarkerRegex.Match(cp.Notes);
                // Skips all remote calls only when the notes already say Disabled. A failed parse
                // is logged and falls through to the full sync.
                if (m.Success && m.Groups["status"].Value.Trim().Replace(")", "") == disabledStatus)
                {
                    // Subscription Status in WAP is LIKELY to be Disabled. No need to Sync.
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(this.GetType().Name, "Error parsing subscription status from WHMCS info.\nNotes:\n{0}\nError:\n{1}", cp.Notes, ex);
            }
            // NOT returning because we want to double-check & sync the state from WAP into WHMCS notes section.

            string subscriptionID = WhmcsHelper.GetSubscriptionId(cp);
            // A product that never got a subscription has nothing to disable and nothing to
            // record.
            if (string.IsNullOrEmpty(subscriptionID))
            {
                return;
            }

            ClientDetails clientDetails = await client.GetClientDetailsAsync(cp.ClientId);
            var adminSubs = await WAPAdminHelper.GetWAPHelper().GetSubscriptions(clientDetails.Email);

            // Looks the subscription up only among the client's own subscriptions, matched by
            // email. If none matches, productSubscription stays null.
            var productSubscription = adminSubs.items.FirstOrDefault(s => s.SubscriptionID == subscriptionID);

            // Subscription status check simply to avoid a call to DisableSubscriptionAsync if it is so.
            // The call is going to go through and won't do any harm if the subscription in WAP is already in Disabled state.
            if (productSubscription != null && productSubscription.State == SubscriptionState.Enabled)
            {
                // A failed disable is logged and swallowed, so the notes are still stamped
                // Disabled and the next run skips this product.
                try
                {
                    // Make call to disable the subscription
                    await WAPAdminHelper.GetWAPHelper().GetAdminClient().DisableSubscriptionAsync(subscriptionID);
                }
                catch (Exception ex)
                {
                    Log.WriteError(this.GetType().Name, "Error disabling subscription in WAP. Client Email: {0}.\nError:\n{1}", clientDetails.Email, ex);
                    // let the code proceed to record the status in WHMCS
                }
            }

            try
            {
                // When no subscription matched, productSubscription is null here. The exception
                // that follows lands in the catch below and leaves the notes unchanged.
                var newOurNotePart = WhmcsHelper.ConstructOurNotesPart(productSubscription.SubscriptionID, disabledStatus, DateTime.UtcNow.ToString());
                var newNotes = WhmcsHelper.GetUpdatedNotes(cp.Notes, newOurNotePart);
                await client.UpdateClientProductsAsync(clientDetails.Id, cp.ServiceId, cp.CustomFields, newNotes);
            }
            catch (Exception ex)
            {
                Log.WriteError(this.GetType().Name, "Error saving disabled subscription information in WHMCS. Client Email: {0}.\nError:\n{1}", clientDetails.Email, ex);
                // Move on
            }
        }

    }
}
