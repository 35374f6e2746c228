/*
 * Collects raw Veeam backup usage for one subscription, keyed by the ids of the subscription's
 * VMs. For each distinct Veeam connection it runs the same usage script against that backup
 * server. It then matches the reported VMs by name against the subscription's VMs in the
 * repository. The first failing script aborts the whole call with an exception, so no partial
 * dictionary is returned.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.Api.Backups.Results;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Engine.Usage
{
    public class VMBackupUsageRecordsGenerator
    {

        public DateTime TimeStart { get; private set; }
        public DateTime TimeEnd { get; private set; }

        public VMBackupUsageRecordsGenerator(DateTime timeStart, DateTime timeEnd)
        {
            this.TimeStart = timeStart;
            this.TimeEnd = timeEnd;
        }

        /// <summary>
        /// Returns an empty dictionary when the subscription has no Veeam connection or when no
        /// reported VM has usage.
        /// </summary>
        public Dictionary<int, VMBackupUsageDetails> GetRawUsages(IVConnectRepository context, SubscriptionData subscription)
        {
            string subscriptionId = subscription.SubscriptionId;
            Dictionary<int, VMBackupUsageDetails> result = new Dictionary<int, VMBackupUsageDetails>();

            // One command built from the subscription id is reused for every connection.
            var ubUsageCmd = new GetVMBackupUsageDetails(subscriptionId);

            // Grouping by ConnectionId and keeping the first entry runs the script only once per
            // connection, even when the subscription has several connection records for it.
            foreach (var con in context.GetSubscriptionConnectionInfos(subscriptionId, ConnectionTypeEnum.Veeam)
                .GroupBy(x => x.ConnectionId).Select(y => y.First()).ToList())
            {
                var backupServerInfo = ServerInfoFactory.GetInstance(context).GetVeeamServerInfo(con.ConnectionId);
                var ubUsageTask = new ScriptExecutionTask<VMBackupUsageDetailsResult>(ubUsageCmd, backupServerInfo, null);
                var execResult = ubUsageTask.QueueAndWaitForCompletion();
                if (!execResult.IsSuccess)
                {
                    throw new SelbeLixOpError(string.Format("Error while getting VM Backup usage details for subscription {0}.\n\nDetails: {1}",
                        subscription.SubscriptionId, execResult.Message));
                }

                var vmDetails = ubUsageTask.GetResult(execResult).Details;

                //Find the matching VM in VConnect DB. so that we get reference to Vm id to set up usage record for that Id.
                var vmList = context.VMConfigDatas.Where(v => v.SubscriptionId == subscriptionId).ToList();

                foreach (var vmDetail in vmDetails)
                {
                    // For a VM make a record only it has usage
                    if (vmDetail.HasUsage())
                    {
                        var vmName = vmDetail.VMName;
                        // Matching uses exact, case-sensitive name equality and takes the first VM
                        // when several share a name. Reported VMs with no match are logged and
                        // skipped.
                        var vm = vmList.FirstOrDefault(vm1 => vm1.VMName == vmName);

                        if (vm == null)
                        {
                            EventLogLogger.LogWarning("VMBackupUsageRecords generation: Couldnt find a VM with name '{0}' in VConnect database", vmName);
                            continue;
                        }

                        var vmId = vm.Id;
                        // If the same VM id is reported twice, for example by two
                        // backup servers, the last reported details are kept.
                        result[vmId] = vmDetail;// add the usage details for this id.
                    }
                }
            }
            return result;
        }
    }
}
