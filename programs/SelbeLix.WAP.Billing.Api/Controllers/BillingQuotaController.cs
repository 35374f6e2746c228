using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    /// <summary>
    /// Thin Web API layer over one QuotaService per controller instance; each action returns the
    /// service's status or data unchanged.
    /// </summary>
    public class BillingQuotaController : BillingCommonApiController
    {
        /// <summary>
        /// Per instance, so it is built for each request with that request's repository factory;
        /// only a successful construction is kept.
        /// </summary>
        private QuotaService _quotaService;

        public BillingQuotaController() :base()
        {
            Init();
        }

        private void Init()
        {
            // Web API creates a controller per request, so this early return keeps each request
            // from constructing more than one QuotaService.
            if (_quotaService != null)
            {
                return;
            }

            try
            {
                _quotaService = new QuotaService(RepoFactory);
            }
            catch (Exception je)
            {
                Log.WriteError("SelbeLix.WAP.Billing.Core", "Billing Quota Controller - Exception while initializing...\nException:\n" + je);
                // Logged then rethrown, so a failure here fails the controller construction and
                // the next request tries again.
                throw;
            }
        }

        [HttpPost]
        public QuotaProcessingStatusEnum AddBillingQuota([FromUri] string name, BillingQuotaSettings billingQuotaSettings)
        {
            // Repeated here so a service left unset by a failed attempt is retried before use.
            Init();

            return _quotaService.AddQuota(name, billingQuotaSettings);
        }


        [HttpGet]
        public QuotaProcessingStatusEnum CloneBillingQuota(int quotaId, string name)
        {
            Init();

            return _quotaService.CloneQuota(quotaId, name);
        }

        [HttpPost]
        public QuotaProcessingStatusEnum UpdateBillingQuota(BillingQuotaIn quotaIn)
        {
            Init();

            return _quotaService.UpdateQuota(quotaIn);
        }

        [HttpGet]
        public QuotaProcessingStatusEnum DeleteBillingQuota(int quotaId)
        {
            Init();

            return _quotaService.DeleteQuota(quotaId);
        }

        [HttpGet]
        public IQuotaData GetBillingQuotaById(int quotaId)
        {
            Init();

            return _quotaService.GetQuotaById(quotaId);
        }

        [HttpGet]
        public BillingQuotaSettings GetBillingQuotaSettingsById(int quotaId)
        {
            Init();

            return _quotaService.GetBillingQuotaSettingsById(quotaId);
        }

        [HttpGet]
        public List<BillingQuotaOut> GetBillingQuotaList()
        {
            Init();

            return _quotaService.GetBillingQuotaListOut();
        }

        /// <summary>
        /// POST so the list of subscription ids travels in the body; returns the subset the service
        /// reports as partner resale enabled.
        /// </summary>
        [HttpPost]
        public List<string> GetCspEnabledSubscriptions(List<string> subscriptionIdList)
        {
            Init();
            return _quotaService.GetCspEnabledSubscriptions(subscriptionIdList);
        }
    }
}
