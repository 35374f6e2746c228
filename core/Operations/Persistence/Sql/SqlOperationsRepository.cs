namespace SelbeLix.Operations.Persistence.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using System.Linq.Expressions;
    using System.Data.Entity.Core;
    using System.Data.Entity.Infrastructure;
    using Microsoft.WindowsAzure.Management.Models;
    using Operations.Common;

    /// <summary>
    /// Operations repository implementation that uses SQL database.
    /// </summary>
    public class SqlOperationsRepository : IOperationsRepository
    {
        private readonly IOperationsDBContextFactory _factory;

        public SqlOperationsRepository(IOperationsDBContextFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Adds the data of given operation to the operations repository.
        /// </summary>
        /// <param name="operationData"></param>
        public OperationInfo Add(IOperationData operationData)
        {
            using (var context = _factory.Create())
            {
                // Ids are supplied by the caller. A clash with a stored operation throws before
                // anything is added.
                if (context.Operations.Count(op => op.OperationId == operationData.OperationId) > 0)
                {
                    throw new Exception("Operation with the same OperationId already exists: " +
                        operationData.OperationId);
                }

                var opData = context.Operations.Add(operationData.ToOperationData());
                context.SaveChanges();
                return opData.ToOperationInfo();
            }
        }

        /// <summary>
        /// Queue all the operations of a deployment for execution, and updates status of Deployment to Active.
        /// All the operations will be put in State External Execution Status.
        /// </summary>
        /// <param deploymentId="deploymentId"></param>
        /// <param operations="operations (must be in given order)"></param>
        public IDeploymentData QueueDeploymentOperationsForExecution(long deploymentId, IEnumerable<IOperationData> operations)
        {
            using (var context = _factory.Create())
            {
                if (operations != null && operations.Any())
                {
                    // The new operations and the status change to Active are saved in one
                    // SaveChanges, so they are stored together. An empty or null list still
                    // activates the deployment.
                    context.Operations.AddRange(AppendOperationsForExecution(operations, context));
                }

                // Update deployment status information.
                DeploymentData deploymentData = context.Deployments.Single(d => d.DeploymentId == deploymentId);
                deploymentData.Status = DeploymentStatus.Queued;
                context.SaveChanges();

                return deploymentData;
            }
        }

        /// <summary>
        /// Adds the data of given operations to the operations repository.
        /// </summary>
        /// <param name="operations"></param>
        public void AddOperations(IEnumerable<IOperationData> operations)
        {
            using (var context = _factory.Create())
            {
                foreach (var operationData in operations)
                {
                    // The check runs against the database for each item. Nothing is saved until
                    // every item has passed, so a clash leaves the batch unsaved.
                    if (context.Operations.Count(op => op.OperationId == operationData.OperationId) > 0)
                    {
                        throw new Exception("Operation with the same OperationId already exists: " +
                            operationData.OperationId);
                    }

                    context.Operations.Add(operationData.ToOperationData());
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Updates the data of given operation.
        /// </summary>
        /// <param name="operationData"></param>
        public void Update(IOperationData operationData)
        {
            using (var context = _factory.Create())
            {
                // Single throws if the operation is missing. Only the fields listed below are
                // copied; the deployment and the order stay as stored.
                OperationData opData = context.Operations.Single(op => op.OperationId == operationData.OperationId);

                // Update the mutable operation properties    
                if (operationData.RowVersion != null)
                {
                    opData.RowVersion = operationData.RowVersion;
                    context.Entry(opData).Property("RowVersion").OriginalValue = operationData.RowVersion;
                }
                opData.AssignedAgentId = operationData.AssignedAgentId;
                opData.AsyncState = operationData.AsyncState;
                opData.StartTime = operationData.StartTime;
                opData.CompletedTime = operationData.CompletedTime;
                opData.ExecutionStatus = operationData.ExecutionStatus;
                opData.InputParameters = operationData.InputParameters;
                opData.PercentComplete = operationData.PercentComplete;
                opData.ResultException = operationData.ResultException;
                opData.ResultMessage = operationData.ResultMessage;
                opData.ResultData = operationData.ResultData;
                opData.ResultStatus = operationData.ResultStatus;
                opData.ResultTimestamp = operationData.ResultTimestamp;
                opData.RetryCount = operationData.RetryCount;
                opData.MaxRetryAttempts = operationData.MaxRetryAttempts;
                opData.HostOutput = operationData.HostOutput;

                context.SaveChanges();
                operationData.RowVersion = opData.RowVersion;
            }
        }

        /// <summary>
        /// Adds the info about a deployment to the database.
        /// </summary>
        /// <param name="deploymentInfo"></param>
        public DeploymentInfo Add(IDeploymentData deploymentInfo)
        {
            using (var context = _factory.Create())
            {
                if (context.Deployments.Count(op => op.DeploymentId == deploymentInfo.DeploymentId) > 0)
                {
                    throw new Exception("Deployment with the same Id already exists: " +
                        deploymentInfo.DeploymentId);
                }

                var deploymentData = context.Deployments.Add(deploymentInfo.ToDeploymentData());
                context.SaveChanges();
                return deploymentData.ToDeploymentInfo();
            }
        }

        /// <summary>
        /// Adds the Call log to call log table
        /// </summary>
        /// <param name="data">Deployment data</param>
        /// <param name="message">Message from underlying resource provider</param>
        public void AddCallLogData(IDeploymentData data, string message)
        {
            // The caller's data is copied into a DeploymentData before it is handed to the
            // context.
            DeploymentData deploymentData = new DeploymentData(data);

            using (var context = _factory.Create())
            {
                context.AddCallLogData(deploymentData, message);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Updates the info about a deployment in the database.
        /// The name, resourceId, template, owner info etc. cannot be changed.
        /// </summary>
        /// <param name="deploymentData"></param>
        public void Update(IDeploymentData deploymentData)
        {
            using (var context = _factory.Create())
            {
                DeploymentData dbDeploymentData = context.Deployments.Single(op => op.DeploymentId == deploymentData.DeploymentId);

                // Identity fields such as name, resource, template and owner can change only while
                // the deployment is NotStarted. After that only status, messages, times and inputs
                // are written.
                if(dbDeploymentData.Status == DeploymentStatus.Created)
                {
                    dbDeploymentData.DeploymentName = deploymentData.DeploymentName;
                    dbDeploymentData.ResourceId = deploymentData.ResourceId;
                    dbDeploymentData.ResourceName = deploymentData.ResourceName;
                    dbDeploymentData.ResourceType = deploymentData.ResourceType;
                    dbDeploymentData.OperationTemplateJson = deploymentData.OperationTemplateJson;
                    dbDeploymentData.InputParameters = deploymentData.InputParameters;
                    dbDeploymentData.OwnerEmailId = deploymentData.OwnerEmailId;
                    dbDeploymentData.OwnerId = deploymentData.OwnerId;
                    dbDeploymentData.CreatedOn = deploymentData.CreatedOn;
                }

                dbDeploymentData.Status = deploymentData.Status;
                dbDeploymentData.Message = deploymentData.Message;
                dbDeploymentData.Exception = deploymentData.Exception;
                // InputParameters is written in every state, not only NotStarted.
                dbDeploymentData.InputParameters = deploymentData.InputParameters;
                dbDeploymentData.StartTime = deploymentData.StartTime;
                dbDeploymentData.CompletedTime = deploymentData.CompletedTime;
                // As with operations, RowVersion is replaced only when the caller supplies one.
                if(deploymentData.RowVersion != null)
                {
                    dbDeploymentData.RowVersion = deploymentData.RowVersion;
                    context.Entry(dbDeploymentData).Property("RowVersion").OriginalValue = deploymentData.RowVersion;
                }
                context.SaveChanges();
                deploymentData.RowVersion = dbDeploymentData.RowVersion;
            }
        }

        /// <summary>
        /// Updates the info about a deploymentRequest in the backend table.
        /// The Id cannot be changed.
        /// </summary>
        /// <param name="deploymentRequestData"></param>
        public void UpdateDeploymentRequest(IDeploymentRequestData deploymentRequestData)
        {
            using (var context = _factory.Create())
            {
                // Every field except Id is overwritten with the caller's values, including the
                // creation fields.
                DeploymentRequestData dbDeploymentRequestData = context.DeploymentRequests.Single(
                    dr => dr.Id == deploymentRequestData.Id);

                dbDeploymentRequestData.Name = deploymentRequestData.Name;
                dbDeploymentRequestData.ResourceGroupId = deploymentRequestData.ResourceGroupId;
                dbDeploymentRequestData.DeploymentTemplateJson = deploymentRequestData.DeploymentTemplateJson;
                dbDeploymentRequestData.CreatedBy = deploymentRequestData.CreatedBy;
                dbDeploymentRequestData.CreatedDateTime = deploymentRequestData.CreatedDateTime;
                dbDeploymentRequestData.Status = deploymentRequestData.Status;
                dbDeploymentRequestData.Message = deploymentRequestData.Message;
                dbDeploymentRequestData.UpdatedDateTime = deploymentRequestData.UpdatedDateTime;

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Updates the status and message in deploymentRequest in the backend table.
        /// </summary>
        /// <param name="deploymentRequestData"></param>
        public void UpdateDeploymentRequestStatus(IDeploymentRequestData deploymentRequestData)
        {
            using (var context = _factory.Create())
            {
                DeploymentRequestData dbDeploymentRequestData = context.DeploymentRequests.Single(
                    dr => dr.Id == deploymentRequestData.Id);

                // Only status, message and update time are written. The other fields keep their
                // stored values.
                dbDeploymentRequestData.Status = deploymentRequestData.Status;
                dbDeploymentRequestData.Message = deploymentRequestData.Message;
                dbDeploymentRequestData.UpdatedDateTime = deploymentRequestData.UpdatedDateTime;

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Gets the info of a deployment.
        /// </summary>
        /// <param name="deploymentId"></param>
        public DeploymentInfo GetDeployment(long deploymentId)
        {
            using (var context = _factory.Create())
            {
                // Single throws if the deployment does not exist.
                return context.Deployments.Single(d => d.DeploymentId == deploymentId).ToDeploymentInfo();
            }
        }

        /// <summary>
        /// Gets the operations for a deployment.
        /// </summary>
        /// <param name="deploymentId"></param>
        public IEnumerable<OperationInfo> GetDeploymentOperations(long deploymentId)
        {
            using (var context = _factory.Create())
            {
                // This method is an iterator. The query runs and the context stays open only while
                // the caller enumerates. Disposing the enumerator closes the context.
                var operations = context.Operations.Where(d => d.DeploymentId == deploymentId);
                foreach (var operation in operations)
                {
                    yield return operation.ToOperationInfo();
                }
            }
        }

        /// <summary>
        /// Gets the data of a operation.
        /// </summary>
        /// <param operationId="operationId"></param>
        /// <returns></returns>
        public OperationInfo GetOperation(long operationId)
        {
            using (var context = _factory.Create())
            {
                return context.Operations.Single(d => d.OperationId == operationId).ToOperationInfo();
            }
        }

        /// <summary>
        /// Gets the data of a operation.
        /// </summary>
        public OperationInfo GetParentOperation(long operationId)
        {
            using (var context = _factory.Create())
            {
                var opData = context.Operations.Single(d => d.OperationId == operationId);
                var operationInfo = opData.ToOperationInfo();
                // ChildOperations is read while the context is still open, so the children are
                // converted before it is disposed.
                if (opData.ChildOperations != null && opData.ChildOperations.Count() > 0)
                {
                    operationInfo.ChildOperations =
                        opData.ChildOperations.Select(childOp => childOp.ToOperationInfo()).ToList();
                }

                return operationInfo;
            }
        }

        /// <summary>
        /// Gets all deployments that satisfy the given search filter.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DeploymentInfo> GetDeployments(Expression<Func<IDeploymentData, bool>> filter)
        {
            using (var context = _factory.Create())
            {
                // The filter is applied as an expression, so it must translate to SQL. Results
                // stream while the context is open, just as in GetDeploymentOperations.
                var deployments = context.Deployments.Where<IDeploymentData>(filter);
                foreach (var deployment in deployments)
                {
                    yield return deployment.ToDeploymentInfo();
                }
            }
        }

        /// <summary>
        /// Gets all deployments that satisfy the given search filter
        /// </summary>
        /// <returns></returns>
        public QueryResult<IDeploymentData> GetDeploymentsWithSortAndFilter(
            Expression<Func<IDeploymentData, bool>> filter, string sortProperty, int? skip, int? take)
        {
            var queryResult = new QueryResult<IDeploymentData>();

            using (var context = _factory.Create())
            {
                var query = context.Deployments as IQueryable<IDeploymentData>;
                // totalCount covers every deployment and ignores the filter. filteredTotalCount
                // below counts what matches before paging.
                queryResult.totalCount = query.Count();

                // System.Linq.Dynamic parses sortProperty at run time. It must name a deployment
                // property, optionally followed by "desc"; otherwise the call throws.
                query = query.Where(filter).OrderBy(sortProperty);
                queryResult.filteredTotalCount = query.Count();

                // Without paging values the first page is returned: skip 0, take 25. For example,
                // skip 50 with no take gives rows 51 to 75 of the sorted result.
                query = query.Skip(skip ?? 0).Take(take ?? 25);

                queryResult.items = query.ToList<IDeploymentData>();
            }

            return queryResult;
        }

        /// <summary>
        /// Gets all deployments that satisfy the given search filter
        /// </summary>
        /// <returns></returns>
        public QueryResult<IDeploymentData> GetAllDeploymentsWithSortAndFilter(Expression<Func<IDeploymentData, bool>> filter)
        {
            var queryResult = new QueryResult<IDeploymentData>();

            using (var context = _factory.Create())
            {
                var query = context.Deployments as IQueryable<IDeploymentData>;
                // Same counts as the paged variant, but all matching rows are returned, with no
                // sort and no limit.
                queryResult.totalCount = query.Count();

                query = query.Where(filter);
                queryResult.filteredTotalCount = query.Count();

                queryResult.items = query.ToList<IDeploymentData>();
            }

            return queryResult;
        }

        /// <summary>
        /// Purges deployment history older than the given number of retentionPeriod (in days)
        /// </summary>
        /// <param name="retentionPeriod"></param>
        public void PurgeDeployments(long retentionPeriod)
        {
            using (var context = _factory.Create())
            {
                // A retention period of zero keeps all history and touches nothing.
                if (retentionPeriod == 0)
                {
                    // No purging
                    return;
                }
                // Everything created on or before this instant is removed. For example, a
                // retention period of 30 run at noon deletes deployments created up to noon thirty
                // days earlier.
                DateTime fromDate = DateTime.UtcNow.AddDays(-retentionPeriod);

                var deploymentsQuery = context.Deployments.Where(d => d.CreatedOn <= fromDate);
                // Requests are selected through their deployment's creation date, so they share
                // the same cutoff as the deployments they belong to.
                var deploymentRequestsQuery = context.DeploymentRequests.Where(dr => dr.Deployment.CreatedOn <= fromDate);

                // Both removals are written in the single SaveChanges below, so the requests and
                // their deployments are purged together.
                context.DeploymentRequests.RemoveRange(deploymentRequestsQuery);
                context.Deployments.RemoveRange(deploymentsQuery);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Purges Calllog data older than the given number of days (from now).
        /// </summary>
        /// <param name="retentionPeriod">Period (in days) to retain the data.</param>
        public void PurgeCallLogs(long retentionPeriod)
        {
            using (var context = _factory.Create())
            {
                // Zero again means keep all call logs.
                if (retentionPeriod == 0)
                {
                    // No purging
                    return;
                }
                var fromDate = DateTime.UtcNow.AddDays(-retentionPeriod);
                context.PurgeCallLogs(fromDate);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Gets all Operations that satisfy the given search filter.
        /// </summary>
        /// <param name="filter"></param>
        public IEnumerable<OperationInfo> GetOperations(Expression<Func<IOperationData, bool>> filter)
        {
            using (var context = _factory.Create())
            {
                var operations = context.Operations.Where<IOperationData>(filter);
                foreach (var op in operations)
                {
                    yield return op.ToOperationInfo();
                }
            }
        }

        /// <summary>
        /// Gets the total number of Deployments that satisfy the given search filter.
        /// </summary>
        /// <returns></returns>
        public int GetDeploymentsCount(Expression<Func<IDeploymentData, bool>> filter)
        {
            using (var context = _factory.Create())
            {
                return context.Deployments.Count(filter);
            }
        }

        /// <summary>
        /// Gets the total number of operation data that satisfy the given search filter.
        /// </summary>
        /// <returns></returns>
        public int GetOperationsCount(Expression<Func<IOperationData, bool>> filter)
        {
            using (var context = _factory.Create())
            {
                return context.Operations.Count(filter);
            }
        }

        /// <summary>
        /// Gets the deployment request
        /// </summary>
        /// <returns></returns>
        public IDeploymentRequestData GetDeploymentRequest(long deploymentRequestId)
        {
            using (var context = _factory.Create())
            {
                // Unlike the other lookups, which use Single and throw, this returns null when the
                // id is not found.
                return context.DeploymentRequests.FirstOrDefault(drd => drd.Id == deploymentRequestId);
            }
        }

        /// <summary>
        /// Fetch the next deployment pending execution, and assign it to the given
        /// agent.
        /// Returns null if no pending deployments are found.
        /// </summary>
        public DeploymentInfo FetchDeploymentForExecution(string agentId)
        {
            using (var context = _factory.Create())
            {
                // Loads every deployment still in NotStarted. The status is compared through its
                // string column so the filter can run in SQL. Candidates are claimed one at a time
                // in the loop below.
                var candidates = context.Deployments.Where(
                    d => d.StatusString == DeploymentStatus.Created.ToString()).ToList();
                foreach (var deployment in candidates)
                {
                    // Each claim sets the agent and moves the status to Assigned, then saves at
                    // once. If the save raises UpdateException or a concurrency conflict, the loop moves on to the next
                    // candidate. It does not give up after that one failure.
                    try
                    {
                        deployment.AssignedAgentId = agentId;
                        deployment.Status = DeploymentStatus.Assigned;
                        context.SaveChanges();
                        return deployment.ToDeploymentInfo();
                    }
                    catch (DbUpdateConcurrencyException ex)
                    {
                        // Another agent has been faster in updating this deployment, so pass it.
                        foreach (var entry in ex.Entries)
                        {
                            entry.State = System.Data.Entity.EntityState.Detached;
                        }
                    }
                    catch (UpdateException)
                    {
                        // Another agent has been faster in updating this deployment, so pass it.
                    }
                }

                // Reached when no deployment was NotStarted, or when every claim attempt failed.
                return null;
            }
        }

        /// <summary>
        /// Fetch the next operation belonging to the given deployment to
        /// a executing state, and assigned to the given agent.
        /// Returns null if no pending operations are found.
        /// </summary>
        public OperationInfo FetchNextOperationToExecute(string agentId, long deploymentId)
        {
            using (var context = _factory.Create())
            {
                // Picks the pending operation with the lowest Order for this deployment. Only
                // ExternalExecution rows count as pending, so operations already taken or finished
                // are never returned twice.
                var waiting = context.Operations.Where(
                    o => o.DeploymentId == deploymentId &&
                        o.ExecutionStatus == OperationExecutionStatus.Queued).OrderBy(d => d.Order).FirstOrDefault();

                // no more operations for execution exist
                if (waiting == null)
                {
                    return null;
                }

                // Moving the operation to LocalExecution is what takes it off the pending set for
                // other agents.
                try
                {
                    // The UpdateException is rethrown here rather than skipped, so the caller
                    // decides whether to fetch again.
                    waiting.AssignedAgentId = agentId;
                    waiting.ExecutionStatus = OperationExecutionStatus.Assigned;
                    waiting.StartTime = DateTime.UtcNow;
                    // A fresh claim always starts at attempt 1. RetryDeployment and
                    // ForceRetryOperation reset this to 0 instead.
                    waiting.RetryCount = 1;
                    context.SaveChanges();
                    return waiting.ToOperationInfo();
                }
                catch (UpdateException)
                {
                    // Another agent has been faster in executing this operation,
                    // rethrow to reset and try again.
                    throw;
                }
            }
        }

        /// <summary>
        /// Retries a failed deployment.
        /// </summary>
        /// <param name="id">deployment id</param>
        public void RetryDeployment(long id)
        {
            using (var context = _factory.Create())
            {
                // Find looks the deployment up by its key. It returns null rather than throwing,
                // which is why there is an explicit check below.
                var deployment = context.Deployments.Find(id);
                if (deployment == null)
                {
                    throw new ApplicationException(string.Format(
                        "Couldn't find Deployment with id {0}. Please contact Administrator.", id));
                }
                var dStatus = deployment.Status;
                // A retry is refused while the deployment is queued, running or waiting. Only
                // deployments in other states, such as failed ones, get past this check.
                if ((dStatus == DeploymentStatus.Queued) ||
                    (dStatus == DeploymentStatus.Assigned) ||
                    (dStatus == DeploymentStatus.Created) ||
                    (dStatus == DeploymentStatus.Paused) ||
                    (dStatus == DeploymentStatus.Running))
                {
                    throw new ApplicationException(string.Format(
                        "Deployment with id {0} is currently in {1} state and cannot be retried. Please try again later.",
                        id, dStatus.ToString()));
                }
                deployment.Status = DeploymentStatus.Retry;

                foreach (var op in deployment.Operations)
                {
                    // Only operations that ended badly are reset. Succeeded operations keep their
                    // state, so they are not run again.
                    if (op.ExecutionStatus == OperationExecutionStatus.Error ||
                        op.ExecutionStatus == OperationExecutionStatus.CanceledByTimeout)
                    {
                        op.ExecutionStatus = OperationExecutionStatus.Retry;
                        // RetryCount restarts at 0 so the operation gets its full allowance of
                        // attempts on the retry.
                        op.RetryCount = 0;
                    }
                }
                context.SaveChanges();
            }
        }
        
        /// <summary>
        /// Retries operations in a failed deployment after resetting the status
        /// of one or more failed operations. 
        /// </summary>
        /// <param name="deploymentId">deployment id</param>
        /// <param name="operationId">operation number</param>
        public void ForceRetryOperation(long deploymentId, long operationId, ForceRetryOpsType forceRetryOpsType)
        {
            using (var context = _factory.Create())
            {
                var deployment = context.Deployments.Find(deploymentId);
                OperationData fromOp = null;
                if (deployment == null)
                {
                    throw new ApplicationException(
                        String.Format("Couldn't find Deployment with id {0}. Please contact Administrator.", deploymentId));
                }
                // A forced retry is allowed only from Failed or PartiallyCompleted.
                if (deployment.Status != DeploymentStatus.Error && deployment.Status != DeploymentStatus.CanceledByTimeout)
                {

                    throw new ApplicationException(String.Format(
                        "Deployment is in {0} state and cannot be retried.", deployment.StatusString));
                }

                // Reset the deployment status to RetryRequested
                deployment.Status = DeploymentStatus.Retry;
                deployment.Message = "Deployment is reset by User. VM creation will be tried again.";
                //Set to start - means start from the first operation
                if (forceRetryOpsType == ForceRetryOpsType.AllSteps)
                {
                    // First throws if the deployment has no operations.
                    fromOp = deployment.Operations.First();
                }
                else
                {
                    // set the based on the operationId send by the user.
                    fromOp = deployment.Operations.First(op => op.OperationId == operationId);
                }

                //Reset the operations to retry
                foreach (var op in deployment.Operations)
                {
                    // The chosen operation, and its parent if it has one, are marked
                    // OperationRetryRequested and not ExternalExecution.
                    if (fromOp.OperationId == op.OperationId ||
                        (fromOp.ParentOperationId.HasValue && fromOp.ParentOperationId == op.OperationId))
                    {
                        op.ExecutionStatus = OperationExecutionStatus.Retry;
                        op.ResultMessage = "The operation is reset by user. It will be tried again.";
                        op.PercentComplete = 0;
                        op.StartTime = DateTime.UtcNow;
                        op.RetryCount = 0;

                        // The continue keeps the marked operations from being overwritten by the
                        // ExternalExecution reset below.
                        continue;
                    }

                    // if retry option is start -> reset all operations
                    // if retry option is From, then it should be operations after the selected failure line
                    if (forceRetryOpsType == ForceRetryOpsType.AllSteps ||
                        (forceRetryOpsType == ForceRetryOpsType.CurrentAndSubsequentSteps && op.Order > fromOp.Order))
                    {
                        // ExternalExecution is the state FetchNextOperationToExecute looks for, so
                        // these operations run again in Order.
                        op.ExecutionStatus = OperationExecutionStatus.Queued;
                        op.ResultMessage = null;
                        op.PercentComplete = 0;
                        op.StartTime = DateTime.UtcNow;
                        op.RetryCount = 0;
                    }
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Given the list of operations for a deployment batch, builds the operation records
        /// (including child operations) in external execution state and returns them.
        /// </summary>
        /// <param name="operationsData">IEnumerable of all the batch operations for deployment</param>
        /// <returns>Collection of the operations prepared for execution</returns>
        private ICollection<OperationData> AppendOperationsForExecution(IEnumerable<IOperationData> operationsData, IOperationsDBContext context)
        {
            List<OperationData> opsForExecution = new List<OperationData>();

            foreach (var operationData in operationsData)
            {
                // The duplicate check looks only at rows already stored. It runs for child
                // operations too, through the recursive call below.
                if (context.Operations.Any(op => op.OperationId == operationData.OperationId))
                {
                    throw new Exception("Operation with the same OperationId already exists: " +
                        operationData.OperationId);
                }

                OperationData od = new OperationData(operationData);
                // Every queued operation, child operations included, starts in ExternalExecution
                // so agents can pick it up.
                od.ExecutionStatus = OperationExecutionStatus.Queued;

                if (operationData.GetChildOperations() != null && operationData.GetChildOperations().Any())
                {
                    // Child operations are built recursively and attached to their parent instead
                    // of being returned in the flat list.
                    od.ChildOperations = AppendOperationsForExecution(operationData.GetChildOperations(), context);
                }

                opsForExecution.Add(od);
            }
            return opsForExecution;
        }
    }
}
