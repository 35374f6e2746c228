/*
 * Serves pricing catalog, metered pricing and add-on subscription actions of the billing API by
 * forwarding each request to a PricingCatalogService created from the inherited RepoFactory. Every
 * action calls Init first, so the service exists before use whenever its construction succeeds.
 * ListPlanPricingCatalog is the one action that combines several service results: it gathers plan
 * catalogs and public add-ons, then wraps them with theme, view, tax and terms-of-service
 * settings. Catalog, pricing and add-on detail reads carry server-side output caching, while
 * subscription creation and add-on requests pass through uncached.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Api.Models;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Exceptions;
using SelbeLix.WAP.Billing.Common.Settings;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using WebAPI.OutputCache;
using Microsoft.WindowsAzure.Management.Models;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.Server.Management;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class PricingCatalogController : BillingCommonApiController
    {

        internal ISelbeLixBillingRepositoryFactory _factory;
        internal PricingCatalogService _pricingCatalog;

        public PricingCatalogController()
            : base()
        {
            Init();
        }

        /// <summary>
        /// Returns early once the service exists, so repeated calls from the constructor and the
        /// actions cost only a null check. An exception during construction is swallowed and leaves
        /// the field null, so the next call tries again.
        /// </summary>
        private void Init()
        {
            if (_pricingCatalog != null) return;

            try
            {
                _pricingCatalog = new PricingCatalogService(RepoFactory);
            }
            catch (Exception) { }
        }

        [HttpPost]
        [CacheOutput(ServerTimeSpan = 100)]
        public async Task<PricingCatalogs> ListPlanPricingCatalog(List<string> planIds)
        {
            Init();
            // The catalogs and the add-on list are awaited one after the other, so the add-on
            // query starts only after the catalog query has completed.
            var returnPricingCatalogs = await _pricingCatalog.ListPricingCatalog(planIds);
            var returnPlanAddOns = await _pricingCatalog.ListAllPublicBillingAddOns();

            var setting = _pricingCatalog.GetPricingCatalogSettings();

            // The tax flag is read from the ApplyTax setting through TryParseBool with false as
            // its argument. TaxRate takes the StandardTaxRate setting as it is returned, without
            // conversion.
            var pricingCatalogs = new PricingCatalogs()
            {
                CatalogsTheme = _pricingCatalog.GetPriceCatalogsTheme(),
                ViewOptions = _pricingCatalog.GetPriceCatalogsViewOptions(),
                IsGlobalTaxSettingOn = _pricingCatalog.GetTaxRateSetting("ApplyTax").TryParseBool(false),
                TaxRate = _pricingCatalog.GetTaxRateSetting("StandardTaxRate"),
                TermsOfServiceURL = setting.TermsOfServiceURL
            };
            // Catalogs are appended to the list the new PricingCatalogs object already holds.
            // AddOns is replaced with a new list copied from the service result.
            pricingCatalogs.Catalogs.AddRange(returnPricingCatalogs);
            pricingCatalogs.AddOns = new List<PlanAddOn>(returnPlanAddOns);
            return pricingCatalogs;
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData(int profileId)
        {
            Init();
            var returnPricingCatalogs = _pricingCatalog.ListMeteredPricingData(profileId);
            return returnPricingCatalogs;
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public IList<IMeteredResourcePricingData> ListMeteredPricingForSubscription(string subscriptionId)
        {
            Init();
            return _pricingCatalog.GetMeterPricingForSubscription(subscriptionId);
        }

        [HttpGet]
        public Task<ClientSubscription> CreateNewSubscription(string userId, string planId, string planName, string invitationCode)
        {
            Init();
            return _pricingCatalog.CreateNewSubscription(userId, planId, planName, invitationCode);
        }

        [HttpGet]
        public IEnumerable<string> ListTenantSubscriptionIds(string adminId)
        {
            Init();
            return _pricingCatalog.ListTenantSubscriptionIds(adminId);
        }

        [HttpPost]
        public async Task RequestToSubscribeAddOn(string subscriptionId, [FromBody]AddOnRequestIn requestIn)
        {
            Init();
            // The subscriptionId route value is not passed on; the service receives only the
            // request body and its PurchaseCount. The body must therefore be present, because
            // PurchaseCount is read from it before the call.
            await _pricingCatalog.RequestToSubscribeAddOn(requestIn, requestIn.PurchaseCount);
        }

        [HttpGet]
        public void RetryAddOnPurchase(string subscriptionId, string addOnId)
        {
            Init();
            _pricingCatalog.RetryAddOnPurchase(subscriptionId, addOnId);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public Task<List<AddOnPurchaseDetails>> GetAddOnDetails(string subscriptionId, [FromUri]Query gridOptions)
        {
            Init();
            return _pricingCatalog.GetAddOnDetails(subscriptionId, gridOptions);
        }

        [HttpGet]
        public SubscriptionAddOnsRequestStatus GetSubscriptionAddOnsStatus(string subscriptionId)
        {
            Init();
            return _pricingCatalog.GetSubscriptionAddOnsRequestStatus(subscriptionId);
        }

    }
}
