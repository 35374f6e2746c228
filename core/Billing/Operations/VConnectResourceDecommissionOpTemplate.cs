/*
 * Builds an operation template that first reads the billing DB connection info and then, if a
 * decommission PowerShell script can be found, runs that script locally with the template's input
 * properties as its parameters. The script is looked for in the current working directory first
 * and then in a fixed management service bin folder. If neither has it, the template holds only
 * the connection step. GetDeploymentData wraps the input properties and the template's ToString
 * output into a pending DeploymentInfo record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.CommonOperations;
using SelbeLix.Infra.Operations.Common.Invoker;
using System.IO;
using SelbeLix.Infra.Operations.SqlOperations;


namespace SelbeLix.Billing.Operations
{
    public class VConnectResourceDecommissionOpTemplate : BaseOperationTemplate
    {
       
        public string VConnectApiEndpoint { get; set; }

        public string VConnectApiUsername { get; set; }

        public string VConnectApiPassword { get; set; }

        public string ApiUrl { get; set; }

       
        public IDictionary<string, string> Parameters { get; set; }

        /// <param name="templateSubLookupPath"></param>
        /// <param name="opTemplateFileName"></param>
        public VConnectResourceDecommissionOpTemplate(string templateSubLookupPath, string opTemplateFileName)
            : base(templateSubLookupPath, opTemplateFileName)
        {

        }

        public override IDeploymentData GetDeploymentData()
        {
            // The same input properties are also passed to the script step in
            // AddDefaultOperationTemplateItems.
            var inputParams = base.GetInputProperties();

            var json = this.ToString();

            return new DeploymentInfo
            {
                DeploymentName = "VConnect Resource Management Operation",
                ResourceId = string.Empty,
                ResourceName = string.Empty,
                ResourceType = string.Empty,
                OwnerEmailId = string.Empty,
                OwnerId = string.Empty,
                Status = OperationExecutionStatus.Pending,
                InputParameters = inputParams,
                OperationTemplateJson = json
            };
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            // Every step uses this one provider type name to resolve and run its operation.
            var invoker = typeof(DefaultOperationsProvider).AssemblyQualifiedName;

            base.Name = this.GetType().FullName;

            var opTemplateItem1 = new OperationTemplateItem
            {
                Name = typeof(ReadConfigConnectionStringOp).AssemblyQualifiedName,
                Label = "Read Billing DB Connection Info",
                Provider = invoker,
                Type = OperationTemplateItemType.Default
            };

            base.Operations.Add(opTemplateItem1);

            var scriptFile = "VConnectResourceDecommissionOp.ps1";
            // If the script is found here, scriptFile stays a bare name, and the later File.Exists
            // resolves it against the same current directory, so the check still passes.
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, scriptFile)))
            {
                //Not legit, we will have to find this script file from the Mgmt DLL
                scriptFile = @"C:\inetpub\MgmtSvc-SelbeLixBilling\bin\" + scriptFile;
            }

            // With no script, the method stops quietly and the template keeps only the
            // connection-info step, with no error raised.
            if (!File.Exists(scriptFile))
                return;

            var opTemplateItem2 = new OperationTemplateItem
            {
                Name = typeof(LocalPowerShellOp).AssemblyQualifiedName,
                Label = "VConnect Resource Decommission Script",
                Provider = invoker,
                Type = OperationTemplateItemType.Default
            };

            // The script text itself is stored in the step, not its path.
            var scriptContent = File.ReadAllText(scriptFile);
            opTemplateItem2.Params.Add("Script", scriptContent);

            // Each input property becomes a named script parameter, added after the Script entry.
            foreach (var input in base.GetInputProperties())
            {
                opTemplateItem2.Params.Add(input.Key, input.Value);
            }

            base.Operations.Add(opTemplateItem2);
        }
    }
}
