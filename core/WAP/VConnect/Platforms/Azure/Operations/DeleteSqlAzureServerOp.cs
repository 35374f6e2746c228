/*
 * Deletes a SQL server by resource group and name through the Arm helper, blocking until the task
 * ends.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class DeleteSqlAzureServerOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string ServerName { get; set; }

        public DeleteSqlAzureServerOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }
        public DeleteSqlAzureServerOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            // Wait rethrows a faulted task's error wrapped in an AggregateException, so the
            // success result below is returned only when the delete completes.
            Arm.DeleteSqlServer(ResourceGroupName, ServerName).Wait();

            return OperationResult.GetSuccess($"Deleted Sql Server '{ServerName}' Successfully");
        }
    }
}
