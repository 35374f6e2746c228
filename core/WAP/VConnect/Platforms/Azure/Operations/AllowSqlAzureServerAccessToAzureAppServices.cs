/*
 * Creates or updates one SQL server firewall rule whose name and address range are fixed by
 * read-only properties, with only the resource group and server taken from settable properties.
 * Execute passes these to the inherited Arm helper, waits on the returned task, and turns a
 * non-null rule into a success result and a null one into a completed-with-error result.
 */
namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.Platforms.Azure;
    using Common;
    using SelbeLix.Operations.Common;
    using Public.Contracts;
    using Microsoft.Azure.Management.Sql.Fluent.Models;

    public class AllowSqlAzureServerAccessToAzureAppServices : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string ServerName { get; set; }
        public string RuleName { get { return "AllowAllWindowsAzureIps"; } }
        public string StartingIpAddress { get { return "0.0.0.0"; } }
        public string endingIpAddress { get { return "0.0.0.0"; } }

        public AllowSqlAzureServerAccessToAzureAppServices(
            IVConnectOpsProviderRepositoryFactory repository
            , JsonParameters inputParameters
            )
            : base(repository, inputParameters)
        {
        }

        public AllowSqlAzureServerAccessToAzureAppServices(string scriptFileName, IVConnectRepositoryFactory repository,
            JsonParameters inputParameters)
            : base(repository, inputParameters) { }

        /// <summary>
        /// Execute
        /// </summary>
        public override OperationResult Execute()
        {
            // Reading Result blocks until the ARM call finishes; the first Arm access also loads
            // the platform connection, so PlatformConnectionId must be set before Execute.
            FirewallRuleInner rule = this.Arm.CreateOrUpdateFirewallRule(this.ResourceGroupName, this.ServerName, this.RuleName, this.StartingIpAddress, this.endingIpAddress).Result;

            if (rule != null)
            {
                // The message uses the fixed RuleName rather than the name on the returned rule.
                return OperationResult.GetSuccess(string.Format("Created Sql Server Firewall Rule '{0}' Successfully", this.RuleName));
            }
            else
            {
                return OperationResult.GetCompletedWithError(string.Format("Sql Server Firewall Rule for '{0}' Creation result returned nothing.", this.RuleName));
            }
        }
    }
}
