/*
 * Deletes the EC2 instance behind a VM configuration record and tracks the delete until AWS no
 * longer reports the instance as live. Execute loads the record and sets the client's credentials.
 * It sends a delete only when the record has an instance id that AWS still returns; otherwise it
 * marks the record deleted at once. After the delete is accepted, GetOpResult checks the instance
 * once and later checks run through GetAsyncResult with the serialized async state. Once the
 * instance is gone or terminated, the record is marked completed and deleted, a call log is
 * written and open usage rows are closed.
 */
using Amazon.EC2;
using Amazon.EC2.Model;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    /// <summary>
    /// SubscriptionId, VMConfigDataId, Connection, AwsClient and RepositoryFactory are inherited
    /// from AwsEc2VmOperationBase, so both Execute and GetAsyncResult read the same operation
    /// inputs.
    /// </summary>
    public class DeleteAwsEc2VmOp : AwsEc2VmOperationBase
    {
        public override string OpDescription
        {
            get
            {
                return "Delete AWS EC2 VM Operation";
            }
        }

        public DeleteAwsEc2VmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            using (IVConnectOpsProviderRepository context = RepositoryFactory.Create())
            {
                // Loaded before the try so the fallback message at the end of Execute can use the
                // record's name and instance id.
                IVMConfigData v = context.GetVMConfig(SubscriptionId, VMConfigDataId);

                try
                {
                    // Credentials and region must be on the shared client before the lookup here
                    // and the delete in DeleteEc2Vm.
                    AwsClient.SetCreds(Connection.AwsAccessKeyId, Connection.AwsSecretAccessKey, Connection.RegionName);
                    // An empty UniqueId means no instance was recorded, and a null lookup means
                    // AWS no longer returns it; both skip DeleteVm and fall through to marking the
                    // record deleted.
                    if (!string.IsNullOrEmpty(v.UniqueId) && AwsClient.GetVirtualMachineById(v.UniqueId) != null)
                        return DeleteEc2Vm(v, context, AwsClient);
                }
                catch (Exception)
                {
                    throw;
                }

                // Nothing is left to delete in AWS, so the record completes right away and returns
                // success rather than a wait result.
                return MarkVmAsDeletedAndCallPostDelete($"VM Name: {v.VMName}. Instance Id: {v.UniqueId}. VM does not exist currently in AWS EC2 Cloud.", v, context);
            }
        }

        /// <summary>
        /// On a success status code, the record moves to InProgress and GetOpResult checks the
        /// instance once, which either finishes the delete or returns a wait result. On any other
        /// status, the record is set to Failed and saved, and a retryable error lets the caller run
        /// the delete again.
        /// </summary>
        public static OperationResult DeleteEc2Vm(IVMConfigData v, IVConnectOpsProviderRepository context, VConnectAwsClient awsClient)
        {
            var deleteTask = awsClient.DeleteVm(v.UniqueId);
            string msg;
            if (IsSuccessStatusCode(deleteTask.HttpStatusCode))
            {
                // Success !
                msg = $"Successfully initiated delete. VM Name: {v.VMName}. | Instance Id: {v.UniqueId}";
                UpdateStatus(v, context,
                    msg,
                    ResourceConfigOperationStatus.InProgress);
                // ResourceId holds the instance id; GetAsyncResult deserializes this same object
                // on later polls to query that instance.
                return GetOpResult(new AwsEc2VmOperationAsyncResult()
                {
                    SubscriptionId = v.SubscriptionId,
                    UpdateTime = DateTime.UtcNow,
                    ResourceId = v.UniqueId,
                    ResourceType = "VirtualMachine",
                    JobStatus = "Running"
                }, context, v, awsClient);
            }

            msg = $"{"Failed deleting."} VM Name:{v.VMName}.";
            EventLogLogger.LogWarning(msg);
            v.OperationStatus = ResourceConfigOperationStatus.Failed;
            v.LastOperationMessage = msg;
            v.LastOperationTime = DateTime.UtcNow;
            UpdateStatus(v, context,
                    msg,
                    ResourceConfigOperationStatus.Failed);
            context.SaveChanges();
            return OperationResult.GetRetryableError(msg);
        }

        #region Operation Logic

        /// <summary>
        /// Both ways a delete can end, immediate and polled, go through here. The record is set to
        /// Completed and Deleted and saved, then PostVmDelete closes usage rows and saves again on
        /// the same context.
        /// </summary>
        private static OperationResult MarkVmAsDeletedAndCallPostDelete(string msg, IVMConfigData v, IVConnectOpsProviderRepository context)
        {
            EventLogLogger.LogInfo(msg);
            v.OperationStatus = ResourceConfigOperationStatus.Completed;
            v.LastOperationMessage = msg;
            v.LastOperationTime = DateTime.UtcNow;
            UpdateStatus(v, context,
                    msg,
                    ResourceConfigOperationStatus.Completed,
                    ResourceConfigState.Deleted);
            context.SaveChanges();
            PostVmDelete(v, context);
            return SelbeLix.Operations.Common.OperationResult.GetSuccess(msg);
        }

        /// <summary>
        /// Stamps every RawUsage row for this VM whose end time is null with the current UTC time.
        /// Zero or several open rows only produce a warning: with two open rows both are closed,
        /// and with none the save still runs.
        /// </summary>
        private static void PostVmDelete(IVMConfig vm, IVConnectOpsProviderRepository context)
        {
            // For Usage Tracking
            vm.CurrentState = ResourceConfigState.Deleted;
            // ToList materializes the rows so they can be counted and then edited before the save.
            var lastUsageList = context.GetRawUsages().Where(ru => ru.VMConfigId == vm.Id && !ru.UsageEndTime.HasValue).ToList();
            if (lastUsageList.Count == 0)
            {
                EventLogLogger.LogWarning("No last RawUsage record found for VMConfig " + vm.Id);
            }
            else if (lastUsageList.Count > 1)
            {
                EventLogLogger.LogWarning("More than one RawUsage record found with endtime as null, for VMConfig " + vm.Id);
            }

            foreach (var lastUsage in lastUsageList)
            {
                lastUsage.UsageEndTime = DateTime.UtcNow;
            }
            context.SaveChanges();
        }

        /// <summary>
        /// Builds the stored message from three parts. For example, "Done" with Completed and
        /// Deleted on a record not yet Deleted becomes "Done. Moving to opState: Completed. In
        /// State: X. Moving to State: Deleted", where X is the state before the change, because cs
        /// is captured first.
        /// </summary>
        public static void UpdateStatus(IVMConfigData v, IVConnectOpsProviderRepository context, string opMessage, ResourceConfigOperationStatus currentStatus, ResourceConfigState? currentState = null, bool isError = false, string stackTrace = null)
        {
            string om = "Moving to opState: " + currentStatus.ToString();
            string cs = "In State: " + v.CurrentState.ToString();
            v.OperationStatus = currentStatus;
            // The state changes, and the message mentions a move, only when a new state is given
            // and it differs from the current one.
            if (currentState.HasValue && v.CurrentState != currentState.Value)
            {
                v.CurrentState = currentState.Value;
                cs = cs + ". Moving to State: " + currentState.Value.ToString();
            }
            var msg = $"{opMessage}. {om}. {cs}";
            context.UpdateVMConfigLastOperation(v, msg, stackTrace);
        }
        #endregion

        #region Async

        /// <summary>
        /// Runs on each poll. It rebuilds the async result from its JSON, reloads the record,
        /// resets credentials and rechecks the instance. Any exception becomes an error result
        /// built from the exception message and its full text.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            using (IVConnectOpsProviderRepository context = RepositoryFactory.Create())
            {
                try
                {
                    var awsAsyncResult = new JsonObject(asyncState).GetObject<AwsEc2VmOperationAsyncResult>();
                    var v = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    AwsClient.SetCreds(Connection.AwsAccessKeyId, Connection.AwsSecretAccessKey, Connection.RegionName);

                    var returnVal = GetOpResult(awsAsyncResult, context, v, AwsClient);
                    return returnVal;
                }
                catch (Exception ex)
                {
                    string s = ex.Message;
                    string s1 = ex.ToString();

                    return UpdateVmConfigAndGetErrorResult(context, s, s1);
                }
            }
        }

        private static OperationResult GetOpResult(AwsEc2VmOperationAsyncResult awsAsyncResult, IVConnectOpsProviderRepository context, IVMConfigData v, VConnectAwsClient awsClient)
        {
            // Uses the id carried in the async state, not the record's UniqueId, so every poll
            // targets the instance the delete was sent for.
            var vmInstance = awsClient.GetVirtualMachineById(awsAsyncResult.ResourceId);
            // Only Terminated, or an instance AWS no longer returns, completes the delete. Every other
            // state, including shutting-down, keeps waiting with the same async state, so each poll
            // queries the same instance id.
            if (vmInstance == null || vmInstance.State.Name == InstanceStateName.Terminated)
            {
                // The cast requires the repository to be a VConnectDataContext. The success call
                // log is added before the record is marked deleted.
                var logsRepo = new CallLogsRepository((VConnectDataContext)context);
                var log = new CallLogIn()
                {
                    TrackingId = Guid.NewGuid().ToString(),
                    SubscriptionId = v.SubscriptionId,
                    CallingUserId = v.UpdatedByUser,
                    CallingMethodName = $"{v.VMName}-VMDeletion",
                    TargetResourceName = v.VMName,
                    IsError = false,
                    Message = "Operation completed successfully",
                    Timestamp = DateTime.Now,
                };
                logsRepo.AddCallLogData(log);

                return MarkVmAsDeletedAndCallPostDelete($"Successfully deleted VM. VM Name: {v.VMName}. | Instance Id: {v.UniqueId}", v, context);
            }

            // We are still waiting...
            return SelbeLix.Operations.Common.OperationResult.GetWaitForAsyc("Pending", awsAsyncResult, 1);
        }

        #endregion
    }
}
