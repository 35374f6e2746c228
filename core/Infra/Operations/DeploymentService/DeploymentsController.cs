/*
 * Serves the deployment list and operation views, plus the pause, cancel and retry actions, on top
 * of SqlOperationsRepository. Each repository call opens and disposes its own database session, so
 * Pause and Cancel save the deployment and each operation as separate writes. A failure partway
 * through leaves the earlier writes stored. Retry is handed to the repository, which checks the
 * state and saves the deployment and its re-armed operations in one save.
 */
namespace SelbeLix.Infra.Operations.DeploymentService
{
    using SelbeLix.Infra.Common;
    using SelbeLix.Infra.Operations.Common;
    using SelbeLix.Infra.Operations.Common.DomainModel;
    using SelbeLix.Infra.Operations.Persistence.Sql;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.DataContracts;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DeploymentsController
    {
        /// <summary>
        /// Every query and write goes through this repository; the controller keeps no state
        /// between calls.
        /// </summary>
        private readonly SqlOperationsRepository _operationsRepo;
        public DeploymentsController(SqlOperationsRepository operationsRepo)
        {
            this._operationsRepo = operationsRepo;
        }

        public IEnumerable<DeploymentInfoOut> GetDeployments()
        {
            // Only deployments created in the last 30 days (UTC) are listed.
            DateTime from = DateTime.UtcNow.Subtract(TimeSpan.FromDays(30));
            // The repository also orders by newest id and takes at most 50, so even inside the 30
            // days no more than 50 deployments are listed.
            var deployments = this._operationsRepo.GetDeployments(d => d.CreatedOn >= from);

            List<DeploymentInfoOut> infos = new List<DeploymentInfoOut>();
            foreach (var dep in deployments)
            {
                // DisplayName repeats DeploymentName, and Status is sent as the enum's name text.
                DeploymentInfoOut di = new DeploymentInfoOut()
                {
                    Name = dep.DeploymentName,
                    DisplayName = dep.DeploymentName,
                    DeploymentId = dep.DeploymentId,
                    ResourceId = dep.ResourceId,
                    ResourceName = dep.ResourceName,
                    ResourceType = dep.ResourceType,
                    StartTime = dep.StartTime.AdjustDateTimeForUI(),
                    CompletedTime = dep.CompletedTime.AdjustDateTimeForUI(),
                    Status = dep.Status.ToString(),
                    CreatedOn = dep.CreatedOn,
                    Message = dep.Message,
                    Exception = dep.Exception,
                    AgentId = dep.AssignedAgentId
                };
                infos.Add(di);
            }

            return infos;
        }

        public List<OperationInfoOut> GetOperations(int deploymentId)
        {
            List<OperationInfoOut> ops = new List<OperationInfoOut>();

            // The repository query has no cap; ToList runs its iterator to the end so its session
            // is disposed before mapping starts.
            var details = this._operationsRepo.GetOperations(v => v.DeploymentId == deploymentId).ToList();
            foreach (var detail in details)
            {
                // OperationLabel is shown when it is set; otherwise OperationName is used.
                OperationInfoOut info = new OperationInfoOut()
                {   
                    DeploymentId = detail.DeploymentId,
                    OperationId = detail.OperationId,
                    OperationName = detail.OperationLabel ?? detail.OperationName,
                    StartTime = detail.StartTime.AdjustDateTimeForUI(),
                    CompletedTime = detail.CompletedTime.AdjustDateTimeForUI(),
                    PercentComplete = detail.PercentComplete,
                    ResultStatus = detail.ResultStatus.ToString(),
                    ResultMessage = detail.ResultMessage,
                    ResultException = detail.ResultException,
                    RetryCount = detail.RetryCount,
                    ExecutionStatus = detail.ExecutionStatus.ToString()
                };
                    
                ops.Add(info);
            }

            // Sorted by operation id, then completion time.
            var opsResult= ops.OrderBy(o => o.OperationId).ThenBy(p => p.CompletedTime).ToList();

            return opsResult;
        }

        public void RetryDeployment(long id)
        {
            // The repository throws ApplicationException when the id is missing or the deployment
            // is Queued, Started, NotStarted or Executing. Otherwise it marks the deployment
            // Retrying and resets the Faulted, Rollback, Cancelled and Skipped operations to
            // Retrying with RetryCount 0.
            this._operationsRepo.RetryDeployment(id);
        }

        public void PauseDeployment(int id)
        {
            var d = this._operationsRepo.GetDeployment(id);
            if(d == null)
            {
                var message = string.Format("Couldn't find Deployment with id {0}. Please contact Administrator.", id);
                throw new ApplicationException(message);
            }
            // The deployment is marked Paused before its operations are updated; every operation
            // is written back whether or not it changed.
            d.Status = OperationExecutionStatus.Paused;
            // Once a deployment has left NotStarted, Update changes only status, message,
            // exception, input and time fields. When the record carries a RowVersion, the save is
            // compared against that version.
            this._operationsRepo.Update(d);
            
            // The read session behind this iterator stays open for the whole loop, while each
            // Update below opens a separate session.
            var ops = this._operationsRepo.GetDeploymentOperations(id);

            foreach (var op in ops)
            {
                // Only Running operations are paused; queued ones keep their status.
                if(op.ExecutionStatus == OperationExecutionStatus.Running)
                {
                    // if op is running, it will pause when it next ends up up sending is heart beat from reposervice
                    op.ExecutionStatus = OperationExecutionStatus.Paused;
                }

                // Update copies all status, result and retry fields from the record, then stores
                // the newly saved RowVersion back on it.
                this._operationsRepo.Update(op);
            }
        }

        public void CancelDeployment(int id)
        {
            var d = this._operationsRepo.GetDeployment(id);
                
            if(d == null)
            {
                var message = string.Format("Couldn't find Deployment with id {0}. Please contact Administrator.", id);
                throw new ApplicationException(message);
            }

            // The deployment status change is saved only after all operations are updated.
            d.Status = OperationExecutionStatus.Canceled;
            var ops = this._operationsRepo.GetDeploymentOperations(id);
            
            foreach (var op in ops)
            {
                // Only operations that are InProgress or Queued are canceled; Running and finished
                // ones keep their status.
                if (op.ExecutionStatus == OperationExecutionStatus.InProgress ||
                    op.ExecutionStatus == OperationExecutionStatus.Queued)
                {
                    op.ExecutionStatus = OperationExecutionStatus.Canceled;
                }
                this._operationsRepo.Update(op);
            }
            // Because the deployment is written last, a throw from any operation update leaves the
            // deployment with its old status.
            this._operationsRepo.Update(d);
        }
    }
}
