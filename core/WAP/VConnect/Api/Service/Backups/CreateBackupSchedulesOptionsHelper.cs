/*
 * Gathers what a client needs to create or edit a backup schedule for a subscription: schedule
 * time and day choices, whether the job quota is used up, the restore-point quota, and extras that
 * depend on the platform. All lookups share one repository context opened per call. A Hyper-V
 * request adds the user-role virtual machines reached through the SPF connection, and a Commvault
 * backup connection adds its storage policies.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups
{
    class CreateBackupSchedulesOptionsHelper
    {
        public CreateBackupSchedulesOptionsHelper()
        {
        }

        public static CreateBackupScheduleOptions GetCreateOptions(IVConnectRepositoryFactory _repositoryFactory, string subscriptionId, GetBackupCreateOptionsInput input)
        {
            try
            {
                using (IVConnectRepository context = _repositoryFactory.Create())
                {
                    ISubscriptionData subscriptionData = context.GetSubscriptionData(subscriptionId);

                    bool IsQuotaExceeded = false;
                    // A quota of zero or less is treated as no limit, and edit mode skips the
                    // count entirely. For example, a quota of 5 with 5 existing jobs counts as
                    // exceeded because the test is less-than-or-equal.
                    if (subscriptionData.TotalBackupJobsQuota > 0 && input.IsCreateMode)
                    {
                        int totalBackupJobsCount = context.GetSubscriptionBackupJobsCount(subscriptionId);
                        if (subscriptionData.TotalBackupJobsQuota <= totalBackupJobsCount)
                        {
                            IsQuotaExceeded = true;
                        }
                    }

                    // Looked up by BackupConnectionId, while the Hyper-V branch below uses
                    // ConnectionId for the SPF connection, so the request carries two distinct
                    // connections.
                    var connectionData = context.GetPlatformConnection(input.BackupConnectionId);

                    var resPointsPerBackupQuota = subscriptionData.RestorePointsPerBackupQuota;
                    var createOptions = new CreateBackupScheduleOptions()
                    {
                        Times = SchedulesHelper.Times,
                        DaysOfWeek = SchedulesHelper.DaysOfWeek,
                        WeeksOfMonth = SchedulesHelper.WeeksOfMonth,
                        IsQuotaExceeded = IsQuotaExceeded,
                        RestorePointsPerBackupQuota = resPointsPerBackupQuota
                    };

                    if (VMPlatforms.HyperV.Equals(input.VMPlatform))
                    {
                        // The virtual machine list is filled in only for Hyper-V; for other
                        // platforms HyperVVirtualMachines keeps whatever the options object
                        // defaults to.
                        var spfConnection = SpfConnectionHelper.GetSpfConnectionDetails(context, input.ConnectionId);
                        var hyperVVirtualMachines = new HyperVVirtualMachinesService(false).GetAllUserRoleVMsForSubscription(subscriptionId, spfConnection);
                        createOptions.HyperVVirtualMachines = hyperVVirtualMachines;
                    }
                    // The connection type is returned for every platform, but storage policies are
                    // fetched only for Commvault connections.
                    var connectionType = connectionData.ConnectionType;
                    createOptions.ConnectionType = connectionType;
                    if (connectionType.Equals(ConnectionTypeEnum.Commvault))
                    {
                        createOptions.CommvaultStoragePolicies = CommvaultHelpers.GetCommvaultStoragePolicies(connectionData);
                    }
                    return createOptions;
                }
            }
            catch (Exception e)
            {
                // Every failure, including a missing subscription or connection, is logged and
                // rethrown as SelbeLixOpError carrying only the message.
                string errMsg = $"Error: {e.Message}";
                EventLogLogger.LogError(errMsg);
                throw new SelbeLixOpError(errMsg);
            }
        }
    }
}
