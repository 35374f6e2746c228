/*
 * Builds a monthly per-VM runtime summary from billing monthly records whose metered resource is
 * RuntimeSeconds-Sum. GetVMSummary loads the records for the month, taking all of them for an
 * admin and only those of the given subscriptions otherwise. It groups them by the VMName property
 * and sums their billable units. GetSummaryForAdmin then turns each group into one VMSummaryOut,
 * for both kinds of caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class VMSummaryRepository
    {
        private readonly BillingDbContext db;

        public VMSummaryRepository(ISelbeLixBillingRepository db)
        {
            this.db = (BillingDbContext)db;
        }
        
        public List<VMSummaryOut> GetVMSummary(DateTime month, bool isAdmin,List<string> subscriptionIds=null)
        {
            var resultList = new List<VMSummaryOut>();

            Dictionary<string, Dictionary<string, ResoucreInfo>> combinedResources = new Dictionary<string, Dictionary<string, ResoucreInfo>>();
            List<BillingMonthlyData> billingResults = new List<BillingMonthlyData>();

            if (isAdmin)
            {
                // StartTime must equal month exactly, so month has to be the same timestamp the
                // monthly records start at.
                billingResults = this.db.BillingMonthlyRecords.Where(mr => mr.StartTime == month && mr.MeteredResourceName == "RuntimeSeconds-Sum").ToList();
            }
            else
            {
                billingResults = this.db.BillingMonthlyRecords.Where(mr => mr.StartTime == month && mr.MeteredResourceName == "RuntimeSeconds-Sum" && subscriptionIds.Contains(mr.SubscriptionId)).ToList();
            }

            foreach (var record in billingResults)
            {
                // Each record triggers its own subscription lookup, whose admin id and plan name
                // are copied into the summary.
                var subscription = this.db.GetSubscriptionById(record.SubscriptionId);
               
                var properties = JsonConvert.DeserializeObject<Dictionary<string, string>>(record.PropertiesJson);

                // Records whose PropertiesJson has no VMName entry are skipped and never reach the
                // summary.
                if (properties.ContainsKey("VMName"))
                {
                    var instanceName = properties["VMName"];
                    ResoucreInfo currentResource = new ResoucreInfo(record.SubscriptionId, subscription.AdminId, subscription.PlanName, record.BillableUnits, properties, record.StartTime, record.EndTime);

                    // Groups are keyed by VM name alone, then by metered resource name; since only
                    // RuntimeSeconds-Sum records are loaded, each VM holds one entry, and records
                    // sharing a VM name, even across subscriptions, merge into the first one's
                    // entry, keeping its subscription, admin, plan and times.
                    if (!combinedResources.ContainsKey(instanceName))
                    {
                        var meteredResourceList = new Dictionary<string, ResoucreInfo>();
                        meteredResourceList.Add(record.MeteredResourceName, currentResource);
                        combinedResources.Add(instanceName, meteredResourceList);
                    }
                    else
                    {
                        var meteredResourceList = combinedResources[instanceName];

                        if (!meteredResourceList.ContainsKey(record.MeteredResourceName))
                        {
                            meteredResourceList.Add(record.MeteredResourceName, currentResource);
                        }
                        else
                        {
                            var resource = meteredResourceList[record.MeteredResourceName];
                            // Adds this record's units to the running total, so two web1 records
                            // of 100 and 50 give 150; writing the entry back keeps the sum even if
                            // ResoucreInfo is a value type.
                            resource.Units += record.BillableUnits;
                            meteredResourceList[record.MeteredResourceName] = resource;
                        }

                        combinedResources[instanceName] = meteredResourceList;
                    }
                }
            }

            resultList = GetSummaryForAdmin(combinedResources);

            return resultList;
        }

       

        private List<VMSummaryOut> GetSummaryForAdmin(Dictionary<string, Dictionary<string, ResoucreInfo>> resourceDictionary)
        {
            var resultList = new List<VMSummaryOut>();
            // No groups yields an empty list.
            if (resourceDictionary.IsNullOrEmpty())
            {
                return resultList;
            }
            foreach (var item in resourceDictionary)
            {
                VMSummaryOut vmSummary = new VMSummaryOut();
                var instanceName = item.Key;

                foreach (var resource in item.Value)
                {
                    if (resource.Key == "RuntimeSeconds-Sum")
                    {
                        var resourceValue = resource.Value;
                        vmSummary.SubscriptionId = resourceValue.SubscriptionId;
                        vmSummary.Admin = resourceValue.Admin;
                        // Owner comes from the record's properties and is an empty string when
                        // absent; VMRuntime is the summed RuntimeSeconds-Sum units.
                        vmSummary.ResourceOwner = resourceValue.Properties.ContainsKey("Owner")? resourceValue.Properties["Owner"]: string.Empty;
                        vmSummary.VMName = instanceName;
                        vmSummary.VMRuntime = resourceValue.Units;
                        vmSummary.StartTime = resourceValue.StartTime;
                        vmSummary.EndTime = resourceValue.EndTime;
                        vmSummary.PlanName = resourceValue.PlanName;
                        resultList.Add(vmSummary);
                    }
                }
            }

            return resultList;
        }
    }
}
