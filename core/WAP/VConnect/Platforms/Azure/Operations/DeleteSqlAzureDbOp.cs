/*
 * Deletes one SQL database through the Arm helper and reports success once the delete task
 * finishes.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class DeleteSqlAzureDbOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }

        public DeleteSqlAzureDbOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public DeleteSqlAzureDbOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            // Wait blocks on the task, so a failed delete throws instead of producing an error
            // result, and the success message is reached only after the task completes.
            Arm.DeleteSqlDatabase(ResourceGroupName, ServerName, DatabaseName).Wait();

            return OperationResult.GetSuccess($"Deleted Sql Database '{DatabaseName}' Successfully");
        }
    }
}
