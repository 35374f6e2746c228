/*
 * Shared Veeam helpers: one resolves selected VM IDs into runtime rows for a subscription, and two
 * overloads look up Veeam script server info for a connection through ServerInfoFactory. The
 * Enable and Disable strings are also kept here as constants.
 */
namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam
{
    using SelbeLix.WAP.VConnect.Api.Service.LongRunning;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using SelbeLix.WAP.VConnect.Api.Data;
    using WAP.Common.PowerShell;

    internal class VeeamHelpers
    {
        internal const string EnableBackupScheduleCmd = "Enable";
        internal const string DisableBackupScheduleCmd = "Disable";

        public static List<VMRuntimeData> GetSelectedVMs(IVConnectRepository context, string subscriptionId, IEnumerable<string> selectedVMIds)
        {
            List<VMRuntimeData> vms = null;
            if (selectedVMIds != null)
            {
                // Each ID is parsed with int.Parse, so "7" becomes 7 and a non-numeric ID throws.
                // The Select is lazy and runs when the query is built and executed.
                var selectedIds = selectedVMIds.Select(int.Parse);
                var dbQuery = context.VMRuntimeDatas.Include(i => i.VMConfig);
                // Matching on both ID and subscription drops IDs that belong to other
                // subscriptions.
                vms = dbQuery.Where(p => selectedIds.Contains(p.VMConfigDataId) && p.VMConfig.SubscriptionId==subscriptionId).ToList();
            }

            // A null input and a query with no matches raise the same error.
            if (vms == null || vms.Count == 0)
            {
                throw new WAP.Common.SelbeLixOpError(ResourceStrings.VeeamBackupScheduleNoVMSelected);
            }

            return vms;
        }

        /// <summary>
        /// This overload and the next differ only in the context type handed to ServerInfoFactory.
        /// </summary>
        internal static ScriptServerInfo GetVeeamServerInfo(IVConnectRepositoryFactory context, int connectionId)
        {
            return ServerInfoFactory.GetInstance(context).GetVeeamServerInfo(connectionId);
        }

        internal static ScriptServerInfo GetVeeamServerInfo(IVConnectRepository context, int connectionId)
        {
            return ServerInfoFactory.GetInstance(context).GetVeeamServerInfo(connectionId);
        }
    }
}
