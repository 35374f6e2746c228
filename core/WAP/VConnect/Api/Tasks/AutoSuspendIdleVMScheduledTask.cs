/*
 * Every 20 minutes, this task walks each subscription's created vCenter and SPF virtual machines,
 * pulls their recent performance metrics in 5-minute grains, stores them and records CPU-based
 * status changes. When the auto-suspend setting is on, a running VM is powered off if all its CPU
 * samples over the configured window stay below the threshold, using the provider that matches its
 * connection type. GatherVMPerformanceMetrics drives the loop on one repository context opened by
 * DoProcess. FetchVmMetrics, DetermineIdleScenario, SkipVM and GetThresholdExceededSample each
 * answer one step of that loop. PowerOffVM opens its own context for the power call.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.Operations.Persistence.Sql;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    public class AutoSuspendIdleVMScheduledTask : VConnectScheduledTaskBase
    {
        #region Local Fields

        /// <summary>
        /// Run period passed to the base scheduler; each run looks back over the configured idle
        /// window, not over this interval.
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(20);
        /// <summary>
        /// Width of each metric sample requested, and the unit SkipVM uses to decide whether the
        /// window should hold at least MinStatCount samples.
        /// </summary>
        private static readonly TimeSpan TimeGrain = TimeSpan.FromMinutes(5);
        private const int MinStatCount = 3;
        #endregion Local Fields

        #region Constructors

        public AutoSuspendIdleVMScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, "AutoSuspendIdleVMScheduledTask", Interval)
        {
        }

        #endregion Constructors
        #region Public Methods

        public override void DoProcess()
        {
            using (var context = _repositoryFactory.Create())
            {
                GatherVMPerformanceMetrics(context);
            }
        }

        private void GatherVMPerformanceMetrics(IVConnectRepository context)
        {
            // Read once per run so every VM in this pass is judged against the same window and
            // threshold; the window comes back as a TimeSpan despite the variable's name.
            var autoSuspendIdleVmIntervalMinutes = context.AutoSuspendIdleVMIntervalMinutes();
            var autoSuspendIdleCpuThreshold = context.AutoSuspendIdleVMCPUThreshold();

            // Keeps every subscription not flagged deleted; the query is materialized with ToList
            // so the loop's later queries and saves on the same context don't run while its reader
            // is still open.
            foreach (var subscription in context.Subscriptions.Where(s => s.IsDeleted != true).ToList())
            {
                try
                {
                    // Only VMs in the Created state and reached over vCenter or SPF are
                    // considered; other connection types are never measured or suspended.
                    foreach (var vmConfig in context.VMConfigDatas.Where(v => (int)v.CurrentState == (int)ResourceConfigState.Created &&
                                                                              v.SubscriptionId == subscription.SubscriptionId &&
                                                                              ((Int32?)v.ConnectionType == (Int32?)ConnectionTypeEnum.VCenter || (Int32?)v.ConnectionType == (Int32?)ConnectionTypeEnum.Spf))
                                                                  .ToList())
                    {
                        try
                        {
                            // Metric sets cover the last idle-window span; a VM with nothing
                            // reported is skipped entirely, so nothing is stored and nothing is
                            // suspended for it.
                            var vmPerformanceMetrics = FetchVmMetrics(context, autoSuspendIdleVmIntervalMinutes, subscription, vmConfig);
                            if (vmPerformanceMetrics == null || vmPerformanceMetrics.Count == 0)
                            {
                                continue;
                            }

                            // Metrics are stored and analysed before the auto-suspend switch is
                            // checked, so collection keeps running while suspension is disabled.
                            context.AddResourcePerformanceMetrics(vmConfig, vmPerformanceMetrics);

                            var cpuPercentageMetricSet = vmPerformanceMetrics?.FirstOrDefault(v => v.Name == "CPU Percentage");
                            if (cpuPercentageMetricSet != null && cpuPercentageMetricSet.Payload.Count > 0)
                            {
                                context.AnalyseAddResourceStatusChange(vmConfig.Id, cpuPercentageMetricSet);
                            }

                            if (!context.IsAutoSuspendIdleVM())
                            {
                                continue;
                            }

                            var isSuspendScenario = DetermineIdleScenario(context, vmPerformanceMetrics, autoSuspendIdleVmIntervalMinutes,
                                                                 autoSuspendIdleCpuThreshold, vmConfig);

                            if (isSuspendScenario)
                            {
                                // The returned operation result isn't examined here; the success
                                // message is logged once the call returns without throwing.
                                PowerOffVM(vmConfig);
                                EventLogLogger.LogInfo($"Successfully suspended the VM {vmConfig.VMName} due to Idle state");
                            }
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = $"Unable to do VM Suspend due to Idle state for {vmConfig.VMName}.\nException: {ex.Message}.";

                            // Fatal exceptions are rethrown as SelbeLixOpError, ending the whole
                            // run; other failures are logged and the break abandons this
                            // subscription's remaining VMs, moving on to the next subscription.
                            if (ex.IsFatal())
                            {
                                throw new SelbeLixOpError(errorMessage);
                            }

                            EventLogLogger.LogError(errorMessage);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string errorMessage = $"Unable to do VM Suspend due to Idle state for {subscription.SubscriptionId}.\nException: {ex.Message}.";

                    // Same rule one level up: a non-fatal failure is logged and the break ends the
                    // run for all remaining subscriptions.
                    if (ex.IsFatal())
                    {
                        throw new SelbeLixOpError(errorMessage);
                    }

                    EventLogLogger.LogError(errorMessage);
                    break;
                }
            }
        }

        private static bool DetermineIdleScenario(IVConnectDataContext context, IEnumerable<ResourceMetricSet> vmPerformanceMetrics,
            TimeSpan autoSuspendIdleVmIntervalMinutes, int autoSuspendIdleCpuThreshold, VMConfigData vmConfig)
        {
            // A VM with no runtime row, or one not reported as Running, is never suspended, so a
            // machine already off isn't powered off again.
            var runtimeData = context.VMRuntimeDatas.FirstOrDefault(v => v.VMConfigDataId == vmConfig.Id);

            if (runtimeData == null || runtimeData.RuntimePowerState != ResourceRuntimeState.Running)
            {
                return false;
            }

            var cpuMetricSet = vmPerformanceMetrics?.FirstOrDefault(v => v.Name == "CPU Percentage");

            if (SkipVM(cpuMetricSet, TimeGrain, autoSuspendIdleVmIntervalMinutes))
            {
                return false;
            }

            // Idle means no sample reached the threshold. Example: threshold 10 with totals 3, 5
            // and 12 finds the 12 sample and keeps the VM running, while totals 3, 5 and 8 return
            // null and the VM is suspended.
            return GetThresholdExceededSample(autoSuspendIdleCpuThreshold, cpuMetricSet) == null;
        }

        private static ResourceMetricSample GetThresholdExceededSample(int autoSuspendIdleCpuThreshold, ResourceMetricSet resourceMetricSet)
        {
            var metricsSamples = resourceMetricSet.Payload;
            // A sample equal to the threshold counts as busy, since the test is >=.
            return metricsSamples?.FirstOrDefault(p => p.Total >= autoSuspendIdleCpuThreshold);
        }

        private static List<ResourceMetricSet> FetchVmMetrics(IVConnectRepository context, TimeSpan autoSuspendIdleVmIntervalMinutes,
            SubscriptionData subscription, VMConfigData vmConfig)
        {
            // The window ends now in UTC and starts one idle interval earlier, e.g. a 60-minute
            // setting asks for 11:00 to 12:00 in 5-minute grains.
            var endTime = DateTime.UtcNow;
            var startTime = endTime - autoSuspendIdleVmIntervalMinutes;

            var vmMetricService = new VMMetricService(context);
            var dimensions = new Dictionary<string, Int32>();

            var vmPerformanceMetrics = vmMetricService.GetVmPerformanceMetricSets(subscription.SubscriptionId.ToString(), vmConfig.Id, startTime, endTime,
                TimeGrain, dimensions);
            return vmPerformanceMetrics;
        }

        /// <summary>
        /// Skip if (a) no stats (b) no statistics for at least the trigger period. A number in MinStatCount
        /// </summary>
        /// <param name="resourceMetricSet">The resource metric set.</param>
        /// <param name="timeGrain">The time grain.</param>
        /// <param name="autoSuspendIdleVmIntervalMinutes">The automatic suspend idle vm interval minutes.</param>
        private static bool SkipVM(ResourceMetricSet resourceMetricSet, TimeSpan timeGrain, TimeSpan autoSuspendIdleVmIntervalMinutes)
        {
            // Too few samples only cause a skip when the window is long enough to have held
            // MinStatCount of them: 3 × 5 = 15 minutes, so a 60-minute window with 2 samples is
            // skipped, while a 10-minute window is judged on whatever samples it has.
            return resourceMetricSet == null
                   || (resourceMetricSet.Payload?.Count < MinStatCount && timeGrain.TotalMinutes * MinStatCount <= autoSuspendIdleVmIntervalMinutes.TotalMinutes);
        }

        private VMOperationResultOut PowerOffVM(VMConfigData vmConfig)
        {
            // Opens a context separate from the metric loop's and disposes it after the power
            // call; the Spf branch needs it to look up the VM's platform connection.
            using (var context = _repositoryFactory.Create())
            {
                // Operation "off" asks the provider for a power-off; the same input object serves
                // both providers.
                var machineInfoInput = new VMOperationInput
                {
                    SubscriptionId = vmConfig.SubscriptionId,
                    VMConfigId = vmConfig.Id,
                    VMName = vmConfig.VMName,
                    Operation = "off"
                };

                switch (vmConfig.ConnectionType)
                {
                    case ConnectionTypeEnum.VCenter:
                        {
                            var vSphereOperationsService = new VSphereOperationsService(_repositoryFactory, true);
                            return vSphereOperationsService.VMPowerOperation(vmConfig.SubscriptionId, "AutoSuspendIdleVMExecutor", machineInfoInput);
                        }

                    case ConnectionTypeEnum.Spf:
                        {
                            // The SPF provider is built from the VM's stored platform connection
                            // and reuses the repository factory as the operations context factory,
                            // so that factory must also implement IOperationsDBContextFactory or
                            // the cast throws.
                            var operationsService = new SpfVmCloudConnectionProvider((IConnectionData)context.GetPlatformConnectionData(vmConfig.ConnectionId), _repositoryFactory, (IOperationsDBContextFactory)_repositoryFactory, true);
                            // The asynchronous call is waited on with .Result, blocking this task
                            // until the power operation finishes; a failure surfaces as an
                            // AggregateException and is caught by the loop above.
                            return operationsService.VMPowerOperation(vmConfig.SubscriptionId, "AutoSuspendIdleVMExecutor", machineInfoInput).Result;
                        }

                    default:
                        // Other connection types get an empty result; the selection query never
                        // lets them reach here.
                        return new VMOperationResultOut();
                }
            }
        }

        #endregion Public Methods
    }
}
