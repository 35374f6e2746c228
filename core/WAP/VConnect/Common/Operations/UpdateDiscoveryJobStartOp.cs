/*
 * Marks a discovery job as started: loads it by DiscoveryJobId, sets its start time and message,
 * and saves it through a repository created per call.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class UpdateDiscoveryJobStartOp : VConnectOperation
    {
        public UpdateDiscoveryJobStartOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public long DiscoveryJobId { get; set; }

        public string OpDescription
        {
            get { return "Update vCloud Discovery Job Start: " + DiscoveryJobId; }
        }

        public override OperationResult Execute()
        {
            // The using block disposes the repository when the method returns, so each run holds
            // it only for this one load and save.
            using (IVConnectOpsProviderRepository repository = RepositoryFactory.Create())
            {
                var job = repository.GetDiscoveryJob(DiscoveryJobId);
                job.StartDate = DateTime.UtcNow;
                job.Messages = "...";

                repository.UpdateDiscoveryJob(job);

                return OperationResult.GetSuccess("Updated Discovery Job Start Date", null);
            }
        }

        /// <summary>
        /// Only Execute is supported; asking for an async result throws.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException();
        }
    }
}
