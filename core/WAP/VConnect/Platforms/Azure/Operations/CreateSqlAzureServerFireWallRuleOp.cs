/*
 * Creates or updates a SQL server firewall rule whose resource group, server, rule name and start
 * and end addresses all come from settable properties. Execute hands them to the inherited Arm
 * helper, waits on the result, and reports success naming the returned rule, or a
 * completed-with-error result when nothing came back.
 */
namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.Platforms.Azure;
    using Common;
    using SelbeLix.Operations.Common;
    using Public.Contracts;
    using Microsoft.Azure.Management.Sql.Fluent.Models;

    public class CreateSqlAzureServerFireWallRuleOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string ServerName { get; set; }
        public string RuleName { get; set; }
        public string StartingIpAddress { get; set; }
        public string EndingIpAddress { get; set; }

        public CreateSqlAzureServerFireWallRuleOp(
            IVConnectOpsProviderRepositoryFactory repository
            , JsonParameters inputParameters
            )
            : base(repository, inputParameters)
        {
        }

        public CreateSqlAzureServerFireWallRuleOp(string scriptFileName, IVConnectRepositoryFactory repository,
            JsonParameters inputParameters)
            : base(repository, inputParameters) { }

        public override OperationResult Execute()
        {
            // No property is checked here; whatever they hold, null included, is passed straight
            // to the Arm call, and Result blocks until it completes.
            FirewallRuleInner rule = this.Arm.CreateOrUpdateFirewallRule(ResourceGroupName, ServerName, RuleName, StartingIpAddress, EndingIpAddress).Result;

            if (rule != null)
            {
                // Uses the name from the returned rule, not the RuleName property.
                return OperationResult.GetSuccess(string.Format("Created Sql Server Firewall Rule '{0}' Successfully", rule.Name));
            }
            else
            {
                return OperationResult.GetCompletedWithError("Sql Server Firewall Rule Creation result returned nothing.");
            }
        }
    }
}
