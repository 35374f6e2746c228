/*
 * Builds a fixed five-step operation template for resetting billing usage cost.
 * AddDefaultOperationTemplateItems appends items in this order: read the billing DB connection
 * info, stop all agent service processors, read the WAP usage id, execute the cost-reset SQL step,
 * and start the processors again. No file check guards any of them, so all five are added each
 * time the method runs. GetDeploymentData returns a DeploymentInfo named ResetUsageOperation that
 * carries the input parameters and the template's string form.
 */
using System;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.Invoker;
using SelbeLix.Infra.Operations.SqlOperations;
using SelbeLix.WAP.Billing.Common.Agent;

namespace SelbeLix.Billing.Operations
{
    public class ResetUsageOperationTemplate : BaseOperationTemplate
    {
        public ResetUsageOperationTemplate(String templatesSubLookupPath, String operationTemplateFileName)
            : base(templatesSubLookupPath, operationTemplateFileName)
        {
        }

        /// <summary>
        /// The work is passed to GetBasicDeploymentData, which is protected so a subclass can reuse
        /// the same record.
        /// </summary>
        public override IDeploymentData GetDeploymentData()
        {
            return GetBasicDeploymentData();
        }

        protected IDeploymentData GetBasicDeploymentData()
        {
            JsonParameters jsonParameters = GetInputProperties();

            string operationTemplateJson = ToString();

            // No resource or owner is tied to this operation, so those fields are empty strings
            // rather than null.
            return new DeploymentInfo
            {
                DeploymentName = "ResetUsageOperation",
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
            // One provider string is shared by all five items.
            string provider = typeof(SelbeLix.Infra.Operations.Common.Invoker.DefaultOperationsProvider).AssemblyQualifiedName;
            // The template name is set to the full type name,
            // SelbeLix.Billing.Operations.ResetUsageOperationTemplate.
            this.Name = GetType().FullName;

            // This is the first item. None of the later items added in this method gets connection
            // parameters of its own.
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

            // The stop and start items use the same BillingAgentCommandOp type and differ by
            // CommandName. Here AgentStatus is the enum member's name as text, "Unknown".
            agentCommandOperation.Params.Add("CommandName", "StopAllProcessors");
            agentCommandOperation.Params.Add("AgentStatus", AgentStatusEnum.Unknown.ToString());
            base.Operations.Add(agentCommandOperation);

            // Placed between the stop item and the SQL step, so it comes after the processors'
            // stop command in Operations.
            OperationTemplateItem getWapUsageIdOperation = new OperationTemplateItem
            {
                Name = typeof(ReadWapUsageIdOp).AssemblyQualifiedName,
                Label = "Get Wap Usage Id",
                Provider = provider,
                Type = OperationTemplateItemType.Single
            };

            base.Operations.Add(getWapUsageIdOperation);

            // The SQL step gets no Params in this method. In RestartAgentsTemplate the same
            // operation type receives a SqlScriptFile entry.
            OperationTemplateItem sqlCommandogOperation = new OperationTemplateItem
            {
                Name = typeof(SqlScriptFileExecOp).AssemblyQualifiedName,
                Label = "Execute Stored Procedure For Resetting Cost",
                Provider = provider,
                Type = OperationTemplateItemType.Single
            };

            base.Operations.Add(sqlCommandogOperation);

            // The start item is last, so Operations ends with the processors being started again
            // after the reset step.
            OperationTemplateItem agentCommandStartOperation = new OperationTemplateItem
            {
                Name = typeof(BillingAgentCommandOp).AssemblyQualifiedName,
                Label = "Start All Agent Service Processors",
                Provider = provider,
                Type = OperationTemplateItemType.Single
            };

            // Only CommandName is set; unlike the stop item, there is no AgentStatus entry.
            agentCommandStartOperation.Params.Add("CommandName", "StartAllProcessors");
            base.Operations.Add(agentCommandStartOperation);
        }
    }
}
