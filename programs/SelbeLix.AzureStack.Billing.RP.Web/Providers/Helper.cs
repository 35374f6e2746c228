/*
 * Static routines that turn billing API data contracts into the web layer's view models. Most
 * build a new list and walk the source in order. For each item they create a fresh model, fill it
 * through DataMapper.Map or the model's constructor, and append it. An empty source gives an empty
 * list, and a null source throws when enumerated. The providers call these after awaiting the
 * admin client. Two routines do more than map: notification events get their dismissed flag
 * inverted, and daily costs are picked per currency and numbered by day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.Csp.Common.Models;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    public static class Helper
    {
        /// <summary>
        /// Appends to the States, ProviderStatus and RecordCount collections of a newly constructed
        /// model, so those collections must already be non-null after construction. The three
        /// sections are mapped independently, each keeping its source order.
        /// </summary>
        public static UsageAggregationStatusModel GetUsageProcessingStatusModel(UsageAggregationStatus dataIn)
        {
            UsageAggregationStatusModel usageAggregationStatus = new UsageAggregationStatusModel();

            foreach (var state in dataIn.States)
            {
                var state1 = new StateModel();
                // Each source state goes to DataMapper.Map with a new StateModel as the target;
                // provider status and record counts below follow the same pattern.
                DataMapper.Map(state, state1);
                usageAggregationStatus.States.Add(state1);
            }

            foreach (var status in dataIn.ProviderStatus)
            {
                var providerUsageStatusModel = new ProviderUsageStatusModel();
                DataMapper.Map(status, providerUsageStatusModel);
                usageAggregationStatus.ProviderStatus.Add(providerUsageStatusModel);
            }

            foreach (var recordCount in dataIn.RecordCount)
            {
                var recordModel = new RecordCountDetailsModel();
                DataMapper.Map(recordCount, recordModel);
                usageAggregationStatus.RecordCount.Add(recordModel);
            }

            return usageAggregationStatus;
        }

        internal static List<AgentLogInfoModel> GetAgentLogsModel(ICollection<AgentLogInfo> agentLogs)
        {
            List<AgentLogInfoModel> logsModel=new List<AgentLogInfoModel>();
            foreach (var log in agentLogs)
            {
                AgentLogInfoModel logModel=new AgentLogInfoModel();
                DataMapper.Map(log, logModel);
                logsModel.Add(logModel);
            }

            return logsModel;
        }

        /// <summary>
        /// Returns nothing and instead appends to pricingProfileModel.EligibleBasePricingProfiles.
        /// Existing entries are not cleared, so calling it twice adds each profile twice.
        /// </summary>
        internal static void GetBasePricingProfileDataOutModel(
            List<BasePricingProfileDataOut> basePricingProfileDataOutList,
            PricingProfileModel pricingProfileModel)
        {
            foreach (var dataOut in basePricingProfileDataOutList)
            {
                // Only the id and name are carried over from each base profile.
                pricingProfileModel.EligibleBasePricingProfiles.Add(new BasePricingProfileDataModel
                {
                    BaseProfileId = dataOut.BaseProfileId,
                    BaseProfileName = dataOut.BaseProfileName
                });
            }
        }

        internal static List<ResourceCountOutModel> GetResourceCountOutModelList(
            List<ResourceCountOut> resourceCountOutList)
        {
            List<ResourceCountOutModel> resourceCountOutModelList=new List<ResourceCountOutModel>();
            foreach (var resourceCount in resourceCountOutList)
            {
                // The model's constructor does the field copying here, not DataMapper.
                var resourceCountOutModel = new ResourceCountOutModel(resourceCount);
                resourceCountOutModelList.Add(resourceCountOutModel);
            }
            return resourceCountOutModelList;
        }

        public static List<BillingQuotaOutModel> GetBillingQuotaOutModelList(List<BillingQuotaOut> billingQuotaList)
        {
            List<BillingQuotaOutModel> billingQuotaOutModelList = new List<BillingQuotaOutModel>();
            foreach (BillingQuotaOut billingQuota in billingQuotaList)
            {
                billingQuotaOutModelList.Add(new BillingQuotaOutModel(billingQuota));
            }
            return billingQuotaOutModelList;
        }

        /// <summary>
        /// Converts a single settings object rather than a list.
        /// </summary>
        public static BillingQuotaSettingsModel GetBillingQuotaSettingsModel(BillingQuotaSettings billingQuotaSettings)
        {
            return new BillingQuotaSettingsModel(billingQuotaSettings);
        }

        internal static List<NotificationEventModel> GetNotificationEventModelList(IEnumerable<NotificationEvent> notificationEvents)
        {
            List<NotificationEventModel> dataOut = new List<NotificationEventModel>();
            foreach (var notificationEvent in notificationEvents)
            {
                NotificationEventModel notificationEventModel = new NotificationEventModel();
                DataMapper.Map(notificationEvent, notificationEventModel);
                // Assigned after DataMapper.Map so that this negated value is the one the model
                // ends with. An event whose IsDismissed is true gives a model with IsDismissed
                // false, and vice versa.
                notificationEventModel.IsDismissed = !notificationEvent.IsDismissed;
                dataOut.Add(notificationEventModel);
            }
            return dataOut;
        }

        internal static TenantAzureStackQuotaFilterOutModel GetTenantAzureStackQuotaFilterOut(
            TenantAzureStackQuotaFilterOut tenantAzureStackQuotaFilterOut)
        {
            // Scalar fields come from DataMapper.Map; billing cycle periods are then appended one
            // by one, copying EndDate, StartDate and IsCurrent.
            TenantAzureStackQuotaFilterOutModel tenantAzureStackQuotaFilterOutModel = new TenantAzureStackQuotaFilterOutModel();
            DataMapper.Map(tenantAzureStackQuotaFilterOut, tenantAzureStackQuotaFilterOutModel);
            foreach (var billingcycle in tenantAzureStackQuotaFilterOut.BillingCyclePeriods)
            {
                tenantAzureStackQuotaFilterOutModel.BillingCyclePeriods.Add(new BillingCyclePeriodModel
                {
                    EndDate = billingcycle.EndDate,
                    StartDate = billingcycle.StartDate,
                    IsCurrent = billingcycle.IsCurrent
                });
            }
            return tenantAzureStackQuotaFilterOutModel;
        }

        internal static List<AzureStackQuotaOverviewOutModel> GetAzureStackQuotaOverviewOutModelList(
            List<AzureStackQuotaOverviewOut> azureStackQuotaOverviewOut)
        {
            List<AzureStackQuotaOverviewOutModel> dataOut = new List<AzureStackQuotaOverviewOutModel>();

            foreach (var azureStackQuotaOverview in azureStackQuotaOverviewOut)
            {
                AzureStackQuotaOverviewOutModel azureStackQuotaOverviewOutModel=new AzureStackQuotaOverviewOutModel();
                DataMapper.Map(azureStackQuotaOverview, azureStackQuotaOverviewOutModel);
                dataOut.Add(azureStackQuotaOverviewOutModel);
            }
            return dataOut;
        }

        internal static List<NotificationRuleOutModel> GetNotificationRuleOutModel(
            IEnumerable<NotificationRuleOut> notificationRules)
        {
            List<NotificationRuleOutModel> notificationRuleOutModels = new List<NotificationRuleOutModel>();
            foreach (var notificationRule in notificationRules)
            {
                NotificationRuleOutModel notificationRuleOutModel = new NotificationRuleOutModel();
                DataMapper.Map(notificationRule, notificationRuleOutModel);
                notificationRuleOutModels.Add(notificationRuleOutModel);
            }
            return notificationRuleOutModels;
        }

        internal static List<ResourceCostOutModel> GetResourceCostOutModelList(List<ResourceCostOut> resourceCostOutList)
        {
            List<ResourceCostOutModel> resourceCostOutModelList = new List<ResourceCostOutModel>();
            foreach (var resourceCostOut in resourceCostOutList)
            {
                var resourceCostOutModel = new ResourceCostOutModel(resourceCostOut);
                resourceCostOutModelList.Add(resourceCostOutModel);
            }
            return resourceCostOutModelList;
        }

        /// <summary>
        /// Output order follows the dictionary's enumeration order, which Dictionary does not
        /// define. Each key/value pair is handed whole to the UserCostModel constructor.
        /// </summary>
        internal static List<UserCostModel> GetUserCostModelList(Dictionary<string, decimal> userToCostDict)
        {
            List<UserCostModel> userCostOutModelList = new List<UserCostModel>();
            foreach (var entry in userToCostDict)
            {
                var userCostOutModel = new UserCostModel(entry);
                userCostOutModelList.Add(userCostOutModel);
            }
            return userCostOutModelList;
        }

        internal static List<DailyCostModelList> GetDailyCostModelList(List<DailyCostSummaryOut> dailyCostSummaryOutList,
            string currencySymbol)
        {
            List<DailyCostModelList> dailyCostOutModelList = new List<DailyCostModelList>();
            foreach (var dailyCost in dailyCostSummaryOutList)
            {
                // Only the source side is upper-cased, so currencySymbol must already be upper
                // case: "USD" matches a detail with "usd", but passing "usd" matches nothing. With
                // no match FirstOrDefault gives null and the CostPerDay loop throws.
                var dailyCostSummaryDetails =
                    dailyCost.DailyCostSummaryDetails.FirstOrDefault(c => c.ISOCurrencySymbol.ToUpper() == currencySymbol);
                // The day index restarts at zero for each month, so a month with three daily costs
                // yields models numbered 0, 1 and 2.
                int i = 0;
                List<DailyCostModel> dailyCostModelArray = new List<DailyCostModel>();
                foreach (var cost in dailyCostSummaryDetails.CostPerDay)
                {
                    DailyCostModel dailyCostModel = new DailyCostModel(i++, cost);
                    dailyCostModelArray.Add(dailyCostModel);
                }

                DailyCostModelList dailyCostOutModel = new DailyCostModelList
                {
                    Month = dailyCost.MonthStartTime.ToString("MMMM", CultureInfo.InvariantCulture),
                    DailyCostList = dailyCostModelArray
                };

                dailyCostOutModelList.Add(dailyCostOutModel);
            }

            return dailyCostOutModelList;
        }

        internal static List<CspCustomerProfileOutModel> GetCspCustomerProfileOutModelList(List<CspCustomerProfileOut> customeProfileList)
        {
            // Each customer profile is wrapped through the model's constructor in source order.
            List< CspCustomerProfileOutModel > cspCustomerProfileOutList= new List<CspCustomerProfileOutModel>();
            foreach (var customProfile in customeProfileList)
            {
                CspCustomerProfileOutModel cspCustomerProfileOutModel = new CspCustomerProfileOutModel(customProfile);
                cspCustomerProfileOutList.Add(cspCustomerProfileOutModel);
            }

            return cspCustomerProfileOutList;
        }
    }
}
