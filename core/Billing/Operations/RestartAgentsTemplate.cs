/*
 * Builds a four-step operation template for restarting the billing agents, which also runs a
 * usage-data reset SQL script between the stop and start steps. AddDefaultOperationTemplateItems
 * appends, in order: reading the billing DB connection info, stopping all agent service
 * processors, executing the SQL script file, and starting the processors again. It matches the
 * reset-usage template, except that it has no WAP usage id step and passes the SQL step an
 * explicit script path. GetDeploymentData returns a DeploymentInfo named RestartAgents with empty
 * resource and owner fields.
 */
using System;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.Invoker;
using SelbeLix.Infra.Operations.SqlOperations;
using SelbeLix.WAP.Billing.Common.Agent;

namespace SelbeLix.Billing.Operations
{
    public class RestartAgentsTemplate : BaseOperationTemplate
    {
        public RestartAgentsTemplate(String templatesSubLookupPath, String operationTemplateFileName)
            : base(templatesSubLookupPath, operationTemplateFileName)
        {
        }

        /// <summary>
        /// The work is passed to GetBasicDeploymentData, which a subclass can call directly.
        /// </summary>
        public override IDeploymentData GetDeploymentData()
        {
            return GetBasicDeploymentData();
        }

        protected IDeploymentData GetBasicDeploymentData()
        {
            JsonParameters jsonParameters = GetInputProperties();

            string operationTemplateJson = ToString();

            // The operation has no resource or owner, so those fields are empty strings. Only the
            // name, status, input parameters and template JSON carry values.
            return new DeploymentInfo
            {
                DeploymentName = "RestartAgents",
                ResourceId = "",
                ResourceName = "",
                ResourceType = "",
                OwnerEmailId = "",
                OwnerId = "",
                Status = OperationExecutionStatus.None,
                InputParameters = jsonParameters,
                OperationTemplateJson = operationTemplateJson
            };
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            // All four items share this provider, stored as an assembly-qualified type name
            // string.
            string provider = typeof(SelbeLix.Infra.Operations.Common.Invoker.DefaultOperationsProvider).AssemblyQualifiedName;
            // The template name is set to the full type name,
            // SelbeLix.Billing.Operations.RestartAgentsTemplate.
            this.Name = GetType().FullName;

            // This item comes first. The SQL step below is given a script file but no connection
            // details in this method.
            OperationTemplateItem readDBConnectionStringOperation = new OperationTemplateItem
            {
                Name = typeof(ReadConfigConnectionStringOp).AssemblyQualifiedName,
                Label = "Read Billing DB Connection Info",
                Provider = provider,
                Type = OperationTemplateItemType.Single
            };

            base.Operations.Add(readDBConnectionStringOperation);

            OperationTemplateItem agentCommandOperation = new OperationTemplateItem
            {
                Name = typeof(BillingAgentCommandOp).AssemblyQualifiedName,
                Label = "Stop All Agent Service Processors",
                Provider = provider,
                Type = OperationTemplateItemType.Single
            };

            // CommandName tells the two BillingAgentCommandOp items apart. AgentStatus is sent as
            // the text "Unknown", taken from the enum member's name.
            agentCommandOperation.Params.Add("CommandName", "StopAllProcessors");
            agentCommandOperation.Params.Add("AgentStatus", AgentStatusEnum.Unknown.ToString());
            base.Operations.Add(agentCommandOperation);

            // The SQL step is added between the stop and start items, so in Operations it sits
            // after the processors are stopped.
            OperationTemplateItem executeUsageDataResetScriptOperation = new OperationTemplateItem
            {
                Name = typeof(SqlScriptFileExecOp).AssemblyQualifiedName,
                Label = "Run Reset Usage Sql Script",
                Provider = provider,
                Type = OperationTemplateItemType.Single
            };

            // The script path resolves to
            // C:\inetpub\MgmtSvc-SelbeLixBilling\bin\SelbeLix.Billing.UsageDataResetQuery.sql.
            // Unlike the tenant scripts, its existence is not checked before the item is added.
            var usageResetQueryScriptPath = @"C:\inetpub\MgmtSvc-SelbeLixBilling\bin" + @"\SelbeLix.Billing.UsageDataResetQuery.sql";

            // SqlScriptFile is the only parameter given to the SQL step.
            executeUsageDataResetScriptOperation.Params.Add("SqlScriptFile", usageResetQueryScriptPath);
            base.Operations.Add(executeUsageDataResetScriptOperation);

            // The start item comes last, which brings the processors back after the script step in
            // the list order.
            OperationTemplateItem agentCommandStartOperation = new OperationTemplateItem
            {
                Name = typeof(BillingAgentCommandOp).AssemblyQualifiedName,
                Label = "Start All Agent Service Processors",
                Provider = provider,
                Type = OperationTemplateItemType.Single
            };

            // The start item carries only CommandName and no AgentStatus entry.
            agentCommandStartOperation.Params.Add("CommandName", "StartAllProcessors");
            base.Operations.Add(agentCommandStartOperation);
        }
    }
}
