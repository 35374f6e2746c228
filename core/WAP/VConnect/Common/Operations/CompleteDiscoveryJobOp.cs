/*
 * Marks a discovery job as completed by loading it, setting its completion time and message, and
 * saving it back through the repository, all in one synchronous step.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider.Pdu;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class CompleteDiscoveryJobOp : VConnectOperation
    {
        public CompleteDiscoveryJobOp(IVConnectOpsProviderRepositoryFactory repository,
            JsonParameters inputParameters) : base(repository,inputParameters)
        {
        }

        private long discoveryJobId;
        public long DiscoveryJobId
        {
            get { return discoveryJobId; }
            set { discoveryJobId = value; }
        }

        /// <summary>
        /// Text built from the job id, e.g. "Completing discovery job 42" for id 42.
        /// </summary>
        public string OpDescription => "Completing discovery job " + DiscoveryJobId;

        public override OperationResult Execute()
        {
            using (IVConnectOpsProviderRepository repository = RepositoryFactory.Create())
            {
                IDiscoveryJobData job = repository.GetDiscoveryJob(DiscoveryJobId);
                // The completion time is stored in UTC.
                job.CompletedDate = DateTime.UtcNow;
                job.Messages = "Completed";
                repository.UpdateDiscoveryJob(job);
                // Finishes at once with success; no async state is returned for polling.
                return OperationResult.GetSuccess("Completed", null);
            }
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotImplementedException();
        }
    }
}
