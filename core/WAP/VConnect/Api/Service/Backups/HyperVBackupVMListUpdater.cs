/*
 * Sends an update of a Hyper-V backup schedule to the Veeam or Commvault handler, chosen by the
 * type stored on the backup connection named in the request rather than by the connectionType
 * argument. Any other connection type throws SelbeLixOpError. The Commvault handler is given the
 * open context, while the Veeam handler gets only the factory.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups
{
    public class HyperVBackupVMListUpdater
    {
        public HyperVBackupVMListUpdater()
        {
        }

        public void Update(IVConnectRepositoryFactory repositoryFactory, string subscriptionId, ConnectionTypeEnum connectionType,
            UpdateBackupScheduleIn input, SpfVmCloudConnection spfConnection, string userName)
        {
            using (IVConnectRepository context = repositoryFactory.Create())
            {
                var connection = context.GetPlatformConnection(input.BackupConnectionId);
                switch (connection.ConnectionType)
                {
                    case Public.Contracts.ConnectionTypeEnum.Veeam:
                        VeeamForHyperVBackups veeamBackupsClient = new VeeamForHyperVBackups();
                        veeamBackupsClient.UpdateScheduleForVeeam(repositoryFactory, subscriptionId, input, spfConnection, connection, userName);
                        break;

                    case SelbeLix.WAP.VConnect.Public.Contracts.ConnectionTypeEnum.Commvault:
                        CommvaultForHyperVBackups commvaultBackupsClient = new CommvaultForHyperVBackups();
                        // Unlike the Veeam branch, this handler also receives the open context, so
                        // its repository work happens inside this using block.
                        commvaultBackupsClient.UpdateScheduleForCommvault(repositoryFactory, subscriptionId, input, spfConnection, connection, userName, context);
                        break;
                    default:
                        throw new SelbeLixOpError("No backup connections are enabled for the subscription.");
                }
            }
        }
    }
}
