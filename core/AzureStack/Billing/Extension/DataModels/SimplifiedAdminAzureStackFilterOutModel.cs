/*
 * Flattens an admin Azure Stack quota filter contract into lists and dictionaries that the portal
 * can bind to filter controls. The conversion constructor copies the billing periods and merges
 * the eligible users across periods without duplicates. It merges the subscription pairs, keeping
 * the first value for each key, and groups quota resources by provider with duplicate names
 * removed. The default constructor only creates empty collections.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(SimplifiedAdminAzureStackFilterOutModel),
    "BillingExtension.DataModels")]
    public sealed class SimplifiedAdminAzureStackFilterOutModel
    {
        public List<BillingCyclePeriodModel> BillingCyclePeriods { get; set; }
        public List<string> Users { get; set; }
        public Dictionary<string, string> SubscriptionsDict { get; set; }
        public Dictionary<string, List<string>> ResourcesDict { get; set; }

        public SimplifiedAdminAzureStackFilterOutModel()
        {
            BillingCyclePeriods = new List<BillingCyclePeriodModel>();
            Users = new List<string>();
            SubscriptionsDict = new Dictionary<string, string>();
            ResourcesDict = new Dictionary<string, List<string>>();
        }

        public SimplifiedAdminAzureStackFilterOutModel(AdminAzureStackQuotaFilterOut filterIn)
        {
            BillingCyclePeriods = new List<BillingCyclePeriodModel>();
            Users = new List<string>();
            SubscriptionsDict = new Dictionary<string, string>();
            ResourcesDict = new Dictionary<string, List<string>>();

            // Copies each period into a portal model field by field; filterIn and each collection
            // read from it must be non-null.
            foreach (var period in filterIn.BillingCyclePeriods)
            {
                BillingCyclePeriods.Add(new BillingCyclePeriodModel
                {
                    StartDate = period.StartDate,
                    EndDate = period.EndDate,
                    IsCurrent = period.IsCurrent
                });
            }

            // Flattens every period's eligible users and drops repeats, keeping first-seen order,
            // e.g. [a, b] and [b, c] give [a, b, c].
            Users = filterIn.EligibleUsersInBillingPeriod.SelectMany(x => x.EligibleUsers).Distinct().ToList();

            filterIn.EligibleSubscriptionsForUser.Select(s => s.EligibleSubscriptions)
                .ToList()
                .ForEach(subDict =>
                {
                    foreach (var item in subDict)
                    {
                        // A key seen in an earlier subscription set keeps its first value; later
                        // values for that key are skipped rather than making Add throw.
                        if (!SubscriptionsDict.ContainsKey(item.Key))
                        {
                            SubscriptionsDict.Add(item.Key, item.Value);
                        }
                    }
                });

            // Distinct removes only entries that are equal under the item type's own equality, so
            // a provider can still appear several times; the loop below merges those.
            var quotaSubResources = filterIn.QuotaResourcesForSubscriptions.SelectMany(x => x.QuotaResourcesList).ToList().Distinct().ToList();

            var dictResources = new Dictionary<string, List<string>>();

            foreach (var item in quotaSubResources)
            {
                var key = item.QuotaProvider;
                if (!dictResources.ContainsKey(key))
                {
                    dictResources.Add(key, item.QuotaResources);
                }
                else
                {
                    // Later entries for a provider are appended and then deduplicated, e.g.
                    // [cores, vms] plus [vms, disks] becomes [cores, vms, disks].
                    dictResources[key].AddRange(item.QuotaResources);
                    dictResources[key] = dictResources[key].Distinct().ToList();
                }
            }

            // Replaces the empty dictionary created at the top of the constructor.
            ResourcesDict = dictResources;
        }
    }
}
