/*
 * Builds an operation template that runs the DeleteVacTenant.ps1 PowerShell script for one VAC
 * tenant. It follows the same pattern as the add-tenant template. Only the script name differs,
 * and the properties carry no password, repository or quota values. GetDeploymentData packages the
 * input parameters and the template's string form into a DeploymentInfo.
 * AddDefaultOperationTemplateItems adds one LocalPowerShellScriptFileOp item, holding the script
 * path and all input properties, but only when the script file is found.
 */
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.CommonOperations;
using SelbeLix.Infra.Operations.Common.Invoker;
using System;
using System.Collections.Generic;
using System.IO;

namespace SelbeLix.Billing.Operations
{
    public class DeleteVacTenantTemplate : BaseOperationTemplate
    {
        /// <summary>
        /// Vac Tenant Name
        /// </summary>
        public string VacTenantName { get; set; }

        /// <summary>
        /// Subscription Id
        /// </summary>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Subscription Name
        /// </summary>
        public string SubscriptionName { get; set; }

        /// <summary>
        /// Subscription Operation
        /// </summary>
        public string SubscriptionOperation { get; set; }

        /// <summary>
        /// Admin Id
        /// </summary>
        public string AdminId { get; set; }

        /// <summary>
        /// DeleteVacTenantTemplate
        /// </summary>
        /// <param name="templatesSubLookupPath"></param>
        /// <param name="operationTemplateFileName"></param>
        public DeleteVacTenantTemplate(String templatesSubLookupPath, String operationTemplateFileName)
            : base(templatesSubLookupPath, operationTemplateFileName)
        {
        }

        /// <summary>
        /// Get Deployment Data
        /// </summary>
        /// <returns></returns>
        public override SelbeLix.Infra.Operations.Common.IDeploymentData GetDeploymentData()
        {
            // The same parameters become InputParameters here and the script item's Params in
            // AddDefaultOperationTemplateItems.
            JsonParameters jsonParameters = GetInputProperties();

            string operationTemplateJson = ToString();

            // ResourceId and OwnerId both take SubscriptionId, and OwnerEmailId takes AdminId. A
            // SubscriptionOperation of "Delete" gives the name "VAC - Tenant Delete".
            return new DeploymentInfo
            {
                DeploymentName = "VAC - Tenant " + this.SubscriptionOperation,
                ResourceId = this.SubscriptionId,
                ResourceName = this.SubscriptionName,
                ResourceType = "VAC - Tenant",
                OwnerEmailId = this.AdminId,
                OwnerId = this.SubscriptionId,
                Status = OperationExecutionStatus.None,
                InputParameters = jsonParameters,
                OperationTemplateJson = operationTemplateJson
            };
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            string provider = typeof(DefaultOperationsProvider).AssemblyQualifiedName;
            string scriptFilename = "DeleteVacTenant.ps1";

            // A script in the current directory wins, and its bare relative name is kept and
            // passed on as ScriptFileName. Otherwise the fixed Scripts folder under the service's
            // bin directory is tried.
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, scriptFilename)))
            {
                scriptFilename = Path.Combine(@"C:\inetpub\MgmtSvc-SelbeLixBilling\bin\Scripts", scriptFilename);
            }

            // When neither location has the script, Operations is left empty of any delete step,
            // without an error from this method.
            if (File.Exists(scriptFilename))
            {
                OperationTemplateItem oi = new OperationTemplateItem { Name = typeof(LocalPowerShellScriptFileOp).AssemblyQualifiedName, Label = "VAC - Tenant " + this.SubscriptionOperation, Provider = provider, Type = OperationTemplateItemType.Single };
                oi.Params.Add("ScriptFileName", scriptFilename);
                // Each input property follows ScriptFileName in the item's parameters, under its
                // own key.
                foreach (KeyValuePair<string, string> kvp in GetInputProperties())
                {
                    oi.Params.Add(kvp.Key, kvp.Value);
                }
                Operations.Add(oi);
            }
        }
    }
}
