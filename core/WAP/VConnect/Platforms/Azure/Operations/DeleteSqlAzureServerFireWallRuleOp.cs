/*
 * Removes a named firewall rule from a SQL server through the Arm helper, blocking until the task
 * ends before reporting success.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
// ReSharper disable once CheckNamespace

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class DeleteSqlAzureServerFireWallRuleOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string ServerName { get; set; }
        public string RuleName { get; set; }

        public DeleteSqlAzureServerFireWallRuleOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }
        public DeleteSqlAzureServerFireWallRuleOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            // Any failure from the delete surfaces as an exception from Wait; there is no
            // completed-with-error path, so reaching the next line means the task finished without
            // faulting.
            Arm.DeleteSqlServerFirewallRule(ResourceGroupName, ServerName, RuleName).Wait();

            return OperationResult.GetSuccess($"Deleted Sql Server Firewall Rule '{RuleName}' Successfully");
        }
    }
}
