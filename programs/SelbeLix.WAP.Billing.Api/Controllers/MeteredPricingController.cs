/*
 * Serves HTTP endpoints for metered resource pricing data: reading, paging, adding, updating,
 * deleting and cloning entries, importing meters, and checking pricing formulas. Data calls pass
 * through to a VPricingDataService created from the base controller's RepoFactory, and each action
 * calls Init first, which builds that service only while it is still null. Several list reads are
 * cached on the server for 30 seconds, and writes invalidate cached lists here and on
 * PricingProfileController and ReportsController. The two formula endpoints do not use the
 * service; they parse the submitted text with a calculator and report success or failure in the
 * returned FormulaOut.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using WebAPI.OutputCache;
using Microsoft.WindowsAzure.Management.Models;
using SelbeLix.WAP.Billing.Common.Pricing;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class MeteredPricingController : BillingCommonApiController
    {
        /// <summary>
        /// Null until Init succeeds; shared by every action on the instance.
        /// </summary>
        private VPricingDataService _pricingService;

        public MeteredPricingController()
        {
            Init();
        }

        private void Init()
        {
            // This guard lets every action call Init cheaply, because after the first success it
            // returns immediately.
            if (_pricingService != null)
                return;

            try
            {
                _pricingService = new VPricingDataService(this.RepoFactory);
            }
            catch (Exception)
            {

            }

        }

        [HttpGet]
        public IMeteredResourcePricingData GetMeteredPricingData(long id)
        {
            Init();
            return _pricingService.GetMeteredPricingData(id);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public QueryResult<IMeteredResourcePricingData> ListMeteredPricingData(int profileId, string providerName, bool isOnlyEnabled, [FromUri]Query gridOptions)
        {
            Init();
            return _pricingService.ListPaginatedMeteredPricingData(profileId, providerName, isOnlyEnabled, gridOptions);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public IEnumerable<IMeteredResourcePricingData> ListMeteredPricingDataForService(string providerName, string serviceType)
        {
            Init();
            return _pricingService.ListMeteredPricingData(providerName, serviceType);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public IEnumerable<IMeteredResourcePricingData> ListMeteredPricingForResource(string providerName, string serviceType, string meteredResourceName)
        {
            Init();
            return _pricingService.ListMeteredPricingData(providerName, serviceType, meteredResourceName);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListPricingProfile", typeof(PricingProfileController))]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        public void AddMeteredPricingData(MeteredResourcePricing pricingData)
        {
            Init();
            _pricingService.AddMeteredPricingData(pricingData);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        [InvalidateCacheOutput("GetMeteredResourceNameList",typeof(ReportsController))]
        public void UpdateMeteredPricingData(MeteredResourcePricing pricingData)
        {
            Init();
            _pricingService.UpdateMeteredPricingData(pricingData);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        [InvalidateCacheOutput("GetMeteredResourceNameList", typeof(ReportsController))]
        public void UpdateAzureStackMeters(ImportMeterResourceIn pricingData)
        {
            Init();
            _pricingService.UpdateAzureStackMeters(pricingData);
        }

        [HttpDelete]
        [InvalidateCacheOutput("ListPricingProfile", typeof(PricingProfileController))]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        public void DeleteMeteredPricingData(long id)
        {
            Init();
            _pricingService.DeleteMeteredPricingData(id);
        }

        [HttpGet]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        public IMeteredResourcePricingData CloneMeteredPricingData(long id)
        {
            Init();
            return _pricingService.CloneMeteredPricingData(id);
        }


        [HttpGet]
        public IEnumerable<IMeteredResourcePricingData> ListFixedFeeAddOnMeterdPricing(int profileId, string serviceType)
        {
            Init();
            return _pricingService.ListFixedFeeAddOnMeterdPricing(profileId, serviceType);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        public bool UpdateCSPMeteredPricingData(int profileId, List<CSPMeteredPricingDataIn> pricingProfileCSPImport)
        {
            Init();
            return _pricingService.UpdateCSPMeteredPricingData(profileId, pricingProfileCSPImport);
        }

        [HttpPost]
        [CacheOutput(ServerTimeSpan =300)]
        public FormulaOut EvaluateUnitMultiplierFormula(FormulaIn formulaIn)
        {
            Init();
            string formula = formulaIn.Formula;
            // A new calculator is made for each request.
            UnitMultiplierCalculator calc = new UnitMultiplierCalculator();

            try
            {
                // The result supplies Value and IsConstantExpression, which are copied into the
                // response with IsValid set to true.
                var result = calc.ParseUnitMultiplier(formula, null, null, true);
                return new FormulaOut { Formula = formula, Value = result.Value, IsConstant = result.IsConstantExpression, IsValid = true };
            }
            catch (Exception ex)
            {
                return new FormulaOut { Formula = formula, IsValid = false, ErrorMessage = ex.Message, Value = -1 };
            }
        }

        [HttpPost]
        public FormulaOut EvaluateCustomFormula(FormulaIn formulaIn)
        {
            Init();
            string formula = formulaIn.Formula;
            // Follows the same pattern as the unit multiplier check, but uses the custom formula
            // calculator, whose parse call takes one argument fewer.
            PricingCustomFormulaCalculator calc = new PricingCustomFormulaCalculator();

            try
            {
                var result = calc.ParseExpression(formula, null, true);
                return new FormulaOut { Formula = formula, Value = result.Value, IsConstant = result.IsConstantExpression, IsValid = true };
            }
            catch (Exception ex)
            {
                return new FormulaOut { Formula = formula, IsValid = false, ErrorMessage = ex.Message, Value = -1 };
            }
        }


    }
}
