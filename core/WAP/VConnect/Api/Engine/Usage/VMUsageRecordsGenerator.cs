/*
 * Builds per-VM usage records for one subscription over a fixed time window, turning raw compute
 * usage rows into max, min, average, median and sum figures for CPU cores, memory and disk size.
 * GetUsageRecords drives the work: it fetches raw compute rows grouped by VM config id, optionally
 * fetches backup counts from VMBackupUsageRecordsGenerator, then loads every VM config of the
 * subscription and fills a base record from CreateUsageRecord with resources. A record is returned
 * only when the VM has compute rows or backup usage. TimeStart and TimeEnd are set once in the
 * constructor and bound every query made here.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Engine.Usage
{
    public class VMUsageRecordsGenerator
    {
        /// <summary>
        /// Window bounds shared by all queries; they cannot change after construction, and they are
        /// copied as-is into each record's StartTime and EndTime.
        /// </summary>
        public DateTime TimeStart { get; private set; }
        public DateTime TimeEnd { get; private set; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="timeStart">The start time of usage records period</param>
        /// <param name="timeEnd">The end time of usage records period</param>
        public VMUsageRecordsGenerator(DateTime timeStart, DateTime timeEnd)
        {
            TimeStart = timeStart;
            TimeEnd = timeEnd;
        }

        /// <summary>
        /// Returns a list of generated usage records.
        /// </summary>
		/// <param name="context">The database context</param>
		/// <param name="subscription">The subscription of the VMs</param>
		/// <param name="isBackupFeatureEnabled">Retrieve backup usage when true. Otherwise it's false</param>
        /// <returns>A list of generated usage records.</returns>
        public List<UsageRecordData> GetUsageRecords(IVConnectRepository context, SubscriptionData subscription, bool isBackupFeatureEnabled, List<string> billingMeterNames, List<string> billingPropertyNames)
        {
			List<UsageRecordData> usageRecords = new List<UsageRecordData>();

            //Get raw usage data prepared to product usage records.
            Dictionary<int, List<RawUsageData>> rawComputeUsagesByVM = GetRawComputeUsages(context, subscription);

            //Retrieve backup usages when the backup feature is enabled.
            Dictionary<int, VMBackupUsageDetails> rawBackupUsagesByVM = null;
            // When the feature is off the backup dictionary stays null; the later backup check
            // tests isBackupFeatureEnabled first, so the null dictionary is never read.
            if (isBackupFeatureEnabled)
            {
                VMBackupUsageRecordsGenerator backupUsageGenerator = new VMBackupUsageRecordsGenerator(TimeStart, TimeEnd);
                rawBackupUsagesByVM = backupUsageGenerator.GetRawUsages(context, subscription);
            }

            // ComputeInstance is included because CreateUsageRecord reads its Name and
            // ComputeInstanceGroup. All configs of the subscription are loaded whatever their
            // state; whether a record is kept depends on the usage found for it.
            List<VMConfigData> vmConfigs = context.VMConfigDatas.Include("ComputeInstance").Include("VMRuntime").Where(vc => vc.SubscriptionId == subscription.SubscriptionId).ToList();
            foreach (var vmConfig in vmConfigs)
            {
                int id = vmConfig.Id;
                // The same string id becomes both ResourceId and ExternalRecordId of the record,
                // and is also used in the warning log.
                string vmId = id.ToString();
                UsageRecordData usageRecord = CreateUsageRecord(vmId, subscription, vmConfig);
                // Set by the compute branch or the backup branch; a VM with neither produces no
                // record at all.
                bool anyUsageFound = false;

                //Add compute usage records.
                if (rawComputeUsagesByVM.ContainsKey(id))
                {
                    // Lists from GroupRawUsagesByVM are created only when a row is added, so they
                    // hold at least one row and Max, Min and Average below cannot fail on an empty
                    // sequence.
                    anyUsageFound = true;
                    List<RawUsageData> usages = rawComputeUsagesByVM[id];

                    //CPU Allocation stats
                    int maxCPUAllocationCount = usages.Max(r => r.ComputeCores);
                    // ComputeUnits is the largest ComputeCores value across the rows, a different
                    // column from the AllocatedCPUCores statistics that follow.
                    usageRecord.Resources.Add(new UsageRecordResource("ComputeUnits", maxCPUAllocationCount.ToString()));

                    int maxCPUCount = usages.Max(ru1 => ru1.AllocatedCPUCores);
                    int minCPUCount = usages.Min(ru1 => ru1.AllocatedCPUCores);
                    // Average yields a double, so it can be fractional: rows with 2, 2 and 4 cores
                    // give 2.666..., while the median stays an integer.
                    double averageCPUCount = usages.Average(ru1 => ru1.AllocatedCPUCores);
                    // A plain sum over the rows, not weighted by time: three overlapping rows of 2
                    // cores each give 6, and a row only partly inside the window counts in full.
                    int totalCPUCount = usages.Sum(ru1 => ru1.AllocatedCPUCores);

                    List<int> sortedCPUCores = GetSortedNumbers(usages, (x => x.AllocatedCPUCores));
                    // The list is ascending, so for 2, 4, 4, 8 the median is (4 + 4) / 2 = 4; for
                    // 2, 3 integer division gives 2.
                    int medianCPUCount = GetAllocatedCPUCoreMedian(sortedCPUCores, sortedCPUCores.Count);

                    usageRecord.Resources.Add(new UsageRecordResource("CPUAllocationCount-Average", averageCPUCount.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("CPUAllocationCount-Max", maxCPUCount.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("CPUAllocationCount-Min", minCPUCount.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("CPUAllocationCount-Median", medianCPUCount.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("CPUAllocationCount-Sum", totalCPUCount.ToString()));

                    //Memory Allocation Stats
                    long maxMemoryAllocated = usages.Max(ru1 => ru1.AllocatedMemoryMB);
                    long minMemoryAllocated = usages.Min(ru1 => ru1.AllocatedMemoryMB);
                    double averageMemoryAllocated = usages.Average(ru1 => ru1.AllocatedMemoryMB);
                    // Memory and disk use long, so sums of MB values across many rows stay in
                    // 64-bit range.
                    long totalMemoryAllocated = usages.Sum(ru1 => ru1.AllocatedMemoryMB);

                    List<long> sortedMemoryMBs = GetSortedNumbers(usages, (x => x.AllocatedMemoryMB));
                    long memoryAllocatedMedian = GetAllocatedMemoryMedian(sortedMemoryMBs, sortedMemoryMBs.Count);

                    usageRecord.Resources.Add(new UsageRecordResource("MemoryAllocated-Average", averageMemoryAllocated.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("MemoryAllocated-Max", maxMemoryAllocated.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("MemoryAllocated-Min",  minMemoryAllocated.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("MemoryAllocated-Median", memoryAllocatedMedian.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("MemoryAllocated-Sum", totalMemoryAllocated.ToString()));

                    //Disk Size ProvisionedStats
                    long maxDiskSize = usages.Max(dru => dru.DiskSizeMB);
                    long minDiskSize = usages.Min(dru => dru.DiskSizeMB);
                    double averageDiskSize = usages.Average(dru => dru.DiskSizeMB);
                    long totalDiskSize = usages.Sum(dru => dru.DiskSizeMB);

                    List<long> sortedDiskSizes = GetSortedNumbers(usages, (x => x.DiskSizeMB));
                    long diskSizeMedian = GetDiskSizeMedian(sortedDiskSizes, sortedDiskSizes.Count);

                    usageRecord.Resources.Add(new UsageRecordResource("DiskSizeProvisioned-Average", averageDiskSize.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("DiskSizeProvisioned-Max", maxDiskSize.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("DiskSizeProvisioned-Min", minDiskSize.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("DiskSizeProvisioned-Median", diskSizeMedian.ToString()));
                    usageRecord.Resources.Add(new UsageRecordResource("DiskSizeProvisioned-Sum", totalDiskSize.ToString()));

                    // For VSphere Vms only - Run time UsageRecordResource
                    if (vmConfig.ConnectionType == ConnectionTypeEnum.VSphere || vmConfig.ConnectionType == ConnectionTypeEnum.SpfVmCloud)
                    {
                        // Only VSphere and SpfVmCloud VMs get RunTimeSeconds, and each such VM
                        // costs one metrics query in GetRuntimeSeconds.
                        usageRecord.Resources.Add(new UsageRecordResource("RunTimeSeconds", GetRuntimeSeconds(context, id).ToString()));
                    }

                    // For VSphere Vms
                    // Add ready-only UsageRecordResource from the VMwareProvider

                    if (vmConfig.VMRuntime != null)
                    {
                        // With runtime data present, all five MemoryConsumed entries carry the
                        // same single QuickStatUsedPrivateMemoryMB snapshot rather than statistics
                        // over the rows.
                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Average", 
                            vmConfig.VMRuntime.QuickStatUsedPrivateMemoryMB.ToString()));

                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Max",
                            vmConfig.VMRuntime.QuickStatUsedPrivateMemoryMB.ToString()));

                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Min",
                            vmConfig.VMRuntime.QuickStatUsedPrivateMemoryMB.ToString()));

                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Median",
                            vmConfig.VMRuntime.QuickStatUsedPrivateMemoryMB.ToString()));

                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Sum",
                            vmConfig.VMRuntime.QuickStatUsedPrivateMemoryMB.ToString()));
                    }
                    else
                    {
                        // Without runtime data, consumed memory is reported as the allocated
                        // memory statistics computed above.
                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Average", averageMemoryAllocated.ToString()));
                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Max", maxMemoryAllocated.ToString()));
                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Min", minMemoryAllocated.ToString()));
                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Median", memoryAllocatedMedian.ToString()));
                        usageRecord.Resources.Add(new UsageRecordResource("MemoryConsumed-Sum", totalMemoryAllocated.ToString()));
                    }

                    // get billing data
                    var vmRuntimeData = context.VMRuntimeDatas.FirstOrDefault(vr => vr.VMConfigDataId == vmConfig.Id);
                    // Billing meters and properties are emitted only when a runtime row exists for
                    // this config; otherwise none are added, not even zero defaults.
                    if (vmRuntimeData != null)
                    {
                        // meter data
                        foreach (var meter in billingMeterNames)
                        {
                            var meterValue = vmRuntimeData.GetCustomProperty(meter);

                            // A missing or empty meter value is reported as "0", so every
                            // requested meter name appears once per record.
                            if (string.IsNullOrEmpty(meterValue))
                                meterValue = "0";

                            usageRecord.Resources.Add(new UsageRecordResource(meter, meterValue));
                        }

                        // custom properties data
                        foreach (var customProp in billingPropertyNames)
                        {
                            var property = vmRuntimeData.GetCustomProperty(customProp);

                            // A null property value becomes "", so billing property values passed
                            // on are never null.
                            if (string.IsNullOrEmpty(property))
                                property = "";

                            usageRecord.Properties.Add(new UsageRecordProperty(customProp, property));
                        }
                    }
                }
                else if (vmConfig.CurrentState == ResourceConfigState.Created)
                {
                    // Only VMs in the Created state are logged; the record can still be kept if
                    // backup usage is found below.
                    EventLogLogger.LogWarning("Created VM does not have Raw Compute Usage records. VMConfigId: {0}", vmId);
                }


                //Add backup usage records when backup feature is enabled.
                if (isBackupFeatureEnabled && rawBackupUsagesByVM.ContainsKey(id)) 
                {
                    //Add backup usages to usage records
                    anyUsageFound = true; //Any object in rawBackupUsgaes dictionary contains usage info
                    // Every entry in the backup dictionary counts as usage, even when all five
                    // counts are zero.
                    VMBackupUsageDetails backupRelatedUsages = rawBackupUsagesByVM[id];

                    List<UsageRecordResource> backupResources = new List<UsageRecordResource>()
                        {
                            new UsageRecordResource("DailyBackupJobsCount", backupRelatedUsages.DailyBackupSchedulesCount.ToString()),
                            new UsageRecordResource("WeeklyBackupJobsCount", backupRelatedUsages.WeeklyBackupSchedulesCount.ToString()),
                            new UsageRecordResource("MonthlyBackupJobsCount", backupRelatedUsages.MonthlyBackupSchedulesCount.ToString()),
                            new UsageRecordResource("BackupSessionsCount", backupRelatedUsages.BackupSessionsCount.ToString()),                            
                            new UsageRecordResource("RestorePointsCount", backupRelatedUsages.RestorePointsCount.ToString())
                        };

                    // Backup counts are appended after the compute resources, so a VM with only
                    // backup usage carries just these five resources.
                    usageRecord.Resources.AddRange(backupResources);
                }

                if (anyUsageFound)
                {
                    // The list follows the order of the VM config query and holds one record per
                    // VM at most.
                    usageRecords.Add(usageRecord);
                }
            }

            return usageRecords;
        }

       

        /// <summary>
        /// Builds the record's identity properties and an empty Resources list for the caller to
        /// fill. Subscriber joins AdminId and SubscriptionId with an underscore, e.g. admin "adm"
        /// and subscription 42 give "adm_42". vmConfig.ComputeInstance must be loaded, since its
        /// Name is read without a null check; a null group becomes "".
        /// </summary>
        private UsageRecordData CreateUsageRecord(string resourceId, SubscriptionData subscription, IVMConfigData vmConfig)
        {
            List<UsageRecordProperty> properties = new List<UsageRecordProperty>()
            {
                new UsageRecordProperty("Metered Service", "VM Utilization"),
                new UsageRecordProperty("Subscriber", subscription.AdminId + "_" + subscription.SubscriptionId),
                new UsageRecordProperty("VMName", vmConfig.VMName),
                new UsageRecordProperty("ConnectionId", vmConfig.ConnectionId.ToString()),
                new UsageRecordProperty("ConnectionType", vmConfig.ConnectionType.ToString()),
                new UsageRecordProperty("ComputeInstanceSize", vmConfig.ComputeInstance.Name),
                new UsageRecordProperty("ComputeInstanceGroup", vmConfig.ComputeInstance.ComputeInstanceGroup ?? ""),
            };

            // VSphere VMs add three more properties; VSphereConnectionId and VMM Server both
            // repeat ConnectionId.
            if (vmConfig.ConnectionType == ConnectionTypeEnum.VSphere)
            {
                properties.Add(new UsageRecordProperty("VSphereConnectionId", vmConfig.ConnectionId.ToString()));
                properties.Add(new UsageRecordProperty("VMId", vmConfig.Id.ToString()));
                properties.Add(new UsageRecordProperty("VMM Server", vmConfig.ConnectionId.ToString()));
            }
            // The Azure connection type (200) adds resource group and location from the VM's
            // custom properties. The value passed on is whatever GetCustomProperty returns,
            // including null.
            if(vmConfig.ConnectionType == ConnectionTypeEnum.Azure)
            {
                properties.Add(new UsageRecordProperty("ResourceGroupName", vmConfig.GetCustomProperty("ResourceGroupName")));
                properties.Add(new UsageRecordProperty("Location", vmConfig.GetCustomProperty("Location")));
            }
            // Start and end come from the generator's window, not from the usage rows, so every
            // record from one generator shares the same period.
            return new UsageRecordData()
            {
                ResourceId = resourceId,
                SubscriptionId = subscription.SubscriptionId,
                ServiceType = "VirtualMachine",
                ExternalRecordId = resourceId,
                StartTime = TimeStart,
                EndTime = TimeEnd,
                Properties = properties,
                Resources = new List<UsageRecordResource>()
            };
        }

        /// <summary>
        /// Returnes all Raw Compute usages related to the subscription
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="subscription">Subscription</param>
        /// <returns></returns>
        public Dictionary<int, List<RawUsageData>> GetRawComputeUsages(IVConnectRepository context, SubscriptionData subscription)
        {
            // A row overlaps the window when it starts before TimeEnd and is either still open
            // (null end) or ends at or after TimeStart. For a 10:00–11:00 window, a 09:30–10:15
            // row is included, a row starting at 11:00 is not, and one ending at 09:59 is not.
            // VMConfig is included because grouping reads VMConfig.Id.
            List<RawUsageData> computeRawUsages = context.RawUsages.Include("VMConfig").Include("VMConfig.ComputeInstance").Where(ru =>
                    ru.VMConfig.SubscriptionId == subscription.SubscriptionId &&
                    ru.UsageStartTime < TimeEnd &&
                    (ru.UsageEndTime == null || ru.UsageEndTime >= TimeStart)).ToList();

            return GroupRawUsagesByVM(computeRawUsages);
        }

        /// <summary>
        /// Groups rows by VM config id, keeping the query order within each list; a key is added
        /// only with its first row, so no list is empty.
        /// </summary>
        private Dictionary<int, List<RawUsageData>> GroupRawUsagesByVM(List<RawUsageData> rawUsages)
        {
            Dictionary<int, List<RawUsageData>> rawUsagesInfo = new Dictionary<int, List<RawUsageData>>();

            foreach (RawUsageData usage in rawUsages)
            {
                int key = usage.VMConfig.Id;
                if (!rawUsagesInfo.ContainsKey(key))
                {
                    rawUsagesInfo.Add(key, new List<RawUsageData>());
                }

                rawUsagesInfo[key].Add(usage);
            }

            return rawUsagesInfo;
        }

        /// <summary>
        /// Returns the selected values in ascending order; getProp runs once for sorting and once
        /// for projection on each row.
        /// </summary>
        private List<T> GetSortedNumbers<T>(List<RawUsageData> rawUsage, Func<RawUsageData, T> getProp)
        {
            return rawUsage
                .OrderBy(n => getProp(n))
                .Select(n => getProp(n))
                .ToList();
        }

        /// <summary>
        /// Expects a non-empty list sorted ascending and numberCount equal to its length; the
        /// caller guarantees both. An even count averages the two middle values with truncating
        /// integer division, e.g. 3 and 6 give 4; an odd count takes the middle element.
        /// </summary>
        private int GetAllocatedCPUCoreMedian(List<int> sortedCPUCores, int numberCount)
        {
            int mid = numberCount / 2;
            int median;
            if (numberCount % 2 == 0)
            {
                median = (sortedCPUCores.ElementAt(mid) + sortedCPUCores.ElementAt(mid - 1)) / 2;
            }
            else
            {
                median = sortedCPUCores.ElementAt(mid);
            }

            return median;
        }

        /// <summary>
        /// Same rule as the CPU median on long values: 1024 and 2048 MB give 1536, and a single
        /// value is its own median.
        /// </summary>
        private long GetAllocatedMemoryMedian(List<long> sortedMemoryMBs, int numberCount)
        {
            int mid = numberCount / 2;
            long median;
            if (numberCount % 2 == 0)
            {
                median = (sortedMemoryMBs.ElementAt(mid) + sortedMemoryMBs.ElementAt(mid - 1)) / 2;
            }
            else
            {
                median = sortedMemoryMBs.ElementAt(mid);
            }

            return median;
        }

        /// <summary>
        /// Same median rule for disk sizes; for 100, 200, 300 MB the odd count picks index 1,
        /// giving 200.
        /// </summary>
        private long GetDiskSizeMedian(List<long> sortedDiskSizes, int numberCount)
        {
            int mid = numberCount / 2;
            long median;
            if (numberCount % 2 == 0)
            {
                median = (sortedDiskSizes.ElementAt(mid) + sortedDiskSizes.ElementAt(mid - 1)) / 2;
            }
            else
            {
                median = sortedDiskSizes.ElementAt(mid);
            }

            return median;
        }

        /// <summary>
        /// Adds the lengths of the "CPU Percentage" metric intervals whose value is above zero.
        /// Unlike the raw usage query, an interval must lie wholly inside the window, so one
        /// straddling TimeStart or TimeEnd is ignored. Three 300-second intervals with values "0",
        /// "12.5" and "3" give 600.
        /// </summary>
        private double GetRuntimeSeconds(IVConnectRepository context, int vmConfigId)
        {
            // looking in resourceperformancedata for cpupercentage over period which is greater than 0
            // to get run time

            // seconds = sum of the intervals when the cpu is greater than 0

            var cpuMetrics = context.ResourcePerformanceMetrics.Where(rp => 
                rp.ResourceConfigId == vmConfigId && 
                rp.StartTime >= TimeStart && 
                rp.EndTime <= TimeEnd && 
                rp.ResourceMetricName == "CPU Percentage")
            .ToList();

            double totalSeconds = 0.0;

            foreach (var metric in cpuMetrics)
            {
                // MetricValue is parsed with the current culture; a value that is not a number
                // throws FormatException, which ends the whole GetUsageRecords call.
                if (decimal.Parse(metric.MetricValue) > 0)
                {
                    totalSeconds += (metric.EndTime - metric.StartTime).TotalSeconds;
                }
            }

            return totalSeconds;
        }
    }
}
