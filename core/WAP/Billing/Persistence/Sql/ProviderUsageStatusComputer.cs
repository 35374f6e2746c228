/*
 * Builds a health status per provider from how recent the latest hourly usage record is for each
 * metered resource pricing entry that has collection enabled and belongs to a pricing profile used
 * by a non-deleted subscription. GetProviderStatusesInternal loads those entries and the newest
 * hourly record of each, groups the entries by ProviderName, and passes each group with the shared
 * lookups to GetProviderUsageStatus. That method reports red when no entry in the group has a
 * record, green when every entry has one no older than the cut-off, and orange otherwise, with
 * messages naming the missing or lagging entries.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Common;

    internal class ProviderUsageStatusComputer
    {
        private readonly BillingDbContext db;

        public ProviderUsageStatusComputer(BillingDbContext db)
        {
            this.db = db;
        }

        public List<ProviderUsageStatus> GetProviderStatuses()
        {
            return GetProviderStatusesInternal();
        }

        private List<ProviderUsageStatus> GetProviderStatusesInternal()
        {
            // Profile ids may repeat here; they are only used for membership tests.
            var pricingProfileIdsInUse = db.Subscriptions.Where(x => !x.IsDeleted && x.PricingProfileId != null).Select(x => x.PricingProfileId.Value).ToList();
            var enabledMRPs = db.MeteredResourcePricing.Where(x => x.IsCollectionEnabled && x.PricingProfileId != null && pricingProfileIdsInUse.Contains((int)x.PricingProfileId.Value)).ToList();
            // Keyed by Id so GetProviderUsageStatus can look up names for its messages.
            var enabledMRPDictById = enabledMRPs.GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.Single());
            var enabledMRPIds = enabledMRPDictById.Keys.ToList();
            // For each enabled entry, keeps a record whose StartTime equals that entry's latest
            // StartTime, one per entry when several tie; entries with no records get no row.
            var hourlyRecords = db.BillingHourlyRecords.Where(x => enabledMRPIds.Contains(x.MeteredResourcePricingDataId) && x.StartTime == db.BillingHourlyRecords.Where(y => y.MeteredResourcePricingDataId == x.MeteredResourcePricingDataId).Max(y => y.StartTime)).GroupBy(k => k.MeteredResourcePricingDataId, v => v).Select(x => x.FirstOrDefault()).ToList();
            var hourlyRecordsDictByMRPId = hourlyRecords.GroupBy(x => x.MeteredResourcePricingDataId).ToDictionary(x => x.Key, x => x.SingleOrDefault());
            // One status per distinct ProviderName among the enabled entries; providers with no
            // enabled entry are not reported.
            return enabledMRPs.GroupBy(x => x.ProviderName).ToDictionary(x => x.Key, x => x.ToList()).Select(r => GetProviderUsageStatus(r, hourlyRecordsDictByMRPId, enabledMRPDictById)).ToList();
        }

        private static ProviderUsageStatus GetProviderUsageStatus(KeyValuePair<string, List<MeteredResourcePricingData>> enabledMRPsKVP, 
            Dictionary<long, BillingHourlyData> hourlyRecordsDictByMRPId, Dictionary<long, MeteredResourcePricingData> enabledMRPDictById)
        {
            DateTime? maxLastSeenTime = null;
            string message = null, details = null;
            string status;

            if (enabledMRPsKVP.Value.Count == 0)
            {
                status = "green";
            }
            else
            {
                var enabledMRPIds = enabledMRPsKVP.Value.Select(x => x.Id).ToList();
                // Newest record of each of this provider's entries; the count falls below the
                // entry count when some entries were never recorded.
                var records = hourlyRecordsDictByMRPId.Where(x => enabledMRPIds.Contains(x.Key)).Select(x => x.Value).ToList();
                // DefaultIfEmpty makes both bounds null when there are no records, which leads to
                // red.
                maxLastSeenTime = records.Select(x => (DateTime?)x.StartTime).DefaultIfEmpty().Max();
                var minLastSeenTime = records.Select(x => (DateTime?)x.StartTime).DefaultIfEmpty().Min();

                if (maxLastSeenTime != null && minLastSeenTime != null)
                {
                    // The cut-off is one hour before the current UTC time trimmed by an hour's
                    // ticks; if trimming gives 14:00, records starting at 13:00 or later count as
                    // recent.
                    var leastRecentDate = DateTime.UtcNow.Trim(TimeSpan.TicksPerHour).AddHours(-1);
                    var allMRPsHaveData = enabledMRPIds.Count == records.Count;

                    if (minLastSeenTime.Value >= leastRecentDate //if all data is recent
                        && allMRPsHaveData)
                    {
                        status = "green";
                    }
                    else
                    {
                        if (!allMRPsHaveData)
                        {
                            var missingMRPs = enabledMRPIds.Except(hourlyRecordsDictByMRPId.Keys).ToList();
                            var messageEnumerable = missingMRPs.Select(x => { var y = enabledMRPDictById[x]; return string.Format("Metered Resource {0} (Id: {1} PP: {2}) was never received", y.MeteredResourceName, y.Id, y.PricingProfile.ProfileName); });
                            message = string.Format("{0} resource(s) were never received\n", missingMRPs.Count);
                            details = string.Join("\n", messageEnumerable);
                        }

                        // Entries lagging behind the provider's newest record; with entries last
                        // seen at 12:00 and 14:00, the 12:00 one lands here.
                        var notLatest = records.Where(x => x.StartTime < maxLastSeenTime).ToList();

                        if (notLatest.Count > 0)
                        {
                            var messageEnumerable = notLatest.Select(x => { var y = enabledMRPDictById[x.MeteredResourcePricingDataId]; return string.Format("Metered Resource {0} (Id: {1} PP: {2}) was last received at {3} UTC time", y.MeteredResourceName, y.Id, y.PricingProfile.ProfileName, x.StartTime); });
                            // Appends to any never-received text; a null message or details
                            // concatenates as empty.
                            message += string.Format("{0} resource(s) are not latest", notLatest.Count);
                            details += "\n" + string.Join("\n", messageEnumerable);
                        }

                        // Missing or uneven resources, or data older than the cut-off, make it
                        // orange.
                        status = (allMRPsHaveData && notLatest.Count == 0 && minLastSeenTime.Value >= leastRecentDate) ? "green" : "orange";
                    }
                }
                else
                {
                    status = "red";
                    message = details = string.Format("Zero out of {0} enabled Metered Resource(s) were received from WAP", enabledMRPIds.Count);
                }
            }

            // LastSeenTime is the newest record time in the group, null when the status is red.
            return new ProviderUsageStatus { ProviderName = enabledMRPsKVP.Key, LastSeenTime = maxLastSeenTime, Status = status, Message = message, Details = details };
        }
    }
}
