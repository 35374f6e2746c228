/*
 * Builds an operation template that runs the AddVacTenant.ps1 PowerShell script for one VAC
 * tenant. GetDeploymentData wraps the input parameters and the template's string form in a
 * DeploymentInfo record. AddDefaultOperationTemplateItems adds at most one
 * LocalPowerShellScriptFileOp item, which carries the script path followed by every input
 * property. Both methods read SubscriptionOperation directly, so it should be set before either
 * runs; left null, names and labels come out as "VAC - Tenant " with nothing after it.
 */
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.CommonOperations;
using System;
using System.Collections.Generic;
using System.IO;

namespace SelbeLix.Billing.Operations
{
    public class AddVacTenantTemplate : BaseOperationTemplate
    {
        /// <summary>
        /// Vac Tenant Name
        /// </summary>
        public string VacTenantName { get; set; }

        /// <summary>
        /// Vac Tenant Password
        /// </summary>
        public string VacTenantPassword { get; set; }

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
        /// Vac Backup Repository Name
        /// </summary>
        public string VacBackupRepositoryName { get; set; }

        /// <summary>
        /// Vac User Quota
        /// </summary>
        public int VacUserQuota { get; set; }

        /// <summary>
        /// Vac Max Concurrent Taks
        /// </summary>
        public int VacMaxConcurrentTaks { get; set; }

        /// <summary>
        /// Vac Bandwidth
        /// </summary>
        public int VacBandwidth { get; set; }

        /// <summary>
        /// AddVacTenantTemplate
        /// </summary>
        /// <param name="templatesSubLookupPath"></param>
        /// <param name="operationTemplateFileName"></param>
        public AddVacTenantTemplate(String templatesSubLookupPath, String operationTemplateFileName)
            : base(templatesSubLookupPath, operationTemplateFileName)
        {
        }

        /// <summary>
        /// Get Deployment Data
        /// </summary>
        /// <returns></returns>
        public override SelbeLix.Infra.Operations.Common.IDeploymentData GetDeploymentData()
        {
            // The same parameter set is stored here as InputParameters and is also copied into the
            // script item's Params by AddDefaultOperationTemplateItems.
            JsonParameters jsonParameters = GetInputProperties();

            string operationTemplateJson = ToString();

            // SubscriptionId fills both ResourceId and OwnerId, and AdminId goes into
            // OwnerEmailId. With SubscriptionOperation "Create" the name is "VAC - Tenant Create".
            // Status starts as None.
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
            // The provider is recorded as an assembly-qualified type name string, not as an
            // object.
            string provider = typeof(SelbeLix.Infra.Operations.Common.Invoker.DefaultOperationsProvider).AssemblyQualifiedName;
            string scriptFilename = "AddVacTenant.ps1";

            // The current directory is searched first. If the script is found there,
            // scriptFilename stays the bare name, the next File.Exists resolves it against the
            // same directory, and that bare name is what goes into ScriptFileName.
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, scriptFilename)))
            {
                // Otherwise the fixed Scripts folder under the billing service's bin directory is
                // used.
                scriptFilename = Path.Combine(@"C:\inetpub\MgmtSvc-SelbeLixBilling\bin\Scripts", scriptFilename);
            }

            // If the script is in neither place, no item is added and Operations stays unchanged;
            // nothing here raises an error.
            if (File.Exists(scriptFilename))
            {
                // The label repeats the DeploymentName text, for example "VAC - Tenant Create".
                OperationTemplateItem oi = new OperationTemplateItem { Name = typeof(LocalPowerShellScriptFileOp).AssemblyQualifiedName, Label = "VAC - Tenant " + this.SubscriptionOperation, Provider = provider, Type = OperationTemplateItemType.Single };
                oi.Params.Add("ScriptFileName", scriptFilename);
                // Every input property is added after ScriptFileName, keeping its own key and
                // string value.
                foreach (KeyValuePair<string, string> kvp in GetInputProperties())
                {
                    oi.Params.Add(kvp.Key, kvp.Value);
                }
                Operations.Add(oi);
            }
        }
    }
}
