/*
 * Part of the billing Entity Framework context. It declares sets for add-on requests, base pricing
 * profile links, billing history, resource credits, quotas and subscription add-ons, plus the
 * queries over them. Add-on requests are soft-deleted through IsDeleted and DeletedTime, never
 * removed, and their status counts split rows by RetryCount against the "MaxAutoRetry" setting.
 * Base profile links form a graph of profile to base profile, which is walked to find which
 * profiles may still be linked. None of the writing methods save, so their changes wait in the
 * context until the caller calls SaveChanges.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using SelbeLix.WAP.Billing.Common;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.Csp.Common;
using SelbeLix.Csp.Persistence.Sql;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Infra.Operations.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;
using System.Data.Entity.Infrastructure;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
	public partial class BillingDbContext
	{
		#region Dashboard
		/// <summary>
		/// The date filter runs in SQL, and the grouping runs in memory after ToList. Rows in "usd"
		/// and "USD" therefore land under one "USD" key. Only rows lying wholly inside the range
		/// are kept.
		/// </summary>
		public Dictionary<string, List<DashboardDailyCostSummary>> GetDailyCostSummary(DateTime startTime, DateTime endTime)
		{
			return DailySummaryCostData
				.Where(i => i.StartTime >= startTime && i.EndTime <= endTime)
				.ToList()
				.GroupBy(i => i.ISOCurrencySymbol.ToUpperInvariant())
				.ToDictionary(i => i.Key, i => i.ToList());
		}
		#endregion Dashboard

		public DateTime? GetLastProcessedDailySummaryTime()
		{
			// The nullable cast with DefaultIfEmpty(null) makes an empty table return null, where
			// Max over no rows would otherwise fail.
			return DailySummaryCostData.Select(s => (DateTime?)s.StartTime).DefaultIfEmpty(null).Max();
		}

		virtual public DbSet<AddOnRequestStatusData> AddOnRequestStatus { get; set; }

		/// <summary>
		/// Each request is copied into a new AddOnRequestStatusData entity and only added to the
		/// set. Rows reach the database at the caller's SaveChanges.
		/// </summary>
		public void AddAddOnPurchaseRequests(List<IAddOnRequestStatusData> requests)
		{
			var requestData = new List<AddOnRequestStatusData>();
			foreach (var request in requests)
			{
				var requestInfo = new AddOnRequestStatusData(request);
				requestData.Add(requestInfo);
			}
			AddOnRequestStatus.AddRange(requestData);
		}

		public IEnumerable<IAddOnRequestStatusData> GetFailedAddOnPurchaseRequests(string subscriptionId, string addOnId)
		{
			// Returns non-deleted Error and Provisioned rows with their Subscription loaded. The
			// query is deferred, so it runs only when enumerated.
			return AddOnRequestStatus
				.Include("Subscription")
				.Where(a => a.SubscriptionId == subscriptionId && a.AddOnId == addOnId && (a.RequestStatus == AddOnStatusEnum.Error || a.RequestStatus == AddOnStatusEnum.Provisioned) && !a.IsDeleted);
		}

		public void DeleteAddOnRequestByInstanceId(string subscriptionId, string addOnInstanceId)
		{
			// Only the first matching row is soft-deleted. DeletedTime and UpdatedTime get the
			// same timestamp, and a missing row is ignored.
			var addOnRequest = AddOnRequestStatus.FirstOrDefault(i => i.SubscriptionId == subscriptionId && i.AddOnInstanceId == addOnInstanceId);
			if (addOnRequest != null)
			{
				addOnRequest.DeletedTime = addOnRequest.UpdatedTime = DateTime.UtcNow;
				addOnRequest.IsDeleted = true;
			}
		}

		public void UpdateAddOnRequestStatus(string subscriptionId, string addOnId)
		{
			// Enumerating the query loads tracked entities, so the edits below are saved with the
			// context.
			var requests = GetFailedAddOnPurchaseRequests(subscriptionId, addOnId);
			if (requests != null)
			{
				foreach (var request in requests)
				{
					// Error goes back to NewRequest and Provisioned goes to InProcess. With
					// RetryCount at 0, both now count as pending rather than failed.
					request.RequestStatus = request.RequestStatus == AddOnStatusEnum.Error ? AddOnStatusEnum.NewRequest : AddOnStatusEnum.InProcess;
					request.RetryCount = 0;
					request.UpdatedTime = DateTime.UtcNow;
				}
			}
		}

		public Dictionary<string, Dictionary<string, int>> GetSubscriptionAddOnsRequestStatus(string subscriptionId)
		{
			// Loads every live row of the subscription and takes the distinct add-on ids in
			// memory.
			var addOnIdList = AddOnRequestStatus.Where(i => i.SubscriptionId == subscriptionId && !i.IsDeleted)
				.ToList().Select(i => i.AddOnId).Distinct();

			// Missing or non-integer settings give 0. With "3", a live Error row at RetryCount 3
			// counts as Error, a Pending row at 1 counts as Pending, and a row at 4 counts in
			// neither.
			var maxRetryCount = GetAppSetting("AddOnRequestSyncProcessor", "MaxAutoRetry")?.Value.TryParseInt(0) ?? 0;

			var addOnSummary = new Dictionary<string, Dictionary<string, int>>();
			foreach (var addOnId in addOnIdList)
			{
				var result = new Dictionary<string, int>();
				// The three counts share no rule. Completed rows count under Provisioned, while
				// Provisioned-status rows count under Pending or Error depending on their retries.
				result.Add("Provisioned", GetProvisionedAddOnsCount(addOnId, subscriptionId));
				result.Add("Pending", GetPendingAddOnRequestsCount(addOnId, subscriptionId, maxRetryCount));
				result.Add("Error", GetFailedAddOnRequestsCount(addOnId, subscriptionId, maxRetryCount));
				addOnSummary.Add(addOnId, result);
			}

			return addOnSummary;
		}

		public int GetPendingAddOnRequestsCount(string addOnId, string subscriptionId, int maxRetryCount)
		{
			// Covers five statuses, including Provisioned, ReadyForDeletion and InProcess, but
			// only while RetryCount is below the limit. With a limit of 0, this count is always 0
			// for non-negative retry counts.
			return AddOnRequestStatus.Count(s =>
				s.SubscriptionId == subscriptionId &&
				s.AddOnId == addOnId &&
				!s.IsDeleted &&
				(s.RequestStatus == AddOnStatusEnum.NewRequest || s.RequestStatus == AddOnStatusEnum.Pending ||
				s.RequestStatus == AddOnStatusEnum.ReadyForDeletion || s.RequestStatus == AddOnStatusEnum.Provisioned || s.RequestStatus == AddOnStatusEnum.InProcess) &&
				s.RetryCount < maxRetryCount);
		}

		public int GetFailedAddOnRequestsCount(string addOnId, string subscriptionId, int maxRetryCount)
		{
			// Requires RetryCount to equal the limit exactly, so rows retried more than that are
			// not counted here.
			return AddOnRequestStatus.Count(s =>
				s.SubscriptionId == subscriptionId &&
				s.AddOnId == addOnId &&
				!s.IsDeleted &&
				(s.RequestStatus == AddOnStatusEnum.Error || s.RequestStatus == AddOnStatusEnum.Provisioned || s.RequestStatus == AddOnStatusEnum.ReadyForDeletion || s.RequestStatus == AddOnStatusEnum.InProcess) &&
				s.RetryCount == maxRetryCount
			);
		}

		public int GetProvisionedAddOnsCount(string addOnId, string subscriptionId)
		{
			// Counts distinct instance ids, so two Completed rows for one instance count once.
			var addOnInstances = AddOnRequestStatus.Where(i => i.SubscriptionId == subscriptionId && i.AddOnId == addOnId && i.RequestStatus == AddOnStatusEnum.Completed && !i.IsDeleted)
				.ToList().Select(i => i.AddOnInstanceId).Distinct();
			return addOnInstances.Count();
		}

		public bool IsAddOnRequestPresent(string subscriptionId, string addOnId, string addOnInstanceId)
		{
			// Soft-deleted rows are not excluded, so an instance deleted through
			// DeleteAddOnRequestByInstanceId still reads as present.
			return AddOnRequestStatus.Any(i =>
			i.SubscriptionId == subscriptionId &&
			i.AddOnId == addOnId &&
			i.AddOnInstanceId == addOnInstanceId);
		}

        public string GetAddOnName(string subscriptionId, string addOnId)
        {
			// Takes the name from the first row of any status, deleted or not, and gives null when
			// the add-on has no rows.
			return AddOnRequestStatus.FirstOrDefault(i => i.SubscriptionId == subscriptionId && i.AddOnId == addOnId)?.AddOnName;
        }

		public void DeleteAddOnRequestsOfSubscription(string subscriptionId)
		{
			// Also re-stamps rows that are already deleted. Unlike DeleteAddOnRequestByInstanceId,
			// it leaves UpdatedTime unchanged.
			foreach (var addOnRequest in AddOnRequestStatus.Where(i => i.SubscriptionId == subscriptionId).ToList())
			{
				addOnRequest.DeletedTime = DateTime.UtcNow;
				addOnRequest.IsDeleted = true;
			}
		}

		virtual public DbSet<BasePricingProfileMappingData> BasePricingProfileMapping { get; set; }

		public List<int> GetBaseProfileMappingsForId(int id)
		{
			// Gives the direct base profiles of profile id, each listed once. Bases of those bases
			// are not included.
			return BasePricingProfileMapping
				.Where(p => p.ProfileId == id)
				.Select(b => b.BaseProfileId)
				.Distinct()
				.ToList();
		}

		public List<BasePricingProfileDataOut> GetBaseProfilesForId(int id)
		{
			var profileIds = BasePricingProfileMapping
				.Where(p => p.ProfileId == id)
				.Select(b => b.BaseProfileId)
				.Distinct().ToList();

			List<BasePricingProfileDataOut> profileList = new List<BasePricingProfileDataOut>();
			// ToList never returns null, so this branch is taken only when the profile has no base
			// links.
			if (profileIds.IsNullOrEmpty())
			{
				return profileList;
			}
			foreach (var profileId in profileIds)
			{
				// Each base profile costs one lookup. A profile the lookup cannot find is listed
				// with a null name.
				var name = GetPricingProfileById(profileId)?.ProfileName;
				profileList.Add(new BasePricingProfileDataOut() { BaseProfileId = profileId, BaseProfileName = name });
			}
			return profileList;
		}

		public List<BasePricingProfileMappingDataOut> GetAllProfileMappings()
		{
			// Every distinct profile that has at least one base link yields one entry, with its
			// name, markup and direct base profiles.
			var profileIds = BasePricingProfileMapping
				.Select(b => b.ProfileId)
				.Distinct();

			List<BasePricingProfileMappingDataOut> profileList = new List<BasePricingProfileMappingDataOut>();
			if (profileIds.IsNullOrEmpty())
			{
				return profileList;
			}
			foreach (var profileId in profileIds)
			{
				var profile = GetPricingProfileById(profileId);
				profileList.Add(new BasePricingProfileMappingDataOut(profileId, profile.ProfileName, profile.MarkupPercent, GetBaseProfilesForId(profileId)));
			}
			return profileList;
		}

		public void SetBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
		{
			// An existing pair makes the call a no-op, so links are not duplicated. The query
			// reads the database, so a pair added earlier in the same unsaved context is not seen.
			var profile = BasePricingProfileMapping
				.Where(b => b.ProfileId == profileMapIn.ProfileId && b.BaseProfileId == profileMapIn.BaseProfileId);
			if (!profile.IsNullOrEmpty())
			{
				return;
			}
			BasePricingProfileMapping.Add(new BasePricingProfileMappingData(profileMapIn));
		}

		public void RemoveBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
		{
			// Removes every row for the pair, in case duplicates exist.
			var profiles = BasePricingProfileMapping
				.Where(b => b.ProfileId == profileMapIn.ProfileId && b.BaseProfileId == profileMapIn.BaseProfileId);
			if (profiles.IsNullOrEmpty())
			{
				return;
			}
			foreach (var profile in profiles)
			{
				BasePricingProfileMapping.Remove(profile);
			}
		}

		public void RemoveAllBaseProfiles(int profileId)
		{
			// Clears links on both sides. For profile 5, this removes both 5→2 (5 built on 2) and
			// 7→5 (7 built on 5).
			var profiles = BasePricingProfileMapping
				.Where(b => b.ProfileId == profileId || b.BaseProfileId == profileId);
			if (profiles.IsNullOrEmpty())
			{
				return;
			}
			BasePricingProfileMapping.RemoveRange(profiles);
		}

		public int GetMaxBaseProfileLinkCount()
		{
			// Gives 0 when the setting is missing or not an integer.
			var maxLinksSetting = GetAppSetting("PricingProfile", "MaxBaseProfileLinks");
			if (maxLinksSetting != null)
			{
				return maxLinksSetting.Value.TryParseInt(0);
			}
			return 0;
		}

		public List<int> GetEligibleBaseProfileIdsForId(int profileId)
		{
			var activeProfileList = GetAllActivePricingProfilesWithMapping(true).Select(i => i.ProfileId).ToList();
			var unAvailableProfileList = FilterAvailableProfileIds(profileId, new List<int>());
			// The profiles left are the active ones minus every profile reached by
			// FilterAvailableProfileIds.
			return activeProfileList.Where(i => !unAvailableProfileList.Contains(i)).ToList();
		}

		/// <summary>
		/// Descends the base links from profileId to the profiles that have no base, then
		/// BackTrackPricingProfileIds climbs from each of those. For links 1→2 and 3→2, starting at
		/// 1 reaches 2, which has no base; backtracking adds 2, then 1 and 3, since both are built
		/// on 2. Profile 1 is thus left only 4, and any other active profiles, as eligible.
		/// </summary>
		private List<int> FilterAvailableProfileIds(int profileId, List<int> unAvailableProfileList)
		{
			var childPlans = GetBaseProfileMappingsForId(profileId);
			if (childPlans.Count == 0)
			{
				// A profile with no base links starts the climb from itself, so it always ends up
				// among the excluded ids.
				return BackTrackPricingProfileIds(profileId, unAvailableProfileList);
			}
			foreach (var childPlan in childPlans)
			{
				// Every branch writes into the same shared list, so the return values of the
				// recursive calls are not needed.
				FilterAvailableProfileIds(childPlan, unAvailableProfileList);
			}
			return unAvailableProfileList;
		}

		private List<int> BackTrackPricingProfileIds(int profileId, List<int> unAvailableProfileList)
		{
			// Ids are added before climbing, so one id reached by two paths appears twice. That is
			// harmless for the Contains check.
			unAvailableProfileList.Add(profileId);
			var parentPlans = GetChildProfileForId(profileId);
			if (!parentPlans.IsNullOrEmpty())
			{
				foreach (var parent in parentPlans)
				{
					BackTrackPricingProfileIds(parent.ProfileId, unAvailableProfileList);
				}
			}
			return unAvailableProfileList;
		}

		/// <summary>
		/// Gives the rows in which id is the base, that is, the profiles built on id.
		/// </summary>
		private List<BasePricingProfileMappingData> GetChildProfileForId(int id)
		{
			return BasePricingProfileMapping
				.Where(p => p.BaseProfileId == id)
				.ToList();
		}

		virtual public DbSet<BillingHistoryData> BillingHistory { get; set; }

		public DbSet<ResourceCreditDefinitionData> ResourceCreditDefinitions { get; set; }
		public DbSet<ResourceCreditAllocationData> ResourceCreditAllocations { get; set; }
		public DbSet<ResourceCreditOperationData> ResourceCreditOperations { get; set; }

		virtual public DbSet<ServiceCatalogTransactionLogData> ServiceCatalogTransactionLog { get; set; }

		virtual public DbSet<SubscriptionMapperData> SubscriptionMapper { get; set; }

		#region Offer
		virtual public DbSet<QuotaData> Quota { get; set; }
		#endregion Offer

		#region Offer: AzureStackQuota
		virtual public DbSet<AzureStackQuotaHourlyData> AzureStackQuotaHourlyRecords { get; set; }
		virtual public DbSet<AzureStackQuotaDailyData> AzureStackQuotaDailyRecords { get; set; }
		virtual public DbSet<AzureStackQuotaMonthlyData> AzureStackQuotaMonthlyRecords { get; set; }
		#endregion Offer: AzureStackQuota

		#region AddOns
		virtual public DbSet<SubscriptionAddOnData> SubscriptionAddOns { get; set; }

		public void AddSubscriptionAddOnRef(string subscriptionId, PlanAddOnReference addOnRef, string addOnDisplayName)
		{
			var subscription = GetSubscriptionById(subscriptionId);

			// The fee is the MonthlyUnitPrice of the "FixedFeeAddOn" price in the subscription's
			// pricing profile whose resource name equals the add-on id. It is 0 when there is
			// none.
			decimal monthlyAddOnFee = GetMonthlyAddOnFee(addOnRef, subscription);
			// A missing acquisition time becomes now. The same value is stored as CreatedTime,
			// which is the field GetAddOnList filters on.
			var createdTime = addOnRef.AcquisitionTime ?? DateTime.UtcNow;
			SubscriptionAddOns.Add(new SubscriptionAddOnData
			{
				SubscriptionId = subscriptionId,
				AddOnId = addOnRef.AddOnId,
				AcquisitionTime = createdTime,
				AddOnInstanceId = addOnRef.AddOnInstanceId,
				AddOnName = addOnDisplayName,
				AdminId = subscription.AdminId,
				MonthlyAddOnFee = monthlyAddOnFee,
				CreatedTime = createdTime
			});
		}

		private decimal GetMonthlyAddOnFee(PlanAddOnReference addOnRef, ISubscriptionData subscription)
		{
			var meteredResourcePricingData = this.MeteredResourcePricing
				.FirstOrDefault(mrp =>
					mrp.PricingProfileId == subscription.PricingProfileId &&
					mrp.ServiceType == "FixedFeeAddOn" &&
					mrp.MeteredResourceName == addOnRef.AddOnId
				);

			if (meteredResourcePricingData != null)
			{
				return meteredResourcePricingData.MonthlyUnitPrice;
			}

			return 0.0M;
		}

		virtual public IEnumerable<ISubscriptionAddOnData> GetAddOnList(string subscriptionId, DateTime month)
		{
			// There is no lower bound, so add-ons created in earlier months are returned along
			// with those created up to the end of the given month.
			DateTime lastMonthToProcess = month.GetDateTimeForLastDayInThisMonth().GetDateTimeAtEndOfDay();
			return GetAddOnList(i => i.SubscriptionId == subscriptionId && i.CreatedTime <= lastMonthToProcess);
		}
		#endregion AddOns
	}
}
