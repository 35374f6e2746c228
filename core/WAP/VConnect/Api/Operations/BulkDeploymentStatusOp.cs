/*
 * Tracks a set of linked deployments as one asynchronous operation. Execute turns the ids in
 * LinkedDeploymentIds into a list of status entries and returns it, serialized, as async state.
 * Each later GetAsyncResult call deserializes that state, refreshes the statuses from the
 * Deployments table, and either returns the updated state with a progress percentage to keep
 * waiting or reports success. LinkedDeploymentIds must be assigned before Execute runs, since
 * Execute reads it without a null check.
 */
using SelbeLix.Operations.Common;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.DataContracts.Enums;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Operations
{
    public class BulkDeploymentStatusOp : CommonOperationBase
    {
        List<long> linkedDeploymentIds;
        #region Constructor and Publci functions
        public BulkDeploymentStatusOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public List<long> LinkedDeploymentIds
        {
            get { return linkedDeploymentIds; }
            set { linkedDeploymentIds = value; }
        }
        #endregion

        #region Override Functions
        public override OperationResult Execute()
        {
            BulkDeploymentOpAsyncData linkedDeploymentInfo = new BulkDeploymentOpAsyncData();
            // Each id becomes one entry in the state that later polls update.
            LinkedDeploymentIds.ForEach(di => linkedDeploymentInfo.LinkedDeploymentInfos.Add(new DeploymentStatusInfo(di)));

            // Progress starts at 0 because no deployment status has been read from the database
            // yet.
            return OperationResult.GetWaitForAsyc("Waiting for all the operations to complete", new JsonObject(linkedDeploymentInfo).ToString(), 0);
        }
        /// <summary>
        /// Async state is of typw BulkDeploymentOpAsyncData
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            // The state is the JSON written by Execute or by an earlier wait result, so statuses
            // from the previous poll come back with it.
            var linkedDeploymentInfo = JsonConvert.DeserializeObject<BulkDeploymentOpAsyncData>(asyncState);

            if (linkedDeploymentInfo == null || !linkedDeploymentInfo.LinkedDeploymentInfos.Any())
                return OperationResult.GetCompletedWithError("Linked operations returned no results");

            using (VConnectDataContext ctx = (VConnectDataContext)RepositoryFactory.Create())
            {
                foreach (var ldi in linkedDeploymentInfo.LinkedDeploymentInfos)
                {
                    // An entry already marked Error keeps that status and is never read again; for
                    // the others, Single needs exactly one matching Deployments row and throws if
                    // there are none or several.
                    if (ldi.Status != DeploymentStatus.Error)
                        ldi.Status = ctx.Deployments.Single(c => c.DeploymentId == ldi.DeploymentId).Status; 
                }
            }

            // The first entry still in a pending status ends the loop with a wait result that
            // carries the refreshed state to the next poll; success is returned only when no entry
            // is pending.
            foreach (var ldi in linkedDeploymentInfo.LinkedDeploymentInfos)
            {
                int pendingdeployments = linkedDeploymentInfo.LinkedDeploymentInfos.Count(c => c.Status == DeploymentStatus.New || c.Status == DeploymentStatus.DataCollecting || c.Status == DeploymentStatus.InProgress || c.Status == DeploymentStatus.DataCollected || c.Status == DeploymentStatus.InProgress_Accepted || c.Status == DeploymentStatus.Completed_Accepted);
                if (ldi.Status == DeploymentStatus.New || ldi.Status == DeploymentStatus.DataCollecting || ldi.Status == DeploymentStatus.InProgress || ldi.Status == DeploymentStatus.DataCollected || ldi.Status == DeploymentStatus.InProgress_Accepted || ldi.Status == DeploymentStatus.Completed_Accepted)
                    return OperationResult.GetWaitForAsyc(String.Format("Waiting for {0} deployments for the Linkedoperations {1} to complete", pendingdeployments, linkedDeploymentInfo.LinkedDeploymentInfos), new JsonObject(linkedDeploymentInfo).ToString(), PercentComplete(linkedDeploymentInfo));
            }

            return OperationResult.GetSuccessWithResult("All Linkedoperations have completed");
        }
        double PercentComplete(BulkDeploymentOpAsyncData linkedDeploymentInfo)
        {
            // Counts the entries in a finished status, multiplies by 100 and divides by the entry
            // count in integer arithmetic, so 3 finished out of 7 gives 300 / 7 = 42.
            return Convert.ToInt64(linkedDeploymentInfo.LinkedDeploymentInfos.Count(c => c.Status == DeploymentStatus.Error || c.Status == DeploymentStatus.Error_cancelInProgress ||  c.Status == DeploymentStatus.Completed || c.Status == DeploymentStatus.Completed_Accepted || c.Status == DeploymentStatus.Cancelled || c.Status == DeploymentStatus.FailedToSCInCompleted || c.Status == DeploymentStatus.FailedSCInSucceeded) * 100 / linkedDeploymentInfo.LinkedDeploymentInfos.Count);
        }
        #endregion
    }
}
