/*
 * Rolls monthly usage records up into per-subscription, per-pricing-item monthly resource
 * summaries. Each run reads this aggregator's last processed id and the monthly aggregator's last
 * processed time from the state manager, then selects unprocessed records in the next id window
 * that start before that time. Each record is merged into a summary, found in a batch-local list,
 * then the database, or else newly created, and credits and minimum fees are then applied to it.
 * When the window is empty, the stored id is advanced toward the next unprocessed record so later
 * runs catch up.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
	/// <summary>
	/// State is kept under StateName, and the upper time bound is read from the
	/// BillingMonthlyAggregator state, so this aggregator only runs behind that one.
	/// </summary>
	internal class BillingMonthlySummaryAggregator : AggregatorBase
	{
		/// <summary>
		/// Created again on every DoProcessing call over that run's repository, and used by
		/// ProcessRecord for credit lookups.
		/// </summary>
		private ResourceCreditCalculator _resourceCreditCalculator;

		public BillingMonthlySummaryAggregator(JobProcessorBaseSettings settings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
			: base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
		{
		}

		/// <summary>
		/// Passes explicit timing values to the base instead of a settings object.
		/// </summary>
		public BillingMonthlySummaryAggregator(int batchSize, TimeSpan pollingInterval, TimeSpan errorBackoffInterval, string instanceIdentifier, TimeSpan isMasterExpiration, 
			IStateManager stateManager, ISelbeLixBillingRepositoryFactory repoFactory)
			: base(batchSize, pollingInterval, errorBackoffInterval, instanceIdentifier, isMasterExpiration, stateManager, repoFactory)
		{
		}

		/// <summary>
		/// Key for reading and writing this aggregator's progress in the state manager.
		/// </summary>
		public static string StateName => nameof(BillingMonthlySummaryAggregator);

		/// <summary>
		/// Returns true only when a batch was processed and saved; the empty-window path returns
		/// false.
		/// </summary>
		internal override async Task<bool> DoProcessing()
		{
			// The repository is disposed at the end of the run, so the credit calculator built on
			// it must not outlive this call.
			using (var db = RepoFactory.Create())
			{
				_resourceCreditCalculator = new ResourceCreditCalculator(db);
				var elapsedTimeStopwatch = Stopwatch.StartNew();
				bool workCompleted = false;
				// Records starting at or after this time are left for later runs.
				DateTime monthlyMax = stateManager.GetState(BillingMonthlyAggregator.StateName).LastProcessedTime;

				IState summaryState = stateManager.GetState(StateName);
				long lastProcessedId = summaryState.LastUsageId;
				// The id window is half-open: with lastProcessedId 1000 and a batch size of 500,
				// ids 1001 to 1500 are eligible.
				long maxIdToProcess = lastProcessedId + _batchSize;
				int recordsProcessed = 0;

				System.Linq.Expressions.Expression<Func<IBillingMonthlyRecord, bool>> monthlyRecordFilter = record =>
							record.Id > lastProcessedId
							&& record.Id <= maxIdToProcess
							&& record.IsProcessed == false 
							&& record.StartTime < monthlyMax;

				// Check if any records available to process
				if (db.IsAnyBillingMonthlyRecord(monthlyRecordFilter))
				{
					// Get the records for this run and process them
					var monthlyRecords = db.GetBillingMonthlyRecords(monthlyRecordFilter).OrderBy(b => b.StartTime).ToList();
					// Can be fewer than the batch size, because processed records and those
					// starting too late are filtered out.
					recordsProcessed = monthlyRecords.Count;
					var localData = new List<IBillingMonthlyResourceSummary>();

					// Get the low and high dates of the batch
					DateTime maxLastProcessed = SqlDateTime.MinValue.Value;
					DateTime rangeStartDate = monthlyRecords.Min(x => x.StartTime).Date;
					// The range spans from the earliest start date to the latest end date, and it
					// must be set before any record asks the calculator for credits.
					DateTime rangeEndDate = monthlyRecords.Max(x => x.EndTime).Date;

					// Initialize the resource credit calculator with the date range for this batch
					_resourceCreditCalculator.Initialize(rangeStartDate, rangeEndDate);

					// Process the batch
					foreach (IBillingMonthlyRecord monthlyRecordIn in monthlyRecords)
					{
					    // Records go in StartTime order, so summaries for earlier months are
					    // touched first.
					    ProcessRecord(monthlyRecordIn, localData, db, ref maxLastProcessed);
					}


					// Update the state and save.
					long value = monthlyRecords.Max(m => m.Id);
					// Saves the highest id in the batch, not the window end, so ids above it
					// inside the window are checked again next run.
					stateManager.UpdateUsageState(StateName, value, maxLastProcessed);
					// Persists new summaries, updated summaries and the processed flags on the
					// input records together.
					db.SaveChanges();
					workCompleted = true;
				}
				else
				{
					// Fetch the next available unprocessed record for summary, this code allows the state to catch up with the available data to process
					// This code is basically here to only resolve the monthlyMaxBatch timeout delimitation, a must
					// end of transaction cases that left unprocessed records behind
					lastProcessedId = FetchNextUnprocessedRecordId(db, lastProcessedId, maxIdToProcess, monthlyMax);
					// The time is set to monthlyMax, normalized the same way ProcessRecord
					// normalizes summary start times.
					stateManager.UpdateUsageState(StateName, lastProcessedId, monthlyMax.Date.GetDateTimeAtThisMonth());
				}

				elapsedTimeStopwatch.Stop();
				LogRecordsProcessedInfo(recordsProcessed, elapsedTimeStopwatch.Elapsed);

				// The work runs synchronously; the task is already complete when returned.
				return await Task.FromResult(workCompleted);
			}
		}

		/// <summary>
		/// Looks only beyond the current window; if it finds nothing, the id comes back unchanged.
		/// </summary>
		private static long FetchNextUnprocessedRecordId(ISelbeLixBillingRepository db, long lastProcessedId,
			long maxIdToProcess, DateTime monthlyMax)
		{
			System.Linq.Expressions.Expression<Func<IBillingMonthlyRecord, bool>> monthlyRecordFilter = record =>
				record.Id > maxIdToProcess
				&& record.IsProcessed == false
				&& record.StartTime < monthlyMax;

			var nextUnprocessedRecords = db.GetBillingMonthlyRecords(monthlyRecordFilter).Take(1).ToList();

			if (nextUnprocessedRecords.Count != 0)
				lastProcessedId = nextUnprocessedRecords.First().Id - 1;
			return lastProcessedId;
		}

		/// <summary>
		/// The summary key is the normalized start time, the subscription and the pricing data id.
		/// </summary>
		private void ProcessRecord(
			IBillingMonthlyRecord monthlyRecordIn, 
			ICollection<IBillingMonthlyResourceSummary> localData,
			ISelbeLixBillingRepository db, 
			ref DateTime maxLastProcessed)
		{
			DateTime recordStartDate = monthlyRecordIn.StartTime.GetDateTimeAtThisMonth();
			// The minimum fee comes from the repository, while pricing below comes from the price
			// cache.
			var minMonthlyFee = db.GetMeteredPricingData(monthlyRecordIn.MeteredResourcePricingDataId).MinimumMonthlyFee;
			decimal curUsageCost = 0;

			if (recordStartDate > maxLastProcessed)
				maxLastProcessed = recordStartDate;

			DateTime recordEndDate = monthlyRecordIn.EndTime;

			// Find the monthly summary by query into local data set
			var monthlyRecordOut = localData.SingleOrDefault(
				d => d.StartTime == recordStartDate
					&& d.SubscriptionId == monthlyRecordIn.SubscriptionId
					&& d.MeteredResourcePricingDataId == monthlyRecordIn.MeteredResourcePricingDataId);

			// If we didn't find the data in local cache, retrieve it from db and maintain local list
			if (monthlyRecordOut == null)
			{
				// Search the rest of the database for the summary info
				monthlyRecordOut = db.GetBillingMonthlyResourceSummary(d => d.StartTime == recordStartDate
					&& d.SubscriptionId == monthlyRecordIn.SubscriptionId
					&& d.MeteredResourcePricingDataId == monthlyRecordIn.MeteredResourcePricingDataId).SingleOrDefault();

				// Caching the database hit lets later records in this batch reuse the same summary
				// object.
				if (monthlyRecordOut != null)
					localData.Add(monthlyRecordOut);
			}

			IMeteredResourcePricingData pricing = AggregatorAgentContext.GetPriceCache(db.DbSetting).MeteredResourcePricingData[monthlyRecordIn.MeteredResourcePricingDataId];

			// If we still haven't found the summary data, create it and save to DB
			if (monthlyRecordOut == null)
			{
				monthlyRecordOut = CreateNewBillingMonthlyResourceSummary(monthlyRecordIn, minMonthlyFee, recordStartDate, recordEndDate, pricing);
				monthlyRecordOut = db.AddBillingMonthlyResourceSummary(monthlyRecordOut);
				localData.Add(monthlyRecordOut);
			}
			// Otherwise increment existing summary data with monthly usage data
			else
			{
				// A summary that is already processed is left unchanged; the input is marked as
				// both error and processed, so it is not selected again.
				if (monthlyRecordOut.IsProcessed)
				{
					monthlyRecordIn.IsError = true;
					monthlyRecordIn.IsProcessed = true;
					monthlyRecordIn.ErrorText = $"Matching BillingMonthlyResourceSummaries record id: {monthlyRecordOut.Id} has already been processed. Please fix the issue.";
					return;
				}
				// Units are accumulated; Cost is floored at the minimum monthly fee.
				recordEndDate = recordEndDate.Max(monthlyRecordOut.EndTime);
				monthlyRecordOut.Units += monthlyRecordIn.Units;
				decimal cost = MeteredResourcePriceCache.CalculateCost(pricing, monthlyRecordOut.Units, monthlyRecordOut.PricingProfileHierarchy, monthlyRecordIn.MarkupPercent);
				monthlyRecordOut.Cost = Math.Max(cost, minMonthlyFee);
				monthlyRecordOut.BillableUnits += monthlyRecordIn.BillableUnits;
				monthlyRecordOut.UsageCost = curUsageCost = MeteredResourcePriceCache.CalculateCost(pricing, monthlyRecordOut.BillableUnits, monthlyRecordOut.PricingProfileHierarchy, monthlyRecordOut.MarkupPercent);
				monthlyRecordOut.BillableCost = Math.Max(curUsageCost, minMonthlyFee);
				monthlyRecordOut.IsMinimumMonthlyFeeApplied = curUsageCost.IsApproximatelyEquals(minMonthlyFee);
				monthlyRecordOut.Count++;
				monthlyRecordOut.EndTime = monthlyRecordIn.EndTime;
			}

			// Credits below are applied to both new and existing summaries; they recompute
			// BillableUnits, UsageCost, BillableCost and IsMinimumMonthlyFeeApplied from the total
			// Units.
			int hoursInMonth = recordStartDate.GetHoursInMonth();
			// An hourly credit is scaled to the month, so 0.5 credits over a 720-hour month gives
			// 360.
			double monthlyCredit = pricing.MonthlyUnitCredits * hoursInMonth;

			var usageCredit = (double)_resourceCreditCalculator.GetResourceCreditAllocationForMonth(
				subscriptionId: monthlyRecordIn.SubscriptionId,
				serviceType: pricing.ServiceType,
				providerName: pricing.ProviderName,
				mrpName: pricing.MeteredResourceName,
				recordDateTime: monthlyRecordIn.StartTime,
				creditType: ResourceCreditType.ContributeUsageCredit);

			var totalCredit = monthlyCredit + usageCredit;
			// Calculate Billable Units
			var billableUnits = monthlyRecordOut.Units - totalCredit;
			// Units of 500 with 400 total credit give 100 billable units; units of 300 are clamped
			// to 0.
			monthlyRecordOut.BillableUnits = billableUnits < 0 ? 0 : billableUnits;

			// Check for any non usage credits for this resource for the given month
			var nonUsageCredit = _resourceCreditCalculator.GetResourceCreditAllocationForMonth(
				subscriptionId: monthlyRecordIn.SubscriptionId, 
				serviceType: pricing.ServiceType, 
				providerName: pricing.ProviderName, 
				mrpName: pricing.MeteredResourceName, 
				recordDateTime: monthlyRecordIn.StartTime, 
				creditType: ResourceCreditType.NonUsageCredit);

			monthlyRecordOut.UsageCost = curUsageCost = MeteredResourcePriceCache.CalculateCost(pricing, monthlyRecordOut.BillableUnits, monthlyRecordOut.PricingProfileHierarchy, monthlyRecordOut.MarkupPercent);
			decimal costAfterCredit = curUsageCost - nonUsageCredit;
			// A usage cost of 80 with a non-usage credit of 30 gives 50; a minimum fee of 60 makes
			// BillableCost 60.
			monthlyRecordOut.BillableCost = Math.Max(costAfterCredit, minMonthlyFee);
			// The flag compares the cost before non-usage credit with the minimum fee.
			monthlyRecordOut.IsMinimumMonthlyFeeApplied = curUsageCost.IsApproximatelyEquals(minMonthlyFee);

			// Update in memory pricing monthly record
			monthlyRecordIn.IsProcessed = true;
		}

		/// <summary>
		/// Builds a summary from a single record with Count 1, pricing it from the record's own
		/// Units and BillableUnits.
		/// </summary>
		private static BillingMonthlyResourceSummaryData CreateNewBillingMonthlyResourceSummary(IBillingMonthlyRecord monthlyRecordIn, decimal minMonthlyFee, DateTime recordStartDate, DateTime recordEndDate, IMeteredResourcePricingData pricing)
		{
			var cost = MeteredResourcePriceCache.CalculateCost(pricing, monthlyRecordIn.Units, monthlyRecordIn.PricingProfileHierarchy, monthlyRecordIn.MarkupPercent);
			var costAfterUsageIncludedDeducted = MeteredResourcePriceCache.CalculateCost(pricing, monthlyRecordIn.BillableUnits, monthlyRecordIn.PricingProfileHierarchy, monthlyRecordIn.MarkupPercent);
			return new BillingMonthlyResourceSummaryData
			{
				SubscriptionId = monthlyRecordIn.SubscriptionId,
				ProviderName = monthlyRecordIn.ProviderName,
				ServiceType = monthlyRecordIn.ServiceType,
				MeteredResourceName = monthlyRecordIn.MeteredResourceName,
				MeteredResourceDisplayName = pricing.UnitDisplayName,
				Units = monthlyRecordIn.Units,
				Cost = Math.Max(cost, minMonthlyFee),
				BillableUnits = monthlyRecordIn.BillableUnits,
				UsageCost = costAfterUsageIncludedDeducted,
				BillableCost = Math.Max(costAfterUsageIncludedDeducted, minMonthlyFee),
				IsMinimumMonthlyFeeApplied = costAfterUsageIncludedDeducted.IsApproximatelyEquals(minMonthlyFee),
				Count = 1,
				StartTime = recordStartDate,
				EndTime = recordEndDate,
				ProcessedTime = SqlDateTime.MinValue.Value,
				MeteredResourcePricingDataId = monthlyRecordIn.MeteredResourcePricingDataId,
				PricingProfileHierarchy = monthlyRecordIn.PricingProfileHierarchy,
				MarkupPercent = monthlyRecordIn.MarkupPercent
			};
		}
	}
}
