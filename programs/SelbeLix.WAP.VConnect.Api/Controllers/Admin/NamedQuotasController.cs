/*
 * Admin endpoints for named quotas, each creating a fresh QuotasService over the shared repository
 * factory and delegating to it. The two reads are output-cached on the server for 300 seconds.
 * Every write carries invalidation attributes naming those reads, so a later read does not return
 * a cached quota from before the change. CreateOrUpdateQuota also pushes the saved quota to every
 * subscription linked to it. It then runs the shared-folder update task once at the end.
 */
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using System.Collections.Generic;

using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using System.Linq;
using WebAPI.OutputCache;
using SelbeLix.WAP.VConnect.DataContracts.Quota;

namespace SelbeLix.WAP.VConnect.Api.Controllers.Admin
{
    public class NamedQuotasController : VConnectCommonController
    {
        public NamedQuotasController() : base() { }

        [ActionName("GetQuotas")]
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        public List<QuotaOut> GetQuotas()
        {
            var controller =
                new QuotasService(RepositoryFactory, true);
            return controller.GetQuotas();
        }

        [ActionName("GetQuota")]
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        public QuotaOut GetQuota(string quotaName)
        {
            var controller =
                new QuotasService(RepositoryFactory, true);
            return controller.GetQuotaByName(quotaName);
        }

        [ActionName("AddQuota")]
        [HttpPost]
        [InvalidateCacheOutput("GetQuotas")]
        [InvalidateCacheOutput("GetQuota")]
        [InvalidateCacheOutput("GetQuota")]
        public QuotaOut AddQuota(QuotaIn input)
        {
            var controller =
                new QuotasService(RepositoryFactory, true);
            return controller.AddQuota(input);
        }

        [ActionName("UpdateQuota")]
        [HttpPost]
        [InvalidateCacheOutput("GetQuotas")]
        [InvalidateCacheOutput("GetQuota")]
        public QuotaOut UpdateQuota(QuotaIn input)
        {
            var controller =
                new QuotasService(RepositoryFactory, true);
            return controller.UpdateQuota(input);
        }

        [ActionName("CreateOrUpdateQuota")]
        [HttpPost]
        [InvalidateCacheOutput("GetQuotas")]
        [InvalidateCacheOutput("GetQuota")]
        public QuotaOut CreateOrUpdateQuota(QuotaIn input)
        {

            // The data context is used for the link and mapping queries and for the subscriptions
            // repository, and is disposed once all linked subscriptions are processed.
            using (var context = GetDataContext())
            {
                //Call the Service
                var controller =
                    new QuotasService(RepositoryFactory, true);

                //Added support for adding the quota settings to the linked subscriptions                      
                var spUpdateSettings = new UpdateSharedFoldersQuotaScheduledTask(RepositoryFactory);
                // The quota is saved first so that quota.Id exists for the linked-subscription
                // lookup that follows.
                var quota = controller.CreateOrUpdateQuota(input);


                var subscriptions = context.GetQuotaLinkedSubscriptionsIds(quota.Id);
                var repo = new SubscriptionsRepository(context);
                foreach (var subscriptionId in subscriptions)
                {
                    //Get the current mapping Ids
                    var idArray = context.SubscriptionQuotas.Where(sub => sub.SubscriptionId == subscriptionId).Select(sub => sub.QuotaId).ToArray();
                    //Get the quota settings objects for these mapping Ids
                    var settings = controller.GetQuotaSettings(idArray);

                    //Update the linked subscription with the updated settings
                    var subscription = new SelbeLix.ApiClient.DataContracts.Subscription()
                    {
                        SubscriptionId = subscriptionId,
                        QuotaSettings = settings

                    };

                    // The subscription record is updated with the rebuilt settings before the same
                    // settings are synced to its shared folders.
                    repo.UpdateSubscription(subscription);
                    UpdateSharedFoldersQuotaScheduledTask.Sync(subscriptionId, settings);
                }
                // This runs once after the loop, including when no subscriptions are linked to the
                // quota.
                spUpdateSettings.InternalProcess();
                return quota;
            }
        }

        [ActionName("DeleteQuota")]
        [HttpDelete]
        [InvalidateCacheOutput("GetQuotas")]
        [InvalidateCacheOutput("GetQuota")]
        public void DeleteQuota(string quotaName)
        {
            var controller =
                new QuotasService(RepositoryFactory, true);

            // Deletion is by quota name, the same key GetQuota reads by, and both cached reads are
            // invalidated afterwards.
            controller.DeleteQuota(quotaName);
        }
    }
}
