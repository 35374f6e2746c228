/*
 * Serves billing usage reports through HTTP actions, most of which pass their arguments straight
 * to a usage-reports service or a subscriptions service built from the controller's repository
 * factory. The three top-usage reports (disk, resource type and network interface) work
 * differently. Each opens a billing database context and reads a configured maximum row count. It
 * then asks the report service for the top summaries and enriches each row with the pricing
 * entry's unit display name and the subscription's admin id, both looked up in that same context.
 * The CSV download actions build a billing history generator on each call, and most actions cache
 * their output on the server for 30 to 500 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Repository;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class ReportsController : BillingCommonApiController
    {
        /// <summary>
        /// Created by Init from RepoFactory when the constructor runs and shared by the actions
        /// that call the report service.
        /// </summary>
        private UsageReportsService _reportService;

        private SubscriptionsService _subscriptionService;

        public ReportsController()
        {
            this.Init();
        }
        /// <summary>
        /// Creates each service only while its field is still null, so the Init calls repeated
        /// inside actions keep the instances built by the constructor.
        /// </summary>
        private void Init()
        {
            if (_reportService == null) _reportService = new UsageReportsService(this.RepoFactory);
            if (_subscriptionService == null) _subscriptionService = new SubscriptionsService(this.RepoFactory);
        }
        [HttpGet]
        [ActionName("GetResourcesSummary")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 30)]
        public ResourceSummary GetResourcesSummary([FromUri]BillingCyclePeriodInput billingCycle, [FromUri]bool isMonth)
        {
            this.Init();
            return _reportService.GetResourcesSummary(billingCycle, isMonth);
        }


        [HttpGet]
        [ActionName("GetUsersSummary")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 30)]
        public UserResourcesStatistics GetUsersSummary([FromUri]BillingCyclePeriodInput billingCycle)
        {
            this.Init();
            return _reportService.GetUsersSummary(billingCycle);
        }
        
        [HttpGet]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan=100)]
        public Dictionary<string, decimal> GetTopUsersByCost(string isoCurrencySymbol, DateTime? month = null)
        {
            this.Init();
            // A null month is handed to the service unchanged, so the service decides which month
            // applies.
            return _reportService.GetTopUsersByCost(isoCurrencySymbol, month);
        }

        [HttpGet]
        [ActionName("GetTopDiskUsedVM")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 30)]
        public IEnumerable<DiskUsageReport> GetTopVMsByDiskUsage([FromUri]BillingCyclePeriodInput billingCycle)
        {
            // The context is disposed when the block exits, so every lookup and the whole output
            // list must be finished inside it.
            using (BillingDbContext context = this.GetBillingDbContext())
            {
                // The stored setting text is parsed to an int and passed to the service as the cap
                // on how many summaries it returns.
                int maxCountOfRecordsInReport = context.GetAppSetting("Reports", "ResourceUtilizationReportMaxCount").Value.TryParseInt();
                IList<IBillingMonthlyResourceSummary> diskUsage = _reportService.GetTopDiskUsedVM(billingCycle, maxCountOfRecordsInReport);
                
                List<DiskUsageReport> outList = new List<DiskUsageReport>();
                // Typed as IEnumerable, so the SingleOrDefault below uses LINQ to Objects and
                // enumerates the pricing set in memory.
                IEnumerable<MeteredResourcePricingData> meteredResourcePricing = context.MeteredResourcePricing;
                foreach (var subscription in diskUsage)
                {
                    // Requires an exact resource name and a matching pricing id; SingleOrDefault
                    // throws if more than one entry matches.
                    var meteredRrpSearch = meteredResourcePricing.SingleOrDefault(mrp => mrp.MeteredResourceName == subscription.MeteredResourceName && mrp.Id == subscription.MeteredResourcePricingDataId);
                    // The first monthly record found for the subscription supplies PropertiesJson,
                    // which is read as a flat string-to-string map.
                    var subscriptionRecord = context.BillingMonthlyRecords.FirstOrDefault(s => s.SubscriptionId == subscription.SubscriptionId);
                    var subscriptionSearch = context.GetSubscriptionById(subscription.SubscriptionId);
                    Dictionary<string, string> prop = JsonConvert.DeserializeObject<Dictionary<string, string>>(subscriptionRecord.PropertiesJson);
                    // A record without a VMName key gives an empty name instead of a lookup error.
                    var vmName = prop.ContainsKey("VMName") ? prop["VMName"] : "";
                    var usageRow = new DiskUsageReport
                    {
                        SubscriptionId = subscription.SubscriptionId,
                        Units = subscription.Units,
                        AccountAdminEmailId = subscriptionSearch.AdminId,
                        SubscriptionName = subscriptionSearch.SubscriptionName,
                        UnitDisplayName = meteredRrpSearch.UnitDisplayName,
                        VMName = vmName,
                    };
                    outList.Add(usageRow);
                }
                return outList;
            }
        }
        [HttpGet]
        [ActionName("GetTopUsageByResourceType")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 30)]
        public IEnumerable<ResourceTypeReport> GetTopUsageByResourceType([FromUri] BillingCyclePeriodInput billingCycle, [FromUri] string providerName, [FromUri] string resourceName, [FromUri] string serviceType)
        {
            using (BillingDbContext context = this.GetBillingDbContext())
            {
                List<ResourceTypeReport> outList = new List<ResourceTypeReport>();
                // This is the same ResourceUtilizationReportMaxCount setting that caps the disk
                // and network reports.
                int maxCountOfRecordsInReport = context.GetAppSetting("Reports", "ResourceUtilizationReportMaxCount").Value.TryParseInt();

                // The caller sends a display name, which is replaced here by the stored metered
                // resource name of the first pricing entry with that display name.
                resourceName = context.MeteredResourcePricing.Where(mrp => mrp.MeteredResourceDisplayName == resourceName).Select(mrp => mrp.MeteredResourceName).FirstOrDefault();

                // Split is limited to two parts, so only the text after the first '*' is kept; for
                // example, 'a*b*c' becomes 'b*c'.
                if (resourceName.Contains('*'))
                {
                    string[] unitDisplayNames = resourceName.Split(new char[] { '*' }, 2);
                    resourceName = unitDisplayNames[1];
                }
                IList<IBillingMonthlyResourceSummary> resourceUsage = _reportService.GetTopUsageByResourceType(billingCycle, providerName, resourceName, serviceType, maxCountOfRecordsInReport);

                // Pricing entries are again read in memory so that the per-row Contains match
                // below runs as LINQ to Objects.
                IEnumerable<MeteredResourcePricingData> meteredResourcePricing = context.MeteredResourcePricing;
                string mrpName = "";
                foreach (var subscription in resourceUsage)
                {
                    // Splits at the first space only; for example, 'net01 Outbound Data' gives
                    // 'net01' and 'Outbound Data'.
                    string[] resName = subscription.MeteredResourceName.Split(new[] { ' ' }, 2);

                    // A name without a space gives a one-element array, so reading index 1 throws
                    // and the catch falls back to the whole name.
                    try
                    {
                        mrpName = resName[1];
                    }
                    catch (Exception)
                    {
                        mrpName = resName[0];
                    }
                    // Matches by substring containment plus pricing id, a looser match than the
                    // exact name comparison in the disk report.
                    var meteredRrpSearch = meteredResourcePricing.SingleOrDefault(mrp => mrp.MeteredResourceName.Contains(mrpName) && mrp.Id == subscription.MeteredResourcePricingDataId);
                    var subscriptionSearch = context.GetSubscriptionById(subscription.SubscriptionId);
                    var usageRow = new ResourceTypeReport
                    {
                        SubscriptionId = subscription.SubscriptionId,
                        Units = subscription.Units,
                        AccountAdminEmailId = subscriptionSearch.AdminId,
                        UnitDisplayName = meteredRrpSearch.UnitDisplayName,
                        ServiceType = subscription.ServiceType,                        
                        ProviderName = subscription.ProviderName,
                    };
                    outList.Add(usageRow);
                }
                return outList;
            }
        }
        [HttpGet]
        [ActionName("GetTopNicUsage")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 30)]
        public IEnumerable<NicUsageReport> GetTopNicUsage([FromUri] BillingCyclePeriodInput billingCycle)
        {
            
            using (BillingDbContext context = this.GetBillingDbContext())
            {
                int maxCountOfRecordsInReport = context.GetAppSetting("Reports", "ResourceUtilizationReportMaxCount").Value.TryParseInt();
                IList<IBillingMonthlyResourceSummary> resourceUsage = _reportService.GetTopNicUsage(billingCycle, maxCountOfRecordsInReport);

                List<NicUsageReport> outList = new List<NicUsageReport>();
                IEnumerable<MeteredResourcePricingData> meteredResourcePricing = context.MeteredResourcePricing;
                foreach (var subscription in resourceUsage)
                {
                    // The part before the first space becomes the NetworkId, and the rest is used
                    // to find the pricing entry.
                    string[] networkDetails = subscription.MeteredResourceName.Split(new[] { ' ' }, 2);

                    // Index 1 is read directly, so each resource name returned for this report is
                    // expected to contain a space.
                    var meteredRrpSearch = meteredResourcePricing.SingleOrDefault(mrp => mrp.MeteredResourceName.Contains(networkDetails[1]) && mrp.Id == subscription.MeteredResourcePricingDataId);
                    var subscriptionSearch = context.GetSubscriptionById(subscription.SubscriptionId);
                    var usageRow = new NicUsageReport
                    {
                        SubscriptionId = subscription.SubscriptionId,
                        Units = subscription.Units,
                        AccountAdminEmailId = subscriptionSearch.AdminId,
                        UnitDisplayName = meteredRrpSearch.UnitDisplayName,
                        NetworkId = networkDetails[0],                        
                    };
                    outList.Add(usageRow);
                }
                return outList;
            }
        }

        [HttpGet]
        [ActionName("GetServiceTypeList")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 60)]
        public List<string> GetServiceTypeList([FromUri] string providerName)
        {
            return _reportService.GetServiceTypeList(providerName);
        }

        [HttpGet]
        [ActionName("GetProviderNameList")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 300)]
        public List<string> GetProviderNameList()
        {
            return _reportService.GetProviderNameList();
        }
        [HttpGet]
        [ActionName("GetMeteredResourceNameList")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 300)]
        public List<string> GetMeteredResourceNameList([FromUri] string providerName, [FromUri] string serviceType)
        {
            return _reportService.GetMeteredResourceNameList(providerName, serviceType);
        }

        [HttpGet]
        [ActionName("GetDashboardData")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan=100)]
        public DashboardDataOut GetDashboardData()
        {
            return _reportService.GetDashboardData();
        }

        /// <summary>
        /// With no verb attribute, Web API infers GET from the 'Get' prefix of the method name.
        /// </summary>
        [ActionName("GetDashboardDailyCostSummary")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 100)]
        public List<DailyCostSummaryOut> GetDashboardDailyCostSummary()
        {
            return _reportService.GetDashboardDailyCostSummary();
        }

        [ActionName("GetSubscriptionSummaryForMonth")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 100)]
        public List<SubscriptionInfo> GetSubscriptionSummaryForMonth([FromUri] BillingCyclePeriodInput billingCycle)
        {
            Init();
            return _subscriptionService.GetSubscriptionSummaryForMonth(billingCycle);
        }

        [HttpGet]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 100)]        
        public List<ResourceCostOut> GetTotalCostPerResource(string isoCurrencySymbol, bool isFilterByServiceType = false, DateTime? month = null)
        {
            return _reportService.GetTotalCostPerResource(isoCurrencySymbol, isFilterByServiceType, month);
        }

        [HttpGet]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 300)]
        public List<ResourceCountOut> GetAzureStackResourceCountForSubscriptions(DateTime? month)
        {
            // By default, the range starts at the helper's value for the current UTC month and
            // ends at the end of that month's last day; a supplied month replaces both bounds
            // using the same two steps.
            DateTime from = DateTime.UtcNow.GetDateTimeAtThisMonth();
            DateTime to = from.GetDateTimeForLastDayInThisMonth().GetDateTimeAtEndOfDay();
            if (month.HasValue)
            {
                from = month.Value.GetDateTimeAtThisMonth();
                to = from.GetDateTimeForLastDayInThisMonth().GetDateTimeAtEndOfDay();
            }
            return _reportService.GetAzureStackResourceCountForSubscriptions(from, to);
        }

        [HttpPost]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 500)]
        public List<AzureStackQuotaOverviewOut> GetAzureStackQuotaOverviewForSubscriptions(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            return _reportService.GetAzureStackQuotaOverviewForSubscriptions(azureStackQuotaOverviewIn);
        }

        [HttpPost]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 500)]
        public List<AzureStackQuotaTrendOut> GetAzureStackQuotaTrendForSubscription(AzureStackQuotaTrendIn azureStackQuotaTrendIn)
        {
            return _reportService.GetAzureStackQuotaTrendForSubscription(azureStackQuotaTrendIn);
        }

        [HttpGet]
        public CsvDataOut DownloadSubscriptionSummaryForMonth(int year, int month)
        {
            using (BillingDbContext context = this.GetBillingDbContext())
            {
                // A generator is created on each call and given the open context, which is
                // disposed only after the CSV result is returned.
                AdminOrTenantBillingHistoryGenerator service = new AdminOrTenantBillingHistoryGenerator(false);
                // Year and month go into the billing cycle exactly as received from the query
                // string.
                var billingCycle = new BillingCyclePeriodInput() { Year = year, Month = month };
                return service.GetSubscriptionMonthlySummaryCsv(context, billingCycle);
            }
        }

        [HttpGet]
        [ActionName("GetAddOnSummaryForMonth")]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 30)]
        public List<AddOnSummaryOut> GetAddOnSummaryForMonth([FromUri] BillingCyclePeriodInput billingCycle)
        {
            // Replaces the shared subscriptions service with a new one from RepoFactory for this
            // call instead of relying on Init.
            _subscriptionService = new SubscriptionsService(this.RepoFactory);
            return _subscriptionService.GetAddOnSummaryForMonth(billingCycle);
        }

        [HttpGet]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 300)]
        public CsvDataOut DownloadAddOnMonthlySummaryAsCsv(int year, int month)
        {
            using (BillingDbContext context = this.GetBillingDbContext())
            {
                // Works like the subscription CSV download but produces the add-on monthly
                // summary, and this result is cached for 300 seconds.
                AdminOrTenantBillingHistoryGenerator service = new AdminOrTenantBillingHistoryGenerator(false);
                var billingCycle = new BillingCyclePeriodInput() { Year = year, Month = month };
                return service.GetAddOnMonthlySummaryAsCsv(context, billingCycle);
            }
        }
    }
}
