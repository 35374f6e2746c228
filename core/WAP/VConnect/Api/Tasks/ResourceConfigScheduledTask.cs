using System;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    /// <summary>
    /// Marks resource configs whose create or delete has stayed requested or in progress for longer
    /// than the deployment service's operation timeout as failed, so they do not stay pending.
    /// </summary>
    public class ResourceConfigScheduledTask : VConnectScheduledTaskBase
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(10);

        private static readonly ResourceConfigOperationStatus[] PendingStatuses =
        {
            ResourceConfigOperationStatus.CreateRequested,
            ResourceConfigOperationStatus.CreateInProgress,
            ResourceConfigOperationStatus.DeleteRequested,
            ResourceConfigOperationStatus.DeleteInProgress
        };

        public ResourceConfigScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, "ResourceConfigScheduledTask", Interval)
        {
        }

        public override void DoProcess()
        {
            using (var context = GetDataContext())
            {
                // The deployment service's stored settings; 6 hours when none are stored.
                var settings = new DeploymentOperationsSettings { OperationExectionTimeoutHours = 6 };
                context.GetAppSettings<DeploymentOperationsSettings>(settings);
                var cutoff = DateTime.UtcNow.AddHours((double)-settings.OperationExectionTimeoutHours);

                var staleIds = context.ResourceConfigs
                    .Where(rc => PendingStatuses.Contains(rc.OperationStatus) && rc.LastOperationTime < cutoff)
                    .Select(rc => rc.Id)
                    .ToList();

                foreach (var id in staleIds)
                {
                    context.UpdateResourceConfigOnError((int)id, "The operation did not finish within the operation timeout.");
                }
            }
        }
    }
}
