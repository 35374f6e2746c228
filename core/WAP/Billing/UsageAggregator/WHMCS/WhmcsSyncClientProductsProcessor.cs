/*
 * Pulls client products from the remote billing system and brings local subscription mappings and
 * product state in line with them. ProcessActiveClientProductsAsync queries once per configured
 * product id, or once unfiltered when none are configured. Each result set is filtered to
 * recognised products, grouped by product Id and then by trimmed client id, and handled under one
 * repository per Id group. For each product, a mapping row is added when its status is Active,
 * Suspended or Cancelled, then the status selects the active or disable processor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WHMCS;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Client = SelbeLix.WAP.Billing.Common.WHMCS.DataContracts.Client;
using ClientProduct = SelbeLix.WAP.Billing.Common.WHMCS.DataContracts.ClientProduct;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.UsageAggregator.WHMCS
{
    public sealed class WhmcsSyncClientProductsProcessor
    {
        private readonly WHMCSRestClient client;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;

        private readonly List<string> productIdsToQuery;
        private readonly NotificationsSettings notificationsSettings;

        private readonly WhmcsActiveProductProcessor activeProductProcessor;
        private readonly WhmcsDisableProductProcessor disableProductProcessor;

        public WhmcsSyncClientProductsProcessor(List<string> productIdsToQuery, WHMCSSettings settings, NotificationsSettings notificationsSettings, CoreSettings coreSettings,
            WHMCSRestClient client, ISelbeLixBillingRepositoryFactory repoFactory)
        {
            this.client = client;
            _repoFactory = repoFactory;

            this.productIdsToQuery = productIdsToQuery;
            this.notificationsSettings = notificationsSettings;

            // Both processors share this REST client and repository factory; the active one also
            // receives the next-due-day setting used on activation.
            this.activeProductProcessor = new WhmcsActiveProductProcessor(client, settings.NextDueDayOnProductActivation, notificationsSettings, coreSettings, repoFactory);
            this.disableProductProcessor = new WhmcsDisableProductProcessor(client, repoFactory);
        }

        public async Task ProcessActiveClientProductsAsync()
        {
            if (!productIdsToQuery.IsNullOrEmpty())
            {
                foreach (var productId in productIdsToQuery)
                {
                    await this.SyncClientProducts(productId);
                }
            }
            else
            {
                await this.SyncClientProducts();
            }
        }

        private async Task SyncClientProducts(string productId = null)
        {
            // A null product id asks for all client products in a single call.
            var clientProducts = await client.GetClientProductsAsync(null, productId, null);

            if (clientProducts == null || clientProducts.Length == 0)
            {
                return;
            }
            // Products failing IsOurProduct are dropped before the count is logged, so the logged
            // count covers only recognised products.
            var filteredClientProducts = clientProducts.Where(WhmcsHelper.IsOurProduct).ToList();
            if (filteredClientProducts.Count == 0)
            {
                return;
            }

            Log.WriteInfo(GetType().Name, "WHMCSSyncFrom - Found {0} matching Client Products", filteredClientProducts.Count);

            // Batch API calls by Product Id
            var productGroup = filteredClientProducts.GroupBy(cp => cp.Id);
            // Each group is handed on with its key as the product id, and groups are processed one
            // after another.
            foreach (var group in productGroup)
            {
                await this.SyncClientProducts(group.Key, group.ToList());
            }
        }

        private async Task SyncClientProducts(string productId, IList<ClientProduct> clientProducts)
        {
            // A null list is ignored; null entries inside it are skipped further down.
            if (clientProducts == null)
            {
                return;
            }

            WhmcsHelper.LogByStatus(productId, clientProducts);

            // Map of Client Products by Client Id
            var clientMap = clientProducts.GroupBy(cp => cp.ClientId.Trim());

            // One repository instance is shared by every product in this group and disposed once
            // the whole group is done.
            using (var db = _repoFactory.Create())
            {
                foreach (var group in clientMap)
                {
                    foreach (var cp in group)
                    {
                        if (cp == null)
                        {
                            continue;
                        }

                        try
                        {
                            // Products are awaited one at a time; an exception is logged for that
                            // product and the loop moves on to the next.
                            await this.ProcessClientProduct(cp, db);
                        }
                        catch (Exception e)
                        {
                            WhmcsHelper.LogProductEx(cp, e);
                        }
                    }
                }
            }
        }

        private async Task ProcessClientProduct(ClientProduct cp, ISelbeLixBillingRepository db)
        {
            if (!WhmcsHelper.IsOurProduct(cp))
            {
                return;
            }

            // First pass decides the mapping: Terminated and Fraud products get no mapping row,
            // and an unknown status is logged here and again by the second switch.
            switch (cp.Status)
            {
                case "Terminated":
                case "Fraud":
                    break;
                case "Active":
                case "Suspended":
                case "Cancelled":
                    await this.AddToAzurePackSubscriptionsTable(cp, db);
                    break;
                default:
                    Log.WriteWarning(GetType().Name, "Client Product {0} with unknown status: {1}", cp.Id, cp.Status);
                    break;
            }

            // Second pass runs after the mapping step; status strings match case-sensitively, so
            // "active" falls to the default warning and nothing is processed.
            switch (cp.Status)
            {
                case "Active":
                    await this.activeProductProcessor.ProcessActiveProduct(cp);
                    break;

                case "Suspended":
                case "Cancelled":
                    await this.ProcessCancelledProduct(cp);
                    break;

                // Terminated and Fraud reach the same disable processor call as Suspended and
                // Cancelled.
                case "Terminated":
                case "Fraud":
                    await this.ProcessDeletedProduct(cp);
                    break;

                default:
                    Log.WriteWarning(GetType().Name, "Client Product {0} with unknown status: {1}", cp.Id, cp.Status);
                    break;
            }
        }

        private async Task ProcessDeletedProduct(ClientProduct cp)
        {
            await this.disableProductProcessor.Process(cp);
        }

        private async Task ProcessCancelledProduct(ClientProduct cp)
        {
            await this.disableProductProcessor.Process(cp);
        }

        private async Task AddToAzurePackSubscriptionsTable(ClientProduct cp, ISelbeLixBillingRepository db)
        {
            // A product with no subscription id, or whose id already has a mapping row, returns
            // before any remote call is made.
            var subscriptionId = WhmcsHelper.GetSubscriptionId(cp);
            if (string.IsNullOrWhiteSpace(subscriptionId))
            {
                return;
            }
            if (db.GetBillingProviderUserProduct(subscriptionId) != null)
            {
                return;
            }


            // Client details are fetched only for new mappings, and their email becomes the
            // mapping's owner.
            var clientDetails = await this.client.GetClientDetailsAsync(cp.ClientId);
            string userId = clientDetails.Email;

            // Extra product and client data is stored as a JSON string; IsJustAssociate holds the
            // string "true", not a boolean.
            var additionalInfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(new WHMCSAdditionalInfo()
            {
                ProductId = cp.Id,
                ProductInstanceId = cp.ServiceId,
                RegistrationTime = cp.RegistrationDate,
                UserFullName = clientDetails.FullName,
                UserId = cp.ClientId,
                IsJustAssociate = "true"
            });

            var subscription = new AzurePackSubscriptionInfo()
            {
                ProviderName = "WHMCS",
                EmailId = userId,
                SubscriptionId = subscriptionId.ToLower(),
                CreatedTime = DateTime.UtcNow,
                AdditionalInfoJson = additionalInfoJson
            };

            // The subscription id is stored lower-cased, and the row is saved right away rather
            // than at the end of the group.
            db.AddBillingProviderUserProduct(subscription);
            db.SaveChanges();
            var infoMessage = "WHMCSSyncFrom - Product '{0}' added to Mapping Table (Id: {1}). State: {2}\n";
            Log.WriteInfo(GetType().Name, infoMessage, cp.Name, cp.Id, cp.Status);
        }
    }
}
