/*
 * Keeps deployments and their operations in memory, keyed by deployment id, for an agent that has
 * no external store. GetDeployment and both Add methods return copies made with DataMapper. The
 * operation queries return the stored OperationInfo objects themselves, so a caller that changes
 * them changes the repository. A deployment must be added before it is queued or updated, because
 * those methods look it up by indexer. Operations can be added under any id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Infra.Operations.Common.DomainModel;
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Infra.Operations.Common.OperationContracts;
using OperationInfo = SelbeLix.Infra.Operations.Common.DomainModel.OperationInfo;

namespace SelbeLix.Infra.Operations.Common.Invoker
{
    public class LocalAgentOperationsRepository : IOperationsRepository
    {
        /// <summary>
        /// Deployments keyed by DeploymentId; each value is the repository's own DeploymentInfo
        /// instance.
        /// </summary>
        public Dictionary<long, DeploymentInfo> Deployments = new Dictionary<long, DeploymentInfo>();
        /// <summary>
        /// Per-deployment operation lists, created lazily by GetOperations(long).
        /// </summary>
        public Dictionary<long, List<OperationInfo>> Operations = new Dictionary<long, List<OperationInfo>>();

        /// <summary>
        /// Creates and stores an empty list on first use. Any read for an unknown id, even a count,
        /// leaves an empty entry behind and yields zero items rather than throwing.
        /// </summary>
        internal List<OperationInfo> GetOperations(long deploymentId)
        {
            if (!Operations.ContainsKey(deploymentId))
            {
                Operations.Add(deploymentId, new List<OperationInfo>());
            }
            return Operations[deploymentId];
        }

        public OperationInfo Add(IOperationData operationInfo)
        {
            // The stored entry and the returned copy are separate objects, so later edits to the
            // returned value do not reach the repository.
            GetOperations(operationInfo.DeploymentId).Add(new OperationInfo(operationInfo));
            var copy = new OperationInfo();
            DataMapper.Map(operationInfo, copy);
            return copy;
        }

        public void AddOperations(IEnumerable<IOperationData> operations)
        {
            foreach (var operation in operations)
            {
                GetOperations(operation.DeploymentId).Add(new OperationInfo(operation));
            }
        }

        public IDeploymentData QueueDeploymentOperationsForExecution(long deploymentId, IEnumerable<IOperationData> operations)
        {
            // The indexer throws KeyNotFoundException if the deployment was never added.
            Deployments[deploymentId].Status = OperationExecutionStatus.Queued;
            // Each incoming operation is wrapped in a new OperationInfo with its status forced to
            // Queued, the status FetchNextOperationToExecute looks for.
            GetOperations(deploymentId).AddRange(operations.Select(o => new OperationInfo(o) { ExecutionStatus = OperationExecutionStatus.Queued }));
            // Returns the stored instance, not a copy.
            return Deployments[deploymentId];
        }

        public void Update(IOperationData operationInfo)
        {
            // Single throws if no operation in this deployment has the given OperationId, or if
            // more than one does.
            var op = GetOperations(operationInfo.DeploymentId).Single(o => o.OperationId == operationInfo.OperationId);
            DataMapper.Map(operationInfo, op);
        }

        public DeploymentInfo Add(IDeploymentData deploymentInfo)
        {
            var copy = new DeploymentInfo();
            // Dictionary.Add throws ArgumentException if the id is already present.
            Deployments.Add(deploymentInfo.DeploymentId, new DeploymentInfo(deploymentInfo));
            DataMapper.Map(deploymentInfo, copy);
            return copy;
        }

        public void Update(IDeploymentData deploymentInfo)
        {
            var deployment = Deployments[deploymentInfo.DeploymentId];
            DataMapper.Map(deploymentInfo, deployment);
        }

        public DeploymentInfo GetDeployment(long deploymentId)
        {
            var copy = new DeploymentInfo();
            DataMapper.Map(Deployments[deploymentId], copy);
            return copy;
        }

        public IEnumerable<OperationInfo> GetDeploymentOperations(long deploymentId)
        {
            // Hands out the live list, so operations added later show up to anyone holding it.
            return GetOperations(deploymentId);
        }

        public int GetDeploymentsCount(OperationExecutionStatus status)
        {
            return Deployments.Count(d => d.Value.Status == status);
        }

        public int GetOperationsCount(long deploymentId, Func<OperationInfo, bool> filter)
        {
            return GetOperations(deploymentId).Count(filter);
        }

        public IEnumerable<OperationInfo> GetOperations(long deploymentId, Func<OperationInfo, bool> filter)
        {
            // Where is deferred: the filter runs when the result is enumerated, against the list
            // as it is at that moment.
            return GetOperations(deploymentId).Where(filter);
        }

        public DeploymentInfo FetchDeploymentForExecution(string agentId)
        {
            // Every deployment still in Created is assigned to the calling agent in one pass; the
            // ToList snapshot lets statuses change while looping.
            var assignedDeployments = Deployments.Values.ToList().Where(d => d.Status == OperationExecutionStatus.Created).ToList();
            foreach (var d in assignedDeployments)
            {
                d.AssignedAgentId = agentId;
                d.Status = OperationExecutionStatus.Assigned;
            }

            DeploymentInfo deplymentInfo = null;

            return deplymentInfo;
        }

        public OperationInfo FetchNextOperationToExecute(string agentId, long deploymentId)
        {
            // Takes the Queued operation with the lowest Order. With Orders 3, 1 and 2 queued, the
            // one with Order 1 is picked.
            var operationInfo = GetOperations(deploymentId)
                .Where(o => o.DeploymentId == deploymentId && o.ExecutionStatus == OperationExecutionStatus.Queued)
                .OrderBy(d => d.Order).FirstOrDefault();
            if (operationInfo == null) return null;
            // The changes apply to the stored object, so this operation is no longer Queued and
            // will not be handed out again.
            operationInfo.AssignedAgentId = agentId;
            operationInfo.ExecutionStatus = OperationExecutionStatus.Running;
            operationInfo.StartTime = DateTime.UtcNow;
            operationInfo.RetryCount = 1;
            return operationInfo;
        }

        public void PurgeDeployments(long retentionPeriod)
        {
            if (retentionPeriod == 0) return;   // 0 means never purge

            // retentionPeriod counts days; a value of 30 gives a cutoff 30 days before the current
            // UTC time.
            var fromDate = DateTime.UtcNow.AddDays(-retentionPeriod);
            var deploymentIds = Deployments.Values.ToList().Where(d => d.CreatedOn <= fromDate);
        }

        public IEnumerable<DeploymentInfo> GetAgentActiveDeploymentInfos(string agentId)
        {
            // Active means Assigned, Queued, Running or Retry; Created, Completed and Error
            // deployments are left out.
            return Deployments.Values.Where(d => d.AssignedAgentId == agentId && (d.Status == OperationExecutionStatus.Assigned || d.Status == OperationExecutionStatus.Queued || d.Status == OperationExecutionStatus.Running || d.Status == OperationExecutionStatus.Retry));
        }

        public IEnumerable<DeploymentInfo> GetAgentDeploymentsWithStatus(string agentId, OperationExecutionStatus status)
        {
            return Deployments.Values.Where(d => d.AssignedAgentId == agentId && d.Status == status);
        }

        public int GetNotCompletedOperationsCount(string agentId, long deploymentId)
        {
            // Counts every status other than Completed, including Queued, Running and Error;
            // agentId takes no part in the count.
            return GetOperations(deploymentId).Count(o => o.ExecutionStatus != OperationExecutionStatus.Completed);
        }
    }
}
