/*
 * Builds billing usage records for backup jobs over one time window. GetUsageRecords gathers the
 * backup connections of every subscription and notes which subscriptions share each connection. It
 * then handles each distinct connection once, passing it to the Veeam or Commvault method
 * according to its connection type. Both platform methods stamp each record with the constructor's
 * TimeStart and TimeEnd, use "B_" plus the job's id as ResourceId, and take the subscription id
 * from the job name. An exception on one connection is logged and that connection is skipped, so
 * the result can cover only some connections.
 */
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault;


using SelbeLix.WAP.VConnect.Public.Contracts;

using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;


namespace SelbeLix.WAP.VConnect.Api.Engine.Usage
{
    public class BackupUsageRecordsGenerator
    {
        /// <summary>
        /// Set only in the constructor and copied onto every record as StartTime and EndTime.
        /// </summary>
        public DateTime TimeStart { get; private set; }
        public DateTime TimeEnd { get; private set; }

        public BackupUsageRecordsGenerator(DateTime timeStart, DateTime timeEnd)
        {
            this.TimeStart = timeStart;
            this.TimeEnd = timeEnd;
        }

        /// <summary>
        /// Returns an empty list for an empty subscription list. Connection types other than Veeam
        /// and Commvault match no case and add no records.
        /// </summary>
        public List<UsageRecordData> GetUsageRecords(IVConnectRepository context, List<SubscriptionData> subscriptions)
        {
            var backupConnections = new List<BackupConnectionBasicInfo>();
            // Maps each ConnectionId to the ids of the subscriptions that reported it, in
            // subscription order. If one subscription reports a connection twice, its id is added
            // twice.
            Dictionary<int, List<string>> backupConnectionSubscriptionDict = new Dictionary<int, List<string>>();
            //Get All Backup Connections for all subscriptions
            foreach (var sub in subscriptions)
            {
                var connections = BackupSchedulesService.GetBackupConnectionsInfo(context, sub.SubscriptionId);
                backupConnections.AddRange(connections);
                foreach (var item in connections)
                {

                    List<string> subs = new List<string>();
                    if (backupConnectionSubscriptionDict.ContainsKey(item.ConnectionId))
                    {
                        // TryGetValue replaces subs with the list already stored, so the Add below
                        // changes that stored list and the new list from the line above is
                        // dropped.
                        backupConnectionSubscriptionDict.TryGetValue(item.ConnectionId, out subs);
                        subs.Add(sub.SubscriptionId);
                    }
                    else
                    {
                        subs.Add(sub.SubscriptionId);
                        backupConnectionSubscriptionDict.Add(item.ConnectionId, subs);
                    }
                }
                
            }
            // Keeps the first entry for each ConnectionId. For example, connection 7 returned for
            // subscriptions A and B is processed once, with its dictionary list [A, B].
            backupConnections = backupConnections.GroupBy(x => x.ConnectionId).Select(y => y.First()).ToList();
            var usageRecords = new List<UsageRecordData>();
            foreach (var conn in backupConnections)
            {
                List<string> backupConnectionSubscriptions = new List<string>();
                // Every connection left here was added to the dictionary in the loop above, so
                // this lookup finds a list.
                backupConnectionSubscriptionDict.TryGetValue(conn.ConnectionId, out backupConnectionSubscriptions);
                // The try is per connection, so one failing connection does not stop the records
                // for the others.
                try
                {
                    switch (conn.ConnectionType)
                    {
                        case ConnectionTypeEnum.Veeam:
                            // The Veeam path does not use the subscription list; each record's
                            // subscription comes from its job name.
                            var veeamUsageRecords = GetVeeamUsageRecords(context, conn.ConnectionId);
                            usageRecords.AddRange(veeamUsageRecords);
                            break;
                        case ConnectionTypeEnum.Commvault:
                            // Despite the Async suffix, this call is synchronous and returns a
                            // finished list.
                            var commvaultUsageRecords = GetCommvaultUsageRecordsAsync(context, conn.ConnectionId, backupConnectionSubscriptions);
                            usageRecords.AddRange(commvaultUsageRecords);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    EventLogLogger.LogError("Exception while generating BackupJobs usage records for backup Connection id: {0}\nException:\n{1}",
                              conn.ConnectionId, ex.ToString());
                }
            }

            return usageRecords;
        }

        /// <summary>
        /// Runs the GetBackupUsageDetails script on the connection's Veeam server, blocks until it
        /// finishes, and turns each entry in Details into one record. An unsuccessful run throws
        /// SelbeLixOpError, which GetUsageRecords catches and logs for this connection.
        /// </summary>
        public List<UsageRecordData> GetVeeamUsageRecords(IVConnectRepository context, int connectionId)
        {
            var usageRecords = new List<UsageRecordData>();

            var command = new GetBackupUsageDetails();
            var serverInfo = ServerInfoFactory.GetInstance(context).GetVeeamServerInfo(connectionId);
            var task = new ScriptExecutionTask<Backups.Results.BackupUsageDetailsResult>(command, serverInfo);
            var res = task.QueueAndWaitForCompletion();
            if (!res.IsSuccess)
            {
                throw new SelbeLixOpError(String.Format("Error while getting Backup Data usage details for connectionId {0}.\n\nDetails: {1}", connectionId, res.Message));
            }

            var data = task.GetResult(res);


            foreach (var job in data.Details)
            {
                var properties = new List<UsageRecordProperty>()
                {
                    new UsageRecordProperty("Name", job.BackupName),
                    new UsageRecordProperty("Id", job.BackupId),
                    new UsageRecordProperty("Component", "Backup"),
                    new UsageRecordProperty("ScheduleFrequency", job.ScheduleFrequency)
                };

                // ResourceId and ExternalRecordId share this value. For example, BackupId 42 gives
                // "B_42".
                var resourceId = String.Format("B_{0}", job.BackupId);
                // The subscription id is parsed from the backup name, not taken from the
                // subscriptions passed to GetUsageRecords.
                var subId = SelbeLix.WAP.Common.BackupJobFormats.GetSubscriptionIdFromJobNameParts(job.BackupName);

                usageRecords.Add(new UsageRecordData()
                {
                    ResourceId = resourceId,
                    SubscriptionId = subId,
                    ServiceType = "Backup",
                    ExternalRecordId = resourceId,
                    StartTime = TimeStart,
                    EndTime = TimeEnd,
                    Properties = properties,
                    Resources = new List<UsageRecordResource>(){
                        new UsageRecordResource("Retention", job.Retention.ToString() ),
                        new UsageRecordResource("TotalSize", job.TotalSize.ToString() ),
                        new UsageRecordResource("DataSize", job.DataSize.ToString() )
                    }
                });

            }

            return usageRecords;
        }

        /// <summary>
        /// Returns an empty list instead of throwing when the fetch fails or finds nothing, and
        /// logs the failure itself. The connection and client lookups sit outside the try, so
        /// failures there still reach the caller's catch.
        /// </summary>
        public List<UsageRecordData> GetCommvaultUsageRecordsAsync(IVConnectRepository context, int connectionId, List<string> backupConnectionSubscriptions)
        {
            var usageRecords = new List<UsageRecordData>();

            var connection = context.GetPlatformConnection(connectionId);
            CommvaultClient commvaultClient = CommvaultHelpers.GetCommvaultClient(connection);

            List<CommvaultBackupUsageDetails> data = new List<CommvaultBackupUsageDetails>();
            try
            {
                // Task.Run starts the async call on the thread pool, and .Result blocks this
                // thread until it finishes. A failure arrives wrapped in an AggregateException, so
                // the message logged below may be that wrapper's message.
                data = Task.Run(() => CommvaultHelpers.GetCommvaultBackupUsagesAsync(connection, commvaultClient, backupConnectionSubscriptions)).Result;
                if (data == null || !data.Any())
                {
                    return usageRecords;
                }
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError(
                    String.Format("Error while getting Backup Data usage details for connectionId {0}.\n\nDetails: {1}", connectionId, ex.Message)
                );
                return usageRecords;
            }


            foreach (var job in data)
            {
                var properties = new List<UsageRecordProperty>()
                {
                    new UsageRecordProperty("Name", job.SubclientName),
                    new UsageRecordProperty("Id", job.SubclientId),
                    new UsageRecordProperty("Component", "Backup"),
                    new UsageRecordProperty("InstanceName", job.InstanceName),
                    new UsageRecordProperty("ClientId", job.ClientName),
                    new UsageRecordProperty("ApplicationId", job.ApplicationId),
                    new UsageRecordProperty("StoragePolicyName", job.StoragePolicyName),
                    new UsageRecordProperty("ClientOwners", job.ClientOwners)
                };

                // Uses the same "B_" prefix as the Veeam path, here with SubclientId.
                var resourceId = String.Format("B_{0}", job.SubclientId);
                var subId = SelbeLix.WAP.Common.BackupJobFormats.GetSubscriptionIdFromJobNameParts(job.SubclientName);

                // ServiceType "CommvaultBackup" separates these records from the Veeam ones
                // ("Backup"). Each carries a single TotalBackupSize resource.
                usageRecords.Add(new UsageRecordData()
                {
                    ResourceId = resourceId,
                    SubscriptionId = subId,
                    ServiceType = "CommvaultBackup",
                    ExternalRecordId = resourceId,
                    StartTime = TimeStart,
                    EndTime = TimeEnd,
                    Properties = properties,
                    Resources = new List<UsageRecordResource>(){
                        new UsageRecordResource("TotalBackupSize", job.TotalBackupSize.ToString() ),
                    }
                });
            }

            return usageRecords;
        }


    }
}
