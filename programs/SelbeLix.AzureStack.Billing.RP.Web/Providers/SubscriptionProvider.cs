/*
 * Processes subscription lifecycle notifications and serves subscription reads, using the shared
 * SubscriptionRepository for all storage. CreateOrUpdateSubscriptionAsync reads the notification
 * properties, decides whether the subscription is an admin one, and routes by state. Registered or
 * Warned notifications lead to creation or update; Deleted or Suspended ones lead to deletion.
 * Ordinary subscriptions first have their quota ids turned into BillingQuotaResource entries, and
 * an empty result is rejected. Get and List pass through to the repository; Get turns a missing
 * record into a NotFound error.
 */
using SelbeLix.AzureStack.Billing.RP.Contracts;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.AzureStack.Billing.RP.Web.Repositories;
using SelbeLix.AzureStack.Billing.Resources.Service;
using SelbeLix.WAP.Billing.Common;
using Microsoft.Azure.ResourceProvider.Common.Exceptions;
using Microsoft.Azure.ResourceProvider.Contracts;
using Microsoft.Azure.ResourceProvider.Contracts.Json;
using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
using Microsoft.AzureStack.ResourceProvider.Contracts.Subscriptions;
using Microsoft.WindowsAzure.ResourceStack.Common.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    /// <summary>
    /// Holds no state beyond the injected repository, so concurrent calls share only that
    /// repository instance.
    /// </summary>
    internal class SubscriptionProvider
    {
        /// <summary>
        /// Subscription repository
        /// </summary>
        private readonly SubscriptionRepository subscriptionRepo;

        /// <summary>
        /// Subscription provider ctor
        /// </summary>
        /// <param name="subscriptionRepo"></param>
        internal SubscriptionProvider(SubscriptionRepository subscriptionRepo)
        {
            this.subscriptionRepo = subscriptionRepo;
        }

        /// <summary>
        /// Create or Update subscription async
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="userId"></param>
        /// <param name="subscriptionNotification"></param>
        /// <returns></returns>
        public async Task<CreatedOrUpdatedEntity<SubscriptionNotificationDefinition>> CreateOrUpdateSubscriptionAsync(string subscriptionId, string userId, SubscriptionNotificationDefinition subscriptionNotification)
        {
            BillingValidator.ValidateSubscriptionId(subscriptionId);
            // Properties arrive as a raw JToken and are converted into the typed definition before
            // any branch reads them.
            var subscriptionProps = subscriptionNotification.Properties.FromJToken<SubscriptionNotificationPropertiesDefinition>();
            // Both conditions must hold. A notification with QuotaType Anonymous but another
            // namespace is treated as an ordinary subscription and receives the single default
            // quota built in GetBillingQuotaResources.
            var isAdminSubscription = subscriptionProps.Namespace.EqualsInsensitively("SelbeLix.Billing.Admin") && subscriptionProps.QuotaType == QuotaType.Anonymous;
            var isCreated = false;

            // Any other state matches no case, so the repository is not touched and the result
            // reports IsCreated false.
            switch (subscriptionNotification.State)
            {
                case ResourceProviderSubscriptionState.Registered:
                case ResourceProviderSubscriptionState.Warned:
                    // IsCreated is whatever the repository reports. The delete branch leaves it
                    // false.
                    isCreated = await CreateOrUpdateSubscription(subscriptionId, userId, subscriptionNotification
                                                                , isAdminSubscription, subscriptionProps);
                    break;
                case ResourceProviderSubscriptionState.Deleted:
                case ResourceProviderSubscriptionState.Suspended:
                    await DeleteSubscription(subscriptionId, subscriptionNotification, isAdminSubscription);
                    break;
            }

            // The incoming notification is echoed back as the value, not a copy re-read from
            // storage.
            return new CreatedOrUpdatedEntity<SubscriptionNotificationDefinition>
            {
                IsCreated = isCreated,
                Value = subscriptionNotification
            };
        }

        /// <summary>
        /// Routes admin subscriptions straight to the admin repository call and all others through
        /// quota building. Returns the repository's created flag.
        /// </summary>
        private async Task<bool> CreateOrUpdateSubscription(string subscriptionId, string userId, SubscriptionNotificationDefinition subscriptionNotif, bool isAdminSubscription,
            SubscriptionNotificationPropertiesDefinition notificationProperties)
        {
            if (isAdminSubscription)
            {
                // Admin subscriptions accept only Registered. Warned fails with BadRequest before
                // anything is written.
                if (subscriptionNotif.State == ResourceProviderSubscriptionState.Warned)
                {
                    throw new ResourceProviderException
                        (string.Format(CultureInfo.CurrentCulture, ErrorMessages.InvalidAdminSubscriptionState,
                        ResourceProviderSubscriptionState.Warned, subscriptionId), "40645", HttpStatusCode.BadRequest);
                }
                // Admin records get no quota list. The parsed properties are handed over as they
                // are.
                return await subscriptionRepo.CreateOrUpdateAdminSubscriptionAsync(subscriptionId, subscriptionNotif, notificationProperties).ConfigureAwait(false);
            }
            else
            {
                return await CreateNewSubscriptionAsync(subscriptionId, userId, subscriptionNotif, notificationProperties).ConfigureAwait(false);
            }
        }

        private async Task DeleteSubscription(string subscriptionId, SubscriptionNotificationDefinition subscription, bool isAdminSubscription)
        {
            // The general delete runs for every subscription, admin ones included. The
            // admin-specific delete follows it, and only for admin subscriptions. Both receive the
            // notification state, so Suspended and Deleted reach the repository unchanged.
            await DeleteDatabasesAndSubscriptionAsync(subscriptionId, subscription.State).ConfigureAwait(false);

            if (isAdminSubscription)
            {
                await subscriptionRepo.DeleteAdminSubscriptionAsync(subscriptionId, subscription.State).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// List subscriptions async
        /// </summary>
        /// <returns></returns>
        public async Task<List<SubscriptionNotificationDefinition>> ListSubscriptionsAsync()
        {
            // No filtering or validation. The repository list is returned as given.
            return await subscriptionRepo.ListSubscriptionsAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Get subscription async
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public async Task<SubscriptionNotificationDefinition> GetSubscriptionAsync(string subscriptionId)
        {
            // The id is checked before the lookup, so a bad id fails validation rather than
            // reporting NotFound.
            BillingValidator.ValidateSubscriptionId(subscriptionId);
            var result = await subscriptionRepo.GetSubscriptionAsync(subscriptionId).ConfigureAwait(false);
            if (result == null)
            {
                throw new ResourceProviderException(string.Format(CultureInfo.CurrentCulture, ErrorMessages.SubscriptionNotFound, subscriptionId),
                    "40638",
                    HttpStatusCode.NotFound);
            }
            return result;
        }

        /// <summary>
        /// Create new subscription async
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="subscriptionNotif"></param>
        /// <param name="notificationProperties"></param>
        /// <returns></returns>
        private async Task<bool> CreateNewSubscriptionAsync(string subscriptionId, string userId, SubscriptionNotificationDefinition subscriptionNotif,
            SubscriptionNotificationPropertiesDefinition notificationProperties)
        {
            List<BillingQuotaResource> immutableQuotas = GetBillingQuotaResources(subscriptionId, notificationProperties);

            // Only the non-anonymous path can yield an empty list, which happens when no quota ids
            // are supplied. That case fails with BadRequest and nothing is stored.
            if (!immutableQuotas.Any())
            {
                throw new ResourceProviderException
                    (string.Format(CultureInfo.CurrentCulture, ErrorMessages.InvalidQuota, subscriptionId), "40645", HttpStatusCode.BadRequest);
            }
            return await subscriptionRepo.CreateOrUpdateSubscriptionAsync(subscriptionId, userId, subscriptionNotif, immutableQuotas).ConfigureAwait(false);
        }

        private static List<BillingQuotaResource> GetBillingQuotaResources(string subscriptionId, SubscriptionNotificationPropertiesDefinition notificationProperties)
        {
            var quotas = new List<BillingQuotaResource>();

            // Anonymous quota type short-circuits: one default quota at the notification's
            // location, with no properties and no use of QuotaIds.
            if (notificationProperties.QuotaType == QuotaType.Anonymous)
            {
                var quota = new BillingQuotaResource
                {
                    QuotaName = "Default_AdminQuota",
                    Location = notificationProperties.Location
                };
                quotas.Add(quota);

                return quotas;
            }

            var quotaIds = notificationProperties.QuotaIds.CoalesceEnumerable();
            // Each id is converted in order. One unparseable id aborts the whole notification, so
            // no partial list is ever stored.
            foreach (var id in quotaIds)
            {
                ResourceIdentifier resourceIdentifier;
                if (!ResourceIdentifier.TryParse(id, out resourceIdentifier))
                {
                    throw new ResourceProviderException
                        (string.Format(CultureInfo.CurrentCulture, ErrorMessages.InvalidQuota, subscriptionId), "40645", HttpStatusCode.BadRequest);
                }
                var name = resourceIdentifier.Name;

                // Assumes the identifier name has at least two segments: segment 0 is the location
                // and segment 1 the quota name. For segments ["local", "3-item"], the split gives
                // ["3", "item"], producing QuotaId 3, QuotaName "item" and Location "local".
                var quotaBillingType = name.Segments[1].SplitX("-"); // For the gallery quota names, the name has two parts e.g. [BillingType-GalleryItemId]
                // When the split result is null or empty, QuotaId falls back to 1. Otherwise the
                // first part is parsed, with 0 passed to TryParseInt as its fallback.
                var quotaProperties = new BillingQuotaProperties
                {
                    QuotaId = quotaBillingType.IsNullOrEmpty() ? 1 : quotaBillingType[0].TryParseInt(0)
                };

                // QuotaName uses the whole segment only in the null-or-empty split case. Otherwise
                // it takes the second split part.
                var quota = new BillingQuotaResource
                {
                    QuotaName = quotaBillingType.IsNullOrEmpty() ? name.Segments[1] : quotaBillingType[1],
                    Location = name.Segments[0],
                    Properties = quotaProperties
                };
                quotas.Add(quota);
            }
            return quotas;
        }

        /// <summary>
        /// Delete databases and subscription async
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        private async Task DeleteDatabasesAndSubscriptionAsync(string subscriptionId, ResourceProviderSubscriptionState state)
        {
            // On this path the id was already validated in CreateOrUpdateSubscriptionAsync. The
            // check runs again here before the repository delete.
            BillingValidator.ValidateSubscriptionId(subscriptionId);
            await subscriptionRepo.DeleteSubscriptionAsync(subscriptionId, state).ConfigureAwait(false);
        }
    }
}
