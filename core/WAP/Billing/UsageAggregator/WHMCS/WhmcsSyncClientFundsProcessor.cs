/*
 * Brings local user credit balances in line with the remote billing system's client credits.
 * ProcessAsync fetches all clients and loads local balances and user currency lists once. It then
 * sums each client's remote credit items and records only the difference as a new credit entry,
 * keyed by the client's email. Clients whose credit request fails, or who have no local user
 * entry, are left unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WHMCS;
using SelbeLix.Billing.WAP.Services.API;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.UsageAggregator.WHMCS
{
    public sealed class WhmcsSyncClientFundsProcessor
    {
        private readonly WHMCSRestClient _client;

        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;

        public WhmcsSyncClientFundsProcessor(WHMCSSettings settings, WHMCSRestClient client, ISelbeLixBillingRepositoryFactory repoFactory)
        {
            _client = client;
            _repoFactory = repoFactory;
        }

        public async Task ProcessAsync()
        {
            var clients = await _client.GetClientsAsync();
            if (clients == null)
            {
                return;
            }

            var creditsService = new UsageCreditsService(_repoFactory);
            // Snapshot taken once before the loop; ToDictionary throws if the listing holds the
            // same user id twice.
            var userCreditsDict = creditsService.ListUserCredits().ToDictionary(uc => uc.UserId, uc => uc.CreditBalance);
            var userIsoCurrenciesDict = creditsService.ListUserIds();

            foreach (var c in clients)
            {
                string wapUserId = c.Email;
                var clientCredits = await _client.GetClientCreditsAsync(c.Id);
                if (clientCredits.IsSuccess && clientCredits.Credits.Items != null)
                {
                    var newCredits = clientCredits.Credits.Items.Sum(c1 => c1.amount);
                    // A client whose email has no entry in the user id map is skipped so the
                    // remaining clients are still processed.
                    if (!userIsoCurrenciesDict.ContainsKey(wapUserId))
                    {
                        continue;
                    }
                    // The first currency listed for the user is used, or the default value when
                    // that list is empty.
                    var iso = userIsoCurrenciesDict[wapUserId].FirstOrDefault();

                    var oldCredits = userCreditsDict.ContainsKey(wapUserId) ? userCreditsDict[wapUserId] : decimal.Zero;
                    if (newCredits != oldCredits)
                    {
                        // The delta, not the total, is recorded: remote items summing 25 against a
                        // local balance of 30 add a -5 entry, and a missing local balance counts
                        // as zero, so it adds +25.
                        var delta = newCredits - oldCredits;
                        creditsService.AddUserCredit(wapUserId, iso, delta, false, GetType().Name);
                    }
                }
            }
        }
    }
}
