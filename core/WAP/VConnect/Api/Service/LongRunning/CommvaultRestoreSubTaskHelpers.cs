/*
 * Turns a CommvaultRestoreSubTaskArgs into the nested RestoreSubTasks object that describes one VM
 * restore. ConstructRestoreSubTasks reads the browsed item's path, display name and VM metadata,
 * plus the subclient entity, then builds the option objects inside-out, each wrapped by the next,
 * ending with a single RestoreSubTask paired with the options. The private helpers supply the
 * parts that vary: the destination host block, the user name (taken directly or fetched by a
 * PowerShell script, depending on the instance name) and the disk-level option, which is adjusted
 * for the HyperVUpperCase instance. Nothing is sent anywhere; the caller receives the finished
 * object.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api.Backups.Results;
using SelbeLix.WAP.VConnect.Common.Backups.Objects;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.ScriptExtensions.Backups.ScriptCommands;
using System;
using System.Threading.Tasks;
using Constants = SelbeLix.WAP.VConnect.Api.Service.LongRunning.CommvaultRestoreConstants;

namespace SelbeLix.WAP.VConnect.Api.Service.LongRunning
{
    internal class CommvaultRestoreSubTaskHelpers
    {
        public static async Task<RestoreSubTasks> ConstructRestoreSubTasks(CommvaultRestoreSubTaskArgs commvaultRestoreSubTaskArgs, CommvaultClient commvaultClient, CommvaultConnectionIn commvaultConnectionIn)
        {
            var browsePath = commvaultRestoreSubTaskArgs.BrowseDataSet.Path;
            var clientName = commvaultRestoreSubTaskArgs.SubClientEntity.ClientName;
            var clientId = commvaultRestoreSubTaskArgs.SubClientEntity.ClientId.ToString();
            var instanceName = commvaultRestoreSubTaskArgs.SubClientEntity.InstanceName;
            // Drops the first character of the browse path, so a path of "/abc" gives "abc"; an
            // empty path makes Substring throw, and a one-character path gives an empty string.
            var filePath = browsePath.Substring(1);
            var fileName = commvaultRestoreSubTaskArgs.BrowseDataSet.DisplayName;
            // Expects AdvancedData, BrowseMetaData and VirtualServerMetaData all to be present on
            // the browsed item; the ESX host and data store read from it feed the destination host
            // block.
            var vmMetaData = commvaultRestoreSubTaskArgs.BrowseDataSet.AdvancedData.BrowseMetaData.VirtualServerMetaData;
            var esxHost = vmMetaData.EsxHost;
            var dataStore = vmMetaData.DataStore;
            var advancedRestoreOptions =  await ConstructDestinationHostInformation(commvaultClient, esxHost, commvaultRestoreSubTaskArgs.NewVmName, dataStore, fileName, filePath);
            var sourceItem = new RestoreSourceItem(browsePath);
            var vCenterInstance = new RestoreVCenterInstance(commvaultRestoreSubTaskArgs.SubClientEntity, Constants.VCenterFlag);
            // The user name is resolved here, before the disk option is built; an instance name
            // other than the two supported ones throws at this step.
            var userPassword = new RestoreUserPassword(ConstructUserPasswordInfo(instanceName, commvaultRestoreSubTaskArgs.VMCloudServerInfo, commvaultRestoreSubTaskArgs.HostName, commvaultRestoreSubTaskArgs.UserName));
            // Since the user name step already rejected other instance names, instanceName here is
            // one of the two supported constants and never null.
            var vmDiskRestoreOption = ConstructDiskLevelRestoreOption(clientName, userPassword, instanceName, advancedRestoreOptions);
            var virtualServerRestoreOption = new RestoreVirtualServerRstOption(vCenterInstance, vmDiskRestoreOption);
            var restoreVolumeRestoreOption = new RestoreVolumeRstOption(Constants.FalseString, Constants.TrueString);
            var restoreMediaOption = new RestoreMediaOption(new RestoreCopyPrecedence(Constants.FalseString));
            var restoreTimeOption = new RestoreTimeRange(Constants.TimeRangeType, Constants.FalseString, commvaultRestoreSubTaskArgs.JobUpdatedTime);
            var restoreBrowseOption = new RestoreBrowseOption(restoreMediaOption, restoreTimeOption, Constants.FalseString, Constants.FalseString, Constants.TrueString, Constants.FalseString, commvaultRestoreSubTaskArgs.CommcellId, commvaultRestoreSubTaskArgs.JobUpdatedTime);
            var restoreCommonOptions = new RestoreCommonOptions(Constants.FalseString, Constants.TrueString, Constants.TrueString, Constants.FalseString, Constants.TrueString, Constants.FalseString, Constants.TrueString, Constants.TrueString, Constants.TrueString);
            // InPlaceValue passes through unchanged, and the destination client is the subclient's
            // own client id and name.
            var restoreDestination = new RestoreDestination(new RestoreDestClient(clientId, clientName), Constants.FalseString, commvaultRestoreSubTaskArgs.InPlaceValue);
            var restoreFileOption = new RestoreFileOption(sourceItem);
            var restoreOption = new RestoreOption(virtualServerRestoreOption, restoreVolumeRestoreOption, restoreBrowseOption, restoreCommonOptions, restoreDestination, restoreFileOption, Constants.Four);
            var restoreAdminOption = new RestoreAdminOpts(new RestoreUpdateOption(Constants.FalseString));
            var restoredOptions = new RestoredOptions(restoreOption, restoreAdminOption);
            var restoreSubTasks = new RestoreSubTasks(new RestoreSubTask(Constants.Four, Constants.OneFalseString), restoredOptions);
            return restoreSubTasks;
        }

        private static string ConstructUserPasswordInfo(string instanceName, VMCloudConnectionDetailsIn vmCloudConnectionDetailsIn, string hostName, string serverUserName)
        {
            string userName = null;
            // A null instanceName matches no case and falls to the default, so it throws rather
            // than returning a null user name.
            switch (instanceName)
            {
                case Constants.HyperVUpperCase:
                    userName = serverUserName;
                    break;
                case Constants.VmWareInstanceName:
                     // This case ignores serverUserName and instead takes the user name from the
                     // Hyper-V host account script, run with the cloud connection details.
                     userName = ConstructUserPasswordInfo(vmCloudConnectionDetailsIn, hostName);
                    break;
                default:
                    throw new SelbeLixOpError("InstanceName is wrong" + instanceName);
            }
            return userName;
        }

        /// <summary>
        /// Runs the GetHyperVHostUserAccount script against the VMM server named in the connection
        /// details, using that server's stored user name and password.
        /// </summary>
        private static string ConstructUserPasswordInfo(VMCloudConnectionDetailsIn vmCloudConnectionDetailsIn, string virtualServerName)
        {
            var psServerInfo =
                new ScriptServerInfo(
                    vmCloudConnectionDetailsIn.VMMServerName,
                    vmCloudConnectionDetailsIn.VMMServerUsername,
                    vmCloudConnectionDetailsIn.VMMServerPassword,
                    false, 0, false, false, 0, null, null
                );
            var scriptTask = new ScriptExecutionTask<VmmHostUserAccountResult>(new GetHyperVHostUserAccount(vmCloudConnectionDetailsIn, virtualServerName), psServerInfo, null);
            var psScriptOpResult = scriptTask.QueueAndWaitForCompletion();
            // A failed script run throws with the script's message, so GetResult is reached only
            // after success and no user name is returned from a failed run.
            if (!psScriptOpResult.IsSuccess)
            {
                throw new SelbeLixOpError($"Error occurred while getting hyperv username and password {psScriptOpResult.Message}");
            }
            var result = scriptTask.GetResult(psScriptOpResult);
            return result.Details.UserName;
        }
        
        /// <summary>
        /// fileName and filePath identify the backed-up item, while vmName carries the args'
        /// NewVmName as the name for the restored VM.
        /// </summary>
        private static async Task<RestoreAdvancedRestoreOptions> ConstructDestinationHostInformation(CommvaultClient commvaultClient, string esxHost, string vmName, string dataStore, string fileName, string filePath)
        {
            return new RestoreAdvancedRestoreOptions(Constants.FalseString, esxHost, vmName, dataStore, fileName, filePath, dataStore);
        }

        private static RestoreDiskLevelVMRestoreOption ConstructDiskLevelRestoreOption(string clientName, RestoreUserPassword restoreUserPassword, string instanceName, RestoreAdvancedRestoreOptions restoreAdvancedRestoreOptions)
        {
            var diskLevelVMRestoreOption = new RestoreDiskLevelVMRestoreOption(restoreUserPassword, restoreAdvancedRestoreOptions, Constants.TrueString, Constants.TrueString, Constants.TrueString, clientName, Constants.FalseString, Constants.FalseString);
            // For the HyperVUpperCase instance, DiskOption is overwritten with FalseString after
            // construction; the VmWareInstanceName instance keeps the value the constructor set.
            if (instanceName.Equals(Constants.HyperVUpperCase))
            {
                diskLevelVMRestoreOption.DiskOption = Constants.FalseString;
            }
            return diskLevelVMRestoreOption;
        }
    }
}
