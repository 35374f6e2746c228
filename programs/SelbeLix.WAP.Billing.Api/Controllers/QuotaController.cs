/*
 * Serves quota requests for plan services by handing them to a SubscriptionsService that the
 * constructor creates from the inherited RepoFactory. Construction failures are logged and
 * rethrown, so a controller instance always holds the service. ValidateQuota checks that the batch
 * and its base quota are present before delegating, while UpdateQuota delegates with no check.
 * Errors are written under the shared LogSourceName.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Microsoft.WindowsAzure.Server.AdminManagement.DataContracts;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class QuotaController : BillingCommonApiController
    {
        public static readonly string LogSourceName = "SelbeLix.WAP.Billing.Core";

        private SubscriptionsService _subscriptionService = null;

        public QuotaController()
        {
            Init();
        }

        private void Init()
        {
            if (_subscriptionService != null) return;
            try
            {
                _subscriptionService = new SubscriptionsService(RepoFactory);
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, $"Quota Controller - Exception while initializing...\nException:\n{ex}");
                throw;
            }
        }

        [HttpGet]
        public List<string> GetDefaultQuota()
        {
            // Returns null rather than an empty list, so callers receive no default quota entries.
            return null;
        }

        [HttpPut]
        public bool ValidateQuota(QuotaUpdateBatch quotaUpdateBatch, bool validateOnly)
        {
            try
            {
                // A null batch or a null BaseQuota is logged and answered with false instead of
                // throwing; validateOnly is never read.
                if (quotaUpdateBatch != null && quotaUpdateBatch.BaseQuota != null)
                {
                    return _subscriptionService.ValidateQuota(quotaUpdateBatch);
                }

                Log.WriteError(LogSourceName,
                    $"Quota Controller - Error while validating Plan Service Quota.\nQuotaUpdateBatch or BaseQuota is empty in request.");
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, $"Quota Controller - Exception while validating Plan Service Quota.\nException:\n{ex}");
                throw;
            }
        }

        [HttpPut]
        public QuotaUpdateResultBatch UpdateQuota(QuotaUpdateBatch quotaUpdateBatch)
        {
            // A null quotaUpdateBatch is passed straight to the service without any check.
            return _subscriptionService.UpdateQuota(quotaUpdateBatch);
        }
    }
}
