/*
 * Builds a five-step operation template that resets the usage endpoint credentials. It reads the
 * billing DB connection info and stops all billing agent processors. It then runs a local
 * PowerShell script with the new user name and password and executes a SQL script file. Finally it
 * starts the processors again. Steps are added in this order, so the credential change and the SQL
 * update happen while the processors are stopped. Each script file is looked for in the current
 * working directory first and then in a fixed management service bin folder. GetDeploymentData
 * wraps the input properties and the template's ToString output into a pending DeploymentInfo
 * record.
 */
using System;
using System.IO;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.Invoker;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.Infra.Operations.Common.CommonOperations;
using SelbeLix.Infra.Operations.SqlOperations;


namespace SelbeLix.Billing.Operations
{
    public class WapUsageEndpointSetPasswordTemplate : BaseOperationTemplate
    {
        public string UsageEndpointUserName { get; set; }

        public string UsageEndpointPassword { get; set; }

        /// <param name="templatesSubLookupPath"></param>
        /// <param name="operationTemplateFileName"></param>
        public WapUsageEndpointSetPasswordTemplate(string templatesSubLookupPath, string operationTemplateFileName)
            : base(templatesSubLookupPath, operationTemplateFileName)
        {
            
        }


        public override IDeploymentData GetDeploymentData()
        {
            var inputParams = base.GetInputProperties();

            var json = ToString();

            var d = new DeploymentInfo
            {
                DeploymentName = "Reset Wap UsageEndpoint Credentials",
                ResourceId = "",
                ResourceName = "",
                ResourceType = "",
                OwnerEmailId = "",
                OwnerId = "",
                Status = OperationExecutionStatus.Pending,
                InputParameters = inputParams,
                OperationTemplateJson = json
            };

            return d;
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            // The same provider type name is shared by all five steps.
            var invoker = typeof(DefaultOperationsProvider).AssemblyQualifiedName;



            base.Name = this.GetType().FullName;

            var op1 = new OperationTemplateItem
            {
                Name = typeof(ReadConfigConnectionStringOp).AssemblyQualifiedName,
                Label = "Read Billing DB Connection Info",
                Provider = invoker,
                Type = OperationTemplateItemType.Default
            };

            base.Operations.Add(op1);

            // The stop step carries an AgentStatus of "Running", the enum name as text. The later
            // start step carries only a command name.
            var op4 = new OperationTemplateItem
            {
                Name = typeof(BillingAgentCommandOp).AssemblyQualifiedName,
                Label = "Stop All Agent Service Processors",
                Provider = invoker,
                Type = OperationTemplateItemType.Default
            };

            op4.Params.Add("CommandName", "StopAllProcessors");
            op4.Params.Add("AgentStatus", AgentStatusEnum.Running.ToString());

            base.Operations.Add(op4);

            var op2 = new OperationTemplateItem
            {
                Name = typeof(LocalPowerShellOp).AssemblyQualifiedName,
                Label = "Set-MgmtSvcSetting",
                Provider = invoker,
                Type = OperationTemplateItemType.Default
            };

            // When found in the current directory, psFile stays a bare name that File.ReadAllText
            // resolves against that same directory.
            var psFile = "ResetUsageEndpointCreds.ps1";
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, psFile)))
            {
                //Not legit, we will have to find this script file from the Mgmt DLL
                psFile = @"C:\inetpub\MgmtSvc-SelbeLixBilling\bin\" + psFile;
            }

            // No existence check follows, so if neither location has the script, File.ReadAllText
            // throws and building the template fails.
            var powershellScript = File.ReadAllText(psFile);
            op2.Params.Add("Script", powershellScript);
            // The credentials are passed as script parameters alongside the embedded script text,
            // using the property values at the time this method runs.
            op2.Params.Add("UsageEndpointUserName", UsageEndpointUserName);
            op2.Params.Add("UsageEndpointPassword", UsageEndpointPassword);

            base.Operations.Add(op2);

            var op3 = new OperationTemplateItem
            {
                Name = typeof(SqlScriptFileExecOp).AssemblyQualifiedName,
                Label = "Update WAP UsageEndpoint in Billing DB Sql",
                Provider = invoker,
                Type = OperationTemplateItemType.Default
            };

            // The SQL file is looked up the same way as the PowerShell script.
            var sqlFile = "SelbeLix.Billing.UsageEndpointSetQuery.sql";
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, sqlFile)))
            {
                //Not legit, we will have to find this script file from the Mgmt DLL
                sqlFile = @"C:\inetpub\MgmtSvc-SelbeLixBilling\bin\" + sqlFile;
            }
            // Unlike the PowerShell step, only the path is stored. The file is neither read nor
            // checked for existence here.
            op3.Params.Add("SqlScriptFile", sqlFile);

            base.Operations.Add(op3);

            // This final step restarts the processors stopped earlier, after the credentials and
            // billing DB record are updated.
            var op6 = new OperationTemplateItem
            {
                Name = typeof(BillingAgentCommandOp).AssemblyQualifiedName,
                Label = "Start All Agent Service Processors",
                Provider = invoker,
                Type = OperationTemplateItemType.Default
            };

            op6.Params.Add("CommandName", "StartAllProcessors");

            base.Operations.Add(op6);
        }
    }

   

}
