using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.AzureStack.Billing.RP.Web.ApiModels;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.AzureStack.Billing.RP.Web.Extensions;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common;
using System;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
	/// <summary>
	/// Reads billing data for the signed-in tenant from the central billing service and shapes it
	/// for the API. The admin client is built once per instance, but a new tenant client is built
	/// on every TenantClient access.
	/// </summary>
	class BillingOverviewProvider
	{
		/// <summary>
		/// The admin client
		/// </summary>
		private readonly SelbeLixBillingAdminClient adminClient;

		/// <summary>
		/// Gets the tenant client.
		/// </summary>
		private SelbeLixBillingTenantClient TenantClient
		{
			get
			{
				// Needs a live HttpContext, so this works only while a request is being handled.
				// If the x-ms-client-principal-name header is absent, the client gets a null user.
				var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
				var userName = BillingRpConfiguration.BillingMainRpEndpointUsername;
				var password = BillingRpConfiguration.BillingMainRpEndpointPassword;
				var loggedInUser = System.Web.HttpContext.Current.Request.Headers.GetValues("x-ms-client-principal-name")?.FirstOrDefault();
				return new SelbeLixBillingTenantClient(baseUri, userName, password, loggedInUser);
			}
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="BillingOverviewProvider"/> class.
		/// </summary>
		internal BillingOverviewProvider()
		{
			var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
			var userName = BillingRpConfiguration.BillingMainRpEndpointUsername;
			var password = BillingRpConfiguration.BillingMainRpEndpointPassword;
			this.adminClient = new SelbeLixBillingAdminClient(baseUri, userName, password);
		}

		/// <summary>
		/// Gets the billing periods for subscription.
		/// </summary>
		/// <param name="subscriptionIds">The subscription ids.</param>
		/// <param name="userId">The user id.</param>
		/// <returns></returns>
		public async Task<object> GetBillingPeriodsForSubscription(List<string> subscriptionIds, string userId)
		{
			// The first id in the list is used as the subscription id, so an empty or null list
			// throws here.
			var cyclesOut = await this.TenantClient.GetBillingCyclesForSubscriptionsAsync(subscriptionIds[0], userId, subscriptionIds);
			return cyclesOut.Select(x =>
			{
				// For the current cycle the text reads "yyyy-MM-dd - yyyy-MM-dd (Current)". Other
				// cycles get the same text without the suffix.
				var formattedDate = $"{x.StartDate:yyyy-MM-dd} - {x.EndDate:yyyy-MM-dd}";
				if (x.IsCurrent)
				{
					formattedDate += " (Current)";
				}

				// startDate and endDate come from ToShortDateString and so follow the server
				// culture, unlike the fixed format used in text.
				return new
				{
					startDate = x.StartDate.ToShortDateString(),
					endDate = x.EndDate.ToShortDateString(),
					current = x.IsCurrent,
					text = formattedDate
				};
			}).ToList();
		}

		/// <summary>
		/// Gets the metered resources.
		/// </summary>
		/// <param name="subscriptionId">The subscription id.</param>
		/// <returns></returns>
		public async Task<object> GetMeteredResources(string subscriptionId)
		{
			return await this.TenantClient.ListMeteredPricingForSubscription(subscriptionId);
		}

		/// <summary>
		/// Lists the overviews.
		/// </summary>
		/// <param name="subscriptionId">The subscription id.</param>
		/// <param name="category">The category.</param>
		/// <param name="loggedInUserId">The logged in user id.</param>
		/// <param name="subscriptionIds">The subscription ids.</param>
		/// <returns>List of SubscriptionOverviewModel.</returns>
		public async Task<List<SubscriptionOverviewModel>> ListOverviews(string subscriptionId, string category, string loggedInUserId, List<string> subscriptionIds)
		{
			var overviews = await this.TenantClient.ListOverviewForSubscriptionsAsync(subscriptionId, loggedInUserId, subscriptionIds);
			// Only the exact, case-sensitive string "Owned" selects owned subscriptions. Any other
			// category, including null, selects the co-admin list.
			var subscriptions = category == "Owned" ? overviews.Subscriptions : overviews.CoAdminSubscriptions;
			if (subscriptions == null)
				return new List<SubscriptionOverviewModel>();
			
			// Only summaries whose id is in subscriptionIds are kept, matched case-sensitively,
			// whatever else the service returns.
			return subscriptions.Where(s => subscriptionIds.Contains(s.SubscriptionId)).Select(s => MapToSubscriptionOverviewModel(s, loggedInUserId)).ToList();
		}
		
		/// <summary>
		/// Lists the billing history.
		/// </summary>
		/// <param name="subscriptionId">The subscription id.</param>
		/// <param name="category">The category.</param>
		/// <param name="loggedInUserId">The logged in user id.</param>
		/// <param name="startDate">The start date.</param>
		/// <param name="subscriptionIds">The subscription ids.</param>
		/// <returns>List of SubscriptionOverviewModel.</returns>
		public async Task<List<SubscriptionOverviewModel>> ListBillingHistory(string subscriptionId, string category, string loggedInUserId, DateTime startDate, List<string> subscriptionIds)
		{
			// Only the month and year of startDate are sent, so any day within a month selects the
			// same period.
			var period = new BillingCyclePeriodInput
			{
				Month = startDate.Month,
				Year = startDate.Year,
				IsIncludeAllSubscriptions = false
			};

			var overviews = await this.TenantClient.ListBillingHistoryForSubscriptionsAsync(subscriptionId, loggedInUserId, period, subscriptionIds);
			// Follows the same category rule and filtering as ListOverviews.
			var subscriptions = category == "Owned" ? overviews.Subscriptions : overviews.CoAdminSubscriptions;
			if (subscriptions == null)
				return new List<SubscriptionOverviewModel>();
			
			return subscriptions.Where(s => subscriptionIds.Contains(s.SubscriptionId)).Select(s => MapToSubscriptionOverviewModel(s, loggedInUserId)).ToList();
		}

		/// <summary>
		/// Gets the user current overview.
		/// </summary>
		/// <param name="subscriptionId">The subscription id.</param>
		/// <param name="loggedInUserId">The logged in user id.</param>
		/// <param name="subscriptionIds">The subscription ids.</param>
		/// <returns></returns>
		public async Task<object> GetUserCurrentOverview(string subscriptionId, string loggedInUserId, List<string> subscriptionIds)
		{
			var overviews = await this.TenantClient.ListOverviewForSubscriptionsAsync(subscriptionId, loggedInUserId, subscriptionIds);
			// User groups are flattened and matched by prefix, so the first user id that starts
			// with loggedInUserId wins. A null loggedInUserId throws.
			var usage = overviews.Users.SelectMany(u => u.Value).FirstOrDefault(u => u.UserId.StartsWith(loggedInUserId));
			if (usage == null)
				return new BillingUserUsageSummary()
				{
					UserId = loggedInUserId
				};

			return usage;
		}

		/// <summary>
		/// Gets the current subscription overview.
		/// </summary>
		/// <param name="subscriptionId">The subscription id.</param>
		/// <param name="loggedInUserId">The logged in user id.</param>
		/// <param name="subscriptionIds">The subscription ids.</param>
		/// <returns>SubscriptionOverviewModel.</returns>
		public async Task<SubscriptionOverviewModel> GetSubscriptionCurrentOverview(string subscriptionId, string loggedInUserId, List<string> subscriptionIds)
		{
			var overviews = await this.TenantClient.ListOverviewForSubscriptionsAsync(subscriptionId, loggedInUserId, subscriptionIds);
			// Always searches the owned list, never the co-admin one. Returns null when the
			// subscription is not there.
			BillingSubscriptionUsageSummary summary = overviews.Subscriptions.FirstOrDefault(x => x.SubscriptionId == subscriptionId);
			if (summary == null)
				return null;

			return MapToSubscriptionOverviewModel(summary, loggedInUserId);
		}
		
		/// <summary>
		/// Gets the subscription overview for billing period.
		/// </summary>
		/// <param name="subscriptionId">The subscription id.</param>
		/// <param name="loggedInUserId">The logged in user id.</param>
		/// <param name="startDate">The start date.</param>
		/// <param name="subscriptionIds">The subscription ids.</param>
		/// <returns></returns>
		public async Task<SubscriptionOverviewModel> GetSubscriptionOverviewForBillingPeriod(string subscriptionId, string loggedInUserId, DateTime startDate, List<string> subscriptionIds)
		{
			var period = new BillingCyclePeriodInput
			{
				Month = startDate.Month,
				Year = startDate.Year,
				IsIncludeAllSubscriptions = false
			};

			var overviews = await this.TenantClient.ListBillingHistoryForSubscriptionsAsync(subscriptionId, loggedInUserId, period, subscriptionIds);
			var summary = overviews.Subscriptions.FirstOrDefault(x => x.SubscriptionId == subscriptionId);
			if (summary == null)
				return null;

			return MapToSubscriptionOverviewModel(summary, loggedInUserId);
		}

		/// <summary>
		/// Maps to subscriptionoverviewmodel.
		/// </summary>
		/// <param name="summary">The summary.</param>
		/// <param name="loggedInUserId">The logged in user id.</param>
		/// <returns>SubscriptionOverviewModel.</returns>
		private static SubscriptionOverviewModel MapToSubscriptionOverviewModel(BillingSubscriptionUsageSummary summary, string loggedInUserId)
		{
			// Remaining credits never go below zero. For example, balance 100 and billable 30 give
			// 70, while balance 50 and billable 80 give 0.
			var remainingCredits = summary.CreditBalance - summary.BillableCostOnUI;
			remainingCredits = remainingCredits > 0 ? remainingCredits : 0;
			var result = new SubscriptionOverviewModel
			{
				SubscriptionId = summary.SubscriptionId,
				SubscriptionName = summary.SubscriptionName,
				LoggedInUserRole = loggedInUserId,
				LastBilled = 0,
				TotalCost = summary.TotalCost.ToFixed2(),
				OfferCredits = summary.TotalIncludedOfferCredits.ToFixed2(),
				BillableCost = summary.BillableCostOnUI.ToFixed2(),
				TaxAmount = summary.TaxAmount.ToFixed2(),
				BillAmount = summary.CurrentBillAmount.ToFixed2(),
				BillingPeriod = summary.BillingPeriodString,
				CurrencySymbol = summary.CurrencySymbol,
				Currency = summary.ISOCurrencySymbol,
				Status = "Active",
                CreditBalance = summary.CreditBalance,
                RemainingCredits = remainingCredits.ToFixed2()
            };
			return result;
		}


		/// <summary>
		/// Gets the subscription consumption for billing period.
		/// </summary>
		/// <param name="subscriptionId">The subscription id.</param>
		/// <param name="loggedInUserId">The logged in user id.</param>
		/// <param name="startDate">The start date.</param>
		/// <param name="endDate">The end date.</param>
		/// <param name="subscriptionIds">The subscription ids.</param>
		/// <returns></returns>
		public async Task<List<ResourceCostForPeriod>> GetSubscriptionConsumptionForBillingPeriod(string subscriptionId, string loggedInUserId, DateTime startDate, DateTime endDate, List<string> subscriptionIds)
		{
            // The service takes the subscription id list as a JSON array string.
            var subscriptionIdsStr = JsonConvert.SerializeObject(subscriptionIds);
            var summaries = await this.TenantClient.GetBillingResourceDailySummaryForSubscriptions(subscriptionId, subscriptionId, startDate, endDate, false, null, subscriptionIdsStr);
			// Daily rows are grouped by metered resource, giving one result per resource for the
			// whole range.
			var overviews = summaries.GroupBy(dr => dr.MeteredResourcePricingDataId, dr => dr).ToDictionary(x => x.Key, x => x.ToList());
			var resourceCostForPeriods = new List<ResourceCostForPeriod>();
			foreach (var dailyUsage in overviews.Values)
			{
				if (dailyUsage.Count != 0)
				{
					var resourceCount = GetResourceCount(dailyUsage);

					// Descriptive fields are taken from the first daily row of the group, so
					// differing values on later days are not shown.
					var summaryItem = dailyUsage.First();
					var resourceCostForPeriod = new ResourceCostForPeriod
					{
						SubscriptionId = subscriptionId,
						SubscriptionName = summaryItem.SubscriptionName,
						PlanName = summaryItem.PlanName,
						MeteredResourceId = summaryItem.MeteredResourcePricingDataId,
						MeteredResourceDisplayName = summaryItem.MeteredResourceDisplayName,
						MeteredResourceName = summaryItem.MeteredResourceName,
						ResourceCount = resourceCount,
						ProviderName = summaryItem.ProviderName,
						ServiceType = summaryItem.ServiceType,
						StartTime = startDate,
						EndTime = endDate,
						CurrencySymbol = summaryItem.CurrencySymbol,
						ISOCurrencySymbol = summaryItem.ISOCurrencySymbol
					};
					// Values are summed over all days first, and only the total goes through
					// ToFixed2.
					resourceCostForPeriod.Cost = dailyUsage.Sum(x => x.Cost).ToFixed2();
					resourceCostForPeriod.BillableCost = dailyUsage.Sum(x => x.BillableCost).ToFixed2();
					resourceCostForPeriod.Units = dailyUsage.Sum(x => x.Units).ToFixed2();
					resourceCostForPeriod.BillableUnits = dailyUsage.Sum(x => x.BillableUnits).ToFixed2();

					resourceCostForPeriods.Add(resourceCostForPeriod);
				}
			}
			return resourceCostForPeriods;
		}
		
		/// <summary>
		/// Gets the resource count.
		/// </summary>
		/// <param name="dailySummaryList">The daily summary list.</param>
		/// <returns></returns>
		private int GetResourceCount(List<BillingResourceDailySummary> dailySummaryList)
		{
			// Counts the distinct values of the "ResourceName" property across all days of one
			// resource. The key match is exact. For example, day one with vm1 and day two with vm1
			// and vm2 give 2. Returns 0 when no row has that key.
			var resourceCount = 0;
			var usages = dailySummaryList.SelectMany(x => x.Properties);
			var containernames = new Dictionary<string, List<string>>();
			foreach (var usage in usages)
			{
				var key = usage.Key;
				var value = usage.Value;
				if (containernames.ContainsKey(key))
				{
					containernames[key].Add(value);
				}
				else
				{
					containernames.Add(key, new List<string>{value});
				}
			}
			var resourceValues = containernames.ContainsKey("ResourceName") ? containernames["ResourceName"] : null;
			if (!resourceValues.IsNullOrEmpty())
			{
				resourceCount = resourceValues.Distinct().Count();
			}

			return resourceCount;
		}
	}
}
