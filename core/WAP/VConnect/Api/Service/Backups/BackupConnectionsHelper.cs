/*
 * Builds the de-duplicated list of backup connection ids for a subscription. For each connection
 * of the subscription, it reads a JSON list of ids from a custom property. When that property is
 * empty, it either skips the connection or uses one system-created Veeam platform connection,
 * depending on whether backup is enabled for that connection type in additional settings. After
 * the loop, the collected list is passed to BackupJobHelper.GetVMCloudBackupConnections, and then
 * duplicates are removed.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Platforms.OpenStack;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups
{
    class BackupConnectionsHelper
    {
        /// <summary>
        /// Collects backup connection ids for every connection of the subscription; the result has
        /// no duplicates, and any failure is wrapped in SelbeLixOpError.
        /// </summary>
        public static List<int> GetSubscriptionBackupConnectionIds(IVConnectRepository repo, string subscriptionId)
        {
            try
            {
                List<int> backupConnections;
                List<int> backupConnectionIds = new List<int>();
                List<ISubscriptionConnectionsData> subConnections = repo.GetSubscriptionConnectionInfos(subscriptionId).ToList();
                if(subConnections == null)
                {
                    return backupConnectionIds;
                }

                foreach (ISubscriptionConnectionsData con in subConnections)
                {
                    // Reset for each connection so ids from the previous connection are not added
                    // again; the fallback branch adds its single Veeam id to this fresh list.
                    backupConnections = new List<int>();
                    string backupConnectionsstr = con.GetCustomProperty(BackupConstants.BACKUP_CONNECTIONS_KEY_NAME);
                    if(string.IsNullOrEmpty(backupConnectionsstr))
                    {
                        if(!BackupJobHelper.IsBackupEnabledInAdditionalSettings(repo, con.ConnectionType))
                        {
                            continue;
                        }
                        // Falls back to the first Veeam platform connection created by
                        // ProviderUIUtil.oaProviderName; if none exists, platformCon is null and
                        // the next line throws.
                        PlatformConnectionData platformCon = repo.PlatformConnections.FirstOrDefault(pc => (int)pc.ConnectionType == (int)ConnectionTypeEnum.Veeam && pc.CreatedByUser == CommonConsts.SystemUser);
                        backupConnections.Add(platformCon.ConnectionId);
                    }
                    else
                    {
                        // A property value such as "[3,7]" yields [3,7]; the literal "null" yields
                        // null, which the check below filters out.
                        backupConnections = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(backupConnectionsstr);
                    }

                    if (backupConnections != null && backupConnections.Count > 0)
                    {
                        backupConnectionIds.AddRange(backupConnections);
                    }
                }
                // This runs before Distinct, so anything it places in the list is de-duplicated as
                // well.
                BackupJobHelper.GetVMCloudBackupConnections(repo, backupConnectionIds, subscriptionId);
                // Keeps the first occurrence of each id, so [3,7,3] becomes [3,7].
                return backupConnectionIds.Distinct().ToList();
            }
            catch (Exception e)
            {
                // The second argument carries the full exception text, including the stack trace,
                // while the message carries only the inner message.
                throw new SelbeLixOpError("Exception occurred: " + e.Message, e.ToString());
            }
        }
    }
}
